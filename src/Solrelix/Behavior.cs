/*
 * Abstract base for per-entity behaviors. It reads sibling components on the owning entity to
 * derive movement speed, a foot modifier, bookmark status, animation names, and where and which
 * way to stand when interacting with another entity. Subclasses must supply message handling, free
 * and hidden checks, and hospital registration, while the remaining virtuals return staff
 * defaults. The interaction helpers prefer the employee's work desk, then its work chair, then the
 * current tile, checking tiles through MapScriptInterface on the walker's floor.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public abstract class Behavior : GLib.Component
	{
		public const float NEED_CHECK_PERIOD = 5.0f;

		// Gets applied for stamina values over 80%
		public const float EXHAUSTED_LIMIT = 80.0f;

		/// <summary>
		/// Multiplier that GetSpeedModifier applies to employees whose need at index 2 exceeds
		/// EXHAUSTED_LIMIT.
		/// </summary>
		public const float EXHAUSTED_WALK_SPEED = 0.6f;

		/// <summary>
		/// Dirty feet is checked first, so it wins if both perks are present, and with neither the
		/// value is 0.5. This expects a PerkComponent on the entity.
		/// </summary>
		public virtual float GetFeetPekModifier()
		{
			float feetPekValue = 0.5f;

			if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DIRTY_FEET"))
			{
				feetPekValue = 3.0f;
			}
			else if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_CLEAN_FEET"))
			{
				feetPekValue = 0f;
			}

			return feetPekValue;
		}

		/// <summary>
		/// Animation IDs that GetSpecificAnimation swaps for a "_hold_" variant while the entity
		/// carries a prop.
		/// </summary>
		private static readonly string[] overridenAnimations = new string[] { "walk", "sit_idle" };
		
		public Behavior(Entity entity)
			: base(entity)
		{

		}

		public abstract void ReceiveMessage(Message message);

		public abstract bool IsFree();

		public abstract void AddToHospital();

		public abstract bool IsHidden();

		/// <summary>
		/// Base behaviors contribute nothing to persistent data.
		/// </summary>
		public override object GetPersistentData()
		{
			return null;
		}

		/// <summary>
		/// Resolves components on the owning entity, so a behavior reaches its siblings rather than
		/// components of its own.
		/// </summary>
		public T GetComponent<T>() where T : GLib.Component
		{
			return m_entity.GetComponent<T>();
		}

		public virtual bool IsFree(Entity patient)
		{
			return false;
		}

		/// <summary>
		/// Exhaustion is only considered when an EmployeeComponent is present, and perks then scale
		/// the result, with PERK_SLOW taking priority over PERK_FAST. Example: an employee at 90 on
		/// need 2 with PERK_FAST gets 1.2 × 0.6 = 0.72.
		/// </summary>
		public virtual float GetSpeedModifier()
		{
			float exhaustedModifier = 1f;

			if (GetComponent<EmployeeComponent>() != null)
			{
				if (GetComponent<MoodComponent>().m_state.m_needs[2].m_currentValue > EXHAUSTED_LIMIT)
				{
					exhaustedModifier = EXHAUSTED_WALK_SPEED;
				}
			}

			if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW"))
			{
				return 0.8f * exhaustedModifier;
			}
			else if (GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST"))
			{
				return 1.2f * exhaustedModifier;
			}
			else
			{
				return 1.0f * exhaustedModifier;
			}
				
		}

		public virtual int GetDoorOpeningDistance()
		{
			return 1;
		}


		public virtual int GetLookAheadDistance()
		{
			return 1;
		}

		/// <summary>
		/// Checks the doctor, nurse and lab specialist behaviors in that order and returns the flag
		/// of the first one found. An entity with none of them reports false.
		/// </summary>
		public virtual bool IsBookmarked()
		{
			if (m_entity.GetComponent<BehaviorDoctor>() != null)
				return m_entity.GetComponent<BehaviorDoctor>().m_state.m_bookmarked;
			else if (m_entity.GetComponent<BehaviorNurse>() != null)
				return m_entity.GetComponent<BehaviorNurse>().m_state.m_bookmarked;
			else if (m_entity.GetComponent<BehaviorLabSpecialist>() != null)
				return m_entity.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked;
			return false;
		}

		public virtual void SwitchBookmarked()
		{
		}

		public virtual AccessRights GetAccessRights()
		{
			return AccessRights.STAFF;
		}

		public virtual AccessRights GetDefaultAccessRights()
		{
			return AccessRights.STAFF;
		}

		/// <summary>
		/// First tries the tile opposite the work desk, which must be empty and reachable from the
		/// desk's position without crossing walls.
		/// </summary>
		public virtual Vector2i GetInteractionPosition()
		{
			WalkComponent walkComponent = GetComponent<WalkComponent>();
			if (GetWorkDesk() != null)
			{
				Vector2i opposittePosition = GetWorkDesk().GetOppositeUseTile();
				TileObject occupant = MapScriptInterface.Instance.GetCenterObjectAt(opposittePosition, walkComponent.GetFloorIndex());
				if (occupant == null &&
					MapScriptInterface.Instance.IsAccessibleNoWalls(opposittePosition, GetWorkDesk().m_state.m_position, walkComponent.GetFloorIndex()))
				{
					return opposittePosition;
				}
			}

			// With a work chair, the result is the first empty, reachable neighbour of the chair
			// that is not behind it, in ALL_DIRECTIONS order. Without a chair, neighbours of the
			// current tile are tried instead. When a chair exists but none of its neighbours
			// qualify, the current-tile search does not run.
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			Vector2i currentPosition = walkComponent.GetCurrentTile();
			if (employeeComponent != null && employeeComponent.GetWorkChair() != null)
			{
				foreach (Vector2i vector in Vector2i.ALL_DIRECTIONS)
				{
					Vector2i chairPosition = employeeComponent.GetWorkChair().m_state.m_position;
					Vector2i testPosition = chairPosition + vector;
					TileObject occupant = MapScriptInterface.Instance.GetCenterObjectAt(testPosition, walkComponent.GetFloorIndex());
					if (occupant == null && MapScriptInterface.Instance.IsAccessibleNoWalls(testPosition, chairPosition, walkComponent.GetFloorIndex()) && !IsBehind(testPosition, employeeComponent.GetWorkChair()))
					{
						return testPosition;
					}
				}
			}
			else
			{
				foreach (Vector2i vector in Vector2i.ALL_DIRECTIONS)
				{
					Vector2i testPosition = currentPosition + vector;
					TileObject occupant = MapScriptInterface.Instance.GetCenterObjectAt(testPosition, walkComponent.GetFloorIndex());
					if (occupant == null && MapScriptInterface.Instance.IsAccessibleNoWalls(testPosition, currentPosition, walkComponent.GetFloorIndex()))
					{
						return testPosition;
					}
				}
			}

			// Falls back to the walker's own tile, so callers always get a position.
			m_entity.LogWarning("No accessible interaction position for " + currentPosition);
			return currentPosition;
		}

		/// <summary>
		/// Compares a single axis chosen by the object's orientation. Example: for a chair at (5,5)
		/// facing NE, (5,6) counts as behind and (5,4) does not. Any other orientation returns
		/// false.
		/// </summary>
		public bool IsBehind(Vector2i position, TileObject tileObject)
		{
			switch (tileObject.Orientation)
			{
				case Direction.NE:
					return position.m_y > tileObject.m_state.m_position.m_y;
				case Direction.SW:
					return position.m_y < tileObject.m_state.m_position.m_y;
				case Direction.SE:
					return position.m_x < tileObject.m_state.m_position.m_x;
				case Direction.NW:
					return position.m_x > tileObject.m_state.m_position.m_x;
				default:
					return false;
			}
		}

		/// <summary>
		/// Only tiles in the same row or column yield a computed direction. Example: self (3,4) and
		/// other (3,7) share x, and 4 &lt; 7 gives NE. Self (3,4) and other (6,4) give NW. A
		/// diagonal offset logs a warning and returns SW, and equal tiles return SW through the
		/// first branch without a warning.
		/// </summary>
		public Direction GetInteractionOrientation(Entity entity)
		{

			Vector2i selfPosition = m_entity.GetComponent<WalkComponent>().GetCurrentTile();
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			if (employeeComponent != null && employeeComponent.GetWorkChair() != null)
			{
				// if actively using the workchair
				if (GetComponent<WalkComponent>().IsSitting() || GetComponent<WalkComponent>().IsBusy())
				{
					// While the walker is sitting or busy, the chair's tile replaces its own as
					// the reference point.
					selfPosition = employeeComponent.GetWorkChair().m_state.m_position;
				}
			}

			Vector2i otherPosition = entity.GetComponent<WalkComponent>().GetCurrentTile();
			if (selfPosition.m_x == otherPosition.m_x)
			{
				return selfPosition.m_y < otherPosition.m_y ? Direction.NE : Direction.SW;
			}
			else if (selfPosition.m_y == otherPosition.m_y)
			{
				return selfPosition.m_x < otherPosition.m_x ? Direction.NW : Direction.SE;
			}

			m_entity.LogWarning("Unexpected interaction between " + selfPosition + " and " + otherPosition);
			return Direction.SW;
		}

		/// <summary>
		/// A work chair's fixed use orientation overrides facing the other entity. Otherwise the
		/// result is the opposite of GetInteractionOrientation.
		/// </summary>
		public Direction GetInteractionOrientationSelf(Entity entity)
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			if (employeeComponent != null && employeeComponent.GetWorkChair() != null)
			{
				return employeeComponent.GetWorkChair().GetUseOrientation();
			}
			return Pathfinder.GetOppositeDirection(GetInteractionOrientation(entity));
		}

		/// <summary>
		/// The desk's orientation takes precedence over the chair's, and SW is returned when there
		/// is neither.
		/// </summary>
		public Direction GetWorkplaceUseDirection()
		{
			if (GetWorkDesk() != null)
			{
				return GetWorkDesk().GetUseOrientation();
			}
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			if (employeeComponent != null && employeeComponent.GetWorkChair() != null)
			{
				return employeeComponent.GetWorkChair().GetUseOrientation();
			}
			return Direction.SW;
		}

		public virtual Department GetDepartment()
		{
			// Expects an EmployeeComponent holding a department pointer.
			return GetComponent<EmployeeComponent>().m_state.m_department.GetEntity();
		}

		protected TileObject GetWorkDesk()
		{
			EmployeeComponent employeeComponent = GetComponent<EmployeeComponent>();
			// A pointer equal to one built from a null TileObject counts as no desk, so GetEntity
			// is only called on a set pointer.
			if (employeeComponent == null || employeeComponent.m_state.m_workDesk == (EntityIDPointer<TileObject>)(TileObject)null)
				return null;
			return employeeComponent.m_state.m_workDesk.GetEntity();
		}

		public virtual string GetSpecificAnimation(string animationID)
		{
			PropComponent propComponent = GetComponent<PropComponent>();
			// Example: "walk" with prop "cup" becomes "walk_hold_cup". Other IDs, or a null prop,
			// are returned unchanged.
			if (System.Array.IndexOf(overridenAnimations, animationID) > -1 && propComponent != null && propComponent.m_state.m_prop != null)
			{
				return animationID + "_hold_" + propComponent.m_state.m_prop;
			}
			return animationID;
		}

		public virtual string GetWorkspaceRoomTag()
		{
			return "none";
		}

		public virtual void OnChairDeleted()
		{
		}

		public virtual void OnDayStart()
		{
		}

		public virtual void OnHospitalOpenForPatients()
		{
		}

		public virtual void OnHospitalCloseForPatients()
		{
		}

		public virtual void SetReserved(bool reserved)
		{
		}

		public virtual bool GetReserved()
		{
			return false;
		}

		public virtual bool ShouldMoveToNewWorkspace()
		{
			return false;
		}

	}
}
