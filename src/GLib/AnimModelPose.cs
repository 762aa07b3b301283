/*
 * A keyframe pose whose per-bone transforms are stored twice: in a dictionary keyed by bone ID and
 * in a list indexed by the skeleton's bone index, normally sharing the same objects. Poses are
 * built from a skeleton's default state, from the Morph section of an XML file, or as copies. The
 * last two fill only the dictionary, so buildBoneIndices must run before index-based getters or
 * blends. Blending walks the lists slot by slot, either into a new pose or in place, and falls
 * back to a shared zero transform for empty slots.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using System.IO;
using System.Globalization;

namespace GLib
{
    public class AnimModelPose
    {
		/// <summary>
		/// Transforms keyed by bone ID. The string setters add missing entries here only, not to
		/// the index list.
		/// </summary>
		public Dictionary<String, AnimModelBoneTransform> m_boneTransforms;
		
		/// <summary>
		/// Transforms by skeleton bone index, with one slot per bone. Index getters read a null
		/// slot as the neutral state.
		/// </summary>
		public List<AnimModelBoneTransform> m_boneTransformList;
		
		public const int SINGLE_KEYFRAME = -2;
		
		public int m_lastKeyframe;
		
		public AnimModelPose()
		{
			m_boneTransforms = new Dictionary<String, AnimModelBoneTransform>();
			m_boneTransformList = new List<AnimModelBoneTransform>();
		}
		
		/// <summary>Creates a pose from the base skeleton. Everything is set to default state.</summary>
		public AnimModelPose(AnimModelSkeleton animModelSkeleton)
		{
			// The list is padded with nulls first so that addUntransformedNode can assign each
			// transform by bone index.
			m_boneTransforms = new Dictionary<String, AnimModelBoneTransform>();
			m_boneTransformList = new List<AnimModelBoneTransform>();
			for (int i = 0; i < animModelSkeleton.getBonesAsList().Count; i++)
			{
				m_boneTransformList.Add(null);
			}
			addUntransformedNode(animModelSkeleton.m_rootBone);
		}
		
		/// <summary>
		/// Reads the file under the streaming assets folder and loads only the Morph element's
		/// default state into the dictionary. Without a Morph element the dictionary is never
		/// assigned. The list starts empty in either case, so buildBoneIndices is needed before any
		/// index access.
		/// </summary>
		public AnimModelPose(string file)
		{
			String path = UnityEngine.Application.streamingAssetsPath + "/" + file;
			string dat = System.IO.File.ReadAllText(path);
			XmlReader reader = XmlReader.Create(new StringReader(dat));
			
			// Load the pose stored in the morph node if available
			if (reader.ReadToDescendant("Morph"))
			{
				// The subtree reader confines the loader's descendant searches to the Morph
				// element.
				XmlReader subTree = reader.ReadSubtree();
				subTree.Read();
				
				this.loadExtraDataFromXML(subTree);
				
				subTree.Close();
			}
			
			m_boneTransformList = new List<AnimModelBoneTransform>();
		}
		
		/// <summary>
		/// Copies every bone's values into fresh transforms, each with a new offset vector. Parent
		/// links are not carried over and the index list starts empty.
		/// </summary>
		public AnimModelPose(AnimModelPose animModelPose)
		{
			m_boneTransforms = new Dictionary<String, AnimModelBoneTransform>();
			m_boneTransformList = new List<AnimModelBoneTransform>();
			foreach (String ID in animModelPose.m_boneTransforms.Keys)
			{
				AnimModelBoneTransform nodeState = animModelPose.m_boneTransforms[ID];
				AnimModelBoneTransform nodeStateTmp = new AnimModelBoneTransform();
				nodeStateTmp.m_rotation = nodeState.m_rotation;
				nodeStateTmp.m_offset = new Vector2f(nodeState.m_offset.m_x,nodeState.m_offset.m_y);
				nodeStateTmp.m_zOffset = nodeState.m_zOffset;
				nodeStateTmp.m_hidden = nodeState.m_hidden;
				nodeStateTmp.m_scale = nodeState.m_scale;
				nodeStateTmp.m_textureOffset = nodeState.m_textureOffset;
				m_boneTransforms[ID] = nodeStateTmp;
			}
		}
		
		/// <summary>
		/// Appends one null slot per skeleton bone, then places each bone's transform at its index,
		/// so it expects an empty list. Bones the pose lacks get a new identity transform. For a
		/// skeleton Body (0), Arm (1) and a pose holding only Arm, the list becomes [new identity,
		/// Arm's transform], and both entries are also in the dictionary.
		/// </summary>
		public void buildBoneIndices( AnimModelSkeleton animModelSkeleton )
		{
			for (int i = 0; i < animModelSkeleton.getBonesAsList().Count; i++)
			{
				m_boneTransformList.Add(null);
			}
			for (int i = 0; i < animModelSkeleton.getBonesAsList().Count; i++)
			{
				if (!m_boneTransforms.ContainsKey(animModelSkeleton.getBonesAsList()[i].m_ID))
				{
					// Missing bone, lets use an identity transform instead
					m_boneTransforms[animModelSkeleton.getBonesAsList()[i].m_ID] = new AnimModelBoneTransform();
				}
				
				m_boneTransformList[animModelSkeleton.getBonesAsList()[i].m_index] = m_boneTransforms[animModelSkeleton.getBonesAsList()[i].m_ID];
			}
		}
		
		/// <summary>Simply copy the skeleton structure to keyframe.</summary>
		private void addUntransformedNode(AnimModelBone animModelBone)
		{
			// The recursion from the root gives every reachable bone a neutral transform, shared
			// by both the dictionary and the list.
			AnimModelBoneTransform boneTransform = new AnimModelBoneTransform();
			boneTransform.m_offset = Vector2f.ZERO_VECTOR;
			boneTransform.m_rotation = 0;
			m_boneTransforms[animModelBone.m_ID] = boneTransform;
			
			m_boneTransformList[animModelBone.m_index] = boneTransform;
			
			foreach (AnimModelBone child in animModelBone.m_children)
			{
				addUntransformedNode(child);
			}
		}
		
		/// <summary>
		/// Adds a neutral transform to the dictionary only; the index list is not updated.
		/// </summary>
		private void createBoneTransform(string boneID)
		{
			AnimModelBoneTransform boneTransform = new AnimModelBoneTransform();
			boneTransform.m_offset = Vector2f.ZERO_VECTOR;
			boneTransform.m_rotation = 0;
			m_boneTransforms[boneID] = boneTransform;
		}
		
		public bool containBone(String boneID)
		{
			return m_boneTransforms.ContainsKey( boneID );
		}
		
		public float getRotation(String boneID)
		{
			if (m_boneTransforms.ContainsKey(boneID))
			{
				return m_boneTransforms[boneID].m_rotation;
			}
			return 0;
		}
		
		/// <summary>
		/// Index getters throw for an index outside the list, for instance when buildBoneIndices
		/// has not run. A null slot gives the neutral value.
		/// </summary>
		public float getRotation(int boneIndex)
		{	
			if (m_boneTransformList[boneIndex] != null)
			{
				return m_boneTransformList[boneIndex].m_rotation;
			}
			return 0;
		}

		public bool getHidden(String boneID)
		{
			if (m_boneTransforms.ContainsKey(boneID))
			{
				return m_boneTransforms[boneID].m_hidden;
			}
			return false;
		}
		
		public bool getHidden(int boneIndex)
		{	
			if (m_boneTransformList[boneIndex] != null)
			{
				return m_boneTransformList[boneIndex].m_hidden;
			}
			return false;
		}
		
		/// <summary>
		/// Setters create a neutral transform for an unknown ID before writing, so a pose can be
		/// built bone by bone.
		/// </summary>
		public void setRotation(String boneID, float rotation)
		{
			if (!m_boneTransforms.ContainsKey(boneID))
			{
				createBoneTransform(boneID);
			}
			m_boneTransforms[boneID].m_rotation = rotation;
		}
		
		public Vector2f getOffset(String boneID)
		{
			if (m_boneTransforms.ContainsKey(boneID))
			{
				return m_boneTransforms[boneID].m_offset;
			}
			return Vector2f.ZERO_VECTOR;
		}
		
		public Vector2f getOffset(int boneIndex)
		{	
			if (m_boneTransformList[boneIndex] != null)
			{
				return m_boneTransformList[boneIndex].m_offset;
			}
			return Vector2f.ZERO_VECTOR;
		}
		
		
		public void setOffset(String boneID, Vector2f offset)
		{
			if (!m_boneTransforms.ContainsKey(boneID))
			{
				createBoneTransform(boneID);
			}
			
			m_boneTransforms[boneID].m_offset = offset;
		}
		
		public Vector2f getTextureOffset(String boneID)
		{
			if (m_boneTransforms.ContainsKey(boneID))
			{
				return m_boneTransforms[boneID].m_textureOffset;
			}
			return Vector2f.ZERO_VECTOR;
		}
		
		public Vector2f getTextureOffset(int boneIndex)
		{	
			if (m_boneTransformList[boneIndex] != null)
			{
				return m_boneTransformList[boneIndex].m_textureOffset;
			}
			return Vector2f.ZERO_VECTOR;
		}
		 
		public void setTextureOffset(String boneID, Vector2f textureOffset)
		{
			if (!m_boneTransforms.ContainsKey(boneID))
			{
				createBoneTransform(boneID);
			}
			
			m_boneTransforms[boneID].m_textureOffset = textureOffset;
		}
		
		public Vector2f getScale(String boneID)
		{
			if (m_boneTransforms.ContainsKey(boneID))
			{
				return m_boneTransforms[boneID].m_scale;
			}
			return Vector2f.UNIT_VECTOR;
		}
		
		public Vector2f getScale(int boneIndex)
		{	
			if (m_boneTransformList[boneIndex] != null)
			{
				return m_boneTransformList[boneIndex].m_scale;
			}
			return Vector2f.UNIT_VECTOR;
		}
		
		public void setScale(String boneID, Vector2f scale)
		{
			if (!m_boneTransforms.ContainsKey(boneID))
			{
				createBoneTransform(boneID);
			}
			m_boneTransforms[boneID].m_scale = scale;
		}
		
		public int getZOffset(String boneID)
		{
			if (m_boneTransforms.ContainsKey(boneID))
			{
				return m_boneTransforms[boneID].m_zOffset;
			}
			return 0;
		}
		
		public int getZOffset(int boneIndex)
		{	
			if (m_boneTransformList[boneIndex] != null)
			{
				return m_boneTransformList[boneIndex].m_zOffset;
			}
			return 0;
		}
		
		public void setZOffset(String boneID, int zOffset)
		{
			if (!m_boneTransforms.ContainsKey(boneID))
			{
				createBoneTransform(boneID);
			}
			m_boneTransforms[boneID].m_zOffset = zOffset;
		}
		
		/// <summary>
		/// Builds a new pose sized from the instance's skeleton and fills each slot with a newly
		/// allocated blend. These objects replace only the list slots. The dictionary still holds
		/// the identity transforms from buildBoneIndices, so ID-based getters on the result do not
		/// see the blend. The loop runs over poseA's list, so poseB and the skeleton need at least
		/// as many slots.
		/// </summary>
		public static AnimModelPose interpolate(AnimModelPose poseA, AnimModelPose poseB, float ratio, Interpolation interpolation, AnimModelSkeletonInstance skeletonInstance)
		{
			AnimModelPose pose = new AnimModelPose();
			pose.buildBoneIndices( skeletonInstance.m_skeleton );
			
			// The linear ratio is reshaped by the chosen Interpolation before the per-bone blend.
			float newRatio =  MathUtils.getInterpolatedValue( ratio, interpolation );
			for (int i = 0; i < poseA.m_boneTransformList.Count; i++)
			{
				AnimModelBoneTransform nodeStateA = ((poseA.m_boneTransformList[i] != null)?poseA.m_boneTransformList[i]:AnimModelBoneTransform.ZERO_TRANSFORM);
				AnimModelBoneTransform nodeStateB = ((poseB.m_boneTransformList[i] != null)?poseB.m_boneTransformList[i]:AnimModelBoneTransform.ZERO_TRANSFORM);
				
				if (nodeStateA == null)
				{
					nodeStateA = AnimModelBoneTransform.ZERO_TRANSFORM;
				}
				if (nodeStateB == null)
				{
					nodeStateB = AnimModelBoneTransform.ZERO_TRANSFORM;
				}
				
				pose.m_boneTransformList[i] = AnimModelBoneTransform.interpolate( nodeStateA, nodeStateB, newRatio );
			}
			
			return pose;
		}
		
		/// <summary>
		/// Blends into this pose's existing transform objects, so the dictionary and list stay in
		/// step and nothing is allocated per bone. A ratio above 1 is logged but still used. A slot
		/// missing in this pose is logged and skipped.
		/// </summary>
		public void setToInterpolated(AnimModelPose poseA, AnimModelPose poseB, float ratio, Interpolation interpolation)
		{
			if (ratio > 1)
			{
				UnityEngine.Debug.LogWarning("Out of interpolation bounds! " + ratio);
			}
			
			float newRatio =  MathUtils.getInterpolatedValue( ratio, interpolation );
			for (int i = 0; i < poseA.m_boneTransformList.Count; i++)
			{
				AnimModelBoneTransform nodeStateA = ((poseA.m_boneTransformList[i] != null)?poseA.m_boneTransformList[i]:AnimModelBoneTransform.ZERO_TRANSFORM);
				AnimModelBoneTransform nodeStateB = ((poseB.m_boneTransformList[i] != null)?poseB.m_boneTransformList[i]:AnimModelBoneTransform.ZERO_TRANSFORM);
				
				if (nodeStateA == null)
				{
					nodeStateA = AnimModelBoneTransform.ZERO_TRANSFORM;
				}
				if (nodeStateB == null)
				{
					nodeStateB = AnimModelBoneTransform.ZERO_TRANSFORM;
				}
				
				if (m_boneTransformList[i] != null)
				{
					m_boneTransformList[i].setToInterpolated( nodeStateA, nodeStateB, newRatio );
				}
				else
				{
					UnityEngine.Debug.LogWarning("Missing bone at index" + i);
				}
			}
		}
		
		/// <summary>
		/// Layers poseB onto poseA by ratio with no easing curve. Every slot of this pose up to
		/// poseA's count must already exist.
		/// </summary>
		public void setToAddition(AnimModelPose poseA, AnimModelPose poseB, float ratio)
		{	
			for (int i = 0; i < poseA.m_boneTransformList.Count; i++)
			{
				AnimModelBoneTransform nodeStateA = ((poseA.m_boneTransformList[i] != null)?poseA.m_boneTransformList[i]:AnimModelBoneTransform.ZERO_TRANSFORM);
				AnimModelBoneTransform nodeStateB = ((poseB.m_boneTransformList[i] != null)?poseB.m_boneTransformList[i]:AnimModelBoneTransform.ZERO_TRANSFORM);
				
				m_boneTransformList[i].setToAddition( nodeStateA, nodeStateB, ratio );
			}
		}
		
		/// <summary>Load extra data such as offset and textures from the keyframe files.</summary>
		protected void loadExtraDataFromXML(XmlReader reader)
		{
			// Any previous dictionary is replaced. Rotation, OffsetX and OffsetY are required,
			// since float.Parse throws when an attribute is missing. Texture offset and scale are
			// read as X/Y pairs only when their X attribute is present.
			m_boneTransforms = new Dictionary<String,AnimModelBoneTransform>();
			if (reader.ReadToDescendant("KeyFrameDefaultState"))
			{
				if ( reader.ReadToDescendant("AnimModelNodeState"))
				{
					do 
					{
						String nodeID = reader.GetAttribute("ID");
						AnimModelBoneTransform nodeState = new AnimModelBoneTransform();
                        nodeState.m_rotation = float.Parse(reader.GetAttribute("Rotation"), CultureInfo.InvariantCulture);
						nodeState.m_offset = new Vector2f(float.Parse(reader.GetAttribute("OffsetX"),CultureInfo.InvariantCulture), float.Parse(reader.GetAttribute("OffsetY"),CultureInfo.InvariantCulture) );
						if (reader.GetAttribute("TextureOffsetX") != null)
						{
							nodeState.m_textureOffset = new Vector2f(float.Parse(reader.GetAttribute("TextureOffsetX"),CultureInfo.InvariantCulture), float.Parse(reader.GetAttribute("TextureOffsetY"),CultureInfo.InvariantCulture));
						}
						else
						{
							nodeState.m_textureOffset = Vector2f.ZERO_VECTOR;
						}
						
						if (reader.GetAttribute("ScaleX") != null)
						{
							nodeState.m_scale = new Vector2f(float.Parse(reader.GetAttribute("ScaleX"),CultureInfo.InvariantCulture), float.Parse(reader.GetAttribute("ScaleY"),CultureInfo.InvariantCulture));
						}
						else
						{
							nodeState.m_scale = Vector2f.UNIT_VECTOR;
						}
						
						if (reader.GetAttribute("ZOffset") != null)
						{
							nodeState.m_zOffset = int.Parse(reader.GetAttribute("ZOffset"));
						}
						else
						{
							nodeState.m_zOffset = 0;
						}
						
						if (reader.GetAttribute("Hidden") != null)
						{
							nodeState.m_hidden = bool.Parse(reader.GetAttribute("Hidden"));
						}
						else
						{
							nodeState.m_hidden = false;
						}
						// A repeated ID overwrites the earlier entry.
						m_boneTransforms[nodeID] = nodeState;
					} while (reader.ReadToNextSibling("AnimModelNodeState"));
				}
			}
		}
	}
}
