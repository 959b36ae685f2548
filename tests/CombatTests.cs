// Combat, enemies, day cycle, pause, loading and victory, played through the game's own classes.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Xunit;
using static UnityEngine.Host;
using static Xunit.Assert;
using static HelperFunctions;
using static MathParabola;
using Object = UnityEngine.Object;

public class CombatTests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so Reset runs before each one and no scene state
    /// carries over between tests.
    /// </summary>
    public CombatTests() => Reset();

    static GameManager Game => Singleton<GameManager>.Instance;
    /// <summary>
    /// Evaluating this linear 0..1 curve at t gives t, so every property driven by it equals the
    /// normalized time in the asserts below.
    /// </summary>
    static AnimationCurve Rise => AnimationCurve.Linear(0, 0, 1, 1);
    static void Press(int frames, params KeyCode[] keys) { SetInput(keys); Step(frames); }
    /// <summary>
    /// Components added to an inactive object get Awake and OnEnable only at SetActive(true), so
    /// their fields can be set first; the same helper also gives hidden panels whose activeSelf the
    /// tests assert.
    /// </summary>
    static GameObject Off() { var go = new GameObject(); go.SetActive(false); return go; }

    // The player on a ground at y 1, with the UI singletons his damage reaches.
    static PlayerController Player()
    {
        W.Ground();
        W.Add<GameManager>();
        W.Set(W.Add<GameUiManager>(), ("hint", W.Add<Text>()), ("redScreenEffect", W.Add<Image>()));
        var bar = W.Add<PlayerHealthbarManager>();
        (bar.healthBarSlider, bar.fill, bar.gradient, bar.changeTime) = (W.Add<Slider>(), W.Add<Image>(), new Gradient(), 0.5f);
        W.Set(W.Add<DamageIndicator>(), ("indicatorPrefab", CreatePrefab("Arrow")));
        // The camera becomes the player's child 1.6 above his pivot, so his yaw turns it, and
        // Camera.main finds it through the MainCamera tag.
        var (pc, cam) = (W.Add<PlayerController>(), W.Add<Camera>().transform);
        (pc.tag, pc.transform.position, pc.GetComponent<CharacterController>().center) = ("Player", Vector3.up, Vector3.up);
        W.Set(pc, ("gameOver", Off()));
        (cam.tag, cam.parent, cam.localPosition) = ("MainCamera", pc.transform, new Vector3(0, 1.6f, 0));
        return pc;
    }

    // EnemyManager and OreSpawner over a generated (unmeshed) terrain.
    static EnemyManager Spawners(int[] enemies, int hour, GameObject enemy)
    {
        W.Add<HeightMapSettings>();
        var (terrain, em, ore) = (W.Terrain(GenerationMode.Preview), W.Add<EnemyManager>(), W.Add<OreSpawner>());
        terrain.GetComponent<VoxelObject>().enabled = false;
        (em.layerMask, ore.layerMask) = (1, 1); // the ground's layer 0
        W.Set(em, ("enemyCountInDay", enemies), ("spawnHour", hour), ("enemyPrefab", enemy), ("fromHeightmapGenerator", terrain));
        (ore.corruptOreCountInDay, ore.ironOreCountInDay) = (new[] { 1 }, new[] { 0 });
        W.Set(ore, ("corruptOrePrefab", CreatePrefab("Ore")), ("fromHeightmapGenerator", terrain));
        return em;
    }

    [Fact]
    public void DayCycleDrivesAll()
    {
        W.Ground();
        Spawners(new[] { 1 }, 9, CreatePrefab("Enemy"));
        var go = Off();
        var (day, sky, music) = (go.AddComponent<DayNightCycle>(), go.AddComponent<SunMoonSky>(), go.AddComponent<TimebasedMusic>());
        var (sun, mat, text) = (W.Add<Light>(), new Material((Shader)null), W.Add<Text>());
        W.Set(sky, ("sun", sun), ("moon", W.Add<Light>()), ("sky", mat), ("sunAnim", Rise), ("moonAnim", Rise),
            ("atmosphereThickness", Rise), ("exposure", Rise), ("ambientIntensity", Rise));
        (music.audioSource, music.selectedTrackId, music.volume) = (go.AddComponent<AudioSource>(), Rise, Rise);
        music.tracks = new[] { AudioClip.Create("Day", 99, 1, 1, false), AudioClip.Create("Night", 99, 1, 1, false) };
        int fired = 0;
        var noon = new DayNightCycle.Callback { callTime = 0.5f, callback = new UnityEvent() };
        noon.callback.AddListener(() => fired++);
        W.Set(day, ("secondsInDay", 48f), ("timeDisplay", text), ("timeTriggers", new[] { noon }));
        var frame = W.Get<UnityEvent<float>>(day, "everyFrameTrigger");
        frame.AddListener(sky.OnUpdate);
        frame.AddListener(music.OnUpdate);
        go.SetActive(true);
        (int, int) Spawned() => (W.Count("Ore"), W.Count("Enemy"));

        Step();
        Equal(("08:00", (1, 0)), (text.text, Spawned()));
        // Each 60 scaled frames add half an in-game hour at 48 seconds per day, while the 10
        // frames at timeScale 0 add nothing: that gives 08:30 here and 09:00 after 60 more frames.
        Step(60);
        Time.timeScale = 0;
        Step(10);
        Time.timeScale = 1;
        float t = day.CurrentNormalizedTime;
        // With every curve set to Rise, ambient intensity, sky exposure and music volume all equal
        // t, and the sun's x angle is t times 360 degrees.
        Equal(("08:30", t, t, "Day", t), (text.text, RenderSettings.ambientIntensity, mat.GetFloat("_Exposure"), music.audioSource.clip.name, music.audioSource.volume));
        Equal(t * 360, sun.transform.eulerAngles.x, 2);
        Step(60);
        Equal(("09:00", (2, 1)), (text.text, Spawned()));
        Step(1400);
        // By now noon (callTime 0.5) has passed exactly once and the music has switched to the
        // night track.
        Equal((1, "Night"), (fired, music.audioSource.clip.name));
        Step(2840);
        Equal((2, 2, (24, 1)), (day.CurrentDay, fired, Spawned()));
    }

    [Fact]
    public void EnemiesHurtAndDie()
    {
        var pc = Player();
        var prefab = CreatePrefab("Enemy");
        W.Set(prefab.AddComponent<EnemyCombatBase>(), ("walkSpeed", 10f), ("health", 40f));
        (prefab.AddComponent<BoxCollider>().size, prefab.AddComponent<Rigidbody>().mass) = (new Vector3(1, 5, 1), 1);
        var em = Spawners(new[] { 0, 1 }, 22, prefab);
        Step();
        // The wrong hour 21, day 1 (count 0) and day 3 (no entry in {0, 1}) must all spawn
        // nothing; only day 2 at hour 22 spawns an enemy.
        foreach (var (d, h) in new[] { (2, 21), (1, 22), (3, 22) }) em.TrySpawnEnemies(d, h);
        Equal(0, W.Count("Enemy"));
        em.TrySpawnEnemies(2, 22);
        var enemy = Object.FindObjectOfType<EnemyCombatBase>();
        // Waits up to 300 frames for the enemy, at walkSpeed 10, to reach the player and first
        // hurt him; it must then be within 2 units of him.
        for (int i = 0; i < 300 && pc.CurrentHealth == 100; i++) Step();
        True(Vector3.Distance(enemy.transform.position, pc.transform.position) <= 2);
        Step(130);
        Equal(80, pc.CurrentHealth);

        var (hand, equip, weapon) = (W.Add<Transform>(), W.Add<EquipManager>(), new GameObject("", typeof(BoxCollider)).AddComponent<EquipableWeapon>());
        (hand.parent, weapon.transform.parent, equip.RightHandGameObject, equip.enabled) = (Camera.main.transform, hand, hand.gameObject, false);
        var body = enemy.GetComponent<Rigidbody>();
        // Each swing puts the enemy at rest 2 units ahead of the player's start. The first swing
        // must knock it above speed 4, and by the end of the second it must be destroyed, which
        // Unity's overloaded == reports as null.
        for (int swing = 0; swing < 2; swing++)
        {
            (enemy.transform.position, body.velocity) = (new Vector3(0, 1, 2), Vector3.zero);
            Step();
            weapon.OnItemUse(MouseButton.LeftMouse);
            // The wait ends at the first knockback or once the body is destroyed, since a
            // destroyed Unity object converts to false.
            for (int i = 0; i < 60 && body && body.velocity == Vector3.zero; i++) Step();
            True(swing == 1 || enemy && body.velocity.magnitude > 4);
            Step(40);
        }
        True(enemy == null);
    }

    [Fact]
    public void PlayerDamageEffects()
    {
        var pc = Player();
        Step();
        var (behind, ahead) = (W.Add<Transform>(), W.Add<Transform>());
        (behind.position, ahead.position) = (new Vector3(3, 1, -5), new Vector3(0, 2, 5));
        pc.TakeDamage(30, behind); // out of sight: an indicator points right-behind
        Step(40);
        Equal(70, pc.CurrentHealth);
        var bar = Singleton<PlayerHealthbarManager>.Instance.healthBarSlider;
        Equal(0.7f, bar.value, 1e-5f);
        True(Object.FindObjectOfType<Image>().color.a > 0.2f);
        var arrow = Single(W.All("Arrow"));
        // The offset (3, -5) lies atan2(3, -5) ≈ 149 degrees clockwise from forward; the arrow's z
        // turns the other way, so 360 − 149 ≈ 211.
        Equal(211, arrow.localEulerAngles.z, 1f);
        pc.TakeDamage(10, ahead);
        // A hit from ahead, in sight, must not add a second arrow.
        Single(W.All("Arrow"));
        Step(150);
        Empty(W.All("Arrow"));

        // 100 − 30 − 10 − 59.95 leaves 0.05 health, which is 0.0005 of the bar, and that already
        // has to bring up the game over.
        pc.TakeDamage(59.95f, null);
        True(W.Get<GameObject>(pc, "gameOver").activeSelf);
        Equal((CursorLockMode.None, true, 0f, true), (Cursor.lockState, Cursor.visible, Time.timeScale, Game.LockPlayer));
        Step(40); // the bar still falls to the health left while time stands still
        Equal(0.0005f, bar.value, 1e-5f);
    }

    [Fact]
    public void OceanHurtsWhileInside()
    {
        var pc = Player();
        var ocean = W.Add<BoxCollider>();
        (ocean.isTrigger, ocean.size, ocean.transform.position) = (true, new Vector3(10, 4, 10), new Vector3(50, 1, 0));
        var warning = Off();
        W.Set(ocean.gameObject.AddComponent<OceanBehaviour>(), ("warningText", warning));
        var enemy = new GameObject("", typeof(BoxCollider)).AddComponent<EnemyCombatBase>();
        (enemy.transform.position, enemy.enabled) = (new Vector3(50, 1, 0), false);
        (float, float, bool) State() => (W.Get<float>(enemy, "health"), pc.CurrentHealth, warning.activeSelf);
        // The enemy starts inside the ocean box (x 45..55) and the player outside it. After 65
        // frames the enemy must be at 60 health, the player still at 100 and the warning hidden.
        Step(65);
        Equal((60f, 100f, false), State());
        (enemy.transform.position, pc.transform.position) = (new Vector3(70, 1, 0), new Vector3(50, 1, 0));
        // After the swap, only the player loses health, 40 over the same 65 frames, and the
        // warning shows.
        Step(65);
        Equal((60f, 60f, true), State());
        // Back at the origin, 130 frames outside the box cost nothing and the warning hides again.
        pc.transform.position = Vector3.up;
        Step(130);
        Equal((60f, 60f, false), State());
    }

    [Fact]
    public void EscapePausesMenusWork()
    {
        var mixer = new AudioMixer();
        // −20 dB is a linear level of 10^(−20/20) = 0.1, which is the slider value asserted after
        // the first frame.
        mixer.SetFloat("musicVol", -20);
        RegisterScene("GameScene", () =>
        {
            W.Add<GameManager>();
            W.Set(W.Add<PauseMenu>(), ("pauseMenuUI", Off()), ("gameUI", new GameObject()), ("volumeSlider", W.Add<Slider>()), ("mixer", mixer));
        });
        RegisterScene("MenuScene", () => W.Add<MenuFunctions>());
        LoadScene("GameScene");
        var menu = Object.FindObjectOfType<PauseMenu>();
        var (pauseUi, gameUi) = (W.Get<GameObject>(menu, "pauseMenuUI"), W.Get<GameObject>(menu, "gameUI"));
        (bool, bool, bool, bool, bool, bool, float) State() =>
            (menu.GameIsPaused, pauseUi.activeSelf, gameUi.activeSelf, AudioListener.pause, Game.LockPlayer, Cursor.visible, Time.timeScale);
        Step();
        Equal(0.1f, W.Get<Slider>(menu, "volumeSlider").value, 3);
        Press(3, KeyCode.Escape);
        Equal((true, true, false, true, true, true, 0f), State());
        // The empty frame releases Escape, so the next press counts as a new one and resumes the
        // game.
        Press(1);
        Press(1, KeyCode.Escape);
        Equal((false, false, true, false, false, false, 1f), State());
        // Volume 1 is 20·log10(1) = 0 dB on musicVol, which is read back below.
        menu.ChangeVolume(1);
        menu.QuitGame();
        mixer.GetFloat("musicVol", out float db);
        Equal((0f, true), (db, Application.QuitRequested));
        menu.Pause();
        menu.Restart();
        Step();
        Object.FindObjectOfType<PauseMenu>().LoadMenu();
        Step();
        var functions = Object.FindObjectOfType<MenuFunctions>();
        MenuFunctions.SetGameTime(true);
        functions.Restart();
        Step();
        // Each load destroys the previous scene's objects, so both old references compare to null
        // while a fresh MenuFunctions exists.
        True(menu == null && functions == null && Object.FindObjectOfType<MenuFunctions>() && Time.timeScale == 1 && !AudioListener.pause);
    }

    [Fact]
    public void LoadingScreenPlacesPlayer()
    {
        W.Ground();
        var (player, go) = (new GameObject(), Off());
        player.transform.position = new Vector3(0, 30, 0);
        var screen = go.AddComponent<LoadingScreen>();
        (screen.player, screen.tipText, screen.tips, screen.loadingIcon) = (player, W.Add<Text>(), new[] { "Mine", "Build" }, new GameObject("", typeof(RectTransform)).GetComponent<RectTransform>());
        go.SetActive(true);
        Step(20);
        Equal((false, 120), (player.activeSelf, Mathf.RoundToInt(screen.loadingIcon.localEulerAngles.z)));
        Contains(screen.tipText.text, screen.tips);
        screen.OnLoadingComplete();
        // Completion moves the player from y 30 down onto the ground's top at y 1.
        Equal(Vector3.up, player.transform.position);
        Step(8);
        Equal((true, false), (player.activeSelf, go.activeSelf));
    }

    [Fact]
    public void ShipFliesOnlyOnceReady()
    {
        W.Add<GameManager>();
        var (player, ship) = (W.Add<BoxCollider>().transform, Off());
        (player.tag, ship.AddComponent<BoxCollider>().isTrigger) = ("Player", true);
        var v = ship.AddComponent<Victory>();
        (v.spaceshipCam, v.victoryUI, v.flightForce, v.flyTime) = (W.Add<Camera>(), new GameObject(), Vector3.up / 10, 1);
        ship.SetActive(true);
        // The first pass enters the ship's trigger while ShipIsReady is false and must change
        // nothing. Moving the player 20 away and back makes a fresh OnTriggerEnter for the ready
        // pass.
        for (int ready = 0; ready < 2; ready++)
        {
            True(player.gameObject.activeSelf && !v.spaceshipCam.gameObject.activeSelf);
            Game.ShipIsReady = ready == 1;
            player.position = Vector3.right * 20;
            Step(2);
            player.position = Vector3.zero;
            Step(2);
        }
        True(!player.gameObject.activeSelf && v.spaceshipCam.gameObject.activeSelf && !v.victoryUI.activeSelf);
        Step(70);
        True(v.victoryUI.activeSelf && ship.transform.position.y > 1);
        Equal((0f, CursorLockMode.None), (Time.timeScale, Cursor.lockState));
    }

    [Fact]
    public void PlayerMovesAndSteps()
    {
        var pc = Player();
        var (steps, audio) = (pc.gameObject.AddComponent<Footsteps>(), pc.GetComponent<AudioSource>());
        (steps.startWalkVolumeCurve, steps.stopWalkVolumeCurve, audio.clip) = (Rise, AnimationCurve.Linear(0, 1, 1, 0), AudioClip.Create("", 99, 1, 1, false));
        pc.onStartWalking.AddListener(steps.OnStartWalking);
        pc.onStopWalking.AddListener(steps.OnStopWalking);
        pc.onChangeWalkSpeed.AddListener(steps.OnChangeWalkSpeed);
        Step(5);
        float Walk(params KeyCode[] keys)
        {
            var z = pc.transform.position.z;
            Press(30, keys);
            return pc.transform.position.z - z;
        }
        // Over 30 frames, walking covers 3.75 and sprinting 5.75. The walking footstep pitch is
        // their ratio, 3.75/5.75 = 7.5/11.5 ≈ 0.652, and sprinting raises it to 1.
        Equal(3.75f, Walk(KeyCode.W), 0.01f);
        Equal((true, 7.5f / 11.5f), (audio.isPlaying, audio.pitch));
        Equal(5.75f, Walk(KeyCode.W, KeyCode.LeftShift), 0.01f);
        Equal(1f, audio.pitch);
        // 70 idle frames let the stop curve, running from 1 down to 0, fade the footsteps out.
        Press(70);
        Equal(0f, audio.volume, 0.05f);
        // Ten frames holding Space lift the player to between 1.5 and 3, and 90 more let him land
        // back at y 1.
        Press(10, KeyCode.Space);
        InRange(pc.transform.position.y, 1.5f, 3);
        Press(90);
        Equal(1f, pc.transform.position.y, 0.001f);

        // The two look values 10 and 100 give a yaw of 20 and a camera pitch of 315, which is −45
        // in Unity's 0..360 Euler readout.
        SetInput(new KeyCode[0], 10, 100);
        Step();
        Equal((20, 315), (Mathf.RoundToInt(pc.transform.eulerAngles.y), Mathf.RoundToInt(Camera.main.transform.localEulerAngles.x)));
        Game.LockPlayer = true;
        var (p, r) = (pc.transform.position, pc.transform.rotation);
        Press(10, KeyCode.W, KeyCode.Space);
        Equal((p, r), (pc.transform.position, pc.transform.rotation));

        var push = W.Add<AddForceAtStart>();
        // VelocityChange adds the force to the velocity unscaled by mass or time, so a single push
        // leaves exactly (0, 0, 1).
        W.Set(push, ("force", Vector3.forward), ("forceMode", ForceMode.VelocityChange));
        Step(3);
        Equal(Vector3.forward, push.GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void UncalledHelpersWork()
    {
        var (a, b) = (Vector3.up, new Vector3(4, 3, 8));
        // At t 0.5 the parabola is the midpoint of a and b, (2, 2, 4), raised by the full height
        // 5, which gives (2, 7, 4).
        Equal((a, new Vector3(2, 7, 4), b), (Parabola(a, b, 5, 0), Parabola(a, b, 5, 0.5f), Parabola(a, b, 5, 1)));
        W.Ground(2);
        var (at, top) = (new Vector3(3, 50, 4), new Vector3(3, 2, 4));
        // From (3, 50, 4) the ground is found with its top at y 2; at x 500 nothing is found and
        // Vector3.zero comes back.
        Equal((top, Vector3.zero), (FindYPosition(at), FindYPosition(Vector3.right * 500)));
        // Mask 1 includes layer 0, which the ground is on, while 1 << 8 excludes it.
        Equal((top, Vector3.zero), (FindYPositionOnLayer(at, 1), FindYPositionOnLayer(at, 1 << 8)));
        var (info, dummy) = (W.Add<ItemInfo>(), W.Add<PlayerControllerTest>());
        (info.itemName, info.itemDescription) = (W.Add<Text>(), W.Add<Text>());
        info.SetUp("Axe", "Chops", default);
        Step();
        dummy.TakeDamage(30);
        // SetUp's default colour must reach the description unchanged, and the test controller's
        // 30 damage leaves it at 70.
        Equal(("Axe", "Chops", default(Color), 70f), (info.itemName.text, info.itemDescription.text, info.itemDescription.color, dummy.CurrentHealth));
    }
}
