/*
 * Runs one staged laparo-endo surgery as a frame-driven state machine. Each frame, ScriptUpdate
 * adds deltaTime to m_stateData.m_timeInState and calls the one UpdateState method that matches
 * the current state string. That method polls the walk, use and animation components of three
 * doctors, two nurses and the patient. It issues the next commands and calls SwitchState once its
 * wait condition holds. Activate must run first: it takes over the staff, computes skill-based
 * durations into the param slots and reserves the room. The chain ends in
 * STATE_PROCEDURE_FINISHED, which releases the room and parks the script in STATE_IDLE, the only
 * state IsIdle reports.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Holds all per-run data outside itself. The current state, time in state, procedure, scene,
	/// staff and equipment are read through m_stateData and the base-class accessors, and numeric
	/// working data lives in the indexed param slots written by SetParam. This class adds no fields
	/// of its own, so a new piece of state should become a new PARAM_ slot rather than a field.
	/// </summary>
	public class ProcedureScriptTreatmentSurgeryLaparoEndo : ProcedureScript
	{
		//States
		public const string STATE_IDLE 										= "IDLE";
		//Nurses states
		public const string STATE_NURSES_GOING_TO_WASH_HANDS 				= "NURSES_GOING_TO_WASH_HANDS";
		/// <summary>
		/// ScriptUpdate matches the string value, not the constant name, with ==, which compares
		/// string contents. Code should therefore always switch through these constants. If two
		/// constants ever shared a value, the earlier branch in the else-if chain would win and the
		/// later one would never run.
		/// </summary>
		public const string STATE_NURSES_WASHING_HANDS 						= "NURSES_WASHING_HANDS";
		public const string STATE_NURSES_GOING_TO_PPEPARE 					= "NURSES_GOING_TO_PPEPARE";
		public const string STATE_NURSES_PPEPARIRNG 						= "NURSES_PPEPARIRNG";
		public const string STATE_NURSES_GOING_TO_PREPARE_PATIENT 			= "NURSES_GOING_TO_PPEPARE_PATIENT";
		public const string STATE_NURSES_PPEPARIRNG_PATIENT 				= "NURSES_PPEPARIRNG_PATIENT";
		//Doctors states
		public const string STATE_DOCTORS_GOING_TO_WASH_HANDS 				= "DOCTORS_GOING_TO_WASH_HANDS";
		public const string STATE_DOCTORS_WASHING_HANDS						= "DOCTORS_WASHING_HANDS";
		public const string STATE_DOCTORS_GOING_TO_DRESS					= "DOCTORS_GOING_TO_DRESS";
		public const string STATE_DOCTORS_DRESSING_UP 						= "DOCTORS_DRESSING_UP";
		public const string STATE_STAFF_GOING_TO_POSITIONS					= "STAFF_GOING_TO_POSITIONS";

		/// <summary>
		/// These states form the operating phase. They follow a fixed order: anesthesia setup,
		/// scalpel, clamps, elec pen, suction pen, then the laparo-endo set.
		/// </summary>
		public const string STATE_ANESTHEZIOLOGY_MACHINE_PREPARE			= "ANESTHEZIOLOGY_MACHINE_PREPARE";
		public const string STATE_ANESTHEZIOLOGY_MACHINE_START				= "ANESTHEZIOLOGY_MACHINE_START";
		public const string STATE_ANESTHEZIOLOGY_PREPARE_PATIENT			= "ANESTHEZIOLOGY_PREPARE_PATIENT";
		public const string STATE_GIVING_SCALPEL							= "GIVING_SCALPEL_IN";
		public const string STATE_CUTTING_PATIENT							= "CUTTING_PATIENT";
		public const string STATE_GIVING_MEDICAL_CLAMPS						= "GIVING_MEDICAL_CLAMPS";
		public const string STATE_USING_MEDICAL_CLAMPS						= "USING_MEDICAL_CLAMPS";
		public const string STATE_GOING_WITH_ELEC_PEN						= "GOING_WITH_ELEC_PEN";
		public const string STATE_GIVING_ELEC_PEN							= "STATE_GIVING_ELEC_PEN";
		public const string STATE_USING_ELEC_PEN							= "USING_ELEC_PEN";
		public const string STATE_USING_SUCTION_PEN_MACHINE					= "USING_SUCTION_PEN_MACHINE";
		public const string STATE_GOING_WITH_SUCTION_PEN					= "GOING_WITH_SUCTION_PEN";
		public const string STATE_GIVING_SUCTION_PEN						= "GIVING_SUCTION_PEN";
		public const string STATE_USING_SUCTION_PEN							= "USING_SUCTION_PEN";
		public const string STATE_USING_LAPARO_ENDO_SET						= "USING_LAPARO_ENDO_SET";

		/// <summary>
		/// The _AGAIN states repeat the tool phases without any hand-over walks. Each one is timed
		/// only by m_timeInState against the surgeon or assistant duration.
		/// </summary>
		public const string STATE_USING_ELEC_PEN_AGAIN						= "USING_ELEC_PEN_AGAIN";
		public const string STATE_USING_SUCTION_PEN_AGAIN					= "USING_SUCTION_PEN_AGAIN";
		public const string STATE_USING_LAPARO_ENDO_SET_AGAIN				= "USING_LAPARO_ENDO_SET_AGAIN";
		public const string STATE_CLOSING_UP_PATIENT						= "CLOSING_UP_PATIENT";
		public const string STATE_START_END_SEQUENCE						= "START_END_SEQUENCE";

		/// <summary>
		/// In the PART_STAFF states the surgeon, the assistant doctor and the surgery nurse undress
		/// and wash while the anesthesiologist and the assistant nurse stay with the patient.
		/// </summary>
		public const string STATE_PART_STAFF_GOING_TO_UNDRESS				= "PART_STAFF_GOING_TO_UNDRESS";
		public const string STATE_PART_STAFF_UNDRESSING_UP					= "PART_STAFF_UNDRESSING_UP";
		public const string STATE_PART_STAFF_GOING_TO_WASH					= "PART_STAFF_GOING_TO_WASH";
		public const string STATE_PART_STAFF_WASHING						= "PART_STAFF_WASHING";

		public const string STATE_WAKE_UP_PATIENT							= "WAKE_UP_PATIENT";
		public const string STATE_GOING_TO_UNCOVER_PATIENT					= "GOING_TO_UNCOVER_PATIENT";
		public const string STATE_UNCOVER_PATIENT							= "UNCOVER_PATIENT";
		public const string STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE			= "TURN_OFF_ANESTEZIOLOGY_MACHINE";

		/// <summary>
		/// In the REST_STAFF states the anesthesiologist and the assistant nurse undress and wash
		/// after the patient has been woken and uncovered.
		/// </summary>
		public const string STATE_REST_STAFF_GOING_TO_UNDRESS				= "REST_STAFF_GOING_TO_UNDRESS";
		public const string STATE_REST_STAFF_UNDRESSING_UP					= "REST_STAFF_UNDRESSING_UP";
		public const string STATE_REST_STAFF_GOING_TO_WASH					= "REST_STAFF_GOING_TO_WASH";
		public const string STATE_REST_STAFF_WASHING						= "STATE_REST_STAFF_WASHING";

		/// <summary>
		/// The assistant nurse returns beside the bed before the finished state hands the patient
		/// to her.
		/// </summary>
		public const string STATE_ASSISTANT_NURSE_GOING_TO_WAIT				= "ASSISTANT_NURSE_GOING_TO_WAIT";
		public const string STATE_PROCEDURE_FINISHED 						= "PROCEDURE_FINISHED";

		/// <summary>
		/// These are indices passed to GetEquipment. Indices 0 and 1 are used directly by the cover
		/// and hole helpers, which name them left and right. GetEquipment(0) also supplies the
		/// floor index for every bed-relative destination.
		/// </summary>
		const int SINK_ONE				= 2;
		const int SINK_TWO 				= 3;
		const int SINK_THREE			= 4;
		const int SCRUBS_SHELF_ONE		= 5;
		const int SCRUBS_SHELF_TWO		= 6;
		const int SCRUBS_SHELF_THREE	= 7;
		const int WARMING_CABINET		= 8;
		const int EQUIPMENT_CABINET		= 9;
		const int SURGERY_INSTRUMENTS	= 10;
		const int ELECTRO_MACHINE		= 11;
		const int STOOL					= 12;
		const int ANESTHETIC_MACHINE	= 13;
		const int DEFIBBRILATOR			= 14;
		const int SUCTION_MACHINE		= 15;
		const int MONITOR				= 16;

		/// <summary>
		/// Param slots hold floats through SetParam and GetParam. Slots 0 to 3 keep skill levels,
		/// slots 4 to 9 are 0/1 once-flags, and slots 10 to 12 are durations in seconds compared
		/// against m_timeInState.
		/// </summary>
		const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL		= 0;
		const int PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL	= 1;
		const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL	= 2;
		const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL		= 3;

		/// <summary>
		/// Each flag guards a one-shot action inside a state that is polled every frame. An action
		/// runs while the flag is below 1 and sets it to 1, so it fires on the first eligible frame
		/// only. A state that reuses a flag must reset it to 0 beforehand.
		/// </summary>
		const int PARAM_MAIN_SURGEON_CHECK				= 4;
		const int PARAM_ASSISTANT_SURGEON_CHECK			= 5;
		const int PARAM_ANESTHEZIOLOGIST_CHECK			= 6;
		const int PARAM_SURGERY_NURSE_CHECK				= 7;
		/// <summary>
		/// The two assistant-nurse flags are shared by several states. ACTION_1 is reset whenever
		/// she is sent on a new walk, so that CheckAsistantNurseWalk fires again when she arrives.
		/// </summary>
		const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 	= 8;
		const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2	= 9;

		/// <summary>
		/// Activate fills these from GetActionTime. The surgeon time gates cutting and both
		/// laparo-endo phases. The assistant time gates clamps, both elec pen phases, both suction
		/// pen phases and closing up. The anesthesiologist time gates only the machine preparation.
		/// </summary>
		const int PARAM_SURGERY_MAIN_SURGEON_TIME		= 10;
		const int PARAM_SURGERY_ASSISTANT_DOCTOR_TIME	= 11;
		const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME	= 12;

		/// <summary>
		/// These indices are for GetDoctor. The nurse indices below form a separate index space, so
		/// 0 is the surgeon here but the surgery nurse for GetNurse.
		/// </summary>
		const int SURGEON								= 0;
		const int ANESTHESIOLOGIST						= 1;
		const int ASSISTANT								= 2;

		/// <summary>
		/// These indices are for GetNurse. SURGERY_NURSE works at the bed and the instruments,
		/// while ASSISTANT_NURSE runs between machines and covers the patient.
		/// </summary>
		const int SURGERY_NURSE							= 0;
		const int ASSISTANT_NURSE						= 1;



		/// <summary>
		/// This constructor does nothing. All setup waits until Activate runs, once the base class
		/// can resolve staff and equipment.
		/// </summary>
		public ProcedureScriptTreatmentSurgeryLaparoEndo()
		{

		}
		/// <summary>
		/// Advances the procedure by one frame. Exactly one branch runs per call, and STATE_IDLE
		/// has no branch, so after the procedure ends this call only keeps adding to m_timeInState.
		/// </summary>
		public override void ScriptUpdate( float deltaTime )
		{
			// Time is added before dispatch, so a state's timer checks see the current frame
			// included. For example, with a 3 s threshold and 0.5 s frames, the check first passes
			// on the seventh frame in that state, when the total reaches 3.5.
			m_stateData.m_timeInState += deltaTime;

			//Nurses states
			if( m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS ) //OK
			{
				UpdateStateNursesGoingToWashHands();
			}
			else if( m_stateData.m_state == STATE_NURSES_WASHING_HANDS ) //OK
			{
				UpdateStateNursesWashingHands();
			}
			else if( m_stateData.m_state == STATE_NURSES_GOING_TO_PPEPARE ) //OK
			{
				UpdateStateNursesGoingToPrepare();
			}
			else if( m_stateData.m_state == STATE_NURSES_PPEPARIRNG ) //OK
			{
				UpdateStateNursesPreparing();
			}
			else if( m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT ) //OK
			{
				UpdateStateNursesGoingToPreparePatient();
			}
			else if( m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT ) //OK
			{
				UpdateStateNursesPreparingPatient();
			}

			//Doctors states
			else if( m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS ) //OK
			{
				UpdateStateDoctorsGoingToWashHands();
			}
			else if( m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS ) //OK
			{
				UpdateStateDoctorsWashingHands();
			}
			else if( m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS ) //OK
			{
				UpdateStateDoctorsGoingToDress();
			}
			else if( m_stateData.m_state == STATE_DOCTORS_DRESSING_UP ) //OK
			{
				UpdateStateDoctorsDressingUp();
			}
			else if( m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS ) //OK
			{
				UpdateStateStaffGoingToPositions();
			}
			else if( m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE ) //OK
			{
				UpdateStateAnestheziologyMachinePrepare();
			}
			else if( m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START ) //OK
			{
				UpdateStateAnestheziologyMachineStart();
			}
			else if(m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT ) //OK
			{
				UpdateStateAnestheziologyPatientPrepare();
			}
			else if( m_stateData.m_state == STATE_GIVING_SCALPEL ) //OK
			{
				UpdateStateGivingScalpel();
			}
			else if( m_stateData.m_state == STATE_CUTTING_PATIENT ) //OK
			{
				UpdateStateCuttingPatient();
			}
			else if( m_stateData.m_state == STATE_GIVING_MEDICAL_CLAMPS ) //OK
			{
				UpdateStateGivingMedicalClamps();
			}
			else if( m_stateData.m_state == STATE_USING_MEDICAL_CLAMPS ) //OK
			{
				UpdateStateUsingMedicalClamps();
			}
			else if( m_stateData.m_state == STATE_GOING_WITH_ELEC_PEN ) //OK
			{
				UpdateStateGoingWithElecPen();
			}
			else if( m_stateData.m_state == STATE_GIVING_ELEC_PEN )
			{
				UpdateStateGivingElecPen();
			}
			else if( m_stateData.m_state == STATE_USING_ELEC_PEN ) //OK
			{
				UpdateStateUsingElecPen();
			}
			else if( m_stateData.m_state == STATE_USING_SUCTION_PEN_MACHINE ) //OK
			{
				UpdateStateUsingSuctionPenMachine();
			}
			else if( m_stateData.m_state == STATE_GOING_WITH_SUCTION_PEN ) //OK
			{
				UpdateStateGoingWithSuctionPen();
			}
			else if( m_stateData.m_state == STATE_GIVING_SUCTION_PEN )
			{
				UpdateStateGivingSuctionPen();
			}
			else if( m_stateData.m_state == STATE_USING_SUCTION_PEN ) //OK
			{
				UpdateStateUsingSuctionPen();
			}
			else if( m_stateData.m_state == STATE_USING_LAPARO_ENDO_SET ) //OK
			{
				UpdateStateUsingLaparoEndoSet();
			}
			else if(m_stateData.m_state == STATE_USING_ELEC_PEN_AGAIN ) // SECOND OP // OK
			{
				UpdateStateUsingElecPenAgain();
			}
			else if( m_stateData.m_state == STATE_USING_SUCTION_PEN_AGAIN ) // SECOND OP // OK
			{
				UpdateStateUsingSuctionPenAgain();
			}
			else if( m_stateData.m_state == STATE_USING_LAPARO_ENDO_SET_AGAIN ) // SECOND OP // OK
			{
				UpdateStateUsingLaparoEndoSetAgain();
			}
			else if( m_stateData.m_state == STATE_CLOSING_UP_PATIENT ) //OK
			{
				UpdateStateClosingUpPatient();
			}
			else if( m_stateData.m_state == STATE_START_END_SEQUENCE ) //OK
			{
				UpdateStateStartEndSequence();
			}

			//Undress states
			else if( m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS ) //OK
			{
				UpdateStatePartStaffGoingToUndress();
			}
			else if( m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP ) //OK
			{
				UpdateStatePartStaffUndressingUp();
			}
			else if( m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH ) //OK
			{
				UpdateStatePartStaffGoingToWash();
			}
			else if( m_stateData.m_state == STATE_PART_STAFF_WASHING ) //OK
			{
				UpdateStatePartStaffWashing();
			}

			//Wake-up states & Uncovering patient states
			else if( m_stateData.m_state == STATE_WAKE_UP_PATIENT ) //OK
			{
				UpdateStateWakeUpPatient();
			}
			else if( m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT ) //OK
			{
				UpdateStateGoingToUncoverPatient();
			}
			else if( m_stateData.m_state == STATE_UNCOVER_PATIENT ) //OK
			{
				UpdateStateUncoverPatient();
			}
			else if( m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE ) //OK
			{
				UpdateStateTurnOffAnesteziologyMachine();
			}

			//Second undress states
			else if( m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS ) //OK
			{
				UpdateStateRestStaffGoingToUndress();
			}
			else if( m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP ) //OK
			{
				UpdateStateRestStaffUndressingUp();
			}
			else if( m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH ) //OK
			{
				UpdateStateRestStaffGoingToWash();
			}
			else if( m_stateData.m_state == STATE_REST_STAFF_WASHING ) //OK
			{
				UpdateStateRestStaffWashing();
			}
			else if( m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT) //OK
			{
				UpdateStateAssistanNurseGoingToWait();
			}
			else if( m_stateData.m_state == STATE_PROCEDURE_FINISHED ) // OK
			{
				// This state runs its body once, because it ends by switching to STATE_IDLE.
				UpdateStateProcedureFinished();
			}
		}
		/// <summary>
		/// Sets up the run and must be called before ScriptUpdate. It takes all five staff members
		/// off their normal behaviour, starts the nurses walking, stores skill levels and durations
		/// in the param slots, and reserves the room for this script.
		/// </summary>
		public override void Activate() //OK
		{
			//Getting staff
			GLib.Entity doctor = GetDoctor(SURGEON);
			// The staff role is fixed by index. Whichever doctor the base class maps to ASSISTANT
			// becomes the assistant surgeon throughout the run.
			GLib.Entity asistantDoctor = GetDoctor(ASSISTANT);
			GLib.Entity anesteziologist = GetDoctor(ANESTHESIOLOGIST);

			// OVERRIDE_BY_PROCEDURE_SCRIPT is sent to every participant before any walk command.
			// The matching release messages go out later, DOCTOR_FINISHED_PROCEDURE and
			// NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT, staggered by role.
			SendMessage(doctor,new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(asistantDoctor,new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(anesteziologist,new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);

			SendMessage(nurse1,new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(nurse2,new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			//Sending nurses to the sinks
			TileObject sink = GetEquipment(SINK_ONE);
			// The nurses walk to separate sinks and reserve them.
			// UpdateStateNursesGoingToWashHands starts using each sink once its nurse stops
			// walking.
			TileObject sink2 = GetEquipment(SINK_TWO);

			WalkComponent nurse1WalkComponent = nurse1.GetComponent<WalkComponent>();
			WalkComponent nurse2WalkComponent = nurse2.GetComponent<WalkComponent>();
			UseComponent nurse1UseComponent = nurse1.GetComponent<UseComponent>();
			UseComponent nurse2UseComponent = nurse2.GetComponent<UseComponent>();

			nurse1WalkComponent.SetDestination(sink.GetDefaultUsePosition(),sink.GetFloorIndex(), MovementType.WALKING);
			nurse1UseComponent.ReserveObject(sink);

			nurse2WalkComponent.SetDestination(sink2.GetDefaultUsePosition(),sink2.GetFloorIndex(), MovementType.WALKING);
			nurse2UseComponent.ReserveObject(sink2);

			//Calculate skills

			//Main surgeon procedure skill
			float skillMainSurgeonProc = doctor.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
			// The surgeon's skill is looked up under the DatabaseID of entry 0 of the procedure's
			// RequiredDoctorQualifications. The same key is used later to award the surgeon's
			// skill points, so both must stay in step.
			SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL,skillMainSurgeonProc);

			//Assistent surgeon procedure skill
			float skillAssistantProc = asistantDoctor.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString());
			// The assistant's skill comes from entry 2 of RequiredDoctorQualifications.
			// UpdateStatePartStaffWashing awards skill points to the same entry.
			SetParam(PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL,skillAssistantProc);

			//Anesteziologist procedure skill
			float skillAnesteziologist = anesteziologist.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
			// The anesthesiologist and surgery nurse skills use fixed skill ids, not procedure
			// data. These are the same ids whose points are later raised by 30.
			SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL,skillAnesteziologist);

			//Nurse procedure skill
			float skillNurse = nurse1.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
			// Only the surgery nurse's skill is stored. The assistant nurse gets no duration or
			// skill slot, and her timing comes entirely from walking, use and animation
			// completion.
			SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL,skillNurse);

			//Calculate surgery times

			SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME,GetActionTime(doctor,10,skillMainSurgeonProc));
			// Each duration is computed by GetActionTime from the employee, a base value and the
			// skill read above. The base value is 10 for the surgeon and 8 for the assistant and
			// the anesthesiologist. If, say, the surgeon's result is 12, cutting and each
			// laparo-endo phase last until m_timeInState exceeds 12 seconds.
			SetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME,GetActionTime(asistantDoctor,8,skillAssistantProc));
			SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME,GetActionTime(anesteziologist,8,skillAnesteziologist));

			// The room is reserved only if its entity resolves. UpdateStateProcedureFinished
			// clears the reservation under the same null check.
			if(m_stateData.m_procedureScene.m_room.GetEntity() != null){
				m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = (GLib.EntityIDPointer<GLib.Entity>) this;
			}
			// The script always starts with the nurses walking. The doctors stay idle under
			// override until UpdateStateNursesPreparingPatient calls CallDoctors.
			SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS);
		}
		/// <summary>
		/// Starts each nurse's sink use the first frame she stands still, and moves on once both
		/// have stopped walking. Because the exit check tests only walking, the state can switch on
		/// the same frame the second nurse's use starts.
		/// </summary>
		private void UpdateStateNursesGoingToWashHands() //OK
		{
			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			WalkComponent walkComponent1 = nurse1.GetComponent<WalkComponent>();
			UseComponent useComponent1 = nurse1.GetComponent<UseComponent>();

			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			WalkComponent walkComponent2 = nurse2.GetComponent<WalkComponent>();
			UseComponent useComponent2 = nurse2.GetComponent<UseComponent>();

			// The once-flag stops SINGLE_USE from being started again after the first wash
			// finishes. Without it, a nurse who finished early could wash repeatedly while the
			// other nurse is still walking.
			if(!walkComponent1.IsBusy() && !useComponent1.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1){
				SetParam(PARAM_SURGERY_NURSE_CHECK,1);
				useComponent1.Activate(UseComponentMode.SINGLE_USE );
			}

			if(!walkComponent2.IsBusy() && !useComponent2.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1){
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,1);
				useComponent2.Activate( UseComponentMode.SINGLE_USE );
			}
			//Idle state for nurses
			NursesIdleStateCheck();
			// Switch state only when both nurses are no longer walking
			if(!walkComponent1.IsBusy() && !walkComponent2.IsBusy()){
				// Both flags are cleared on exit because their slots are reused.
				// PARAM_SURGERY_NURSE_CHECK guards the surgery nurse's positioning, and ACTION_1
				// drives CheckAsistantNursePreparingPatient and CheckAsistantNurseWalk.
				SetParam(PARAM_SURGERY_NURSE_CHECK,0);
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,0);
				SwitchState(STATE_NURSES_WASHING_HANDS);
			}
		}
		/// <summary>
		/// Waits until neither nurse's UseComponent is busy, which means both single washes are
		/// done. It then sends the surgery nurse to scrubs shelf one and the assistant nurse to
		/// shelf two, each reserved.
		/// </summary>
		private void UpdateStateNursesWashingHands() //OK
		{
			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			UseComponent useComponent1 = nurse1.GetComponent<UseComponent>();
			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			UseComponent useComponent2 = nurse2.GetComponent<UseComponent>();
			NursesIdleStateCheck(); //Idle state for nurses
			if(!useComponent1.IsBusy() && !useComponent2.IsBusy()){
				TileObject  cabinet = GetEquipment(SCRUBS_SHELF_ONE);
				TileObject  cabinet2  = GetEquipment(SCRUBS_SHELF_TWO);
				nurse1.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(),cabinet.GetFloorIndex(), MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject(cabinet);

				nurse2.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(),cabinet2.GetFloorIndex(), MovementType.WALKING);
				nurse2.GetComponent<UseComponent>().ReserveObject(cabinet2);
				SwitchState(STATE_NURSES_GOING_TO_PPEPARE);
			}
		}
		/// <summary>
		/// Starts each nurse's shelf use once she has arrived. This state has no once-flag, so the
		/// only guard against a restart is that the nurse is not currently using.
		/// </summary>
		private void UpdateStateNursesGoingToPrepare() //OK
		{
			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			WalkComponent walkComponent1 = nurse1.GetComponent<WalkComponent>();
			UseComponent useComponent1 = nurse1.GetComponent<UseComponent>();

			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			WalkComponent walkComponent2 = nurse2.GetComponent<WalkComponent>();
			UseComponent useComponent2 = nurse2.GetComponent<UseComponent>();

			if(!walkComponent1.IsBusy() && !useComponent1.IsUsing()){
				useComponent1.Activate(UseComponentMode.SINGLE_USE);
			}
			if(!walkComponent2.IsBusy() && !useComponent2.IsUsing()){
				useComponent2.Activate(UseComponentMode.SINGLE_USE);
			}
			NursesIdleStateCheck(); //Idle state for nurses
			if(!walkComponent1.IsBusy() && !walkComponent2.IsBusy()){
				SwitchState(STATE_NURSES_PPEPARIRNG);
			}
		}
		/// <summary>
		/// Continues only when neither nurse is using her shelf. It then forces both into surgical
		/// clothing and sends them on to the cabinets.
		/// </summary>
		private void UpdateStateNursesPreparing() //OK
		{
			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			UseComponent useComponent1 = nurse1.GetComponent<UseComponent>();
			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			UseComponent useComponent2 = nurse2.GetComponent<UseComponent>();
			NursesIdleStateCheck(); //Idle state for nurses
			if(!useComponent1.IsUsing() && !useComponent2.IsUsing()){
				//Moving to warming cabinet
				TileObject  cabinet = GetEquipment(EQUIPMENT_CABINET);
				// The surgery nurse goes to the equipment cabinet and the assistant nurse to the
				// warming cabinet.
				TileObject  cabinet2  = GetEquipment(WARMING_CABINET);

				nurse1.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(),cabinet.GetFloorIndex(),MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject(cabinet);


				// The clothing colour comes from the surgery nurse's department surgery dress
				// code. Both nurses here, and all three doctors in UpdateStateDoctorsDressingUp,
				// share this one colour.
				GameDBColor clothingColor = nurse1.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];

				// The surgery nurse gets the surgeon style and the assistant nurse gets scrubs.
				// Each array lists a female and a male style, and AnimModelComponent chooses
				// between them.
				nurse1.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, clothingColor );
				nurse2.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, clothingColor );

				nurse2.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(),cabinet2.GetFloorIndex(),MovementType.WALKING);
				nurse2.GetComponent<UseComponent>().ReserveObject(cabinet2);
				SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT);
			}
		}
		/// <summary>
		/// Starts each cabinet use on arrival, in the same pattern as
		/// UpdateStateNursesGoingToPrepare, and waits until both nurses have stopped walking.
		/// </summary>
		private void UpdateStateNursesGoingToPreparePatient() //OK
		{
			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			WalkComponent walkComponent1 = nurse1.GetComponent<WalkComponent>();
			UseComponent useComponent1 = nurse1.GetComponent<UseComponent>();

			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			WalkComponent walkComponent2 = nurse2.GetComponent<WalkComponent>();
			UseComponent useComponent2 = nurse2.GetComponent<UseComponent>();

			if(!walkComponent1.IsBusy() && !useComponent1.IsUsing()){
				useComponent1.Activate(UseComponentMode.SINGLE_USE);
			}
			if(!walkComponent2.IsBusy() && !useComponent2.IsUsing()){
				useComponent2.Activate(UseComponentMode.SINGLE_USE);
			}
			NursesIdleStateCheck(); //Idle state for nurses
			if(!walkComponent1.IsBusy() && !walkComponent2.IsBusy()){
				SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT);
			}
		}
		/// <summary>
		/// Once neither nurse is using her cabinet, this state moves the procedure from the nurses'
		/// phase to the doctors' phase.
		/// </summary>
		private void UpdateStateNursesPreparingPatient() //OK
		{
			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			UseComponent useComponent1 = nurse1.GetComponent<UseComponent>();
			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			UseComponent useComponent2 = nurse2.GetComponent<UseComponent>();
			NursesIdleStateCheck(); //Idle state for nurses
			if(!useComponent1.IsUsing() && !useComponent2.IsUsing()){
				// The doctors are called only now, so they start washing after the nurses are
				// dressed and the patient preparation is done.
				CallDoctors();
				TileObject surgeryInstruments = GetEquipment(SURGERY_INSTRUMENTS);
				nurse1.GetComponent<WalkComponent>().SetDestination(surgeryInstruments.GetDefaultUsePosition(),surgeryInstruments.GetFloorIndex(), MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject(surgeryInstruments);
				// The assistant nurse is sent to the main surgeon's bed spot without reserving
				// anything. AsssignPosition turns the bed-relative slot into a map position, and
				// the floor index is taken from equipment 0.
				nurse2.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
				SwitchState( STATE_DOCTORS_GOING_TO_WASH_HANDS );
			}
		}
		/// <summary>
		/// Sends the surgeon, the assistant and the anesthesiologist to sinks one, two and three
		/// and reserves each sink. Their use starts in UpdateStateDoctorsGoingToWashHands.
		/// </summary>
		private void CallDoctors(){ //OK
			GLib.Entity doctor =  GetDoctor(SURGEON);
			GLib.Entity doctor2 =  GetDoctor(ASSISTANT);
			GLib.Entity doctor3 =  GetDoctor(ANESTHESIOLOGIST);

			TileObject  cabinet = GetEquipment(SINK_ONE);
			TileObject  cabinet2  = GetEquipment(SINK_TWO);
			TileObject  cabinet3  = GetEquipment(SINK_THREE);

			doctor.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(),cabinet.GetFloorIndex(),MovementType.WALKING);
			doctor.GetComponent<UseComponent>().ReserveObject(cabinet);

			doctor2.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(),cabinet2.GetFloorIndex(),MovementType.WALKING);
			doctor2.GetComponent<UseComponent>().ReserveObject(cabinet2);

			doctor3.GetComponent<WalkComponent>().SetDestination(cabinet3.GetDefaultUsePosition(),cabinet3.GetFloorIndex(),MovementType.WALKING);
			doctor3.GetComponent<UseComponent>().ReserveObject(cabinet3);
		}
		/// <summary>
		/// Waits for three doctors and the surgery nurse to arrive and for the patient's
		/// hospitalization state to reach BeingTreated. It then has the assistant nurse cover the
		/// patient.
		/// </summary>
		private void UpdateStateDoctorsGoingToWashHands(){ //OK
			// Runs every frame while the doctors walk. When the assistant nurse reaches the bed,
			// it turns her toward the bed once and raises her alert bubble once the patient is
			// being treated.
			CheckAsistantNursePreparingPatient(); //Interrupt scrubs check
			GLib.Entity doctor = GetDoctor(SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent>();
			UseComponent use1 = doctor.GetComponent<UseComponent>();

			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			WalkComponent walk2 = doctor2.GetComponent<WalkComponent>();
			UseComponent use2 = doctor2.GetComponent<UseComponent>();

			GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent walk3 = doctor3.GetComponent<WalkComponent>();
			UseComponent use3 = doctor3.GetComponent<UseComponent>();

			GLib.Entity nurse = GetNurse(SURGERY_NURSE);
			WalkComponent walkN = nurse.GetComponent<WalkComponent>();
			UseComponent useN = nurse.GetComponent<UseComponent>();

			// UNTIL_INTERRUPTED keeps each doctor at the sink until a later state calls Interrupt.
			// The washing time is therefore set by UpdateStateDoctorsWashingHands, not by the
			// sink.
			if(!walk1.IsBusy() && !use1.IsUsing()){
				use1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk2.IsBusy() && !use2.IsUsing()){
				use2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk3.IsBusy() && !use3.IsUsing()){
				use3.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			// The surgery nurse was sent to the surgery instruments in
			// UpdateStateNursesPreparingPatient and starts using them here.
			// UpdateStateDoctorsGoingToDress releases her from them.
			if(!walkN.IsBusy() && !useN.IsUsing()){
				useN.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent hospitalizationComponent = patient.GetComponent<HospitalizationComponent>();
			// The assistant nurse's position is not part of this check. If the patient never
			// reaches BeingTreated, the procedure stays in this state even with all staff in
			// place.
			if(!walk1.IsBusy() && !walk2.IsBusy() && !walk3.IsBusy() && !walkN.IsBusy() && hospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated){
				//Starting prepare sequence
				GLib.Entity nurse1 = GetNurse(ASSISTANT_NURSE);
				AnimModelComponent animComp = nurse1.GetComponent<AnimModelComponent>();
				// This is queued, not played, so UpdateStateDoctorsWashingHands can tell when it
				// ends by polling IsIdle on her animation.
				animComp.QueueAnimation("cover_patient", false, true );//Cover patient alone
				SwitchState(STATE_DOCTORS_WASHING_HANDS);
			}
		}
		/// <summary>
		/// Releases the surgeon as soon as the cover animation ends, and releases the other two
		/// doctors after 3 seconds in this state. Only the 3-second check leads to the next state.
		/// </summary>
		private void UpdateStateDoctorsWashingHands(){ //OK
			GLib.Entity nurse1 = GetNurse(ASSISTANT_NURSE);
			AnimModelComponent anim1 = nurse1.GetComponent<AnimModelComponent>();

			// This block applies the covered frames and sends the surgeon to scrubs shelf one. It
			// is not once-flagged and runs on every frame in which her animation reports idle.
			if(anim1.IsIdle()){
				CoverPatient();
				anim1.PlayAnimation("stand_look_idle",true);
				GLib.Entity doctor = GetDoctor(SURGEON);
				doctor.GetComponent<UseComponent>().Interrupt();
				doctor.GetComponent<WalkComponent>().SetDestination(GetEquipment(SCRUBS_SHELF_ONE).GetDefaultUsePosition(),GetEquipment(SCRUBS_SHELF_ONE).GetFloorIndex(), MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(GetEquipment(SCRUBS_SHELF_ONE));
			}
			// If the cover animation is still running after 3 seconds, the state switches with the
			// surgeon still held at sink one. He is then only released once the assistant nurse's
			// animation reports idle.
			if(m_stateData.m_timeInState>3){
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				doctor2.GetComponent<UseComponent>().Interrupt();
				GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
				doctor3.GetComponent<UseComponent>().Interrupt();

				TileObject  cabinet2 = GetEquipment(SCRUBS_SHELF_TWO);
				TileObject  cabinet3 = GetEquipment(SCRUBS_SHELF_THREE);
				doctor2.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(),cabinet2.GetFloorIndex(),MovementType.WALKING);
				doctor2.GetComponent<UseComponent>().ReserveObject(cabinet2);
				doctor3.GetComponent<WalkComponent>().SetDestination(cabinet3.GetDefaultUsePosition(),cabinet3.GetFloorIndex(),MovementType.WALKING);
				doctor3.GetComponent<UseComponent>().ReserveObject(cabinet3);

				SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
			}

		}
		/// <summary>
		/// Releases the surgery nurse from the instruments and starts each doctor's shelf use on
		/// arrival. It moves on when all three doctors have stopped walking.
		/// </summary>
		private void UpdateStateDoctorsGoingToDress(){ //OK
			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			UseComponent usenurse1 = nurse1.GetComponent<UseComponent>();

			TileObject sinkEq = GetEquipment(SURGERY_INSTRUMENTS);
			if( usenurse1.IsUsing(sinkEq) ){ //Ensure nurse will move once - sometimes was stuck
				usenurse1.Interrupt();
				// Frame 1 of the instruments' animation is forced when she leaves them.
				// UpdateStateClosingUpPatient later forces frame 0.
				sinkEq.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				AnimModelComponent animn = nurse1.GetComponent<AnimModelComponent>();
				animn.PlayAnimation( "stand_look_idle", true );
			}
				
			GLib.Entity doctor = GetDoctor(SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent>();
			UseComponent use1 = doctor.GetComponent<UseComponent>();

			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			WalkComponent walk2 = doctor2.GetComponent<WalkComponent>();
			UseComponent use2 = doctor2.GetComponent<UseComponent>();

			GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent walk3 = doctor3.GetComponent<WalkComponent>();
			UseComponent use3 = doctor3.GetComponent<UseComponent>();

			if(!walk1.IsBusy() && !use1.IsUsing()){
				use1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk2.IsBusy() && !use2.IsUsing()){
				use2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk3.IsBusy() && !use3.IsUsing()){
				use3.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk1.IsBusy() && !walk2.IsBusy() && !walk3.IsBusy()){
				SwitchState(STATE_DOCTORS_DRESSING_UP);
			}

		}
		/// <summary>
		/// After 3 seconds of dressing, this state releases the doctors, forces their surgical
		/// clothing and sends all staff to their operating positions.
		/// </summary>
		private void UpdateStateDoctorsDressingUp(){ //OK
			if(m_stateData.m_timeInState>3){

				GLib.Entity doctor = GetDoctor(SURGEON);
				doctor.GetComponent<UseComponent>().Interrupt();

				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				doctor2.GetComponent<UseComponent>().Interrupt();

				GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
				doctor3.GetComponent<UseComponent>().Interrupt();

				GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
				GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
				WalkComponent walki2 = nurse2.GetComponent<WalkComponent>();

				// The colour is read from the surgery nurse's department, the same source used
				// when the nurses changed.
				GameDBColor clothingColor = nurse1.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];

				// Surgeon and assistant get the surgeon style. The anesthesiologist gets scrubs,
				// the same as the assistant nurse.
				doctor.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, clothingColor );
				doctor2.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON" }, clothingColor );
				doctor3.GetComponent<AnimModelComponent>().ForceClothingStyle( new string[] { "CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS" }, clothingColor );


				// The bed slots come from the procedure's BedPositionsStaff. The anesthesiologist
				// uses the stool and the assistant nurse uses the defibrillator.
				TileObject defibrilator = GetEquipment(DEFIBBRILATOR);
				TileObject stool = GetEquipment(STOOL);

				//Surgeon 
				doctor.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
				//Asistent
				doctor2.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
				//Anesteziologist - siting
				doctor3.GetComponent<UseComponent>().ReserveObject(stool);
				// The stool is reserved before GoSit, matching the reserve-then-move order used
				// for every other object in this script.
				doctor3.GetComponent<WalkComponent>().GoSit(stool,MovementType.WALKING);
				//Surgery nurse 
				nurse1.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				// The assistant nurse reserves the defibrillator. UpdateStateStaffGoingToPositions
				// starts using it, and UpdateStateAnestheziologyPatientPrepare interrupts her
				// there.
				walki2.SetDestination(defibrilator.GetDefaultUsePosition(),defibrilator.GetFloorIndex(),MovementType.WALKING);
				nurse2.GetComponent<UseComponent>().ReserveObject(defibrilator);
				SwitchState(STATE_STAFF_GOING_TO_POSITIONS);  //Staff eof to posions
			}
		}
		/// <summary>
		/// As each person arrives, this state gives them a stance and facing once. It moves on only
		/// when all five have stopped walking.
		/// </summary>
		private void UpdateStateStaffGoingToPositions(){ //OK
			GLib.Entity doctor = GetDoctor(SURGEON);
			WalkComponent walkc1 = doctor.GetComponent<WalkComponent>();

			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			WalkComponent walkc2 = doctor2.GetComponent<WalkComponent>();

			GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent walkc3 = doctor3.GetComponent<WalkComponent>();

			GLib.Entity nurse = GetNurse(SURGERY_NURSE);
			WalkComponent walkcn = nurse.GetComponent<WalkComponent>();

			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			WalkComponent walkicn = nurse2.GetComponent<WalkComponent>();
			UseComponent useicn = nurse2.GetComponent<UseComponent>();


			
			// These flags are never reset to 0 in this class. If this state were entered a second
			// time in a run, none of these stance changes would play again.
			if(!walkc1.IsBusy() && GetParam(PARAM_MAIN_SURGEON_CHECK) < 1 ){
				SetParam(PARAM_MAIN_SURGEON_CHECK,1);
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery",true);
				// AsssignOrientation gives the facing that belongs to the same bed slot the person
				// walked to. Changing one without the other would leave staff facing away from the
				// table.
				doctor.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
			}
			if(!walkc2.IsBusy() && GetParam(PARAM_ASSISTANT_SURGEON_CHECK) < 1){
				SetParam(PARAM_ASSISTANT_SURGEON_CHECK,1);
				doctor2.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery",true);
				doctor2.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition));
			}
			if(!walkc3.IsBusy() && GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1){
				SetParam(PARAM_ANESTHEZIOLOGIST_CHECK,1);
				// The sitting typing loop is queued after the sit-in animation, so the
				// anesthesiologist works the console until UpdateStateAnestheziologyMachinePrepare
				// queues sit_type_out.
				doctor3.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true );
				doctor3.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false );
			}
			if(!walkcn.IsBusy() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1){
				SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
				nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				nurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
			}
			// The assistant nurse's defibrillator use has no flag. Her IsUsing check prevents a
			// restart until she is interrupted.
			if(!walkicn.IsBusy() && !useicn.IsUsing()){
				useicn.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if(!walkc1.IsBusy() && !walkcn.IsBusy() && !walkc2.IsBusy() && !walkc3.IsBusy() && !walkicn.IsBusy()){
				SwitchState( STATE_ANESTHEZIOLOGY_MACHINE_PREPARE );
			}
		}
		/// <summary>
		/// Keeps the anesthesiologist typing for PARAM_SURGERY_ANESTHEZIOLOGIST_TIME seconds. It
		/// then queues his exit animation and sets the anesthetic machine to frame 1.
		/// UpdateStateTurnOffAnesteziologyMachine later resets it to frame 0.
		/// </summary>
		private void UpdateStateAnestheziologyMachinePrepare(){ //OK
			if(m_stateData.m_timeInState>GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME)){ // OK
				GLib.Entity anesz = GetDoctor(ANESTHESIOLOGIST);
				anesz.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true ); //Leaving machine
				TileObject  anesMachine = GetEquipment(ANESTHETIC_MACHINE);
				anesMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START);
			}
		}
		/// <summary>
		/// Waits for the sit_type_out animation to finish. It then keeps him seated facing the same
		/// way and queues a relax-at-PC sequence whose end gates the next state.
		/// </summary>
		private void UpdateStateAnestheziologyMachineStart(){ //OK
			GLib.Entity anesz = GetDoctor(ANESTHESIOLOGIST);
			AnimModelComponent animAnesz = anesz.GetComponent<AnimModelComponent>();
			if(animAnesz.IsIdle()){
				// The sitting direction is forced to his current model direction, so the new
				// sitting animations do not turn him. AnesteziologistMachineCheck and
				// AnesteziologistPatientCheck do the same before queueing.
				anesz.GetComponent<WalkComponent>().ForceSittingDirection(anesz.GetComponent<AnimModelComponent>().m_state.m_direction);
				anesz.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true );
				anesz.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false );
				anesz.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, true );
				SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
			}
		}
		/// <summary>
		/// When the anesthesiologist's PC sequence ends, this state intubates the patient, turns on
		/// the room lights, sends the assistant nurse to the electro machine and starts the scalpel
		/// hand-over between the surgery nurse and the surgeon.
		/// </summary>
		private void UpdateStateAnestheziologyPatientPrepare(){ //OK
			GLib.Entity anesz = GetDoctor(ANESTHESIOLOGIST);
			AnimModelComponent animAnesz = anesz.GetComponent<AnimModelComponent>();

			if(animAnesz.IsIdle()){
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();   //Setting patient position and anesz
				patient.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator",true);

				//Anesteziologist showing tumbs up
				SpeakCharacter(anesz, null, "BUBBLE_THUMB_UP", 2f );

				// The lights are found by the operating_room_lights tag in the room where the
				// patient's WalkComponent stands, limited to PATIENT_PROCEDURE access.
				// UpdateStateStartEndSequence turns the same set off.
				List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),new string[]{"operating_room_lights"}, AccessRights.PATIENT_PROCEDURE, false);
				foreach(TileObject light in lights){
					light.SetLightEnabled(true);
				}

				GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
				UseComponent use = nurse.GetComponent<UseComponent>();
				WalkComponent walkN = nurse.GetComponent<WalkComponent>();
				// Her defibrillator use is interrupted before she leaves. She walks to the electro
				// machine without reserving it, and UpdateStateGivingMedicalClamps reserves it
				// later.
				use.Interrupt();
				TileObject  electroTable = GetEquipment(ELECTRO_MACHINE);
				walkN.SetDestination(electroTable.GetDefaultUsePosition(),electroTable.GetFloorIndex(),MovementType.WALKING);

				// Both flags are cleared so that CheckAsistantNurseWalk can give her a standing
				// idle when she arrives at the electro machine.
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,0);
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2,0);

				GLib.Entity doctor = GetDoctor(SURGEON); //Surgeon starting sequence of actions for nurse
				AnimModelComponent anim1 = doctor.GetComponent<AnimModelComponent>();
				GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
				AnimModelComponent animN1 = nurse1.GetComponent<AnimModelComponent>();

				// Passing a dialogue id voices the request, while later bubble-only calls pass
				// null. The pass and take animations start together, and the next state waits
				// until both have finished.
				SpeakCharacter(doctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2f );
				animN1.PlayAnimation( "pass_item_side_right", false );
				anim1.PlayAnimation( "take_item_side_left", false );

				SwitchState(STATE_GIVING_SCALPEL);
			}
		}
		/// <summary>
		/// Waits until the pass and the take both report idle. The surgeon then starts the
		/// chest-surgery loop that represents cutting.
		/// </summary>
		private void UpdateStateGivingScalpel(){ //OK
			GLib.Entity doctor = GetDoctor(SURGEON);
			AnimModelComponent anim1 = doctor.GetComponent<AnimModelComponent>();

			GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
			AnimModelComponent animN1 = nurse1.GetComponent<AnimModelComponent>();

			CheckAsistantNurseWalk();//Interrupt scrubs check

			if(animN1.IsIdle() && anim1.IsIdle()){
				SpeakCharacter(doctor, null, "BUBBLE_SCALPEL_USE", 2f );

				//Surgeon cut patient
				anim1.QueueAnimation("surgery_chest_in", false, true );
				anim1.QueueAnimation("surgery_chest_idle", true, false );//Keep repeating idle

				SwitchState(STATE_CUTTING_PATIENT);
			}
		}
		/// <summary>
		/// Holds the surgeon in the cutting loop for PARAM_SURGERY_MAIN_SURGEON_TIME seconds. It
		/// then opens the patient, adds blood and starts the clamp hand-over to the assistant.
		/// </summary>
		private void UpdateStateCuttingPatient(){ //OK
			GLib.Entity doctor = GetDoctor(SURGEON);
			AnimModelComponent anim1 = doctor.GetComponent<AnimModelComponent>();

			CheckAsistantNurseWalk();//Interrupt scrubs check

			// PlayAnimation replaces the looping chest idle, which would otherwise never report
			// idle, before the surgeon is used again.
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME)){
				anim1.PlayAnimation( "stand_idle_surgery", true ); //clear state
				GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
				AnimModelComponent animN1 = nurse1.GetComponent<AnimModelComponent>();

				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();

				//Surgery step 1 worked
				MakeHoleInPatient();
				// Each MakeRandomMess call adds one blood spot. This path calls it five times
				// before closing up: here, after clamps, after the first elec pen, and in the
				// first laparo-endo phase.
				MakeRandomMess();
				//Surgeon needs medical clamps
				SpeakCharacter(doctor2, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_CLAMPS_PLEASE", 2f );
				animN1.PlayAnimation( "pass_item_diagonally_right", false );
				anim2.PlayAnimation( "take_item_diagonally_right", false );

				SwitchState(STATE_GIVING_MEDICAL_CLAMPS);
			}
		}
		/// <summary>
		/// When the clamp hand-over ends, this state starts the assistant's chest loop, puts the
		/// assistant nurse to work at the electro machine and has the anesthesiologist check the
		/// machine.
		/// </summary>
		private void UpdateStateGivingMedicalClamps(){
			GLib.Entity nurse = GetNurse(SURGERY_NURSE);
			AnimModelComponent animN1 = nurse.GetComponent<AnimModelComponent>();

			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();

			if(anim2.IsIdle() && animN1.IsIdle()){
				SpeakCharacter(doctor2, null, "BUBBLE_CLAMPS_USE", 2f );
				// PlayAnimation resets the assistant first. The queued in and idle animations then
				// follow, so the loop starts from a known animation.
				anim2.PlayAnimation("surgery_assistant_chest",true);
				anim2.QueueAnimation( "surgery_assistant_chest_in", false, true );
				anim2.QueueAnimation( "surgery_assistant_chest_idle", true, false );//Keep repeating idle
				//using machine
				animN1.PlayAnimation("stand_idle", true);
				//Setting start with machine

				GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
				UseComponent use = nurse2.GetComponent<UseComponent>();

				TileObject electroMachine = GetEquipment(ELECTRO_MACHINE);
				// She should already be at the electro machine, sent there by
				// UpdateStateAnestheziologyPatientPrepare. The use starts whether or not her walk
				// has finished, because nothing here checks her WalkComponent.
				use.ReserveObject(electroMachine);
				use.Activate(UseComponentMode.UNTIL_INTERRUPTED);
				AnesteziologistMachineCheck();
				SwitchState(STATE_USING_MEDICAL_CLAMPS);
			}
		}
		/// <summary>
		/// After the assistant's duration, the surgeon asks for the elec pen. The assistant nurse
		/// stops the electro machine, leaves it showing frame 1 and carries the pen to her bed
		/// slot, and the anesthesiologist checks the patient.
		/// </summary>
		private void UpdateStateUsingMedicalClamps(){ //Second operation elec penn
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME)){
				GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
				UseComponent use = nurse.GetComponent<UseComponent>();

				GLib.Entity doctor = GetDoctor(SURGEON);
				SpeakCharacter(doctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2f );

				use.Interrupt();
				TileObject electro = GetEquipment(ELECTRO_MACHINE);
				// The machine's frame 1 remains until UpdateStateWakeUpPatient forces frame 0.
				electro.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				MakeRandomMess();
				AnesteziologistPatientCheck();
				SwitchState(STATE_GOING_WITH_ELEC_PEN);
			}
		} //Operation 2 start
		/// <summary>
		/// When the assistant nurse arrives, she faces her bed slot's orientation and passes the
		/// pen to the assistant doctor.
		/// </summary>
		private void UpdateStateGoingWithElecPen(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(!nurse.GetComponent<WalkComponent>().IsBusy()){
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();

				AnimModelComponent animN = nurse.GetComponent<AnimModelComponent>();

				animN.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
				animN.PlayAnimation( "pass_equipment_side_left", false );
				anim2.PlayAnimation( "take_item_side_right", false );

				SwitchState(STATE_GIVING_ELEC_PEN);
			}
		}
		/// <summary>
		/// Waits until the nurse is not walking and the assistant's take has finished. It then
		/// sends her to the suction machine and starts the assistant's elec pen loop.
		/// </summary>
		private void UpdateStateGivingElecPen(){
			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();

			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(!nurse.GetComponent<WalkComponent>().IsBusy() && anim2.IsIdle()){
				TileObject  suctionPen = GetEquipment(SUCTION_MACHINE);
				nurse.GetComponent<WalkComponent>().SetDestination(suctionPen.GetDefaultUsePosition(),suctionPen.GetFloorIndex(), MovementType.WALKING);

				// ACTION_1 is reset because she is walking again. CheckAsistantNurseWalk in
				// UpdateStateUsingElecPen then plays her standing idle once on arrival.
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,0);
				SpeakCharacter(doctor2, null, "BUBBLE_ELEC_PEN_USE", 2f );
				anim2.QueueAnimation("surgery_assistant_chest_in", false, true );
				anim2.QueueAnimation("surgery_assistant_chest_idle", true, false );

				SwitchState(STATE_USING_ELEC_PEN);
			}
		}
		/// <summary>
		/// The next step needs the assistant's duration to pass and the nurse to have reached the
		/// suction machine. Both conditions must hold, so a slow walk extends this phase.
		/// </summary>
		private void UpdateStateUsingElecPen() //OK
		{
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			CheckAsistantNurseWalk();//Interrupt scrubs check
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME) && !nurse.GetComponent<WalkComponent>().IsBusy()){
				AnesteziologistMachineCheck();
				MakeRandomMess();
				GLib.Entity doctor = GetDoctor(ASSISTANT);
				SpeakCharacter(doctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2f );

				UseComponent use = nurse.GetComponent<UseComponent>();
				TileObject  suctionPen = GetEquipment(SUCTION_MACHINE);
				use.ReserveObject(suctionPen);
				// SINGLE_USE ends on its own. UpdateStateUsingSuctionPenMachine waits for exactly
				// that before she carries the pen back.
				use.Activate( UseComponentMode.SINGLE_USE );
				SwitchState(STATE_USING_SUCTION_PEN_MACHINE);
			}
		}
		/// <summary>
		/// Once her single use of the suction machine ends, this state leaves the machine showing
		/// frame 1 and sends her back to her bed slot.
		/// </summary>
		private void UpdateStateUsingSuctionPenMachine(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(! nurse.GetComponent<UseComponent>().IsBusy() ){
				TileObject  suctionPen = GetEquipment(SUCTION_MACHINE);
				suctionPen.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
				SwitchState(STATE_GOING_WITH_SUCTION_PEN);
			}
		}
		/// <summary>
		/// On her arrival, the surgeon is reset to a standing idle, the nurse faces the bed and the
		/// suction pen hand-over to the assistant starts.
		/// </summary>
		private void UpdateStateGoingWithSuctionPen(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(!nurse.GetComponent<WalkComponent>().IsBusy()){
				GLib.Entity doctor = GetDoctor(SURGEON);
				AnimModelComponent anim = doctor.GetComponent<AnimModelComponent>();
				anim.PlayAnimation("stand_idle_surgery",true); //Correcting state
				AnimModelComponent animN = nurse.GetComponent<AnimModelComponent>();
				animN.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();
				animN.PlayAnimation( "pass_equipment_side_left", false );
				anim2.PlayAnimation( "take_item_side_right", false );
				SwitchState(STATE_GIVING_SUCTION_PEN);
			}
		}
		/// <summary>
		/// After the suction pen hand-over, the assistant starts working, the anesthesiologist
		/// checks the patient and the laparo-endo set is passed from the surgery nurse to the
		/// surgeon. All of this happens on one frame.
		/// </summary>
		private void UpdateStateGivingSuctionPen(){ //OK
			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();

			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			AnimModelComponent animN = nurse.GetComponent<AnimModelComponent>();
			if(animN.IsIdle()&& anim2.IsIdle()){
				AnesteziologistPatientCheck();
				SpeakCharacter(doctor2, null, "BUBBLE_SUCCION_PEN_USE", 2f );
				//using machine
				anim2.QueueAnimation("surgery_assistant_chest_in", false, true );
				anim2.QueueAnimation("surgery_assistant_chest_idle", true, false );

				animN.PlayAnimation("stand_idle_surgery",true);

				GLib.Entity doctor = GetDoctor(SURGEON);
				AnimModelComponent anim = doctor.GetComponent<AnimModelComponent>();
				GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
				AnimModelComponent animN1 = nurse1.GetComponent<AnimModelComponent>();

				// The laparo-endo request is made while the assistant is still using the suction
				// pen. Both tool phases overlap for the assistant's duration in the next state.
				SpeakCharacter(doctor, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_LAPARO_SET_PLEASE", 2f );
				animN1.PlayAnimation( "pass_item_side_right", false );
				anim.PlayAnimation( "take_item_side_left", false );
				SwitchState(STATE_USING_SUCTION_PEN);
			}
		}
		/// <summary>
		/// After the assistant's duration, the assistant is reset, the surgeon starts the chest
		/// loop with the laparo-endo set, the angio viewers switch to frame 2 and the surgery nurse
		/// returns to the instruments.
		/// </summary>
		private void UpdateStateUsingSuctionPen(){ //Second operation lapro - the interesting part
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME)){ //OK
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);

				AnimModelComponent animA = doctor2.GetComponent<AnimModelComponent>();
				animA.PlayAnimation("stand_idle_surgery",true); //Correcting state

				GLib.Entity doctor = GetDoctor(SURGEON);
				AnimModelComponent anim = doctor.GetComponent<AnimModelComponent>();
				SpeakCharacter(doctor, null, "BUBBLE_LAPARO_SET_USE", 2f );
				anim.QueueAnimation("surgery_chest_in", false, true );
				anim.QueueAnimation("surgery_chest_idle", true, false );//Keep repeating idle
				//Starting playing with monitor
				List<TileObject> monitors =  MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),new string[]{"angio_viewer"}, AccessRights.PATIENT_PROCEDURE, false);

				// The monitors are found by the angio_viewer tag in the patient's room. They are
				// reset to frame 0 in UpdateStateUsingLaparoEndoSetAgain.
				foreach(TileObject monitor in monitors){
					monitor.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
				}

				GLib.Entity nurse = GetNurse(SURGERY_NURSE);
				TileObject  surgInst = GetEquipment(SURGERY_INSTRUMENTS);
				// She reserves the instruments here. CheckSurgeryNurseInstruments starts her use
				// after she arrives, since this method does not start it.
				nurse.GetComponent<WalkComponent>().SetDestination(surgInst.GetDefaultUsePosition(),surgInst.GetFloorIndex(), MovementType.WALKING);
				nurse.GetComponent<UseComponent>().ReserveObject(surgInst);

				SwitchState(STATE_USING_LAPARO_ENDO_SET);
			}
		}
		/// <summary>
		/// Runs for the surgeon's duration while the surgery nurse settles at the instruments. It
		/// then resets the surgeon and starts the assistant's second elec pen loop without a
		/// hand-over walk.
		/// </summary>
		private void UpdateStateUsingLaparoEndoSet(){ //Third operation (iteresting part)
			// This is polled every frame of the laparo-endo and closing phases, so her use starts
			// on whatever frame she arrives.
			CheckSurgeryNurseInstruments();
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME)){ //OK
				GLib.Entity doctor = GetDoctor(SURGEON);
				//Clear state
				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery",true);

				//Starting main surgery
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				MakeRandomMess();
				SpeakCharacter(doctor2, null, "BUBBLE_ELEC_PEN_USE", 2f );
				doctor2.GetComponent<AnimModelComponent>().QueueAnimation("surgery_assistant_chest_in", false, true );
				doctor2.GetComponent<AnimModelComponent>().QueueAnimation("surgery_assistant_chest_idle", true, false );//Keep repeating idle

				SwitchState(STATE_USING_ELEC_PEN_AGAIN);
			}
		}
		/// <summary>
		/// After the assistant's duration, the anesthesiologist checks the machine and the
		/// assistant switches to the suction pen by bubble only. The assistant's looping animation
		/// carries over from the previous state.
		/// </summary>
		private void UpdateStateUsingElecPenAgain(){//Second operation lapro set
			CheckSurgeryNurseInstruments();
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME)){ //OK
				AnesteziologistMachineCheck(); //Anestheseosioligs checks machine
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				SpeakCharacter(doctor2, null, "BUBBLE_SUCCION_PEN_USE", 2f );
				SwitchState(STATE_USING_SUCTION_PEN_AGAIN);
			}
		}
		/// <summary>
		/// After the assistant's duration, the assistant is reset and the surgeon starts the second
		/// laparo-endo loop.
		/// </summary>
		private void UpdateStateUsingSuctionPenAgain(){//Third operation lapro set
			CheckSurgeryNurseInstruments();

			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME)){ //OK
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();
				anim2.PlayAnimation("stand_idle_surgery",true); //Correcting state

				GLib.Entity doctor = GetDoctor(SURGEON);
				AnimModelComponent anim = doctor.GetComponent<AnimModelComponent>();
				SpeakCharacter(doctor, null, "BUBBLE_LAPARO_SET_USE", 2f );
				//Surgeon do his thing
				anim.QueueAnimation("surgery_chest_in", false, true );
				anim.QueueAnimation("surgery_chest_idle", true, false );//Keep repeating idle
				//Final tweaks
				SwitchState(STATE_USING_LAPARO_ENDO_SET_AGAIN);
			}
		}
		/// <summary>
		/// After the surgeon's duration, the surgeon announces closing up and stands idle, the
		/// assistant starts the closing loop and the monitors return to frame 0.
		/// </summary>
		private void UpdateStateUsingLaparoEndoSetAgain(){ // Fourth operation lapro - jump to end
			CheckSurgeryNurseInstruments();
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME)){ //OK

				GLib.Entity doctor = GetDoctor(SURGEON);

				SpeakCharacter(doctor, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2f );

				doctor.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery",true);
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				AnimModelComponent anim2 = doctor2.GetComponent<AnimModelComponent>();
				//Final tweaks
				anim2.QueueAnimation("surgery_assistant_chest_in", false, true );
				anim2.QueueAnimation("surgery_assistant_chest_idle", true, false );

				List<TileObject> monitors =  MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),new string[]{"angio_viewer"}, AccessRights.PATIENT_PROCEDURE, false);

				foreach(TileObject monitor in monitors){
					monitor.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}

				SwitchState(STATE_CLOSING_UP_PATIENT);
			}
		}
		/// <summary>
		/// After the assistant's duration, the patient is closed, the anesthesiologist checks the
		/// patient and the instruments are released. There are two release paths, depending on
		/// whether the surgery nurse is still using them.
		/// </summary>
		private void UpdateStateClosingUpPatient(){
			CheckSurgeryNurseInstruments();
			if(m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME)){
				AnesteziologistPatientCheck();
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				doctor2.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery",true);

				GLib.Entity doctor = GetDoctor(SURGEON);
				SpeakCharacter(doctor, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2f );

				//Patient is closed up now
				CloseUpPatient();

				GLib.Entity sn = GetNurse(SURGERY_NURSE);
				TileObject surgInst = GetEquipment(SURGERY_INSTRUMENTS);

				// If she is using the instruments, the normal path interrupts her and puts her
				// into a standing idle.
				if( sn.GetComponent<UseComponent>().IsUsing(surgInst) ){
					sn.GetComponent<UseComponent>().Interrupt();
					surgInst.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					AnimModelComponent animn = sn.GetComponent<AnimModelComponent>();
					animn.PlayAnimation( "stand_look_idle", true );
				}
				else{
					surgInst.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					sn.LogError( "Surgery nurse left unreserved surgery instruments - unreserving!" );
					// If she is not using them, the code forces the frame, logs an error and
					// clears User directly. Either way the instruments end with frame 0 and no
					// user.
					surgInst.User = null;
				}
				SwitchState(STATE_START_END_SEQUENCE);
			}
		}
		/// <summary>
		/// Two seconds after closing, this state turns the lights off and sends the surgeon, the
		/// assistant and the surgery nurse to scrubs shelves one to three. The assistant nurse goes
		/// to the suction machine.
		/// </summary>
		private void UpdateStateStartEndSequence(){ //OK
			if(m_stateData.m_timeInState > 2){
				GLib.Entity doctor = GetDoctor(SURGEON);
				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
				GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);

				List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()),new string[]{"operating_room_lights"}, AccessRights.PATIENT_PROCEDURE, false);


				foreach(TileObject light in lights){
					light.SetLightEnabled(false);
				}

				//Starting final sequence
				TileObject  cabinet1 = GetEquipment(SCRUBS_SHELF_ONE); //SCRUBS
				TileObject  cabinet2 = GetEquipment(SCRUBS_SHELF_TWO); //SCRUBS
				TileObject  cabinet3 = GetEquipment(SCRUBS_SHELF_THREE); //SCRUBS
				// The assistant nurse reserves the suction machine, not a shelf.
				// UpdateStatePartStaffUndressingUp starts her use there once she arrives.
				TileObject  cabinet4 = GetEquipment(SUCTION_MACHINE);


				doctor.GetComponent<WalkComponent>().SetDestination(cabinet1.GetDefaultUsePosition(),cabinet1.GetFloorIndex(),MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(cabinet1);

				doctor2.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(),cabinet2.GetFloorIndex(),MovementType.WALKING);
				doctor2.GetComponent<UseComponent>().ReserveObject(cabinet2);

				nurse1.GetComponent<WalkComponent>().SetDestination(cabinet3.GetDefaultUsePosition(),cabinet3.GetFloorIndex(),MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject(cabinet3);

				nurse2.GetComponent<WalkComponent>().SetDestination(cabinet4.GetDefaultUsePosition(),cabinet4.GetFloorIndex(),MovementType.WALKING);
				nurse2.GetComponent<UseComponent>().ReserveObject(cabinet4);

				// ACTION_1 is cleared so that CheckAsistantNurseWalk can idle her once on arrival
				// during the two undress states.
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,0);
				SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
			}
		}
		/// <summary>
		/// Starts each shelf use of the three leaving staff on arrival, and moves on once they have
		/// stopped walking. The assistant nurse is checked only through CheckAsistantNurseWalk.
		/// </summary>
		private void UpdateStatePartStaffGoingToUndress(){//OK
			GLib.Entity doctor = GetDoctor(SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent>();
			UseComponent use1 = doctor.GetComponent<UseComponent>();

			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			WalkComponent walk2 = doctor2.GetComponent<WalkComponent>();
			UseComponent use2 = doctor2.GetComponent<UseComponent>();


			GLib.Entity nurse = GetNurse(SURGERY_NURSE);
			WalkComponent walkn = nurse.GetComponent<WalkComponent>();
			UseComponent usen = nurse.GetComponent<UseComponent>();
			CheckAsistantNurseWalk();//Interrupt scrubs check
			if(!walk1.IsBusy() && !use1.IsUsing()){
				use1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk2.IsBusy() && !use2.IsUsing()){
				use2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walkn.IsBusy() && !usen.IsUsing()){
				usen.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk1.IsBusy() && !walk2.IsBusy() && !walkn.IsBusy()){
				SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
			}
		}
		private void UpdateStatePartStaffUndressingUp(){ //OK
			CheckAsistantNurseWalk();//Interrupt scrubs check
			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			// Both conditions must hold: 3 seconds at the shelves, and the assistant nurse
			// standing still. If her walk to the suction machine takes longer, the undressing
			// lasts longer.
			if(m_stateData.m_timeInState>3 && !nurse2.GetComponent<WalkComponent>().IsBusy()){

				GLib.Entity doctor = GetDoctor(SURGEON);
				doctor.GetComponent<UseComponent>().Interrupt();

				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				doctor2.GetComponent<UseComponent>().Interrupt();

				GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
				nurse1.GetComponent<UseComponent>().Interrupt();

				// The forced surgical clothing is reverted only for these three. The
				// anesthesiologist and the assistant nurse keep theirs until
				// UpdateStateRestStaffUndressingUp.
				doctor.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				doctor2.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				nurse1.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

				//Going to the sinks
				TileObject door = GetEquipment(SINK_ONE);
				// The surgeon returns to SINK_ONE, the assistant to SINK_TWO and the surgery nurse
				// to SINK_THREE, each reserved before walking.
				TileObject  sink2 = GetEquipment(SINK_TWO);
				TileObject  sink3  = GetEquipment(SINK_THREE);

				doctor.GetComponent<WalkComponent>().SetDestination(door.GetDefaultUsePosition(),door.GetFloorIndex(),MovementType.WALKING);
				doctor.GetComponent<UseComponent>().ReserveObject(door);

				doctor2.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(),sink2.GetFloorIndex(),MovementType.WALKING);
				doctor2.GetComponent<UseComponent>().ReserveObject(sink2);

				nurse1.GetComponent<WalkComponent>().SetDestination(sink3.GetDefaultUsePosition(),sink3.GetFloorIndex(),MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject(sink3);

				// Her use of the reserved suction machine starts here and runs until
				// UpdateStatePartStaffGoingToWash interrupts it.
				nurse2.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
			}
		}
		/// <summary>
		/// Starts each sink use on arrival. Once all three have stopped walking, it stops the
		/// assistant nurse's suction machine work and sends her to the electro machine.
		/// </summary>
		private void UpdateStatePartStaffGoingToWash(){ //OK
			GLib.Entity doctor = GetDoctor(SURGEON);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent>();
			UseComponent use1 = doctor.GetComponent<UseComponent>();

			GLib.Entity doctor2 = GetDoctor(ASSISTANT);
			WalkComponent walk2 = doctor2.GetComponent<WalkComponent>();
			UseComponent use2 = doctor2.GetComponent<UseComponent>();

			GLib.Entity nurse = GetNurse(SURGERY_NURSE);
			WalkComponent walkn = nurse.GetComponent<WalkComponent>();
			UseComponent usen = nurse.GetComponent<UseComponent>();

			if(!walk1.IsBusy() && !use1.IsUsing()){
				use1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk2.IsBusy() && !use2.IsUsing()){
				use2.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walkn.IsBusy() && !usen.IsUsing()){
				usen.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk1.IsBusy() && !walk2.IsBusy() && !walkn.IsBusy()){
				AnesteziologistMachineCheck();
				//Staf is clean
				GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
				UseComponent use = nurse2.GetComponent<UseComponent>();
				// The suction machine is reset to frame 0 as she leaves. It has been showing frame
				// 1 since UpdateStateUsingSuctionPenMachine.
				use.Interrupt();
				TileObject suctionMachine = GetEquipment(SUCTION_MACHINE);
				suctionMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				TileObject electroTable = GetEquipment(ELECTRO_MACHINE);
				nurse2.GetComponent<WalkComponent>().SetDestination(electroTable.GetDefaultUsePosition(),electroTable.GetFloorIndex(),MovementType.WALKING);
				nurse2.GetComponent<UseComponent>().ReserveObject(electroTable);
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,0);
				SwitchState(STATE_PART_STAFF_WASHING);
			}
		}
		/// <summary>
		/// After 3 seconds of washing and the assistant nurse's arrival, this state releases the
		/// three leaving staff, awards their experience and sends their finished messages.
		/// </summary>
		private void UpdateStatePartStaffWashing(){ //OK
			CheckAsistantNurseWalk(); //Interrupt scrubs check
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(m_stateData.m_timeInState>3 && !nurse.GetComponent<WalkComponent>().IsBusy()  ){

				GLib.Entity doctor = GetDoctor(SURGEON);
				doctor.GetComponent<UseComponent>().Interrupt();

				GLib.Entity doctor2 = GetDoctor(ASSISTANT);
				doctor2.GetComponent<UseComponent>().Interrupt();

				GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
				// The seated anesthesiologist's use is interrupted too, but he gets no message
				// here. His release happens in UpdateStateRestStaffWashing.
				doctor3.GetComponent<UseComponent>().Interrupt();

				GLib.Entity nurse1 = GetNurse(SURGERY_NURSE);
				nurse1.GetComponent<UseComponent>().Interrupt();
				//Staf is clean
				nurse.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				//Adding expirience
				doctor.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(),30);
				// Each award is 30 points to the same skill key that Activate read for that
				// person. The assistant nurse's 30 points are added in
				// UpdateStateProcedureFinished to a different skill.
				doctor2.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString(),30);
				nurse1.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY",30);

				// After these messages, this script sends no further commands to the surgeon, the
				// assistant or the surgery nurse.
				SendMessage(doctor,new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
				SendMessage(doctor2,new Message(Messages.DOCTOR_FINISHED_PROCEDURE));
				SendMessage(nurse1,new Message(Messages.NURSE_FINISHED_PROCEDURE));

				//Ask doctors to release
				SwitchState(STATE_WAKE_UP_PATIENT);
			}
		}
		/// <summary>
		/// Waits for the assistant nurse's single use of the electro machine to end. It then resets
		/// the machine and sends her to the bed. The anesthesiologist wakes the patient by removing
		/// the respirator animation and starts his patient check.
		/// </summary>
		private void UpdateStateWakeUpPatient(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(!nurse.GetComponent<UseComponent>().IsBusy() ){ //Waiting to finish after surgery

				// The local variable named suctionMachine holds the ELECTRO_MACHINE equipment, and
				// frame 0 here undoes frame 1 set in UpdateStateUsingMedicalClamps.
				TileObject  suctionMachine = GetEquipment(ELECTRO_MACHINE);
				suctionMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

				nurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
				SpeakCharacter(doctor3, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2f );
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head",true);
				AnesteziologistPatientCheck();
				SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);
			}
		}
		/// <summary>
		/// When the assistant nurse reaches the main surgeon's slot, she faces the bed, the patient
		/// speaks and the same cover_patient animation used before surgery is queued.
		/// </summary>
		private void UpdateStateGoingToUncoverPatient(){
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(!nurse.GetComponent<WalkComponent>().IsBusy()){
				nurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
				//Speaking after surgery
				GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
				SpeakCharacter(patient, "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2f );

				AnimModelComponent animN = nurse.GetComponent<AnimModelComponent>();
				animN.QueueAnimation("cover_patient", false, true );//Cover patient alone

				SwitchState(STATE_UNCOVER_PATIENT);
			}
		}
		/// <summary>
		/// When her animation ends, this state removes the drapes and sets the patient's idle pose.
		/// The anesthesiologist's machine check is also queued, and the next state waits for it to
		/// finish.
		/// </summary>
		private void UpdateStateUncoverPatient(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if(nurse.GetComponent<AnimModelComponent>().IsIdle()){
				nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle",true);//For corection
				AnesteziologistMachineCheck();
				UnCoverPatient();
				SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
			}
		}
		/// <summary>
		/// When the anesthesiologist's queued check finishes, the anesthetic machine goes back to
		/// frame 0. He then goes to scrubs shelf one and the assistant nurse to shelf two.
		/// </summary>
		private void UpdateStateTurnOffAnesteziologyMachine(){ //OK SECOND STAFF UNDRESS
			GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
			if(doctor3.GetComponent<AnimModelComponent>().IsIdle()){

				//Anesteziologist leaving
				TileObject  anesMachine = GetEquipment(ANESTHETIC_MACHINE);
				anesMachine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

				GLib.Entity nurse1 = GetNurse(ASSISTANT_NURSE);

				TileObject door = GetEquipment(SCRUBS_SHELF_ONE);
				TileObject cabinet = GetEquipment(SCRUBS_SHELF_TWO);

				doctor3.GetComponent<WalkComponent>().SetDestination(door.GetDefaultUsePosition(),door.GetFloorIndex(),MovementType.WALKING);
				doctor3.GetComponent<UseComponent>().ReserveObject(door);

				nurse1.GetComponent<WalkComponent>().SetDestination(cabinet.GetDefaultUsePosition(),cabinet.GetFloorIndex(),MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject(cabinet);

				SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
			}
		}
		/// <summary>
		/// Starts each shelf use for the anesthesiologist and the assistant nurse as they arrive,
		/// and moves on once both have stopped walking.
		/// </summary>
		private void UpdateStateRestStaffGoingToUndress(){
			GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent walk3 = doctor3.GetComponent<WalkComponent>();
			UseComponent use3 = doctor3.GetComponent<UseComponent>();

			GLib.Entity nurse1 = GetNurse(ASSISTANT_NURSE);
			WalkComponent walk1 = nurse1.GetComponent<WalkComponent>();
			UseComponent use1= nurse1.GetComponent<UseComponent>();

			if(!walk3.IsBusy() && !use3.IsUsing()){
				use3.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk1.IsBusy() && !use1.IsUsing()){
				use1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk3.IsBusy() && !walk1.IsBusy()){
				SwitchState(STATE_REST_STAFF_UNDRESSING_UP);
			}
		}
		/// <summary>
		/// After 3 seconds this state releases both, reverts their clothing and sends the
		/// anesthesiologist to SINK_ONE and the assistant nurse to SINK_THREE.
		/// </summary>
		private void UpdateStateRestStaffUndressingUp(){ //OK
			if(m_stateData.m_timeInState>3){

				//Going to the sinks
				GLib.Entity doctor3 = GetDoctor(ANESTHESIOLOGIST);
				doctor3.GetComponent<UseComponent>().Interrupt();

				GLib.Entity nurse1 = GetNurse(ASSISTANT_NURSE);
				nurse1.GetComponent<UseComponent>().Interrupt();

				doctor3.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				nurse1.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

				TileObject door2 = GetEquipment(SINK_ONE);
				TileObject cabinet2 = GetEquipment(SINK_THREE);

				doctor3.GetComponent<WalkComponent>().SetDestination(door2.GetDefaultUsePosition(),door2.GetFloorIndex(),MovementType.WALKING);
				doctor3.GetComponent<UseComponent>().ReserveObject(door2);

				nurse1.GetComponent<WalkComponent>().SetDestination(cabinet2.GetDefaultUsePosition(),cabinet2.GetFloorIndex(),MovementType.WALKING);
				nurse1.GetComponent<UseComponent>().ReserveObject(cabinet2);
				SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
			}
		}
		/// <summary>
		/// Starts each sink use on arrival, and moves on when both have stopped walking.
		/// </summary>
		private void UpdateStateRestStaffGoingToWash(){
			GLib.Entity doctor = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent walk1 = doctor.GetComponent<WalkComponent>();
			UseComponent use1 = doctor.GetComponent<UseComponent>();


			GLib.Entity nurse1 = GetNurse(ASSISTANT_NURSE);
			WalkComponent walkn = nurse1.GetComponent<WalkComponent>();
			UseComponent usen = nurse1.GetComponent<UseComponent>();


			if(!walk1.IsBusy() && !use1.IsUsing()){
				use1.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walkn.IsBusy() && !usen.IsUsing()){
				usen.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
			if(!walk1.IsBusy() && !walkn.IsBusy()){
				SwitchState(STATE_REST_STAFF_WASHING);
			}
		}
		/// <summary>
		/// After 3 seconds of washing, the anesthesiologist is released with his points and
		/// finished message. The assistant nurse stops washing and returns to the bed.
		/// </summary>
		private void UpdateStateRestStaffWashing() //OK
		{
			if(m_stateData.m_timeInState>3){

				GLib.Entity doctor = GetDoctor(ANESTHESIOLOGIST);
				doctor.GetComponent<UseComponent>().Interrupt();
				// This is the same fixed anesthesiology skill id that Activate read for his
				// duration.
				doctor.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY",30);
				SendMessage(doctor,new Message(Messages.DOCTOR_FINISHED_PROCEDURE)); //Free doctor from els procedures

				GLib.Entity nurse1 = GetNurse(ASSISTANT_NURSE);
				nurse1.GetComponent<UseComponent>().Interrupt();
				nurse1.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition),GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
			}
		}
		/// <summary>
		/// When she arrives, her facing and standing idle are forced before the final state.
		/// </summary>
		private void UpdateStateAssistanNurseGoingToWait(){
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			if( !nurse.GetComponent<WalkComponent>().IsBusy() ){
				nurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
				nurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true); //Forcing correction maybe with multiple walking not exitting anim
				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}
		/// <summary>
		/// Awards the assistant nurse and sends her a message to stay with the patient. It records
		/// her as the patient's watching nurse, clears the room reservation made in Activate and
		/// parks the script in STATE_IDLE.
		/// </summary>
		private void UpdateStateProcedureFinished(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			nurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE",30);
			SendMessage(nurse,new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT));
			// Assigning the nurse through EntityIDPointer stores a reference to her on the
			// patient's behaviour state, the same conversion Activate used to reserve the room.
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = (GLib.EntityIDPointer<GLib.Entity>) nurse;
			if(m_stateData.m_procedureScene.m_room.GetEntity() != null){
				// Null is cast to GLib.Entity first, so it goes through the same Entity-to-pointer
				// conversion used in Activate.
				m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = (GLib.EntityIDPointer<GLib.Entity>)(GLib.Entity) null;
			}
			SwitchState(STATE_IDLE);
		}
		/// <summary>
		/// Sets both bed-side objects, equipment 0 and 1, to frame 1 and plays the patient's lying
		/// head pose. CloseUpPatient sets the same frames but with the respirator pose.
		/// </summary>
		private void CoverPatient(){
			TileObject  left = GetEquipment(0);
			TileObject  right = GetEquipment(1);
			left.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			right.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head",true);
		}
		/// <summary>
		/// Sets both bed-side objects back to frame 0 and the patient to the table idle pose. This
		/// is the last patient-state change the script makes.
		/// </summary>
		private void UnCoverPatient(){
			TileObject  left = GetEquipment(0);
			TileObject  right = GetEquipment(1);
			left.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
			right.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle",true);
		}
		/// <summary>
		/// Sets both bed-side objects to frame 2, the only use of that frame. The patient stays in
		/// the respirator pose set by UpdateStateAnestheziologyPatientPrepare.
		/// </summary>
		private void MakeHoleInPatient(){
			TileObject  left = GetEquipment(0);
			TileObject  right = GetEquipment(1);
			left.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
			right.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator",true);
		}
		/// <summary>
		/// Sets both bed-side objects back to frame 1 while the patient keeps the respirator pose.
		/// The respirator pose is dropped in UpdateStateWakeUpPatient.
		/// </summary>
		private void CloseUpPatient(){
			TileObject  left = GetEquipment(0);
			TileObject  right = GetEquipment(1);
			left.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			right.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator",true);
		}

		/// <summary>
		/// Gives each nurse a looping stand_idle when she is neither walking nor using and her
		/// animation has finished. This stops a nurse standing frozen between steps during the
		/// nurses' phase.
		/// </summary>
		private void NursesIdleStateCheck(){ //OK
			GLib.Entity nurse = GetNurse(SURGERY_NURSE);
			WalkComponent walkn = nurse.GetComponent<WalkComponent>();
			UseComponent usen = nurse.GetComponent<UseComponent>();
			AnimModelComponent animalN = nurse.GetComponent<AnimModelComponent>();

			GLib.Entity nurse2 = GetNurse(ASSISTANT_NURSE);
			UseComponent use2 = nurse2.GetComponent<UseComponent>();
			AnimModelComponent anim2 = nurse2.GetComponent<AnimModelComponent>();
			WalkComponent walkn2 = nurse2.GetComponent<WalkComponent>();

			if(!walkn.IsBusy() && !usen.IsBusy() && animalN.IsIdle()){
				animalN.PlayAnimation( "stand_idle", true );
			}
			if(!walkn2.IsBusy() && !use2.IsBusy() && anim2.IsIdle()){
				anim2.PlayAnimation( "stand_idle", true );
			}
		}
		/// <summary>
		/// Is called every frame from UpdateStateDoctorsGoingToWashHands. The ACTION_1 and ACTION_2
		/// flags make the facing change and the bubble happen only once each for the whole wait.
		/// </summary>
		private void CheckAsistantNursePreparingPatient(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent walkc = nurse.GetComponent<WalkComponent>();
			AnimModelComponent animA = nurse.GetComponent<AnimModelComponent>();

			GLib.Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent hospitalizationComponent = patient.GetComponent<HospitalizationComponent>();
			// Both checks require her to have stopped walking. The bubble also waits for the
			// patient's BeingTreated state, which can happen on a later frame.
			if(!walkc.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1 ){
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,1);
				animA.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
				animA.PlayAnimation("stand_idle", true);
			}
			if(!walkc.IsBusy() && hospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1 ){
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2,1);
				SpeakCharacter(nurse, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2f );
			}
		}
		/// <summary>
		/// Plays stand_idle once each time she comes to rest. Callers re-arm it by setting ACTION_1
		/// to 0 whenever they send her on a new walk.
		/// </summary>
		private void CheckAsistantNurseWalk(){ //OK
			GLib.Entity nurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent walkc = nurse.GetComponent<WalkComponent>();
			AnimModelComponent animA = nurse.GetComponent<AnimModelComponent>();
			if(!walkc.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1 ){
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1,1);
				animA.PlayAnimation("stand_idle", true);
			}
		}
		/// <summary>
		/// Starts the surgery nurse's use of whatever object her UseComponent holds, only when she
		/// is still and not already using. In every state that calls this, that object is the
		/// surgery instruments reserved in UpdateStateUsingSuctionPen.
		/// </summary>
		private void CheckSurgeryNurseInstruments(){ //OK
			GLib.Entity sn = GetNurse(SURGERY_NURSE);
			WalkComponent walksn = sn.GetComponent<WalkComponent>();
			UseComponent usesn = sn.GetComponent<UseComponent>();
			if(!walksn.IsBusy() && !usesn.IsUsing()){
				usesn.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
		}
		/// <summary>
		/// Queues a three-part sit_type sequence on the seated anesthesiologist without waiting.
		/// Calls made while an earlier sequence is still queued add to the queue, depending on how
		/// QueueAnimation handles that.
		/// </summary>
		private void AnesteziologistMachineCheck(){ //OK
			GLib.Entity anesz = GetDoctor(ANESTHESIOLOGIST);
			AnimModelComponent animAnesz = anesz.GetComponent<AnimModelComponent>();
			anesz.GetComponent<WalkComponent>().ForceSittingDirection(anesz.GetComponent<AnimModelComponent>().m_state.m_direction);
			animAnesz.QueueAnimation("sit_type_in", false, true );
			animAnesz.QueueAnimation("sit_type_idle", false, false );
			animAnesz.QueueAnimation("sit_type_out", false, false );
		}
		/// <summary>
		/// Matches AnesteziologistMachineCheck but with the relax-at-PC animations.
		/// UpdateStateAnestheziologyMachineStart queues the same three names inline.
		/// </summary>
		private void AnesteziologistPatientCheck(){ //OK
			GLib.Entity anesz = GetDoctor(ANESTHESIOLOGIST);
			AnimModelComponent animAnesz = anesz.GetComponent<AnimModelComponent>();
			anesz.GetComponent<WalkComponent>().ForceSittingDirection(anesz.GetComponent<AnimModelComponent>().m_state.m_direction);
			animAnesz.QueueAnimation("sit_relax_pc_in", false, true );
			animAnesz.QueueAnimation("sit_relax_pc_idle", false, false );
			animAnesz.QueueAnimation("sit_relax_pc_out", false, false );
		}
		/// <summary>
		/// Adds one blood spot at a random staff slot around the bed, placed through the patient's
		/// WalkComponent.
		/// </summary>
		private void MakeRandomMess(){

			// The integer overload of Random.Range excludes the upper bound, so the cast receives
			// 1 to 8. For example, a roll of 3 becomes (BedPositions)3, which AsssignPosition
			// turns into a map position.
			BedPositions randomSpot = (BedPositions)UnityEngine.Random.Range(1, 9);

			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(AsssignPosition(randomSpot).ToVector2i(false), true);
		}

		/// <summary>
		/// True only after UpdateStateProcedureFinished has switched to STATE_IDLE, or if the state
		/// was STATE_IDLE before Activate.
		/// </summary>
		public override bool IsIdle()
		{
			return m_stateData.m_state == ProcedureScriptTreatmentSurgeryLaparoEndo.STATE_IDLE ;
		}
	}
}
