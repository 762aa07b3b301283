/*
 * Tracks one patient's lab examination as a saved state machine driven by a per-tick Update.
 * LabProcedurePersistentData holds everything that gets saved, and LabProcedure wraps it.
 * LabProcedure adds up the seconds spent in the current state, advances m_equipmentIndex after
 * each timed testing step, and forces Finished when the patient entity is gone or has been Left
 * for more than 24 in-game hours. Equipment ownership goes through the TileObject's User field:
 * ReserveEquipment claims it and FreeEquipment releases it or interrupts another user. Beyond
 * those patient checks, only BeingTested and ResultsReady do work in Update; the other states wait
 * for outside callers to switch them.
 */
namespace Solrelix
{
    using GLib;
    using System;
    using UnityEngine;

    [System.Serializable]
    public class LabProcedurePersistentData
    {
        public LabProcedureState m_labProcedureState;
        public EntityIDPointer<Entity> m_patient;
        public GameDBPointer<GameDBExamination> m_examination;
        /// <summary>
        /// Index into the lab-testing procedure's RequiredEquipment array. It goes up by one per
        /// completed BeingTested period, and Update and ShouldShowBubble treat the last index as
        /// the results step.
        /// </summary>
        public int m_equipmentIndex;
        public EntityIDPointer<TileObject> m_usedEquipment;
        public EntityIDPointer<Room> m_statLab;
        public float m_timeInState; ///< Real world seconds in this state.
        /// <summary>
        /// Filled by Finish with the count the patient's behavior returns.
        /// </summary>
        public int m_uncoveredSymptomCount;
        /// <summary>
        /// Compared by UpdateBeingTested with the in-game hours spent in BeingTested; neither
        /// constructor sets it.
        /// </summary>
        public float m_durationHours;

        /// <summary>
        /// Default Constructor used by Serializer.
        /// </summary>
        public LabProcedurePersistentData()
        {
        }

        /// <summary>
        /// Starts a new procedure in SamplingFinished with storage as the used equipment. The stat
        /// lab, equipment index and timers keep their default values.
        /// </summary>
        public LabProcedurePersistentData(Entity patient, GameDBExamination examination, TileObject storage)
        {
            // These assignments rely on implicit conversions from entity objects to the pointer
            // types.
            m_patient = patient;
            m_examination = examination;
            m_usedEquipment = storage;
            m_labProcedureState = LabProcedureState.SamplingFinished;
        }
    }

    public class LabProcedure : Entity
    {
        /// <summary>
        /// The whole saved state. GetPersistentData returns this same object, so changes made here
        /// are what gets saved.
        /// </summary>
        public LabProcedurePersistentData m_state;

        // Constructor:
        public LabProcedure(Entity patient, GameDBExamination examination, TileObject storage) : base("LabProcedure", 99u)
        {
            m_state = new LabProcedurePersistentData(patient, examination, storage);
        }

        /// <summary>
        /// Default Constructor used by Serializer.
        /// </summary>
        public LabProcedure() 
        {
        }
        /// <summary>
        /// Used when restoring: the given data object is kept as it is, not copied.
        /// </summary>
        public LabProcedure(LabProcedurePersistentData state)
        {
            m_state = state;
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Adds elapsed real seconds (updateCount steps of deltaTime) to the state timer; for
        /// example, 3 steps of 0.02 s add 0.06 s. The two patient checks run before the state
        /// switch, so a procedure they finish still runs its Finished case in this same tick.
        /// </summary>
        public override void Update(int updateCount, float deltaTime)
        {
            // Increment the time in state:
            m_state.m_timeInState += updateCount * deltaTime;

            // Check if the patient is dead
            Entity patient = m_state.m_patient.GetEntity();
            // A missing patient entity ends the procedure and releases the equipment. The Finished
            // check stops this from running again on a procedure that has already ended.
            if (m_state.m_labProcedureState != LabProcedureState.Finished && patient == null)
            {
                m_state.m_labProcedureState = LabProcedureState.Finished;
                FreeEquipment();
            }

            // Check if the patient has been sent home / Nobody took the patient
            if (patient != null && patient.GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.Left && m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(24))
            {
                // Reached when the patient's state is Left and this state has lasted longer than
                // 24 in-game hours converted to real seconds. The patient's ProcedureComponent is
                // told to finish its ready lab procedures before the equipment is freed.
                m_state.m_labProcedureState = LabProcedureState.Finished;
                patient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
                FreeEquipment();
            }
            switch (m_state.m_labProcedureState)
            {
                case LabProcedureState.SamplingFinished:
                break;

                case LabProcedureState.SampleBeingDelivered:
                break;

                case LabProcedureState.DeliveredToStatLab:
                break;

                case LabProcedureState.ReadyForTesting:
                break;

                case LabProcedureState.ReservedForTesting:
                break;

                case LabProcedureState.BeingTested:
                UpdateBeingTested();
                break;

                case LabProcedureState.ProcessingResults:
                break;

                case LabProcedureState.ResultsReady:
                // The patient's ready procedures are finished only when the index is at or past
                // the last required equipment entry and the patient is hospitalized. With three
                // entries, for example, that means index 2 or more. Otherwise the procedure keeps
                // waiting in ResultsReady.
                if (m_state.m_equipmentIndex >= m_state.m_examination.Entry.LabTestingExaminationRef.Entry.Procedure.RequiredEquipment.Length - 1 && patient != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    patient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
                }
                break;

                case LabProcedureState.Finished:
                break;

                default:
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Resets m_timeInState, which UpdateBeingTested and the 24-hour Left check read as time in
        /// the current state. The direct assignments in Update, Finish and ShouldShowBubble change
        /// the state without this reset and without the debug log.
        /// </summary>
        public void SwitchState(LabProcedureState labProcedureState)
        {
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInLabProcedures.m_value)
                Log("LabProcedure " + this.GetType() + ": new state " + labProcedureState);
            m_state.m_labProcedureState = labProcedureState;
            m_state.m_timeInState = 0.0f;
        }

        void UpdateBeingTested()
        {
            // Converts the real seconds spent testing to in-game hours. Once that passes
            // m_durationHours, the step is done: the index moves to the next required equipment,
            // this equipment is released, and the procedure waits in ProcessingResults.
            if (DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_timeInState) > m_state.m_durationHours)
            {
                m_state.m_equipmentIndex++;
                FreeEquipment();
                SwitchState(LabProcedureState.ProcessingResults);
            }
        }

        /// <summary>
        /// Lists the states in which the procedure waits for someone to pick it up; the manager's
        /// idle queries filter on this.
        /// </summary>
        public bool IsIdle() {
            return m_state.m_labProcedureState == LabProcedureState.SamplingFinished || 
                m_state.m_labProcedureState == LabProcedureState.ReadyForTesting || 
                m_state.m_labProcedureState == LabProcedureState.DeliveredToStatLab || 
                m_state.m_labProcedureState == LabProcedureState.ProcessingResults;
        }

        public void ReserveEquipment()
        {
            // Claims the equipment by making this procedure its User. FreeEquipment later clears
            // the User only while this procedure or nobody holds it.
            m_state.m_usedEquipment.GetEntity().User = this;
        }

        public void Finish()
        {
            // Asks the patient's behavior to uncover symptoms for the lab-testing examination and
            // stores the count it returns. The patient entity is read without a null check, so the
            // patient must still exist when this is called.
            m_state.m_uncoveredSymptomCount = m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().UncoverSymptomsFromLabExamination(m_state.m_examination.Entry.LabTestingExaminationRef.Entry);
            m_state.m_labProcedureState = LabProcedureState.Finished;
        }

        public void FreeEquipment()
        {
            // A deleted equipment entity only logs a warning and returns.
            if (m_state.m_usedEquipment.GetEntity() == null)
            {
                Debug.LogWarning("Lab procedure, freeing deleted equipment.");
                return;
            }

            // If this procedure or nobody is the user, the User field is cleared. If another
            // entity with a UseComponent holds it, that use is interrupted instead, and a user
            // without one is left in place.
            if (m_state.m_usedEquipment.GetEntity().User == this || m_state.m_usedEquipment.GetEntity().User == null)
            {
                m_state.m_usedEquipment.GetEntity().User = null;
            }
            else if (m_state.m_usedEquipment.GetEntity().User.GetComponent<UseComponent>() != null)
            {
                m_state.m_usedEquipment.GetEntity().User.GetComponent<UseComponent>().Interrupt();
            }
        }

        public override string ToString()
        {
            // Builds a one-line debug summary. A missing patient shows as "(Patient left)" in both
            // the name and the department field.
            string patient = (m_state.m_patient.GetEntity() != null) ? m_state.m_patient.GetEntity().Name : "(Patient left)";
            string department = (m_state.m_patient.GetEntity() != null) ? StringTable.GetInstance().GetLocalizedText(m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().m_departmentPersistentData.m_departmentType.Entry) : "(Patient left)";
            // Prints [NONE] when no stat lab pointer is set, otherwise its entity ID.
            string room = (m_state.m_statLab == null) ? "[NONE]" : m_state.m_statLab.m_entityID.ToString();
            return m_state.m_examination.Entry.DatabaseID + " " + patient + ", " + department + "   ROOM " + room + " " + m_state.m_labProcedureState + "   EQ " + m_state.m_equipmentIndex + "   Time " + (int)m_state.m_timeInState + "\n";
        }

        /// <summary>
        /// Returns true only when the current index is before the last required equipment entry,
        /// the equipment in use is on the given floor, and the state is BeingTested or
        /// ResultsReady.
        /// </summary>
        public bool ShouldShowBubble(int floorIndex)
        {
            // Not doing the last (normally result) equipment
            if (m_state.m_equipmentIndex >= m_state.m_examination.Entry.LabTestingExaminationRef.Entry.Procedure.RequiredEquipment.Length - 1)
                return false;

            // No equipment reserved
            if (m_state.m_usedEquipment == null)
                return false;

            // Equipment deleted while still referenced moves the procedure straight to
            // ResultsReady and drops the pointer, so later calls return at the null check above.
            if (m_state.m_usedEquipment.GetEntity() == null)
            {
                Debug.LogWarning("Lab procedure, deleted equipment.");
                m_state.m_labProcedureState = LabProcedureState.ResultsReady;
                m_state.m_usedEquipment = null;
                return false;
            }
            
            if (m_state.m_usedEquipment.GetEntity().GetFloorIndex() != floorIndex)
                return false;

            return m_state.m_labProcedureState == LabProcedureState.BeingTested || m_state.m_labProcedureState == LabProcedureState.ResultsReady;
        }
    }
}
