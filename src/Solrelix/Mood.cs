/*
 * Stores a character's mood state: the list of needs, plus sets of satisfaction modifiers and
 * discomfort sources from symptoms, examinations and treatments, all held as database pointers.
 * ToString lists each need's ID and level as text.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Mood
    {
        public List<Need> m_needs;
        public HashSet<GameDBPointer<GameDBSatisfactionModifier>> m_satisfactionModifiers;
        public FakeMap<GameDBPointer<GameDBSymptom>, bool> m_discomfortModifiersSymptoms;
        public HashSet<GameDBPointer<GameDBExamination>> m_discomfortModifiersExaminations;
        public HashSet<GameDBPointer<GameDBTreatment>> m_discomfortModifiersTreatments;

        /// <summary>
        /// Creates the modifier collections but not m_needs, which must be assigned before ToString
        /// is called.
        /// </summary>
        public Mood()
        {
            m_satisfactionModifiers = new HashSet<GameDBPointer<GameDBSatisfactionModifier>>();
            m_discomfortModifiersSymptoms = new FakeMap<GameDBPointer<GameDBSymptom>, bool>();
            m_discomfortModifiersExaminations = new HashSet<GameDBPointer<GameDBExamination>>();
            m_discomfortModifiersTreatments = new HashSet<GameDBPointer<GameDBTreatment>>();
        }

        public override string ToString()
        {
            string ret = "Mood \n";

            foreach (Need need in m_needs)
            {
                // The int cast truncates, so a level of 49.9 prints as 49.
                ret += need.m_gameDBNeed.Entry.DatabaseID + ": " + (int)need.m_currentValue + "\n";
            }

            return ret;
        }
    }
}
