/*
 * Drives playback for one animated model. It keeps a set of registered animation IDs, one cached
 * playback instance per ID, a current instance and an optional instance that is blending in. The
 * animation data itself lives in the shared AnimationManager for a model name built from the
 * model's file name and a facing direction. Callers register clips with addAnimation, start one
 * with a play or blend method, advance time with update, and then read the result with
 * getCurrentPose. An optional single-bone rotation is added on top of every pose returned.
 */
using System;
using System.Collections.Generic;

namespace GLib
{
    public class AnimationController
    {
        /// <summary>
        /// Holds the IDs registered through addAnimation; the play and blend methods only check
        /// membership here and take the data from the AnimationManager.
        /// </summary>
        private readonly Dictionary<string, Animation> m_animations;
        /// <summary>
        /// Holds one instance per ID, created on the first play or blend and reused afterwards, so
        /// its event flags carry over between plays.
        /// </summary>
        private readonly Dictionary<string, AnimationInstance> m_animationInstances;

        private readonly AnimModelInstance m_animModelInstance;

        private AnimationInstance m_animationInstance;
        private AnimationInstance m_animationInstanceBlendingIn;

        /// <summary>
        /// These are the length of the current crossfade and the time elapsed in it;
        /// m_currentBlendTime keeps growing in update even when no blend is active.
        /// </summary>
        private float m_blendTime;
        private float m_currentBlendTime;

        /// <summary>
        /// Set from the most recent play or blend call, even while that blend is still pending;
        /// getCurrentAnimationLooping reports it.
        /// </summary>
        private bool m_looping;

        private AnimModelPose m_rotationAdditivePose;

        public AnimationController(AnimModelInstance animModelInstance)
        {
            m_animations = new Dictionary<string, Animation>();
            m_animationInstances = new Dictionary<string, AnimationInstance>();
            m_animModelInstance = animModelInstance;
        }

        public void setAdditiveRotation(string boneID, float rotation)
        {
            // Each call replaces the whole additive pose, so only the bone named in the latest
            // call carries the rotation.
            m_rotationAdditivePose = new AnimModelPose();
            m_rotationAdditivePose.m_boneTransforms[boneID] =
                new AnimModelBoneTransform(rotation, Vector2f.ZERO_VECTOR, Vector2f.ZERO_VECTOR, Vector2f.UNIT_VECTOR, 0,
                                           false, null, null);
            // Indices are built against this model's skeleton before the pose is used in
            // setToAddition.
            m_rotationAdditivePose.buildBoneIndices(m_animModelInstance.m_animModelSkeletonInstance.m_skeleton);
        }

        public void addAnimation(string ID, Animation animation, Direction direction)
        {
            // The local entry is always overwritten, but the shared manager only takes the first
            // animation added under this ID for a given directional name; later ones are not
            // stored there.
            m_animations[ID] = animation;

            string directionalName = GetDirectionalModelName(direction);

            if (!AnimationManager.GetAnimationManager(directionalName).HasAnimation(ID))
            {
                AnimationManager.GetAnimationManager(directionalName).AddAnimation(ID, animation,
                                                                                   m_animModelInstance.
                                                                                       m_animModelSkeletonInstance);
            }
        }

        public string GetDirectionalModelName(Direction direction)
        {
            // Only these four directions change the name, by swapping a marker in the model file
            // name. For example, with SE a name like body_sw_idle becomes body_se_idle. Other
            // directions, and names without the marker, come back unchanged.
            string directionalName = m_animModelInstance.m_animModel.m_filename;

            if (direction == Direction.SE)
            {
                directionalName = directionalName.Replace("_sw_", "_se_");
            }
            if (direction == Direction.NW)
            {
                directionalName = directionalName.Replace("_ne_", "_nw_");
            }
            if (direction == Direction.LyingSE)
            {
                directionalName = directionalName.Replace("_sw_", "_se_");
            }
            if (direction == Direction.LyingNW)
            {
                directionalName = directionalName.Replace("_bed_", "_bed_nw_");
            }

            return directionalName;
        }

        public bool hasAnimation(string ID)
        {
            return m_animations.ContainsKey(ID);
        }

        public void playAnimation(string ID, bool looping, Direction direction)
        {
            if (m_animations.ContainsKey(ID))
            {
                // The direction matters only when the instance is first created; later calls with
                // another direction reuse the cached instance built from the first direction's
                // data.
                if (!m_animationInstances.ContainsKey(ID))
                {
                    string directionalName = GetDirectionalModelName(direction);

                    m_animationInstances[ID] = new AnimationInstance(
                        AnimationManager.GetAnimationManager(directionalName).GetAnimation(ID), looping,
                        m_animModelInstance.m_animModelSkeletonInstance);
                }
                // Restarting from time 0 and dropping any blend-in makes this an instant cut;
                // event flags set earlier stay as they were.
                m_animationInstance = m_animationInstances[ID];
                m_animationInstance.m_currentTime = 0;
                m_animationInstance.m_looping = looping;
                m_animationInstanceBlendingIn = null;
                m_looping = looping;
            }
            else
            {
                // Only this method logs a missing ID; the other play and blend methods ignore it
                // silently.
                UnityEngine.Debug.LogWarning("[Animlib] [AnimationController] - missing anim " + ID);
            }
        }

        public void playAnimationFrom(string ID, float position, bool looping, Direction direction)
        {
            if (m_animations.ContainsKey(ID))
            {
                if (!m_animationInstances.ContainsKey(ID))
                {
                    string directionalName = GetDirectionalModelName(direction);

                    m_animationInstances[ID] = new AnimationInstance(
                        AnimationManager.GetAnimationManager(directionalName).GetAnimation(ID), looping,
                        m_animModelInstance.m_animModelSkeletonInstance);
                }
                m_animationInstance = m_animationInstances[ID];
                m_animationInstance.m_currentTime = 0;
                m_animationInstance.m_looping = looping;
                // Stepping from 0 by position marks the events passed on the way. For a looping
                // clip a position beyond the length wraps; a non-looping clip clamps to its end.
                m_animationInstance.step(position);
                m_animationInstanceBlendingIn = null;
                m_looping = looping;
            }
        }

        public void playAnimationFromRandomPosition(string ID, bool looping, Direction direction)
        {
            if (m_animations.ContainsKey(ID))
            {
                if (!m_animationInstances.ContainsKey(ID))
                {
                    string directionalName = GetDirectionalModelName(direction);

                    m_animationInstances[ID] = new AnimationInstance(
                        AnimationManager.GetAnimationManager(directionalName).GetAnimation(ID), looping,
                        m_animModelInstance.m_animModelSkeletonInstance);
                }
                m_animationInstance = m_animationInstances[ID];
                m_animationInstance.m_currentTime = 0;
                m_animationInstance.m_looping = looping;
                // The start is a uniform fraction of the clip length. Unlike playAnimation, this
                // leaves any blend-in instance in place, so a pending blend still takes over
                // later.
                m_animationInstance.step(m_animationInstance.m_animation.m_length*UnityEngine.Random.Range(0.0f, 1.0f));
                m_looping = looping;
            }
        }

        public void blendAnimation(string ID, float blendTime, bool looping, Direction direction)
        {
            if (m_animations.ContainsKey(ID))
            {
                if (!m_animationInstances.ContainsKey(ID))
                {
                    string directionalName = GetDirectionalModelName(direction);

                    m_animationInstances[ID] = new AnimationInstance(
                        AnimationManager.GetAnimationManager(directionalName).GetAnimation(ID), looping,
                        m_animModelInstance.m_animModelSkeletonInstance);
                }
                // The current instance keeps playing while the new one starts at time 0; update
                // steps both until the blend time has passed.
                m_animationInstanceBlendingIn = m_animationInstances[ID];
                m_animationInstanceBlendingIn.m_currentTime = 0;
                m_animationInstanceBlendingIn.m_looping = looping;
                m_blendTime = blendTime;
                m_currentBlendTime = 0;
                m_looping = looping;
            }
        }

        public void blendAnimationFrom(string ID, float position, float blendTime, bool looping, Direction direction)
        {
            if (m_animations.ContainsKey(ID))
            {
                if (!m_animationInstances.ContainsKey(ID))
                {
                    string directionalName = GetDirectionalModelName(direction);

                    m_animationInstances[ID] = new AnimationInstance(
                        AnimationManager.GetAnimationManager(directionalName).GetAnimation(ID), looping,
                        m_animModelInstance.m_animModelSkeletonInstance);
                }
                m_animationInstanceBlendingIn = m_animationInstances[ID];
                m_animationInstanceBlendingIn.m_currentTime = 0;
                m_animationInstanceBlendingIn.m_looping = looping;
                // This matches blendAnimation, except that the incoming instance is first stepped
                // to position, marking events on the way.
                m_animationInstanceBlendingIn.step(position);
                m_blendTime = blendTime;
                m_currentBlendTime = 0;
                m_looping = looping;
            }
        }

        public void update(float deltaTime)
        {
            m_currentBlendTime += deltaTime;
            // The swap happens once elapsed time exceeds the blend time. With blend time 0.25 and
            // steps of 0.1, the third update reaches 0.3 and makes the incoming instance current.
            // Swapping before stepping keeps the new instance from being stepped twice in that
            // update.
            if (m_animationInstanceBlendingIn != null && m_currentBlendTime > m_blendTime)
            {
                m_animationInstance = m_animationInstanceBlendingIn;
                m_animationInstanceBlendingIn = null;
            }

            if (m_animationInstance != null)
            {
                m_animationInstance.step(deltaTime);
            }

            if (m_animationInstanceBlendingIn != null)
            {
                m_animationInstanceBlendingIn.step(deltaTime);
            }
        }

        public AnimModelPose getCurrentPose()
        {
            // Each branch re-interpolates from keyframes before reading a pose, then adds the
            // additive rotation in place onto the instance's own pose with weight 1.
            if (m_animationInstanceBlendingIn == null)
            {
                if (m_animationInstance != null)
                {
                    m_animationInstance.interpolatePose();

                    if (m_rotationAdditivePose != null)
                    {
                        m_animationInstance.getPose().setToAddition(m_animationInstance.getPose(),
                                                                    m_rotationAdditivePose, 1);
                    }
                    return m_animationInstance.getPose();
                }
            }
            else
            {
                if (m_animationInstance != null)
                {
                    m_animationInstance.interpolatePose();
                    m_animationInstanceBlendingIn.interpolatePose();

                    if (m_rotationAdditivePose != null)
                    {
                        m_animationInstance.getPose().setToAddition(m_animationInstance.getPose(),
                                                                    m_rotationAdditivePose, 1);
                        m_animationInstanceBlendingIn.getPose().setToAddition(m_animationInstanceBlendingIn.getPose(),
                                                                              m_rotationAdditivePose, 1);
                    }

                    // The blend weight is elapsed time over total blend time: 0.1 of 0.25 gives
                    // 0.4 toward the incoming pose. After update it stays at most 1, because
                    // update swaps once the blend time is exceeded.
                    return AnimModelPose.interpolate(m_animationInstance.getPose(),
                                                     m_animationInstanceBlendingIn.getPose(),
                                                     (m_currentBlendTime/m_blendTime), Interpolation.LINEAR,
                                                     m_animModelInstance.m_animModelSkeletonInstance);
                }
                else
                {
                    // With no current instance, the incoming pose is returned unblended.
                    m_animationInstanceBlendingIn.interpolatePose();

                    if (m_rotationAdditivePose != null)
                    {
                        m_animationInstanceBlendingIn.getPose().setToAddition(m_animationInstanceBlendingIn.getPose(),
                                                                              m_rotationAdditivePose, 1);
                    }

                    return m_animationInstanceBlendingIn.getPose();
                }
            }
            // Reached only when neither instance exists.
            return null;
        }

        public float getCurrentAnimationPlaybackPosition()
        {
            // Returns -1 when nothing is current; an instance still blending in does not count.
            if (m_animationInstance == null)
            {
                return -1;
            }
            return m_animationInstance.m_currentTime;
        }

        public float getCurrentAnimationDuration()
        {
            if (m_animationInstance == null)
            {
                return -1;
            }
            return m_animationInstance.m_animation.m_length;
        }

        public bool getCurrentAnimationLooping()
        {
            return m_looping;
        }

        /// <summary>
        /// Gives the same value as getCurrentAnimationPlaybackPosition.
        /// </summary>
        public float getCurrentAnimationTime()
        {
            if (m_animationInstance == null)
            {
                return -1;
            }
            return m_animationInstance.m_currentTime;
        }

        public string getCurrentAnimation()
        {
            // The name comes from the Animation the instance plays, which is the one held by the
            // AnimationManager.
            if (m_animationInstance == null)
            {
                return null;
            }
            return m_animationInstance.m_animation.m_name;
        }

        public Vector2f getBonePosition(String boneID)
        {
            // Reads the translation from the skeleton instance's bone matrix rather than from any
            // animation pose.
            return m_animModelInstance.m_animModelSkeletonInstance.m_boneTransforms[boneID].m_matrix.getTranslation();
        }

        public AnimationEvent getFirstEvent(int eventType, bool consume)
        {
            // Only the current instance's events are queried; one still blending in is not checked
            // until update makes it current.
            if (m_animationInstance == null)
            {
                return null;
            }
            return m_animationInstance.getFirstEvent(eventType, consume);
        }
    }
}
