// Part of the stand-in for the Unity engine: WWW, reading local files one frame after it is made.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly int m_frame;
        bool m_loaded;
        byte[] m_bytes;

        public WWW(string url) { this.url = url; m_frame = Engine.s_frame; }
        public string url { get; }
        public bool isDone { get { if (!m_loaded && Engine.s_frame > m_frame) Load(); return m_loaded; } }
        public byte[] bytes { get { Wait(); return m_bytes ?? new byte[0]; } }

        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
        public AudioClip GetAudioClip(bool threeD, bool stream) => AudioClip.FromWav(Path.GetFileNameWithoutExtension(url), bytes);
        public void Dispose() { }

        void Wait() { if (!m_loaded) Load(); }
        void Load()
        {
            m_loaded = true;
            try
            {
                var path = url.StartsWith("file://") ? url.Substring(7) : url;
                // A URL with any other scheme is not fetched and bytes stays empty, whereas Unity
                // downloads such URLs.
                if (path.Contains("://")) return;
                m_bytes = File.ReadAllBytes(Uri.UnescapeDataString(path));
            }
            catch (Exception) { }
        }
    }
}
