/*
 * Drives a doctor who walks to a patient, calls it, hears its reply and returns to work. Activate
 * sends OVERRIDE_BY_PROCEDURE_SCRIPT to the doctor, shows "BUBBLE_ANSWER" and enters DELAY.
 * ScriptUpdate adds the frame time to m_timeInState and hands off to one handler per state. Each
 * handler waits on a time threshold or on the doctor's walk ending, then calls SwitchState. The
 * order is DELAY, DOCTOR_WALKING, DOCTOR_WALKING_WAITING_ROOM, DOCTOR_SPEAKING, PATIENT_SPEAKING,
 * DOCTOR_RETURNING, IDLE. The override sent on activation is cancelled in the PATIENT_SPEAKING
 * step, before the doctor is sent back to work.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
public class ProcedureScriptControlDoctorCallsPatient : ProcedureScript
{
    public const string STATE_IDLE = "IDLE";
    public const string STATE_DELAY = "DELAY";
    public const string STATE_DOCTOR_WALKING = "DOCTOR_WALKING";
    public const string STATE_DOCTOR_WALKING_WAITING_ROOM = "DOCTOR_WALKING_WAITING_ROOM";
    public const string STATE_DOCTOR_SPEAKING = "DOCTOR_SPEAKING";
    public const string STATE_PATIENT_SPEAKING = "PATIENT_SPEAKING";
    public const string STATE_DOCTOR_RETURNING = "DOCTOR_RETURNING";

    /// <summary>
    /// IDLE and any unlisted state string match no branch, so the script only accumulates time in
    /// them.
    /// </summary>
    public override void ScriptUpdate (float deltaTime)
    {
        m_stateData.m_timeInState += deltaTime;

        if (m_stateData.m_state == STATE_DELAY) {
            UpdateStateDelay();
        } else if (m_stateData.m_state == STATE_DOCTOR_WALKING) {
            UpdateStateDoctorWalking();
        } else if (m_stateData.m_state == STATE_DOCTOR_WALKING_WAITING_ROOM) {
            UpdateStateDoctorWalkingWaitingRoom();
        } else if (m_stateData.m_state == STATE_DOCTOR_SPEAKING) {
            UpdateStateDoctorSpeaking();
        } else if (m_stateData.m_state == STATE_PATIENT_SPEAKING) {
            UpdateStatePatientSPeaking();
        } else if (m_stateData.m_state == STATE_DOCTOR_RETURNING) {
            UpdateStateDoctorReturning();
        }
    }

    public override void Activate() {
        var doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
        // This override message is paired with the CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT message
        // sent in UpdateStatePatientSPeaking.
        SendMessage(doctor, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

        // The -1 duration bubble lasts until the waiting-room step sets "BUBBLE_NEXT" and the
        // speaking step hides the bubble.
        m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_ANSWER", -1f);

        SwitchState(STATE_DELAY);
    }

    private void UpdateStateDelay() {
        // Past 5, the doctor is sent walking to the patient's grid position on the patient's
        // floor.
        if (m_stateData.m_timeInState > 5f) {
            var doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            var patient = m_stateData.m_procedureScene.m_patient.GetEntity();
            doctor.GetComponent<WalkComponent>().SetDestination(patient.GetComponent<GridComponent>().GetGridPosition(), 
                                                                patient.GetComponent<WalkComponent>().GetFloorIndex(), 
                                                                MovementType.WALKING);

            SwitchState(STATE_DOCTOR_WALKING);
        }
    }

    private void UpdateStateDoctorWalking() {
        var waitingRoom = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_waitingRoom.GetEntity();
        var currentRoom = MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<WalkComponent>());
        // The doctor leaves the walking state either on entering the patient's waiting room or
        // when the walk is no longer busy, whichever comes first.
        if ((currentRoom != null && currentRoom == waitingRoom) || !m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<WalkComponent>().IsBusy()) {
            SwitchState(STATE_DOCTOR_WALKING_WAITING_ROOM);
        } else if (!m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<WalkComponent>().IsBusy()) {
            SwitchState(STATE_DOCTOR_WALKING_WAITING_ROOM);
        }
    }

    private void UpdateStateDoctorWalkingWaitingRoom() {
        // The doctor keeps moving until m_timeInState passes 0.5, then is stopped, set to
        // "stand_idle" and made to speak.
        if (m_stateData.m_timeInState > 0.5f) {
            var doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

            // try to stop doctor
            doctor.GetComponent<WalkComponent>().Stop();
            doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle");

            // set doctor as speaking
            doctor.GetComponent<SpeechComponent>().SetBubble("BUBBLE_NEXT", -1f);
            doctor.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_STAFF_NEXT");

            SwitchState(STATE_DOCTOR_SPEAKING);
        }
    }

    private void UpdateStateDoctorSpeaking() {
        // Past 3, the patient answers through SpeakCharacter while the doctor's bubble is hidden.
        if (m_stateData.m_timeInState > 3f) {
            SpeakCharacter(m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT", "BUBBLE_NEXT");

            m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();

            SwitchState(STATE_PATIENT_SPEAKING);
        }
    }

    private void UpdateStatePatientSPeaking() {
        if (m_stateData.m_timeInState > 3f) {
            var doctor = m_stateData.m_procedureScene.Doctor.GetEntity();
            var homeRoom = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
            // The override is cancelled first, so the doctor's own behavior is restored before
            // GoToWorkPlace is called.
            SendMessage(doctor, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
            // Without a home room no walk is issued, and DOCTOR_RETURNING then waits only for any
            // walk still running.
            if (homeRoom != null) {
                doctor.GetComponent<BehaviorDoctor>().GoToWorkPlace();
            }
            m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().HideBubble();

            SwitchState(STATE_DOCTOR_RETURNING);
        }
    }

    private void UpdateStateDoctorReturning() {
        // The script goes idle as soon as the doctor is no longer walking.
        if (!m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<WalkComponent>().IsBusy()) {
            SwitchState(STATE_IDLE);
        }
    }

    public override bool IsIdle() {
        return m_stateData.m_state == STATE_IDLE;
    }
}
}
