/*
 * Runs sound playback as one shared engine that owns a persistent GameObject, one SoundBus per
 * database sound-bus entry, and the list of registered SoundSourceComponent objects. Sources join
 * and leave through AddSoundSource and RemoveSoundSource. Update passes the frame's delta time to
 * each source, and GetSoundBus maps an event definition to its bus by database ID. Reset,
 * SetPaused and ApplySettings apply scene-wide changes to the buses, the non-persistent sources
 * and the per-category volumes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GLib
{
    public class SoundEngine
    {
        public GameObject m_gameObject;
        List<SoundSourceComponent> m_soundSources;

        Dictionary<string, SoundBus> m_soundBuses;

        private static SoundEngine sm_instance = new SoundEngine();

        public static SoundEngine Instance
        {
            get { return sm_instance; }
        }

        private SoundEngine()
        {
            m_soundSources = new List<SoundSourceComponent>();

            m_gameObject = new GameObject("SoundEngine");

            m_soundBuses = new Dictionary<string, SoundBus>();

            // Buses are keyed by the string form of their database ID, the same form GetSoundBus
            // builds from an event's bus reference.
            foreach(var soundBus in Database.Instance.GetEntries<GameDBSoundBus>())
            {
                m_soundBuses[soundBus.DatabaseID.ToString()] = new SoundBus(soundBus);
            }

            // Keeps the engine's GameObject alive across scene loads, since the singleton outlives
            // any single scene.
            UnityEngine.Object.DontDestroyOnLoad(m_gameObject);
        }

        public SoundBus GetSoundBus(GameDBSoundEvent gameDBSoundEvent)
        {
            // The Dictionary indexer throws KeyNotFoundException if the event's bus ID was not
            // among the database entries at construction.
            return m_soundBuses[gameDBSoundEvent.SoundBusRef.Entry.DatabaseID.ToString()];
        }

        public void AddSoundSource(SoundSourceComponent soundSourceComponent)
        {
            m_soundSources.Add(soundSourceComponent);
        }

        public void RemoveSoundSource(SoundSourceComponent soundSourceComponent)
        {
            m_soundSources.Remove(soundSourceComponent);
        }

        public void Update()
        {
            foreach (SoundSourceComponent soundSourceComponent in m_soundSources)
            {
                soundSourceComponent.SoundEngineUpdate(Time.deltaTime);
            }
        }

        public void Reset()
        {
            foreach(var soundBus in m_soundBuses.Values)
            {
                soundBus.Reset();
            }

            // Sources to drop are gathered first, because removing from m_soundSources inside the
            // foreach would throw. Persistent sources are neither stopped nor removed.
            List<SoundSourceComponent> removal = new  List<SoundSourceComponent>();
            foreach (SoundSourceComponent soundSourceComponent in m_soundSources)
            {
                if (!soundSourceComponent.m_persistent)
                {
                    soundSourceComponent.Stop();
                    removal.Add(soundSourceComponent);
                }
            }

            foreach(var soundSource in removal)
            {
                m_soundSources.Remove(soundSource);
            }
        }

        public void SetPaused(bool paused)
        {
            foreach (SoundSourceComponent soundSourceComponent in m_soundSources)
            {
                // Persistent sources keep playing through a pause, just as Reset leaves them
                // untouched.
                if (!soundSourceComponent.m_persistent)
                {
                    soundSourceComponent.SetPaused(paused);
                }
            }
        }

        public void ApplySettings()
        {
            foreach (SoundSourceComponent soundSourceComponent in m_soundSources)
            {
                foreach (SoundEvent soundEvent in soundSourceComponent.m_soundEvents)
                {
                    // Each event takes its volume from the settings value for its category. A
                    // category with no case here keeps its current m_categoryVolume.
                    switch (soundEvent.m_soundEventCategory)
                    {
                        case SoundEventCategory.SFX:
                            soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeSFX.m_value;
                            break;
                        case SoundEventCategory.MUSIC:
                            soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeMusic.m_value;
                            break;
                        case SoundEventCategory.UI:
                            soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeUI.m_value;
                            break;
                        case SoundEventCategory.DIALOGUE:
                            soundEvent.m_categoryVolume = SettingsManager.Instance.m_soundSettings.m_volumeDialogue.m_value;
                            break;
                    }
                }

            }
        }
    }
}
