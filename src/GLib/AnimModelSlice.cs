/*
 * Builds one model slice from an XmlReader placed on its element: attributes give ID, bone, z
 * priority and default rotation, child elements give pivot, texture rectangle, texture step and
 * default offset, and offset and rotation are baked into m_matrix.
 */
using System;
using System.Xml;
using System.Globalization;

namespace GLib
{
    public class AnimModelSlice
    {
        public string m_ID;
        public int m_index; // used to quickly compare two slices in PartBenderPersistence and in serialization. It is Array of indices into m_animModel.m_slices 
        public string m_parentBoneID;
        public float m_rotation;
        public Vector2f m_offset;
        public int m_zOffset;
        public Vector2f m_pivot;
        public Vector2f m_textureCoordsTopLeft;
        public Vector2f m_textureCoordsBottomRight;
        public Vector2f m_textureStep;
        public Matrix3x3f m_matrix;

        public AnimModelSlice(XmlReader reader)
        {
            m_textureStep = Vector2f.ZERO_VECTOR;
            m_ID = reader.GetAttribute("ID");
            m_parentBoneID = reader.GetAttribute("BoneID");
            m_zOffset = int.Parse(reader.GetAttribute("ZPriority"));
            // Invariant culture makes "1.5" parse the same under any locale; a missing ZPriority
            // or DefaultRotation attribute makes Parse throw.
            m_rotation = float.Parse(reader.GetAttribute("DefaultRotation"),CultureInfo.InvariantCulture);
            // One reader per lookup, so a missing optional node leaves the later ones readable.
            XmlNode sliceNode = new XmlDocument().ReadNode(reader);
            m_pivot = AnimModelXML.readVector2f("Pivot", new XmlNodeReader(sliceNode));
            m_textureCoordsTopLeft = AnimModelXML.readVector2f("TextureTopLeft", new XmlNodeReader(sliceNode));
            m_textureCoordsBottomRight = AnimModelXML.readVector2f("TextureBottomRight", new XmlNodeReader(sliceNode));
            m_textureStep = AnimModelXML.readVector2f("TextureStep", new XmlNodeReader(sliceNode));
            m_offset = AnimModelXML.readVector2f(AnimModelXML.KEYWORD_DEFAULT_OFFSET, new XmlNodeReader(sliceNode));
            updateMatrix();
        }

        /// <summary>
        /// Must be called again after m_offset or m_rotation change, since m_matrix is not
        /// refreshed otherwise.
        /// </summary>
        public void updateMatrix()
		{
            m_matrix = new Matrix3x3f(m_offset.m_x, m_offset.m_y, m_rotation);
        }
    }
}
