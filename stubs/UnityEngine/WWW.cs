// Part of the stand-in for the Unity engine: WWW, reading local files one frame after it is made.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        readonly int m_frame;
        bool m_loaded;
        byte[] m_bytes;
        string m_error;

        public WWW(string url) { this.url = url; m_frame = Engine.s_frame; }
        public string url { get; }
        public bool isDone { get { if (!m_loaded && Engine.s_frame > m_frame) Load(); return m_loaded; } }
        public string error { get { Wait(); return m_error; } }
        public byte[] bytes { get { Wait(); return m_bytes ?? new byte[0]; } }
        public string text => Encoding.UTF8.GetString(bytes);
        public float progress => isDone ? 1 : 0;

        public Texture2D texture { get { var t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);
        public AudioClip audioClip => GetAudioClip(false, false);
        public AudioClip GetAudioClip(bool threeD) => GetAudioClip(threeD, false);
        public AudioClip GetAudioClip(bool threeD, bool stream) => AudioClip.FromWav(Path.GetFileNameWithoutExtension(url), bytes);
        public void Dispose() { }

        void Wait() { if (!m_loaded) Load(); }
        void Load()
        {
            m_loaded = true;
            try
            {
                var path = url.StartsWith("file://") ? url.Substring(7) : url;
                if (path.Contains("://")) { m_error = "Only local files can be read: " + url; return; }
                m_bytes = File.ReadAllBytes(Uri.UnescapeDataString(path));
            }
            catch (Exception e) { m_error = e.Message; }
        }
    }
}
