/*
 * A per-frame state machine, kept in m_state, drives a stretcher trip for the entity it belongs
 * to. SetDestination chooses the stretcher (its patient-side part, plus the first part of its
 * composite as the moving character's side), the moving character and the target, then sends the
 * character walking. Update advances the trip when the character finishes a walk, when
 * TRANSFER_TIME passes, or when the covering animation ends. Covered trips add covering steps
 * before setting off and before laying the patient down. ReleaseStretcher hands the stretcher
 * back, clears the pointers and returns the component to Idle, and procedure scripts are told when
 * the patient lands on the stretcher and on the bed.
 */
using GLib;

namespace Solrelix
{
	/// <summary>
	/// Carries a lying patient on a stretcher: a moving character (a nurse, or the paramedic)
	/// fetches the stretcher, brings it to the patient, pushes it to the destination, lays the
	/// patient on the destination object and then returns, leaves or destroys the stretcher.
	/// </summary>
	public class StretcherComponent : GLib.Component
	{
		/// <summary>
		/// Seconds spent in MovingToStretcher and MovingToBed before the patient is moved, measured
		/// with m_timeInState.
		/// </summary>
		private const float TRANSFER_TIME = 1.0f;

		public StretcherComponentPersistentData m_state;

		public StretcherComponent(Entity parent) : base(parent)
		{
			m_state = new StretcherComponentPersistentData();
			SwitchState(StretcherComponentState.Idle);
		}

		/// <summary>
		/// Loading from saved data keeps the stored state and time as they are; only the first
		/// constructor resets to Idle.
		/// </summary>
		public StretcherComponent(Entity parent, StretcherComponentPersistentData state) : base(parent)
		{
			m_state = state;
		}

		public void SwitchState(StretcherComponentState state)
		{
			if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value)
			{
				m_entity.Log("StretcherComponent switched to " + state);
			}
			m_state.m_stretcherState = state;
			// Every state change restarts the clock that TRANSFER_TIME and IsCoveringDone compare
			// against.
			m_state.m_timeInState = 0;
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		public bool IsIdle()
		{
			return m_state.m_stretcherState == StretcherComponentState.Idle;
		}

		public bool IsWaitingWithPatient()
		{
			// Only the WAIT_WITH_PATIENT_RETURN_STRETCHER use counts. A patient laid down by
			// MoveToStretcher waits in the same state but keeps whatever use was stored last.
			return m_state.m_stretcherState == StretcherComponentState.WaitingOnStretcher && m_state.m_stretcherUse == StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER;
		}

		public bool SetDestination(TileObject bed, LyingState lyingState, StretcherUse stretcherUse, BedReservation bedReservation, Entity movingCharacter, MovementType movementType)
		{
			// The stretcher is pushed to the bed's default stretcher tile on the bed's floor; the
			// patient is moved onto the bed itself later.
			return SetDestination(new Vector2f(bed.GetDefaultStretcherTile()), bed.GetFloorIndex(), bed, lyingState, stretcherUse, bedReservation, movingCharacter, movementType);
		}

		/// <summary>
		/// A destination without an object is a spot on the ground floor; the patient stays on
		/// the stretcher there.
		/// </summary>
		public bool SetDestination(Vector2f destination, LyingState lyingState, StretcherUse stretcherUse, BedReservation bedReservation, Entity movingCharacter, MovementType movementType)
		{
			return SetDestination(destination, 0, null, lyingState, stretcherUse, bedReservation, movingCharacter, movementType);
		}

		/// <summary>
		/// Returns false, changing nothing, while a trip is under way or when no free stretcher or
		/// moving character is found. A patient already on a stretcher keeps it and its character.
		/// </summary>
		private bool SetDestination(Vector2f destination, int floorIndex, TileObject bed, LyingState lyingState, StretcherUse stretcherUse, BedReservation bedReservation, Entity movingCharacter, MovementType movementType)
		{
			bool onStretcher = m_state.m_stretcherState == StretcherComponentState.WaitingOnStretcher;
			if (!IsIdle() && !onStretcher)
			{
				return false;
			}
			WalkComponent walk = m_entity.GetComponent<WalkComponent>();
			Department department = m_entity.GetComponent<BehaviorPatient>().GetDepartment();
			TileObject stretcher = m_state.m_stretcherPatientSide.GetEntity();
			// A stretcher already held in the state, as when the patient lies on it, is reused.
			// Otherwise the closest staff-accessible "stretcher_patient" object in the patient's
			// department is searched for, starting from the patient's tile.
			if (stretcher == null)
			{
				stretcher = MapScriptInterface.Instance.FindClosestObjectWithTag(walk.GetCurrentTile(), walk.GetFloorIndex(), department, "stretcher_patient", AccessRights.STAFF);
				if (stretcher == null)
				{
					return false;
				}
			}
			// A patient already on the stretcher keeps the character who brought it, unless a new
			// one is given.
			if (movingCharacter == null && onStretcher)
			{
				movingCharacter = m_state.m_movingCharacter.GetEntity();
			}
			if (movingCharacter == null)
			{
				// The nurse is searched for near the stretcher, because the stretcher is where
				// they walk first.
				movingCharacter = MapScriptInterface.Instance.FindClosestFreeNurseWithQualification(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_QUALIF_PATIENT_CARE"), department,
					Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION"), stretcher.m_state.m_position, stretcher.GetFloorIndex(), null);
				if (movingCharacter == null)
				{
					return false;
				}
			}

			m_state.m_stretcherPatientSide = stretcher;
			// The moving character's side is the first part of the stretcher's composite object;
			// the patient side is the part found above.
			m_state.m_stretcherMovingCharacterSide = stretcher.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0];
			m_state.m_movingCharacter = movingCharacter;
			m_state.m_destination = destination;
			m_state.m_destinationFloor = floorIndex;
			m_state.m_destinationBed = bed;
			m_state.m_destinationlyingState = lyingState;
			m_state.m_stretcherUse = stretcherUse;
			m_state.m_bedReservation = bedReservation;
			m_state.m_movementType = movementType;

			// If the stretcher is already attached to this same character, no walk is needed and
			// the trip starts at once from where they stand.
			if (onStretcher && stretcher.IsAttachedToCharacter() && stretcher.User == movingCharacter)
			{
				StartTrip();
				return true;
			}
			// A free stretcher has its place recorded before it moves, so that the return uses can
			// bring it back there.
			if (!onStretcher)
			{
				RememberStretcherPlace();
				stretcher.User = movingCharacter;
			}
			TileObject movingCharacterSide = m_state.m_stretcherMovingCharacterSide.GetEntity();
			movingCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_GOING_TO_STRETCHER));
			movingCharacter.GetComponent<WalkComponent>().SetDestination(movingCharacterSide.GetDefaultAttachedCharacterPosition(), movingCharacterSide.GetFloorIndex(), movementType);
			// A patient already on the stretcher skips the fetch: the character walks to the
			// stretcher beside the patient and picks it up there.
			SwitchState(onStretcher ? StretcherComponentState.MovingCharacterWalkingToPatient : StretcherComponentState.MovingCharacterWalkingToStretcher);
			return true;
		}

		/// <summary>
		/// Lays the patient on the stretcher where it stands; the stretcher then waits with the
		/// patient for a destination.
		/// </summary>
		public void MoveToStretcher(TileObject stretcher)
		{
			m_state.m_stretcherPatientSide = stretcher;
			m_state.m_stretcherMovingCharacterSide = stretcher.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0];
			if (!stretcher.IsAttachedToCharacter())
			{
				RememberStretcherPlace();
			}
			WalkComponent walk = m_entity.GetComponent<WalkComponent>();
			walk.MoveTo(stretcher, false);
			walk.m_state.m_lying = true;
			m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_stretcher_idle", true);
			walk.FixPositionToMovingObject();
			SendMessageToProcedure(Messages.STRETCHER_MOVE_TO_STRETCHER);
			SwitchState(StretcherComponentState.WaitingOnStretcher);
		}

		/// <summary>
		/// Ends the wait at the destination: the patient is laid on the destination object and the
		/// moving character takes the stretcher back.
		/// </summary>
		public void ReleaseMovingCharacter()
		{
			Unload();
		}

		public override void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;
			if (IsIdle())
			{
				return;
			}

			WalkComponent walk = m_entity.GetComponent<WalkComponent>();
			// While the patient lies on the stretcher, their position is pinned to it each frame
			// so they move as it is pushed.
			if (walk.IsSittingOn(m_state.m_stretcherPatientSide.GetEntity()))
			{
				walk.FixPositionToMovingObject();
			}
			Entity movingCharacter = m_state.m_movingCharacter.GetEntity();
			// Arrival means the character exists and its walk is no longer busy. A missing
			// character never counts as arrived, so the walking states then do not advance.
			bool movingCharacterArrived = movingCharacter != null && !movingCharacter.GetComponent<WalkComponent>().IsBusy();
			Vector2i tile;

			switch (m_state.m_stretcherState)
			{
				case StretcherComponentState.MovingCharacterWalkingToStretcher:
					if (movingCharacterArrived)
					{
						// At the stretcher: pick it up and push it to the spot beside the patient,
						// on the patient's floor.
						PickUpStretcher();
						GetPickUpSpot(out tile);
						movingCharacter.GetComponent<WalkComponent>().SetDestination(new Vector2f(tile), walk.GetFloorIndex(), m_state.m_movementType);
						SwitchState(StretcherComponentState.MovingCharacterBringingStretcher);
					}
					break;
				case StretcherComponentState.MovingCharacterBringingStretcher:
					if (movingCharacterArrived)
					{
						// Face the way the pick-up spot prescribes, then wait TRANSFER_TIME before
						// moving the patient across.
						movingCharacter.GetComponent<AnimModelComponent>().SetDirection(GetPickUpSpot(out tile));
						SwitchState(StretcherComponentState.MovingToStretcher);
					}
					break;
				case StretcherComponentState.MovingToStretcher:
					if (m_state.m_timeInState > TRANSFER_TIME)
					{
						// The patient leaves the bed first, which may free it; then they lie on
						// the stretcher and the trip starts, covered or not.
						LeaveBed(walk);
						MoveToStretcher(m_state.m_stretcherPatientSide.GetEntity());
						StartTrip();
					}
					break;
				case StretcherComponentState.MovingCharacterWalkingToPatient:
					if (movingCharacterArrived)
					{
						PickUpStretcher();
						StartTrip();
					}
					break;
				case StretcherComponentState.WaitingOnStretcherToBeCovered:
					if (IsCoveringDone(movingCharacter))
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_stretcher_idle_head", true);
						WalkWithPatient();
					}
					break;
				case StretcherComponentState.MovingCharacterWalkingWithPatient:
					if (movingCharacterArrived)
					{
						if (m_state.m_destinationBed.GetEntity() != null)
						{
							movingCharacter.GetComponent<AnimModelComponent>().SetDirection(m_state.m_destinationBed.GetEntity().GetDefaultStretcherOrientation());
						}
						// The waiting use keeps the patient on the stretcher at the destination
						// until ReleaseMovingCharacter calls Unload; other uses unload at once.
						if (m_state.m_stretcherUse == StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER)
						{
							SwitchState(StretcherComponentState.WaitingOnStretcher);
						}
						else
						{
							Unload();
						}
					}
					break;
				case StretcherComponentState.WaitingOnStretcherToBeUncovered:
					if (IsCoveringDone(movingCharacter))
					{
						m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_stretcher_idle", true);
						SwitchState(StretcherComponentState.MovingToBed);
					}
					break;
				case StretcherComponentState.MovingToBed:
					if (m_state.m_timeInState > TRANSFER_TIME)
					{
						MoveToBed(walk);
					}
					break;
				case StretcherComponentState.CoveringPatient:
					if (IsCoveringDone(movingCharacter))
					{
						m_entity.GetComponent<HospitalizationComponent>().GetCovered(LyingState.COVERED);
						// The character is let go only once the patient on the bed is covered.
						SwitchState(StretcherComponentState.ReleasingMovingCharacter);
					}
					break;
				case StretcherComponentState.ReleasingMovingCharacter:
					// The release runs in the next Update after this state is entered, not in the
					// call that set it.
					ReleaseStretcher(walk, movingCharacter);
					break;
			}
		}

		/// <summary>
		/// Where the stretcher is brought: beside the object the patient lies on, or beside the
		/// patient lying on the floor. Returns the facing of the character holding it there.
		/// </summary>
		private Direction GetPickUpSpot(out Vector2i tile)
		{
			TileObject lyingOn = m_entity.GetComponent<WalkComponent>().m_state.m_objectSittingOn.GetEntity();
			if (lyingOn != null)
			{
				tile = lyingOn.GetDefaultStretcherTile();
				return lyingOn.GetDefaultStretcherOrientation();
			}
			tile = m_entity.GetComponent<BehaviorPatient>().GetStretcherPosition();
			return m_entity.GetComponent<BehaviorPatient>().GetStretcherOrientation();
		}

		private void RememberStretcherPlace()
		{
			TileObject movingCharacterSide = m_state.m_stretcherMovingCharacterSide.GetEntity();
			// Stores the attach position, orientation and floor of the character's side;
			// ReleaseStretcher hands these to the character's ReturnStretcher.
			m_state.m_originalStretcherPosition = movingCharacterSide.GetDefaultAttachedCharacterPosition();
			m_state.m_originalStretcherOrientation = movingCharacterSide.Orientation;
			m_state.m_originalStretcherFloor = movingCharacterSide.GetFloorIndex();
		}

		private void PickUpStretcher()
		{
			Entity movingCharacter = m_state.m_movingCharacter.GetEntity();
			movingCharacter.GetComponent<AnimModelComponent>().SetDirection(m_state.m_stretcherMovingCharacterSide.GetEntity().GetDefaultStretcherOrientation());
			// Both parts are attached. Parts already attached, as when the patient waits on a held
			// stretcher, are left alone so they are not picked up twice.
			foreach (TileObject side in new TileObject[] { m_state.m_stretcherMovingCharacterSide.GetEntity(), m_state.m_stretcherPatientSide.GetEntity() })
			{
				if (!side.IsAttachedToCharacter())
				{
					side.SetAttachedToCharacter(true);
					side.User = movingCharacter;
					MapScriptInterface.Instance.PickUpObject(side);
				}
			}
			movingCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_MOVING_STRETCHER));
		}

		/// <summary>
		/// FREE_BED gives up the bed the patient leaves; KEEP_BED_RESERVED keeps it owned.
		/// </summary>
		private void LeaveBed(WalkComponent walk)
		{
			TileObject bed = walk.m_state.m_objectSittingOn.GetEntity();
			walk.GetReadyToLeaveBed();
			// A bed is freed only if it is owned by this patient, belongs to a composite and is
			// not the destination itself; then every part of it loses its owner.
			if (bed != null && m_state.m_bedReservation == BedReservation.FREE_BED && bed.m_state.m_owner == m_entity &&
				bed.m_state.m_compositeParent != null && bed != m_state.m_destinationBed.GetEntity())
			{
				bed.m_state.m_compositeParent.GetEntity().SetOwnerToAllParts(null);
			}
		}

		private void StartTrip()
		{
			// Covered trips first play the character's covering animation and wait for it to end
			// before walking.
			if (m_state.m_destinationlyingState == LyingState.COVERED)
			{
				StartCovering(StretcherComponentState.WaitingOnStretcherToBeCovered);
			}
			else
			{
				WalkWithPatient();
			}
		}

		private void WalkWithPatient()
		{
			Entity movingCharacter = m_state.m_movingCharacter.GetEntity();
			movingCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.OVERRIDE_BY_MOVING_STRETCHER));
			movingCharacter.GetComponent<WalkComponent>().SetDestination(m_state.m_destination, m_state.m_destinationFloor, m_state.m_movementType);
			SwitchState(StretcherComponentState.MovingCharacterWalkingWithPatient);
		}

		private void Unload()
		{
			// No destination object, which means a ground-floor spot, gives no transfer: the
			// character is released with the patient still on the stretcher.
			if (m_state.m_destinationBed.GetEntity() == null)
			{
				SwitchState(StretcherComponentState.ReleasingMovingCharacter);
			}
			else if (m_state.m_destinationlyingState == LyingState.COVERED)
			{
				// A covered patient is uncovered on the stretcher before being moved to the bed.
				StartCovering(StretcherComponentState.WaitingOnStretcherToBeUncovered);
			}
			else
			{
				SwitchState(StretcherComponentState.MovingToBed);
			}
		}

		private void StartCovering(StretcherComponentState state)
		{
			m_state.m_movingCharacter.GetEntity().GetComponent<AnimModelComponent>().PlayAnimation("cover_patient", false);
			SwitchState(state);
		}

		private bool IsCoveringDone(Entity movingCharacter)
		{
			// Covering is done once the time in this state exceeds the length of the character's
			// current animation, which StartCovering started.
			return m_state.m_timeInState > movingCharacter.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration();
		}

		/// <summary>
		/// Lays the patient on the destination object the way WalkComponent does after GoSit.
		/// </summary>
		private void MoveToBed(WalkComponent walk)
		{
			TileObject bed = m_state.m_destinationBed.GetEntity();
			walk.MoveTo(bed, true);
			m_entity.GetComponent<AnimModelComponent>().SetDirection(bed.GetUseOrientation());
			Vector2f position = bed.GetDefaultUsePosition();
			// The patient is snapped to the object's use position and, with m_lying cleared, laid
			// down afresh by LieDown.
			walk.ForceWorldPosition(position.m_x, position.m_y);
			walk.m_state.m_lying = false;
			walk.LieDown();
			SendMessageToProcedure(Messages.STRETCHER_MOVE_TO_BED);
			if (m_state.m_destinationlyingState == LyingState.COVERED)
			{
				StartCovering(StretcherComponentState.CoveringPatient);
			}
			else
			{
				SwitchState(StretcherComponentState.ReleasingMovingCharacter);
			}
		}

		private void ReleaseStretcher(WalkComponent walk, Entity movingCharacter)
		{
			TileObject patientSide = m_state.m_stretcherPatientSide.GetEntity();
			TileObject movingCharacterSide = m_state.m_stretcherMovingCharacterSide.GetEntity();
			if (m_state.m_stretcherUse == StretcherUse.RETURN_STRETCHER || m_state.m_stretcherUse == StretcherUse.WAIT_WITH_PATIENT_RETURN_STRETCHER)
			{
				// A moving character without BehaviorNurse is handled as a paramedic.
				if (movingCharacter.GetComponent<BehaviorNurse>() != null)
				{
					movingCharacter.GetComponent<BehaviorNurse>().ReturnStretcher(m_state.m_originalStretcherPosition, m_state.m_originalStretcherOrientation, m_state.m_originalStretcherFloor, patientSide, movingCharacterSide);
				}
				else
				{
					movingCharacter.GetComponent<BehaviorParamedic>().ReturnStretcher(m_state.m_originalStretcherPosition, m_state.m_originalStretcherOrientation, m_state.m_originalStretcherFloor, patientSide, movingCharacterSide);
				}
			}
			else
			{
				if (m_state.m_stretcherUse == StretcherUse.DESTROY_STRETCHER)
				{
					if (walk.IsSittingOn(patientSide))
					{
						// The patient is detached from the stretcher before the stretcher is
						// removed from the map.
						walk.m_state.m_objectSittingOn = null;
					}
					MapScriptInterface.Instance.RemoveMovingCompositeObject(patientSide.m_state.m_compositeParent.GetEntity());
				}
				else
				{
					foreach (TileObject side in new TileObject[] { movingCharacterSide, patientSide })
					{
						side.SetAttachedToCharacter(false);
						side.User = null;
						// Other uses set the stretcher down where it stands, at the tile held in
						// each part's m_movePosition.
						MapScriptInterface.Instance.MoveObject(side, side.m_state.m_movePosition.ToVector2i());
					}
				}
				movingCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_MOVING_STRETCHER));
			}
			// Cleared so that the next SetDestination searches for a stretcher and a character
			// afresh.
			m_state.m_movingCharacter = null;
			m_state.m_stretcherPatientSide = null;
			m_state.m_stretcherMovingCharacterSide = null;
			m_state.m_destinationBed = null;
			SwitchState(StretcherComponentState.Idle);
		}

		private void SendMessageToProcedure(string messageID)
		{
			ProcedureScript script = m_entity.GetComponent<ProcedureComponent>().m_state.m_currentProcedureScript.GetEntity();
			// With no current procedure script, the message is dropped.
			if (script != null)
			{
				script.ReceiveMessage(new Message(messageID));
			}
		}
	}
}
