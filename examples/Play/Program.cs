// The start: does the engine's part for the game's scripts. It builds the menu and game scenes from the real
// classes (as an editor would have laid them out; art and sound are blank placeholders), then runs one frame of
// 1/60 s per input line read from standard input. See README.md for the input format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Voxels;

static class Play
{
    /// <summary>
    /// Holds each object made by New under its name, so that Call and Status can find it by a name
    /// given on an input line. Each scene builder clears it first, so only objects of the last
    /// built scene are listed. Lookups also test the entry against null.
    /// </summary>
    static readonly Dictionary<string, GameObject> named = new();

    static void Main(string[] args)
    {
        // Host.LoadScene receives only a name, and it finds the method that builds that scene
        // through these registrations.
        Host.RegisterScene(DataContainer.MainMenuSceneName, BuildMenu);
        Host.RegisterScene(DataContainer.GameSceneName, BuildGame);
        // An optional first command-line argument names the scene to start in, for instance the
        // game scene to skip the menu; without one the menu is built.
        Host.LoadScene(args.Length > 0 ? args[0] : DataContainer.MainMenuSceneName);
        string line;
        // Reading stops at the end of input or once the game has asked to quit, and only the
        // latter prints Quit afterwards.
        while ((line = Console.ReadLine()) != null && !Application.QuitRequested)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A first word starting with # marks a comment line. A blank line has no words, so it
            // reaches Frames, which still runs one frame with nothing held.
            if (words.Length > 0 && words[0].StartsWith("#")) continue;
            // A call line needs an object name and a member; a fourth word is an optional argument
            // and later words are ignored. With fewer than three words the line goes to Frames as
            // ordinary input.
            if (words.Length > 0 && words[0] == "status") Status();
            else if (words.Length > 2 && words[0] == "call") Call(words[1], words[2], words.Length > 3 ? words[3] : null);
            else Frames(words);
        }
        if (Application.QuitRequested) Console.WriteLine("Quit");
    }

    /// <summary>
    /// Turns one input line into held keys, mouse values and a frame count, hands them to the host
    /// once, then steps that many frames. For example, "W LeftShift MouseX=0.5 x30" holds W and
    /// LeftShift with mouse X 0.5 across 30 frames.
    /// </summary>
    static void Frames(string[] words)
    {
        int frames = 1;
        float mouseX = 0, mouseY = 0;
        var held = new List<KeyCode>();
        foreach (var w in words)
        {
            // The slice skips the seven characters of the prefix. A value that is not a number
            // makes float.Parse throw, and nothing here catches it.
            if (w.StartsWith("MouseX=")) mouseX = Num(w[7..]);
            else if (w.StartsWith("MouseY=")) mouseY = Num(w[7..]);
            else if (w[0] == 'x' && int.TryParse(w[1..], out var n)) frames = n;
            else if (Enum.TryParse<KeyCode>(w, out var key)) held.Add(key);
            else Console.WriteLine($"Unknown input '{w}'");
        }
        Host.SetInput(held, mouseX, mouseY);
        Host.Step(frames);
    }

    /// <summary>
    /// The invariant culture keeps the decimal separator a dot whatever the machine's locale, so
    /// 0.5 parses the same everywhere.
    /// </summary>
    static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    // As a UI button, slider or scene event bound to the object would: a method or a property setter.
    static void Call(string objectName, string member, string argument)
    {
        if (!named.TryGetValue(objectName, out var go) || go == null)
        {
            Console.WriteLine($"No object '{objectName}'");
            return;
        }
        // The argument is tried as a bool first (true or false, in any letter case) and otherwise
        // parsed as a float, so "3" becomes 3f. With no argument, value stays null and only
        // parameterless methods can match.
        object value = argument == null ? null : bool.TryParse(argument, out var b) ? b : Num(argument);
        // Components are searched in the order they were added, with the Transform first. Only the
        // first component that offers a fitting public setter or method is acted on.
        foreach (var c in go.GetComponents<Component>())
        {
            var property = c.GetType().GetProperty(member);
            // A property is set only when an argument was given, so a bare call on a property name
            // falls through to methods of that name.
            if (property?.SetMethod?.IsPublic == true && value != null)
            {
                // Convert.ChangeType turns the parsed value into the property's type. For an int
                // it rounds to the nearest value, with halves going to the even number, so 2.5
                // gives 2 and 3.5 gives 4. A type it cannot convert to throws.
                property.SetValue(c, Convert.ChangeType(value, property.PropertyType));
                return;
            }
            // GetMethods without flags lists public methods only. The first method found with this
            // name and with one parameter (given an argument) or none (without one) is taken, so
            // among several one-parameter overloads reflection order decides.
            var method = c.GetType().GetMethods().FirstOrDefault(m => m.Name == member && m.GetParameters().Length == (value == null ? 0 : 1));
            if (method != null)
            {
                var parameters = method.GetParameters();
                // A parameterless method gets a null argument array; a single argument is
                // converted as it is for properties.
                method.Invoke(c, value == null ? null : new[] { Convert.ChangeType(value, parameters[0].ParameterType) });
                return;
            }
        }
        // Reached when no component has a fitting setter or method, including when the only match
        // takes a different number of parameters.
        Console.WriteLine($"No {member} on '{objectName}'");
    }

    static void Status()
    {
        // Missing or null entries print as empty text, and line breaks in a label become spaces so
        // that each report stays on one line.
        string Text(string name) => named.TryGetValue(name, out var go) && go != null ? go.GetComponent<Text>().text.Replace("\n", " ") : "";
        // activeSelf looks only at the object's own flag, not at its parents.
        bool Shown(string name) => named.TryGetValue(name, out var go) && go != null && go.activeSelf;
        Console.WriteLine($"scene: {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}");
        // Only the game scene holds a DayNightCycle, so the menu's report has no day line.
        var cycle = UnityEngine.Object.FindObjectOfType<DayNightCycle>();
        if (cycle != null) Console.WriteLine($"day: {cycle.CurrentDay}  clock: {Text("Clock")}");
        // The Player entry exists only after the game scene has been built, because building the
        // menu clears the names.
        if (named.TryGetValue("Player", out var playerObject))
        {
            var player = playerObject.GetComponent<PlayerController>();
            Console.WriteLine($"player: {playerObject.transform.position}  health: {player.CurrentHealth}");
            // Gathers the item of every named slot that holds one, in dictionary order, printing
            // for example "Axe x1". A (Clone) suffix is stripped so that copies print under the
            // item's own name.
            var items = named.Values.Select(o => o.GetComponent<InventorySlot>()?.Item)
                .Where(i => i != null).Select(i => $"{i.name.Replace("(Clone)", "")} x{i.ItemCount}");
            Console.WriteLine($"inventory: {string.Join(", ", items)}");
            // GetComponentsInChildren skips inactive objects by default, so only a model currently
            // switched on under the right hand counts. Both models are built inactive.
            var equipped = named["RightHand"].GetComponentsInChildren<Equipable>().Select(e => e.ItemType.ToString());
            Console.WriteLine($"equipped: {string.Join(", ", equipped)}  hint: {Text("Hint")}");
        }
        foreach (var voxels in UnityEngine.Object.FindObjectsOfType<VoxelObject>())
        {
            // Reads the voxel container from the private field voxels by reflection, then counts
            // its Iterate sequence to give the number of voxels.
            var container = (VoxelContainer)typeof(VoxelObject).GetField("voxels", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(voxels);
            Console.WriteLine($"{voxels.name}: {container.Iterate().Count()} voxels, {voxels.GetComponentsInChildren<ChunkTag>().Length} chunks");
        }
        if (Host.Exceptions.Count > 0) Console.WriteLine($"exceptions: {Host.Exceptions.Count}");
        // The PauseMenu entry read here exists only in the game scene, so the scene is checked
        // first.
        if (DataContainer.GameSceneName == UnityEngine.SceneManagement.SceneManager.GetActiveScene().name)
            Console.WriteLine($"enemies: {UnityEngine.Object.FindObjectsOfType<EnemyCombatBase>().Length}  paused: {named["PauseMenu"].GetComponent<PauseMenu>().GameIsPaused}  game over: {Shown("GameOver")}  won: {Shown("VictoryUI")}");
    }

    // ---- scene building helpers ----

    static GameObject New(string name, GameObject parent = null, Vector3 position = default, bool rect = false)
    {
        // With rect set, the object has a RectTransform for UI layout from the start instead of a
        // plain Transform.
        var go = rect ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // Passing false for worldPositionStays leaves the object's transform uncompensated, so the
        // position below is relative to the parent: a child at (0, 0.8, 0) sits 0.8 above its
        // parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = position;
        // A reused name overwrites the earlier entry, so names meant for Call or Status must be
        // unique within a scene.
        named[name] = go;
        return go;
    }

    // Sets a serialized field as the editor's inspector would.
    static T Set<T>(T target, string field, object value)
    {
        // Type.GetField does not return private fields declared in base classes, so the loop
        // climbs the base types until one of them declares the field.
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var f = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            // Returns the target so that the call can be nested where the object is needed.
            // FieldInfo.SetValue throws if the value does not fit the field's type.
            if (f != null) { f.SetValue(target, value); return target; }
        }
        // A field name that no class in the chain declares stops scene building here instead of
        // being skipped.
        throw new MissingFieldException(target.GetType().Name, field);
    }

    static Text Label(string name, GameObject parent, string text = "")
    {
        // The label is a named UI child of the parent, so Status can read its text back by the
        // same name.
        var label = New(name, parent, rect: true).AddComponent<Text>();
        label.text = text;
        return label;
    }

    static T Item<T>(string name) where T : Item
    {
        // The name set here is the one Status prints for the item.
        var item = ScriptableObject.CreateInstance<T>();
        item.name = name;
        return item;
    }

    static AudioSource Audio(GameObject go)
    {
        var source = go.AddComponent<AudioSource>();
        // 44100 * 10 samples at 44100 Hz in one channel make a 10-second clip; no sample data is
        // written into it.
        source.clip = AudioClip.Create(go.name, 44100 * 10, 1, 44100, false);
        return source;
    }

    static Gradient Fade(Color from, Color to)
    {
        var gradient = new Gradient();
        // The alpha keys take the two colours' own alpha, so colour and transparency fade together
        // from time 0 to time 1.
        gradient.SetKeys(new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 1) },
            new[] { new GradientAlphaKey(from.a, 0), new GradientAlphaKey(to.a, 1) });
        return gradient;
    }

    static VoxelObject Terrain(GameObject go, GenerationMode mode)
    {
        // The voxel object, its heightmap generator and its voxel logic share one object. The
        // generator is set to the given mode and is the only entry in the voxel object's generator
        // list.
        var voxels = go.AddComponent<VoxelObject>();
        var generator = go.AddComponent<FromHeightmapGenerator>();
        Set(generator, "mode", mode);
        voxels.settings = new VoxelObject.MeshedVoxelSettings
        {
            material = new Material(Shader.Find("Voxel")),
            voxelLogic = go.AddComponent<ActiveVoxels>(),
            voxelScale = 1,
            updatesPerFrame = 8
        };
        Set(voxels, "generators", new Generator[] { generator });
        return voxels;
    }

    // A gatherable object: the resource sits on the root, its collider on a child, as the tool's search expects.
    static GameObject Gatherable(GameObject go, Vector3 size, EquipableItemType tool, Item item, params int[] amounts)
    {
        var gatherable = go.AddComponent<GatherableResource>();
        // Only this one tool type is listed for gathering.
        Set(gatherable, "gatherTools", new List<EquipableItemType> { tool });
        // One Resource is made per amount, all for the same item, so amounts 2 and 1 give two
        // entries holding 2 and 1.
        gatherable.resourcesToBeGathered = amounts.Select(a => new Resource { item = item, amount = a }).ToList();
        // The body is made with new GameObject rather than New, so it stays out of the named
        // registry.
        var body = new GameObject(go.name + " body");
        body.transform.SetParent(go.transform, false);
        body.AddComponent<BoxCollider>().size = size;
        body.AddComponent<MeshRenderer>();
        return go;
    }

    // ---- scenes ----

    static void BuildMenu()
    {
        // Clearing first drops the game scene's entries, so neither Call nor Status can reach them
        // after a return to the menu.
        named.Clear();
        var settings = New("HeightMapSettings").AddComponent<HeightMapSettings>();
        New("Camera", position: new Vector3(0, 60, -80)).AddComponent<Camera>().tag = "MainCamera";

        // The preview terrain is a prefab rather than a scene object, and the menu is given a
        // reference to its generator.
        var preview = Host.CreatePrefab("Preview");
        Terrain(preview, GenerationMode.Preview);

        var canvas = New("Canvas", rect: true);
        var menu = New("Menu").AddComponent<MenuManager>();
        menu.genMode = GenerationMode.Preview;
        menu.generatorPrefab = preview.GetComponent<FromHeightmapGenerator>();
        Set(menu, "mixer", new AudioMixer());
        Set(menu, "volumeSlider", New("Volume", canvas, rect: true).AddComponent<Slider>());
        // Moving the volume slider calls the menu's volume handler with the new value.
        named["Volume"].GetComponent<Slider>().onValueChanged.AddListener(menu.ChangeVolume);
        // Each terrain slider gets a maximum of 10 and forwards its value to the matching setter
        // of the menu. Their names let Call reach them.
        foreach (var (slider, setter) in new (string, UnityEngine.Events.UnityAction<float>)[] {
            ("PerlinAmplitude", menu.SetPerlinAmplitude), ("PerlinOctaves", menu.SetPerlinOctaves),
            ("PerlinFrequency", menu.SetPerlinFrequency), ("RidgedAmplitude", menu.SetRigidAmplitude),
            ("RidgedOctaves", menu.SetRigidOctaves), ("RidgedFrequency", menu.SetRigidFrequency) })
        {
            var s = New(slider, canvas, rect: true).AddComponent<Slider>();
            s.maxValue = 10;
            s.onValueChanged.AddListener(setter);
        }
        var heightmap = New("Heightmap", canvas, rect: true);
        heightmap.AddComponent<RawImage>();
        // The visualizer is given the same HeightMapSettings object that this scene created above.
        heightmap.AddComponent<HeightmapVisualizer>().settings = settings;
    }

    static void BuildGame()
    {
        named.Clear();
        var gameManager = New("GameManager").AddComponent<GameManager>();
        var settings = New("HeightMapSettings").AddComponent<HeightMapSettings>();
        var wood = Item<Item>("Wood");
        // The tree prefab given to the heightmap settings has a 1 x 6 x 1 collider and yields wood
        // in amounts 2 and 1 to a wooden axe. The same wood item is used for the tree placed
        // beside the spawn point.
        settings.treePrefab = Gatherable(Host.CreatePrefab("Tree"), new Vector3(1, 6, 1), EquipableItemType.WoodenAxe, wood, 2, 1);

        // UI
        var canvas = New("Canvas", rect: true);
        var gameUi = New("GameUI", canvas, rect: true);
        var ui = canvas.AddComponent<GameUiManager>();
        Set(ui, "hint", Label("Hint", gameUi));
        var red = New("RedScreen", gameUi, rect: true).AddComponent<Image>();
        // With alpha at 0, the red overlay starts invisible.
        red.color = new Color(1, 0, 0, 0);
        Set(ui, "redScreenEffect", red);
        var clock = Label("Clock", gameUi);
        var health = canvas.AddComponent<PlayerHealthbarManager>();
        health.healthBarSlider = New("HealthBar", gameUi, rect: true).AddComponent<Slider>();
        // HealthFill goes under the HealthBar object registered on the line above, found through
        // its name.
        health.fill = New("HealthFill", named["HealthBar"], rect: true).AddComponent<Image>();
        // The fill colour runs from red at the gradient's start to green at its end.
        health.gradient = Fade(new Color(1, 0, 0, 1), new Color(0, 1, 0, 1));
        health.changeTime = 0.5f;
        var arrow = Host.CreatePrefab("DamageArrow");
        arrow.AddComponent<Image>();
        Set(New("DamageIndicators", gameUi, rect: true).AddComponent<DamageIndicator>(), "indicatorPrefab", arrow);

        var panel = New("InventoryPanel", canvas, rect: true);
        // The inventory panel starts hidden, but its eight slots are still built inside it.
        panel.SetActive(false);
        // The same eight slots are handed to the Inventory further down, and Status finds them
        // through their Slot names.
        var slots = new InventorySlot[8];
        for (int i = 0; i < slots.Length; i++)
        {
            var slot = New("Slot" + i, panel, rect: true);
            slots[i] = slot.AddComponent<InventorySlot>();
            Set(slots[i], "icon", slot.AddComponent<Image>());
            Set(slots[i], "stackCountText", Label("Slot" + i + "Count", slot));
            Set(slots[i], "stackCountBackground", New("Slot" + i + "Badge", slot, rect: true));
        }
        Set(New("InventoryUi").AddComponent<InventoryUi>(), "inventoryPanel", panel);
        var gameOver = New("GameOver", canvas, rect: true);
        gameOver.AddComponent<MenuFunctions>();
        // Starts hidden. The player is given this object below, and Status reports whether it is
        // shown as game over.
        gameOver.SetActive(false);
        var victoryUi = New("VictoryUI", canvas, rect: true);

        // Items the player starts with
        var axe = Item<EquipableItem>("Axe");
        var sword = Item<EquipableItem>("Sword");
        // Only the sword's item type is set; the axe keeps the field's default.
        sword.ItemType = EquipableItemType.Sword;
        var apple = Item<StatItem>("Apple");
        apple.itemType = StatItemType.Health;
        apple.amount = 20;
        var campfire = Item<BuildItem>("Campfire");
        campfire.ItemPreviewPrefab = Host.CreatePrefab("CampfireModel");
        campfire.ItemPreviewPrefab.AddComponent<BoxCollider>();
        var inventory = New("Inventory").AddComponent<Inventory>();
        // The starting inventory, in this order.
        Set(inventory, "items", new List<Item> { axe, sword, apple, campfire });
        Set(inventory, "slots", slots);
        New("BuildManager").AddComponent<BuildManager>();

        // Terrain, loaded before the player is let in
        var terrainObject = New("Terrain");
        terrainObject.layer = 6; // the ground layer that enemies and ore are spawned on
        var terrain = Terrain(terrainObject, GenerationMode.Full);
        Set(terrain, "limitedVision", true);
        var generator = terrainObject.GetComponent<FromHeightmapGenerator>();
        Set(generator, "settings", settings);
        // The trigger's onLoaded event is wired near the end of this method, once the loading
        // screen and the day cycle exist.
        var loaded = terrainObject.AddComponent<ObjectLoadedTrigger>();

        // Player
        var playerObject = New("Player", position: new Vector3(0, 90, 0));
        playerObject.tag = "Player";
        playerObject.AddComponent<CharacterController>();
        var player = playerObject.AddComponent<PlayerController>();
        Set(player, "gameOver", gameOver);
        var mining = playerObject.AddComponent<MiningVoxels>();
        // Every block type maps to one resource for a wooden pickaxe, and all but stone also for a
        // wooden axe. Grass yields an item named Dirt and the others an item named after the
        // block, so Stone yields Stone. Each block gets its own new item instance.
        foreach (var block in new[] { BlockType.Grass, BlockType.Dirt, BlockType.Sand, BlockType.Snow, BlockType.Stone })
        {
            var tools = new List<EquipableItemType> { EquipableItemType.WoodenPickaxe };
            if (block != BlockType.Stone) tools.Add(EquipableItemType.WoodenAxe);
            mining.voxels.Add(new VoxelToResourceConverter
            {
                blockType = block,
                MiningTools = tools,
                resources = new List<Resource> { new Resource { item = Item<Item>(block == BlockType.Grass ? "Dirt" : block.ToString()) } }
            });
        }
        playerObject.AddComponent<PlayerVisionRange>();
        Audio(playerObject);
        var footsteps = playerObject.AddComponent<Footsteps>();
        footsteps.startWalkVolumeCurve = AnimationCurve.Linear(0, 0, 1, 1);
        footsteps.stopWalkVolumeCurve = AnimationCurve.Linear(0, 1, 1, 0);
        // The player's walking events drive the footsteps. The volume curves run from 0 to 1 when
        // walking starts and from 1 to 0 when it stops.
        player.onStartWalking.AddListener(footsteps.OnStartWalking);
        player.onStopWalking.AddListener(footsteps.OnStopWalking);
        player.onChangeWalkSpeed.AddListener(footsteps.OnChangeWalkSpeed);
        // The camera is a child of the player, 0.8 up, so the view moves with the player.
        var camera = New("PlayerCamera", playerObject, new Vector3(0, 0.8f, 0));
        camera.AddComponent<Camera>().tag = "MainCamera";
        camera.AddComponent<AudioListener>();
        var equip = New("EquipManager").AddComponent<EquipManager>();
        // Both hands are children of the camera, 0.4 to either side, 0.3 below and 0.5 ahead, so
        // held models follow the view.
        equip.LeftHandGameObject = New("LeftHand", camera, new Vector3(-0.4f, -0.3f, 0.5f));
        equip.RightHandGameObject = New("RightHand", camera, new Vector3(0.4f, -0.3f, 0.5f));
        var axeObject = New("AxeModel", equip.RightHandGameObject);
        axeObject.AddComponent<MeshRenderer>();
        var tool = axeObject.AddComponent<EquipableTool>();
        tool.onUseMiss.AddListener(() => Debug.Log("The axe hits nothing"));
        // Built inactive, like the sword below, so no model counts as equipped at the start.
        axeObject.SetActive(false);
        var swordObject = New("SwordModel", equip.RightHandGameObject);
        swordObject.AddComponent<MeshRenderer>();
        swordObject.AddComponent<BoxCollider>();
        swordObject.AddComponent<EquipableWeapon>().ItemType = EquipableItemType.Sword;
        swordObject.SetActive(false);
        Set(New("InventoryManager").AddComponent<InventoryManager>(), "player", player);

        // A tree the level designer put beside the spawn point
        Gatherable(New("Tree", position: new Vector3(0, 0, 1.5f)), new Vector3(0.6f, 140, 0.6f), EquipableItemType.WoodenAxe, wood, 2, 1);

        // Loading screen, then the day starts
        var loading = New("LoadingScreen", canvas, rect: true).AddComponent<LoadingScreen>();
        loading.player = playerObject;
        loading.tipText = Label("Tip", loading.gameObject);
        loading.loadingIcon = (RectTransform)New("LoadingIcon", loading.gameObject, rect: true).transform;
        loading.tips = new[] { "Wood comes from trees; swing the axe at them.", "Stay out of the ocean.", "Enemies come at night." };

        var day = New("DayNightCycle");
        var cycle = day.AddComponent<DayNightCycle>();
        // The cycle stays disabled until the terrain reports it has loaded, so it gets no Update
        // calls during loading.
        cycle.enabled = false;
        Set(cycle, "timeDisplay", clock);
        var sky = day.AddComponent<SunMoonSky>();
        Set(sky, "sun", New("Sun").AddComponent<Light>());
        Set(sky, "moon", New("Moon").AddComponent<Light>());
        Set(sky, "sky", new Material(Shader.Find("Skybox")));
        var turn = AnimationCurve.Linear(0, 0, 1, 1);
        // All five sky curves share one linear curve from 0 to 1.
        foreach (var curve in new[] { "sunAnim", "moonAnim", "atmosphereThickness", "exposure", "ambientIntensity" }) Set(sky, curve, turn);
        // The sun colour fades from white to opaque black across the cycle, and the moon colour
        // does the reverse.
        Set(sky, "sunColor", Fade(Color.white, new Color(0, 0, 0, 1)));
        Set(sky, "moonColor", Fade(new Color(0, 0, 0, 1), Color.white));
        var music = day.AddComponent<TimebasedMusic>();
        music.audioSource = Audio(day);
        music.tracks = new[] { AudioClip.Create("DayTrack", 44100, 1, 44100, false), AudioClip.Create("NightTrack", 44100, 1, 44100, false) };
        // The curve holds 0 up to 0.49 and 1 from 0.5, so the value is about 0 (DayTrack's index)
        // in the first half and 1 (NightTrack's) in the second, with a short ramp between.
        music.selectedTrackId = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.49f, 0), new Keyframe(0.5f, 1), new Keyframe(1, 1));
        // The music volume falls linearly from 1 to 0.5.
        music.volume = AnimationCurve.Linear(0, 1, 1, 0.5f);
        // A single event, raised every frame with a float, feeds both the sky and the music.
        var everyFrame = new DayNightCycle.FloatEvent();
        everyFrame.AddListener(sky.OnUpdate);
        everyFrame.AddListener(music.OnUpdate);
        Set(cycle, "everyFrameTrigger", everyFrame);
        var nightfall = new UnityEngine.Events.UnityEvent();
        nightfall.AddListener(() => ui.ShowHint("Night falls", true));
        // At cycle time 0.5, the same point where the track curve reaches 1, the hint "Night
        // falls" is shown.
        Set(cycle, "timeTriggers", new[] { new DayNightCycle.Callback { callTime = 0.5f, callback = nightfall } });

        // Listeners run in the order they were added: the generator's handler first, then the
        // loading screen's, then the day cycle is switched on.
        loaded.onLoaded.AddListener(generator.OnTerrainGenerated);
        loaded.onLoaded.AddListener(loading.OnLoadingComplete);
        loaded.onLoaded.AddListener(() => cycle.enabled = true);

        // Enemies and ore
        var enemy = Host.CreatePrefab("Enemy");
        enemy.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
        enemy.AddComponent<Rigidbody>();
        enemy.AddComponent<EnemyCombatBase>();
        var enemies = New("EnemyManager").AddComponent<EnemyManager>();
        // Each array holds one count per day.
        enemies.enemyCountInDay = new[] { 2, 3, 4 };
        Set(enemies, "enemyPrefab", enemy);
        Set(enemies, "fromHeightmapGenerator", generator);
        // With the terrain on layer 6 the mask is 1 << 6 = 64, which selects that layer alone.
        enemies.layerMask = 1 << terrainObject.layer;
        var ores = New("OreSpawner").AddComponent<OreSpawner>();
        ores.corruptOreCountInDay = new[] { 1, 2, 3 };
        ores.ironOreCountInDay = new[] { 3, 3, 3 };
        Set(ores, "corruptOrePrefab", Gatherable(Host.CreatePrefab("CorruptOre"), Vector3.one, EquipableItemType.WoodenPickaxe, Item<Item>("Corrupt Ore"), 1));
        Set(ores, "ironOrePrefab", Gatherable(Host.CreatePrefab("IronOre"), Vector3.one, EquipableItemType.WoodenPickaxe, Item<Item>("Iron Ore"), 1));
        Set(ores, "fromHeightmapGenerator", generator);
        ores.layerMask = 1 << terrainObject.layer;

        // Ocean, spaceship, pause menu
        var ocean = New("Ocean", position: new Vector3(0, 0, 0));
        // A trigger box 400 x 4 x 400 around the origin marks the water, reaching 2 units above
        // and below y 0.
        var water = ocean.AddComponent<BoxCollider>();
        water.isTrigger = true;
        water.size = new Vector3(400, 4, 400);
        Set(ocean.AddComponent<OceanBehaviour>(), "warningText", Label("OceanWarning", gameUi, "Get out of the water!").gameObject);
        // The warning starts hidden.
        named["OceanWarning"].SetActive(false);

        var ship = New("Spaceship", position: new Vector3(0, 0, -4));
        // A kinematic Rigidbody is not moved by physics.
        ship.AddComponent<Rigidbody>().isKinematic = true;
        var hull = ship.AddComponent<BoxCollider>();
        hull.isTrigger = true;
        // A tall trigger, 3 x 140 x 3, placed 4 units behind the spawn point.
        hull.size = new Vector3(3, 140, 3);
        var victory = ship.AddComponent<Victory>();
        victory.spaceshipCam = New("ShipCamera", ship).AddComponent<Camera>();
        victory.flightForce = new Vector3(0, 0.2f, 0);
        victory.flyTime = 3;
        victory.victoryUI = victoryUi;
        victory.flySound = Audio(ship);
        victory.flyParticles = ship.AddComponent<ParticleSystem>();

        var pause = New("PauseMenu").AddComponent<PauseMenu>();
        Set(pause, "pauseMenuUI", New("PauseMenuUI", canvas, rect: true));
        // The pause UI starts hidden. PauseVolume is placed under it, found through its name.
        named["PauseMenuUI"].SetActive(false);
        Set(pause, "gameUI", gameUi);
        Set(pause, "volumeSlider", New("PauseVolume", named["PauseMenuUI"], rect: true).AddComponent<Slider>());
        Set(pause, "mixer", new AudioMixer());
    }
}
