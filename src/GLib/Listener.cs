/*
 * Holds one shared snapshot of the audio listener's position, height, zoom, indoor/outdoor ratio
 * and floor, reached through Instance. The private constructor makes the static field the only
 * instance, and Update overwrites all five values at once.
 */
using UnityEngine;

namespace GLib
{
    public class Listener
    {
        public Vector3 m_position;
        public float m_height;                  // Height in Meters
        public float m_relativeZoom;
        public float m_indoorOutdoorRatio;
        public int m_floorIndex;

        GameObject m_reverbZoneObject;

        private static Listener sm_instance = new Listener();

        public static Listener Instance
        {
            get { return sm_instance; }
        }

        private Listener()
        {

        }

        public void Update(Vector3 position, float height, float relativeZoom, float indoorOutdoorRatio, int floorIndex)
        {
            m_position = position;
            m_height = height;
            m_relativeZoom = relativeZoom;
            m_indoorOutdoorRatio = indoorOutdoorRatio;
            m_floorIndex = floorIndex;
        }
    }
}
