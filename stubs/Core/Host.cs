// Stand-in for the game engine (not the engine's code): the host that builds scenes and runs frames.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        public static float FrameTime = 1f / 60f;                  // unscaled seconds per frame
        public static readonly List<Exception> Exceptions = new(); // exceptions thrown by game code (also printed)
        static readonly Dictionary<string, Action> scenes = new();
        internal static string activeScene = "", pending;
        internal static bool holding;                              // a scene builder runs: Awake/OnEnable wait for its end

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        // Destroys the scene's objects (prefabs stay), then builds the named scene; its objects get
        // Awake/OnEnable after the builder returns, in creation order.
        public static void LoadScene(string name)
        {
            pending = null;
            if (!scenes.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered.");
                return;
            }
            DestroyRoots(true);
            activeScene = name;
            holding = true;
            try { build(); }
            finally { holding = false; }
            Engine.AwakeAll();
        }

        static void DestroyRoots(bool sceneOnly)
        {
            foreach (var g in Engine.objects.ToArray())
                if (!g.destroyed && (object)g.tr.par == null && (!sceneOnly || g.kind == 0)) Engine.DestroyNow(g);
            Engine.Compact();
        }

        public static void Step(int frames = 1)
        {
            var ctx = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null); // an awaited Update continues off this thread while it waits
            try
            {
                for (int i = 0; i < frames; i++) Frame();
            }
            finally { SynchronizationContext.SetSynchronizationContext(ctx); }
        }

        static void Frame()
        {
            if (pending != null) LoadScene(pending);
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += Time.unscaledDeltaTime = FrameTime;
            Time.frameCount++;
            Input.NextFrame();
            if (Time.timeScale > 0)
            {
                Physics.Simulate(Time.fixedDeltaTime);
                Coroutines.Resume(true);
            }
            Engine.StartAndUpdate();
            Coroutines.Resume(false);
            Engine.ProcessDestroys();
            Engine.Compact();
        }

        // Held keys and mouse buttons (KeyCode.Mouse0/Mouse1) and the mouse movement per frame, from now on.
        public static void SetInput(IEnumerable<KeyCode> held, float mouseX = 0, float mouseY = 0)
        {
            Input.held = new HashSet<KeyCode>(held);
            Input.mouseX = mouseX;
            Input.mouseY = mouseY;
        }

        // A GameObject kept off the scene: no lifecycle, not found, kept by scene loads; Instantiate gives a live copy.
        public static GameObject CreatePrefab(string name) => new GameObject(name, false, false) { kind = 1 };

        public static void Reset()
        {
            holding = false;
            DestroyRoots(false);
            pending = null;
            Engine.objects.Clear();
            Engine.components.Clear();
            Engine.pendingDestroy.Clear();
            Coroutines.running.Clear();
            scenes.Clear();
            activeScene = "";
            SetInput(new KeyCode[0]);
            Input.NextFrame();
            Input.NextFrame();
            Time.time = Time.unscaledTime = Time.unscaledDeltaTime = Time.deltaTime = 0;
            Time.frameCount = 0;
            Time.timeScale = 1;
            Time.fixedStep = 0;
            FrameTime = 1f / 60f;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            AudioListener.pause = false;
            Random.InitState(0);
            Application.QuitRequested = false;
            Exceptions.Clear();
        }
    }
}
