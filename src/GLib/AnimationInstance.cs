/*
 * Plays one Animation against a skeleton instance. step advances the playback time, wraps or
 * clamps it at the clip length and flags events passed on the way; interpolatePose turns that time
 * into a pose blended between the surrounding keyframes. Event flags are an array parallel to the
 * animation's event list, which getFirstEvent reads and can clear. The pose object is created on
 * the first interpolation and then overwritten in place, so all callers of getPose share it.
 */
namespace GLib
{
    public class AnimationInstance
    {
        public Animation m_animation;
        public float m_currentTime;
        private float m_currentTimescale;
        private AnimModelPose m_animModelPose;
        public bool m_looping;
        private AnimModelSkeletonInstance m_skeletonInstance;
        /// <summary>
        /// One flag per entry of m_animation.m_events, by index; a flag is set when playback passes
        /// the event's time and cleared by consumption or a loop wrap.
        /// </summary>
        private bool[] m_eventsTriggered;

        public AnimationInstance(Animation animation, bool looping, AnimModelSkeletonInstance skeletonInstance)
        {
            m_animation = animation;
            m_looping = looping;
            m_skeletonInstance = skeletonInstance;
            m_currentTime = 0;
            m_currentTimescale = 1.0f;

            // Both Animation constructors create the event list, so this is null only if the list
            // was set to null afterwards.
            m_eventsTriggered = animation.m_events == null ? null : new bool[animation.m_events.Count];
        }

        public AnimModelPose getPose()
        {
            // Null until interpolatePose has run once.
            return m_animModelPose;
        }

        public void step(float time)
        {
            float previousTime = m_currentTime;
            // m_currentTimescale is 1 from the constructor, so time advances by exactly the step.
            m_currentTime += time*m_currentTimescale;

            // A non-looping clip clamps to its length and stays there. A looping clip subtracts
            // the length until it is back in range: length 2 and time 5.5 gives 1.5. Each wrap
            // clears all event flags, then marks the events passed before the end.
            while (m_currentTime > m_animation.m_length)
            {
                if (!m_looping)
                {
                    // Clamping to exactly the length ends the loop, because the loop test is
                    // strictly greater.
                    m_currentTime = m_animation.m_length;
                }
                else
                {
                    m_currentTime -= m_animation.m_length;

                    if (m_eventsTriggered != null)
                    {
                        clearEvents();
                        checkEvents(previousTime, m_animation.m_length);
                    }
                    // Example: length 2, time 1.5 and step 1 give 2.5, which wraps to 0.5. Events
                    // in (1.5, 2) are marked here, then events in (0, 0.5) below.
                    previousTime = 0;
                }
            }
            if (m_eventsTriggered != null)
            {
                checkEvents(previousTime, m_currentTime);
            }
        }

        public void checkEvents(float previousTime, float currentTime)
        {
            for (int i = 0; i < m_eventsTriggered.Length; ++i)
            {
                AnimationEvent animationEvent = m_animation.m_events[i];
                // Both bounds are exclusive, so an event exactly at the start or end of a step is
                // not marked.
                if (animationEvent.m_time > previousTime && animationEvent.m_time < currentTime)
                {
                    m_eventsTriggered[i] = true;
                }
            }
        }

        public AnimationEvent getFirstEvent(int eventType, bool consume)
        {
            if (m_eventsTriggered == null)
            {
                return null;
            }
            else
            {
                // Returns the first flagged event of the type in event list order. With consume it
                // clears that flag, so repeated calls walk through the remaining flagged events.
                int i = 0;
                foreach (AnimationEvent animationEvent in m_animation.m_events)
                {
                    if (m_eventsTriggered[i] && animationEvent.m_type == eventType)
                    {
                        if (consume)
                        {
                            m_eventsTriggered[i] = false;
                        }
                        return animationEvent;
                    }
                    ++i;
                }
            }
            return null;
        }

        public void clearEvents()
        {
            for (int i = 0; i < m_eventsTriggered.Length; ++i)
            {
                m_eventsTriggered[i] = false;
            }
        }

        public void interpolatePose()
        {
            KeyFrame previousKeyframe = null;
            KeyFrame nextKeyFrame = null;
            int lastKeyframe = 0; 
            // After the scan, previousKeyframe is the last keyframe at or before the current time,
            // nextKeyFrame the first one after it, and lastKeyframe the number scanned before the
            // break. With keyframes at 0, 1 and 2 and time 1.5, previous is at 1, next is at 2 and
            // lastKeyframe is 2. With no later keyframe, lastKeyframe equals the count.
            foreach (KeyFrame keyFrame in m_animation.m_keyFrames)
            {
                if (keyFrame.m_fTime <= m_currentTime)
                {
                    previousKeyframe = keyFrame;
                }
                if (keyFrame.m_fTime > m_currentTime)
                {
                    nextKeyFrame = keyFrame;
                    break;
                }
                ++lastKeyframe;
            }

            if (m_animation.m_keyFrames.Count == 1)
            {
                // A single keyframe is marked with -2 in m_lastKeyframe instead of an index.
                lastKeyframe = -2;
            }

            if (previousKeyframe == null)
            {
                // Before the first keyframe, the first one stands in as the previous keyframe.
                previousKeyframe = m_animation.m_keyFrames[0];
            }
            if (nextKeyFrame == null)
            {
                if (m_looping)
                {
                    nextKeyFrame = m_animation.m_keyFrames[0];

                    // Looping past the last keyframe blends toward the first, using the time left
                    // to the clip end. With length 3, the last keyframe at 2 and time 2.5, alpha
                    // is 0.5.
                    float duration = m_animation.m_length - previousKeyframe.m_fTime;

                    float interPolationAlpha = (m_currentTime - previousKeyframe.m_fTime) / duration;

                    if (m_animModelPose == null)
                    {
                        // The pose is created on the first call and reused afterwards; each blend
                        // uses the interpolation mode of the previous keyframe.
                        m_animModelPose = AnimModelPose.interpolate(previousKeyframe, nextKeyFrame, interPolationAlpha, previousKeyframe.getInterpolation(), m_skeletonInstance);
                        m_animModelPose.m_lastKeyframe = lastKeyframe;
                    }
                    else
                    {
                        m_animModelPose.setToInterpolated(previousKeyframe, nextKeyFrame, interPolationAlpha, previousKeyframe.getInterpolation());
                        m_animModelPose.m_lastKeyframe = lastKeyframe;
                    }
                }
                else
                {
                    nextKeyFrame = m_animation.m_keyFrames[m_animation.m_keyFrames.Count - 1];
                }
            }
            else
            {
                float duration = nextKeyFrame.m_fTime - previousKeyframe.m_fTime;
                if (duration == 0)
                {
                    // Coincident keyframes: the pose takes the keyframe's values.
                    if (m_animModelPose == null)
                    {
                        m_animModelPose = AnimModelPose.interpolate(previousKeyframe, previousKeyframe, 0, previousKeyframe.getInterpolation(), m_skeletonInstance);
                    }
                    else
                    {
                        m_animModelPose.setToInterpolated(previousKeyframe, previousKeyframe, 0, previousKeyframe.getInterpolation());
                    }
                    m_animModelPose.m_lastKeyframe = lastKeyframe;
                }
                else
                {
                    float interPolationAlpha = (m_currentTime - previousKeyframe.m_fTime) / duration;

                    if (m_animModelPose == null)
                    {
                        m_animModelPose = AnimModelPose.interpolate(previousKeyframe, nextKeyFrame, interPolationAlpha, previousKeyframe.getInterpolation(), m_skeletonInstance);
                        m_animModelPose.m_lastKeyframe = lastKeyframe;
                    }
                    else
                    {
                        m_animModelPose.setToInterpolated(previousKeyframe, nextKeyFrame, interPolationAlpha, previousKeyframe.getInterpolation());
                        m_animModelPose.m_lastKeyframe = lastKeyframe;
                    }
                }
            }
        }
    }
}
