using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities;
using Voxels;

public partial class VoxelizeAnimatedMesh
{
    /// <summary>
    /// Slightly skewed, so a ray from a voxel centre does not run along the shared edge of two
    /// triangles and count one crossing twice.
    /// </summary>
    static readonly Vector3 RayDirection = new Vector3(0.1234f, 1f, 0.0567f).normalized;

    /// <summary>
    /// Each frame bakes the renderer's current shape, fills the voxels whose centre lies inside it
    /// (odd number of crossings) and meshes them under this object, as VoxelObject.Update does.
    /// The baked vertices are taken as local to this object, so the renderer sits on it or on a
    /// child at its origin.
    /// </summary>
    IEnumerator Voxelize()
    {
        var voxels = new VoxelContainer();
        var mesher = new VoxelMesher(transform, settings.material, settings.chunkSize, settings.voxelScale,
            settings.colliderType);
        var baked = new Mesh();
        var solid = new HashSet<Int3>();
        originalRend.enabled = false;

        while (true)
        {
            originalRend.BakeMesh(baked);
            var vertices = baked.vertices;
            var triangles = baked.triangles;

            var inside = new HashSet<Int3>();
            if (vertices.Length > 0)
            {
                Vector3 min = vertices[0], max = vertices[0];
                foreach (var v in vertices)
                {
                    min = Vector3.Min(min, v);
                    max = Vector3.Max(max, v);
                }
                min /= settings.voxelScale;
                max /= settings.voxelScale;

                for (int x = Mathf.FloorToInt(min.x); x <= Mathf.CeilToInt(max.x); x++)
                for (int y = Mathf.FloorToInt(min.y); y <= Mathf.CeilToInt(max.y); y++)
                for (int z = Mathf.FloorToInt(min.z); z <= Mathf.CeilToInt(max.z); z++)
                {
                    var ray = new Ray(new Vector3(x, y, z) * settings.voxelScale, RayDirection);
                    int crossings = 0;
                    for (int i = 0; i < triangles.Length; i += 3)
                    {
                        if (Intersect(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]], ray))
                            crossings++;
                    }
                    if (crossings % 2 == 1)
                        inside.Add(new Int3(x, y, z));
                }
            }

            // Only voxels that changed are written, so unchanged chunks are not remeshed.
            foreach (var pos in solid)
                if (!inside.Contains(pos))
                    voxels.Set(pos, BlockType.Air);
            foreach (var pos in inside)
                if (!solid.Contains(pos))
                    voxels.Set(pos, BlockType.Stone);
            solid = inside;

            voxels.ApplyChanges();
            mesher.CheckPendingMeshes();
            mesher.UpdateMeshes(voxels, settings.updatesPerFrame);
            voxels.ClearChangeHistory();
            yield return null;
        }
    }
}
