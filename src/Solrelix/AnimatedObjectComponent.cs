/*
 * Drives the frame animation of a tile object. A persistent state object holds the mode, elapsed
 * time, duration and cached frame data, and each update moves the time according to the mode.
 * StartAnimation sets the mode and starting time, then caches the frame count and first texture ID
 * for the object's orientation. GetCurrentFrame maps the elapsed time onto a texture ID offset
 * from that first frame, and ForceFrame can pin one frame instead. The loading constructor
 * re-caches the frame data, because it depends on the current orientation.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class AnimatedObjectComponentPersistentData
	{
		public float m_duration;
		public float m_animationTime;

		public int m_animationFrames; // Cached animation frames
		public int m_firstFrameTextureID; // Cached first frame

		public int m_forcedFrame; // Used to force frame in AnimatedObjectAnimationMode.FORCED_FRAME
		public AnimatedObjectAnimationMode m_mode;
	}

	public class AnimatedObjectComponent : GLib.Component
	{
		/// <summary>
		/// The same instance is returned by GetPersistentData, so changes made here are what gets
		/// saved.
		/// </summary>
		public AnimatedObjectComponentPersistentData m_state;

		public AnimatedObjectComponent(Entity parent) : base (parent)
		{
			m_state = new AnimatedObjectComponentPersistentData();
			// New components start IDLE, and Update leaves them unchanged until StartAnimation is
			// called.
			m_state.m_mode = AnimatedObjectAnimationMode.IDLE;
		}

		public AnimatedObjectComponent(Entity parent, AnimatedObjectComponentPersistentData state) : base (parent)
		{
			m_state = state;

			// Cache animation properties for the current orientation
			CacheAnimationProperties(((TileObject)m_entity).Orientation);
		}

		public void CacheAnimationProperties(Direction orientation)
		{
			// The parent entity is assumed to be a TileObject, and the frame data comes from its
			// database entry.
			GameDBObject entry = ((TileObject)m_entity).m_state.m_gameDBObject.Entry;

			// Cache animation properties for the current orientation
			switch (orientation)
			{
				case Direction.NW:
					m_state.m_animationFrames = entry.AnimationFramesNW;
					// When the back texture ID is greater than -1 it is used as the first frame;
					// otherwise the plain ID for this direction is used.
					m_state.m_firstFrameTextureID = (entry.TextureIDBackNW > -1 ? entry.TextureIDBackNW : entry.TextureIDNW);
					break;
				case Direction.NE:
					m_state.m_animationFrames = entry.AnimationFramesNE;
					m_state.m_firstFrameTextureID = (entry.TextureIDBackNE > -1 ? entry.TextureIDBackNE : entry.TextureIDNE);
					break;
				case Direction.SE:
					m_state.m_animationFrames = entry.AnimationFramesSE;
					m_state.m_firstFrameTextureID = (entry.TextureIDBackSE > -1 ? entry.TextureIDBackSE : entry.TextureIDSE);
					break;
				case Direction.SW:
					m_state.m_animationFrames = entry.AnimationFramesSW;
					m_state.m_firstFrameTextureID = (entry.TextureIDBackSW > -1 ? entry.TextureIDBackSW : entry.TextureIDSW);
					break;
			}
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		public override void MultiUpdate(int updateCount, float deltaTime)
		{
			// Batched updates collapse into one step, so 3 updates of 0.02 advance the time by
			// 0.06 at once.
			Update(updateCount * deltaTime);
		}


		public override void Update (float deltaTime)
		{
			switch (m_state.m_mode)
			{
				case AnimatedObjectAnimationMode.FORWARDS:
				{
					m_state.m_animationTime += deltaTime;
					// The time is clamped to the duration so the frame index cannot pass the last
					// frame, and FINISHED has no case below, so time stops advancing.
					if (m_state.m_animationTime > m_state.m_duration)
					{
						// Animation done
						m_state.m_animationTime = m_state.m_duration;
						m_state.m_mode = AnimatedObjectAnimationMode.FINISHED;
					}

					m_entity.SetDirty(true);
					break;
				}
			
				case AnimatedObjectAnimationMode.BACKWARDS:
				{
					m_state.m_animationTime -= deltaTime;
					if (m_state.m_animationTime < 0)
					{
						// Animation done
						m_state.m_animationTime = 0;
						m_state.m_mode = AnimatedObjectAnimationMode.FINISHED;
					}

					m_entity.SetDirty(true);
					break;
				}

				case AnimatedObjectAnimationMode.LOOPING_FORWARDS:
				{
					m_state.m_animationTime += deltaTime;
					if (m_state.m_animationTime > m_state.m_duration)
					{
						// Animation done - start again
						m_state.m_animationTime %= m_state.m_duration;
					}

					m_entity.SetDirty(true);
					break;
				}
			}
		}

		public void StartAnimation(float duration, AnimatedObjectAnimationMode mode)
		{
			Direction orientation = ((TileObject)m_entity).Orientation;

			// BACKWARDS starts from the end, and any other mode keeps the time it already has.
			if (mode == AnimatedObjectAnimationMode.FORWARDS || mode == AnimatedObjectAnimationMode.LOOPING_FORWARDS)
				m_state.m_animationTime = 0;
			else if (mode == AnimatedObjectAnimationMode.BACKWARDS)
				m_state.m_animationTime = duration;

			m_state.m_mode = mode;
			m_state.m_duration = duration;

			// Cache animation settings for the current orientation
			CacheAnimationProperties(orientation);
		}

		public void ForceFrame(int frame)
		{
			// A frame is accepted only when it is below the cached frame count; otherwise the call
			// is ignored and the mode does not change.
			if (m_state.m_animationFrames > frame)
			{
				m_state.m_mode = AnimatedObjectAnimationMode.FORCED_FRAME;
				m_state.m_forcedFrame = frame;
				m_entity.SetDirty(true);
			}
		}

		public int GetCurrentFrame()
		{
			if (m_state.m_mode == AnimatedObjectAnimationMode.FORCED_FRAME)
				return m_state.m_firstFrameTextureID + m_state.m_forcedFrame;

			// With 8 frames and a duration of 2.0, a time of 1.0 gives 8*0.99/2 = 3.96, which
			// truncates to 3. A clamped time of 2.0 gives 7.96, so the frame is 7 and not 8. A
			// time of 0 gives -0.04, which truncates to 0.
			return m_state.m_firstFrameTextureID + (int)(m_state.m_animationFrames * (m_state.m_animationTime - 0.01f) / m_state.m_duration);
		}

		public bool IsIdle()
		{
			return m_state.m_mode == AnimatedObjectAnimationMode.IDLE;
		}
	}
}
