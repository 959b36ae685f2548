/*
 * Fills a voxel object with terrain built from a generated heightmap, centred on the origin. Each
 * column gets a bedrock voxel, up to two stone voxels and a surface voxel whose type comes from
 * the block type map. Generate must run before OnTerrainGenerated or SpawnObjectAtRandomPoints,
 * because they use the heightmap generator it creates.
 */
using System;
using UnityEngine;

public class FromHeightmapGenerator : Generator
{
    [SerializeField] private HeightMapSettings settings;
    [SerializeField] private int maxHeight = 64;
    [SerializeField] private GenerationMode mode;

    private HeightMapGenerator heightmapGenerator;

    public void SetParameters(HeightMapSettings settings, GenerationMode mode)
    {
        this.settings = settings;
        this.mode = mode;
    }

    public override void Generate(VoxelObject voxels)
    {
        heightmapGenerator = new HeightMapGenerator(settings);
        heightmapGenerator.GenerateHeightmap(mode);
        heightmapGenerator.GenerateBlockTypeMap();

        var heightMap = heightmapGenerator.HeightMap;
        var blockTypes = heightmapGenerator.BlockTypes;

        for (int x = 0; x < heightMap.GetLength(0); x++)
        {
            for (int z = 0; z < heightMap.GetLength(1); z++)
            {
                // Height values are scaled by maxHeight, so 0.5 with 64 gives a column height of
                // 32.
                var y = Mathf.RoundToInt(heightMap[x, z] * maxHeight);

                // Columns below height 2 get no voxels at all.
                if (y < 2) continue;

                // For y = 32 this puts bedrock at 28, stone at 29 and 30 and the surface at 31.
                // Subtracting half the map size centres the grid on the origin.
                voxels.SetLocal((x - heightMap.GetLength(0) / 2, y - 4, z - heightMap.GetLength(1) / 2), BlockType.Bedrock);

                for (int i = Mathf.Max(1, y - 3); i < y - 1; i++)
                {
                    voxels.SetLocal((x - heightMap.GetLength(0) / 2, i, z - heightMap.GetLength(1) / 2), BlockType.Stone);
                }

                voxels.SetLocal((x - heightMap.GetLength(0) / 2, y - 1, z - heightMap.GetLength(1) / 2), blockTypes[x, z]);
            }
        }
    }

    public void OnTerrainGenerated()
    {
        heightmapGenerator.PopulateTerrainWithTrees(mode);
    }

    public void SpawnObjectAtRandomPoints(int amount, GameObject prefab, LayerMask mask)
    {
        // Positions stay 20 cells inside the map edge.
        int size = mode == GenerationMode.Preview ? HeightMapGenerator.PreviewSize : HeightMapGenerator.FullMapSize;

        for (int i = 0; i < amount; i++)
        {
            int x = UnityEngine.Random.Range(20, size - 20);
            int z = UnityEngine.Random.Range(20, size - 20);
            Vector3 pos = new Vector3(x - heightmapGenerator.HeightMap.GetLength(0) / 2, 0, z - heightmapGenerator.HeightMap.GetLength(1) / 2);
            pos = HelperFunctions.FindYPositionOnLayer(pos, mask);
            // Points whose surface lies below .6 are thrown away and drawn again without counting
            // toward amount.
            if (pos.y < .6f)
            {
                i--;
                continue;
            }
            Instantiate(prefab, pos, Quaternion.identity);
        }
    }
}
