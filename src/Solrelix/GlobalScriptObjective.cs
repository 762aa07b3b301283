/*
 * Defines the goals that global scripts track: each objective reports whether it is done, a 0–100
 * style progress value and localized text. Patient objectives resolve their entity through a
 * pointer on every check, room and staff objectives query the map and departments, and the
 * prestige and income objectives ask the hospital for streaks of days. Every objective has a
 * parameterless constructor and public fields, alongside the constructors the scripts call.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix
{

	public abstract class GlobalScriptObjective
	{
		public abstract bool IsCompleted();
		public abstract int GetProgressPercent();
		public abstract string GetText();
	}

	/// <summary>
	/// Done once the single tracked patient has been correctly treated; progress jumps straight
	/// from 0 to 100.
	/// </summary>
	public class ObjectiveCurePatient : GlobalScriptObjective
	{
		public EntityIDPointer<Entity> m_patient;

		public ObjectiveCurePatient()
		{
		}
		
		public ObjectiveCurePatient(Entity patient)
		{
			m_patient = patient;
		}
		
		public override bool IsCompleted()
		{
			return m_patient.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated();
		}
		
		public override int GetProgressPercent()
		{
			return IsCompleted() ? 100 : 0;
		}
		
		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_CURE_PATIENT" ) + " " + m_patient.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}
	}
	
	/// <summary>
	/// Tracks a shared list of patients and counts the group as done only when every one of them
	/// has been correctly treated.
	/// </summary>
	public class ObjectiveCurePatients : GlobalScriptObjective
	{
		public List<EntityIDPointer<Entity>> m_patients;

		public ObjectiveCurePatients()
		{
		}
		
		public ObjectiveCurePatients(List<EntityIDPointer<Entity>> patients)
		{
			m_patients = patients;
		}
		
		/// <summary>
		/// An empty list gives true here, while GetProgressPercent reports 0 for the same list.
		/// </summary>
		public override bool IsCompleted()
		{
			foreach ( EntityIDPointer<Entity> patient in m_patients )
			{
				if ( ! patient.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated() )
				{
					return false;
				}
			}

			return true;
		}

		public override int GetProgressPercent()
		{
			if ( m_patients.Count == 0 )
			{
				return 0;
			}

			int treatedPatients = 0;
			foreach ( EntityIDPointer<Entity> patient in m_patients )
			{
				if (patient.GetEntity().GetComponent<BehaviorPatient>().HasBeenCorrectlyTreated() )
				{
					treatedPatients++;
				}
			}

			// Multiplying before dividing keeps integer precision; for example, 2 of 3 treated
			// gives 200 / 3 = 66.
			return (100 * treatedPatients/m_patients.Count);
		}
		
		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_CURE_PATIENTS" );
		}
	}

	public class ObjectiveStabilizePatient : GlobalScriptObjective
	{
		public EntityIDPointer<Entity> m_patient;

		public ObjectiveStabilizePatient()
		{
		}
		
		public ObjectiveStabilizePatient(Entity patient)
		{
			m_patient = patient;
		}
		
		public override bool IsCompleted()
		{
			MedicalCondition condition = m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
			// This relies on the enum order: any worst hazard ranked below High counts as
			// stabilised.
			return condition.GetWorstCurrentHazard() < SymptomHazard.High;
		}
		
		public override int GetProgressPercent()
		{
			return IsCompleted() ? 100 : 0;
		}
		
		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_STABILIZE_PATIENT" ) + " " + m_patient.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		}
	}
	
	/// <summary>
	/// Reports only its m_finished flag, which nothing in this class sets; it does not check the
	/// map itself.
	/// </summary>
	public class ObjectivePlaceRoom : GlobalScriptObjective
	{
		public GameDBPointer<GameDBRoomType> m_roomType;
		public bool m_finished;

		public ObjectivePlaceRoom()
		{
		}
		
		public ObjectivePlaceRoom(GameDBRoomType roomType)
		{
			m_roomType = roomType;
		}
		
		public override bool IsCompleted()
		{
			return m_finished;
		}
		
		public override int GetProgressPercent()
		{
			return IsCompleted() ? 100 : 0;
		}
		
		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_PLACE_ROOM" ) + " " + StringTable.GetInstance().GetLocalizedText( m_roomType.Entry );
		}
	}
	
	public class ObjectiveEquipRoom : GlobalScriptObjective
	{
		public GameDBPointer<GameDBRoomType> m_roomType;

		public ObjectiveEquipRoom()
		{
		}
		
		public ObjectiveEquipRoom(GameDBRoomType roomType)
		{
			m_roomType = roomType;
		}
		
		/// <summary>
		/// Complete while a valid room of the type exists in the active department, so it can
		/// become incomplete again if that room stops being valid.
		/// </summary>
		public override bool IsCompleted()
		{
			return MapScriptInterface.Instance.FindValidRoomWithType( m_roomType.Entry, MapScriptInterface.Instance.GetActiveDepartment() ) != null;
		}
		
		public override int GetProgressPercent()
		{
			return IsCompleted() ? 100 : 0;
		}
		
		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_EQUIP_ROOM" ) + " " + StringTable.GetInstance().GetLocalizedText( m_roomType.Entry );
		}
	}
	
	public class ObjectiveHireEmployee : GlobalScriptObjective
	{
		public LopitalTypes m_employeeType;
		
		public ObjectiveHireEmployee()
		{
		}
		
		public ObjectiveHireEmployee(LopitalTypes employeeType)
		{
			m_employeeType = employeeType;
		}
		
		/// <summary>
		/// A doctor type is checked against the emergency department's doctors; any other type is
		/// checked against the radiology department's lab specialists.
		/// </summary>
		public override bool IsCompleted()
		{
			if ( m_employeeType == LopitalTypes.CharacterDoctor )
			{
				Department emergency = MapScriptInterface.Instance.GetDepartmentOfType( Database.Instance.GetEntry<GameDBDepartment>( "DPT_EMERGENCY" ) );
				return emergency.m_departmentPersistentData.m_doctors.Count > 0;
			}
			Department radiology = MapScriptInterface.Instance.GetDepartmentOfType( Database.Instance.GetEntry<GameDBDepartment>( "DPT_RADIOLOGY" ) );
			return radiology.m_departmentPersistentData.m_labSpecialists.Count > 0;
		}
		
		public override int GetProgressPercent()
		{
			return IsCompleted() ? 100 : 0;
		}
		
		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_HIRE_EMPLOYEE" );
		}
	}

	public class ObjectiveMantainPrestige : GlobalScriptObjective
	{
		public float m_stars;
		public int m_days;
		public bool m_completed;

		public ObjectiveMantainPrestige()
		{
		}

		public ObjectiveMantainPrestige(float stars, int days)
		{
			m_stars = stars;
			m_days = days;
		}

		/// <summary>
		/// Once the streak reaches m_days, m_completed latches true, so a later drop in prestige
		/// does not undo completion.
		/// </summary>
		public override bool IsCompleted()
		{
			if (Hospital.Instance.GetPrestigeDaysInARow(m_stars) >= m_days )
			{
				m_completed = true;
			}
			return m_completed;
		}

		public override int GetProgressPercent()
		{
			// The progress value is not capped; a 7-day streak against a 5-day goal gives 700 / 5
			// = 140.
			return 100 * Hospital.Instance.GetPrestigeDaysInARow(m_stars) / m_days;
		}

		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_MAINTAIN_PRESTIGE", m_stars.ToString(), m_days.ToString() );
		}
	}
	
	public class ObjectiveMantainHighIncome : GlobalScriptObjective
	{
		public int m_money;
		public int m_days;
		public bool m_completed;
		
		public ObjectiveMantainHighIncome()
		{
		}
		
		public ObjectiveMantainHighIncome(int money, int days)
		{
			m_money = money;
			m_days = days;
		}
		
		/// <summary>
		/// Works like the prestige objective: meeting the income streak once latches m_completed
		/// permanently.
		/// </summary>
		public override bool IsCompleted()
		{
			if (Hospital.Instance.GetIcomeDaysInARow(m_money) >= m_days )
			{
				m_completed = true;
			}
			return m_completed;
		}
		
		public override int GetProgressPercent()
		{
			// Progress uses the current income streak, so it can fall back to 0 even after
			// m_completed has latched.
			return 100 * Hospital.Instance.GetIcomeDaysInARow(m_money) / m_days;
		}
		
		public override string GetText()
		{
			return StringTable.GetInstance().GetLocalizedText( "OBJECTIVE_MAINTAIN_HIGH_INCOME", m_money.ToString(), m_days.ToString() );
		}
	}
}
