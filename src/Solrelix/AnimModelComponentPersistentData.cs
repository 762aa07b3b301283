using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using GLib;

// TRICKY - don't add fields that request additional initialization, because class is instantiated by XML
namespace Solrelix
{
    public class Face
    {
        public GameDBPointer<GameDBFacialFeature> m_eyes;
        public GameDBPointer<GameDBFacialFeature> m_glasses;
        public GameDBPointer<GameDBFacialFeature> m_hair;
        public GameDBPointer<GameDBFacialFeature> m_beard;
        public GameDBPointer<GameDBFacialFeature> m_wrinkles;
    }

    public class AnimationPlaybackInstance
    {
        public string m_animationName;
        public bool m_looping;
        public bool m_force;
    }

    [XmlRoot]
    public class AnimModelComponentPersistentData
    {
        public Vector3 m_colorSkin; // HACK - GameDB color doesn't exist yet, remove from here later
        public Vector3 m_colorHair; // HACK - GameDB color doesn't exist yet, remove from here later
        public Direction m_direction;
        public GameDBPointer<GameDBAnimatedModel8DirController> m_gameDBAnimatedModelController;
        public Face m_face;
        public Clothes m_defaultClothes;
        public Clothes m_clothes;

        /// <summary>
        /// Playback order matters, so the list is kept in queue order and saved as such.
        /// </summary>
        public List<AnimationPlaybackInstance> m_animationQueue; // if not empty, current animation is finished
        public float m_animationTime; // to keep animation running consistently between loads

        public DressLevel m_dressLevel;

        // fading
        public FadeState m_fadeState;
        public float m_currentFadeTime;
        public float m_fadeTime;
        public float m_fadeOpacity;

        public string m_currentAnimationID; // if m_animationQueue.Count > 0, play this
        public bool m_currentAnimationLooping;
        public bool m_currentAnimationLying;

        /// <summary>
        /// XML deserialization calls this constructor, so anything set here is the default for
        /// fields missing from a save.
        /// </summary>
        public AnimModelComponentPersistentData() // constructor needed for Xml serialization
        {
            m_animationQueue = new List<AnimationPlaybackInstance>();
            // Defaults to fully dressed, so older saves without a dress level load with full
            // clothing.
            m_dressLevel = DressLevel.FULL;
        }
    }
}
