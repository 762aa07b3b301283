/*
 * Tracks the sound events currently playing on one bus and decides, from the bus's database
 * playback limit, whether another event may start.
 */
using System;
using System.Collections.Generic;

namespace GLib
{
    public class SoundBus
    {
        public readonly GameDBSoundBus m_gameDBSoundBus;
        readonly List<SoundEvent> m_soundEvents;

        public SoundBus(GameDBSoundBus gameDbSoundBus)
        {
            m_gameDBSoundBus = gameDbSoundBus;
            m_soundEvents = new List<SoundEvent>();
        }

        public void AddEvent(SoundEvent soundEvent)
        {
            m_soundEvents.Add(soundEvent);
        }

        public void RemoveEvent(SoundEvent soundEvent)
        {
            m_soundEvents.Remove(soundEvent);
        }

        public void Reset()
        {
            m_soundEvents.Clear();
        }

        /// <summary>
        /// Below the limit any priority passes. At or above it, the new event must beat the highest
        /// tracked priority: with a limit of 2 and events at 0.3 and 0.7 playing, 0.5 is rejected
        /// and 0.8 is accepted.
        /// </summary>
        public bool CanPlayEvent(float priority)
        {
            if (m_soundEvents.Count < m_gameDBSoundBus.PlaybackLimit)
            {
                return true;
            }

            float maxPriority = 0.0f;
            foreach (var soundEvent in m_soundEvents)
            {
                maxPriority = Math.Max(soundEvent.m_priority, maxPriority);
            }

            return priority > maxPriority;
        }
    }
}
