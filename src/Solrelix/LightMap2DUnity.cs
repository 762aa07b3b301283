/*
 * Turns the light grid into a texture. Each UpdateLights call from the main thread either uploads
 * m_colors and starts a new LightMap2DUpdateJob, or clears a finished job and logs its exception.
 * The texture therefore shows the result of the previous pass. Only the worker fills m_colors, and
 * the texture calls happen only while no job exists.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
    public class LightMap2DUnity : LightMap2D
    {
        private Color[] m_colors;
        public Texture2D m_texture;
        private LightMap2DUpdateJob m_job;

        public LightMap2DUnity(Vector2i size, GameObject debug, int maxObjectLightLevel)
            : base(size, maxObjectLightLevel)
        {
            m_colors = new Color[size.m_x*size.m_y];
            m_texture = new Texture2D(size.m_x, size.m_y, TextureFormat.RGB24, false);
            m_texture.wrapMode = TextureWrapMode.Clamp;
            if (debug != null)
            {
                debug.GetComponent<Renderer>().material.mainTexture = m_texture;
            }
        }

        public void Destroy()
        {
            Object.DestroyImmediate(m_texture);
        }

        public void UpdateLights()
        {
            if (m_job == null)
            {
                m_texture.SetPixels(m_colors);
                m_texture.Apply();
                m_job = new LightMap2DUpdateJob(this);
                m_job.Start(1, true);
            }
            else if (!m_job.IsRunning)
            {
                if (m_job.m_exception != null)
                {
                    Debug.LogError("LightMap2DUnity exception: " + m_job.m_exception.Message);
                }

                m_job = null;
            }
        }

        public void UpdateLightsThread()
        {
            UpdateLightsThreaded();
            for (int x = 0; x < m_size.m_x; x++)
            {
                for (int y = 0; y < m_size.m_y; y++)
                {
                    // Row-major layout with x fastest, matching SetPixels; dividing by 256 maps
                    // 255 to just under full intensity.
                    m_colors[x + y*m_size.m_x] = new Color(m_lightLevels[x, y, 0]/256.0f,
                        m_lightLevels[x, y, 1]/256.0f,
                        m_lightLevels[x, y, 2]/256.0f);
                }
            }
        }
    }
}
