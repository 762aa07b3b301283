/*
 * Describes an inclusive rectangle of grid cells and the three-channel light level that LightMap2D
 * raises each cell to, capped by its maximum.
 */
using GLib;

namespace Solrelix
{
    public class LightArea
    {
        public Vector2i m_positionStart;
        public Vector2i m_positionEnd;
        public int[] m_color;

        public LightArea(Vector2i positionStart, Vector2i positionEnd, int[] color)
        {
            m_positionStart = positionStart;
            m_positionEnd = positionEnd;
            m_color = color;
        }
    }
}
