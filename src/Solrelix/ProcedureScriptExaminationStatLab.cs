/*
 * Shows a fixed stat-lab bubble over the doctor and keeps the doctor under procedure-script
 * override. Activate sets the bubble with no timeout and sends the override message. ScriptUpdate
 * ends both once m_timeInState passes 10 seconds, then switches to STATE_IDLE.
 */
namespace Solrelix {
	using UnityEngine;
	using GLib;

	public class ProcedureScriptExaminationStatLab : ProcedureScript {
		public const string STATE_DELAY = "DELAY";
		public const string STATE_IDLE = "IDLE";

		public ProcedureScriptExaminationStatLab() {
		}

		public override void ScriptUpdate(float deltaTime) {
			m_stateData.m_timeInState += deltaTime;

			// The check does not look at the current state; it fires on any call where
			// m_timeInState is above 10.
			if ( m_stateData.m_timeInState > 10f ) {
				m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();
				m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<Behavior>().ReceiveMessage( new Message( Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT ) );

				SwitchState( ProcedureScriptExaminationStatLab.STATE_IDLE );
			}
		}

		public override void Activate() {
			m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().SetBubble( "BUBBLE_EXM_STAT_LAB_EXAMINATION_2", -1f );
			m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<Behavior>().ReceiveMessage( new Message( Messages.OVERRIDE_BY_PROCEDURE_SCRIPT ) );			

			SwitchState( ProcedureScriptExaminationStatLab.STATE_DELAY );
		}
		
		public override bool IsIdle() { 
			return (m_stateData.m_state == ProcedureScriptExaminationStatLab.STATE_IDLE);
		}

	}
}
