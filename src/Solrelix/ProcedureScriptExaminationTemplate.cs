/*
 * Minimal timed script. Activate shows the examination's icon over the doctor with no dialogue and
 * no timeout. ScriptUpdate hides it and switches to STATE_IDLE once m_timeInState passes 5
 * seconds. Unlike the stat-lab script, it sends no override message.
 */
namespace Solrelix {
	using UnityEngine;
	using GLib;
	
	public class ProcedureScriptExaminationTemplate : ProcedureScript {
		public const string STATE_DELAY = "DELAY";
		public const string STATE_IDLE = "IDLE";

		public ProcedureScriptExaminationTemplate() {
		}

		public override void ScriptUpdate(float deltaTime) {
			m_stateData.m_timeInState += deltaTime;

			if ( m_stateData.m_timeInState > 5f ) {		
				m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<SpeechComponent>().HideBubble();
				SwitchState( ProcedureScriptExaminationTemplate.STATE_IDLE );
			}
		}

		public override void Activate() {
			Entity employee = m_stateData.m_procedureScene.Doctor.GetEntity();

			SpeakCharacter( employee, (string)null, m_stateData.m_examination.Entry.IconIndex, -1f );

			SwitchState( ProcedureScriptExaminationTemplate.STATE_DELAY );
		}
		
		public override bool IsIdle() { 
			return (m_stateData.m_state == ProcedureScriptExaminationTemplate.STATE_IDLE);
		}

	}
}
