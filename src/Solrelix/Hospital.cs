/*
 * Holds the hospital-wide game state: floors, a default department kept apart from the other
 * departments, every character, and a persistent record of budget and statistics. One static
 * instance is built, and Reset gives it empty lists; CreateNew or LoadEntities then fills the
 * departments. Each frame Update runs departments, characters, floors and then post-movement, in
 * that order, and asks the insurance manager to spawn patients when department acceptance changes.
 * Pay and Spend move the balance and the day's statistics, SwitchToNewStatistics archives a day,
 * and the streak and prestige queries read that history backwards. DismissCharacter unlinks a
 * character from departments, room queues, grids and staff references before validating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;
using GLib;
using Solrelix;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Solrelix
{
	public class Hospital : Entity
	{
		// Foundation-layer codes; the flood fills take GRASS (1) as seed and FOUNDATIONS (2) as unreached.
		public const byte FLOOR_CONSTRUCTION = FoundationsLayer.OUTDOORS, FLOOR_GRASS = FoundationsLayer.EDGE, FLOOR_FOUNDATIONS = FoundationsLayer.FOUNDATIONS, FLOOR_BLACK_SQUARE = FoundationsLayer.LOCKED;

		/// <summary>
		/// Budget, daily, historical and all-time statistics, configuration and the
		/// opened-for-patients flag; GetPersistentData hands out this object and SetPersistentData
		/// replaces it.
		/// </summary>
		public HospitalPersistentData m_state;

		/// <summary>
		/// Index 0 is treated as the ground floor and the last entry as the roof; floors are only
		/// appended by AddFloor.
		/// </summary>
		public List<Floor> m_floors;
		/// <summary>
		/// Kept outside m_departments, so every loop over m_departments (counts, wages, statistics,
		/// Update) leaves it out.
		/// </summary>
		public Department m_defaultDepartment;
		public List<Department> m_departments;
		/// <summary>
		/// Stays unset until CreateNew, CreateDepartment or LoadEntities assigns it.
		/// </summary>
		public EntityIDPointer<Department> m_activeDepartment;
		public List<Entity> m_characters;
		public bool hadAnyActiveCharactersThisFrame;
		/// <summary>
		/// Index into m_floors used by GetCurrentFloor; Reset puts it back to 0.
		/// </summary>
		public int m_currentFloorIndex;

		/// <summary>
		/// Private, so the only instance is sm_instance; calling Reset here gives the lists a value
		/// before any method runs.
		/// </summary>
		private Hospital()
		{
			Reset();
		}

		public static Hospital Instance
		{
			get { return sm_instance; }
		}

		private static readonly Hospital sm_instance = new Hospital();

		public Floor GetCurrentFloor()
		{
			if(m_floors.Count == 0)
				return null;
			return m_floors[m_currentFloorIndex];
		}


		public Floor GetRoof()
		{
			if(m_floors.Count == 0)
				return null;
			return m_floors[m_floors.Count-1];
		}

		/// <summary>
		/// Returns the floor just below the roof. With three floors that is index 1, and with fewer
		/// than two floors it returns null.
		/// </summary>
		public Floor GetTopFloor()
		{
			if(m_floors.Count == 0 || m_floors.Count == 1)
				return null;
			return m_floors[m_floors.Count-2];
		}


		public Floor GetGroundFloor()
		{
			if(m_floors.Count == 0)
				return null;
			return m_floors[0];
		}

		public void Destroy()
		{
			// Calls Destroy on every character entity; floors, departments and the list itself are
			// left untouched.
			foreach (Entity character in m_characters)
			{
				character.Destroy();
			}
		}

		/// <summary>
		/// Replaces state and lists with fresh empty ones. The department fields are not cleared
		/// here, so CreateNew or LoadEntities must set them again.
		/// </summary>
		public void Reset()
		{
			m_state = new HospitalPersistentData();
			m_floors = new List<Floor>();
			m_departments = new List<Department>();
			m_characters = new List<Entity>();
			m_currentFloorIndex = 0;
		}

		public void AddFloor(Floor floor)
		{
			m_floors.Add(floor);
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Loaded data may lack a configuration. A default one is filled in so that Pay and Spend
		/// can read m_freeBuilding without a null check.
		/// </summary>
		public void SetPersistentData(HospitalPersistentData persistentData)
		{
			m_state = persistentData;
			if(persistentData.m_hospitalConfiguration == null)
				m_state.m_hospitalConfiguration = new HospitalConfiguration();
		}


		/// <summary>
		/// Builds one Department per database entry in database order. The DPT_DEFAULT entry goes
		/// to m_defaultDepartment and the rest to m_departments. At least one non-default entry is
		/// needed, because the first of them becomes active.
		/// </summary>
		public void CreateNew()
		{
			foreach (GameDBDepartment entry in Database.Instance.GetEntries<GameDBDepartment>())
			{
				if (entry == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
				{
					m_defaultDepartment = new Department(entry);
				}
				else
				{
					Department d = new Department(entry);
					m_departments.Add(d);
				}
			}

			m_activeDepartment = m_departments[0];
		} 
		
		/// <summary>
		/// New departments go to the end of the list, so the last index is the one just created.
		/// </summary>
		public void CreateDepartment(GameDBDepartment departmentType)
		{
			m_departments.Add(new Department(departmentType));
			// switch to the newly created department
			m_activeDepartment = m_departments[m_departments.Count -1];
		}
		
		public bool IsDepartmentSelected(int index)
		{
			// The index must lie within m_departments, or the indexer throws.
			return m_activeDepartment == m_departments[index];
		}
		
		/// <summary>
		/// Marks every room on m_floors[0] dirty, so at least one floor must exist before a
		/// department is selected.
		/// </summary>
		public void SelectDepartment(Department department)
		{
			m_activeDepartment = department;
			foreach (Room room in m_floors[0].m_rooms)
			{
				room.SetDirty(true);
			}
		}
		
		public void SelectDepartment(int index)
		{
			SelectDepartment(m_departments[index]);
		}
		
		/// <summary>
		/// Refuses to delete the default department or the last remaining one. Otherwise the
		/// department's contents go to MoveTo with the default department, and the last department
		/// in the list becomes active. For example, with [A, B, C] and B active, the result is [A,
		/// C] with C active.
		/// </summary>
		public void DeleteActiveDepartment()
		{
			if (m_activeDepartment != m_defaultDepartment && m_departments.Count > 1)
			{
				m_activeDepartment.GetEntity().MoveTo(m_defaultDepartment);
				m_departments.Remove(m_activeDepartment.GetEntity());
				m_activeDepartment = m_departments[m_departments.Count - 1];
			}
		}
		
		/// <summary>
		/// Unlike DeleteActiveDepartment, this guards the first entry of m_departments rather than
		/// the default department. It always makes the last remaining department active, whether or
		/// not the deleted one was active.
		/// </summary>
		public void DeleteDepartment(Department department)
		{
			if (m_departments.Count > 1 && department != m_departments[0])
			{
				department.MoveTo(m_defaultDepartment);
				m_departments.Remove(department);
				m_activeDepartment = m_departments[m_departments.Count - 1];
			}
		}
	
		/// <summary>
		/// Matches on the department type stored in persistent data, so two departments of the same
		/// type both count.
		/// </summary>
		public bool HasDepartment(GameDBDepartment gameDBDepartment)
		{
			foreach (Department department in m_departments)
			{
				if (department.m_departmentPersistentData.m_departmentType == gameDBDepartment)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// When building is free, building refunds are dropped entirely, matching Spend, which
		/// ignores building costs in that mode.
		/// </summary>
		public void Pay(int amount, PaymentCategory category)
		{
			if(category == PaymentCategory.BUILDING_REFUNDS && m_state.m_hospitalConfiguration.m_freeBuilding)
				return;

			m_state.m_budget.m_currentBalance += amount;

			// The achievement check runs on every payment whose balance reaches 700000 or more,
			// not only the first time it does.
			if(m_state.m_budget.m_currentBalance >= 700000)
				AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_BANKER"));

			switch (category)
			{
				// Clinic, hospitalization and food payments only move the balance here;
				// UpdateCurrentStatistics fills those daily figures from department statistics.
				case PaymentCategory.INSURANCE_CLINIC:
                    break;
				case PaymentCategory.INSURANCE_HOSPITALIZED:
                    break;
				case PaymentCategory.FOOD:
                    break;
				case PaymentCategory.INSURANCE_OBJECTIVES: 
                    m_state.m_dailyStatistics.m_incomeObjectives += amount; 
                    break;
				case PaymentCategory.EVENTS:
                    m_state.m_dailyStatistics.m_incomeEvents += amount; 
                    break;
				// A refund is booked as a reduction of the day's building expenses rather than as
				// income.
				case PaymentCategory.BUILDING_REFUNDS:
					m_state.m_dailyStatistics.m_expensesBuilding -= amount;
					break;
				default:
					// An unknown category throws after the balance has already been changed.
					throw new ArgumentOutOfRangeException("category", category, null);
			}
		}

		/// <summary>
		/// With free building, a building cost returns before the balance, the total spent or the
		/// player statistic change.
		/// </summary>
		public void Spend(int amount, ExpenseCategory category)
		{
			if(category == ExpenseCategory.BUILDING && m_state.m_hospitalConfiguration.m_freeBuilding)
				return;

			m_state.m_budget.m_currentBalance -= amount;
			m_state.m_budget.m_totalMoneySpend += amount;
			PlayerStatistics.Instance.IncrementStatistic("STAT_MONEY_SPENT", amount);

			switch (category)
			{
				case ExpenseCategory.BUILDING: m_state.m_dailyStatistics.m_expensesBuilding += amount; break;
                // Hiring agency costs are recorded in the same daily field as penalties.
                case ExpenseCategory.HIRING_AGENCY: m_state.m_dailyStatistics.m_expensesPenalties += amount; break;
				case ExpenseCategory.AMBULANCES: m_state.m_dailyStatistics.m_expensesAmbulance += amount; break;
				case ExpenseCategory.LOAN_INTEREST: m_state.m_dailyStatistics.m_expensesInterest += amount; break;
				case ExpenseCategory.PENALTIES: m_state.m_dailyStatistics.m_expensesPenalties += amount; break;
				case ExpenseCategory.EVENTS: m_state.m_dailyStatistics.m_expensesEvents += amount; break;
				// Wages only lower the balance here; daily wage figures are summed from
				// departments in UpdateCurrentStatistics.
				case ExpenseCategory.WAGES: break;
				default:
					throw new ArgumentOutOfRangeException("category", category, null);
			}
		}

		/// <summary>
		/// Called once per new day. Loan interest is charged first, then departments, characters
		/// and ambulances get their day-start calls, and the game-mode check event is raised last,
		/// after all of them.
		/// </summary>
		public void OnDayStart()
		{
			AnalyticsManager.Instance.CreateEvent("game.NewDay", "game.DayNumber", DayTime.Instance.GetDay());
			if (m_state.m_budget.m_loan > 0)
				Spend(m_state.m_budget.m_loan/100, ExpenseCategory.LOAN_INTEREST);
			foreach (Department d in m_departments)
			{
				d.OnDayStart();
			}
			foreach (Entity c in m_characters)
			{
				// Every character is assumed to carry a Behavior component.
				c.GetComponent<Behavior>().OnDayStart();
			}
			AmbulanceManager.Instance.OnDayStart();	
			Debug.LogWarning("Profit days " + GetProfitDaysInARow());
			GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_ON_DAY_START_CHECK });
		}

		/// <summary>
		/// The default department is written first, followed by the others in list order; other
		/// entity kinds are not included in this save.
		/// </summary>
		public EntityListSave CreateEntityListSave()
		{			
			EntityListSave save =  new EntityListSave();
			save.m_entities.Add(new EntitySave(m_defaultDepartment));

			foreach (Department d in m_departments)
			{
				save.m_entities.Add(new EntitySave(d));
			}
			return save;
		}
	
	
		/// <summary>
		/// Department data is routed to the hospital's department fields, and any other saved
		/// entity is created through the factory alone. Departments are appended to whatever
		/// m_departments already holds.
		/// </summary>
		public void LoadEntities(EntityListSave save)
		{
			m_activeDepartment = null;
			foreach (EntitySave e in save.m_entities)
			{
				if (e.m_persistentData is DepartmentPersistentData)
				{
					Entity entity = LopitalEntityFactory.LoadEntity(e, null);
					if(entity !=null)
					{
						Department d = entity as Department;
						// The default department is recognized by its database type rather than by
						// its position in the save.
						if (d.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
						{
							m_defaultDepartment = d;
						}
						else
						{
							m_departments.Add(d);
							// The first non-default department loaded becomes active.
							if(m_activeDepartment == null)
								m_activeDepartment = d;
						}
					}
				} 
				else
					// create entity which will add itself to the list of entities inside Hospital.Instance
					LopitalEntityFactory.LoadEntity(e, null);
				
			}
		}

		
		
		/// <summary>
		/// Sorting by DisplayIndex fixes what m_departments[0] means elsewhere, such as the opening
		/// check in Update and the guard in DeleteDepartment.
		/// </summary>
		public void ValidateDepartments()
		{
			m_departments.Sort(delegate(Department department1, Department department2) {
				return department1.GetDepartmentType().DisplayIndex.CompareTo(department2.GetDepartmentType().DisplayIndex);
			});
			
			m_defaultDepartment.Validate();
			foreach (Department d in m_departments)
			{
				d.Validate();
				d.UpdateWorkspaceStatistics();
			}

			// recalculate the insurance companies requirements
			InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.DEPARTMENT_VALIDATION);

            // tell every BehaviorPatientObject to check if its staff situation has changed
			foreach (Entity c in m_characters)
			{
				if (c.GetComponent<BehaviorPatient>() != null)
				{
					c.GetComponent<BehaviorPatient>().CheckStaff();
				}
			}
		}

		/// <summary>
		/// Collects patients whose assigned doctor is the given entity and splits them into
		/// released patients (treated, leaving or left) and current ones. The doctor's or lab
		/// specialist's patient in treatment is added first, and the Contains check stops the scan
		/// from adding it twice.
		/// </summary>
		public	PatientsOfADoctor GetPatientsOfADoctor(Entity doctor)
		{
			PatientsOfADoctor result = new PatientsOfADoctor();
			// initialize with current patient so the result sorted with the currentTreatment in the end
			if (doctor.GetComponent<BehaviorDoctor>() != null && doctor.GetComponent<BehaviorDoctor>().m_state.m_currentPatient != null)
				result.m_currentPatients.Add(doctor.GetComponent<BehaviorDoctor>().m_state.m_currentPatient.GetEntity());
			if (doctor.GetComponent<BehaviorLabSpecialist>() != null && doctor.GetComponent<BehaviorLabSpecialist>().m_state.m_currentPatient != null)
				result.m_currentPatients.Add(doctor.GetComponent<BehaviorLabSpecialist>().m_state.m_currentPatient.GetEntity());
			
			// find all other patients in the doctors queues
			foreach (EntityIDPointer<Entity> c in m_characters)
			{
				if (c.GetEntity() != null && c.GetEntity().GetComponent<BehaviorPatient>() != null)
				{
					BehaviorPatient patient = c.GetEntity().GetComponent<BehaviorPatient>();
					if (patient.m_state.m_doctor == doctor)
					{
						if (patient.HasBeenCorrectlyTreated() 
							|| patient.m_state.m_patientState == PatientState.Left
							|| patient.m_state.m_patientState == PatientState.Leaving)
							result.m_releasedPatients.Add(patient.m_entity);
						else if(result.m_currentPatients.Contains(patient.m_entity)==false)
							result.m_currentPatients.Add(patient.m_entity);
					}
				}
			}
			
			return result;
		}
		/// <summary>
		/// Floors are notified before characters, and the notification is queued after both.
		/// </summary>
		public void OnHospitalCloseForPatients()
		{
            foreach (Floor f in m_floors)
                f.OnCloseForPatients();

            foreach (Entity c in m_characters)
                c.GetComponent<Behavior>().OnHospitalCloseForPatients();

			NotificationManager.GetInstance().AddMessage(null, "NOTIF_CLOSED_FOR_PATIENTS");
		}

		public void OnHospitalCloseForDayShift()
		{
			foreach (Floor f in m_floors)
				f.OnClosedForDayShift();
		}

		public void OnHospitalOpenForPatients()
		{
			foreach (Floor f in m_floors)
				f.OnOpenForPatients();

			foreach (Entity c in m_characters)
				c.GetComponent<Behavior>().OnHospitalOpenForPatients();

			NotificationManager.GetInstance().AddMessage(null, "NOTIF_OPEN_FOR_PATIENTS");
		}

		/// <summary>
		/// Order matters: department counts refresh first, then character updates, floor updates
		/// and post-walk updates. The acceptance flags are compared with their stored values before
		/// being overwritten, since storing first would hide the change that triggers
		/// SpawnPatients.
		/// </summary>
		public override void Update(int updateCount, float deltaTime)
		{
			foreach (Department d in m_departments)
			{
				d.UpdateWaitingPatientsCount();
				d.UpdateCodes();
			}

			// Check departments statistics changes
			bool needUpdateInsurances = false;
			// The hospital opens once, as soon as the first department in the sorted list accepts
			// outpatients. Insurers are contracted at that moment and patient spawning is
			// requested.
			if (!m_state.m_openForPatients)
			{
				if (m_departments[0].AcceptsOutpatients())
				{
					m_state.m_openForPatients = true;
					NotificationManager.GetInstance().AddMessage(null, "NOTIF_HOSPITAL_OPEN");
					// contract insurance companies after 'opening'
					InsuranceManager.Instance.ContractInsuranceCompanies();
					needUpdateInsurances = true;
				}
			}
			// Cleared each frame before characters and floors update.
			hadAnyActiveCharactersThisFrame = false;

			UpdateCharacters(updateCount, deltaTime);

			foreach (Floor f in m_floors)
			{
				f.Update(updateCount, deltaTime);
			}

			PostUpdateCharacters();

			foreach (Department d in m_departments)
			{
				if (d.AcceptsInpatients() != d.m_departmentPersistentData.m_acceptsInpatients ||
					d.AcceptsOutpatients() != d.m_departmentPersistentData.m_acceptsOutpatients)
					needUpdateInsurances = true;
				d.m_departmentPersistentData.m_acceptsInpatients = d.AcceptsInpatients();
				d.m_departmentPersistentData.m_acceptsOutpatients = d.AcceptsOutpatients();
			}
			if(needUpdateInsurances)
				InsuranceManager.Instance.SpawnPatients();
		}
		
		/// <summary>
		/// The day's statistics object is appended to history and then merged into the all-time
		/// totals; index Count-1 is the entry just added. A fresh object then starts the next day.
		/// </summary>
		public void SwitchToNewStatistics()
		{
			m_state.m_statisticsHistory.Add(m_state.m_dailyStatistics);
			m_state.m_allTimeStatistics.MergeFrom(m_state.m_statisticsHistory[m_state.m_statisticsHistory.Count-1]);
			m_state.m_dailyStatistics = new DailyStatistics();
		}

		/// <summary>
		/// Rebuilds the hospital's daily figures from its departments. Income is summed, and wages
		/// are summed as negative values, so clinic wages of 300 and 200 give -500. Each
		/// department's day is recalculated against yesterday, and treated counts and reputation
		/// come only from departments with a working clinic or hospitalization.
		/// </summary>
		public void UpdateCurrentStatistics()
		{
			int hospitalIncomeClinic = 0;
			int hospitalIncomeHospitalization = 0;
			int hospitalIncomeFood = 0;
			int hospitalWagesClinic = 0;
			int hospitalWagesHospitalization = 0;
			int hospitalTreatedPatients = 0;
			int hospitalUntreatedPatients = 0;
			float averageReputation = 0f;
			int averageReputationCounter = 0;

			foreach (Department d in m_departments)
			{
				DailyStatistics today = d.GetComputedStatistics(DayTime.Instance.GetDay());
				hospitalIncomeClinic += today.m_incomeClinic;
				hospitalIncomeHospitalization += today.m_incomeHospitalization;
				hospitalIncomeFood += today.m_incomeFood;
				hospitalWagesClinic -= today.m_wagesClinic;
				hospitalWagesHospitalization -= today.m_wagesHospitalization;
			}

			m_state.m_dailyStatistics.m_incomeClinic = hospitalIncomeClinic;
			m_state.m_dailyStatistics.m_incomeHospitalization = hospitalIncomeHospitalization;
			m_state.m_dailyStatistics.m_incomeFood = hospitalIncomeFood;
			m_state.m_dailyStatistics.m_wagesClinic = hospitalWagesClinic;
			m_state.m_dailyStatistics.m_wagesHospitalization = hospitalWagesHospitalization;

			foreach (Department d in m_departments)
			{
				DailyStatistics today = d.m_departmentPersistentData.m_todaysStatistics;
				// Yesterday's entry sits at index day minus 2, so on day 3 it is index 1. On day
				// 1, or when history is shorter, yesterday is null.
				DailyStatistics yesterday = DayTime.Instance.GetDay() > 1 && d.m_departmentPersistentData.m_statistics.Count > 0 && d.m_departmentPersistentData.m_statistics.Count > DayTime.Instance.GetDay() - 2 ?
					d.m_departmentPersistentData.m_statistics[DayTime.Instance.GetDay() - 2] : null;

				today.m_averageSatisfactionStaff = d.GetAverageSatisfactionStaff();
				today.m_averageSatisfactionPatients = d.GetAverageSatisfactionPatients();
				today.Calculate(d.m_departmentPersistentData.m_departmentType.Entry, yesterday);
				if(d.HasWorkingClinic() || d.HasWorkingHospitalization()) 
				{
					hospitalTreatedPatients += today.m_treatedPatients;
					hospitalUntreatedPatients += today.m_untreatedPatients;
					averageReputation += today.m_reputation;
					averageReputationCounter += 1;
				}
			}

			// With no working department the average stays 0 instead of dividing by zero.
			if(averageReputationCounter > 0) averageReputation /= averageReputationCounter;

			m_state.m_dailyStatistics.m_treatedPatients = hospitalTreatedPatients;
			m_state.m_dailyStatistics.m_untreatedPatients = hospitalUntreatedPatients;
			m_state.m_dailyStatistics.Calculate(null, null);
			// Event and budget modifiers each weigh 0.1 per step. An average of 0.6 with two
			// failed events (-2) and a balance of -10000 (-1) gives 0.6 - 0.2 - 0.1 = 0.3.
			m_state.m_dailyStatistics.m_reputation = averageReputation + GetEventReputationModifier() * 0.1f + GetBudgetReputationModifier() * 0.1f;

			if(CheckCompleteHospitalization())
				AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_COMPLETE_HOSPITAL"));
		}

		/// <summary>
		/// Updates every character and then removes finished ones. Each update is wrapped in a try
		/// block, so an exception in one character is logged and reported and the rest still
		/// update.
		/// </summary>
		private void UpdateCharacters(int updateCount, float deltaTime)
		{
			for (int i = 0; i < m_characters.Count; i++)
			{
				try
				{
					m_characters[i].Update(updateCount, deltaTime);
					// update the grid for this character, floor determined by floorId
					if(m_characters[i].GetComponent<GridComponent>() != null)
					{
						// The grid refresh uses the floor held by the character's WalkComponent,
						// so a character with a GridComponent needs a WalkComponent as well.
						Floor floor = m_characters[i].GetComponent<WalkComponent>().Floor;
						floor.m_grid.UpdateGridObject(m_characters[i].GetComponent<GridComponent>());
					}
				}
				catch (Exception e)
				{
					Debug.LogError(e.GetType() + e.StackTrace);
					AnalyticsManager.Instance.ReportException(e);
				}
			}

			// The index advances only when nothing is removed, because DismissCharacter takes the
			// character out of m_characters and shifts the next one into slot i.
			for (int i = 0; i < m_characters.Count; )
			{
				// A character is removed if it is a fired, hidden employee, or a hidden visitor
				// marked done. Each removal revalidates the whole hospital.
				if((m_characters[i].GetComponent<EmployeeComponent>() != null && m_characters[i].GetComponent<EmployeeComponent>().IsFired() && m_characters[i].GetComponent<Behavior>().IsHidden()) ||
					(m_characters[i].GetComponent<BehaviorVisitor>() != null && m_characters[i].GetComponent<BehaviorVisitor>().IsHidden() && m_characters[i].GetComponent<BehaviorVisitor>().m_state.m_done))
				{
					DismissCharacter(m_characters[i], true);
				}
				else
				{
					i++;
				}
			}
		}
		/// <summary>
		/// Runs after floors update; every character must have a WalkComponent.
		/// </summary>
		private void PostUpdateCharacters()
		{
			for (int i = 0; i < m_characters.Count; i++)
			{
				m_characters[i].GetComponent<WalkComponent>().PostUpdate();
			}
		}
		/// <summary>
		/// Works on a copy because DismissCharacter changes m_characters during the loop. The
		/// managers are reset both before and after the dismissals.
		/// </summary>
		public void DebugDeleteCharacters()
		{
			List<Entity> characters = new List<Entity>();
			characters.AddRange(m_characters);
			ProcedureManager.GetInstance().Reset();
			LabProcedureManager.Instance.Reset();
			NotificationManager.GetInstance().Reset();
			foreach(Entity e in characters)
			{
				DismissCharacter(e, true);
			}
			ProcedureManager.GetInstance().Reset();
			LabProcedureManager.Instance.Reset();
			NotificationManager.GetInstance().Reset();
			Validate();
		}
		
		/// <summary>
		/// Dismisses patients without per-call validation and then runs one full Validate at the
		/// end instead of one per patient.
		/// </summary>
		public void DebugDeletePatients()
		{
			List<Entity> characters = new List<Entity>();
			characters.AddRange(m_characters);
			foreach(Entity e in characters)
			{
				if (e.GetComponent<BehaviorPatient>() != null)
				{
					DismissCharacter(e, false);
				}
			}
			InsuranceManager.Instance.Reset();
			ProcedureManager.GetInstance().DEBUG_ResetProcedures();
			LabProcedureManager.Instance.Reset();
			NotificationManager.GetInstance().Reset();
			Validate();
		}

		/// <summary>
		/// Floors are validated before departments, which ValidateDepartments then sorts and
		/// checks.
		/// </summary>
		public void Validate()
		{
			foreach (Floor f in m_floors)
			{
				f.Validate();
			}
			ValidateDepartments();
			
		}

		/// <summary>
		/// Detaches the character from its department (employee or patient), from m_characters,
		/// from every room queue and every floor grid, and then destroys it. After that, doctors
		/// and nurses still pointing at it are cleared. With validateWholeHospital false, only an
		/// employee's own department is validated, and a patient triggers no validation.
		/// </summary>
		public void DismissCharacter(Entity character, bool validateWholeHospital = true)
		{
			// if this is an employee, remove from department
			bool isEmployee = character.GetComponent<EmployeeComponent>() != null;
			if (isEmployee)
			{
				character.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().RemoveCharacter(character);
			}

			if (character.GetComponent<BehaviorPatient>() != null && 
				character.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity() != null)
			{
				character.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().RemovePatient(character);
			}
			
			m_characters.Remove(character);
			foreach (Floor floor in m_floors)
			{
				foreach (Room room in floor.m_rooms)
				{
					if (room.m_roomPersistentData.m_characterQueue.Contains(character))
					{
						room.m_roomPersistentData.m_characterQueue.Remove(character);
					}
					
					if (room.m_roomPersistentData.m_characterQueueLab.Contains(character))
					{
						room.m_roomPersistentData.m_characterQueueLab.Remove(character);
					}
				}
				floor.m_grid.RemoveGridObject(character.GetComponent<GridComponent>());
			}
			character.Destroy();

			// prevent errors where a patient is ref'd by a hospital worker
			foreach (Entity c in m_characters)
			{
				if (c.GetComponent<BehaviorDoctor>() != null)
				{
					if (c.GetComponent<BehaviorDoctor>().CurrentPatient == character)
						c.GetComponent<BehaviorDoctor>().CurrentPatient = null;
				}
				if (c.GetComponent<BehaviorNurse>() != null)
				{
					if (c.GetComponent<BehaviorNurse>().CurrentPatient == character)
						c.GetComponent<BehaviorNurse>().CurrentPatient = null;
				}
			}

			if (validateWholeHospital)
			{
				Validate();
			}
			else if(isEmployee)
			{
				character.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().Validate();
			}

			PortraitManager.Instance.DestroyPortraitGeometry(character);

			BookmarkedCharacterManager.Instance.RemoveCharacter(character);
		}

		/// <summary>
		/// Builds a weighted pick over open departments. Mobile patients need a department that
		/// accepts outpatients and has mobile diagnoses; immobile patients need inpatient
		/// acceptance and immobile diagnoses. Any other mobility value passes with only the closed
		/// check. The result is null when no department qualifies.
		/// </summary>
		public Department GetRandomDepartmentWithDiagnoses(PatientMobility patientMobility)
		{
			WeightedRandomizer<Department> departmentRandomizer = new WeightedRandomizer<Department>();
			foreach (Department department in m_departments)
			{
				if(department.IsClosed())
					continue;
				if (patientMobility == PatientMobility.MOBILE)
				{
					if(!department.AcceptsOutpatients() || department.GetDepartmentType().DiagnosisRandomizerMobile.Count == 0)
						continue;
				}
				if (patientMobility == PatientMobility.IMOBILE)
				{
					if(!department.AcceptsInpatients() ||department.GetDepartmentType().DiagnosisRandomizerImmobile.Count == 0)
						continue;
				}
				
				departmentRandomizer.AddObject(department, department.m_departmentPersistentData.m_departmentType.Entry.PatientGenerationWeight);
				
			}
			
			
			return departmentRandomizer.Count == 0 ? null : departmentRandomizer.GetRandomValue();
		}

		/// <summary>
		/// Returns how many departments have working hospitalization minus the given number; with 3
		/// working and an argument of 2 it returns 1.
		/// </summary>
		public int CheckDepartmentHospitalization(int functionalHospitalization)
		{
			int numHospitalizations = 0;
			foreach (Department department in m_departments)
			{
				if (department.HasWorkingHospitalization())
				{
					numHospitalizations++;
				}
			}
			return numHospitalizations - functionalHospitalization;
		}

		public Department GetActiveDepartment()
		{
			return m_activeDepartment.GetEntity();
		}

		public void DirtyAllPatientExamintionLists()
		{
			foreach(Entity character in m_characters)
			{
				if(character.GetComponent<BehaviorPatient>() != null)
					character.GetComponent<BehaviorPatient>().m_examinationsDirty = true;
			}
		}

		/// <summary>
		/// These counts sum the staff lists of m_departments only, so staff of the default
		/// department are not included.
		/// </summary>
		public int CountDoctors()
		{
			int count = 0;
			foreach (Department d in m_departments)
			{
				count += d.m_departmentPersistentData.m_doctors.Count;
			}
			return count;
		}
		public int CountNurses()
		{
			int count = 0;
			foreach (Department d in m_departments)
			{
				count += d.m_departmentPersistentData.m_nurses.Count;
			}
			return count;
		}
		public int CountLabSpecialists()
		{
			int count = 0;
			foreach (Department d in m_departments)
			{
				count += d.m_departmentPersistentData.m_labSpecialists.Count;
			}
			return count;
		}
		public int CountJanitors()
		{
			int count = 0;
			foreach (Department d in m_departments)
			{
				// Counts each department's m_civilianEmployees list.
				count += d.m_departmentPersistentData.m_civilianEmployees.Count;
			}
			return count;
		}
		/// <summary>
		/// A patient counts as waiting unless it has left, has only spawned, or has been overridden
		/// by hospitalization.
		/// </summary>
		public int CountWaitingPatients()
		{
			int count = 0;
			foreach (Department d in m_departments)
			{
				foreach (var patient in d.m_departmentPersistentData.m_patients)
				{
					if (patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState !=
					    PatientState.Left 
						&& patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState != PatientState.Spawned
					    && patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState !=PatientState.OverriddenByHospitalization)
					{
						count++;
					}
				}
			}
			return count;
		}

		public int CountHospitalizedPatients()
		{
			int count = 0;
			foreach (Department d in m_departments)
			{
				foreach (var patient in d.m_departmentPersistentData.m_patients)
				{
					if (patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.OverriddenByHospitalization)
					{
						count++;
					}
				}
			}
			return count;
		}

		public  bool HasAnyInpatientDepartment()
		{
			foreach (Department d in m_departments)
			{
				// This checks the inpatient flag together with the immobile
				// diagnosis list.
				if (d.GetDepartmentType().DiagnosisRandomizerImmobile.Count > 0 && d.AcceptsInpatients())
				{
					return true;
				}
			}
			return false;
		}

		public void PayWages(Shift shift)
		{
			foreach (Department department in m_departments)
			{
				department.PayWages(shift);
			}
		}

		/// <summary>
		/// Each patient pointer must resolve to an entity with a BehaviorPatient; the bookmark flag
		/// decides inclusion.
		/// </summary>
		public List<EntityIDPointer<Entity>> GetBookmarkedPatients()
		{
			List<EntityIDPointer<Entity>> result = new List<EntityIDPointer<Entity>>();
			foreach (Department department in m_departments)
			{
				foreach (EntityIDPointer<Entity> e in department.m_departmentPersistentData.m_patients)
				{
					Entity entity = e.GetEntity();
					if (entity.GetComponent<BehaviorPatient>().IsBookmarked())
					{
						result.Add(entity);
					}
				}
			}
			return result;

		}

		/// <summary>
		/// Compares the employee count against the database limit; reaching the limit exactly
		/// already counts.
		/// </summary>
		public bool ReachedCharacterLimit()
		{
			return CountEmployees() >= Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_EMPLOYEE_LIMIT").Value;
		}

		/// <summary>
		/// Employees with a paramedic behavior are not counted.
		/// </summary>
		public int CountEmployees()
		{
			int result = 0;
			foreach (Entity c in m_characters)
			{
				if (c.GetComponent<EmployeeComponent>() != null && c.GetComponent<BehaviorParamedic>() == null)
				{
					++result;
				}
			}
			return result;
		}

		/// <summary>
		/// Today counts only if its profit is positive, but history is still scanned either way.
		/// History is read from newest to oldest and stops at the first day without profit. With
		/// today at -10 and history ending [.., 0, 5, 8], the result is 2.
		/// </summary>
		public int GetProfitDaysInARow()
		{
			int counter = 0;
			if(m_state.m_dailyStatistics.m_profit > 0)
				counter++;
			for(int i = m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
			{
				if(m_state.m_statisticsHistory[i].m_profit > 0)
					counter++;
				else
					break;
			}
			return counter;
		}

		/// <summary>
		/// The threshold is stars over five, so 4 stars needs a reputation of at least 0.8. Only
		/// archived days count, not today.
		/// </summary>
		public int GetPrestigeDaysInARow(float stars)
		{
			int counter = 0;
			for(int i = m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
			{
				if(m_state.m_statisticsHistory[i].m_reputation >= stars / 5f)
					counter++;
				else
					break;
			}
			return counter;
		}

		/// <summary>
		/// Counts the newest consecutive archived days with profit at least the given amount.
		/// </summary>
		public int GetIcomeDaysInARow(int money)
		{
			int counter = 0;
			for(int i = m_state.m_statisticsHistory.Count - 1; i >= 0; i--)
			{
				if(m_state.m_statisticsHistory[i].m_profit >= money)
					counter++;
				else
					break;
			}
			return counter;
		}

		/// <summary>
		/// Gives the bonus percent only when yesterday's reputation is strictly above the
		/// good-prestige value; otherwise, or with no yesterday, it gives 0.
		/// </summary>
		public int GetPrestigeInsurancePaymentModifierLastDay()
		{
			DailyStatistics previousStatistics = GetPreviousStatistics();
			if(previousStatistics == null)
				return 0;
			if (previousStatistics.m_reputation > Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_GOOD_PRESTIGE").Value)
				return Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_GOOD_PRESTIGE_PAYMENT_PERCENT").Value;
			return 0;
		}
		/// <summary>
		/// Returns 100 unless yesterday's reputation fell below the bad-prestige value, in which
		/// case the tweakable percent is used.
		/// </summary>
		public int GetPrestigePatientsModifierLastDay()
		{
			DailyStatistics previousStatistics = GetPreviousStatistics();
			if(previousStatistics == null)
				return 100;
			if (previousStatistics.m_reputation < Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_BAD_PRESTIGE").Value)
				return Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BAD_PRESTIGE_PATIENT_COUNT_PERCENT").Value;
			return 100;
		}
		/// <summary>
		/// The same rule as GetPrestigePatientsModifierLastDay, but applied to today's running
		/// statistics.
		/// </summary>
		public int GetPrestigePatientsModifier()
		{
			if(m_state.m_dailyStatistics == null)
				return 100;
			if (m_state.m_dailyStatistics.m_reputation < Database.Instance.GetEntry<GameDBTweakableFloat>("TWEAKABLE_BAD_PRESTIGE").Value)
				return Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BAD_PRESTIGE_PATIENT_COUNT_PERCENT").Value;
			return 100;
		}

		/// <summary>
		/// Assumes one history entry per day starting from day 1; on day 5 it returns index 3.
		/// </summary>
		public DailyStatistics GetPreviousStatistics()
		{
			DailyStatistics yesterday = DayTime.Instance.GetDay() > 1 && m_state.m_statisticsHistory.Count > 0 && m_state.m_statisticsHistory.Count > DayTime.Instance.GetDay() - 2 ?
				m_state.m_statisticsHistory[DayTime.Instance.GetDay() - 2] : null;
			return yesterday;
		}

		/// <summary>
		/// Failures take precedence over successes: two failed events and three successful ones
		/// give -2.
		/// </summary>
		public int GetEventReputationModifier()
		{
			int result = 0;
			if(m_state.m_dailyStatistics.m_failedEvents > 1)
				result = -2;
			else if(m_state.m_dailyStatistics.m_failedEvents == 1)
				result = -1;
			else if(m_state.m_dailyStatistics.m_successfullEvents > 1)
				result = 2;
			else if(m_state.m_dailyStatistics.m_successfullEvents == 1)
				result = 1;
			return result;
		}

		/// <summary>
		/// A balance of -100001 gives -2, -6000 gives -1, and exactly -5000 gives 0; positive
		/// balances never raise reputation.
		/// </summary>
		public int GetBudgetReputationModifier()
		{
			int result = 0;
			if(m_state.m_budget.m_currentBalance < -100000)
				result = -2;
			else if(m_state.m_budget.m_currentBalance < -5000)
				result = -1;
			return result;
		}

		/// <summary>
		/// Every department whose type lists required hospitalization rooms must accept inpatients,
		/// and every one listing clinic rooms must accept outpatients. An empty department list
		/// returns true.
		/// </summary>
		public bool CheckCompleteHospitalization()
		{
			foreach(var department in m_departments)
			{
				if(department != null && department.m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsHospitalization != null && !department.AcceptsInpatients())
					return false;
				if(department != null && department.m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsClinic != null && !department.AcceptsOutpatients())
					return false;
			}
			return true;
		}

		/// <summary>
		/// Clears department and hospital statistics, including history and all-time totals; the
		/// default department's statistics are left as they are.
		/// </summary>
		public void ResetStatistics()
		{
			foreach(var department in m_departments)
			{
				if(department != null)
				{
					department.m_departmentPersistentData.m_statistics.Clear();
					department.m_departmentPersistentData.m_todaysStatistics = new DailyStatistics();
				}
			}
			m_state.m_statisticsHistory.Clear();
			m_state.m_allTimeStatistics = new DailyStatistics();
			m_state.m_dailyStatistics = new DailyStatistics();
		}
	}

	/// <summary>
	/// Pairs a patient pointer with a private time value.
	/// </summary>
	public class PatientSpawnSlot
	{
		private float m_time;
		public EntityIDPointer<Entity> m_patient;

		public PatientSpawnSlot()
		{}
	}
}
