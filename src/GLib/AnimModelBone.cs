/*
 * A node in a skeleton tree. Each bone holds a rest rotation and a rest offset relative to its
 * parent, a link up to its parent and a list of children. This lets the tree be walked from the
 * root down, or searched recursively, as the skeleton and skeleton-instance code do.
 */
using System;
using System.Collections.Generic;

namespace GLib
{
    public class AnimModelBone
    {
		/// <summary>ID of the bone.</summary>
        public string m_ID;
        
		/// <summary>Index of the bone.</summary>
        public int m_index;
		
		/// <summary>Parent bone.</summary>
        public AnimModelBone m_parent;
        
		/// <summary>Multiplier between the model size and the joint offsets.</summary>
        public float m_sizeMultiplier;
		
		/// <summary>List of children bones.</summary>
        public List<AnimModelBone> m_children;
		
        public float m_rotation;
		
        public Vector2f m_offset;

        public AnimModelBone(string id, AnimModelBone parent) : base()
        {
            this.m_ID = id;
            this.m_parent = parent;
            this.m_rotation = 0.0f;
            this.m_offset = Vector2f.ZERO_VECTOR;
            this.m_sizeMultiplier = 1.0f;
            this.m_children = new List<AnimModelBone>();
        }

        public AnimModelBone(string id, AnimModelBone parent, Vector2f offset, float rotation) : this(id, parent)
        {
            this.m_rotation = rotation;
            this.m_offset = offset;
        }

        /// <summary>
        /// Shallow copy of the bone's own values. The parent link is shared and the offset gets a
        /// new vector. Children are not copied, and the index and size multiplier return to their
        /// defaults of 0 and 1.
        /// </summary>
        public AnimModelBone copy()
        {
            return new AnimModelBone(this.m_ID, this.m_parent, new Vector2f(this.m_offset.m_x, this.m_offset.m_y), this.m_rotation);
        }

        public void addChildBone(AnimModelBone bone)
        {
            this.m_children.Add(bone);
        }
        
        /// <summary>
        /// If the bone is a direct child it is removed here and the search stops. Otherwise every
        /// child searches its own subtree, so a bone that is absent from the tree leaves it
        /// unchanged.
        /// </summary>
        public void removeBone(AnimModelBone bone)
        {
            if (this.m_children.Contains(bone))
            {
                this.m_children.Remove(bone);
            }
            else
            {
                foreach (AnimModelBone child in this.m_children)
                {
                    child.removeBone(bone);
                }
            }
        }
        
        public String toString()
        {
            return this.m_ID;
        }
    }
}
