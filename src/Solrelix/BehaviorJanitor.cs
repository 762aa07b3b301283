/*
 * Drives a janitor employee as a per-frame state machine: Update dispatches on
 * m_state.m_janitorState, and each UpdateState method waits for its walk, procedure or timer to
 * finish before calling SwitchState. A shift starts at home, goes to the workplace and the cart,
 * then loops through SelectNextAction. That method cleans or repairs at the janitor's tile and
 * picks the next target: the current room, a need, another room or any indoor tile. When nothing
 * is left or the shift ends, the cart goes back to the home tile FindCart recorded and the janitor
 * walks to a spawn point. All progress lives in m_state, which GetPersistentData and the second
 * constructor save and restore.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
	public class BehaviorJanitor : Behavior
	{
		/// <summary>
		/// Everything the behavior tracks between frames; the constructors either build a fresh one
		/// or adopt a saved one.
		/// </summary>
		public BehaviorJanitorStateData m_state;

		/// <summary>
		/// A fresh janitor starts in Cleaning, so unless AddToHospital switches state,
		/// SelectNextAction runs once the Cleaning timer elapses.
		/// </summary>
		public BehaviorJanitor(Entity entity)
			: base(entity)
		{
			m_state = new BehaviorJanitorStateData();
			m_state.m_janitorState = BehaviorJanitorState.Cleaning;
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
		}

		/// <summary>
		/// Restores a saved janitor; the passed state object is kept as is, so its state, timers,
		/// cart and reservations carry over.
		/// </summary>
		public BehaviorJanitor(Entity entity, BehaviorJanitorStateData state) : base(entity)
		{
			m_state = state;
		}

		/// <summary>
		/// Sets up a newly placed janitor: department and start day come first, the chief doctor
		/// becomes supervisor when there is one, then a home room or workspace is chosen, and the
		/// walk component's floor is set last to the current floor.
		/// </summary>
		public override void AddToHospital()
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

			employeeComponent.m_state.m_department = MapScriptInterface.Instance.GetActiveDepartment();
			employeeComponent.m_state.m_startDay = DayTime.Instance.GetDay();

			if (employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != null)
			{
				employeeComponent.m_state.m_supervisor = employeeComponent.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
				employeeComponent.CheckBossModifiers();
			}

			// The room at the walk destination becomes the home room only if its type carries the
			// janitor workspace tag; otherwise the closest free workspace for this shift is
			// searched.
			Room location = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.m_currentFloorIndex);

			if (location != null && location.m_roomPersistentData.m_roomType.Entry.HasTag(GetWorkspaceRoomTag()))
			{
				employeeComponent.m_state.m_homeRoom = location;
				SwitchState(BehaviorJanitorState.GoingToWorkplace);
			}
			else
			{
				TileObject workplace = MapScriptInterface.Instance.FindClosestWorkspace(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex,
					Hospital.Instance.m_activeDepartment.GetEntity(), GetWorkspaceRoomTag(), employeeComponent.m_state.m_shift, employeeComponent);

				if (workplace != null)
				{
					employeeComponent.SetWorkplace(workplace.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, employeeComponent.m_state.m_shift, null);
					SwitchState(BehaviorJanitorState.GoingToWorkplace);
				}
				else
				{
					// Without any workspace the janitor is sent to the common room and keeps its
					// current state.
					employeeComponent.GoToCommonRoom();
				}
			}

			GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
		}

		/// <summary>
		/// Claims the closest free object tagged cleaning in the home room as the cart and marks
		/// the janitor as its user. It records the cart's tile, floor and orientation so
		/// UpdateStateReturningCart can put it back. The home room must be non-null, since
		/// GetEntity is called on it.
		/// </summary>
		void FindCart()
		{
			TileObject cart = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, m_entity, m_entity.GetComponent<WalkComponent>().GetCurrentTile(),
			                  m_entity.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity(), "cleaning", AccessRights.STAFF, false, null, false);
			m_state.m_cart = cart;

			if (m_state.m_cart != null)
			{
				m_state.m_cartHomeTile = cart.m_state.m_position;
				m_state.m_cartHomeFloorIndex = cart.m_state.m_floorIndex;
				m_state.m_cartHomeOrientation = cart.Orientation;
				m_state.m_cart.GetEntity().User = m_entity;
			}
			else
			{
				// ZERO_VECTOR serves as the no-tile marker throughout this class, so FreeTile,
				// GoReturnCart and the tile searches treat it as nothing.
				m_state.m_cartHomeTile = Vector2i.ZERO_VECTOR;
				m_state.m_cartHomeFloorIndex = 0;
			}
		}

		/// <summary>
		/// Every transition goes through here so m_timeInState restarts at zero; the per-state
		/// timers (30 s at home, 1 + m_cleaningTime while cleaning) count from the switch.
		/// </summary>
		public void SwitchState(BehaviorJanitorState state)
		{
			m_state.m_janitorState = state;
			m_state.m_timeInState = 0.0f;

			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_janitorState);
			}
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Called every frame: the state timer grows by deltaTime before the current state's method
		/// runs, so timed checks include this frame.
		/// </summary>
		public override void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;

			// Only AtHome clears this; every other state, including any without a case below,
			// flags the hospital as having an active character this frame.
			bool usesCPU = true;

			switch (m_state.m_janitorState)
			{
				case BehaviorJanitorState.AtHome:
					UpdateStateAtHome();
					usesCPU = false;
					break;

				case BehaviorJanitorState.GoingHome:
					UpdateStateGoingHome();
					break;

				case BehaviorJanitorState.GoingToWorkplace:
					UpdateStateGoingToWorkplace();
					break;

				case BehaviorJanitorState.Walking:
					UpdateStateWalking();
					break;

				case BehaviorJanitorState.FulfillingNeeds:
					UpdateStateFulfillingNeeds();
					break;

				case BehaviorJanitorState.Cleaning:
					UpdateStateCleaning();
					break;

				case BehaviorJanitorState.WalkingToCart:
					UpdateStateWalkingToCart();
					break;

				case BehaviorJanitorState.WalkingToCartToNextRoom:
					UpdateStateWalkingToCartToNextRoom();
					break;

				case BehaviorJanitorState.WalkingToNextRoom:
					UpdateStateWalkingToNextRoom();
					break;

				case BehaviorJanitorState.GoingToReturnCart:
					UpdateStateGoingToReturnCart();
					break;

				case BehaviorJanitorState.ReturningCart:
					UpdateStateReturningCart();
					break;
			}

			if (usesCPU)
			{
				Hospital.Instance.hadAnyActiveCharactersThisFrame = true;
			}
		}

		void UpdateStateAtHome()
		{
			if (DayTime.Instance.GetShift() == GetComponent<EmployeeComponent>().m_state.m_shift && !GetDepartment().IsClosed())
			{
				// m_finished is set by GoHome and cleared by OnHospitalOpenForPatients, so a
				// janitor who has not worked since opening starts at once; Walking is entered
				// without a new destination and hands over to Cleaning on arrival.
				if (!m_state.m_finished)
				{
					GetComponent<MoodComponent>().Reset(-1.0f);
					SwitchState(BehaviorJanitorState.Walking);
					return;
				}

				// After a finished shift the janitor returns only for dirt: once 30 s have passed
				// at home the department is searched, and a result other than (0,0) on x and y
				// restarts the loop.
				if (m_state.m_timeInState > 30.0f)
				{
					Vector3i dirtyTile = MapScriptInterface.Instance.FindDirtiestTileInAnyUnreservedRoomAnyFloor(GetDepartment(), 50);

					if (dirtyTile.m_x != 0 || dirtyTile.m_y != 0)
					{
						GetComponent<MoodComponent>().Reset(-1.0f);
						SwitchState(BehaviorJanitorState.Walking);
						return;
					}
				}
			}

			// After 30 s at home the mood is reset and the timer restarted, so this repeats about
			// every 30 s while the janitor stays home.
			if (m_state.m_timeInState > 30.0f)
			{
				GetComponent<MoodComponent>().Reset(10.0f);
				m_state.m_timeInState = 0.0f;
			}
		}

		/// <summary>
		/// Arrival at the spawn point; fired janitors end in FiredAtHome, which has no update case,
		/// the rest in AtHome.
		/// </summary>
		void UpdateStateGoingHome()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (GetComponent<EmployeeComponent>().IsFired())
				{
					SwitchState(BehaviorJanitorState.FiredAtHome);
				}
				else
				{
					SwitchState(BehaviorJanitorState.AtHome);
				}
			}
		}

		/// <summary>
		/// Once at the workplace the cart is looked up and, if found, walked to.
		/// </summary>
		void UpdateStateGoingToWorkplace()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				FindCart();

				if (m_state.m_cart != null)
				{
					GetComponent<WalkComponent>().SetDestination(m_state.m_cart.GetEntity().GetDefaultUsePosition(), m_state.m_cart.GetEntity().GetFloorIndex(), MovementType.WALKING);
				}

				// The state changes even when no cart was found; WalkingToCart forwards to
				// WalkingToCartToNextRoom on the next update, which waits for the walk and then
				// picks a room.
				SwitchState(BehaviorJanitorState.WalkingToCart);
			}
		}

		/// <summary>
		/// Arrival at the tile or object chosen by a TryToSelect method; a fired janitor or a
		/// closed department goes home instead. Sound and animation differ between a repair target
		/// (m_object set) and a floor tile.
		/// </summary>
		void UpdateStateWalking()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (GetComponent<EmployeeComponent>().IsFired() || GetDepartment().IsClosed())
				{
					GoHome();
					return;
				}

				if (m_state.m_object != null)
				{
					GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_GENERIC_REPAIR", GLib.SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
					GetComponent<AnimModelComponent>().PlayAnimation("stand_glassware_use_idle", true);
				}
				else
				{
					GetComponent<AnimModelComponent>().PlayAnimation("stand_mop", true);
				}

				SwitchState(BehaviorJanitorState.Cleaning);
			}
		}

		/// <summary>
		/// Waits for the need procedure started by CheckNeeds; afterwards Cleaning restarts its
		/// timer, so SelectNextAction runs again after 1 + m_cleaningTime seconds.
		/// </summary>
		void UpdateStateFulfillingNeeds()
		{
			if (!GetComponent<ProcedureComponent>().IsBusy())
			{
				if (GetComponent<EmployeeComponent>().IsFired() || GetDepartment().IsClosed())
				{
					GoHome();
					return;
				}

				SwitchState(BehaviorJanitorState.Cleaning);
			}
		}

		/// <summary>
		/// m_timeInState starts at zero on entry, so with m_cleaningTime 5 SelectNextAction runs
		/// after 6 s; UpdateStateWalkingToNextRoom skips the wait by setting a huge time.
		/// </summary>
		void UpdateStateCleaning()
		{
			if (m_state.m_timeInState > 1.0f + m_state.m_cleaningTime)
			{
				SelectNextAction();
			}
		}

		/// <summary>
		/// Finishes the current job at the janitor's position and picks the next one. The on-shift
		/// targets are tried in priority order: the current room, a pending need, any unreserved
		/// dirty room, then any dirty indoor tile. Only when all of them fail does the janitor
		/// return the cart.
		/// </summary>
		void SelectNextAction()
		{
			if (m_state.m_object != null)
			{
				m_state.m_object.GetEntity().Repair();
				FreeObject();

				GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_JANITOR_QUALIF_DEXTERITY", 10);
			}
			else
			{
				PlayerStatistics.Instance.IncrementStatistic("STAT_TILES_CLEAN", 1);
				MapScriptInterface.Instance.CleanTile(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
			}

			// Shift end wins over remaining dirt: a janitor off its shift releases object, room
			// and tile after this last cleaning step and heads for the cart.
			if (DayTime.Instance.GetShift() != GetComponent<EmployeeComponent>().m_state.m_shift)
			{
				FreeObject();
				FreeRoom();
				FreeTile();
				GoReturnCart();
			}
			else
			{
				// The reserved indoor tile is released on every pass before TryToSelectIndoorTile
				// may reserve a new one.
				FreeTile();

				// A cart lost earlier (destroyed when blocked, or never found) is searched again
				// here, which needs a non-null home room.
				if (m_state.m_cart == null)
				{
					FindCart();
				}

				if (!TryToSelectTileInCurrentRoom())
				{
					if (CheckNeeds())
					{
						SwitchState(BehaviorJanitorState.FulfillingNeeds);
					}
					else if (!TryToSelectTileInARoom())
					{
						if (!TryToSelectIndoorTile())
						{
							FreeObject();
							FreeRoom();
							FreeTile();
							GoReturnCart();
						}
					}
				}
			}
		}

		/// <summary>
		/// Pass-through state lasting one update.
		/// </summary>
		void UpdateStateWalkingToCart()
		{
			SwitchState(BehaviorJanitorState.WalkingToCartToNextRoom);
		}

		/// <summary>
		/// Reached after walking to the cart, or without any walk when none exists; in the home
		/// room, room satisfaction and mood modifiers are rechecked first.
		/// </summary>
		void UpdateStateWalkingToCartToNextRoom()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

				if (MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex()) == GetComponent<EmployeeComponent>().m_state.m_homeRoom)
				{
					GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
					GetComponent<EmployeeComponent>().CheckMoodModifiers(IsBookmarked());
				}

				if (m_state.m_room == null)
				{
					// No room to clean, just try to ask what to do next
					SelectNextAction();
					return;
				}

				// Select the tile to clean
				Vector2i targetCell = MapScriptInterface.Instance.FindClosest2x2Area(GetComponent<WalkComponent>().GetCurrentTile(), m_state.m_room.GetEntity());

				// A zero result means no 2x2 space for the cart; without space or without a cart
				// the janitor walks alone to the dirtiest tile and m_cartAvailable is cleared,
				// otherwise the cart is lifted off the map and attached so it travels along.
				if (targetCell == Vector2i.ZERO_VECTOR || m_state.m_cart == null)
				{
					targetCell = MapScriptInterface.Instance.FindDirtiestTileInARoom(m_state.m_room.GetEntity(), false);
					GetComponent<WalkComponent>().SetDestination(targetCell, m_state.m_room.GetEntity().GetFloorIndex(), MovementType.WALKING);
					m_state.m_cartAvailable = false;
				}
				else
				{
					MapScriptInterface.Instance.PickUpObject(m_state.m_cart.GetEntity());
					m_state.m_cart.GetEntity().SetAttachedToCharacter(true);
					GetComponent<WalkComponent>().SetDestination(targetCell, m_state.m_room.GetEntity().GetFloorIndex(), MovementType.WALKING);
					m_state.m_cartAvailable = true;
				}

				SwitchState(BehaviorJanitorState.WalkingToNextRoom);
			}
		}

		/// <summary>
		/// Arrival in the target room; an attached cart is set down before cleaning starts.
		/// </summary>
		void UpdateStateWalkingToNextRoom()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (m_state.m_cart != null && m_state.m_cart.GetEntity().m_state.m_attachedToCharacter)
				{
					// Cart is sometimes attached while moving. Having it moving for a long time is wasting perf,
					// so stop all sounds.
					m_state.m_cart.GetEntity().StopSounds();

					// MoveObject places the cart on the janitor's tile; when it cannot, the cart
					// is taken off the floor's moving objects and its department and destroyed,
					// and m_cart is cleared so FindCart looks for a new one.
					if (MapScriptInterface.Instance.MoveObject(m_state.m_cart.GetEntity(), GetComponent<WalkComponent>().GetCurrentTile()))
					{
						m_state.m_cart.GetEntity().SetAttachedToCharacter(false);
					}
					else
					{
						// Cart is in the way, destroy it
						Hospital.Instance.m_floors[m_state.m_cart.GetEntity().GetFloorIndex()].m_movingObjects.Remove(m_state.m_cart.GetEntity());
						m_state.m_cart.GetEntity().m_state.m_department.GetEntity().RemoveObject(m_state.m_cart.GetEntity());
						m_state.m_cart.GetEntity().Destroy();
						m_state.m_cart = null;
					}
				}

				GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

				SwitchState(BehaviorJanitorState.Cleaning);
				// Set after SwitchState, which zeroes it, so the next UpdateStateCleaning passes
				// its check at once: SelectNextAction cleans the arrival tile and selects the next
				// tile in the room without waiting.
				m_state.m_timeInState = 100000.0f;
			}
		}

		/// <summary>
		/// GoReturnCart enters this state only with a cart, so m_cart is non-null here; the cart is
		/// picked up again and pushed to the tile and floor FindCart recorded.
		/// </summary>
		void UpdateStateGoingToReturnCart()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				MapScriptInterface.Instance.PickUpObject(m_state.m_cart.GetEntity());
				m_state.m_cart.GetEntity().SetAttachedToCharacter(true);
				GetComponent<WalkComponent>().SetDestination(m_state.m_cartHomeTile, m_state.m_cartHomeFloorIndex, MovementType.WALKING);
				SwitchState(BehaviorJanitorState.ReturningCart);
			}
		}

		/// <summary>
		/// Arrival at the cart's home tile: the cart is released and detached, then put back with
		/// its recorded orientation. If the tile is blocked, the cart is removed from the floor's
		/// moving objects and its department and destroyed.
		/// </summary>
		void UpdateStateReturningCart()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				m_state.m_cart.GetEntity().User = null;
				m_state.m_cart.GetEntity().SetAttachedToCharacter(false);
				m_state.m_cart.GetEntity().StopSounds();
				bool cartDeleteFlag = false;

				if (MapScriptInterface.Instance.MoveObject(m_state.m_cart.GetEntity(), m_state.m_cartHomeTile))
				{
					m_state.m_cart.GetEntity().Orientation = m_state.m_cartHomeOrientation;
				}
				else
				{
					// Cart is in the way, destroy it
					cartDeleteFlag = true;
				}

				m_state.m_cart.GetEntity().StopSounds();

				if (cartDeleteFlag)
				{
					Hospital.Instance.m_floors[m_state.m_cart.GetEntity().GetFloorIndex()].m_movingObjects.Remove(m_state.m_cart.GetEntity());
					m_state.m_cart.GetEntity().m_state.m_department.GetEntity().RemoveObject(m_state.m_cart.GetEntity());
					m_state.m_cart.GetEntity().Destroy();
				}

				GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
				GetComponent<EmployeeComponent>().CheckMoodModifiers(IsBookmarked());

				// m_cart is cleared in both outcomes; the next shift finds a cart again through
				// FindCart in UpdateStateGoingToWorkplace.
				m_state.m_cart = null;
				GoHome();
			}
		}

		/// <summary>
		/// Ends the shift: the workspace is released only when the department is closed, the
		/// janitor walks to a random spawn position on floor 0, and m_finished makes
		/// UpdateStateAtHome wait for dirt before returning.
		/// </summary>
		void GoHome()
		{
			if (GetDepartment().IsClosed())
			{
				GetComponent<EmployeeComponent>().ResetWorkspace(false);
			}

			GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0, MovementType.WALKING);
			m_state.m_finished = true;
			SwitchState(BehaviorJanitorState.GoingHome);
		}

		/// <summary>
		/// Walks to the cart's current position only when a cart exists on a tile other than zero;
		/// otherwise GoHome runs and the cart stays where it is.
		/// </summary>
		void GoReturnCart()
		{
			if (m_state.m_cart != null && m_state.m_cart.GetEntity().m_state.m_position != Vector2i.ZERO_VECTOR)
			{
				GetComponent<WalkComponent>().SetDestination(m_state.m_cart.GetEntity().m_state.m_position, m_state.m_cart.GetEntity().GetFloorIndex(), MovementType.WALKING);
				SwitchState(BehaviorJanitorState.GoingToReturnCart);
			}
			else
			{
				GoHome();
			}
		}

		/// <summary>
		/// Each of these release methods is guarded, so a second call does nothing;
		/// SelectNextAction relies on that when it calls them in sequence.
		/// </summary>
		void FreeObject()
		{
			if (m_state.m_object != null)
			{
				m_state.m_object.GetEntity().User = null;
				m_state.m_object = null;
			}
		}

		void FreeRoom()
		{
			if (m_state.m_room != null && m_state.m_room.GetEntity() != null)
			{
				m_state.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = null;
				m_state.m_room = null;
			}
		}

		/// <summary>
		/// Releases the tile TryToSelectIndoorTile reserved, using the janitor's current floor
		/// index.
		/// </summary>
		void FreeTile()
		{
			if (m_state.m_reservedTile != Vector2i.ZERO_VECTOR)
			{
				MapScriptInterface.Instance.FreeTile(m_state.m_reservedTile, GetComponent<WalkComponent>().GetFloorIndex());
				m_state.m_reservedTile = Vector2i.ZERO_VECTOR;
			}
		}

		/// <summary>
		/// Claims the closest object due for maintenance by making the janitor its user, walks to
		/// its use position and sets the repair time; SelectNextAction later repairs it and
		/// FreeObject releases it.
		/// </summary>
		bool TryToSelectObjectDueForMaintenance()
		{
			TileObject obj = MapScriptInterface.Instance.FindClosestFreeObjectForMaintenance(GetComponent<WalkComponent>().GetCurrentTile());

			if (obj != null)
			{
				m_state.m_object = obj;
				m_state.m_object.GetEntity().User = m_entity;

				GetComponent<WalkComponent>().SetDestination(obj.GetDefaultUsePosition(), obj.GetFloorIndex(), MovementType.WALKING);
				SwitchState(BehaviorJanitorState.Walking);

				UpdateRepairTime();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Searches unreserved rooms on any floor of the department for the dirtiest tile; (0,0) on
		/// x and y means none. On success the room is reserved for this janitor, who continues
		/// through WalkingToCartToNextRoom.
		/// </summary>
		bool TryToSelectTileInARoom()
		{
			// A home room is required, because FindCart and the cart logic depend on it.
			if (GetComponent<EmployeeComponent>().m_state.m_homeRoom == null)
			{
				return false;
			}

			Vector3i dirtyTile = MapScriptInterface.Instance.FindDirtiestTileInAnyUnreservedRoomAnyFloor(GetDepartment(), 15);

			if (dirtyTile.m_x != 0 || dirtyTile.m_y != 0)
			{
				Vector2i dirtyTile2 = new Vector2i(dirtyTile.m_x, dirtyTile.m_y);

				// Blood counts 10, other dirt 1, doubled without a cart: blood without a cart
				// gives 20, plain dirt with a cart 1.
				m_state.m_cleaningTime = ((MapScriptInterface.Instance.GetDirtType(dirtyTile2, dirtyTile.m_z) == DirtType.BLOOD) ? 10.0f : 1.0f) * ((m_state.m_cartAvailable) ? 1.0f : 2.0f);

				EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();

				if (employeeComponent.m_state.m_workDesk == null)
				{
					employeeComponent.FindWorkplace();
				}

				// A cart pointer whose entity no longer checks out is dropped before it is
				// dereferenced below.
				if (m_state.m_cart != null && !m_state.m_cart.CheckEntity())
				{
					m_state.m_cart = null;
					m_entity.LogWarning("Cleared broken cart.");
				}

				m_state.m_room = MapScriptInterface.Instance.GetRoomAt(dirtyTile2, dirtyTile.m_z);
				m_state.m_room.GetEntity().m_roomPersistentData.m_reservedByCharacter = m_entity;

				// LengthSquared above 1 means the cart is neither on the janitor's tile nor
				// orthogonally adjacent, e.g. offset (1,1) gives 2; both branches enter
				// WalkingToCartToNextRoom, only the first sets a walk to the cart.
				if (m_state.m_cart != null && (m_state.m_cart.GetEntity().m_state.m_position - GetComponent<WalkComponent>().GetCurrentTile()).LengthSquared() > 1)
				{
					GetComponent<WalkComponent>().SetDestination(m_state.m_cart.GetEntity().GetDefaultUsePosition(), m_state.m_cart.GetEntity().GetFloorIndex(), MovementType.WALKING);
					SwitchState(BehaviorJanitorState.WalkingToCartToNextRoom);
				}
				else
				{
					SwitchState(BehaviorJanitorState.WalkingToCartToNextRoom);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Picks the next tile in the reserved room: efficiency level 2 or below takes the dirtiest
		/// tile, higher levels sweep with the zigzag search. A zero tile means the room is clean,
		/// which earns efficiency points and releases the room.
		/// </summary>
		bool TryToSelectTileInCurrentRoom()
		{
			if (m_state.m_room == null)
			{
				return false;
			}

			if (m_state.m_room.GetEntity() == null)
			{
				return false;
			}

			float skill = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_JANITOR_QUALIF_EFFICIENCY");

			Vector2i targetCell = skill <= 2.0f
			                      ? MapScriptInterface.Instance.FindDirtiestTileInARoom(m_state.m_room.GetEntity(), false)
			                      : MapScriptInterface.Instance.FindFirstDirtyTileZigZag(m_state.m_room.GetEntity());

			m_state.m_cleaningTime = MapScriptInterface.Instance.GetDirtType(targetCell, m_state.m_room.GetEntity().GetFloorIndex()) == DirtType.BLOOD ? 10.0f : 1.0f;

			if (targetCell == Vector2i.ZERO_VECTOR)
			{
				GetComponent<EmployeeComponent>().AddSkillPoints("SKILL_JANITOR_QUALIF_EFFICIENCY", 10);

				FreeRoom();
				return false;
			}

			GetComponent<WalkComponent>().SetDestination(targetCell, m_state.m_room.GetEntity().GetFloorIndex(), MovementType.WALKING);

			SwitchState(BehaviorJanitorState.Walking);

			UpdateCleaningTime();

			return true;
		}

		/// <summary>
		/// Fallback when no room has dirt: the closest dirty indoor tile on the current floor is
		/// reserved for this janitor and kept in m_reservedTile for FreeTile.
		/// </summary>
		bool TryToSelectIndoorTile()
		{
			Vector2i targetCell = MapScriptInterface.Instance.FindClosestDirtyIndoorsTile(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());

			if (targetCell == Vector2i.ZERO_VECTOR)
			{
				return false;
			}

			MapScriptInterface.Instance.ReserveTile(targetCell, m_entity, GetComponent<WalkComponent>().GetFloorIndex());
			m_state.m_reservedTile = targetCell;

			m_state.m_cleaningTime = MapScriptInterface.Instance.GetDirtType(targetCell, GetComponent<WalkComponent>().GetFloorIndex()) == DirtType.BLOOD ? 10.0f : 1.0f;

			GetComponent<WalkComponent>().SetDestination(targetCell, GetComponent<WalkComponent>().GetFloorIndex(), MovementType.WALKING);

			SwitchState(BehaviorJanitorState.Walking);

			UpdateCleaningTime();
			return true;
		}

		/// <summary>
		/// Needs are checked from most critical; the first above 50 whose procedure is available on
		/// the same floor with free equipment is started, and true makes SelectNextAction switch to
		/// FulfillingNeeds.
		/// </summary>
		bool CheckNeeds()
		{
			List<Need> sortedNeeds = GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();

			foreach (Need need in sortedNeeds)
			{
				if (need.m_currentValue > 50.0f &&
				    GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, m_entity, GetComponent<EmployeeComponent>().m_state.m_department.GetEntity(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR) == ProcedureSceneAvailability.AVAILABLE)
				{
					GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, m_entity, GetComponent<EmployeeComponent>().m_state.m_department.GetEntity(),
					    AccessRights.STAFF, EquipmentListRules.ONLY_FREE_SAME_FLOOR);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Repair time falls by 4 s per dexterity level from 30: level 2 gives 22 s, so
		/// SelectNextAction runs after 23 s.
		/// </summary>
		void UpdateRepairTime()
		{
			float skill = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_JANITOR_QUALIF_DEXTERITY");
			m_state.m_cleaningTime = 30.0f - skill * 4.0f;
		}

		/// <summary>
		/// Floor cleaning time is 8 minus the efficiency level, divided by 1.5 with the chemist
		/// perk: level 3 gives 5 s, or about 3.33 s with the perk. A hidden chemist perk is
		/// revealed here.
		/// </summary>
		void UpdateCleaningTime()
		{
			float skill = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_JANITOR_QUALIF_EFFICIENCY");

			if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_CHEMIST"))
			{
				if (GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_CHEMIST"))
				{
					GetComponent<PerkComponent>().RevealPerk("PERK_CHEMIST", m_state.m_bookmarked);
				}

				m_state.m_cleaningTime = (8.0f - skill) / 1.5f;
			}
			else
			{
				m_state.m_cleaningTime = 8.0f - skill;
			}
		}

		/// <summary>
		/// Bladder and hunger messages lower the matching need by the message's main parameter
		/// through ReduceRandomized; other messages are only logged when debug printing is on.
		/// </summary>
		public override void ReceiveMessage(Message message)
		{
			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Received message " + message.m_messageID);
			}

			if (message.m_messageID == Messages.BLADDER_REDUCED)
			{
				Need need = GetComponent<MoodComponent>().GetNeed("NEED_BLADDER");
				need.ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
			}
			else if (message.m_messageID == Messages.HUNGER_REDUCED)
			{
				Need need = GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF");
				need.ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
			}
		}

		/// <summary>
		/// Any janitor not fired counts as free, whatever its state.
		/// </summary>
		public override bool IsFree()
		{
			return !GetComponent<EmployeeComponent>().IsFired();
		}

		public override bool IsHidden()
		{
			return m_state.m_janitorState == BehaviorJanitorState.AtHome || m_state.m_janitorState == BehaviorJanitorState.FiredAtHome;
		}

		/// <summary>
		/// Pushing an attached cart widens door opening, like the look-ahead below, from one tile
		/// to two.
		/// </summary>
		public override int GetDoorOpeningDistance()
		{
			if (m_state.m_cart != null && m_state.m_cart.GetEntity() != null && m_state.m_cart.GetEntity().m_state.m_attachedToCharacter)
			{
				return 2;
			}
			else
			{
				return 1;
			}
		}

		public override int GetLookAheadDistance()
		{
			return (m_state.m_cart != null && m_state.m_cart.GetEntity() != null && m_state.m_cart.GetEntity().m_state.m_attachedToCharacter) ? 2 : 1;
		}

		public override bool IsBookmarked()
		{
			return m_state.m_bookmarked;
		}

		/// <summary>
		/// The flag is set only when the manager accepts the character, so a refused add leaves it
		/// unbookmarked.
		/// </summary>
		public override void SwitchBookmarked()
		{
			if (m_state.m_bookmarked)
			{
				BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
				m_state.m_bookmarked = false;
			}
			else
			{
				if (BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity))
				{
					m_state.m_bookmarked = true;
				}
			}
		}

		public override float GetSpeedModifier()
		{
			return 1.0f;
		}

		static readonly string[] overridenAnimations =
		{
			"walk"
		};

		/// <summary>
		/// Any animation ID gets the _push_cart suffix while the cart is attached: walk becomes
		/// walk_push_cart.
		/// </summary>
		public override string GetSpecificAnimation(string animationID)
		{
			if (m_state.m_cart != null && m_state.m_cart.GetEntity().m_state.m_attachedToCharacter)
			{
				return animationID + "_push_cart";
			}
			else
			{
				return animationID;
			}
		}

		public override void OnDayStart()
		{
			// Nothing
		}

		/// <summary>
		/// Clearing m_finished lets UpdateStateAtHome start the next shift at once instead of
		/// waiting for dirt.
		/// </summary>
		public override void OnHospitalOpenForPatients()
		{
			m_state.m_finished = false;
		}

		public override void OnHospitalCloseForPatients()
		{
			// Nothing
		}

		/// <summary>
		/// AddToHospital uses this tag both to accept the destination room and to search for a
		/// workspace.
		/// </summary>
		public override string GetWorkspaceRoomTag()
		{
			return "janitor_workspace";
		}
	}
}
