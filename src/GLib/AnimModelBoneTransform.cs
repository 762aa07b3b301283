/*
 * Holds one bone's per-frame state (rotation, offset, scale, texture offset, draw-order shift and
 * hidden flag) and turns it into a matrix chained from the parent bone's transform. Transforms are
 * blended by interpolation or by additive layering, either into new objects or in place to avoid
 * allocation. updateMatrix reads the parent's m_matrix, so parents must be updated before their
 * children, as the depth-first walk in AnimModelSkeletonInstance does.
 */
namespace GLib
{
	public class AnimModelBoneTransform
	{
		public float m_rotation;
		
		public Vector2f m_offset;
		
		public Vector2f m_textureOffset;
		
		public Vector2f m_scale;
		
		public int m_zOffset;
		
		public bool m_hidden;
		
		public AnimModelBoneTransform m_parentBoneTransform;
		
		/// <summary>Precomputed matrix for bone tranformations</summary>
		public Matrix3x3fMutable m_matrix;
		
		/// <summary>
		/// Local matrix of this bone relative to its parent. updateMatrix rebuilds it and
		/// multiplies it onto a copy of the parent's matrix.
		/// </summary>
		public Matrix3x3fMutable m_matrixToParent;
		
		/// <summary>
		/// Shared fallback that pose blending uses for empty bone slots. Because it is one static
		/// instance, writing to it would alter every blend that falls back to it.
		/// </summary>
		public static AnimModelBoneTransform ZERO_TRANSFORM = new AnimModelBoneTransform(0f,Vector2f.ZERO_VECTOR,Vector2f.ZERO_VECTOR,Vector2f.UNIT_VECTOR,0,false,null,null);

		public AnimModelBone m_parentBone;
		
		public AnimModelBoneTransform() : base()
		{
			m_offset = Vector2f.ZERO_VECTOR;
			m_textureOffset = Vector2f.ZERO_VECTOR;
			m_scale = Vector2f.UNIT_VECTOR;
			m_zOffset = 0;
			m_matrix = new Matrix3x3fMutable();
			m_matrixToParent = new Matrix3x3fMutable();
		}
		
		public AnimModelBoneTransform(float rotation, Vector2f offset, Vector2f textureOffset, Vector2f scale, int zOffset, bool hidden, AnimModelBoneTransform parentTransform, AnimModelBone parentBone)
		{
			m_rotation = rotation;
			m_offset = offset;
			m_scale = scale;
			m_textureOffset = textureOffset;
			m_zOffset = zOffset;
			m_hidden = hidden;
			m_parentBoneTransform = parentTransform;
			m_parentBone = parentBone;
			
			m_matrix = new Matrix3x3fMutable();
			m_matrixToParent = new Matrix3x3fMutable();
		}
		
		/// <summary>Copy the transformation without reallocation</summary>
		public void set(float rotation, Vector2f offset, Vector2f textureOffset, Vector2f scale, int zOffset, bool hidden, AnimModelBoneTransform parentTransform, AnimModelBone parentBone)
		{
			// The matrices are left untouched here, so updateMatrix must run before the matrix is
			// read.
			m_rotation = rotation;
			m_offset = offset;
			m_scale = scale;
			m_textureOffset = textureOffset;
			m_zOffset = zOffset;
			m_hidden = hidden;
			m_parentBoneTransform = parentTransform;
			m_parentBone = parentBone;
		}
		
		/// <summary>
		/// Returns a new transform with rotation and offset summed. All other fields, including the
		/// parent links, are taken from this transform.
		/// </summary>
		public AnimModelBoneTransform add(float rotation, Vector2f offset)
		{
			return new AnimModelBoneTransform(m_rotation+rotation,m_offset.add(offset),m_textureOffset,m_scale,m_zOffset,m_hidden,m_parentBoneTransform,m_parentBone);
		}
		
		public AnimModelBoneTransform add(AnimModelBoneTransform otherState)
		{
			return new AnimModelBoneTransform(m_rotation+otherState.m_rotation, m_offset.add(otherState.m_offset), m_textureOffset, m_scale, m_zOffset, m_hidden, m_parentBoneTransform, m_parentBone);
		}
		
		public void updateMatrix()
		{
			if (m_parentBoneTransform != null && m_parentBoneTransform.m_matrix != null)
			{
				m_matrix.copyFrom( m_parentBoneTransform.m_matrix );
				// The offset is scaled by the parent's scale before it becomes the local
				// translation: offset (2, 3) under a parent scale of (0.5, 2) gives (1, 6). Root
				// bones, which have no parent matrix, use their offset and rotation directly.
				m_matrixToParent.setTo(m_offset.m_x * m_parentBoneTransform.m_scale.m_x,m_offset.m_y * m_parentBoneTransform.m_scale.m_y,m_rotation);
				m_matrix.multiplyBy( m_matrixToParent );
			}
			else
			{
				m_matrix.setTo(m_offset.m_x,m_offset.m_y,m_rotation);
			}
		}
		
		/// <summary>
		/// Linear blend of rotation, offset and scale, where ratio 0 yields A's values and ratio 1
		/// yields B's. Texture offset, z offset, hidden flag and parent links always come from A.
		/// Unlike setToInterpolated, this method blends scale even when the two x scales differ in
		/// sign.
		/// </summary>
		public static AnimModelBoneTransform interpolate(AnimModelBoneTransform stateA, AnimModelBoneTransform stateB, float ratio)
		{
			return new AnimModelBoneTransform( stateA.m_rotation * (1f-ratio) + stateB.m_rotation * ratio,
												new Vector2f( stateA.m_offset.m_x * (1f-ratio) + stateB.m_offset.m_x * ratio, stateA.m_offset.m_y * (1f-ratio) + stateB.m_offset.m_y * ratio ),
												stateA.m_textureOffset,
												stateA.m_scale.multiplyBy(1f-ratio).add( stateB.m_scale.multiplyBy(ratio)),
												stateA.m_zOffset,
												stateA.m_hidden,
												stateA.m_parentBoneTransform,
												stateA.m_parentBone );
		}
		
		public void setToInterpolated(AnimModelBoneTransform stateA, AnimModelBoneTransform stateB, float ratio)
		{
			m_rotation = stateA.m_rotation * (1f-ratio) + stateB.m_rotation * ratio;
			m_offset = new Vector2f( stateA.m_offset.m_x * (1f-ratio) + stateB.m_offset.m_x * ratio, stateA.m_offset.m_y * (1f-ratio) + stateB.m_offset.m_y * ratio );
			m_textureOffset = stateA.m_textureOffset;
			
			// Scale is blended only when both x scales have the same sign. For A.x = 1 and B.x =
			// -1 the product is -1, so A's scale is kept and the flip happens at once rather than
			// passing through zero. A zero x scale also keeps A's scale.
			if (stateA.m_scale.m_x * stateB.m_scale.m_x > 0)
			{
				m_scale = stateA.m_scale.multiplyBy(1f-ratio).add( stateB.m_scale.multiplyBy(ratio) );
			}
			else
			{
				m_scale = stateA.m_scale;
			}
            m_zOffset = stateA.m_zOffset;
			m_hidden = stateA.m_hidden;
			m_parentBoneTransform = stateA.m_parentBoneTransform;
			m_parentBone = stateA.m_parentBone;
		}
		
		public void setToAddition(AnimModelBoneTransform stateA, AnimModelBoneTransform stateB, float ratio)
		{
			// Additive layer: B's rotation and offset are added, scaled by ratio. A's scale is
			// multiplied by a factor that runs from the unit vector at ratio 0 to B's scale at
			// ratio 1; with B's scale at (2, 2) and ratio 0.5 the factor is (1.5, 1.5).
			m_rotation = stateA.m_rotation + stateB.m_rotation * ratio;
			m_offset = new Vector2f( stateA.m_offset.m_x + stateB.m_offset.m_x * ratio, stateA.m_offset.m_y + stateB.m_offset.m_y * ratio );
			m_textureOffset = stateA.m_textureOffset;
			m_scale = stateA.m_scale.multiply( Vector2f.UNIT_VECTOR.multiplyBy(1f-ratio).add( stateB.m_scale.multiplyBy(ratio) ) );
            m_zOffset = stateA.m_zOffset;
			m_hidden = stateA.m_hidden;
			m_parentBoneTransform = stateA.m_parentBoneTransform;
			m_parentBone = stateA.m_parentBone;
		}
		
		/// <summary>
		/// Short vector along negative y, which getTransformedDirection maps through the bone's own
		/// matrix.
		/// </summary>
		private static Vector2f DEFAULT_DIRECTION = new Vector2f(0f,-0.1f);
		
		/// <summary>
		/// Offset in the parent's space: it is mapped through the parent's matrix when there is one
		/// and returned unchanged otherwise.
		/// </summary>
		public Vector2f getTransformedOffset()
		{
			if (m_parentBoneTransform != null && m_parentBoneTransform.m_matrix != null)
			{
				return( m_parentBoneTransform.m_matrix.transform( m_offset ) );
			}
			else
			{
				return( m_offset );
			}
		}
		
		/// <summary>
		/// The result comes from this bone's own matrix in either branch, so updateMatrix must have
		/// run first.
		/// </summary>
		public Vector2f getTransformedDirection()
		{
			if (m_parentBoneTransform != null && m_parentBoneTransform.m_matrix != null)
			{
				return( m_matrix.transform( DEFAULT_DIRECTION ) );
			}
			else
			{
				return( m_matrix.transform( DEFAULT_DIRECTION ) );
			}
		}
	}
}
