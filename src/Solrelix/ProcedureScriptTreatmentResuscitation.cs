/*
 * Runs a resuscitation with one doctor and one nurse around equipment slot 0. Activate takes both
 * over, sends them running to opposite access sides (doctor on side 1, nurse on side 0) and
 * reserves those two tiles. UpdateStateWaitForCharacters turns each character toward the equipment
 * once it stops. The prepare, start and finishing states then each pass on after a single update.
 * The finished handler releases both characters, frees the same two tiles and goes to IDLE.
 */
using GLib;

namespace Solrelix {
	public class ProcedureScriptTreatmentResuscitation : ProcedureScript {

		public const string STATE_IDLE = "IDLE";
		public const string STATE_WAIT_FOR_CHARACTERS = "WAIT_FOR_CHARACTERS";
		public const string STATE_PROCEDURE_PREPARE = "PROCEDURE_PREPARE";
		public const string STATE_START_PROCEDURE = "START_PROCEDURE";
		public const string STATE_PROCEDURE_FINISHING = "PROCEDURE_FINISHING";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

		/// <summary>
		/// Param slots: a time value, plus two 0/1 flags that mark whether the doctor or the nurse
		/// has already been turned to face the equipment.
		/// </summary>
		private const int PARAM_PROCEDURE_TIME = 0;
		private const int PARAM_DOCTOR_CHECK = 1;
		private const int PARAM_NURSE_CHECK = 2;


        private const int INDEX_HEAD_NURSE = 0;
        private const int INDEX_HEAD_DOCTOR = 1;
		
		public override void ScriptUpdate(float deltaTime) {

			m_stateData.m_timeInState += deltaTime;

			if ( m_stateData.m_state == STATE_WAIT_FOR_CHARACTERS) {

				UpdateStateWaitForCharacters();
				
			} else 
			if ( m_stateData.m_state == STATE_PROCEDURE_PREPARE) {

				UpdateStateProcedurePrepare();
				
			} else 
			if ( m_stateData.m_state == STATE_START_PROCEDURE) {

				UpdateStateStartProcedure();
				
			} else
			if ( m_stateData.m_state == STATE_PROCEDURE_FINISHING) {

				UpdateStateProcedureFinishing();
				
			} else 
			if ( m_stateData.m_state == STATE_PROCEDURE_FINISHED) {

				UpdateStateProcedureFinished();
				
			}

		}
				
		public override void Activate() {
			
			Entity		doctor					= GetDoctor(0);
			Entity		nurse					= this.m_stateData.m_procedureScene.Nurse.GetEntity();

			TileObject	stabilization_tray		= GetEquipment(0);

			SendMessage(doctor,		new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(nurse,		new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
									
			// Cleared so that each character's arrival handling in UpdateStateWaitForCharacters
			// runs only once.
			SetParam( PARAM_DOCTOR_CHECK , 0.0f);
			SetParam( PARAM_NURSE_CHECK , 0.0f);


			// The skill level comes from the scene's employee character and the multiplier from
			// the doctor. For example, a skill of 2 and a multiplier of 1.5 store 3.0.
			float procedureTime = this.m_stateData.m_procedureScene.EmployeeCharacter.GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel( m_stateData.GetProcedure().RequiredDoctorQualifications );
			SetParam( PARAM_PROCEDURE_TIME, procedureTime * doctor.GetComponent<EmployeeComponent>().GetEfficiencyTimeMultiplier());

			doctor.GetComponent<WalkComponent>().SetDestination(
				stabilization_tray.GetAccessPosition(1, STABILIZATION_DISTANCE, 0.0f), 
				stabilization_tray.GetFloorIndex(),
				MovementType.RUNNING);
			// Reserving the access tile keeps it from being claimed by others until
			// UpdateStateProcedureFinished frees it.
			MapScriptInterface.Instance.ReserveTile( stabilization_tray.GetAccessTile(1), this, stabilization_tray.GetFloorIndex() );

			nurse.GetComponent<WalkComponent>().SetDestination(
				stabilization_tray.GetAccessPosition( 0, STABILIZATION_DISTANCE, 0.0f), 
				stabilization_tray.GetFloorIndex(),
				MovementType.RUNNING);
			MapScriptInterface.Instance.ReserveTile( stabilization_tray.GetAccessTile( 0 ), this, stabilization_tray.GetFloorIndex() );
			
			SwitchState(STATE_WAIT_FOR_CHARACTERS);
		}

		private void UpdateStateWaitForCharacters() {
			Entity doctor = GetDoctor(0);
			WalkComponent doctorWalker = doctor.GetComponent<WalkComponent>();

			Entity nurse = this.m_stateData.m_procedureScene.Nurse.GetEntity();

			WalkComponent nurseWalker = nurse.GetComponent<WalkComponent>();
					
			TileObject stabilizationTray = GetEquipment(0);

			// The flag check makes the facing and idle animation happen only on the first update
			// after the nurse stops.
			if ( !nurseWalker.IsBusy() && GetParam(PARAM_NURSE_CHECK) < 1.0f) {
				SetParam(PARAM_NURSE_CHECK, 1.0f);

				AnimModelComponent nurseAnimModelComp = nurse.GetComponent<AnimModelComponent>();
				nurse.GetComponent<AnimModelComponent>().SetDirection(stabilizationTray.GetAccessOrientation(stabilizationTray.GetAccessTile(0)));
				nurseAnimModelComp.PlayAnimation("stand_idle", true);
			}

			if ( !doctorWalker.IsBusy() && GetParam(PARAM_DOCTOR_CHECK) < 1.0f) {
				SetParam(PARAM_DOCTOR_CHECK, 1.0f);

				AnimModelComponent doctorAnimModelComp = doctor.GetComponent<AnimModelComponent>();
				doctor.GetComponent<AnimModelComponent>().SetDirection(stabilizationTray.GetAccessOrientation(stabilizationTray.GetAccessTile(1)));
				doctorAnimModelComp.PlayAnimation("stand_idle", true);
			}

			// Both characters must have stopped in the same update; either one may have just been
			// handled above.
			if ( !doctorWalker.IsBusy() && !nurseWalker.IsBusy()) {
				SwitchState(STATE_PROCEDURE_PREPARE);
			}
		}

		/// <summary>
		/// These three states each switch on their first update, so UpdateStateProcedureFinished
		/// runs on the fourth update after entering PROCEDURE_PREPARE.
		/// </summary>
		private void UpdateStateProcedurePrepare() {

			SwitchState(STATE_START_PROCEDURE);

		}
		
		private void UpdateStateStartProcedure() {

			SwitchState(STATE_PROCEDURE_FINISHING);

		}
		
		private void UpdateStateProcedureFinishing() {
			
			SwitchState(STATE_PROCEDURE_FINISHED);

		}
		/// <summary>
		/// Runs only once, because IDLE has no branch in ScriptUpdate; the finish messages are sent
		/// before the tiles are freed.
		/// </summary>
		private void UpdateStateProcedureFinished() {

			Entity		doctor	= GetDoctor(0);
			Entity		nurse	= this.m_stateData.m_procedureScene.Nurse.GetEntity();

			SendMessage( doctor,	new Message(Messages.DOCTOR_FINISHED_PROCEDURE	) );
			SendMessage( nurse,		new Message(Messages.NURSE_FINISHED_PROCEDURE	) );
			
			TileObject stabilization_tray = GetEquipment(0);

			MapScriptInterface.Instance.FreeTile( stabilization_tray.GetAccessTile(0), 
				stabilization_tray.GetFloorIndex());
			MapScriptInterface.Instance.FreeTile( stabilization_tray.GetAccessTile(1), 
				stabilization_tray.GetFloorIndex());
			
			SwitchState(STATE_IDLE);
			
		}
		
		public override bool IsIdle()
		{
			return (m_stateData.m_state == STATE_IDLE);
		}

	}
}
