/*
 * Holds one candidate condition with its raw score from GetPossibleDiagnoses and its weighted
 * share; the empty constructor serves XmlSerializer.
 */
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class PossibleDiagnosis
    {
        public GameDBPointer<GameDBMedicalCondition> m_diagnosis;
        public float m_probability;
        public float m_probabilityWeighted;

        public PossibleDiagnosis()
        {
        }

        public PossibleDiagnosis(GameDBMedicalCondition diagnosis, float probability)
        {
            m_diagnosis = diagnosis;
            m_probability = probability;
        }
    }
}
