/*
 * Turns voxel changes into chunk meshes and chunk GameObjects under one parent transform, with
 * level of detail chosen by distance. UpdateMeshes and TriggerMeshingAt put chunk positions into a
 * high- or low-priority dirty set, and SetVisibility moves chunks between those sets when the view
 * changes. UpdateMeshes then starts MeshingJobHandlers within a budget. CheckPendingMeshes later
 * collects the finished jobs and creates or updates each chunk's GameObject, mesh and colliders.
 * Dispose releases jobs still pending; DestroyMeshes removes chunk objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using Utilities;
using Int3 = Utilities.Int3;

namespace Voxels {
    public partial class VoxelMesher : IDisposable {
        /// <summary>
        /// Starts at int.MaxValue, so every chunk gets level of detail 1 until SetVisibility is
        /// called.
        /// </summary>
        private int visibilityRange = int.MaxValue;
        /// <summary>
        /// Maps chunk positions to their ChunkTag; CheckPendingMeshes and SetVisibility treat a
        /// null value like a missing chunk.
        /// </summary>
        private Dictionary<Int3, ChunkTag> spawnedChunks = new Dictionary<Int3, ChunkTag>();

        /// <summary>
        /// Chunks waiting for meshing that are served first within the budget.
        /// </summary>
        private HashSet<Int3> dirtyChunks = new HashSet<Int3>();
        /// <summary>
        /// Chunks waiting for meshing that only get the budget left after dirtyChunks.
        /// </summary>
        private HashSet<Int3> lowPriorityDirtyChunks = new HashSet<Int3>();
        /// <summary>
        /// Jobs already started; they are removed only when CheckPendingMeshes finds them complete.
        /// </summary>
        private List<MeshingJobHandler> pendingChunks = new List<MeshingJobHandler>();

        private Transform transform;
        private Material material;
        private int chunkSize;
        private float voxelScale;
        private ColliderType colliderType;

        private Int3 halfChunk => (chunkSize / 2, chunkSize / 2, chunkSize / 2);

        /// <summary>
        /// Counts both queued chunks and running jobs, so it reaches zero only after
        /// CheckPendingMeshes has collected every job.
        /// </summary>
        public int DirtyChunkCount => dirtyChunks.Count + lowPriorityDirtyChunks.Count + pendingChunks.Count;

        private Int3 visibilityCenter;

        public VoxelMesher(Transform transform, Material material, int chunkSize, float voxelScale,
            ColliderType colliderType) {
            // Chunk objects already under the transform are taken over here; Dictionary.Add throws
            // if two children carry the same Position.
            foreach (Transform child in transform) {
                var chunk = child.GetComponent<ChunkTag>();
                if (chunk != null) {
                    spawnedChunks.Add(chunk.Position, chunk);
                }
            }

            this.transform = transform;
            this.material = material;
            this.chunkSize = chunkSize;
            this.voxelScale = voxelScale;
            this.colliderType = colliderType;
        }

        /// <summary>
        /// Marks only the voxel's own chunk, at high priority whatever its level of detail, without
        /// the neighbour check done in UpdateMeshes.
        /// </summary>
        public void TriggerMeshingAt(in Int3 pos) {
            var chunkPos = ConvertToChunkPos(pos);

            dirtyChunks.Add(chunkPos);
        }

        /// <summary>
        /// Chunks now needing level 1 are promoted, and spawned chunks whose stored level no longer
        /// matches are queued again.
        /// </summary>
        public void SetVisibility(Int3 newCenterPos, int newRange) {
            visibilityCenter = newCenterPos;
            visibilityRange = newRange;

            // Get chunks that need to be added to dirty queue
            List<Int3> hotDirty = new List<Int3>();
            foreach (var coldChunk in lowPriorityDirtyChunks) {
                if (GetLodLevel(coldChunk) == 1) {
                    hotDirty.Add(coldChunk);

                    dirtyChunks.Add(coldChunk);
                }
            }

            // Remove hot chunks from low priority afterwards, so we don't mess with the Enumerator of lowPriorityDirtyChunks
            lowPriorityDirtyChunks.ExceptWith(hotDirty);

            foreach (var chunk in spawnedChunks) {
                var lodLevel = GetLodLevel(chunk.Key);

                // `is null` bypasses Unity's overloaded equality, so this matches only entries
                // holding a null reference.
                if (chunk.Value is null) {
                    lowPriorityDirtyChunks.Add(chunk.Key);
                    // Affected chunks are marked as dirty
                    continue;
                }

                // A stored level above the new one means the chunk now needs finer detail, so it
                // is queued at high priority; a coarser need waits at low priority; an equal level
                // is left alone.
                if (chunk.Value.LodLevel > lodLevel) {
                    dirtyChunks.Add(chunk.Key);
                    // Affected chunks are marked as dirty
                    continue;
                }
                
                if (chunk.Value.LodLevel < lodLevel) {
                    lowPriorityDirtyChunks.Add(chunk.Key);
                    // Affected chunks are marked as dirty
                } 
            }
        }
        
        /// <summary>
        /// With onlyAlreadyStarted set, no new jobs start and only finished ones are collected;
        /// jobs that are not yet complete stay pending.
        /// </summary>
        public void ForceCompletion(VoxelContainer voxels, bool onlyAlreadyStarted = false) {
            if (!onlyAlreadyStarted)
                UpdateMeshes(voxels, 65536f, true);
            CheckPendingMeshes();
        }
        
        /// <summary>
        /// Rounds the quotient toward negative infinity. For example FloorDiv(-1, 16): -1 / 16 is
        /// 0, the signs differ and the remainder is not zero, so the result is -1. For
        /// FloorDiv(-16, 16) the remainder is 0, so the result stays -1.
        /// </summary>
        private static int FloorDiv(int a, int b) {
            return a / b - Convert.ToInt32(a < 0 ^ b < 0 && a % b != 0);
        }

        public void UpdateMeshes(VoxelContainer voxels, float maxCount, bool forceUpdate = false) {
            // Get affected chunks from voxel changes
            foreach (var affectedChunk in voxels.CurrentChangeHistory().
                         SelectMany(voxelPos => {
                             int3 chunkPos = ConvertToChunkPos(voxelPos);
                             
                             // As a change order in a chunk updates the surfaces of the neighbouring chunks,
                             // we have to mark all potentially affected chunks as dirty
                             var xNeighbours = (voxelPos.x % chunkSize == 0) || ((voxelPos.x + 1) % chunkSize == 0);
                             var yNeighbours = (voxelPos.y % chunkSize == 0) || ((voxelPos.y + 1) % chunkSize == 0);
                             var zNeighbours = (voxelPos.z % chunkSize == 0) || ((voxelPos.z + 1) % chunkSize == 0);

                             int3[] affectedChunks =
                                 new int3[xNeighbours.Times(2).Plus(1) * yNeighbours.Times(2).Plus(1) *
                                          zNeighbours.Times(2).Plus(1)];

                             int index = 0;
                             for (int x = xNeighbours.Times(-1);
                                  x <= 1;
                                  x += xNeighbours.Times(-1).Plus(2))
                             for (int y = yNeighbours.Times(-1);
                                  y <= 1;
                                  y += yNeighbours.Times(-1).Plus(2))
                             for (int z = zNeighbours.Times(-1);
                                  z <= 1;
                                  z += zNeighbours.Times(-1).Plus(2)) {
                                 // Offsets are added to the voxel's chunk, and Distinct below
                                 // drops chunks reached from several voxels.
                                 affectedChunks[index] = chunkPos + new int3(x, y, z);
                                 index++;
                             }

                             return affectedChunks;
                         }).Distinct()) {
                // Chunks coarser than full detail go to the low-priority set.
                if (GetLodLevel(affectedChunk) > 1) {
                    lowPriorityDirtyChunks.Add(affectedChunk);
                } else {
                    dirtyChunks.Add(affectedChunk);
                }
            }

            // Budget is counted in units of chunkSize, and running jobs use part of it. Example:
            // maxCount 4, chunkSize 16 and 2 pending jobs give 64 - 32 = 32.
            var meshingBudget = (int) math.round(maxCount * chunkSize) - pendingChunks.Count * chunkSize;

            // Switch for the different chunk mesh prioritisations
            CommenceMeshingChunks(dirtyChunks, voxels, forceUpdate, ref meshingBudget);
            CommenceMeshingChunks(lowPriorityDirtyChunks, voxels, forceUpdate, ref meshingBudget);
        }

        private void CommenceMeshingChunks(HashSet<Int3> chunks, VoxelContainer voxels, bool forceUpdate,
            ref int meshingBudget) {
            // The budget is only checked before a job starts, so the last job may push it below
            // zero.
            while (meshingBudget > 0 && chunks.Count > 0) {
                // HashSet gives no ordering, so which dirty chunk is taken first is not fixed.
                var chunkPos = chunks.First();
                chunks.Remove(chunkPos);
                var lodLevel = GetLodLevel(chunkPos);

                // Box colliders are requested only at full detail.
                var useBoundingBox = colliderType == ColliderType.Box && lodLevel == 1;

                // The last argument is true when forced or when chunkSize / lodLevel is 6 or less,
                // e.g. chunkSize 16 at level 4 gives 4.
                var meshingJobHandler = new MeshingJobHandler(chunkPos, chunkSize, voxelScale, voxels, useBoundingBox,
                    lodLevel, forceUpdate || !(chunkSize / lodLevel > 6));

                pendingChunks.Add(meshingJobHandler);
                // Coarser chunks cost less. With chunkSize 16, a level 1 job costs 16 and a level
                // 4 job costs 4, so a budget of 32 starts two full-detail or eight level 4 chunks.
                meshingBudget -= chunkSize / lodLevel;
            }
        }

        private int GetLodLevel(Int3 chunkPos) {
            // Each whole multiple of visibilityRange doubles the level. With range 4 and distance
            // 9, the radius is 2, so the level is 4. The result is clamped to between 1 and
            // chunkSize.
            var affectedRadius = (int) (DistanceFromCenter(chunkPos) / visibilityRange);

            return math.clamp((int) math.round(math.pow(2f, affectedRadius)), 1, chunkSize);
        }

        public void DestroyMeshes() {
            spawnedChunks.Clear();
            // A copy is walked, since DestroyImmediate takes a child out of the transform at once.
            foreach (Transform child in transform.Cast<Transform>().ToList()) {
                var chunkTag = child.GetComponent<ChunkTag>();
                if (chunkTag != null) {
                    // Destroy only works in play mode, so edit mode uses DestroyImmediate.
                    if (Application.isPlaying)
                        UnityEngine.Object.Destroy(child.gameObject);
                    else {
                        UnityEngine.Object.DestroyImmediate(child.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Checks all created meshes and corresponding reserved arrays to see if they are finished, with the result
        /// that the ones that are get their MeshFilter filled and arrays enqueued to be released
        /// </summary>
        public void CheckPendingMeshes() {
            for (var i = 0; i < pendingChunks.Count; i++) {
                var meshingHandler = pendingChunks[i];

                if (!meshingHandler.IsComplete) continue;
                // The using block disposes the handler at the end of this pass, also when the body
                // continues early.
                using (meshingHandler) {
                    pendingChunks.RemoveAt(i);
                    // The index steps back so the item shifted into slot i after RemoveAt is not
                    // skipped.
                    i--;
                    var chunkPos = meshingHandler.ChunkPos;

                    // Unity's == also treats a destroyed ChunkTag as null, so a deleted chunk
                    // object is recreated.
                    if (!(spawnedChunks.TryGetValue(chunkPos, out var chunkData)) || chunkData == null) {
                        // check if this needs gameObject or not
                        if (!meshingHandler.HasMesh && meshingHandler.LodLevel == 1) {
                            // a new chunk with nothing to show needs no gameObject; go on with the next one
                            spawnedChunks.Remove(chunkPos);
                            // An empty chunk at level 1 gets no GameObject, while an empty coarser
                            // chunk still does.
                            continue;
                        }

                        // create new GameObject for mesh
                        var newChunk = new GameObject($"Chunk {chunkPos}");
                        newChunk.layer = transform.gameObject.layer;
                        newChunk.tag = transform.gameObject.tag;
                        // With worldPositionStays false the chunk is placed by the local position
                        // set below.
                        newChunk.transform.SetParent(transform, false);
                        // add MeshRenderer/MeshFilter to store the mesh
                        newChunk.AddComponent<MeshRenderer>().sharedMaterial = material;
                        newChunk.AddComponent<MeshFilter>();
                        // add chunk data to GameObject
                        chunkData = newChunk.AddComponent<ChunkTag>();
                        chunkData.Position = chunkPos;
                        chunkData.LodLevel = meshingHandler.LodLevel;
                        // Every new chunk gets its mesh collider; it takes the chunk's mesh once shown at full detail.
                        if (colliderType == ColliderType.Mesh || colliderType == ColliderType.ConvexMesh) {
                            var collider = newChunk.AddComponent<MeshCollider>();
                            collider.cookingOptions = MeshColliderCookingOptions.CookForFasterSimulation |
                                                      MeshColliderCookingOptions.WeldColocatedVertices |
                                                      MeshColliderCookingOptions.UseFastMidphase;
                            if (colliderType == ColliderType.ConvexMesh) {
                                collider.convex = true;
                            }
                        }

                        spawnedChunks[chunkPos] = chunkData;
                    }

                    // Position chunk
                    chunkData.transform.localPosition = (((Vector3) chunkPos) * chunkSize) * voxelScale +
                                                        Vector3.one * 0.5f * voxelScale * (meshingHandler.LodLevel - 1);
                    chunkData.LodLevel = meshingHandler.LodLevel;

                    // it has a mesh, reuse MeshFilter component
                    if (meshingHandler.HasMesh) {
                        var meshFilter = chunkData.GetComponent<MeshFilter>();
                        // MeshFilter.mesh makes a per-object copy in play mode, so edit mode works
                        // on sharedMesh. The current mesh is handed to FillMesh, and what FillMesh
                        // returns is assigned back.
                        if (Application.isPlaying)
                            meshFilter.mesh = meshingHandler.FillMesh(meshFilter.mesh);
                        else {
                            meshFilter.sharedMesh = meshingHandler.FillMesh(meshFilter.sharedMesh);
                        }

                        if (colliderType == ColliderType.Box)
                            meshingHandler.UpdateColliders(chunkData.gameObject);
                        else if (meshingHandler.LodLevel == 1 && (colliderType == ColliderType.Mesh || colliderType == ColliderType.ConvexMesh)) {
                            var collider = chunkData.GetComponent<MeshCollider>();
                            if (Application.isPlaying)
                                collider.sharedMesh = meshFilter.mesh;
                            else
                                collider.sharedMesh = meshFilter.sharedMesh;
                        }
                    }
                    // the mesh for this chunk is zero-sized; update MeshFilter and collider with null
                    else {
                        chunkData.GetComponent<MeshFilter>().mesh = null;
                        if (colliderType == ColliderType.Mesh || colliderType == ColliderType.ConvexMesh) {
                            chunkData.GetComponent<MeshCollider>().sharedMesh = null;
                        }

                        if (colliderType == ColliderType.Box)
                            meshingHandler.UpdateColliders(chunkData.gameObject);
                    }
                }
            }
        }

        public void Dispose() {
            // Only running jobs are released; chunk GameObjects stay until DestroyMeshes.
            foreach (var meshingJobHandler in pendingChunks) {
                meshingJobHandler.Dispose();
            }

            pendingChunks.Clear();
        }

        /// <summary>
        /// Box uses the handler's own collider update, Mesh and ConvexMesh use a MeshCollider on
        /// each chunk, and None adds no collider.
        /// </summary>
        public enum ColliderType {
            None = 0,
            Mesh = 1,
            ConvexMesh = 2,
            Box = 3
        }
    }
}
