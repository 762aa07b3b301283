/*
 * Has a nurse carry meals from a lunch cart to the hospitalized patients of the scene's room, one
 * patient at a time. Activate puts the nurse under procedure control and sends them to a free
 * lunch cart. After one use of the cart, FindHungryPatient picks the first hungry patient's bed
 * during a breakfast, lunch or dinner schedule and walks the nurse to the object in that bed's
 * slot 0. Serving that object marks the patient's lunch as ready and loops back to
 * FindHungryPatient. The exits to IDLE in ChooseAction and FindHungryPatient clear the room's
 * reservation and release the nurse.
 */
namespace Solrelix
{
	using GLib;

	public class ProcedureScriptControlNurseDeliveringFood : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";

		public const string STATE_WAITING_FOR_FOOD = "WAITING_FOR_FOOD";

		public const string STATE_GOING_FOR_FOOD = "GOING_FOR_FOOD";

		public const string STATE_TAKING_FOOD = "TAKING_FOOD";

		public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";

		public const string STATE_USING_OBJECT = "USING_OBJECT";

		/// <summary>
		/// Index into the scene's m_equipment that holds the hungry patient's bed.
		/// </summary>
		private const int BED = 0;

		/// <summary>
		/// Index into m_equipment that holds the object connected to the bed's slot 0, where the
		/// meal is served.
		/// </summary>
		private const int CABINET = 1;

		public ProcedureScriptControlNurseDeliveringFood()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			// Only WAITING_FOR_FOOD reads this accumulated time, as a 2-second retry delay. The
			// other states wait on walking or use to finish.
			this.m_stateData.m_timeInState += deltaTime;
			if (this.m_stateData.m_state == "WAITING_FOR_FOOD")
			{
				this.UpdateStateWaitingForFood();
			}
			else if (this.m_stateData.m_state == "GOING_FOR_FOOD")
			{
				this.UpdateStateGoingForFood();
			}
			else if (this.m_stateData.m_state == "TAKING_FOOD")
			{
				this.UpdateStateTakingFood();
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
			this.ChooseAction();
		}

		/// <summary>
		/// Looks for the closest free lunch cart in the nurse's current room. A cart that someone
		/// is already using leads to WAITING_FOR_FOOD and another search later. No cart at all ends
		/// the procedure.
		/// </summary>
		private void ChooseAction()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			this.SendMessage(mainCharacter, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
			Vector2i currentTile = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
			if (roomAt != null)
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(mainCharacter, this, currentTile, roomAt, "lunch_cart", AccessRights.STAFF, false, null, false);
				if (tileObject != null)
				{
					if (tileObject.User == null)
					{
						mainCharacter.GetComponent<UseComponent>().ReserveObject(tileObject);
						this.MoveCharacter(mainCharacter, tileObject.GetDefaultUsePosition(), tileObject.GetFloorIndex());
						this.SwitchState("GOING_FOR_FOOD");
					}
					else
					{
						this.SwitchState("WAITING_FOR_FOOD");
					}
				}
				else
				{
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
					this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState("IDLE");
				}
			}
		}

		private void UpdateStateWaitingForFood()
		{
			// Retries after more than 2 seconds in this state. ChooseAction sends the override
			// message again on each retry.
			if (this.m_stateData.m_timeInState > 2f)
			{
				this.ChooseAction();
			}
		}

		/// <summary>
		/// When the walk finishes, the nurse uses the reserved cart once to take the meal.
		/// </summary>
		private void UpdateStateGoingForFood()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState("TAKING_FOOD");
			}
		}

		/// <summary>
		/// When the cart use finishes, the nurse goes to look for a patient to feed.
		/// </summary>
		private void UpdateStateTakingFood()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<UseComponent>().IsBusy())
			{
				this.FindHungryPatient();
			}
		}

		/// <summary>
		/// Picks the next patient while any of the three meal schedules is active. Slot 0 gets the
		/// first hungry patient's bed and slot 1 gets the object connected to that bed's slot 0. A
		/// missing patient, a missing connected object or no meal time each end the procedure the
		/// same way.
		/// </summary>
		private void FindHungryPatient()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			Room room = this.m_stateData.m_procedureScene.m_room.GetEntity();
			if (room != null)
			{
				if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_BREAKFAST", false) || DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_LUNCH", false) || DayTime.Instance.IsScheduledActionTime("SCHEDULE_HOSPITALIZED_PATIENTS_DINNER", false))
				{
					this.m_stateData.m_procedureScene.m_equipment[0] = MapScriptInterface.Instance.GetFirstHungryHospitalizedPatient(room);
					if (this.m_stateData.m_procedureScene.m_equipment[0] != null)
					{
						this.m_stateData.m_procedureScene.m_equipment[1] = this.GetEquipment(0).GetConnectedSlotObject(0);
						if (this.m_stateData.m_procedureScene.m_equipment[1] != null)
						{
							this.MoveCharacter(mainCharacter, this.GetEquipment(1).GetDefaultUsePosition(), this.GetEquipment(1).GetFloorIndex());
							mainCharacter.GetComponent<UseComponent>().ReserveObject(this.GetEquipment(1));
							this.SwitchState("GOING_TO_OBJECT");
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
						this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
						this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
						this.SwitchState("IDLE");
					}
				}
				else
				{
					this.m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
					this.SendMessage(mainCharacter, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState("IDLE");
				}
			}
		}

		/// <summary>
		/// On arrival the nurse shows the food bubble and uses the object once. The bubble is
		/// cleared by SilenceCharacter when the serving completes.
		/// </summary>
		private void UpdateStateGoingToObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<WalkComponent>().IsBusy())
			{
				this.SpeakCharacter(mainCharacter, (string)null, "BUBBLE_FOOD", -1f);
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState("USING_OBJECT");
			}
		}

		/// <summary>
		/// When the use ends and the bed's owner has a HospitalizationComponent, the nurse gains 10
		/// skill points and the patient's lunch is marked ready. The served object's frame shows
		/// the meal: frame 2 for the NORMAL hospitalization level and frame 1 for any other level.
		/// </summary>
		private void UpdateStateUsingObject()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (!mainCharacter.GetComponent<UseComponent>().IsBusy())
			{
				if (this.GetEquipment(0).Owner != null)
				{
					if (this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>() != null)
					{
						this.SilenceCharacter(mainCharacter);
						mainCharacter.GetComponent<EmployeeComponent>().AddSkillPointsToMainQualification(10);
						this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_lunchReady = true;
						if (this.GetEquipment(1) != null)
						{
							if (!this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().IsHospitalized())
							{
								mainCharacter.LogWarning("Feeding patient who isnt hospitalized");
								this.SwitchState("IDLE");
							}
							else if (this.GetEquipment(0).Owner.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel == HospitalizationLevel.NORMAL)
							{
								this.GetEquipment(1).GetComponent<AnimatedObjectComponent>().ForceFrame(2);
							}
							else
							{
								this.GetEquipment(1).GetComponent<AnimatedObjectComponent>().ForceFrame(1);
							}
						}
					}
				}
				// Runs after every serving, so the nurse keeps going while meal time lasts and a
				// hungry patient with a connected object is found.
				this.FindHungryPatient();
			}
		}

		public override bool IsIdle()
		{
			return this.m_stateData.m_state == "IDLE";
		}
	}
}
