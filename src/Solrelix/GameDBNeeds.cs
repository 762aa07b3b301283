/*
 * Tracks need levels and builds starting sets of needs. A Need pairs a database need definition
 * with a float level. Reduce and ReduceRandomized lower that level, never below 0, and then
 * compare it with the 80 and 50 thresholds to remove or add satisfaction modifiers on a
 * MoodComponent. NeedsFactory returns fresh lists for patients and employees, looking each need up
 * by database ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Need
    {
        /// <summary>
        /// Both Reduce methods use these thresholds: dropping under 80 removes the need's critical
        /// modifier, and dropping under 50 adds its satisfied modifier.
        /// </summary>
        public const float NEED_LEVEL_CRITICAL = 80f;
        public const float NEED_LEVEL_SATISFIED = 50f;

        public GameDBPointer<GameDBNeed> m_gameDBNeed;
        public float m_currentValue;

        public Need() { }

        public Need(GameDBNeed gameDBNeed, float value)
        {
            m_gameDBNeed = (GameDBPointer<GameDBNeed>)gameDBNeed;
            m_currentValue = value;
        }

        /// <summary>
        /// Example: a level of 85 reduced by 40 becomes 45, which is below both thresholds, so the
        /// critical modifier is removed and the satisfied one is added. A level of 30 reduced by
        /// 100 clamps to 0.
        /// </summary>
        public void Reduce(float value, MoodComponent moodComponent)
        {
            m_currentValue -= value;
            m_currentValue = System.Math.Max(0, m_currentValue);

            // These checks run on every call while the level is below the threshold, not only when
            // it first crosses it. The modifier is passed by its DatabaseID as a string.
            if (m_currentValue < Need.NEED_LEVEL_CRITICAL && m_gameDBNeed.Entry.SatisfactionModifierCritical != null)
            {
                moodComponent.RemoveSatisfactionModifier(m_gameDBNeed.Entry.SatisfactionModifierCritical.Entry.DatabaseID.ToString());
            }

            if (m_currentValue < Need.NEED_LEVEL_SATISFIED && m_gameDBNeed.Entry.SatisfactionModifierSatisfied != null)
            {
                moodComponent.AddSatisfactionModifier(m_gameDBNeed.Entry.SatisfactionModifierSatisfied.Entry.DatabaseID.ToString());
            }
        }

        public void ReduceRandomized(float value, MoodComponent moodComponent)
        {
            // The float overload of Random.Range includes both ends, so a value of 10 subtracts
            // somewhere from 5 to 10.
            m_currentValue -= UnityEngine.Random.Range(value/2, value);
            m_currentValue = System.Math.Max(0, m_currentValue);

            if (m_currentValue < Need.NEED_LEVEL_CRITICAL && m_gameDBNeed.Entry.SatisfactionModifierCritical != null)
            {
                moodComponent.RemoveSatisfactionModifier(m_gameDBNeed.Entry.SatisfactionModifierCritical.Entry.DatabaseID.ToString());
            }

            if (m_currentValue < Need.NEED_LEVEL_SATISFIED && m_gameDBNeed.Entry.SatisfactionModifierSatisfied != null)
            {
                moodComponent.AddSatisfactionModifier(m_gameDBNeed.Entry.SatisfactionModifierSatisfied.Entry.DatabaseID.ToString());
            }
        }

        /// <summary>
        /// Reset sets the level directly and does not touch any mood modifiers.
        /// </summary>
        public void Reset()
        {
            m_currentValue = 0f;
        }
    }

    public class NeedsFactory
    {
        public NeedsFactory() {}

        public static List<Need> CreatePatientNeeds()
        {
            List<Need> foundNeeds = new List<Need>();

            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT"), 0f));
            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER"), 0f));
            // The int overload gives 5..24, which is converted to float for the starting level.
            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_BOREDOM"), UnityEngine.Random.Range(5,25)));
            // Discomfort and satisfaction start at 50, the same as NEED_LEVEL_SATISFIED.
            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_DISCOMFORT"), 50));
            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION"), 50));

            return foundNeeds;
        }

        /// <summary>
        /// Employees get four needs: rest replaces the patient's boredom and discomfort, and hunger
        /// uses the staff entry.
        /// </summary>
        public static List<Need> CreateEmployeeNeeds()
        {
            List<Need> foundNeeds = new List<Need>();

            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_STAFF"), 0f));
            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER"), 0f));
            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_REST"), 0f));
            foundNeeds.Add(new Need(Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION"), 50));

            return foundNeeds;
        }
    }
}
