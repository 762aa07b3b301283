/*
 * Describes one point light by grid cell, range and three-channel color. When directional,
 * LightMap2D uses the orientation to cut the light's square of influence to one side.
 */
using GLib;

namespace Solrelix
{
    public class Light2D
    {
        public GLib.Vector2i m_position;

        public Direction m_orientation = Direction.None;
        public int[] m_color;

        public int m_range;

        public bool m_directional;

        public Light2D(GLib.Vector2i postition, Direction orientation, int[] color, int range, bool directional)
        {
            m_position = postition;
            m_orientation = orientation;
            m_color = color;
            m_range = range;
            m_directional = directional;
        }
    }
}
