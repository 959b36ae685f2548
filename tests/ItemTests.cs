/*
 * Builds a small game scene in the constructor and then plays each test through it. The scene has
 * a player with a controller and a mining component, a camera holding two hands with two inactive
 * tools, a canvas with four inventory slots, and the manager components. Private fields are wired
 * by name through W.Set. Each test drives the game with inventory calls, one-frame key presses and
 * counted Host.Step frames, then checks slots, badges, hands, the hint text and objects in the
 * world. The managers are reached through Singleton<T>.Instance, and Dispose fails any test during
 * which the host recorded an exception.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Xunit;

// Items, inventory, equipment, mining, gathering and building, played through a small game scene.
public class ItemTests : System.IDisposable
{
    /// <summary>
    /// Every cell of the block is stone. In the mining test the terrain sits at (-2, -2, 3) with
    /// scale 1, so the block covers world x and y from -2.5 to 1.5 and z from 2.5 to 6.5, directly
    /// ahead of the camera.
    /// </summary>
    class StoneBlock : Generator // a 4x4x4 stone block; voxel i spans local i-0.5..i+0.5
    {
        public override void Generate(VoxelObject v)
        {
            for (int x = 0; x < 4; x++) for (int y = 0; y < 4; y++) for (int z = 0; z < 4; z++)
                v.SetLocal(new Int3(x, y, z), BlockType.Stone);
        }
    }

    readonly GameObject cam, rightHand, panel;
    readonly EquipableTool axe, pick;
    readonly InventorySlot[] slots = new InventorySlot[4];
    readonly Text[] badges = new Text[4];
    readonly Text hint;
    readonly Slider bar;
    readonly PlayerControllerTest player;
    readonly MiningVoxels mining;
    /// <summary>
    /// Both tools' onUseMiss listeners increment this, so it counts swings that hit nothing the
    /// held tool may use.
    /// </summary>
    int misses;

    static Inventory Inv => Singleton<Inventory>.Instance;
    static InventoryUi Ui => Singleton<InventoryUi>.Instance;

    /// <summary>
    /// Sends W.Set a single (name, value) pair, which is how the slots, panel, hint and player get
    /// into private fields.
    /// </summary>
    static void Set(object o, string field, object v) => W.Set(o, (field, v));

    /// <summary>
    /// SetParent with false keeps the child's local transform, so a new child sits exactly at its
    /// parent's origin.
    /// </summary>
    static GameObject Go(string name, GameObject parent = null)
    {
        var g = new GameObject(name);
        if (parent != null) g.transform.SetParent(parent.transform, false);
        return g;
    }

    static T NewItem<T>(string name) where T : Item
    {
        var item = ScriptableObject.CreateInstance<T>();
        item.name = name;
        return item;
    }

    /// <summary>
    /// The key is held for exactly one Host.Step and then cleared, so the next steps run with no
    /// keys down.
    /// </summary>
    static void Press(KeyCode key)
    {
        Host.SetInput(new[] { key });
        Host.Step();
        Host.SetInput(new KeyCode[0]);
    }

    /// <summary>
    /// Order matters here: Tool parents under rightHand, so the hands must exist first. The slots
    /// get their icon and badge before Inventory receives the array. The panel is made inactive so
    /// the inventory starts closed, and only then does a first frame run.
    /// </summary>
    public ItemTests()
    {
        Host.Reset();
        var playerGo = new GameObject("Player");
        player = playerGo.AddComponent<PlayerControllerTest>();
        mining = playerGo.AddComponent<MiningVoxels>();
        cam = Go("Camera", playerGo);
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        var leftHand = Go("LeftHand", cam);
        rightHand = Go("RightHand", cam);
        axe = Tool("Axe", EquipableItemType.WoodenAxe);
        pick = Tool("Pickaxe", EquipableItemType.WoodenPickaxe);

        var ui = new GameObject("Canvas");
        panel = Go("InventoryPanel", ui);
        for (int i = 0; i < slots.Length; i++)
        {
            var s = Go("Slot", panel);
            slots[i] = s.AddComponent<InventorySlot>();
            Set(slots[i], "icon", Go("Icon", s).AddComponent<Image>());
            var badge = Go("Badge", s);
            Set(slots[i], "stackCountBackground", badge);
            Set(slots[i], "stackCountText", badges[i] = Go("Count", badge).AddComponent<Text>());
        }
        hint = Go("Hint", ui).AddComponent<Text>();
        bar = Go("HealthBar", ui).AddComponent<Slider>();

        var m = new GameObject("Managers");
        m.AddComponent<GameManager>();
        var equip = m.AddComponent<EquipManager>();
        equip.LeftHandGameObject = leftHand;
        equip.RightHandGameObject = rightHand;
        // Inventory gets the same array the tests read, so slot assertions observe exactly what
        // Inventory fills.
        Set(m.AddComponent<Inventory>(), "slots", slots);
        Set(m.AddComponent<InventoryUi>(), "inventoryPanel", panel);
        Set(m.AddComponent<InventoryManager>(), "player", player);
        m.AddComponent<BuildManager>();
        var gameUi = m.AddComponent<GameUiManager>();
        Set(gameUi, "hint", hint);
        Set(gameUi, "redScreenEffect", Go("Red", ui).AddComponent<Image>());
        var health = m.AddComponent<PlayerHealthbarManager>();
        health.healthBarSlider = bar;
        health.fill = Go("Fill", ui).AddComponent<Image>();
        health.changeTime = 0.5f;
        panel.SetActive(false);
        Host.Step();
    }

    /// <summary>
    /// xUnit calls this after every test, so an exception logged anywhere in the host fails that
    /// test.
    /// </summary>
    public void Dispose() => Assert.Empty(Host.Exceptions);

    /// <summary>
    /// Each tool is an inactive child of the right hand with a MeshRenderer, which the equip test
    /// reads to follow the equip animation.
    /// </summary>
    EquipableTool Tool(string name, EquipableItemType type)
    {
        var g = Go(name, rightHand);
        g.AddComponent<MeshRenderer>();
        var tool = g.AddComponent<EquipableTool>();
        tool.ItemType = type;
        tool.onUseMiss.AddListener(() => misses++);
        g.SetActive(false);
        return tool;
    }

    /// <summary>
    /// Returns null when no slot holds the name. Items copied with Object.Instantiate carry Unity's
    /// "(Clone)" suffix, hence lookups like "Rock(Clone)".
    /// </summary>
    InventorySlot SlotOf(string name) => slots.FirstOrDefault(s => s.Item != null && s.Item.name == name);

    InventorySlot AddEquipable(EquipableItemType type)
    {
        // The item is named after its enum value so SlotOf can find the slot it landed in.
        var item = NewItem<EquipableItem>(type.ToString());
        item.ItemType = type;
        Inv.AddItem(item);
        return SlotOf(item.name);
    }

    void EquipAndSwing(EquipableItemType type)
    {
        // Forty frames let the equip animation finish before the click, and forty more let the
        // swing resolve. The equip test shows the renderer turned back on within that time.
        AddEquipable(type).UseItem();
        Host.Step(40);
        Press(KeyCode.Mouse0);
        Host.Step(40);
    }

    /// <summary>
    /// Object.FindObjectsOfType skips inactive objects by default, so this counts live instances
    /// with the name.
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<Transform>().Count(t => t.name == name);

    BuildItem Wall()
    {
        // The prefab carries a BoxCollider so tests can find its instances, named "Wall(Clone)",
        // among colliders.
        var prefab = Host.CreatePrefab("Wall");
        prefab.AddComponent<BoxCollider>();
        var wall = NewItem<BuildItem>("Wall");
        wall.ItemPreviewPrefab = prefab;
        return wall;
    }

    [Fact]
    public void SameItemStacksWithBadgeAndIsRemovedOneOrStackAtATime()
    {
        // Three clones of one item stack into slot 0 with the badge showing "3". The single Stone
        // goes to slot 1, where the badge stays hidden. RemoveItem takes one from the stack, while
        // the remove button clears the whole stack. The Stone then moves down to slot 0, and slot
        // 1's icon is disabled.
        var wood = NewItem<Item>("Wood");
        for (int i = 0; i < 3; i++) Inv.AddItem(Object.Instantiate(wood));
        Inv.AddItem(NewItem<Item>("Stone"));
        Assert.Equal(3, slots[0].Item.ItemCount);
        Assert.True(badges[0].gameObject.activeSelf);
        Assert.Equal("3", badges[0].text);
        Assert.False(badges[1].gameObject.activeSelf);

        Inv.RemoveItem(wood);
        Assert.Equal("2", badges[0].text);
        slots[0].OnRemoveButtonClicked();
        Assert.Equal("Stone", slots[0].Item.name);
        Assert.Null(slots[1].Item);
        Assert.False(slots[1].GetComponentInChildren<Image>(true).enabled);
    }

    [Fact]
    public void InventoryKeyOpensAndClosesAndWorldClicksWaitTillClosed()
    {
        // While the panel is open the cursor is free and a click makes no swing, so misses stays
        // 0. After closing, the cursor locks and the same click swings at empty space, which
        // counts one miss.
        AddEquipable(EquipableItemType.WoodenAxe).UseItem();
        Host.Step(40);
        Press(KeyCode.Tab);
        Assert.True(Ui.InventoryOpen);
        Assert.True(panel.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Press(KeyCode.Mouse0);
        Host.Step(40);
        Assert.Equal(0, misses);

        Press(KeyCode.Tab);
        Assert.False(panel.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Press(KeyCode.Mouse0);
        Host.Step(40);
        Assert.Equal(1, misses);
    }

    [Fact]
    public void SlotEquipsIntoRightHandSwapsAndUnequipsButNotMidSwing()
    {
        // Five frames after equipping, the axe is active but its renderer is still off and the
        // hand is pitched 10 to 90 degrees, partway through the equip motion. After forty more
        // frames it shows.
        AddEquipable(EquipableItemType.WoodenAxe).UseItem();
        Host.Step(5);
        Assert.True(axe.gameObject.activeSelf);
        Assert.False(axe.GetComponent<MeshRenderer>().enabled);
        Assert.InRange(rightHand.transform.localEulerAngles.x, 10f, 90f);
        Host.Step(40);
        Assert.True(axe.GetComponent<MeshRenderer>().enabled);

        // Equipping the pickaxe deactivates the axe.
        AddEquipable(EquipableItemType.WoodenPickaxe).UseItem();
        Host.Step(40);
        Assert.False(axe.gameObject.activeSelf);
        Assert.True(pick.GetComponent<MeshRenderer>().enabled);

        // A U press five frames into a swing leaves the pickaxe equipped; the same press forty
        // frames later unequips it.
        Press(KeyCode.Mouse0);
        Host.Step(5);
        Press(KeyCode.U);
        Assert.True(pick.gameObject.activeSelf);
        Host.Step(40);
        Press(KeyCode.U);
        Assert.False(pick.gameObject.activeSelf);
    }

    [Fact]
    public void StatItemHealsUpToMaximumAndBuildItemStartsBuildingUntilEquipping()
    {
        // Health goes 50 + 30 = 80, and the second potion caps at 100 instead of 110, emptying the
        // two-item stack. With changeTime 0.5, sixty frames are enough for the bar to settle near
        // 0.8.
        player.CurrentHealth = 50;
        var potion = NewItem<StatItem>("Potion");
        potion.itemType = StatItemType.Health;
        potion.amount = 30;
        Inv.AddItem(potion);
        Inv.AddItem(Object.Instantiate(potion));
        slots[0].UseItem();
        Assert.Equal(80, player.CurrentHealth);
        Assert.Equal(1, slots[0].Item.ItemCount);
        Host.Step(60);
        Assert.InRange(bar.value, 0.79f, 0.83f);
        slots[0].UseItem();
        Assert.Equal(100, player.CurrentHealth);
        Assert.Null(slots[0].Item);

        // A collider five units ahead of the camera gives the build preview something to land on.
        Go("Ground").AddComponent<BoxCollider>().center = new Vector3(0, 0, 5);
        Inv.AddItem(Wall());
        Press(KeyCode.Tab);
        // Using a build item closes the inventory and spawns one preview, and equipping a tool
        // removes it again.
        slots[0].UseItem();
        Assert.False(Ui.InventoryOpen);
        Host.Step();
        Assert.Equal(1, Count("Wall(Clone)"));
        AddEquipable(EquipableItemType.WoodenAxe).UseItem();
        Host.Step();
        Assert.Equal(0, Count("Wall(Clone)"));
    }

    [Fact]
    public void ToolSwingMinesVoxelOnlyWhenConverterListsTheTool()
    {
        // The terrain stays inactive while settings and generators are assigned, so VoxelObject
        // starts only once it is fully configured.
        var terrain = new GameObject("Terrain");
        terrain.SetActive(false);
        terrain.transform.position = new Vector3(-2, -2, 3);
        var voxels = terrain.AddComponent<VoxelObject>();
        voxels.settings = new VoxelObject.MeshedVoxelSettings { voxelScale = 1, voxelLogic = terrain.AddComponent<ActiveVoxels>() };
        Set(voxels, "generators", new Generator[] { terrain.AddComponent<StoneBlock>() });
        terrain.SetActive(true);
        Host.Step(10);
        mining.voxels.Add(new VoxelToResourceConverter
        {
            blockType = BlockType.Stone,
            MiningTools = { EquipableItemType.WoodenPickaxe },
            resources = { new Resource { item = NewItem<Item>("Rock"), amount = 2 } }
        });
        // Just inside the block's near face at z 2.5, in local cell (2, 2, 0).
        var face = new Vector3(0, 0, 2.55f);

        // The axe is not in MiningTools, so the swing misses and the stone and inventory are
        // untouched.
        EquipAndSwing(EquipableItemType.WoodenAxe);
        Assert.Equal(1, misses);
        Assert.Equal(BlockType.Stone, voxels.Get(face).blockType);
        Assert.Null(SlotOf("Rock(Clone)"));

        // The pickaxe is listed, so the cell turns to air and two rocks are added with a hint. The
        // next cell begins at local z 0.5, which is world 3 + 0.5 = 3.5, so a ray from the origin
        // now travels 3.5 before hitting the rebuilt collider.
        EquipAndSwing(EquipableItemType.WoodenPickaxe);
        Assert.Equal(BlockType.Air, voxels.Get(face).blockType);
        Assert.Equal(2, SlotOf("Rock(Clone)").Item.ItemCount);
        Assert.Contains("2x Rock", hint.text);
        Host.Step(10);
        Assert.True(Physics.Raycast(new Ray(Vector3.zero, Vector3.forward), out RaycastHit hit));
        Assert.Equal(3.5f, hit.distance, 3);
    }

    [Fact]
    public void AllowedToolGathersFirstEntryAndEmptiedResourceGoes()
    {
        // The trunk collider three units ahead is what the swing hits. Only the axe is listed in
        // gatherTools, so the pickaxe swing counts a miss and gathers nothing.
        var tree = new GameObject("Tree");
        var resource = tree.AddComponent<GatherableResource>();
        Set(resource, "gatherTools", new List<EquipableItemType> { EquipableItemType.WoodenAxe });
        resource.resourcesToBeGathered.Add(new Resource { item = NewItem<Item>("Log"), amount = 3 });
        Go("Trunk", tree).AddComponent<BoxCollider>().center = new Vector3(0, 0, 3);

        EquipAndSwing(EquipableItemType.WoodenPickaxe);
        Assert.Equal(1, misses);
        Assert.Null(SlotOf("Log(Clone)"));

        // The axe gathers the whole first entry (3 logs), and the emptied tree is destroyed, which
        // Unity's overloaded == reports as null.
        EquipAndSwing(EquipableItemType.WoodenAxe);
        Assert.Equal(3, SlotOf("Log(Clone)").Item.ItemCount);
        Assert.True(tree == null);
    }

    [Fact]
    public void AimMovesPreviewAndClickBuildsAndUsesUpTheItem()
    {
        // The ground's top is at y = -2 + 0.5 = -1.5.
        var ground = Go("Ground");
        ground.transform.position = new Vector3(0, -2, 0);
        ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        var wall = Wall();
        Inv.AddItem(wall);
        Inv.AddItem(Object.Instantiate(wall));
        slots[0].UseItem();
        // Pitched 45 degrees down from the origin, the aim ray meets y -1.5 at z 1.5, which is the
        // preview position checked below.
        cam.transform.localRotation = Quaternion.Euler(45, 0, 0);
        Host.Step();
        var preview = Object.FindObjectsOfType<BoxCollider>().Single(c => c.name == "Wall(Clone)");
        Assert.True(Vector3.Distance(new Vector3(0, -1.5f, 1.5f), preview.transform.position) < 1e-4f);
        // With 45 degrees of yaw added, the ray direction is about (0.5, -0.71, 0.5), which meets
        // the ground near x 1.06, hence x > 0.5.
        cam.transform.localRotation = Quaternion.Euler(45, 45, 0);
        Host.Step();
        var aimed = preview.transform.position;
        Assert.True(aimed.x > 0.5f);

        // The click leaves the wall where it was aimed, turns its collider on and uses up one of
        // the two walls.
        Press(KeyCode.Mouse0);
        Host.Step();
        var built = Object.FindObjectsOfType<BoxCollider>().Single(c => c.name == "Wall(Clone)");
        Assert.True(built.enabled);
        Assert.Equal(aimed, built.transform.position);
        Assert.Equal(1, slots[0].Item.ItemCount);
    }
}
