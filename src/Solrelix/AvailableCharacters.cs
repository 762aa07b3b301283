/*
 * Holds four pools of hireable characters, one per staff role, which outside code fills through
 * the public fields. The pools shrink in two ways. A hired character is taken out of every pool
 * that contains it. Each day start also drops one random entry from every non-empty pool. All four
 * lists start empty.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solrelix
{
    public class AvailableCharacters
    {
        public List<GLib.Entity> m_availableDoctors;
        public List<GLib.Entity> m_availableNurses;
        public List<GLib.Entity> m_availableJanitors;
        public List<GLib.Entity> m_availableLabSpecialists;

        public AvailableCharacters()
        {
            m_availableDoctors = new List<GLib.Entity>();
            m_availableNurses = new List<GLib.Entity>();
            m_availableJanitors = new List<GLib.Entity>();
            m_availableLabSpecialists = new List<GLib.Entity>();
        }

        /// <summary>
        /// Each non-empty pool loses exactly one character per call; the Count check avoids calling
        /// RemoveAt on an empty list. Unity's integer Random.Range excludes its upper bound, so
        /// with 3 doctors the index is 0, 1 or 2.
        /// </summary>
        public void OnDayStart()
        {
            if (m_availableDoctors.Count > 0)
            {
                m_availableDoctors.RemoveAt(Random.Range(0, m_availableDoctors.Count));
            }

            if (m_availableNurses.Count > 0)
            {
                m_availableNurses.RemoveAt(Random.Range(0, m_availableNurses.Count));
            }

            if (m_availableJanitors.Count > 0)
            {
                m_availableJanitors.RemoveAt(Random.Range(0, m_availableJanitors.Count));
            }

            if (m_availableLabSpecialists.Count > 0)
            {
                m_availableLabSpecialists.RemoveAt(Random.Range(0, m_availableLabSpecialists.Count));
            }
        }

        /// <summary>
        /// Every pool is checked instead of stopping at the first match, so a character listed in
        /// several pools leaves all of them. A character that is in no pool leaves everything
        /// unchanged.
        /// </summary>
        public void RemoveCharacter(GLib.Entity m_hiredCharacter)
        {
            if (m_availableDoctors.Contains(m_hiredCharacter))
            {
                m_availableDoctors.Remove(m_hiredCharacter);
            }

            if (m_availableNurses.Contains(m_hiredCharacter))
            {
                m_availableNurses.Remove(m_hiredCharacter);
            }

            if (m_availableJanitors.Contains(m_hiredCharacter))
            {
                m_availableJanitors.Remove(m_hiredCharacter);
            }

            if (m_availableLabSpecialists.Contains(m_hiredCharacter))
            {
                m_availableLabSpecialists.Remove(m_hiredCharacter);
            }
        }
    }
}
