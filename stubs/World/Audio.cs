// Stand-in for the game engine (not the engine's code): audio sources and clips, the listener's pause, the mixer.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        [SerializeField] private int m_Samples, m_Channels = 1, m_Frequency = 44100;
        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0;

        /// <summary>
        /// The stream argument is ignored, and the clip keeps only its counts and rate, with no
        /// sample data behind them.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
    }

    public class AudioListener : Behaviour
    {
        static bool paused;
        static float pausedAt, pausedFor;

        // Pausing stops every source's clock until unpaused.
        public static bool pause
        {
            get => paused;
            set
            {
                if (value == paused) return;
                if (value) pausedAt = Time.unscaledTime;
                else pausedFor += Time.unscaledTime - pausedAt;
                paused = value;
            }
        }

        // Unscaled seconds during which the listener was not paused.
        internal static float Clock => (paused ? pausedAt : Time.unscaledTime) - pausedFor;
    }

    // Playback time runs on the listener's clock times pitch; at the clip's end it stops.
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        private float position, last;
        private bool playing;

        void Sync()
        {
            float now = AudioListener.Clock;
            if (playing)
            {
                position += Mathf.Max(0, now - last) * m_Pitch;
                float len = m_Clip != null ? m_Clip.length : 0;
                if (position >= len) { playing = false; position = 0; }
            }
            last = now;
        }

        public AudioClip clip
        {
            get => m_Clip;
            set { if (value != m_Clip) { Stop(); m_Clip = value; } }
        }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public float pitch { get => m_Pitch; set { Sync(); m_Pitch = value; } }
        public float time
        {
            get { Sync(); return position; }
            set { Sync(); position = Mathf.Clamp(value, 0, m_Clip != null ? m_Clip.length : 0); }
        }
        public bool isPlaying { get { Sync(); return playing; } }

        // Starts the clip from its beginning.
        public void Play()
        {
            Sync();
            position = 0;
            playing = m_Clip != null;
        }
        public void Stop() { Sync(); playing = false; position = 0; }
    }
}

namespace UnityEngine.Audio
{
    // Named parameters; one never set reads as 0 (dB).
    public class AudioMixer : Object
    {
        [SerializeField] private List<string> m_Names = new List<string>();
        [SerializeField] private List<float> m_Values = new List<float>();

        /// <summary>
        /// This always returns true, whereas Unity's AudioMixer returns false for a name that is
        /// not an exposed parameter; here any name is stored as a new parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            int i = m_Names.IndexOf(name);
            if (i < 0) { m_Names.Add(name); m_Values.Add(value); }
            else m_Values[i] = value;
            return true;
        }

        /// <summary>
        /// An unknown name still returns true with 0, whereas Unity returns false for a name that
        /// is not an exposed parameter.
        /// </summary>
        public bool GetFloat(string name, out float value)
        {
            int i = m_Names.IndexOf(name);
            value = i < 0 ? 0f : m_Values[i];
            return true;
        }
    }
}
