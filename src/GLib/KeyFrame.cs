/*
 * A pose tagged with a time and with the interpolation mode used from it to the next keyframe. A
 * keyframe is built empty, from a model's skeleton, as a copy, or from an XML element.
 */
using System.Globalization;
using System.Xml;

namespace GLib
{
    public class KeyFrame : AnimModelPose
    {
        public float m_fTime;
        protected Interpolation m_interpolation;

        public KeyFrame(float fTime)
        {
            m_fTime = fTime;
            m_interpolation = Interpolation.LINEAR;
        }

        public KeyFrame(float fTime, AnimModel animModel)
            : base(animModel.m_skeleton)
        {
            m_fTime = fTime;
            m_interpolation = Interpolation.LINEAR;
        }

        public KeyFrame(KeyFrame otherKeyFrame)
            : base(otherKeyFrame)
        {
            m_fTime = otherKeyFrame.m_fTime;
            m_interpolation = otherKeyFrame.m_interpolation;
        }

        // XML loader constructor
        public KeyFrame(XmlReader reader)
        {
            m_fTime = float.Parse(reader.GetAttribute("Time"), CultureInfo.InvariantCulture);

            // The attribute is optional; when it is absent this constructor leaves the enum's
            // default value, while the other constructors set LINEAR.
            if (reader.GetAttribute("Interpolation") != null)
            {
                string splineString = reader.GetAttribute("Interpolation");
                // Enum.Parse matches member names case-sensitively and throws on an unknown name.
                m_interpolation = (Interpolation)System.Enum.Parse(typeof(Interpolation), splineString);
            }

            // A fresh bone transform dictionary is in place before loadExtraDataFromXML reads the
            // rest of the element.
            m_boneTransforms = new System.Collections.Generic.Dictionary<string, AnimModelBoneTransform>();

            loadExtraDataFromXML(reader);
        }

        public Interpolation getInterpolation()
        {
            return m_interpolation;
        }
    }
}
