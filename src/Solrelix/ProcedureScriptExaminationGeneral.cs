/*
 * Runs a general examination as a per-frame state machine: Activate picks the opening state, and
 * ScriptUpdate adds the frame time to m_stateData.m_timeInState and calls the handler for the
 * current state string. A typical walk-in exam goes through these states in order: sit on the bed,
 * dress, doctor walks up, doctor orders the exam, animation in, idle loop, animation out, dress
 * back, optional sink use, optional consultation, finished, then idle. Hospitalized patients take
 * a separate opening path, where the doctor goes to the room and waits for the stretcher. Handlers
 * share the scene's doctor, patient and equipment, plus the parameter slots read and written
 * through GetParam and SetParam.
 */
using GLib;

namespace Solrelix
{
    public class ProcedureScriptExaminationGeneral : ProcedureScript
    {
		/// <summary>
		/// State names compared by ScriptUpdate. The value of a constant, not its name, is what
		/// gets stored in m_stateData.m_state.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_STARTED = "STARTED";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_SIT = "EMPLOYEE_ORDERING_PATIENT_SIT";
		public const string STATE_PATIENT_GOING_TO_PROCEDURE = "PATIENT_GOING_TO_PROCEDURE";
		public const string STATE_PROCEDURE_PATIENT_DRESS = "PROCEDURE_PATIENT_DRESS";
		public const string STATE_DOCTOR_GOING_TO_ROOM = "DOCTOR_GOING_TO_ROOM";
		public const string STATE_EMPLOYEE_WAITING_FOR_PATIENT = "EMPLOYEE_WAITING_FOR_PATIENT";
		public const string STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT = "EMPLOYEE_STOPPED_WAITING_FOR_PATIENT";
		public const string STATE_DOCTOR_GOING_TO_PROCEDURE = "DOCTOR_GOING_TO_PROCEDURE";
		public const string STATE_EMPLOYEE_ORDERING_PATIENT_EXAM = "EMPLOYEE_ORDERING_PATIENT";
		public const string STATE_PROCEDURE_DELAYED = "PROCEDURE_DELAYED";
		public const string STATE_PROCEDURE_STARTED = "PROCEDURE_STARTED";
		public const string STATE_PROCEDURE_IDLE = "PROCEDURE_IDLE";
		public const string STATE_PROCEDURE_IDLE_ANIMATION_IN = "PROCEDURE_IDLE_ANIMATION_IN";
		public const string STATE_PROCEDURE_IDLE_ANIMATION = "PROCEDURE_IDLE_ANIMATION";
		public const string STATE_PROCEDURE_CONSULTATION = "PROCEDURE_CONSULTATION";
		public const string STATE_GOING_TO_SINK = "GOING_TO_SINK";
		public const string STATE_USE_SINK = "USE_SINK";
		public const string STATE_PROCEDURE_FINISHED = "PROCEDURE_FINISHED";

		/// <summary>
		/// Indices into the script's parameter slots. Slot 0 holds 0 until the doctor's exit
		/// animation finishes, then 1; UpdateStatePatientDress reads it to tell dressing before the
		/// exam from dressing after it.
		/// </summary>
		private const int PARAM_PROCEDURE_FINISHED = 0;
		private const int PARAM_EMPLOYEE_SKILL = 1;
		private const int PARAM_PROCEDURE_TIME = 2;
		private const int PARAM_PATIENT_SAID_OUCH = 3;

		/// <summary>
		/// Indices into the scene's equipment table. These are read through GetEquipment, and
		/// Activate writes MOBILE_WORKSTATION directly into m_equipment.
		/// </summary>
		private const int BED = 0;
		private const int SINK = 1;
		private const int MOBILE_WORKSTATION = 2;

        public override void ScriptUpdate(float deltaTime)
        {
			// Accumulated before dispatch, so time thresholds such as "> 2f" compare against total
			// seconds spent in the current state. STATE_IDLE and STATE_STARTED have no branch
			// below, so in those states only the timer advances.
			m_stateData.m_timeInState += deltaTime;

			if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_SIT) {
				UpdateStateEmployeeOrderingPatientSit ();
			} 
			else if (m_stateData.m_state == STATE_PATIENT_GOING_TO_PROCEDURE) {
				UpdateStatePatientGoingToProcedure ();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_ROOM) {
				// STATE_DOCTOR_GOING_TO_ROOM is handled by UpdateStatePatientGoingToRoom, which
				// waits for the doctor's walk.
				UpdateStatePatientGoingToRoom ();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_WAITING_FOR_PATIENT) {
				UpdateStateEmployeeWaitingForPatient ();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT) {
				UpdateStateEmployeeStoppedWaitingForPatient ();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_PATIENT_DRESS) {
				UpdateStatePatientDress ();
			}
			else if (m_stateData.m_state == STATE_DOCTOR_GOING_TO_PROCEDURE) {
				UpdateStateDoctorGoingToProcedure ();
			}
			else if (m_stateData.m_state == STATE_EMPLOYEE_ORDERING_PATIENT_EXAM) {
				UpdateStateEmployeeOrderingPatientExam ();
			} 
			else if (m_stateData.m_state == STATE_PROCEDURE_STARTED) {
				UpdateExamStarted ();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_DELAYED) {
				// The delayed state re-runs orientation and the idle animation every frame until
				// ProcedureDelayed moves on after five seconds.
				SetExaminationOrientation ();
			}
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE) {
				UpdateStateProcedureIdle ();
			} 
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION_IN) {
				UpdateStateProcedureIdleAnimationIn ();
			} 
			else if (m_stateData.m_state == STATE_PROCEDURE_IDLE_ANIMATION) {
				UpdateStateProcedureIdleAnimation ();
			} 
			else if (m_stateData.m_state == STATE_PROCEDURE_CONSULTATION) {
				UpdateStateConsultation ();
			} 
			else if (m_stateData.m_state == STATE_GOING_TO_SINK) {
				UpdateStateGoingToSink ();
			} 
			else if (m_stateData.m_state == STATE_USE_SINK) {
				UpdateStateUseSink ();

			} 
			else if (m_stateData.m_state == STATE_PROCEDURE_FINISHED) {
				UpdateStateProcedureFinished ();
			}
        }

        public override void Activate()
        {
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

			// A doctor outside the three accepted states is only logged; the procedure still takes
			// the doctor over and continues.
			if (doctorEntity.GetComponent<BehaviorDoctor>() != null &&
			    doctorEntity.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.Idle &&
			    doctorEntity.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.FinishedProcedure && 
				doctorEntity.GetComponent<BehaviorDoctor>().m_state.m_doctorState != DoctorState.GoingToWorkPlace) {
				doctorEntity.LogError ("Doctor is in a wrong state: " + doctorEntity.GetComponent<BehaviorDoctor>().m_state.m_doctorState);
			}

			SendMessage(doctorEntity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			WalkComponent patientEntityWalkComponent = patientEntity.GetComponent<WalkComponent>();

			// Discomfort is applied once, at activation, before any state runs.
			DiscomfortCheck ();

			TileObject bedObject = GetEquipment(BED);

			float proc_lvl = m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<EmployeeComponent>().GetAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications);
			SetParam(PARAM_EMPLOYEE_SKILL, proc_lvl);
			// The skill level is passed with the base value 20 to GetActionTime. The result
			// becomes the number of seconds the idle animation loops in
			// UpdateStateProcedureIdleAnimation.
			SetParam(PARAM_PROCEDURE_TIME, GetActionTime(doctorEntity, 20, proc_lvl));

			// For walk-in patients, the procedure is moved to the doctor's home room when one
			// exists, and this script is recorded as that room's procedure owner.
			if(!patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()){
				Room homeRoom = doctorEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				if (homeRoom != null) {
					m_stateData.m_procedureScene.m_room = (EntityIDPointer<Room>)homeRoom;
					homeRoom.m_roomPersistentData.m_currentProcedureOwner = (EntityIDPointer<Entity>)this;
				}
			}
			// The branches are checked in order. A walk-in patient not yet on the bed is told to
			// sit, which goes before dressing. Hospitalized patients skip both the bed and the
			// dress checks. A patient who is seated but dressed wrongly is told to dress.
			// Otherwise the doctor either walks up or, when already standing at the facing
			// position, starts at once.
			if (bedObject != null && !patientEntityWalkComponent.IsSittingOn (bedObject) && !patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()) {
				SpeakCharacter (doctorEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_EXAM_BED");
				SwitchState (STATE_EMPLOYEE_ORDERING_PATIENT_SIT);	
			}
			else if(patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()){
				Room currentRoom = MapScriptInterface.Instance.GetRoomAt(doctorEntity.GetComponent<WalkComponent>().GetCurrentTile(),doctorEntity.GetComponent<WalkComponent>().GetFloorIndex());
				// The scene's room is kept as it is; the only effect here is marking this script
				// as that room's procedure owner.
				Room originalRoom = m_stateData.m_procedureScene.m_room.GetEntity();
				if (originalRoom != null) {
					m_stateData.m_procedureScene.m_room = (EntityIDPointer<Room>)originalRoom;
					originalRoom.m_roomPersistentData.m_currentProcedureOwner = (EntityIDPointer<Entity>)this;
				}	
				// When the doctor is in another room, they go to the closest free mobile
				// workstation in the patient's room and reserve it. Without a workstation, they go
				// to a random free staff position in that room, and the later waiting states
				// branch on whether a workstation was stored.
				if (currentRoom != originalRoom) {
					TileObject mobileWorkstation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(patientEntity, null, patientEntityWalkComponent.GetCurrentTile (), originalRoom, "mobile_workstation", AccessRights.STAFF, false);
					if (mobileWorkstation != null) {
						m_stateData.m_procedureScene.m_equipment[MOBILE_WORKSTATION] = (EntityIDPointer<TileObject>)mobileWorkstation;
						doctorEntity.GetComponent<WalkComponent> ().SetDestination (mobileWorkstation.GetDefaultUsePosition (), mobileWorkstation.GetFloorIndex (), MovementType.WALKING);
						doctorEntity.GetComponent<UseComponent> ().ReserveObject (mobileWorkstation);
					} else {
						doctorEntity.GetComponent<WalkComponent> ().SetDestination (MapScriptInterface.Instance.GetRandomFreePosition(originalRoom, AccessRights.STAFF), originalRoom.GetFloorIndex (), MovementType.WALKING);
					}
					SwitchState (STATE_DOCTOR_GOING_TO_ROOM);
				} else {
					SwitchState (STATE_PATIENT_GOING_TO_PROCEDURE);
				}
			}
			else if (patientEntity.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel) {
				SpeakCharacter (doctorEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3);
				SwitchState (STATE_PROCEDURE_PATIENT_DRESS);
			}
			else{				
				WalkComponent doctorEntityWalkComponent = doctorEntity.GetComponent<WalkComponent> ();
				BehaviorPatient patientEntityBehavior = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient> ();
				Vector2i doctorPosition = patientEntityBehavior.GetFacingInteractionPosition ();
				// The doctor is already in place only when their tile equals the patient's facing
				// interaction position; otherwise they are sent there first.
				if (doctorEntityWalkComponent.GetCurrentTile () != doctorPosition) {
					SilenceCharacter (doctorEntity);
					ChooseDoctorsPosition ();
					SwitchState (STATE_DOCTOR_GOING_TO_PROCEDURE);
				} else {
					PerkComponent perkComponent = patientEntity.GetComponent<PerkComponent>();
					// The aggressive-perk check here mirrors
					// UpdateStateEmployeeOrderingPatientExam, so an in-place doctor skips straight
					// to the same start or delay decision.
					if(perkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE")){
						SpeakCharacter (patientEntity, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE");
						SwitchState(STATE_PROCEDURE_DELAYED);
					}else{
						SwitchState(STATE_PROCEDURE_STARTED);
					}
				}
			}
        }
	
		/// <summary>
		/// Runs once the doctor finishes walking to the patient's room. The employee character
		/// either plays a looping wait animation or uses the reserved workstation until it is
		/// interrupted, depending on whether a workstation was stored in Activate.
		/// </summary>
		private void UpdateStatePatientGoingToRoom(){
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorEntityWalkComponent = doctorEntity.GetComponent<WalkComponent> ();
			if (!doctorEntityWalkComponent.IsBusy ()) {
				Entity UseObject = m_stateData.m_procedureScene.EmployeeCharacter;
				if(GetEquipment(MOBILE_WORKSTATION) == null){
					UseObject.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_wait",true);
				}else{
					UseObject.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
				}
				SwitchState (STATE_EMPLOYEE_WAITING_FOR_PATIENT);
			}
		}

		/// <summary>
		/// Waits for the patient's stretcher to become idle. Workstation use started in
		/// UpdateStatePatientGoingToRoom is interrupted here so the employee can move on.
		/// </summary>
		private void UpdateStateEmployeeWaitingForPatient(){
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			StretcherComponent patientEntityStretcherComponent = patientEntity.GetComponent<StretcherComponent> ();
			if(patientEntityStretcherComponent.IsIdle()){
				Entity UseObject = m_stateData.m_procedureScene.EmployeeCharacter;
				if(GetEquipment(MOBILE_WORKSTATION) != null){
					UseObject.GetComponent<UseComponent> ().Interrupt(); 
				}
				SwitchState (STATE_EMPLOYEE_STOPPED_WAITING_FOR_PATIENT);
			}
		}
		
		/// <summary>
		/// With a workstation, the employee waits for the animation to settle after the interrupt.
		/// Without one, they wait for the use component to be free. Both paths lead to the
		/// patient-arrival check.
		/// </summary>
		private void UpdateStateEmployeeStoppedWaitingForPatient(){
			if (GetEquipment (MOBILE_WORKSTATION) != null) {
				Entity UseObject = m_stateData.m_procedureScene.EmployeeCharacter;
				if (UseObject.GetComponent<AnimModelComponent> ().IsIdle()) {
					SwitchState (STATE_PATIENT_GOING_TO_PROCEDURE);
				}
			} else {
				Entity UseObject = m_stateData.m_procedureScene.EmployeeCharacter;
				if (!UseObject.GetComponent<UseComponent> ().IsBusy ()) {
					SwitchState (STATE_PATIENT_GOING_TO_PROCEDURE);
				}
			}
		}

		private void UpdateStateEmployeeOrderingPatientSit() {

			// Gives the doctor's order bubble two seconds before the patient starts walking to sit
			// on the bed.
			if (m_stateData.m_timeInState > 2f) {
				
				Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
				WalkComponent pWalkComponent = patientEntity.GetComponent<WalkComponent>();
				pWalkComponent.GoSit( GetEquipment(BED), MovementType.WALKING);

				SwitchState(STATE_PATIENT_GOING_TO_PROCEDURE);				
			}
		}

		/// <summary>
		/// Reached from the bed order and from the hospitalized path, and completes once the
		/// patient's walk component is no longer busy. Dressing is checked again here because
		/// sitting down does not change the dress level.
		/// </summary>
		private void UpdateStatePatientGoingToProcedure() {

			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			WalkComponent walkComponent = patientEntity.GetComponent<WalkComponent>();

			if (!walkComponent.IsBusy()) {
				SilenceCharacter (doctorEntity);
				if(patientEntity.GetComponent<AnimModelComponent>().m_state.m_dressLevel != m_stateData.GetProcedure().DressLevel){
					SpeakCharacter (doctorEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3);
					SwitchState (STATE_PROCEDURE_PATIENT_DRESS);
				}
				else{
					ChooseDoctorsPosition ();
					SwitchState (STATE_DOCTOR_GOING_TO_PROCEDURE);
				}
			}
		}

		private void UpdateStatePatientDress() {

			// After three seconds of the dress bubble, the clothing level is set directly. Slot 0
			// decides the direction: below 1 means pre-exam dressing to DressLevel, followed by
			// the walk-up. Otherwise it is post-exam dressing to DressLevelAfter, followed by the
			// sink check.
			if (m_stateData.m_timeInState > 3f) {
				Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
				Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter (patientEntity);

				if (GetParam (0) < 1) {
					patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevel);
					ChooseDoctorsPosition ();
					SwitchState (STATE_DOCTOR_GOING_TO_PROCEDURE); 
				}
				else{
					patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(m_stateData.GetProcedure().DressLevelAfter);
					CheckSink();
				}
			}
		}	

		/// <summary>
		/// When the doctor arrives, they switch to a looping idle animation, show the examination's
		/// icon in a bubble, and turn to the patient. Hospitalized patients use the lying
		/// orientation from LyingInteractionPositionsCheck, so the doctor faces the spot
		/// ChooseDoctorsPosition sent them to.
		/// </summary>
		private void UpdateStateDoctorGoingToProcedure() {

			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent walkComponent = doctorEntity.GetComponent<WalkComponent>();

			if (!walkComponent.IsBusy()) {

				AnimModelComponent doctorAnimModel = doctorEntity.GetComponent<AnimModelComponent>();
				Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();
				BehaviorPatient patientEntityBehavior = patientEntity.GetComponent<BehaviorPatient>();
				doctorEntity.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_idle", true);
				SilenceCharacter (doctorEntity);
				SpeakCharacter (doctorEntity, "DIALOGUE_STAFF_ORDER_PATIENT", m_stateData.m_examination.Entry.IconIndex);

				if(patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()){
					doctorAnimModel.SetDirection(patientEntityBehavior.GetLyingInteractionOrientation (LyingInteractionPositionsCheck ()));
				} else {
					doctorAnimModel.SetDirection (patientEntityBehavior.GetFacingInteractionOrientation ());
				}
				SwitchState (STATE_EMPLOYEE_ORDERING_PATIENT_EXAM);
			}
		}

		private void UpdateStateEmployeeOrderingPatientExam() {

			// Holds the order bubble for one second before the exam starts or is delayed by an
			// aggressive patient.
			if (m_stateData.m_timeInState > 1f) {
				Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
				PerkComponent perkComponent = patientEntity.GetComponent<PerkComponent>();

				if(perkComponent.m_perkSet.HasPerk("PERK_AGGRESSIVE")){
					SpeakCharacter (patientEntity, "DIALOGUE_PATIENT_ANGRY", "BUBBLE_PERK_AGGRESSIVE");
					SwitchState(STATE_PROCEDURE_DELAYED);
				}else{
					SwitchState(STATE_PROCEDURE_STARTED);
				}
			}
		}

		private void UpdateExamStarted(){

			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			// This runs for a single frame, because every path through it switches state.
			CheckPerkModifiers (patientEntity, doctorEntity);
			AnimModelComponent doctorAnimModel = doctorEntity.GetComponent<AnimModelComponent>();
			BehaviorPatient patientEntityBehavior = patientEntity.GetComponent<BehaviorPatient>();

			// A doctor with the people-person perk reveals the patient's hidden perks, and the
			// doctor's own perk is revealed first if still hidden. Patients with no hidden perks
			// are skipped.
			if(doctorEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PEOPLE_PERSON") && patientEntity.GetComponent<PerkComponent>().m_perkSet.GetHiddenPerkCount() > 0){
				if(doctorEntity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PEOPLE_PERSON")){
					doctorEntity.GetComponent<PerkComponent>().RevealPerk("PERK_PEOPLE_PERSON",true);
				}

				patientEntity.GetComponent<PerkComponent>().RevealAllPerks(patientEntityBehavior.IsBookmarked());
			}

			AnimationSetup procedureAnimationSetup = CheckAnimationSetup ();

			// With an entry animation, the exam goes through the timed idle loop. Without one, the
			// exit animation plays at once and the PARAM_PROCEDURE_TIME loop is skipped.
			if (procedureAnimationSetup.AnimationNameIn != null) {
				doctorAnimModel.PlayAnimation (procedureAnimationSetup.AnimationNameIn, false);
				SwitchState (STATE_PROCEDURE_IDLE_ANIMATION_IN);
			}
			else {
				doctorAnimModel.PlayAnimation (procedureAnimationSetup.AnimationNameOut, false);
				SwitchState (STATE_PROCEDURE_IDLE);
			}
		}

		private void UpdateStateProcedureIdle() {
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();

			// Runs after the exit animation ends, so setting slot 0 to 1 here marks the exam as
			// done for UpdateStatePatientDress.
			if(doctorEntity.GetComponent<AnimModelComponent>().IsIdle()){
				SetParam (0, 1);
				SilenceCharacter (doctorEntity);
				Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
				// Any dress level other than NONE sends the patient through post-exam dressing. A
				// patient already at NONE goes straight to the sink check.
				if(patientEntity.GetComponent<AnimModelComponent>().m_state.m_dressLevel != DressLevel.NONE){
					SpeakCharacter (doctorEntity, "DIALOGUE_STAFF_ORDER_PATIENT", "BUBBLE_DRESS", 3);
					SwitchState (STATE_PROCEDURE_PATIENT_DRESS);	
				}
				else{
					CheckSink();
				}
			}
		}

		private void UpdateStateProcedureIdleAnimationIn() {

			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			AnimModelComponent doctorAnimModel = doctorEntity.GetComponent<AnimModelComponent>();

			// Once the non-looping entry animation ends, the looping idle animation from the same
			// setup takes over. The setup is re-read on each call, so it follows the patient's
			// current hospitalization state.
			if (doctorAnimModel.IsIdle()) {

				AnimationSetup procedureAnimationSetup = CheckAnimationSetup ();
				doctorAnimModel.PlayAnimation (procedureAnimationSetup.AnimationNameIdle, true);
				SwitchState (STATE_PROCEDURE_IDLE_ANIMATION);
			}
		}

		private void UpdateStateProcedureIdleAnimation() {

			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

			// Plays the patient's "ouch" line at most once per exam, after one second in the loop
			// and only for discomfort above Low. PARAM_PATIENT_SAID_OUCH is the once-only latch.
			if (m_stateData.m_timeInState > 1f && GetParam(PARAM_PATIENT_SAID_OUCH) < 1f) {
				// The latch is set before the discomfort test, so low-discomfort exams also stop
				// checking after the first second.
				SetParam(PARAM_PATIENT_SAID_OUCH, 1f);
				if ((int)m_stateData.m_examination.Entry.DiscomfortLevel>(int)SymptomHazard.Low) {
					patientEntity.GetComponent<SpeechComponent>().PlayDialogue("DIALOGUE_PATIENT_OUCH");
				}
			}

			// For example, with PARAM_PROCEDURE_TIME at 12, the loop runs until m_timeInState
			// passes 12 seconds. The exit animation then plays, and PROCEDURE_IDLE waits for it to
			// finish.
			if (m_stateData.m_timeInState > GetParam(PARAM_PROCEDURE_TIME)) {

				AnimModelComponent doctorAnimModel = doctorEntity.GetComponent<AnimModelComponent>();

				AnimationSetup procedureAnimationSetup = CheckAnimationSetup ();

				doctorAnimModel.PlayAnimation (procedureAnimationSetup.AnimationNameOut, false);
				SwitchState (STATE_PROCEDURE_IDLE);
			}
		}

		/// <summary>
		/// Called every frame while the exam is delayed. It keeps the doctor facing the patient and
		/// idling, then passes control to ProcedureDelayed's timer.
		/// </summary>
		private void SetExaminationOrientation(){
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			AnimModelComponent doctorAnimModel = doctorEntity.GetComponent<AnimModelComponent>();
			BehaviorPatient patientEntityBehavior = patientEntity.GetComponent<BehaviorPatient>();

			if(patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()){
				doctorAnimModel.SetDirection(patientEntityBehavior.GetLyingInteractionOrientation (LyingInteractionPositionsCheck ()));
			} else {
				doctorAnimModel.SetDirection (patientEntityBehavior.GetFacingInteractionOrientation ());
			}
			doctorAnimModel.PlayAnimation ("stand_idle", true);

			ProcedureDelayed ();
		}

		private void ProcedureDelayed(){
			// After five seconds, the angry patient's speech is cleared and the exam starts.
			if(m_stateData.m_timeInState > 5f){
				Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
				SilenceCharacter (patientEntity);
				SwitchState (STATE_PROCEDURE_STARTED);
			}
		}

		private void UpdateStateGoingToSink(){
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			WalkComponent doctorEntityWalkComponent = doctorEntity.GetComponent<WalkComponent> ();

			// Once the doctor reaches the reserved sink, a single use is started;
			// UpdateStateUseSink waits for it to end.
			if(!doctorEntityWalkComponent.IsBusy()){
				doctorEntity.GetComponent<UseComponent> ().Activate (UseComponentMode.SINGLE_USE); 
				SwitchState (STATE_USE_SINK);
			}

		}

		private void UpdateStateUseSink(){
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();

			if(!doctorEntity.GetComponent<UseComponent>().IsBusy()){
				CheckEndStep ();
			}
		}

		private void UpdateStateConsultation() {
			
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			AnimModelComponent doctorAnimModel = doctorEntity.GetComponent<AnimModelComponent>();
		
			// Waits for the phone animation started in CheckEndStep to end, then switches the
			// doctor back to a looping idle animation before finishing.
			if (doctorAnimModel.IsIdle()){
				doctorEntity.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_idle", true);
				SwitchState (STATE_PROCEDURE_FINISHED);
			}

		}

		private void UpdateStateProcedureFinished() {

			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			// Clothing is always restored to FULL, whatever DressLevelAfter set during post-exam
			// dressing.
			patientEntity.GetComponent<AnimModelComponent>().SetClothingLevel(DressLevel.FULL);			
			// Only the differential-diagnosis examination, matched against its database entry,
			// eliminates diagnoses from the patient's condition.
			if (m_stateData.m_examination == (GameDBPointer<GameDBExamination>)Database.Instance.GetEntry<GameDBExamination>("EXM_DIFFERENTIAL_DIAGNOSIS")) {
				patientEntity.GetComponent<BehaviorPatient> ().m_state.m_medicalCondition.EliminateDiagnoses ();
			}

			Entity doctorEntity = m_stateData.m_procedureScene.EmployeeCharacter;
			SendMessage(doctorEntity,new Message(Messages.DOCTOR_FINISHED_PROCEDURE));	
			patientEntity.GetComponent<BehaviorPatient>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED,10f));
			// Skill points go to the stat-lab qualification when the procedure defines one.
			// Otherwise they go to any applicable doctor qualification, always 10 points.
			if(m_stateData.GetProcedure().RequiredStatLabQualificationRef != null){
				doctorEntity.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(new DatabaseEntryRef<GameDBSkill>[]{m_stateData.GetProcedure().RequiredStatLabQualificationRef},10);
			}else{
				doctorEntity.GetComponent<EmployeeComponent>().AddPointsToAnyApplicableSkillLevel(m_stateData.GetProcedure().RequiredDoctorQualifications,10);
			}
			SwitchState (STATE_IDLE);
		}

		/// <summary>
		/// Sends the doctor to the patient's floor. The target is the lying interaction position
		/// for hospitalized patients and the facing position for others.
		/// </summary>
		private void ChooseDoctorsPosition() {

			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity ();
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity ();
			WalkComponent doctorEntityWalkComponent = doctorEntity.GetComponent<WalkComponent> ();
			BehaviorPatient patientEntityBehavior = m_stateData.m_procedureScene.m_patient.GetEntity ().GetComponent<BehaviorPatient> ();

			if(patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized()){
				doctorEntityWalkComponent.SetDestination (patientEntityBehavior.GetLyingInteractionPosition (LyingInteractionPositionsCheck ()), patientEntity.GetComponent<WalkComponent> ().GetFloorIndex (), MovementType.WALKING);
			} else {
				doctorEntityWalkComponent.SetDestination (patientEntityBehavior.GetFacingInteractionPosition (), patientEntity.GetComponent<WalkComponent> ().GetFloorIndex (), MovementType.WALKING);
			}
		}	

		private AnimationSetup CheckAnimationSetup(){
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();

			// Since && binds tighter than ||, the lying setup is returned when it exists and the
			// patient is hospitalized, or whenever the sitting setup is null. For example, a
			// walk-in patient with both setups defined gets the sitting one, and a procedure with
			// no sitting setup always gets the lying one.
			if (m_stateData.GetProcedure().AnimationSetupLying != null && patientEntity.GetComponent<HospitalizationComponent>().IsHospitalized() || m_stateData.GetProcedure().AnimationSetupSitting == null) {
				return m_stateData.GetProcedure().AnimationSetupLying;
			} else {
				return m_stateData.GetProcedure().AnimationSetupSitting;
			}
		}

		/// <summary>
		/// A sink counts only if the scene's equipment holds one; without it, the exam goes
		/// directly to the end step.
		/// </summary>
		private void CheckSink(){
			if(GetEquipment(SINK) != null){
				ReserveSink();
			}else{
				CheckEndStep ();
			}
		}

		private void CheckEndStep(){
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			// An AMBIGUOUS next diagnostic approach adds a phone consultation before finishing. A
			// doctor without BehaviorDoctor, or with any other approach, finishes directly.
			if(doctorEntity.GetComponent<BehaviorDoctor>() != null && doctorEntity.GetComponent<BehaviorDoctor>().m_state.m_nextDiagnosticApproach == DiagnosticApproach.AMBIGUOUS) {
				SpeakCharacter (doctorEntity, "DIALOGUE_STAFF_QUESTION", "BUBBLE_QUESTION", 3);
				doctorEntity.GetComponent<AnimModelComponent> ().PlayAnimation ("stand_consult_on_phone",false);
				SwitchState (STATE_PROCEDURE_CONSULTATION);
			} else {
				SwitchState (STATE_PROCEDURE_FINISHED);
			}
		}

		private LyingInteractionPositions LyingInteractionPositionsCheck(){
			// BottomProcedure selects RIGHT_BOTTOM. The same choice feeds both position and
			// orientation, so the doctor stands and faces consistently.
			if (m_stateData.GetProcedure ().BottomProcedure) {
				return LyingInteractionPositions.RIGHT_BOTTOM;
			} else {
				return LyingInteractionPositions.RIGHT;
			}
		}

		private void DiscomfortCheck(){
			Entity patientEntity = m_stateData.m_procedureScene.m_patient.GetEntity();
			Entity doctorEntity = m_stateData.m_procedureScene.Doctor.GetEntity();
			// A comforting doctor prevents the discomfort modifier, and their perk is revealed if
			// hidden, using the doctor's bookmarked flag. Any other doctor adds a modifier built
			// from the patient's active examination entry.
			if(doctorEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_COMFORTING")){
				if(doctorEntity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_COMFORTING")){
					doctorEntity.GetComponent<PerkComponent>().RevealPerk("PERK_COMFORTING",doctorEntity.GetComponent<BehaviorDoctor>().m_state.m_bookmarked);
				}
			}else{
				patientEntity.GetComponent<MoodComponent>().AddDiscomfortModifier(patientEntity.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_activeExamination.Entry);	 
			}
		}

		private void ReserveSink(){
			Entity doctorEntity = m_stateData.m_procedureScene.EmployeeCharacter;
			// The sink is reserved for the employee character before they walk to its default use
			// position; UpdateStateGoingToSink then starts the single use.
			doctorEntity.GetComponent<UseComponent> ().ReserveObject (GetEquipment (SINK));
			doctorEntity.GetComponent<WalkComponent>().SetDestination(GetEquipment(SINK).GetDefaultUsePosition(),GetEquipment(SINK).GetFloorIndex (), MovementType.WALKING);
			SwitchState(STATE_GOING_TO_SINK);

		}

		public override bool IsIdle()
		{
			// Reports idle only after UpdateStateProcedureFinished has switched to STATE_IDLE.
			// STATE_STARTED and every intermediate state count as busy.
			return m_stateData.m_state == STATE_IDLE;
		}
    }
}
