/*
 * Holds one day's counters for patients, income, expenses and wages, and Calculate derives profit,
 * treated percentage and reputation from them. The same type serves a single department and the
 * whole hospital: with a department Calculate computes reputation, and without one it computes
 * overall profit. MergeFrom sums days into a total and recomputes through Calculate, and the
 * string methods format the values for display.
 */
using System;
using System.Linq;
using System.Text;
using UnityEngine;
using Solrelix;

namespace Solrelix
{
	public class DailyStatistics
	{
		public DailyStatistics()
		{
		}

		public DailyStatistics(int day)
		{
			m_day = day;
		}

		/// <summary>
		/// Running profit is clinic, hospitalization and food income minus both wage totals;
		/// incomes of 500, 200 and 50 with wages of 300 and 100 give 350.
		/// </summary>
		public void Calculate(GameDBDepartment departmentType, DailyStatistics previousStatistics)
		{
			m_runningProfit = m_incomeClinic + m_incomeHospitalization + m_incomeFood - m_wagesClinic - m_wagesHospitalization;
			// Hospital-wide profit is worked out only when there is no department. Food income is
			// already part of the running profit.
			if(departmentType == null)
			{
				m_profit = m_runningProfit - m_expensesBuilding - m_expensesAmbulance + m_incomeEvents - m_expensesEvents + m_incomeObjectives - m_expensesInterest - m_expensesPenalties;
			}
			// Integer division truncates, so 7 treated and 2 untreated give 700 / 9 = 77. With no
			// patients the percentage keeps the value it had.
			if(m_treatedPatients + m_untreatedPatients > 0)
			{
				m_treatedPercentage = (m_treatedPatients + m_untreatedPatients == 0) ? 0 : m_treatedPatients * 100 / (m_treatedPatients + m_untreatedPatients);
			}

			// Reputation restarts at 0.5 on each call, and each of the four modifiers, from -2 to
			// +2, adds modifier × 0.1 × the department's weight for it. A patients modifier of 2
			// with weight 1 and the others at 0 gives 0.7, and the total is clamped to 0 to 1.
			if(departmentType != null)
			{
				m_reputation = 0.5f;
				// This assumes balanced at .5, bleh.
				if(m_treatedPatients + m_untreatedPatients> 0)
				{
					// The bands are ten points wide: below 60 gives -2, 60 to 69 gives -1, 70 to
					// 79 gives 0, 80 to 89 gives +1, and 90 or more gives +2.
					if(m_treatedPercentage < 60)
					{
						m_reputationModifierTreatedRate = -2;
					}
					else if(m_treatedPercentage < 70)
					{
						m_reputationModifierTreatedRate = -1;
					}
					else if(m_treatedPercentage < 80)
					{
						m_reputationModifierTreatedRate = 0;
					}
					else if(m_treatedPercentage < 90)
					{
						m_reputationModifierTreatedRate = 1;
					}
					else
					{
						m_reputationModifierTreatedRate = 2;
					}
				}
				else
				{
					m_reputationModifierTreatedRate = 0;	
				}


				// A NaN satisfaction gives a neutral 0. Otherwise bands of 0.2 run from -2 below
				// 0.2 to +2 at 0.8 or more, and staff satisfaction uses the same bands.
				if(Single.IsNaN(m_averageSatisfactionPatients))
				{
					m_reputationModifierPatients = 0;
				}
				else if(m_averageSatisfactionPatients < 0.2f)
				{
					m_reputationModifierPatients = -2;
				}
				else if(m_averageSatisfactionPatients < 0.4f)
				{
					m_reputationModifierPatients = -1;
				}
				else if(m_averageSatisfactionPatients < 0.6f)
				{
					m_reputationModifierPatients = 0;
				}
				else if(m_averageSatisfactionPatients < 0.8f)
				{
					m_reputationModifierPatients = 1;
				}
				else
				{
					m_reputationModifierPatients = 2;
				}

				if(Single.IsNaN(m_averageSatisfactionStaff))
				{
					m_reputationModifierStaff = 0;
				}
				else if(m_averageSatisfactionStaff < 0.2f)
				{
					m_reputationModifierStaff = -2;
				}
				else if(m_averageSatisfactionStaff < 0.4f)
				{
					m_reputationModifierStaff = -1;
				}
				else if(m_averageSatisfactionStaff < 0.6f)
				{
					m_reputationModifierStaff = 0;
				}
				else if(m_averageSatisfactionStaff < 0.8f)
				{
					m_reputationModifierStaff = 1;
				}
				else
				{
					m_reputationModifierStaff = 2;
				}

				// The death modifier needs the previous day: no deaths on both days gives +2, none
				// today gives +1, one death gives -1, and more gives -2. Without a previous day it
				// is 0 whatever the deaths.
				if(previousStatistics != null)
				{
					if(m_deadPatients == 0 && previousStatistics.m_deadPatients == 0)
					{
						m_reputationModifierDead = 2;
					}
					else if(m_deadPatients == 0)
					{
						m_reputationModifierDead = 1;
					}
					else if(m_deadPatients == 1)
					{
						m_reputationModifierDead = -1;
					}
					else
					{
						m_reputationModifierDead = -2;
					}
				}
				else
				{
					m_reputationModifierDead = 0;
				}

				m_reputation += m_reputationModifierPatients * 0.1f * departmentType.PrestigeModifierPatients;
				m_reputation += m_reputationModifierStaff * 0.1f * departmentType.PrestigeModifierStaff;
				m_reputation += m_reputationModifierTreatedRate * 0.1f * departmentType.PrestigeModifierTreated;
				m_reputation += m_reputationModifierDead * 0.1f * departmentType.PrestigeModifierDead;

				m_reputation = Mathf.Clamp(m_reputation, 0.0f, 1.0f);
			}
		}

		public override string ToString()
		{
			return "Treated " + m_treatedPatients + " (" + m_treatedPercentage + "%)"+ ", untreated " + m_untreatedPatients + ", wrongly diagnosed " + m_incorrectlyDiagnosedPatients +
					"\nIncome clinic " + m_incomeClinic + "\n" +
					"Income hospitalization " + m_incomeHospitalization + ", income food " + m_incomeFood +  ", wages clinic " + m_wagesClinic + ", wages hospitalization " + m_wagesHospitalization +
					", profit " + (m_profit) + "\n" +
					", prestige " + m_reputation + "\n";
		}

		/// <summary>
		/// Lists the patient counts with localized labels and leaves out all money values.
		/// </summary>
		public string ToStringNoBudget()
		{
			StringBuilder builder = new StringBuilder();

			builder.Append(StringTable.GetInstance().GetLocalizedText("TREATED"));
			builder.Append(": ");
			builder.Append(m_treatedPatients);
			builder.Append(" (");
			builder.Append(m_treatedPercentage);
			builder.Append("%)\n");

			builder.Append(StringTable.GetInstance().GetLocalizedText("UNTREATED"));
			builder.Append(": ");
			builder.Append(m_untreatedPatients);
			builder.Append("\n");

			builder.Append(StringTable.GetInstance().GetLocalizedText("WRONGLY_DIAGNOSED"));
			builder.Append(": ");
			builder.Append(m_incorrectlyDiagnosedPatients);
			builder.Append("\n");

			builder.Append(StringTable.GetInstance().GetLocalizedText("DEAD_PATIENTS"));
			builder.Append(": ");
			builder.Append(m_deadPatients);
			builder.Append("\n");

			return builder.ToString();
		}

		/// <summary>
		/// Only profit and treated over total patients are filled in; the other segments are fixed
		/// text.
		/// </summary>
		public string ToStringShort()
		{
			return "[T] | week | $ " + m_profit + " | " + m_treatedPatients + "/" + (m_treatedPatients + m_untreatedPatients) + " | ***** | [!]";
		}

		/// <summary>
		/// Adds another day's totals into this one and recomputes profit with no department.
		/// Treated percentage is summed as well, so after merging it is a sum of percentages, not a
		/// rate. Satisfaction fields are not merged.
		/// </summary>
		public void MergeFrom(DailyStatistics dailyStatistics)
		{
			m_treatedPatients += dailyStatistics.m_treatedPatients;
			m_treatedAmbulancePatients += dailyStatistics.m_treatedAmbulancePatients;
			m_untreatedPatients += dailyStatistics.m_untreatedPatients;
			m_treatedPercentage += dailyStatistics.m_treatedPercentage;
			m_incorrectlyDiagnosedPatients += dailyStatistics.m_incorrectlyDiagnosedPatients;
			m_deadPatients += dailyStatistics.m_deadPatients;

			m_incomeClinic += dailyStatistics.m_incomeClinic;
			m_incomeHospitalization += dailyStatistics.m_incomeHospitalization;
			m_incomeFood += dailyStatistics.m_incomeFood;
			m_incomeEvents += dailyStatistics.m_incomeEvents;
			m_incomeObjectives += dailyStatistics.m_incomeObjectives;

			m_expensesBuilding += dailyStatistics.m_expensesBuilding;
			m_expensesAmbulance += dailyStatistics.m_expensesAmbulance;
			m_expensesInterest += dailyStatistics.m_expensesInterest;
			m_expensesPenalties += dailyStatistics.m_expensesPenalties;
			m_expensesEvents += dailyStatistics.m_expensesEvents;

			m_wagesClinic += dailyStatistics.m_wagesClinic;
			m_wagesHospitalization += dailyStatistics.m_wagesHospitalization;

			m_successfullEvents += dailyStatistics.m_successfullEvents;
			m_failedEvents += dailyStatistics.m_failedEvents;

			// With no department, only the profit figures are recomputed, so reputation and its
			// modifiers keep their earlier values.
			Calculate(null, null);
		}

		/// <summary>
		/// Turns a modifier from -2 to +2 into symbols; 0 and any value outside that range give an
		/// empty string.
		/// </summary>
		public static string ValueToPluses(int value)
		{
			switch(value)
			{
			case 2:
				return "+ +";
			case 1:
				return "+";
			case -1:
				return "-";
			case -2:
				return "- -";
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Day number given by the constructor; the parameterless constructor leaves it at 0.
		/// </summary>
		public int m_day;

		public int m_incomeClinic;
		public int m_incomeHospitalization;
		public int m_incomeFood;
		public int m_incomeEvents;
		public int m_incomeObjectives;
		
		public int m_expensesBuilding;
		public int m_expensesAmbulance;
		public int m_expensesInterest;
		public int m_expensesPenalties;
		public int m_expensesEvents;

		public int m_wagesClinic;
		public int m_wagesHospitalization;

		public int m_runningProfit;
		public int m_profit;

		public int m_treatedPatients;
		public int m_treatedAmbulancePatients;
		public int m_untreatedPatients;
		public int m_treatedPercentage;
		public int m_incorrectlyDiagnosedPatients;
		public int m_deadPatients;

		public float m_averageSatisfactionPatients;
		public float m_averageSatisfactionStaff;
		public int m_reputationModifierPatients;
		public int m_reputationModifierStaff;
		public int m_reputationModifierTreatedRate;
		public int m_reputationModifierDead;
		public int m_reputationModifierEvents;
		public int m_reputationModifierBudget;
		public int m_successfullEvents;
		public int m_failedEvents;
		public float m_reputation;
	}
}
