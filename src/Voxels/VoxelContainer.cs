/*
 * Voxel store that, on top of the base container, tracks the positions whose voxel has positive
 * energy and converts its stored entries to and from a flat serializable array. The active set
 * changes in ApplySet, so like the stored voxels it only updates when ApplyChanges runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace Voxels
{
    public class VoxelContainer : VoxelContainerBase<Voxel>
    {
        [System.Serializable]
        public struct SerializedVoxelData
        {
            public int x, y, z;
            public Voxel voxel;
        }

        HashSet<Int3> activeVoxels = new HashSet<Int3>();

        public VoxelContainer(Func<Int3, Voxel> generator = null, Voxel defaultValue = default) : base(generator, defaultValue)
        {
        }
        
        /// <summary>
        /// Entries are only queued through Set; they reach the container once ApplyChanges is
        /// called.
        /// </summary>
        public VoxelContainer(SerializedVoxelData[] data, Func<Int3, Voxel> generator = null, Voxel defaultValue = default) : base(generator, defaultValue)
        {
            activeVoxels = new HashSet<Int3>();
            foreach (var serializedVoxel in data)
            {
                Set((Int3)(serializedVoxel.x, serializedVoxel.y, serializedVoxel.z), serializedVoxel.voxel);
            }
        }

        public SerializedVoxelData[] Serialize()
        {
            // Only explicitly stored, non-default entries are written; generated values are not.
            var output = new SerializedVoxelData[voxels.Count];
            int i = 0;
            foreach (var voxel in voxels)
            {
                output[i] = new SerializedVoxelData() { x = voxel.Key.x, y = voxel.Key.y, z = voxel.Key.z, voxel = voxel.Value };
                i++;
            }
            return output;
        }

        public void Set(in Int3 pos, Voxel val)
        {
            base.Set(pos, val);
        }

        protected override void ApplySet(in Int3 pos, in Voxel val)
        {
            base.ApplySet(pos, val);
            if (val.energy > 0)
                activeVoxels.Add(pos);
            else
                activeVoxels.Remove(pos);
        }

        /// <summary>
        /// Pairs each active position with its current value from Get.
        /// </summary>
        public IEnumerable<(Int3, Voxel)> IterateActiveVoxels()
        {
            foreach (var pos in activeVoxels)
            {
                yield return (pos, Get(pos));
            }
        }
    }
}
