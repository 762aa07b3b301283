/*
 * Moves a character around the hospital floors. SetDestination or GoSit records a target, and
 * CheckElevator adds one or two elevator midpoints when the target is on another floor or in a
 * disconnected area. A PathfinderJob then finds a route, and a walk state machine follows it node
 * by node, sits down, lies down, stands up or waits out a floor change. Update runs the handler
 * for the current state. MultiUpdate also steps movement once per tick, opens doors ahead, and
 * every few ticks slows the character behind others walking the same way. Walking over a tile
 * dirties it or bleeds on it. m_state is what gets saved, while the route, the job and the floor
 * reference are rebuilt at runtime.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix {

	public class WalkComponent : GLib.Component {
		/// <summary>
		/// The Z value given to every m_worldPosition this component writes.
		/// </summary>
		private const float ZOFFSET = -0.15f;

		/// <summary>
		/// Distance ModifyTargetPosition shifts each walking waypoint off the tile center, along
		/// the axis of travel.
		/// </summary>
		private static readonly float MOVEMENT_TILE_CENTER_OFFSET = 0.075f;
		/// <summary>
		/// Radius within which UpdatePushback makes a character slow down behind another.
		/// </summary>
		private static readonly float PUSHBACK_DISTANCE = 3f;
		private static readonly float FADE_TIME = 0.5f;
		/// <summary>
		/// Speeds in tiles per second. Walking is scaled by m_speedMultiplier, running is not.
		/// </summary>
		private static readonly float WALK_SPEED = 1.75f;
		private static readonly float RUN_SPEED = 2.85f;
		/// <summary>
		/// Multiplies walking velocity while m_slowTime is positive, and is returned by
		/// GetAnimationSpeed in that case.
		/// </summary>
		private static readonly float SLOW_SPEED = 0.6f;
		/// <summary>
		/// Distance below which a waypoint counts as reached, and below which a loaded position is
		/// snapped onto its destination.
		/// </summary>
		private static readonly float DESTINATION_THRESHOLD = 0.1f;
		/// <summary>
		/// Evaluates to 9216 and is passed as the limit to every PathfinderJob created in SetupJob.
		/// </summary>
		private const int m_pathfindingLimit = 32 * 32 * 9;

		public WalkComponentPersistentData m_state;
		/// <summary>
		/// The route being walked. It is not saved, and it is null when no route is in progress or
		/// once the last node has been reached.
		/// </summary>
		public PathfinderRoute m_route = null;
		/// <summary>
		/// Counts how many times the current route was dropped because a node became blocked. It is
		/// reset by each new destination, and re-planning only happens while it is below 2.
		/// </summary>
		public int m_blockedCount;
		private Floor m_floor;
		/// <summary>
		/// Kept after a one-node route that leads into ChangingFloor, so the job is not aborted in
		/// that case.
		/// </summary>
		private PathfinderJob m_pathfinderJob;
		/// <summary>
		/// Walking ticks left before the next pushback check.
		/// </summary>
		private int m_pushbackCounter = 0;
		/// <summary>
		/// New characters start idle on the given tile with the destination equal to the position.
		/// AddToHospital sets m_floor directly, without the Floor setter's grid update.
		/// </summary>
		public WalkComponent(Entity parent, Floor floor, Vector2i position) : base(parent) {
			m_state = new WalkComponentPersistentData();
			AddToHospital(position, floor);
			SwitchState(WalkState.Idle);
		}

		/// <summary>
		/// Restores a saved walker. An older single m_walkMidpoint is copied into m_walkMidpoint1
		/// using the saved destination floor. The midpoint is then checked against the current
		/// floor, and finally the character is snapped, held or sent back to pathfinding, because
		/// m_route is not saved.
		/// </summary>
		public WalkComponent(Entity parent, Floor floor, WalkComponentPersistentData state) : base(parent) {
			m_floor = floor;
			m_state = state;
			if (m_state.m_walkMidpoint != null) {
				m_state.m_walkMidpoint1 = new WalkMidpoint() {
					m_destination = m_state.m_walkMidpoint.m_destination,
					m_destinationFloor = m_state.m_destinationFloor
				};
			}

			// A midpoint that leads to the floor the character is already on would never trigger a
			// floor change, so it is dropped.
			if (m_state.m_walkMidpoint1 != null && m_floor.m_floorIndex == m_state.m_walkMidpoint1.m_destinationFloor) {
				// Something's reset our floor index, so we need to handle this
				m_state.m_walkMidpoint1 = null;
				parent.LogWarning("Wrong floor?");
			}
			if (!m_state.m_lying && m_state.m_walkMidpoint1 == null && m_floor.m_floorIndex != m_state.m_destinationFloor) {
				parent.LogWarning("No walk midpoint? " + m_state.m_currentPosition);
			}

			// Outside ChangingFloor there are three cases. A lying character keeps its spot as its
			// destination. One within 0.1 of its destination is snapped onto it. Anyone else
			// re-paths from DestinationSet.
			float distToDestination = m_state.m_currentPosition.subtract(m_state.m_destination).length();
			if (m_state.m_walkState != WalkState.ChangingFloor) {
				if (m_state.m_lying) {
					m_state.m_destination = m_state.m_currentPosition;
				} else if (distToDestination < DESTINATION_THRESHOLD) {
					m_state.m_currentPosition = m_state.m_destination;
				} else {
					SwitchState(WalkState.DestinationSet);
				} 
			}
		}

		/// <summary>
		/// When a character is loaded idle on a seat with no clip recorded, this restarts the
		/// seat's first use clip as a loop. It indexes DefaultUseAnimations[0], so that array must
		/// be non-empty.
		/// </summary>
		public void PostLoad() {
			if (!m_state.m_lying && m_state.m_walkState == WalkState.Idle && m_state.m_objectSittingOn != null && string.IsNullOrEmpty(m_entity.GetComponent<AnimModelComponent>().m_state.m_currentAnimationID)) {
				// Idle and sitting but no anim
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0], true);
			}
		}

		/// <summary>
		/// Puts the character on the tile given as position. The next, current and world positions
		/// and the destination all point there, so nothing moves until a new destination is set.
		/// </summary>
		public void AddToHospital(Vector2i position, Floor floor) {
			m_floor = floor;
			m_state.m_nextPosition = new Vector2f(position.m_x, position.m_y);
			m_state.m_destination = new Vector2f(position.m_x, position.m_y);
			m_state.m_currentPosition = new Vector2f(m_state.m_nextPosition.m_x, m_state.m_nextPosition.m_y);
			m_state.m_worldPosition = new Vector3(m_state.m_currentPosition.m_x, m_state.m_currentPosition.m_y, ZOFFSET);
		}

		/// <summary>
		/// Zeroes m_timeInState. SittingDown and StandingUp compare it against the current clip
		/// length, and the ChangingFloor safety net needs 10 s of it.
		/// </summary>
		public void SwitchState(WalkState state) {
			if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
				m_entity.Log("WalkComponent switched to " + state);
			}

			m_state.m_walkState = state;
			m_state.m_timeInState = 0f;
		}

		/// <summary>
		/// Idle and NoPath are the only states this treats as free.
		/// </summary>
		public bool IsBusy() {
			return m_state.m_walkState == WalkState.LookingForPath ||
				m_state.m_walkState == WalkState.LookingForPathFallback ||
				m_state.m_walkState == WalkState.Walking ||
				m_state.m_walkState == WalkState.DestinationSet ||
				m_state.m_walkState == WalkState.StandingUp ||
				m_state.m_walkState == WalkState.SittingDown ||
				m_state.m_walkState == WalkState.ChangingFloor;
		}

		public bool IsWalking() {
			return m_state.m_walkState == WalkState.Walking;
		}

		/// <summary>
		/// If a floor change is still pending it is completed onto floorIndex first. A Walking
		/// character keeps its current m_nextPosition, while anyone else restarts from where they
		/// stand. Any pending seat is then released, elevator midpoints are recomputed, and the
		/// character either snaps onto the destination tile or starts pathfinding at once.
		/// </summary>
		public void SetDestination(Vector2i destinationTile, int floorIndex, MovementType movementType = MovementType.WALKING) {
			if (m_state.m_walkState == WalkState.ChangingFloor) {
				// We have NOT moved to the new floor anymore, so HACK-fix it.
				m_entity.GetComponent<AnimModelComponent>().FadeIn(FADE_TIME);
				if (m_floor.m_floorIndex != floorIndex) {
					MoveAttachedMovingObjects();
				}
				// Goes through the Floor setter so the grid registration moves with the character.
				Floor = Hospital.Instance.m_floors[floorIndex];
				m_state.m_walkMidpoint1 = null;
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
			}
			if (m_state.m_walkState == WalkState.Walking) {
				// Interrupt only clears the seat references. The waypoint already being walked
				// toward stays as it is.
				Interrupt();
			} else {
				m_state.m_nextPosition = m_state.m_currentPosition;
			}
			m_state.m_destination = new Vector2f(destinationTile.m_x, destinationTile.m_y);
			m_state.m_destinationFloor = floorIndex;
			if (m_state.m_objectToSitOn != null && m_state.m_objectToSitOn.CheckEntity()) {
				m_state.m_objectToSitOn.GetEntity().User = null;
			}
			m_state.m_objectToSitOn = null;
			m_state.m_lying = false;
			m_state.m_movementType = movementType;
			m_state.m_walkMidpoint1 = null;
			m_blockedCount = 0;
			// Must run after m_destination and m_destinationFloor are set, because it reads both
			// to choose elevator midpoints.
			CheckElevator();
			// Both positions are rounded to tiles. For example, current (3.4, 5.6) and destination
			// (3, 6) both give tile (3, 6), so the character is placed exactly at (3, 6) and goes
			// Idle without a route.
			if (IsTheSameTile(m_state.m_currentPosition, m_state.m_destination) && m_state.m_walkMidpoint1 == null) {
				ForceWorldPosition(m_state.m_destination.m_x, m_state.m_destination.m_y);
				SwitchState(WalkState.Idle);
			} else {
				SwitchState(WalkState.DestinationSet);
				// Called directly so the job starts within this call, and the state ends as
				// LookingForPath.
				UpdateDestinationSet();
			}
		}

		/// <summary>
		/// Same steps as the tile overload, except that the destination is kept as given rather
		/// than as a whole tile.
		/// </summary>
		public void SetDestination(Vector2f destination, int floorIndex, MovementType movementType = MovementType.WALKING) {
			if (m_state.m_walkState == WalkState.ChangingFloor) {
				// We have NOT moved to the new floor anymore, so HACK-fix it.
				m_entity.GetComponent<AnimModelComponent>().FadeIn(FADE_TIME);
				if (m_floor.m_floorIndex != floorIndex) {
					MoveAttachedMovingObjects();
				}
				Floor = Hospital.Instance.m_floors[floorIndex];
				m_state.m_walkMidpoint1 = null;
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
			}
			if (m_state.m_walkState == WalkState.Walking) {
				Interrupt();
			} else {
				m_state.m_nextPosition = m_state.m_currentPosition;
			}
			m_state.m_destination = destination;
			m_state.m_destinationFloor = floorIndex;
			if (m_state.m_objectToSitOn != null) {
				m_state.m_objectToSitOn.GetEntity().User = null;
				m_state.m_objectToSitOn = null;
			}
			m_state.m_objectToSitOn = null;
			m_state.m_lying = false;
			m_state.m_movementType = movementType;
			m_state.m_walkMidpoint1 = null;
			m_blockedCount = 0;
			CheckElevator();
			if (IsTheSameTile(m_state.m_currentPosition, m_state.m_destination) && m_state.m_walkMidpoint1 == null) {
				ForceWorldPosition(m_state.m_destination.m_x, m_state.m_destination.m_y);
				SwitchState(WalkState.Idle);
			} else {
				SwitchState(WalkState.DestinationSet);
				UpdateDestinationSet();
			}
		}

		/// <summary>
		/// Claims the seat by setting its User before walking there. The destination is the seat's
		/// default use position. There is no same-tile shortcut, so even a seat underfoot goes
		/// through pathfinding, where a one-node route leads to SitDown.
		/// </summary>
		public void GoSit(TileObject objectToSitOn, MovementType movementType = MovementType.WALKING) {
			if (m_state.m_walkState == WalkState.ChangingFloor) {
				// We have NOT moved to the new floor anymore, so HACK-fix it.
				m_entity.GetComponent<AnimModelComponent>().FadeIn(FADE_TIME);
				if (m_floor.m_floorIndex != objectToSitOn.GetFloorIndex()) {
					MoveAttachedMovingObjects();
				}
				Floor = Hospital.Instance.m_floors[objectToSitOn.GetFloorIndex()];
				m_state.m_walkMidpoint1 = null;
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
			}
			if (m_state.m_walkState == WalkState.Walking) {
				Interrupt();
			} else {
				m_state.m_nextPosition = m_state.m_currentPosition;
			}
			
			objectToSitOn.User = m_entity;
			m_state.m_objectToSitOn = objectToSitOn;
			m_state.m_destination = objectToSitOn.GetDefaultUsePosition();
			m_state.m_destinationFloor = objectToSitOn.GetFloorIndex();
			m_state.m_lying = false;
			m_state.m_movementType = movementType;
			m_state.m_walkMidpoint1 = null;
			m_blockedCount = 0;
			CheckElevator();
			SwitchState(WalkState.DestinationSet);
			UpdateDestinationSet();
		}

		/// <summary>
		/// Rounds by adding 0.5 and truncating. For example, (2.49, 3.5) gives tile (2, 4).
		/// UpdateMovement keeps positions at zero or above, where truncation matches flooring.
		/// </summary>
		public Vector2i GetCurrentTile() {
			return new Vector2i((int)(m_state.m_currentPosition.m_x + 0.5f), (int)(m_state.m_currentPosition.m_y + 0.5f));
		}

		public Vector2i GetDestinationTile() {
			return new Vector2i((int)(m_state.m_destination.m_x + 0.5f), (int)(m_state.m_destination.m_y + 0.5f));
		}

		private bool IsTheSameTile(Vector2f start, Vector2f end) {
			Vector2i start2 = new Vector2i((int)(start.m_x + 0.5f), (int)(start.m_y + 0.5f));
			Vector2i end2 = new Vector2i((int)(end.m_x + 0.5f), (int)(end.m_y + 0.5f));
			return start2 == end2;
		}

		/// <summary>
		/// Teleports the character without touching its destination, route or state.
		/// </summary>
		public void ForceWorldPosition(float x, float y) {
			m_state.m_currentPosition = new Vector2f(x, y);
			m_state.m_worldPosition = new Vector3(x, y, ZOFFSET);
		}

		/// <summary>
		/// Aborts the running job, makes the destination the current spot on the current floor, and
		/// goes Idle.
		/// </summary>
		public void Stop() {
			if (m_pathfinderJob != null) {
				m_pathfinderJob.Abort();
			}
			m_state.m_destination = m_state.m_currentPosition;
			m_state.m_destinationFloor = m_floor.m_floorIndex;
			SwitchState(WalkState.Idle);
		}

		public override object GetPersistentData() {
			return m_state;
		}

		/// <summary>
		/// Runs the state handler once with the combined time, then, while Walking, steps movement
		/// once per tick with a single tick's time. For example, updateCount 3 and deltaTime 0.02
		/// add 0.06 to m_timeInState, call Update(0.06), and make three 0.02 steps. m_timeInState
		/// and m_slowTime only change here, not in Update.
		/// </summary>
		public override void MultiUpdate(int updateCount, float deltaTime) {
			m_state.m_timeInState += deltaTime * updateCount;
			m_state.m_slowTime -= deltaTime * updateCount;

			Update(deltaTime * updateCount);

			if (m_state.m_walkState == WalkState.Walking) {
				for (int i = 0; i < updateCount; i++) {
					if (m_route != null) {
						// A step that only reaches a node returns NEXT_SEGMENT without moving, so
						// a second step is taken to avoid losing a tick of motion at each node.
						if (UpdateMovement(m_floor, deltaTime) == MovementResult.NEXT_SEGMENT) {
							// Continue to move in the same frame if walking into a ledge, etc.
							UpdateMovement(m_floor, deltaTime);
						}
					}
					
				} 
				if (m_route != null) {
					UpdateMovementSingle(m_floor);
				}

				if (m_pushbackCounter <= 0) {
					UpdatePushback(m_floor);
					// Random.Range on ints excludes the upper bound, so the counter becomes 5 to 9
					// and the next check comes 6 to 10 walking ticks later.
					m_pushbackCounter = UnityEngine.Random.Range(5, 10);
				} else {
					m_pushbackCounter--;
				}
			}
		}

		/// <summary>
		/// Runs every frame. It keeps the grid cell, sound position and room light in step with the
		/// character, and calls the handler for the current walk state.
		/// </summary>
		public override void Update(float deltaTime) {
			// Mark our entity as dirty every frame during play, since transform is animated
			m_entity.SetDirty(true);

			if (m_entity.GetComponent<GridComponent>() != null) {
				m_entity.GetComponent<GridComponent>().SetGridPosition(GetCurrentTile());
			}

			if (m_state.m_walkState == WalkState.Idle) {
			} else if (m_state.m_walkState == WalkState.DestinationSet) {
				UpdateDestinationSet();
			} else if (m_state.m_walkState == WalkState.LookingForPath || m_state.m_walkState == WalkState.LookingForPathFallback) {
				UpdateLookingForPath();
			} else if (m_state.m_walkState == WalkState.SittingDown) {
				UpdateSittingDown();
			} else if (m_state.m_walkState == WalkState.StandingUp) {
				UpdateStandingUp();
			} else if (m_state.m_walkState == WalkState.Walking) {
				UpdateWalking();
			} else if (m_state.m_walkState == WalkState.ChangingFloor) {
				// Safetynet
				if (m_state.m_timeInState > 10 && DayTime.Instance.GetMinutes() % 5 == 0) {
					MoveFloor();
					SwitchState(WalkState.DestinationSet);
				}				
			}

			if (m_entity.GetComponent<SoundSourceComponent>() != null) {
				m_entity.GetComponent<SoundSourceComponent>().SetPosition(m_state.m_currentPosition, MapScriptInterface.Instance.IsOutdoors(GetCurrentTile(), GetFloorIndex()), GetFloorIndex());
			}

			// Fade in character light if we're walking into one
			Vector2i tile = GetCurrentTile();
			Room room = m_floor.GetRoomTileSafe(tile.m_x, tile.m_y);
			if (room != null) {
				// The room's character light is switched on unless the character is sleeping
				// hospitalized or its hospitalization is in the nurse check-up override state.
				if (m_entity.GetComponent<HospitalizationComponent>() == null || (!m_entity.GetComponent<HospitalizationComponent>().IsHospitalizedSleeping() && m_entity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState != HospitalizationState.OverridenByNurseCheckUp)) {
					room.ActivateCharacterLight();
				}
			}
		}

		/// <summary>
		/// Keeps a seated or sitting-down character pinned to the position of a seat that moves.
		/// Idle and NoPath are included because a seated character idles.
		/// </summary>
		public void PostUpdate() {
			// Fix our position if we're attached to a moving object
			if (m_state.m_walkState == WalkState.SittingDown || m_state.m_walkState == WalkState.Idle || m_state.m_walkState == WalkState.NoPath) {
				FixPositionToMovingObject();
			}			
		}

		/// <summary>
		/// Starts a normal search, with objects respected and full look-ahead, and waits for it in
		/// LookingForPath.
		/// </summary>
		private void UpdateDestinationSet() {
			SetupJob(false, false);
			SwitchState(WalkState.LookingForPath);
		}

		/// <summary>
		/// Builds and starts the job. Diagonals come from the game setting, and ignoring objects
		/// from the argument. A seated character searches from the seat's tile rather than its own
		/// use position. The target is m_walkMidpoint1 when set, otherwise the destination, rounded
		/// to a tile. ignoreLookAhead replaces the Behavior's look-ahead with 1.
		/// </summary>
		private void SetupJob(bool ingnoreObjects, bool ignoreLookAhead) {
			PathfinderFlags pathfinderFlags = (SettingsManager.Instance.m_gameSettings.m_8DirMovement ? PathfinderFlags.DIAGONALS : 0) |
				(ingnoreObjects ? PathfinderFlags.IGNORE_OBJECTS : 0);

			if (m_state.m_objectSittingOn != null) {
				Vector2i testPosition = new Vector2i((int)(m_state.m_objectSittingOn.GetEntity().m_state.m_position.m_x + 0.5f), (int)(m_state.m_objectSittingOn.GetEntity().m_state.m_position.m_y + 0.5f));
				if (m_state.m_walkMidpoint1 != null) {
					m_pathfinderJob = new PathfinderJob(testPosition, new Vector2i((int)(m_state.m_walkMidpoint1.m_destination.m_x + 0.5f), (int)(m_state.m_walkMidpoint1.m_destination.m_y + 0.5f)), m_floor, m_pathfindingLimit, pathfinderFlags, (int)m_entity.GetComponent<Behavior>().GetAccessRights(), (int)m_entity.GetComponent<Behavior>().GetDefaultAccessRights(), ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
				} else {
					m_pathfinderJob = new PathfinderJob(testPosition, new Vector2i((int)(m_state.m_destination.m_x + 0.5f), (int)(m_state.m_destination.m_y + 0.5f)), m_floor, m_pathfindingLimit, pathfinderFlags, (int)m_entity.GetComponent<Behavior>().GetAccessRights(), (int)m_entity.GetComponent<Behavior>().GetDefaultAccessRights(), ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
				}
			} else if (m_state.m_walkMidpoint1 != null) {
				m_pathfinderJob = new PathfinderJob(GetCurrentTile(), new Vector2i((int)(m_state.m_walkMidpoint1.m_destination.m_x + 0.5f), (int)(m_state.m_walkMidpoint1.m_destination.m_y + 0.5f)), m_floor, m_pathfindingLimit, pathfinderFlags, (int)m_entity.GetComponent<Behavior>().GetAccessRights(), (int)m_entity.GetComponent<Behavior>().GetDefaultAccessRights(), ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
			} else {
				m_pathfinderJob = new PathfinderJob(GetCurrentTile(), new Vector2i((int)(m_state.m_destination.m_x + 0.5f), (int)(m_state.m_destination.m_y + 0.5f)), m_floor, m_pathfindingLimit, pathfinderFlags, (int)m_entity.GetComponent<Behavior>().GetAccessRights(), (int)m_entity.GetComponent<Behavior>().GetDefaultAccessRights(), ignoreLookAhead ? 1 : m_entity.GetComponent<Behavior>().GetLookAheadDistance());
			}
			// If the job cannot start now, UpdateLookingForPath retries TryToStart on each frame
			// until it runs.
			m_pathfinderJob.TryToStart(0, true);
		}

		/// <summary>
		/// Handles three results. A route of two or more nodes is walked, after standing up first
		/// if seated. A one-node route means the target tile is already reached. Anything else is a
		/// failure, which retries once in LookingForPathFallback and then gives up in NoPath.
		/// </summary>
		private void UpdateLookingForPath() {
			if (m_pathfinderJob != null && m_pathfinderJob.IsRunning == false && m_pathfinderJob.IsDone == false) {
				m_pathfinderJob.TryToStart(0, true);
			} else if (m_pathfinderJob != null && m_pathfinderJob.IsDone) {
				if (m_pathfinderJob.m_result.m_route != null && m_pathfinderJob.m_result.m_route.Nodes.Count >= 2) {
					m_route = m_pathfinderJob.m_result.m_route;
					// If the first node is within 0.5 of the current position it is skipped. For
					// example, standing at (4.2, 7.1) with node 0 at (4, 7) gives a squared
					// distance of 0.05, under 0.25, so walking aims straight at node 1.
					if (new Vector2f(m_pathfinderJob.m_result.m_route.Nodes[0].Position.m_x, m_pathfinderJob.m_result.m_route.Nodes[0].Position.m_y).subtract(m_state.m_currentPosition).lengthSquared() < 0.5f * 0.5f) {
						m_state.m_routeIndex = 1; // Skip if we're too close to the tile center
						m_state.m_nextPosition = new Vector2f(m_route.Nodes[m_state.m_routeIndex].Position.m_x, m_route.Nodes[m_state.m_routeIndex].Position.m_y);
					} else {
						// m_nextPosition is left at the current position here, so the first
						// movement step is already within range and immediately moves on to node
						// 1.
						m_state.m_routeIndex = 0;
					}

					if (m_state.m_objectSittingOn != null) {
						// StandUp plays the getting-up clip first. UpdateStandingUp then starts
						// walking, because m_route is already set.
						StandUp();
					} else {
						SwitchState(WalkState.Walking);
						PlayWalkAnim();
					}

					m_pathfinderJob.Abort();
					m_pathfinderJob = null;
				} else if (m_pathfinderJob.m_result.m_route != null && m_pathfinderJob.m_result.m_route.Nodes.Count == 1) {
					// A one-node route with a midpoint means the character is standing at the
					// elevator. It fades out and waits in ChangingFloor until MoveFloor places it
					// on the next floor.
					if (m_state.m_walkMidpoint1 != null) {
						m_entity.GetComponent<AnimModelComponent>().FadeOut(FADE_TIME);
						m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
						SwitchState(WalkState.ChangingFloor);
						// Do NOT? abort the pathfinder job, we might need to change floor again after the elevator ride and it got cancelled
					} else if (m_state.m_objectToSitOn != null) {
						SitDown();
					} else {
						SwitchState(WalkState.Idle);

						m_pathfinderJob.Abort();
						m_pathfinderJob = null;
					}
				} else {
					if (m_pathfinderJob.m_result.m_exception != null) {
						m_entity.LogError("Pathfinder exception: " + m_pathfinderJob.m_result.m_exception.Message);
					}					
					Debug.LogWarning("Character " + m_entity.Name + " NO PATH from " + m_pathfinderJob.m_start + " to " + m_state.m_destination + " floor " + GetFloorIndex() + " " + m_pathfinderJob.m_result.m_state);
					if (m_state.m_walkState == WalkState.LookingForPath) {
						m_pathfinderJob.Abort();
						m_pathfinderJob = null;

						// The first fallback drops look-ahead to 1 when the Behavior uses more
						// than 1. Otherwise it searches again ignoring objects.
						if (m_entity.GetComponent<Behavior>().GetLookAheadDistance() > 1) {
							SetupJob(false, true);
						} else { 
							SetupJob(true, false);
						}
						// In the fallback state a second failure takes the NoPath branch below, so
						// there is at most one retry per destination.
						SwitchState(WalkState.LookingForPathFallback);
					} else {
						SwitchState(WalkState.NoPath);
						// Giving up also releases the seat that GoSit claimed.
						if (m_state.m_objectToSitOn != null && m_state.m_objectToSitOn.CheckEntity()) {
							m_state.m_objectToSitOn.GetEntity().User = null;
						}
						m_state.m_objectToSitOn = null;

						m_pathfinderJob.Abort();
						m_pathfinderJob = null;
					}
				}
			}
		}

		/// <summary>
		/// Bed objects tagged hospitalization, slide_head, x_ray_bed or angio_bed skip the sitting
		/// clip: the character becomes seated, goes Idle and lies down at once. Other seats play
		/// their first start clip once, face the use orientation, snap to the use position and wait
		/// in SittingDown.
		/// </summary>
		private void SitDown() {
			if (m_state.m_objectToSitOn != null && m_state.m_objectToSitOn.CheckEntity() == false) {
				m_entity.LogWarning("Broken object during SitDown()");
				SwitchState(WalkState.Idle);
				m_state.m_objectToSitOn = null;
				return;
			}

			if (m_state.m_objectToSitOn.GetEntity().HasTag("hospitalization") ||
				m_state.m_objectToSitOn.GetEntity().HasTag("slide_head") ||
				m_state.m_objectToSitOn.GetEntity().HasTag("x_ray_bed") ||
				m_state.m_objectToSitOn.GetEntity().HasTag("angio_bed")) {
				// Begin to lie down straight away when sitting down into a bed, hospitalization is handled elsewhere
				m_state.m_objectSittingOn = m_state.m_objectToSitOn;
				m_state.m_objectToSitOn = null;
				SwitchState(WalkState.Idle);
				LieDown();
			} else {
								
				if (m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseStartAnimations != null) {
					m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_entity.GetComponent<Behavior>().GetSpecificAnimation(m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseStartAnimations[0]), false);
				} else {
					m_entity.LogError("Sitting on something weird! " + m_state.m_objectToSitOn);
				}
				m_entity.GetComponent<AnimModelComponent>().SetDirection(m_state.m_objectToSitOn.GetEntity().GetUseOrientation());
				Vector2f worldPosition = m_state.m_objectToSitOn.GetEntity().GetDefaultUsePosition();
				ForceWorldPosition(worldPosition.m_x, worldPosition.m_y);
				SwitchState(WalkState.SittingDown);
			}
		}

		// #moveobject --- Replaces the use object internally with another object without animations. Used for ray-specific radiology objects.
		public void MoveTo(TileObject tileObject, bool takeOverUser) {
			// Swaps the object the character counts as sitting on, with no animation or position
			// change. The old object is released only if this character is its User, and
			// takeOverUser decides whether the new one is claimed.
			if (m_state.m_objectSittingOn != null && m_state.m_objectSittingOn.GetEntity().User == m_entity) {
				m_state.m_objectSittingOn.GetEntity().User = null;
			}
			m_state.m_objectSittingOn = tileObject;
			if (takeOverUser) {
				m_state.m_objectSittingOn.GetEntity().User = m_entity;
			}
		}

		/// <summary>
		/// The seat is not released here but in UpdateStandingUp, once the end clip has played.
		/// With no end clips only a warning is logged, and the state still waits on whatever clip
		/// is current.
		/// </summary>
		public void StandUp() {
			if (m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations == null) {
				m_entity.LogWarning("Getting up from on something with no anims: " + m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DatabaseID);
			} else {
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_entity.GetComponent<Behavior>().GetSpecificAnimation(m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0]), false);
			}
			m_state.m_lying = false;
			SwitchState(WalkState.StandingUp);
		}

		/// <summary>
		/// After the sitting clip, less 0.033 s, the character either lies down (beds) or loops the
		/// seat's first use clip. The pending seat then becomes the seat in use, and the state
		/// returns to Idle. Sliding seats pin the position immediately instead of waiting for
		/// PostUpdate.
		/// </summary>
		private void UpdateSittingDown() {
			if (m_state.m_objectToSitOn != null && m_state.m_objectToSitOn.CheckEntity() == false) {
				m_entity.LogWarning("Broken object while already sitting down");
				SwitchState(WalkState.Idle);
				m_state.m_objectToSitOn = null;
				return;
			}

			if (m_state.m_timeInState > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f) {
				if (m_state.m_objectToSitOn.GetEntity().HasTag("hospitalization") ||
				m_state.m_objectToSitOn.GetEntity().HasTag("slide_head") ||
				m_state.m_objectToSitOn.GetEntity().HasTag("x_ray_bed") ||
				m_state.m_objectToSitOn.GetEntity().HasTag("angio_bed")) {
					LieDown();
				} else {
					if (m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations == null) {
						m_entity.LogWarning("Going to sit on something with no anims: " + m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DatabaseID);
					} else {
						m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_entity.GetComponent<Behavior>().GetSpecificAnimation(m_state.m_objectToSitOn.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0]), true);
					}
				}

				m_state.m_objectSittingOn = m_state.m_objectToSitOn;
				m_state.m_objectToSitOn = null;

				SwitchState(WalkState.Idle);

				if (m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding) {
					FixPositionToMovingObject();
				}
			}
		}

		/// <summary>
		/// Once the getting-up clip ends the seat is released. If pathfinding already produced a
		/// route it is walked straight away; otherwise the character searches again.
		/// </summary>
		private void UpdateStandingUp() {
			if (m_state.m_timeInState > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f) {
				if (m_state.m_objectSittingOn != null && m_state.m_objectSittingOn.CheckEntity()) {
					m_state.m_objectSittingOn.GetEntity().User = null;
				}
				m_state.m_objectSittingOn = null;

				if (m_route != null) {
					SwitchState(WalkState.Walking);
					PlayWalkAnim();
				} else {
					SwitchState(WalkState.DestinationSet);
				}				
			}
		}

		/// <summary>
		/// Walking with no route happens after the last node was handled within a state change. A
		/// character within 0.1 of a pending seat sits, and anyone else goes Idle.
		/// </summary>
		private void UpdateWalking() {
			if (m_route == null) {
				// Bug with very short animations getting interrupted
				float distToDestination = m_state.m_currentPosition.subtract(m_state.m_destination).length();
				if (m_state.m_objectToSitOn != null && distToDestination < DESTINATION_THRESHOLD) {
					SitDown();
				} else {
					SwitchState(WalkState.Idle);
				}
				
			}
		}

		// Will run many times per tick / once per frame
		private void UpdateMovementSingle(Floor floor) {
			// The character faces the opposite of the previous node's direction. Doors are opened
			// from one node behind to the look-ahead distance, with indices clamped to the route.
			// For example, routeIndex 3 with a door distance of 2 checks nodes 2, 3 and 4.
			if (m_state.m_routeIndex >= 0 && m_state.m_routeIndex < m_route.Nodes.Count && m_route.Nodes.Count >= 2) {
				if (m_entity.GetComponent<AnimModelComponent>() != null) {
					m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetOppositeDirection(m_route.Nodes[Math.Max(0, m_state.m_routeIndex - 1)].Direction));
				}

				// Open doors if either we're on its tile, or if we're looking ahead to it
				for (int i = -1; i < m_entity.GetComponent<Behavior>().GetDoorOpeningDistance(); i++) {
					int index = Math.Max(0, Math.Min(m_state.m_routeIndex + i, m_route.Nodes.Count - 1));
					if (floor.IsThroughDoor(m_route.Nodes[index].Position, m_route.Nodes[index].Direction)) {
						floor.OpenDoor(m_route.Nodes[index].Position, m_route.Nodes[index].Direction);
					}
				}
			}
		}

		// Will run once per tick
		private MovementResult UpdateMovement(Floor floor, float deltaTime) {
			// The vector to m_nextPosition becomes the velocity. Within 0.1 of it the current node
			// is finished: the tile is dirtied, the index is advanced, and either the route ends
			// or the next nodes are checked for blockage before a new target is set. Otherwise the
			// character moves toward the target.
			if (m_state.m_routeIndex >= 0 && m_state.m_routeIndex < m_route.Nodes.Count && m_route.Nodes.Count >= 2) {
				m_state.m_currentVelocity = new Vector2f(m_state.m_nextPosition.m_x - m_state.m_currentPosition.m_x, m_state.m_nextPosition.m_y - m_state.m_currentPosition.m_y);
				float distanceToNextTile = m_state.m_currentVelocity.length();
				if (distanceToNextTile < DESTINATION_THRESHOLD) { // Allows us to complete movement if we're standing on an edge
					Vector2i tile = GetCurrentTile();
					// Only tiles with no object on them collect blood or dirt.
					if (floor.m_tileObjects[tile.m_x, tile.m_y].HasAnyObject() == false) {
						bool blood = AddBlood(tile);
						if (blood == false) {
							// A tile gets dirt only if its dirt type is DIRT and no blood was
							// added on this step. Outdoor tiles are capped at a level of 55.
							if (floor.m_mapPersistentData.m_tiles[tile.m_x, tile.m_y].m_dirtType == DirtType.DIRT) {
								floor.m_mapPersistentData.m_tiles[tile.m_x, tile.m_y].m_dirtLevel += m_entity.GetComponent<Behavior>().GetFeetPekModifier();
								// HACK for movement bug; Outdoors floor doesn't set m_noDirt
								if (floor.IsOutdoors(tile)) {
									floor.m_mapPersistentData.m_tiles[tile.m_x, tile.m_y].m_dirtLevel = Math.Min(55, floor.m_mapPersistentData.m_tiles[tile.m_x, tile.m_y].m_dirtLevel); // Outdoors can't be sufficiently dirty
								}

								// Indoors, on a room tile, a level above the game's maximum lowers
								// the mood of anyone who has no BehaviorJanitor component.
								if (floor.m_mapPersistentData.m_tiles[tile.m_x, tile.m_y].m_dirtLevel > SettingsManager.Instance.m_gameSettings.m_maxDirtLevel && !floor.IsOutdoors(tile) && floor.m_roomTiles[tile.m_x, tile.m_y] != null && m_entity.GetComponent<BehaviorJanitor>() == null) {
									m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DIRTY_ENVIRONMENT");
								}
							}
						}
						floor.m_mapPersistentData.m_tiles[tile.m_x, tile.m_y].SetDirty(true);
					}
						
					m_state.m_routeIndex++;
					// Past the last node the character is placed exactly on the midpoint, or on
					// the destination when there is no midpoint.
					if (m_state.m_routeIndex == m_route.Nodes.Count) {
						m_route = null;
						if (m_state.m_objectToSitOn == null) {
							if (m_state.m_walkMidpoint1 != null) {
								m_state.m_currentPosition = m_state.m_walkMidpoint1.m_destination;
							} else {
								m_state.m_currentPosition = m_state.m_destination;
							}
							m_state.m_worldPosition = new Vector3(m_state.m_currentPosition.m_x, m_state.m_currentPosition.m_y, ZOFFSET);
							// Reaching an elevator midpoint for another floor fades the character
							// out and waits in ChangingFloor. Otherwise it fades back in and
							// idles.
							if (m_state.m_walkMidpoint1 != null && m_floor.m_floorIndex != m_state.m_walkMidpoint1.m_destinationFloor) {
								m_entity.GetComponent<AnimModelComponent>().FadeOut(FADE_TIME);
								m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
								SwitchState(WalkState.ChangingFloor);
								// Do NOT? abort the pathfinder job, we might need to change floor again after the elevator ride and it got cancelled
							} else {
								m_entity.GetComponent<AnimModelComponent>().FadeIn(0);
								SwitchState(WalkState.Idle);
							}
						} else {
							if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
								m_entity.Log("UpdateMovement - SitDown");
							}
							if (m_state.m_walkMidpoint1 != null && m_floor.m_floorIndex != m_state.m_walkMidpoint1.m_destinationFloor) {
								m_entity.GetComponent<AnimModelComponent>().FadeOut(FADE_TIME);
								m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
								SwitchState(WalkState.ChangingFloor);
								// Do NOT? abort the pathfinder job, we might need to change floor again after the elevator ride and it got cancelled
							} else {
								SitDown();
							}							
						}

						if (m_state.m_objectToSitOn == null) {
							m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
						}
						
						return MovementResult.DESTINATION;
					} else {
						// Re-planning because of a blocked next node only happens while
						// m_blockedCount is below 2. After two re-plans the character keeps
						// following the old route.
						if (m_state.m_routeIndex > 0 && m_floor.IsAccessible(m_route.Nodes[m_state.m_routeIndex].Position, m_route.Nodes[m_state.m_routeIndex - 1].Position, m_route.Nodes[0].Position, m_route.Nodes[m_route.Nodes.Count - 1].Position, (int)m_entity.GetComponent<Behavior>().GetAccessRights(), false) == false && m_blockedCount < 2) {
							m_blockedCount++;
							m_route = null;
							SwitchState(WalkState.DestinationSet);
							return MovementResult.BLOCKED;
						}
						// Also looks one and two nodes further ahead, but only when the Behavior's
						// look-ahead exceeds that distance and the node exists.
						for (int i = 1; i <= 2; i++) {
							if (m_entity.GetComponent<Behavior>().GetLookAheadDistance() > i && m_state.m_routeIndex < m_route.Nodes.Count - i && m_state.m_routeIndex > 0 && m_floor.IsAccessible(m_route.Nodes[m_state.m_routeIndex + i].Position, m_route.Nodes[m_state.m_routeIndex + i - 1].Position, m_route.Nodes[0].Position, m_route.Nodes[m_route.Nodes.Count - 1].Position, (int)m_entity.GetComponent<Behavior>().GetAccessRights(), false) == false && m_blockedCount < 2) {
								m_blockedCount++;
								m_route = null;
								SwitchState(WalkState.DestinationSet);
								return MovementResult.BLOCKED;
							}
						}

						// The last node aims at the exact midpoint or destination rather than a
						// tile center, so the character ends on sub-tile targets such as a seat's
						// use position.
						if (m_state.m_routeIndex == m_route.Nodes.Count - 1) {
							if (m_state.m_walkMidpoint1 != null) {
								m_state.m_nextPosition = new Vector2f(m_state.m_walkMidpoint1.m_destination.m_x, m_state.m_walkMidpoint1.m_destination.m_y);
							} else {
								m_state.m_nextPosition = new Vector2f(m_state.m_destination.m_x, m_state.m_destination.m_y);
							}													
						} else {
							m_state.m_nextPosition = new Vector2f(m_route.Nodes[m_state.m_routeIndex].Position.m_x, m_route.Nodes[m_state.m_routeIndex].Position.m_y);                 // Go towards tile center unless it's the last node in the path
							m_state.m_nextPosition = ModifyTargetPosition(m_state.m_nextPosition, m_route.Nodes[m_state.m_routeIndex].Direction);
						}
						return MovementResult.NEXT_SEGMENT;
					}
				}

				if (m_state.m_movementType == MovementType.WALKING) {
					// Walking speed is 1.75 times the multiplier, times 0.6 while slowed. For
					// example, a multiplier of 1.2 gives 2.1, or 1.26 when slowed. Running always
					// uses 2.85.
					m_state.m_currentVelocity = m_state.m_currentVelocity.normalize().multiplyBy(WALK_SPEED * m_state.m_speedMultiplier);
					if (m_state.m_slowTime > 0) {
						m_state.m_currentVelocity = m_state.m_currentVelocity.multiplyBy(SLOW_SPEED);
					}
				} else {
					m_state.m_currentVelocity = m_state.m_currentVelocity.normalize().multiplyBy(RUN_SPEED);
				}

				// Note: NaN values have happened before, don't remove!
				if (float.IsNaN(m_state.m_currentVelocity.m_x) || float.IsNaN(m_state.m_currentVelocity.m_y)) {
					Debug.LogWarning("Caught a NaN velocity!");
					// A zero velocity makes this step move nothing instead of spreading NaN into
					// the position.
					m_state.m_currentVelocity = Vector2f.ZERO_VECTOR;
				}

				// The step time is capped at 0.05 s, so one step covers at most 0.0875 at plain
				// walking speed and cannot jump far past the 0.1 arrival range.
				Vector2f movement = m_state.m_currentVelocity.multiplyBy(Math.Min(deltaTime, 0.05f));
				m_state.m_currentPosition = m_state.m_currentPosition.add(movement);
				m_state.m_worldPosition = new Vector3(m_state.m_currentPosition.m_x, m_state.m_currentPosition.m_y, ZOFFSET);
			} else {
				m_entity.LogWarning("Stuck at " + m_state.m_currentPosition.m_x + ", " + m_state.m_currentPosition.m_y);
			}

			// Keep the character within the level bounds
			if (m_state.m_currentPosition.m_x < 0 || m_state.m_currentPosition.m_y < 0) {
				m_state.m_currentPosition = new Vector2f(Mathf.Max(0, m_state.m_currentPosition.m_x), Mathf.Max(0, m_state.m_currentPosition.m_y));
			}
			if (m_state.m_currentPosition.m_x >= floor.Size.m_x || m_state.m_currentPosition.m_y >= floor.Size.m_y) {
				m_state.m_currentPosition = new Vector2f(Mathf.Min(floor.Size.m_x, m_state.m_currentPosition.m_x), Mathf.Min(floor.Size.m_y, m_state.m_currentPosition.m_y));
			}
			return MovementResult.NONE;
		}

		/// <summary>
		/// Faces away from the first node's direction and picks the run or walk clip through the
		/// Behavior. It also takes the Behavior's speed modifier, which is the only place
		/// m_speedMultiplier is set. Mirrored models start the clip at 0.5.
		/// </summary>
		private void PlayWalkAnim() {
			if (m_entity.GetComponent<AnimModelComponent>() != null) {
				m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetOppositeDirection(m_route.Nodes[0].Direction));

				string anim = m_state.m_movementType == MovementType.RUNNING ? "run" : "walk";
				Behavior behavior = m_entity.GetComponent<Behavior>();
				if (behavior != null) {
					anim = behavior.GetSpecificAnimation(anim);
					m_state.m_speedMultiplier = behavior.GetSpeedModifier();
				}
				if (m_entity.GetComponent<AnimModelComponent>().IsMirrored()) {
					m_entity.GetComponent<AnimModelComponent>().PlayAnimationFrom(anim, 0.5f, true);
				} else {
					m_entity.GetComponent<AnimModelComponent>().PlayAnimation(anim, true);
				}
			}
			
		}

		/// <summary>
		/// For walking, the waypoint is moved 0.075 along the direction of travel: NE adds to x, SW
		/// subtracts from x, SE adds to y, NW subtracts from y. For example, a NE node at (5, 5)
		/// becomes (5.075, 5). Running and other directions keep the tile center.
		/// </summary>
		private Vector2f ModifyTargetPosition(Vector2f targetPosition, Direction direction) {
			if (m_state.m_movementType == MovementType.RUNNING) {
				return targetPosition;
			} else if (direction == Direction.NE) {
				return targetPosition.add(new Vector2f(MOVEMENT_TILE_CENTER_OFFSET, 0));
			} else if (direction == Direction.NW) {
				return targetPosition.add(new Vector2f(0, -MOVEMENT_TILE_CENTER_OFFSET));
			} else if (direction == Direction.SE) {
				return targetPosition.add(new Vector2f(0, MOVEMENT_TILE_CENTER_OFFSET));
			} else if (direction == Direction.SW) {
				return targetPosition.add(new Vector2f(-MOVEMENT_TILE_CENTER_OFFSET, 0));
			} else {
				return targetPosition;
			}
		}

		/// <summary>
		/// Looks at grid objects within 4 cells. Another walker within 3 units whose raw velocity
		/// dot product with ours exceeds 0.75 counts as walking the same way; two walkers at 1.75
		/// along one axis give about 3.06. If that walker is also ahead of us and we are not
		/// faster, we slow down for 1 to 2 s.
		/// </summary>
		private void UpdatePushback(Floor floor) {
			GridComponent myGridComponent = m_entity.GetComponent<GridComponent>();
			List<GridObject> people = floor.m_grid.GetGridObjects(typeof(GridComponent), myGridComponent.GetGridPosition(), 4);
			foreach (GridObject person in people) {
				if (person == myGridComponent) {
					continue;
				}
				if (person is GridComponent) {
					Entity personEntity = ((GridComponent)person).m_entity;
					if (personEntity == null) {
						Debug.LogWarning("WTF?");
						continue;
					}
					WalkComponent otherWalkComponent = personEntity.GetComponent<WalkComponent>();
					if (otherWalkComponent != null) {
						Vector2f vectorToPerson = otherWalkComponent.m_state.m_currentPosition.subtract(m_state.m_currentPosition);
						float distanceToPerson = vectorToPerson.length();
						float dotProd = Vector2f.dot(m_state.m_currentVelocity, otherWalkComponent.m_state.m_currentVelocity);
						// If we're very close and walking in the same direction, then slow down
						if (distanceToPerson < PUSHBACK_DISTANCE && dotProd > 0.75f) {
							Vector2f normalizedToPerson = vectorToPerson.normalize();
							float dotProdToPerson = Vector2f.dot(m_state.m_currentVelocity.normalize(), normalizedToPerson);
							float mySpeedMod = m_entity.GetComponent<Behavior>().GetSpeedModifier();
							float otherSpeedMod = otherWalkComponent.m_entity.GetComponent<Behavior>().GetSpeedModifier();

							if (dotProdToPerson > 0.75f && mySpeedMod <= otherSpeedMod) {
								m_state.m_slowTime = 1.0f + UnityEngine.Random.Range(0, 1.0f);
							}
						}

						// Two characters on nearly the same spot get a brief random slowdown of up
						// to 0.1 s.
						if (distanceToPerson < 0.001f) {
							// Revert to standing still if people are stacked ontop of each other
							m_state.m_slowTime = UnityEngine.Random.Range(0, DESTINATION_THRESHOLD);
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears both seat references. Only the pending seat's User is reset here.
		/// </summary>
		public void Interrupt() {
			if (m_state.m_objectToSitOn != null) {
				m_state.m_objectToSitOn.GetEntity().User = null;
			}
			m_state.m_objectSittingOn = null;
			m_state.m_objectToSitOn = null;
		}

		public bool IsSitting() {
			return m_state.m_objectSittingOn != null;
		}

		public bool IsSittingOn(TileObject entity) {
			return m_state.m_objectSittingOn == entity;
		}

		public bool IsWalkingTo(TileObject entity) {
			return m_state.m_objectToSitOn == entity;
		}

		/// <summary>
		/// Drops the pending seat reference only. The seat's User is left as it is.
		/// </summary>
		public void ResetGoSit() {
			m_state.m_objectToSitOn = null;
		}

		public int GetFloorIndex() {
			return m_floor.m_floorIndex;
		}

		/// <summary>
		/// Requires m_walkMidpoint1. If its floor differs, attached objects and the character move
		/// to that floor, and a second elevator leg in m_walkMidpoint2, if any, becomes the next
		/// midpoint. Returns false, with only a fade-in, when the character is already on that
		/// floor.
		/// </summary>
		public bool MoveFloor() {
			m_entity.GetComponent<AnimModelComponent>().FadeIn(FADE_TIME);
			if (m_floor.m_floorIndex != m_state.m_walkMidpoint1.m_destinationFloor) {
				MoveAttachedMovingObjects();
				Floor = Hospital.Instance.m_floors[m_state.m_walkMidpoint1.m_destinationFloor];
				if (m_state.m_walkMidpoint2 != null) {
					m_state.m_walkMidpoint1 = m_state.m_walkMidpoint2;
					m_state.m_walkMidpoint2 = null;
				} else {
					m_state.m_walkMidpoint1 = null;
				}
				m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The target floor is always taken from m_walkMidpoint1, so callers must run this before
		/// clearing that midpoint, as the callers here do. Matching objects are collected first so
		/// that m_movingObjects is not changed while it is being enumerated.
		/// </summary>
		private void MoveAttachedMovingObjects() {
			Floor oldFloor = m_floor;
			Floor newFloor = Hospital.Instance.m_floors[m_state.m_walkMidpoint1.m_destinationFloor];
			List<TileObject> toMove = new List<TileObject>();
			foreach (TileObject movingObject in m_floor.m_movingObjects) {
				if (movingObject.IsAttachedToCharacter() && movingObject.User == m_entity) {
					toMove.Add(movingObject);
				}
			}
			foreach (TileObject movingObject in toMove) {
				oldFloor.m_movingObjects.Remove(movingObject);
				newFloor.m_movingObjects.Add(movingObject);
				movingObject.m_state.m_floorIndex = newFloor.m_floorIndex;
			}
		}

		/// <summary>
		/// For another floor, the route goes through floor 0. From floor 0 the character heads for
		/// the target floor's elevator closest to the destination; from any other floor it heads
		/// for the floor-0 elevator closest to itself. On the same floor, disconnected areas get
		/// two legs: the origin elevator down to floor 0, then the destination elevator back to the
		/// destination floor.
		/// </summary>
		public void CheckElevator() {
			if (m_floor.m_floorIndex != m_state.m_destinationFloor) {
				TileObject targetElevator = null;
				if (m_floor.m_floorIndex == 0) {
					targetElevator = Hospital.Instance.m_floors[m_state.m_destinationFloor].GetClosestElevator(GetDestinationTile()); // Go to target floor elevator
				} else {
					targetElevator = Hospital.Instance.m_floors[0].GetClosestElevator(GetCurrentTile()); // Go to floor 0 elevator
				}

				if (targetElevator != null) {
					Vector2i testPosition = targetElevator.m_state.m_position;
					m_state.m_walkMidpoint1 = new WalkMidpoint() {
						m_destination = new Vector2f(testPosition.m_x, testPosition.m_y),
						m_destinationFloor = m_state.m_destinationFloor
					};
				} else {
					m_entity.LogWarning("No elevator!");
				}
			} else if (m_floor.IsOnConnectedArea(GetCurrentTile(), GetDestinationTile()) == false) {
				TileObject originElevator = m_floor.GetClosestElevator(GetCurrentTile());
				TileObject destinationElevator = m_floor.GetClosestElevator(GetDestinationTile());
				if (originElevator != null && destinationElevator != null) {
					m_state.m_walkMidpoint1 = new WalkMidpoint() {
						m_destination = new Vector2f(originElevator.m_state.m_position),
						m_destinationFloor = 0
					};
					m_state.m_walkMidpoint2 = new WalkMidpoint() {
						m_destination = new Vector2f(destinationElevator.m_state.m_position),
						m_destinationFloor = m_state.m_destinationFloor
					};
				}
			}
		}

		/// <summary>
		/// The setter moves the character's GridComponent from the old floor's grid to the new one.
		/// Writing m_floor directly skips this.
		/// </summary>
		public Floor Floor {
			get { return m_floor; }
			set { 
				m_floor.m_grid.RemoveGridObject(m_entity.GetComponent<GridComponent>());
				m_floor = value;
				m_floor.m_grid.AddGridObject(m_entity.GetComponent<GridComponent>());
			}
		}

		/// <summary>
		/// Slowed walking plays at 0.6. Otherwise a multiplier above 0.75 is used as is, and
		/// anything lower plays at normal speed; for example, 0.5 gives 1.
		/// </summary>
		public float GetAnimationSpeed() {
			if (m_state.m_slowTime > 0 && m_state.m_movementType != MovementType.RUNNING) {
				return SLOW_SPEED;
			} else if (m_state.m_speedMultiplier > 0.75f) {
				return m_state.m_speedMultiplier;
			}
			return 1;
		}

		/// <summary>
		/// While sitting down the pending seat is followed; otherwise the seat in use is. Only
		/// objects with an AttachedToCharacterDirection are followed. A nonzero move position snaps
		/// the character to the moving use position; otherwise a lying character snaps to the lying
		/// position and turns to the lying direction. The character also follows the object onto
		/// its floor.
		/// </summary>
		public void FixPositionToMovingObject() {
			TileObject objectToMatch = m_state.m_walkState == WalkState.SittingDown ? m_state.m_objectToSitOn.GetEntity() : m_state.m_objectSittingOn.GetEntity();
			if (objectToMatch != null && objectToMatch.m_state.m_gameDBObject.Entry.AttachedToCharacterDirection != Direction.None) {
				bool sitting = objectToMatch.m_state.m_movePosition.lengthSquared() > 0;
				if (sitting || m_state.m_lying) {
					Vector2f pos = sitting ? objectToMatch.GetMoveUsePosition() : objectToMatch.GetLyingPosition();
					ForceWorldPosition(pos.m_x, pos.m_y);
					if (m_state.m_lying) {
						// The object's move orientation is used when it is set, otherwise its
						// normal orientation.
						Direction dir = TileObject.TransformOrientation(objectToMatch.m_state.m_moveOrientation != Direction.None ? objectToMatch.m_state.m_moveOrientation : objectToMatch.Orientation, objectToMatch.AttachedCharacterDirectionUntransformed());
						if (m_state.m_lying) {
							m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(dir));
						} else {
							m_entity.GetComponent<AnimModelComponent>().SetDirection(TileObject.TransformOrientation(objectToMatch.m_state.m_moveOrientation, objectToMatch.AttachedCharacterDirectionUntransformed()));
						}						
					}

					if (GetFloorIndex() != objectToMatch.GetFloorIndex()) {
						Floor = Hospital.Instance.m_floors[objectToMatch.GetFloorIndex()];
					}
					m_entity.SetDirty(true);
				}
			}
		}

		/// <summary>
		/// Turns the seat itself, then re-snaps the character to the seat's new use position and
		/// use orientation.
		/// </summary>
		public void ForceSittingDirection(Direction direction) {
			if (m_state.m_objectSittingOn != null) {
				// This is mostly needed to handle hospital beds, which have custom orientation logic not covered by the fix below
				TileObject objectSittingOn = m_state.m_objectSittingOn.GetEntity();
				objectSittingOn.Orientation = direction;
				Vector2f worldPosition = objectSittingOn.GetDefaultUsePosition();
				ForceWorldPosition(worldPosition.m_x, worldPosition.m_y);
				m_entity.GetComponent<AnimModelComponent>().SetDirection(objectSittingOn.GetUseOrientation());
               
			} else {
				Debug.LogWarning("ForceSittingDirection but not sitting");
			}
		}

		/// <summary>
		/// Moves the current position to the bed's tile and resets the bed's animation frame to 0.
		/// For composite beds the first part's frame is reset as well. m_worldPosition is not
		/// updated here.
		/// </summary>
		public void GetReadyToLeaveBed() {
			// Called by hospitalization
			if (m_state.m_lying && m_state.m_objectSittingOn != null) {
				m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", true);
				m_state.m_currentPosition = new Vector2f(m_state.m_objectSittingOn.GetEntity().m_state.m_position);
				m_state.m_objectSittingOn.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				if (m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent != null) {
					m_state.m_objectSittingOn.GetEntity().m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts[0].GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				} else {
					m_entity.LogWarning("GetReadyToLeaveBed on a non-composite object, radiology?");
				}
			}
		}

		/// <summary>
		/// An indoor patient with a bleeding level above 0 bleeds when Random.Range(0, 100), which
		/// gives 0 to 99, exceeds 95: 4 chances in 100 per call. forceBlood skips that check. A
		/// DIRT tile turns to BLOOD with a random variant from 0 to 3 and the bleeding level as its
		/// level, or 1 to 5 when forced. Any other tile adds the bleeding level.
		/// </summary>
		public bool AddBlood(Vector2i position, bool forceBlood = false) {
			Floor floor = this.Floor;
			if ((!floor.IsOutdoors(position) && m_entity.GetComponent<BehaviorPatient>() != null && m_entity.GetComponent<BehaviorPatient>().GetBleedingLevel() > 0 && UnityEngine.Random.Range(0, 100) > 95) || forceBlood) {
				if (floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType == DirtType.DIRT) {
					floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType = DirtType.BLOOD;
					floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_randomDirtType = UnityEngine.Random.Range(0, 4);
					if (forceBlood) {
						floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel = UnityEngine.Random.Range(1, 6);
					} else {
						floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel = m_entity.GetComponent<BehaviorPatient>().GetBleedingLevel();
					}						
				} else {
					floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel += m_entity.GetComponent<BehaviorPatient>().GetBleedingLevel();
				}
				return true;
			}
			return false;
		}

		public void LieDown() {
			// Turns to the lying direction only on the first call, so repeated calls do not rotate
			// the character again.
			if (!m_state.m_lying) {
				m_entity.GetComponent<AnimModelComponent>().SetDirection(Pathfinder.GetLyingDirection(m_entity.GetComponent<AnimModelComponent>().m_state.m_direction));
			}
			m_state.m_lying = true;
			m_entity.GetComponent<AnimModelComponent>().PlayLyingAnimation("lie_bed_idle", true);
		}
	}

}
