// Stand-in for the game engine (not the engine's code): materials, shaders, textures, camera, lights, particles, curves, gradients.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        [SerializeField] private Shader m_Shader;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private List<string> m_FloatNames = new List<string>();
        [SerializeField] private List<float> m_FloatValues = new List<float>();

        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public Color color { get => m_Color; set => m_Color = value; }

        public void SetFloat(string name, float value)
        {
            int i = m_FloatNames.IndexOf(name);
            if (i < 0) { m_FloatNames.Add(name); m_FloatValues.Add(value); }
            else m_FloatValues[i] = value;
        }

        public float GetFloat(string name)
        {
            int i = m_FloatNames.IndexOf(name);
            return i < 0 ? 0f : m_FloatValues[i];
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Color = mat.m_Color;
            m_FloatNames = new List<string>(mat.m_FloatNames);
            m_FloatValues = new List<float>(mat.m_FloatValues);
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, System.Array> globals = new Dictionary<string, System.Array>();

        /// <summary>
        /// Any name yields a shader, created and cached on first use, whereas Unity returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out var s) || s == null) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static void SetGlobalVectorArray(string name, Vector4[] values) => globals[name] = (Vector4[])values.Clone();
        public static void SetGlobalFloatArray(string name, float[] values) => globals[name] = (float[])values.Clone();
        public static Vector4[] GetGlobalVectorArray(string name) => globals.TryGetValue(name, out var a) ? (Vector4[])((Vector4[])a).Clone() : null;
        public static float[] GetGlobalFloatArray(string name) => globals.TryGetValue(name, out var a) ? (float[])((float[])a).Clone() : null;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width, m_Height;
        public int width => m_Width;
        public int height => m_Height;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    // Pixels row by row from the bottom, 8 bits a channel; reads outside are clamped to the edge.
    public class Texture2D : Texture
    {
        [SerializeField] private Color[] m_Pixels;

        public Texture2D(int width, int height) { m_Width = width; m_Height = height; m_Pixels = new Color[width * height]; }

        int At(int x, int y) => Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1);
        public void SetPixel(int x, int y, Color color) { Color32 c = color; m_Pixels[At(x, y)] = c; }
        public Color GetPixel(int x, int y) => m_Pixels[At(x, y)];
        // Uploading to a GPU has no counterpart here; the pixels are already stored.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        public Texture2D texture { get => m_Texture; internal set => m_Texture = value; }
    }

    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_Aspect = -1f;

        // The first enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (var c in Object.FindObjectsOfType<Camera>())
                    if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        // Screen width over height unless set.
        public float aspect { get => m_Aspect > 0 ? m_Aspect : (float)Screen.width / Screen.height; set => m_Aspect = value; }

        float TanHalf => (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);

        // Perspective ray through a pixel, starting on the near plane.
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float x = (pos.x / Screen.width * 2 - 1) * TanHalf * aspect, y = (pos.y / Screen.height * 2 - 1) * TanHalf;
            var dir = transform.rotation * new Vector3(x, y, 1);
            return new Ray(transform.position + dir * m_NearClipPlane, dir);
        }

        // x, y in 0..1 across the view; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float z = p.z == 0 ? 1e-6f : p.z;
            return new Vector3((p.x / (z * TanHalf * aspect) + 1) * 0.5f, (p.y / (z * TanHalf) + 1) * 0.5f, p.z);
        }

    }

    public class Light : Behaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private float m_Intensity = 1f;
        public Color color { get => m_Color; set => m_Color = value; }
        public float intensity { get => m_Intensity; set => m_Intensity = value; }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets the flag, and nothing here clears it, so no particles are emitted and
        /// isPlaying stays true, whereas Unity's system stops playing once a non-looping run ends.
        /// </summary>
        public void Play(bool withChildren = true) => isPlaying = true;
    }

    [System.Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    // Hermite between keys (an infinite tangent holds the value); clamped outside the keys.
    [System.Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Curve = new Keyframe[0];

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => (Keyframe[])m_Curve.Clone();
            set { m_Curve = (Keyframe[])value.Clone(); System.Array.Sort(m_Curve, (a, b) => a.time.CompareTo(b.time)); }
        }

        public float Evaluate(float time)
        {
            var k = m_Curve;
            if (k.Length == 0) return 0;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent) || dt <= 0) return a.value;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float m = timeEnd == timeStart ? 0 : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, m), new Keyframe(timeEnd, valueEnd, m, 0));
        }

    }

    [System.Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [System.Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Colour and alpha each blend linearly between their keys; white and opaque by default.
    [System.Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public GradientColorKey[] colorKeys => (GradientColorKey[])m_ColorKeys.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])m_AlphaKeys.Clone();

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            System.Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            System.Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            var c = m_ColorKeys;
            var a = m_AlphaKeys;
            return new Color(Blend(c.Length, i => c[i].time, i => c[i].color.r, time), Blend(c.Length, i => c[i].time, i => c[i].color.g, time),
                Blend(c.Length, i => c[i].time, i => c[i].color.b, time), Blend(a.Length, i => a[i].time, i => a[i].alpha, time));
        }

        static float Blend(int n, System.Func<int, float> timeOf, System.Func<int, float> valueOf, float t)
        {
            if (n == 0) return 1;
            if (t <= timeOf(0)) return valueOf(0);
            for (int i = 1; i < n; i++)
                if (t < timeOf(i))
                    return valueOf(i - 1) + (valueOf(i) - valueOf(i - 1)) * (t - timeOf(i - 1)) / (timeOf(i) - timeOf(i - 1));
            return valueOf(n - 1);
        }
    }
}
