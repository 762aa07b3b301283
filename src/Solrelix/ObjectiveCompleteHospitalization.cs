/*
 * Objective that is complete when the hospital's hospitalization check for
 * m_fucntionalHospitalization equals m_neededHospitalization minus m_fucntionalHospitalization.
 * Progress is the check's result as a share of that gap. The text comes from a fixed string-table
 * key.
 */
namespace Solrelix
{
	public class ObjectiveCompleteHospitalization : GlobalScriptObjective
	{
		public int m_fucntionalHospitalization;
		public int m_neededHospitalization;
		public int m_hospitalizationPercentage;

		public ObjectiveCompleteHospitalization()
		{
		}

		public ObjectiveCompleteHospitalization(int	functionalHospitalization,
												int neededHospitalization)
		{
			m_fucntionalHospitalization = functionalHospitalization;
			m_neededHospitalization = neededHospitalization;
		}

		public override bool IsCompleted()
		{
			return   Hospital.Instance.CheckDepartmentHospitalization(m_fucntionalHospitalization) == m_neededHospitalization - m_fucntionalHospitalization;
		}

		public override int GetProgressPercent()
		{
			// Integer percent, rounded down. With functional 2, needed 5 and a check result of 1,
			// this is 100 * 1 / 3 = 33. The result is also stored in m_hospitalizationPercentage.
			m_hospitalizationPercentage = 100 * Hospital.Instance.CheckDepartmentHospitalization(m_fucntionalHospitalization) / (m_neededHospitalization - m_fucntionalHospitalization);
 			// Negative results show as 0.
 			if ( m_hospitalizationPercentage < 0)
			{
				return 0;
			}
			return m_hospitalizationPercentage;
		}

		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_COMPLETE_HOSPITALIZATION");
		}
	}
}
