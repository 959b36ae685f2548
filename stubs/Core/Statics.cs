// Stand-in for the game engine (not the engine's code): Time, Input, Cursor, Screen, Application, Debug, attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        internal static float fixedStep;
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        // One fixed step per frame (see Host); it follows Host.FrameTime unless set.
        public static float fixedDeltaTime { get => fixedStep > 0 ? fixedStep : Host.FrameTime; set => fixedStep = value; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
    }

    // Keys come from Host.SetInput; a frame sees the keys held when it starts. Axes are the raw -1/0/1 of their keys.
    public static class Input
    {
        internal static HashSet<KeyCode> held = new(), now = new(), down = new(), up = new();
        internal static float mouseX, mouseY;

        internal static void NextFrame()
        {
            down = new HashSet<KeyCode>(held);
            down.ExceptWith(now);
            up = new HashSet<KeyCode>(now);
            up.ExceptWith(held);
            now = new HashSet<KeyCode>(held);
        }

        public static bool GetKey(KeyCode key) => now.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        static float Keys(KeyCode p1, KeyCode p2, KeyCode n1, KeyCode n2) =>
            (GetKey(p1) || GetKey(p2) ? 1 : 0) - (GetKey(n1) || GetKey(n2) ? 1 : 0);

        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => Keys(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Keys(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow),
            "Mouse X" => mouseX,
            "Mouse Y" => mouseY,
            _ => throw new ArgumentException($"Input Axis {axisName} is not setup."),
        };

        /// <summary>
        /// Only Jump is mapped here, to Space; a default Unity project also defines buttons such as
        /// Fire1 and Cancel, which throw in this stub.
        /// </summary>
        static KeyCode Button(string name) =>
            name == "Jump" ? KeyCode.Space : throw new ArgumentException($"Input Button {name} is not setup.");
        public static bool GetButton(string buttonName) => GetKey(Button(buttonName));
        public static bool GetButtonDown(string buttonName) => GetKeyDown(Button(buttonName));
    }

    public enum CursorLockMode { None, Locked, Confined }

    /// <summary>
    /// These properties only store their values in this stub, while Unity applies them to the
    /// system cursor.
    /// </summary>
    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>
    /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the current screen or window
    /// size.
    /// </summary>
    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Application
    {
        /// <summary>
        /// Always true here, while Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
        // Set by Quit(); the host reads it.
        public static bool QuitRequested;
        public static void Quit() => QuitRequested = true;
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, with a text prefix for warnings and errors, not to Unity's
        /// Console.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// Tooltip, Header and Range drop their arguments here, while Unity keeps them in public
    /// fields.
    /// </summary>
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class SpaceAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// Unity also has a three-type constructor, so m_Type2 is never set in this stub.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } }
}

namespace UnityEngine.UIElements
{
    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public string name { get; internal set; } }

    public static class SceneManager
    {
        // Applies at the start of the next Host.Step frame.
        public static void LoadScene(string sceneName) => Host.pending = sceneName;
        public static Scene GetActiveScene() => new Scene { name = Host.activeScene };
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Listeners stand in for the wired calls too: Instantiate copies them, rebinding targets inside the copy.
    [Serializable]
    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> calls = new();
        /// <summary>
        /// Clears every call here, including those standing in for wired ones, whereas Unity's
        /// RemoveAllListeners leaves calls wired in the Inspector.
        /// </summary>
        public void RemoveAllListeners() => calls.Clear();

        internal UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var e = (UnityEventBase)Object.New(GetType());
            foreach (var d in calls)
                e.calls.Add(d.Target is Object o && map.TryGetValue(o, out var n) ? Delegate.CreateDelegate(d.GetType(), n, d.Method) : d);
            return e;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (UnityAction a in calls.ToArray()) a(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> a in calls.ToArray()) a(arg0); }
    }
}
