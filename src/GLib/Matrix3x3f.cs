/*
 * Immutable 3x3 affine transform for 2D points, where m_value{c}{r} holds column c of row r, so
 * translation sits in m_value20 and m_value21. Constructors build a general, a
 * rotation-plus-translation or a scale matrix, and every other operation builds a new instance
 * instead of changing fields. transform applies the full affine map, while rotate and the toLocal
 * methods use only the 2x2 part. toLocal pairs inverse with a prior subtraction of the
 * translation.
 */
using System;

namespace GLib
{
	public class Matrix3x3f
	{
		public readonly float m_value00;
		public readonly float m_value10;
		public readonly float m_value20;
		public readonly float m_value01;
		public readonly float m_value11;
		public readonly float m_value21;
		public readonly float m_value02;
		public readonly float m_value12;
		public readonly float m_value22;

		public Matrix3x3f(float value00, float value10, float value20, float value01, float value11,
			float value21, float value02, float value12, float value22)
		{
			m_value00 = value00;
			m_value10 = value10;
			m_value20 = value20;
			m_value01 = value01;
			m_value11 = value11;
			m_value21 = value21;
			m_value02 = value02;
			m_value12 = value12;
			m_value22 = value22;

			AllocStats.GetInstance().TrackAlloc(GetType());
		}

		/// <summary>
		/// Gives x' = x·cos + y·sin and y' = -x·sin + y·cos; with rotation π/2, (1, 0) maps to (0,
		/// -1).
		/// </summary>
		public Matrix3x3f(float x, float y, float rotation)
		{
			m_value00 = (float)Math.Cos(rotation);
			m_value10 = (float)Math.Sin(rotation);
			m_value20 = x;
			m_value01 = -(float)Math.Sin(rotation);
			m_value11 = (float)Math.Cos(rotation);
			m_value21 = y;
			m_value02 = 0;
			m_value12 = 0;
			m_value22 = 1;

			AllocStats.GetInstance().TrackAlloc(GetType());
		}

		public Matrix3x3f(float scaleX, float scaleY)
		{
			m_value00 = scaleX;
			m_value10 = 0;
			m_value20 = 0;
			m_value01 = 0;
			m_value11 = scaleY;
			m_value21 = 0;
			m_value02 = 0;
			m_value12 = 0;
			m_value22 = 1;
		}

		public Vector2f transform(Vector2f vector)
		{
			// The implicit third coordinate is 1, so translation applies; the third row is never
			// read.
			var x = vector.m_x * m_value00 + vector.m_y * m_value10 + 1f * m_value20;
			var y = vector.m_x * m_value01 + vector.m_y * m_value11 + 1f * m_value21;
			return new Vector2f(x, y);
		}

		public Vector2f rotate(Vector2f vector)
		{
			var x = vector.m_x * m_value00 + vector.m_y * m_value10;
			var y = vector.m_x * m_value01 + vector.m_y * m_value11;
			return new Vector2f(x, y);
		}

		public Vector2f toLocal(Vector2f vector)
		{
			// Subtracting the translation first means only the 2x2 part of the inverse is needed;
			// for position (5, 0) and rotation 0, (7, 1) maps to (2, 1).
			var localVector = vector.subtract(getTranslation());
			var transformationMatrix = inverse();
			return transformationMatrix.rotate(localVector);
		}

		public Vector2f toLocalRotation(Vector2f vector)
		{
			var transformationMatrix = inverse();
			return transformationMatrix.rotate(vector);
		}

		/// <summary>
		/// Returns this × matrix, so for affine matrices a.multiplyBy(b).transform(v) equals
		/// a.transform(b.transform(v)): b applies first.
		/// </summary>
		public Matrix3x3f multiplyBy(Matrix3x3f matrix)
		{
			return new Matrix3x3f(
				m_value00 * matrix.m_value00 + m_value10 * matrix.m_value01 + m_value20 * matrix.m_value02,
				m_value00 * matrix.m_value10 + m_value10 * matrix.m_value11 + m_value20 * matrix.m_value12,
				m_value00 * matrix.m_value20 + m_value10 * matrix.m_value21 + m_value20 * matrix.m_value22,
				m_value01 * matrix.m_value00 + m_value11 * matrix.m_value01 + m_value21 * matrix.m_value02,
				m_value01 * matrix.m_value10 + m_value11 * matrix.m_value11 + m_value21 * matrix.m_value12,
				m_value01 * matrix.m_value20 + m_value11 * matrix.m_value21 + m_value21 * matrix.m_value22,
				m_value02 * matrix.m_value00 + m_value12 * matrix.m_value01 + m_value22 * matrix.m_value02,
				m_value02 * matrix.m_value10 + m_value12 * matrix.m_value11 + m_value22 * matrix.m_value12,
				m_value02 * matrix.m_value20 + m_value12 * matrix.m_value21 + m_value22 * matrix.m_value22);
		}

		public Matrix3x3f getRotationMatrix()
		{
			// Zeroes the translation and forces m_value22 to 1, keeping m_value02 and m_value12 as
			// they are.
			return new Matrix3x3f(m_value00, m_value10, 0f,
				m_value01, m_value11, 0f,
				m_value02, m_value12, 1f);
		}

		public float getRotation()
		{
			// Recovers the rotation constructor's angle for angles in (-π, π].
			return (float)Math.Atan2(m_value10, m_value00);
		}

		public Vector2f getTranslation()
		{
			return new Vector2f(m_value20, m_value21);
		}

		public Matrix3x3f copy()
		{
			return new Matrix3x3f(m_value00, m_value10, m_value20,
				m_value01, m_value11, m_value21,
				m_value02, m_value12, m_value22);
		}

		public static Matrix3x3f interpolate(Matrix3x3f matrixA, Matrix3x3f matrixB, float ratio)
		{
			// Angles and translation blend linearly, and any scale or shear is dropped; rotations
			// 3.0 and -3.0 at ratio 0.5 give 0.
			float translationX = matrixA.getTranslation().m_x * (1f - ratio) + matrixB.getTranslation().m_x * ratio;
			float translationY = matrixA.getTranslation().m_y * (1f - ratio) + matrixB.getTranslation().m_y * ratio;

			float rotation = matrixA.getRotation() * (1f - ratio) + matrixB.getRotation() * ratio;

			return new Matrix3x3f(translationX, translationY, rotation);
		}

		public Matrix3x3f inverse()
		{
			// Cofactor expansion down the first column; for a matrix from the rotation constructor
			// it is cos² + sin² = 1, so ratio is 1.
			float determinant = m_value00 * (m_value11 * m_value22 - m_value21 * m_value12) -
			                    m_value01 * (m_value10 * m_value22 - m_value12 * m_value20) +
			                    m_value02 * (m_value10 * m_value21 - m_value11 * m_value20);

			float ratio = 1.0f / determinant;
			// Each argument is the matching adjugate entry, in the same row order as the
			// nine-value constructor, scaled by 1 / determinant.
			return new Matrix3x3f((m_value11 * m_value22 - m_value21 * m_value12) * ratio,
				-(m_value10 * m_value22 - m_value12 * m_value20) * ratio,
				(m_value10 * m_value21 - m_value20 * m_value11) * ratio,
				-(m_value01 * m_value22 - m_value02 * m_value21) * ratio,
				(m_value00 * m_value22 - m_value02 * m_value20) * ratio,
				-(m_value00 * m_value21 - m_value20 * m_value01) * ratio,
				(m_value01 * m_value12 - m_value02 * m_value11) * ratio,
				-(m_value00 * m_value12 - m_value10 * m_value02) * ratio,
				(m_value00 * m_value11 - m_value10 * m_value01) * ratio);
		}
	}
}
