/*
 * Runs a surgery as a state machine that takes over three doctors and two nurses. It walks them
 * between sinks, scrubs shelves, cabinets and table positions, and drives their animations, speech
 * bubbles, equipment frames, room lights and the patient's look. Activate takes over the staff,
 * stores skill-based durations, reserves the room and enters the first state. ScriptUpdate then
 * accumulates time and calls the handler for the current state string. Each handler waits on
 * walking, object use, an idle animation or elapsed time, gives the next orders and calls
 * SwitchState. Numbered parameter slots hold the durations and the one-shot flags that several
 * states share.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix {
	public class ProcedureScriptTreatmentSurgery : ProcedureScript
	{
		/// <summary>
		/// Resting state. ScriptUpdate has no branch for it, so an idle script only accumulates
		/// time. IsIdle reports true only for this value, and UpdateStateProcedureFinished switches
		/// back to it at the end of a run.
		/// </summary>
		public const string STATE_IDLE 										= "IDLE";

		/// <summary>
		/// The state constants are listed in the order the handlers move through them. ScriptUpdate
		/// compares m_state against their string values, not their names, so two constants sharing
		/// a value would make the later branch in the dispatch chain unreachable.
		/// </summary>
		public const string STATE_NURSES_GOING_TO_WASH_HANDS				= "NURSES_GOING_TO_WASH_HANDS";
		public const string STATE_NURSES_WASHING_HANDS		 				= "NURSES_WASHING_HANDS";

		public const string STATE_NURSES_GOING_TO_PPEPARE					= "NURSES_GOING_TO_PPEPARE";
		public const string STATE_NURSES_PPEPARIRNG	 						= "NURSES_PPEPARIRNG";

		public const string STATE_NURSES_GOING_TO_PREPARE_PATIENT			= "NURSES_GOING_TO_PPEPARE_PATIENT";
		public const string STATE_NURSES_PPEPARIRNG_PATIENT					= "NURSES_PPEPARIRNG_PATIENT";


		public const string STATE_DOCTORS_GOING_TO_WASH_HANDS				= "DOCTORS_GOING_TO_WASH_HANDS";
		public const string STATE_DOCTORS_WASHING_HANDS						= "DOCTORS_WASHING_HANDS";

		public const string STATE_DOCTORS_GOING_TO_DRESS					= "DOCTORS_GOING_TO_DRESS";
		public const string STATE_DOCTORS_DRESSING_UP						= "DOCTORS_DRESSING_UP";

		/// <summary>
		/// A single state in which all five staff walk at once: the surgeons and surgery nurse to
		/// bed positions, the anesthesiologist to the stool and the assistant nurse to the
		/// defibrillator.
		/// </summary>
		public const string STATE_STAFF_GOING_TO_POSITIONS					= "STAFF_GOING_TO_POSITIONS";

		public const string STATE_ANESTHEZIOLOGY_MACHINE_PREPARE			= "ANESTHEZIOLOGY_MACHINE_PREPARE";
		public const string STATE_ANESTHEZIOLOGY_MACHINE_START				= "ANESTHEZIOLOGY_MACHINE_START";
		public const string STATE_ANESTHEZIOLOGY_PREPARE_PATIENT			= "ANESTHEZIOLOGY_PREPARE_PATIENT";

		/// <summary>
		/// The hand-off states come in pairs or triples: a "going" state waits for a walk, a
		/// "giving" state waits for the pass and take animations to finish, and a "using" state
		/// waits out a duration parameter.
		/// </summary>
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

		/// <summary>
		/// Second electric-pen phase, timed like the first by the main surgeon duration. It starts
		/// after the suction pen work is done.
		/// </summary>
		public const string STATE_USING_ELEC_PEN_AGAIN						= "USING_ELEC_PEN_AGAIN";

		public const string STATE_CLOSING_UP_PATIENT						= "CLOSING_UP_PATIENT";
		public const string STATE_START_END_SEQUENCE						= "START_END_SEQUENCE";

		/// <summary>
		/// From here the teardown runs in two groups. The "part staff" states handle the two
		/// surgeons and the surgery nurse while the assistant nurse runs side tasks at the
		/// machines. The "rest staff" states later handle the anesthesiologist and the assistant
		/// nurse.
		/// </summary>
		public const string STATE_PART_STAFF_GOING_TO_UNDRESS				= "PART_STAFF_GOING_TO_UNDRESS";
		public const string STATE_PART_STAFF_UNDRESSING_UP					= "PART_STAFF_UNDRESSING_UP";
		public const string STATE_PART_STAFF_GOING_TO_WASH					= "PART_STAFF_GOING_TO_WASH";
		public const string STATE_PART_STAFF_WASHING						= "PART_STAFF_WASHING";

		public const string STATE_WAKE_UP_PATIENT							= "WAKE_UP_PATIENT";
		public const string STATE_GOING_TO_UNCOVER_PATIENT					= "GOING_TO_UNCOVER_PATIENT";
		public const string STATE_UNCOVER_PATIENT							= "UNCOVER_PATIENT";
		public const string STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE			= "TURN_OFF_ANESTEZIOLOGY_MACHINE";

		public const string STATE_REST_STAFF_GOING_TO_UNDRESS				= "REST_STAFF_GOING_TO_UNDRESS";
		public const string STATE_REST_STAFF_UNDRESSING_UP					= "REST_STAFF_UNDRESSING_UP";
		public const string STATE_REST_STAFF_GOING_TO_WASH					= "REST_STAFF_GOING_TO_WASH";
		public const string STATE_REST_STAFF_WASHING						= "STATE_REST_STAFF_WASHING";

		/// <summary>
		/// Last movement state before the finish. The assistant nurse walks back to the main
		/// surgeon's bed position and stays with the patient.
		/// </summary>
		public const string STATE_ASSISTANT_NURSE_GOING_TO_WAIT				= "ASSISTANT_NURSE_GOING_TO_WAIT";

		public const string STATE_PROCEDURE_FINISHED						= "PROCEDURE_FINISHED";

		/// <summary>
		/// Slot indices passed to GetEquipment. Slots 0 and 1 are read directly by CoverPatient,
		/// UnCoverPatient, MakeHoleInPatient and CloseUpPatient as the objects the code calls the
		/// front and back mask. Slot 0 also supplies the floor index for every walk to a bed
		/// position.
		/// </summary>
		private const int SINK_ONE											= 2;
		private const int SINK_TWO											= 3;
		private const int SINK_THREE										= 4;
		private const int SCRUBS_SHELF_ONE									= 5;
		private const int SCRUBS_SHELF_TWO									= 6;
		private const int SCRUBS_SHELF_THREE								= 7;
		private const int WARMING_CABINET									= 8;
		private const int EQUIPMENT_CABINET									= 9;
		private const int SURGERY_INSTRUMENTS								= 10;
		private const int ELECTRO_MACHINE									= 11;
		private const int STOOL												= 12;
		private const int ANESTHETIC_MACHINE								= 13;
		private const int DEFIBBRILATOR										= 14;
		private const int SUCTION_MACHINE									= 15;

		/// <summary>
		/// Slot indices for GetParam and SetParam. Slots 0 to 3 receive skill levels in Activate.
		/// Slots 4 to 9 hold 0/1 flags that let an action fire once even though its handler is
		/// polled every update. Slots 10 to 12 hold durations that are compared against
		/// m_timeInState.
		/// </summary>
		private const int PARAM_PROCEDURE_MAIN_SURGEON_SKILL				= 0;
		private const int PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL			= 1;
		private const int PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL			= 2;
		private const int PARAM_PROCEDURE_SURGERY_NURSE_SKILL				= 3;
		/// <summary>
		/// The per-actor check flags are tested with "&lt; 1f" and set to 1 once the action fires.
		/// A slot therefore acts as unset until something writes 1 into it.
		/// </summary>
		private const int PARAM_MAIN_SURGEON_CHECK							= 4;
		private const int PARAM_ASSISTANT_SURGEON_CHECK						= 5;
		private const int PARAM_ANESTHEZIOLOGIST_CHECK						= 6;
		private const int PARAM_SURGERY_NURSE_CHECK							= 7;
		/// <summary>
		/// ACTION_1 is reused by several states. It guards the assistant nurse's one-shot idle pose
		/// in CheckAsistantNursePreparingPatient and CheckAsistantNurseWalk, so the states that
		/// send her on a new walk and then call CheckAsistantNurseWalk reset it to 0 first. Without
		/// that reset the 1 left from her previous walk would suppress the pose.
		/// </summary>
		private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_1				= 8;
		private const int PARAM_ASSISTANT_NURSE_CHECK_ACTION_2				= 9;

		/// <summary>
		/// Durations written once in Activate. The main surgeon time bounds cutting and both
		/// electric-pen phases. The assistant doctor time bounds the clamps, the suction pen and
		/// closing up. The anesthesiologist time bounds machine preparation.
		/// </summary>
		private const int PARAM_SURGERY_MAIN_SURGEON_TIME					= 10;
		private const int PARAM_SURGERY_ASSISTANT_DOCTOR_TIME				= 11;
		private const int PARAM_SURGERY_ANESTHEZIOLOGIST_TIME				= 12;

		/// <summary>
		/// Indices passed to GetDoctor. The nurse indices below go to GetNurse instead, which is
		/// why SURGEON and SURGERY_NURSE can both be 0.
		/// </summary>
		private const int SURGEON											= 0;
		private const int ANESTHESIOLOGIST									= 1;
		private const int ASSISTANT											= 2;

		private const int SURGERY_NURSE										= 0;
		private const int ASSISTANT_NURSE									= 1;

		/// <summary>
		/// Called each update with the elapsed time. That time is added to m_timeInState before
		/// dispatch, so a handler's threshold check already counts the current update. Dispatch
		/// uses C# string equality on m_state, and at most one handler runs per call. A SwitchState
		/// made inside a handler therefore takes effect on the next ScriptUpdate. A state with no
		/// branch, such as STATE_IDLE, only accumulates time.
		/// </summary>
		public override void ScriptUpdate(float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
			
			if ( m_stateData.m_state == STATE_NURSES_GOING_TO_WASH_HANDS )
			{
				UpdateStateNursesGoingToWashHands();
			}
			else if ( m_stateData.m_state == STATE_NURSES_WASHING_HANDS )
			{
				UpdateStateNursesWashingHands();
			}
			else if ( m_stateData.m_state == STATE_NURSES_GOING_TO_PPEPARE )
			{
				UpdateStateNursesGoingToPrepare();
			}
			else if ( m_stateData.m_state == STATE_NURSES_PPEPARIRNG )
			{
				UpdateStateNursesPreparing();
			}
			else if ( m_stateData.m_state == STATE_NURSES_GOING_TO_PREPARE_PATIENT )
			{
				UpdateStateNursesGoingToPreparePatient();
			}
			else if ( m_stateData.m_state == STATE_NURSES_PPEPARIRNG_PATIENT )
			{
				UpdateStateNursesPreparingPatient();
			}
			else if ( m_stateData.m_state == STATE_DOCTORS_GOING_TO_WASH_HANDS )
			{
				UpdateStateDoctorsGoingToWashHands();
			}
			else if ( m_stateData.m_state == STATE_DOCTORS_WASHING_HANDS )
			{
				UpdateStateDoctorsWashingHands();
			}
			else if ( m_stateData.m_state == STATE_DOCTORS_GOING_TO_DRESS )
			{
				UpdateStateDoctorsGoingToDress();
			}
			else if ( m_stateData.m_state == STATE_DOCTORS_DRESSING_UP )
			{
				UpdateStateDoctorsDressingUp();
			}
			else if ( m_stateData.m_state == STATE_STAFF_GOING_TO_POSITIONS )
			{
				UpdateStateStaffGoingToPositions();
			}
			else if ( m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_PREPARE )
			{
				UpdateStateAnestheziologyMachinePrepare();
			}
			else if ( m_stateData.m_state == STATE_ANESTHEZIOLOGY_MACHINE_START )
			{
				UpdateStateAnestheziologyMachineStart();
			}
			else if ( m_stateData.m_state == STATE_ANESTHEZIOLOGY_PREPARE_PATIENT )
			{
				UpdateStateAnestheziologyPatientPrepare();
			}
			else if ( m_stateData.m_state == STATE_GIVING_SCALPEL )
			{
				UpdateStateGivingScalpel();
			}
			else if ( m_stateData.m_state == STATE_CUTTING_PATIENT )
			{
				UpdateStateCuttingPatient();
			}
			else if ( m_stateData.m_state == STATE_GIVING_MEDICAL_CLAMPS )
			{
				UpdateStateGivingMedicalClamps();
			}
			else if ( m_stateData.m_state == STATE_USING_MEDICAL_CLAMPS )
			{
				UpdateStateUsingMedicalClamps();
			}
			else if ( m_stateData.m_state == STATE_GOING_WITH_ELEC_PEN )
			{
				UpdateStateGoingWithElecPen();
			}
			else if ( m_stateData.m_state == STATE_GIVING_ELEC_PEN )
			{
				UpdateStateGivingElecPen();
			}
			else if ( m_stateData.m_state == STATE_USING_ELEC_PEN )
			{
				UpdateStateUsingElecPen();
			}
			else if ( m_stateData.m_state == STATE_USING_SUCTION_PEN_MACHINE )
			{
				UpdateStateUsingSuctionPenMachine();
			}
			else if ( m_stateData.m_state == STATE_GOING_WITH_SUCTION_PEN )
			{
				UpdateStateGoingWithSuctionPen();
			}
			else if ( m_stateData.m_state == STATE_GIVING_SUCTION_PEN )
			{
				UpdateStateGivingSuctionPen();
			}
			else if ( m_stateData.m_state == STATE_USING_SUCTION_PEN )
			{
				UpdateStateUsingSuctionPen();
			}
			else if ( m_stateData.m_state == STATE_USING_ELEC_PEN_AGAIN )
			{
				UpdateStateUsingElecPenAgain();
			}
			else if ( m_stateData.m_state == STATE_CLOSING_UP_PATIENT )
			{
				UpdateStateClosingUpPatient();
			}
			else if ( m_stateData.m_state == STATE_START_END_SEQUENCE )
			{
				UpdateStateStartEndSequence();
			}
			else if ( m_stateData.m_state == STATE_PART_STAFF_GOING_TO_UNDRESS )
			{
				UpdateStatePartStaffGoingToUndress();
			}
			else if ( m_stateData.m_state == STATE_PART_STAFF_UNDRESSING_UP )
			{
				UpdateStatePartStaffUndressingUp();
			}
			else if ( m_stateData.m_state == STATE_PART_STAFF_GOING_TO_WASH )
			{
				UpdateStatePartStaffGoingToWash();
			}
			else if ( m_stateData.m_state == STATE_PART_STAFF_WASHING )
			{
				UpdateStatePartStaffWashing();
			}
			else if ( m_stateData.m_state == STATE_WAKE_UP_PATIENT )
			{
				UpdateStateWakeUpPatient();
			}
			else if ( m_stateData.m_state == STATE_GOING_TO_UNCOVER_PATIENT )
			{
				UpdateStateGoingToUncoverPatient();
			}
			else if ( m_stateData.m_state == STATE_UNCOVER_PATIENT )
			{
				UpdateStateUncoverPatient();
			}
			else if ( m_stateData.m_state == STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE )
			{
				UpdateStateTurnOffAnesteziologyMachine();
			}
			else if ( m_stateData.m_state == STATE_REST_STAFF_GOING_TO_UNDRESS )
			{
				UpdateStateRestStaffGoingToUndress();
			}
			else if ( m_stateData.m_state == STATE_REST_STAFF_UNDRESSING_UP )
			{
				UpdateStateRestStaffUndressingUp();
			}
			else if ( m_stateData.m_state == STATE_REST_STAFF_GOING_TO_WASH )
			{
				UpdateStateRestStaffGoingToWash();
			}
			else if ( m_stateData.m_state == STATE_REST_STAFF_WASHING )
			{
				UpdateStateRestStaffWashing();
			}
			else if ( m_stateData.m_state == STATE_ASSISTANT_NURSE_GOING_TO_WAIT )
			{
				UpdateStateAssistanNurseGoingToWait();
			}
			else if ( m_stateData.m_state == STATE_PROCEDURE_FINISHED )
			{
				UpdateStateProcedureFinished();
			}
		}
			
		/// <summary>
		/// Starts a run. It takes over all five staff, sends the two nurses toward the sinks,
		/// stores skill levels and the three duration parameters, reserves the room when one
		/// exists, and switches to STATE_NURSES_GOING_TO_WASH_HANDS. The first handler picks that
		/// state up on the next ScriptUpdate.
		/// </summary>
		public override void Activate()
		{
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);

			// Takes over staff 
			SendMessage(mainSurgeon, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			// The anesthesiologist and assistant surgeon are taken over now as well, even though
			// CallDoctors only moves them several states later.
			SendMessage(assistantSurgeon, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(anestesiologist, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(surgeryNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			SendMessage(assistantNurse, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));

			// Move staff to locations
			TileObject sink1 = GetEquipment(SINK_ONE);
			TileObject sink2 = GetEquipment(SINK_TWO);

			// Each walk is paired with a reservation of the same object. The next handler calls
			// UseComponent.Activate, which names no object, only once the nurse has stopped
			// walking.
			surgeryNurse.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex(), MovementType.WALKING);
			surgeryNurse.GetComponent<UseComponent>().ReserveObject(sink1);

			assistantNurse.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(), sink2.GetFloorIndex(), MovementType.WALKING);
			assistantNurse.GetComponent<UseComponent>().ReserveObject(sink2);

			// set AI parameters
			float mainSurgeonSkillLevel = mainSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString());
			SetParam(PARAM_PROCEDURE_MAIN_SURGEON_SKILL, mainSurgeonSkillLevel);

			float assistantSurgeonSkillLevel = assistantSurgeon.GetComponent<EmployeeComponent>().GetSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString());
			SetParam(PARAM_PROCEDURE_ASSISTANT_SURGEON_SKILL, assistantSurgeonSkillLevel);

			float anestesiologistSkillLevel = anestesiologist.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_DOC_SPEC_ANESTHESIOLOGY");
			SetParam(PARAM_PROCEDURE_ANESTHEZIOLOGIST_SKILL, anestesiologistSkillLevel);

			float nurseSkillLevel = surgeryNurse.GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_NURSE_SPEC_MEDICAL_SURGERY");
			SetParam(PARAM_PROCEDURE_SURGERY_NURSE_SKILL, nurseSkillLevel);

			// GetActionTime receives the doctor, 10 for the main surgeon or 8 for the other two,
			// and that doctor's skill level. Its result becomes the threshold a timed state
			// compares m_timeInState against. For example, if the main-surgeon slot holds 12,
			// UpdateStateCuttingPatient moves on only once more than 12 units of deltaTime have
			// accumulated.
			SetParam(PARAM_SURGERY_MAIN_SURGEON_TIME, GetActionTime(mainSurgeon, 10, mainSurgeonSkillLevel));
			SetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME, GetActionTime(assistantSurgeon, 8, assistantSurgeonSkillLevel));
			SetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME, GetActionTime(anestesiologist, 8, anestesiologistSkillLevel));

			// The room is marked as held by this script only if its entity exists.
			// UpdateStateProcedureFinished clears the same field behind the same null check.
			if ( m_stateData.m_procedureScene.m_room.GetEntity() != null )
				m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = this;

			SwitchState(STATE_NURSES_GOING_TO_WASH_HANDS);
		}

		/// <summary>
		/// Each nurse starts one SINGLE_USE of her sink as soon as she stops walking. A single use
		/// ends on its own, after which IsUsing is false again. The surgery nurse's check flag and
		/// ACTION_1 therefore keep the activation from repeating on later updates.
		/// </summary>
		private void UpdateStateNursesGoingToWashHands()
		{
			// Utils
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsUsing() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1f )
			{
				SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
				surgeryNurseUseComponent.Activate(UseComponentMode.SINGLE_USE);
			}

			if (!assistantNurseWalkComponent.IsBusy() && !assistantNurseUseComponent.IsUsing() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1f )
			{
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1 , 1);
				assistantNurseUseComponent.Activate(UseComponentMode.SINGLE_USE);
			}

			// Keeps a nurse who is neither walking nor using in a standing idle pose instead of a
			// finished animation.
			NursesIdleStateCheck();

			// The activation checks above run earlier in the same update, so a nurse who has just
			// arrived has her use started before the state ends. Both flags go back to 0 because
			// later states reuse the slots: the surgery nurse's flag in
			// UpdateStateStaffGoingToPositions and ACTION_1 in the assistant-nurse helpers.
			if (!surgeryNurseWalkComponent.IsBusy() && !assistantNurseWalkComponent.IsBusy())
			{
				SetParam(PARAM_SURGERY_NURSE_CHECK, 0);
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
				SwitchState(STATE_NURSES_WASHING_HANDS);
			}
		}

		/// <summary>
		/// Waits until neither nurse's UseComponent reports busy, so both single sink uses have
		/// finished. The nurses then head to scrubs shelves one and two with reservations.
		/// </summary>
		private void UpdateStateNursesWashingHands()
		{
			// Utils
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			NursesIdleStateCheck();

			if (!surgeryNurseUseComponent.IsBusy() && !assistantNurseUseComponent.IsBusy()) 
			{
				// Move staff to locations
				TileObject scrubs1 = GetEquipment(SCRUBS_SHELF_ONE);
				TileObject scrubs2 = GetEquipment(SCRUBS_SHELF_TWO);

				surgeryNurse.GetComponent<WalkComponent>().SetDestination(scrubs1.GetDefaultUsePosition(), scrubs1.GetFloorIndex(), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent>().ReserveObject(scrubs1);

				assistantNurse.GetComponent<WalkComponent>().SetDestination(scrubs2.GetDefaultUsePosition(), scrubs2.GetFloorIndex(), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent>().ReserveObject(scrubs2);

				SwitchState(STATE_NURSES_GOING_TO_PPEPARE);
			}
		}

		/// <summary>
		/// No flag guards activation in this state. A nurse who has arrived and is not using gets
		/// Activate again on each such update. Leaving depends only on both walks finishing, and
		/// the use itself is waited out in UpdateStateNursesPreparing.
		/// </summary>
		private void UpdateStateNursesGoingToPrepare()
		{
			// Utils
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsUsing())
			{
				surgeryNurseUseComponent.Activate(UseComponentMode.SINGLE_USE);
			}

			if (!assistantNurseWalkComponent.IsBusy() && !assistantNurseUseComponent.IsUsing())
			{
				assistantNurseUseComponent.Activate(UseComponentMode.SINGLE_USE);
			}

			NursesIdleStateCheck();

			if (!surgeryNurseWalkComponent.IsBusy() && !assistantNurseWalkComponent.IsBusy())
			{
				SwitchState(STATE_NURSES_PPEPARIRNG);
			}
		}

		/// <summary>
		/// Runs once both nurses stop using the shelves. The surgery nurse goes to the equipment
		/// cabinet and the assistant nurse to the warming cabinet, each with a reservation, and
		/// both change clothes now.
		/// </summary>
		private void UpdateStateNursesPreparing()
		{			
			// Utils
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			NursesIdleStateCheck();

			if (!surgeryNurseUseComponent.IsUsing() && !assistantNurseUseComponent.IsUsing()) 
			{
				// Move staff to locations
				TileObject cabinetTile = GetEquipment(EQUIPMENT_CABINET);
				TileObject warmingCabinetTile = GetEquipment(WARMING_CABINET);

				surgeryNurse.GetComponent<WalkComponent>().SetDestination(cabinetTile.GetDefaultUsePosition(), cabinetTile.GetFloorIndex(), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent>().ReserveObject(cabinetTile);

				// The dress-code colour is read from the surgery nurse's department and reused for
				// the assistant nurse. The surgery nurse gets the surgeon style list and the
				// assistant nurse gets the scrubs list.
				GameDBColor mySurgeryDressCode = surgeryNurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
				surgeryNurse.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON"}, mySurgeryDressCode );

				assistantNurse.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS"}, mySurgeryDressCode );

				assistantNurse.GetComponent<WalkComponent>().SetDestination(warmingCabinetTile.GetDefaultUsePosition(), warmingCabinetTile.GetFloorIndex(), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent>().ReserveObject(warmingCabinetTile);

				SwitchState(STATE_NURSES_GOING_TO_PREPARE_PATIENT);
			}
		}

		/// <summary>
		/// Same arrive-then-activate pattern as UpdateStateNursesGoingToPrepare, this time at the
		/// two cabinets.
		/// </summary>
		private void UpdateStateNursesGoingToPreparePatient()
		{
			// Utils
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsUsing())
			{
				surgeryNurseUseComponent.Activate(UseComponentMode.SINGLE_USE);
			}

			if (!assistantNurseWalkComponent.IsBusy() && !assistantNurseUseComponent.IsUsing())
			{
				assistantNurseUseComponent.Activate(UseComponentMode.SINGLE_USE);
			}

			NursesIdleStateCheck();

			if (!surgeryNurseWalkComponent.IsBusy() && !assistantNurseWalkComponent.IsBusy())
			{
				SwitchState(STATE_NURSES_PPEPARIRNG_PATIENT);
			}
		}

		/// <summary>
		/// Runs once both nurses finish at the cabinets. The doctors are sent to the sinks and the
		/// surgery nurse to the surgery instruments, which she uses until interrupted from the next
		/// state onward. The assistant nurse walks to the main surgeon's bed position without any
		/// reservation.
		/// </summary>
		private void UpdateStateNursesPreparingPatient()
		{
			// Utils
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			NursesIdleStateCheck();

			if (!surgeryNurseUseComponent.IsUsing() && !assistantNurseUseComponent.IsUsing()) 
			{
				CallDoctors();

				TileObject surgeryTools = GetEquipment(SURGERY_INSTRUMENTS);
				surgeryNurse.GetComponent<WalkComponent>().SetDestination(surgeryTools.GetDefaultUsePosition(), surgeryTools.GetFloorIndex(), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent>().ReserveObject(surgeryTools);

				// AsssignPosition turns a bed-position value into a map point. The floor index
				// always comes from equipment slot 0, so every bed-side walk assumes the table
				// stands on that object's floor.
				assistantNurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				SwitchState(STATE_DOCTORS_GOING_TO_WASH_HANDS);
			}
		}

		/// <summary>
		/// Sends the main surgeon, assistant surgeon and anesthesiologist to sinks one, two and
		/// three and reserves each sink. It is called only from UpdateStateNursesPreparingPatient,
		/// after the nurses have long left sinks one and two.
		/// </summary>
		private void CallDoctors()
		{
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);

			// Move docs to location
			TileObject mainSinkDocs = GetEquipment(SINK_ONE);
			TileObject assistantSinkDocs = GetEquipment(SINK_TWO);
			TileObject anestheziologistSinkDocs = GetEquipment(SINK_THREE);

			mainSurgeon.GetComponent<WalkComponent>().SetDestination(mainSinkDocs.GetDefaultUsePosition(), mainSinkDocs.GetFloorIndex(), MovementType.WALKING);
			mainSurgeon.GetComponent<UseComponent>().ReserveObject(mainSinkDocs);

			assistantSurgeon.GetComponent<WalkComponent>().SetDestination(assistantSinkDocs.GetDefaultUsePosition(), assistantSinkDocs.GetFloorIndex(), MovementType.WALKING);
			assistantSurgeon.GetComponent<UseComponent>().ReserveObject(assistantSinkDocs);

			anestesiologist.GetComponent<WalkComponent>().SetDestination(anestheziologistSinkDocs.GetDefaultUsePosition(), anestheziologistSinkDocs.GetFloorIndex(), MovementType.WALKING);
			anestesiologist.GetComponent<UseComponent>().ReserveObject(anestheziologistSinkDocs);
		}

		/// <summary>
		/// The three doctors and the surgery nurse are each activated UNTIL_INTERRUPTED once they
		/// arrive. They keep using the sink, or the instruments for the nurse, until a later state
		/// calls Interrupt. CheckAsistantNursePreparingPatient runs first on every update to give
		/// the assistant nurse her arrival pose and her one-time bubble.
		/// </summary>
		private void UpdateStateDoctorsGoingToWashHands()
		{
			CheckAsistantNursePreparingPatient();

			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			WalkComponent mainSurgeonWalkComponent = mainSurgeon.GetComponent<WalkComponent>();
			UseComponent mainSurgeonUseComponent = mainSurgeon.GetComponent<UseComponent>();

			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			WalkComponent assistantSurgeonWalkComponent = assistantSurgeon.GetComponent<WalkComponent>();
			UseComponent assistantSurgeonUseComponent = assistantSurgeon.GetComponent<UseComponent>();

			Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent anestesiologistWalkComponent = anestesiologist.GetComponent<WalkComponent>();
			UseComponent anestesiologistUseComponent = anestesiologist.GetComponent<UseComponent>();

			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			if (!mainSurgeonWalkComponent.IsBusy() && !mainSurgeonUseComponent.IsUsing() )
			{
				mainSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!assistantSurgeonWalkComponent.IsBusy() && !assistantSurgeonUseComponent.IsUsing())
			{
				assistantSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!anestesiologistWalkComponent.IsBusy() && !anestesiologistUseComponent.IsUsing())
			{
				anestesiologistUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsUsing())
			{
				surgeryNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent patientHospitalizationComponent = patient.GetComponent<HospitalizationComponent>();

			// Leaving needs all four walkers to have arrived and the patient's hospitalization
			// state to be BeingTreated, so the team can wait here indefinitely for the patient.
			// The assistant nurse's cover_patient animation is queued now, and the next state
			// waits for it to finish before calling CoverPatient.
			if (!mainSurgeonWalkComponent.IsBusy() && !assistantSurgeonWalkComponent.IsBusy() && !anestesiologistWalkComponent.IsBusy() && !surgeryNurseWalkComponent.IsBusy() && patientHospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated)
			{
				Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
				AnimModelComponent assistantNurseAnimModelCompontent = assistantNurse.GetComponent<AnimModelComponent>();
				assistantNurseAnimModelCompontent.QueueAnimation("cover_patient", false, true);

				SwitchState(STATE_DOCTORS_WASHING_HANDS);
			}
		}

		/// <summary>
		/// Two independent triggers share this state. When the assistant nurse's animation is idle,
		/// the patient is covered and only the main surgeon leaves his sink for scrubs shelf one.
		/// Once the accumulated time passes 3, the assistant surgeon and anesthesiologist follow to
		/// shelves two and three and the state ends. The idle branch is tested on every update, not
		/// once.
		/// </summary>
		private void UpdateStateDoctorsWashingHands()
		{
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			AnimModelComponent assistantNurseAnimModelCompontent = assistantNurse.GetComponent<AnimModelComponent>();

			if (assistantNurseAnimModelCompontent.IsIdle())
			{
				CoverPatient();
				assistantNurseAnimModelCompontent.PlayAnimation("stand_look_idle", true);

				Entity mainSurgeon = GetDoctor(SURGEON);
				mainSurgeon.GetComponent<UseComponent>().Interrupt();

				TileObject clothingShelfDocs = GetEquipment(SCRUBS_SHELF_ONE);
				mainSurgeon.GetComponent<WalkComponent>().SetDestination(clothingShelfDocs.GetDefaultUsePosition(), clothingShelfDocs.GetFloorIndex(), MovementType.WALKING);
				mainSurgeon.GetComponent<UseComponent>().ReserveObject(clothingShelfDocs);
			}

			// At a steady deltaTime of 0.02, the 3 threshold is passed after about 150 updates.
			if (m_stateData.m_timeInState > 3f )
			{
				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				assistantSurgeon.GetComponent<UseComponent>().Interrupt();

				Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);
				anestesiologist.GetComponent<UseComponent>().Interrupt();

				TileObject clothingShelfAssistant = GetEquipment(SCRUBS_SHELF_TWO);
				TileObject clothingShelfAnestesiologist = GetEquipment(SCRUBS_SHELF_THREE);

				assistantSurgeon.GetComponent<WalkComponent>().SetDestination(clothingShelfAssistant.GetDefaultUsePosition(), clothingShelfAssistant.GetFloorIndex(), MovementType.WALKING);
				assistantSurgeon.GetComponent<UseComponent>().ReserveObject(clothingShelfAssistant);

				anestesiologist.GetComponent<WalkComponent>().SetDestination(clothingShelfAnestesiologist.GetDefaultUsePosition(), clothingShelfAnestesiologist.GetFloorIndex(), MovementType.WALKING);
				anestesiologist.GetComponent<UseComponent>().ReserveObject(clothingShelfAnestesiologist);

				SwitchState(STATE_DOCTORS_GOING_TO_DRESS);
			}
		}

		/// <summary>
		/// The surgery nurse has been using the instruments since
		/// UpdateStateDoctorsGoingToWashHands. She is interrupted here only if IsUsing confirms
		/// that exact object, and the instruments are then forced to frame 1. The state ends when
		/// the three doctors stop walking; the nurse is not part of that test.
		/// </summary>
		private void UpdateStateDoctorsGoingToDress()
		{
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			WalkComponent mainSurgeonWalkComponent = mainSurgeon.GetComponent<WalkComponent>();
			UseComponent mainSurgeonUseComponent = mainSurgeon.GetComponent<UseComponent>();

			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			WalkComponent assistantSurgeonWalkComponent = assistantSurgeon.GetComponent<WalkComponent>();
			UseComponent assistantSurgeonUseComponent = assistantSurgeon.GetComponent<UseComponent>();

			Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent anestesiologistWalkComponent = anestesiologist.GetComponent<WalkComponent>();
			UseComponent anestesiologistUseComponent = anestesiologist.GetComponent<UseComponent>();

			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();
			TileObject waitTile = GetEquipment(SURGERY_INSTRUMENTS);

			if ( surgeryNurseUseComponent.IsUsing( waitTile ) )
			{
				surgeryNurseUseComponent.Interrupt();
				waitTile.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				AnimModelComponent surgeryNursAnimModelCompontent = surgeryNurse.GetComponent<AnimModelComponent>();
				surgeryNursAnimModelCompontent.PlayAnimation("stand_look_idle", true);
			}

			// Each doctor begins an UNTIL_INTERRUPTED use of his reserved shelf on arrival.
			// UpdateStateDoctorsDressingUp ends these uses with Interrupt.
			if (!mainSurgeonWalkComponent.IsBusy() && !mainSurgeonUseComponent.IsUsing())
			{
				mainSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!assistantSurgeonWalkComponent.IsBusy() && !assistantSurgeonUseComponent.IsUsing())
			{
				assistantSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!anestesiologistWalkComponent.IsBusy() && !anestesiologistUseComponent.IsUsing())
			{
				anestesiologistUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!mainSurgeonWalkComponent.IsBusy() && !assistantSurgeonWalkComponent.IsBusy() && !anestesiologistWalkComponent.IsBusy())
			{
				SwitchState(STATE_DOCTORS_DRESSING_UP);
			}
		}

		/// <summary>
		/// After more than 3 units of accumulated time, the doctors' shelf uses end, they are
		/// dressed, and the whole team is dispatched to the table. The two surgeons get the surgeon
		/// style, the anesthesiologist gets scrubs, and all three use the surgery nurse's
		/// department colour rather than their own.
		/// </summary>
		private void UpdateStateDoctorsDressingUp()
		{
			if (m_stateData.m_timeInState > 3f)
			{
				Entity mainSurgeon = GetDoctor(SURGEON);
				mainSurgeon.GetComponent<UseComponent>().Interrupt();

				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				assistantSurgeon.GetComponent<UseComponent>().Interrupt();

				Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);
				anestesiologist.GetComponent<UseComponent>().Interrupt();

				Entity surgeryNurse = GetNurse(SURGERY_NURSE);

				GameDBColor mySurgeryDressCode = surgeryNurse.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_SURGERY];
				mainSurgeon.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON"}, mySurgeryDressCode );
				assistantSurgeon.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_SURGEON", "CLTHSTL_MALE_SURGEON"}, mySurgeryDressCode );
				anestesiologist.GetComponent<AnimModelComponent>().ForceClothingStyle(new string[]{"CLTHSTL_FEMALE_SCRUBS", "CLTHSTL_MALE_SCRUBS"}, mySurgeryDressCode );



				Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
				WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();

				// Move staff to positions
				TileObject defibrilator = GetEquipment(DEFIBBRILATOR);
				TileObject stool = GetEquipment(STOOL);

				// The surgeons and surgery nurse walk to bed positions without reservations. The
				// anesthesiologist reserves the stool and reaches it through GoSit. The assistant
				// nurse reserves the defibrillator she is walking to.
				mainSurgeon.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
				assistantSurgeon.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				anestesiologist.GetComponent<UseComponent>().ReserveObject(stool);
				anestesiologist.GetComponent<WalkComponent>().GoSit(stool, MovementType.WALKING);

				surgeryNurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				assistantNurseWalkComponent.SetDestination(defibrilator.GetDefaultUsePosition(), defibrilator.GetFloorIndex(), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent>().ReserveObject(defibrilator);

				SwitchState(STATE_STAFF_GOING_TO_POSITIONS);
			}
		}

		/// <summary>
		/// Each actor gets a one-shot arrival action guarded by its own check flag. Surgeons and
		/// the surgery nurse take an idle pose and face the direction AsssignOrientation gives for
		/// their bed position. The anesthesiologist queues the sit-and-type animations. The state
		/// ends only when all five have stopped walking.
		/// </summary>
		private void UpdateStateStaffGoingToPositions()
		{
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			WalkComponent mainSurgeonWalkComponent = mainSurgeon.GetComponent<WalkComponent>();

			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			WalkComponent assistantSurgeonWalkComponent = assistantSurgeon.GetComponent<WalkComponent>();

			Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent anestesiologistWalkComponent = anestesiologist.GetComponent<WalkComponent>();

			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			if (!mainSurgeonWalkComponent.IsBusy() &&  GetParam(PARAM_MAIN_SURGEON_CHECK) < 1f)
			{
				SetParam(PARAM_MAIN_SURGEON_CHECK, 1);
				mainSurgeon.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
				mainSurgeon.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
			}

			if (!assistantSurgeonWalkComponent.IsBusy() && GetParam(PARAM_ASSISTANT_SURGEON_CHECK) < 1f)
			{
				SetParam(PARAM_ASSISTANT_SURGEON_CHECK, 1);
				assistantSurgeon.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle_surgery", true);
				assistantSurgeon.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeonAsistantPosition));
			}

			if ( !anestesiologistWalkComponent.IsBusy() &&  GetParam(PARAM_ANESTHEZIOLOGIST_CHECK) < 1f)
			{
				SetParam(PARAM_ANESTHEZIOLOGIST_CHECK, 1);

				anestesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
				anestesiologist.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true, false);
			}

			if (!surgeryNurseWalkComponent.IsBusy() && GetParam(PARAM_SURGERY_NURSE_CHECK) < 1f)
			{
				SetParam(PARAM_SURGERY_NURSE_CHECK, 1);
				surgeryNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				surgeryNurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.SurgeryNursePosition));
			}

			// The assistant nurse has no flag. Once her UNTIL_INTERRUPTED use starts, IsUsing
			// keeps the defibrillator frame force and the activation from repeating.
			// UpdateStateAnestheziologyPatientPrepare later interrupts the use and resets the
			// frame to 0.
			if (!assistantNurseWalkComponent.IsBusy() && !assistantNurseUseComponent.IsUsing())
			{
				TileObject defibrilator = GetEquipment(DEFIBBRILATOR);
				defibrilator.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

				assistantNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!mainSurgeonWalkComponent.IsBusy() && !surgeryNurseWalkComponent.IsBusy() && !assistantSurgeonWalkComponent.IsBusy() && !anestesiologistWalkComponent.IsBusy() && !assistantNurseWalkComponent.IsBusy())
			{
				SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_PREPARE);
			}
		}

		/// <summary>
		/// Waits out the anesthesiologist duration. It then queues sit_type_out on him and sets the
		/// anesthetic machine to frame 1, which UpdateStateTurnOffAnesteziologyMachine sets back to
		/// 0.
		/// </summary>
		private void UpdateStateAnestheziologyMachinePrepare()
		{
			if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ANESTHEZIOLOGIST_TIME))
			{
				Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
				anesthesiologyDoc.GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);

				TileObject anesthesiologyObject = GetEquipment(ANESTHETIC_MACHINE);
				anesthesiologyObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

				SwitchState(STATE_ANESTHEZIOLOGY_MACHINE_START);
			}
		}

		/// <summary>
		/// Waits until the anesthesiologist's queued animations have played out. His current
		/// animation direction is passed to ForceSittingDirection before the relax-at-PC sequence
		/// is queued. The state advances at once, and the next handler waits for that sequence to
		/// go idle.
		/// </summary>
		private void UpdateStateAnestheziologyMachineStart()
		{
			Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
			AnimModelComponent anesthesiologyDocAnimModel = anesthesiologyDoc.GetComponent<AnimModelComponent>();

			if ( anesthesiologyDocAnimModel.IsIdle() )
			{
				// bring back to idle
				anesthesiologyDoc.GetComponent<WalkComponent>().ForceSittingDirection(anesthesiologyDoc.GetComponent<AnimModelComponent>().m_state.m_direction);
				anesthesiologyDoc.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
				anesthesiologyDoc.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", false, false);
				anesthesiologyDoc.GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false, true);

				SwitchState(STATE_ANESTHEZIOLOGY_PREPARE_PATIENT);
			}
		}

		/// <summary>
		/// Starts the operation proper once the anesthesiologist's relax sequence has finished. The
		/// patient takes the respirator pose, the room lights come on, the assistant nurse is
		/// released from the defibrillator, and the scalpel hand-off begins.
		/// </summary>
		private void UpdateStateAnestheziologyPatientPrepare()
		{
			Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);

			if ( anesthesiologyDoc.GetComponent<AnimModelComponent>().IsIdle() )
			{
				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);

				SpeakCharacter(anesthesiologyDoc, null, "BUBBLE_THUMB_UP", 2f);

				// toggle lights
				List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[]{"operating_room_lights"}, AccessRights.PATIENT_PROCEDURE, false );
				foreach ( TileObject light in lights )
				{
					light.SetLightEnabled(true);
				}

				Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
				UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();
				WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
				// The assistant nurse's UNTIL_INTERRUPTED defibrillator use ends here. Her walk to
				// the electro machine carries no reservation; UpdateStateGivingMedicalClamps
				// reserves and activates the machine later.
				assistantNurseUseComponent.Interrupt();

				TileObject defibrilator = GetEquipment(DEFIBBRILATOR);
				defibrilator.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

				TileObject machine = GetEquipment(ELECTRO_MACHINE);
				assistantNurseWalkComponent.SetDestination(machine.GetDefaultUsePosition(), machine.GetFloorIndex(), MovementType.WALKING);

				// Both flags are cleared so that CheckAsistantNurseWalk, called from the next two
				// states, gives the assistant nurse her idle pose once after this walk.
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 0);

				// Ask for surgery scalpel
				Entity mainSurgeon = GetDoctor(SURGEON);
				Entity surgeryNurse = GetNurse(SURGERY_NURSE);

				AnimModelComponent mainSyrgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();
				AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();

				SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SCALPEL_PLEASE", 2f);

				// The pass and take animations start on the same update. UpdateStateGivingScalpel
				// waits for both models to be idle, so the hand-off lasts as long as the longer of
				// the two animations.
				surgeryNurseAnimModelComponent.PlayAnimation("pass_item_side_right", false);
				mainSyrgeonAnimModel.PlayAnimation("take_item_side_left", false);
				SwitchState(STATE_GIVING_SCALPEL);
			}
		}

		/// <summary>
		/// Waits for the scalpel pass and take to finish. The main surgeon then queues the chest
		/// animations, and the chest idle stays until a later state plays stand_idle_surgery over
		/// it.
		/// </summary>
		private void UpdateStateGivingScalpel()
		{
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			AnimModelComponent mainSyrgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();

			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();

			CheckAsistantNurseWalk();

			if (surgeryNurseAnimModelComponent.IsIdle() && mainSyrgeonAnimModel.IsIdle())
			{
				SpeakCharacter(mainSurgeon, null, "BUBBLE_SCALPEL_USE", 2f);
				mainSyrgeonAnimModel.QueueAnimation("surgery_chest_in", false, true);
				mainSyrgeonAnimModel.QueueAnimation("surgery_chest_idle", true, false);

				SwitchState(STATE_CUTTING_PATIENT);
			}
		}

		/// <summary>
		/// Both checks use the same threshold, so on the update the main surgeon duration is
		/// exceeded three things happen together: the surgeon returns to his idle pose, the patient
		/// gets the incision frame and a random blood mark, and the clamps hand-off to the
		/// assistant surgeon starts.
		/// </summary>
		private void UpdateStateCuttingPatient()
		{
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			AnimModelComponent mainSyrgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();

			CheckAsistantNurseWalk();

			if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
			{
				mainSyrgeonAnimModel.PlayAnimation("stand_idle_surgery", true);
			}

			if ( m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME) )
			{
				// Utils
				Entity surgeryNurse = GetNurse(SURGERY_NURSE);
				AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();

				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				AnimModelComponent assistatSurgeonAnimModelComponent = assistantSurgeon.GetComponent<AnimModelComponent>();

				// MakeHoleInPatient moves both mask objects to frame 2. CloseUpPatient later sets
				// them back to frame 1.
				MakeHoleInPatient();
				MakeRandomMess();

				SpeakCharacter(assistantSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_CLAMPS_PLEASE", 2f);

				surgeryNurseAnimModelComponent.PlayAnimation("pass_item_diagonally_right", false);
				assistatSurgeonAnimModelComponent.PlayAnimation("take_item_diagonally_right", false);

				SwitchState(STATE_GIVING_MEDICAL_CLAMPS);
			}
		}

		/// <summary>
		/// Runs when the assistant surgeon and surgery nurse have both finished the clamps
		/// hand-off. The assistant surgeon starts his chest animations and the surgery nurse
		/// returns to standing idle. The assistant nurse reserves the electro machine and begins an
		/// UNTIL_INTERRUPTED use of it in one step. AnesteziologistMachineCheck only queues
		/// animations, so nothing waits on it here.
		/// </summary>
		private void UpdateStateGivingMedicalClamps()
		{
			// Utils
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			AnimModelComponent surgeryNurseAnimModelComponent = surgeryNurse.GetComponent<AnimModelComponent>();

			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			AnimModelComponent assistatSurgeonAnimModelComponent = assistantSurgeon.GetComponent<AnimModelComponent>();

			if (assistatSurgeonAnimModelComponent.IsIdle() && surgeryNurseAnimModelComponent.IsIdle() )
			{
				SpeakCharacter(assistantSurgeon, null, "BUBBLE_CLAMPS_USE", 2f);
				assistatSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_in", false, true);
				assistatSurgeonAnimModelComponent.QueueAnimation("surgery_assistant_chest_idle", true, false);

				surgeryNurseAnimModelComponent.PlayAnimation("stand_idle", true);

				Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
				UseComponent assisantNurseUseComponent = assisantNurse.GetComponent<UseComponent>();
				TileObject machine = GetEquipment(ELECTRO_MACHINE);

				assisantNurseUseComponent.ReserveObject(machine);
				assisantNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);

				AnesteziologistMachineCheck();

				SwitchState(STATE_USING_MEDICAL_CLAMPS);
			}
		}

		/// <summary>
		/// While the clamps are in use, the electro machine is forced to frame 1 on any update
		/// where the assistant nurse's animation returns a non-null first event for index 0. The
		/// frame stays at 1 until UpdateStateWakeUpPatient resets it.
		/// </summary>
		private void UpdateStateUsingMedicalClamps()
		{
			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
			AnimModelComponent assisantNurseAnimModelComponent = assisantNurse.GetComponent<AnimModelComponent>();

			if (assisantNurseAnimModelComponent.GetFirstEvent(0) != null)
				GetEquipment(ELECTRO_MACHINE).GetComponent<AnimatedObjectComponent>().ForceFrame(1);

			// After the assistant doctor duration, the assistant nurse's machine use is
			// interrupted, and she walks to her own bed position to bring the electric pen. The
			// patient gets another random blood mark.
			if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
			{
				Entity mainSurgeon = GetDoctor(SURGEON);

				// Ask for elec pen
				SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_ELEC_PEN_PLEASE", 2f);

				UseComponent assisantNurseUseComponent = assisantNurse.GetComponent<UseComponent>();
				assisantNurseUseComponent.Interrupt();

				MakeRandomMess();

				// Move assistant nurse
				assisantNurse.GetComponent<WalkComponent>().SetDestination( AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition ), GetEquipment(0).GetFloorIndex() , MovementType.WALKING);

				AnesteziologistPatientCheck();

				SwitchState(STATE_GOING_WITH_ELEC_PEN);
			}
		}

		/// <summary>
		/// Waits for the assistant nurse to reach her bed position. The assistant surgeon leaves
		/// his chest loop, and the nurse faces the table before the pass and take animations with
		/// the main surgeon start.
		/// </summary>
		private void UpdateStateGoingWithElecPen()
		{
			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
			if (!assisantNurse.GetComponent<WalkComponent>().IsBusy())
			{
				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
				assistantSurgeonAnimModel.PlayAnimation("stand_idle_surgery", true);

				// Ask for elec pen
				Entity mainSurgeon = GetDoctor(SURGEON);
				AnimModelComponent mainSyrgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();
				AnimModelComponent assisantNurseAnimModelComponent = assisantNurse.GetComponent<AnimModelComponent>();

				assisantNurseAnimModelComponent.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));
				assisantNurseAnimModelComponent.PlayAnimation("pass_equipment_diagonally_left", false);
				mainSyrgeonAnimModel.PlayAnimation("take_item_diagonally_left", false);

				SwitchState(STATE_GIVING_ELEC_PEN);
			}
		}

		/// <summary>
		/// The walk check is already satisfied when this state starts, so in practice the state
		/// waits for the main surgeon's take animation to finish. The assistant nurse is then sent
		/// to the suction machine without a reservation, and ACTION_1 is cleared for
		/// CheckAsistantNurseWalk in the next state.
		/// </summary>
		private void UpdateStateGivingElecPen()
		{
			// UTILS
			Entity mainSurgeon = GetDoctor(SURGEON);
			AnimModelComponent mainSyrgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();
			
			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);

			if (!assisantNurse.GetComponent<WalkComponent>().IsBusy() && mainSyrgeonAnimModel.IsIdle() )
			{
				TileObject machine = GetEquipment(SUCTION_MACHINE);
				assisantNurse.GetComponent<WalkComponent>().SetDestination(machine.GetDefaultUsePosition(), machine.GetFloorIndex(), MovementType.WALKING);
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);

				SpeakCharacter(mainSurgeon, null, "BUBBLE_ELEC_PEN_USE", 2f);
				mainSyrgeonAnimModel.QueueAnimation("surgery_chest_in", false, true);
				mainSyrgeonAnimModel.QueueAnimation("surgery_chest_idle", true, false);

				SwitchState(STATE_USING_ELEC_PEN);
			}
		}

		private void UpdateStateUsingElecPen()
		{
			// Utils
			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);

			// Gives the assistant nurse her idle pose once she reaches the suction machine.
			CheckAsistantNurseWalk();

			// Both conditions must hold, so a slow walk to the suction machine lengthens this
			// phase beyond the main surgeon duration. The nurse then reserves the machine and
			// makes one SINGLE_USE of it, which the next state waits out.
			if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME) && !assisantNurse.GetComponent<WalkComponent>().IsBusy())
			{
				AnesteziologistMachineCheck();

				Entity assistantSurgeon = GetDoctor(ASSISTANT);

				// Ask for sucktion pen
				SpeakCharacter(assistantSurgeon, "DIALOGUE_STAFF_SURGEON_TOOL", "BUBBLE_SUCCION_PEN_PLEASE", 2f);
				UseComponent assistantNurseUseComponent = assisantNurse.GetComponent<UseComponent>();
				TileObject machine = GetEquipment(SUCTION_MACHINE);
				assistantNurseUseComponent.ReserveObject(machine);
				assistantNurseUseComponent.Activate(UseComponentMode.SINGLE_USE);

				SwitchState(STATE_USING_SUCTION_PEN_MACHINE);
			}
		}

		/// <summary>
		/// Runs when the assistant nurse's single use of the suction machine is over. The machine
		/// is forced to frame 1 and stays there until UpdateStatePartStaffGoingToWash. The nurse
		/// carries the suction pen to her bed position. The surgery nurse walks to the instruments
		/// with a reservation, and CheckSurgeryNurseInstruments starts her use after she arrives.
		/// </summary>
		private void UpdateStateUsingSuctionPenMachine()
		{
			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
			if (!assisantNurse.GetComponent<UseComponent>().IsBusy())
			{
				TileObject machine = GetEquipment(SUCTION_MACHINE);
				machine.GetComponent<AnimatedObjectComponent>().ForceFrame(1);

				assisantNurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);


				Entity surgeryNurse = GetNurse(SURGERY_NURSE);
				MakeRandomMess();
				TileObject machine2 = GetEquipment(SURGERY_INSTRUMENTS);
				surgeryNurse.GetComponent<WalkComponent>().SetDestination(machine2.GetDefaultUsePosition(), machine2.GetFloorIndex(), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent>().ReserveObject(machine2);

				SwitchState(STATE_GOING_WITH_SUCTION_PEN);
			}
		}

		/// <summary>
		/// CheckSurgeryNurseInstruments runs on every update from here through
		/// UpdateStateUsingElecPenAgain. The surgery nurse's UNTIL_INTERRUPTED use of the
		/// instruments therefore starts whenever she arrives during these states. Once the
		/// assistant nurse arrives, the main surgeon drops to his idle pose and the suction pen
		/// hand-off to the assistant surgeon begins.
		/// </summary>
		private void UpdateStateGoingWithSuctionPen()
		{
			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
			CheckSurgeryNurseInstruments();

			if (!assisantNurse.GetComponent<WalkComponent>().IsBusy())
			{
				Entity mainSurgeon = GetDoctor(SURGEON);
				AnimModelComponent mainSurgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();
				mainSurgeonAnimModel.PlayAnimation("stand_idle_surgery", true);

				AnimModelComponent assisantNurseAnimModelComponent = assisantNurse.GetComponent<AnimModelComponent>();
				assisantNurseAnimModelComponent.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.AssistantNursePosition));

				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
				assisantNurseAnimModelComponent.PlayAnimation("pass_equipment_side_left", false);
				assistantSurgeonAnimModel.PlayAnimation("take_item_side_right", false);

				SwitchState(STATE_GIVING_SUCTION_PEN);
			}
		}

		/// <summary>
		/// Waits for the suction pen pass and take to finish. The anesthesiologist then queues the
		/// PC-check animations, and the assistant surgeon starts working at the chest.
		/// </summary>
		private void UpdateStateGivingSuctionPen()
		{
			// UTILS
			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
			
			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
			AnimModelComponent assisantNurseAnimModelComponent = assisantNurse.GetComponent<AnimModelComponent>();

			CheckSurgeryNurseInstruments();

			if ( assisantNurseAnimModelComponent.IsIdle() && assistantSurgeonAnimModel.IsIdle() )
			{
				AnesteziologistPatientCheck();

				SpeakCharacter(assistantSurgeon, null, "BUBBLE_SUCCION_PEN_USE", 2f);
				assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_in", false, true);
				assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_idle", true, false);

				SwitchState(STATE_USING_SUCTION_PEN);
			}
		}

		/// <summary>
		/// After the assistant doctor duration, the assistant surgeon stands idle, another blood
		/// mark is added, and the main surgeon returns to the chest for the second electric-pen
		/// phase.
		/// </summary>
		private void UpdateStateUsingSuctionPen()
		{
			CheckSurgeryNurseInstruments();

			if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME))
			{
				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
				assistantSurgeonAnimModel.PlayAnimation("stand_idle_surgery", true);

				MakeRandomMess();

				Entity mainSurgeon = GetDoctor(SURGEON);
				AnimModelComponent mainSyrgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();

				SpeakCharacter(mainSurgeon, null, "BUBBLE_ELEC_PEN_USE", 2f);
				
				mainSyrgeonAnimModel.QueueAnimation("surgery_chest_in", false, true);
				mainSyrgeonAnimModel.QueueAnimation("surgery_chest_idle", true, false);

				SwitchState(STATE_USING_ELEC_PEN_AGAIN);
			}
		}

		/// <summary>
		/// After the main surgeon duration, the main surgeon announces closing up and steps back
		/// while the assistant surgeon takes the chest. The surgery nurse's instruments use is then
		/// ended so the instruments are free before teardown.
		/// </summary>
		private void UpdateStateUsingElecPenAgain()
		{
			CheckSurgeryNurseInstruments();

			if (m_stateData.m_timeInState > GetParam(PARAM_SURGERY_MAIN_SURGEON_TIME))
			{
				Entity mainSurgeon = GetDoctor(SURGEON);
				AnimModelComponent mainSurgeonAnimModel = mainSurgeon.GetComponent<AnimModelComponent>();

				SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_CLOSING_UP", 2f);
				mainSurgeonAnimModel.PlayAnimation("stand_idle_surgery", true);


				// Ask for close
				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
				assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_in", false, true);
				assistantSurgeonAnimModel.QueueAnimation("surgery_assistant_chest_idle", true, false);

				Entity surgeryNurse = GetNurse(SURGERY_NURSE);
				TileObject waitTile = GetEquipment(SURGERY_INSTRUMENTS);

				// The normal path interrupts her use and resets the instruments to frame 0. In the
				// other branch she never started using them, so the frame is still reset, an error
				// is logged, and User is set to null so the tile stops pointing at any character.
				if ( surgeryNurse.GetComponent<UseComponent>().IsUsing( waitTile ) )
				{
					surgeryNurse.GetComponent<UseComponent>().Interrupt();
					waitTile.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					AnimModelComponent surgeryNursAnimModelCompontent = surgeryNurse.GetComponent<AnimModelComponent>();
					surgeryNursAnimModelCompontent.PlayAnimation("stand_look_idle", true);
				}
				else
				{
					// just in case
					waitTile.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					surgeryNurse.LogError("Surgery nurse left unreserved surgery instruments - unreserving!");
					waitTile.User = null;
				}

				SwitchState(STATE_CLOSING_UP_PATIENT);
			}
		}

		/// <summary>
		/// Waits out the assistant doctor duration. The assistant surgeon then stands idle, the
		/// main surgeon gives a thumbs-up, and CloseUpPatient returns both masks to frame 1 with
		/// the respirator pose kept.
		/// </summary>
		private void UpdateStateClosingUpPatient()
		{
			if ( m_stateData.m_timeInState > GetParam(PARAM_SURGERY_ASSISTANT_DOCTOR_TIME) )
			{
				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				AnimModelComponent assistantSurgeonAnimModel = assistantSurgeon.GetComponent<AnimModelComponent>();
				assistantSurgeonAnimModel.PlayAnimation("stand_idle_surgery", true);

				Entity mainSurgeon = GetDoctor(SURGEON);
				SpeakCharacter(mainSurgeon, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_THUMB_UP", 2f);

				CloseUpPatient();

				SwitchState(STATE_START_END_SEQUENCE);
			}
		}

		/// <summary>
		/// After more than 2 units of accumulated time, the lights found by the same tag query as
		/// before are switched off and teardown begins. Despite their local names, the walk targets
		/// are scrubs shelves one to three for the surgeons and surgery nurse, and the suction
		/// machine for the assistant nurse. Each target is reserved.
		/// </summary>
		private void UpdateStateStartEndSequence()
		{
			if ( m_stateData.m_timeInState > 2f )
			{
				// Utils
				Entity mainSurgeon = GetDoctor(SURGEON);
				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				Entity surgeryNurse = GetNurse(SURGERY_NURSE);
				Entity assistantNurse = GetNurse(ASSISTANT_NURSE);

				// toggle lights
				List<TileObject> lights = MapScriptInterface.Instance.FindAllObjectWithTags(MapScriptInterface.Instance.GetRoomAt(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>()), new string[]{"operating_room_lights"}, AccessRights.PATIENT_PROCEDURE, false );
				foreach ( TileObject light in lights )
				{
					light.SetLightEnabled(false);
				}

				TileObject maindDocSink = GetEquipment(SCRUBS_SHELF_ONE);
				TileObject docSink = GetEquipment(SCRUBS_SHELF_TWO);
				TileObject nurseSink = GetEquipment(SCRUBS_SHELF_THREE);
				TileObject patientNurseWashSink = GetEquipment(SUCTION_MACHINE);

				// busy hands
				mainSurgeon.GetComponent<WalkComponent>().SetDestination(maindDocSink.GetDefaultUsePosition(), maindDocSink.GetFloorIndex(), MovementType.WALKING);
				mainSurgeon.GetComponent<UseComponent>().ReserveObject(maindDocSink);

				assistantSurgeon.GetComponent<WalkComponent>().SetDestination(docSink.GetDefaultUsePosition(), docSink.GetFloorIndex(), MovementType.WALKING);
				assistantSurgeon.GetComponent<UseComponent>().ReserveObject(docSink);

				surgeryNurse.GetComponent<WalkComponent>().SetDestination(nurseSink.GetDefaultUsePosition(), nurseSink.GetFloorIndex(), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent>().ReserveObject(nurseSink);

				assistantNurse.GetComponent<WalkComponent>().SetDestination(patientNurseWashSink.GetDefaultUsePosition(), patientNurseWashSink.GetFloorIndex(), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent>().ReserveObject(patientNurseWashSink);

				// Cleared so that CheckAsistantNurseWalk in the next two states gives the
				// assistant nurse her idle pose once she reaches the suction machine.
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);

				SwitchState(STATE_PART_STAFF_GOING_TO_UNDRESS);
			}
		}

		/// <summary>
		/// The surgeons and the surgery nurse start UNTIL_INTERRUPTED uses of their shelves as they
		/// arrive. The transition ignores the assistant nurse; her machine use is activated in the
		/// next state.
		/// </summary>
		private void UpdateStatePartStaffGoingToUndress()
		{			
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			WalkComponent mainSurgeonWalkComponent = mainSurgeon.GetComponent<WalkComponent>();
			UseComponent mainSurgeonUseComponent = mainSurgeon.GetComponent<UseComponent>();

			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			WalkComponent assistantSurgeonWalkComponent = assistantSurgeon.GetComponent<WalkComponent>();
			UseComponent assistantSurgeonUseComponent = assistantSurgeon.GetComponent<UseComponent>();

			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			CheckAsistantNurseWalk();

			if (!mainSurgeonWalkComponent.IsBusy() && !mainSurgeonUseComponent.IsUsing() )
			{
					mainSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!assistantSurgeonWalkComponent.IsBusy() && !assistantSurgeonUseComponent.IsUsing())
			{
				assistantSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsUsing())
			{
				surgeryNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!mainSurgeonWalkComponent.IsBusy() && !assistantSurgeonWalkComponent.IsBusy() && !surgeryNurseWalkComponent.IsBusy())
			{
				SwitchState(STATE_PART_STAFF_UNDRESSING_UP);
			}
		}

		/// <summary>
		/// Needs both more than 3 units of accumulated time and the assistant nurse to have arrived
		/// at the suction machine. The three shelf uses then end, the default clothes come back,
		/// and the three head to sinks one to three. The assistant nurse starts an
		/// UNTIL_INTERRUPTED use of the suction machine she reserved in
		/// UpdateStateStartEndSequence.
		/// </summary>
		private void UpdateStatePartStaffUndressingUp()
		{
			CheckAsistantNurseWalk();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);

			if (m_stateData.m_timeInState > 3f && !assistantNurse.GetComponent<WalkComponent>().IsBusy() )
			{
				Entity mainSurgeon = GetDoctor(SURGEON);
				mainSurgeon.GetComponent<UseComponent>().Interrupt();

				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				assistantSurgeon.GetComponent<UseComponent>().Interrupt();

				Entity surgeryNurse = GetNurse(SURGERY_NURSE);
				surgeryNurse.GetComponent<UseComponent>().Interrupt();

				mainSurgeon.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				assistantSurgeon.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				surgeryNurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

				TileObject sink1 = GetEquipment(SINK_ONE);
				TileObject sink2 = GetEquipment(SINK_TWO);
				TileObject sink3 = GetEquipment(SINK_THREE);

				mainSurgeon.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex(), MovementType.WALKING);
				mainSurgeon.GetComponent<UseComponent>().ReserveObject(sink1);

				assistantSurgeon.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(), sink2.GetFloorIndex(), MovementType.WALKING);
				assistantSurgeon.GetComponent<UseComponent>().ReserveObject(sink2);

				surgeryNurse.GetComponent<WalkComponent>().SetDestination(sink3.GetDefaultUsePosition(), sink3.GetFloorIndex(), MovementType.WALKING);
				surgeryNurse.GetComponent<UseComponent>().ReserveObject(sink3);

				assistantNurse.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);

				SwitchState(STATE_PART_STAFF_GOING_TO_WASH);
			}
		}

		/// <summary>
		/// Same arrive-then-activate pattern for the three at the sinks. When all three have
		/// arrived, the assistant nurse leaves the suction machine, which goes back to frame 0, and
		/// walks to the electro machine with a reservation. The local named defibrilator holds the
		/// ELECTRO_MACHINE slot. ACTION_1 is cleared again for the next state's
		/// CheckAsistantNurseWalk.
		/// </summary>
		private void UpdateStatePartStaffGoingToWash()
		{
			// Utils
			Entity mainSurgeon = GetDoctor(SURGEON);
			WalkComponent mainSurgeonWalkComponent = mainSurgeon.GetComponent<WalkComponent>();
			UseComponent mainSurgeonUseComponent = mainSurgeon.GetComponent<UseComponent>();

			Entity assistantSurgeon = GetDoctor(ASSISTANT);
			WalkComponent assistantSurgeonWalkComponent = assistantSurgeon.GetComponent<WalkComponent>();
			UseComponent assistantSurgeonUseComponent = assistantSurgeon.GetComponent<UseComponent>();

			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			if (!mainSurgeonWalkComponent.IsBusy() && !mainSurgeonUseComponent.IsUsing()  )
			{
					mainSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!assistantSurgeonWalkComponent.IsBusy() && !assistantSurgeonUseComponent.IsUsing())
			{
				assistantSurgeonUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsUsing())
			{
				surgeryNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!mainSurgeonWalkComponent.IsBusy() && !assistantSurgeonWalkComponent.IsBusy() && !surgeryNurseWalkComponent.IsBusy())
			{
				AnesteziologistMachineCheck();
				Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
				UseComponent assistantNurseUseComponent = assisantNurse.GetComponent<UseComponent>();
				assistantNurseUseComponent.Interrupt();

				TileObject machine = GetEquipment(SUCTION_MACHINE);
				machine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

				TileObject defibrilator = GetEquipment(ELECTRO_MACHINE);
				assisantNurse.GetComponent<WalkComponent>().SetDestination(defibrilator.GetDefaultUsePosition(), defibrilator.GetFloorIndex(), MovementType.WALKING);
				assisantNurse.GetComponent<UseComponent>().ReserveObject(defibrilator);
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 0);

				SwitchState(STATE_PART_STAFF_WASHING);
			}
		}

		/// <summary>
		/// Needs both more than 3 units of accumulated time and the assistant nurse's arrival at
		/// the electro machine. All four doctors and the surgery nurse have their current use
		/// interrupted, and the assistant nurse starts a SINGLE_USE that UpdateStateWakeUpPatient
		/// waits for. Skill points and finished messages go only to the two surgeons and the
		/// surgery nurse; the anesthesiologist gets his in UpdateStateRestStaffWashing.
		/// </summary>
		private void UpdateStatePartStaffWashing()
		{
			CheckAsistantNurseWalk();
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);

			if (m_stateData.m_timeInState > 3f  && !assistantNurse.GetComponent<WalkComponent>().IsBusy() )
			{
				Entity mainSurgeon = GetDoctor(SURGEON);
				mainSurgeon.GetComponent<UseComponent>().Interrupt();

				Entity assistantSurgeon = GetDoctor(ASSISTANT);
				assistantSurgeon.GetComponent<UseComponent>().Interrupt();

				Entity surgeryNurse = GetNurse(SURGERY_NURSE);
				surgeryNurse.GetComponent<UseComponent>().Interrupt();

				Entity anestesiologist = GetDoctor(ANESTHESIOLOGIST);
				anestesiologist.GetComponent<UseComponent>().Interrupt();

				assistantNurse.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);

				mainSurgeon.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[0].Entry.DatabaseID.ToString(), 30);
				assistantSurgeon.GetComponent<EmployeeComponent>().AddSkillPoints(m_stateData.GetProcedure().RequiredDoctorQualifications[2].Entry.DatabaseID.ToString(), 30);

				surgeryNurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_SPEC_MEDICAL_SURGERY", 30);


				SendMessage( mainSurgeon, new Message(Messages.DOCTOR_FINISHED_PROCEDURE) );
				SendMessage( assistantSurgeon, new Message(Messages.DOCTOR_FINISHED_PROCEDURE) );
				SendMessage( surgeryNurse, new Message(Messages.NURSE_FINISHED_PROCEDURE) );

				SwitchState(STATE_WAKE_UP_PATIENT);
			}
		}

		/// <summary>
		/// Waits for the assistant nurse's single use of the electro machine to finish. The machine
		/// is reset to frame 0, she walks to the main surgeon's bed position, and the patient
		/// switches to the pose without a respirator while the anesthesiologist announces the
		/// wake-up.
		/// </summary>
		private void UpdateStateWakeUpPatient()
		{
			// Utils
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<UseComponent>().IsBusy())
			{
				TileObject machine = GetEquipment(ELECTRO_MACHINE);
				machine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				assistantNurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);

				Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
				SpeakCharacter(anesthesiologyDoc, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_WAKE_UP", 2f);

				m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);

				AnesteziologistPatientCheck();

				SwitchState(STATE_GOING_TO_UNCOVER_PATIENT);
			}
		}

		/// <summary>
		/// When the assistant nurse reaches the bed, she faces the table and the patient answers
		/// with a thumbs-up bubble. The same cover_patient animation used for covering is queued
		/// here to uncover.
		/// </summary>
		private void UpdateStateGoingToUncoverPatient()
		{
			// Utils
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<WalkComponent>().IsBusy())
			{
				assistantNurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));

				SpeakCharacter(m_stateData.m_procedureScene.m_patient.GetEntity(), "DIALOGUE_PATIENT_STATEMENT_BARELY_AUDIBLE", "BUBBLE_THUMB_UP", 2f);
				
				AnimModelComponent assistantNurseAnimModelCompontent = assistantNurse.GetComponent<AnimModelComponent>();
				assistantNurseAnimModelCompontent.QueueAnimation("cover_patient", false, true);
				
				SwitchState(STATE_UNCOVER_PATIENT);
			}
		}

		/// <summary>
		/// After the nurse's animation finishes, UnCoverPatient puts both masks back to frame 0 and
		/// the patient back to the table idle pose. The anesthesiologist's queued typing sequence
		/// is what the next state waits on.
		/// </summary>
		private void UpdateStateUncoverPatient()
		{
			// Utils
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			if (assistantNurse.GetComponent<AnimModelComponent>().IsIdle())
			{
				assistantNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);

				AnesteziologistMachineCheck();
				UnCoverPatient();

				SwitchState(STATE_TURN_OFF_ANESTEZIOLOGY_MACHINE);
			}
		}

		/// <summary>
		/// When the anesthesiologist's queued animations have played out, the anesthetic machine
		/// goes back to frame 0. The anesthesiologist and the assistant nurse then walk to scrubs
		/// shelves one and two, which the locals name sinks, with reservations.
		/// </summary>
		private void UpdateStateTurnOffAnesteziologyMachine()
		{
			// Utils
			Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
			if (anesthesiologyDoc.GetComponent<AnimModelComponent>().IsIdle())
			{
				TileObject machine = GetEquipment(ANESTHETIC_MACHINE);
				machine.GetComponent<AnimatedObjectComponent>().ForceFrame(0);

				Entity assistantNurse = GetNurse(ASSISTANT_NURSE);

				TileObject sink1 = GetEquipment(SCRUBS_SHELF_ONE);
				TileObject sink2 = GetEquipment(SCRUBS_SHELF_TWO);

				anesthesiologyDoc.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex(), MovementType.WALKING);
				anesthesiologyDoc.GetComponent<UseComponent>().ReserveObject(sink1);

				assistantNurse.GetComponent<WalkComponent>().SetDestination(sink2.GetDefaultUsePosition(), sink2.GetFloorIndex(), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent>().ReserveObject(sink2);

				SwitchState(STATE_REST_STAFF_GOING_TO_UNDRESS);
			}
		}

		/// <summary>
		/// Same arrive-then-activate pattern as the surgeons' teardown, for the anesthesiologist
		/// and the assistant nurse at the shelves.
		/// </summary>
		private void UpdateStateRestStaffGoingToUndress()
		{					
			// Utils
			Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent anesthesiologyDocWalkComponent = anesthesiologyDoc.GetComponent<WalkComponent>();
			UseComponent anesthesiologyDocUseComponent = anesthesiologyDoc.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			if (!anesthesiologyDocWalkComponent.IsBusy() && !anesthesiologyDocUseComponent.IsUsing() )
			{
					anesthesiologyDocUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!assistantNurseWalkComponent.IsBusy() && !assistantNurseUseComponent.IsUsing())
			{
				assistantNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!anesthesiologyDocWalkComponent.IsBusy() && !assistantNurseWalkComponent.IsBusy())
			{
				SwitchState(STATE_REST_STAFF_UNDRESSING_UP);
			}
		}

		/// <summary>
		/// After more than 3 units of accumulated time, both shelf uses end, both revert to default
		/// clothes, and they head to sinks one and three with reservations.
		/// </summary>
		private void UpdateStateRestStaffUndressingUp()
		{
			if (m_stateData.m_timeInState > 3f)
			{
				Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
				anesthesiologyDoc.GetComponent<UseComponent>().Interrupt();

				Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
				assistantNurse.GetComponent<UseComponent>().Interrupt();

				anesthesiologyDoc.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				assistantNurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

				TileObject sink1 = GetEquipment(SINK_ONE );
				TileObject sink3 = GetEquipment(SINK_THREE );
				anesthesiologyDoc.GetComponent<WalkComponent>().SetDestination(sink1.GetDefaultUsePosition(), sink1.GetFloorIndex(), MovementType.WALKING);
				anesthesiologyDoc.GetComponent<UseComponent>().ReserveObject(sink1);

				assistantNurse.GetComponent<WalkComponent>().SetDestination(sink3.GetDefaultUsePosition(), sink3.GetFloorIndex(), MovementType.WALKING);
				assistantNurse.GetComponent<UseComponent>().ReserveObject(sink3);

				SwitchState(STATE_REST_STAFF_GOING_TO_WASH);
			}
		}

		/// <summary>
		/// Both start UNTIL_INTERRUPTED sink uses as they arrive. The state ends once neither is
		/// walking.
		/// </summary>
		private void UpdateStateRestStaffGoingToWash()
		{
			// Utils
			Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
			WalkComponent anesthesiologyDocWalkComponent = anesthesiologyDoc.GetComponent<WalkComponent>();
			UseComponent anesthesiologyDocUseComponent = anesthesiologyDoc.GetComponent<UseComponent>();

			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			UseComponent assistantNurseUseComponent = assistantNurse.GetComponent<UseComponent>();

			if (!anesthesiologyDocWalkComponent.IsBusy() && !anesthesiologyDocUseComponent.IsUsing() )
			{
					anesthesiologyDocUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!assistantNurseWalkComponent.IsBusy() && !assistantNurseUseComponent.IsUsing())
			{
				assistantNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}

			if (!anesthesiologyDocWalkComponent.IsBusy() && !assistantNurseWalkComponent.IsBusy())
			{
				SwitchState(STATE_REST_STAFF_WASHING);
			}
		}

		/// <summary>
		/// After more than 3 units of accumulated time, the anesthesiologist is released with skill
		/// points and a finished message. The assistant nurse stops washing and walks back to the
		/// main surgeon's bed position to wait with the patient.
		/// </summary>
		private void UpdateStateRestStaffWashing()
		{
			if (m_stateData.m_timeInState > 3f )
			{
				Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
				anesthesiologyDoc.GetComponent<UseComponent>().Interrupt();

				anesthesiologyDoc.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_SPEC_ANESTHESIOLOGY", 30);

				SendMessage( anesthesiologyDoc, new Message(Messages.DOCTOR_FINISHED_PROCEDURE) );

				Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
				assistantNurse.GetComponent<UseComponent>().Interrupt();
				assistantNurse.GetComponent<WalkComponent>().SetDestination(AsssignPosition( m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition ), GetEquipment(0).GetFloorIndex(), MovementType.WALKING);
				
				SwitchState(STATE_ASSISTANT_NURSE_GOING_TO_WAIT);
			}
		}

		/// <summary>
		/// On arrival the assistant nurse faces the table and plays the look-around idle pose
		/// before the finish.
		/// </summary>
		private void UpdateStateAssistanNurseGoingToWait()
		{
			// Utils
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			if (!assistantNurse.GetComponent<WalkComponent>().IsBusy())
			{
				assistantNurse.GetComponent<AnimModelComponent>().SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
				assistantNurse.GetComponent<AnimModelComponent>().PlayAnimation("stand_look_idle", true);

				SwitchState(STATE_PROCEDURE_FINISHED);
			}
		}

		/// <summary>
		/// Runs on a single update because it switches to STATE_IDLE at its end. The assistant
		/// nurse gets patient-care skill points and a message to stay with the patient, and the
		/// patient records her as its watching nurse. The room reservation made in Activate is then
		/// released behind the same null check.
		/// </summary>
		private void UpdateStateProcedureFinished()
		{
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);

			assistantNurse.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE", 30);

			SendMessage( assistantNurse, new Message(Messages.NURSE_FINISHED_PROCEDURE_WAIT_WITH_PATIENT) );

			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_watchingNurse = assistantNurse;

			if ( m_stateData.m_procedureScene.m_room.GetEntity() != null )
				m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;

			SwitchState(STATE_IDLE);
		}

		// Utils
		private void CoverPatient()
		{
			// The four mask helpers set both mask objects to the same frame and pick the patient's
			// lying animation. CoverPatient and CloseUpPatient use frame 1, MakeHoleInPatient uses
			// 2, and UnCoverPatient uses 0. Cover uses the plain head pose, the hole and close-up
			// helpers use the respirator pose, and uncover returns to the table idle pose.
			TileObject maskFrontTileObject = GetEquipment(0);
			TileObject maskBackTileObject = GetEquipment(1);
			maskFrontTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			maskBackTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head", true);
		}

		private void UnCoverPatient()
		{
			TileObject maskFrontTileObject = GetEquipment(0);
			TileObject maskBackTileObject = GetEquipment(1);
			maskFrontTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
			maskBackTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_idle", true);
		}

		// Utils
		private void MakeHoleInPatient()
		{
			TileObject maskFrontTileObject = GetEquipment(0);
			TileObject maskBackTileObject = GetEquipment(1);
			maskFrontTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
			maskBackTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
		}

		private void CloseUpPatient()
		{
			TileObject maskFrontTileObject = GetEquipment(0);
			TileObject maskBackTileObject = GetEquipment(1);
			maskFrontTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			maskBackTileObject.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_op_table_head_respirator", true);
		}

		// Utils
		private void NursesIdleStateCheck()
		{
			// Gives each nurse a standing idle pose whenever she is neither walking nor using
			// anything and her animation has finished. Only the nurse preparation states call it,
			// on every update, so a nurse waiting for her partner never stays frozen in the last
			// frame of a use.
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();
			AnimModelComponent surgeryNursAnimModelCompontent = surgeryNurse.GetComponent<AnimModelComponent>();

			Entity assisantNurse = GetNurse(ASSISTANT_NURSE);
			UseComponent assisantNurseUseComponent = assisantNurse.GetComponent<UseComponent>();
			AnimModelComponent assisantNurseAnimModelComponent = assisantNurse.GetComponent<AnimModelComponent>();
			WalkComponent assisantNurseWalkComponent = assisantNurse.GetComponent<WalkComponent>();

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsBusy() && surgeryNursAnimModelCompontent.IsIdle())
			{
				surgeryNursAnimModelCompontent.PlayAnimation("stand_idle", true);
			}

			if (!assisantNurseWalkComponent.IsBusy() && !assisantNurseUseComponent.IsBusy() && assisantNurseAnimModelComponent.IsIdle())
			{
				assisantNurseAnimModelComponent.PlayAnimation("stand_idle", true);
			}
		}

		// Utils
		private void CheckAsistantNursePreparingPatient()
		{
			// Called on every update of UpdateStateDoctorsGoingToWashHands. The first block faces
			// the arrived assistant nurse toward the main surgeon's bed position once, guarded by
			// ACTION_1. The second block shows her exclamation bubble once, guarded by ACTION_2,
			// as soon as she has arrived and the patient is BeingTreated.
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			AnimModelComponent assistantNurseAnimModelComponent = assistantNurse.GetComponent<AnimModelComponent>();

			if (!assistantNurseWalkComponent.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1 )
			{
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);

				assistantNurseAnimModelComponent.SetDirection(AsssignOrientation(m_stateData.GetProcedure().BedPositionsStaff.MainSurgeonPosition));
				assistantNurseAnimModelComponent.PlayAnimation("stand_idle", true);
			}

			Entity patient = m_stateData.m_procedureScene.m_patient.GetEntity();
			HospitalizationComponent patientHospitalizationComponent = patient.GetComponent<HospitalizationComponent>();

			if (!assistantNurseWalkComponent.IsBusy() && patientHospitalizationComponent.m_state.m_hospitalizationState == HospitalizationState.BeingTreated && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2) < 1)
			{
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_2, 1);

				SpeakCharacter(assistantNurse, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2f);
			}
		}

		private void CheckAsistantNurseWalk()
		{
			// One-shot idle pose for the assistant nurse after a walk, guarded by ACTION_1.
			// Callers must reset that slot to 0 when they start a new walk, or the pose will not
			// play again.
			Entity assistantNurse = GetNurse(ASSISTANT_NURSE);
			WalkComponent assistantNurseWalkComponent = assistantNurse.GetComponent<WalkComponent>();
			AnimModelComponent assistantNurseAnimModelComponent = assistantNurse.GetComponent<AnimModelComponent>();

			if (!assistantNurseWalkComponent.IsBusy() && GetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1) < 1)
			{
				SetParam(PARAM_ASSISTANT_NURSE_CHECK_ACTION_1, 1);
				assistantNurseAnimModelComponent.PlayAnimation("stand_idle", true);
			}
		}

		private void CheckSurgeryNurseInstruments()
		{
			// Starts the surgery nurse's UNTIL_INTERRUPTED use of whatever she last reserved as
			// soon as she is neither walking nor using. In the states that call it, that is the
			// surgery instruments reserved in UpdateStateUsingSuctionPenMachine.
			Entity surgeryNurse = GetNurse(SURGERY_NURSE);
			WalkComponent surgeryNurseWalkComponent = surgeryNurse.GetComponent<WalkComponent>();
			UseComponent surgeryNurseUseComponent = surgeryNurse.GetComponent<UseComponent>();

			if (!surgeryNurseWalkComponent.IsBusy() && !surgeryNurseUseComponent.IsUsing())
			{
				surgeryNurseUseComponent.Activate(UseComponentMode.UNTIL_INTERRUPTED);
			}
		}

		private void AnesteziologistMachineCheck()
		{
			// Queues the anesthesiologist's typing sequence after fixing his sitting direction to
			// his current facing. Nothing here waits for the sequence, so a caller that needs it
			// finished must poll AnimModelComponent.IsIdle, as
			// UpdateStateTurnOffAnesteziologyMachine does.
			Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
			AnimModelComponent anesthesiologyDocAnimModel = anesthesiologyDoc.GetComponent<AnimModelComponent>();

			anesthesiologyDoc.GetComponent<WalkComponent>().ForceSittingDirection(anesthesiologyDoc.GetComponent<AnimModelComponent>().m_state.m_direction);
			anesthesiologyDocAnimModel.QueueAnimation("sit_type_in", false, true);
			anesthesiologyDocAnimModel.QueueAnimation("sit_type_idle", false, false);
			anesthesiologyDocAnimModel.QueueAnimation("sit_type_out", false, false);

		}

		private void AnesteziologistPatientCheck()
		{
			// Same shape as AnesteziologistMachineCheck, but with the relax-at-PC animations.
			Entity anesthesiologyDoc = GetDoctor(ANESTHESIOLOGIST);
			AnimModelComponent anesthesiologyDocAnimModel = anesthesiologyDoc.GetComponent<AnimModelComponent>();

			anesthesiologyDoc.GetComponent<WalkComponent>().ForceSittingDirection(anesthesiologyDoc.GetComponent<AnimModelComponent>().m_state.m_direction);
			anesthesiologyDocAnimModel.QueueAnimation("sit_relax_pc_in", false, true);
			anesthesiologyDocAnimModel.QueueAnimation("sit_relax_pc_idle", false, false);
			anesthesiologyDocAnimModel.QueueAnimation("sit_relax_pc_out", false, false);
		}

		// Utils
		private void MakeRandomMess()
		{
			// UnityEngine.Random.Range with int arguments excludes the upper bound, so the cast
			// receives a value from 1 through 8. For example, a roll of 5 becomes (BedPositions)5,
			// AsssignPosition maps it to a point, and ToVector2i(false) turns that point into the
			// tile where the patient's WalkComponent adds blood.
			BedPositions PosToCheck = (BedPositions)UnityEngine.Random.Range(1, 9);
			m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<WalkComponent>().AddBlood(AsssignPosition(PosToCheck).ToVector2i(false), true); 
		}

		public override bool IsIdle()
		{
			// True only between runs: before Activate switches away from STATE_IDLE and after
			// UpdateStateProcedureFinished switches back to it.
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
