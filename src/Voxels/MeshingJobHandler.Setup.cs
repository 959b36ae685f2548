using UnityEngine;
using UnityEngine.Rendering;
using Utilities;

using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace Voxels
{
    public partial class MeshingJobHandler
    {
        partial struct MeshingJob
        {
            /// <summary>
            /// Meshes the faces of every side that face reachable air and writes them into
            /// MeshDataArray[0]. The front of each quad faces its normal, -forward of its pass.
            /// </summary>
            private void CreateChunkMesh()
            {
                CalculateVisibility(dataSize, data);

                int3 origin = chunkPos * chunkSize;
                int last = chunkSize - 1;
                int3 right = new int3(1, 0, 0), up = new int3(0, 1, 0), front = new int3(0, 0, 1);
                // side1 x side2 points along -forward, so the triangles a, b, c wind toward the normal.
                MeshChunkFromSide(data, vertices, triangles, normals, uvs, chunkPos, origin, right, front, up);
                MeshChunkFromSide(data, vertices, triangles, normals, uvs, chunkPos, origin + right * last, -right, up, front);
                MeshChunkFromSide(data, vertices, triangles, normals, uvs, chunkPos, origin, up, right, front);
                MeshChunkFromSide(data, vertices, triangles, normals, uvs, chunkPos, origin + up * last, -up, front, right);
                MeshChunkFromSide(data, vertices, triangles, normals, uvs, chunkPos, origin, front, up, right);
                MeshChunkFromSide(data, vertices, triangles, normals, uvs, chunkPos, origin + front * last, -front, right, up);

                var meshData = MeshDataArray[0];
                meshData.SetVertexBufferParams(vertices.Length,
                    new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3),
                    new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3),
                    new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 2));
                var vertexData = meshData.GetVertexData<Vertex>();
                for (int i = 0; i < vertices.Length; i++)
                    vertexData[i] = new Vertex { position = vertices[i], normal = normals[i], uv = uvs[i] };

                meshData.SetIndexBufferParams(triangles.Length, IndexFormat.UInt16);
                var indexData = meshData.GetIndexData<ushort>();
                for (int i = 0; i < triangles.Length; i++)
                    indexData[i] = triangles[i];

                meshData.subMeshCount = 1;
                meshData.SetSubMesh(0, new SubMeshDescriptor(0, triangles.Length),
                    MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontRecalculateBounds);
            }
        }

        /// <summary>
        /// Copies the chunk plus a one-cell border, one sample every lodLevel voxels, and starts the
        /// job: at once when synchronous, not at all when the chunk holds no solid voxel. The
        /// containers are created either way, so the handler can always be read and disposed.
        /// </summary>
        public MeshingJobHandler(Int3 chunkPos, int chunkSize, float voxelScale, VoxelContainer voxels,
            bool generateColliders, int lodLevel, bool synchronous)
        {
            LodLevel = lodLevel;
            wasSynchronous = synchronous;
            selectedAllocator = synchronous ? Allocator.TempJob : Allocator.Persistent;

            int cells = chunkSize / lodLevel;
            int dataSize = cells + 2;
            job = new MeshingJob
            {
                MeshDataArray = Mesh.AllocateWritableMeshData(1),
                vertices = new NativeList<float3>(selectedAllocator),
                triangles = new NativeList<ushort>(selectedAllocator),
                normals = new NativeList<float3>(selectedAllocator),
                uvs = new NativeList<float2>(selectedAllocator),
                data = new NativeArray<Voxel>(dataSize * dataSize * dataSize, selectedAllocator, NativeArrayOptions.UninitializedMemory),
                vis = new NativeArray<byte>(dataSize * dataSize * dataSize, selectedAllocator),
                visQueue = new NativeQueue<int3>(selectedAllocator),
                colliderMinMaxes = new NativeList<float3>(selectedAllocator),
                chunkPos = chunkPos,
                chunkSize = cells,
                realChunkSize = chunkSize,
                lodLevel = lodLevel,
                voxelScale = voxelScale * lodLevel,
                dataSize = dataSize,
                generateColliders = generateColliders
            };

            // Cell (x, y, z) of the bordered volume samples voxel origin + (x - 1, y - 1, z - 1) * lodLevel.
            var origin = chunkPos * chunkSize;
            bool empty = true;
            for (int z = 0; z < dataSize; z++)
            {
                for (int y = 0; y < dataSize; y++)
                {
                    for (int x = 0; x < dataSize; x++)
                    {
                        var voxel = voxels.Get(new Int3(origin.x + (x - 1) * lodLevel,
                            origin.y + (y - 1) * lodLevel, origin.z + (z - 1) * lodLevel));
                        job.data[x + dataSize * (y + dataSize * z)] = voxel;
                        if (voxel != BlockType.NULL && x > 0 && y > 0 && z > 0 && x <= cells && y <= cells && z <= cells)
                            empty = false;
                    }
                }
            }

            wasEmpty = empty;
            if (empty)
                return;
            if (synchronous)
            {
                job.Run();
            }
            else
            {
                handle = job.Schedule();
                started = true;
            }
        }
    }
}
