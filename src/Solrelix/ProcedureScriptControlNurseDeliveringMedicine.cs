/*
 * Has a nurse deliver medicine to the hospitalized patients of the scene's room, one at a time.
 * FindPatient puts the bed of the first patient needing medicine into m_equipment[0] and marks
 * that patient OverridenByMedicine. For the first patient the nurse fetches medicine from a
 * doc_equipment object; parameter 0 is set to 1 after the first delivery, so later patients are
 * served directly. The nurse walks to the object in the bed's slot 0 and plays a high or low use
 * animation depending on the patient's attached equipment. The patient is then marked as medicated
 * and returned to InBed, and FindPatient runs again.
 */
namespace Solrelix
{
	using GLib;

	public class ProcedureScriptControlNurseDeliveringMedicine : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";

		public const string STATE_WAITING_FOR_MEDICINE = "WAITING_FOR_MEDICINE";

		public const string STATE_GOING_FOR_MEDICINE = "GOING_FOR_MEDICINE";

		public const string STATE_TAKING_MEDICINE = "TAKING_MEDICINE";

		public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";

		public const string STATE_USING_OBJECT = "USING_OBJECT";

		/// <summary>
		/// Index into m_equipment that holds the patient's bed.
		/// </summary>
		private const int BED = 0;

		/// <summary>
		/// Index into m_equipment that holds the object connected to the bed's slot 0, which the
		/// nurse walks to.
		/// </summary>
		private const int CABINET = 1;

		/// <summary>
		/// Index 0 for GetParam/SetParam stays below 1 until a delivery completes. Nothing in this
		/// class resets it, so only the patient served first triggers the medicine fetch.
		/// </summary>
		private const int PARAM_PROCEDURE_NEXT_PATIENT = 0;

		public ProcedureScriptControlNurseDeliveringMedicine()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			this.m_stateData.m_timeInState += deltaTime;
			if (this.m_stateData.m_state == "WAITING_FOR_MEDICINE")
			{
				this.UpdateStateWaitingForMedicine();
			}
			else if (this.m_stateData.m_state == "GOING_FOR_MEDICINE")
			{
				this.UpdateStateGoingForMedicine();
			}
			else if (this.m_stateData.m_state == "TAKING_MEDICINE")
			{
				this.UpdateStateTakingMedicine();
			}
			else if (this.m_stateData.m_state == "GOING_TO_OBJECT")
			{
				this.UpdateStateGoingToObject();
			}
			else if (this.m_stateData.m_state == "USING_OBJECT")
			{
				this.UpdateStateUsingObject();
			}
		}

		public override void Activate()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			// The override is sent once here rather than in FindPatient, because FindPatient runs
			// again after every delivery.
			this.SendMessage(mainCharacter, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			this.FindPatient();
		}

		private void FindPatient()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			Room room = this.m_stateData.m_procedureScene.m_room.GetEntity();
			if (room != null)
			{
				this.m_stateData.m_procedureScene.m_equipment[0] = MapScriptInterface.Instance.GetFirstHospitalizedPatientForMedicne(room);
				if (this.m_stateData.m_procedureScene.m_equipment[0] != null)
				{
					// Marks the patient as taken over by this delivery. The failure paths here, in
					// ChooseAction and in UpdateStateTakingMedicine set it back to InBed.
					this.m_stateData.m_procedureScene.m_equipment[0].GetEntity().Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.OverridenByMedicine;
					// If medicine has not been fetched yet, the nurse first goes to a
					// doc_equipment object, and UpdateStateTakingMedicine continues to the bed
					// afterwards.
					if (this.GetParam(0) < 1f)
					{
						this.ChooseAction();
						return;
					}
					// With medicine already carried, the nurse walks straight to the bed's
					// connected object. Unlike the medicine tool, this object is not reserved.
					this.m_stateData.m_procedureScene.m_equipment[1] = this.GetEquipment(0).GetConnectedSlotObject(0);
					if (this.m_stateData.m_procedureScene.m_equipment[1] != null)
					{
						this.MoveCharacter(mainCharacter, this.GetEquipment(1).GetDefaultUsePosition(), this.GetEquipment(1).GetFloorIndex());
						this.SwitchState("GOING_TO_OBJECT");
						return;
					}
					this.m_stateData.m_procedureScene.m_equipment[0].GetEntity().Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.InBed;
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
					this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState("IDLE");
				}
				else
				{
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
					this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState("IDLE");
				}
			}
			else
			{
				this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
			}
		}

		/// <summary>
		/// Searches the nurse's current room for the closest free doc_equipment object. If it is in
		/// use, the state becomes WAITING_FOR_MEDICINE and the search repeats after 2 seconds. If
		/// none exists, the selected patient goes back to InBed and the procedure ends.
		/// </summary>
		private void ChooseAction()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
			Vector2i currentTile = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
			if (roomAt != null)
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(mainCharacter, this, currentTile, roomAt, "doc_equipment", AccessRights.STAFF, false, null, false);
				if (tileObject != null)
				{
					if (tileObject.User == null)
					{
						mainCharacter.GetComponent<UseComponent>().ReserveObject(tileObject);
						this.MoveCharacter(mainCharacter, tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex());
						this.SwitchState("GOING_FOR_MEDICINE");
					}
					else
					{
						this.SwitchState("WAITING_FOR_MEDICINE");
					}
				}
				else
				{
					this.m_stateData.m_procedureScene.m_equipment[0].GetEntity().Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.InBed;
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
					this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState("IDLE");
				}
			}
		}

		private void UpdateStateWaitingForMedicine()
		{
			if (this.m_stateData.m_timeInState > 2f)
			{
				this.ChooseAction();
			}
		}

		private void UpdateStateGoingForMedicine()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState("TAKING_MEDICINE");
			}
		}

		/// <summary>
		/// Once the tool use finishes, this repeats the connected-object lookup from FindPatient,
		/// because the fetch path returned before reaching it there.
		/// </summary>
		private void UpdateStateTakingMedicine()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<UseComponent>().IsBusy())
			{
				this.m_stateData.m_procedureScene.m_equipment[1] = this.GetEquipment(0).GetConnectedSlotObject(0);
				if (this.m_stateData.m_procedureScene.m_equipment[1] != null)
				{
					Entity mainCharacter2 = this.m_stateData.m_procedureScene.MainCharacter;
					this.MoveCharacter(mainCharacter2, this.GetEquipment(1).GetDefaultUsePosition(), this.GetEquipment(1).GetFloorIndex());
					this.SwitchState("GOING_TO_OBJECT");
				}
				else
				{
					this.m_stateData.m_procedureScene.m_equipment[0].GetEntity().Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.InBed;
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
					this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState("IDLE");
				}
			}
		}

		/// <summary>
		/// On arrival the nurse speaks a staff statement. A patient without an oxygen mask but with
		/// fluid-stand medicine or a blood bag has the bed attachment forced to frame 0 and gets
		/// the high animation. Any other patient gets the low animation, with the nurse turned to
		/// the bed's opposite use orientation.
		/// </summary>
		private void UpdateStateGoingToObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				this.SpeakCharacter(mainCharacter, "DIALOGUE_STAFF_STATEMENT", "BUBBLE_EXCLAMATION", 2f);
				if (!this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_oxygenMask && (this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_fluidstandMedicine || this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_bloodBag))
				{
					this.GetEquipment(0).m_state.m_attachment.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
					mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("use_equipment_high", false);
				}
				else
				{
					TileObject tileObject = this.GetEquipment(0);
					mainCharacter.GetComponent<AnimModelComponent>().SetDirection(tileObject.GetOppositeUseOrientation());
					mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("use_equipment_low", false);
				}
				this.SwitchState("USING_OBJECT");
			}
		}

		/// <summary>
		/// Completion waits for the use animation to return to idle, then sets parameter 0 so that
		/// later patients skip the fetch.
		/// </summary>
		private void UpdateStateUsingObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (mainCharacter.GetComponent<AnimModelComponent>().IsIdle())
			{
				this.SetParam(0, 1f);
				this.SilenceCharacter(mainCharacter);
				mainCharacter.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(10);
				this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_medicineReceived = true;
				this.m_stateData.m_procedureScene.m_equipment[0].GetEntity().Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState = HospitalizationState.InBed;
				// An oxygen-masked patient on the high-priority or normal hospitalization
				// treatment switches to the oxygen lying animation.
				if (this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_oxygenMask && (this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_HIGH_PRIORITY") || this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_NORMAL")))
				{
					this.GetEquipment(0).Owner.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle_head_oxygen", true);
				}
				// Afterwards the attachment frame becomes 2 for a blood bag, 1 for fluid-stand
				// medicine, and is left unchanged otherwise. For example, a patient with a blood
				// bag and no mask is shown at frame 0 during the high animation and at frame 2
				// afterwards.
				if (this.CheckMedicineType() > 0)
				{
					this.GetEquipment(0).m_state.m_attachment.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(this.CheckMedicineType());
				}
				// Loops back for the next patient while still under the override sent in Activate.
				this.FindPatient();
			}
		}

		/// <summary>
		/// The blood bag takes precedence, so a patient with both a blood bag and fluid-stand
		/// medicine yields 2. The result is 0 when neither is set.
		/// </summary>
		public int CheckMedicineType()
		{
			int result = 0;
			if (this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_bloodBag)
			{
				return 2;
			}
			if (this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_fluidstandMedicine)
			{
				return 1;
			}
			return result;
		}

		public override bool IsIdle()
		{
			return this.m_stateData.m_state == "IDLE";
		}
	}
}
