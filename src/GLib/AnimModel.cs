/*
 * Loads an animated model from an XML file in the streaming assets folder: the AnimModel element's
 * attributes give name, skeleton file and texture file, and each AnimModelSlice child becomes a
 * slice keyed by its ID. A skeleton file named in the XML is loaded and takes the place of the
 * skeleton passed in.
 */
using UnityEngine;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace GLib
{
    public class AnimModel
    {
        public string m_name;
        public string m_filename;
        public AnimModelSkeleton m_skeleton;
        public string m_skeletonFilename;
        public string m_textureFilename;
        public Dictionary<string, AnimModelSlice> m_slices;
        private int m_sliceCounter; // building model visitor pattern

        public AnimModel(AnimModelSkeleton skeleton)
		{
            m_name = "Default model";
            m_skeleton = skeleton;
            m_slices = new Dictionary<string, AnimModelSlice>();
        }

        public AnimModel(string file, AnimModelSkeleton skeleton)
		{
            m_slices = new Dictionary<string, AnimModelSlice>();
            string path = Application.streamingAssetsPath + "/" + file;
            string input = File.ReadAllText(path);

            using (XmlReader reader = XmlReader.Create(new StringReader(input)))
            {
                reader.ReadToDescendant("AnimModel");
                m_name = reader.GetAttribute("Name");
                m_skeletonFilename = reader.GetAttribute("SkeletonFile");
                m_textureFilename = reader.GetAttribute("TextureFile");
                if (reader.ReadToDescendant("AnimModelSlice"))
				{
                    do
					{
                        // Read moves the subtree reader onto the slice element so AnimModelSlice
                        // can read its attributes; closing it leaves the outer reader at the
                        // slice's end, where ReadToNextSibling can move on to the next slice.
                        XmlReader sliceReader = reader.ReadSubtree();
                        sliceReader.Read(); // initialize the reader
                        AnimModelSlice slice = new AnimModelSlice(sliceReader);
                        addSlice(slice);
                        sliceReader.Close();
                    }
					while (reader.ReadToNextSibling("AnimModelSlice"));
                }

                if (!string.IsNullOrEmpty(m_skeletonFilename))
				{
                    m_skeleton = new AnimModelSkeleton(m_skeletonFilename);
                }
				else
				{
                    m_skeleton = skeleton;
                }

                m_filename = file;
            }
        }

        public void addSlice(AnimModelSlice slice)
        {
            // Indices count up from 0 in call order and are never reused: a repeated ID replaces
            // the stored slice but still takes a new index, and removeSlice renumbers nothing,
            // while AnimModelInstance expects indices 0 to Count-1.
            m_slices[slice.m_ID] = slice;
            slice.m_index = m_sliceCounter;
            m_sliceCounter++;
        }

        public void removeSlice(AnimModelSlice slice)
        {
            m_slices.Remove(slice.m_ID);
        }

        public string toString()
		{
            return m_name + "("+m_filename+")";
        }
    }
}
