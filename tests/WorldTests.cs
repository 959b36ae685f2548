// Heightmap world, sample world and menu, played through the game's own classes.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Voxels;
using Xunit;
using static UnityEngine.Host;
using static Xunit.Assert;
using Object = UnityEngine.Object;
using static GenerationMode;

static class W
{
    /// <summary>
    /// Walks from the runtime type up through each base type, because GetField on a derived type
    /// does not return private fields declared on a base class; a name found nowhere throws
    /// ArgumentException carrying that name.
    /// </summary>
    static FieldInfo F(object o, string f)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(f, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is { } fi) return fi;
        throw new ArgumentException(f);
    }
    // Serialized fields the editor would set.
    public static void Set(object o, params (string f, object v)[] fields)
    {
        // Pairs are applied in order, so a misspelt name throws after the earlier pairs have
        // already been set.
        foreach (var (f, v) in fields) F(o, f).SetValue(o, v);
    }
    public static T Get<T>(object o, string f) => (T)F(o, f).GetValue(o);
    public static T Add<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();
    /// <summary>
    /// Matches only instantiated copies by the "(Clone)" suffix Unity appends, so the prefab object
    /// itself is never counted.
    /// </summary>
    public static Transform[] All(string prefab) => Object.FindObjectsOfType<Transform>().Where(t => t.name == prefab + "(Clone)").ToArray();
    public static int Count(string prefab) => All(prefab).Length;

    // A VoxelObject with voxel scale 1 whose generator fills it when the object turns active.
    public static VoxelObject Voxels<T>(Action<T> setup, GameObject go = null) where T : Generator
    {
        go ??= new GameObject("Terrain");
        // AddComponent on an inactive object defers Awake and OnEnable, so the generator is
        // configured and the generators field is set before the VoxelObject first runs.
        go.SetActive(false);
        var gen = go.AddComponent<T>();
        setup(gen);
        var vo = go.AddComponent<VoxelObject>();
        // The voxel logic is an ActiveVoxels on the same object, added while it is still inactive.
        vo.settings = new VoxelObject.MeshedVoxelSettings { voxelScale = 1, updatesPerFrame = 1, voxelLogic = go.AddComponent<ActiveVoxels>() };
        Set(vo, ("generators", new Generator[] { gen }));
        go.SetActive(true);
        return vo;
    }
    /// <summary>
    /// Without explicit settings this reads the singleton, so a HeightMapSettings must already
    /// exist or the lookup has nothing to return.
    /// </summary>
    public static FromHeightmapGenerator Terrain(GenerationMode mode, GameObject go = null, HeightMapSettings settings = null) =>
        Voxels<FromHeightmapGenerator>(g => g.SetParameters(settings ?? Singleton<HeightMapSettings>.Instance, mode), go).GetComponent<FromHeightmapGenerator>();
    /// <summary>
    /// A box centred at the origin with height 2·top has its upper face at y = top; the default
    /// puts the ground surface at y = 1.
    /// </summary>
    public static void Ground(float top = 1) => Add<BoxCollider>().size = new Vector3(300, 2 * top, 300);
}

public class WorldTests
{
    /// <summary>
    /// xUnit builds a new instance for every fact, so Reset runs before each test.
    /// </summary>
    public WorldTests() => Reset();

    static HeightMapGenerator Map(GenerationMode mode, HeightMapSettings settings = null)
    {
        var hm = new HeightMapGenerator(settings ?? Singleton<HeightMapSettings>.Instance);
        hm.GenerateHeightmap(mode);
        hm.GenerateBlockTypeMap();
        return hm;
    }

    // Every column as FromHeightmapGenerator lays it (maxHeight 64) from the current settings.
    static void AssertColumns(VoxelObject vo, GenerationMode mode, HeightMapSettings settings = null)
    {
        var hm = Map(mode, settings);
        // Only dimension 0 is read, so the map is taken as square.
        int s = hm.HeightMap.GetLength(0), empty = 0;
        for (int x = 0; x < s; x++)
            for (int z = 0; z < s; z++)
            {
                // Heights scale by 64 and round; for example 0.5 gives y = 32, so air is expected
                // at 32, the surface type at 31, stone at 30 and bedrock at 28.
                int y = Mathf.RoundToInt(hm.HeightMap[x, z] * 64);
                // Local coordinates are centred, so for s = 64 the columns run from -32 to 31.
                BlockType At(int i) => vo.GetLocal((x - s / 2, i, z - s / 2)).blockType;
                Equal(BlockType.Air, At(y));
                // A column rounding below 2 must be air all the way from -4 up to 1.
                if (y < 2)
                {
                    empty++;
                    for (int i = -4; i < 2; i++) Equal(BlockType.Air, At(i));
                    continue;
                }
                Equal(hm.BlockTypes[x, z], At(y - 1));
                Equal(BlockType.Bedrock, At(y - 4));
                // The stone check is skipped at y = 2.
                if (y > 2) Equal(BlockType.Stone, At(y - 2));
            }
        // At least one column must stay empty, so a map that is high everywhere fails here.
        True(empty > 0);
    }

    [Fact]
    public void TerrainLaysBedrockStoneAndSurfaceInBothModes()
    {
        W.Add<HeightMapSettings>();
        var custom = new GameObject().AddComponent<HeightMapSettings>(); // the full map's own settings, not the menu's
        custom.PerlinNoiseSettings.Amplitude = custom.RidgedNoiseSettings.Amplitude = 0; // flat at 0: no column is laid
        var (preview, full) = (W.Terrain(Preview), W.Terrain(Full, settings: custom));
        Step();
        AssertColumns(preview.GetComponent<VoxelObject>(), Preview);
        AssertColumns(full.GetComponent<VoxelObject>(), Full, custom);
        Equal(0f, Map(Full, custom).HeightMap.Cast<float>().Max());
        // Distinct block types are joined in enum order, so the string fixes both the set and its
        // ordering.
        Equal("Stone,Grass,Sand,Snow", string.Join(",", Map(Full).BlockTypes.Cast<BlockType>().Distinct().OrderBy(b => b)));
    }

    [Fact]
    public void SampleWorldIsDirtGrassAndRareWood()
    {
        // With worldSize 64 the scan covers x and z from -32 to 31 and heights 0 to 15.
        var vo = W.Voxels<SampleWorldGenerator>(g => W.Set(g, ("worldSize", 64)));
        Step();
        // Counts are indexed by the block type cast to int, so any value of 9 or more throws here.
        var n = new int[9];
        for (int x = -32; x < 32; x++)
            for (int z = -32; z < 32; z++)
                for (int y = 0; y < 16; y++)
                    n[(int)vo.GetLocal((x, y, z)).blockType]++;
        var (dirt, grass, wood) = (n[(int)BlockType.Dirt], n[(int)BlockType.Grass], n[(int)BlockType.Wood]);
        // Every counted cell must be index 0, dirt, grass or wood.
        Equal(n.Sum(), n[0] + dirt + grass + wood);
        True(dirt > grass && grass > 20 * wood && wood > 0);
    }

    [Fact]
    public void MenuPreviewsSlidersVolumeAndStart()
    {
        var settings = W.Add<HeightMapSettings>();
        var menu = W.Add<MenuManager>();
        // The prefab is built in Full mode, yet its columns are later checked against Preview.
        menu.generatorPrefab = W.Terrain(Full, CreatePrefab("Preview")); // the menu's preview mode wins
        var (mixer, slider) = (new AudioMixer(), W.Add<Slider>());
        // At -20 dB, 20·log10(v) = -20 gives v = 0.1, the slider value expected.
        mixer.SetFloat("musicVol", -20);
        W.Set(menu, ("mixer", mixer), ("volumeSlider", slider));
        Step(2);
        Equal(0.1f, slider.value, 3);
        var first = Object.FindObjectOfType<FromHeightmapGenerator>();
        AssertColumns(first.GetComponent<VoxelObject>(), Preview);

        // The expected values show octaves truncated (2.7 to 2) and frequency floored (5.9 to 5).
        menu.SetPerlinAmplitude(2); menu.SetPerlinOctaves(2.7f); menu.SetPerlinFrequency(5.9f);
        menu.SetRigidAmplitude(3); menu.SetRigidOctaves(1); menu.SetRigidFrequency(4);
        var (p, r) = (settings.PerlinNoiseSettings, settings.RidgedNoiseSettings);
        Equal((2f, 2, 5f, 3f, 1, 4f), (p.Amplitude, p.Octaves, p.Frequency, r.Amplitude, r.Octaves, r.Frequency));
        menu.GeneratePreview();
        Step(50);
        // After 50 steps the new preview and the old one both exist.
        Equal(2, Object.FindObjectsOfType<FromHeightmapGenerator>().Length);
        Step(20);
        // A destroyed Unity object compares equal to null, so after 20 more steps the first
        // preview is gone.
        True(first == null);
        AssertColumns(Object.FindObjectOfType<FromHeightmapGenerator>().GetComponent<VoxelObject>(), Preview);

        // A volume of 0.5 gives 20·log10(0.5) ≈ -6.02 dB.
        menu.ChangeVolume(0.5f);
        mixer.GetFloat("musicVol", out float db);
        // An empty scene is registered so the start button has a scene to load.
        RegisterScene("GameScene", () => { });
        menu.OnStartGameButton();
        Step();
        Equal((-6.02f, "GameScene"), ((float)Math.Round(db, 2), SceneManager.GetActiveScene().name));
        Empty(Exceptions);
    }

    [Fact]
    public void VisualizerShowsGreyHeights()
    {
        var vis = W.Add<HeightmapVisualizer>();
        var image = vis.gameObject.AddComponent<RawImage>();
        // Console output is captured to read the warning, and the old writer is restored
        // afterwards.
        var (log, old) = (new StringWriter(), Console.Out);
        Console.SetOut(log);
        vis.GenerateTextureFromHeightmap();
        Console.SetOut(old);
        Contains("assign HeightMapSettings", log.ToString());
        // Without settings no texture is assigned.
        Null(image.texture);

        vis.settings = W.Add<HeightMapSettings>();
        vis.GenerateTextureFromHeightmap();
        var tex = (Texture2D)image.texture;
        var hm = Map(Preview).HeightMap;
        // The texture matches the 64×64 Preview map.
        Equal((64, 64), (tex.width, tex.height));
        for (int x = 0; x < 64; x++)
            for (int y = 0; y < 64; y++)
            {
                var c = tex.GetPixel(x, y);
                Equal(hm[x, y], c.r, 0.003f);
                // Grey means green and blue equal red, with alpha 1.
                Equal((c.r, c.r, 1f), (c.g, c.b, c.a));
            }
    }

    [Fact]
    public void TreesStandOnGrassOnceMeshed()
    {
        var settings = W.Add<HeightMapSettings>();
        (settings.treePrefab, settings.treeCount) = (CreatePrefab("Tree"), 6);
        var gen = W.Terrain(Preview);
        // Wiring onLoaded to OnTerrainGenerated makes trees appear only once the terrain has
        // finished loading.
        gen.gameObject.AddComponent<ObjectLoadedTrigger>().onLoaded.AddListener(gen.OnTerrainGenerated);
        var vo = gen.GetComponent<VoxelObject>();
        // A thousand updates per frame keep the meshing within the 300-step wait.
        vo.settings.updatesPerFrame = 1000;
        Step();
        Equal(0, W.Count("Tree"));
        for (int i = 0; i < 300 && W.Count("Tree") == 0; i++) Step();
        Equal(6, W.Count("Tree"));
        foreach (var t in W.All("Tree"))
            Equal((BlockType.Grass, BlockType.Air), (vo.Get(t.position + Vector3.down / 4).blockType, vo.Get(t.position + Vector3.up / 4).blockType));
    }

    [Fact]
    public void OreSpawnsDaysCountOnGround()
    {
        W.Add<HeightMapSettings>();
        W.Ground();
        var (ore, roof) = (W.Add<OreSpawner>(), W.Add<BoxCollider>());
        (roof.gameObject.layer, roof.center, roof.size) = (1, new Vector3(0, 10, 0), new Vector3(300, 1, 300));
        (ore.corruptOreCountInDay, ore.ironOreCountInDay, ore.layerMask) = (new[] { 2, 0, 5 }, new[] { 1, 3 }, 1); // under the roof on layer 1
        W.Set(ore, ("corruptOrePrefab", CreatePrefab("Corrupt")), ("ironOrePrefab", CreatePrefab("Iron")),
            ("fromHeightmapGenerator", W.Terrain(Full)));
        // Day n reads index n - 1, so day 1 gives 2 corrupt and 1 iron.
        ore.TrySpawnOre(1);
        ore.TrySpawnOre(3); // past the iron array: neither kind spawns
        // Day 4 lies past both arrays, so nothing spawns.
        ore.TrySpawnOre(4);
        Equal((2, 1), (W.Count("Corrupt"), W.Count("Iron")));
        All(W.All("Corrupt").Concat(W.All("Iron")), t => Equal(1f, t.position.y, 3));
        // Day 2 reads index 1, adding 0 corrupt and 3 iron.
        ore.TrySpawnOre(2);
        Equal((2, 4), (W.Count("Corrupt"), W.Count("Iron")));
    }
}
