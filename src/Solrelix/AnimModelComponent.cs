/*
 * Keeps a character's or tile object's animated look in one persistent state object and drives an
 * AnimatedModel8DirController from that state. The constructors either build fresh state or
 * rebuild the controller from saved state and resume the saved animation. Fresh state for a
 * character comes from Reset, which randomizes skin, hair, face and clothes. A TileObject instead
 * gets a bare state facing its orientation. Each Update advances only the facing direction's
 * animation by a walk-scaled time, plays the first type-1 event as a sound, starts the front
 * queued animation when allowed, then advances the fade. The Play methods and the queue write the
 * current animation ID, looping and lying flags and elapsed time into the state, which lets a
 * reload resume playback.
 */
namespace Solrelix
{
    public class AnimModelComponent : GLib.Component
    {
        /// <summary>
        /// Everything here that must survive a save lives in this object; GetPersistentData hands
        /// it out as is, and the second constructor takes it back.
        /// </summary>
        public AnimModelComponentPersistentData m_state;

        /// <summary>
        /// Rebuilt by each constructor and by Reset; every direction-keyed call passes
        /// m_state.m_direction, which must be one of its dictionary keys (SW, NW, NE, SE or a lying
        /// direction it has a model for).
        /// </summary>
        private AnimatedModel8DirController m_animatedModel8DirController;

        /// <summary>
        /// Set to true whenever skin, hair or clothing colors may have changed; after its
        /// initializer this class only ever sets it to true.
        /// </summary>
        public bool m_colorsDirty = false;

        /// <summary>
        /// Fresh component. A TileObject gets a bare state facing its orientation with an empty
        /// queue, and a controller built without face, clothes or body type. Any other entity goes
        /// through Reset, so it must already carry a CharacterPersonalInfoComponent.
        /// </summary>
        public AnimModelComponent(GLib.Entity parent) : base(parent)
        {
            if(parent is TileObject)
            {
                m_state = new AnimModelComponentPersistentData();
                m_animatedModel8DirController = new AnimatedModel8DirController((parent as TileObject).m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef.Entry, null, null, null);
                m_state.m_direction = (parent as TileObject).Orientation;
                m_state.m_animationQueue = new System.Collections.Generic.List<AnimationPlaybackInstance>();
                m_colorsDirty = true;
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Restores a component from saved state. For a TileObject the saved state is replaced by a
        /// new one with the object's orientation. For other entities, missing parts are filled in,
        /// the controller is rebuilt and the saved animation is resumed.
        /// </summary>
        public AnimModelComponent(GLib.Entity parent, AnimModelComponentPersistentData state) : base(parent)
        {
            m_state = state;
            m_colorsDirty = true;
            if(parent is TileObject)
            {
                m_state = new AnimModelComponentPersistentData();
                m_animatedModel8DirController = new AnimatedModel8DirController((parent as TileObject).m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef.Entry, null, null, null);
                m_state.m_direction = (parent as TileObject).Orientation;
            }
            else
            {
                // A state without a face gets a random one, which reads the entity's personal
                // info.
                if(m_state.m_face == null)
                {
                    CreateFace();
                }
                // The default outfit falls back to a copy of the current clothes, so
                // RevertToDefaultClothes has something to return to.
                if (m_state.m_defaultClothes == null)
                {
                    m_state.m_defaultClothes = new Clothes(m_state.m_clothes);
                }
				// S is not a key in the controller's direction table (only SW, NW, NE, SE and
				// lying directions are), so it becomes SW before any lookup.
				if (m_state.m_direction == GLib.Direction.S)
				{
					m_state.m_direction = GLib.Direction.SW;
				}
                // Uses the saved controller entry, or else the first AnimatedModel8DirController
                // entry in the database.
                if (m_state.m_gameDBAnimatedModelController != null)
                {
                    m_animatedModel8DirController = new AnimatedModel8DirController(m_state.m_gameDBAnimatedModelController.Entry, m_state.m_face, m_state.m_clothes, parent.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_bodyType.Entry);
                }
                else
                {
                    m_animatedModel8DirController = new AnimatedModel8DirController(Database.Instance.GetEntries<GameDBAnimatedModel8DirController>()[0], m_state.m_face, m_state.m_clothes, parent.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_bodyType.Entry);
                }
                // The stored level equals the argument here, so no dress sound plays; the call
                // only pushes face, clothes and dress level into the new controller.
                SetClothingLevel(m_state.m_dressLevel);

                // An empty or null ID means nothing is resumed. A lying animation restarts from
                // its beginning, while a standing one resumes at the saved m_animationTime. The
                // controller's own methods are called, so the saved queue is left untouched.
                if(!string.IsNullOrEmpty(m_state.m_currentAnimationID))
                {
                    if (m_state.m_currentAnimationLying)
                    {
                        m_animatedModel8DirController.PlayLyingAnimation(m_state.m_currentAnimationID, m_state.m_currentAnimationLooping);
                    }
                    else
                    {
                        m_animatedModel8DirController.PlayAnimationFrom(m_state.m_currentAnimationID, m_state.m_animationTime, m_state.m_currentAnimationLooping);
                    }
                }
            }
        }

        public override void Destroy()
        {
            base.Destroy();
        }

        /// <summary>
        /// Replaces all state with a newly randomized character: a controller chosen by gender,
        /// skin and hair colors within race and age limits, a random face, clothes from the
        /// clothing style, and a facing of SW. Any queue or current animation in the old state is
        /// discarded.
        /// </summary>
        public void Reset()
        {
            m_state = new AnimModelComponentPersistentData();
            GameDBGender gender = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry;
            m_state.m_gameDBAnimatedModelController = gender.GameDBAnimatedModel8DirControllerRef.Entry;

            // Get random parameters
            GameDBRace race = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_race.Entry;
            GameDBAgeCategory ageCategory = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_ageCategory.Entry;

            // Each color vector has three components, each drawn from the race's hue, saturation
            // and value range.
            m_state.m_colorSkin = new UnityEngine.Vector3(UnityEngine.Random.Range(race.SkinHueMin, race.SkinHueMax),
                                                          UnityEngine.Random.Range(race.SkinSaturationMin, race.SkinSaturationMax),
                                                          UnityEngine.Random.Range(race.SkinValueMin, race.SkinValueMax));

            // Hair saturation and value use the overlap of the race and age ranges. For example,
            // race saturation 0.2 to 0.8 and age 0.5 to 1.0 give Max(0.5, 0.2) = 0.5 to Min(1.0,
            // 0.8) = 0.8.
            m_state.m_colorHair = new UnityEngine.Vector3(UnityEngine.Random.Range(race.HairHueMin, race.HairHueMax),
                                                          UnityEngine.Random.Range(System.Math.Max(ageCategory.HairSaturationMin, race.HairSaturationMin), System.Math.Min(ageCategory.HairSaturationMax, race.HairSaturationMax)),
                                                          UnityEngine.Random.Range(System.Math.Max(ageCategory.HairValueMin, race.HairValueMin), System.Math.Min(ageCategory.HairValueMax, race.HairValueMax)));

            // The face must exist before the controller below is built, because the controller
            // receives it to set facial slice offsets.
            CreateFace();

            m_state.m_clothes = new Clothes(m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_clothingStyle.Entry);
            // Kept as a separate Clothes instance, so ForceClothingStyle can replace m_clothes and
            // RevertToDefaultClothes can restore this one.
            m_state.m_defaultClothes = new Clothes(m_state.m_clothes);
            m_animatedModel8DirController = new AnimatedModel8DirController(m_state.m_gameDBAnimatedModelController.Entry, m_state.m_face, m_state.m_clothes, m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_bodyType.Entry);
            m_state.m_direction = GLib.Direction.SW;

            m_colorsDirty = true;
        }

        /// <summary>
        /// Adds an animation to the end of the queue, which Update drains one entry per frame. With
        /// force, the queue is emptied first and the entry is flagged, so the next Update plays it
        /// at once instead of waiting for the current animation to end.
        /// </summary>
        public void QueueAnimation(string animationID, bool looping, bool force = false)
        {
            if (force)
            {
                m_state.m_animationQueue.Clear();
            }
            m_state.m_animationQueue.Add(new AnimationPlaybackInstance() { m_animationName = animationID, m_looping = looping, m_force = force });
        }

        /// <summary>
        /// Gender picks the feature lists, while age category and race filter them in
        /// RandomizeFacialFeature. A feature with no allowed choice stays null.
        /// </summary>
        private void CreateFace()
        {
            CharacterPersonalInfoComponent infoComponent = m_entity.GetComponent<CharacterPersonalInfoComponent>();
            m_state.m_face = new Face();

            // Create facial features randomly based on patient's gender
            m_state.m_face.m_hair     = RandomizeFacialFeature(infoComponent.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.HairStyles, infoComponent.m_personalInfo);
            m_state.m_face.m_eyes     = RandomizeFacialFeature(infoComponent.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.EyeShapes, infoComponent.m_personalInfo);
            m_state.m_face.m_beard    = RandomizeFacialFeature(infoComponent.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.BeardStyles, infoComponent.m_personalInfo);
            m_state.m_face.m_wrinkles = RandomizeFacialFeature(infoComponent.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.WrinkleTypes, infoComponent.m_personalInfo);

            // Range(0, 100) on ints yields 0 to 99, so a probability of 30 admits rolls 0 to 29, a
            // 30 percent chance. A probability of 0 never gives glasses and 100 always does.
            int glassesDeviceRoll = UnityEngine.Random.Range(0, 100);
            if (glassesDeviceRoll < infoComponent.m_personalInfo.m_ageCategory.Entry.GlassesProbablility)
            {
                m_state.m_face.m_glasses = RandomizeFacialFeature(infoComponent.m_personalInfo.m_gender.Entry.GameDBFacialFeaturesRef.Entry.Glasses, infoComponent.m_personalInfo);
            }
        }

        /// <summary>
        /// Plays the undress sound when switching to any level but FULL, and the dress sound when
        /// switching to FULL. Setting the same level again plays nothing but still reapplies face,
        /// clothes and level to every direction of the controller.
        /// </summary>
        public void SetClothingLevel(DressLevel dressLevel)
        {
            if (m_state.m_dressLevel != dressLevel)
            {
                if(dressLevel != DressLevel.FULL)
                {
                    m_entity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_UNDRESS", GLib.SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                }
                else
                {
                    m_entity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_DRESS", GLib.SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                }
            }
            m_state.m_dressLevel = dressLevel;
            m_animatedModel8DirController.SetClothing(m_state.m_face, m_state.m_clothes, m_state.m_dressLevel);
        }

        /// <summary>
        /// Picks one feature uniformly after removing those whose incompatible age categories
        /// include the character's age category, or whose incompatible races include its race. A
        /// null list yields null, and so does a list where every entry is excluded, the latter with
        /// a warning.
        /// </summary>
        private static GameDBFacialFeature RandomizeFacialFeature(DatabaseEntryRef<GameDBFacialFeature>[] facialFeatures, CharacterPersonalInfo personalInfo)
        {
            if (facialFeatures != null)
            {
                System.Collections.Generic.List<GameDBFacialFeature> allowedFeatures = new System.Collections.Generic.List<GameDBFacialFeature>();
                foreach (DatabaseEntryRef<GameDBFacialFeature> facialFeature in facialFeatures)
                {
                    allowedFeatures.Add(facialFeature.Entry);
                }
                // Iterates a snapshot array because removing from the list while enumerating that
                // same list would throw.
                foreach (GameDBFacialFeature facialFeature in allowedFeatures.ToArray())
                {
                    if (facialFeature.IncompatibleAgeCategories != null)
                    {
                        foreach (DatabaseEntryRef<GameDBAgeCategory> ageCategory in facialFeature.IncompatibleAgeCategories)
                        {
                            if (ageCategory.Entry == personalInfo.m_ageCategory.Entry)
                            {
                                allowedFeatures.Remove(facialFeature);
                                break;
                            }
                        }
                    }

                    if (facialFeature.IncompatibleRaces != null)
                    {
                        foreach (DatabaseEntryRef<GameDBRace> race in facialFeature.IncompatibleRaces)
                        {
                            if (race.Entry == personalInfo.m_race.Entry)
                            {
                                allowedFeatures.Remove(facialFeature);
                                break;
                            }
                        }
                    }
                }
                if (allowedFeatures.Count == 0)
                {
                    UnityEngine.Debug.LogWarning("No allowed facial feature for " + personalInfo);
                    return null;
                }
                // The int Range excludes its upper bound, so the index lies in 0 to Count - 1.
                return allowedFeatures[UnityEngine.Random.Range(0, allowedFeatures.Count)];
            }
            return null;
        }

        /// <summary>
        /// Returns the live state object itself, so later changes to the component show up in what
        /// was returned.
        /// </summary>
        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Passes no consume flag, so the controller's default value of true is used.
        /// </summary>
        public GLib.AnimationEvent GetFirstEvent(int type)
        {
            return m_animatedModel8DirController.GetFirstEvent(type, m_state.m_direction);
        }

        /// <summary>
        /// Animation time is scaled by the walk speed when a WalkComponent is present: a deltaTime
        /// of 0.02 at speed 1.5 advances 0.03. Only the controller for the current direction is
        /// advanced, and the fade below uses the unscaled deltaTime.
        /// </summary>
        public override void Update(float deltaTime)
        {
            // Update animation time
            float animationDeltaTime = deltaTime;
            WalkComponent walkComponent = m_entity.GetComponent<WalkComponent>();
            if(walkComponent != null)
            {
                animationDeltaTime = deltaTime * walkComponent.GetAnimationSpeed();
            }
            m_animatedModel8DirController.Update(m_state.m_direction, animationDeltaTime);
            // Accumulated so a save can resume the animation at this point through
            // PlayAnimationFrom.
            m_state.m_animationTime += animationDeltaTime;

            // Events of type 1 are fetched with consume set to true, and their ID is played as a
            // sound effect; only the first such event is read per frame.
            GLib.AnimationEvent firstSFXEvent = m_animatedModel8DirController.GetFirstEvent(1, m_state.m_direction, true);
            if(firstSFXEvent != null)
            {
                m_entity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent(firstSFXEvent.m_id, GLib.SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
            }

            // At most one queued entry starts per frame: the front one, once the current animation
            // is at its end and not looping, or immediately if it was forced. Its name and looping
            // flag become the current animation in the state, with time reset to 0.
            if(m_state.m_animationQueue.Count > 0)
            {
                AnimationPlaybackInstance instance = m_state.m_animationQueue[0];
                if((IsIdle() && !IsLooping()) || instance.m_force)
                {
                    m_animatedModel8DirController.PlayAnimation(instance.m_animationName, instance.m_looping);
                    m_state.m_animationQueue.RemoveAt(0);
                    m_state.m_animationTime = 0;
                    m_state.m_currentAnimationID = instance.m_animationName;
                    m_state.m_currentAnimationLooping = instance.m_looping;
                    m_state.m_currentAnimationLying = false;
                }
            }

            UpdateFade(deltaTime);
        }

        /// <summary>
        /// Separate from Update, which only advances the animation controller; this pushes that
        /// controller's current pose into the facing direction's model instance.
        /// </summary>
        public void UpdateAnim()
        {
            m_animatedModel8DirController.UpdateAnimModelInstance(m_state.m_direction);
        }

        /// <summary>
        /// Stores the direction whatever the movement setting. None is stored as well but logs a
        /// warning, and None is not among the controller's direction keys.
        /// </summary>
        public void SetDirection(GLib.Direction direction)
        {
            if (SettingsManager.Instance.m_gameSettings.m_8DirMovement)
            {
                m_state.m_direction = direction;
            }
            else
            {
                m_state.m_direction = direction;
            }
            if(direction == GLib.Direction.None)
            {
                m_entity.LogWarning("Broken direction!");
            }
        }

        public GLib.AnimModelInstance GetCurrentAnimModelInstance()
        {
            return m_animatedModel8DirController.GetAnimModelInstance(m_state.m_direction);
        }

        public float GetScale()
        {
            return m_animatedModel8DirController.GetScale();
        }

        public bool IsMirrored()
        {
            return m_animatedModel8DirController.IsMirrored(m_state.m_direction);
        }

        public float GetCurrentAnimationPlaybackPosition()
        {
            return m_animatedModel8DirController.GetCurrentAnimationPlaybackPosition(m_state.m_direction);
        }

        public float GetCurrentAnimationDuration()
        {
            return m_animatedModel8DirController.GetCurrentAnimationDuration(m_state.m_direction);
        }

        /// <summary>
        /// Starts the animation on every standing direction that has it and empties the queue, so
        /// anything queued is dropped; the elapsed time restarts at 0.
        /// </summary>
        public void PlayAnimation(string animationID, bool looping = true)
        {
            m_animatedModel8DirController.PlayAnimation(animationID, looping);
            m_state.m_animationQueue.Clear();
            m_state.m_animationTime = 0;
            m_state.m_currentAnimationID = animationID;
            m_state.m_currentAnimationLying = false;
            m_state.m_currentAnimationLooping = looping;
        }

        /// <summary>
        /// Same bookkeeping as PlayAnimation, but it plays on the lying directions and marks the
        /// state so a reload replays the animation as lying.
        /// </summary>
        public void PlayLyingAnimation(string animationID, bool looping = true)
        {
            m_animatedModel8DirController.PlayLyingAnimation(animationID, looping);
            m_state.m_animationQueue.Clear();
            m_state.m_animationTime = 0;
            m_state.m_currentAnimationID = animationID;
            m_state.m_currentAnimationLying = true;
            m_state.m_currentAnimationLooping = looping;
        }

        /// <summary>
        /// Starts at the given time on all four standing directions, clears the queue and records
        /// the time as elapsed, so a later save resumes from the same point.
        /// </summary>
        public void PlayAnimationFrom(string animationID, float time, bool looping = true)
        {
            m_animatedModel8DirController.PlayAnimationFrom(animationID, time, looping);
            m_state.m_animationQueue.Clear();
            m_state.m_animationTime = time;
            m_state.m_currentAnimationID = animationID;
            m_state.m_currentAnimationLying = false;
            m_state.m_currentAnimationLooping = looping;
        }

        /// <summary>
        /// True when the facing direction's playback position is negative or within 0.033 of the
        /// duration. With duration 1.0, position 0.97 counts as idle because 0.97 &gt;= 0.967,
        /// while 0.96 does not. It also logs a warning whenever the entity's UseComponent reports
        /// busy.
        /// </summary>
        public bool IsIdle()
        {
            if(m_entity.GetComponent<UseComponent>() != null && m_entity.GetComponent<UseComponent>().IsBusy())
            {
                m_entity.LogWarning("Should be probably checking UseComponent activity instead of AnimModelComponent");
            }
            float time = m_animatedModel8DirController.GetCurrentAnimationPlaybackPosition(m_state.m_direction);
            if (time < 0 || time >= (m_animatedModel8DirController.GetCurrentAnimationDuration(m_state.m_direction) - 0.033f))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the playback position is non-negative and the current animation loops; Update
        /// needs this to be false before a non-forced queued animation can start.
        /// </summary>
        public bool IsLooping()
        {
            float time = m_animatedModel8DirController.GetCurrentAnimationPlaybackPosition(m_state.m_direction);
            if (time >= 0 && m_animatedModel8DirController.GetCurrentAnimationLooping(m_state.m_direction))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scales the facing direction's bone position by the model scale, so (10, 20) at scale 0.5
        /// gives (5, 10).
        /// </summary>
        public GLib.Vector2f GetBonePosition(string boneID)
        {
            return m_animatedModel8DirController.GetBonePosition(boneID, m_state.m_direction).multiplyBy(m_animatedModel8DirController.GetScale());
        }

        /// <summary>
        /// A non-positive time jumps straight to IDLE at full opacity, which also keeps UpdateFade
        /// from dividing by zero. Otherwise the fade starts at opacity 0 and ramps up.
        /// </summary>
        public void FadeIn(float fadeTime)
        {
            if (fadeTime <= 0)
            {
                m_state.m_fadeState = FadeState.IDLE;
                m_state.m_fadeOpacity = 1.0f;
                return;
            }
            m_state.m_fadeState = FadeState.FADING_IN;
            m_state.m_currentFadeTime = 0.0f;
            m_state.m_fadeTime = fadeTime;
            m_state.m_fadeOpacity = 0.0f;
        }

        /// <summary>
        /// Counterpart of FadeIn: a non-positive time goes straight to FADED_OUT at opacity 0,
        /// otherwise the ramp starts at opacity 1.
        /// </summary>
        public void FadeOut(float fadeTime)
        {
            if (fadeTime <= 0)
            {
                m_state.m_fadeState = FadeState.FADED_OUT;
                m_state.m_fadeOpacity = 0.0f;
                return;
            }
            m_state.m_fadeState = FadeState.FADING_OUT;
            m_state.m_currentFadeTime = 0.0f;
            m_state.m_fadeTime = fadeTime;
            m_state.m_fadeOpacity = 1.0f;
        }

        /// <summary>
        /// Advances the fade clock and derives opacity from it; once the clock passes the fade time
        /// it is clamped and the state settles. With a fade time of 0.5 and steps of 0.2, opacity
        /// goes 0.4 and 0.8, then the clock reaches 0.6, is clamped to 0.5, and gives 1.0 with
        /// IDLE. Fading out uses 1 minus the same ratio.
        /// </summary>
        public void UpdateFade(float deltaTime)
        {
            if (m_state.m_fadeState == FadeState.FADING_IN)
            {
                m_state.m_currentFadeTime += deltaTime;
                if (m_state.m_currentFadeTime > m_state.m_fadeTime)
                {
                    m_state.m_fadeState = FadeState.IDLE;
                    m_state.m_currentFadeTime = m_state.m_fadeTime;
                }
                m_state.m_fadeOpacity = m_state.m_currentFadeTime / m_state.m_fadeTime;
            }
            else if(m_state.m_fadeState == FadeState.FADING_OUT)
            {
                m_state.m_currentFadeTime += deltaTime;
                if (m_state.m_currentFadeTime > m_state.m_fadeTime)
                {
                    m_state.m_fadeState = FadeState.FADED_OUT;
                    m_state.m_currentFadeTime = m_state.m_fadeTime;
                }
                m_state.m_fadeOpacity = 1.0f - m_state.m_currentFadeTime / m_state.m_fadeTime;
            }
            else if (m_state.m_fadeState == FadeState.IDLE)
            {
                m_state.m_fadeOpacity = 1.0f;
            }
            else if (m_state.m_fadeState == FadeState.FADED_OUT)
            {
                m_state.m_fadeOpacity = 0.0f;
            }
        }

        /// <summary>
        /// Each style ID is looked up in turn and applied if any of its compatible genders is the
        /// NPC's gender, so the last compatible ID in the array wins. A non-null color then
        /// overwrites the coat and pants colors of whatever clothes are current, copying its R, G
        /// and B fields as stored.
        /// </summary>
        public void ForceClothingStyle(string[] compatibleStyleIDs, GameDBColor colorHSV)
        {
            // Set a compatible clothing style for the NPC
            foreach (string styleID in compatibleStyleIDs)
            {
                GameDBClothingStyle clothingStyle = Database.Instance.GetEntry<GameDBClothingStyle>(styleID);
                GameDBGender npcGender = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry;

                foreach (DatabaseEntryRef<GameDBGender> gender in clothingStyle.CompatibleGenders)
                {
                    if (gender.Entry == npcGender)
                    {
                        m_state.m_clothes = new Clothes(clothingStyle);
                        m_animatedModel8DirController.SetClothing(m_state.m_face, m_state.m_clothes, DressLevel.FULL);
                        break;
                    }
                }

                if (colorHSV != null)
                {
                    m_state.m_clothes.m_colorClothesCoat = new UnityEngine.Vector3(colorHSV.R, colorHSV.G, colorHSV.B);
                    m_state.m_clothes.m_colorClothesPants = new UnityEngine.Vector3(colorHSV.R, colorHSV.G, colorHSV.B);
                }
            }
            m_colorsDirty = true;
        }

        /// <summary>
        /// Swaps in a new Clothes instance built from the stored default and applies it to every
        /// direction at the FULL level.
        /// </summary>
        public void RevertToDefaultClothes()
        {
            m_state.m_clothes = new Clothes(m_state.m_defaultClothes);
            m_animatedModel8DirController.SetClothing(m_state.m_face, m_state.m_clothes, DressLevel.FULL);
            m_colorsDirty = true;
        }
    }
}
