/*
 * Shows a home bubble over the doctor when activated. After more than five seconds of accumulated
 * time in DOCTOR_TALKING, the script switches to IDLE, which IsIdle reports.
 */
using GLib;



namespace Solrelix
{
	public class ProcedureScriptTreatmentRestAtHome : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";
		public const string STATE_DOCTOR_TALKING = "DOCTOR_TALKING";


		public override void Activate() {

				SwitchState(STATE_DOCTOR_TALKING);

				// This script does not clear the bubble when it leaves DOCTOR_TALKING.
				m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_HOME", -1.0f);

		}

		public override void ScriptUpdate(float deltaTime) {

			m_stateData.m_timeInState += deltaTime;

			if ( m_stateData.m_state == STATE_DOCTOR_TALKING ) {

				UpdateStateDoctorTalking();

			}

		}

		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}

		private void UpdateStateDoctorTalking() {

			if ( m_stateData.m_timeInState > 5.0f ) {

				SwitchState(STATE_IDLE);

			}

		}

	}
}
