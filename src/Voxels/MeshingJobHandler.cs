/*
 * Builds render and collider data for one cube-shaped voxel chunk inside a Burst job, then hands
 * the results to Unity objects on the main thread. The job reads a voxel grid padded by one cell
 * on every side (dataSize = chunkSize + 2). A flood fill marks empty cells reachable from the
 * border in vis. Faces are greedy-merged into quads only where they face such cells, and box
 * colliders are greedy-grown through cells vis leaves at 0. FillMesh and UpdateColliders then move
 * the output into a Mesh and BoxColliders, and Dispose waits for the job and frees the native
 * containers.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Utilities;

using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Voxels
{
    public partial class MeshingJobHandler : System.IDisposable
    {
        [BurstCompile]
        partial struct MeshingJob : IJob
        {
            /// <summary>
            /// Writable mesh data consumed by Mesh.ApplyAndDisposeWritableMeshData in FillMesh;
            /// that call disposes it, which meshDisposed records so Dispose skips it.
            /// </summary>
            public Mesh.MeshDataArray MeshDataArray;
            /// <summary>
            /// Quad output written by CreateQuad: four vertices, normals and uvs per quad, plus six
            /// indices stored as ushort positions into vertices.
            /// </summary>
            public NativeList<float3> vertices;
            public NativeList<ushort> triangles;
            public NativeList<float3> normals;
            public NativeList<float2> uvs;
            /// <summary>
            /// Padded grid of dataSize cubed cells, indexed x + dataSize*(y + dataSize*z), where
            /// cell (1,1,1) holds the chunk's first voxel.
            /// </summary>
            [ReadOnly] public NativeArray<Voxel> data;
            /// <summary>
            /// Same padded layout as data; CalculateVisibility sets 1 on empty cells it reaches
            /// from the border and leaves every cell it does not reach unchanged.
            /// </summary>
            public NativeArray<byte> vis; //0 = unknown, 1 = visible
            /// <summary>
            /// Work queue for the breadth-first flood fill; CalculateVisibility drains it before
            /// returning.
            /// </summary>
            public NativeQueue<int3> visQueue;

            /// <summary>
            /// Flat list of box corners in chunk-local scaled units, two entries per box: the min
            /// at 2i and the max at 2i+1.
            /// </summary>
            public NativeList<float3> colliderMinMaxes;

            /// <summary>
            /// Chunk coordinate; times chunkSize it gives the world voxel position of the chunk's
            /// first voxel, which Get, GetVis and CreateQuad subtract.
            /// </summary>
            public Int3 chunkPos;
            public int chunkSize;
            public int realChunkSize;
            public int lodLevel;
            /// <summary>
            /// Edge length of one voxel in mesh units; every vertex and collider corner is
            /// multiplied by it.
            /// </summary>
            public float voxelScale;
            public int dataSize;
            public bool generateColliders;

            /// <summary>
            /// Builds the mesh, then box colliders from its visibility when generateColliders is set.
            /// </summary>
            public void Execute()
            {
                CreateChunkMesh();
                if (generateColliders) CreateColliders();
            }

            /// <summary>
            /// Visits every chunk-local cell in y, x, z order and tries to start a box at each cell
            /// not yet covered, so boxes never overlap; filled uses the same x + chunkSize*(y +
            /// chunkSize*z) index as GreedyCollider.
            /// </summary>
            private void CreateColliders()
            {
                NativeBitArray filled = new NativeBitArray(chunkSize * chunkSize * chunkSize, Allocator.Temp);

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        for (int z = 0; z < chunkSize; z++)
                        {
                            if (filled.IsSet(x + chunkSize * (y + chunkSize * z)))
                                continue;
                            GreedyCollider(new int3(x, y, z), filled);
                        }
                    }
                }
            }

            /// <summary>
            /// Grows one axis-aligned box from minPos through cells whose vis is 0 and that no
            /// earlier box covers. It grows along z first, then along x at that z length, then
            /// along y with that x-z slab. Each axis stops at the first blocked cell or at the
            /// chunk edge. Example with chunkSize 4: if cells z 0..2 at x 0, y 0 are free and z 3
            /// is visible air, boxSize.z becomes 3 and maxPos.z becomes 3.
            /// </summary>
            private void GreedyCollider(int3 minPos, NativeBitArray filled)
            {
                int chunkSize = this.chunkSize;
                float voxelScale = this.voxelScale;
                
                // Reuse data array from mesh generation
                int dataSize = chunkSize + 2;
                NativeArray<byte> vis = this.vis;

                // Shifts chunk-local coordinates by one into the padded vis grid, so neighbours at
                // -1 or chunkSize still land on border cells.
                byte GetVis(in int3 pos)
                {
                    int3 offset = pos + new int3(1, 1, 1);
                    return vis[offset.x + dataSize * (offset.y + dataSize * offset.z)];
                }

                // Skip voxels whose neighbours are all hidden
                int3 testPos;
                {
                    // A box may only start next to at least one face-neighbour marked visible; a
                    // cell whose six neighbours are all 0 returns without adding a box.
                    testPos = minPos + new int3(1, 0, 0);
                    if (GetVis(testPos) == 0)
                    {
                        testPos = minPos + new int3(-1, 0, 0);
                        if (GetVis(testPos) == 0)
                        {
                            testPos = minPos + new int3(0, 1, 0);
                            if (GetVis(testPos) == 0)
                            {
                                testPos = minPos + new int3(0, -1, 0);
                                if (GetVis(testPos) == 0)
                                {
                                    testPos = minPos + new int3(0, 0, 1);
                                    if (GetVis(testPos) == 0)
                                    {
                                        testPos = minPos + new int3(0, 0, -1);
                                        if (GetVis(testPos) == 0)
                                        {
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                int3 maxPos = new int3(chunkSize, chunkSize, chunkSize);
                int3 boxSize = new int3(0, 0, 0);
                bool earlyQuit = false;
                for (int y = minPos.y; y < maxPos.y; y++)
                {
                    for (int x = minPos.x; x < maxPos.x; x++)
                    {
                        for (int z = minPos.z; z < maxPos.z; z++)
                        {
                            // The first row (x and y at their minimum) sets the z extent: it
                            // counts free cells and clamps maxPos.z at the first blocked one.
                            if (x == minPos.x && y == minPos.y)
                            {
                                testPos = new int3(x, y, z);
                                if (GetVis(testPos) == 0 && !filled.IsSet(x + chunkSize * (y + chunkSize * z)))
                                {
                                    boxSize.z++;
                                }
                                else
                                {
                                    maxPos.z = minPos.z + boxSize.z;
                                    break;
                                }
                            }
                            else
                            {
                                // Every other row must be free across the whole z range, otherwise
                                // growth along the current axis stops.
                                testPos = new int3(x, y, z);
                                if (GetVis(testPos) != 0 || filled.IsSet(x + chunkSize * (y + chunkSize * z)))
                                {
                                    earlyQuit = true;
                                    break;
                                }
                            }
                        }
                        if (earlyQuit)
                        {
                            // On the first y layer a blocked row fixes the x extent and the loop
                            // moves to the next layer; on later layers it also ends growth along
                            // y.
                            maxPos.x = math.max(1, minPos.x + boxSize.x);
                            if (y != minPos.y)
                                break;
                            earlyQuit = false;
                            break;
                        }
                        // boxSize.x counts only rows accepted on the first layer; later layers
                        // reuse that width.
                        if (y == minPos.y)
                            boxSize.x++;
                    }
                    if (earlyQuit)
                    {
                        maxPos.y = math.max(1, minPos.y + boxSize.y);
                        break;
                    }
                    boxSize.y++;
                }

                // Boxes cannot be 0 in size in any direction.
                if (math.any(boxSize == new int3(0, 0, 0)))
                {
                    // Reached when minPos itself is not free, because the first row then counts
                    // zero z cells.
                    return;
                }
                
                // Flag voxels as filled
                for (int y = minPos.y; y < maxPos.y; y++)
                {
                    for (int x = minPos.x; x < maxPos.x; x++)
                    {
                        for (int z = minPos.z; z < maxPos.z; z++)
                        {
                            filled.Set(x + chunkSize * (y + chunkSize * z), true);
                        }
                    }
                }

                // Add collider min max floats
                colliderMinMaxes.Add((minPos - 0.5f) * voxelScale);
                // Subtracting 0.5 moves from voxel centres to voxel corners, so a box over cells
                // 0..2 spans -0.5 to 2.5 before scaling.
                colliderMinMaxes.Add((maxPos - 0.5f) * voxelScale);
            }

            /// <summary>
            /// Breadth-first flood fill over the padded grid. Every empty (BlockType.NULL) cell on
            /// the six outer faces is seeded, and each dequeued cell then queues its empty
            /// face-neighbours. Air connected to the border through faces gets 1, while enclosed
            /// cavities are not touched.
            /// </summary>
            private void CalculateVisibility(int dataSize, NativeArray<Voxel> data)
            {
                // Local functions in a struct cannot use its fields, so the containers are copied (they share memory).
                NativeArray<byte> vis = this.vis; NativeQueue<int3> visQueue = this.visQueue;
                byte GetVis(int3 pos)
                {
                    return vis[pos.x + dataSize * (pos.y + dataSize * pos.z)];
                }
                void SetVis(int3 pos, byte b)
                {
                    vis[pos.x + dataSize * (pos.y + dataSize * pos.z)] = b;
                }
                BlockType GetVal(int3 pos)
                {
                    return data[pos.x + dataSize * (pos.y + dataSize * pos.z)].blockType;
                }
                // Rejects out-of-range, non-empty and already-marked cells; marking before
                // enqueueing keeps any cell from being queued twice.
                void TryQueue(int3 pos)
                {
                    if (pos.x < 0 || pos.y < 0 || pos.z < 0 ||
                        pos.x >= dataSize || pos.y >= dataSize || pos.z >= dataSize)
                        return;
                    if (GetVal(pos) != BlockType.NULL)
                        return;
                    if (GetVis(pos) == 1)
                        return;
                    SetVis(pos, 1);
                    visQueue.Enqueue(pos);
                }

                // The two loops cover all dataSize squared cells of each outer face; edge and
                // corner cells are offered more than once, but TryQueue ignores repeats.
                for (int x = 0; x < dataSize; x++)
                {
                    for (int y = 0; y < dataSize; y++)
                    {
                        TryQueue(new int3(0, x, y));
                        TryQueue(new int3(x, 0, y));
                        TryQueue(new int3(x, y, 0));

                        TryQueue(new int3(dataSize - 1, x, y));
                        TryQueue(new int3(x, dataSize - 1, y));
                        TryQueue(new int3(x, y, dataSize - 1));
                    }
                }

                while (visQueue.Count > 0)
                {
                    // For each direction
                    int3 pos = visQueue.Dequeue();
                    TryQueue(pos + new int3(1, 0, 0));
                    TryQueue(pos + new int3(0, 1, 0));
                    TryQueue(pos + new int3(0, 0, 1));
                    TryQueue(pos - new int3(1, 0, 0));
                    TryQueue(pos - new int3(0, 1, 0));
                    TryQueue(pos - new int3(0, 0, 1));
                }
            }

            /// <summary>
            /// Emits the faces pointing toward -forward for every voxel of the chunk, one slice at
            /// a time along forward. startPos and the i * forward offsets are world voxel
            /// positions, and side1 and side2 span each slice. A face is drawn only for a non-empty
            /// voxel whose -forward neighbour is marked visible. Equal adjacent faces in a slice
            /// are merged into one quad.
            /// </summary>
            void MeshChunkFromSide(
                NativeArray<Voxel> data,
                NativeList<float3> vertices,
                NativeList<ushort> triangles,
                NativeList<float3> normals,
                NativeList<float2> uvs,
                int3 chunkPos,
                int3 startPos,
                int3 forward,
                int3 side1,
                int3 side2)
            {
                // Get visual data
                int chunkSize = this.chunkSize;
                float voxelScale = this.voxelScale;
                int dataSize = chunkSize + 2;
                NativeArray<byte> vis = this.vis;

                // Converts a world voxel position to the padded index by subtracting the chunk
                // origin, then adding 1 for the border.
                Voxel Get(in int3 pos)
                {
                    int3 offset = pos - chunkPos * chunkSize + new int3(1, 1, 1);
                    return data[offset.x + dataSize * (offset.y + dataSize * offset.z)];
                }
                byte GetVis(in int3 pos)
                {
                    int3 offset = pos - chunkPos * chunkSize + new int3(1, 1, 1);
                    return vis[offset.x + dataSize * (offset.y + dataSize * offset.z)];
                }
                // Takes the world position of the quad's first voxel and makes it chunk-local. It
                // then steps half a voxel back along side1, side2 and forward to reach the corner
                // of that voxel's -forward face.
                void CreateQuad(float3 at, in Voxel voxel, int size1, int size2)
                {
                    at -= chunkPos * chunkSize;
                    at -= (side1 + side2 + forward) * 0.5f;
                    ushort a, b, c, d;
                    vertices.Add(at * voxelScale);
                    vertices.Add((at + size1 * side1) * voxelScale);
                    vertices.Add((at + size1 * side1 + size2 * side2) * voxelScale);
                    vertices.Add((at + size2 * side2) * voxelScale);
                    // UV x carries the block type and UV y the integrity, each plus 0.1, identical
                    // on all four corners.
                    uvs.Add(new float2((byte)voxel.blockType + 0.1f, voxel.integrity + 0.1f));
                    uvs.Add(new float2((byte)voxel.blockType + 0.1f, voxel.integrity + 0.1f));
                    uvs.Add(new float2((byte)voxel.blockType + 0.1f, voxel.integrity + 0.1f));
                    uvs.Add(new float2((byte)voxel.blockType + 0.1f, voxel.integrity + 0.1f));
                    normals.Add(-forward);
                    normals.Add(-forward);
                    normals.Add(-forward);
                    normals.Add(-forward);

                    // Winding for triangles.
                    a = (ushort)(vertices.Length - 4);
                    b = (ushort)(vertices.Length - 3);
                    c = (ushort)(vertices.Length - 2);
                    d = (ushort)(vertices.Length - 1);
                    // Indices a, b, c and a, c, d split the quad into two triangles sharing the
                    // a-c diagonal.
                    triangles.Add(a);
                    triangles.Add(b);
                    triangles.Add(c);
                    triangles.Add(a);
                    triangles.Add(c);
                    triangles.Add(d);
                }

                // One bit per cell of a slice, indexed y + chunkSize*x, cleared at the start of
                // every slice.
                NativeBitArray filled = new NativeBitArray(chunkSize * chunkSize, Allocator.Temp);
                for (int i = 0; i < chunkSize; i++)
                {
                    filled.SetBits(0, false, filled.Length);
                    for (int x = 0; x < chunkSize; x++)
                    {
                        for (int y = 0; y < chunkSize; y++)
                        {
                            if (filled.IsSet(y + chunkSize * x))
                                continue;
                            
                            // Greedy
                            int i1 = 0, i2 = 0;
                            int max2 = chunkSize;
                            int3 basePos = startPos + side1 * x + side2 * y + (i * forward);
                            int3 start = basePos;
                            Voxel found = Get(start);
                            // Empty voxels and faces against non-visible cells are marked as done
                            // so later starts skip them.
                            if (found == BlockType.NULL || GetVis(start - forward) == 0)
                            {
                                filled.Set(y + chunkSize * x, true);
                                continue;
                            }
                            bool earlyQuit = false;
                            // The first row (p == x) runs along side2 until a mismatch, fixing
                            // width i2 and limit max2. Each later row is accepted only if all its
                            // cells up to max2 match, else growth along side1 stops. Example: two
                            // rows of 3 matching cells, then a row whose second cell differs, give
                            // i1 = 2 and i2 = 3.
                            for (int p = x; p < chunkSize; p++)
                            {
                                for (int q = y; q < max2; q++)
                                {
                                    basePos = startPos + side1 * p + side2 * q + (i * forward);
                                    // A cell joins only when its voxel equals found, its -forward
                                    // neighbour is visible, and no earlier quad in this slice took
                                    // it.
                                    if (Get(basePos).Equals(found) && (GetVis(basePos - forward) != 0) && !filled.IsSet(q + chunkSize * p))
                                    {
                                        if (i2 != q - y) continue;
                                        i2++;
                                    }
                                    else
                                    {
                                        if (i2 > q - y)
                                        {
                                            earlyQuit = true;
                                            break;
                                        }
                                        max2 = q;
                                        break;
                                    }
                                }
                                if (earlyQuit)
                                    break;
                                i1++;
                            }
                            //Mark as filled
                            for (int p = x; p < x + i1; p++)
                            {
                                for (int q = y; q < y + i2; q++)
                                {
                                    filled.Set(q + chunkSize * p, true);
                                }
                            }

                            // Create quad
                            CreateQuad(start, found, i1 == 0 ? 1 : i1, i2);
                        }
                    }
                }
                filled.Dispose();
            }

            struct Vertex
            {
#pragma warning disable 649
                public float3 position;
                public float3 normal;
                public float2 uv;
#pragma warning restore 649
            }
        }

        MeshingJob job;
        bool started;

        bool wasEmpty;
        bool wasSynchronous;

        /// <summary>
        /// Synchronous and empty runs report done at once. Otherwise, once the scheduled job has
        /// finished, Complete is called so the main thread may read the job's containers. Before
        /// that, and before the job has started, it returns false.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                if (wasSynchronous) return true;
                if (wasEmpty) return true;
                if (started && handle.IsCompleted)
                {
                    handle.Complete();
                    return true;
                }
                return false;
            }
        }
        JobHandle handle;

        public Int3 ChunkPos => job.chunkPos;
        bool meshDisposed = false;
        /// <summary>
        /// Moves the job's mesh data into mesh, creating one when none is passed, and names it
        /// after the chunk coordinate. Bounds are set by hand because recalculation is turned off:
        /// on every axis they run from -0.5 voxel to chunkSize + 0.5 voxels, e.g. -0.5 to 16.5 for
        /// chunkSize 16 and voxelScale 1.
        /// </summary>
        public Mesh FillMesh(Mesh mesh = null)
        {
            if (mesh == null)
                mesh = new Mesh();
            mesh.name = job.chunkPos.ToString();
            Mesh.ApplyAndDisposeWritableMeshData(job.MeshDataArray, mesh,
                MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds);
            var bounds = new Bounds();
            bounds.min = Vector3.zero - Vector3.one * job.voxelScale * 0.5f;
            bounds.max = Vector3.one * job.chunkSize * job.voxelScale + Vector3.one * job.voxelScale * 0.5f;
            mesh.bounds = bounds;
            // The apply call already disposed the writable data, so Dispose must not dispose it
            // again.
            meshDisposed = true;
            return mesh;
        }

        /// <summary>
        /// Reuses the BoxColliders already on go in order, adds components when more boxes are
        /// needed and removes the surplus. Example: min (-0.5,-0.5,-0.5) and max (2.5,0.5,0.5) give
        /// center (1,0,0) and size (3,1,1).
        /// </summary>
        public void UpdateColliders(GameObject go)
        {
            BoxCollider[] colliders = go.GetComponents<BoxCollider>();
            int colliderCount = job.colliderMinMaxes.Length / 2;
            for (int i = 0; i < colliderCount; i++)
            {
                BoxCollider c;
                // BoxCollider found
                if (i < colliders.Length)
                    c = colliders[i];
                else
                    c = go.AddComponent<BoxCollider>();
                float3 min = job.colliderMinMaxes[2 * i];
                float3 max = job.colliderMinMaxes[2 * i + 1];
                c.center = (Vector3)(min + max) / 2;
                c.size = max - min;
            }
            for (int i = colliderCount; i < colliders.Length; i++)
            {
                // Destroy is deferred and only allowed in play mode; outside it the editor needs
                // DestroyImmediate.
                if (Application.isPlaying)
                    Object.Destroy(colliders[i]);
                else
                    Object.DestroyImmediate(colliders[i]);
            }
        }

        public JobHandle GetHandle()
        {
            return handle;
        }

        Allocator selectedAllocator;
        /// <summary>
        /// False for empty runs; otherwise checks the first mesh of the written data for vertices.
        /// </summary>
        public bool HasMesh => !wasEmpty && job.MeshDataArray[0].vertexCount > 0;
        public int LodLevel { get; private set; }

        /// <summary>
        /// Waits for the job first so no container is freed while it may still be in use. The
        /// IsCreated checks skip containers that were never allocated.
        /// </summary>
        public void Dispose()
        {
            handle.Complete();
            if (job.vis.IsCreated)
                job.vis.Dispose();
            if (job.visQueue.IsCreated)
                job.visQueue.Dispose();
            if (job.vertices.IsCreated)
                job.vertices.Dispose();
            if (job.triangles.IsCreated)
                job.triangles.Dispose();
            if (job.normals.IsCreated)
                job.normals.Dispose();
            if (job.uvs.IsCreated)
                job.uvs.Dispose();
            if (job.data.IsCreated)
                job.data.Dispose();
            if (job.colliderMinMaxes.IsCreated)
                job.colliderMinMaxes.Dispose();
            if (!meshDisposed)
            {
                meshDisposed = true;
                job.MeshDataArray.Dispose();
            }
        }
    }
}
