// Part of the stand-in for the Unity engine: audio clips, sources, filters and the mixer (no sound is made).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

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
                    clip.length = rate > 0 ? (float)(size / (channels * bits / 8)) / rate : 0;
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
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // What plays is kept against the real time: the clip until its length has passed (or until Stop when it loops),
        // and the last one-shot until its own length has passed; a pause holds both.
        AudioClip m_playing, m_oneShot;
        float m_end, m_oneShotEnd, m_pausedAt = -1;

        public bool isPlaying => PlayingClip != null;
        // The clip heard now (a one-shot over the source's own clip), for the start's screen.
        public AudioClip PlayingClip => m_pausedAt >= 0 ? null
            : m_oneShot != null && Time.unscaledTime < m_oneShotEnd ? m_oneShot
            : m_playing != null && (loop || Time.unscaledTime < m_end) ? m_playing : null;

        public void Play() { m_playing = clip; m_end = Time.unscaledTime + (clip?.length ?? 0); m_pausedAt = -1; }
        public void Stop() { m_playing = m_oneShot = null; m_pausedAt = -1; }
        public void Pause() { if (m_pausedAt < 0) m_pausedAt = Time.unscaledTime; }
        public void UnPause()
        {
            if (m_pausedAt < 0) return;
            m_end += Time.unscaledTime - m_pausedAt; m_oneShotEnd += Time.unscaledTime - m_pausedAt; m_pausedAt = -1;
        }
        public void PlayOneShot(AudioClip clip, float volumeScale) { m_oneShot = clip; m_oneShotEnd = Time.unscaledTime + (clip?.length ?? 0); }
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
    }

    public class AudioMixer : Object
    {
        readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        // Group names are paths like "Master/Reverb/ReverbIndoor"; a group asked for that is not there yet is made.
        public AudioMixer() { AddGroup("Master"); }
        public AudioMixerGroup AddGroup(string path)
        {
            var g = new AudioMixerGroup { name = path };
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
    }
}
