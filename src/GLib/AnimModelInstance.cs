/*
 * Holds one drawable copy of an AnimModel: its own skeleton instance, a geometry per slice
 * reachable by ID and by slice index, per-slice offsets, a draw-order list and attached quads.
 * Each update poses the skeleton from a key frame, moves each slice geometry to its bone, rebuilds
 * the z-sorted order only when the key frame changes, then places attachments. Index-based lists
 * are sized to the slice count, so each slice's m_index must lie in 0 to Count-1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GLib
{
    public class AnimModelInstance
    {
        public AnimModel m_animModel;
        public AnimModelSkeletonInstance m_animModelSkeletonInstance;
        public Dictionary<string, AnimModelSliceGeometry> m_sliceGeometries;
        public List<AnimModelSliceGeometry> m_sliceGeometryList;
        public List<AnimModelSliceGeometry> m_sortedSliceGeometries;
        public Dictionary<string, Vector2f> m_sliceOffsets;
        public List<Vector2f> m_sliceOffsetList;
        public List<AnimModelAttachmentGeometry> m_attachmentGeometries;
        /// <summary>
        /// Key frame index of the last sort; starting at -1 means a first key frame with any other
        /// index forces a sort.
        /// </summary>
        private int m_lastKeyFrameIndex = -1;

        public AnimModelInstance(AnimModel animModel, AnimModelPose morph = null)
        {
            m_animModel = animModel;
            m_animModelSkeletonInstance = new AnimModelSkeletonInstance(m_animModel.m_skeleton);
            //standardize offsetslist
            m_sliceOffsets = new Dictionary<string, Vector2f>();
            m_sliceOffsetList = new List<Vector2f>();
            for (int i = 0; i < m_animModel.m_slices.Count; i++)
            {
                m_sliceOffsetList.Add(Vector2f.ZERO_VECTOR);
            }

            // A new pose is built from the morph and its bone indices are resolved against the
            // model's skeleton.
            if (morph != null)
            {
                m_animModelSkeletonInstance.m_morph = new AnimModelPose(morph);
                m_animModelSkeletonInstance.m_morph.buildBoneIndices(animModel.m_skeleton);
            }

            createGeometry();
        }

        public void createGeometry()
        {
            m_sliceGeometries = new Dictionary<string, AnimModelSliceGeometry>();
            m_sortedSliceGeometries = new List<AnimModelSliceGeometry>();
            m_sliceGeometryList = new List<AnimModelSliceGeometry>();
            foreach (AnimModelSlice slice in m_animModel.m_slices.Values)
            {
                // A List indexer cannot grow the list, so it is first filled with one null per
                // slice; the second pass then stores each geometry at its slice index.
                m_sliceGeometryList.Add(null);
            }
            foreach (AnimModelSlice slice in m_animModel.m_slices.Values)
            {
                m_sliceGeometries[slice.m_ID] = new AnimModelSliceGeometry(slice);
                m_sliceGeometryList[slice.m_index] = m_sliceGeometries[slice.m_ID];
            }
            // Calling this again discards attachments added through AddAttachment.
            m_attachmentGeometries = new List<AnimModelAttachmentGeometry>();
        }

        public void resetSliceOffsets()
        {
            // The list is zeroed rather than cleared so the index lookups in updateSlices stay in
            // range.
            m_sliceOffsets.Clear();
            for (int i = 0; i < m_animModel.m_slices.Count; i++)
            {
                m_sliceOffsetList[i] = Vector2f.ZERO_VECTOR;
            }
        }

        public void setSliceOffset(string sliceID, Vector2f offset)
        {
            // Unknown slice IDs are ignored.
            if (m_animModel.m_slices.ContainsKey(sliceID))
            {
                m_sliceOffsets[sliceID] = offset;
                int index = m_animModel.m_slices[sliceID].m_index;
                m_sliceOffsetList[index] = offset;
            }

        }

        public void update(AnimModelPose keyFrame)
        {
            m_animModelSkeletonInstance.computeFinalTransforms(keyFrame);
            // A null key frame, a new key frame index, or an index of -2 empties the sorted list;
            // sortSlices refills only an empty list, so this triggers the re-sort, which runs
            // after updateSlices.
            if (keyFrame == null || m_lastKeyFrameIndex != keyFrame.m_lastKeyframe || keyFrame.m_lastKeyframe == -2)
            {
                m_sortedSliceGeometries.Clear();
            }

            updateSlices();

            if (keyFrame == null || m_lastKeyFrameIndex != keyFrame.m_lastKeyframe || keyFrame.m_lastKeyframe == -2)
            {
                sortSlices();
                // With a null key frame the stored index stays put, so every null update re-sorts.
                if (keyFrame != null)
                    m_lastKeyFrameIndex = keyFrame.m_lastKeyframe;
            }

            updateAttachments();
        }

        private void updateSlices()
        {
            foreach (KeyValuePair<string, AnimModelSlice> slicePair in m_animModel.m_slices)
            {
                AnimModelBoneTransform transform = m_animModelSkeletonInstance.getBoneState(slicePair.Value.m_parentBoneID);
                if (transform != null)
                {                    
                    // A zero-length offset is passed as ZERO_VECTOR; a slice whose bone is missing
                    // keeps its previous geometry and logs a warning.
                    if (m_sliceOffsetList ==null || m_sliceOffsetList[slicePair.Value.m_index].lengthSquared() == 0)
                    {
                        m_sliceGeometryList[slicePair.Value.m_index].update(transform, Vector2f.ZERO_VECTOR);
                    }
                    else
                    {
                        m_sliceGeometryList[slicePair.Value.m_index].update(transform, m_sliceOffsetList[slicePair.Value.m_index]);
                    }
                }
                else
                {
                    Debug.LogWarning("Slice attached to a deleted bone");
                }
            }
        }

        private void sortSlices()
        {
            if (m_sortedSliceGeometries.Count == 0) // if it is empty we populate and sort it by Z order. Only recalculated when the instance transitions into a new animation KeyFrame
            {
                m_sortedSliceGeometries.AddRange(m_sliceGeometries.Values);
                // Higher z priority comes first: priorities 3, 1, 2 sort to 3, 2, 1. List.Sort is
                // not stable, so slices with equal priority may swap order between sorts.
                m_sortedSliceGeometries.Sort(delegate (AnimModelSliceGeometry geometry1, AnimModelSliceGeometry geometry2)
                {
                    if (geometry1.m_zPriority > geometry2.m_zPriority) return -1;
                    if (geometry1.m_zPriority == geometry2.m_zPriority) return 0;
                    return 1;
                });
            }
        }

        private void updateAttachments()
        {
            foreach (AnimModelAttachmentGeometry attachment in m_attachmentGeometries)
            {
                AnimModelBoneTransform boneState = m_animModelSkeletonInstance.getBoneState(attachment.m_parentBoneID);
                // An attachment is placed with the transform of its named bone's parent, not the
                // bone itself; a missing bone or one without a parent logs a warning and leaves
                // the attachment where it was.
                AnimModelBoneTransform transform = (boneState != null && boneState.m_parentBone != null) ? m_animModelSkeletonInstance.getBoneState(boneState.m_parentBone.m_index) : null;
                if (transform != null)
                {
                    attachment.update(transform);
                }
                else
                {
                    Debug.LogWarning("Attachment attached to nonexistent bone");
                }
            }
        }

        public Dictionary<string, AnimModelSliceGeometry> getGeometry()
        {
            return m_sliceGeometries;
        }

        public void AddAttachment(AnimModelAttachmentGeometry attachmentGeometry)
        {
            m_attachmentGeometries.Add(attachmentGeometry);
        }
    }
}
