/*
 * Positions a textured quad on a bone: the corners come from the texture rectangle measured from
 * the pivot, mapped through the bone's matrix combined with a uniform scale fixed at construction.
 */
namespace GLib
{
    public class AnimModelAttachmentGeometry
    {
        public string m_parentBoneID;
        public Vector2f m_topLeft;
        public Vector2f m_topRight;
        public Vector2f m_bottomLeft;
        public Vector2f m_bottomRight;
        public Vector2f m_pivot;
        public int m_zPriority;
        public Vector2f m_texCoordsTopLeft;
        public Vector2f m_texCoordsBottomRight;
        public Matrix3x3fMutable m_matrix;
        public Matrix3x3fMutable m_scaleMatrix;

        public AnimModelAttachmentGeometry(string parentBoneID, Vector2f pivot, Vector2f texCoordsTopLeft, Vector2f texCoordsBottomRight, float scale)
        {
            m_parentBoneID = parentBoneID;
            m_texCoordsTopLeft = texCoordsTopLeft;
            m_texCoordsBottomRight = texCoordsBottomRight;
            m_matrix = new Matrix3x3fMutable();
            m_scaleMatrix = new Matrix3x3fMutable();
            m_zPriority = 0;
            m_pivot = pivot;
            m_scaleMatrix.setToScale(scale, scale);
        }

        public void SetTextureCoords(Vector2f pivot, Vector2f texCoordsTopLeft, Vector2f texCoordsBottomRight)
		{
            m_texCoordsTopLeft = texCoordsTopLeft;
            m_texCoordsBottomRight = texCoordsBottomRight;
            m_pivot = pivot;
        }

        /// <summary>
        /// Corners are recomputed only here, so SetTextureCoords takes effect on the next update.
        /// Example: texture rectangle (0,0)-(10,20) with pivot (5,10) gives local corners (-5,-10),
        /// (5,-10), (-5,10) and (5,10) before the matrix; top-right mixes the bottom-right x with
        /// the top-left y.
        /// </summary>
        public void update(AnimModelBoneTransform transform)
        {
            m_matrix.copyFrom(transform.m_matrix);
            m_matrix.multiplyBy(m_scaleMatrix);
            m_topLeft = m_matrix.transform(m_texCoordsTopLeft.subtract(m_pivot));
            m_topRight = m_matrix.transform(new Vector2f(m_texCoordsBottomRight.m_x - m_pivot.m_x, m_texCoordsTopLeft.m_y - m_pivot.m_y));
            m_bottomLeft = m_matrix.transform(new Vector2f(m_texCoordsTopLeft.m_x -  m_pivot.m_x, m_texCoordsBottomRight.m_y - m_pivot.m_y));
            m_bottomRight = m_matrix.transform(m_texCoordsBottomRight.subtract(m_pivot));
        }
    }
}
