/*
 * Fills a square of voxels 16 layers tall and worldSize wide, centred on the origin. The terrain
 * is dirt shaped by 2D simplex noise, with grass near the surface and rare wood blocks that carry
 * energy.
 */
using UnityEngine;
using Unity.Mathematics;
using Utilities;
using static Unity.Mathematics.math;
using static Unity.Mathematics.noise;

public class SampleWorldGenerator : Generator {
    [SerializeField] int worldSize = 256;

    public override void Generate(VoxelObject voxels)
    {
        int offset = -worldSize / 2;

        for (int y = 0; y < 16; y++)
        {
            for (int x = offset; x < worldSize + offset; x++)
            {
                for (int z = offset; z < worldSize + offset; z++)
                {
                    float3 pos = float3(x, y, z) / float3(47.456f);

                    // Density falls by 0.2 per layer, so a column is solid below y = 5 * (1 +
                    // snoise), which is never higher than 10.
                    float v = 1f + snoise(pos.xz) - y / 5.0f;

                    if (v > 0)
                    {
                        Voxel voxel = BlockType.Dirt;

                        // Voxels just under the surface, with v below 0.05, become wood with 80
                        // energy about 1.5% of the time; otherwise voxels with v below 0.1 become
                        // grass.
                        if(v < 0.05f && Random.value > 0.985f) {
                            voxel.blockType = BlockType.Wood;
                            voxel.energy = 80;
                        }
                        else if(v < 0.1f) {
                            voxel.blockType = BlockType.Grass;
                        }
                        
                        voxels.SetLocal((x, y, z), voxel);
                    }
                }
            }
        }
    }
}
