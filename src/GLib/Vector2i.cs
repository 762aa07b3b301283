/*
 * Integer 2D and 3D vectors as value types with componentwise arithmetic, value equality, and a
 * hash built from the components so that equal vectors hash equally. Vector2i also offers unit
 * steps along each axis, with y growing upward, and an array of all four.
 */
using System;

namespace GLib
{
    public struct Vector2i
    {
        /// <summary>
        /// These static fields are not readonly, so assigning one changes it for all code;
        /// ALL_DIRECTIONS holds copies taken at type initialization, so it does not follow such
        /// changes.
        /// </summary>
        static public Vector2i ZERO_VECTOR = new Vector2i(0, 0);
        static public Vector2i LEFT = new Vector2i(-1, 0);
        static public Vector2i RIGHT = new Vector2i(1, 0);
        static public Vector2i UP = new Vector2i(0, 1);
        static public Vector2i DOWN = new Vector2i(0, -1);

        /// <summary>
        /// Each entry is the previous one turned a quarter counter-clockwise: left, down, right,
        /// up.
        /// </summary>
        static public Vector2i[] ALL_DIRECTIONS = new Vector2i[] { LEFT, DOWN, RIGHT, UP }; 

        public int m_x;
        public int m_y;

		public Vector2i(int x, int y)
		{
			m_x = x;
			m_y = y;
		}

		public static Vector2i operator +(Vector2i v1, Vector2i v2)
		{
			return new Vector2i(v1.m_x + v2.m_x, v1.m_y + v2.m_y);
		}

		public static Vector2i operator -(Vector2i v1, Vector2i v2)
		{
			return new Vector2i(v1.m_x - v2.m_x, v1.m_y - v2.m_y);
		}

        public static Vector2i operator *(Vector2i v1, int value)
        {
            return new Vector2i(v1.m_x * value, v1.m_y * value);
        }

        public static Vector2i operator /(Vector2i v1, int value)
        {
            // Integer division truncates toward zero: (-3, 3) / 2 gives (-1, 1).
            return new Vector2i(v1.m_x / value, v1.m_y / value);
        }

		public static bool operator ==(Vector2i v1, Vector2i v2)
		{
            if (object.ReferenceEquals(v1, null))
				return object.ReferenceEquals(v2, null);

			return v1.m_x == v2.m_x && v1.m_y == v2.m_y;
		}

		public static bool operator !=(Vector2i v1, Vector2i v2)
		{
			return !(v1 == v2);
		}

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + "]";
        }

		public override bool Equals (System.Object o)
		{
	         // If parameter is null return false.
	         if (o == null)
	         {
	             return false;
	         }

	         // If parameter cannot be cast to Vector2i return false.
	         if (!(o is Vector2i))
	         {
	             return false;
	         }

	         // Unboxes o and compares componentwise through operator ==.
	         return (Vector2i)o == this;
		}

        public int LengthSquared()
        {
            // In the default unchecked context, components of about 32768 or more can overflow and
            // wrap.
            return m_x * m_x + m_y * m_y;
        }

		public override int GetHashCode ()
		{
			// Starts at 269 and folds in each component with multiplier 47, so order matters:
			// (1,2) gives 47*(47*269+1)+2 = 594270, while (2,1) gives 594316.
			int result = 269;

			result = 47*result + m_x;
			result = 47*result + m_y;

			return result;
		}
    }

    /// <summary>
    /// The 3D counterpart: equality compares all three components, and the hash adds a third step
    /// of the same scheme.
    /// </summary>
    public struct Vector3i
    {
        static public Vector3i ZERO_VECTOR = new Vector3i(0, 0, 0);

        public int m_x;
        public int m_y;
        public int m_z;

		public Vector3i(int x, int y, int z)
		{
			m_x = x;
			m_y = y;
            m_z = z;
		}

		public static Vector3i operator +(Vector3i v1, Vector3i v2)
		{
			return new Vector3i(v1.m_x + v2.m_x, v1.m_y + v2.m_y, v1.m_z + v2.m_z);
		}

		public static Vector3i operator -(Vector3i v1, Vector3i v2)
		{
			return new Vector3i(v1.m_x - v2.m_x, v1.m_y - v2.m_y, v1.m_z - v2.m_z);
		}

		public static bool operator ==(Vector3i v1, Vector3i v2)
		{
			return v1.m_x == v2.m_x && v1.m_y == v2.m_y && v1.m_z == v2.m_z;
		}

		public static bool operator !=(Vector3i v1, Vector3i v2)
		{
			return !(v1 == v2);
		}

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + ", " + m_z + "]";
        }

		public override bool Equals (System.Object o)
		{
	         // If parameter is null return false.
	         if (o == null)
	         {
	             return false;
	         }

	         // If parameter cannot be cast to Vector3i return false.
	         if (!(o is Vector3i))
	         {
	             return false;
             }

	         return ((Vector3i)o == this);
		}

		public int LengthSquared()
		{
			return m_x * m_x + m_y * m_y + m_z * m_z;
		}

		public override int GetHashCode ()
		{
			int result = 269;

			result = 47*result + m_x;
			result = 47*result + m_y;
            result = 47 * result + m_z;
			
			return result; 
		}
    }
}
