/*
 * Checks voxel objects by building them as the editor would, stepping the host, and comparing what
 * the chunks produce with expectations derived from the solid cells. MeshFaces turns each
 * chunk-mesh quad back into per-cell unit faces and rejects a face drawn twice or wound backwards.
 * VisibleFaces lists every face of a solid cell whose neighbour is empty, so equal sets mean no
 * face is missing, extra or doubled. Tests use a chunk size of 4 and scales of 1 or 0.5, where
 * cell i spans i-0.5 to i+0.5 voxel units.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Utilities;
using Voxels;
using Xunit;

public class VoxelTests
{
    public VoxelTests() { Host.Reset(); }

    public class CellsGenerator : Generator
    {
        public List<(Int3, Voxel)> cells = new List<(Int3, Voxel)>();
        /// <summary>
        /// Writes each listed cell in local voxel coordinates.
        /// </summary>
        public override void Generate(VoxelObject voxels) { foreach (var (p, v) in cells) voxels.SetLocal(p, v); }
    }

    /// <summary>
    /// The six axis neighbours, which also serve as outward face normals.
    /// </summary>
    static readonly Int3[] Dirs = { (1, 0, 0), (-1, 0, 0), (0, 1, 0), (0, -1, 0), (0, 0, 1), (0, 0, -1) };
    static Int3 Add(Int3 a, Int3 b) => (a.x + b.x, a.y + b.y, a.z + b.z);
    static void Field(object o, string name, object value) => W.Set(o, (name, value));
    /// <summary>
    /// Bounds are inclusive, so (0,0,0)..(1,0,0) yields two cells. If max is below min by more than
    /// one on any axis, Enumerable.Range throws.
    /// </summary>
    static IEnumerable<Int3> Box(Int3 min, Int3 max) =>
        from x in Enumerable.Range(min.x, max.x - min.x + 1) from y in Enumerable.Range(min.y, max.y - min.y + 1)
        from z in Enumerable.Range(min.z, max.z - min.z + 1) select new Int3(x, y, z);

    // A VoxelObject set up as the editor would (settings, generators), then enabled.
    static VoxelObject Make(IEnumerable<Int3> solid, float scale = 1, bool limitedVision = false, byte energy = 0,
        System.Action<GameObject> before = null)
    {
        // The object is inactive while being configured so the VoxelObject, and anything the
        // before hook adds, is set up before activation starts it.
        var go = new GameObject("Voxels");
        go.SetActive(false);
        var gen = go.AddComponent<CellsGenerator>();
        gen.cells = solid.Select(p => (p, new Voxel { blockType = BlockType.Stone, energy = energy })).ToList();
        var vo = go.AddComponent<VoxelObject>();
        vo.settings = new VoxelObject.MeshedVoxelSettings
            { chunkSize = 4, voxelScale = scale, updatesPerFrame = 64, voxelLogic = go.AddComponent<ActiveVoxels>() };
        Field(vo, "generators", new Generator[] { gen });
        Field(vo, "limitedVision", limitedVision);
        before?.Invoke(go);
        go.SetActive(true);
        return vo;
    }

    static ChunkTag[] Chunks(Component c) => c.GetComponentsInChildren<ChunkTag>();

    // Unit faces (voxel, outward normal) drawn by the chunk meshes, checking that each quad's front faces its normal.
    static HashSet<(Int3, Int3)> MeshFaces(Component root, float s, System.Func<ChunkTag, bool> only = null)
    {
        var faces = new HashSet<(Int3, Int3)>();
        foreach (var chunk in Chunks(root).Where(only ?? (c => true)))
        {
            var mesh = chunk.GetComponent<MeshFilter>().sharedMesh;
            if (mesh == null) continue;
            Vector3[] v = mesh.vertices, n = mesh.normals;
            int[] t = mesh.triangles;
            var o = chunk.transform.localPosition;
            // A quad is read as six indices, two triangles, with the second triangle's last vertex
            // taken as the fourth corner. Coordinates are divided by s to get voxel units.
            for (int i = 0; i < t.Length; i += 6)
            {
                Vector3 a = v[t[i]] + o, b = v[t[i + 1]] + o, c = v[t[i + 2]] + o, d = v[t[i + 5]] + o;
                // The first triangle's winding must face its stored normal.
                Assert.True(Vector3.Dot(Vector3.Cross(b - a, c - a), n[t[i]]) > 0);
                var lo = Vector3.Min(Vector3.Min(a, b), Vector3.Min(c, d)) / s;
                var hi = Vector3.Max(Vector3.Max(a, b), Vector3.Max(c, d)) / s;
                Int3 nn = (Mathf.RoundToInt(n[t[i]].x), Mathf.RoundToInt(n[t[i]].y), Mathf.RoundToInt(n[t[i]].z));
                // Along the normal the face sits half a voxel off its voxel's centre; across it, cells run lo..hi.
                int From(float l, int k) => Mathf.RoundToInt(k == 0 ? l + 0.5f : l - 0.5f * k);
                // Example at scale 1: the +x face of cell (2,0,0) gives lo (2.5, -0.5, -0.5) and
                // normal (1,0,0). From gives x round(2.5-0.5) = 2 and y round(-0.5+0.5) = 0, and
                // To gives y round(0.5-0.5) = 0, so exactly cell (2,0,0). A merged quad reaching
                // hi.y 3.5 covers y 0..3.
                int To(float h, int k, int f) => k == 0 ? Mathf.RoundToInt(h - 0.5f) : f;
                Int3 from = (From(lo.x, nn.x), From(lo.y, nn.y), From(lo.z, nn.z));
                foreach (var p in Box(from, (To(hi.x, nn.x, from.x), To(hi.y, nn.y, from.y), To(hi.z, nn.z, from.z))))
                    Assert.True(faces.Add((p, nn)));
            }
        }
        return faces;
    }

    static HashSet<(Int3, Int3)> VisibleFaces(ICollection<Int3> solid) =>
        solid.SelectMany(p => Dirs.Where(d => !solid.Contains(Add(p, d))).Select(d => (p, d))).ToHashSet();

    [Fact]
    public void GeneratedObjectGetsOneChunkPerNonEmptyChunkWithExactFacesAndColliders()
    {
        // Cells x -3..2 fall into chunk -1 (cells -4..-1) and chunk 0 (cells 0..3). The extra y
        // cells stay in chunk 0, so exactly two chunks are expected.
        var solid = Box((-3, 0, 0), (2, 0, 1)).Append((0, 1, 0)).Append((0, 2, 0)).ToHashSet();
        int loaded = 0, chunksWhenLoaded = 0;
        VoxelObject vo = null;
        vo = Make(solid, before: go =>
        {
            var trigger = go.AddComponent<ObjectLoadedTrigger>();
            trigger.onLoaded = new UnityEvent();
            // Records how many chunks already exist when the load event fires.
            trigger.onLoaded.AddListener(() => { loaded++; chunksWhenLoaded = Chunks(vo).Length; });
        });
        Host.Step(6);

        Assert.Equal(1, loaded);
        Assert.Equal(new[] { new Int3(-1, 0, 0), new Int3(0, 0, 0) }, Chunks(vo).Select(c => c.Position).OrderBy(p => p.x));
        Assert.Equal(2, chunksWhenLoaded);
        Assert.True(VisibleFaces(solid).SetEquals(MeshFaces(vo, 1)));
        var boxes = Chunks(vo).SelectMany(c => c.GetComponents<BoxCollider>()
            .Select(b => (c: b.center + c.transform.localPosition, h: b.size / 2))).ToList();
        Assert.NotEmpty(boxes);
        // Every integer point in a box with margin must lie strictly inside some collider exactly
        // when it is solid. Because the comparison is strict, a point on a box face counts as
        // outside.
        foreach (var p in Box((-5, -2, -2), (4, 4, 3)))
            Assert.Equal(solid.Contains(p), boxes.Any(b => Mathf.Abs(p.x - b.c.x) < b.h.x && Mathf.Abs(p.y - b.c.y) < b.h.y && Mathf.Abs(p.z - b.c.z) < b.h.z));
    }

    [Fact]
    public void SetByWorldPositionOnNegativeChunkFaceRemeshesTheChunkAcrossIt()
    {
        var solid = Box((-8, 0, 0), (-1, 1, 0)).ToHashSet();
        var vo = Make(solid, scale: 0.5f);
        // At scale 0.5, world x 8 is local 8 - 10 = -2, which is voxel -4.
        vo.transform.position = new Vector3(10, 0, 0);
        Host.Step(3);
        var world = new Vector3(10 - 4 * 0.5f, 0, 0); // voxel (-4, 0, 0), first of chunk -1

        Assert.Equal(BlockType.Stone, vo.Get(world).blockType);
        // Cell -4 borders chunk -2, so the mesh check below also requires the neighbouring chunk
        // to show the newly exposed +x face of cell (-5,0,0).
        vo.Set(world, BlockType.Air);
        Host.Step(3);

        solid.Remove((-4, 0, 0));
        Assert.Equal(BlockType.Air, vo.Get(world).blockType);
        Assert.Equal(BlockType.Air, vo.GetLocal((-4, 0, 0)).blockType);
        Assert.True(VisibleFaces(solid).SetEquals(MeshFaces(vo, 0.5f)));
    }

    [Fact]
    public void RaycastHitFaceMinesTheVoxelBehindIt()
    {
        var vo = Make(Box((0, 0, 0), (5, 1, 5)), scale: 0.5f);
        Host.Step(3);

        // The top of cells with y 1 lies at (1 + 0.5) * 0.5 = 0.75. Ray x 1.1 and z 2.1 fall in
        // cells 2 and 4.
        Assert.True(Physics.Raycast(new Ray(new Vector3(1.1f, 5, 2.1f), Vector3.down), out var hit));
        Assert.Equal(vo.transform, hit.transform.parent);
        Assert.Equal(0.75f, hit.point.y, 3);
        var point = hit.point - hit.normal * 0.05f; // as EquipableTool mines
        // Stepping 0.05 against the normal gives y 0.7, local 1.4, so cell (2,1,4) rather than the
        // empty one above.
        vo.Set(point, BlockType.Air);
        Host.Step(3);

        Assert.Equal(BlockType.Air, vo.GetLocal((2, 1, 4)).blockType);
        Assert.True(Physics.Raycast(new Ray(new Vector3(1.1f, 5, 2.1f), Vector3.down), out hit));
        // The ray now reaches the top of the y 0 cell: (0 + 0.5) * 0.5 = 0.25.
        Assert.Equal(0.25f, hit.point.y, 3);
    }

    [Fact]
    public void VisionRangeRemeshesFarChunksCoarserAndNearOnesAtFullDetail()
    {
        var player = new GameObject("Player");
        var vision = player.AddComponent<PlayerVisionRange>();
        Field(vision, "visionRange", 4);
        // Twenty-four cells at scale 0.5 make chunks 0..5 of four cells each.
        var solid = Box((0, 0, 0), (23, 0, 0)).ToHashSet();
        var vo = Make(solid, scale: 0.5f, limitedVision: true, // chunk c's centre is 2c + 1 local units along x
            before: go => go.GetComponent<VoxelObject>().settings.colliderType = VoxelMesher.ColliderType.Mesh);
        int Lod(int x) => Chunks(vo).Single(c => c.Position == new Int3(x, 0, 0)).LodLevel;
        Host.Step(3);

        // With the player at the origin and vision range 4, the near chunk is at full detail and
        // farther chunks get levels 2 and 4. After the player moves to x 11 the order reverses.
        Assert.Equal((1, 2, 4), (Lod(0), Lod(2), Lod(5)));
        player.transform.position = new Vector3(11, 0, 0);
        Host.Step(65);

        Assert.Equal((4, 2, 1), (Lod(0), Lod(2), Lod(5)));
        // The chunk nearest the player must again draw exactly the visible faces of its own cells,
        // x 20..23.
        Assert.True(VisibleFaces(solid).Where(f => f.Item1.x >= 20).ToHashSet()
            .SetEquals(MeshFaces(vo, 0.5f, c => c.Position == new Int3(5, 0, 0))));
        Assert.True(Physics.Raycast(new Ray(new Vector3(10.6f, 5, 0), Vector3.down), out var hit)); // first spawned coarse
        Assert.Equal((Chunks(vo).Single(c => c.Position == new Int3(5, 0, 0)).transform, 0.25f), (hit.transform, hit.point.y));
        var far = Chunks(vo).Single(c => c.Position == new Int3(0, 0, 0)); // one 4-voxel cell covering voxels 0..3
        var xs = far.GetComponent<MeshFilter>().sharedMesh.vertices.Select(v => v.x + far.transform.localPosition.x);
        // At level 4 a single cell spans voxels 0..3: -0.5 to 3.5 voxel units, times 0.5 gives
        // -0.25 to 1.75.
        Assert.Equal((-0.25f, 1.75f), (xs.Min(), xs.Max()));
    }

    [Fact]
    public void ImportedAndInstantiatedObjectsHaveTheSameVoxelsAndMeshes()
    {
        var solid = Box((-2, 0, -1), (1, 1, 0)).ToHashSet();
        var vo = Make(solid.Append((0, 2, 0)));
        Host.Step(1);
        // Serializing and importing after the edit checks that the import keeps runtime changes,
        // not just generator output.
        vo.SetLocal((0, 2, 0), BlockType.Air); // mined before saving: the import keeps it mined
        vo.OnBeforeSerialize();
        vo.ImportData(W.Get<VoxelContainer.SerializedVoxelData[]>(vo, "serializedData"));

        Assert.True(VisibleFaces(solid).SetEquals(MeshFaces(vo, 1)));
        var copy = Object.Instantiate(vo.gameObject).GetComponent<VoxelObject>();
        Host.Step(3);

        // The copy made by Instantiate must match cell for cell over a box one cell beyond the
        // solid, and have the same chunks and faces.
        Assert.All(Box((-3, -1, -2), (2, 2, 1)), p => Assert.Equal(vo.GetLocal(p).blockType, copy.GetLocal(p).blockType));
        Assert.Equal(BlockType.Stone, copy.GetLocal((-2, 0, -1)).blockType);
        Assert.True(VisibleFaces(solid).SetEquals(MeshFaces(copy, 1)));
        Assert.Equal(Chunks(vo).Length, Chunks(copy).Length);
    }

    [Fact]
    public void ActiveVoxelsSpendOneEnergyPerTickAndStopAtZero()
    {
        var vo = Make(new Int3[] { (0, 0, 0) }, energy: 2);
        // At a 0.01 tick time, energy is still 2 after the first frame and then drops one per
        // frame. It stays at 0 rather than wrapping the byte, and the block type never changes.
        vo.settings.tickTime = 0.01f;
        var seen = new List<int>();
        for (int i = 0; i < 5; i++)
        {
            Host.Step(1);
            seen.Add(vo.GetLocal((0, 0, 0)).energy);
        }

        Assert.Equal(new[] { 2, 1, 0, 0, 0 }, seen);
        Assert.Equal(BlockType.Stone, vo.GetLocal((0, 0, 0)).blockType);
    }

    /// <summary>
    /// Corner i takes the max x when bit 0 is set, the max y when bit 1 is set and the max z when
    /// bit 2 is set. The index list gives two triangles per side.
    /// </summary>
    static Mesh BoxMesh(Vector3 min, Vector3 max)
    {
        var mesh = new Mesh();
        mesh.vertices = Enumerable.Range(0, 8).Select(i => new Vector3(
            (i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z)).ToArray();
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        return mesh;
    }

    [Fact]
    public void AnimatedMeshVoxelsFillTheBakedShapeAndFollowIt()
    {
        var go = new GameObject("Animated");
        go.SetActive(false);
        var rend = go.AddComponent<SkinnedMeshRenderer>();
        rend.sharedMesh = BoxMesh(new Vector3(-1.3f, -0.7f, -0.9f), new Vector3(1.2f, 0.8f, 1.1f));
        var anim = go.AddComponent<VoxelizeAnimatedMesh>();
        Field(anim, "originalRend", rend);
        Field(anim, "settings", new VoxelObject.MeshedVoxelSettings { chunkSize = 4, voxelScale = 0.5f, updatesPerFrame = 64 });
        go.SetActive(true);
        Host.Step(3);

        Assert.False(rend.enabled);
        // The expected cells have centres inside the baked box. For example, x -1.3 / 0.5 = -2.6
        // to 1.2 / 0.5 = 2.4 keeps cells -2..2. The source renderer is switched off once the
        // voxels replace it.
        Assert.True(VisibleFaces(Box((-2, -1, -1), (2, 1, 2)).ToHashSet()).SetEquals(MeshFaces(anim, 0.5f)));
        // After the mesh changes, the voxels must follow: x 0.2..4.8 gives cells 1..4, y -0.4..1.4
        // gives 0..1 and z -0.4..0.6 gives 0.
        rend.sharedMesh = BoxMesh(new Vector3(0.1f, -0.2f, -0.2f), new Vector3(2.4f, 0.7f, 0.3f));
        Host.Step(3);

        Assert.True(VisibleFaces(Box((1, 0, 0), (4, 1, 0)).ToHashSet()).SetEquals(MeshFaces(anim, 0.5f)));
    }
}
