/*
 * Builds and drives one animated model instance per facing direction from a controller database
 * entry, and answers per-direction queries about playback. The constructor sorts each animation
 * set's per-direction animation files into eight name maps. It then creates an instance, with
 * model, optional body morph, animation controller and mirror flag, for the four standing
 * directions and for each lying direction that has a model. Clothing is applied at creation and
 * again through SetClothing, by writing slice texture offsets. Callers pass a direction with every
 * query, and it must be a key of the dictionary, since lookups use the indexer and a missing key
 * throws.
 */
using System.Collections.Generic;

namespace Solrelix
{
    /// <summary>
    /// Bundles a model instance with the animation controller built on it, and a flag for whether
    /// this direction is drawn mirrored.
    /// </summary>
    public class AnimModelInstanceData
    {
        public GLib.AnimModelInstance m_animModelInstance;
        public GLib.AnimationController m_animationController;
        public bool m_mirrored;
        public AnimModelInstanceData(GLib.AnimModel animModel, GLib.AnimModelPose morph, bool mirrored)
        {
            m_mirrored = mirrored;
            m_animModelInstance = new GLib.AnimModelInstance(animModel, morph);
            m_animationController = new GLib.AnimationController(m_animModelInstance);
        }
    }

    public class AnimatedModel8DirController
    {
        /// <summary>
        /// The database entry this controller was built from; models, mirror flags, animation sets
        /// and scale all come from it.
        /// </summary>
        public GameDBAnimatedModel8DirController m_animatedModel8DirController;
        /// <summary>
        /// Filled only in the constructor: SW, NW, NE and SE always, and lying directions only when
        /// the entry names a model for them.
        /// </summary>
        private Dictionary<GLib.Direction/*direction*/, AnimModelInstanceData> m_animModelInstanceData;

        /// <summary>
        /// The order SE, SW, NE, NW is the order in which PlayAnimation and PlayAnimationFrom start
        /// the standing directions.
        /// </summary>
        private readonly GLib.Direction[] m_allFourDirections = new GLib.Direction[] {
            GLib.Direction.SE,
            GLib.Direction.SW,
            GLib.Direction.NE,
            GLib.Direction.NW
        };

        /// <summary>
        /// Lying counterparts used only by PlayLyingAnimation; directions absent from the
        /// dictionary are skipped there.
        /// </summary>
        private readonly GLib.Direction[] m_allLyingDirections = new GLib.Direction[] {
            GLib.Direction.LyingSE,
            GLib.Direction.LyingSW,
            GLib.Direction.LyingNE,
            GLib.Direction.LyingNW
        };

        /// <summary>
        /// An animation set without a file for a direction is left out of that direction's map, so
        /// that direction's controller lacks the name and PlayAnimation skips it. When two sets
        /// share a name, the later set's file is kept.
        /// </summary>
        public AnimatedModel8DirController(GameDBAnimatedModel8DirController controller, Face face, Clothes clothes, GameDBBodyType bodyType)
        {
            m_animatedModel8DirController = controller;
            m_animModelInstanceData = new Dictionary<GLib.Direction, AnimModelInstanceData>();

            Dictionary<string, string> anims_ne = new Dictionary<string, string>();
            Dictionary<string, string> anims_se = new Dictionary<string, string>();
            Dictionary<string, string> anims_sw = new Dictionary<string, string>();
            Dictionary<string, string> anims_nw = new Dictionary<string, string>();
            Dictionary<string, string> anims_lsw = new Dictionary<string, string>();
            Dictionary<string, string> anims_lse = new Dictionary<string, string>();
            Dictionary<string, string> anims_lne = new Dictionary<string, string>();
            Dictionary<string, string> anims_lnw = new Dictionary<string, string>();
            foreach (GameDBAnimationSet animSet in controller.AnimationSets)
            {
                if (animSet.AnimNE != null)
                {
                    anims_ne[animSet.Name] = animSet.AnimNE;
                }
                if (animSet.AnimSW != null)
                {
                    anims_sw[animSet.Name] = animSet.AnimSW;
                }
                if (animSet.AnimSE != null)
                {
                    anims_se[animSet.Name] = animSet.AnimSE;
                }
                if (animSet.AnimNW != null)
                {
                    anims_nw[animSet.Name] = animSet.AnimNW;
                }
                if (animSet.AnimLyingNW != null)
                {
                    anims_lnw[animSet.Name] = animSet.AnimLyingNW;
                }
                if (animSet.AnimLyingSW != null)
                {
                    anims_lsw[animSet.Name] = animSet.AnimLyingSW;
                }
                if (animSet.AnimLyingSE != null)
                {
                    anims_lse[animSet.Name] = animSet.AnimLyingSE;
                }
                if (animSet.AnimLyingNE != null)
                {
                    anims_lne[animSet.Name] = animSet.AnimLyingNE;
                }
            }

            // Standing instances are built whether or not the entry names a model, while lying
            // ones are built only when it does.
            m_animModelInstanceData[GLib.Direction.SW] = CreateInstanceData(m_animatedModel8DirController.ModelSW, anims_sw, m_animatedModel8DirController.MirrorSW, face, clothes, bodyType, GLib.Direction.SW);
            m_animModelInstanceData[GLib.Direction.NW] = CreateInstanceData(m_animatedModel8DirController.ModelNW, anims_nw, m_animatedModel8DirController.MirrorNW, face, clothes, bodyType, GLib.Direction.NW);
            m_animModelInstanceData[GLib.Direction.NE] = CreateInstanceData(m_animatedModel8DirController.ModelNE, anims_ne, m_animatedModel8DirController.MirrorNE, face, clothes, bodyType, GLib.Direction.NE);
            m_animModelInstanceData[GLib.Direction.SE] = CreateInstanceData(m_animatedModel8DirController.ModelSE, anims_se, m_animatedModel8DirController.MirrorSE, face, clothes, bodyType, GLib.Direction.SE);
            if (m_animatedModel8DirController.ModelLyingSW != null)
            {
                m_animModelInstanceData[GLib.Direction.LyingSW] = CreateInstanceData(m_animatedModel8DirController.ModelLyingSW, anims_lsw, m_animatedModel8DirController.MirrorLyingSW, face, clothes, bodyType, GLib.Direction.LyingSW);
            }
            if (m_animatedModel8DirController.ModelLyingNE != null)
            {
                m_animModelInstanceData[GLib.Direction.LyingNE] = CreateInstanceData(m_animatedModel8DirController.ModelLyingNE, anims_lne, m_animatedModel8DirController.MirrorLyingNE, face, clothes, bodyType, GLib.Direction.LyingNE);
            }
            if (m_animatedModel8DirController.ModelLyingNW != null)
            {
                m_animModelInstanceData[GLib.Direction.LyingNW] = CreateInstanceData(m_animatedModel8DirController.ModelLyingNW, anims_lnw, m_animatedModel8DirController.MirrorLyingNW, face, clothes, bodyType, GLib.Direction.LyingNW);
            }
            if (m_animatedModel8DirController.ModelLyingSE != null)
            {
                m_animModelInstanceData[GLib.Direction.LyingSE] = CreateInstanceData(m_animatedModel8DirController.ModelLyingSE, anims_lse, m_animatedModel8DirController.MirrorLyingSE, face, clothes, bodyType, GLib.Direction.LyingSE);
            }
        }

        /// <summary>
        /// Loads the model and every mapped animation through the streaming asset manager, and
        /// registers each animation under its set name and this direction. The body type
        /// BODYTYPE_BIG selects the big morph pose and BODYTYPE_SLIM the skinny one; any other body
        /// type leaves the morph null. The instance then starts fully dressed.
        /// </summary>
        private AnimModelInstanceData CreateInstanceData(string model, Dictionary<string, string> anims, bool mirrored, Face face, Clothes clothes, GameDBBodyType bodyType, GLib.Direction direction)
        {
            GLib.AnimModel animModel = StreamingAssetManager.GetInstance().GetAnimModel(model);
            GLib.AnimModelPose morph = null;
            if (bodyType == Database.Instance.GetEntry<GameDBBodyType>("BODYTYPE_BIG"))
            {
                morph = new GLib.AnimModelPose(StreamingAssetManager.GetInstance().m_morphBig);
            }
            else if (bodyType == Database.Instance.GetEntry<GameDBBodyType>("BODYTYPE_SLIM"))
            {
                morph = new GLib.AnimModelPose(StreamingAssetManager.GetInstance().m_morphSkinny);
            }
            AnimModelInstanceData animationInstanceData = new AnimModelInstanceData(animModel, morph, mirrored);

            // Names come from the animation sets, so PlayAnimation called with a set name finds
            // the animation in every direction that had a file for it.
            foreach (string animationName in anims.Keys)
            {
                GLib.Animation animation = StreamingAssetManager.GetInstance().GetAnimation(anims[animationName]);
                animationInstanceData.m_animationController.addAnimation(animationName, animation, direction);
            }

            SetClothing(animationInstanceData, face, clothes, DressLevel.FULL);

            return animationInstanceData;
        }

        /// <summary>
        /// Reapplies face, clothes and dress level to every direction's instance, standing and
        /// lying alike.
        /// </summary>
        public void SetClothing(Face face, Clothes clothes, DressLevel dressLevel)
        {
            foreach (AnimModelInstanceData animationInstanceData in m_animModelInstanceData.Values)
            {
                SetClothing(animationInstanceData, face, clothes, dressLevel);
            }
        }

        /// <summary>
        /// Writes slice texture offsets in a fixed order: facial features, then the seven base
        /// slices reset to 0, then clothing pieces, then dress-level overrides. For any slice, the
        /// value written last is the one left in place. FULL matches no override branch and keeps
        /// the clothing offsets.
        /// </summary>
        private void SetClothing(AnimModelInstanceData animModelInstanceData, Face face, Clothes clothes, DressLevel dressLevel)
        {
            // A null face skips facial offsets; the tile object path passes null here. SetOffsets
            // ignores a null feature.
            if (face != null)
            {
                SetOffsets(face.m_eyes.Entry, animModelInstanceData);
                SetOffsets(face.m_glasses.Entry, animModelInstanceData);
                SetOffsets(face.m_hair.Entry, animModelInstanceData);
                SetOffsets(face.m_beard.Entry, animModelInstanceData);
                SetOffsets(face.m_wrinkles.Entry, animModelInstanceData);
            }

            // These seven slices are set to 0 on every call, so offsets from a previous outfit or
            // dress level do not remain on them.
            string[] slices = {
                "body",
                "left_arm",
                "left_forearm",
                "right_arm",
                "right_forearm",
                "left_hand",
                "right_hand"
            };

            foreach (string sliceID in slices)
            {
                animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0, 0));
            }

            // Each clothing piece's offsets override the reset for the slices it lists; the
            // TextureID goes into the x component and y stays 0.
            if (clothes != null)
            {
                foreach (GameDBTextureOffset textureOffset in clothes.m_top.Entry.TextureOffsets)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(textureOffset.SliceID, new GLib.Vector2f(textureOffset.TextureID, 0));
                }
                foreach (GameDBTextureOffset textureOffset in clothes.m_bottom.Entry.TextureOffsets)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(textureOffset.SliceID, new GLib.Vector2f(textureOffset.TextureID, 0));
                }
                foreach (GameDBTextureOffset textureOffset in clothes.m_shoes.Entry.TextureOffsets)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(textureOffset.SliceID, new GLib.Vector2f(textureOffset.TextureID, 0));
                }
            }

            // The forearm override needs clothes, while the other levels apply without them. The
            // right forearm gets 14 when the top's right_forearm TextureID is 0 or not listed, and
            // 15 otherwise, so a top listing right_forearm with TextureID 3 gives 15.
            if(clothes != null && dressLevel == DressLevel.FOREARM_BANDAGE)
            {
                int forearmPatternID = GetTextureOffset(clothes.m_top.Entry.TextureOffsets, "right_forearm");
                animModelInstanceData.m_animModelInstance.setSliceOffset("right_forearm", new GLib.Vector2f(forearmPatternID == 0 ? 14 : 15, 0));
            }
            else if (dressLevel == DressLevel.HALF)
            {
                // Unlike HALF_TOP and UNDERWEAR, HALF leaves the leg slices as clothed and also
                // changes hips.
                string[] arms = {
                    "body",
                    "left_arm",
                    "left_forearm",
                    "right_arm",
                    "right_forearm"
                };
                foreach (string sliceID in arms)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0, 0));
                }
                animModelInstanceData.m_animModelInstance.setSliceOffset("hips", new GLib.Vector2f(10, 0));
            }
            else if (dressLevel == DressLevel.HALF_TOP)
            {
                // HALF_TOP clears the leg, foot and pants-hip slices, leaving the upper-body
                // slices as clothed.
                string[] slices2 = {
                    "left_leg",
                    "left_calf_pants",
                    "right_leg",
                    "right_calf_pants",
                    "left_foot",
                    "right_foot",
                    "hips_pants"
                };
                foreach (string sliceID in slices2)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0, 0));
                }
            }
            else if (dressLevel == DressLevel.UNDERWEAR)
            {
                // UNDERWEAR clears both the HALF upper-body slices and the HALF_TOP leg slices,
                // but does not touch hips.
                string[] slices2 = {
                    "body",
                    "left_arm",
                    "left_forearm",
                    "right_arm",
                    "right_forearm",
                    "left_leg",
                    "left_calf_pants",
                    "right_leg",
                    "right_calf_pants",
                    "left_foot",
                    "right_foot",
                    "hips_pants"
                };
                foreach (string sliceID in slices2)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(0, 0));
                }
            }
            else if (dressLevel == DressLevel.DOCTOR_NO_STETHOSCOPE)
            {
                // DOCTOR_NO_STETHOSCOPE and OXYGEN_MASK each set one slice to a fixed value: 4 on
                // body and 7 on head_prop.
                string[] slices2 = {
                    "body"
                };
                foreach (string sliceID in slices2)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(4, 0));
                }
            }
            else if (dressLevel == DressLevel.OXYGEN_MASK)
            {
                string[] slices2 = {
                    "head_prop"
                };
                foreach (string sliceID in slices2)
                {
                    animModelInstanceData.m_animModelInstance.setSliceOffset(sliceID, new GLib.Vector2f(7, 0));
                }
            }
        }

        /// <summary>
        /// Returns the first TextureID listed for the slice, or 0 when none is listed, which the
        /// forearm rule treats the same as an explicit 0.
        /// </summary>
        private int GetTextureOffset(GameDBTextureOffset[] textureOffsets, string sliceID)
        {
            foreach(GameDBTextureOffset textureOffset in textureOffsets)
            {
                if(textureOffset.SliceID == sliceID)
                {
                    return textureOffset.TextureID;
                }
            }
            return 0; // Default value
        }

        /// <summary>
        /// Copies each texture offset of the feature onto its slice in the x component; a null
        /// feature writes nothing.
        /// </summary>
        private void SetOffsets(GameDBFacialFeature feature, AnimModelInstanceData animationInstanceData)
        {
            if (feature != null)
            {
                foreach (GameDBTextureOffset textureOffset in feature.TextureOffsets)
                {
                    animationInstanceData.m_animModelInstance.setSliceOffset(textureOffset.SliceID, new GLib.Vector2f(textureOffset.TextureID, 0));
                }
            }
        }

        /// <summary>
        /// Advances only the given direction's controller; the other directions are not advanced
        /// here.
        /// </summary>
        public void Update(GLib.Direction direction, float deltaTime)
        {
            m_animModelInstanceData[direction].m_animationController.update(deltaTime);
        }

        public GLib.AnimModelInstance GetAnimModelInstance(GLib.Direction direction)
        {
            return m_animModelInstanceData[direction].m_animModelInstance;
        }

        /// <summary>
        /// Pose application is a separate step from Update, which only advances the controller.
        /// </summary>
        public void UpdateAnimModelInstance(GLib.Direction direction)
        {
            m_animModelInstanceData[direction].m_animModelInstance.update(m_animModelInstanceData[direction].m_animationController.getCurrentPose());
        }

        /// <summary>
        /// Starts the animation by name on each standing direction present whose controller has it,
        /// passing that direction along. It warns when no direction has the animation, or when only
        /// some of the four do.
        /// </summary>
        public void PlayAnimation(string animationID, bool looping)
        {
            int numberOfSupportedDirections = 0;
            for(int i = 0; i < m_allFourDirections.Length; ++i)
            {
                if(m_animModelInstanceData.ContainsKey(m_allFourDirections[i]))
                {
                    AnimModelInstanceData animModel8DirInfo = m_animModelInstanceData[m_allFourDirections[i]];
                    if (animModel8DirInfo.m_animationController.hasAnimation(animationID))
                    {
                        animModel8DirInfo.m_animationController.playAnimation(animationID, looping, m_allFourDirections[i]);
                        ++numberOfSupportedDirections;
                    }
                }
            }
            if (numberOfSupportedDirections != 4 && numberOfSupportedDirections != 8)
            {
                if (numberOfSupportedDirections == 0)
                {
                    UnityEngine.Debug.LogWarning("No animations in anim set " + animationID);
                }
                else
                {
                    UnityEngine.Debug.LogWarning("Unexpected number of supported directions: " + numberOfSupportedDirections + " for anim set " + animationID);
                }
            }
        }

        /// <summary>
        /// Lying version of PlayAnimation. A warning is logged unless exactly four lying directions
        /// start the animation, so a controller with no lying models warns with a count of 0.
        /// </summary>
        public void PlayLyingAnimation(string animationID, bool looping)
        {
            int numberOfSupportedDirections = 0;
            for (int i = 0; i < m_allLyingDirections.Length; ++i)
            {
                if (m_animModelInstanceData.ContainsKey(m_allLyingDirections[i]))
                {
                    AnimModelInstanceData animModel8DirInfo = m_animModelInstanceData[m_allLyingDirections[i]];
                    if (animModel8DirInfo.m_animationController.hasAnimation(animationID))
                    {
                        animModel8DirInfo.m_animationController.playAnimation(animationID, looping, m_allLyingDirections[i]);
                        ++numberOfSupportedDirections;
                    }
                }
            }
            if (numberOfSupportedDirections != 4)
            {
                UnityEngine.Debug.LogWarning("Unexpected number of supported directions: " + numberOfSupportedDirections + " for anim set " + animationID);
            }
        }

        /// <summary>
        /// Unlike PlayAnimation, it does not check hasAnimation, and it touches only the four
        /// standing directions, which are always present.
        /// </summary>
        public void PlayAnimationFrom(string animationID, float time, bool looping)
        {
            foreach (GLib.Direction direction in m_allFourDirections)
            {
                m_animModelInstanceData[direction].m_animationController.playAnimationFrom(animationID, time, looping, direction);
            }
        }

        /// <summary>
        /// Every direction shares one scale, read straight from the database entry.
        /// </summary>
        public float GetScale()
        {
            return m_animatedModel8DirController.Scale;
        }

        /// <summary>
        /// Reports the entry's mirror flag for that direction, fixed when the instance was built.
        /// </summary>
        public bool IsMirrored(GLib.Direction direction)
        {
            return m_animModelInstanceData[direction].m_mirrored;
        }

        public float GetCurrentAnimationPlaybackPosition(GLib.Direction direction)
        {
            return m_animModelInstanceData[direction].m_animationController.getCurrentAnimationPlaybackPosition();
        }

        public float GetCurrentAnimationDuration(GLib.Direction direction)
        {
            return m_animModelInstanceData[direction].m_animationController.getCurrentAnimationDuration();
        }

        public bool GetCurrentAnimationLooping(GLib.Direction direction)
        {
            return m_animModelInstanceData[direction].m_animationController.getCurrentAnimationLooping();
        }

        public GLib.Vector2f GetBonePosition(string boneID, GLib.Direction direction)
        {
            return m_animModelInstanceData[direction].m_animationController.getBonePosition(boneID);
        }

        /// <summary>
        /// consume defaults to true and is passed to the direction's controller unchanged.
        /// </summary>
        public GLib.AnimationEvent GetFirstEvent(int eventType, GLib.Direction direction, bool consume = true)
        {
            return m_animModelInstanceData[direction].m_animationController.getFirstEvent(eventType, consume);
        }
    }
}
