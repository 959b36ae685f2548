using UnityEngine;
using Int3 = Utilities.Int3;

namespace Voxels {
    public partial class VoxelMesher {
        /// <summary>
        /// The chunk holding a voxel, rounding down, so voxel -1 is in chunk -1.
        /// </summary>
        private Int3 ConvertToChunkPos(Int3 voxelPos) {
            return new Int3(
                FloorDiv(voxelPos.x, chunkSize),
                FloorDiv(voxelPos.y, chunkSize),
                FloorDiv(voxelPos.z, chunkSize));
        }

        /// <summary>
        /// Distance from the chunk's centre to visibilityCenter, in the object's unscaled local
        /// units, which is what OnVisionUpdate sends.
        /// </summary>
        private float DistanceFromCenter(Int3 chunkPos) {
            var center = ((Vector3) chunkPos * chunkSize + halfChunk) * voxelScale;
            return Vector3.Distance(center, visibilityCenter);
        }
    }
}
