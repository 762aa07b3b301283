/*
 * Represents one object placed on a floor tile, with everything that must survive a save kept in a
 * single data object, m_state. There are three ways to build one: a new placement, a copy onto
 * another floor, or a restore from a savegame. Each attaches components according to the object's
 * database entry, and those components are later reached through GetComponent. Update runs once
 * per tick. It drives the components, makes an object attached to a character follow that
 * character, and flags the object for redraw. Most geometry helpers store offsets for the NW
 * facing and turn them by quarter steps into the object's current orientation.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

using GLib;

namespace Solrelix
{
	/// <summary>
	/// Entity for a placed object. Tags, offsets, sounds, maintenance and light settings are all
	/// read from the database entry in m_state.m_gameDBObject, so that entry must resolve on every
	/// call.
	/// </summary>
	public class TileObject : GLib.Entity
	{
		/// <summary>
		/// All persistent state. GetPersistentData hands out this very object, so the saved data
		/// and the live state are the same instance.
		/// </summary>
		public TileObjectPersistentData m_state;
		/// <summary>
		/// Cached once at the end of each constructor from the "hidden_in_build" tag; nothing in
		/// this class updates it afterwards.
		/// </summary>
		public bool m_hiddenInBuild;

		/** Build new object. */
		public TileObject(Vector2i position, Department department, GameDBObject objectType, Direction orientation, Color materialColor, Floor floor)
            : base(null, 72u)
		{
			// Light starts in the type's automatic setting. User, owner, wear and the other fields
			// keep the data class's defaults.
			m_state = new TileObjectPersistentData
			{
				m_position = position,
				m_floorIndex = floor.m_floorIndex,
				m_department = department,
				m_gameDBObject = objectType,
				m_orientation = orientation,
				m_lightEnabled = objectType.LightAutomatic,
				m_materialColor = materialColor
			};

			// Destroy looks up this GridComponent to remove the object from the floor grid, and
			// this constructor is the one that registers it.
			AddComponent(new GridComponent(this));
			GetComponent<GridComponent>().SetGridPosition(m_state.m_position);

			// Animation properties are cached for the starting orientation. The Orientation setter
			// and Update re-cache them whenever the facing changes.
			AnimatedObjectComponent animatedComponent = new AnimatedObjectComponent(this);
			AddComponent(animatedComponent);
			animatedComponent.CacheAnimationProperties(orientation);

			// Only types with an 8-direction animation controller get this component. While it
			// exists, Update marks the object dirty on every tick that is not spent following a
			// character.
			if (m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef != null)
			{
				AddComponent(new AnimModelComponent(this));
			}

			// A sound source is added only when at least one of the three use-sound references is
			// set. PlayStartUseSound, PlayEndUseSound, PlayLoopingSound and StopSounds all fetch
			// this component.
			if (objectType.SoundEventUseStartRef != null || objectType.SoundEventUseEndRef != null || objectType.SoundEventUseLoopRef != null)
			{
				AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
				// The tile coordinates are converted to floats. The outdoors flag is asked for
				// this tile on the object's own floor index.
				GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y)
					, MapScriptInterface.Instance.IsOutdoors(m_state.m_position, GetFloorIndex()), GetFloorIndex());
			}

			if (m_state.m_gameDBObject.Entry.Sliding)
			{
				// Sliding objects start with their move position on their own tile. Update then
				// keeps their move orientation equal to the placed orientation.
				m_state.m_movePosition = new Vector2f(m_state.m_position);
			}

			// This must come after m_state is assigned, because HasTag reads the entry through it.
			m_hiddenInBuild = HasTag("hidden_in_build");
		}

		/** Build new object from other object (when moving objects (rooms) on the map). */
		public TileObject(TileObject tileObject, Floor floor)
            : base(null, 72u)
		{
			// Only type, position, orientation and colour come from the source object, and the
			// floor index comes from the target floor. Department, user, owner, wear and the rest
			// start fresh.
			m_state = new TileObjectPersistentData();
			m_state.m_gameDBObject = tileObject.m_state.m_gameDBObject;
			m_state.m_position = tileObject.m_state.m_position;
			m_state.m_orientation = tileObject.m_state.m_orientation;
			m_state.m_floorIndex = floor.m_floorIndex;
			m_state.m_materialColor = tileObject.m_state.m_materialColor;
			// Light is reset to the type's automatic setting instead of keeping the source
			// object's current on or off state.
			m_state.m_lightEnabled = tileObject.m_state.m_gameDBObject.Entry.LightAutomatic;
		
			// The sound check reads the source object's entry. That is the same type just copied
			// into m_state, so both constructors decide the same way.
			if (tileObject.m_state.m_gameDBObject.Entry.SoundEventUseStartRef != null || tileObject.m_state.m_gameDBObject.Entry.SoundEventUseEndRef != null || tileObject.m_state.m_gameDBObject.Entry.SoundEventUseLoopRef != null)
			{
				AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
				GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y)
					, MapScriptInterface.Instance.IsOutdoors(m_state.m_position, GetFloorIndex()), GetFloorIndex());
			}

			if (m_state.m_gameDBObject.Entry.Sliding)
			{
				m_state.m_movePosition = new Vector2f(m_state.m_position);
			}

			m_hiddenInBuild = HasTag("hidden_in_build");
		}
		
		/** Build object from savegame data. */
		public TileObject(TileObjectPersistentData stateData, Floor floor)
		{
			// The savegame data is adopted directly, not copied, so every later change made
			// through this object writes into that same data.
			m_state = stateData;

			// Make sure the gamedb entry exists to avoid crashes.
			if (stateData.m_gameDBObject.IsDeleted)
			{
				Debug.LogError("Invalid object type turns into a red box! " + stateData.m_gameDBObject.m_id + " at " + m_state.m_position);
				// The deleted type is swapped for the error-marker entry so that every later Entry
				// lookup on this object still resolves. The log line records the old id and the
				// tile.
				stateData.m_gameDBObject = Database.Instance.GetEntry<GameDBObject>("OBJECT_ERROR_MARKER");
			}

			// Only automatic-light types are forced on. For other types the saved m_lightEnabled
			// value is kept.
			if (stateData.m_gameDBObject.Entry.LightAutomatic)
			{
				m_state.m_lightEnabled = true;
			}

			if (stateData.m_gameDBObject.Entry.SoundEventUseStartRef != null || stateData.m_gameDBObject.Entry.SoundEventUseEndRef != null || stateData.m_gameDBObject.Entry.SoundEventUseLoopRef != null)
			{
				AddComponent(new SoundSourceComponent(this, SoundPositioning.Isometric));
				// Here the outdoors flag comes from the floor passed in, not from the map script
				// interface the other constructors use.
				GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y)
					, floor.IsOutdoors(m_state.m_position), GetFloorIndex());
			}

			// Workaround for hospitals not matching in blueprints, this should only be called for tile objects which aren't part of the blueprint
			if (stateData.m_gameDBObject.Entry.HasTag("pc") && stateData.m_workspaceOwnerDay == null && stateData.m_workspaceOwnerNight == null && Owner != null)
			{
				stateData.m_workspaceOwnerDay = Owner;
			}

			// A loop that was playing at save time is started again. PlayLoopingSound needs the
			// sound component added above, and it uses the loop reference.
			if (m_state.m_loopingSoundEvent)
			{
				PlayLoopingSound();
				// With the time multiplier at 0 the game is paused, so the restored loop is paused
				// at once to stay in step with time.
				if (GameTimeController.Instance.TimeMultiplier == 0)
				{
					GetComponent<SoundSourceComponent>().SetPaused(true);
				}
			}

			m_hiddenInBuild = HasTag("hidden_in_build");
		}

		/// <summary>
		/// Returns the live state object itself, not a snapshot.
		/// </summary>
		public override object GetPersistentData()
		{
			return m_state;
		}

		public override void Destroy()
		{
			GridComponent grid = GetComponent<GridComponent>();
			// The grid object is taken off its floor's grid before the base teardown runs, so the
			// floor no longer lists this entity.
			Hospital.Instance.m_floors[GetFloorIndex()].m_grid.RemoveGridObject(grid);
            base.Destroy();
		}

		public override void Update(int updateCount, float deltaTime)
		{
			// Every component is updated first, in list order, before the attachment logic reads
			// their state.
			for (int i = 0; i < this.m_components.Count; i++)
				this.m_components[i].MultiUpdate(updateCount, deltaTime);

			if (m_state.m_attachedToCharacter)
			{
				// An attached object whose user has gone is detached. The early return also skips
				// the redraw checks and the sliding orientation step for this tick.
				if (m_state.m_user == null)
				{
					LogWarning("Broken attached object!");
					m_state.m_attachedToCharacter = false;
					return;
				}

				// The character's facing is read from its animation model and then mapped through
				// this type's attachment direction. If that direction is unset, the result is
				// None.
				Direction characterDir = m_state.m_user.GetEntity().GetComponent<AnimModelComponent>().m_state.m_direction;
				m_state.m_moveOrientation = TransformAttachmentOrientation(characterDir);

				if (GetComponent<AnimatedObjectComponent>() != null)
				{
					GetComponent<AnimatedObjectComponent>().CacheAnimationProperties(m_state.m_moveOrientation);
				}

				// Move position is the character's walk position plus the attachment offset turned
				// by the character's facing. For example, offset (0.5, 0) with the character
				// facing NE gives (0, 0.5), which is then added to the walk position.
				m_state.m_movePosition = m_state.m_user.GetEntity().GetComponent<WalkComponent>().m_state.m_currentPosition
					.add(TransformOffsetForDirection(GetCharacterAttachmentOffset(), characterDir));

				// Update sound position.
				if (GetComponent<SoundSourceComponent>() != null)
				{
					// The sound follows the moving position, but the outdoors test still uses the
					// object's stored tile.
					GetComponent<SoundSourceComponent>().SetPosition(new Vector2f(m_state.m_movePosition.m_x, m_state.m_movePosition.m_y)
						, MapScriptInterface.Instance.IsOutdoors(m_state.m_position, GetFloorIndex()), GetFloorIndex());
				}

				SetDirty(true);
			}
			else
			{
				if (GetComponent<AnimModelComponent>() != null)
				{
					SetDirty(true);
				}
			}

			if ((SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING) &&
				(m_state.m_user != null || m_state.m_owner != null))
			{
				// In the object-users debug mode or in building view, any object with a user or an
				// owner is redrawn every tick.
				SetDirty(true);
			}

			// Set use orientation for sliding objects
			if (m_state.m_gameDBObject.Entry.Sliding)
			{
				// Sliding objects never keep a separate move facing; it is reset to the placed
				// orientation every tick.
				m_state.m_moveOrientation = m_state.m_orientation;
			}
		}

		/** User property. */

		public Entity User
		{
			get
			{
				// Resolves the stored user reference to its entity.
				return m_state.m_user.GetEntity();
			}
			// Replacing one user with a different non-null user only logs a warning and still goes
			// ahead. Setting null clears the user silently.
			set
			{
				// Debug
				if (m_state.m_user != null && value != null && m_state.m_user != value)
				{
					LogWarning("Overwriting user of object (" + m_state.m_user + " -> " + value.GetEntityID() + ")");
				}

				m_state.m_user = value;
				SetDirtyAll();
			}
		}

		public Entity Owner
		{
			get
			{
				// Resolves the stored owner reference to its entity.
				return m_state.m_owner.GetEntity();
			}
			// Same rules as User: a warning when a different non-null owner is replaced, and no
			// warning when the owner is cleared with null.
			set
			{
				// Debug
				if (m_state.m_owner != null && value != null && m_state.m_owner != value)
				{
					LogWarning("Overwriting owner of object (" + m_state.m_owner + " -> " + value.GetEntityID() + ")");
				}

				m_state.m_owner = value;
				SetDirtyAll();
			}
		}

		/// <summary>
		/// Any shift other than DAY reads the night owner. The result is null when no owner is set
		/// for that shift.
		/// </summary>
		public Entity GetWorkspaceOwner(Shift shift)
		{
			if (shift == Shift.DAY)
			{
				if (m_state.m_workspaceOwnerDay == null)
				{
					return null;
				}
				return m_state.m_workspaceOwnerDay.GetEntity();
			}
			else
			{
				if (m_state.m_workspaceOwnerNight == null)
				{
					return null;
				}
				return m_state.m_workspaceOwnerNight.GetEntity();
			}
		}

		public Direction Orientation
		{
			get
			{
				return m_state.m_orientation;
			}
			set
			{
				// Side effects run only on a real change. The assignment and SetDirtyAll below run
				// even when the value is the same.
				if (m_state.m_orientation != value)
				{
					// Reset cached animation properties.
					if (GetComponent<AnimatedObjectComponent>() != null)
					{
						GetComponent<AnimatedObjectComponent>().CacheAnimationProperties(value);
					}

					// Set floor tile dirty to repath objects.
					Floor floor = Hospital.Instance.m_floors[GetFloorIndex()];
					// Flags the floor's tile entry at the object's position, not the object
					// itself.
					floor.m_tileObjects[m_state.m_position.m_x, m_state.m_position.m_y].SetDirty(true);
				}

				m_state.m_orientation = value;
				SetDirtyAll();
			}
		}

		/// <summary>
		/// Does nothing outside the object-users debug mode and building view. A part of a
		/// composite asks its parent to dirty all parts, so the whole composite redraws together.
		/// </summary>
		private void SetDirtyAll()
		{
			if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING)
			{
				if (m_state.m_compositeParent != null)
				{
					m_state.m_compositeParent.GetEntity().DirtyAllParts(null);
				}
				else
				{
					SetDirty(true);
				}
			}
		}

		public bool HasTag(string tag)
		{
			// A type with no tag array has no tags at all.
			if (m_state.m_gameDBObject.Entry.Tags == null)
			{
				return false;
			}

			// Matching uses string equality, so tags must match exactly, including case.
			return Array.IndexOf(m_state.m_gameDBObject.Entry.Tags, tag) > -1;
		}

		/// <summary>
		/// Returns true on the first match. An empty input array returns false.
		/// </summary>
		public bool HasAnyTag(string[] tags)
		{
			if (m_state.m_gameDBObject.Entry.Tags == null)
			{
				return false;
			}
			foreach (string tag in tags)
			{
				if (Array.IndexOf(m_state.m_gameDBObject.Entry.Tags, tag) > -1)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// An empty input array returns true when the type has a tag array, but false when the tag
		/// array is null.
		/// </summary>
		public bool HasAllTags(string[] tags)
		{
			if (m_state.m_gameDBObject.Entry.Tags == null)
			{
				return false;
			}
			foreach (string tag in tags)
			{
				if (Array.IndexOf(m_state.m_gameDBObject.Entry.Tags, tag) == -1)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each facing has its own pair of float offsets in the entry, added to the tile position.
		/// Any other direction gives the bare tile position.
		/// </summary>
		public Vector2f GetDefaultUsePosition()
		{
			switch (m_state.m_orientation)
			{
			case Direction.NW:
				float xOffsetNW = m_state.m_gameDBObject.Entry.UseOffsetXNW;
				float yOffsetNW = m_state.m_gameDBObject.Entry.UseOffsetYNW;
				return new Vector2f(m_state.m_position.m_x + xOffsetNW, m_state.m_position.m_y + yOffsetNW);
			case Direction.NE:
				float xOffsetNE = m_state.m_gameDBObject.Entry.UseOffsetXNE;
				float yOffsetNE = m_state.m_gameDBObject.Entry.UseOffsetYNE;
				return new Vector2f(m_state.m_position.m_x + xOffsetNE, m_state.m_position.m_y + yOffsetNE);
			case Direction.SE:
				float xOffsetSE = m_state.m_gameDBObject.Entry.UseOffsetXSE;
				float yOffsetSE = m_state.m_gameDBObject.Entry.UseOffsetYSE;
				return new Vector2f(m_state.m_position.m_x + xOffsetSE, m_state.m_position.m_y + yOffsetSE);
			case Direction.SW:
				float xOffsetSW = m_state.m_gameDBObject.Entry.UseOffsetXSW;
				float yOffsetSW = m_state.m_gameDBObject.Entry.UseOffsetYSW;
				return new Vector2f(m_state.m_position.m_x + xOffsetSW, m_state.m_position.m_y + yOffsetSW);
			default:
				return new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y);
			}
		}

		/// <summary>
		/// Uses the move position and move orientation, which Update keeps current for attached and
		/// sliding objects.
		/// </summary>
		public Vector2f GetMoveUsePosition()
		{
			return GetAttachedCharacterPosition(m_state.m_movePosition, m_state.m_moveOrientation);
		}

		/// <summary>
		/// Uses the placed tile and orientation, so it ignores any movement.
		/// </summary>
		public Vector2f GetLyingPosition()
		{
			return GetAttachedCharacterPosition(new Vector2f(m_state.m_position), m_state.m_orientation);
		}

		/// <summary>
		/// The entry stores a separate offset pair for each facing, so nothing is rotated here. For
		/// example, position (3, 4) facing NE with offsets (0.5, -0.2) gives (3.5, 3.8).
		/// </summary>
		public Vector2f GetAttachedCharacterPosition(Vector2f position, Direction orientation)
		{

			switch (orientation)
			{
			case Direction.NW:
				float xOffsetNW = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXNW;
				float yOffsetNW = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYNW;
				return new Vector2f(position.m_x + xOffsetNW, position.m_y + yOffsetNW);
			case Direction.NE:
				float xOffsetNE = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXNE;
				float yOffsetNE = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYNE;
				return new Vector2f(position.m_x + xOffsetNE, position.m_y + yOffsetNE);
			case Direction.SE:
				float xOffsetSE = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXSE;
				float yOffsetSE = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYSE;
				return new Vector2f(position.m_x + xOffsetSE, position.m_y + yOffsetSE);
			case Direction.SW:
				float xOffsetSW = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetXSW;
				float yOffsetSW = m_state.m_gameDBObject.Entry.AttachedCharacterOffsetYSW;
				return new Vector2f(position.m_x + xOffsetSW, position.m_y + yOffsetSW);
			default:
				return new Vector2f(position.m_x, position.m_y);
			}
		}

		/** Returns position in world coordinates where the character should be while close to the object (and with object unused). */
		public Vector2f GetDefaultAttachedCharacterPosition()
		{
			// The entry has one offset pair that is rotated by hand: NW uses (x, y), NE (-y, x),
			// SE (-x, -y), SW (y, -x). This is the same rotation as TransformOffsetForDirection.
			// For example, offset (1, 0.5) facing SE gives (-1, -0.5).
			switch (TransformAttachmentOrientation(m_state.m_orientation))
			{
			case Direction.NW:
				float xOffsetNW = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
				float yOffsetNW = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
				return new Vector2f(m_state.m_position.m_x + xOffsetNW, m_state.m_position.m_y + yOffsetNW);
			case Direction.NE:
				float xOffsetNE = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
				float yOffsetNE = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
				return new Vector2f(m_state.m_position.m_x + xOffsetNE, m_state.m_position.m_y + yOffsetNE);
			case Direction.SE:
				float xOffsetSE = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
				float yOffsetSE = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
				return new Vector2f(m_state.m_position.m_x + xOffsetSE, m_state.m_position.m_y + yOffsetSE);
			case Direction.SW:
				float xOffsetSW = m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY;
				float yOffsetSW = -m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX;
				return new Vector2f(m_state.m_position.m_x + xOffsetSW, m_state.m_position.m_y + yOffsetSW);
			default:
				return new Vector2f(m_state.m_position.m_x, m_state.m_position.m_y);
			}
		}

		public Vector2i GetDefaultUseTile()
		{
			// The tile directly in front of the facing. For example, a NW-facing object at (5, 5)
			// gives (4, 5).
			return GetDefaultUsePositionForDirection(m_state.m_position, m_state.m_orientation);
		}

		public Vector2i GetDefaultStretcherTile()
		{
			// The stretcher tile sits two tiles out and one to the side. For example, NW at (10,
			// 10) gives (11, 8).
			switch (m_state.m_orientation)
			{
			case Direction.NW:
				return m_state.m_position + new Vector2i(1, -2);
			case Direction.NE:
				return m_state.m_position + new Vector2i(2, 1);
			case Direction.SE:
				return m_state.m_position + new Vector2i(-1, 2);
			case Direction.SW:
				return m_state.m_position + new Vector2i(-2, -1);
			default:
				return m_state.m_position;
			}
		}

		/// <summary>
		/// A static copy of the table above for callers that have only a position. The two tables
		/// must be changed together.
		/// </summary>
		public static Vector2i GetDefaultStretcherTile(Vector2i position, Direction orientation)
		{
			switch (orientation)
			{
			case Direction.NW:
				return position + new Vector2i(1, -2);
			case Direction.NE:
				return position + new Vector2i(2, 1);
			case Direction.SE:
				return position + new Vector2i(-1, 2);
			case Direction.SW:
				return position + new Vector2i(-2, -1);
			default:
				return position;
			}
		}

		public Direction GetDefaultStretcherOrientation()
		{
			// One quarter step clockwise, NW→NE→SE→SW→NW, the same step TransformOrientation
			// applies for an NE placement.
			switch (m_state.m_orientation)
			{
			case Direction.NW:
				return Direction.NE;
			case Direction.NE:
				return Direction.SE;
			case Direction.SE:
				return Direction.SW;
			case Direction.SW:
				return Direction.NW;
			default:
				return Direction.None;
			}
		}

		public Vector2i GetOppositeUseTile()
		{
			// The neighbour on the opposite side. For example, a NW-facing object at (5, 5) gives
			// (6, 5). An unknown orientation returns ZERO_VECTOR, not the object's own tile.
			switch (m_state.m_orientation)
			{
			case Direction.NW:
				return GetDefaultUsePositionForDirection(m_state.m_position, Direction.SE);
			case Direction.NE:
				return GetDefaultUsePositionForDirection(m_state.m_position, Direction.SW);
			case Direction.SE:
				return GetDefaultUsePositionForDirection(m_state.m_position, Direction.NW);
			case Direction.SW:
				return GetDefaultUsePositionForDirection(m_state.m_position, Direction.NE);
			default:
				return Vector2i.ZERO_VECTOR;
			}
		}

		/** Returns the used rotation by the parent. */
		public Direction GetUseOrientation()
		{
			// Defaults to NW when the entry gives no direction. The name is parsed without regard
			// to case, and a name that is not in Direction makes Enum.Parse throw.
			Direction useDirection = Direction.NW;
			if (m_state.m_gameDBObject.Entry.UseDirection != null)
			{
				useDirection = (Direction)Enum.Parse(typeof(Direction), m_state.m_gameDBObject.Entry.UseDirection, true);
			}

			// Turns the type's local use direction into world space by the placed orientation.
			return TransformOrientation(useDirection);
		}

		/// <summary>
		/// Same parse as GetUseOrientation, but without the placement rotation.
		/// </summary>
		public Direction GetUseOrientationUntransformed()
		{
			Direction useDirection = Direction.NW;
			if (m_state.m_gameDBObject.Entry.UseDirection != null)
			{
				useDirection = (Direction)Enum.Parse(typeof(Direction), m_state.m_gameDBObject.Entry.UseDirection, true);
			}

			return useDirection;
		}

		public Direction AttachedCharacterDirectionUntransformed()
		{
			// Defaults to NW when the entry names no attached-character direction; otherwise the
			// same case-insensitive parse is used.
			Direction useDirection = Direction.NW;
			if (m_state.m_gameDBObject.Entry.AttachedCharacterDirection != null)
			{
				useDirection = (Direction)Enum.Parse(typeof(Direction), m_state.m_gameDBObject.Entry.AttachedCharacterDirection, true);
			}

			return useDirection;
		}

		public Direction TransformOrientation(Direction useOrientation)
		{
			return TransformOrientation(m_state.m_orientation, useOrientation);
		}

		/// <summary>
		/// Turns useOrientation by the number of clockwise quarter steps that localOrientation lies
		/// from NW: NW 0, NE 1, SE 2, SW 3. For example, local SE with use NE gives SW. Any input
		/// outside the four facings gives None.
		/// </summary>
		public static Direction TransformOrientation(Direction localOrientation, Direction useOrientation)
		{
			switch (localOrientation)
			{
			case Direction.NW:
				{
					return useOrientation;
				}

			case Direction.NE:
				{
					switch (useOrientation)
					{
					case Direction.NW: return Direction.NE;
					case Direction.NE: return Direction.SE;
					case Direction.SE: return Direction.SW;
					case Direction.SW: return Direction.NW;
					default: break;
					}
					break;
				}

			case Direction.SE:
				{
					switch (useOrientation)
					{
					case Direction.NW: return Direction.SE;
					case Direction.NE: return Direction.SW;
					case Direction.SE: return Direction.NW;
					case Direction.SW: return Direction.NE;
					default:break;
					}
					break;
				}

			case Direction.SW:
				{
					switch (useOrientation)
					{
					case Direction.NW: return Direction.SW;
					case Direction.NE: return Direction.NW;
					case Direction.SE: return Direction.NE;
					case Direction.SW: return Direction.SE;
					default: break;
					}
					break;
				}

			default: break;
			}

			return Direction.None;
		}

		public Direction TransformAttachmentOrientation(Direction useOrientation)
		{
			// Same rotation table as TransformOrientation, but the base turn comes from the type's
			// AttachedToCharacterDirection, not from the placement.
			switch (m_state.m_gameDBObject.Entry.AttachedToCharacterDirection)
			{
				case Direction.NW:
				{
					return useOrientation;
				}

				case Direction.NE:
				{
					switch (useOrientation)
					{
						case Direction.NW: return Direction.NE;
						case Direction.NE: return Direction.SE;
						case Direction.SE: return Direction.SW;
						case Direction.SW: return Direction.NW;
						default: break;
					}
					break;
				}

				case Direction.SE:
				{
					switch (useOrientation)
					{
						case Direction.NW: return Direction.SE;
						case Direction.NE: return Direction.SW;
						case Direction.SE: return Direction.NW;
						case Direction.SW: return Direction.NE;
						default:break;
					}
					break;
				}

				case Direction.SW:
				{
					switch (useOrientation)
					{
						case Direction.NW: return Direction.SW;
						case Direction.NE: return Direction.NW;
						case Direction.SE: return Direction.NE;
						case Direction.SW: return Direction.SE;
						default: break;
					}
					break;
				}

				default: break;
			}

			// Reached when that direction is not one of the four. Update then passes None on, and
			// the offset transform leaves the offset unrotated.
			LogWarning("AttachedToCharacterDirection not set");
			return Direction.None;
		}

		public Direction GetOppositeUseOrientation()
		{
			// Flips the world-space use orientation: NW↔SE and NE↔SW.
			switch (GetUseOrientation())
			{
			case Direction.NW:
				return Direction.SE;
			case Direction.NE:
				return Direction.SW;
			case Direction.SE:
				return Direction.NW;
			case Direction.SW:
				return Direction.NE;
			default:
				return Direction.None;
			}
		}

		public Direction GetAccessOrientation(Vector2i accessPosition)
		{
			return GetAccessOrientation(accessPosition, m_state.m_position);
		}

		public static Direction GetAccessOrientation(Vector2i accessPosition, Vector2i position)
		{
			// "vertical" is true when the x distance is strictly greater than the y distance, so
			// ties fall to the y branches. For example, access (3, 5) against position (5, 5)
			// gives NW, access (5, 3) gives NE, and the object's own tile gives NE.
			bool vertical = Math.Abs(accessPosition.m_x - position.m_x) > Math.Abs(accessPosition.m_y - position.m_y);
			if (vertical == false && accessPosition.m_y <= position.m_y)
			{
				return Direction.NE;
			}
			if (vertical == false && accessPosition.m_y > position.m_y)
			{
				return Direction.SW;
			}
			if (accessPosition.m_x <= position.m_x && vertical == true)
			{
				return Direction.NW;
			}
			if (accessPosition.m_x > position.m_x && vertical == true)
			{
				return Direction.SE;
			}
			return Direction.None;
		}

		/// <summary>
		/// Unit steps: NW (-1, 0), NE (0, -1), SE (1, 0), SW (0, 1). These match the sides
		/// GetAccessOrientation reports.
		/// </summary>
		public static Vector2i GetDefaultUsePositionForDirection(Vector2i position, Direction orientation)
		{
			switch (orientation)
			{
			case Direction.NW:
				return position + new Vector2i(-1, 0);
			case Direction.NE:
				return position + new Vector2i(0, -1);
			case Direction.SE:
				return position + new Vector2i(1, 0);
			case Direction.SW:
				return position + new Vector2i(0, 1);
			default:
				return position;
			}
		}

		/// <summary>
		/// Rotates a local offset that is defined for NW: NE maps (x, y) to (-y, x), SE negates
		/// both values, and SW maps to (y, -x). For example, (1, 0) with NE becomes (0, 1).
		/// </summary>
		public static Vector2i TransformUsePositionForDirection(Vector2i position, Direction orientation)
		{
			switch (orientation)
			{
			case Direction.NW:
				return position;
			case Direction.NE:
				return new Vector2i(-position.m_y, position.m_x);
			case Direction.SE:
				return new Vector2i(-position.m_x, -position.m_y);
			case Direction.SW:
				return new Vector2i(position.m_y, -position.m_x);
			default:
				return position;
			}
		}

		/// <summary>
		/// Float version of the same rotation, used for scaled access positions.
		/// </summary>
		public static Vector2f TransformUsePositionForDirection(Vector2f position, Direction orientation)
		{
			switch (orientation)
			{
			case Direction.NW:
				return position;
			case Direction.NE:
				return new Vector2f(-position.m_y, position.m_x);
			case Direction.SE:
				return new Vector2f(-position.m_x, -position.m_y);
			case Direction.SW:
				return new Vector2f(position.m_y, -position.m_x);
			default:
				return position;
			}
		}

		/// <summary>
		/// Same formula again, used by Update for character attachment offsets.
		/// </summary>
		public static Vector2f TransformOffsetForDirection(Vector2f position, Direction orientation)
		{
			switch (orientation)
			{
			case Direction.NW:
				return position;
			case Direction.NE:
				return new Vector2f(-position.m_y, position.m_x);
			case Direction.SE:
				return new Vector2f(-position.m_x, -position.m_y);
			case Direction.SW:
				return new Vector2f(position.m_y, -position.m_x);
			default:
				return position;
			}
		}

		/** True if the specified position is a valid access position for this object and the position doesn't have a blocking object. */
		public bool CanBeAccessedFrom(Vector2i position, Floor floor)
		{
			// Check default access slots.
			if (m_state.m_gameDBObject.Entry.AccessPositions != null && m_state.m_gameDBObject.Entry.AccessPositions.Length > 0)
			{
				// Each listed access slot is rotated into place, and the slot counts only when no
				// blocking object stands on it.
				foreach (Vector2i pos in m_state.m_gameDBObject.Entry.AccessPositions)
				{
					Vector2i t = m_state.m_position + TransformUsePositionForDirection(pos, m_state.m_orientation);

					if (t == position && floor.IsAnyBlockingObjectAt(t) == false)
					{
						return true;
					}
				}
			}
			else if (m_state.m_gameDBObject.Entry.AccessPositions == null)
			{
				// The default front tile is used only when the list is null. An empty but non-null
				// list skips both of these checks.
				if (position == GetDefaultUseTile() && floor.IsAnyBlockingObjectAt(GetDefaultUseTile()) == false)
				{
					return true;
				}
			}


			// Check connected slot access.
			if (m_state.m_gameDBObject.Entry.ConnectedSlots != null && m_state.m_gameDBObject.Entry.ConnectedSlots.Length > 0)
			{
				// Connected slots are accepted without any blocking check.
				foreach (GameDBConnectedSlot connectedSlot in m_state.m_gameDBObject.Entry.ConnectedSlots)
				{
					Vector2i t = m_state.m_position + TransformUsePositionForDirection(new Vector2i(connectedSlot.PositionX, connectedSlot.PositionY), m_state.m_orientation);

					if (t == position)
					{
						return true;
					}
				}
			}

			// Don't check blocking for this object.
			if (m_state.m_gameDBObject.Entry.NotInteractable)
			{
				// Non-interactable types accept any position once the checks above fail.
				return true;
			}

			return false;
		}

		public void ReduceDurability(float ammount)
		{
			// Types without maintenance never gather wear.
			if (m_state.m_gameDBObject.Entry.RequiresMaintenance)
			{
				m_state.m_wear += ammount;
				// Wear is capped at 100. For example, 95 plus 10 becomes 100.
				m_state.m_wear = Math.Min(m_state.m_wear, 100.0f);
				SetDirty(true);
			}
		}

		public void Repair()
		{
			if (m_state.m_gameDBObject.Entry.RequiresMaintenance)
			{
				m_state.m_wear = 0.0f;
				SetDirty(true);
			}
		}

		/** Wear above 50%. */
		public bool NeedsMaintenance()
		{
			// The threshold is inclusive and set at half of Durability. For example, Durability 80
			// needs maintenance from wear 40 and counts as broken from wear 80.
			return m_state.m_gameDBObject.Entry.RequiresMaintenance && m_state.m_wear >= m_state.m_gameDBObject.Entry.Durability * 0.5f;
		}

		/** Wear above 100% */
		public bool IsBroken()
		{
			return m_state.m_gameDBObject.Entry.RequiresMaintenance && m_state.m_wear >= m_state.m_gameDBObject.Entry.Durability;
		}

		/** Whether placing this object is allowed. */
		public bool IsValid()
		{
			// This class only reads the stored validity; it never computes it.
			return m_state.m_placementValidity == PlacementValidationResult.ALLOWED;
		}

		public bool HasLight()
		{
			// A type whose range is 0 or less never gives light, whatever the enabled flag says.
			return m_state.m_gameDBObject.Entry.LightRange > 0 && m_state.m_lightEnabled;
		}

		public void SetLightEnabled(bool enabled)
		{
			// After the flag changes, the room tile at the object's position recalculates its
			// light. When that tile entry is null, only the flag changes.
			Floor floor = Hospital.Instance.m_floors[GetFloorIndex()];
			m_state.m_lightEnabled = enabled;
			if (floor.m_roomTiles[m_state.m_position.m_x, m_state.m_position.m_y] != null)
 			{
				floor.m_roomTiles[m_state.m_position.m_x, m_state.m_position.m_y].UpdateLightLevel(floor);
			}
		}

		public override string ToString()
		{
			return "" + GetEntityID() + " " + m_state.m_gameDBObject.Entry.DatabaseID;
		}

		public void PlayStartUseSound()
		{
			// Plays only when the type has a start sound.
			if (m_state.m_gameDBObject.Entry.SoundEventUseStartRef != null)
			{
				GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBObject.Entry.SoundEventUseStartRef.Entry, SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
			}
		}

		public void PlayEndUseSound()
		{
			// Plays only when the type has an end sound.
			if (m_state.m_gameDBObject.Entry.SoundEventUseEndRef != null)
			{
				GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBObject.Entry.SoundEventUseEndRef.Entry, SoundEventCategory.SFX, 1.0f, 0.0f, true, false);
			}
		}

		public void PlayLoopingSound()
		{
			// The flag is recorded so that the savegame constructor restarts the loop on load.
			GetComponent<SoundSourceComponent>().PlaySoundEvent(m_state.m_gameDBObject.Entry.SoundEventUseLoopRef.Entry, SoundEventCategory.SFX, 1.0f, 0.0f, false, true);
			m_state.m_loopingSoundEvent = true;
		}

		public void StopSounds()
		{
			GetComponent<SoundSourceComponent>().Stop();
			// Clears the flag so a loaded save does not restart the loop.
			m_state.m_loopingSoundEvent = false;
		}

		public bool IsAttachedToCharacter()
		{
			return m_state.m_attachedToCharacter;
		}

		public void SetAttachedToCharacter(bool attached)
		{
			// Update follows m_user only while this flag is set, and it clears the flag itself if
			// the user is gone.
			m_state.m_attachedToCharacter = attached;
			SetDirty(true);
		}

		/** Easy indexing query. */
		public int GetFloorIndex()
		{
			return m_state.m_floorIndex;
		}

		public Vector2f GetCharacterAttachmentOffset()
		{
			// Returns the unrotated entry offset; Update rotates it by the character's facing.
			return new Vector2f(m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetX, m_state.m_gameDBObject.Entry.AttachedToCharacterOffsetY);
		}

		public Vector2i GetAccessTile(int index)
		{
			// The index must lie within AccessPositions, and that array must not be null.
			Vector2i pos = m_state.m_gameDBObject.Entry.AccessPositions[index];
			Vector2i position = m_state.m_position + TransformUsePositionForDirection(pos, m_state.m_orientation);
			return position;
		}

		public Vector2f GetAccessPosition(int index, float distance, float sideOffset = 0.0f)
		{
			Vector2i pos = m_state.m_gameDBObject.Entry.AccessPositions[index];
			// Only x is scaled by distance, and sideOffset is added to y without scaling, before
			// the rotation. For example, slot (1, 0) with distance 0.6 and sideOffset 0.2, facing
			// NW at (4, 4), gives (4.6, 4.2).
			Vector2f position = new Vector2f(m_state.m_position).add(TransformUsePositionForDirection(new Vector2f(pos.m_x * distance, pos.m_y + sideOffset), m_state.m_orientation));
			return position;
		}

		/** Returns null if no part of the composite has the specified tag */
		public TileObject GetPartWithTag(string tag)
		{
			// The object's own tags are checked before the composite's parts, so it wins over any
			// other tagged part.
			if (m_state.m_gameDBObject.Entry.HasTag(tag))
			{
				return this;
			}

			if (m_state.m_compositeParent != null)
			{
				// Returns the first tagged part in the parent's stored part order.
				foreach(EntityIDPointer<TileObject> pointer in m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_parts)
				{
					if (pointer.GetEntity().m_state.m_gameDBObject.Entry.HasTag(tag))
					{
						return pointer.GetEntity();
					}
				}
			}

			return null;
		}

		/** Getting connected object if any. */
		public TileObject GetConnectedSlotObject(int index)
		{
			// Returns null when there are no slots or the index is beyond the last slot.
			if (m_state.m_gameDBObject.Entry.ConnectedSlots == null || ! (m_state.m_gameDBObject.Entry.ConnectedSlots.Length > index))
			{
				return null;
			}
			
			Floor floor = Hospital.Instance.m_floors[GetFloorIndex()];

			GameDBConnectedSlot slot = m_state.m_gameDBObject.Entry.ConnectedSlots[index];
			// The slot offset is rotated by the current orientation and then the centre object on
			// that tile is looked up.
			Vector2i pos = m_state.m_position + TransformUsePositionForDirection(new Vector2i(slot.PositionX, slot.PositionY), Orientation);

			if (floor.m_tileObjects[pos.m_x, pos.m_y].m_centerObject != null)
			{
				return floor.m_tileObjects[pos.m_x, pos.m_y].m_centerObject;
			}

			return null;
		}

		public float GetDirectionalZOffset()
		{
			// Each facing reads its own Z offset from the entry; any other direction gives 0.
			switch (Orientation)
			{
				case Direction.NE:
				{
					return m_state.m_gameDBObject.Entry.OffsetZNE;
				}

				case Direction.SW:
				{
					return m_state.m_gameDBObject.Entry.OffsetZSW;
				}

				case Direction.SE:
				{
					return m_state.m_gameDBObject.Entry.OffsetZSE;
				}

				case Direction.NW:
				{
					return m_state.m_gameDBObject.Entry.OffsetZNW;
				}
			}

			return 0.0f;
		}

		/** Missing requirements for the activity of the object to run. */
		public void ClearMissingRequirements()
		{
			// The list is created lazily and reused afterwards, so lists already handed out by
			// GetMissingRequirements are emptied too.
			if (m_state.m_missingRequirements == null)
			{
				m_state.m_missingRequirements = new List<string>();
			}
			else
			{
				m_state.m_missingRequirements.Clear();
			}
		}

		public List<string> GetMissingRequirements()
		{
			// Returns the live list, so callers add requirements straight into the persistent
			// state.
			if (m_state.m_missingRequirements == null)
			{
				m_state.m_missingRequirements = new List<string>();
			}
			return m_state.m_missingRequirements;
		}
	}
}
