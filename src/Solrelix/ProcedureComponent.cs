/*
 * Runs a patient's medical procedures: it works out which examinations and treatments are possible
 * now, queues them, reserves staff and equipment, starts procedure scripts and books their results
 * once they finish. All progress lives in m_state, whose procedure queue holds planned, active and
 * finished examinations and treatments plus lab procedures, next to one current script and one
 * reserved script. The availability queries fill two reusable maps, and the planning methods read
 * those maps, so each planning call rebuilds the map it needs first. A procedure runs either
 * through Reserve followed by StartReserved, or through a direct Start call. Update then notices
 * the idle script and moves its result into the finished lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// Component on a patient entity. Its methods read and write m_state and reach BehaviorPatient,
    /// HospitalizationComponent and MoodComponent on the same entity through m_entity with no null
    /// checks, so those components must be present for most calls to succeed.
    /// </summary>
    public class ProcedureComponent : GLib.Component
    {
        /// <summary>
        /// Holds all persistent progress. GetPersistentData returns this same reference, so
        /// whatever is stored here, including the current and reserved script pointers, is what
        /// gets saved and later passed back to the loading constructor.
        /// </summary>
        public ProcedureComponentPersistentData m_state;

        /// <summary>
        /// Constructor for a new patient: builds an empty state with a fresh queue and no running
        /// script. m_examinationAvailabilityDirty keeps its default of false.
        /// </summary>
        public ProcedureComponent(GLib.Entity entity)
            : base(entity)
        {
            m_state = new ProcedureComponentPersistentData();
            m_state.m_procedureQueue = new ProcedureQueue();
            m_state.m_currentProcedureScript = null;
        }

        /// <summary>
        /// Constructor for restored state. The given object is adopted as is and no queue is
        /// created, so a restored state must already carry one. The availability maps are component
        /// fields rather than part of m_state, so they start empty, and the dirty flag is raised to
        /// mark them as not yet computed.
        /// </summary>
        public ProcedureComponent(GLib.Entity parent, ProcedureComponentPersistentData state)
            : base(parent)
        {
            m_state = state;
            m_examinationAvailabilityDirty = true;
        }

        /// <summary>
        /// Returns the live state object rather than a copy, so changes made later on this
        /// component show through the returned reference.
        /// </summary>
        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Polled every frame. While a script is current and its entity still resolves, nothing
        /// happens until the script reports idle. Then the result is booked as an examination or a
        /// treatment, the script's equipment ownership is reset, the script is removed from the
        /// procedure manager and the slot is emptied. If the pointer no longer resolves to a live
        /// entity, it is dropped with a warning, which lets IsBusy report false again.
        /// </summary>
        public override void Update(float deltaTime)
        {
            if (m_state.m_currentProcedureScript != null && m_state.m_currentProcedureScript.GetEntity() != null) //if there is a procedure currently running
            {
                if (m_state.m_currentProcedureScript.GetEntity().IsIdle()) //and it's finished
                {
                    // An active examination in the queue decides the branch. StartExamination and
                    // StartReservedExamination set that field, so a script is booked as an
                    // examination here even if its own state also carries a treatment.
                    if (m_state.m_procedureQueue.m_activeExamination != null)
                    {
                        // The finished examination entry is built and appended first, and its
                        // discovered symptom count is filled in from the patient's uncovering step
                        // right after.
                        ExaminationState examinationState = new ExaminationState();
                        examinationState.m_examination = m_state.m_procedureQueue.m_activeExamination;
                        m_state.m_procedureQueue.m_finishedExaminations.Add(examinationState);

                        // BehaviorPatient uncovers the symptoms tied to the finished script and
                        // returns how many, and that count is kept on the finished examination
                        // entry.
                        int uncovered = m_entity.GetComponent<BehaviorPatient>().UncoverSymptomsFromLastExamination(m_state.m_currentProcedureScript.GetEntity());
                        examinationState.m_discoveredSymptoms = uncovered;
                        m_state.m_lastProcedureID = m_state.m_procedureQueue.m_activeExamination.Entry.DatabaseID.ToString();
                        // Because the examination was just added to the finished list,
                        // GetAllExaminationsForMedicalCondition still excludes it after the active
                        // slot is cleared.
                        m_state.m_procedureQueue.m_activeExamination = null; //clearing the last procedure done
                    }
                    else if (m_state.m_currentProcedureScript.GetEntity().m_stateData.m_treatment != null)
                    {
                        // Treatment branch. The treatment comes from the script's own state,
                        // stored there by StartTreatment or ReserveTreatment. Its database ID
                        // becomes the last procedure ID for every treatment type, including types
                        // that are not moved between lists below.
                        GameDBTreatment treatment = m_state.m_currentProcedureScript.GetEntity().m_stateData.m_treatment.Entry;
                        m_state.m_lastProcedureID = treatment.DatabaseID.ToString();
                        if (m_state.m_procedureQueue.m_activeTreatmentStates.Count > 0)
                        {
                            // Only PROCEDURE and SURGERY treatments move from active to finished
                            // here. Other types stay in whichever list they are in, for example
                            // receipts, which FinishIntravenousTreatments moves.
                            if (treatment.TreatmentType == TreatmentType.PROCEDURE || treatment.TreatmentType == TreatmentType.SURGERY)
                            {
                                // Linear search for this treatment's active state. If the same
                                // treatment is active more than once, the last match is the one
                                // moved.
                                TreatmentState treatmentState = null;
                                foreach (TreatmentState state in m_state.m_procedureQueue.m_activeTreatmentStates)
                                {
                                    if (state.m_treatment == treatment)
                                        treatmentState = state;
                                }
                                // HasTreatmentForSymptom reads the finished list, and so do the
                                // surgery complication scans in
                                // GetAllExaminationsForMedicalCondition and
                                // PlanPreemptiveExaminationsForMedicalCondition. Moving the state
                                // here is what makes a finished surgery visible to them.
                                m_state.m_procedureQueue.m_finishedTreatmentStates.Add(treatmentState);
                                m_state.m_procedureQueue.m_activeTreatmentStates.Remove(treatmentState);
                                // Patients with m_fromLevelImmortal set receive no complications.
                                // For every other patient, the treatment's complications are added
                                // to their medical condition.
                                if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_fromLevelImmortal)
                                    m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.AddSurgeryComplications(treatment);
                                if (treatment.TreatmentType == TreatmentType.SURGERY)
                                {
                                    // Caps the elapsed hospitalization time at the prescribed time
                                    // minus 4 in-game hours, converted to real seconds by DayTime.
                                    // Example: a prescribed time of 24 hours gives a cap worth 20
                                    // in-game hours, so an elapsed value above that is pulled back
                                    // to it and a smaller one is left alone.
                                    float minimumPostOpHospitalization = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(m_entity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime - 4);
                                    m_entity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = Mathf.Min(m_entity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime, minimumPostOpHospitalization);

                                    // SwitchToNextTreatment sets m_lastSurgeryUnnecessary when the
                                    // surgery suppressed no symptom. The penalty is charged once
                                    // here, and the flag is cleared so it does not carry over to
                                    // the next surgery.
                                    if (m_state.m_lastSurgeryUnnecessary)
                                    {
                                        // The amount shown in the notification and the amount
                                        // spent are written separately, so a change to the penalty
                                        // must touch both.
                                        NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_UNNECESSARY_SURGERY", "20 000", 0);
                                        Hospital.Instance.Spend(20000, ExpenseCategory.PENALTIES);
                                        m_state.m_lastSurgeryUnnecessary = false;
                                    }

                                }
                            }
                        }
                    }
                    // ResetOwnerOfEquipment runs before RemoveScript and reverses the
                    // SetOwnerOfEquipment call made when the script was started or unreserved.
                    m_state.m_currentProcedureScript.GetEntity().ResetOwnerOfEquipment();
                    ProcedureManager.GetInstance().RemoveScript(m_state.m_currentProcedureScript.GetEntity());
                    // An empty slot is what makes IsBusy return false and lets a new script be
                    // started.
                    m_state.m_currentProcedureScript = null;
                }
            }
            else if (m_state.m_currentProcedureScript != null && !m_state.m_currentProcedureScript.CheckEntity())
            {
                // Reached when the pointer is still set but CheckEntity fails. Only the pointer is
                // cleared on this path; neither RemoveScript nor the equipment reset is called.
                m_state.m_currentProcedureScript = null;
                m_entity.LogWarning("Cancelled deleted procedure script!");
            }
        }

        /// <summary>
        /// Builds a scene for a given doctor and optional room only to read its availability. The
        /// scene is discarded afterwards, so asking reserves nothing, and no nurse or lab
        /// specialist is placed in it.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(GameDBProcedure procedure, GLib.Entity patient, GLib.Entity doctor, AccessRights accessRights, Room room = null, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, doctor, null, null, accessRights, room, EquipmentListRules.ONLY_FREE);
            return scene.m_availability;
        }

        /// <summary>
        /// Same query with an explicit nurse and lab specialist. The scene is created and thrown
        /// away, so no staff or equipment is reserved by the call.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(GameDBProcedure procedure, GLib.Entity patient, GLib.Entity doctor, GLib.Entity nurse, GLib.Entity labSpecialist, AccessRights accessRights, Room room = null, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, doctor, nurse, labSpecialist, accessRights, room, equipmentListRules);
            return scene.m_availability;
        }

        /// <summary>
        /// Department-based query: the scene is built from the department instead of named staff,
        /// with StaffSelectionRules.IGNORE and no room.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(GameDBProcedure procedure, GLib.Entity patient, Department department, AccessRights accessRights, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, null, accessRights, equipmentListRules, StaffSelectionRules.IGNORE);
            return scene.m_availability;
        }

        /// <summary>
        /// Same as the overload above, but with a room fixed for the scene.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailabilty(GameDBProcedure procedure, GLib.Entity patient, Department department, Room room, AccessRights accessRights, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, room, accessRights, equipmentListRules, StaffSelectionRules.IGNORE);
            return scene.m_availability;
        }



        /// <summary>
        /// Same computation as the room-aware department overload of GetProcedureAvailabilty above.
        /// </summary>
        public ProcedureSceneAvailability GetProcedureAvailability(GameDBProcedure procedure, GLib.Entity patient, Department department, Room room, AccessRights accessRights, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, room, accessRights, equipmentListRules, StaffSelectionRules.IGNORE);
            return scene.m_availability;
        }


        /// <summary>
        /// Starts an examination right away with the given staff, with no availability check and no
        /// reservation step. The scene is attached before the script becomes current. The
        /// examination is stored in the queue, where Update uses it to pick the examination branch,
        /// and also on the script. Equipment ownership is taken before Activate. Any script already
        /// in the current slot is replaced with no busy check.
        /// </summary>
        public void StartExamination(GameDBExamination examination, GLib.Entity patient, GLib.Entity doctor, GLib.Entity nurse = null, GLib.Entity labSpecialist = null, AccessRights accessRights = AccessRights.PATIENT_PROCEDURE, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(examination.Procedure);
            // Every script created by this component is initialized with this same argument before
            // anything else is set on it.
            procedureScript.Init(96u);
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(examination.Procedure, patient, doctor, nurse, labSpecialist, accessRights, null, equipmentListRules);
            procedureScript.m_stateData.m_procedureScene = scene;
            m_state.m_currentProcedureScript = procedureScript;

            m_state.m_procedureQueue.m_activeExamination = examination;
            procedureScript.m_stateData.m_examination = examination;

            procedureScript.SetOwnerOfEquipment();
            procedureScript.Activate();
        }

        /// <summary>
        /// Department variant: the caller passes no staff and no room, and the scene is built from
        /// the department with StaffSelectionRules.IGNORE. The rest follows the same order as the
        /// overload above.
        /// </summary>
        public void StartExamination(GameDBExamination examination, GLib.Entity patient, Department department, AccessRights accessRights = AccessRights.PATIENT_PROCEDURE, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(examination.Procedure);
            procedureScript.Init(96u);
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(examination.Procedure, patient, department, null, accessRights, equipmentListRules, StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = scene;
            m_state.m_currentProcedureScript = procedureScript;

            m_state.m_procedureQueue.m_activeExamination = examination;
            procedureScript.m_stateData.m_examination = examination;

            procedureScript.SetOwnerOfEquipment();
            procedureScript.Activate();
        }

        /// <summary>
        /// Starts a treatment with a fixed doctor and room. The treatment is stored only on the
        /// script, not in the queue, and Update reads it from the script when the script goes idle.
        /// No nurse or lab specialist is placed in the scene.
        /// </summary>
        public void StartTreatment(GameDBTreatment treatment, GLib.Entity patient, GLib.Entity doctor, Department department, Room room, AccessRights accessRights = AccessRights.PATIENT_PROCEDURE, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(treatment.Procedure);
            procedureScript.Init(96u);
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(treatment.Procedure, patient, doctor, null, null, accessRights, room, equipmentListRules);
            procedureScript.m_stateData.m_procedureScene = scene;
            procedureScript.m_stateData.m_treatment = treatment;
            m_state.m_currentProcedureScript = procedureScript;

            procedureScript.SetOwnerOfEquipment();
            procedureScript.Activate();
        }

        /// <summary>
        /// Department-based treatment start. Unlike the doctor variant, it also calls
        /// SetPatientToStaff before Activate, the same step UnreserveScene performs when it turns a
        /// reservation into a running script.
        /// </summary>
        public void StartTreatment(GameDBTreatment treatment, GLib.Entity patient, Department department, Room room, AccessRights accessRights = AccessRights.PATIENT_PROCEDURE, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(treatment.Procedure);
            procedureScript.Init(96u);
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(treatment.Procedure, patient, department, room, accessRights, EquipmentListRules.ONLY_FREE, StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = scene;
            procedureScript.m_stateData.m_treatment = treatment;
            m_state.m_currentProcedureScript = procedureScript;

            procedureScript.SetOwnerOfEquipment();
            procedureScript.SetPatientToStaff();
            procedureScript.Activate();
        }

        /// <summary>
        /// Reserves a procedure to start later. Only when the scene, built with free equipment, is
        /// exactly AVAILABLE does it create a script and put it in the reserved slot, replacing any
        /// earlier one. It then marks every doctor, nurse, lab specialist and other employee of the
        /// scene as reserved and hands scene equipment to the script. Returns true in that case;
        /// otherwise nothing changes and it returns false. The script is not activated, so a
        /// StartReserved method or CancelReservation must follow to clear the reservations.
        /// </summary>
        public bool ReserveProcedure(GameDBProcedure procedure, GLib.Entity patient, Department department, Room room, AccessRights accessRights, bool assignProcedureData = true)
        {
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, room, accessRights, EquipmentListRules.ONLY_FREE, StaffSelectionRules.IGNORE);
            if (scene.m_availability == ProcedureSceneAvailability.AVAILABLE)
            {
                ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(procedure);
                procedureScript.Init(96u);
                procedureScript.m_stateData.m_procedureScene = scene;
                // ReserveExamination and ReserveTreatment pass false here and store their own
                // examination or treatment on the script afterwards.
                if (assignProcedureData)
                {
                    procedureScript.m_stateData.m_procedure = procedure;
                }

                m_state.m_reservedProcedureScript = procedureScript;

                foreach (GLib.EntityIDPointer<GLib.Entity> doctorID in scene.m_doctors)
                {
                    doctorID.GetEntity().GetComponent<Behavior>().SetReserved(true);
                }

                foreach (GLib.EntityIDPointer<GLib.Entity> nurseID in scene.m_nurses)
                {
                    nurseID.GetEntity().GetComponent<Behavior>().SetReserved(true);
                }

                if (scene.m_labSpecialist != null)
                {
                    scene.m_labSpecialist.GetEntity().GetComponent<Behavior>().SetReserved(true);
                }

                foreach (GLib.EntityIDPointer<GLib.Entity> staffID in scene.m_indistinctEmployees)
                {
                    staffID.GetEntity().GetComponent<Behavior>().SetReserved(true);
                }

                foreach (GLib.EntityIDPointer<TileObject> tileObjectID in scene.m_equipment)
                {
                    // Null pointers are skipped, and equipment the patient owns keeps its owner.
                    // All other scene equipment now points to the reserved script.
                    if (tileObjectID != null && tileObjectID.GetEntity().Owner != patient)
                        tileObjectID.GetEntity().Owner = procedureScript;
                }

                return true;
            }
            else
            {
                // A failed reservation is logged only in the editor with the procedure debug
                // setting on, using the scene's own description of why it is unavailable.
                if (UnityEngine.Application.isEditor && SettingsManager.Instance.m_debugSettings.m_debugProcedures.m_value)
                {
                    m_entity.LogWarning("Waiting for procedure because " + scene.DEBUG_GetAvalabilityDescription());
                }
            }

            return false;
        }

        /// <summary>
        /// Reserves the examination's procedure and then tags the reserved script with the
        /// examination. A false result means nothing was reserved and no script was tagged.
        /// </summary>
        public bool ReserveExamination(GameDBExamination examination, GLib.Entity patient, Department department, Room room, AccessRights accessRights)
        {
            if (ReserveProcedure(examination.Procedure, patient, department, room, accessRights, false))
            {
                m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_examination = examination;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reserves the treatment's procedure and tags the reserved script with the treatment. That
        /// stored treatment is what Update's treatment branch reads once the started script goes
        /// idle.
        /// </summary>
        public bool ReserveTreatment(GameDBTreatment treatment, GLib.Entity patient, Department department, Room room, AccessRights accessRights)
        {
            if (ReserveProcedure(treatment.Procedure, patient, department, room, accessRights, false))
            {
                m_state.m_reservedProcedureScript.GetEntity().m_stateData.m_treatment = treatment;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the reservation into the running script. UnreserveScene, with its default
        /// switchToScript, lifts the staff reservations and then lets the script take the equipment
        /// and call SetPatientToStaff; after that the script becomes current and is activated. The
        /// reserved slot must be set, because it is dereferenced directly.
        /// </summary>
        public void StartReservedTreatment(GameDBTreatment treatment)
        {
            ProcedureScript procedureScript = m_state.m_reservedProcedureScript.GetEntity();
            UnreserveScene(procedureScript);

            m_state.m_currentProcedureScript = procedureScript;
            m_state.m_reservedProcedureScript = null;
            procedureScript.Activate();
        }

        /// <summary>
        /// Same switch as StartReservedTreatment. It also sets the queue's active examination, so
        /// Update books the result as an examination when the script goes idle.
        /// </summary>
        public void StartReservedExamination(GameDBExamination examination, GLib.Entity patient)
        {
            ProcedureScript procedureScript = m_state.m_reservedProcedureScript.GetEntity();
            UnreserveScene(procedureScript);

            m_state.m_currentProcedureScript = procedureScript;
            m_state.m_procedureQueue.m_activeExamination = examination;
            m_state.m_reservedProcedureScript = null;
            procedureScript.Activate();
        }

        /// <summary>
        /// Generic variant that puts nothing in the queue. When the script goes idle, Update books
        /// a treatment only if the script's own state carries one and otherwise only cleans up.
        /// </summary>
        public void StartReservedProcedure(GameDBProcedure procedure, GLib.Entity patient)
        {
            ProcedureScript procedureScript = m_state.m_reservedProcedureScript.GetEntity();
            UnreserveScene(procedureScript);

            m_state.m_currentProcedureScript = procedureScript;
            m_state.m_reservedProcedureScript = null;
            procedureScript.Activate();
        }

        /// <summary>
        /// Undoes a reservation without starting it. Staff reservations and equipment owners are
        /// cleared, and passing false keeps the script from reclaiming them. The script is then
        /// removed from the manager and the slot is emptied. The manager is asked to clear this
        /// patient's scripts on every call, even when nothing was reserved.
        /// </summary>
        public void CancelReservation()
        {
            if (m_state.m_reservedProcedureScript != null)
            {
                m_entity.GetComponent<ProcedureComponent>().UnreserveScene(m_state.m_reservedProcedureScript.GetEntity(), false);
                ProcedureManager.GetInstance().RemoveScript(m_state.m_reservedProcedureScript.GetEntity());
                m_state.m_reservedProcedureScript = null;
            }

            ProcedureManager.GetInstance().DEBUG_ClearScriptsForPatient(m_entity);
        }

        /// <summary>
        /// Clears the reserved flag on every staff member in the script's scene and resets the
        /// owner of scene equipment not owned by this entity. With switchToScript true, the script
        /// then takes the equipment as a running procedure and SetPatientToStaff is called. The
        /// order matters: resetting owners after SetOwnerOfEquipment would undo the claim.
        /// </summary>
        public void UnreserveScene(ProcedureScript reservedScript, bool switchToScript = true)
        {
            ProcedureScene scene = reservedScript.m_stateData.m_procedureScene;

            foreach (GLib.EntityIDPointer<GLib.Entity> doctorID in scene.m_doctors)
            {
                doctorID.GetEntity().GetComponent<Behavior>().SetReserved(false);
            }

            foreach (GLib.EntityIDPointer<GLib.Entity> nurseID in scene.m_nurses)
            {
                nurseID.GetEntity().GetComponent<Behavior>().SetReserved(false);
            }

            foreach (GLib.EntityIDPointer<GLib.Entity> staffID in scene.m_indistinctEmployees)
            {
                staffID.GetEntity().GetComponent<Behavior>().SetReserved(false);
            }

            if (scene.m_labSpecialist != null)
            {
                scene.m_labSpecialist.GetEntity().GetComponent<Behavior>().SetReserved(false);
            }

            foreach (GLib.EntityIDPointer<TileObject> tileObjectID in scene.m_equipment)
            {
                // Equipment owned by this patient entity is left alone, matching ReserveProcedure,
                // which did not reassign equipment the patient owned.
                if (tileObjectID != null && tileObjectID.GetEntity().Owner != m_entity)
                    tileObjectID.GetEntity().Owner = null;
            }

            if (switchToScript)
            {
                reservedScript.SetOwnerOfEquipment();
                reservedScript.SetPatientToStaff();
            }
        }

        /// <summary>
        /// Starts a bare procedure with no examination or treatment attached, using department
        /// staff and no room. Update only cleans it up when it goes idle, unless the queue still
        /// holds an active examination.
        /// </summary>
        public void StartProcedure(GameDBProcedure procedure, GLib.Entity patient, Department department, AccessRights accessRights, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(procedure);
            procedureScript.Init(96u);
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, null, accessRights, equipmentListRules, StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = scene;
            m_state.m_currentProcedureScript = procedureScript;

            procedureScript.SetOwnerOfEquipment();
            procedureScript.Activate();
        }

        /// <summary>
        /// Same as the overload above, with a fixed room.
        /// </summary>
        public void StartProcedure(GameDBProcedure procedure, GLib.Entity patient, Department department, Room room, AccessRights accessRights, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(procedure);
            procedureScript.Init(96u);
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, department, room, accessRights, equipmentListRules, StaffSelectionRules.IGNORE);
            procedureScript.m_stateData.m_procedureScene = scene;
            m_state.m_currentProcedureScript = procedureScript;

            procedureScript.SetOwnerOfEquipment();
            procedureScript.Activate();
        }

        /// <summary>
        /// Same again with an explicitly chosen doctor, nurse and lab specialist and no room.
        /// </summary>
        public void StartProcedure(GameDBProcedure procedure, GLib.Entity patient, GLib.Entity doctor, GLib.Entity nurse, GLib.Entity labSpecialist, AccessRights accessRights, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
        {
            ProcedureScript procedureScript = LopitalEntityFactory.InstantiateProcedureScript(procedure);
            procedureScript.Init(96u);
            ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(procedure, patient, doctor, nurse, labSpecialist, accessRights, null, equipmentListRules);
            procedureScript.m_stateData.m_procedureScene = scene;
            m_state.m_currentProcedureScript = procedureScript;

            procedureScript.SetOwnerOfEquipment();
            procedureScript.Activate();
        }

        /// <summary>
        /// True only when the current slot is set and resolves to a live script. A dangling pointer
        /// reads as not busy here and is cleared on the next Update.
        /// </summary>
        public bool IsBusy()
        {
            if (m_state.m_currentProcedureScript == null || m_state.m_currentProcedureScript.GetEntity() == null)
            {
                return false;
            }

            return true;            
        }

        /// <summary>
        /// Lists the examinations that could narrow the possible diagnoses and are not yet
        /// finished, planned or active. The sources are each possible diagnosis's examinations, the
        /// interview for undiagnosed patients, and examinations for symptoms that finished
        /// surgeries can cause. When diagnosed is true, interview and observation types are
        /// dropped. The diagnosis and interview entries are sorted by procedure priority, highest
        /// first, while the surgery complication examinations are appended after the sort in scan
        /// order.
        /// </summary>
        public List<GameDBExamination> GetAllExaminationsForMedicalCondition(MedicalCondition medicalCondition, bool diagnosed)
        {
            List<GameDBExamination> availableExaminations = new List<GameDBExamination>();

            // The interview is fetched by database ID and considered separately, so it is offered
            // even when no diagnosis lists it.
            GameDBExamination interview = Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW");

            foreach (PossibleDiagnosis diagnosis in medicalCondition.m_possibleDiagnoses)
            {
                GameDBMedicalCondition medicalConditionEntry = diagnosis.m_diagnosis.Entry;
                // A diagnosis with no examination list contributes nothing.
                if (medicalConditionEntry.Examinations == null)
                {
                    continue;
                }

                foreach (DatabaseEntryRef<GameDBExamination> examinationEntry in medicalConditionEntry.Examinations)
                {
                    GameDBExamination examination = (GameDBExamination)examinationEntry;
                    // These checks keep each examination in the result at most once and skip any
                    // the queue has finished, planned or is running.
                    if (!m_state.m_procedureQueue.HasFinishedExamination(examination) && 
                        !m_state.m_procedureQueue.m_plannedExaminations.Contains(examination) && 
                        m_state.m_procedureQueue.m_activeExamination != examination && 
                        !availableExaminations.Contains(examination))
                    {
                        // Example: with diagnosed true, an INTERVIEW or OBSERVATION examination
                        // fails both sides of the OR and is skipped. With diagnosed false, every
                        // examination that passed the checks above is added.
                        if ((examination.ExaminationType != ExaminationType.INTERVIEW && examination.ExaminationType != ExaminationType.OBSERVATION) || !diagnosed)
                            availableExaminations.Add(examination);
                    }
                }
            }

            if (!diagnosed && !m_state.m_procedureQueue.HasFinishedExamination(interview) && !m_state.m_procedureQueue.m_plannedExaminations.Contains(interview) && m_state.m_procedureQueue.m_activeExamination != interview && !availableExaminations.Contains(interview))
            {
                availableExaminations.Add(interview);
            }

            // The comparator returns -1 when the first priority is higher, which gives a
            // descending order. List.Sort is not stable, so examinations with equal priority may
            // come out in any order.
            availableExaminations.Sort((examination1, examination2) => { return examination1.Procedure.Priority > examination2.Procedure.Priority ? -1 : examination1.Procedure.Priority == examination2.Procedure.Priority ? 0 : 1; });

            // Complication symptoms of finished surgeries add their own examinations, with the
            // same filters and the same interview and observation rule, so those symptoms can be
            // examined after the operation.
            foreach (TreatmentState treatmentState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                if (treatmentState.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY && treatmentState.m_treatment.Entry.Procedure.Complications != null)
                {
                    foreach (GameDBProcedureComplication complication in treatmentState.m_treatment.Entry.Procedure.Complications)
                    {
                        GameDBSymptom surgerySymptom = complication.SymptomRef.Entry;
                        foreach (DatabaseEntryRef<GameDBExamination> examinationEntry in surgerySymptom.Examinations)
                        {
                            if (!m_state.m_procedureQueue.HasFinishedExamination(examinationEntry.Entry) &&
                                !m_state.m_procedureQueue.m_plannedExaminations.Contains(examinationEntry.Entry) &&
                                m_state.m_procedureQueue.m_activeExamination != examinationEntry.Entry &&
                                !availableExaminations.Contains(examinationEntry.Entry))
                            {
                                if ((examinationEntry.Entry.ExaminationType != ExaminationType.INTERVIEW && examinationEntry.Entry.ExaminationType != ExaminationType.OBSERVATION) || !diagnosed)
                                    availableExaminations.Add(examinationEntry.Entry);
                            }
                        }
                    }
                }
            }

            return availableExaminations;
        }

        /// <summary>
        /// Refreshes the availability map for the examinations
        /// GetAllExaminationsForMedicalCondition returns and returns that map. To limit work, it
        /// recomputes everything only when the number of examinations changed. Otherwise it
        /// refreshes a sliding window of EXAMINATION_UPDATE_STEPS entries per call, so entries
        /// outside the window keep values from earlier calls. Each examination gets exactly one Put
        /// per recomputation, with a reason such as PATIENT_CAN_NOT_TALK, STAFF_UNAVAILABLE,
        /// NOT_AVAILABLE_DEPARTMENT, STAFF_UNAVAILABLE_LAB, DOCTOR_CAN_NOT_PRESCRIBE or the scene's
        /// own availability.
        /// </summary>
        public FakeMap<GameDBExamination, ProcedureSceneAvailability> UpdateAllExaminationsForMedicalCondition(MedicalCondition medicalCondition, int forceCount = -1)
        {
            m_examinationAvailabilityDirty = true;
            // The diagnosed flag comes from the patient's own medical condition, while the
            // examinations come from the medicalCondition argument.
            List<GameDBExamination> availableExaminations = GetAllExaminationsForMedicalCondition(medicalCondition, m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null );

            bool examinationsChanged = false;

            // A different count means the list changed, so the map is cleared, the window index is
            // reset and every entry is recomputed on this call.
            if(availableExaminations.Count != m_examinationAvailability.Count)
            {
                m_lastUpdatedIndex = 0;
                m_examinationAvailability.Clear();
                examinationsChanged = true;
            }
            else
            {
                // Example with 12 examinations after a full rebuild: the next calls refresh
                // indices 5-9, then 10-11, then the index reaches 15, which exceeds 12, so it
                // wraps to 0 and indices 0-4 are refreshed.
                m_lastUpdatedIndex += EXAMINATION_UPDATE_STEPS;
                if (m_lastUpdatedIndex > m_examinationAvailability.Count)
                    m_lastUpdatedIndex = 0;
            }

            int i = -1;
            foreach (GameDBExamination examination in availableExaminations)
            {
                ++i;

                // Entries outside the window are skipped unless the whole map is being rebuilt or
                // their index is at most forceCount. The default of -1 forces nothing, while a
                // forceCount of 2 always refreshes indices 0, 1 and 2.
                if (!examinationsChanged && i > forceCount && (i < m_lastUpdatedIndex || i >= m_lastUpdatedIndex + EXAMINATION_UPDATE_STEPS))
                    continue;

                // An interview is marked PATIENT_CAN_NOT_TALK when a symptom prevents talking or
                // the highest hospitalization level is TRAUMA or ICU. That level also counts
                // planned and active treatments, not just the current stay.
                if (examination.ExaminationType == ExaminationType.INTERVIEW)
                {
                    HospitalizationLevel hospitalizationLevel = GetHighestHospitalizationLevel();

                    if (medicalCondition.HasCanNotTalkSymptom() || hospitalizationLevel == HospitalizationLevel.TRAUMA || hospitalizationLevel == HospitalizationLevel.ICU)
                    {
                        m_examinationAvailability.Put(examination, ProcedureSceneAvailability.PATIENT_CAN_NOT_TALK);
                        continue;
                    }
                }

                // With no doctor assigned, the examination counts as prescribable. A doctor
                // pointer to a deleted entity is logged, cleared from the patient and also treated
                // as prescribable.
                bool doctorCanPrescribe = true;
                if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                {
                    if (!m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.CheckEntity())
                    {
                        m_entity.LogError("Patient had deleted doctor!");
                        m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor = null;
                    }
                    else
                    {
                        // RequiredSkillsToPrescribe takes precedence, and
                        // RequiredDoctorQualifications decides only when it is null.
                        if (examination.Procedure.RequiredSkillsToPrescribe == null)
                        {
                            doctorCanPrescribe = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(examination.Procedure.RequiredDoctorQualifications);
                        }
                        else
                        {
                            doctorCanPrescribe = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(examination.Procedure.RequiredSkillsToPrescribe);
                        }
                    }
                }

                // A procedure tied to a detached department type is checked in the department of
                // that type found on the map, and all others use the patient's department. When no
                // detached department exists, the result is STAFF_UNAVAILABLE.
                Department department = examination.Procedure.DetachedDepartmentRef == null ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity() : MapScriptInterface.Instance.GetDepartmentOfType(examination.Procedure.DetachedDepartmentRef.Entry);
                if (department == null)
                {
                    m_examinationAvailability.Put(examination, ProcedureSceneAvailability.STAFF_UNAVAILABLE);
                }
                else if (!department.GetDepartmentType().CanHaveAnyRoom(examination.Procedure.RequiredRoomTypes) || examination.LabTestingExaminationRef != null && !department.GetDepartmentType().CanHaveAnyRoom(examination.LabTestingExaminationRef.Entry.Procedure.RequiredRoomTypes))
                {
                    // The department type must allow a room for the procedure and, when a lab
                    // testing examination is attached, for that lab procedure too. Either one
                    // failing gives NOT_AVAILABLE_DEPARTMENT.
                    m_examinationAvailability.Put(examination, ProcedureSceneAvailability.NOT_AVAILABLE_DEPARTMENT);
                }
                else if (doctorCanPrescribe)
                {
                    // A procedure with a stat lab qualification and listed room types needs a lab
                    // specialist assigned to one of those room types, and the role searched
                    // depends on whether the patient is hospitalized. One match is enough. If
                    // there is none, the examination is marked STAFF_UNAVAILABLE_LAB without
                    // building a scene.
                    if (examination.Procedure.RequiredStatLabQualificationRef != null && examination.Procedure.RequiredRoomTypes != null && examination.Procedure.RequiredRoomTypes.Length > 0)
                    {
                        bool anyAssignedToAccesibleLabs = false;
                        GameDBEmployeeRole roleRequired = (m_entity.GetComponent<HospitalizationComponent>().IsHospitalized()) ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB_FOR_HOSPITALIZED") : Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");
                        foreach (DatabaseEntryRef<GameDBRoomType> roomTypeEntry in examination.Procedure.RequiredRoomTypes)
                        {
                            GameDBRoomType roomType = roomTypeEntry.Entry;
                            GLib.Entity labSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomType(m_entity, department, roomType, examination.Procedure.RequiredStatLabQualificationRef.Entry, roleRequired, false, Shift.ANY);
                            if (labSpecialist != null)
                            {
                                anyAssignedToAccesibleLabs = true;
                                break;
                            }
                        }

                        if (!anyAssignedToAccesibleLabs)
                        {
                            m_examinationAvailability.Put(examination, ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB);
                            continue;
                        }
                    }

                    // The scene is built with EquipmentListRules.ANY, unlike the reserve and start
                    // paths, which default to ONLY_FREE.
                    ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(examination.Procedure, m_entity, department, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);

                    if (ProcedureScene.IsProcedureAvailable(scene.m_availability))
                    {
                        // When the main procedure is possible, an attached lab testing examination
                        // decides the final status. If the lab procedure lists room types, its own
                        // scene's availability replaces the main one.
                        if (examination.LabTestingExaminationRef != null)
                        {
                            if (examination.LabTestingExaminationRef.Entry.Procedure.RequiredRoomTypes != null && examination.LabTestingExaminationRef.Entry.Procedure.RequiredRoomTypes.Length > 0)
                            {
                                ProcedureScene sceneLab = ProcedureSceneFactory.CreateProcedureScene(examination.LabTestingExaminationRef.Entry.Procedure, m_entity, department, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                m_examinationAvailability.Put(examination, sceneLab.m_availability);
                            }
                            else
                            {
                                // Without room types, the stat lab room type is assumed and a
                                // specialist is searched in the patient's department rather than a
                                // detached one, giving AVAILABLE or STAFF_UNAVAILABLE_LAB. The
                                // warning is logged every time such an entry is evaluated.
                                GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_STAT_LAB");
                                GameDBEmployeeRole roleRequired = (m_entity.GetComponent<HospitalizationComponent>().IsHospitalized()) ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB_FOR_HOSPITALIZED") : Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");
                                GLib.Entity statSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomType(m_entity, m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(), roomType, examination.LabTestingExaminationRef.Entry.Procedure.RequiredStatLabQualificationRef.Entry, roleRequired, false, Shift.ANY);
                                m_examinationAvailability.Put(examination, statSpecialist != null ? ProcedureSceneAvailability.AVAILABLE : ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB);
                                
                                Debug.LogWarning("Stat lab testing " + examination.LabTestingExaminationRef.Entry.DatabaseID + "doesn't have room type specified, using ROOM_TYPE_STAT_LAB");
                            }
                        }
                        else
                        {
                            m_examinationAvailability.Put(examination, scene.m_availability);
                        }
                    }
                    else
                    {
                        // An unavailable scene keeps whatever reason the scene reported.
                        m_examinationAvailability.Put(examination, scene.m_availability);
                    }
                }
                else
                {
                    m_examinationAvailability.Put(examination, ProcedureSceneAvailability.DOCTOR_CAN_NOT_PRESCRIBE);
                }
            }

            // Returns the shared map itself, whose contents change on the next call.
            return m_examinationAvailability;
        }

        /// <summary>
        /// Refreshes the availability map, or only one window of it when the list size is
        /// unchanged. It then returns the first examination in the map's key order whose status is
        /// AVAILABLE, STAFF_BUSY or EQUIPMENT_BUSY, so busy staff or equipment still leave an
        /// examination selectable. Returns null when nothing qualifies.
        /// </summary>
        public GameDBExamination SelectExaminationForMedicalCondition(MedicalCondition medicalCondition, Department department, Room room, bool byPriority = false)
        {
            UpdateAllExaminationsForMedicalCondition(medicalCondition);
            // No possible diagnoses means nothing is left to examine. Uncovered symptoms in that
            // state match no diagnosis, and that mismatch is logged as a warning.
            if (medicalCondition.m_possibleDiagnoses.Count == 0)
            {
                if (medicalCondition.GetNumberOfUncoveredSymptoms() > 0)
                {
                    m_entity.LogWarning("Invalid symptoms, they don't match any diagnosis!");
                }
                return null;
            }

            foreach (GameDBExamination examination in m_examinationAvailability.m_keys)
            {

                if (m_examinationAvailability[examination] == ProcedureSceneAvailability.AVAILABLE || m_examinationAvailability[examination] == ProcedureSceneAvailability.STAFF_BUSY || m_examinationAvailability[examination] == ProcedureSceneAvailability.EQUIPMENT_BUSY)
                {
                    return examination;
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the planned examinations and removes any whose department is missing, whose
        /// department type has no room for the procedure or its lab test, or whose prescribing
        /// doctor lacks the skills. The index advances only when an entry is kept, because RemoveAt
        /// shifts the next entry into the current slot. With no doctor assigned, skills are not
        /// checked.
        /// </summary>
        public void CancelImpossibleExaminations()
        {
            int i = 0;
            while (i < m_state.m_procedureQueue.m_plannedExaminations.Count)
            {
                GameDBPointer<GameDBExamination> examination = m_state.m_procedureQueue.m_plannedExaminations[i];

                Department department = examination.Entry.Procedure.DetachedDepartmentRef == null ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity() : MapScriptInterface.Instance.GetDepartmentOfType(examination.Entry.Procedure.DetachedDepartmentRef.Entry);

                if (department == null || !department.GetDepartmentType().CanHaveAnyRoom(examination.Entry.Procedure.RequiredRoomTypes))
                {
                    m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(i);
                }
                else if (examination.Entry.LabTestingExaminationRef != null && !department.GetDepartmentType().CanHaveAnyRoom(examination.Entry.LabTestingExaminationRef.Entry.Procedure.RequiredRoomTypes))
                {
                    m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(i);
                }
                else if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                {
                    bool doctorCanPrescribe = false;
                    if(examination.Entry.Procedure.RequiredSkillsToPrescribe == null)
                    {
                        doctorCanPrescribe = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(examination.Entry.Procedure.RequiredDoctorQualifications);
                    }
                    else
                    {
                        doctorCanPrescribe = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(examination.Entry.Procedure.RequiredSkillsToPrescribe);
                    }
                    
                    if(!doctorCanPrescribe)
                    {
                        m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(i);
                    }
                    else
                    {
                        ++i;
                    }
                }
                else
                {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Appends the examination unless it has already finished. Only the finished list is
        /// consulted here, not the planned list or the active examination.
        /// </summary>
        public void PlanExamination(GameDBExamination examination)
        {
            if (!m_state.m_procedureQueue.HasFinishedExamination(examination))
                m_state.m_procedureQueue.m_plannedExaminations.Add(examination);
        }

        /// <summary>
        /// Plans examinations that can reveal hidden symptoms of the diagnosed condition before
        /// they show. An examination is planned when it or its lab test reveals a qualifying hidden
        /// symptom, the patient's doctor can prescribe it, and its scene, and any lab scene, is
        /// AVAILABLE or STAFF_BUSY. Examinations for complication symptoms of finished surgeries
        /// are added afterwards.
        /// </summary>
        public void PlanPreemptiveExaminationsForMedicalCondition(MedicalCondition medicalCondition, Department department, Room room, bool force = false)
        {
            // With nothing hidden, there is nothing left to uncover.
            if (medicalCondition.GetNumberOfHiddenSymptoms() == 0)
            {
                return;
            }

            GameDBMedicalCondition diagnosed = medicalCondition.m_diagnosedMedicalCondition.Entry;
            if (diagnosed == null)
            {
                return;
            }

            // The department's certainty threshold widens the set of symptoms that qualify below.
            int certainity = m_entity.GetComponent<BehaviorPatient>().GetDepartment().m_departmentPersistentData.m_thresholdOfCertainty;

            foreach (DatabaseEntryRef<GameDBExamination> examinationEntry in diagnosed.Examinations)
            {
                // force plans examinations again even when they have already finished. An
                // examination that is already planned is always skipped.
                if (!m_state.m_procedureQueue.HasFinishedExamination(examinationEntry.Entry) || force)
                {
                    if (!m_state.m_procedureQueue.m_plannedExaminations.Contains(examinationEntry.Entry))
                    {
                        foreach (GameDBSymptomRules symptomRules in diagnosed.Symptoms)
                        {
                            GameDBSymptom symptom = symptomRules.GameDBSymptomRef.Entry;
                            // A symptom qualifies when its hazard is at least Medium or its
                            // discomfort is High, or, by certainty, when the threshold is above
                            // 66, or above 33 with discomfort at least Medium. Example: at
                            // certainty 50, a Low-hazard symptom with Medium discomfort qualifies.
                            // At certainty 70, every symptom of the diagnosis qualifies.
                            if (symptom.Hazard >= SymptomHazard.Medium || symptom.DiscomfortLevel == SymptomHazard.High || certainity > 66 || (certainity > 33 && symptom.DiscomfortLevel >= SymptomHazard.Medium))
                            {
                                // A symptom that is already visible needs no further examination.
                                if (medicalCondition.HasVisibleSymptom(symptom))
                                {
                                    continue;
                                }

                                foreach (DatabaseEntryRef<GameDBExamination> symptomExamination in symptom.Examinations)
                                {
                                    // The examination qualifies when it, or the lab testing
                                    // examination attached to it, is one of the examinations that
                                    // can reveal this symptom.
                                    if (examinationEntry.Entry == symptomExamination.Entry || (examinationEntry.Entry.LabTestingExaminationRef != null && examinationEntry.Entry.LabTestingExaminationRef.Entry == symptomExamination.Entry))
                                    {
                                        if (!m_state.m_procedureQueue.m_plannedExaminations.Contains(examinationEntry.Entry))
                                        {
                                            HospitalizationLevel hospitalizationLevel = GetHighestHospitalizationLevel();
                                            // An interview is skipped for a patient who cannot
                                            // talk or whose highest hospitalization level, current
                                            // or planned, is TRAUMA or ICU.
                                            if ((medicalCondition.HasCanNotTalkSymptom() || hospitalizationLevel == HospitalizationLevel.TRAUMA || hospitalizationLevel == HospitalizationLevel.ICU) && examinationEntry.Entry.ExaminationType == ExaminationType.INTERVIEW)
                                            {
                                                continue;
                                            }

                                            bool alreadyPlanned = false;

                                            foreach (GameDBPointer<GameDBExamination> plannedExamination in m_state.m_procedureQueue.m_plannedExaminations)
                                            {
                                                if (plannedExamination.Entry == examinationEntry.Entry)
                                                {
                                                    alreadyPlanned = true;
                                                    break;
                                                }
                                            }

                                            if (alreadyPlanned)
                                            {
                                                continue;
                                            }

                                            // doctorCanUse starts false, so a patient with no
                                            // doctor gets nothing planned here.
                                            // UpdateAllExaminationsForMedicalCondition treats the
                                            // same case as prescribable.
                                            bool doctorCanUse = false;
                                            if (m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor != null)
                                            {
                                                if (examinationEntry.Entry.Procedure.RequiredSkillsToPrescribe == null)
                                                {
                                                    doctorCanUse = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(examinationEntry.Entry.Procedure.RequiredDoctorQualifications);
                                                }
                                                else
                                                {
                                                    doctorCanUse = m_entity.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(examinationEntry.Entry.Procedure.RequiredSkillsToPrescribe);
                                                }
                                            }

                                            if (!doctorCanUse)
                                            {
                                                continue;
                                            }

                                            // The caller's department is used unless the procedure
                                            // belongs to a detached department type. That
                                            // department is looked up on the map and, if missing,
                                            // the examination is not planned.
                                            Department departmentToUse = department;

                                            if (examinationEntry.Entry.Procedure.DetachedDepartmentRef != null)
                                            {
                                                departmentToUse = MapScriptInterface.Instance.GetDepartmentOfType(examinationEntry.Entry.Procedure.DetachedDepartmentRef.Entry);
                                            }

                                            if (departmentToUse != null)
                                            {
                                                // EquipmentListRules.IGNORE is used for this check.
                                                // AVAILABLE and STAFF_BUSY both count, because the
                                                // examination is only being planned, not started.
                                                ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(examinationEntry.Entry.Procedure, m_entity, departmentToUse, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.IGNORE, StaffSelectionRules.IGNORE);
                                                if (scene.m_availability == ProcedureSceneAvailability.AVAILABLE || scene.m_availability == ProcedureSceneAvailability.STAFF_BUSY)
                                                {
                                                    // An attached lab test must pass the same check in
                                                    // the same department before the examination is
                                                    // planned.
                                                    if (examinationEntry.Entry.LabTestingExaminationRef != null)
                                                    {
                                                        ProcedureScene sceneLab = ProcedureSceneFactory.CreateProcedureScene(examinationEntry.Entry.LabTestingExaminationRef.Entry.Procedure, m_entity, departmentToUse, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.IGNORE, StaffSelectionRules.IGNORE);
                                                        if (sceneLab.m_availability == ProcedureSceneAvailability.AVAILABLE || sceneLab.m_availability == ProcedureSceneAvailability.STAFF_BUSY)
                                                        {
                                                            m_state.m_procedureQueue.m_plannedExaminations.Add(examinationEntry.Entry);
                                                        }
                                                    }
                                                    else
                                                        m_state.m_procedureQueue.m_plannedExaminations.Add(examinationEntry.Entry);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Complication examinations from finished surgeries are planned using the caller's
            // department and room and EquipmentListRules.ANY. The finished, doctor and interview
            // checks used above are not applied to them.
            foreach (TreatmentState treatmentState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                if (treatmentState.m_treatment.Entry.TreatmentType == TreatmentType.SURGERY && treatmentState.m_treatment.Entry.Procedure.Complications != null)
                {
                    foreach (GameDBProcedureComplication complication in treatmentState.m_treatment.Entry.Procedure.Complications)
                    {
                        GameDBSymptom surgerySymptom = complication.SymptomRef.Entry;
                        foreach (DatabaseEntryRef<GameDBExamination> symptomExamination in surgerySymptom.Examinations)
                        {
                            if (!m_state.m_procedureQueue.m_plannedExaminations.Contains(symptomExamination.Entry))
                            {
                                ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(symptomExamination.Entry.Procedure, m_entity, department, room, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                if (scene.m_availability == ProcedureSceneAvailability.AVAILABLE || scene.m_availability == ProcedureSceneAvailability.STAFF_BUSY)
                                {
                                    if (symptomExamination.Entry.LabTestingExaminationRef != null)
                                    {
                                        ProcedureScene sceneLab = ProcedureSceneFactory.CreateProcedureScene(symptomExamination.Entry.LabTestingExaminationRef.Entry.Procedure, m_entity, department, room, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                        if (sceneLab.m_availability == ProcedureSceneAvailability.AVAILABLE || sceneLab.m_availability == ProcedureSceneAvailability.STAFF_BUSY)
                                        {
                                            m_state.m_procedureQueue.m_plannedExaminations.Add(symptomExamination.Entry);
                                        }
                                    }
                                    else
                                        m_state.m_procedureQueue.m_plannedExaminations.Add(symptomExamination.Entry);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds m_treatmentAvailability for the patient and returns it. First it gathers
        /// candidate treatments: those of the diagnosis, optionally those of every visible symptom,
        /// hospitalizations linked from other treatments, and the standard hospitalizations chosen
        /// by hazard. Then it judges every hospitalization candidate, and after that every other
        /// candidate, because a treatment that needs a hospitalization reads that hospitalization's
        /// result from the map. A candidate can still end up with no entry when no department can
        /// be found to judge it.
        /// </summary>
        public FakeMap<GameDBTreatment, ProcedureSceneAvailability> GetAllTreatmentsForMedicalCondition(MedicalCondition medicalCondition, bool addAllSymptomTreatments)
        {
            // The map is cleared first so nothing from an earlier call lingers. Callers holding
            // the returned map see the new contents.
            m_treatmentAvailability.Clear();
            
            List<GameDBTreatment> availableTreatments = new List<GameDBTreatment>();

            GameDBMedicalCondition diagnosed = null;

            if(medicalCondition.m_diagnosedMedicalCondition != null)
                diagnosed = medicalCondition.m_diagnosedMedicalCondition.Entry;
            
            // A diagnosis with no treatment list returns the empty map at once, skipping even the
            // hospitalization options added below.
            if (diagnosed != null && diagnosed.Treatments == null)
            {
                return m_treatmentAvailability;
            }

            BehaviorPatient behaviorPatient = m_entity.GetComponent<BehaviorPatient>();
            HospitalizationComponent hospitalizationComponent = m_entity.GetComponent<HospitalizationComponent>();


            // With a diagnosis, a diagnosis treatment is offered when a visible symptom of the
            // patient lists it, or when the diagnosis's main symptom lists it, whether or not that
            // symptom is hidden.
            if (diagnosed != null)
            {
                foreach (DatabaseEntryRef<GameDBTreatment> treatmentEntry in diagnosed.Treatments)
                {
                    foreach (Symptom symptom in medicalCondition.m_symptoms)
                    {
                        if (symptom.m_symptom.Entry.Treatments != null)
                        {
                            foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatmentEntry in symptom.m_symptom.Entry.Treatments)
                            {
                                if (!symptom.m_hidden)
                                {
                                    GameDBTreatment treatment = treatmentEntry.Entry;
                                    // Each candidate must not be planned, active, already
                                    // finished, the current hospitalization treatment, or already
                                    // gathered.
                                    if (treatment == symptomTreatmentEntry.Entry && !m_state.m_procedureQueue.m_plannedTreatments.Contains(treatment) && !m_state.m_procedureQueue.HasActiveTreatment(treatment) && hospitalizationComponent.GetHospitalizationTreatment() != treatment && !m_state.m_procedureQueue.HasFinishedTreatment(treatment) && !availableTreatments.Contains(treatment))
                                    {
                                        availableTreatments.Add(treatment);
                                    }
                                }
                            }
                        }
                    }

                    foreach (GameDBSymptomRules rule in medicalCondition.m_diagnosedMedicalCondition.Entry.Symptoms)
                    {
                        GameDBSymptom symptom = rule.GameDBSymptomRef.Entry;
                        if (symptom.IsMainSymptom && symptom.Treatments != null)
                        {
                            foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatmentEntry in symptom.Treatments)
                            {
                                GameDBTreatment treatment = treatmentEntry.Entry;
                                if (treatment == symptomTreatmentEntry.Entry && !m_state.m_procedureQueue.m_plannedTreatments.Contains(treatment) && !m_state.m_procedureQueue.HasActiveTreatment(treatment) && hospitalizationComponent.GetHospitalizationTreatment() != treatment && !m_state.m_procedureQueue.HasFinishedTreatment(treatment) && !availableTreatments.Contains(treatment))
                                {
                                    availableTreatments.Add(treatment);
                                }
                            }

                        }
                    }
                }

            }
            // With addAllSymptomTreatments, the treatments of every visible and spawned symptom
            // are offered whatever the diagnosis. PlanAllTreatments passes its onlyCritical flag
            // here.
            if (addAllSymptomTreatments)
            {
                foreach (Symptom symptom in medicalCondition.m_symptoms)
                {
                    if (symptom.m_symptom.Entry.Treatments != null)
                    {
                        foreach (DatabaseEntryRef<GameDBTreatment> symptomTreatmentEntry in symptom.m_symptom.Entry.Treatments)
                        {
                            if(!symptom.m_hidden && symptom.m_spawned)
                            {
                                GameDBTreatment treatment = symptomTreatmentEntry.Entry;
                                if (!m_state.m_procedureQueue.m_plannedTreatments.Contains(treatment) && !m_state.m_procedureQueue.HasActiveTreatment(treatment) && hospitalizationComponent.GetHospitalizationTreatment() != treatment && !m_state.m_procedureQueue.HasFinishedTreatment(treatment) && !availableTreatments.Contains(treatment))
                                {
                                    availableTreatments.Add(treatment);
                                }
                            }
                        }
                    }
                }
            }

            // Hospitalizations linked from planned, active and finished treatments are offered so
            // that the second pass can look up their availability for the treatments that require
            // them.
            foreach(GameDBPointer<GameDBTreatment> plannedTreatment in m_state.m_procedureQueue.m_plannedTreatments)
            {
                if (plannedTreatment.Entry.HospitalizationTreatmentRef != null && !availableTreatments.Contains(plannedTreatment.Entry.HospitalizationTreatmentRef.Entry) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(plannedTreatment.Entry.HospitalizationTreatmentRef.Entry) && !m_state.m_procedureQueue.HasActiveTreatment(plannedTreatment.Entry.HospitalizationTreatmentRef.Entry) && hospitalizationComponent.GetHospitalizationTreatment() != plannedTreatment.Entry.HospitalizationTreatmentRef.Entry)
                {
                    availableTreatments.Add(plannedTreatment.Entry.HospitalizationTreatmentRef.Entry);
                }
            }

            foreach (TreatmentState activeState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeState.m_treatment.Entry.HospitalizationTreatmentRef != null && !availableTreatments.Contains(activeState.m_treatment.Entry.HospitalizationTreatmentRef.Entry) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(activeState.m_treatment.Entry.HospitalizationTreatmentRef.Entry) && !m_state.m_procedureQueue.HasActiveTreatment(activeState.m_treatment.Entry.HospitalizationTreatmentRef.Entry))
                {
                    availableTreatments.Add(activeState.m_treatment.Entry.HospitalizationTreatmentRef.Entry);
                }
            }

            foreach (TreatmentState finishedState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                if (finishedState.m_treatment.Entry.HospitalizationTreatmentRef != null && !availableTreatments.Contains(finishedState.m_treatment.Entry.HospitalizationTreatmentRef.Entry) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(finishedState.m_treatment.Entry.HospitalizationTreatmentRef.Entry) && !m_state.m_procedureQueue.HasActiveTreatment(finishedState.m_treatment.Entry.HospitalizationTreatmentRef.Entry))
                {
                    availableTreatments.Add(finishedState.m_treatment.Entry.HospitalizationTreatmentRef.Entry);
                }
            }

            // The hospitalization linked from the first treatment of the diagnosis's main symptom
            // is offered as well. This reads index 0, so that symptom must list at least one
            // treatment.
            if (medicalCondition.m_diagnosedMedicalCondition != null && medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom().Treatments[0].Entry.HospitalizationTreatmentRef != null)
            {
                GameDBTreatment hospitalizationTreatment = medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom().Treatments[0].Entry.HospitalizationTreatmentRef.Entry;
                if(!availableTreatments.Contains(hospitalizationTreatment) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(hospitalizationTreatment) && !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationTreatment))
                {
                    availableTreatments.Add(hospitalizationTreatment);
                }
            }

            // The five standard hospitalization treatments are fetched by database ID and offered
            // according to hazard below.
            GameDBTreatment hospitalizationTrauma = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA");
            GameDBTreatment hospitalizationICU = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU");
            GameDBTreatment hospitalizationRegularHighPriority = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY");
            GameDBTreatment hospitalizationRegular = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL");
            GameDBTreatment hospitalizationObservation = Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_OBSERVATION");



            // ICU hospitalization needs a known High hazard or an existing hospitalization. High
            // priority and trauma hospitalization need a known hazard of at least Medium.
            if (medicalCondition.GetWorstKnownHazard(m_state.m_procedureQueue) == SymptomHazard.High || hospitalizationComponent.IsHospitalized())
            {
                if (!availableTreatments.Contains(hospitalizationICU) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(hospitalizationICU) && !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationICU))
                {
                    availableTreatments.Add(hospitalizationICU);
                }
            }

            if (medicalCondition.GetWorstKnownHazard(m_state.m_procedureQueue) >= SymptomHazard.Medium)
            {
                if (!availableTreatments.Contains(hospitalizationRegularHighPriority) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(hospitalizationRegularHighPriority) && !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationRegularHighPriority))
                {
                    availableTreatments.Add(hospitalizationRegularHighPriority);
                }

                if (!availableTreatments.Contains(hospitalizationTrauma) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(hospitalizationTrauma) && !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationTrauma))
                {
                    availableTreatments.Add(hospitalizationTrauma);
                }
            }

            // Regular hospitalization uses the worst possible hazard rather than the worst known
            // one. Observation is offered only while the patient's own condition is undiagnosed.
            if (medicalCondition.GetWorstPossibleHazard() >= SymptomHazard.Medium && !availableTreatments.Contains(hospitalizationRegular) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(hospitalizationRegular) && !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationRegular))
            {
                availableTreatments.Add(hospitalizationRegular);
            }

            if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null && !availableTreatments.Contains(hospitalizationObservation) && !m_state.m_procedureQueue.m_plannedTreatments.Contains(hospitalizationObservation) && !m_state.m_procedureQueue.HasActiveTreatment(hospitalizationObservation))
            {
                availableTreatments.Add(hospitalizationObservation);
            }

            // First pass over hospitalizations, so that their availability is already in the map
            // when the second pass judges treatments that depend on them.
            foreach (GameDBTreatment treatment in availableTreatments)
            {
                if (treatment.TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    Department department = behaviorPatient.m_state.m_department.GetEntity();
                    // Regular and high priority hospitalization are refused outright in the
                    // emergency department.
                    if (treatment == hospitalizationRegular || treatment == hospitalizationRegularHighPriority)
                    {
                        if (department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                        {
                            m_treatmentAvailability.Put(treatment, ProcedureSceneAvailability.EMERGENCY_NO_HOSPITALIZATION);
                            continue;
                        }
                    }

                    // Trauma and observation are judged in the emergency department, and ICU in
                    // the ICU department, wherever those are on the map. Other hospitalizations
                    // use the patient's department. A missing department gives STAFF_UNAVAILABLE.
                    if (treatment == hospitalizationTrauma)
                    {
                        department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                    }
                    else if (treatment == hospitalizationObservation)
                    {
                        department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"));
                    }
                    else if(treatment == hospitalizationICU)
                    {
                        department = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
                    }

                    ProcedureSceneAvailability availability = department == null ? ProcedureSceneAvailability.STAFF_UNAVAILABLE : department.CanHospitalize(treatment.Procedure);
                    GameDBTreatment currentHospitalization = m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();
                    // An existing hospitalization at the same or a higher level overrides the
                    // department's answer with ALREADY_HOSPITALIZED, since the comparison uses >=.
                    // Observation is also refused while the patient is in trauma hospitalization.
                    if (currentHospitalization != null && currentHospitalization.Procedure.HospitalizationLevel >= treatment.Procedure.HospitalizationLevel)
                    {
                        m_treatmentAvailability.Put(treatment, ProcedureSceneAvailability.ALREADY_HOSPITALIZED);
                    }
                    else if (treatment == hospitalizationObservation && ( currentHospitalization == hospitalizationTrauma ) )
                    {
                        m_treatmentAvailability.Put(treatment, ProcedureSceneAvailability.ALREADY_HOSPITALIZED);
                    }
                    else
                    {
                        m_treatmentAvailability.Put(treatment, availability);
                    }
                }
            }

            foreach(GameDBTreatment treatment in availableTreatments)
            {
                if (treatment.TreatmentType != TreatmentType.HOSPITALIZATION)
                {
                    // Surgery is refused in the emergency department. In the ICU it is judged in
                    // the department of the diagnosed condition's department type, and the
                    // department used must have valid surgery staff.
                    if (treatment.TreatmentType == TreatmentType.SURGERY)
                    {                        
                        if (behaviorPatient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY"))
                        {
                            m_treatmentAvailability.Put(treatment, ProcedureSceneAvailability.EMERGENCY_NO_SURGERY);
                            continue;
                        }

                        Department department = behaviorPatient.GetDepartment();

                        if (treatment.TreatmentType == TreatmentType.SURGERY && behaviorPatient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                        {
                            if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
                            {
                                department = MapScriptInterface.Instance.GetDepartmentOfType(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
                            }
                        }

                        if (!department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff)
                        {
                            m_treatmentAvailability.Put(treatment, ProcedureSceneAvailability.STAFF_UNAVAILABLE);
                            continue;
                        }
                    }

                    bool doctorCanPrescribe = true;
                    // The doctor check is skipped in the ICU. Elsewhere, prescribe skills decide
                    // first and doctor qualifications second, and a treatment with neither is
                    // logged but left prescribable.
                    if (behaviorPatient.m_state.m_doctor != null)
                    {
                        if(behaviorPatient.GetDepartment().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                        {
                            if (treatment.Procedure.RequiredSkillsToPrescribe != null)
                            {
                                doctorCanPrescribe = behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(treatment.Procedure.RequiredSkillsToPrescribe);
                            }
                            else if(treatment.Procedure.RequiredDoctorQualifications != null)
                            {
                                doctorCanPrescribe = behaviorPatient.m_state.m_doctor.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(treatment.Procedure.RequiredDoctorQualifications);
                            }
                            else
                            {
                                m_entity.LogWarning("Missing required doctor qualifications for " + treatment.DatabaseID);
                            }
                        }
                    }
                    
                    if(doctorCanPrescribe)
                    {
                        // ICU surgery is evaluated in the diagnosis's department. Without a
                        // diagnosis, or without that department on the map, no entry is added and
                        // the treatment stays out of the map.
                        if (treatment.TreatmentType == TreatmentType.SURGERY && behaviorPatient.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                        {
                            if (behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition != null)
                            {
                                Department department = MapScriptInterface.Instance.GetDepartmentOfType(behaviorPatient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry);
                                if(department != null)
                                {
                                    ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(treatment.Procedure, m_entity, department, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                    m_treatmentAvailability.Put(treatment, scene.m_availability);
                                }
                                
                            }
                        }
                        else
                        {
                            Department department = (treatment.Procedure.DetachedDepartmentRef == null) ? m_entity.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity() : MapScriptInterface.Instance.GetDepartmentOfType(treatment.Procedure.DetachedDepartmentRef.Entry);
                            GameDBTreatment hospitalizationTreatment = (treatment.HospitalizationTreatmentRef != null) ? treatment.HospitalizationTreatmentRef.Entry : null;
                            // A treatment allowed under any hospitalization is judged on its own
                            // scene when the patient is already hospitalized. Otherwise its linked
                            // hospitalization must be available or ALREADY_HOSPITALIZED, and if it
                            // is neither, REQUIRED_HOSPITALIZATION_UNAVAILABLE is stored instead
                            // of building a scene.
                            if (hospitalizationTreatment != null && treatment.AllowedWithAnyHospitalization && m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() != null)
                            {
                                ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(treatment.Procedure, m_entity, department, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                m_treatmentAvailability.Put(treatment, scene.m_availability);
                            }else if (hospitalizationTreatment != null && !ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]) && m_treatmentAvailability[hospitalizationTreatment] != ProcedureSceneAvailability.ALREADY_HOSPITALIZED)
                            {
                                m_treatmentAvailability.Put(treatment, ProcedureSceneAvailability.REQUIRED_HOSPITALIZATION_UNAVAILABLE);
                            }
                            else
                            {
                                
                                ProcedureScene scene = ProcedureSceneFactory.CreateProcedureScene(treatment.Procedure, m_entity, department, null, AccessRights.PATIENT_PROCEDURE, EquipmentListRules.ANY, StaffSelectionRules.IGNORE);
                                m_treatmentAvailability.Put(treatment, scene.m_availability);
                            }
                        }
                    }
                    else
                    {
                        m_treatmentAvailability.Put(treatment, ProcedureSceneAvailability.DOCTOR_CAN_NOT_PRESCRIBE);
                    }
                }
            }

            return m_treatmentAvailability;
        }

        /// <summary>
        /// The last finished examination appended, which can be a lab test booked by
        /// FinishLabProceduresWithResultsReady. Null when none has finished.
        /// </summary>
        public GameDBExamination GetLastFinishedExamination()
        {
            if (m_state.m_procedureQueue.m_finishedExaminations.Count > 0)
                return m_state.m_procedureQueue.m_finishedExaminations[m_state.m_procedureQueue.m_finishedExaminations.Count - 1].m_examination.Entry;

            return null;
        }

        /// <summary>
        /// The last finished treatment appended, which can be a hospitalization added by
        /// AddFinishedHospitalization. Null when none has finished.
        /// </summary>
        public GameDBTreatment GetLastFinishedTreatment()
        {
            if (m_state.m_procedureQueue.m_finishedTreatmentStates.Count > 0)
                return m_state.m_procedureQueue.m_finishedTreatmentStates[m_state.m_procedureQueue.m_finishedTreatmentStates.Count - 1].m_treatment.Entry;

            return null;
        }

        /// <summary>
        /// True once any treatment has been planned, started or finished.
        /// </summary>
        public bool TreatmentsStarted()
        {
            return m_state.m_procedureQueue.m_plannedTreatments.Count > 0 || m_state.m_procedureQueue.m_activeTreatmentStates.Count > 0 || m_state.m_procedureQueue.m_finishedTreatmentStates.Count > 0;
        }

        /// <summary>
        /// Fills the planned treatment list from the freshly rebuilt availability map and reports
        /// whether the diagnosis's main symptom is covered. Emergency treatments come first in
        /// emergency mode. Next come the main symptom's treatments when not in critical mode, then
        /// treatments of each qualifying symptom, and each is planned only if it is available and
        /// its hospitalization need is met. A needed hospitalization that is available is planned
        /// ahead of its treatment.
        /// </summary>
        public bool PlanAllTreatments(MedicalCondition medicalCondition, bool canFail, bool onlyCritical)
        {
            // The availability map is rebuilt first. onlyCritical doubles as
            // addAllSymptomTreatments, so critical planning also considers the treatments of every
            // visible, spawned symptom.
            GetAllTreatmentsForMedicalCondition(medicalCondition, onlyCritical);
            bool foundForDiagnosay = false;

            GameDBSymptom mainSymptom = null;
            if (medicalCondition.m_diagnosedMedicalCondition != null)
                mainSymptom = medicalCondition.m_diagnosedMedicalCondition.Entry.GetMainSymptom();

            // Emergency mode applies to an undiagnosed patient who was delivered by ambulance and
            // has not yet visited the emergency department.
            bool isEmergencyTreatment = medicalCondition.m_diagnosedMedicalCondition == null && m_entity.GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance && !m_entity.GetComponent<HospitalizationComponent>().m_state.m_visitedEmergency;

            if(isEmergencyTreatment)
            {
                // For each emergency department treatment that an active, visible symptom lists,
                // it is skipped when it is already planned, active or finished, or when it is not
                // available.
                foreach(DatabaseEntryRef<GameDBTreatment> emergencyEntryRef in Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY").EmergencyTreatments)
                {
                    foreach (Symptom symptom in medicalCondition.m_symptoms)
                    {
                        if (symptom.m_active)
                        {
                            if(!symptom.m_hidden && symptom.m_symptom.Entry.Treatments != null)
                            {
                                foreach (DatabaseEntryRef<GameDBTreatment> treatmentEntryRef in symptom.m_symptom.Entry.Treatments)
                                {
                                    if (treatmentEntryRef.Entry == emergencyEntryRef.Entry)
                                    {
                                        GameDBTreatment hospitalizationTreatment = emergencyEntryRef.Entry.HospitalizationTreatmentRef != null ? emergencyEntryRef.Entry.HospitalizationTreatmentRef.Entry : null;

                                        if(IsAlreadyDone(emergencyEntryRef.Entry) || !ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[emergencyEntryRef.Entry]))
                                        {
                                            continue;
                                        }

                                        // The treatment is planned when it needs no
                                        // hospitalization, the current hospitalization is at that
                                        // level or higher, or the linked hospitalization is
                                        // available. An available linked hospitalization is queued
                                        // just before the treatment.
                                        if (hospitalizationTreatment == null || (m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() && (int)m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment().Procedure.HospitalizationLevel >= (int)hospitalizationTreatment.Procedure.HospitalizationLevel) || ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                                        {
                                            if (hospitalizationTreatment != null && ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                                            {
                                                m_state.m_procedureQueue.m_plannedTreatments.Add(hospitalizationTreatment);
                                            }

                                            m_state.m_procedureQueue.m_plannedTreatments.Add(emergencyEntryRef.Entry);
                                        }
                                    }
                                }
                            }
                            
                        }
                    }
                }
            }

            // Main pass over every treatment that has a recorded availability, in the map's key
            // order.
            foreach (GameDBTreatment availableTreatment in m_treatmentAvailability.m_keys)
            {
                // Outside critical mode, the main symptom's treatments are handled first. One
                // already planned, active or finished still counts as found for the diagnosis.
                if (mainSymptom != null && mainSymptom.Treatments != null && !onlyCritical)
                {
                    foreach(DatabaseEntryRef<GameDBTreatment> treatmentEntry in mainSymptom.Treatments)
                    {
                        if(treatmentEntry.Entry == availableTreatment)
                        {
                            GameDBTreatment hospitalizationTreatment = (availableTreatment.HospitalizationTreatmentRef != null) ? availableTreatment.HospitalizationTreatmentRef.Entry : null;

                            if (IsAlreadyDone(availableTreatment))
                            {
                                foundForDiagnosay = true;
                                continue;
                            }

                            if (ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[availableTreatment]))
                            {
                                if (hospitalizationTreatment == null || (m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() && (int)m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment().Procedure.HospitalizationLevel >= (int)hospitalizationTreatment.Procedure.HospitalizationLevel) || ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                                {
                                    if(hospitalizationTreatment != null && ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                                    {
                                        m_state.m_procedureQueue.m_plannedTreatments.Add(hospitalizationTreatment);
                                    }
                                    
                                    m_state.m_procedureQueue.m_plannedTreatments.Add(availableTreatment);
                                    foundForDiagnosay = true;
                                }
                            }
                        }
                    }
                }
                

                foreach (Symptom symptom in medicalCondition.m_symptoms)
                {
                    if(symptom.m_symptom.Entry.Treatments != null)
                    {
                        foreach (DatabaseEntryRef<GameDBTreatment> treatmentEntry in symptom.m_symptom.Entry.Treatments)
                        {
                            // In critical mode only High hazard symptoms count. A hidden symptom
                            // counts only when it is the main symptom.
                            if(onlyCritical == false || symptom.m_symptom.Entry.Hazard == SymptomHazard.High)
                            {
                                if(symptom.m_hidden == false || symptom.m_symptom.Entry == mainSymptom)
                                {
                                    if (treatmentEntry.Entry == availableTreatment)
                                    {
                                        GameDBTreatment hospitalizationTreatment = (availableTreatment.HospitalizationTreatmentRef != null) ? availableTreatment.HospitalizationTreatmentRef.Entry : null;

                                        if(IsAlreadyDone(availableTreatment))
                                        {
                                            if (symptom.m_symptom.Entry == mainSymptom)
                                                foundForDiagnosay = true;
                                            continue;
                                        }

                                        if (ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[availableTreatment]))
                                        {
                                            // Besides the conditions of the main symptom path,
                                            // this also accepts a treatment allowed with any
                                            // hospitalization while the patient is hospitalized.
                                            if (hospitalizationTreatment == null || ( m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() && availableTreatment.AllowedWithAnyHospitalization ) || ( m_entity.GetComponent<HospitalizationComponent>().IsHospitalized() && (int)m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment().Procedure.HospitalizationLevel >= (int)hospitalizationTreatment.Procedure.HospitalizationLevel ) || ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                                            {
                                                // Critical planning outside emergency mode works at
                                                // the front of the list. A treatment for a symptom
                                                // with a collapse trigger time goes to index 0,
                                                // others go to the end, and then an available linked
                                                // hospitalization is inserted at index 0 ahead of
                                                // everything. Example: planned [A] with a collapse
                                                // treatment T linked to hospitalization H becomes
                                                // [T, A], then [H, T, A].
                                                if(onlyCritical && !isEmergencyTreatment)
                                                {
                                                    if (symptom.m_collapseTriggerTimeHours > 0.0f)
                                                    {
                                                        m_state.m_procedureQueue.m_plannedTreatments.Insert(0, availableTreatment);
                                                    }
                                                    else
                                                    {
                                                        m_state.m_procedureQueue.m_plannedTreatments.Add(availableTreatment);
                                                    }

                                                    if (hospitalizationTreatment != null && ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                                                    {
                                                        m_state.m_procedureQueue.m_plannedTreatments.Insert(0 ,hospitalizationTreatment);
                                                    }
                                                }
                                                else
                                                {
                                                    // Normal order: the linked hospitalization is
                                                    // appended before the treatment, so it comes first
                                                    // in the plan.
                                                    if (hospitalizationTreatment != null && ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                                                    {
                                                        m_state.m_procedureQueue.m_plannedTreatments.Add(hospitalizationTreatment);
                                                    }

                                                    m_state.m_procedureQueue.m_plannedTreatments.Add(availableTreatment);
                                                }

                                                if (symptom.m_symptom.Entry == mainSymptom)
                                                {
                                                    foundForDiagnosay = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    
                }
            }

            // With canFail the result is always true. Otherwise it reports whether a main symptom
            // treatment was planned, or was already planned, active or finished.
            return canFail || foundForDiagnosay;
        }

        /// <summary>
        /// Counts planned, active and finished as done, so PlanAllTreatments skips treatments
        /// already in any of these lists.
        /// </summary>
        private bool IsAlreadyDone(GameDBTreatment availableTreatment)
        {
            return m_state.m_procedureQueue.m_plannedTreatments.Contains(availableTreatment) || m_state.m_procedureQueue.HasActiveTreatment(availableTreatment) || m_state.m_procedureQueue.HasFinishedTreatment(availableTreatment);
        }

        /// <summary>
        /// Orders planned treatments by TreatmentType value, highest first, with null entries last.
        /// List.Sort is not stable, so treatments of equal type may swap, and the sort can move
        /// entries that PlanAllTreatments inserted at the front.
        /// </summary>
        public void SortPlannedTreatments()
        {
            m_state.m_procedureQueue.m_plannedTreatments.Sort((treatmentPointer1, treatmentPointer2) => {
                GameDBTreatment treatment1 = treatmentPointer1.Entry;
                GameDBTreatment treatment2 = treatmentPointer2.Entry;
                if (treatment1 == null && treatment2 == null)
                    return 0;
                if (treatment1 == null)
                    return 1;
                if (treatment2 == null)
                    return -1;
                return treatment1.TreatmentType > treatment2.TreatmentType ? -1 : treatment1.TreatmentType == treatment2.TreatmentType ? 0 : 1; });
        }

        /// <summary>
        /// NONE for an empty plan, otherwise the type of the front entry, which is the one
        /// SwitchToNextTreatment acts on.
        /// </summary>
        public TreatmentType GetNextTreatmentType()
        {
            if (m_state.m_procedureQueue.m_plannedTreatments.Count == 0)
                return TreatmentType.NONE;
            return m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType;
        }

        /// <summary>
        /// Acts on the front planned treatment. A hospitalization only resets the hospitalization
        /// timers and requests a stay if none is pending. Any other treatment becomes active,
        /// suppresses the symptoms it treats, may clear a pending collapse or flag an unnecessary
        /// surgery, and is then removed from the plan.
        /// </summary>
        public void SwitchToNextTreatment()
        {
            if (m_state.m_procedureQueue.m_plannedTreatments.Count == 0)
            {
                m_entity.LogWarning("No treatment to switch to!");
                return;
            }

            // The hospitalization request uses the treatment's first required room type and is
            // skipped if one is already requested. The hospitalization stays in the planned list
            // here.
            if (m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
            {
                m_entity.GetComponent<HospitalizationComponent>().m_state.m_elapsedHospitalizationTime = 0.0f;
                m_entity.GetComponent<HospitalizationComponent>().m_state.m_prescribedHospitalizationTime = m_state.m_procedureQueue.m_plannedTreatments[0].Entry.DurationHours;
                if (m_entity.GetComponent<BehaviorPatient>().m_state.m_requestedHospitalizationTreatment == null)
                    m_entity.GetComponent<BehaviorPatient>().RequestHospitalization(m_state.m_procedureQueue.m_plannedTreatments[0].Entry, m_state.m_procedureQueue.m_plannedTreatments[0].Entry.Procedure.RequiredRoomTypes[0].Entry);
            }
            else
            {
                if (m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType != TreatmentType.HOSPITALIZATION)
                {
                    // A non-hospitalization treatment becomes active with its full duration.
                    m_state.m_procedureQueue.m_activeTreatmentStates.Add(new TreatmentState()
                    {
                        m_treatment = m_state.m_procedureQueue.m_plannedTreatments[0],
                        m_durationHours = m_state.m_procedureQueue.m_plannedTreatments[0].Entry.DurationHours
                    });

                    // If this treatment is the first treatment of the collapse symptom, the
                    // pending collapse procedure and symptom are cleared.
                    if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom != null)
                    {
                        if (m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom.Entry.Treatments[0].Entry == m_state.m_procedureQueue.m_plannedTreatments[0].Entry)
                        {
                            m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseProcedure = null;
                            m_entity.GetComponent<BehaviorPatient>().m_state.m_collapseSymptom = null;
                        }
                    }
                }

                // A surgery that deactivates no symptom is flagged as unnecessary, and Update
                // charges the penalty when that surgery's script finishes.
                int symptomsSuppressed = SuppressSymptoms(m_state.m_procedureQueue.m_plannedTreatments[0].Entry);

                if (m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType == TreatmentType.SURGERY)
                {
                    if (symptomsSuppressed == 0)
                    {
                        m_state.m_lastSurgeryUnnecessary = true;
                    }
                }

                // The front entry is removed only after every read of index 0 above.
                m_state.m_procedureQueue.m_plannedTreatments.RemoveAt(0);
                
                // Symptom discomfort modifiers are recomputed because the set of active symptoms
                // just changed.
                m_entity.GetComponent<MoodComponent>().UpdateSymptomDiscomfortModifiers();
            }
        }

        /// <summary>
        /// Deactivates every symptom, hidden or not, that lists the treatment and returns the
        /// number of matches. A symptom listing the treatment twice counts twice.
        /// </summary>
        public int SuppressSymptoms(GameDBTreatment gameDBTreatment)
        {
            int suppressed = 0;
            MedicalCondition medicalCondition = m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
            foreach (Symptom symptom in medicalCondition.m_symptoms)
            {
                if (symptom.m_symptom.Entry.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> treatment in symptom.m_symptom.Entry.Treatments)
                    {
                        if (treatment.Entry == gameDBTreatment)
                        {
                            symptom.m_active = false;
                            suppressed++;
                        }
                    }
                }
            }
            return suppressed;
        }

        /// <summary>
        /// True when any active treatment, the current hospitalization, or any finished treatment
        /// appears in the symptom's treatment list. Planned treatments are checked separately by
        /// HasPlannedTreatmentForSymptom.
        /// </summary>
        public bool HasTreatmentForSymptom(GameDBSymptom symptom)
        {
            foreach (TreatmentState activeState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                GameDBTreatment activeTreatment = activeState.m_treatment.Entry;
                if (symptom.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> treatmentEntry in symptom.Treatments)
                    {
                        if (treatmentEntry.Entry == activeTreatment)
                        {
                            return true;
                        }
                    }
                }
            }

            GameDBTreatment hospitalizationTreatment = m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();

            if (symptom.Treatments != null)
            {
                foreach (DatabaseEntryRef<GameDBTreatment> treatmentEntry in symptom.Treatments)
                {
                    if (treatmentEntry.Entry == hospitalizationTreatment)
                    {
                        return true;
                    }
                }
            }

            foreach (TreatmentState finishedState in m_state.m_procedureQueue.m_finishedTreatmentStates)
            {
                GameDBTreatment finishedTreatment = finishedState.m_treatment.Entry;
                if (symptom.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> treatmentEntry in symptom.Treatments)
                    {
                        if (treatmentEntry.Entry == finishedTreatment)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same check against planned treatments only.
        /// </summary>
        public bool HasPlannedTreatmentForSymptom(GameDBSymptom symptom)
        {
            foreach (GameDBPointer<GameDBTreatment> activeState in m_state.m_procedureQueue.m_plannedTreatments)
            {
                GameDBTreatment activeTreatment = activeState.Entry;
                if (symptom.Treatments != null)
                {
                    foreach (DatabaseEntryRef<GameDBTreatment> treatmentEntry in symptom.Treatments)
                    {
                        if (treatmentEntry.Entry == activeTreatment)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Drops planned treatments and examinations. Active, finished and lab entries are kept.
        /// </summary>
        public void ClearPlannedProcedures()
        {
            m_state.m_procedureQueue.m_plannedTreatments.Clear();
            m_state.m_procedureQueue.m_plannedExaminations.Clear();
        }

        /// <summary>
        /// Finished samples are moved to being delivered. The stat lab is taken from the home
        /// room of the patient's lab specialist, who must be assigned.
        /// </summary>
        public void SwitchLabProceduresToBeingDelivered()
        {
            // Dead lab entries are pruned first so that GetEntity in the loop below returns a live
            // procedure.
            CheckLabProcedures();
            foreach (GLib.EntityIDPointer<LabProcedure> labID in m_state.m_procedureQueue.m_labProcedures)
            {
                LabProcedure labProcedure = labID.GetEntity();
                if (labProcedure.m_state.m_labProcedureState == LabProcedureState.SamplingFinished)
                {
                    labProcedure.m_state.m_labProcedureState = LabProcedureState.SampleBeingDelivered;
                    labProcedure.m_state.m_statLab = m_entity.GetComponent<BehaviorPatient>().m_state.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
                }
            }
        }

        /// <summary>
        /// Moves every sample in transit to DeliveredToStatLab in one step, after pruning dead
        /// entries.
        /// </summary>
        public void SwitchLabProceduresToDeliveredToStatLab()
        {
            CheckLabProcedures();

            foreach (GLib.EntityIDPointer<LabProcedure> labID in m_state.m_procedureQueue.m_labProcedures)
            {
                LabProcedure labProcedure = labID.GetEntity();
                if (labProcedure.m_state.m_labProcedureState == LabProcedureState.SampleBeingDelivered)
                {
                    labProcedure.m_state.m_labProcedureState = LabProcedureState.DeliveredToStatLab;
                }
            }
        }

        /// <summary>
        /// Removes entries whose lab procedure entity no longer exists. The index advances only for
        /// kept entries, because RemoveAt shifts the rest left.
        /// </summary>
        public void CheckLabProcedures()
        {
            int i = 0;
            while (i < m_state.m_procedureQueue.m_labProcedures.Count)
            {
                LabProcedure labProcedure = m_state.m_procedureQueue.m_labProcedures[i].GetEntity();
                if (labProcedure == null)
                {
                    m_entity.LogWarning("Removed lab procedure was still in the queue");
                    m_state.m_procedureQueue.m_labProcedures.RemoveAt(i);

                }
                else
                    ++i;
            }
        }

        /// <summary>
        /// Finishes labs whose results are ready or already finished and refreshes the possible
        /// diagnoses after each one. Then it removes them from the queue and records each lab
        /// testing examination as finished, with its uncovered symptom count.
        /// </summary>
        public void FinishLabProceduresWithResultsReady()
        {
            CheckLabProcedures();
            // Removal waits for a second loop, because changing a List while a foreach enumerates
            // it throws.
            List<LabProcedure> labsToRemove = new List<LabProcedure>();
            foreach (GLib.EntityIDPointer<LabProcedure> labID in m_state.m_procedureQueue.m_labProcedures)
            {
                LabProcedure labProcedure = labID.GetEntity();
                if (labProcedure.m_state.m_labProcedureState == LabProcedureState.ResultsReady || labProcedure.m_state.m_labProcedureState == LabProcedureState.Finished) //don't want waiting because we want patients to wait for all labs to be ready
                {
                    labProcedure.Finish();
                    labsToRemove.Add(labProcedure);
                    
                    m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.UpdatePossibleDiagnoses(m_entity);
                }
            }

            foreach (LabProcedure finishedLab in labsToRemove)
            {
                if (m_state.m_procedureQueue.m_labProcedures.Contains(finishedLab))
                {
                    m_state.m_procedureQueue.m_labProcedures.Remove(finishedLab);
                    // The finished entry is the lab testing examination referenced by the lab's
                    // examination, not that examination itself.
                    m_state.m_procedureQueue.m_finishedExaminations.Add(new ExaminationState { m_examination = finishedLab.m_state.m_examination.Entry.LabTestingExaminationRef.Entry, m_discoveredSymptoms = finishedLab.m_state.m_uncoveredSymptomCount });
                }
                else
                {
                    m_entity.LogWarning("Missing lab procedure " + finishedLab.m_state.m_examination.Entry.DatabaseID);
                }
            }
        }

        /// <summary>
        /// Moves the first planned hospitalization to index 0 and keeps the order of the rest.
        /// Nothing changes when no hospitalization is planned.
        /// </summary>
        public void ForcePlannedHospitalizationToFront()
        {
            GameDBTreatment hospitalizationTreatment = null;
            foreach(GameDBPointer<GameDBTreatment> treatmentPointer in m_state.m_procedureQueue.m_plannedTreatments)
            {
                if (treatmentPointer.Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    hospitalizationTreatment = treatmentPointer.Entry;
                    break;
                }
            }
            if(hospitalizationTreatment != null)
            {
                m_state.m_procedureQueue.m_plannedTreatments.Remove(hospitalizationTreatment);
                m_state.m_procedureQueue.m_plannedTreatments.Insert(0, hospitalizationTreatment);
            }
        }

        /// <summary>
        /// Replaces the planned hospitalization with the given one when it raises the level or when
        /// force is set. If the treatment is available, it is queued at the front or the end. If
        /// not, an ICU treatment moves the patient to the ICU department when one exists, and any
        /// other treatment posts a notification naming it.
        /// </summary>
        public void PlanHospitalization(GameDBTreatment hospitalizationTreatment, bool force, bool toFront)
        {
            GetAllTreatmentsForMedicalCondition(m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, true);
            HospitalizationLevel hospitalizationLevel = GetHighestHospitalizationLevel();
            HospitalizationLevel newLevel = hospitalizationTreatment.Procedure.HospitalizationLevel;
            // Proceeds only when the new level is higher than the current, planned and active
            // levels, or when forced.
            if (newLevel > hospitalizationLevel || force)
            {
                // The loop runs backwards so RemoveAt skips nothing. All planned hospitalizations
                // are removed before the new one is added.
                for (int i = m_state.m_procedureQueue.m_plannedTreatments.Count - 1; i >= 0; --i)
                {
                    if (m_state.m_procedureQueue.m_plannedTreatments[i].Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
                    {
                        m_state.m_procedureQueue.m_plannedTreatments.RemoveAt(i);
                    }
                    
                }

                // The map was rebuilt at the start of this method, so this reads a fresh result.
                if (m_treatmentAvailability.ContainsKey(hospitalizationTreatment) && ProcedureScene.IsProcedureAvailable(m_treatmentAvailability[hospitalizationTreatment]))
                {
                    if(toFront)
                    {
                        m_state.m_procedureQueue.m_plannedTreatments.Insert(0, hospitalizationTreatment);
                    }
                    else
                        m_state.m_procedureQueue.m_plannedTreatments.Add(hospitalizationTreatment);

                    // The interview is cancelled when the level computed before this call was
                    // TRAUMA or ICU.
                    if (hospitalizationLevel == HospitalizationLevel.TRAUMA || hospitalizationLevel == HospitalizationLevel.ICU)
                    {
                        CancelInterview();
                    }
                }
                else if(hospitalizationTreatment == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_ICU"))
                {
                    // An unavailable ICU hospitalization moves the patient to the ICU department
                    // instead, but only if that department exists on the map.
                    Department icu = MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"));
                    if (icu != null)
                    {
                        m_entity.Log("Department changed to " + icu.GetDepartmentType().DatabaseID);
                        m_entity.GetComponent<BehaviorPatient>().ChangeDepartment(icu, false);
                    }
                }
                else
                {
                    NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_HOSPITALIZATION", StringTable.GetInstance().GetLocalizedText(hospitalizationTreatment), 0);
                }
            }
        }

        /// <summary>
        /// Records a hospitalization as finished with the duration supplied by the caller.
        /// </summary>
        public void AddFinishedHospitalization(GameDBTreatment hospitalizationTreatment, float durationHours)
        {
            m_state.m_procedureQueue.m_finishedTreatmentStates.Add(new TreatmentState() { m_treatment = hospitalizationTreatment, m_durationHours = durationHours });
        }

        /// <summary>
        /// Removes all planned hospitalizations, iterating backwards so RemoveAt skips nothing.
        /// </summary>
        public void CancelPlannedHospitalizations()
        {
            for (int i = m_state.m_procedureQueue.m_plannedTreatments.Count - 1; i >= 0; --i)
            {
                if (m_state.m_procedureQueue.m_plannedTreatments[i].Entry.TreatmentType == TreatmentType.HOSPITALIZATION)
                {
                    m_state.m_procedureQueue.m_plannedTreatments.RemoveAt(i);
                }
            }
        }
        /// <summary>
        /// Removes only the first planned interview found and stops.
        /// </summary>
        public void CancelInterview()
        {
            for (int i = 0; i < m_state.m_procedureQueue.m_plannedExaminations.Count; ++i)
            {
                if (m_state.m_procedureQueue.m_plannedExaminations[i].Entry.ExaminationType == ExaminationType.INTERVIEW)
                {
                    m_state.m_procedureQueue.m_plannedExaminations.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Highest level among the current hospitalization and the planned and active treatments.
        /// Finished treatments are ignored.
        /// </summary>
        public HospitalizationLevel GetHighestHospitalizationLevel()
        {
            HospitalizationLevel highestHospitalizationLevel = HospitalizationLevel.NONE;

            HospitalizationComponent hospitalizationComponent = m_entity.GetComponent<HospitalizationComponent>();
            if (hospitalizationComponent.IsHospitalized())
            {
                highestHospitalizationLevel = hospitalizationComponent.m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel;
            }

            foreach (GameDBPointer<GameDBTreatment> treatmentPointer in m_state.m_procedureQueue.m_plannedTreatments)
            {
                if (treatmentPointer.Entry.Procedure.HospitalizationLevel > highestHospitalizationLevel)
                {
                    highestHospitalizationLevel = treatmentPointer.Entry.Procedure.HospitalizationLevel;
                }
            }

            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.Procedure.HospitalizationLevel > highestHospitalizationLevel)
                {
                    highestHospitalizationLevel = activeTreatmentState.m_treatment.Entry.Procedure.HospitalizationLevel;
                }
            }

            return highestHospitalizationLevel;
        }

        /// <summary>
        /// Level of the current hospitalization only, or NONE when the patient is not hospitalized.
        /// </summary>
        public HospitalizationLevel GetCurrentospitalizationLevel()
        {
            HospitalizationLevel highestHospitalizationLevel = HospitalizationLevel.NONE;

            HospitalizationComponent hospitalizationComponent = m_entity.GetComponent<HospitalizationComponent>();
            if (hospitalizationComponent.IsHospitalized())
            {
                highestHospitalizationLevel = hospitalizationComponent.m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel;
            }

            return highestHospitalizationLevel;
        }

        /// <summary>
        /// Picks the hospitalization that planned and then active treatments require, keeping the
        /// highest level seen. When a treatment allowed with any hospitalization requires a higher
        /// level, the current hospitalization is taken instead, provided its level is at least the
        /// level kept so far. Example: the first treatment allowed with any hospitalization, with
        /// the patient hospitalized, saves the current hospitalization and makes its level the bar
        /// for later entries. Returns null when no treatment links a hospitalization.
        /// </summary>
        public GameDBTreatment GetSurgeryHospitalizationTreatment()
        {
            GameDBTreatment savedTreatment = null;

            HospitalizationLevel lastHospitalizationLevel = HospitalizationLevel.NONE;

            GameDBTreatment lastHospitalization = m_entity.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment();

            foreach (GameDBPointer<GameDBTreatment> treatmentPointer in m_state.m_procedureQueue.m_plannedTreatments)
            {
                if(treatmentPointer.Entry.HospitalizationTreatmentRef != null && treatmentPointer.Entry.HospitalizationTreatmentRef.Entry.Procedure.HospitalizationLevel > lastHospitalizationLevel)
                {
                    if (treatmentPointer.Entry.AllowedWithAnyHospitalization && lastHospitalization != null && lastHospitalization.Procedure.HospitalizationLevel >= lastHospitalizationLevel)
                    {
                        savedTreatment = lastHospitalization;
                        lastHospitalizationLevel = lastHospitalization.Procedure.HospitalizationLevel;
                    }
                    else
                    {
                        lastHospitalizationLevel = treatmentPointer.Entry.HospitalizationTreatmentRef.Entry.Procedure.HospitalizationLevel;
                        savedTreatment = treatmentPointer.Entry.HospitalizationTreatmentRef.Entry;
                    }
                    
                }
            }

            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef != null && activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry.Procedure.HospitalizationLevel > lastHospitalizationLevel)
                {
                    if (activeTreatmentState.m_treatment.Entry.AllowedWithAnyHospitalization && lastHospitalization != null && lastHospitalization.Procedure.HospitalizationLevel >= lastHospitalizationLevel)
                    {
                        savedTreatment = lastHospitalization;
                        lastHospitalizationLevel = lastHospitalization.Procedure.HospitalizationLevel;
                    }
                    else
                    {
                        lastHospitalizationLevel = activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry.Procedure.HospitalizationLevel;
                        savedTreatment = activeTreatmentState.m_treatment.Entry.HospitalizationTreatmentRef.Entry;
                    }                        
                }
            }
            return savedTreatment;
        }

        /// <summary>
        /// Highest receipt type among active receipt treatments. PILLS is the floor even when none
        /// is active.
        /// </summary>
        public ReceiptType GetHighestReceiptType()
        {
            ReceiptType highestReceiptType = ReceiptType.PILLS;

            foreach (TreatmentState activeTreatmentState in m_state.m_procedureQueue.m_activeTreatmentStates)
            {
                if (activeTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.RECEIPT && activeTreatmentState.m_treatment.Entry.ReceiptType >  highestReceiptType)
                {
                    highestReceiptType = activeTreatmentState.m_treatment.Entry.ReceiptType;
                }
            }

            return highestReceiptType;
        }

        /// <summary>
        /// Moves active receipt treatments with a type above PILLS to finished. The index advances
        /// only for kept entries, because Remove shifts the rest left.
        /// </summary>
        public void FinishIntravenousTreatments()
        {
            int i = 0;
            while(i < m_state.m_procedureQueue.m_activeTreatmentStates.Count)
            {
                TreatmentState activeTreatmentState = m_state.m_procedureQueue.m_activeTreatmentStates[i];
                if(activeTreatmentState.m_treatment.Entry.TreatmentType == TreatmentType.RECEIPT && activeTreatmentState.m_treatment.Entry.ReceiptType > ReceiptType.PILLS)
                {
                    m_state.m_procedureQueue.m_finishedTreatmentStates.Add(activeTreatmentState);
                    m_state.m_procedureQueue.m_activeTreatmentStates.Remove(activeTreatmentState);
                }
                else
                {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Active treatments and lab procedures are not counted.
        /// </summary>
        public bool HasAnyPlannedProcedures()
        {
            return m_state.m_procedureQueue.m_plannedExaminations.Count > 0 || m_state.m_procedureQueue.m_plannedTreatments.Count > 0;
        }

        /// <summary>
        /// Reused examination availability map. It is returned by reference and refreshed in
        /// windows by UpdateAllExaminationsForMedicalCondition, so entries can be older than the
        /// latest call.
        /// </summary>
        public readonly FakeMap<GameDBExamination, ProcedureSceneAvailability> m_examinationAvailability = new FakeMap<GameDBExamination, ProcedureSceneAvailability>();

        /// <summary>
        /// Raised when state is restored and on every examination availability update.
        /// </summary>
        public bool m_examinationAvailabilityDirty;

        /// <summary>
        /// Reused treatment availability map. It is cleared and rebuilt by
        /// GetAllTreatmentsForMedicalCondition, which PlanAllTreatments and PlanHospitalization
        /// call before reading it.
        /// </summary>
        public readonly FakeMap<GameDBTreatment, ProcedureSceneAvailability> m_treatmentAvailability = new FakeMap<GameDBTreatment, ProcedureSceneAvailability>();
        
        /// <summary>
        /// Start of the current refresh window in the examination list, reset to 0 on a full
        /// rebuild or when it passes the map size.
        /// </summary>
        private int m_lastUpdatedIndex;
        /// <summary>
        /// Number of examinations refreshed per call when the examination list size is unchanged.
        /// </summary>
        private const int EXAMINATION_UPDATE_STEPS = 5;

    }
}
