/*
 * An integer rectangle given by two corners, with both corners counted as inside it.
 */
namespace GLib {
    public class Range2i {
        public readonly Vector2i m_start;
        public readonly Vector2i m_end;

        public Range2i(Vector2i start, Vector2i end) {
            m_start = start;
            m_end = end;
        }

        public Range2i Expand(int value) {
            // Grows every side by value; a negative value shrinks it.
            return new Range2i(new Vector2i(m_start.m_x - value, m_start.m_y - value),
                               new Vector2i(m_end.m_x + value, m_end.m_y + value));
        }

        public Vector2f GetCenter() {
            // The center can fall on a half: (0,0) to (3,3) gives (1.5, 1.5).
            return new Vector2f((m_end.m_x + m_start.m_x) / 2.0f,
                                (m_end.m_y + m_start.m_y) / 2.0f);
        }

        public Vector2i GetSize() {
            // The +1 counts both ends: start (0,0) and end (2,3) give a size of (3,4).
            return new Vector2i(m_end.m_x - m_start.m_x + 1, m_end.m_y - m_start.m_y + 1);
        }
    }
}
