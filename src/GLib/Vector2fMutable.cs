/*
 * A mutable 2D float vector: unlike the Vector2f struct, its arithmetic methods overwrite m_x and
 * m_y on the instance itself instead of returning a new value, so every holder of the same
 * reference sees the change.
 */
using System;

namespace GLib
{
	public class Vector2fMutable
	{
		public float m_x;
		public float m_y;

		/// <summary>
		/// readonly fixes only these references; the fields of these shared instances can still be
		/// changed through methods such as add.
		/// </summary>
		static public readonly Vector2fMutable ZERO_VECTOR = new Vector2fMutable(0,0);
		static public readonly Vector2fMutable UNIT_VECTOR = new Vector2fMutable(1,1);

		static public readonly float EPSILON = 0.00001f;


		public Vector2fMutable( float x, float y )
		{
			m_x = x;
			m_y = y;
		}


		public void setTo(float x, float y)
		{
			m_x = x;
			m_y = y;
		}

		public void normalize()
		{
			float mag = (float)Math.Sqrt(m_x * m_x + m_y * m_y);

			// Vectors shorter than EPSILON become (0,0) instead of being divided by a near-zero
			// length.
			if (mag < EPSILON)
			{
				m_x = 0;
				m_y = 0;
				return;
			}

			m_x = m_x / mag;
			m_y = m_y / mag;
		}

		public void add(Vector2fMutable vector)
		{
			m_x = m_x + vector.m_x;
			m_y = m_y + vector.m_y;
		}

		public void multiply(Vector2fMutable vector)
		{
			m_x = m_x * vector.m_x;
			m_y = m_y * vector.m_y;
		}

		public void subtract(Vector2fMutable vector)
		{
			m_x = m_x - vector.m_x;
			m_y = m_y - vector.m_y;
		}

		public static float dot(Vector2fMutable v1, Vector2fMutable v2)
		{
			return v1.m_x * v2.m_x + v1.m_y * v2.m_y;
		}

		public static float distance2(Vector2fMutable v1, Vector2fMutable v2)
		{
			// Squared distance, with no square root: (0,0) and (3,4) give 25.
			return (v1.m_x - v2.m_x) * (v1.m_x - v2.m_x) + (v1.m_y - v2.m_y) * (v1.m_y - v2.m_y);
		}

		//
		// Multiplies this vector by a constant
		//
		public void multiplyBy(float constant)
		{
			m_x = m_x * constant;
			m_y = m_y * constant;
		}

		//
		// Divides this vector by a constant
		//
		public void divideBy(float constant)
		{
			// As with any float division, a zero constant gives infinite or NaN components rather
			// than an exception.
			m_x = m_x / constant;
			m_y = m_y / constant;
		}

		//
		// Rotates the vector about (0,0) by angle.
		//
		public void rotate(float angle)
		{
			double sin = Math.Sin(angle);
			double cos = Math.Cos(angle);

			// Both new components are computed before either field is written, because newY still
			// needs the old m_x.
			float newX = (float)(m_x * cos - m_y * sin);
			float newY = (float)(m_x * sin + m_y * cos);

			m_x = newX;
			m_y = newY;
		}

		//
		// Returns the scalar length of this vector.
		//
		public float length()
		{
			return (float)Math.Sqrt(m_x * m_x + m_y * m_y);
		}

        public override string ToString()
        {
            return "[" + m_x + ", " + m_y + "]";
        }

	}
}
