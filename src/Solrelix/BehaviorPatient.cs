/*
 * Drives one hospital patient as a per-frame state machine, from its hidden spawn through
 * reception, the queue machine, the waiting room, doctor and lab-specialist visits, treatment, the
 * hand-off to hospitalization, collapse, death and leaving. Every piece of progress lives in the
 * shared m_state object, which GetPersistentData returns, so a save reloads through the state
 * constructor. Update advances the medical condition and then sends control to one UpdateStateX
 * method chosen by m_state.m_patientState. Those methods mostly wait for the walk, procedure or
 * use component to go idle, then reserve or release staff through their CurrentPatient fields and
 * call SwitchState. A medical condition must be set through RandomizeMedicalCondition or
 * SetMedicalCondition before the patient leaves Spawned, because the later states use it without
 * checking for null.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;



namespace Solrelix
{
    /// <summary>
    /// Patient-specific constants and fields come first; most per-patient data sits in m_state
    /// rather than in fields, so only m_oddFrame, m_examinationsDirty and the debug flag are lost
    /// when the state object is saved and reloaded.
    /// </summary>
    public class BehaviorPatient : Behavior
    {
        /// <summary>
        /// CheckReception compares the worst known complained-about hazard against this level using
        /// SymptomHazard's declared order; anything below Medium skips the receptionist and goes
        /// straight to the emergency interview.
        /// </summary>
        public static readonly SymptomHazard HAZARD_LEVEL_FOR_RECEPTION = SymptomHazard.Medium;
        public const float LONG_WAIT_TIME_HOURS = 2.0f;
        /// <summary>
        /// Besides its name, GetLyingInteractionPosition reads this value as a fractional tile
        /// offset for the COLLAPSED_LEFT position.
        /// </summary>
        public const float LONG_WAIT_TIME_HOURS_COLLAPSE = 0.25f;
        /// <summary>
        /// In-game hours that blocked states and the wait for a hospital bed tolerate; it is
        /// converted to real seconds before being compared with m_timeInState, which counts real
        /// seconds since the last SwitchState.
        /// </summary>
        public const float BLOCKED_TIME_HOURS = 0.5f;
        /// <summary>
        /// Percent chance of surviving a medium or high collapse, indexed by how many such
        /// collapses the patient has already had: the first gets 100, the second 50, the third 20,
        /// and any index past the end of the array counts as 0.
        /// </summary>
        public int[] COLLAPSE_SURVIVAL = {100, 50, 20, 10, 5, 2, 1, 0, 0, 0};

        /// <summary>
        /// Shared, saved data for this patient; the other components read and write it through
        /// GetComponent&lt;BehaviorPatient&gt;().m_state as well.
        /// </summary>
        public BehaviorPatientStateData m_state;
        /// <summary>
        /// Base animation IDs that GetSpecificAnimation swaps for their "_sick" variant when the
        /// worst hazard is above Medium.
        /// </summary>
        private static readonly string[] overridenAnimations = new string[] {"walk", "sit_in", "sit_idle"};
        /// <summary>
        /// Flips on every Update; when scattered updates are enabled the state logic runs only on
        /// calls where it becomes true, and the random start spreads patients over alternating
        /// frames.
        /// </summary>
        private bool m_oddFrame;
        /// <summary>
        /// Set from outside when examination availability may have changed; the next Update that
        /// reaches the state logic refreshes the examinations once and clears it.
        /// </summary>
        public bool m_examinationsDirty;
        /// <summary>
        /// Makes the "collapse on clinic" error in TryToCollapse and TryToCollapseOnSymptom log
        /// once per patient instead of every frame.
        /// </summary>
        public bool DEBUG_diagnosisErrorReported;

        /// <summary>
        /// Builds a brand-new patient; its medical condition is assigned afterwards by one of the
        /// SetMedicalCondition or RandomizeMedicalCondition calls.
        /// </summary>
        public BehaviorPatient(Entity character, Vector2i startPosition) : base(character)
        {
            Init(startPosition);
        }

        /// <summary>
        /// Rebuilds a patient from saved data; the saved object becomes m_state directly rather
        /// than being copied.
        /// </summary>
        public BehaviorPatient(Entity character, BehaviorPatientStateData state) : base(character)
        {
            m_state = state;
            // Random start parity so that loaded patients don't all run their state logic on the
            // same frame.
            m_oddFrame = UnityEngine.Random.Range(0, 100) > 50;
            // A condition whose database entry has been deleted is dropped and logged, leaving the
            // patient with no medical condition.
            if (m_state.m_medicalCondition.m_gameDBMedicalCondition.IsDeleted)
            {
                m_state.m_medicalCondition = null;
                m_entity.LogError("Patient had a deleted medical condition.");
            }
            // The possible diagnoses are recomputed for the current database, and the condition is
            // advanced once by 10.0 through the same Update used each frame.
            if (m_state.m_medicalCondition != null)
            {
                m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
                m_state.m_medicalCondition.Update(10.0f, m_entity);
            }
        }

        /// <summary>
        /// Starts the patient hidden in Spawned, registered with the default department and with an
        /// Unknown priority; UpdateStateSpawned later moves it to a real department.
        /// </summary>
        private void Init(Vector2i startPosition)
        {
            m_state = new BehaviorPatientStateData();
            m_state.m_patientState = PatientState.Spawned;
            m_state.m_department = MapScriptInterface.Instance.GetDefaultDepartment();
            // The department is both stored and told about the patient, so the later RemovePatient
            // calls in EnsureDepartment and UpdateStateSpawned have a matching registration to
            // undo.
            MapScriptInterface.Instance.GetDefaultDepartment().AddPatient(m_entity);
            m_state.m_priority = SymptomHazard.Unknown;
            // The visit time is the current time of day, so UpdateStateSpawned can act on the very
            // next update that falls inside its 0.1-hour window.
            m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours();
            m_state.m_hidden = true;
            // Starts as surviving; WillSuriveCollapse re-rolls it only while it is still true or
            // an anesthesiologist is present, so a failed roll otherwise sticks.
            m_state.m_willSurviveCollapse = true;
            m_oddFrame = UnityEngine.Random.Range(0, 100) > 50;
        }

        /// <summary>
        /// Called when the patient joins the hospital; recomputes the discomfort modifiers from the
        /// condition's current symptoms.
        /// </summary>
        public override void AddToHospital()
        {
            GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
        }

        /// <summary>
        /// Replaces the condition with a random one that is enabled in the database and fits the
        /// given mobility, trying 50 draws and then 1000 more before giving up with an error and a
        /// null condition.
        /// </summary>
        public void RandomizeMedicalCondition(PatientMobility allowedMobility)
        {
            m_state.m_medicalCondition = null;          
            // Only conditions not marked Disabled are accepted; the department randomizers may
            // still return disabled ones, which are then rejected.
            List<GameDBMedicalCondition> availableMedicalConditions = new List<GameDBMedicalCondition>();
            foreach (GameDBMedicalCondition medicalCondition in Database.Instance.GetEntries<GameDBMedicalCondition>())
            {
                if (medicalCondition.Disabled == false)
                {
                    availableMedicalConditions.Add(medicalCondition);
                }
            }

            // Each batch picks its own random department, so the second batch of 1000 may draw
            // from a different department than the first 50 did.
            TryToCreateMedicalCondition(availableMedicalConditions, 50, allowedMobility);
            if (m_state.m_medicalCondition == null)
            {
                m_entity.LogWarning("Failed to create medical condition in 50 attempts!");
                TryToCreateMedicalCondition(availableMedicalConditions, 1000, allowedMobility);
                if (m_state.m_medicalCondition == null)
                {
                    m_entity.LogError("Failed to create medical condition in 1000 attempts!");
                }
            }
        }

        /// <summary>
        /// Picks one department for the whole batch, then keeps drawing conditions from that
        /// department type's randomizer until one is created or attemptCount draws are spent.
        /// </summary>
        private void TryToCreateMedicalCondition(List<GameDBMedicalCondition> availableMedicalConditions, int attemptCount, PatientMobility allowedMobility)
        {
            Department availableDepartment = Hospital.Instance.GetRandomDepartmentWithDiagnoses(allowedMobility);
            bool abortMedicalConditionSelection = false;
            // No department offers diagnoses for this mobility: mobile patients fall back to the
            // emergency department, immobile ones give up at once.
            if (availableDepartment == null)
            {
                if (allowedMobility == PatientMobility.MOBILE)
                {
                    availableDepartment = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                    if (availableDepartment == null)
                    {
                        abortMedicalConditionSelection = true;
                    }
                }
                else
                {
                    abortMedicalConditionSelection = true;
                }
            }
            if (abortMedicalConditionSelection)
            {
                m_entity.LogError("No department with diagnoses for " + allowedMobility);
                return;
            }
            GameDBDepartment departmentType = availableDepartment.GetDepartmentType();
            // True when the department accepts no inpatients; such departments supply mobile
            // patients from their clinic randomizer, the others from their mobile one.
            bool notEmergency = !availableDepartment.AcceptsInpatients();
            int searchCount = 0;
            while (m_state.m_medicalCondition == null && searchCount < attemptCount)
            {
                GameDBMedicalCondition selectedMedicalCondition;
                if (allowedMobility == PatientMobility.MOBILE)
                {
                    // Immobile or ANY mobility uses the immobile randomizer; only MOBILE chooses
                    // between the clinic and mobile lists.
                    selectedMedicalCondition = notEmergency ? departmentType.DiagnosisRandomizerClinic.GetRandomValue() : departmentType.DiagnosisRandomizerMobile.GetRandomValue();
                }
                else
                {
                    selectedMedicalCondition = departmentType.DiagnosisRandomizerImmobile.GetRandomValue();
                }
                // A draw outside the enabled list, or one that CreateMedicalCondition rejects by
                // returning null, still costs an attempt; e.g. 50 disabled draws in a row end the
                // first batch with no condition.
                if (availableMedicalConditions.Contains(selectedMedicalCondition))
                {
                    m_state.m_medicalCondition = MedicalCondition.CreateMedicalCondition(selectedMedicalCondition, this, allowedMobility);
                    if (m_state.m_medicalCondition != null)
                    {
                        break;
                    }
                }
                searchCount++;
            }
        }

        /// <summary>
        /// Sets a specific condition for debugging or scripted patients, with ANY mobility and an
        /// optional fixed seed and day-zero symptoms passed through to the factory.
        /// </summary>
        public void SetMedicalCondition(GameDBMedicalCondition medicalCondition, bool DEBUG_forceSymptomsDayZero = false, int randomSeed = -1)
        {
            m_state.m_medicalCondition = MedicalCondition.CreateMedicalCondition(medicalCondition, this, PatientMobility.ANY, DEBUG_forceSymptomsDayZero, randomSeed);
            // A first failure clears every perk of the character before retrying, and each of up
            // to 50 retries with the same seed logs a warning.
            if (m_state.m_medicalCondition == null)
            {
                GetComponent<PerkComponent>().m_perkSet.m_perks.Clear();
            }
            for (int i = 0; m_state.m_medicalCondition == null && i < 50; i++)
            {
                m_entity.LogWarning("Had to clear perks to create medical condition " + medicalCondition.DatabaseID);
                m_state.m_medicalCondition = MedicalCondition.CreateMedicalCondition(medicalCondition, this, PatientMobility.ANY, DEBUG_forceSymptomsDayZero, randomSeed);
            }
        }

        /// <summary>
        /// Every state change restarts m_timeInState and the player-control wait, so all the
        /// timeouts below count from the moment the current state was entered, even when the new
        /// state equals the old one.
        /// </summary>
        public void SwitchState(PatientState state)
        {
            m_state.m_patientState = state;
            m_state.m_timeInState = 0.0f;
            m_state.m_playerControlwaitingTime = 0.0f;
            // Debug setting that prints every transition of every patient.
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
            {
                m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_patientState);
            }
        }

        public PatientState GetState()
        {
            return m_state.m_patientState;
        }

        /// <summary>
        /// Hands out the live state object itself, which is what the save system stores.
        /// </summary>
        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Per-frame entry point; a zero or negative delta (for instance while paused) does nothing
        /// at all, not even advancing timers.
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (deltaTime <= 0.0f)
            {
                return;
            }
            // The condition doesn't progress while the patient is still hidden in Spawned or
            // waiting to reserve an ambulance; in every other state it updates on every call,
            // including the skipped scattered frames.
            if (m_state.m_patientState != PatientState.Spawned && m_state.m_patientState != PatientState.ReservingAmbulance)
            {
                MedicalConditionChange change = m_state.m_medicalCondition.Update(deltaTime, m_entity);
                // A newly activated symptom on a hospitalized patient is passed to the
                // hospitalization component to react to.
                if (change == MedicalConditionChange.SymptomActivated)
                {
                    if (GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        GetComponent<HospitalizationComponent>().ActivatedSymptomCheck();
                    }
                }
            }

            // The state timer grows on every call before the parity check, so it tracks real
            // seconds even when the state logic runs only every other frame.
            m_state.m_timeInState += deltaTime;
            m_oddFrame = !m_oddFrame;

            // With scattered updates, calls where m_oddFrame has just turned false return here;
            // starting from false, calls 1, 3, 5 run the state logic and calls 2, 4, 6 skip it.
            // States given deltaTime below receive only the delta of the call that runs, so their
            // own accumulators (waiting time, player-control time) add up every other frame's
            // delta, unlike m_timeInState.
            if (!m_oddFrame && SettingsManager.Instance.m_gameSettings.m_scatteredUpdate)
            {
                return;
            }
            // Marks whether this patient counts as active for the hospital this frame; hidden,
            // departed, diverted and dead patients clear it.
            bool gotIncome = true;
            // The examination refresh runs before the state logic so that any procedure selection
            // below sees current availability.
            if (m_examinationsDirty)
            {
                GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition(m_state.m_medicalCondition);
                m_examinationsDirty = false;
            }
            // States with an empty case (delivered by or waiting for an ambulance, overridden by
            // hospitalization) do nothing here and remain until some other code switches the
            // state.
            switch (m_state.m_patientState)
            {
                case PatientState.Spawned:
                    UpdateStateSpawned();
                    gotIncome = false;
                    break;
                case PatientState.Idle:
                    UpdateStateIdle();
                    break;
                case PatientState.ReservingAmbulance:
                    UpdateStateReservingAmbulance();
                    break;
                case PatientState.DeliveredByAmbulance:
                    break;
                case PatientState.WaitingForAmbulance:
                    break;
                case PatientState.GoingToReception:
                    UpdateStateGoingToReception();
                    break;
                case PatientState.GoingToReceptionist:
                    UpdateStateGoingToReceptionist();
                    break;
                case PatientState.ExaminedAtReception:
                    UpdateStateExaminedAtReception();
                    break;
                case PatientState.Wandering:
                    UpdateStateWandering();
                    break;
                case PatientState.FindQueueMachine:
                    UpdateStateFindQueueMachine();
                    break;
                case PatientState.GoToQueueMachine:
                    UpdateStateGoingToQueueMachine();
                    break;
                case PatientState.UseQueueMachine:
                    UpdateStateUsingQueueMachine();
                    break;
                case PatientState.GoingToWaitingRoom:
                    UpdateStateGoingToWaitingRoom();
                    break;
                case PatientState.WaitingGoingToChair:
                    UpdateStateGoingToChair();
                    break;
                case PatientState.WaitingSitting:
                    UpdateStateWaitingSitting(deltaTime);
                    break;
                case PatientState.WaitingStandingIdle:
                    UpdateStateWaitingStandingIdle(deltaTime);
                    break;
                case PatientState.WaitingBeingCalled:
                    UpdateStateBeingCalled();
                    break;
                case PatientState.FulfillingNeeds:
                    UpdateStateFulfillingNeeds();
                    break;
                case PatientState.GoingToDoctor:
                    UpdateStateGoingToDoctor(deltaTime);
                    break;
                case PatientState.BeingExamined:
                    UpdateStateBeingExamined();
                    break;
                case PatientState.GoingToTreatment:
                    UpdateStateGoingToTreatment();
                    break;
                case PatientState.BeingTreated:
                    UpdateStateBeingTreated();
                    break;
                case PatientState.Leaving:
                    UpdateStateLeaving();
                    break;
                case PatientState.Left:
                    UpdateStateLeft();
                    gotIncome = false;
                    break;
                case PatientState.BlockedByAmbiguousResults:
                    UpdateStateBlockedByAmbiguousResults();
                    break;
                case PatientState.BlockedByComplicatedDiagnosis:
                    UpdateStateBlockedByComplicatedDiagnosis();
                    break;
                case PatientState.BlockedByNoTreatment:
                    UpdateStateBlockedByNoTreatment();
                    break;
                case PatientState.OverriddenByHospitalization:
                    break;
                case PatientState.GoingToStatLab:
                    UpdateStateGoingToStatLab();
                    break;
                case PatientState.GoingToCollapse:
                    UpdateStateGoingToCollapse();
                    break;
                case PatientState.Collapsing:
                    UpdateStateCollapsing();
                    break;
                case PatientState.SpawnedFromDisabledInsurance:
                    gotIncome = false;
                    break;
                case PatientState.Dead:
                    gotIncome = false;
                    break;
            }

            // Only one active patient is needed for the hospital-wide flag, so the flag is set and
            // never cleared in this class.
            if (gotIncome)
            {
                Hospital.Instance.hadAnyActiveCharactersThisFrame = true;
            }
        }

        /// <summary>
        /// Immobile patients wait here until an ambulance is free; the request is repeated on every
        /// run of the state logic until one is found.
        /// </summary>
        private void UpdateStateReservingAmbulance()
        {
            InsuranceCompany company = InsuranceManager.Instance.GetInsuranceCompany(
                    GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);

                // Patients that come from the level itself skip the insurance check; generated
                // ones need a contracted insurer that has spawned an immobile patient today,
                // otherwise they are diverted to SpawnedFromDisabledInsurance.
                if (!m_state.m_fromLevel)
                {
                    if(!company.m_isContracted || company.m_immobileSpawnedToday == 0)
                    {
                        m_entity.LogWarning("Map contains a patient already waiting for ambulance, doesnt match insurance!");
                        SwitchState(PatientState.SpawnedFromDisabledInsurance);
                        return;
                    }          
                }

                // Patients taking part in an event (event state other than NONE) pass true to the
                // ambulance search.
                Ambulance freeAmbulance = AmbulanceManager.Instance.GetFreeAmbulance(m_state.m_eventState != PatientEventState.NONE);

                if (freeAmbulance != null)
                {

                    // Linking both sides lets the ambulance find its patient and the patient
                    // remember it arrived by ambulance; the call count grows once per successful
                    // reservation.
                    m_state.m_fromAmbulance = true;
                    freeAmbulance.m_state.m_patient = m_entity;
                    freeAmbulance.m_state.m_callCount++;

                    SwitchState(PatientState.WaitingForAmbulance);
                }
        }

        /// <summary>
        /// Keeps the patient hidden until its visit time, then places it in the world and picks its
        /// first path: ambulance for immobile symptoms, otherwise Idle.
        /// </summary>
        private void UpdateStateSpawned()
        {
            m_state.m_hidden = true;
            // The patient shows up only in the 0.1-hour window after m_fVisitTime and before
            // closing time; e.g. with a visit time of 9.5 it appears on an update between 9.5 and
            // 9.6. If no update that runs the state logic lands inside that window, it stays
            // hidden in Spawned.
            if (DayTime.Instance.GetDayTimeHours() > m_state.m_fVisitTime &&
                DayTime.Instance.GetDayTimeHours() <
                m_state.m_fVisitTime + 0.1f &&
                DayTime.Instance.GetDayTimeHours() < 
                Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").EndTime)
            {
                InsuranceCompany company = InsuranceManager.Instance.GetInsuranceCompany(
                    GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);

                // An insurer that is no longer contracted sends the patient away before it becomes
                // visible.
                if (!company.m_isContracted)
                {
                    SwitchState(PatientState.SpawnedFromDisabledInsurance);
                    return;
                }

                // Only logged: a patient flagged for death that spawns again continues normally
                // here.
                if(m_state.m_deathTriggered)
                {
                    m_entity.LogWarning("The dead return!");
                }

                // Placement order: unhide, put on the ground floor, teleport to a random spawn
                // point, then reset needs and satisfaction so leftovers from an earlier visit
                // don't carry over.
                m_state.m_hidden = false;
                m_state.m_sentHome = false;
                GetComponent<WalkComponent>().Floor = Hospital.Instance.GetGroundFloor();
                Vector2i startPosition = MapScriptInterface.Instance.GetRandomSpawnPosition();
                GetComponent<WalkComponent>().ForceWorldPosition(startPosition.m_x, startPosition.m_y);
                GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreatePatientNeeds();
                GetComponent<MoodComponent>().ResetSatisfaction();
                GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
                

                // A deleted department is replaced by the least busy emergency department; with
                // none that accepts outpatients, the patient leaves without paying.
                if (!m_state.m_department.CheckEntity())
                {
                    m_entity.LogWarning("Patient is assigned to a deleted department");
                    m_state.m_department = null;
                    if (!EnsureDepartment())
                    {
                        m_entity.LogWarning("No working emergency...");
                        Leave(false);
                        return;
                    }
                }

                // The default department only holds patients before they spawn, so the
                // registration is undone and a real emergency department is chosen.
                if (m_state.m_department.GetEntity().GetDepartmentType() == 
                    Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
                {
                    m_entity.LogWarning("Patient is assigned to DEFAULT department");
                    m_state.m_department.GetEntity().RemovePatient(m_entity);
                    m_state.m_department = null;
                    if (!EnsureDepartment())
                    {
                        m_entity.LogWarning("No working emergency...");
                        Leave(false);
                        return;
                    }
                }

                // A patient returning with wrong diagnoses from an earlier visit triggers a
                // notification for the player.
                if (m_state.m_medicalCondition.m_wrongDiagnoses != null && m_state.m_medicalCondition.m_wrongDiagnoses.Count > 0)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WRONG_DIAGNOSIS_RETURNS");
                }

                // An emergency assignment is re-validated in case that department has stopped
                // accepting outpatients.
                if (m_state.m_department != null && m_state.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                {
                    if (!EnsureDepartment())
                    {
                        m_entity.LogWarning("No working emergency...");
                        Leave(false);
                    }
                }
                // Vector2i.ZERO_VECTOR means "no reserved tile" throughout this class, so clearing
                // it here drops any tile reference carried over from a previous visit.
                m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                m_state.m_medicalCondition.ResetCollapseTimes(this);
                // Immobile symptoms need the same insurer conditions as in
                // UpdateStateReservingAmbulance; a mismatch hides the patient instantly with a
                // zero-length fade and diverts it.
                if (m_state.m_medicalCondition.HasImmobileSymptom())
                {
                    if (!company.m_isContracted || company.m_immobileSpawnedToday == 0)
                    {
                        m_state.m_sentAway = true;
                        m_entity.LogError("Map contains an immobile patient that doesn't match insurance!");
                        SwitchState(PatientState.SpawnedFromDisabledInsurance);
                        GetComponent<AnimModelComponent>().FadeOut(0f);
                        return;
                    }

                    m_state.m_sentAway = false;
                    GetComponent<AnimModelComponent>().FadeIn(1.0f);
                    // The insurer is told about the spawn only once the patient is actually
                    // admitted, on both the immobile and the mobile branch.
                    company.OnPatientSpawned(m_entity);

                    SwitchState(PatientState.ReservingAmbulance);
                }
                else
                {
                    m_state.m_sentAway = false;
                    GetComponent<AnimModelComponent>().FadeIn(1.0f);
                    company.OnPatientSpawned(m_entity);
                    // Mobile patients check their pending lab procedures before entering Idle,
                    // where the reception or queue path is chosen.
                    GetComponent<ProcedureComponent>().CheckLabProcedures();
                    SwitchState(PatientState.Idle);
                }
            }
        }

        /// <summary>
        /// Turns a pending hospitalization request into an actual hospital stay once a free bed
        /// exists; returns true only when the patient was handed to the hospitalization component,
        /// which callers take as "stop processing this update".
        /// </summary>
        private bool CheckHospitalization()
        {
            if (m_state.m_requestedHospitalizationTreatment != null)
            {
                WalkComponent walkComponent = GetComponent<WalkComponent>();
                // ICU treatments look for a bed in the ICU department, every other hospitalization
                // in the patient's current department.
                Department hospitalizationDepartment = m_state.m_requestedHospitalizationTreatment ==
                                                       Database.Instance.GetEntry<GameDBTreatment>(
                                                           "TRT_HOSPITALIZATION_ICU")
                    ? MapScriptInterface.Instance.GetDepartmentOfType(
                        Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                    : GetDepartment();

                // A missing ICU department only produces a notification; the bed search still runs
                // with a null department.
                if (hospitalizationDepartment == null)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT",
                        StringTable.GetInstance().GetLocalizedText(m_state.m_requestedHospitalizationTreatment.Entry.DatabaseID.ToString()));
                }

                TileObject bedTileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(
                    walkComponent.GetCurrentTile(),
                    walkComponent.GetFloorIndex(), hospitalizationDepartment, new[] {"hospitalization"},
                    AccessRights.STAFF, m_state.m_hopspitalizationRoomType.Entry);

                if (bedTileObject != null)
                {
                    // The outpatient doctor is released only if still reserved for this patient,
                    // and the reference is dropped so the on-call doctor can take over.
                    if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
                    {
                        m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
                    }
                    m_state.m_doctor = null;
                    if (GetDepartment() != hospitalizationDepartment)
                    {
                        ChangeDepartment(hospitalizationDepartment, false);
                    }
                    // The on-call doctor search runs first with true and, if nothing is found,
                    // again with false, both restricted to the hospitalization department.
                    m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor = MapScriptInterface.Instance.FindDoctorAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), m_entity, true, hospitalizationDepartment);
                    if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor == null)
                    {
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor = MapScriptInterface.Instance.FindDoctorAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"), m_entity, false, hospitalizationDepartment);
                    }
                    // The first planned treatment is treated as the one this bed fulfills: its
                    // symptoms are suppressed and it is removed from the queue before the
                    // hospitalization component starts.
                    GetComponent<ProcedureComponent>().SuppressSymptoms(
                        GetComponent<ProcedureComponent>().m_state.m_procedureQueue
                            .m_plannedTreatments[0].Entry);
                    GetComponent<ProcedureComponent>()
                        .m_state.m_procedureQueue.m_plannedTreatments.RemoveAt(0);
                    GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
                    GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.Idle);
                    GetComponent<HospitalizationComponent>().SetHospitalized(
                        m_state.m_requestedHospitalizationTreatment.Entry, bedTileObject);
                    m_state.m_requestedHospitalizationTreatment = null;
                    // The bed is owned by the patient so other searches for free hospitalization
                    // objects skip it.
                    bedTileObject.Owner = m_entity;
                    m_state.m_waitingForBedReported = false;
                    SwitchState(PatientState.OverriddenByHospitalization);
                    return true;
                }

                // With no bed, one notification is sent after BLOCKED_TIME_HOURS in the current
                // state; the flag stops repeats until a bed is found and resets it.
                if (!m_state.m_waitingForBedReported && m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(BLOCKED_TIME_HOURS))
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_LONG_WAIT_FOR_BED",
                        StringTable.GetInstance().GetLocalizedText(m_state.m_requestedHospitalizationTreatment.Entry.DatabaseID.ToString()));
                    m_state.m_waitingForBedReported = true;
                }
            }
            return false;
        }

        /// <summary>
        /// Decision hub reached after most other states: death first, then being sent home (paying
        /// only if treated), then hospitalization, then reception, then leaving when cured, and
        /// finally the queue machine or the waiting room.
        /// </summary>
        private void UpdateStateIdle()
        {
            if (m_state.m_deathTriggered)
            {
                Die();
            }
            else if (m_state.m_sentHome)
            {
                Leave(HasBeenTreated());
            }
            else if (!CheckHospitalization())
            {
                if (!m_state.m_finishedAtReception)
                {
                    CheckReception();
                    return;
                }
                // A correctly treated patient with no planned examinations, treatments or lab
                // procedures leaves without paying here, unlike the paid Leave used after a
                // finished treatment.
                if (m_state.m_medicalCondition.HasBeenCorrectlyTreated() &&
                    GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Count == 0 &&
                    GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments.Count == 0 &&
                    GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count == 0)
                {
                    Leave(false);
                    return;
                }
                // The queue machine is visited only once; afterwards Idle sends the patient
                // straight back to a waiting room.
                if (m_state.m_usedQueueMachine)
                {
                    GoToWaitingRoom();
                }
                else
                {
                    SwitchState(PatientState.FindQueueMachine);
                }
            }
        }

        /// <summary>
        /// The patient walked to a waiting spot near reception; once there it returns to Idle,
        /// which calls CheckReception again.
        /// </summary>
        private void UpdateStateGoingToReception()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                if (!GetComponent<WalkComponent>().IsSitting())
                {
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }
                SwitchState(PatientState.Idle);
            }
        }

        /// <summary>
        /// On reaching the receptionist the fast reception examination starts with the reserved
        /// nurse, unless that nurse was deleted or fired in the meantime.
        /// </summary>
        private void UpdateStateGoingToReceptionist()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                // A deleted nurse entity yields null; in either failure case the patient returns
                // to Idle to look for another nurse.
                if (m_state.m_nurse.GetEntity() == null || m_state.m_nurse.GetEntity().GetComponent<EmployeeComponent>().IsFired())
                {
                    m_state.m_nurse = null;
                    SwitchState(PatientState.Idle);
                }
                else
                {
                    GameDBExamination examination = Database.Instance.GetEntry<GameDBExamination>("EXM_RECEPTION_FAST");
                    GetComponent<ProcedureComponent>()
                        .StartExamination(examination, m_entity, null, m_state.m_nurse.GetEntity(), null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                    SwitchState(PatientState.ExaminedAtReception);
                }
            }
        }

        /// <summary>
        /// After the reception examination the department is confirmed, the nurse is released, and
        /// the waiting room is cleared so the next one is chosen near the assigned department's
        /// office.
        /// </summary>
        private void UpdateStateExaminedAtReception()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                EnsureDepartment();
                if (m_state.m_nurse.GetEntity() != null)
                {
                    m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient = null;
                }
                else
                {
                    Debug.LogError("Patient on reception with null nurse!");
                }
                m_state.m_nurse = null;
                m_state.m_waitingRoom = null;
                SwitchState(PatientState.Idle);
            }
        }

        /// <summary>
        /// Wandering ends when the patient reaches its reserved fallback tile and starts waiting
        /// standing there.
        /// </summary>
        private void UpdateStateWandering()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                SwitchState(PatientState.WaitingStandingIdle);
            }
        }

        /// <summary>
        /// Handles arrival at the waiting room; if the room has been deleted on the way, the
        /// patient drops it and re-plans from Idle.
        /// </summary>
        private void UpdateStateGoingToWaitingRoom()
        {
            if (m_state.m_waitingRoom == null || !m_state.m_waitingRoom.CheckEntity())
            {
                // uh-oh, the waiting room is gone! Switching to lab specialist or doctor seeking behavior.
                m_state.m_waitingRoom = null;
                SwitchState(PatientState.Idle);
            }
            else if (!GetComponent<WalkComponent>().IsBusy())
            {
                // A triggered death is handled on arrival, before the patient is queued.
                if (m_state.m_deathTriggered)
                {
                    Die();
                    return;
                }
                // The patient joins the room's queue and gets the nice or ugly environment
                // modifier on every arrival.
                m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity);
                CheckRoomSatisfactionBonuses();
                // Sitting on a seat inside the waiting room counts as waiting seated; standing on
                // the reserved tile counts as waiting standing.
                if (GetComponent<WalkComponent>().IsSitting() && IsInWaitingRoom())
                {
                    SwitchState(PatientState.WaitingSitting);
                }
                else if (m_state.m_reservedWaitingRoomTile == GetComponent<WalkComponent>().GetCurrentTile())
                {
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                    SwitchState(PatientState.WaitingStandingIdle);
                }
                else
                {
                    // Arrived somewhere else: Idle is set first because TryToSit overwrites it
                    // with WaitingGoingToChair on success, while TryToStand only walks and leaves
                    // the state at Idle so the next update re-plans.
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                    SwitchState(PatientState.Idle);
                    TileObject seatObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, 
                        GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                    if (!TryToSit(seatObject))
                    {
                        TryToStand();
                    }
                }
            }
        }

        /// <summary>
        /// Any free decoration object in the current room gives the nice-environment modifier,
        /// otherwise the ugly one; the opposite modifier is removed first so the two never stack.
        /// </summary>
        private void CheckRoomSatisfactionBonuses()
        {
            TileObject decorationObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null,
                GetComponent<GridComponent>().GetGridPosition(), MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()), "decoration", AccessRights.PATIENT);
            if (decorationObject != null)
            {
                if (GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT"))
                {
                    GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
                }
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
            }
            else
            {
                if (GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT"))
                {
                    GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
                }
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
            }
        }

        /// <summary>
        /// Waits for the call procedure to finish, then sends the patient to the staff member who
        /// called it.
        /// </summary>
        private void UpdateStateBeingCalled()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                GoToOffice();
            }
        }

        /// <summary>
        /// Leaves the waiting room queue and walks to the lab specialist if one is assigned,
        /// otherwise to the doctor; without a waiting room the patient just goes back to Idle.
        /// </summary>
        private void GoToOffice()
        {
            if (m_state.m_waitingRoom != null)
            {
                m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                m_state.m_waitingRoom = null;
                m_state.m_chair = null;
                // When no lab specialist is set, m_doctor has to be set here because its entity is
                // used without a check.
                Entity doctorEntity = m_state.m_labSpecialist != null ? m_state.m_labSpecialist.GetEntity() : m_state.m_doctor.GetEntity();
                EntityIDPointer<Room> doctorHomeRoom = doctorEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
                Vector2i doctorPosition = doctorEntity.GetComponent<WalkComponent>().GetCurrentTile();
                TileObject seatInDoctorsRoom = null;
                // A free seat in the staff member's home room nearest to that staff member is
                // preferred; staff without a home room, or a room with no free seat, make the
                // patient walk to the staff interaction position instead.
                if (doctorHomeRoom != null)
                {
                    seatInDoctorsRoom = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null,
                        doctorPosition, doctorHomeRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                }
                // The state changes before the walk order so GoingToDoctor starts timing from this
                // moment.
                SwitchState(PatientState.GoingToDoctor);
                if (seatInDoctorsRoom != null)
                {
                    GetComponent<WalkComponent>().GoSit(seatInDoctorsRoom, MovementType.WALKING);
                }
                else
                {
                    GetComponent<WalkComponent>().SetDestination(
                    doctorEntity.GetComponent<Behavior>().GetInteractionPosition(),
                    doctorEntity.GetComponent<WalkComponent>().GetFloorIndex(),
                    MovementType.WALKING);
                }
            }
            else
            {
                SwitchState(PatientState.Idle);
            }
        }

        /// <summary>
        /// Runs once the patient is at the doctor or lab specialist and decides the next procedure
        /// there; it also waits for player choices and times out AI patients after one in-game
        /// hour.
        /// </summary>
        private void UpdateStateGoingToDoctor(float deltaTime)
        {
            bool isFree = !GetComponent<WalkComponent>().IsBusy();

            //If there is a problem with the specialist/doctor (the room/equipment is busy), the patient can hopefully solve the problem
            //by going back and waiting in the waiting room. We need to make sure that the patient is not only walking through the room but is
            //actually already at the door of examination room, not at the doorway at the waiting room-side.
            if (m_state.m_labSpecialist != null
                && m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().GetDepartmentType()
                == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")
                && GetComponent<WalkComponent>().m_state.m_walkState == WalkState.Walking
                && MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) == m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom)
            {
                // In radiology a patient still walking but already inside the specialist's home
                // room counts as arrived.
                isFree = true;
            }

            if (isFree)
            {
                CheckRoomSatisfactionBonuses();
                // Player-controlled time only grows while the patient is waiting for a player
                // decision, and feeds the cared-for or neglected modifiers.
                if (m_state.m_waitingForPlayer && m_state.m_controlMode == PatientControlMode.PlayerControl)
                {
                    m_state.m_playerControlwaitingTime += deltaTime;
                    CheckPlayerControlTimes(m_state.m_playerControlwaitingTime);
                }

                if (m_state.m_deathTriggered)
                {
                    Die();
                    return;
                }
                // A pending hospitalization that finds a bed takes over here.
                if (CheckHospitalization())
                {
                    return;
                }
                // The hour counts from entering GoingToDoctor and applies only to AI patients;
                // both the doctor and lab specialist reservations are released if they still point
                // to this patient before it returns to the waiting room.
                if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(1.0f)  && m_state.m_controlMode == PatientControlMode.AI)
                {
                    m_entity.LogWarning("Waited at the office for an hour, going back to waiting room.");
                    if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
                    {
                        m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
                    }
                    if (m_state.m_labSpecialist != null &&
                        m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient == m_entity)
                    {
                        m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient = null;
                    }
                    GoToWaitingRoom();
                    return;
                }

                else if (m_state.m_labSpecialist != null && !m_state.m_sentHome && !m_state.m_deathTriggered)
                {
                    SelectNextProcedure();
                }
                else if (m_state.m_doctor != null && !m_state.m_sentHome && !m_state.m_deathTriggered)
                {
                    // Waiting-time modifiers are judged when the doctor sees the patient; a doctor
                    // or nurse that became invalid sends the patient back to wait.
                    UpdateWaitingTimeModifiers();
                    if (!CheckDoctorValid() || !CheckNurseValid())
                    {
                        GoToWaitingRoom();
                        return;
                    }

                    //face doctor
                    BehaviorDoctor behaviorDoctor = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
                    if (!GetComponent<WalkComponent>().IsSitting())
                    {
                        GetComponent<AnimModelComponent>().SetDirection(behaviorDoctor.GetInteractionOrientation(m_entity));
                    }

                    SelectNextProcedure();
                }
                else //no doctor and no lab specialist
                {
                    SwitchState(PatientState.Idle);
                }
            }
        }

        /// <summary>
        /// Returns true when there is no doctor or the doctor is still usable; a deleted, fired or
        /// homeless doctor (home room missing or not OK) is dropped, its CurrentPatient cleared
        /// where it still exists, and false is returned.
        /// </summary>
        private bool CheckDoctorValid()
        {
            if (m_state.m_doctor == null)
            {
                return true;
            }
            if (m_state.m_doctor.GetEntity() == null)
            {
                m_entity.LogWarning("Cleared deleted doctor reserved by a patient");
                m_state.m_doctor = null;
                return false;
            }
            if (m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().IsFired())
            {
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
                m_state.m_doctor = null;
                return false;
            }
            if (m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity() == null ||
                m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_valid != RoomValidity.OK)
            {
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
                m_state.m_doctor = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when there is no nurse or the nurse is usable; a deleted nurse is dropped,
        /// while a fired nurse only has its CurrentPatient cleared and stays in m_nurse.
        /// </summary>
        private bool CheckNurseValid()
        {
            if(m_state.m_nurse == null)
            {
                return true;
            }
            
            if(m_state.m_nurse.GetEntity() == null)
            {
                m_entity.LogWarning("Cleared deleted nurse reserved by a patient");
                m_state.m_nurse = null;
                return false;
            }

            if(m_state.m_nurse.GetEntity().GetComponent<EmployeeComponent>().IsFired())
            {
                m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walking to a chosen chair; checks hospitalization on every run and, every 5 real
        /// seconds, death and needs.
        /// </summary>
        private void UpdateStateGoingToChair()
        {
            if (CheckHospitalization())
            {
                return;
            }
            // The 5-second timer is reset directly, not through SwitchState, so the needs check
            // repeats every 5 seconds within the same state.
            if (m_state.m_timeInState > 5.0f)
            {
                m_state.m_timeInState = 0.0f;
                if (m_state.m_deathTriggered)
                {
                    Die();
                    return;
                }
                // A need is served only while still walking; the chair and queue place are given
                // up before FulfillingNeeds.
                if (GetComponent<WalkComponent>().IsWalking() && CheckNeeds(AccessRights.PATIENT))
                {
                    if (m_state.m_waitingRoom != null)
                    {
                        m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                        m_state.m_chair = null;
                    }
                    SwitchState(PatientState.FulfillingNeeds);
                    return;
                }
            }
            // Arrival with a path means the patient is seated; without a recorded chair it
            // re-plans from Idle.
            if (!GetComponent<WalkComponent>().IsBusy() && GetComponent<WalkComponent>().m_state.m_walkState != WalkState.NoPath)
            {
                if (m_state.m_chair == null)
                {
                    m_entity.LogWarning("No chair when finished walking to it!");
                    SwitchState(PatientState.Idle);
                }
                else
                {
                    SwitchState(PatientState.WaitingSitting);
                }
            }
            else if (!GetComponent<WalkComponent>().IsBusy() && GetComponent<WalkComponent>().m_state.m_walkState == WalkState.NoPath)
            {
                m_state.m_triedToSitAndFailed = true;
                SwitchState(PatientState.Idle);
            }
        }

        /// <summary>
        /// The main seated waiting loop; m_waitingTime accumulates here and in the standing state
        /// and is read by UpdateWaitingTimeModifiers.
        /// </summary>
        private void UpdateStateWaitingSitting(float deltaTime)
        {
            m_state.m_waitingTime += deltaTime;
            // A waiting patient shouldn't keep a doctor reserved, so the reservation is released
            // and logged as an error.
            if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
            {
                m_entity.LogError("Released doctor of a patient that's waiting sitting");
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
            }
            if (m_state.m_deathTriggered)
            {
                Die();
                return;
            }
            // A pending collapse procedure is tried before a pending collapse symptom; either one
            // returning true ends this update.
            if (m_state.m_collapseProcedure != null)
            {
                if (TryToCollapse())
                {
                    return;
                }
            }
            if (m_state.m_collapseSymptom != null)
            {
                if (TryToCollapseOnSymptom(true))
                {
                    return;
                }
            }
            if (CheckHospitalization())
            {
                return;
            }
            // A patient sent home, a hospital closed for patients, or a missing or closed
            // department makes the patient leave as untreated.
            if (m_state.m_sentHome || !DayTime.Instance.IsOpenForPatients() || GetDepartment() == null || GetDepartment().IsClosed())
            {
                LeaveAfterClosingHours();
            }
            else if (!m_state.m_finishedAtReception)
            {
                CheckReception();
                if (m_state.m_timeInState > 5.0f)
                {
                    m_state.m_timeInState = 0.0f;
                    if (CheckNeeds(AccessRights.PATIENT))
                    {
                        if (m_state.m_waitingRoom != null)
                        {
                            m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                        }
                        m_state.m_chair = null;
                        SwitchState(PatientState.FulfillingNeeds);
                    }
                }
            }
            else
            {
                // After reception the patient keeps polling for a doctor or lab specialist, with
                // the same 5-second needs check.
                FindDoctorOrLabSpecialist();
                if (m_state.m_timeInState > 5.0f)
                {
                    m_state.m_timeInState = 0.0f;
                    if (CheckNeeds(AccessRights.PATIENT))
                    {
                        if (m_state.m_waitingRoom != null)
                        {
                            m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                        }
                        m_state.m_chair = null;
                        SwitchState(PatientState.FulfillingNeeds);
                    }
                }
            }
        }

        /// <summary>
        /// Standing waiting loop; unlike the seated loop, reception and doctor searches run only
        /// every 5 seconds, after trying to serve a need and to find a seat.
        /// </summary>
        private void UpdateStateWaitingStandingIdle(float deltaTime)
        {
            m_state.m_waitingTime += deltaTime;
            if (m_state.m_deathTriggered)
            {
                Die();
                return;
            }
            if (m_state.m_collapseProcedure != null)
            {
                if (TryToCollapse())
                {
                    return;
                }
            }
            if (m_state.m_collapseSymptom != null)
            {
                if (TryToCollapseOnSymptom(true))
                {
                    return;
                }
            }
            if (CheckHospitalization())
            {
                return;
            }
            // Same closing check as the seated loop, except that being sent home isn't tested
            // here.
            if (!DayTime.Instance.IsOpenForPatients() || GetDepartment().IsClosed())
            {
                LeaveAfterClosingHours();
            }
            else if (m_state.m_timeInState > 5.0f)
            {
                m_state.m_timeInState = 0.0f;
                if (CheckNeeds(AccessRights.PATIENT))
                {
                    if (m_state.m_waitingRoom.GetEntity() != null)
                    {
                        m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                    }
                    SwitchState(PatientState.FulfillingNeeds);
                    //this means we already have a sitting tile reserved - free it for work around!
                    MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, GetComponent<WalkComponent>().GetFloorIndex());
                    m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                }
                else if (m_state.m_waitingRoom != null && m_state.m_waitingRoom.GetEntity() != null)
                {
                    TileObject seatObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null,
                        GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                    // A seat was found, so the standing tile is freed; TryToSit has already
                    // switched to WaitingGoingToChair.
                    if (TryToSit(seatObject))
                    {
                        MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, seatObject.GetFloorIndex());
                        m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                    }
                    else if (!m_state.m_finishedAtReception)
                    {
                        CheckReception();
                    }
                    else
                    {
                        FindDoctorOrLabSpecialist();
                    }
                }
            }
        }

        /// <summary>
        /// After the need procedure ends the patient rejoins its waiting room queue and returns to
        /// its chair if it is still sitting on it, otherwise it re-plans from Idle.
        /// </summary>
        private void UpdateStateFulfillingNeeds()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (m_state.m_waitingRoom.GetEntity() != null)
                {
                    m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity);
                }
                if (m_state.m_chair != null && GetComponent<WalkComponent>().IsSittingOn(m_state.m_chair.GetEntity()))
                {
                    SwitchState(PatientState.WaitingSitting);
                }
                else
                {
                    SwitchState(PatientState.Idle);
                }
            }
        }

        /// <summary>
        /// Waits for the stat lab delivery or result pickup procedure, then returns to a freshly
        /// chosen waiting room.
        /// </summary>
        private void UpdateStateGoingToStatLab()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                // the department may have been cleared while the patient was out getting stats done
                m_state.m_waitingRoom = null;
                GoToWaitingRoom();
            }
        }


        /// <summary>
        /// After an examination, lab-specialist patients release the specialist, let
        /// CheckScheduledExamination pick staff for the next planned examination, and return to
        /// wait; doctor patients go back to GoingToDoctor, which chooses the next procedure.
        /// </summary>
        private void UpdateStateBeingExamined()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany == null)
                {
                    m_entity.LogWarning("No insurance company (not even 'uninsured')");
                }
                if (m_state.m_labSpecialist != null)
                {
                    FreeLabSpecialist();
                    if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Count > 0)
                    {
                        CheckScheduledExamination();
                    }
                    GoToWaitingRoom();
                }
                else
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        /// <summary>
        /// Walking to a reserved treatment place; arrival starts the BeingTreated wait.
        /// </summary>
        private void UpdateStateGoingToTreatment()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                SwitchState(PatientState.BeingTreated);
            }
        }

        /// <summary>
        /// Decides what follows a finished treatment: an AI patient with nothing left planned and
        /// treated leaves paying, otherwise it goes back to the doctor's room or the waiting room.
        /// </summary>
        private void UpdateStateBeingTreated()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments.Count == 0)
                {
                    // A cured AI patient updates the department statistics, gets the cured
                    // modifier, tells the doctor it is released and re-checks insurer objectives
                    // before leaving with payment.
                    if (m_state.m_controlMode == PatientControlMode.AI && HasBeenTreated())
                    {
                        m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedPatients++;

                        GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_PATIENT_CURED");
                        m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().ReceiveMessage(
                            new Message(Messages.PATIENT_RELEASED));
                        if (m_state.m_bookmarked)
                        {
                            NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_TREATED");
                        }
                        InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
                        Leave();
                    }
                    else
                    {
                        m_entity.GetComponent<SpeechComponent>().HideBubble();
                        m_state.m_waitingForPlayer = false;

                        // A patient no longer in the doctor's home room (for example after
                        // treatment elsewhere) waits again, otherwise it returns to the doctor
                        // directly.
                        if (MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) != m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity())
                        {
                            GoToWaitingRoom();
                        }
                        else
                        {
                            SwitchState(PatientState.GoingToDoctor);
                        }
                    }
                }
                else if (MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) !=
                    m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity())
                {
                    GoToWaitingRoom();
                }
                else
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        /// <summary>
        /// Walking to the exit; hospitalization can still take over on the way.
        /// </summary>
        private void UpdateStateLeaving()
        {
            if (CheckHospitalization())
            {
                return;
            }
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                GetComponent<SpeechComponent>().HideBubble();
                // On reaching the exit the patient is hidden, an active event is marked as
                // finished at the hospital, and the state becomes Left.
                m_state.m_hidden = true;
                if (m_state.m_eventState == PatientEventState.ACTIVE)
                {
                    m_state.m_eventState = PatientEventState.HOSPITAL_FINISHED;
                }
                SwitchState(PatientState.Left);
            }
        }

        /// <summary>
        /// Terminal state with no per-frame work; Update also stops counting it as active.
        /// </summary>
        private void UpdateStateLeft()
        {
        }

        /// <summary>
        /// Waits for the player to resolve ambiguous results; a diagnosis sends the patient back to
        /// the doctor, while being sent home or BLOCKED_TIME_HOURS make it leave untreated unless a
        /// hospital bed takes it.
        /// </summary>
        private void UpdateStateBlockedByAmbiguousResults()
        {
            if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
            {
                SwitchState(PatientState.GoingToDoctor);
            }
            else if (m_state.m_sentHome || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(BLOCKED_TIME_HOURS))
            {
                m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
                m_state.m_untreated = true;
                if (!CheckHospitalization())
                {
                    Leave();
                }
            }
            else
            {
                CheckHospitalization();
            }
        }

        /// <summary>
        /// Leaves the blocked state on timeout or being sent home, when the player plans an
        /// examination, or when a diagnosis appears; each of these returns the patient to the
        /// doctor.
        /// </summary>
        private void UpdateStateBlockedByComplicatedDiagnosis()
        {
            if (m_state.m_sentHome || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(BLOCKED_TIME_HOURS))
            {
                SwitchState(PatientState.GoingToDoctor);
            }
            else if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Count > 0)
            {
                SwitchState(PatientState.GoingToDoctor);
            }
            else if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
            {
                SwitchState(PatientState.GoingToDoctor);
            }
            else
            {
                CheckHospitalization();
            }
        }

        /// <summary>
        /// With no treatment available the patient waits for the player; on timeout or being sent
        /// home it is counted untreated and leaves with a notification unless hospitalization takes
        /// over.
        /// </summary>
        private void UpdateStateBlockedByNoTreatment()
        {
            if (m_state.m_sentHome || m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(BLOCKED_TIME_HOURS))
            {
                m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
                m_state.m_untreated = true;
                if (!CheckHospitalization())
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT_LEAVING");
                    Leave();
                }
            }
            else
            {
                CheckHospitalization();
            }
        }

        /// <summary>
        /// On reaching the collapse tile the patient lies down, the collapse procedure reserved in
        /// TryToCollapse starts, and the player is notified (with a separate message for bookmarked
        /// patients).
        /// </summary>
        private void UpdateStateGoingToCollapse()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                // Picks one of three lying directions starting at LyingSW, assuming the lying
                // directions are consecutive in the enum.
                m_entity.GetComponent<AnimModelComponent>()
                    .SetDirection(Direction.LyingSW + Random.Range(0, 3));
                m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_collapsed_idle", true);
                // The lying flag on the walk component is set alongside the lying animation.
                m_entity.GetComponent<WalkComponent>().m_state.m_lying = true;
                GetComponent<ProcedureComponent>()
                    .StartReservedProcedure(m_state.m_collapseProcedure.Entry, m_entity);
                if (IsBookmarked())
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_COLLAPSING");
                }
                else
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_COLLAPSING");
                }
                SwitchState(PatientState.Collapsing);
            }
        }

        /// <summary>
        /// When the collapse procedure finishes, the patient stays in OverriddenByHospitalization
        /// and does nothing more here.
        /// </summary>
        private void UpdateStateCollapsing()
        {
            if (!GetComponent<ProcedureComponent>().IsBusy())
            {
                SwitchState(PatientState.OverriddenByHospitalization);
            }
        }

        /// <summary>
        /// Routes a patient through reception: low-hazard patients skip it, otherwise the patient
        /// queues for a reception nurse and walks to her when it is its turn.
        /// </summary>
        private void CheckReception()
        {
            SymptomHazard symptomsWorstCombinedHazard =
                m_state.m_medicalCondition.GetWorstKnownComplainedAboutHazard();
            // Example: a worst known complained-about hazard of Low is below Medium, so the
            // patient schedules the emergency interview instead of seeing a nurse.
            if (symptomsWorstCombinedHazard < HAZARD_LEVEL_FOR_RECEPTION)
            {
                GoToEmergency();
                return;
            }
            // The nurse search runs with true first and falls back to false, in both cases for
            // reception rooms of the patient's department.
            Entity nurse = MapScriptInterface.Instance.FindNurseAssignedToARoomType(
                Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"), true, m_state.m_department.GetEntity(), null);
            if (nurse == null)
            {
                nurse = MapScriptInterface.Instance.FindNurseAssignedToARoomType(
                    Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_RECEPTION"), false,
                    m_state.m_department.GetEntity(), null);
            }
            if (nurse != null)
            {
                // Without a usable waiting room the patient joins the queue of the nurse's home
                // room.
                if (m_state.m_waitingRoom == null || m_state.m_waitingRoom.GetEntity() == null)
                {
                    m_state.m_waitingRoom = nurse.GetComponent<EmployeeComponent>().m_state.m_homeRoom;
                    m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity);
                }
                // The nurse must be free and the patient must be first in that queue.
                if (nurse.GetComponent<BehaviorNurse>().IsFree()
                    && m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
                {
                    Vector2i nurseInteractionPosition = nurse.GetComponent<BehaviorNurse>().GetInteractionPosition();
                    TileObject seat =
                        MapScriptInterface.Instance.GetCenterObjectAt(nurseInteractionPosition,
                            nurse.GetComponent<WalkComponent>().GetFloorIndex());
                    // A sitting object at the nurse interaction position is used as a seat;
                    // otherwise the patient walks to the position and stands.
                    if (seat != null && seat.HasTag("sitting"))
                    {
                        GetComponent<WalkComponent>()
                            .GoSit(seat, MovementType.WALKING);
                        m_state.m_chair = seat;
                    }
                    else
                    {
                        GetComponent<WalkComponent>()
                            .SetDestination(nurseInteractionPosition, nurse.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                    }
                    // The reserved standing tile is released on the nurse's floor, since the
                    // patient is moving away from it.
                    if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
                    {
                        MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile,
                            nurse.GetComponent<WalkComponent>().GetFloorIndex());
                        m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                    }
                    // The queue place, waiting room and chair are given up and the nurse is
                    // reserved for this patient.
                    m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                    nurse.GetComponent<BehaviorNurse>().CurrentPatient = m_entity;
                    m_state.m_nurse = nurse;
                    m_state.m_waitingRoom = null;
                    m_state.m_chair = null;
                    SwitchState(PatientState.GoingToReceptionist);
                }
                else if (m_state.m_chair == null && m_state.m_reservedWaitingRoomTile == Vector2i.ZERO_VECTOR)
                {
                    SwitchState(PatientState.GoingToReception);
                    TileObject seatObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null,
                        GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                    if (m_state.m_triedToSitAndFailed || !TryToSit(seatObject))
                    {
                        TryToStand();
                        m_state.m_triedToSitAndFailed = false;
                    }
                }
            }
            else
            {
                // No reception nurse at all: the patient skips reception and goes to the emergency
                // interview.
                GoToEmergency();
            }
        }

        /// <summary>
        /// Skips reception: the patient gets an emergency department, Low priority and a planned
        /// interview, and is treated as finished at reception.
        /// </summary>
        private void GoToEmergency()
        {
            EnsureDepartment();
            m_state.m_priority = SymptomHazard.Low;
            ScheduleExamination(Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW"));
            m_state.m_finishedAtReception = true;
        }

        /// <summary>
        /// Searches for the next staff member: first a stat lab specialist for a sample to deliver
        /// or a result to collect, then the staff for the first planned examination, and finally a
        /// free general practitioner of the department.
        /// </summary>
        private void FindDoctorOrLabSpecialist()
        {
            LabProcedure sampleToDeliver = GetComponent<ProcedureComponent>().m_state.m_procedureQueue.GetFirstLabSampleToDeliver();
            if (sampleToDeliver != null)
            {
                // Only when no lab specialist is found does the search stop here for this update.
                if (!GetCalledToStatLab("CONTROL_PROCEDURE_PATIENT_DELIVER_SAMPLE", sampleToDeliver))
                {
                    return;
                }
            }

            LabProcedure pickUpResult = GetComponent<ProcedureComponent>().m_state.m_procedureQueue.GetFirstLabProcedureWithResultReady();
            if (pickUpResult != null)
            {
                if (!GetCalledToStatLab("CONTROL_PROCEDURE_PATIENT_STAT_LAB_RESULTS", pickUpResult))
                {
                    return;
                }
            }

            // Planned examinations need a valid doctor and a waiting room queue; without them the
            // patient goes back to a waiting room.
            if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Count > 0)
            {
                if(!CheckDoctorValid())
                {
                    //Back to the waiting room to avoid walking in circles 
                    GoToWaitingRoom();
                    return;
                }
                else if (m_state.m_waitingRoom != null && !m_state.m_waitingRoom.CheckEntity())
                {
                    m_state.m_waitingRoom = null;
                }
                if(m_state.m_waitingRoom == null)
                {
                    GoToWaitingRoom();
                    return;
                }

                // May assign a doctor or lab specialist, or move the patient to another
                // department, for the first planned examination.
                CheckScheduledExamination();

                // The assigned doctor calls the patient only when no lab specialist is involved,
                // the doctor has no patient, is free for this one, and it is the patient's turn.
                if (m_state.m_doctor != null && m_state.m_labSpecialist == null
                    && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == null 
                    && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree(m_entity)
                    && m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
                {
                    GameDBRoomType officeRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
                    if (m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == officeRoomType)
                    {
                        Debug.LogWarning("Wrong doctor seleced for walk-in patient (from common room)!");
                    }
                    GetCalled(m_state.m_doctor.GetEntity());
                    return;
                }
                else if (m_state.m_labSpecialist != null 
                    && m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().IsFree(m_entity) && m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().IsAtWorkplace(m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().GetComponent<EmployeeComponent>()))
                {
                    if (m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
                    {
                        Room doctorOffice = m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                        if (doctorOffice != null)
                        {
                            TileObject transportPoint = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null,
                                GetComponent<GridComponent>().GetGridPosition(), doctorOffice, "transport_point", AccessRights.PATIENT_PROCEDURE);
                            if (transportPoint != null)
                            {
                                GetCalledToLabSpecialistExamination(m_state.m_labSpecialist.GetEntity());
                            }
                            return;
                        }
                    }
                    else
                    {
                        // A patient that isn't first in the queue and isn't already waiting is
                        // sent to the waiting room.
                        if (m_state.m_patientState != PatientState.WaitingSitting && m_state.m_patientState != PatientState.WaitingStandingIdle)
                        {
                            GoToWaitingRoom();
                        }
                    }
                }
            }
            // General practitioner fallback for the department; it is called only when no lab
            // specialist is assigned, the doctor has no patient, and it is this patient's turn.
            Entity generalPractitioner = null;
            if (m_state.m_department != null)
            {
                generalPractitioner = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(null,
                    m_state.m_department.GetEntity(), 
                    m_state.m_waitingRoom == null ? null : m_state.m_waitingRoom.GetEntity(), GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex(),
                     null, m_entity, Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT"));
            }
            if (m_state.m_labSpecialist == null && generalPractitioner != null && generalPractitioner.GetComponent<BehaviorDoctor>().CurrentPatient == null && m_state.m_waitingRoom.GetEntity() != null &&
                m_state.m_waitingRoom.GetEntity().IsCharactersTurn(m_entity))
            {
                GameDBRoomType officeRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
                if (generalPractitioner.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == officeRoomType)
                {
                    m_entity.LogWarning("Common room doctor selected for a walk-in patient!");
                }
                GetCalled(generalPractitioner);
            }
        }

        /// <summary>
        /// The department must accept outpatients and have a waiting room, otherwise the patient is
        /// notified about and leaves; with no queue machine in the waiting room it goes to wait
        /// directly.
        /// </summary>
        public void UpdateStateFindQueueMachine()
        {
            EnsureDepartment();
            if (m_state.m_department == null || !m_state.m_department.GetEntity().AcceptsOutpatients())
            {
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_DEPARTMENT_NOT_WORKING");
                Leave();
                return;
            }
            if (!EnsureWaitingRoom())
            {
                ReportMissingWaitingRoom();
                Leave();
                return;
            }
            TileObject queueMachine =
                MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<GridComponent>().GetGridPosition(),
                    m_state.m_waitingRoom.GetEntity(), "queue", AccessRights.PATIENT);
            if (queueMachine != null)
            {
                // The patient joins the queue as it heads for the machine, which is reserved until
                // used.
                m_state.m_waitingRoom.GetEntity().EnqueueCharacter(m_entity);
                m_entity.GetComponent<WalkComponent>()
                    .SetDestination(queueMachine.GetDefaultUsePosition(), queueMachine.GetFloorIndex(), MovementType.WALKING);
                m_entity.GetComponent<UseComponent>().ReserveObject(queueMachine);
                SwitchState(PatientState.GoToQueueMachine);
            }
            else
            {
                GoToWaitingRoom();
            }
        }

        /// <summary>
        /// On arrival the queue machine is used once.
        /// </summary>
        private void UpdateStateGoingToQueueMachine()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(PatientState.UseQueueMachine);
            }
        }

        /// <summary>
        /// After the machine is used the flag makes Idle skip it next time.
        /// </summary>
        private void UpdateStateUsingQueueMachine()
        {
            if (!GetComponent<UseComponent>().IsBusy())
            {
                m_state.m_usedQueueMachine = true;
                GoToWaitingRoom();
            }
        }

        /// <summary>
        /// Picks the notification for a missing waiting room: radiology, a lab room type named from
        /// the specialist's home room, or the patient's department name.
        /// </summary>
        private void ReportMissingWaitingRoom()
        {
            if (m_state.m_labSpecialist != null)
            {
                if (m_state.m_labSpecialist.GetEntity().GetComponent<Behavior>().GetDepartment().GetDepartmentType() ==
                    Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WAITING_ROOM_RADIOLOGY");
                }
                else if (m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom != null)
                {
                    string roomTypeName = StringTable.GetInstance()
                        .GetLocalizedText(m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>()
                            .m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry);
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WAITING_ROOM_LAB", roomTypeName);
                }
                else
                {
                    m_entity.LogError("Going to a lab guy with no room.");
                }
            }
            else
            {
                string roomTypeName = StringTable.GetInstance()
                    .GetLocalizedText(m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType
                        .Entry);
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WAITING_ROOM", roomTypeName);
            }
        }

        /// <summary>
        /// Drops doctor and lab specialist references whose entities no longer exist, logging an
        /// error for each.
        /// </summary>
        public void CheckStaff()
        {
            if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.CheckEntity())
            {
                m_entity.LogError("Patient had deleted doctor!");
                m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor = null;
            }
            if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist.CheckEntity())
            {
                m_entity.LogError("Patient had deleted lab specialist!");
                m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist = null;
            }
        }

        /// <summary>
        /// Sends the patient to wait, reusing its chair or reserved tile if it has one; without a
        /// waiting room it reports and leaves.
        /// </summary>
        public void GoToWaitingRoom()
        {
            if (!EnsureWaitingRoom())
            {
                ReportMissingWaitingRoom();
                Leave();
                return;
            }
            // A chair whose entity was deleted is forgotten before choosing where to wait.
            if (m_state.m_chair != null && !m_state.m_chair.CheckEntity())
            {
                m_state.m_chair = null;
            }
            CheckStaff();


            // A patient heading to wait shouldn't keep its doctor reserved.
            if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
            {
                m_entity.LogError("Released doctor of a patient that's going to waiting room");
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
            }

            // Already seated on an object tagged "waiting" means the patient is waiting seated; no
            // movement is started.
            if (GetComponent<WalkComponent>().IsSitting() && GetComponent<WalkComponent>().m_state.m_objectSittingOn != null &&
                GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().HasTag("waiting"))
            {
                SwitchState(PatientState.WaitingSitting);
                m_entity.LogWarning("Already sitting!");
                return;
            }
            if (m_state.m_chair == null && m_state.m_reservedWaitingRoomTile == Vector2i.ZERO_VECTOR)
            {
                TileObject seatObject =
                    MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null,
                        GetComponent<GridComponent>().GetGridPosition(), m_state.m_waitingRoom.GetEntity(), "sitting", AccessRights.PATIENT);
                // A successful TryToSit leaves the state at WaitingGoingToChair; a remembered
                // seating failure skips straight to standing.
                if (m_state.m_triedToSitAndFailed || !TryToSit(seatObject))
                {
                    if (TryToStand())
                    {
                        m_state.m_triedToSitAndFailed = false;
                        SwitchState(PatientState.GoingToWaitingRoom);
                    }
                    else
                    {
                        //fallback, so that NPCS without a waiting room chair don't collapse on cabinets and such
                        Vector2i closestTile =
                            MapScriptInterface.Instance.FindClosestTileToCollapseOn(m_state.m_waitingRoom.GetEntity().GetCenter().ToVector2i(), 
                                m_state.m_waitingRoom.GetEntity().GetFloorIndex());
                        // The fallback tile nearest the room center is reserved and reached
                        // through the Wandering state, which waits standing once there.
                        GetComponent<WalkComponent>().SetDestination(closestTile, m_state.m_waitingRoom.GetEntity().GetFloorIndex(), 
                            MovementType.WALKING);
                        m_state.m_reservedWaitingRoomTile = closestTile;
                        MapScriptInterface.Instance.ReserveTile(closestTile, m_entity, m_state.m_waitingRoom.GetEntity().GetFloorIndex());
                        SwitchState(PatientState.Wandering);
                    }
                }
            }
            else if (m_state.m_chair != null)
            {
                GetComponent<WalkComponent>().GoSit(m_state.m_chair.GetEntity(), MovementType.WALKING);
                SwitchState(PatientState.GoingToWaitingRoom);
            }
            else if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
            {
                GetComponent<WalkComponent>().SetDestination(m_state.m_reservedWaitingRoomTile, m_state.m_waitingRoom.GetEntity().GetFloorIndex(), 
                    MovementType.WALKING);
                SwitchState(PatientState.GoingToWaitingRoom);
            }
        }

        /// <summary>
        /// Moves the patient to the least busy emergency department when it has none, has the
        /// default one, or has one that accepts no outpatients; returns whether the resulting
        /// department accepts outpatients, and false when no emergency department exists (the
        /// department is then unchanged).
        /// </summary>
        private bool EnsureDepartment()
        {
            if (m_state.m_department == null || m_state.m_department == MapScriptInterface.Instance.GetDefaultDepartment() ||
                !m_state.m_department.GetEntity().AcceptsOutpatients())
            {
                Department department = MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(
                    Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")
                );
                if (department != null)
                {
                    if (m_state.m_department != null)
                    {
                        m_state.m_department.GetEntity().RemovePatient(m_entity);
                    }
                    m_state.m_department = department;
                    department.AddPatient(m_entity);
                    return department.AcceptsOutpatients();
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Ensures a waiting room queue; returns false with no department or when no room is found,
        /// and keeps an existing room untouched.
        /// </summary>
        private bool EnsureWaitingRoom()
        {
            if (m_state.m_department == null)
            {
                return false;
            }
            CheckStaff();
            if (m_state.m_waitingRoom == null)
            {
                GameDBRoomType waitingRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
                Room selectedRoom = null;
                // Lab specialist patients wait near the specialist's home room within the
                // specialist's department; a specialist without a home room leaves selectedRoom
                // null and the method returns false.
                if (m_state.m_labSpecialist != null)
                {
                    EmployeeComponent labSpecialistComponent = m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>();
                    if (labSpecialistComponent.m_state.m_homeRoom != null)
                    {
                        selectedRoom =
                          MapScriptInterface.Instance.FindRoomClosestToOtherRoom(waitingRoomType, labSpecialistComponent.m_state.m_department.GetEntity(), labSpecialistComponent.m_state.m_homeRoom.GetEntity());
                    }
                }
                else
                {
                    // Other patients take the least full waiting room around the department's
                    // outpatient office.
                    selectedRoom =
                        MapScriptInterface.Instance.FindLeastFullRoomAroundOutpatientOffice(
                            waitingRoomType, m_state.m_department.GetEntity());
                }
                if (selectedRoom != null)
                {
                    m_state.m_waitingRoom = selectedRoom;
                    selectedRoom.EnqueueCharacter(m_entity);
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls the patient to a doctor: through a "queue_next" object when the waiting room has
        /// both a queue machine and such an object, otherwise through the doctor's home room if
        /// that call procedure is available.
        /// </summary>
        private void GetCalled(Entity doctorEntity)
        {
            int freeQueueMachines = m_state.m_waitingRoom.GetEntity().GetObjectCountWithTags(new []{ "queue" }, GetComponent<WalkComponent>().Floor);
            int queueMachinesInUse = m_state.m_waitingRoom.GetEntity().GetObjectCountWithTags(new [] { "queue_next" }, GetComponent<WalkComponent>().Floor);
            // Both counts must be positive; the call proceeds only if the first "queue_next"
            // object on the patient's floor has no user.
            if (freeQueueMachines > 0 && queueMachinesInUse > 0)
            {
                TileObject queueMachine =
                    m_state.m_waitingRoom.GetEntity().GetFirstObjectWithTag("queue_next", GetComponent<WalkComponent>().Floor);
                if (queueMachine != null && queueMachine.User == null)
                {
                    BehaviorDoctor behaviorDoctor = doctorEntity.GetComponent<BehaviorDoctor>();
                    behaviorDoctor.CurrentPatient = m_entity;
                    m_state.m_doctor = doctorEntity;
                    GetComponent<UseComponent>().ReserveObject(queueMachine);
                    GameDBProcedure procedureType = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_CALL_PATIENT");
                    GetComponent<ProcedureComponent>().StartProcedure(procedureType, m_entity, m_state.m_department.GetEntity(),
                        AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                    // The standing tile is released because the called patient walks away.
                    if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
                    {
                        MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, GetComponent<WalkComponent>().GetFloorIndex());
                        m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                    }
                    SwitchState(PatientState.WaitingBeingCalled);
                }
            }
            else
            {
                GameDBProcedure procedureType = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_CALL_PATIENT_DOCTOR");
                ProcedureSceneAvailability availability =
                    GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedureType, m_entity, doctorEntity,
                        AccessRights.PATIENT_PROCEDURE, doctorEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), EquipmentListRules.ONLY_FREE);
                // Any availability other than AVAILABLE or STAFF_UNAVAILABLE leaves the patient
                // waiting, so the call is retried later.
                if (availability == ProcedureSceneAvailability.AVAILABLE)
                {
                    BehaviorDoctor behaviorDoctor = doctorEntity.GetComponent<BehaviorDoctor>();
                    behaviorDoctor.CurrentPatient = m_entity;
                    m_state.m_doctor = doctorEntity;
                    GetComponent<ProcedureComponent>().StartProcedure(procedureType, m_entity, doctorEntity,
                        null, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                    if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
                    {
                        MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, GetComponent<WalkComponent>().GetFloorIndex());
                        m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                    }
                    SwitchState(PatientState.WaitingBeingCalled);
                }
                else if (availability == ProcedureSceneAvailability.STAFF_UNAVAILABLE)
                {
                    //last chance (things might lock up otherwise!) - a doctor that can't help should kick the patient out!
                    m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                    Leave();
                }
            }
        }

        /// <summary>
        /// Sends the patient to the stat lab for a lab procedure; returns false, changing nothing,
        /// when no lab specialist can be found.
        /// </summary>
        private bool GetCalledToStatLab(string procedureName, LabProcedure labProcedure)
        {
            GameDBProcedure procedureType = Database.Instance.GetEntry<GameDBProcedure>(procedureName);
            Room statLab = labProcedure.m_state.m_statLab.GetEntity();
            Entity labSpecialistEntity = null;
            // Without a recorded stat lab, the rooms required by the lab testing examination are
            // tried in order and the first specialist found is used.
            if (statLab == null)
            {
                GameDBExamination labTest = labProcedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
                foreach (DatabaseEntryRef<GameDBRoomType> roomType in labTest.Procedure
                    .RequiredRoomTypes)
                {
                    labSpecialistEntity =
                        MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomType(m_entity, m_state.m_department.GetEntity(),
                            roomType.Entry, labTest.Procedure.RequiredStatLabQualificationRef,
                            Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB"), true, DayTime.Instance.GetShift());
                    if (labSpecialistEntity != null)
                    {
                        break;
                    }
                }
            }
            else
            {
                labSpecialistEntity = MapScriptInterface.Instance.FindLabSpecialistAssingedToRoom(m_state.m_department.GetEntity(), statLab, true);
            }
            if (labSpecialistEntity != null)
            {
                // The specialist is reserved both ways, the patient leaves the queue and its
                // chair, and the stat lab procedure starts with staff access rights.
                m_state.m_labSpecialist = labSpecialistEntity;
                labSpecialistEntity.GetComponent<BehaviorLabSpecialist>().CurrentPatient = m_entity;
                m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                m_state.m_chair = null;
                GetComponent<ProcedureComponent>().StartProcedure(procedureType, m_entity, null, null, 
                    labSpecialistEntity, AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
                SwitchState(PatientState.GoingToStatLab);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts the accumulated real waiting seconds to in-game hours: under 1 hour adds the
        /// short-wait modifier, over 2.5 hours replaces it with the long-wait one, and anything in
        /// between changes nothing; e.g. 3 hours gives the long-wait modifier.
        /// </summary>
        private void UpdateWaitingTimeModifiers()
        {
            float waitingTime = DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_waitingTime);
            if (waitingTime < 1.0f)
            {
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_SHORT_WAIT");
            }

            if (waitingTime > 2.5f)
            {
                if (GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_SHORT_WAIT"))
                {
                    GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_SHORT_WAIT");
                }
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_LONG_WAIT");
            }
        }

        /// <summary>
        /// Converts real seconds of player-controlled waiting to in-game hours: under 1 hour sets
        /// cared-for, over 1 hour sets neglected, exactly 1.0 changes nothing, and each modifier
        /// replaces the other only when not already present.
        /// </summary>
        public void CheckPlayerControlTimes(float playerControledTime)
        {            
            float controlTime = DayTime.Instance.RealTimeSecondsToIngameTimeHours(playerControledTime);

            if (controlTime < 1.0f && !GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_CARED_FOR"))
            {
                if (GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NEGLECTED"))
                {
                    GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NEGLECTED");
                }
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_CARED_FOR");
            }
            else if(controlTime > 1.0f && !GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NEGLECTED"))
            {
                if(GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_CARED_FOR"))
                {
                    GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_CARED_FOR");
                }
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NEGLECTED");
            }

            // More than 2.1 in-game hours of waiting for the player, outside hospitalization,
            // requests the achievement on each call.
            if (controlTime > 2.1f && !GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_HELLO_ANYBODY"));
            }
            
        }

        /// <summary>
        /// Calls the patient to a lab specialist: through a "queue" object in the department if one
        /// exists, otherwise by reserving the specialist and walking straight to them.
        /// </summary>
        private void GetCalledToLabSpecialistExamination(Entity statLabSpecialist)
        {
            TileObject transportPoint = MapScriptInterface.Instance.FindClosestObjectWithTag(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex(), 
                m_state.m_department.GetEntity(), "queue", AccessRights.PATIENT, null, false, true, false);

            // A stat lab specialist here is only logged as an error; the call still proceeds.
            if (statLabSpecialist.GetComponent<EmployeeComponent>().m_state.m_homeRoom != null &&
                statLabSpecialist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry ==
                Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_STAT_LAB"))
            {
                Debug.LogError("Called to examination, but technologist is from stat lab!");
            }

            if (transportPoint != null)
            {
                BehaviorLabSpecialist behaviorDoctor = statLabSpecialist.GetComponent<BehaviorLabSpecialist>();
                behaviorDoctor.CurrentPatient = m_entity;
                GameDBProcedure procedureType = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_CALL_PATIENT");
                GetComponent<ProcedureComponent>().StartProcedure(procedureType, m_entity, m_state.m_department.GetEntity(),
                    AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                if (m_state.m_reservedWaitingRoomTile != Vector2i.ZERO_VECTOR)
                {
                    MapScriptInterface.Instance.FreeTile(m_state.m_reservedWaitingRoomTile, GetComponent<WalkComponent>().GetFloorIndex());
                    m_state.m_reservedWaitingRoomTile = Vector2i.ZERO_VECTOR;
                }
                SwitchState(PatientState.WaitingBeingCalled);
            }
            else
            {
                BehaviorLabSpecialist behaviorDoctor = statLabSpecialist.GetComponent<BehaviorLabSpecialist>();
                behaviorDoctor.CurrentPatient = m_entity;
                GoToOffice();
            }
        }

        /// <summary>
        /// Starts walking to a seat and records it; fails for a null seat, one without a grid
        /// component, or the seat the patient already sits on, and each failure adds the
        /// couldn't-sit modifier.
        /// </summary>
        private bool TryToSit(TileObject chairObject)
        {
            if (chairObject != null && chairObject.GetComponent<GridComponent>() != null &&
                 !GetComponent<WalkComponent>().IsSittingOn(chairObject))
            {
                GetComponent<WalkComponent>().GoSit(chairObject, MovementType.WALKING);
                m_state.m_chair = chairObject;
                SwitchState(PatientState.WaitingGoingToChair);
                return true;
            }
            GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COULDNT_SIT");
            return false;
        }

        /// <summary>
        /// Reserves a random free tile in the waiting room and walks there without changing state;
        /// ZERO_VECTOR from the search means no tile was free.
        /// </summary>
        private bool TryToStand()
        {
            Vector2i randomPosition = MapScriptInterface.Instance.GetRandomFreePosition(m_state.m_waitingRoom.GetEntity(), GetAccessRights());
            if (randomPosition != Vector2i.ZERO_VECTOR)
            {
                MapScriptInterface.Instance.ReserveTile(randomPosition, m_entity, m_state.m_waitingRoom.GetEntity().GetFloorIndex());
                m_state.m_reservedWaitingRoomTile = randomPosition;
                GetComponent<WalkComponent>().SetDestination(randomPosition, m_state.m_waitingRoom.GetEntity().GetFloorIndex(), 
                    MovementType.WALKING);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Seated patients are located by their seat's position, standing ones by their own
        /// position; false when there is no waiting room.
        /// </summary>
        public bool IsInWaitingRoom()
        {
            if (m_state.m_waitingRoom == null)
            {
                return false;
            }
            if (GetComponent<WalkComponent>().IsSitting())
            {
                return
                MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().m_state.m_position, 
                    GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity().GetFloorIndex()) == m_state.m_waitingRoom;
            }
            else
            {
                return MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>()) == m_state.m_waitingRoom;
            }
        }

        /// <summary>
        /// Patients that are leaving or not yet spawned can't be controlled by the player.
        /// </summary>
        public bool CanBeControlled()
        {
            return m_state.m_patientState != PatientState.Leaving && m_state.m_patientState != PatientState.Spawned;
        }

        /// <summary>
        /// Moves the patient to another department, releasing every staff and queue reservation;
        /// ignored while the patient is leaving.
        /// </summary>
        public void ChangeDepartment(Department department, bool checkHospitalizationPlace)
        {
            if (m_state.m_patientState == PatientState.Leaving)
            {
                return;
            }
            if (m_state.m_patientState != PatientState.OverriddenByHospitalization)
            {
                // The state resets to Idle unless the patient is hospitalized or busy with a
                // procedure; a seated waiting patient resets even if a procedure is running.
                if (m_state.m_patientState == PatientState.WaitingSitting
                    || !GetComponent<ProcedureComponent>().IsBusy())
                {
                    m_entity.Log("Switching department from " + m_state.m_patientState);
                    SwitchState(PatientState.Idle);
                }
            }

            m_state.m_department.GetEntity().RemovePatient(m_entity);
            department.AddPatient(m_entity);
            m_entity.GetComponent<BehaviorPatient>().m_state.m_department = department;
            // Leaving its chair interrupts whatever the use component is doing.
            if (m_state.m_chair != null)
            {
                GetComponent<UseComponent>().Interrupt();
            }
            if (m_state.m_doctor != null)
            {
                if (m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient ==
                    m_entity)
                {
                    m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
                }
                m_state.m_doctor = null;
            }
            if (m_state.m_nurse != null)
            {
                if (m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient ==
                    m_entity)
                {
                    m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>().CurrentPatient = null;
                }
                m_state.m_nurse = null;
            }
            if (m_state.m_waitingRoom != null)
            {
                m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
                m_state.m_waitingRoom = null;
                m_state.m_chair = null;
            }
            // Moving departments counts as being past reception, and an Unknown priority becomes
            // Low.
            if (m_state.m_priority == SymptomHazard.Unknown)
            {
                m_state.m_priority = SymptomHazard.Low;
            }
            m_state.m_finishedAtReception = true;
            // Treatment availability is refreshed for the new department, and a hospitalized
            // patient reserves a doctor there.
            GetComponent<ProcedureComponent>()
                .GetAllTreatmentsForMedicalCondition(m_state.m_medicalCondition, true);
            if (GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                GetComponent<HospitalizationComponent>().ReserveDoctor();
            }
            if (checkHospitalizationPlace)
            {
                // The optional place check learns whether the new department is the ICU
                // department.
                GetComponent<HospitalizationComponent>()
                .CheckHospitalizationPlace(department ==
                                           MapScriptInterface.Instance.GetDepartmentOfType(
                                               Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")));
                GetComponent<HospitalizationComponent>().m_state.m_unclearDepartmentReported = false;
            }
            // Examinations the new department can't perform are cancelled before the change is
            // broadcast.
            GetComponent<ProcedureComponent>().CancelImpossibleExaminations();
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent {
                m_eventType = GlobalEventType.PATIENT_CHANGED_DEPARTMENT,
                m_department = department.GetDepartmentType() });
        }

        /// <summary>
        /// Chooses and starts the next step with the current doctor or specialist; AI patients
        /// decide for themselves, player-controlled ones wait for the player once a notification
        /// has been shown.
        /// </summary>
        private void SelectNextProcedure()
        {
            // if the doctor is DIAGNOSING and there is still no DIAGNOSIS, make a decision
            if (m_state.m_doctor != null && m_state.m_medicalCondition.m_diagnosedMedicalCondition == null &&
                m_state.m_controlMode == PatientControlMode.AI && Diagnose(m_state.m_department.GetEntity().m_departmentPersistentData.m_thresholdOfCertainty, true) == DiagnosisResult.COMPLICATED)
            {
                return;
            }
            ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
            // if there is a PLANNED treatment and it CAN be performed, do it
            if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatments.Count > 0 && TryToStartScheduledTreatment(EquipmentListRules.ONLY_FREE))
            {
                return;
            }
            // else, if there is a PLANNED examination, do it
            if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminations.Count > 0)
            {
                TryToStartScheduledExamination();
            }
            // else, if there is a lab sample that was already collected to be delivered, simply deliver it
            else if (procedureComponent.m_state.m_procedureQueue.GetFirstLabSampleToDeliver() != null && !GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                TryToDeliverSample();
            }
            else if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatments.Count > 0)
            {
                TryToStartScheduledTreatment(EquipmentListRules.ONLY_FREE);
            }
            else if (m_state.m_controlMode == PatientControlMode.AI)
            {
                // if the DIAGNOSIS is known, we should schedule treatments,
                // otherwise we should be waiting for diagnostic examinations
                if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null && procedureComponent.m_state.m_procedureQueue.m_plannedExaminations.Count == 0)
                {
                    // however, much like in case of examinations, it rarely happens that all treatments
                    // are done, yet the condition hasn't been healed (usually lack of staff / time)
                    // so we need to have a way to handle this situation automatically as well (or the patient might stall)
                    if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatments.Count == 0)
                    {
                        // A patient whose treatments all finished and who is correctly treated
                        // leaves paying; otherwise treatments are planned again.
                        if (HasBeenCorrectlyTreated())
                        {
                            m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedPatients++;
                            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
                            Leave();
                        }
                        else
                        {
                            TryToScheduleTreatments(false);
                        }
                    }
                    else
                    {
                        TryToStartScheduledTreatment(EquipmentListRules.ONLY_FREE);
                    }
                }
                else
                {
                    if (CheckHospitalization())
                    {
                        return;
                    }
                    TryToScheduleExamination();
                }
            }
            else if (!m_state.m_waitingForPlayer)
            {
                // The first time a player-controlled patient has nothing to do, it notifies the
                // player once, naming the last procedure, and shows a waiting bubble.
                if (m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_DIAGNOSIS", StringTable.GetInstance().GetLocalizedText(GetComponent<ProcedureComponent>().m_state.m_lastProcedureID));
                }
                else
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_WAITING_FOR_PLAYER_TREATMENT", StringTable.GetInstance().GetLocalizedText(GetComponent<ProcedureComponent>().m_state.m_lastProcedureID));
                }
                m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_WAITING", -1);
                m_state.m_waitingForPlayer = true;
            }
            else if (m_state.m_waitingForPlayer)
            {
                if (m_state.m_sentHome)
                {
                    Leave(HasBeenTreated());
                }
                else if (m_state.m_deathTriggered)
                {
                    Die();
                }
                else
                {
                    CheckHospitalization();
                }
            }
        }

        /// <summary>
        /// Plans the next diagnostic examination for the patient's condition; returns true when
        /// something was planned, observation was requested, or the department changed.
        /// </summary>
        public bool TryToScheduleExamination(bool automaticallyChangeDepartment = true)
        {
            // m_doctor is required here: its entity is used for availability checks and for the
            // unhappy fallback.
            Entity doctorEntity = m_state.m_doctor.GetEntity();
            ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
            GameDBExamination examination = procedureComponent.SelectExaminationForMedicalCondition(m_state.m_medicalCondition, m_state.m_department.GetEntity(), null, false);
            // an appropriate examination to diagnose the medical condition has been selected
            if (examination != null)
            {
                // Low-priority examinations (priority value 30 or less) give way to observation
                // when ObservationCheck can hospitalize the patient.
                if (examination.Procedure.Priority <= 30 && ObservationCheck())
                {
                    return true;
                }
                // Doctor examinations that need no stat lab are checked in the examination room
                // with any equipment state; failure logs and returns the outpatient to
                // GoingToDoctor.
                if (examination.Procedure.RequiredDoctorQualifications != null && examination.Procedure.RequiredStatLabQualificationRef == null)
                {
                    Room examinationRoom = GetExaminationRoom(examination);
                    ProcedureSceneAvailability availability = procedureComponent.GetProcedureAvailabilty(examination.Procedure, m_entity, doctorEntity, null, null, AccessRights.PATIENT_PROCEDURE, examinationRoom, EquipmentListRules.ANY);
                    if (ProcedureScene.IsProcedureAvailable(availability))
                    {
                        procedureComponent.PlanExamination(examination);
                        return true;
                    }
                    else
                    {
                        m_entity.LogWarning("Available examination can't be performed in patient's room - " + availability + " " + examination.DatabaseID);
                    }
                    if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        SwitchState(PatientState.GoingToDoctor);
                    }
                    return false;
                }
                // Other examinations are checked in their detached department if they have one,
                // ignoring equipment, and are planned on success.
                Department roomDepartment = examination.Procedure.DetachedDepartmentRef == null
                            ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()
                            : MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.DetachedDepartmentRef.Entry);
                ProcedureSceneAvailability availabilityInRemoteDepartment = procedureComponent.GetProcedureAvailabilty(examination.Procedure, m_entity, roomDepartment, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.IGNORE);
                if (ProcedureScene.IsProcedureAvailable(availabilityInRemoteDepartment))
                {
                    procedureComponent.PlanExamination(examination);
                    return true;
                }
                if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
                return false;

            }
            //failed for some reason, and doctor should not be sending the patient back to the waiting room as if it was lab examination (you have to actively check for lab results)
            if (procedureComponent.m_state.m_procedureQueue.m_labProcedures.Count == 0 && m_state.m_medicalCondition.m_diagnosedMedicalCondition == null
                && automaticallyChangeDepartment)
            {
                if (ObservationCheck())
                {
                    return true;
                }
                // The first possible diagnosis names the department to try; a different least busy
                // department of that type takes the patient.
                if (m_state.m_medicalCondition.m_possibleDiagnoses.Count > 0 &&
                    m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry !=
                    m_state.m_department.GetEntity().GetDepartmentType())
                {
                    Department possibleDepartment =
                        MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(
                            m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry);
                    if (possibleDepartment != null && possibleDepartment != m_state.m_department.GetEntity())
                    {
                        m_entity.Log("Department changed to " + possibleDepartment.GetDepartmentType().DatabaseID);
                        ChangeDepartment(possibleDepartment, false);
                        if (GetComponent<HospitalizationComponent>().IsHospitalized())
                        {
                            GetComponent<HospitalizationComponent>().HospitalizationChange();
                        }
                        return true;
                    }
                }
                // Last resort: the patient stays reserved by its doctor, the condition is marked
                // ambiguous, and outpatients wait for the player in BlockedByAmbiguousResults.
                GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 5);
                doctorEntity.GetComponent<BehaviorDoctor>().CurrentPatient = m_entity;

                m_state.m_medicalCondition.m_ambiguous = true;
                //fallbacks, first comes diagnosis, then treatments, so one or the other, not both (and never the diagnosis in case of hospitalized patients)
                if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_AMBIGUOUS_DIAGNOSIS");
                    SwitchState(PatientState.BlockedByAmbiguousResults);
                }
            }
            return false;

        }

        /// <summary>
        /// Starts the first planned examination with a doctor or lab specialist; the planned list
        /// must not be empty.
        /// </summary>
        public void TryToStartScheduledExamination()
        {
            ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
            GameDBExamination examination = procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry;
            bool isLabTest = examination.Procedure.RequiredStatLabQualificationRef != null;
            bool haveFreeDoctor = m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().IsFree(m_entity);
            // For doctor examinations the doctor must still be reserved for this patient,
            // otherwise the reference is cleared and logged.
            if (!isLabTest && m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient != m_entity)
            {
                m_entity.LogError("NOT MY DOCTOR? " + m_state.m_doctor.GetEntity()
                                  .Name + " " + m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_doctorState);
                m_state.m_doctor = null;
                haveFreeDoctor = false;
            }
            // haveFreeDoctor is cleared with m_doctor just above.
            if (!isLabTest && haveFreeDoctor && procedureComponent.GetProcedureAvailabilty(examination.Procedure, m_entity, m_state.m_doctor.GetEntity(), null, null, AccessRights.PATIENT_PROCEDURE, null, EquipmentListRules.ONLY_FREE)
                == ProcedureSceneAvailability.AVAILABLE)
            {
                m_entity.GetComponent<SpeechComponent>().HideBubble();
                procedureComponent.StartExamination(examination, m_entity, m_state.m_doctor.GetEntity(),
                    null, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = m_entity;
                if (!GetComponent<WalkComponent>().IsSitting())
                {
                    GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                }
                // The started examination leaves the plan and any player wait ends.
                procedureComponent.m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(0);
                m_state.m_waitingForPlayer = false;
                if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    SwitchState(PatientState.BeingExamined);
                }
            }
            else if (isLabTest)
            {
                // A lab examination without required room types is only logged, and the attempt is
                // repeated later.
                if (examination.Procedure.RequiredRoomTypes == null)
                {
                    m_entity.LogWarning("Missing RequiredRoomTypes in " + examination.DatabaseID);
                    return;
                }
                Entity labSpecialistEntity = m_state.m_labSpecialist != null ? m_state.m_labSpecialist.GetEntity() : null;
                //look for a lab specialist
                if (labSpecialistEntity == null)
                {

                    // The required room types are tried in order and the first lab specialist
                    // found is kept.
                    foreach (DatabaseEntryRef<GameDBRoomType> roomType in examination.Procedure.RequiredRoomTypes)
                    {
                        string tmp = roomType.Entry.DatabaseID.ToString();
                        GameDBSkill qualificationRef = examination.Procedure.RequiredStatLabQualificationRef.Entry;
                        Department roomDepartment = examination.Procedure.DetachedDepartmentRef == null
                            ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()
                            : MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.DetachedDepartmentRef.Entry);
                        labSpecialistEntity =
                            MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomType(m_entity, roomDepartment,
                                Database.Instance.GetEntry<GameDBRoomType>(tmp), qualificationRef,
                                Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB"), false,
                                DayTime.Instance.GetShift());
                        if (labSpecialistEntity != null)
                        {
                            m_state.m_labSpecialist = labSpecialistEntity;
                            break;
                        }
                    }
                }
                // No lab specialist anywhere makes an outpatient leave with its condition marked
                // ambiguous.
                if (labSpecialistEntity == null)
                {
                    if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        m_state.m_medicalCondition.m_ambiguous = true;
                        Leave();
                    }
                }
                else
                {
                    // Only the doctor's reservation is cleared; m_doctor itself stays set and is
                    // passed to the availability check below.
                    FreeDoctor();
                    ProcedureSceneAvailability availability =
                        procedureComponent.GetProcedureAvailabilty(
                            procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry.Procedure,
                            m_entity, m_state.m_doctor.GetEntity(), null,
                            m_state.m_labSpecialist.GetEntity(), AccessRights.PATIENT_PROCEDURE , null, EquipmentListRules.ONLY_FREE);
                    // The lab examination starts only if available with free equipment and the
                    // specialist is free for this patient; otherwise the patient waits again.
                    if (availability == ProcedureSceneAvailability.AVAILABLE &&
                        labSpecialistEntity.GetComponent<BehaviorLabSpecialist>().IsFree(m_entity))
                    {
                        m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient = m_entity;
                        procedureComponent.StartExamination(
                            procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry, m_entity, null,
                            null, m_state.m_labSpecialist.GetEntity(), AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                        procedureComponent.m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(0);
                        m_entity.GetComponent<SpeechComponent>().HideBubble();
                        m_state.m_waitingForPlayer = false;
                        if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                        {
                            SwitchState(PatientState.BeingExamined);
                        }
                    }
                    else
                    {
                        //doctor occupied, or specialist took too long to come back? Someone got serviced while we were waiting or some other nasty thing happened
                        GoToWaitingRoom();
                    }
                }
            }
        }


        /// <summary>
        /// An existing waiting room is kept if no stat-lab waiting room is found for the
        /// department.
        /// </summary>
        public void TryToDeliverSample()
        {
            // we need to know who does the examination to properly call the patient later, so reserve the lab specialist (which also sets the waiting room)
            // ask for the waiting room at the stat lab
            GameDBRoomType waitingRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
            Room selectedStatLabWaitingRoom = null;
            selectedStatLabWaitingRoom = MapScriptInterface.Instance.FindLeastFullRoomWithType(waitingRoomType,
                    Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_STAT_LAB"),
                    m_state.m_department.GetEntity());
            if (selectedStatLabWaitingRoom != null)
            {
                m_state.m_waitingRoom = selectedStatLabWaitingRoom;
            }
            FreeDoctor();
            GoToWaitingRoom();
        }

        /// <summary>
        /// Hospitalized patients use their current room when it is valid for the examination,
        /// otherwise a room found with true; outpatients get a room found with false.
        /// </summary>
        private Room GetExaminationRoom(GameDBExamination examination)
        {
            Entity doctorEntity = m_state.m_doctor.GetEntity();
            Room examinationRoom;
            if (GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                examinationRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
                if (MapScriptInterface.Instance.IsRoomValidForExamination(examinationRoom, examination))
                {
                    return examinationRoom;
                }
                return MapScriptInterface.Instance.FindRoomForExamination(examination, GetDepartment(), true);
            }
            examinationRoom = MapScriptInterface.Instance.FindRoomForExamination(examination, GetDepartment(), false);
            return examinationRoom;
        }

        /// <summary>
        /// Recommend observation in department with 24-hour trauma care
        /// </summary>
        private bool ObservationCheck(bool forceIfPossible = false)
        {
            // Requests observation only for an emergency-department patient not already
            // hospitalized for trauma whose worst possible hazard is above Low, or when forced;
            // the observation treatment must be possible in the department and not already
            // planned, active, or current.
            GameDBDepartment emergencySlug = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            if ((GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() !=
                Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA") &&
                GetDepartment().GetDepartmentType() == emergencySlug &&
                (int)m_state.m_medicalCondition.GetWorstPossibleHazard() > (int)SymptomHazard.Low) || forceIfPossible)
            {
                GameDBTreatment treatment = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");
                if (ProcedureScene.IsProcedureAvailable(GetDepartment().CanHospitalize(treatment.Procedure)) &&
                    !GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments.Contains(treatment) &&
                    !GetComponent<ProcedureComponent>().m_state.m_procedureQueue.HasActiveTreatment(treatment))
                {
                    if (GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment == null ||
                        GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry != treatment)
                    {
                        // The treatment is appended to the planned list and a hospitalization in
                        // its first required room type is requested; CheckHospitalization fulfills
                        // that request later.
                        GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments.Add(treatment);
                        RequestHospitalization(treatment, treatment.Procedure.RequiredRoomTypes[0].Entry);
                        GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency = true;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Plans every treatment for an AI patient not yet treated, or for any hospitalized
        /// patient; a failure outside ICU hospitalization either moves the patient to its
        /// diagnosis's department or blocks it waiting for the player.
        /// </summary>
        public void TryToScheduleTreatments(bool canFail)
        {
            ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
            // medical condition has been found but one or more of its treatments
            // can't be done (usual suspects - missing primary room subtype or missing param)
            if (!HasBeenTreated() && m_state.m_controlMode == PatientControlMode.AI ||
                GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                if (!procedureComponent.PlanAllTreatments(m_state.m_medicalCondition, canFail, false))
                {
                    if (GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment !=
                        Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
                    {
                        // look for an alternative department
                        if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null &&
                            m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry !=
                            GetDepartment().GetDepartmentType())
                        {
                            // The least busy department matching the diagnosis takes the patient;
                            // nothing else happens when none exists.
                            Department possibleDepartment =
                                MapScriptInterface.Instance.GetLeastBusyDepartmentOfType(
                                    m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
                            if (possibleDepartment != null)
                            {
                                m_entity.Log("Department changed to " + possibleDepartment.GetDepartmentType().DatabaseID);
                                ChangeDepartment(possibleDepartment, false);
                                if (GetComponent<HospitalizationComponent>().IsHospitalized())
                                {
                                    GetComponent<HospitalizationComponent>().HospitalizationChange();
                                }
                            }
                        }
                        // if there is no alternative department (or department is alright, just can't perform the treatment)
                        // report missing treatment directly on patient (there's no good solution when it happens yet - times-out)
                        else if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                        {
                            GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 5);
                            if (!GetComponent<WalkComponent>().IsSitting())
                            {
                                GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
                            }

                            // The notification names the first treatment of the diagnosed
                            // condition's main symptom.
                            m_state.m_medicalCondition.m_ambiguous = true;
                            GameDBSymptom mainSymptom = m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom();
                            GameDBTreatment symptomTreatmentref = (GameDBTreatment)mainSymptom.Treatments[0];
                            NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_TREATMENT", StringTable.GetInstance().GetLocalizedText(symptomTreatmentref.DatabaseID.ToString()));
                            SwitchState(PatientState.BlockedByNoTreatment);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the first planned treatment; returns true when it started, was reserved
        /// elsewhere, or a receipt was handled, and otherwise may end the visit.
        /// </summary>
        public bool TryToStartScheduledTreatment(EquipmentListRules equipmentListRules)
        {
            if (!GetComponent<WalkComponent>().IsSitting())
            {
                GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
            }
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
            ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
            GameDBTreatment selectedTreatment = procedureComponent.m_state.m_procedureQueue.m_plannedTreatments.Count > 0 ? procedureComponent.m_state.m_procedureQueue.m_plannedTreatments[0].Entry : null;
            if (selectedTreatment != null)
            {
                // Surgery isn't possible for outpatients here, so the patient waits for the player
                // in BlockedByNoTreatment.
                if (selectedTreatment.TreatmentType == TreatmentType.SURGERY)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_SURGERY_ONLY_HOSPITALIZED");
                    SwitchState(PatientState.BlockedByNoTreatment);
                    return false;
                }
                // Default-room treatments are first tried in the current room with the doctor and
                // free equipment.
                if (selectedTreatment.Procedure.StaffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS ||
                    selectedTreatment.Procedure.StaffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_OR_DEFAULT_ROOM)
                {                    
                    if (GetComponent<ProcedureComponent>()
                        .GetProcedureAvailabilty(selectedTreatment.Procedure, m_entity, m_state.m_doctor.GetEntity(), AccessRights.PATIENT_PROCEDURE, currentRoom, EquipmentListRules.ONLY_FREE)
                        == ProcedureSceneAvailability.AVAILABLE)
                    {
                        if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
                        {
                            m_entity.Log("Can be treated with: " + selectedTreatment.DatabaseID);
                        }
                        procedureComponent.SwitchToNextTreatment();
                        // SwitchToNextTreatment runs first; hospitalization treatments aren't
                        // started here, so only the switch happens for them.
                        if (selectedTreatment.TreatmentType != TreatmentType.HOSPITALIZATION)
                        {
                            procedureComponent.StartTreatment(selectedTreatment, m_entity, m_state.m_doctor.GetEntity(), m_state.m_department.GetEntity(),
                                currentRoom, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE);
                            if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                            {
                                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = m_entity;
                                SwitchState(PatientState.BeingTreated);
                            }
                        }
                        return true;
                    }
                }
                if (selectedTreatment.Procedure.StaffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS ||
                    selectedTreatment.Procedure.StaffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_OR_DEFAULT_ROOM)
                {
                    // An outpatient otherwise reserves the treatment in a suitable room, sits on
                    // its first equipment and walks there; the doctor is released.
                    if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        if (GetComponent<ProcedureComponent>().ReserveTreatment(selectedTreatment, m_entity, GetDepartment(), null, AccessRights.PATIENT_PROCEDURE))
                        {
                            GetComponent<WalkComponent>().GoSit(GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_procedureScene.m_equipment[0].GetEntity(), MovementType.WALKING);
                            FreeDoctor();
                            GetComponent<ProcedureComponent>().StartReservedTreatment(selectedTreatment);
                            m_entity.GetComponent<ProcedureComponent>().SwitchToNextTreatment();
                            SwitchState(PatientState.GoingToTreatment);
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                // Receipts are issued in the current room or, failing that, in the doctor's home
                // room; an outpatient then keeps the doctor reserved and returns true whether or
                // not either room worked.
                if (selectedTreatment.TreatmentType == TreatmentType.RECEIPT)
                {
                    if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(selectedTreatment.Procedure, m_entity, m_state.m_department.GetEntity(), currentRoom, AccessRights.PATIENT_PROCEDURE, equipmentListRules)
                        == ProcedureSceneAvailability.AVAILABLE)
                    {
                        procedureComponent.SwitchToNextTreatment();
                        if (selectedTreatment.TreatmentType != TreatmentType.HOSPITALIZATION)
                        {
                            procedureComponent.StartTreatment(selectedTreatment, m_entity, m_state.m_department.GetEntity(), currentRoom,
                                AccessRights.PATIENT_PROCEDURE, equipmentListRules);
                            if (GetComponent<HospitalizationComponent>().IsHospitalized())
                            {
                                return true;
                            }
                        }
                    }
                    else if (currentRoom != m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity() &&
                        GetComponent<ProcedureComponent>().GetProcedureAvailabilty(selectedTreatment.Procedure, m_entity, m_state.m_department.GetEntity(), 
                            m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), AccessRights.PATIENT_PROCEDURE, equipmentListRules)
                        == ProcedureSceneAvailability.AVAILABLE)
                    {
                        procedureComponent.SwitchToNextTreatment();
                        if (selectedTreatment.TreatmentType != TreatmentType.HOSPITALIZATION)
                        {
                            procedureComponent.StartTreatment(selectedTreatment, m_entity, m_state.m_department.GetEntity(),
                                m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), AccessRights.PATIENT_PROCEDURE, equipmentListRules);
                            if (GetComponent<HospitalizationComponent>().IsHospitalized())
                            {
                                return true;
                            }
                        }
                    }
                    if (!GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = m_entity;
                        return true;
                    }
                    return false;
                }
            }
            // needs no treatment, or would not have a chance to be treated properly (in the right department?)
            if (!HasBeenTreated() && !GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                m_entity.LogWarning("No treatment for: " + m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID);
                m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
                m_state.m_untreated = true;
                Leave();
            }
            // already treated (twice for same treatment?)
            else
            {
                m_entity.LogWarning("Already treated!");
                Leave();
            }
            return false;
        }

        /// <summary>
        /// Leaving after closing: the chair and queue place are dropped, no payment is taken, and
        /// the patient is counted untreated after Leave.
        /// </summary>
        private void LeaveAfterClosingHours()
        {
            m_state.m_chair = null;
            if (m_state.m_waitingRoom != null)
            {
                m_state.m_waitingRoom.GetEntity().DequeueCharacter(m_entity);
            }
            Leave(true, true);
            m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
            m_state.m_untreated = true;
        }

        /// <summary>
        /// Ends the visit: releases staff and department registrations, shows a mood bubble, walks
        /// to a spawn point on floor 0, and collects payment for treated patients.
        /// </summary>
        public void Leave(bool pay = true, bool leaveAfterHours = false)
        {
            CheckDoctorValid();
            if (GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment = null;
            }
            if (m_state.m_doctor != null)
            {
                BehaviorDoctor doctor = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
                if (doctor != null && doctor.CurrentPatient == m_entity)
                {
                    doctor.CurrentPatient = null;
                }
            }
            if(m_state.m_labSpecialist != null)
            {
                BehaviorLabSpecialist specialist = m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>();
                if (specialist != null && specialist.CurrentPatient == m_entity)
                {
                    specialist.CurrentPatient = null;
                }
                m_state.m_labSpecialist = null;
            }
            // RemovePatient deregisters the patient, but m_department stays set so the statistics
            // below and in callers can still reach it.
            if (m_state.m_department != null)
            {
                m_state.m_department.GetEntity().RemovePatient(m_entity);
            }
            if (m_state.m_sentHome)
            {
                m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HOME", 10);
                if (HasBeenTreated())
                {
                    m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_treatedPatients++;
                }
                else
                {
                    m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
                    m_state.m_untreated = true;
                }
            }
            else if (!leaveAfterHours)
            {
                // Bubble ID from satisfaction: level is satisfaction divided by 20, capped at 4,
                // and the bubble is 20 minus level; e.g. 73 gives 3 and bubble 17, 100 gives 5
                // capped to 4 and bubble 16.
                int level = m_entity.GetComponent<MoodComponent>().GetTotalSatisfaction() / 20;
                if (level > 4)
                {
                    level = 4;
                }
                m_entity.GetComponent<SpeechComponent>().SetBubble(20 - level, 10);
            }
            else
            {
                m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 10);
            }
            GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
            // Payment needs treatment, pay, and a normal departure; the pirate check in
            // ShouldPatientPay can still skip the money while the treated statistic counts anyway.
            if (HasBeenTreated() && pay && !leaveAfterHours)
            { //pay for treatment and examinations
                if (ShouldPatientPay())
                {
                    m_state.m_department.GetEntity().Pay(GetInsurancePayment(true), PaymentCategory.INSURANCE_CLINIC, m_entity);
                    GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_PATIENT_PAYS", SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
                    if (SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value)
                    {
                        NotificationManager.GetInstance().AddFloatingIngameNotification(m_entity, "$" + GetInsurancePayment(false), new Color(.5f, 1, .5f));
                    }
                }

                PlayerStatistics.Instance.IncrementStatistic("STAT_TREATED", 1);
            }
            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
            if (m_state.m_visitor != null)
            {
                m_state.m_visitor.GetEntity().GetComponent<BehaviorVisitor>().Finish();
                m_state.m_visitor = null;
            }
            SwitchState(PatientState.Leaving);
        }

        /// <summary>
        /// Leave runs first, so the patient is deregistered and walking out, then the last collapse
        /// symptom is marked fatal and the state becomes Dead.
        /// </summary>
        public void Die()
        {
            Leave();
            m_state.m_medicalCondition.GetLastCollapseSymptom().m_killedPatient = true;
            ReleaseWatchingNurse();
            NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_PATIENT_DIED");
            m_entity.GetComponent<SpeechComponent>().HideBubble();
            m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients++;
            m_state.m_department.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_deadPatients++;
            m_state.m_untreated = true;
            //dying behind the cabinet looks weird
            GetComponent<AnimModelComponent>().FadeOut(20.0f);
            SwitchState(PatientState.Dead);
        }

        private void ReleaseWatchingNurse()
        {
            if (m_state.m_watchingNurse != null)
            {
                m_state.m_watchingNurse.GetEntity().GetComponent<BehaviorNurse>().ReceiveMessage(new Message(Messages.NURSE_FINISHED_PROCEDURE));
                m_state.m_watchingNurse = null;
            }
        }

        /// <summary>
        /// Serves the most critical need above 50 that has an available procedure on the same
        /// floor; boredom is served only while not walking, and unmet hunger or boredom add their
        /// modifiers.
        /// </summary>
        public bool CheckNeeds(AccessRights accessRights)
        {
            if (GetComponent<MoodComponent>() != null)
            {
                List<Need> needsByCriticality = GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
                foreach (Need currentNeed in needsByCriticality)
                {
                    // Example: hunger at 60 with no free procedure adds the waited-for-food
                    // modifier and the loop moves on to the next need.
                    if (currentNeed.m_currentValue > 50.0f)
                    {
                        GameDBNeed boredom = Database.Instance.GetEntry<GameDBNeed>("NEED_BOREDOM");
                        if (currentNeed.m_gameDBNeed.Entry != boredom || !GetComponent<WalkComponent>().IsBusy())
                        {
                            if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(currentNeed.m_gameDBNeed.Entry.Procedure, m_entity, m_state.m_department.GetEntity(),
                                accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR)
                                == ProcedureSceneAvailability.AVAILABLE)
                            {
                                m_state.m_chair = null;
                                GetComponent<ProcedureComponent>()
                                    .StartProcedure(currentNeed.m_gameDBNeed.Entry.Procedure, m_entity,
                                        m_state.m_department.GetEntity(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR);
                                return true;
                            }
                        }
                        if (currentNeed.m_gameDBNeed == Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT"))
                        {
                            m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_WAITED_FOR_FOOD");
                        }
                        else if (currentNeed.m_gameDBNeed == boredom && !m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
                        {
                            m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5.0f);
                            m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BORED");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The flag is acted on by Idle, the waiting and blocked states, and SelectNextProcedure;
        /// the planned procedures are cleared at once.
        /// </summary>
        public void SendHome()
        {
            m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HOME", 5.0f);
            m_state.m_sentHome = true;
            GetComponent<ProcedureComponent>().ClearPlannedProcedures();
        }

        /// <summary>
        /// Only records the request; CheckHospitalization carries it out when a bed in that room
        /// type is free.
        /// </summary>
        public void RequestHospitalization(GameDBTreatment hospitalizationTreatment, GameDBRoomType roomType)
        {
            m_state.m_requestedHospitalizationTreatment = hospitalizationTreatment;
            m_state.m_hopspitalizationRoomType = roomType;
        }

        /// <summary>
        /// Tries to settle a diagnosis with the current doctor; examinationThreshold is 3 plus the
        /// doctor's truncated diagnosis skill, e.g. skill 2.7 gives 5 finished examinations before
        /// a case can become complicated.
        /// </summary>
        public DiagnosisResult Diagnose(int thresholdOfCertainty, bool planCriticalTreatmentsAndPreemptiveExaminations)
        {
            Entity doctor = m_state.m_doctor.GetEntity();
            BehaviorDoctor behaviorDoctor = doctor.GetComponent<BehaviorDoctor>();
            int examinationThreshold = 3 + (int)(doctor.GetComponent<EmployeeComponent>()
                    .GetSkillLevel("SKILL_DOC_QUALIF_DIAGNOSIS"));
            // Complicated means enough examinations, more than one possible diagnosis, the
            // doctor's next approach AMBIGUOUS, and nothing pending; the patient then waits for
            // the player and the doctor rotates its approach.
            if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_finishedExaminations.Count >= examinationThreshold && m_state.m_medicalCondition.m_possibleDiagnoses.Count > 1 &&
                behaviorDoctor.m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS &&
                m_state.m_medicalCondition.m_diagnosedMedicalCondition == null &&
                GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Count == 0 && !GetComponent<HospitalizationComponent>().IsHospitalized() && GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Count == 0)
            {
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_COMPLICATED_DIAGNOSIS");
                SwitchState(PatientState.BlockedByComplicatedDiagnosis);
                doctor.GetComponent<BehaviorDoctor>().SelectNextDiagnosticApproach(thresholdOfCertainty);
                return DiagnosisResult.COMPLICATED;
            }
            else
            {
                ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
                // A diagnosis is attempted only when the doctor's approach isn't AMBIGUOUS or the
                // condition is already clear.
                if (behaviorDoctor.m_state.m_nextDiagnosticApproach != DiagnosticApproach.AMBIGUOUS || m_state.m_medicalCondition.IsClear())
                {
                    if (m_state.m_medicalCondition.m_diagnosedMedicalCondition == null && m_state.m_medicalCondition.Diagnose(behaviorDoctor.m_state.m_nextDiagnosticApproach,
                        thresholdOfCertainty, m_entity) == DiagnosisResult.DIAGNOSED)
                    {
                        doctor.GetComponent<BehaviorDoctor>().SelectNextDiagnosticApproach(thresholdOfCertainty);
                        int exp;
                        if (doctor.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PRACTICAL_DIAGNOSES"))
                        {
                            if (doctor.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PRACTICAL_DIAGNOSES"))
                            {
                                if (doctor.GetComponent<BehaviorDoctor>().m_state.m_bookmarked)
                                {
                                    doctor.GetComponent<PerkComponent>().RevealPerk("PERK_PRACTICAL_DIAGNOSES", true);
                                }
                                else
                                {
                                    doctor.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_PRACTICAL_DIAGNOSES");
                                }
                            }
                            // Experience reward: 10 or 5 for a correct or wrong diagnosis, 12 or 6
                            // with the practical-diagnoses perk, which is revealed if hidden.
                            exp = m_state.m_medicalCondition.m_correctlyDiagnosed ? 12 : 6;
                        }
                        else
                        {
                            exp = m_state.m_medicalCondition.m_correctlyDiagnosed ? 10 : 5;
                        }
                        doctor.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_QUALIF_DIAGNOSIS", exp);
                        if (m_state.m_bookmarked)
                        {
                            NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_DIAGNOSED", StringTable.GetInstance()
                                .GetLocalizedText(m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString()));
                        }
                        Room patientRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
                        if (planCriticalTreatmentsAndPreemptiveExaminations)
                        {
                            // Emergency patients whose main symptom's first treatment has a
                            // hospitalization reference get observation forced before all
                            // treatments and preemptive examinations are planned.
                            GameDBDepartment emergencySlug = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
                            //check for hospitalization
                            if (m_state.m_department.GetEntity().GetDepartmentType() == emergencySlug &&
                                m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom().Treatments[0]
                                    .Entry.HospitalizationTreatmentRef != null)
                            {
                                ObservationCheck(true);
                            }
                            procedureComponent.PlanAllTreatments(m_state.m_medicalCondition, true, true);
                            procedureComponent.PlanPreemptiveExaminationsForMedicalCondition(m_state.m_medicalCondition, m_state.m_department.GetEntity(), patientRoom, false);
                        }
                        return DiagnosisResult.DIAGNOSED;
                    }
                }
            }
            return DiagnosisResult.NONE;
        }

        /// <summary>
        /// Lets the player push a blocked ambiguous case through Diagnose with a certainty
        /// threshold of 0.
        /// </summary>
        public void DiagnoseNow()
        {
            if (m_state.m_doctor != null)
            {
                if (m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                {
                    Diagnose(0, true);
                }
            }
        }

        public bool CanBeDiagnosedByPlayer()
        {
            return m_state.m_medicalCondition != null && m_state.m_medicalCondition.m_diagnosedMedicalCondition == null;
        }

        /// <summary>
        /// Applies the player's chosen diagnosis and, for a blocked ambiguous case with a doctor,
        /// runs Diagnose with threshold 0 so treatments get planned.
        /// </summary>
        public void ForceDiagnosis(int index)
        {
            if (CanBeDiagnosedByPlayer())
            {                
                m_state.m_medicalCondition.ForceDiagnosis(index, m_entity);

                GetComponent<SpeechComponent>().HideBubble();
                

                if (m_state.m_doctor != null)
                {
                    if (m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                    {
                        Diagnose(0, true);
                    }
                }
            }
        }

        /// <summary>
        /// False until at least one treatment is finished or active, whatever the condition
        /// reports.
        /// </summary>
        public bool HasBeenCorrectlyTreated()
        {
            if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_finishedTreatmentStates.Count == 0 && GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeTreatmentStates.Count == 0)
            {
                return false;
            }
            return m_state.m_medicalCondition.HasBeenCorrectlyTreated();
        }

        /// <summary>
        /// Same guard as HasBeenCorrectlyTreated, then asks the condition with the procedure queue.
        /// </summary>
        public bool HasBeenTreated()
        {
            if (GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_finishedTreatmentStates.Count == 0 && GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeTreatmentStates.Count == 0)
            {
                return false;
            }
            return m_state.m_medicalCondition.HasBeenTreated(GetComponent<ProcedureComponent>().m_state.m_procedureQueue);
        }

        public bool HasBeenIncorrectlyDiagnosed()
        {
            return m_state.m_medicalCondition.m_diagnosedMedicalCondition != null && !m_state.m_medicalCondition.m_correctlyDiagnosed;
        }

        public override bool IsFree()
        {
            return true;
        }

        /// <summary>
        /// The condition's walk suffix takes precedence for "walk", then the "_sick" variants for
        /// hazards above Medium, then a 25% acrobat variant for low-hazard exam-bed sitting.
        /// </summary>
        public override string GetSpecificAnimation(string animationID)
        {
            if (!string.IsNullOrEmpty(m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkAnimSuffix)
                && animationID == "walk")
            {
                return animationID + m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkAnimSuffix;
            }
            if ((int)m_state.m_medicalCondition.GetWorstHazard() > (int)SymptomHazard.Medium &&
                System.Array.IndexOf(overridenAnimations, animationID) > -1)
            {
                return animationID + "_sick";
            }
            if (GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation ==
                Database.Instance.GetEntry<GameDBOccupation>("OCCUPATION_ACROBAT"))
            {
                if (animationID == "sit_exam_bed_in" && m_state.m_medicalCondition.GetWorstHazard() ==  SymptomHazard.Low)
                {
                    if (UnityEngine.Random.Range(0, 100) < 25)
                    {
                        return animationID + "_ac";
                    }
                }
            }
            return animationID;
        }

        /// <summary>
        /// A positive database speed modifier wins; otherwise hazards above Medium slow the patient
        /// to 0.7 of normal.
        /// </summary>
        public override float GetSpeedModifier()
        {
            if (m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkSpeedModifier > 0f)
            {
                return m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.WalkSpeedModifier;
            }
            if ((int)m_state.m_medicalCondition.GetWorstHazard() > (int)SymptomHazard.Medium)
            {
                return 0.7f;
            }
            return 1.0f;
        }

        ///<summary> Returns a reachable interaction position facing the Pivot./// </summary>
        public override Vector2i GetInteractionPosition()
        {
            // Seated patients return the first neighbouring tile reachable from the seat; standing
            // ones the first neighbour with no center object; the direction order decides ties,
            // and the current tile is the fallback.
            WalkComponent walkComp = GetComponent<WalkComponent>();
            Vector2i tile = walkComp.GetCurrentTile();
            if (walkComp.IsSitting())
            {
                foreach (Vector2i direction in Vector2i.ALL_DIRECTIONS)
                {
                    Vector2i offset = tile + direction;
                    if (MapScriptInterface.Instance.CanAccessObject(tile, offset, walkComp.GetFloorIndex()) &&
                        MapScriptInterface.Instance.IsAccessibleNoWalls(tile, offset, walkComp.GetFloorIndex()))
                    {
                        return offset;
                    }
                }
            }
            else
            {
                foreach (Vector2i offset in Vector2i.ALL_DIRECTIONS)
                {
                    Vector2i candidateTile = tile + offset;
                    if (MapScriptInterface.Instance.GetCenterObjectAt(candidateTile, walkComp.GetFloorIndex()) == null &&
                        MapScriptInterface.Instance.IsAccessibleNoWalls(tile, candidateTile, walkComp.GetFloorIndex()))
                    {
                        return candidateTile;
                    }
                }
            }
            m_entity.LogWarning("No accessible interaction position");
            return m_entity.GetComponent<WalkComponent>().GetCurrentTile();
        }

        public Vector2f GetLyingInteractionPosition(LyingInteractionPositions interactionPosition)
        {
            // Returns fractional world positions around a lying or standing patient for each
            // interaction slot, relative to its tile and facing; e.g. COLLAPSE_RIGHT facing
            // LyingNE gives (x + 1, y). Unlisted slots return the tile itself, and unknown
            // directions throw.
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            Vector2i currentTile = GetComponent<WalkComponent>().GetCurrentTile();

            //perfect painting will be appreciated...
            if (interactionPosition == LyingInteractionPositions.LEFT)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(currentTile.m_x - EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.35f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(currentTile.m_x + EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.65f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(currentTile.m_x - 0.65f, currentTile.m_y - EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(currentTile.m_x - 0.35f, currentTile.m_y + EXHAUSTED_WALK_SPEED);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            if (interactionPosition == LyingInteractionPositions.RIGHT)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(currentTile.m_x + EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.35f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(currentTile.m_x - EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.65f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(currentTile.m_x - 0.65f, currentTile.m_y + EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(currentTile.m_x - 0.35f, currentTile.m_y - EXHAUSTED_WALK_SPEED);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            if (interactionPosition == LyingInteractionPositions.LEFT_BOTTOM)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(currentTile.m_x - EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.95f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(currentTile.m_x + EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.05f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(currentTile.m_x - 0.05f, currentTile.m_y - EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(currentTile.m_x - 0.95f, currentTile.m_y + EXHAUSTED_WALK_SPEED);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            if (interactionPosition == LyingInteractionPositions.RIGHT_BOTTOM)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(currentTile.m_x + EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.95f);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(currentTile.m_x - EXHAUSTED_WALK_SPEED, currentTile.m_y - 0.05f);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(currentTile.m_x - 0.05f, currentTile.m_y + EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(currentTile.m_x - 0.95f, currentTile.m_y - EXHAUSTED_WALK_SPEED);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            if (interactionPosition == LyingInteractionPositions.COLLAPSED_LEFT)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(currentTile.m_x - EXHAUSTED_WALK_SPEED, currentTile.m_y + LONG_WAIT_TIME_HOURS_COLLAPSE);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(currentTile.m_x + EXHAUSTED_WALK_SPEED, currentTile.m_y - LONG_WAIT_TIME_HOURS_COLLAPSE);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(currentTile.m_x - LONG_WAIT_TIME_HOURS_COLLAPSE, currentTile.m_y - EXHAUSTED_WALK_SPEED);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(currentTile.m_x + LONG_WAIT_TIME_HOURS_COLLAPSE, currentTile.m_y + EXHAUSTED_WALK_SPEED);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            if (interactionPosition == LyingInteractionPositions.COLLAPSE_RIGHT)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(currentTile.m_x + 1, currentTile.m_y);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(currentTile.m_x - 1, currentTile.m_y);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(currentTile.m_x, currentTile.m_y + 1);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(currentTile.m_x, currentTile.m_y - 1);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }

            if (interactionPosition == LyingInteractionPositions.HEAD)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return new Vector2f(currentTile.m_x, currentTile.m_y + 1);
                    case Direction.SW:
                    case Direction.LyingSW:
                        return new Vector2f(currentTile.m_x, currentTile.m_y-1);
                    case Direction.SE:
                    case Direction.LyingSE:
                        return new Vector2f(currentTile.m_x - 1, currentTile.m_y);
                    case Direction.NW:
                    case Direction.LyingNW:
                        return new Vector2f(currentTile.m_x + 1, currentTile.m_y);
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }

            return new Vector2f(currentTile);
        }

        ///<summary> Returns the gaze direction when facing the pivot./// </summary>
        public Direction GetLyingInteractionOrientation(LyingInteractionPositions interactionPosition)
        {
            // Returns the direction a staff member at the given slot faces: left-side slots,
            // right-side slots, or the head for everything else; e.g. LEFT with LyingNE gives NW.
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            if (interactionPosition == LyingInteractionPositions.LEFT ||
                interactionPosition == LyingInteractionPositions.LEFT_BOTTOM ||
                interactionPosition == LyingInteractionPositions.COLLAPSED_LEFT)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return Direction.NW;
                    case Direction.SW:
                    case Direction.LyingSW:
                        return Direction.SE;
                    case Direction.SE:
                    case Direction.LyingSE:
                        return Direction.NE;
                    case Direction.NW:
                    case Direction.LyingNW:
                        return Direction.SW;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }
            if (interactionPosition == LyingInteractionPositions.RIGHT ||
                interactionPosition == LyingInteractionPositions.RIGHT_BOTTOM ||
                interactionPosition == LyingInteractionPositions.COLLAPSE_RIGHT)
            {
                switch (animationDirection)
                {
                    case Direction.NE:
                    case Direction.LyingNE:
                        return Direction.SE;
                    case Direction.SW:
                    case Direction.LyingSW:
                        return Direction.NW;
                    case Direction.SE:
                    case Direction.LyingSE:
                        return Direction.SW;
                    case Direction.NW:
                    case Direction.LyingNW:
                        return Direction.NE;
                    default:
                        throw new System.ArgumentOutOfRangeException();
                }
            }

            switch (animationDirection)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.SW;
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.NE;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.NW;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.SE;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public Vector2i GetFacingInteractionPosition()
        {
            // The tile directly in front of the patient by facing; lying directions map like
            // standing ones.
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            Vector2i currentTile = GetComponent<WalkComponent>().GetCurrentTile();
            switch (animationDirection)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return currentTile + Vector2i.UP;
                case Direction.SW:
                case Direction.LyingSW:
                    return currentTile + Vector2i.DOWN;
                case Direction.SE:
                case Direction.LyingSE:
                    return currentTile + Vector2i.LEFT;
                case Direction.NW:
                case Direction.LyingNW:
                    return currentTile + Vector2i.RIGHT;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public Vector2f GetCloseFacingInteractionPosition()
        {
            // Like GetFacingInteractionPosition but 0.75 of a tile ahead, as a float position.
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            Vector2i currentTile = GetComponent<WalkComponent>().GetCurrentTile();
            switch (animationDirection)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return new Vector2f(currentTile).add(new Vector2f(0, 0.75f));
                case Direction.SW:
                case Direction.LyingSW:
                    return new Vector2f(currentTile).add(new Vector2f(0, -0.75f));
                case Direction.SE:
                case Direction.LyingSE:
                    return new Vector2f(currentTile).add(new Vector2f(-0.75f, 0));
                case Direction.NW:
                case Direction.LyingNW:
                    return new Vector2f(currentTile).add(new Vector2f(0.75f, 0));
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public Vector2i GetStretcherPosition()
        {
            // The stretcher goes on the diagonal tile matching the facing, e.g. (x + 1, y - 1) for
            // NE.
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            Vector2i currentTile = GetComponent<WalkComponent>().GetCurrentTile();
            switch (animationDirection)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return currentTile + new Vector2i(1, -1);
                case Direction.SW:
                case Direction.LyingSW:
                    return currentTile + new Vector2i(-1, 1);
                case Direction.SE:
                case Direction.LyingSE:
                    return currentTile + new Vector2i(1, 1);
                case Direction.NW:
                case Direction.LyingNW:
                    return currentTile + new Vector2i(-1, -1);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public Direction GetStretcherOrientation()
        {
            // Lying directions collapse to their standing equivalents.
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            switch (animationDirection)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    return Direction.NE;
                case Direction.SW:
                case Direction.LyingSW:
                    return Direction.SW;
                case Direction.SE:
                case Direction.LyingSE:
                    return Direction.SE;
                case Direction.NW:
                case Direction.LyingNW:
                    return Direction.NW;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        public Direction GetFacingInteractionOrientation()
        {
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            return Pathfinder.GetOppositeDirection(animationDirection);
        }

        public Direction GetFacingLyingInteractionOrientation(Vector2i position)
        {
            // Maps a neighbouring tile to LEFT, RIGHT, or HEAD by facing and returns that slot's
            // orientation; the same tiles are used by COLLAPSE_RIGHT and HEAD in
            // GetLyingInteractionPosition. Any other tile logs a warning and gets the opposite of
            // the facing.
            Direction animationDirection = GetComponent<AnimModelComponent>().m_state.m_direction;
            Vector2i currenTile = GetComponent<WalkComponent>().GetCurrentTile();
            Vector2i left;
            Vector2i right;
            Vector2i top;
            switch (animationDirection)
            {
                case Direction.NE:
                case Direction.LyingNE:
                    left = new Vector2i(currenTile.m_x - 1, currenTile.m_y);
                    right = new Vector2i(currenTile.m_x + 1, currenTile.m_y);
                    top = new Vector2i(currenTile.m_x, currenTile.m_y + 1);
                    break;
                case Direction.SW:
                case Direction.LyingSW:
                    left = new Vector2i(currenTile.m_x + 1, currenTile.m_y);
                    right = new Vector2i(currenTile.m_x - 1, currenTile.m_y);
                    top = new Vector2i(currenTile.m_x, currenTile.m_y - 1);
                    break;
                case Direction.SE:
                case Direction.LyingSE:
                    left = new Vector2i(currenTile.m_x, currenTile.m_y - 1);
                    right = new Vector2i(currenTile.m_x, currenTile.m_y + 1);
                    top = new Vector2i(currenTile.m_x - 1, currenTile.m_y);
                    break;
                case Direction.NW:
                case Direction.LyingNW:
                    left = new Vector2i(currenTile.m_x, currenTile.m_y + 1);
                    right = new Vector2i(currenTile.m_x, currenTile.m_y - 1);
                    top = new Vector2i(currenTile.m_x + 1, currenTile.m_y);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
            if (position == left)
            {
                return GetLyingInteractionOrientation(LyingInteractionPositions.LEFT);
            }
            if (position == right)
            {
                return GetLyingInteractionOrientation(LyingInteractionPositions.RIGHT);
            }
            if (position == top)
            {
                return GetLyingInteractionOrientation(LyingInteractionPositions.HEAD);
            }
            m_entity.LogWarning("Wrong position for GetFacingLyingInteractionOrientation!");
            return Pathfinder.GetOppositeDirection(animationDirection);
        }

        public override bool IsHidden()
        {
            // Hidden while flagged, or after 20 seconds dead in hospitalization.
            return m_state.m_hidden ||
                   (GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState ==
                    HospitalizationState.Dead && GetComponent<HospitalizationComponent>().m_state.m_timeInState > 20f);
        }

        public override AccessRights GetAccessRights()
        {
            // Procedure states, hospitalization, or a room type requiring more than PATIENT rights
            // grant PATIENT_PROCEDURE access; this relies on the AccessRights declared order.
            Room room = MapScriptInterface.Instance.GetRoomAt(
                GetComponent<WalkComponent>());
            if (m_state.m_patientState == PatientState.BeingExamined ||
                m_state.m_patientState == PatientState.BeingTreated ||
                m_state.m_patientState == PatientState.WaitingBeingCalled ||
                m_state.m_patientState == PatientState.GoingToDoctor ||
                m_state.m_patientState == PatientState.GoingToTreatment ||
                (room != null &&
                room.m_roomPersistentData.m_roomType.Entry.AccessRights > AccessRights.PATIENT) || GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                return AccessRights.PATIENT_PROCEDURE;
            }
            return AccessRights.PATIENT;
        }

        public override AccessRights GetDefaultAccessRights()
        {
            return AccessRights.PATIENT;
        }

        public override void ReceiveMessage(Message message)
        {
            // Only the boredom, hunger and bladder reduction messages are handled; each reduces
            // its need by a randomized amount based on the message's main parameter.
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
            {
                m_entity.Log("Patient " + m_entity.Name + " received message " + message.m_messageID);
            }
            if (message.m_messageID == Messages.BOREDOM_REDUCED)
            {
                GetComponent<MoodComponent>().GetNeed("NEED_BOREDOM")
                    .ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
            } else if (message.m_messageID == Messages.HUNGER_REDUCED)
            {
                GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_PATIENT")
                    .ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
            } else if (message.m_messageID == Messages.BLADDER_REDUCED)
            { 
                GetComponent<MoodComponent>().GetNeed("NEED_BLADDER")
                    .ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
            }
        }

        public void SetupDeliveredByAmbulance()
        {
            // Sets up an ambulance arrival as an immediately diagnosed hospitalized patient:
            // symptoms it complains about are revealed, it is diagnosed with full certainty, and
            // every treatment is planned.
            HospitalizationComponent hospitalizationComponent = GetComponent<HospitalizationComponent>();
            hospitalizationComponent.m_state.m_deliveredByAmbulance = true;
            hospitalizationComponent.m_state.m_elapsedHospitalizationTime = 0.0f;
            hospitalizationComponent.m_state.m_oustideRoom = true;
            hospitalizationComponent.ResetFlags();
            m_state.m_patientState = PatientState.OverriddenByHospitalization;
            m_state.m_hidden = false;
            ResolveComplainedAboutSymptoms();
            m_state.m_medicalCondition.Diagnose(DiagnosticApproach.WAIT_TO_BE_CERTAIN, 100, m_entity);
            GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition(m_state.m_medicalCondition);
            GetComponent<ProcedureComponent>().PlanAllTreatments(m_state.m_medicalCondition, true, true);
            m_state.m_finishedAtReception = true;
            hospitalizationComponent.m_state.m_hospitalizationState = HospitalizationState.DeliveredByAmbulance;
            GameDBTreatment requestedTreatment = GetComponent<ProcedureComponent>().GetSurgeryHospitalizationTreatment();
            if (requestedTreatment != null)
            {
                hospitalizationComponent.m_state.m_hospitalizationTreatment = requestedTreatment;
                // hospitalization for surgery is a formality, so let's just say he's deposited in a magical limbo without a bed,
                // otherwise we might get an infinite loop when the patient waits for ICU
                // (the other way to go around this would be to fake the destination department - it would have to allow the request check
                // to succeed even without a free ICU bed)
                hospitalizationComponent.SetHospitalized(requestedTreatment, null);
                // The surgery hospitalization is planned, pushed to the front, and made current.
                GetComponent<ProcedureComponent>().PlanHospitalization(requestedTreatment, true, false);
                GetComponent<ProcedureComponent>().ForcePlannedHospitalizationToFront();
                GetComponent<ProcedureComponent>().SwitchToNextTreatment();
            }
            hospitalizationComponent.CheckPatientPlacement();
            hospitalizationComponent.CheckHospitalizationPlace(false);
        }

        /// <summary>
        /// Unhides spawned symptoms the patient knows about and complains of.
        /// </summary>
        public void ResolveComplainedAboutSymptoms()
        {
            for (int i = 0; i < m_state.m_medicalCondition.m_symptoms.Count; i++)
            {
                Symptom symptom = m_state.m_medicalCondition.m_symptoms[i];
                if (symptom.m_spawned && symptom.m_hidden && symptom.m_patientKnowsAndComplains)
                {
                    m_state.m_medicalCondition.m_symptoms[i].m_hidden = false;
                }
            }
        }

        public void SetPriority(SymptomHazard priority)
        {
            // Re-sorts the waiting room queue so the new priority takes effect at once.
            m_state.m_priority = priority;
            if (m_state.m_waitingRoom != null)
            {
                m_state.m_waitingRoom.GetEntity().SortQueue(m_state.m_waitingRoom.GetEntity().m_roomPersistentData.m_characterQueue);
            }
        }

        
        public void DebugReset()
        {
            // Debug reset: rolls a new condition, frees chair, doctor, and nurse, and restarts the
            // patient from reception in Idle.
            RandomizeMedicalCondition(PatientMobility.ANY);

            if(m_state.m_chair != null)
            {
                m_state.m_chair.GetEntity().User = null;
                m_state.m_chair = null;
            }

            if (m_state.m_doctor != null)
            {
                BehaviorDoctor doctor = m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>();
                if (doctor.CurrentPatient == m_entity)
                {
                    doctor.CurrentPatient = null;
                }
                m_state.m_doctor = null;
            }

            if (m_state.m_nurse != null)
            {
                BehaviorNurse nurse = m_state.m_nurse.GetEntity().GetComponent<BehaviorNurse>();
                if (nurse.CurrentPatient == m_entity)
                {
                    nurse.CurrentPatient = null;
                }
                m_state.m_nurse = null;
            }
            
            
            m_state.m_priority = SymptomHazard.Unknown;
            m_state.m_finishedAtReception = false;
            m_state.m_usedQueueMachine = false;
            m_state.m_waitingRoom = null;
            
            SwitchState(PatientState.Idle);
        }

        public void ScheduleExamination(GameDBExamination examination)
        {
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedExamination(examination);
            m_entity.GetComponent<SpeechComponent>().HideBubble();
            //If waiting for the coice of the player in the AI / Player switch,
            // the patient will try to ask for the selected examination
            m_state.m_waitingForPlayer = false;
        }

        public void ScheduleExamination(int index)
        {
            // The index refers to the list returned by UpdateAllExaminationsForMedicalCondition,
            // so it must come from that same ordering; only available examinations are planned,
            // and blocked patients return to the doctor.
            FakeMap<GameDBExamination, ProcedureSceneAvailability> availabilities =
                GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition(
                    GetComponent<BehaviorPatient>().m_state.m_medicalCondition);
            if (ProcedureScene.IsProcedureAvailable(availabilities.ValueAt(index)))
            {
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.PATIENT_EXAMINATION_SELECTED,
                    m_databaseID = availabilities.KeyAt(index).DatabaseID.ToString()});
                GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedExamination(availabilities.KeyAt(index));
                if (m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
                if (m_state.m_patientState == PatientState.BlockedByNoTreatment)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        public void CancelPlannedExamination(int index)
        {
            // Cancelling the first planned examination also cancels a reservation made for it.
            GameDBExamination examination = GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations[index].Entry;
            if (index == 0 && GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null &&
                GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_examination == examination)
            {
                GetComponent<ProcedureComponent>().CancelReservation();
            }
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(index);
        }

        public void ScheduleTreatment(int index)
        {
            // Same indexing rule as ScheduleExamination, using the treatment list;
            // hospitalizations go through PlanHospitalization.
            FakeMap<GameDBTreatment, ProcedureSceneAvailability> availabilities =
                GetComponent<ProcedureComponent>().GetAllTreatmentsForMedicalCondition(
                    GetComponent<BehaviorPatient>().m_state.m_medicalCondition, true);
            if (ProcedureScene.IsProcedureAvailable(availabilities.ValueAt(index)))
            {
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.PATIENT_TREATMENT_SELECTED,
                    m_databaseID = availabilities.KeyAt(index).DatabaseID.ToString()
                });
                if (availabilities.KeyAt(index).TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    GetComponent<ProcedureComponent>().PlanHospitalization(availabilities.KeyAt(index),
                    false, true);
                }
                else
                {
                    GetComponent<ProcedureComponent>().m_state.m_procedureQueue.AddPlannedTreatment(availabilities.KeyAt(index));
                }
                if (m_state.m_patientState == PatientState.BlockedByAmbiguousResults)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
                if (m_state.m_patientState == PatientState.BlockedByNoTreatment)
                {
                    SwitchState(PatientState.GoingToDoctor);
                }
            }
        }

        public void CancelPlannedTreatment(int index)
        {
            // Cancelling also drops a pending hospitalization request for that treatment and a
            // reservation made for it at index 0.
            GameDBTreatment treatment =
                GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments[index].Entry;
            if (index == 0 && GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript != null &&
                GetComponent<ProcedureComponent>().m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_treatment ==
                treatment)
            {
                GetComponent<ProcedureComponent>().CancelReservation();
            }
            if (m_state.m_requestedHospitalizationTreatment != null && m_state.m_requestedHospitalizationTreatment.Entry == treatment)
            {
                m_state.m_requestedHospitalizationTreatment = null;
            }
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedTreatments.RemoveAt(index);
        }

        public void CancelPlannedExamination(GameDBExamination examination)
        {
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Remove(examination);
        }

        public void AddLabProcedure(LabProcedure procedure)
        {
            GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_labProcedures.Add(procedure);
        }

        public void DEBUG_ForceGoToDoctor()
        {
            // Debug shortcut that works only while standing in a doctor's office room: schedules
            // the interview and walks to the nearest doctor.
            GameDBRoomType examinationRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_DOCTORS_OFFICE");
            Room currentRoom = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>());
            WalkComponent walk = GetComponent<WalkComponent>();
            if (currentRoom != null && currentRoom.m_roomPersistentData.m_roomType == examinationRoomType)
            {
                GoToEmergency();
                Entity generalPractitioner =
                        MapScriptInterface.Instance.FindClosestDoctorWithQualification(null,
                            m_state.m_department.GetEntity(), currentRoom, walk.GetCurrentTile(), GetComponent<WalkComponent>().Floor.m_floorIndex,
                            null, false, null, null);
                if (generalPractitioner != null)
                {
                    m_state.m_doctor = generalPractitioner;
                    m_state.m_hidden = false;
                    SwitchState(PatientState.GoingToDoctor);
                    generalPractitioner.GetComponent<BehaviorDoctor>().CurrentPatient = m_entity;
                    walk.SetDestination(generalPractitioner.GetComponent<BehaviorDoctor>().GetInteractionPosition(),
                        generalPractitioner.GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                }
            }
        }

        private void CheckScheduledExamination()
        {
            // Finds staff for the first planned examination, which must exist; a non-lab
            // examination releases any lab specialist first.
            ProcedureComponent procedureComponent = GetComponent<ProcedureComponent>();
            if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry.Procedure.RequiredStatLabQualificationRef == null)
            {
                FreeLabSpecialist();
            }

            Department roomDepartment = procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry.Procedure.DetachedDepartmentRef == null
                        ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity()
                        : MapScriptInterface.Instance.GetDepartmentOfType(
                            procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry.Procedure.DetachedDepartmentRef.Entry);

            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(
                    procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry.Procedure, m_entity,
                    roomDepartment, m_state.m_waitingRoom == null ? null : m_state.m_waitingRoom.GetEntity(), AccessRights.PATIENT_PROCEDURE,
                    EquipmentListRules.ONLY_FREE, StaffSelectionRules.REQUIRED_ROOM);

            // Availability is a bit mask: a clear STAFF_NOT_QUALIFIED bit means qualified staff
            // exist in the examination's department.
            if ((scene.m_availability & ProcedureSceneAvailability.STAFF_NOT_QUALIFIED) == 0)
            {
                //this means that a specialist was available, no need for anything else
                if (scene.Doctor != null)
                {
                    m_state.m_doctor = scene.Doctor.GetEntity();
                }
                if (scene.m_labSpecialist != null)
                {
                    m_state.m_labSpecialist = scene.m_labSpecialist.GetEntity();
                }
            }
            else
            {
                //this means that the patient needs to be moved to another department - look for the first department that has both key staff and equipment
                //it might actually be the same one
                foreach (Department tmpDepartment in Hospital.Instance.m_departments)
                {
                    ProcedureScene scene2 = ProcedureSceneFactory.CreateProcedureScene(
                        procedureComponent.m_state.m_procedureQueue.m_plannedExaminations[0].Entry.Procedure, m_entity,
                        tmpDepartment, null, AccessRights.PATIENT_PROCEDURE,
                        EquipmentListRules.ONLY_FREE, StaffSelectionRules.IGNORE);
                    if ((scene2.m_availability & ProcedureSceneAvailability.STAFF_NOT_QUALIFIED) == 0)
                    {
                        ChangeDepartment(tmpDepartment, false);
                        m_state.m_doctor = scene2.Doctor.GetEntity();
                        break;
                    }
                }
            }
        }

        public int UncoverSymptomsFromLastExamination(ProcedureScript procedureScript)
        {
            // Counts symptoms revealed by the last examination; for the two interview and
            // reception-fast scripts the count is read from the script's parameter 1 and no
            // symptoms are changed here.
            GameDBExamination examination = GetComponent<ProcedureComponent>().GetLastFinishedExamination();
            int symptomsUncovered = 0;
            /*This method has two cases: Hidden symptoms uncovered by lab results and hidden symptoms uncovered from a bad interview/exam */
            /*Bad interview/exam case*/
            if (procedureScript is ProcedureScriptExaminationDoctorsInterview)
            {
                symptomsUncovered = (int)procedureScript.GetParam(1);
            }
            else if (procedureScript is ProcedureScriptExaminationReceptionFast)
            {
                symptomsUncovered = (int)procedureScript.GetParam(1);
            }
            else
            {
                string symptomName = string.Empty;
                foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
                {
                    foreach (DatabaseEntryRef<GameDBExamination> symptomExamination in symptom.m_symptom.Entry.Examinations)
                    {
                        if (symptomExamination.Entry != null)
                        {
                            // A hidden symptom listing the examination is revealed and counted;
                            // the bookmark notification names the last one revealed and only for
                            // stat lab examinations.
                            if (symptomExamination.Entry == examination && symptom.m_hidden)
                            {
                                symptom.m_hidden = false;
                                symptomName = symptom.m_symptom.Entry.DatabaseID.ToString();
                                symptomsUncovered++;
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(symptomName) && m_state.m_bookmarked && examination.Procedure.RequiredStatLabQualificationRef != null)
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_LAB_UNCOVERED", StringTable.GetInstance().GetLocalizedText(symptomName));
                }

                // A sample's results come from the lab, with UncoverSymptomsFromLabExamination.
                if (examination.LabTestingExaminationRef == null)
                {
                    GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                    { m_eventType = GlobalEventType.PATIENT_RESULTS_READY});
                }
                GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
            }
            // Symptoms that have a treatment are deactivated, then possible diagnoses are
            // recomputed.
            foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
            {
                if (GetComponent<ProcedureComponent>().HasTreatmentForSymptom(symptom.m_symptom.Entry))
                {
                    symptom.m_active = false;
                }
            }

            m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
            return symptomsUncovered;
        }

        public int UncoverSymptomsFromLabExamination(GameDBExamination labExamination)
        {
            // Reveals hidden symptoms listing the given lab examination, then always raises the
            // results-ready event and recomputes diagnoses.
            string symptomName = string.Empty;
            int symptomsUncovered = 0;
            foreach (Symptom symptom in m_state.m_medicalCondition.m_symptoms)
            {
                foreach (DatabaseEntryRef<GameDBExamination> symptomExamination in symptom.m_symptom.Entry.Examinations)
                {
                    if (symptomExamination.Entry != null)
                    {
                        if (symptomExamination.Entry == labExamination && symptom.m_hidden)
                        {
                            symptom.m_hidden = false;
                            symptomName = symptom.m_symptom.Entry.DatabaseID.ToString();
                            symptomsUncovered++;
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(symptomName) && m_state.m_bookmarked)
            {
                NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_FAVORITE_PATIENT_LAB_UNCOVERED", StringTable.GetInstance().GetLocalizedText(symptomName));
            }
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
            { m_eventType = GlobalEventType.PATIENT_RESULTS_READY});
            m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
            GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
            return symptomsUncovered;
        }

        public float GetShameLevelMultiplier()
        {
            // Shameless halves the multiplier, shy doubles it; shameless is checked first.
            if (GetComponent<PerkComponent>() == null)
            {
                Debug.LogWarning("Fixing broken patient on load");
                return 1.0f;
            }
            //"shameless: 1/2 shame
            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SHAMELESS"))
            {
                return 0.5f;
            }
            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SHY"))
            {
                return 2.0f;
            }
            return 1.0f;
        }

        public void TriggerDeath()
        {
            // Only sets the flag; the waiting, Idle, doctor, and chair states call Die when they
            // see it.
            m_state.m_deathTriggered = true;
        }

        public void SetCollapseOnSymptom(GameDBSymptom symptom)
        {
            // Only records the symptom; the waiting states act on it through
            // TryToCollapseOnSymptom.
            m_state.m_collapseSymptom = symptom;
        }

        public bool TryToCollapse()
        {
            // Starts walking to a collapse spot with the reserved collapse procedure; needs an
            // emergency department that accepts inpatients and a free tile.
            GameDBDepartment emergencySlug = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(emergencySlug);
            if (m_state.m_labSpecialist != null)
            {
                //this is effectively a stat lab procedure
                FreeLabSpecialist();
            }
            if (!(emergency.AcceptsInpatients()))
            {
                if (!DEBUG_diagnosisErrorReported)
                {
                    m_entity.LogError("Diagnosis with collase shouldn't be on clinic! " + m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID);
                    DEBUG_diagnosisErrorReported = true;
                }
                return false;
            }
            Vector2i collapseTarget = MapScriptInterface.Instance.FindClosestTileToCollapseOn(
                GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
            if (collapseTarget != Vector2i.ZERO_VECTOR 
                && GetComponent<ProcedureComponent>().ReserveProcedure(m_state.m_collapseProcedure.Entry, m_entity, GetDepartment(), null, AccessRights.PATIENT_PROCEDURE, true))
            {
                // Reserves the 3x3 block around the target; e.g. a target of (10, 4) reserves x 9
                // to 11 and y 3 to 5.
                for (int i = -1; i <= 1; i++)
                {
                    for (int j = -1; j <= 1; j++)
                    {
                        MapScriptInterface.Instance.ReserveTile(new Vector2i(collapseTarget.m_x + i, collapseTarget.m_y + j), m_entity, GetComponent<WalkComponent>().GetFloorIndex());
                    }
                }
                GetComponent<WalkComponent>().SetDestination(collapseTarget,
                    GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);
                ActivateCollapseSymptom(m_state.m_collapseSymptom.Entry);
                m_state.m_collapseSymptom = null;
                m_state.m_collapseProcedure = null;
                SwitchState(PatientState.GoingToCollapse);
                return true;
            }
            return false;
        }

        public bool TryToCollapseOnSymptom(bool needsPlaceToCollapse)
        {
            // Decides a collapse from the pending symptom; returns true once the collapse
            // procedure is recorded, and with false for needsPlaceToCollapse skips the tile
            // search.
            GameDBDepartment emergencySlug = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            Department emergency = MapScriptInterface.Instance.GetDepartmentOfType(emergencySlug);
            if (m_state.m_labSpecialist != null)
            {
                //this is effectively a stat lab procedure
                FreeLabSpecialist();
            }
            if (!(emergency.AcceptsInpatients()))
            {
                if (!DEBUG_diagnosisErrorReported)
                {
                    m_entity.LogError("Diagnosis with collase shouldn't be on clinic! " + m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry.DatabaseID);
                    DEBUG_diagnosisErrorReported = true;
                }
                return false;
            }
            Vector2i collapseTarget = Vector2i.ZERO_VECTOR;
            if (needsPlaceToCollapse)
            {
                collapseTarget = MapScriptInterface.Instance.FindClosestTileToCollapseOn(
                    GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
            }
            if (collapseTarget != Vector2i.ZERO_VECTOR || !needsPlaceToCollapse)
            {
                GameDBSymptom symptom = m_state.m_medicalCondition.GetTopCollapseSymptom(m_state.m_collapseSymptom.Entry);
                if (ProcedureScene.IsProcedureAvailable(GetComponent<ProcedureComponent>().GetProcedureAvailability(symptom.CollapseProcedureRef.Entry, m_entity,
                        GetDepartment(), null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ONLY_FREE)))
                {
                    m_state.m_watchingNurse = null;
                    // Medium and high collapses use COLLAPSE_SURVIVAL; e.g. the third such
                    // collapse has count 2 and a 20% chance, unless the level patient is immortal.
                    int calculatedSurvivability = 100;
                    if (m_state.m_collapseSymptom.Entry.CollapseProcedureRef.Entry ==
                            Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_MEDIUM")
                            || m_state.m_collapseSymptom.Entry.CollapseProcedureRef.Entry ==
                            Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_COLLAPSE_HIGH"))
                    {
                        calculatedSurvivability = m_state.m_fromLevelImmortal ? 100 : (m_state.m_criticalCollapseCount < COLLAPSE_SURVIVAL.Length ? COLLAPSE_SURVIVAL[m_state.m_criticalCollapseCount] : 0);
                        m_state.m_criticalCollapseCount++;
                    }
                    WillSuriveCollapse(calculatedSurvivability);
                    AddCollapseSymptom(symptom);
                    if (symptom.CollapseProcedureRef != null)
                    {
                        m_state.m_collapseProcedure = symptom.CollapseProcedureRef.Entry;
                    }
                    else
                    {
                        m_entity.LogWarning("Collapse symptom is missing procedure! " + symptom.DatabaseID);
                    }
                    m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
                    m_state.m_collapseSymptom = null;
                    return true;
                }
            }
            return false;
        }

        public void WillSuriveCollapse(int calculatedSurvivability, bool anestheziologistPresent = false)
        {
            // Calculate survival chance
            int survivability = calculatedSurvivability;
            // The survival roll uses Random.Range(0, 100), which with integer arguments yields 0
            // to 99, so 100 always survives and 0 never does; the anesthesiologist boost is added
            // from a tweakable.
            if (anestheziologistPresent)
            {
                survivability += Database.Instance.GetEntry<GameDBTweakableInt>(
                    "TWEAKABLE_COLLAPSE_ANESTHEZIOLOGIST_PERCENT_BOOST").Value;
            }
            if (m_state.m_willSurviveCollapse || anestheziologistPresent)
            {
                m_state.m_willSurviveCollapse = UnityEngine.Random.Range(0, 100) < survivability;
            }
        }

        private void AddCollapseSymptom(GameDBSymptom collapseSymptom)
        {
            // A hidden existing symptom is reused; otherwise one is created 0.005 days back,
            // giving a wound time of 0.12 hours, and its collapse trigger time is drawn between
            // that plus the start and end risk hours.
            Symptom symptom = m_state.m_medicalCondition.GetHiddenSymptom(collapseSymptom);
            if(symptom == null)
            {
                symptom = new Symptom(collapseSymptom, true, m_state.m_medicalCondition.m_ageDays - 0.005f);
                float woundTimeHours = (m_state.m_medicalCondition.m_ageDays - symptom.m_spawnTimeDays) * 24;
                if (symptom.m_symptom.Entry.RiskOfCollapseEndHours > 0)
                {
                    symptom.m_collapseTriggerTimeHours = Random.Range(woundTimeHours + symptom.m_symptom.Entry.RiskOfCollapseStartHours,
                        woundTimeHours + symptom.m_symptom.Entry.RiskOfCollapseEndHours);
                }
                m_state.m_medicalCondition.m_symptoms.Add(symptom);
            }
            symptom.m_active = !GetComponent<ProcedureComponent>().HasTreatmentForSymptom(symptom.m_symptom.Entry);
            symptom.m_fromCollapse = true;
            symptom.m_spawned = true;
            symptom.m_hidden = false;
        }

        private void ActivateCollapseSymptom(GameDBSymptom collapseSymptom)
        {
            // Only an existing symptom is activated; it stays inactive if already treated.
            Symptom symptom = m_state.m_medicalCondition.GetSymptom(collapseSymptom);
            if (symptom != null)
            {
                symptom.m_active = !GetComponent<ProcedureComponent>().HasTreatmentForSymptom(symptom.m_symptom.Entry);
                symptom.m_fromCollapse = true;
                symptom.m_spawned = true;
                symptom.m_hidden = false;
            }
        }

        public int GetBleedingLevel()
        {
            return m_state.m_medicalCondition.m_bleedingLevel;
        }

        public string GetStateDescription()
        {
            // Sent home, hospitalization, and a pending hospitalization request take precedence
            // over the plain state name.
            if (m_state.m_sentHome)
            {
                return StringTable.GetInstance().GetLocalizedText("SENT_HOME");
            }
            if (GetComponent<HospitalizationComponent>().IsHospitalized())
            {
                return StringTable.GetInstance().GetLocalizedText("HOSPITALIZED") + ", " + StringTable.GetInstance().GetLocalizedText("HOSPITALIZED_" + GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState.ToString());
            }
            if (m_state.m_requestedHospitalizationTreatment != null)
            {
                return StringTable.GetInstance().GetLocalizedText("HOSPITALIZING") + ", " + m_state.m_patientState;
            }
            return StringTable.GetInstance().GetLocalizedText(m_state.m_patientState.ToString());
        }

        public override bool IsBookmarked()
        {
            return m_state.m_bookmarked;
        }

        private void FreeDoctor()
        {
            // Clears only the doctor's reservation of this patient; m_doctor stays set.
            if (m_state.m_doctor != null && m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient == m_entity)
            {
                m_state.m_doctor.GetEntity().GetComponent<BehaviorDoctor>().CurrentPatient = null;
            }
        }

        public void FreeLabSpecialist()
        {
            // Always clears m_labSpecialist, warning when the specialist was reserved for another
            // patient.
            if (m_state.m_labSpecialist != null)
            {
                if (m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient == m_entity)
                {
                    m_state.m_labSpecialist.GetEntity().GetComponent<BehaviorLabSpecialist>().CurrentPatient = null;
                }
                else
                {
                    m_entity.LogWarning("Patient-specialist mismatch!");
                }
                m_state.m_labSpecialist = null;
            }
        }

        public override void SwitchBookmarked()
        {
            // Each call cycles: AI and unbookmarked becomes bookmarked and player-controlled if
            // the manager accepts; player control returns to AI; AI bookmarked is unbookmarked.
            if (m_state.m_controlMode == PatientControlMode.AI && !m_state.m_bookmarked)
            {
                if (BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity))
                {
                    m_state.m_bookmarked = true;
                    m_state.m_controlMode = PatientControlMode.PlayerControl;
                    if (!m_state.m_wasControled)
                    {
                        m_state.m_wasControled = true;
                        PlayerStatistics.Instance.IncrementStatistic("STAT_TAKEN_OVER", 1);
                    }
                    if (GetComponent<HospitalizationComponent>().IsHospitalized() && !GetComponent<ProcedureComponent>().HasAnyPlannedProcedures())
                    {
                        m_state.m_waitingForPlayer = true;
                    }
                }
            }
            else if(m_state.m_controlMode == PatientControlMode.PlayerControl)
            {
                m_state.m_controlMode = PatientControlMode.AI;
                GetComponent<SpeechComponent>().HideBubble();
            }
            else if (m_state.m_bookmarked)
            {
                BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
                m_state.m_bookmarked = false;
                GetComponent<SpeechComponent>().HideBubble();
            }
        }

        public override void OnChairDeleted()
        {
            // A seated waiting patient whose chair was deleted gets the couldn't-sit modifier and
            // finds a new place.
            if(m_state.m_patientState == PatientState.WaitingSitting)
            {
                GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COULDNT_SIT");
                GoToWaitingRoom();
            }
        }

        public override Department GetDepartment()
        {
            // Dereferences m_department directly; callers use it when a department is set.
            return m_state.m_department.GetEntity();
        }

        public void DEBUG_Collapse(GameDBSymptom symptom)
        {
            // Debug collapse: adds an active visible symptom, updates the condition, and stores
            // its collapse procedure.
            Symptom symptomState = new Symptom(symptom, true, m_state.m_medicalCondition.m_ageDays - 0.005f);
            symptomState.m_active = true;
            symptomState.m_spawned = true;
            symptomState.m_hidden = false;
            symptomState.m_fromCollapse = true;
            m_state.m_medicalCondition.m_symptoms.Add(symptomState);
            m_state.m_medicalCondition.Update(0, m_entity);
            if (symptom.CollapseProcedureRef != null)
            {
                m_state.m_collapseProcedure = symptom.CollapseProcedureRef.Entry;
            }
            m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
        }

        public GameDBDepartment BelongsToDepartment()
        {
            // Emergency for no diagnoses, an ambulance arrival that hasn't visited emergency, or a
            // collapsing patient; otherwise the diagnosed department, or the shared department of
            // every possible diagnosis, falling back to emergency when they differ.
            GameDBDepartment emergencySlug = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            if (m_state.m_medicalCondition.m_possibleDiagnoses.Count == 0)
            {
                return emergencySlug;
            }
            if (!GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency && GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance)
            {
                return emergencySlug;
            }
            if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
            {
                return m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry;
            }
            if (m_state.m_patientState == PatientState.Collapsing || GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing)
            {
                return emergencySlug;
            }
            if (m_state.m_medicalCondition.m_possibleDiagnoses.Count == 1)
            {
                return m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry;
            }
            bool onlyOneDepartment = true;
            if (m_state.m_medicalCondition.m_possibleDiagnoses.Count > 1)
            {
                int index = 0;
                GameDBDepartment currentGameDBDepartment = null;
                foreach (PossibleDiagnosis possibleDiagnosis in m_state.m_medicalCondition.m_possibleDiagnoses)
                {
                    if (index == 0)
                    {
                        currentGameDBDepartment = possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry;
                    }
                    else
                    {
                        if (possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry != currentGameDBDepartment)
                        {
                            onlyOneDepartment = false;
                            break;
                        }
                    }
                    index++;
                }
            }
            return onlyOneDepartment ? m_state.m_medicalCondition.m_possibleDiagnoses[0].m_diagnosis.Entry.DepartmentRef.Entry : emergencySlug;
        }

        public bool DepartmentIsUnclear()
        {
            // True only when undiagnosed with at least two possible diagnoses across different
            // departments, excluding ambulance arrivals that haven't visited emergency.
            if (m_state.m_medicalCondition.m_possibleDiagnoses.Count == 0)
            {
                return false;
            }
            if (!GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency && GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance)
            {
                return false;
            }
            if (m_state.m_medicalCondition.m_diagnosedMedicalCondition != null || m_state.m_medicalCondition.m_possibleDiagnoses.Count == 1)
            {
                return false;
            }
            if (m_state.m_medicalCondition.m_possibleDiagnoses.Count > 1)
            {
                int index = 0;
                GameDBDepartment currentGameDBDepartment = null;
                foreach (PossibleDiagnosis possibleDiagnosis in m_state.m_medicalCondition.m_possibleDiagnoses)
                {
                    if (index == 0)
                    {
                        currentGameDBDepartment = possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry;
                    }
                    else
                    {
                        if (possibleDiagnosis.m_diagnosis.Entry.DepartmentRef.Entry != currentGameDBDepartment)
                        {
                            return true;
                        }
                    }
                    index++;
                }
            }
            return false;
        }
        public int GetInsurancePayment(bool checkDiagnosis)
        {
            // Example: payment 200 with prestige +10 and cover +20 gives 130%, so 260; the result
            // is truncated to an integer.
            if (m_state.m_medicalCondition.m_diagnosedMedicalCondition == null)
            {
                if (checkDiagnosis)
                {
                    m_entity.LogWarning("Paying for a patient without diagnosis?");
                }
                return 0;
            }
            int payment = m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.InsurancePayment;
            int preststigeModifierToday = Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay();
            float coverCostPercents = 100 + preststigeModifierToday + GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry.CoverCostPercent;
            return (int)(payment * coverCostPercents / 100f);
        }

        public SymptomHazard GetWorstKnownHazard()
        {
            return m_state.m_medicalCondition.GetWorstKnownHazard(GetComponent<ProcedureComponent>().m_state.m_procedureQueue);
        }

        public bool ShouldPatientPay()
        {
            // A pirate never pays, and a hidden pirate perk is revealed the first time this is
            // checked.
            if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PIRATE"))
            {
                if (GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PIRATE"))
                {
                    if (m_state.m_bookmarked)
                    {
                        GetComponent<PerkComponent>().RevealPerk("PERK_PIRATE", true);
                    }
                    else
                    {
                        GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_PIRATE");
                    }
                }
                return false;
            }
            return true;
        }
    }
}
