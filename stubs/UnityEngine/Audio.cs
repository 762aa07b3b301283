// Part of the stand-in for the Unity engine: audio clips, sources, filters and the mixer (no sound is made).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0 };

        // Clip length from a WAV header; 0 for anything else.
        internal static AudioClip FromWav(string name, byte[] d)
        {
            var clip = new AudioClip { name = name };
            if (d.Length < 12 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F' || d[8] != 'W' || d[9] != 'A' || d[10] != 'V' || d[11] != 'E') return clip;
            int channels = 0, rate = 0, bits = 0;
            for (int i = 12; i + 8 <= d.Length;)
            {
                int size = BitConverter.ToInt32(d, i + 4);
                string id = System.Text.Encoding.ASCII.GetString(d, i, 4);
                if (id == "fmt " && i + 24 <= d.Length) { channels = BitConverter.ToInt16(d, i + 10); rate = BitConverter.ToInt32(d, i + 12); bits = BitConverter.ToInt16(d, i + 22); }
                else if (id == "data" && channels > 0 && bits > 0)
                {
                    size = Math.Min(size, d.Length - i - 8);
                    clip.channels = channels; clip.frequency = rate; clip.samples = size / (channels * bits / 8);
                    clip.length = rate > 0 ? (float)clip.samples / rate : 0;
                    break;
                }
                if (size < 0) break;
                i += 8 + size + (size & 1);
            }
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        float m_startTime, m_pausedAt;
        bool m_playing, m_paused;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float Elapsed => (m_paused ? m_pausedAt : Time.time) - m_startTime;
        public bool isPlaying
        {
            get
            {
                if (!m_playing || m_paused) return false;
                if (loop) return true;
                return Elapsed * Math.Abs(pitch) < (clip == null ? 0 : clip.length) || (m_playing = false);
            }
        }
        public float time
        {
            get { if (!m_playing || clip == null || clip.length <= 0) return 0; float t = Elapsed * Math.Abs(pitch); return loop ? t % clip.length : Math.Min(t, clip.length); }
            set { m_startTime = (m_paused ? m_pausedAt : Time.time) - value / Math.Max(1e-6f, Math.Abs(pitch)); }
        }

        public void Play() { m_playing = true; m_paused = false; m_startTime = Time.time; }
        public void Stop() { m_playing = false; m_paused = false; }
        public void Pause() { if (m_playing && !m_paused) { m_paused = true; m_pausedAt = Time.time; } }
        public void UnPause() { if (m_paused) { m_paused = false; m_startTime += Time.time - m_pausedAt; } }
        public void PlayOneShot(AudioClip clip) { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }

    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_params = new Dictionary<string, float>();
        readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        // Group names are paths like "Master/Reverb/ReverbIndoor"; a group asked for that is not there yet is made.
        public AudioMixer() { AddGroup("Master"); }
        public AudioMixerGroup AddGroup(string path)
        {
            var g = new AudioMixerGroup { name = path, audioMixer = this };
            m_groups.Add(g);
            return g;
        }
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            var r = new List<AudioMixerGroup>();
            foreach (var g in m_groups)
                if (g.name == subPath || g.name.EndsWith("/" + subPath) || g.name.Contains("/" + subPath + "/") || g.name.StartsWith(subPath + "/")) r.Add(g);
            if (r.Count == 0) r.Add(AddGroup("Master/" + subPath));
            return r.ToArray();
        }
        public bool SetFloat(string name, float value) { m_params[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_params.TryGetValue(name, out value);
        public bool ClearFloat(string name) => m_params.Remove(name);
    }
}
