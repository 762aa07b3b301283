/*
 * Keeps a static table of managers keyed by model name, each storing animations by name. All
 * controllers using the same model name therefore share one copy of each animation.
 */
using System.Collections.Generic;

namespace GLib
{
    public class AnimationManager
    {
        private Dictionary<string, Animation> m_animations = new Dictionary<string, Animation>();

        private static Dictionary<string, AnimationManager> sm_managers = new Dictionary<string, AnimationManager>();

        public AnimationManager()
        {
        }

        public static AnimationManager GetAnimationManager(string controllerName)
        {
            // A manager is created the first time a name is asked for and returned for every later
            // request.
            if (!sm_managers.ContainsKey(controllerName))
            {
                sm_managers[controllerName] = new AnimationManager();
            }
            return sm_managers[controllerName];
        }

        public bool HasAnimation(string animationName)
        {
            return m_animations.ContainsKey(animationName);
        }

        public Animation GetAnimation(string animationName)
        {
            return m_animations[animationName];
        }

        public void AddAnimation(string animationName, Animation animation, AnimModelSkeletonInstance skeletonInstance)
        {
            // Stores a clone rather than the caller's object, replacing any earlier entry, and
            // builds bone indices on the clone's keyframes against the given skeleton.
            m_animations[animationName] = animation.clone();

            foreach (KeyFrame keyFrame in m_animations[animationName].m_keyFrames)
            {
                keyFrame.buildBoneIndices(skeletonInstance.m_skeleton);
            }
        }
    }
}
