using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Builds a square heightmap in 0..1 from the two noises of the HeightMapSettings it is given, the surface block of
/// each column, and the trees on the grass.
/// </summary>
public class HeightMapGenerator
{
    // Both sizes stay well over the 40 cells that spawns keep away from the edges.
    public const int PreviewSize = 64;
    public const int FullMapSize = 128;

    public float[,] HeightMap { get; private set; }
    public BlockType[,] BlockTypes { get; private set; }

    private readonly HeightMapSettings settings;

    public HeightMapGenerator(HeightMapSettings settings)
    {
        this.settings = settings;
    }

    private static int GetSize(GenerationMode mode)
    {
        return mode == GenerationMode.Preview ? PreviewSize : FullMapSize;
    }

    public void GenerateHeightmap(GenerationMode mode)
    {
        int size = GetSize(mode);
        HeightMap = new float[size, size];
        float min = float.MaxValue;
        float max = float.MinValue;

        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                // Coordinates run 0..1 across the map, so both modes give the same landscape.
                float u = (float)x / size;
                float v = (float)z / size;
                float h = LayeredNoise(u, v, settings.PerlinNoiseSettings, false)
                        + LayeredNoise(u + 17.3f, v, settings.RidgedNoiseSettings, true);
                HeightMap[x, z] = h;
                min = Mathf.Min(min, h);
                max = Mathf.Max(max, h);
            }
        }

        // Normalised to 0..1; a flat map (both amplitudes 0) stays at 0.
        float range = max - min;
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                HeightMap[x, z] = range > 0 ? (HeightMap[x, z] - min) / range : 0;
            }
        }
    }

    /// <summary>
    /// Each octave doubles the frequency and halves the amplitude. Ridged noise is 1 - |noise|,
    /// which makes sharp crests where the noise crosses zero.
    /// </summary>
    private static float LayeredNoise(float u, float v, NoiseSettings noiseSettings, bool ridged)
    {
        float sum = 0;
        float amplitude = noiseSettings.Amplitude;
        float frequency = noiseSettings.Frequency;
        for (int i = 0; i < noiseSettings.Octaves; i++)
        {
            float n = noise.snoise(new float2(u * frequency, v * frequency));
            sum += amplitude * (ridged ? 1 - Mathf.Abs(n) : (n + 1) / 2);
            amplitude *= 0.5f;
            frequency *= 2;
        }
        return sum;
    }

    public void GenerateBlockTypeMap()
    {
        int size = HeightMap.GetLength(0);
        BlockTypes = new BlockType[size, size];
        for (int x = 0; x < size; x++)
        {
            for (int z = 0; z < size; z++)
            {
                float h = HeightMap[x, z];
                BlockTypes[x, z] = h < 0.25f ? BlockType.Sand : h < 0.6f ? BlockType.Grass : h < 0.8f ? BlockType.Stone : BlockType.Snow;
            }
        }
    }

    /// <summary>
    /// Places the settings' number of trees on random grass columns, on the ground below them.
    /// A map with too little grass gets fewer trees.
    /// </summary>
    public void PopulateTerrainWithTrees(GenerationMode mode)
    {
        int size = GetSize(mode);
        int placed = 0;
        for (int tries = 0; placed < settings.treeCount && tries < settings.treeCount * 100; tries++)
        {
            int x = Random.Range(0, size);
            int z = Random.Range(0, size);
            if (BlockTypes[x, z] != BlockType.Grass)
                continue;

            // Map cell to position, centred on the origin like the voxels of FromHeightmapGenerator.
            var pos = HelperFunctions.FindYPosition(new Vector3(x - size / 2, 0, z - size / 2));
            Object.Instantiate(settings.treePrefab, pos, Quaternion.identity);
            placed++;
        }
    }
}
