/*
 * Holds the money and settings state of a hospital. Budget moves the loan and the balance together
 * in fixed LOAN_STEP amounts. A balance of at least 700000 after borrowing unlocks an achievement,
 * and each repayment triggers an immediate insurance requirements check. HospitalPersistentData
 * groups the budget, configuration and statistics, and its constructor creates each of them except
 * the name.
 */
using GLib;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
	public class Budget
	{
		public const int LOAN_STEP = 20000;
		public const int MAX_LOAN = 500000;

		public int m_loan;
		public int m_currentBalance = 100000;
		public int m_totalMoneySpend;

		public Budget() {}

		/// <summary>
		/// Example: a loan of 480000 rises to 500000 and the balance also rises by 20000; at
		/// 500000, nothing changes and false is returned.
		/// </summary>
		public bool IncreaseLoan()
		{
			if (m_loan < MAX_LOAN)
			{
				m_loan += LOAN_STEP;
				m_currentBalance += LOAN_STEP;
				if (m_currentBalance >= 700000)
				{
					GameDBAchievement banker = Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_BANKER");
					AchievementManager.Instance.UnlockCustomAchievement(banker);
				}
				return true;
			}
			return false;
		}

		public bool DecreaseLoan()
		{
			// The first branch needs the balance strictly above LOAN_STEP; when it fails, the
			// second branch repays a loan of at most one step in full. Example: with loan 20000
			// and balance 20000, the first branch fails and the second brings the balance to 0.
			if (m_loan > 0 &&  m_currentBalance > LOAN_STEP)
			{
				m_loan -= LOAN_STEP;
				m_currentBalance -= LOAN_STEP;
				InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
				return true;
			}
			else if (m_loan > 0 && m_loan <= LOAN_STEP && m_currentBalance >= m_loan)
			{
				m_currentBalance -= m_loan;
				m_loan = 0;
				InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
				return true;
			}
			return false;
		}
	}
		
	public class HospitalConfiguration
	{
		public bool m_freeBuilding = false;
		public bool m_deathEnabled = false;
		public bool m_unlockAll = false;
	}

	public class HospitalPersistentData
	{
		public Budget m_budget;
		public DailyStatistics m_allTimeStatistics;
		public DailyStatistics m_dailyStatistics;
		public List<DailyStatistics> m_statisticsHistory;
		public string m_hospitalName;
		public bool m_openForPatients;
		public int m_successfulEventsInARow;
		public HospitalConfiguration m_hospitalConfiguration;

		/// <summary>
		/// m_hospitalName is not set here and keeps its default of null.
		/// </summary>
		public HospitalPersistentData()
		{
			m_budget = new Budget();
			m_dailyStatistics = new DailyStatistics();
			m_allTimeStatistics = new DailyStatistics();
			m_statisticsHistory = new List<DailyStatistics>();
			m_hospitalConfiguration = new HospitalConfiguration();
		}
	}
}
