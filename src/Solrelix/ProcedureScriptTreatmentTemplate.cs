/*
 * Runs a minimal treatment procedure: Activate makes the doctor speak with the treatment entry's
 * icon index and enters DOCTOR_TALKING; each ScriptUpdate adds elapsed time, and once time in that
 * state passes 5 seconds the doctor is silenced and the script goes IDLE, which IsIdle reports.
 */
using UnityEngine;
using GLib;

namespace Solrelix
{
	public class ProcedureScriptTreatmentTemplate : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";
		public const string STATE_DOCTOR_TALKING = "DOCTOR_TALKING";


		public ProcedureScriptTreatmentTemplate()
		{

		}

		public override void Activate()
		{
			Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

			SpeakCharacter(doctor, null, m_stateData.m_treatment.Entry.IconIndex, -1f);
			SwitchState(STATE_DOCTOR_TALKING);
		}

		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_DOCTOR_TALKING)
			{
				UpdateStateDoctorTalking();
			}
		}


		public override bool IsIdle()
		{
			return  m_stateData.m_state == STATE_IDLE;
		}

		private void UpdateStateDoctorTalking()
		{
			if (m_stateData.m_timeInState > 5f)
			{
				Entity doctor = m_stateData.m_procedureScene.Doctor.GetEntity();

				SilenceCharacter(doctor);
				SwitchState(STATE_IDLE);
			}
		}
	}
}
