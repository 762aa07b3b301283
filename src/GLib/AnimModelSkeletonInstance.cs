/*
 * Gives one skeleton its own set of live bone transforms and computes their matrices for a pose.
 * The transforms are created once per bone and then reused, so each frame only overwrites their
 * fields through set and updateMatrix. computeFinalTransforms walks the tree from the root,
 * parents before children. It combines each bone's rest values with the keyframe's deltas and the
 * optional morph pose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GLib
{ 
    public class AnimModelSkeletonInstance
    {
        public AnimModelSkeleton m_skeleton;

        public Dictionary<String, AnimModelBoneTransform> m_boneTransforms;
		
		public List<AnimModelBoneTransform> m_boneTransformList;

		/// <summary>
		/// Optional pose added on top of every keyframe. Index-based reads of it require that its
		/// list was built with buildBoneIndices.
		/// </summary>
		public AnimModelPose m_morph;
		
        public AnimModelSkeletonInstance(AnimModelSkeleton skeleton)
        {
            m_skeleton = skeleton;
            m_boneTransforms = new Dictionary<String, AnimModelBoneTransform>();
			m_boneTransformList = new List<AnimModelBoneTransform>();
			
			for (int i = 0; i < m_skeleton.getBonesAsList().Count; i++)
			{
				m_boneTransformList.Add(null);
			}
			
            createTransforms();
        }

        /* This method can be called multiple times to rebuild the transforms of an existing instance */
        public void createTransforms()
        {
            // The dictionary is cleared and refilled, while list slots are overwritten by bone
            // index. Every bone reachable from the root therefore receives a fresh transform.
            m_boneTransforms.Clear();
            createBoneTransform(m_skeleton.m_rootBone);
        }
        
        private void createBoneTransform(AnimModelBone bone)
        {
			AnimModelBoneTransform nodeState = new AnimModelBoneTransform();
			m_boneTransforms[bone.m_ID] = nodeState;
			m_boneTransformList[bone.m_index] = nodeState;

			// recursive call to child bones
            foreach (AnimModelBone childBone in bone.m_children)
            {
                createBoneTransform(childBone);
            }
        }

        /// <summary>Computes the transformation from the key frame that holds the delta transformations * the static parent transform</summary>
        public void computeFinalTransforms(AnimModelPose keyFrame)
        {
            AnimModelBone boneState = m_skeleton.m_rootBone;

            addTransform(boneState, keyFrame, null);
        }

        /// <summary>
        /// With no keyframe, the bone's rest values are used, plus the morph's rotation, offset and
        /// scale when a morph is set. With a keyframe, its deltas are added; for example, rest
        /// rotation 10, keyframe 5 and morph 2 give 17. The morph is looked up by ID when there is
        /// no keyframe and by index otherwise.
        /// </summary>
        private void addTransform(AnimModelBone bone, AnimModelPose keyFrame, AnimModelBoneTransform parentTransform)
        {
            AnimModelBoneTransform boneTransform = m_boneTransformList[bone.m_index];
            if (keyFrame == null)
            {
                if (m_morph == null)
                {
                    boneTransform.set(bone.m_rotation, bone.m_offset, Vector2f.ZERO_VECTOR, Vector2f.UNIT_VECTOR, 0, false, parentTransform, bone);
                }
                else
                {
                    boneTransform.set(bone.m_rotation + m_morph.getRotation(bone.m_ID), bone.m_offset.add(m_morph.getOffset(bone.m_ID)), Vector2f.ZERO_VECTOR, m_morph.getScale(bone.m_ID), 0, false, parentTransform, bone);
                }
            }
            else if (m_morph == null)
            {
                boneTransform.set(bone.m_rotation + keyFrame.getRotation(bone.m_index), bone.m_offset.add(keyFrame.getOffset(bone.m_index)), keyFrame.getTextureOffset(bone.m_index), keyFrame.getScale(bone.m_index), keyFrame.getZOffset(bone.m_index), keyFrame.getHidden(bone.m_index), parentTransform, bone);
            }
            else
            {
                boneTransform.set(bone.m_rotation + keyFrame.getRotation(bone.m_index) + m_morph.getRotation(bone.m_index), bone.m_offset.add(keyFrame.getOffset(bone.m_index)).add(m_morph.getOffset(bone.m_index)), keyFrame.getTextureOffset(bone.m_index), keyFrame.getScale(bone.m_index).multiplyBy(m_morph.getScale(bone.m_index)), keyFrame.getZOffset(bone.m_index), keyFrame.getHidden(bone.m_index), parentTransform, bone);
            }

            // The parent was set and updated in the enclosing call, so its matrix is current when
            // this bone chains onto it.
            boneTransform.updateMatrix();

            foreach (AnimModelBone childBone in bone.m_children)
            {
                addTransform(childBone, keyFrame, boneTransform);
            }

        }

        /// <summary>
        /// Returns null for an unknown ID, while the index overload throws for an index out of
        /// range.
        /// </summary>
        public AnimModelBoneTransform getBoneState(String ID)
        {

            if (m_boneTransforms.ContainsKey(ID))
            {
                return m_boneTransforms[ID];
            }
            return null;
        }
        
        public AnimModelBoneTransform getBoneState(int index)
        {
            return m_boneTransformList[index];
        }
        
    }
}
