/*
 * Takes a doctor through rounds of the hospitalized patients in a room, one patient at a time.
 * Activate sends the override message and calls FindPatient. FindPatient stores the next patient's
 * tile object in m_equipment[0], marks the patient as taken and walks the doctor to it. When the
 * current room has no patient left, it moves m_room to another "patient_medicine" room of the
 * doctor's department and searches again. After each examination FindPatient is called again. The
 * script reaches IDLE only when no room or patient is found, and it cancels the override at that
 * point.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{

public class ProcedureScriptControlDoctorsRounds : ProcedureScript
{
    public const string STATE_IDLE = "IDLE";
    public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";
    public const string STATE_USING_OBJECT = "USING_OBJECT";

    /// <summary>
    /// Only the two active states have handlers. In IDLE, ScriptUpdate just adds to the time.
    /// </summary>
    public override void ScriptUpdate (float deltaTime)
    {
        m_stateData.m_timeInState += deltaTime;

        if (m_stateData.m_state == STATE_GOING_TO_OBJECT) {
            UpdateStateGoingToObject();
        } else if (m_stateData.m_state == STATE_USING_OBJECT) {
            UpdateStateUsingObject();
        }
    }

    public override void Activate() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        SendMessage(mainCharacter, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

        FindPatient();
    }

    /// <summary>
    /// Finds the next patient or ends the rounds. The recursion stops once a room yields a patient
    /// or no further room is found.
    /// </summary>
    private void FindPatient() {
    
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        var room = m_stateData.m_procedureScene.m_room.GetEntity();
        if (room != null) {
            // m_equipment[0] holds the patient's tile object, read through GetEquipment(0) and
            // used as the bed in later steps. A null result means this room has nobody left to
            // visit.
            m_stateData.m_procedureScene.m_equipment[0] = MapScriptInterface.Instance.GetFirstHospitalizedPatientForDoctorsRounds(room, mainCharacter);
            if (m_stateData.m_procedureScene.m_equipment[0] != null) {
                // Mark as taken by doctors rounds
                var patientEntity = m_stateData.m_procedureScene.m_equipment[0].GetEntity().Owner;
                // The patient is marked OverridenByDoctorsRounds until its examination sets
                // HospitalizationState.InBed.
                patientEntity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.OverridenByDoctorsRounds;
                // The doctor walks to access tile 0 of the object, on the object's floor.
                MoveCharacter(mainCharacter, GetEquipment(0).GetAccessTile(0), GetEquipment(0).GetFloorIndex());

                SwitchState(STATE_GOING_TO_OBJECT);
        
            } else {
                // The search for a replacement room is limited to the doctor's department and to
                // rooms tagged "patient_medicine".
                var newRoom = MapScriptInterface.Instance.FindRoomWithTagInDepartmentForDoctorsRounds(mainCharacter.GetComponent<BehaviorDoctor>().GetDepartment(), "patient_medicine", mainCharacter);
                if (newRoom != null) {
                    // The found room replaces m_room, so the recursive call searches that room
                    // instead.
                    m_stateData.m_procedureScene.m_room = newRoom;
                    FindPatient();
                } else {
                    // Rounds end here when no room is left. This cancel pairs with the override
                    // sent in Activate.
                    SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                    SwitchState(STATE_IDLE);
                }
            }
        } else {
            // Rounds also end when the scene has no room at all.
            SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
            SwitchState(STATE_IDLE);

        }
    }

    private void UpdateStateGoingToObject() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        // Arrival is detected when the walk is no longer busy. The doctor then asks a question
        // with a 3 second bubble.
        if (!mainCharacter.GetComponent<WalkComponent>().IsBusy()) {
            SpeakCharacter(mainCharacter, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3f);

            TileObject bed = GetEquipment(0);
            // The doctor turns to the orientation of access tile 0, the same tile it walked to.
            mainCharacter.GetComponent<AnimModelComponent>().SetDirection(bed.GetAccessOrientation(bed.GetAccessTile(0)));
            mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", false);

            SwitchState(STATE_USING_OBJECT);
        }
    }

    private void UpdateStateUsingObject() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;

        // The examination waits for the doctor's animation to become idle.
        if (mainCharacter.GetComponent<AnimModelComponent>().IsIdle()) {
            // If the object no longer has an owner with a HospitalizationComponent, the
            // examination is skipped and the search moves on to the next patient.
            if (GetEquipment(0).Owner != null && GetEquipment(0).Owner.GetComponent<HospitalizationComponent>() != null) {
                SilenceCharacter(mainCharacter);
                var patient = GetEquipment(0).Owner;
                var procedures = patient.GetComponent<ProcedureComponent>();
                var dep = patient.GetComponent<BehaviorPatient>().GetDepartment();
                var depType = dep.GetDepartmentType();
                // Each of the department type's rounds examinations is added to the queue,
                // skipping null pointers and entries already planned. For example, with X planned
                // and a list of X and Y, only Y is added.
                foreach (var pointer in depType.PatientRoundsExaminations) {
                    
                    if (pointer != null) {
                        bool doNotAdd = false;
                        foreach (var plannedExam in procedures.m_state.m_procedureQueue.m_plannedExaminations) {
                            if (pointer.Entry == plannedExam.Entry) {
                                doNotAdd = true;
                                break;
                            }
                        }
                        if (doNotAdd) {
                            continue;
                        }
                        procedures.m_state.m_procedureQueue.m_plannedExaminations.Add(pointer.Entry);
                    }
                }

                CheckPerkModifiers(patient, mainCharacter);

                // The room passed to the preemptive planning is found from the patient's current
                // position.
                var room = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());

                procedures.PlanPreemptiveExaminationsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                                                                         patient.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity(),
                                                                         room,
                                                                         true);
                // The patient is flagged as done with rounds and returned to InBed, which ends the
                // mark set in FindPatient.
                GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_finishedDoctorsRounds = true;
                patient.GetComponent<HospitalizationComponent>().SwitchState(HospitalizationState.InBed);
            }
            // FindPatient runs again whether or not an examination happened here, which moves the
            // doctor on to the next patient.
            FindPatient();
        }
    }

    public override bool IsIdle() {
        return m_stateData.m_state == STATE_IDLE;
    }
}
}
