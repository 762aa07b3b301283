using System;

namespace GLib
{
	/// <summary>
	/// Fields are named m_valueCR with column first, row second. Translation sits in m_value20 and
	/// m_value21, and transform multiplies as x*m_value00 + y*m_value10 + m_value20.
	/// </summary>
	public class Matrix3x3fMutable
	{
		/* 0,0 */ private float m_value00;
		/* 1,0 */ private float m_value10;
		/* 2,0 */ private float m_value20;
		/* 0,1 */ private float m_value01;
		/* 1,1 */ private float m_value11;
		/* 2,1 */ private float m_value21;
		/* 0,2 */ private float m_value02;
		/* 1,2 */ private float m_value12;
		/* 2,2 */ private float m_value22;


		// Indicates whether this matrix has been explicitly set to something
		public bool set;

		//===========//
		// Consturct //
		//===========//

		// Create an identity matrix
		public Matrix3x3fMutable()
		{
			m_value00 = 1;
			m_value10 = 0;
			m_value20 = 0;
			m_value01 = 0;
			m_value11 = 1;
			m_value21 = 0;
			m_value02 = 0;
			m_value12 = 0;
			m_value22 = 1;

			// Only the parameterless constructor leaves set false, because identity is the default
			// rather than an explicit value.
			AllocStats.GetInstance().TrackAlloc(this.GetType());
		}


		public Matrix3x3fMutable(float value00, float value10, float value20,
							float value01, float value11, float value21,
							float value02, float value12, float value22)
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

			set = true;

			AllocStats.GetInstance().TrackAlloc(this.GetType());
		}


		//
		// Creates a matrix that represents translation and rotation
		//
		public Matrix3x3fMutable(float x, float y, float rotation)
		{
			// R R R X	translation is in left column
			// R R R Y  there's no scaling of rows/cols
			// 0 0 R 0	there's no skewing
			// 0 0 R 1	rotation is in both quads on the left hand side
			//
			// for rotation:
			// c -s
			// s  c

			m_value00 = (float)Math.Cos(rotation);
			// The same layout as setTo. For rotation 0 this gives the identity with (x, y) in
			// m_value20 and m_value21.
			m_value10 = (float)Math.Sin(rotation);
			m_value20 = x;

			m_value01 = -(float)Math.Sin(rotation);
			m_value11 = (float)Math.Cos(rotation);
			m_value21 = y;

			m_value02 = 0;
			m_value12 = 0;
			m_value22 = 1;

			set = true;

			AllocStats.GetInstance().TrackAlloc(this.GetType());
		}


		/// <summary>
		/// This copies all nine entries, including the bottom row, so a scale or projective row
		/// from the source carries over.
		/// </summary>
		public void copyFrom(Matrix3x3f matrix)
		{
			m_value00 = matrix.m_value00;
			m_value10 = matrix.m_value10;
			m_value20 = matrix.m_value20;

			m_value01 = matrix.m_value01;
			m_value11 = matrix.m_value11;
			m_value21 = matrix.m_value21;

			m_value02 = matrix.m_value02;
			m_value12 = matrix.m_value12;
			m_value22 = matrix.m_value22;

			set = true;
		}


		public void copyFrom(Matrix3x3fMutable matrix)
		{
			m_value00 = matrix.m_value00;
			m_value10 = matrix.m_value10;
			m_value20 = matrix.m_value20;

			m_value01 = matrix.m_value01;
			m_value11 = matrix.m_value11;
			m_value21 = matrix.m_value21;

			m_value02 = matrix.m_value02;
			m_value12 = matrix.m_value12;
			m_value22 = matrix.m_value22;

			set = true;
		}


		//===========================
		// Creating transformations.
		//===========================

		public void setTo(float x, float y, float rotation)
		{
			// R R R X	translation is in left column
			// R R R Y  there's no scaling of rows/cols
			// 0 0 R 0	there's no skewing
			// 0 0 R 1	rotation is in both quads on the left hand side
			//
			// for rotation:
			// c -s
			// s  c

			m_value00 = (float)Math.Cos(rotation);
			// For example, x=3, y=4, rotation=0 maps (1,1) to (4,5) through transform.
			m_value10 = (float)Math.Sin(rotation);
			m_value20 = x;

			m_value01 = -(float)Math.Sin(rotation);
			m_value11 = (float)Math.Cos(rotation);
			m_value21 = y;

			m_value02 = 0;
			m_value12 = 0;
			m_value22 = 1;

			set = true;
		}


		//
		// Creates a matrix that only scales in x and y
		//
		public void setToScale(float x, float y)
		{
			// The bottom row is reset to 0,0,1, so any earlier translation and rotation are
			// discarded and not combined.
			m_value00 = x;
			m_value10 = 0;
			m_value20 = 0;

			m_value01 = 0;
			m_value11 = y;
			m_value21 = 0;

			m_value02 = 0;
			m_value12 = 0;
			m_value22 = 1;

			set = true;
		}

		//========================
		// Applying translations.
		//========================

		public Vector2f transform(Vector2f vector)
		{
			// Do a standard row column multiply, and assume the incoming and outgoing
			// vectors are actually 3d with a z of 1.
			float x = vector.m_x*m_value00 + vector.m_y*m_value10 + m_value20;
			// The bottom row m_value02, m_value12, m_value22 is never read, so a non-affine matrix
			// is treated as affine here.
			float y = vector.m_x*m_value01 + vector.m_y*m_value11 + m_value21;

			return new Vector2f(x, y);
		}

		//========================
		// Applying translations.
		//========================

		public Vector2f transform(float x, float y)
		{
			// This has the same result as transform(Vector2f) but builds no intermediate vector.
			return new Vector2f(x * m_value00 + y * m_value10 + m_value20,
								x * m_value01 + y * m_value11 + m_value21);
		}

		//
		// Takes a vector, that's assumed not to be transformed, and rotates it by the
		// current rotation of the transformation.
		//
		public Vector2f rotate(Vector2f vector)
		{
			// Do a standard row column multiply, ignoring the translation part.
			float x = vector.m_x*m_value00 + vector.m_y*m_value10;
			// The translation terms are left out, so only the 2x2 part, including any scale, is
			// applied.
			float y = vector.m_x*m_value01 + vector.m_y*m_value11;

			return new Vector2f(x, y);
		}

		//
		// Applies the inverse of the current transformation to the vector
		//
		public Vector2f toLocal(Vector2f vector)
		{
			// Translation is removed first and then the inverse's rotation part is applied. This
			// matches inverting a rotate-then-translate matrix without running the inverse's
			// translation.
			Vector2f result = vector.subtract(getTranslation());

			// A new inverse is computed on every call. A matrix with determinant 0 yields
			// infinities or NaN here.
			Matrix3x3f newMatrix = inverse();
			return newMatrix.rotate(result);
		}


		//
		// Applies the inverse of the current rotation to the vector
		//
		public Vector2f toLocalRotation(Vector2f vector)
		{
			Matrix3x3f newMatrix = inverse();

			return newMatrix.rotate(vector);
		}


		//=============
		// Combining.
		//=============

		// Note, it's important that the point is on the left in a traditional this * vector
		// thing. This somewhat counter-intuitive ordering makes it so that you can combine
		// translation matrices in with rotation matrices while making it so that rotations
		// rotate around the object rotated, rather than (0,0).
		// So, if this is a translate and m is a rotate,
	    //
		//		rotatedAndTranslateMatrix = this * m;
		//
		// will cause the object to rotate around itself, instead of around (0,0).
		//
		public void multiplyBy(Matrix3x3f matrix)
		{
			// Every new value is computed into a local before any field is written, so passing
			// this matrix to itself still multiplies by the original values.
			float newVal00 = m_value00*matrix.m_value00 + m_value10*matrix.m_value01 + m_value20*matrix.m_value02;
			float newVal10 = m_value00*matrix.m_value10 + m_value10*matrix.m_value11 + m_value20*matrix.m_value12;
			float newVal20 = m_value00*matrix.m_value20 + m_value10*matrix.m_value21 + m_value20*matrix.m_value22;

			float newVal01 = m_value01*matrix.m_value00 + m_value11*matrix.m_value01 + m_value21*matrix.m_value02;
			float newVal11 = m_value01*matrix.m_value10 + m_value11*matrix.m_value11 + m_value21*matrix.m_value12;
			float newVal21 = m_value01*matrix.m_value20 + m_value11*matrix.m_value21 + m_value21*matrix.m_value22;

			float newVal02 = m_value02*matrix.m_value00 + m_value12*matrix.m_value01 + m_value22*matrix.m_value02;
			float newVal12 = m_value02*matrix.m_value10 + m_value12*matrix.m_value11 + m_value22*matrix.m_value12;
			float newVal22 = m_value02*matrix.m_value20 + m_value12*matrix.m_value21 + m_value22*matrix.m_value22;

			m_value00 = newVal00;
			m_value10 = newVal10;
			m_value20 = newVal20;

			m_value01 = newVal01;
			m_value11 = newVal11;
			m_value21 = newVal21;

			m_value02 = newVal02;
			m_value12 = newVal12;
			m_value22 = newVal22;
		}


		public void multiplyBy(Matrix3x3fMutable matrix)
		{
			// The locals keep the product correct when the argument is this same instance.
			float newVal00 = m_value00*matrix.m_value00 + m_value10*matrix.m_value01 + m_value20*matrix.m_value02;
			float newVal10 = m_value00*matrix.m_value10 + m_value10*matrix.m_value11 + m_value20*matrix.m_value12;
			float newVal20 = m_value00*matrix.m_value20 + m_value10*matrix.m_value21 + m_value20*matrix.m_value22;

			float newVal01 = m_value01*matrix.m_value00 + m_value11*matrix.m_value01 + m_value21*matrix.m_value02;
			float newVal11 = m_value01*matrix.m_value10 + m_value11*matrix.m_value11 + m_value21*matrix.m_value12;
			float newVal21 = m_value01*matrix.m_value20 + m_value11*matrix.m_value21 + m_value21*matrix.m_value22;

			float newVal02 = m_value02*matrix.m_value00 + m_value12*matrix.m_value01 + m_value22*matrix.m_value02;
			float newVal12 = m_value02*matrix.m_value10 + m_value12*matrix.m_value11 + m_value22*matrix.m_value12;
			float newVal22 = m_value02*matrix.m_value20 + m_value12*matrix.m_value21 + m_value22*matrix.m_value22;

			m_value00 = newVal00;
			m_value10 = newVal10;
			m_value20 = newVal20;

			m_value01 = newVal01;
			m_value11 = newVal11;
			m_value21 = newVal21;

			m_value02 = newVal02;
			m_value12 = newVal12;
			m_value22 = newVal22;
		}


		//=================
		// Accessors.
		//=================

		public Matrix3x3f getRotationMatrix()
		{
			// The translation column is zeroed, but m_value02 and m_value12 are copied unchanged
			// and m_value22 is forced to 1.
			return new Matrix3x3f(m_value00,
							   m_value10,
							   0,
							   m_value01,
							   m_value11,
							   0,
							   m_value02,
							   m_value12,
							   1);
		}

		public float getRotation()
		{
			// This returns an angle in (-pi, pi] read from the first column. With scale in the
			// matrix the angle is still right, because atan2 ignores the common magnitude.
			return (float)Math.Atan2(m_value10, m_value00);
		}


		public Vector2f getTranslation()
		{
			return new Vector2f(m_value20, m_value21);
		}

		// Make an honest copy of the matrix.
		public Matrix3x3f copy()
		{
			return new Matrix3x3f(m_value00, m_value10, m_value20,
							   m_value01, m_value11, m_value21,
							   m_value02, m_value12, m_value22);
		}

		//==========================//
		// Interpolate              //
		//==========================//

		// Takes two matrices and uses the translation and rotation from them to make
		// an interpolated version of the matrix, interpolated ratio% (0 - 1) from the first
		// matrix to the second and returns the new matrix. Effectively, it generates an
		// animation between matrixA and matrixB.
		//
		// Important: will not work properly for matrices that contain rotation and are more
		//            than an entire rotation away from eachother.
		//
		public static Matrix3x3f interpolate(Matrix3x3f matrixA, Matrix3x3f matrixB, float ratio)
		{
			// The angles are lerped linearly in radians with no wrap. For example, from 3.1 to
			// -3.1 at ratio 0.5 gives 0 and turns the long way round. Any scale is dropped.
			return new Matrix3x3f(matrixA.getTranslation().m_x*(1-ratio) + matrixB.getTranslation().m_x*ratio,
							   matrixA.getTranslation().m_y*(1-ratio) + matrixB.getTranslation().m_y*ratio,
							   matrixA.getRotation()*(1-ratio) + matrixB.getRotation()*ratio);
		}


		//==========//
		// Inverse  //
		//==========//

		// Returns a matrix that represents the opposite of the matrix issuing the call.
		// If the matrix would apply scale of 10, the resulting matrix would apply scale of 1/10.
		public Matrix3x3f inverse()
		{
			float a = m_value00*(m_value11*m_value22 - m_value21*m_value12) -
					  m_value01*(m_value10*m_value22 - m_value12*m_value20) +
					  m_value02*(m_value10*m_value21 - m_value11*m_value20);

			// When the determinant is 0, b becomes infinity and every entry turns infinite or NaN.
			// No exception is thrown.
			float b = 1.0f / a;

			return new Matrix3x3f((+(m_value11*m_value22 - m_value21*m_value12))*b,
							   -(m_value10*m_value22 - m_value12*m_value20)*b,
							   (+(m_value10*m_value21 - m_value20*m_value11))*b,
							   -(m_value01*m_value22 - m_value02*m_value21)*b,
							   (+(m_value00*m_value22 - m_value02*m_value20))*b,
							   -(m_value00*m_value21 - m_value20*m_value01)*b,
							   (+(m_value01*m_value12 - m_value02*m_value11))*b,
							   -(m_value00*m_value12 - m_value10*m_value02)*b,
							   (+(m_value00*m_value11 - m_value10*m_value01))*b);
		}
	}
}
