/*
 * Loads a bone hierarchy from an XML file and keeps every bone both in a tree under m_rootBone and
 * in a flat list. Bones enter the list in creation order, which is depth-first with parents before
 * children. Each bone's index is its position in that list. Pose and skeleton-instance code size
 * their index lists from this list and address transforms by these indices.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;


namespace GLib
{
    public class AnimModelSkeleton
    {
        public AnimModelBone m_rootBone;

        public string m_name;

        public string m_filename;

        /// <summary>
        /// All bones in creation order. createBoneIndices keeps each m_index equal to the bone's
        /// list position.
        /// </summary>
        private List<AnimModelBone> m_bones;

        public AnimModelSkeleton()
        {
            m_bones = new List<AnimModelBone>();
        }

        public AnimModelSkeleton(string file)
        {
            m_bones = new List<AnimModelBone>();

            m_filename = file;

            // Only the first AnimModelNode inside AnimModel becomes the root; its children are
            // read recursively.
            String path = UnityEngine.Application.streamingAssetsPath + "/AnimatedModels/AnimModels/" + file;
            string dat = System.IO.File.ReadAllText(path);
            using (XmlReader reader = XmlReader.Create(new StringReader(dat)))
            {
                reader.ReadToDescendant("AnimModel");

                if (reader.ReadToDescendant("AnimModelNode"))
                {
                    this.addBoneFromXML(reader, null);
                }
            }
        }

        public List<AnimModelBone> getBonesAsList()
        {
            return m_bones;
        }

        /// <summary>
        /// Linear search by ID that returns the first match, or null if none matches.
        /// </summary>
        public AnimModelBone getBone(String id)
        {
            foreach (AnimModelBone bone in m_bones)
            {
                if (bone.m_ID.Equals(id))
                {
                    return bone;
                }
            }

            return null;
        }

        public AnimModelBone getBone(int index)
        {
            return m_bones[index];
        }

        /// <summary>
        /// The bone is created before its children are read, so a parent always gets a smaller
        /// index than its descendants.
        /// </summary>
        private void addBoneFromXML(XmlReader reader, AnimModelBone parentBone)
        {
            string ID = reader.GetAttribute("ID");
            float defaultRotation = float.Parse(reader.GetAttribute("DefaultRotation"), CultureInfo.InvariantCulture);

            AnimModelBone bone = createBone(ID, Vector2f.ZERO_VECTOR, defaultRotation, parentBone);

            // Default or archetypical joints
            if (reader.ReadToDescendant("DefaultOffset"))
            {
                XmlReader subTree = reader.ReadSubtree();
                subTree.Read();

                // X and Y are read from the DefaultOffset element itself, where both readers are
                // positioned.
                bone.m_offset = new Vector2f(float.Parse(reader.GetAttribute("X"), CultureInfo.InvariantCulture), float.Parse(reader.GetAttribute("Y"), CultureInfo.InvariantCulture));

                subTree.Close();
            }

            // Recursively read child nodes
            while (reader.ReadToNextSibling("AnimModelNode"))
            {
                // Child AnimModelNode elements are reached as following siblings. Each is parsed
                // through its own subtree reader so the recursion cannot read past that child.
                XmlReader subTree = reader.ReadSubtree();
                subTree.Read();

                addBoneFromXML(subTree, bone);

                subTree.Close();
            }

            if (parentBone == null)
            {
                this.m_rootBone = bone;
            }
            else
            {
                parentBone.m_children.Add(bone);
            }

            // Every bone is renumbered after each addition. Only the pass after the last bone
            // matters, and it sets the indices 0 to n-1.
            createBoneIndices();
        }

        public void createBoneIndices()
        {
            int counter = 0;

            foreach (AnimModelBone bone in m_bones)
            {
                bone.m_index = counter;
                counter++;
            }
        }

        protected AnimModelBone createBone(String id, Vector2f offset, float rotation, AnimModelBone parent)
        {
            AnimModelBone bone = new AnimModelBone(id, parent, offset, rotation);
            m_bones.Add(bone);
            return bone;
        }

        // Test method that builds a skeleton with a single root bone
        public static AnimModelSkeleton createTestingSkeleton()
        {
            AnimModelSkeleton skeleton = new AnimModelSkeleton();
            // The bone is added to the list without calling createBoneIndices, so it keeps the
            // default index 0, which already matches its position.
            skeleton.m_rootBone = skeleton.createBone("Body", new Vector2f(0f, 0.5f), 0f, null);

            return skeleton;
        }
    }
}
