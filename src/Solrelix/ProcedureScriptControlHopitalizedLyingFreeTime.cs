/*
 * Drives a bed-bound hospitalized patient's free time as a state machine keyed by strings.
 * Activate picks an activity, and ScriptUpdate adds the frame time to m_timeInState and runs the
 * handler for the current state until one of them switches to IDLE. Timed activities end once
 * m_timeInState passes parameter 1, the entertainment time in seconds, and then reduce the
 * patient's boredom through Entertained. Reading borrows a nurse from a nurses station, who
 * fetches an item tagged education from the patient's room, brings it to the patient and, after
 * the reading, walks back to return it. Parameter 0 records whether the book is out, and each
 * nurse step reads it to decide where to go next.
 */
namespace Solrelix
{
	using GLib;

	public class ProcedureScriptControlHopitalizedLyingFreeTime : ProcedureScript
	{
		public const string STATE_IDLE = "IDLE";

		public const string STATE_WATCHING_TV = "WATCHING_TV";

		public const string STATE_NURSE_GOING_TO_PATIENT = "NURSE_GOING_TO_PATIENT ";

		public const string STATE_NURSE_GOING_TO_BOOKSHELF = "NURSE_GOING_TO_BOOKSHELF";

		public const string STATE_NURSE_STOPPED_USING_PATIENT = "NURSE_STOPPED_USING_PATIENT";

		public const string STATE_NURSE_STOPPED_USING_BOOKCASE = "NURSE_STOPPED_USING_BOOKCASE";

		public const string STATE_READING = "READING";

		public const string STATE_PLAYING = "PLAYING";

		public const string STATE_RESTING = "RESTING";

		public const string STATE_BLOCKED_CONFUSED = "BLOCKED_CONFUSED";

		/// <summary>
		/// Index 0 for GetParam/SetParam holds 1 while the nurse has taken the book to the patient
		/// and 0 otherwise, and is always tested as below 1 rather than equal to 0.
		/// </summary>
		public const int PARAM_BOOK_TAKEN = 0;

		/// <summary>
		/// Index 1 for GetParam/SetParam holds the seconds an activity lasts before the timed
		/// handlers end it.
		/// </summary>
		public const int PARAM_ENTERTAINMENT_TIME = 1;

		public ProcedureScriptControlHopitalizedLyingFreeTime()
		{
		}

		public override void ScriptUpdate(float deltaTime)
		{
			// Handlers compare this accumulated time against parameter 1 or a fixed limit. IDLE
			// has no handler, so the script does nothing more once it is idle.
			this.m_stateData.m_timeInState += deltaTime;
			if (this.m_stateData.m_state == "PLAYING")
			{
				this.UpdateStatePlaying();
			}
			else if (this.m_stateData.m_state == "RESTING")
			{
				this.UpdateStateResting();
			}
			else if (this.m_stateData.m_state == STATE_NURSE_GOING_TO_PATIENT)
			{
				this.UpdateStateGoingToPatient();
			}
			else if (this.m_stateData.m_state == "NURSE_GOING_TO_BOOKSHELF")
			{
				this.UpdateStateGoingToBookshelf();
			}
			else if (this.m_stateData.m_state == "NURSE_STOPPED_USING_PATIENT")
			{
				this.UpdateStateStoppedUsingPatient();
			}
			else if (this.m_stateData.m_state == "NURSE_STOPPED_USING_BOOKCASE")
			{
				this.UpdateStateStoppedUsingBookcase();
			}
			else if (this.m_stateData.m_state == "READING")
			{
				this.UpdateStateReading();
			}
			else if (this.m_stateData.m_state == "BLOCKED_CONFUSED")
			{
				this.UpdateStateBlocked();
			}
		}

		public override void Activate()
		{
			this.ChooseSomething();
		}

		private void ChooseSomething()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			// This sets the default duration for whichever branch runs below. Random.Range with
			// int arguments excludes its upper bound, so the value is 10 to 24 seconds.
			this.SetParam(1, (float)UnityEngine.Random.Range(10, 0x19));
			// The roll is an integer from 0 to 99, and only 0 selects playing.
			int roll = UnityEngine.Random.Range(0, 100);
			if (roll < 1)
			{
				mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_GAME", 5f);
				if (mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GAMER"))
				{
					// The gamer perk lengthens play to 40 to 59 seconds.
					this.SetParam(1, (float)UnityEngine.Random.Range(0x28, 0x3c));
				}
				this.SwitchState("PLAYING");
			}
			else if (roll > 0x63)
			{
				mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FREETIME", 5f);
				this.SwitchState("RESTING");
			}
			else if (this.GetNurse() != null)
			{
				// GetNurse in the condition above has already stored the nurse on the scene, and
				// ChooseAction reads it from there, so that check must come first.
				this.ChooseAction();
			}
			else
			{
				// With no nurse available, the patient becomes bored instead of reading.
				this.PatientBored();
			}
		}

		/// <summary>
		/// Looks up a nurse assigned to the nurses-station room type. A hit overwrites the scene's
		/// Nurse, so a later call may pick a different nurse; a null result leaves the previous
		/// nurse in place.
		/// </summary>
		private Entity GetNurse()
		{
			Entity nurse = MapScriptInterface.Instance.FindNurseAssignedToARoomType(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), true, null, null);
			if (nurse != null)
			{
				this.m_stateData.m_procedureScene.Nurse = nurse;
			}
			return nurse;
		}

		/// <summary>
		/// Plans the nurse's next errand from parameter 0 and puts the nurse under procedure
		/// control before either branch. An education item must exist in the patient's room;
		/// without one the nurse is not contacted and the patient goes to BLOCKED_CONFUSED.
		/// </summary>
		private void ChooseAction()
		{
			Entity entity = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			TileObject entertainmentItem = this.GetEntertainmentItem(mainCharacter, "education");
			if (entertainmentItem != null)
			{
				this.SendMessage(entity, new Message(Messages.OVERRIDE_BY_PROCEDURE_SCRIPT));
				// The book is still on the shelf, so it is marked as taken, the reading time
				// becomes 60 to 119 seconds, and the nurse reserves the item and walks to it.
				if (this.GetParam(0) < 1f)
				{
					this.SetParam(0, 1f);
					this.SetParam(1, (float)UnityEngine.Random.Range(60, 120));
					entity.GetComponent<UseComponent>().ReserveObject(entertainmentItem);
					this.MoveCharacter(entity, entertainmentItem.GetDefaultUsePosition(), entertainmentItem.GetFloorIndex());
					this.SwitchState("NURSE_GOING_TO_BOOKSHELF");
				}
				else
				{
					// The book is with the patient, so the flag is cleared and the nurse walks to
					// the patient to collect it. UpdateStateStoppedUsingPatient then sees the
					// cleared flag and takes it back.
					this.SetParam(0, 0f);
					this.MoveCharacter(entity, mainCharacter.GetComponent<BehaviorPatient>().GetInteractionPosition(), mainCharacter.GetComponent<WalkComponent>().GetFloorIndex());
					this.SwitchState(STATE_NURSE_GOING_TO_PATIENT);
				}
			}
			else
			{
				this.SwitchState("BLOCKED_CONFUSED");
			}
		}

		/// <summary>
		/// Searches only the room the patient stands in, with staff access, for the closest free
		/// object carrying the tag. It returns null when the patient is not inside a room.
		/// </summary>
		private TileObject GetEntertainmentItem(Entity mainCharacter, string tag)
		{
			Vector2i currentTile = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
			if (roomAt != null)
			{
				TileObject item = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(mainCharacter, this, currentTile, roomAt, tag, AccessRights.STAFF, false, null, false);
				return item;
			}
			return null;
		}

		/// <summary>
		/// Replaces the boredom-reduced modifier with the bored one. The bubble and modifier are
		/// added only if the patient is not already bored, so repeated calls do not stack them. It
		/// ends in BLOCKED_CONFUSED, which waits 5 seconds before going idle.
		/// </summary>
		private void PatientBored()
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			if (mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED"))
			{
				mainCharacter.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");
			}
			if (!mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
			{
				mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5f);
				mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BORED");
			}
			this.SwitchState("BLOCKED_CONFUSED");
		}

		/// <summary>
		/// Reverses PatientBored. It sends BOREDOM_REDUCED with the given amount to the patient's
		/// behavior, then replaces the bored modifier with the reduced one. The amounts used are 60
		/// for playing, 50 for resting, 100 for reading with a nurse available to return the book,
		/// and 70 for reading without one.
		/// </summary>
		private void Entertained(int value)
		{
			Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
			mainCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, (float)value));
			if (mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED"))
			{
				mainCharacter.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BORED");
			}
			mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");
		}

		/// <summary>
		/// Ends play once its duration has passed and hides the bubble set when it started.
		/// </summary>
		private void UpdateStatePlaying()
		{
			if (this.m_stateData.m_timeInState > this.GetParam(1))
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				this.Entertained(60);
				mainCharacter.GetComponent<SpeechComponent>().HideBubble();
				this.SwitchState("IDLE");
			}
		}

		private void UpdateStateResting()
		{
			if (this.m_stateData.m_timeInState > this.GetParam(1))
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				this.Entertained(50);
				mainCharacter.GetComponent<SpeechComponent>().HideBubble();
				this.SwitchState("IDLE");
			}
		}

		private void UpdateStateBlocked()
		{
			// The confused wait has a fixed length of 5 seconds, independent of parameter 1.
			if (this.m_stateData.m_timeInState > 5f)
			{
				this.SwitchState("IDLE");
			}
		}

		/// <summary>
		/// Once the nurse's walk finishes, the nurse uses the reserved item a single time. The same
		/// handler serves both taking and returning the book.
		/// </summary>
		private void UpdateStateGoingToBookshelf()
		{
			Entity entity = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if (!entity.GetComponent<WalkComponent>().IsBusy())
			{
				entity.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				this.SwitchState("NURSE_STOPPED_USING_BOOKCASE");
			}
		}

		/// <summary>
		/// When the use ends, parameter 0 shows which trip this was. Below 1 means the book was
		/// just returned, so the nurse is released and the script ends; otherwise the nurse carries
		/// the book to the patient.
		/// </summary>
		private void UpdateStateStoppedUsingBookcase()
		{
			Entity entity = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if (!entity.GetComponent<UseComponent>().IsBusy())
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				if (this.GetParam(0) < 1f)
				{
					this.SendMessage(entity, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SwitchState("IDLE");
				}
				else
				{
					this.MoveCharacter(entity, mainCharacter.GetComponent<BehaviorPatient>().GetInteractionPosition(), mainCharacter.GetComponent<WalkComponent>().GetFloorIndex());
					this.SwitchState(STATE_NURSE_GOING_TO_PATIENT);
				}
			}
		}

		/// <summary>
		/// On arrival the nurse turns toward the patient and plays stand_idle, and the next state
		/// waits for that animation to report idle.
		/// </summary>
		private void UpdateStateGoingToPatient()
		{
			Entity entity = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if (!entity.GetComponent<WalkComponent>().IsBusy())
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				entity.GetComponent<AnimModelComponent>().SetDirection(mainCharacter.GetComponent<BehaviorPatient>().GetInteractionOrientation(entity));
				entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", false);
				this.SwitchState("NURSE_STOPPED_USING_PATIENT");
			}
		}

		private void UpdateStateStoppedUsingPatient()
		{
			Entity entity = this.m_stateData.m_procedureScene.Nurse.GetEntity();
			if (entity.GetComponent<AnimModelComponent>().IsIdle())
			{
				Entity mainCharacter = this.m_stateData.m_procedureScene.MainCharacter;
				// A flag below 1 means the nurse came to collect the book (ChooseAction cleared
				// it), so the nurse goes back to an education item. If none is found, the nurse is
				// released and the script goes idle.
				if (this.GetParam(0) < 1f)
				{
					TileObject entertainmentItem = this.GetEntertainmentItem(mainCharacter, "education");
					if (entertainmentItem != null)
					{
						entity.GetComponent<UseComponent>().ReserveObject(entertainmentItem);
						this.MoveCharacter(entity, entertainmentItem.GetDefaultUsePosition(), entertainmentItem.GetFloorIndex());
						this.SwitchState("NURSE_GOING_TO_BOOKSHELF");
					}
					else
					{
						this.SendMessage(entity, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
						this.SwitchState("IDLE");
					}
				}
				else
				{
					// The book has been delivered, so the nurse is released and the patient reads
					// for the parameter 1 time set in ChooseAction.
					this.SendMessage(entity, new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
					this.SpeakCharacter(mainCharacter, (string)null, "BUBBLE_READING", 4f);
					this.SwitchState("READING");
				}
			}
		}

		/// <summary>
		/// When reading time is up and GetNurse finds a nurse, ChooseAction sends that nurse to
		/// collect the book, clearing parameter 0 because it is 1 here. Without a nurse the script
		/// ends idle and parameter 0 stays 1.
		/// </summary>
		private void UpdateStateReading()
		{
			if (this.m_stateData.m_timeInState > this.GetParam(1))
			{
				if (this.GetNurse() != null)
				{
					this.Entertained(100);
					this.ChooseAction();
				}
				else
				{
					this.Entertained(70);
					this.SwitchState("IDLE");
				}
			}
		}

		public override bool IsIdle()
		{
			// Only IDLE counts as idle; BLOCKED_CONFUSED and every activity state report busy.
			return this.m_stateData.m_state == "IDLE";
		}
	}
}
