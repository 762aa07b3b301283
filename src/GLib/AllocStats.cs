/*
 * Keeps one lazily created instance holding a dictionary of counts keyed by Type; GetInstance
 * hands out that instance and Clear empties its dictionary.
 */
using System;
using System.Collections.Generic;

namespace GLib
{
    public class AllocStats
    {
        private static AllocStats sm_instance;

        private AllocStats()
        {
            m_frameAllocCount = new Dictionary<Type, int>();
        }

        /// <summary>
        /// The first call creates the instance; every later call returns that same object.
        /// </summary>
        public static AllocStats GetInstance()
        {
            if (sm_instance == null)
            {
                sm_instance = new AllocStats();
            }
            return sm_instance;
        }

        public void Clear()
        {
            m_frameAllocCount.Clear();
        }

        private const bool ENABLED = false;

        readonly Dictionary<Type, int> m_frameAllocCount;

        public void TrackAlloc (Type type)
        {
           
        }

        public void Print()
        {
        }
    }
}
