/*
 * Runs a short desk-typing session for the main character. With a work desk set, Activate queues
 * sit-down typing animations with a typing sound and enters USING_OBJECT; without one it goes idle
 * at once. ScriptUpdate waits more than 10 seconds in the state, then awards 5 skill points,
 * queues the typing outro followed by a sitting idle, and switches to IDLE.
 */
namespace Solrelix
{
	public class ProcedureScriptDoctorFilingReports : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";
		public const string STATE_USING_OBJECT = "USING_OBJECT";

		public ProcedureScriptDoctorFilingReports()
			: base()
		{
		}

		public override void Activate()
		{
			EmployeeComponent employeeComponent = this.m_stateData.m_procedureScene.MainCharacter.GetComponent<EmployeeComponent>();
			if(employeeComponent.m_state.m_workDesk != null)
			{
				GLib.Entity employeeEntity = this.m_stateData.m_procedureScene.MainCharacter;
				AnimModelComponent employeeAnimModelComponent = employeeEntity.GetComponent<AnimModelComponent>();

				employeeAnimModelComponent.QueueAnimation("sit_type_in", false, true);
				employeeAnimModelComponent.QueueAnimation("sit_type_idle", true, false);
				employeeEntity.GetComponent<GLib.SoundSourceComponent>().PlaySoundEvent("SFX_ENV_COMPUTER_TYPE", GLib.SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
				SwitchState(STATE_USING_OBJECT);
			} else
			{
				SwitchState(STATE_IDLE);
			}
		}

		public override void ScriptUpdate(float deltaTime)
		{
			this.m_stateData.m_timeInState += deltaTime;

			// Only the time in the state is tested here, not which state the script is in.
			if(this.m_stateData.m_timeInState > 10.0f)
			{
				this.m_stateData.m_procedureScene.MainCharacter.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(5);

				GLib.Entity employeeEntity = this.m_stateData.m_procedureScene.MainCharacter;
				AnimModelComponent employeeAnimModelComponent = employeeEntity.GetComponent<AnimModelComponent>();

				// The outro plays once, then sit_idle is queued so the character stays seated
				// after typing.
				employeeAnimModelComponent.QueueAnimation("sit_type_out", false, true);
				employeeAnimModelComponent.QueueAnimation("sit_idle", false, false);
				SwitchState(STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return this.m_stateData.m_state == STATE_IDLE;
		}
	}
}
