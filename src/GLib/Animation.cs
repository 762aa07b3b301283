/*
 * Holds one animation clip: a length, a list of keyframes kept in ascending time order, and a list
 * of timed events. A clip is either built empty from a length or read from an XML file under the
 * streaming assets folder. In that file the Animation element gives the name and length, and the
 * KeyFrame and Event elements fill the lists. clone makes a separate copy for shared storage, and
 * setLength stretches keyframe times to a new length.
 */
using System.Xml;

namespace GLib
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;
    using UnityEngine;

    public class Animation
    {
        public string m_name;
        public float m_length;
        public List<KeyFrame> m_keyFrames;
        public List<AnimationEvent> m_events;

        public Animation(float length)
        {
            m_length = length;
            m_keyFrames = new List<KeyFrame>();
            m_events = new List<AnimationEvent>();
        }

        public Animation(string file)
        {
            string filename = Application.streamingAssetsPath + "/" + file;
            string xmlString = System.IO.File.ReadAllText(filename);

            XmlReader reader = XmlReader.Create(new System.IO.StringReader(xmlString));
            reader.ReadToDescendant("Animation");

            m_name = reader.GetAttribute("Name");
            m_length = float.Parse(reader.GetAttribute("Length"), CultureInfo.InvariantCulture);

            m_keyFrames = new List<KeyFrame>();
            m_events = new List<AnimationEvent>();

            // Read animation keyframes
            if (reader.ReadToDescendant("KeyFrame"))
            {
                do
                {
                    XmlReader subReader = reader.ReadSubtree();
                    subReader.Read();
                    // The keyframe is built from the outer reader, which is still on the KeyFrame
                    // element; closing the subtree reader then leaves the outer reader on that
                    // element's end so ReadToNextSibling can move on.
                    addKeyframe(createKeyFrame(reader));
                    subReader.Close();

                } while (reader.ReadToNextSibling("KeyFrame"));
            }

            // Read animation events
            reader = XmlReader.Create(new System.IO.StringReader(xmlString));
            // A second reader over the same text starts again at the top, since the first one has
            // already passed the keyframes.
            if (reader.ReadToDescendant("Event"))
            {
                do
                {
                    XmlReader subReader = reader.ReadSubtree();
                    subReader.Read();
                    m_events.Add(new AnimationEvent(reader));
                    subReader.Close();

                } while (reader.ReadToNextSibling("Event"));
            }
            reader.MoveToElement();

            sortKeyFrames();
        }

        public Animation clone()
        {
            // Only length, keyframes and events are copied into the result; m_name is not set on
            // it.
            Animation result = new Animation(m_length);

            foreach (KeyFrame keyFrame in m_keyFrames)
            {
                result.m_keyFrames.Add(new KeyFrame(keyFrame));
            }

            foreach (AnimationEvent animationEvent in m_events)
            {
                result.m_events.Add(new AnimationEvent(animationEvent));
            }

            return result;
        }

        public KeyFrame createKeyFrame(XmlReader reader)
        {
            return new KeyFrame(reader);
        }

        public void addKeyframe(KeyFrame keyFrame)
        {
            m_keyFrames.Add(keyFrame);
            // Re-sorting on every add keeps the list in time order, which the forward scan in
            // AnimationInstance.interpolatePose depends on.
            sortKeyFrames();
        }

        public void sortKeyFrames()
        {
            m_keyFrames.Sort(delegate(KeyFrame keyFrame, KeyFrame keyFrame2)
            { return keyFrame.m_fTime.CompareTo(keyFrame2.m_fTime); });
        }

        public void setLength(float length)
        {
            // Keyframe times scale by the new length over the old: going from 2 to 3 gives factor
            // 1.5, which moves a keyframe at 1 to 1.5. Event times are left as they are.
            float factor = length / m_length;

            m_length = length;

            foreach (KeyFrame keyFrame in m_keyFrames)
            {
                keyFrame.m_fTime *= factor;
            }
        }
    }
}
