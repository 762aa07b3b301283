using System;

namespace GLib
{
	/// <summary>
	/// Every operation returns a new value.
	/// </summary>
	public struct Vector2f
	{
		public float m_x;
		public float m_y;

		static public readonly Vector2f ZERO_VECTOR = new Vector2f(0,0);
		static public readonly Vector2f UNIT_VECTOR = new Vector2f(1,1);

		static public readonly float EPSILON = 0.00001f;

		public Vector2f(float x, float y)
		{
			m_x = x;
			m_y = y;
		}

		public Vector2f(Vector2i vector2i)
		{
			m_x = vector2i.m_x;
			m_y = vector2i.m_y;
		}

		public Vector2f normalize()
		{
			float mag = (float)Math.Sqrt(m_x * m_x + m_y * m_y);

			// Vectors shorter than EPSILON normalize to zero instead of dividing by a near-zero
			// length.
			if (mag < EPSILON)
				return new Vector2f(0, 0);

			return new Vector2f(m_x / mag, m_y / mag);
		}

		public Vector2f add(Vector2f vector)
		{
			return new Vector2f(m_x + vector.m_x, m_y + vector.m_y);
		}

		public Vector2f multiply(Vector2f vector)
		{
			return new Vector2f(m_x * vector.m_x, m_y * vector.m_y);
		}

		public Vector2f subtract(Vector2f vector)
		{
			return new Vector2f(m_x - vector.m_x, m_y - vector.m_y);
		}

		public static float dot(Vector2f v1, Vector2f v2)
		{
			return v1.m_x * v2.m_x + v1.m_y * v2.m_y;
		}

		public static float distance2(Vector2f v1, Vector2f v2)
		{
			return (v1.m_x - v2.m_x) * (v1.m_x - v2.m_x) + (v1.m_y - v2.m_y) * (v1.m_y - v2.m_y);
		}

		//
		// Multiplies this vector by a constant
		//
		public Vector2f multiplyBy(float constant)
		{
			return new Vector2f(m_x * constant, m_y * constant);
		}

		//
		// Multiplies this vector by a vector (componentwise)
		//
		public Vector2f multiplyBy(Vector2f vector)
		{
			return new Vector2f(m_x * vector.m_x, m_y * vector.m_y);
		}

		//
		// Divides this vector by a constant
		//
		public Vector2f divideBy(float constant)
		{
			return new Vector2f(m_x / constant, m_y / constant);
		}

		//
		// Rotates the vector about (0,0) by angle.
		//
		public Vector2f rotate(float angle)
		{
			double sin = Math.Sin(angle);
			double cos = Math.Cos(angle);

			return new Vector2f((float)(m_x * cos - m_y * sin), (float)(m_x * sin + m_y * cos));
		}

		//
		// Returns the scalar length of this vector.
		//
		public float length()
		{
			return (float)Math.Sqrt(m_x * m_x + m_y * m_y);
		}

		/// <summary>
		/// Returns the square of the vector's length. This method is faster than length() because we can avoid calculating a square root.
		/// In certain cases this can be useful to speed up algorithms.
		/// </summary>
		/// <returns>
		/// The length squared.
		/// </returns>
		public float lengthSquared()
		{
			return m_x * m_x + m_y * m_y;
		}

        public bool isValid()
        {
            // Only NaN is checked, so infinite components still count as valid.
            return !float.IsNaN(m_x) && !float.IsNaN(m_y);
        }

        public Vector2i ToVector2i(bool floor = false) {
            if ( floor ) {
                // Math.Floor rounds toward negative infinity, so -1.5 gives -2.
                return new Vector2i((int)Math.Floor(m_x), (int)Math.Floor(m_y));
            } else {
                // Rounding adds 0.5 and then floors. This rounds 2.5 to 3, -2.5 to -2 and
                // -0.7 to -1, so values round to the nearest integer with halves going up.
                return new Vector2i((int)Math.Floor(m_x + 0.5f), (int)Math.Floor(m_y + 0.5f));
            }
        }

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + "]";
        }
	}
}
