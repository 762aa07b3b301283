/*
 * Drives one entity's sound: a child GameObject under the SoundEngine object, one AudioSource and
 * low-pass filter created on first use, and the list of SoundEvents started on it. SetPosition
 * stores the tile position and floor. SoundEngineUpdate turns the distance from the listener's
 * screen centre into requested volume, cutoff, priority and pan, eases the current values toward
 * them, then updates events and drops the finished ones. PlaySoundEvent asks the event's bus for
 * room using the current priority, snaps the state, and starts and tracks the event only when it
 * is audible. Each tracked event is also registered with its bus, and Stop, Destroy and the update
 * prune remove it from both places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solrelix;
using UnityEngine;
using UnityEngine.Audio;

namespace GLib
{
    public class SoundSourceComponent : Component
    {
        // GAMEOBJECT
        public GameObject m_gameObject;

        // SOUND SOURCE FOR ONESHOTS
        public AudioSource m_audioSourceForOneshotSounds;

        // LOW PASS FILTER
        private AudioLowPassFilter m_audioLowPassFilter;

        // BUILDING
        private bool m_outdoors;
        /// <summary>
        /// Compared with the listener's floor on each isometric update, and a mismatch deactivates
        /// the GameObject.
        /// </summary>
        private int m_floorIndex;

        // MIXER
        private readonly AudioMixer m_mixer;

        // SOUND EVENTS PLAYING ON THE SOURCE, SUPPORT FOR VARIOUS PRIORITIES
        public readonly List<SoundEvent> m_soundEvents;

        // RELATIVE DISTANCE
        public float m_relativeDistanceFromCenter;
        /// <summary>
        /// Ranges from 80 at the screen edge to 100 at the centre for isometric sources, and stays
        /// 0 for other positioning modes. It is passed to the bus capacity check and copied into
        /// each new event.
        /// </summary>
        private float m_currentPriority;

        // POSITIONING
        private readonly SoundPositioning m_soundPositioning;
        private Vector2f m_worldPosition = Vector2f.ZERO_VECTOR;

        // CONFIG
        private GameDBSoundConfig m_soundConfig;

        // WAS EVER ACTIVE
        private bool m_wasEverActive;

        // VALUES
        private float m_requestedPitchMultiplier = 1;
        /// <summary>
        /// Each public value is the current value and its private partner is the target.
        /// InterpolateState moves the current value toward the target.
        /// </summary>
        public float m_pitchMultiplier = 1;

        private float m_requestedVolumeMultiplier = 1;
        public float m_volumeMultiplier = 1;

        private float m_requestedLowPass = 44100;
        public float m_lowPass = 1;

        public float m_gameStateVolumeMultiplier = 1;

        public bool m_persistent;

        // CONSTRUCTOR
        public SoundSourceComponent(Entity entity, SoundPositioning soundPositioning)
            : base(entity)
        {
            //Instance settings.
            m_soundPositioning = soundPositioning;

            //Find name.
            string entityName = entity == null ? "NULL" : entity.Name;

            // An existing entity with an empty name falls back to its type name, and a null entity
            // is labelled "NULL".
            if (entity != null && String.IsNullOrEmpty(entityName))
            {
                entityName = entity.GetType().Name;
            }

            //Instance.
            m_gameObject = new GameObject("SoundSource-" + entityName);
            // SoundEngine.Instance has to exist before any sound source is constructed.
            m_gameObject.transform.SetParent(SoundEngine.Instance.m_gameObject.transform);

            //Instance mixer.
            m_mixer = Resources.Load("AudioMixer/MasterMixer") as AudioMixer;

            //Instance lists.
            m_soundEvents = new List<SoundEvent>();

            //Add debug components.
            if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value) AddDebugComponents();

            //Find config.
            m_soundConfig = Database.Instance.GetEntries<GameDBSoundConfig>()[0];

            //Done
            SoundEngine.Instance.AddSoundSource(this);
        }

        /// <summary>
        /// Called from the constructor and again from the update when debug sounds are switched on
        /// later.
        /// </summary>
        private void AddDebugComponents()
        {
            m_gameObject.AddComponent<TextMesh>();
            m_gameObject.GetComponent<TextMesh>().text = "SND";
            m_gameObject.GetComponent<TextMesh>().fontSize = 10;
            m_gameObject.GetComponent<TextMesh>().characterSize = 0.25f;
            m_gameObject.GetComponent<TextMesh>().color = Color.black;
        }

        public AudioSource GetSoundSourceForOneshotSounds()
        {
            // Creates the source and the low-pass filter together, so m_audioLowPassFilter stays
            // null until the first call. A spatialBlend of 0 makes the source 2D, and position is
            // expressed through panStereo and volume instead.
            if (m_audioSourceForOneshotSounds == null)
            {
                //Instance.
                m_audioSourceForOneshotSounds = m_gameObject.AddComponent<AudioSource>();
                m_audioSourceForOneshotSounds.spatialBlend = 0;
                m_audioSourceForOneshotSounds.GetComponent<AudioSource>().playOnAwake = false;

                //Instance low pass filter.
                m_audioLowPassFilter = m_gameObject.AddComponent<AudioLowPassFilter>();
            }

            return m_audioSourceForOneshotSounds;
        }

        /// <summary>
        /// Only the transform moves at once, with z of 0. Volume, floor and reverb are recalculated
        /// on the next update.
        /// </summary>
        public void SetPosition(Vector2f position, bool outdoors, int floorIndex)
        {
            // Set for update use.
            m_worldPosition = position;
            m_outdoors = outdoors;
            m_floorIndex = floorIndex;

            // Immediately move game object.
            m_gameObject.transform.position = IsometricUtils.WorldToIsometric(new Vector3(position.m_x, position.m_y, 0f));
        }

        /// <summary>
        /// Sets both values so the next PlaySoundEvent already uses the new pitch.
        /// </summary>
        public void SetPitchMultiplier(float pitchMultiplier)
        {
            m_requestedPitchMultiplier = pitchMultiplier;
            m_pitchMultiplier = pitchMultiplier;
        }

        public override void Update(float deltaTime)
        {
        }

        /// <summary>
        /// Isometric distance is recalculated only while events are tracked, and ambience is
        /// recalculated every call. The order matters: targets are computed first, the current
        /// values are eased second, and events are pruned last.
        /// </summary>
        public void SoundEngineUpdate(float deltaTime)
        {
            if (m_soundPositioning == SoundPositioning.Isometric)
            {
                if (m_soundEvents.Count > 0) UpdateIsometricPositioning();
                // DEBUG
                if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value)
                {
                    if (m_gameObject.GetComponent<TextMesh>() == null)
                    {
                        AddDebugComponents();
                    }

                    string itemIDIfTileObject = m_entity is TileObject ? ((m_entity as TileObject).m_state.m_gameDBObject.Entry).DatabaseID.ToString() : string.Empty;
                    m_gameObject.GetComponent<TextMesh>().text = !m_wasEverActive ? string.Empty :
                    "SND " + itemIDIfTileObject +
                    "\nDist:" + m_relativeDistanceFromCenter.ToString("0.00") +
                    "\nGain:" + m_volumeMultiplier.ToString("0.00");
                    m_gameObject.GetComponent<TextMesh>().color = IsAnySoundPlaying() ? Color.blue : Color.black;
                }
            }
            else if (m_soundPositioning == SoundPositioning.IsometricAmbience || m_soundPositioning == SoundPositioning.IsometricAmbienceNegative)
            {
                UpdateIsometricAmbiencePositioning();
            }

            InterpolateState(false);

            UpdateSoundEvents(deltaTime);
        }

        private void UpdateIsometricPositioning()
        {
            //Positioning calculations.
            Vector3 screenCenter = Listener.Instance.m_position;
            float screenSizeHeight = Listener.Instance.m_height;
            float screenSizeWidth = Listener.Instance.m_height * 16.0f / 9.0f; // Fixed for a 16:9 screen - we do not care about mobile screens/aspect ratios a lot in this project

            //Convert world to isometric position
            Vector3 worldPosition2D = IsometricUtils.WorldToIsometric(new Vector3(m_worldPosition.m_x, m_worldPosition.m_y, 0f));

            //Relative position.
            float relativePositionX = (worldPosition2D.x - screenCenter.x) / screenSizeWidth;
            // Offsets are normalised by screen size. An offset of 0.3 of the width and 0.4 of the
            // height gives a distance of 0.5.
            float relativePositionY = (worldPosition2D.y - screenCenter.y) / screenSizeHeight;

            //Total relative distance and clamping.
            m_relativeDistanceFromCenter = Mathf.Clamp((float)Math.Sqrt(relativePositionX * relativePositionX + relativePositionY * relativePositionY), 0.0f, 1.0f);

            // Only play on the floor we are listening at
            if (m_floorIndex != Listener.Instance.m_floorIndex)
            {
                m_gameObject.SetActive(false);
                return;
            }

            //Priority is 100 or lower, based on distance from center
            m_currentPriority = Math.Abs(100 - 20 * m_relativeDistanceFromCenter);

            //Stereo panning intensity.
            if (m_audioSourceForOneshotSounds != null) m_audioSourceForOneshotSounds.panStereo = relativePositionX;

            //Gain/volume calculation.
            if (m_relativeDistanceFromCenter > 1)
            {
                m_requestedVolumeMultiplier = 0;
                m_volumeMultiplier = 0;
            }
            else
            {
                //Use interpolation for zoom to smooth out volume changes
                float volumeDBInterpolatedZoom = Listener.Instance.m_relativeZoom * m_soundConfig.VolumeDBZoomOut + (1 - Listener.Instance.m_relativeZoom) * m_soundConfig.VolumeDBZoomIn;
                // Decibels are blended between the zoom-in and zoom-out config by the listener's
                // relative zoom and converted to gain. The gain is then scaled by 1 − distance,
                // with a floor of 0.05, so distance 0.5 halves it and the edge keeps 5%.
                float volumeInterpolatedZoom = SoundUtils.DecibelsToGain(volumeDBInterpolatedZoom);
                m_requestedVolumeMultiplier = volumeInterpolatedZoom * Math.Max(0.05f, 1.0f - m_relativeDistanceFromCenter);
            }

            //Filter calculations.
            m_requestedLowPass = m_soundConfig.LowPassEdge * m_relativeDistanceFromCenter + m_soundConfig.LowPassCenter * (1 - m_relativeDistanceFromCenter);

            //Reverb.
            if (m_audioSourceForOneshotSounds != null)
            {
                // Uses the first mixer group that matches each reverb path.
                m_audioSourceForOneshotSounds.outputAudioMixerGroup = m_outdoors ? m_mixer.FindMatchingGroups("Reverb/ReverbOutdoor")[0] : m_mixer.FindMatchingGroups("Reverb/ReverbIndoor")[0];
            }

            // The object is switched back on here whenever the floors match again and sounds
            // aren't disabled by the debug setting.
            if (SettingsManager.Instance.m_debugSettings.m_debugDisableSounds.m_value)
            {
                m_gameObject.SetActive(false);
            }
            else
                m_gameObject.SetActive(true);
        }

        private void UpdateIsometricAmbiencePositioning()
        {
            if (SettingsManager.Instance.m_debugSettings.m_debugDisableSounds.m_value)
            {
                m_gameObject.SetActive(false);
                return;
            }

            // IsometricAmbience plays at 1 − ratio and IsometricAmbienceNegative at the ratio
            // itself, both scaled by the SFX volume setting. A ratio of 0.25 gives 0.75 and 0.25
            // respectively.
            float volumeMultiplier = Listener.Instance.m_indoorOutdoorRatio;
            if (m_soundPositioning == SoundPositioning.IsometricAmbience) volumeMultiplier = 1 - volumeMultiplier;
            m_requestedVolumeMultiplier = volumeMultiplier*SettingsManager.Instance.m_soundSettings.m_volumeSFX.m_value;
            m_gameObject.SetActive(true);
        }

        private void InterpolateState(bool immediate = false)
        {
            // Pitch always jumps straight to its target.
            m_pitchMultiplier = m_requestedPitchMultiplier;

            if (immediate)
            {
                m_volumeMultiplier = m_requestedVolumeMultiplier;
                m_lowPass = m_requestedLowPass;
            }
            else
            {
                //Interpolation.
                m_volumeMultiplier -= (m_volumeMultiplier - m_requestedVolumeMultiplier) * 0.25f;
                // Each call closes 25% of the remaining gap, so after n updates the gap left is
                // 0.75^n. Going from 1 toward 0 gives 0.75, then 0.5625.
                m_lowPass -= (m_lowPass - m_requestedLowPass) * 0.25f;
            }

            //Low pass.
            if (m_audioLowPassFilter != null) m_audioLowPassFilter.cutoffFrequency = m_lowPass;
        }

        private bool IsAnySoundPlaying()
        {
            foreach (SoundEvent soundEvent in m_soundEvents)
                if (soundEvent.IsPlaying()) return true;
            return false;
        }

        private void UpdateSoundEvents(float deltaTime)
        {
            // Finished events are collected first because the list can't change inside the
            // foreach. Each one is then removed from both this list and its bus.
            List<SoundEvent> toRemove = new List<SoundEvent>();
            foreach (SoundEvent soundEvent in m_soundEvents)
            {
                soundEvent.Update(deltaTime);
                if (!soundEvent.IsPlaying()) toRemove.Add(soundEvent);
            }

            foreach (SoundEvent soundEvent in toRemove)
            {
                m_soundEvents.Remove(soundEvent);
                soundEvent.m_soundBus.RemoveEvent(soundEvent);
            }
        }

        public override void Destroy()
        {
            if (m_audioSourceForOneshotSounds != null) m_audioSourceForOneshotSounds.Stop();
            if (m_gameObject != null)
            {
                // If Destroy runs again, m_gameObject is already null, so the else branch only
                // logs.
                GameObject.DestroyImmediate(m_gameObject);
                m_gameObject = null;
            }
            else
            {
                m_entity.LogWarning("Destroying sound source component twice?");
            }

            m_audioSourceForOneshotSounds = null;
            m_audioLowPassFilter = null;
            foreach (SoundEvent soundEvent in m_soundEvents)
            {
                soundEvent.m_soundBus.RemoveEvent(soundEvent);
            }
            m_soundEvents.Clear();

            // Unregisters after the object and the events are torn down.
            SoundEngine.Instance.RemoveSoundSource(this);
            // Last, so the warning above still has the entity.
            base.Destroy();
        }

        /// <summary>
        /// No state from this component is saved.
        /// </summary>
        public override object GetPersistentData()
        {
            return null;
        }

        /// <summary>
        /// Marks the source active even when the event is then refused, and discards the returned
        /// SoundEvent.
        /// </summary>
        public void PlaySoundEvent(string databaseID, SoundEventCategory soundEventCategory, float pitch = 1, float volumeDB = 0, bool oneshot = true, bool loop = false)
        {
            m_wasEverActive = true;

            GameDBSoundEvent soundEvent = Database.Instance.GetEntry<GameDBSoundEvent>(databaseID);
            PlaySoundEvent(soundEvent, soundEventCategory, pitch, volumeDB, oneshot, loop);
        }

        public SoundEvent PlaySoundEvent(GameDBSoundEvent gameDBSoundEvent, SoundEventCategory soundEventCategory, float pitch = 1, float volumeDB = 0, bool oneshot = true, bool loop = false)
        {
            // DO NOT PLAY ANYTHING IN ISOMETRIC SPACE IF DEBUG FLAG IS SET
            if (SettingsManager.Instance.m_debugSettings.m_debugDisableSounds.m_value && (m_soundPositioning == SoundPositioning.Isometric))
                return null;

            m_wasEverActive = true;

            // REQUEST VOLUME FROM CATEGORY BEUSES
            float volumeMultiplier = 1;
            // The category picks its volume setting, and any category not listed throws.
            switch (soundEventCategory)
            {
                case SoundEventCategory.SFX:
                    volumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeSFX.m_value;
                    break;
                case SoundEventCategory.MUSIC:
                    volumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeMusic.m_value;
                    break;
                case SoundEventCategory.UI:
                    volumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeUI.m_value;
                    break;
                case SoundEventCategory.DIALOGUE:
                    volumeMultiplier = SettingsManager.Instance.m_soundSettings.m_volumeDialogue.m_value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("soundEventCategory", soundEventCategory, null);
            }

            // CHECK IF SOUND BUS CAN ACCEPT THIS EVENT
            SoundBus soundBus = SoundEngine.Instance.GetSoundBus(gameDBSoundEvent);
            // Looping events bypass the bus limit. The priority checked here is the one from the
            // last update.
            if (soundBus.CanPlayEvent(m_currentPriority) || loop)
            {
                // INSTANCE SOUND EVENT
                SoundEvent se = new SoundEvent()
                {
                    m_soundEvent = gameDBSoundEvent,
                    m_soundEventCategory = soundEventCategory,
                    m_soundBus = soundBus,
                    m_priority = m_currentPriority,
                    m_pitch = pitch * m_pitchMultiplier,
                    m_volume = SoundUtils.DecibelsToGain(volumeDB + gameDBSoundEvent.VolumeDB),
                    m_categoryVolume = volumeMultiplier
                };

                // SET REVERB VALUES FROM BUSSES
                if (soundBus.m_gameDBSoundBus.MixerGroup != null)
                {
                    // Also creates the AudioSource if it doesn't exist yet. For isometric sources,
                    // UpdateIsometricPositioning below then sets the group to the indoor or
                    // outdoor reverb group.
                    GetSoundSourceForOneshotSounds().outputAudioMixerGroup = m_mixer.FindMatchingGroups(soundBus.m_gameDBSoundBus.MixerGroup)[0];
                }

                // PLAY
                if (m_soundPositioning == SoundPositioning.Isometric)
                {
                    UpdateIsometricPositioning();
                    // Snapping the state makes the first check and play use this distance's volume
                    // rather than a value that is still easing.
                    InterpolateState(true);
                }
                else
                {
                    // Non-isometric sources are forced to 1 so that they pass the audibility check
                    // below.
                    m_volumeMultiplier = 1;
                }

                // A silent or deactivated source, such as one on another floor, returns null and
                // the built SoundEvent is dropped.
                if (m_volumeMultiplier > 0 && m_gameObject.activeInHierarchy)
                {
                    // PLAY
                    se.PlayOn(this, soundEventCategory, oneshot, loop);

                    //Add to list and bus.
                    m_soundEvents.Add(se);
                    soundBus.AddEvent(se);

                    // DEBUG
                    if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value)
                        if (m_entity == null)
                        {
                            Debug.Log("Sound event: " + gameDBSoundEvent.DatabaseID + " at " + m_volumeMultiplier);
                        }
                        else
                        {
                            m_entity.Log("Sound event: " + gameDBSoundEvent.DatabaseID + " at " + m_volumeMultiplier);
                        }
                    return se;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // DEBUG
                if (SettingsManager.Instance.m_debugSettings.m_debugSounds.m_value) m_entity.Log("Playback limit reached!");
                return null;
            }
        }

        public void Stop()
        {
            // Events are cleared only when the AudioSource exists. Otherwise they stay tracked on
            // this source and their buses.
            if (m_audioSourceForOneshotSounds != null)
            {
                m_audioSourceForOneshotSounds.Stop();
                foreach (SoundEvent soundEvent in m_soundEvents)
                {
                    soundEvent.m_soundBus.RemoveEvent(soundEvent);
                }

                m_soundEvents.Clear();
            }
        }

        public void FadeOutAll(float time)
        {
            // Faded events stay tracked until they stop playing and UpdateSoundEvents removes
            // them.
            foreach (SoundEvent soundEvent in m_soundEvents)
            {
                soundEvent.FadeOut(time);
            }
        }

        public void SetPaused(bool paused)
        {
            foreach (SoundEvent soundEvent in m_soundEvents)
            {
                // Events without an AudioSource are left as they are.
                if (soundEvent.m_audioSource != null)
                {
                    if (paused)
                    {
                        soundEvent.m_audioSource.Pause();
                    }
                    else
                    {
                        soundEvent.m_audioSource.UnPause();
                    }

                }
            }
        }
    }
}
