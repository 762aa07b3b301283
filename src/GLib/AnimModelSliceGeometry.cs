/*
 * Turns a slice and its bone's transform into a drawable quad: four corner positions, a draw
 * priority and shifted texture coordinates. update must run after the bone's matrix has been
 * refreshed by updateMatrix.
 */
namespace GLib
{
	public class AnimModelSliceGeometry
	{
		public Vector2f m_topLeft;
		public Vector2f m_topRight;
		public Vector2f m_bottomLeft;
		public Vector2f m_bottomRight;
		public Vector2f m_pivot;
		
		public int m_zPriority;
		public AnimModelSlice m_slice;
		public Vector2f m_texCoordsTopLeft;
		public Vector2f m_texCoordsBottomRight;
		
		public Matrix3x3fMutable m_matrix;
		public Matrix3x3fMutable m_scaleMatrix;
		public float m_scaleX;
		
		public AnimModelSliceGeometry( AnimModelSlice slice )
		{
			m_slice = slice;
			m_matrix = new Matrix3x3fMutable();
			m_scaleMatrix = new Matrix3x3fMutable();
		}
		
		public void update( AnimModelBoneTransform transform, Vector2f modelVariationOffset )
		{
			// A hidden bone collapses all four corners to the origin and returns early. The
			// priority and texture coordinates keep their values from the previous update.
			if (transform.m_hidden)
			{
				m_topLeft = Vector2f.ZERO_VECTOR;
				m_topRight = Vector2f.ZERO_VECTOR;
				m_bottomLeft = Vector2f.ZERO_VECTOR;
				m_bottomRight = Vector2f.ZERO_VECTOR;
				return;
			}
			
			m_matrix.copyFrom( transform.m_matrix );
			// The scale matrix is built only when the scale differs from one, which skips the
			// extra multiply for unscaled bones.
			if (transform.m_scale.m_x != 1f || transform.m_scale.m_y != 1f)
			{
				m_scaleMatrix.setToScale( transform.m_scale.m_x, transform.m_scale.m_y );
				m_matrix.multiplyBy( m_scaleMatrix );
			}
			m_scaleX = transform.m_scale.m_x;
			
			m_matrix.multiplyBy( m_slice.m_matrix );
			
			// The corners are the slice's texture rectangle measured from its pivot, so the pivot
			// lands at the bone's origin. The top-right corner pairs the bottom-right x with the
			// top-left y.
			m_topLeft = m_matrix.transform( m_slice.m_textureCoordsTopLeft.subtract(m_slice.m_pivot) );
			m_topRight = m_matrix.transform( new Vector2f(m_slice.m_textureCoordsBottomRight.m_x - m_slice.m_pivot.m_x,m_slice.m_textureCoordsTopLeft.m_y - m_slice.m_pivot.m_y) );
			m_bottomLeft = m_matrix.transform( new Vector2f(m_slice.m_textureCoordsTopLeft.m_x - m_slice.m_pivot.m_x,m_slice.m_textureCoordsBottomRight.m_y - m_slice.m_pivot.m_y) );
			m_bottomRight = m_matrix.transform( m_slice.m_textureCoordsBottomRight.subtract(m_slice.m_pivot) );
			
			m_zPriority = m_slice.m_zOffset + transform.m_zOffset;
			// Texture coordinates move in whole steps of m_textureStep. For example, top-left
			// (0.25, 0), step (0.25, 0.5), variation (1, 0) and bone texture offset (0, 1) give
			// (0.5, 0.5).
			m_texCoordsTopLeft = new Vector2f(m_slice.m_textureCoordsTopLeft.m_x + (modelVariationOffset.m_x + transform.m_textureOffset.m_x) * m_slice.m_textureStep.m_x,m_slice.m_textureCoordsTopLeft.m_y + (modelVariationOffset.m_y + transform.m_textureOffset.m_y) * m_slice.m_textureStep.m_y);
			m_texCoordsBottomRight = new Vector2f(m_slice.m_textureCoordsBottomRight.m_x + (modelVariationOffset.m_x +transform.m_textureOffset.m_x) * m_slice.m_textureStep.m_x,m_slice.m_textureCoordsBottomRight.m_y + (modelVariationOffset.m_y + transform.m_textureOffset.m_y) * m_slice.m_textureStep.m_y);
		}
	}
}
