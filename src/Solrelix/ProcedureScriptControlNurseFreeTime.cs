/*
 * Runs an employee's free time as a per-frame state machine. Activate zeroes a cycle counter and
 * picks a target object. ScriptUpdate adds the frame time and dispatches to one handler per state.
 * ChooseSomething looks for a free object tagged "rest", or "education" on even cycles for
 * scholar-perk employees, searching a common room first and then the home room, and keeps it in
 * equipment slot 0. Handlers walk the employee there, then rest, play or use the object, and
 * finally either end in IDLE or add a cycle and choose again. With no object found, the employee
 * is marked bored, stays blocked for over 5 seconds, then goes idle.
 */
using System;

namespace Solrelix
{
	public class ProcedureScriptControlNurseFreeTime : ProcedureScript
	{
		/// <summary>
		/// State names are compared as strings in ScriptUpdate; IDLE has no handler there, so in
		/// that state an update only advances the timer.
		/// </summary>
		public const string STATE_IDLE = "IDLE";
		public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";
		public const string STATE_USING_OBJECT = "USING_OBJECT";
		public const string STATE_PLAYING = "PLAYING";
		public const string STATE_RESTING = "RESTING";
		public const string STATE_STUDYING_STANDING_UP = "STUDYING_STANDING_UP";
		public const string STATE_RESTING_STANDING_UP = "RESTING_STANDING_UP";
		public const string STATE_BLOCKED_CONFUSED = "BLOCKED_CONFUSED";
		/// <summary>
		/// Param slot indexes for GetParam/SetParam, stored as floats: slot 0 counts simulated
		/// seconds of the current rest or play and is reset by ChooseSomething; slot 1 counts
		/// cycles, is reset by Activate and reaches 6.0 to end the loop.
		/// </summary>
		public const int PARAM_SECONDS = 0;
		public const int PARAM_CYCLES = 1;

		public ProcedureScriptControlNurseFreeTime()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			// Time is added before dispatch; the resting and playing handlers reset it to 0 on
			// every tick they count.
			this.m_stateData.m_timeInState += deltaTime;

			if(this.m_stateData.m_state == STATE_GOING_TO_OBJECT)
				this.UpdateStateGoingToObject();
			else if(this.m_stateData.m_state == STATE_USING_OBJECT)
				this.UpdateStateUsingObject();
			else if(this.m_stateData.m_state == STATE_PLAYING)
				this.UpdateStatePlaying();
			else if(this.m_stateData.m_state == STATE_RESTING)
				this.UpdateStateResting();
			else if(this.m_stateData.m_state == STATE_STUDYING_STANDING_UP)
				this.UpdateStateStudyingStandingUp();
			else if(this.m_stateData.m_state == STATE_RESTING_STANDING_UP)
				this.UpdateStateRestingStandingUp();
			else if(this.m_stateData.m_state == STATE_BLOCKED_CONFUSED)
				this.UpdateStateBlocked();
		}

		public override void Activate()
		{
			// The cycle count must be zeroed before ChooseSomething, because the scholar
			// alternation reads its parity.
			SetParam(PARAM_CYCLES, 0);
			ChooseSomething();
		}

		private void ChooseSomething()
		{
			GLib.Entity employeeEntity = m_stateData.m_procedureScene.MainCharacter;

			SetParam(PARAM_SECONDS, 0);

			// Default tag. For scholar-perk employees the truncated cycle count alternates the
			// tag: 0 gives "education", 1 gives "rest", 2 gives "education", and so on.
			string tagNeeded = "rest";
			if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SCHOLAR"))
			{
				if(((int) GetParam(PARAM_CYCLES)) % 2 == 0)
				{
					tagNeeded = "education";
				} else
				{
					tagNeeded = "rest";
				}
			}

			Department employeeDepartment = employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();

			// If we're sitting in a rest object. Try to keep on using it.
			bool alreadyHasRestObject = false;
			// Slot 0 keeps its object across cycles, so a rest object the employee is still
			// sitting on is reused and no new GoSit is issued for it.
			if(tagNeeded == "rest" && m_stateData.m_procedureScene.m_equipment[0] != null && GetEquipment(0).HasTag("rest") &&
				employeeEntity.GetComponent<WalkComponent>().IsSittingOn(GetEquipment(0)))
			{
				alreadyHasRestObject = true;
			} else
			{
				// First, try with objects in a common room.
				this.m_stateData.m_procedureScene.m_equipment[0] = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(
					employeeEntity.GetComponent<WalkComponent>().GetCurrentTile(),
					employeeEntity.GetComponent<WalkComponent>().GetFloorIndex(),
					employeeDepartment,
					new string[] { tagNeeded },
					AccessRights.STAFF,
					Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM"));

				// Second, try with probable objects inside the home room
				if(m_stateData.m_procedureScene.m_equipment[0] == null &&
					employeeEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom != null)
				{
					m_stateData.m_procedureScene.m_equipment[0] = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(
						employeeEntity,
						employeeEntity,
						employeeEntity.GetComponent<WalkComponent>().GetCurrentTile(),
						employeeEntity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(),
						new string[] { tagNeeded },
						AccessRights.STAFF);
				}
			}

			if(this.m_stateData.m_procedureScene.m_equipment[0] != null)
			{
				// Rest objects are sat on. Any other found object (an education one) is walked to
				// and reserved, so UseComponent can activate it on arrival.
				if(GetEquipment(0).HasTag("rest"))
				{
					if(!alreadyHasRestObject)
					{
						employeeEntity.GetComponent<WalkComponent>().GoSit(GetEquipment(0));
					}

					// The gamer's phone prop is cleared again when UpdateStatePlaying finishes.
					if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GAMER"))
					{
						employeeEntity.GetComponent<PropComponent>().m_state.m_prop = "phone";
					}
				} else
				{
					MoveCharacter(employeeEntity, GetEquipment(0).GetDefaultUsePosition(), GetEquipment(0).GetFloorIndex());
					employeeEntity.GetComponent<UseComponent>().ReserveObject(GetEquipment(0));
				}

				// Even an already seated employee passes through GOING_TO_OBJECT; that handler
				// acts once walking is no longer busy.
				SwitchState(STATE_GOING_TO_OBJECT);
			} else
			{
				// With no object, the reduced-boredom modifier is swapped for the bored one. The
				// bubble and modifier are added only when not already bored, so repeated failures
				// do not stack them.
				if(employeeEntity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED"))
				{
					employeeEntity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");
				}

				if(!employeeEntity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
				{
					employeeEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5.0f);
					employeeEntity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BORED");
				}

				// UpdateStateBlocked turns this into IDLE after more than 5 seconds.
				SwitchState(STATE_BLOCKED_CONFUSED);
			}
		}

		private void UpdateStateGoingToObject()
		{
			GLib.Entity employeeEntity = m_stateData.m_procedureScene.MainCharacter;

			if(!employeeEntity.GetComponent<WalkComponent>().IsBusy())
			{
				// A NoPath walk state after walking means the object could not be reached; the
				// else branch handles that case.
				if(employeeEntity.GetComponent<WalkComponent>().m_state.m_walkState != WalkState.NoPath)
				{
					if(employeeEntity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
					{
						employeeEntity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BORED");
					}

					// Arriving at the object swaps the bored modifier for the boredom-reduced one,
					// undoing what a failed ChooseSomething added.
					employeeEntity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");

					// The order of checks matters: education comes before the gamer test, so a
					// scholar gamer still studies on education cycles. Only rest objects lead to
					// PLAYING or RESTING.
					if(this.m_stateData.m_procedureScene.m_equipment[0] == null)
					{
						SwitchState(STATE_IDLE);
					} else if(GetEquipment(0).HasTag("education"))
					{
						// Single use; UpdateStateUsingObject waits until UseComponent is no longer
						// busy.
						employeeEntity.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
						SwitchState(STATE_USING_OBJECT);

					} else if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GAMER"))
					{
						// UpdateStatePlaying hides this bubble explicitly when playing ends.
						employeeEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_GAME", -1.0f);
						SwitchState(STATE_PLAYING);
					} else
					{
						if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SCHOLAR"))
						{
							employeeEntity.GetComponent<AnimModelComponent>().PlayAnimation("sit_read_idle", true);
						}

						Department department = employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
						TileObject TVCommon = MapScriptInterface.Instance.FindClosestObjectWithTag(employeeEntity.GetComponent<WalkComponent>().GetCurrentTile(),
																								   employeeEntity.GetComponent<WalkComponent>().GetFloorIndex(),
																								   department,
																								   "tv_common",
																								   AccessRights.STAFF);
						// The nearest staff-accessible "tv_common" object is switched on only if
						// its light is off. Otherwise the plain free-time bubble is shown.
						if(TVCommon != null && !TVCommon.m_state.m_lightEnabled)
						{
							TVCommon.SetLightEnabled(true);
							TVCommon.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
							TVCommon.PlayStartUseSound();
							employeeEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_TV", 3.0f);
						} else
						{
							employeeEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FREETIME", 3.0f);
						}

						SwitchState(STATE_RESTING);
					}
				} else
				{
					// Unreachable target: cancel the use, show a question bubble, stand idle
					// unless seated, then wait in the blocked state.
					employeeEntity.GetComponent<UseComponent>().Interrupt();
					employeeEntity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_QUESTION", -1.0f);
					if(!employeeEntity.GetComponent<WalkComponent>().IsSitting())
					{
						employeeEntity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
					}
					
					SwitchState(STATE_BLOCKED_CONFUSED);
				}
			}
		}


		private void UpdateStateUsingObject()
		{
			GLib.Entity employeeEntity = m_stateData.m_procedureScene.MainCharacter;

			if(!employeeEntity.GetComponent<UseComponent>().IsBusy())
			{
				// Without a department there is no waiting-patients check, so the script goes
				// straight to idle.
				if(employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department == null)
				{
					SwitchState(STATE_IDLE);
				} else if(GetParam(PARAM_CYCLES) >= 6.0f || employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().HasAnyWaitingPatients())
				{
					// XP scales with cycles, with a floor of 1: cycles 0 gives 5 points, 4 gives
					// 20, 6 gives 30.
					int xpPoints = Math.Max(1, (int) GetParam(PARAM_CYCLES)) * 5;
					if(employeeEntity.GetComponent<BehaviorNurse>() != null)
					{
						employeeEntity.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_NURSE_QUALIF_PATIENT_CARE", xpPoints);
					} else if(employeeEntity.GetComponent<BehaviorDoctor>() != null)
					{
						employeeEntity.GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_DOC_QUALIF_GENERAL_MEDICINE", xpPoints);
					}
					// Clears the reservation made in ChooseSomething before leaving free time.
					CheckReservedObject();
					SwitchState(STATE_IDLE);
				} else
				{
					// Count the cycle and choose again; for a scholar the parity flips, so the
					// next target is a rest object.
					SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) + 1);
					ChooseSomething();
				}

			}
		}

		private void UpdateStatePlaying()
		{
			GLib.Entity employeeEntity = m_stateData.m_procedureScene.MainCharacter;

			// Ticks once more than 1 second has passed, adding 1 to the seconds param. From 0, six
			// ticks send REST_REDUCED(10), and the seventh check sees 6 > 5 and stops.
			if(m_stateData.m_timeInState > 1.0f)
			{
				if(GetParam(PARAM_SECONDS) > 5f || employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department == null || employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().HasAnyWaitingPatients())
				{
					if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SPARTAN"))
						employeeEntity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_SPARTAN");

					// Setting cycles to 6 makes UpdateStateRestingStandingUp go to IDLE instead of
					// choosing again, so finishing play ends the whole free time.
					SetParam(PARAM_CYCLES, 6.0f);
					employeeEntity.GetComponent<PropComponent>().m_state.m_prop = null;
					employeeEntity.GetComponent<SpeechComponent>().HideBubble();
					SwitchState(STATE_RESTING_STANDING_UP);
				} else
				{
					employeeEntity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.REST_REDUCED, 10.0f));

					m_stateData.m_timeInState = 0.0f;
					SetParam(PARAM_SECONDS, GetParam(PARAM_SECONDS) + 1.0f);
				}
			}
		}

		private void UpdateStateResting()
		{
			GLib.Entity employeeEntity = m_stateData.m_procedureScene.MainCharacter;
			// Ticks every >2 seconds, adding 2: seconds go 0, 2, 4, 6. That sends three
			// REST_REDUCED(5) messages, and the fourth check stops.
			if(m_stateData.m_timeInState > 2.0f)
			{
				// The null check must come first, because the next branch calls GetEntity on the
				// department.
				if(employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department == null)
				{
					SwitchState(STATE_RESTING_STANDING_UP);
				} else if(GetParam(PARAM_SECONDS) > 5f || employeeEntity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().HasAnyWaitingPatients())
				{
					// Scholars play the reading animation once, and STUDYING_STANDING_UP waits for
					// the animation model to become idle.
					if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SCHOLAR"))
					{
						SwitchState(STATE_STUDYING_STANDING_UP);
						employeeEntity.GetComponent<AnimModelComponent>().PlayAnimation("sit_read_idle", false);
					} else
					{
						SwitchState(STATE_RESTING_STANDING_UP);
					}

					// The hidden spartan perk is revealed on finishing rest here, and on finishing
					// play in UpdateStatePlaying.
					if(employeeEntity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SPARTAN"))
						employeeEntity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_SPARTAN");
				} else
				{
					employeeEntity.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.REST_REDUCED, 5f));

					m_stateData.m_timeInState = 0.0f;
					SetParam(PARAM_SECONDS, GetParam(PARAM_SECONDS) + 2.0f);
				}
			}
		}

		private void UpdateStateStudyingStandingUp()
		{
			GLib.Entity employeeEntity = m_stateData.m_procedureScene.MainCharacter;
			if(employeeEntity.GetComponent<AnimModelComponent>().IsIdle())
			{
				// Same end rule as RESTING_STANDING_UP: six cycles end in IDLE, fewer lead to
				// another choice.
				if(GetParam(PARAM_CYCLES) >= 6.0f)
				{
					CheckReservedObject();
					SwitchState(STATE_IDLE);
				} else
				{
					SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) + 1);
					ChooseSomething();
				}
			}
		}

		private void UpdateStateRestingStandingUp()
		{
			GLib.Entity employeeEntity = m_stateData.m_procedureScene.MainCharacter;

			if(!employeeEntity.GetComponent<UseComponent>().IsBusy())
			{
				if(GetParam(PARAM_CYCLES) >= 6.0f)
				{
					CheckReservedObject();
					SwitchState(STATE_IDLE);
				} else
				{
					SetParam(PARAM_CYCLES, GetParam(PARAM_CYCLES) + 1);
					ChooseSomething();
				}
			}
		}

		private void UpdateStateBlocked()
		{
			// Reached from a failed search or an unreachable object; after more than 5 seconds the
			// reservation is cleared and free time ends.
			if(m_stateData.m_timeInState > 5.0f)
			{
				CheckReservedObject();
				SwitchState(STATE_IDLE);
			}
		}

		public override bool IsIdle()
		{
			return this.m_stateData.m_state == STATE_IDLE;
		}

		/// <summary>
		/// Unconditionally clears the main character's reserved object, whatever it is.
		/// </summary>
		private void CheckReservedObject()
		{
			m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().m_state.m_reservedObject = null;
		}
	}
}
