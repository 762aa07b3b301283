/*
 * Runs LightMap2DUnity.UpdateLightsThread as the job's thread function and stores any exception in
 * m_exception, which UpdateLights logs after IsRunning turns false.
 */
using System;
using GLib;

namespace Solrelix
{
    public class LightMap2DUpdateJob : ThreadedJob
    {
        public LightMap2DUnity m_lightMap2D;
        public Exception m_exception;

        public LightMap2DUpdateJob(LightMap2DUnity lightMap2D)
        {
            m_lightMap2D = lightMap2D;
        }

        protected override void ThreadFunction()
        {
            try
            {
                m_lightMap2D.UpdateLightsThread();
            }
            catch (Exception e)
            {
                m_exception = e;
            }
        }
    }
}
