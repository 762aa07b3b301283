/*
 * Tracks one insurance company's progress and patient flow. It holds requirement flags that make
 * the company available once all are set, and an ordered chain of objectives whose rewards unlock
 * rooms, departments, money and extra daily patients. CheckRequirements and CheckObjectives test
 * live hospital state through IsRequirementPassed and latch flags that, within this class, only
 * ResetRequirementsAndObjectives clears; EnsureReqirements first sizes the flag lists to the
 * database entry. Daily patients come from CalculatePatientCounts, which sets the counts the two
 * respawn methods read when filling the pre-generated slot lists. Once a generated patient spawns,
 * OnPatientSpawned moves its reference into m_patients, where RecyclePatients later keeps, resets
 * or dismisses it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Solrelix
{
    public class InsuranceCompany
    {
        /// <summary>
        /// Database entry behind this company; requirements, objectives, daily patient numbers and
        /// the localized name are all read through its Entry.
        /// </summary>
        public GameDBPointer<GameDBInsuranceCompany> m_gameDBInsuranceCompany;

        /// <summary>
        /// Outpatients to generate today; written by CalculatePatientCounts and read by
        /// RespawnOutpatients both as the number of slots to fill and as the total that
        /// GetVisitTime spreads over the day.
        /// </summary>
        public int m_patientsSpawnedToday = 0;

        /// <summary>
        /// Immobile patients to generate today; besides RespawnImmobilePatients, RecyclePatients
        /// reads it, and a value of 0 there makes it dismiss leftover immobile patients.
        /// </summary>
        public int m_immobileSpawnedToday = 0;

        /// <summary>
        /// One flag per entry of the database Requirements array, matched by index; a flag turns
        /// true when its requirement is first met and stays true.
        /// </summary>
        public List<bool> m_requirementsPassed;

        /// <summary>
        /// One flag per database objective, matched by index; EnsureReqirements appends missing
        /// flags but never removes extra ones.
        /// </summary>
        public List<bool> m_objectivesPassed;

        /// <summary>
        /// Index of the next objective to check; objectives complete strictly in order, and a value
        /// equal to the Objectives length means all are done.
        /// </summary>
        public int m_activeObjective = 0;

        /// <summary>
        /// Besides IsContracted, RecyclePatients reads this: without a contract, leftover immobile
        /// patients are dismissed. CheckRequirements sets it automatically for AlwaysAvailable
        /// companies.
        /// </summary>
        public bool m_isContracted = false;

        public bool m_hidden;

        // Rewards
        public bool m_unlockedExtraPatients;
        /// <summary>
        /// This flag and the one above are set by the MORE_MOBILE_PATIENTS and
        /// MORE_IMMOBILE_PATIENTS rewards; CalculatePatientCounts then adds the database
        /// extra-per-day amounts.
        /// </summary>
        public bool m_unlockedExtraImmobilePatients;

        /// <summary>
        /// Slots for patients that have actually spawned, filled through OnPatientSpawned and
        /// AddSpawnedPatient; RecyclePatients and DismissPatient work on this list. Slots are
        /// emptied but never removed, so the list only grows.
        /// </summary>
        public List<PatientSpawnSlot> m_patients;

        /// <summary>
        /// Pre-generated outpatients waiting to spawn, one slot per index passed to
        /// AddGeneratedPatient; the list grows to the daily count but never shrinks.
        /// </summary>
        public List<PatientSpawnSlot> m_patientsSpawnedOutpatients;
        /// <summary>
        /// Same for immobile patients; OnPatientSpawned clears a slot here once its patient spawns,
        /// handing the reference over to m_patients.
        /// </summary>
        public List<PatientSpawnSlot> m_patientsSpawnedImmobile;

        /// <summary>
        /// Leaves the database pointer at its default and the flag lists null; the flag lists are
        /// built lazily by EnsureReqirements on the first availability or objective check.
        /// </summary>
        public InsuranceCompany()
        {
            m_patients = new List<PatientSpawnSlot>();
            m_patientsSpawnedOutpatients = new List<PatientSpawnSlot>();
            m_patientsSpawnedImmobile = new List<PatientSpawnSlot>();
        }

        /// <summary>
        /// Builds the flag lists at once, so a new company starts with every requirement and
        /// objective false and the first objective active.
        /// </summary>
        public InsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            m_gameDBInsuranceCompany = gameDBInsuranceCompany;

            m_patients = new List<PatientSpawnSlot>();
            m_patientsSpawnedOutpatients = new List<PatientSpawnSlot>();
            m_patientsSpawnedImmobile = new List<PatientSpawnSlot>();

            EnsureReqirements();
        }

        public bool IsContracted()
        {
            return m_isContracted;
        }

        public void SetContracted(bool contracted)
        {
            m_isContracted = contracted;
        }

        public void SetHidden (bool hidden)
        {
            m_hidden = hidden;
        }

        /// <summary>
        /// Available means every requirement flag is true, so a company with an empty Requirements
        /// array, or none at all, counts as available from the start.
        /// </summary>
        public bool IsAvailable()
        {
            // Sizing the flags first keeps a freshly loaded or parameterless instance from
            // iterating a null list.
            EnsureReqirements();

            foreach( bool passed in m_requirementsPassed )
            {
                if( !passed )
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Brings both flag lists in line with the database entry. Requirement flags are rebuilt
        /// only when missing or empty, so existing progress is kept; objective flags are padded
        /// with false up to the Objectives length. For example, flags saved for 3 objectives
        /// against an entry that now has 5 become the three saved values followed by false, false.
        /// </summary>
        void EnsureReqirements()
        {
            // An empty list is treated like a missing one, so a list emptied by
            // ResetRequirementsAndObjectives, or one for an entry without requirements, is rebuilt
            // on each call.
            if( m_requirementsPassed == null || m_requirementsPassed.Count == 0 )
            {
                m_requirementsPassed = new List<bool>();

                if( m_gameDBInsuranceCompany.Entry.Requirements != null )
                {
                    for( int i = 0; i < m_gameDBInsuranceCompany.Entry.Requirements.Length; i++ )
                    {
                        m_requirementsPassed.Add( false );
                    }
                }
            }

            // Unlike the requirement flags, objective flags are kept when present and only
            // extended below.
            if( m_objectivesPassed == null )
            {
                m_objectivesPassed = new List<bool>();
            }

            // init objectives lazyly, in case the amount of them has increased since this was initialized
            if( m_gameDBInsuranceCompany.Entry.Objectives != null && m_objectivesPassed.Count < m_gameDBInsuranceCompany.Entry.Objectives.Length )
            {
                for( int i = m_objectivesPassed.Count; i < m_gameDBInsuranceCompany.Entry.Objectives.Length; i++ )
                {
                    m_objectivesPassed.Add( false );
                }
            }
        }

        /// <summary>
        /// Clears all progress and restarts at the first objective, then rebuilds the flag lists
        /// with every entry false. Contract, hidden and unlocked-reward flags are left as they are,
        /// and rewards already granted are not undone.
        /// </summary>
        public void ResetRequirementsAndObjectives()
        {
            m_requirementsPassed = new List<bool>();
            m_objectivesPassed = new List<bool>();
            m_activeObjective = 0;

            EnsureReqirements();
        }

        /// <summary>
        /// Evaluates every requirement again, including ones already passed, and latches each one
        /// that passes now; a requirement that stops holding keeps its true flag. Because
        /// IsRequirementPassed raises global events, those events fire on each call while their
        /// conditions hold.
        /// </summary>
        public void CheckRequirements( Solrelix.InsuranceCheckMode insuranceCheckMode )
        {
            // With no Requirements array the company already counts as available and there is
            // nothing to latch.
            if( m_gameDBInsuranceCompany.Entry.Requirements == null )
                return;

            EnsureReqirements();

            // Snapshot taken before the loop so the change to available is detected once: on every
            // later call wasAvailable is already true.
            bool wasAvailable = IsAvailable();

            int index = 0;
            foreach( GameDBInsuranceCompanyRequirement requirement in m_gameDBInsuranceCompany.Entry.Requirements )
            {
                bool passed = IsRequirementPassed( requirement, insuranceCheckMode );

                if( passed )
                {
                    m_requirementsPassed[index] = true;
                }

                index++;
            }

            // the company just became available
            if( !wasAvailable && IsAvailable() )
            {
                // AlwaysAvailable companies are contracted automatically instead of announcing
                // availability; the analytics event below is sent in both cases.
                if( m_gameDBInsuranceCompany.Entry.AlwaysAvailable )
                {
                    m_isContracted = true;
                }
                else
                {
                    NotificationManager.GetInstance().AddMessage( null, "NOTIF_INSUR_COMPANY_NOW_AVLBL", StringTable.GetInstance().GetLocalizedText( m_gameDBInsuranceCompany.Entry ) );
                }

                AnalyticsManager.Instance.CreateEvent("game.InsuranceAvailable", "game.InsuranceCompanyID", m_gameDBInsuranceCompany.Entry.DatabaseID.ToString());
            }
        }

        /// <summary>
        /// Walks the objectives in order, starting from m_activeObjective. Each pass tests only the
        /// active objective; when it passes, its flag is set, analytics and an optional
        /// notification are sent, its reward is granted, and the next objective is tested in the
        /// same call. The walk stops at the first objective that fails or after the last one.
        /// Example: with objectives 0 and 1 met and 2 not, one call grants two rewards and leaves
        /// m_activeObjective at 2.
        /// </summary>
        public void CheckObjectives( Solrelix.InsuranceCheckMode insuranceCheckMode )
        {
            if( m_gameDBInsuranceCompany.Entry.Objectives == null )
                return;

            // Pads m_objectivesPassed so the index used below exists even if the entry gained
            // objectives after this state was created.
            EnsureReqirements();

            // all objectives done, nothing more to check
            if( m_activeObjective >= m_gameDBInsuranceCompany.Entry.Objectives.Length )
                return;

            GameDBInsuranceCompanyObjective objective = m_gameDBInsuranceCompany.Entry.Objectives[m_activeObjective];

            // we need this flag so that we check, if multiple objectives become completed at once. This also prevents infinite loops
            bool checkMoreObjectives = true;

            // If the active objective's flag is already true, the loop does not run at all and
            // m_activeObjective stays where it is.
            while( !m_objectivesPassed[m_activeObjective] && checkMoreObjectives )
            {
                bool passed = IsRequirementPassed( objective.Requirement, insuranceCheckMode );

                if( passed )
                {
                    m_objectivesPassed[m_activeObjective] = true;

                    AnalyticsManager.Instance.CreateEvent("game.InsuranceObjectivePassed", "game.InsuranceCompanyID", m_gameDBInsuranceCompany.Entry.DatabaseID.ToString(),
                                                          "game.InsuranceObjectiveIndex", m_activeObjective.ToString());

                    // Objectives with a NONE reward complete without a notification, but
                    // ProcessReward is still called and does nothing for them.
                    if( objective.Reward.RewardType != InsuranceCompanyReward.NONE )
                    {
                        NotificationManager.GetInstance().AddMessage( null, "NOTIF_OBJECTIVE_PASSED",
                            GetRequirementLocalizedText( objective.Requirement ) + "!\n" + StringTable.GetInstance().GetLocalizedText( "REWARD" ) +
                            ": " + GetRewardLocalizedText( objective.Reward ), m_gameDBInsuranceCompany.Entry.IconIndex );
                    }

                    // The reward is granted before advancing, so a reward that changes hospital
                    // state, such as unlocking a department, is already in place when the next
                    // objective is tested in this same loop.
                    ProcessReward( objective.Reward, insuranceCheckMode );

                    ++m_activeObjective;

                    // Returning here leaves m_activeObjective equal to the Objectives length,
                    // which the check near the top treats as all done.
                    if( m_activeObjective >= m_gameDBInsuranceCompany.Entry.Objectives.Length )
                    {
                        // there are no more objectives, return
                        return;
                    }

                    objective = m_gameDBInsuranceCompany.Entry.Objectives[m_activeObjective];
                }
                else
                {
                    // A failing objective ends the walk; it is tested again on the next call.
                    checkMoreObjectives = false;
                }
            }
        }

        /// <summary>
        /// Tests one requirement against live hospital state and returns whether it holds right
        /// now; nothing is stored here. TREATMENT_SUCCESS_RATE, PRESTIGE, PRESTIGE_AT_DEPARTMENT,
        /// PROFITABLE_DAYS and PROFIT_PER_DAY_AT_DEPARTMENT only count in DAY_START mode; in any
        /// other mode they match no branch and yield false. Several branches also raise a global
        /// event each time they pass, not just the first time.
        /// </summary>
        bool IsRequirementPassed( GameDBInsuranceCompanyRequirement requirement, Solrelix.InsuranceCheckMode insuranceCheckMode )
        {
            bool requirementPassed = false;

            // The comparison is inclusive: with ConditionValue 90, a daily value of exactly 90
            // passes.
            if( requirement.ConditionType == InsuranceCompanyConditionType.TREATMENT_SUCCESS_RATE &&
                insuranceCheckMode == InsuranceCheckMode.DAY_START )
            {
                // For example, a requirement might be that 90% of patients need to leave healed
                if( Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage >= requirement.ConditionValue )
                {
                    Debug.Log( "Passed treated percentage, currently: " + Hospital.Instance.m_state.m_dailyStatistics.m_treatedPercentage );
                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS )
            {
                // For example, treating 20 patients total
                int totalPatients = Hospital.Instance.m_state.m_allTimeStatistics.m_treatedPatients + Hospital.Instance.m_state.m_dailyStatistics.m_treatedPatients;
                // All-time and today's counts are added together: 15 all-time plus 6 today gives
                // 21, which passes a value of 20.
                if( totalPatients >= requirement.ConditionValue )
                {
                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY_AT_DEPARTMENT )
            {
                // ConditionDatabaseID names a department type here; if no department of that type
                // exists on the map, the requirement fails.
                GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( requirement.ConditionDatabaseID );

                Department department = MapScriptInterface.Instance.GetDepartmentOfType( gameDBDepartment );

                if( department != null )
                {
                    // Only that department's count for today is used, so the target has to be
                    // reached within a single day.
                    int departmentTreated = department.m_departmentPersistentData.m_todaysStatistics.m_treatedPatients;

                    if( departmentTreated >= requirement.ConditionValue )
                    {
                        requirementPassed = true;
                    }
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY )
            {
                // Passing also raises a PATIENTS_TREATED global event, on every evaluation that
                // passes.
                if( Hospital.Instance.m_state.m_dailyStatistics.m_treatedPatients >= requirement.ConditionValue )
                {
                    GlobalEvent ev = new GlobalEvent();
                    ev.m_eventType = GlobalEventType.PATIENTS_TREATED;

                    GlobalEventManager.Instance.OnGlobalEvent( ev );

                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.WORKING_ROOMS )
            {
                // Rooms are counted per department and not summed: with 2 matching rooms in one
                // department and 1 in another, a value of 3 fails.
                foreach( Department department in Hospital.Instance.m_departments )
                {
                    if( department.GetRoomCount( requirement.ConditionDatabaseID, true ) >= requirement.ConditionValue )
                    {
                        requirementPassed = true;
                        break;
                    }
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.WORKING_CLINIC_AT_DEPARTMENT )
            {
                // Passes as soon as the department of the given type accepts outpatients;
                // ConditionValue is not used.
                GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( requirement.ConditionDatabaseID );

                Department department = MapScriptInterface.Instance.GetDepartmentOfType( gameDBDepartment );

                if( department != null && department.AcceptsOutpatients() )
                {
                    GlobalEvent ev = new GlobalEvent();
                    ev.m_eventType = GlobalEventType.FUNCTIONAL_CLINIC_AT_DEPARTMENT;
                    ev.m_department = department.GetDepartmentType();

                    GlobalEventManager.Instance.OnGlobalEvent( ev );

                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.WORKING_HOSPITALIZATION_AT_DEPARTMENT )
            {
                // Same as the clinic case, but it tests AcceptsInpatients and raises the
                // hospitalization event.
                GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( requirement.ConditionDatabaseID );

                Department department = MapScriptInterface.Instance.GetDepartmentOfType( gameDBDepartment );

                if( department != null && department.AcceptsInpatients() )
                {
                    GlobalEvent ev = new GlobalEvent();
                    ev.m_eventType = GlobalEventType.FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT;
                    ev.m_department = department.GetDepartmentType();

                    GlobalEventManager.Instance.OnGlobalEvent( ev );

                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE && insuranceCheckMode == InsuranceCheckMode.DAY_START )
            {
                // Reputation is scaled by 100 before comparing, and the comparison is strict, so a
                // scaled value equal to ConditionValue fails.
                DailyStatistics statistics = Hospital.Instance.m_state.m_dailyStatistics;
                if( statistics.m_reputation * 100 > requirement.ConditionValue )
                {
                    // This branch, the department prestige branch and the department profit branch
                    // return directly instead of setting requirementPassed; the outcome is the
                    // same.
                    return true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE_AT_DEPARTMENT && insuranceCheckMode == InsuranceCheckMode.DAY_START )
            {
                GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( requirement.ConditionDatabaseID );

                Department department = MapScriptInterface.Instance.GetDepartmentOfType( gameDBDepartment );

                // Uses the department's reputation for today, scaled by 100 with the same strict
                // comparison as PRESTIGE; a missing department fails.
                if( department != null && department.m_departmentPersistentData.m_todaysStatistics.m_reputation * 100 > requirement.ConditionValue )
                {
                    return true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.TREATED_IMMOBILE_PATIENTS )
            {
                // Counts the ambulance-patient statistics, all-time plus today, in the same way as
                // TREATED_PATIENTS.
                int totalPatients = Hospital.Instance.m_state.m_allTimeStatistics.m_treatedAmbulancePatients
                    + Hospital.Instance.m_state.m_dailyStatistics.m_treatedAmbulancePatients;

                if( totalPatients >= requirement.ConditionValue )
                {
                    GlobalEvent ev = new GlobalEvent();
                    ev.m_eventType = GlobalEventType.HOSPITALIZED_PATIENTS_TREATED;

                    GlobalEventManager.Instance.OnGlobalEvent( ev );

                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.NUMBER_OF_AMBULANCES )
            {
                // Needs one ambulance more than ConditionValue: a value of 2 passes only with 3 or
                // more entries in m_ambulances.
                if( AmbulanceManager.Instance.m_ambulances.Count >= requirement.ConditionValue + 1 )
                {
                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.BALANCE )
            {
                // Compares the current balance directly with ConditionValue; a negative balance
                // fails any non-negative value.
                if( Hospital.Instance.m_state.m_budget.m_currentBalance >= requirement.ConditionValue )
                {
                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.PROFITABLE_DAYS &&
                     insuranceCheckMode == InsuranceCheckMode.DAY_START )
            {
                // Compares the number of profitable days in a row reported by the hospital with
                // ConditionValue, only at day start.
                int num_epic_day = Hospital.Instance.GetProfitDaysInARow();

                if( num_epic_day >= requirement.ConditionValue )
                {
                    GlobalEvent ev = new GlobalEvent();
                    ev.m_eventType = GlobalEventType.GAME_MODE_PROFIT_MADE;

                    GlobalEventManager.Instance.OnGlobalEvent( ev );

                    requirementPassed = true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.PROFIT_PER_DAY_AT_DEPARTMENT && insuranceCheckMode == InsuranceCheckMode.DAY_START )
            {
                GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( requirement.ConditionDatabaseID );

                Department department = MapScriptInterface.Instance.GetDepartmentOfType( gameDBDepartment );

                // The department's running profit for today must reach ConditionValue; a missing
                // department fails.
                if( department != null && department.m_departmentPersistentData.m_todaysStatistics.m_runningProfit >= requirement.ConditionValue )
                {
                    return true;
                }
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.BANK_BALANCE )
            {
                // Passes when the outstanding loan is exactly 0; ConditionValue is not used.
                if( Hospital.Instance.m_state.m_budget.m_loan == 0 )
                {
                    GlobalEvent ev = new GlobalEvent();
                    ev.m_eventType = GlobalEventType.GAME_MODE_MONEY_RETURNED;

                    GlobalEventManager.Instance.OnGlobalEvent( ev );

                    requirementPassed = true;
                }
            }

            return requirementPassed;
        }

        /// <summary>
        /// Builds the player-facing description of a requirement, which CheckObjectives also puts
        /// into its notification. The localization key is the condition type's enum name, and the
        /// arguments depend on the type: the value with a percent sign for the success rate, the
        /// plain value for hospital-wide counts, the value plus a localized department or room
        /// name, or only the department name for the clinic and hospitalization types. For example,
        /// TREATMENT_SUCCESS_RATE with value 90 passes "90%".
        /// </summary>
        public static string GetRequirementLocalizedText( GameDBInsuranceCompanyRequirement requirement )
        {
            if( requirement.ConditionType == InsuranceCompanyConditionType.TREATMENT_SUCCESS_RATE )
            {
                return StringTable.GetInstance().GetLocalizedText( requirement.ConditionType.ToString(),
                                                        requirement.ConditionValue + "%" );
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS ||
                     requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY ||
                     requirement.ConditionType == InsuranceCompanyConditionType.TREATED_IMMOBILE_PATIENTS  ||
                     requirement.ConditionType == InsuranceCompanyConditionType.NUMBER_OF_AMBULANCES ||
                     requirement.ConditionType == InsuranceCompanyConditionType.BALANCE ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PROFITABLE_DAYS ||
                     requirement.ConditionType == InsuranceCompanyConditionType.BANK_BALANCE ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE )
            {
                return StringTable.GetInstance().GetLocalizedText( requirement.ConditionType.ToString(), requirement.ConditionValue.ToString() );
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.TREATED_PATIENTS_PER_DAY_AT_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PRESTIGE_AT_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.PROFIT_PER_DAY_AT_DEPARTMENT )
            {
                // ConditionDatabaseID is looked up as a department here but as a room type in the
                // WORKING_ROOMS branch below; the same field holds either kind of ID depending on
                // the condition type.
                GameDBDepartment department = Database.Instance.GetEntry<GameDBDepartment>( requirement.ConditionDatabaseID );
                string departmentName = StringTable.GetInstance().GetLocalizedText( department );
                return StringTable.GetInstance().GetLocalizedText( requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), departmentName );
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.WORKING_ROOMS )
            {
                GameDBRoomType room = Database.Instance.GetEntry<GameDBRoomType>( requirement.ConditionDatabaseID );
                string roomName = StringTable.GetInstance().GetLocalizedText( room );
                return StringTable.GetInstance().GetLocalizedText( requirement.ConditionType.ToString(), requirement.ConditionValue.ToString(), roomName );
            }
            else if( requirement.ConditionType == InsuranceCompanyConditionType.WORKING_CLINIC_AT_DEPARTMENT ||
                     requirement.ConditionType == InsuranceCompanyConditionType.WORKING_HOSPITALIZATION_AT_DEPARTMENT )
            {
                GameDBDepartment department = Database.Instance.GetEntry<GameDBDepartment>( requirement.ConditionDatabaseID );
                string departmentName = StringTable.GetInstance().GetLocalizedText( department );
                return StringTable.GetInstance().GetLocalizedText( requirement.ConditionType.ToString(), departmentName );
            }

            // Returned for any condition type not listed above.
            return "UNKNOWN_REQUIREMENT";
        }

        /// <summary>
        /// Builds the reward text shown in the objective notification, keyed by the reward type's
        /// enum name. RewardParam is read as a room, department or event ID for unlocks and passed
        /// through as raw text for money and interns. The extra-patient rewards ignore RewardParam
        /// and show this company's database extra-per-day amount, so the method reads this
        /// instance's entry.
        /// </summary>
        public string GetRewardLocalizedText( GameDBInsuranceCompanyReward reward )
        {
            switch( reward.RewardType )
            {
            case InsuranceCompanyReward.UNLOCK_ROOM:
                {
                    GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>( reward.RewardParam );
                    string roomName = StringTable.GetInstance().GetLocalizedText( roomType );
                    return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString(), roomName );
                }

            case InsuranceCompanyReward.UNLOCK_DEPARTMENT:
                {
                    GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( reward.RewardParam );
                    string departmentName = StringTable.GetInstance().GetLocalizedText( gameDBDepartment );
                    return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString(), departmentName );
                }

            case InsuranceCompanyReward.UNLOCK_DEPARTMENT_HOSPITALIZATION:
                {
                    GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( reward.RewardParam );
                    string departmentName = StringTable.GetInstance().GetLocalizedText( gameDBDepartment );
                    return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString(), departmentName );
                }
            
            // RewardParam is passed as text here, whereas ProcessReward parses it as an int for
            // these same rewards.
            case InsuranceCompanyReward.MONEY_GRANT:
            case InsuranceCompanyReward.GET_GREAT_INTERNS:
                return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString(), reward.RewardParam );

            case InsuranceCompanyReward.MORE_MOBILE_PATIENTS:
                {
                    int moreMobilePatients = m_gameDBInsuranceCompany.Entry.UnlockedExtraPatientsPerDay;

                    return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString(), moreMobilePatients.ToString() );
                }

            case InsuranceCompanyReward.MORE_IMMOBILE_PATIENTS:
                {
                    int moreImmobilePatients = m_gameDBInsuranceCompany.Entry.UnlockedExtraImmobilePerDay;

                    return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString(), moreImmobilePatients.ToString() );
                }

            case InsuranceCompanyReward.UNLOCK_EVENT:
                {
                    GameDBEvent eventDB = Database.Instance.GetEntry<GameDBEvent>( reward.RewardParam );
                    string eventName = StringTable.GetInstance().GetLocalizedText( eventDB );
                    return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString(), eventName );
                }

            case InsuranceCompanyReward.NONE:
            case InsuranceCompanyReward.UNLOCK_AMBULANCES:
            case InsuranceCompanyReward.FINISH_DEMO:
                return StringTable.GetInstance().GetLocalizedText( reward.RewardType.ToString() );
            }

            // Returned for any reward type not handled above.
            return "UNKNOWN_REWARD";
        }

        /// <summary>
        /// Applies one objective reward. Unlocks go to InsuranceManager or to the matching
        /// department, money and interns parse RewardParam as an int, and the extra-patient rewards
        /// only set flags that take effect the next time CalculatePatientCounts runs.
        /// </summary>
        void ProcessReward( GameDBInsuranceCompanyReward reward, Solrelix.InsuranceCheckMode insuranceCheckMode )
        {
            switch( reward.RewardType )
            {
                case InsuranceCompanyReward.UNLOCK_ROOM:
                {
                    GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>( reward.RewardParam );
                    InsuranceManager.Instance.UnlockRoom( roomType );
                    break;
                }

                case InsuranceCompanyReward.UNLOCK_DEPARTMENT:
                {
                    GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( reward.RewardParam );

                    Department department = MapScriptInterface.Instance.GetDepartmentOfType( gameDBDepartment );
                    department.Unlock();
                    break;
                }

                case InsuranceCompanyReward.UNLOCK_DEPARTMENT_HOSPITALIZATION:
                {
                    GameDBDepartment gameDBDepartment = Database.Instance.GetEntry<GameDBDepartment>( reward.RewardParam );

                    Department department = MapScriptInterface.Instance.GetDepartmentOfType( gameDBDepartment );
                    department.UnlockHospitalization();
                    break;
                }            

                case InsuranceCompanyReward.MONEY_GRANT:
                    // RewardParam has to parse as an integer; int.Parse throws otherwise.
                    Hospital.Instance.Pay( int.Parse( reward.RewardParam ), PaymentCategory.INSURANCE_OBJECTIVES );

                    // At day start the grant is also added to today's profit figure, so the daily
                    // statistics include it; in other modes only the payment is made.
                    if( insuranceCheckMode == InsuranceCheckMode.DAY_START )
                    {
                        Hospital.Instance.m_state.m_dailyStatistics.m_profit += int.Parse( reward.RewardParam );
                    }

                    break;

                case InsuranceCompanyReward.MORE_IMMOBILE_PATIENTS:
                    m_unlockedExtraImmobilePatients = true;

                    break;

                case InsuranceCompanyReward.MORE_MOBILE_PATIENTS:
                    m_unlockedExtraPatients = true;

                    break;

                case InsuranceCompanyReward.UNLOCK_AMBULANCES:
                    InsuranceManager.Instance.m_state.m_ambulancesUnlocked = true;
                    break;

                case InsuranceCompanyReward.UNLOCK_EVENT:
                {
                    GameDBEvent eventDB = Database.Instance.GetEntry<GameDBEvent>( reward.RewardParam );
                    InsuranceManager.Instance.UnlockEvent( eventDB );

                    break;
                }

                case InsuranceCompanyReward.GET_GREAT_INTERNS:
                    // Adds to InsuranceManager's running count, so several such rewards
                    // accumulate.
                    InsuranceManager.Instance.m_state.m_rewardedGreatInterns += int.Parse( reward.RewardParam );

                    break;

                case InsuranceCompanyReward.NONE:
                    break;
            }
        }

        /// <summary>
        /// Decides, for each spawned patient of this company, whether to keep it, send it back into
        /// the queue, or dismiss it with ClearSlot. Slots whose entity is gone are only emptied;
        /// patients in an active event are kept; patients whose hospitalization finished before
        /// their event are kept and marked EVENT_FINISHED. With forceDelete every other patient is
        /// dismissed; otherwise a chain of checks dismisses treated, sent-away,
        /// ambulance-reserving, dead or dying, stale immobile and wrong-insurance patients. Left
        /// patients needing rediagnosis or lab work return to Spawned; anyone else is kept
        /// unchanged.
        /// </summary>
        public void RecyclePatients( bool forceDelete = false )
        {
            foreach( PatientSpawnSlot patientSpawnSlot in m_patients )
            {
                // A reference whose entity no longer checks out is only nulled, without going
                // through ClearSlot.
                if( patientSpawnSlot.m_patient != null && !patientSpawnSlot.m_patient.CheckEntity() )
                {
                    patientSpawnSlot.m_patient = null;
                    continue;
                }

                if( patientSpawnSlot.m_patient != null && patientSpawnSlot.m_patient.GetEntity() != null )
                {
                    GLib.Entity patientCharacter = patientSpawnSlot.m_patient.GetEntity();

                    BehaviorPatient behaviorPatient = patientCharacter.GetComponent<BehaviorPatient>();

                    // Entities without a BehaviorPatient are kept in their slot untouched.
                    if( behaviorPatient != null )
                    {
                        if( behaviorPatient.m_state.m_eventState == PatientEventState.ACTIVE )
                            continue;

                        // Don't delete patients that haven't finished their event 
                        // but got their hospitalization resolved already (e.g. separating twins that died)
                        if( behaviorPatient.m_state.m_eventState == PatientEventState.HOSPITAL_FINISHED )
                        {
                            // Switching to EVENT_FINISHED keeps the patient this time but lets a
                            // later recycle pass apply the normal checks to it.
                            behaviorPatient.m_state.m_eventState = PatientEventState.EVENT_FINISHED;
                            continue;
                        }

                        // forceDelete dismisses every patient that got past the event checks
                        // above, whatever its treatment state.
                        if( forceDelete )
                        {
                            ClearSlot( patientSpawnSlot );
                        }
                        else
                        {
                            // Correctly treated or sent-away patients are dismissed unless their
                            // state is overridden by hospitalization; a treated patient who still
                            // has queued lab procedures and was neither sent away nor sent home
                            // falls through to the checks below instead.
                            if( ( behaviorPatient.HasBeenCorrectlyTreated() &&
                                  behaviorPatient.m_state.m_patientState != PatientState.OverriddenByHospitalization ) ||
                                ( ( behaviorPatient.m_state.m_sentAway &&
                                    behaviorPatient.m_state.m_patientState != PatientState.OverriddenByHospitalization) ) )
                            {
                                if( patientCharacter.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count == 0 || behaviorPatient.m_state.m_sentAway || behaviorPatient.m_state.m_sentHome )
                                {
                                    ClearSlot( patientSpawnSlot );
                                    continue;
                                }
                            }

                            // Patients reserving an ambulance are dismissed here regardless of the
                            // checks that follow.
                            if( behaviorPatient.m_state.m_patientState == PatientState.ReservingAmbulance )
                            {
                                ClearSlot( patientSpawnSlot );
                                continue;
                            }

                            // Dead and almost-dead-idle hospitalization states are dismissed.
                            if( behaviorPatient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Dead ||
                                behaviorPatient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.AlmostDeadIdle )
                            {
                                ClearSlot( patientSpawnSlot );
                                continue;
                            }

                            // Patients with an immobile symptom who are not under hospitalization
                            // are dismissed with a warning when the company is not contracted or
                            // today's immobile count is 0; otherwise they go on to the remaining
                            // checks.
                            if( behaviorPatient.m_state.m_medicalCondition.HasImmobileSymptom() &&
                                behaviorPatient.m_state.m_patientState != PatientState.OverriddenByHospitalization )
                            {
                                if( !m_isContracted || m_immobileSpawnedToday == 0 )
                                {
                                    behaviorPatient.m_entity.LogWarning( "Immobile patient from last day won't come back." );
                                    ClearSlot( patientSpawnSlot );
                                    continue;
                                }
                            }

                            // Patients whose recorded insurance entry belongs to another company
                            // are dismissed, which keeps this list to this company's own patients.
                            if( behaviorPatient.m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry != m_gameDBInsuranceCompany.Entry )
                            {
                                behaviorPatient.m_entity.LogWarning( "Wrong insurance" );
                                ClearSlot( patientSpawnSlot );
                                continue;
                            }

                            // Left patients whose event is unfinished and who were misdiagnosed or
                            // still have lab procedures queued are sent back: the wrong diagnosis
                            // is updated, the department link is restored, discomfort and
                            // satisfaction are reset, and they return to Spawned with a visit time
                            // between 8.25 and 9.75. Any other Left patient is dismissed.
                            if( behaviorPatient.m_state.m_patientState == PatientState.Left )
                            {                            
                                if ( behaviorPatient.m_state.m_eventState != PatientEventState.EVENT_FINISHED )
                                {
                                    if( behaviorPatient.HasBeenIncorrectlyDiagnosed() || patientCharacter.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count > 0 )
                                    {
                                        if( behaviorPatient.HasBeenIncorrectlyDiagnosed() )
                                        {
                                            behaviorPatient.m_state.m_medicalCondition.UpdateWrongDiagnosis();
                                        }

                                        Department department = behaviorPatient.GetDepartment();

                                        // Re-adds the patient to its department's patient list if
                                        // it dropped out, so the returning patient is tracked
                                        // there again.
                                        if (department != null && !department.m_departmentPersistentData.m_patients.Contains(patientCharacter))
                                        {
                                            patientCharacter.LogWarning("Patient detached from their department!!! (Fixing)");
                                            department.m_departmentPersistentData.m_patients.Add(patientCharacter);
                                        }

                                        patientCharacter.GetComponent<MoodComponent>().ResetDiscomfort();
                                        patientCharacter.GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
                                        patientCharacter.GetComponent<MoodComponent>().ResetSatisfaction();
                                        behaviorPatient.m_state.m_fVisitTime = Random.Range( 8.25f, 9.75f );
                                        patientCharacter.GetComponent<BehaviorPatient>().SwitchState( PatientState.Spawned );
                                        behaviorPatient.m_state.m_untreated = false;
                                        continue;
                                    }
                                }

                                ClearSlot( patientSpawnSlot );

                                continue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Dismisses the patient in a slot and empties the slot. If the entity is already gone,
        /// only a warning is logged; otherwise the patient is removed from its department first and
        /// then dismissed by the hospital. Every caller here passes a slot that holds a patient
        /// reference.
        /// </summary>
        void ClearSlot( PatientSpawnSlot slot )
        {
            if( slot.m_patient != null && slot.m_patient.GetEntity() == null )
            {
                Debug.LogWarning( "A spaw slot in" + m_gameDBInsuranceCompany.Entry.DatabaseID + " had an already deleted patient!" );
            }
            else
            {
                Department department = slot.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetDepartment();
                if( department != null )
                {
                    department.RemovePatient( slot.m_patient.GetEntity() );
                }

                Hospital.Instance.DismissCharacter( slot.m_patient.GetEntity() );
            }

            // Emptied in both branches, so the respawn and recycle passes see the slot as free
            // afterwards.
            slot.m_patient = null;
        }

        /// <summary>
        /// Returns a visit hour for patient patientIndex out of totalPatients. The smooth
        /// distribution, used for immobile patients, spreads them from hour 1 across 22 hours with
        /// up to three quarters of a slot of jitter: for 4 patients each slot is 5.5 hours, so
        /// patient 2 arrives between 12 and 16.125. Otherwise, for outpatients, the first half
        /// arrive from 8 to 10 and the rest from 10 over 5 hours, each with up to 0.25 hours of
        /// jitter.
        /// </summary>
        float GetVisitTime( float patientIndex, float totalPatients, bool smoothDistribution )
        {
            if( smoothDistribution )
            {
                // spread the patients evenly over an interval of 22 hours
                float perPatientIntervalTime = 22 / totalPatients;
                // start at 1 and add some randomness to make arrival appear more natural
                return 1 + patientIndex * perPatientIntervalTime + Random.Range( 0, perPatientIntervalTime * 0.75f );
            }
            else
            {
                // the first half of the patients arrives between 8:00 and 10:00
                if( patientIndex < totalPatients / 2 )
                {
                    // Float division, so odd counts split unevenly: with 5 patients the half is
                    // 2.5, indices 0 to 2 land in this branch with 0.8-hour slots, and index 2
                    // starts at 9.6.
                    float perPatientInHourRequirement = 2f / ( totalPatients / 2 );
                    // add some randomness to make arrival appear more natural
                    return 8 + patientIndex * perPatientInHourRequirement + Random.Range( 0, 0.25f );
                }
                // the other half arrives over the 5 hours from 10:00
                else
                {
                    // With 5 patients, indices 3 and 4 get 2-hour slots counted from 2.5, so index
                    // 3 starts at 11 and index 4 at 13.
                    float perPatientInHourRequirement = 5f / ( totalPatients / 2 );
                    // add some randomness to make arrival appear more natural
                    return 10 + ( patientIndex - totalPatients / 2 ) * perPatientInHourRequirement + Random.Range( 0, 0.25f );
                }
            }
        }

        /// <summary>
        /// Sets today's patient counts from the database. Each count is the base plus the unlocked
        /// extra, then either scaled down by the hospital's prestige modifier when it is under 100
        /// and the company has no daily increase, or raised by the daily increase times the current
        /// day. For example, a base of 10 with 4 extra unlocked and a modifier of 80 gives (int)(14
        /// * 80 / 100) = 11, while a daily increase of 2 on day 5 gives 14 + 10 = 24 with no
        /// scaling.
        /// </summary>
        public void CalculatePatientCounts()
        {
            GameDBInsuranceCompany company = m_gameDBInsuranceCompany.Entry;
            m_patientsSpawnedToday = company.PatientsPerDay + ( m_unlockedExtraPatients ? company.UnlockedExtraPatientsPerDay : 0 );
            m_immobileSpawnedToday = company.ImmobilePerDay + ( m_unlockedExtraImmobilePatients ? company.UnlockedExtraImmobilePerDay : 0 );


            // Only used as a presence test: the department found is not stored, and the same null
            // check also suppresses the immobile daily increase below.
            Department departmentWithDiagnoses = Hospital.Instance.GetRandomDepartmentWithDiagnoses( PatientMobility.IMOBILE );

            // stop spawning immobile patients if there is no department to take them
            if( departmentWithDiagnoses == null )
                m_immobileSpawnedToday = 0;

            float prestigePatientModifier = Hospital.Instance.GetPrestigePatientsModifier();
            // Scaling and the per-day increase exclude each other: a company with an increase is
            // never scaled down by prestige. The cast truncates, so 14 patients at a modifier of
            // 85 give 11.9 and then 11.
            if( prestigePatientModifier < 100 && company.PatientsPerDayIncrease == 0 )
            {
                m_patientsSpawnedToday = (int)( ( m_patientsSpawnedToday * prestigePatientModifier ) / 100 );
            }

            if( prestigePatientModifier < 100 && company.ImmobilePerDayIncrease == 0 )
            {
                m_immobileSpawnedToday = (int)( ( m_immobileSpawnedToday * prestigePatientModifier ) / 100 );
            }

            // Added after any scaling and multiplied by the current day from DayTime, so the count
            // grows linearly as days pass.
            if( company.PatientsPerDayIncrease > 0 )
            {
                m_patientsSpawnedToday += company.PatientsPerDayIncrease * DayTime.Instance.GetDay();
            }

            if( company.ImmobilePerDayIncrease > 0 && departmentWithDiagnoses != null )
            {
                m_immobileSpawnedToday += company.ImmobilePerDayIncrease * DayTime.Instance.GetDay();
            }
        }

        // Removes all non-recycled patients of an insurance company and then generates a new set of patients
        public void RespawnPatients()
        {
            // Outpatients first, then immobile patients; each pass clears and regenerates only its
            // own slot list.
            RespawnOutpatients();
            RespawnImmobilePatients();
        }

        /// <summary>
        /// Dismisses every patient still waiting in an outpatient slot, grows the slot list to
        /// today's count, then generates one patient for each index from 0 to
        /// m_patientsSpawnedToday - 1. Slots beyond today's count stay in the list but hold no
        /// patient after the clearing step. Outpatients use the morning distribution of
        /// GetVisitTime.
        /// </summary>
        public void RespawnOutpatients()
        {
            // remove all non-recycled patients first
            foreach( PatientSpawnSlot patientSpawnSlot in m_patientsSpawnedOutpatients )
            {
                if( patientSpawnSlot.m_patient != null )
                {
                    ClearSlot( patientSpawnSlot );
                }
            }

            // add new slots if the amount of patient planned for today was increased (e.g. increase by time)
            while( m_patientsSpawnedOutpatients.Count < m_patientsSpawnedToday )
            {
                m_patientsSpawnedOutpatients.Add( new PatientSpawnSlot() );
            }

            // Each index is paired with the daily total so GetVisitTime can place the patient in
            // the day; with a count of 0 nothing is generated.
            for( int i = 0; i < m_patientsSpawnedToday; i++ )
            {
                AddGeneratedPatient( i, m_patientsSpawnedToday, PatientMobility.MOBILE, false );
            }
        }

        /// <summary>
        /// Immobile counterpart of RespawnOutpatients, using the smooth all-day distribution;
        /// AddGeneratedPatient may still turn these patients mobile.
        /// </summary>
        public void RespawnImmobilePatients()
        {
            // Immobile patients
            // remove all non-recycled patients first
            foreach( PatientSpawnSlot patientSpawnSlot in m_patientsSpawnedImmobile )
            {
                if( patientSpawnSlot.m_patient != null )
                {
                    ClearSlot( patientSpawnSlot );
                }
            }

            // add new slots if the amount of patient planned for today was increased (e.g. increase by time)
            while( m_patientsSpawnedImmobile.Count < m_immobileSpawnedToday )
            {
                m_patientsSpawnedImmobile.Add( new PatientSpawnSlot() );
            }

            for( int i = 0; i < m_immobileSpawnedToday; i++ )
            {
                AddGeneratedPatient( i, m_immobileSpawnedToday, PatientMobility.IMOBILE, true );
            }
        }

        /// <summary>
        /// Creates one patient at a random spawn position on the ground floor, stores it in slot
        /// index of the list chosen by the requested mobility, and adds it to the floor. An
        /// immobile request becomes mobile when there are no ambulances or no inpatient department.
        /// Some outpatients become referrals that are routed straight to their condition's
        /// department. index must lie within the slot list, which both respawn methods ensure
        /// before calling.
        /// </summary>
        void AddGeneratedPatient( int index, int patientCounter, PatientMobility mobility, bool smoothDistribution )
        {
            Floor groundFloor = Hospital.Instance.GetGroundFloor();
            GLib.Vector2i spawnPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();

            GLib.Entity character = null;
            PatientMobility finalMobility = mobility;

            if( mobility == PatientMobility.IMOBILE )
            {
                if( AmbulanceManager.Instance.GetAmbulanceCount() == 0 || !Hospital.Instance.HasAnyInpatientDepartment() )
                {
                    Debug.LogWarning( "Newly spawned patient should be mobile!" );
                    finalMobility = PatientMobility.MOBILE;
                }
            }

            // Picks the slot list from the requested mobility, so an immobile request downgraded
            // to mobile still takes immobile slot [index], which the caller built beforehand and
            // which leaves the outpatient slots untouched.
            PatientSpawnSlot patientSpawnSlot = mobility == PatientMobility.MOBILE ? m_patientsSpawnedOutpatients[index] : m_patientsSpawnedImmobile[index];

            character = LopitalEntityFactory.CreateCharacterPatient( groundFloor, spawnPosition, finalMobility );
            BehaviorPatient behaviorPatient = character.GetComponent<BehaviorPatient>();

            // Only a warning: the patient is still generated as mobile even though its condition
            // has an immobile symptom.
            if( finalMobility == PatientMobility.MOBILE && behaviorPatient.m_state.m_medicalCondition.HasImmobileSymptom() )
                Debug.LogWarning( "Newly spawned patient should be mobile! " + behaviorPatient.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID );

            // Looked up so that referrals are never created for conditions that belong to the
            // emergency department.
            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>( "DPT_EMERGENCY" );

            // for outpatients, some of the patients have a referral from another hospital (depends on the tweakable value)
            if( finalMobility == PatientMobility.MOBILE && Random.Range( 0, 100 ) > 100 - Database.Instance.GetEntry<GameDBTweakableInt>( "CLINIC_REFERRAL_PATIENTS_PERCENT" ).Value &&
                behaviorPatient.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DepartmentRef.Entry != emergencyDepartment )
            {
                // The roll uses the integer Random.Range, which returns 0 to 99 and must exceed
                // 100 minus the tweak: with a tweak of 20, rolls 81 to 99 qualify.
                behaviorPatient.m_state.m_fromReferral = true;

                behaviorPatient.ResolveComplainedAboutSymptoms();

                behaviorPatient.m_state.m_medicalCondition.UpdatePossibleDiagnoses( character );

                // The referral is moved to the department of its medical condition, and
                // m_finishedAtReception is then set to false.
                behaviorPatient.ChangeDepartment( MapScriptInterface.Instance.GetDepartmentOfType(
                    behaviorPatient.m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DepartmentRef.Entry ), false );

                behaviorPatient.GetComponent<BehaviorPatient>().m_state.m_finishedAtReception = false;
            }

            // The visit time uses the slot index and the daily total, so the patients of one
            // respawn pass are spread across the day instead of arriving together.
            character.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = GetVisitTime( index, patientCounter, smoothDistribution );
            character.GetComponent<BehaviorPatient>().m_state.m_patientState = PatientState.Spawned;
            // Tags the patient with this company; RecyclePatients later dismisses any patient
            // whose tag does not match.
            character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = m_gameDBInsuranceCompany.Entry;
            // Storing the entity in the slot lets the next respawn pass dismiss it if it never
            // spawned, and lets OnPatientSpawned find and clear it once it does.
            patientSpawnSlot.m_patient = character;

            groundFloor.AddCharacter( character );
        }

        /// <summary>
        /// Moves a patient that has just spawned from the pre-generated slots into m_patients:
        /// every spawned-list slot holding it is cleared, and it is appended to m_patients unless
        /// already present. After this the respawn passes no longer dismiss it, and RecyclePatients
        /// decides what happens to it.
        /// </summary>
        public void OnPatientSpawned( GLib.Entity patient )
        {
            // clearing out references so manually spawned (via CheatAddPatientsAll, or via knowledge) patients work with the recycle functions
            foreach( PatientSpawnSlot patientSlot in m_patientsSpawnedOutpatients )
            {
                if( patientSlot.m_patient == patient )
                {
                    patientSlot.m_patient = null;
                }
            }

            foreach( PatientSpawnSlot patientSlot in m_patientsSpawnedImmobile )
            {
                if( patientSlot.m_patient == patient )
                {
                    patientSlot.m_patient = null;
                }
            }

            // if the patient is not already in the m_patients, add it there
            bool gotPatient = false;
            // The duplicate check keeps a patient reported twice from getting two slots.
            foreach( PatientSpawnSlot patientSlot in m_patients )
            {
                if( patientSlot.m_patient == patient )
                {
                    gotPatient = true;
                }
            }

            if( !gotPatient )
            {
                AddSpawnedPatient( patient );
            }
        }

        /// <summary>
        /// Always appends a new slot, even if the patient is already listed; OnPatientSpawned does
        /// the duplicate check before calling it.
        /// </summary>
        public void AddSpawnedPatient( GLib.Entity patientCharacter )
        {
            m_patients.Add( new PatientSpawnSlot() );
            PatientSpawnSlot newSlot = m_patients[m_patients.Count - 1];
            newSlot.m_patient = patientCharacter;
        }

        /// <summary>
        /// Empties every slot in m_patients that holds this patient; the slots stay in the list,
        /// and pre-generated slots are not touched.
        /// </summary>
        public void DismissPatient( GLib.Entity patientCharacter )
        {
            foreach( PatientSpawnSlot patientSlot in m_patients )
            {
                if( patientSlot.m_patient != null && patientSlot.m_patient == patientCharacter )
                {
                    patientSlot.m_patient = null;
                }
            }
        }

        /// <summary>
        /// Counts outpatients that have been generated but not yet spawned, that is, occupied
        /// outpatient slots.
        /// </summary>
        public int DEBUG_CountGeneratedOutpatients()
        {
            int result = 0;

            foreach( PatientSpawnSlot patientSlot in m_patientsSpawnedOutpatients )
            {
                if( patientSlot.m_patient != null )
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts immobile patients that have been generated but not yet spawned.
        /// </summary>
        public int DEBUG_CountGeneratedImmobile()
        {
            int result = 0;

            foreach( PatientSpawnSlot patientSlot in m_patientsSpawnedImmobile )
            {
                if( patientSlot.m_patient != null )
                {
                    result++;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts occupied slots in m_patients, the spawned patients this company still references.
        /// </summary>
        public int DEBUG_CountPatients()
        {
            int result = 0;

            foreach( PatientSpawnSlot patientSlot in m_patients )
            {
                if( patientSlot.m_patient != null )
                {
                    result++;
                }
            }

            return result;
        }
    }
}
