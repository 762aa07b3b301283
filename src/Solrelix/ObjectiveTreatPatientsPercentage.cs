/*
 * Objective that requires the day's treated-patient percentage to reach m_percentageNeeded after
 * m_daysNeeded days have passed; its progress tracks elapsed days only.
 */
namespace Solrelix
{
	public class ObjectiveTreatPatientsPercentage : GlobalScriptObjective
	{
		public int   m_daysProgress;
		public int   m_daysNeeded;
		public int   m_percentageNeeded;

		public ObjectiveTreatPatientsPercentage()
		{
		}

		public ObjectiveTreatPatientsPercentage(int percentageNeeded, 
												int daysNeeded)
		{
			m_daysNeeded = daysNeeded;
			m_percentageNeeded = percentageNeeded;
		}

		public override bool IsCompleted()
		{
			// Because the day test uses >, with m_daysNeeded 5 the objective can complete on day 6
			// at the earliest.
			return Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage >= m_percentageNeeded && DayTime.Instance.GetDay() > m_daysNeeded;
		}

		public override int GetProgressPercent()
		{
			// Also stores the value in m_daysProgress. On day 4 with 10 days needed this gives 100
			// * 3 / 10 = 30; nothing caps it at 100.
			return m_daysProgress = 100 * (DayTime.Instance.GetDay() - 1) / m_daysNeeded;
		}

		public override string GetText()
		{
			// Fills the localized text with the needed percentage and day count.
			return StringTable.GetInstance().GetLocalizedText("OBJECTIVE_TREATED_PATIENTS_PERCENTAGE", m_percentageNeeded.ToString(), m_daysNeeded.ToString());
		}
	}
}
