/*
 * Keeps up to six objects on one tile: a center object, an attachment object and four corner
 * objects. UpdateAllObjects advances each occupied slot, passes each object's dirty flag up to
 * this entity and recomputes the light flag. The query methods refill one shared list and return
 * it, so each call overwrites the result of the previous one. Occupancy changes through
 * RemoveObject, which also marks the tile dirty.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
	public class TileObjects : Entity
	{
		/// <summary>
		/// Side code that GetObjectForSide maps to m_attachmentObject.
		/// </summary>
		public const int ATTACHED_OBJECT_SIDE = 9;

		public const int BACK_OBJECT_SIDE = 10;

		/// <summary>
		/// Any of the six slots may be null, and every method here checks a slot for null before it
		/// touches it.
		/// </summary>
		public TileObject m_centerObject;

		public TileObject m_attachmentObject;

		public TileObject m_ObjectNW;

		public TileObject m_ObjectNE;

		public TileObject m_ObjectSE;

		public TileObject m_ObjectSW;

		/// <summary>
		/// Rebuilt on every UpdateAllObjects call. It is reset to false first, so it only reflects
		/// the objects present during the latest update.
		/// </summary>
		public bool m_hasLight;

		/// <summary>
		/// Shared result buffer for the query methods, sized 6 to fit all slots without growing.
		/// Callers must copy the contents before making another query call on this tile.
		/// </summary>
		private readonly List<TileObject> m_queryList = new List<TileObject>(6);

		public TileObjects(Vector2i position)
		{
		}

		/// <summary>
		/// Updates the slots in a fixed order: center, attachment, NW, NE, SE, SW. Empty slots are
		/// skipped.
		/// </summary>
		public void UpdateAllObjects(int updateCount, float deltaTime)
		{
			// The reset comes before the slot checks so that a light removed since the last update
			// no longer keeps the flag set.
			this.m_hasLight = false;
			if (this.m_centerObject != null)
			{
				this.m_centerObject.Update(updateCount, deltaTime);
				// The dirty flag moves upward: the tile is marked dirty and the object's own flag
				// is cleared, so one change triggers one tile refresh instead of repeating every
				// update.
				if (this.m_centerObject.IsDirty())
				{
					base.SetDirty(true);
					this.m_centerObject.SetDirty(false);
				}
				if (this.m_centerObject.HasLight())
				{
					this.m_hasLight = true;
				}
			}
			if (this.m_attachmentObject != null)
			{
				this.m_attachmentObject.Update(updateCount, deltaTime);
				if (this.m_attachmentObject.IsDirty())
				{
					base.SetDirty(true);
					this.m_attachmentObject.SetDirty(false);
				}
				if (this.m_attachmentObject.HasLight())
				{
					this.m_hasLight = true;
				}
			}
			if (this.m_ObjectNW != null)
			{
				this.m_ObjectNW.Update(updateCount, deltaTime);
				if (this.m_ObjectNW.IsDirty())
				{
					base.SetDirty(true);
					this.m_ObjectNW.SetDirty(false);
				}
				if (this.m_ObjectNW.HasLight())
				{
					this.m_hasLight = true;
				}
			}
			if (this.m_ObjectNE != null)
			{
				this.m_ObjectNE.Update(updateCount, deltaTime);
				if (this.m_ObjectNE.IsDirty())
				{
					base.SetDirty(true);
					this.m_ObjectNE.SetDirty(false);
				}
				if (this.m_ObjectNE.HasLight())
				{
					this.m_hasLight = true;
				}
			}
			if (this.m_ObjectSE != null)
			{
				this.m_ObjectSE.Update(updateCount, deltaTime);
				if (this.m_ObjectSE.IsDirty())
				{
					base.SetDirty(true);
					this.m_ObjectSE.SetDirty(false);
				}
				if (this.m_ObjectSE.HasLight())
				{
					this.m_hasLight = true;
				}
			}
			if (this.m_ObjectSW != null)
			{
				this.m_ObjectSW.Update(updateCount, deltaTime);
				if (this.m_ObjectSW.IsDirty())
				{
					base.SetDirty(true);
					this.m_ObjectSW.SetDirty(false);
				}
				if (this.m_ObjectSW.HasLight())
				{
					this.m_hasLight = true;
				}
			}
		}

		/// <summary>
		/// Destroys each occupied slot. The fields keep their references afterwards, so
		/// HasAnyObject still reports those objects.
		/// </summary>
		public override void Destroy()
		{
			if (this.m_centerObject != null)
			{
				this.m_centerObject.Destroy();
			}
			if (this.m_attachmentObject != null)
			{
				this.m_attachmentObject.Destroy();
			}
			if (this.m_ObjectNW != null)
			{
				this.m_ObjectNW.Destroy();
			}
			if (this.m_ObjectNE != null)
			{
				this.m_ObjectNE.Destroy();
			}
			if (this.m_ObjectSE != null)
			{
				this.m_ObjectSE.Destroy();
			}
			if (this.m_ObjectSW != null)
			{
				this.m_ObjectSW.Destroy();
			}
		}

		/// <summary>
		/// Returns true as soon as any occupied slot's database entry lacks NonBlocking, and false
		/// for an empty tile. For example, a non-blocking center with a blocking NE object gives
		/// true.
		/// </summary>
		public bool IsAnyObjectBlocking()
		{
			return (this.m_centerObject != null && !this.m_centerObject.m_state.m_gameDBObject.Entry.NonBlocking) || (this.m_attachmentObject != null && !this.m_attachmentObject.m_state.m_gameDBObject.Entry.NonBlocking) || (this.m_ObjectNW != null && !this.m_ObjectNW.m_state.m_gameDBObject.Entry.NonBlocking) || (this.m_ObjectNE != null && !this.m_ObjectNE.m_state.m_gameDBObject.Entry.NonBlocking) || (this.m_ObjectSE != null && !this.m_ObjectSE.m_state.m_gameDBObject.Entry.NonBlocking) || (this.m_ObjectSW != null && !this.m_ObjectSW.m_state.m_gameDBObject.Entry.NonBlocking);
		}

		/// <summary>
		/// Returns the attachment and the four corners, in that order, skipping empty slots, inside
		/// the shared m_queryList.
		/// </summary>
		public List<TileObject> GetAllNonCenterObjects()
		{
			this.m_queryList.Clear();
			if (this.m_attachmentObject != null)
			{
				this.m_queryList.Add(this.m_attachmentObject);
			}
			if (this.m_ObjectNW != null)
			{
				this.m_queryList.Add(this.m_ObjectNW);
			}
			if (this.m_ObjectNE != null)
			{
				this.m_queryList.Add(this.m_ObjectNE);
			}
			if (this.m_ObjectSE != null)
			{
				this.m_queryList.Add(this.m_ObjectSE);
			}
			if (this.m_ObjectSW != null)
			{
				this.m_queryList.Add(this.m_ObjectSW);
			}
			return this.m_queryList;
		}

		/// <summary>
		/// Same order as UpdateAllObjects, with the center first, so index 0 is the center whenever
		/// one exists.
		/// </summary>
		public List<TileObject> GetAllObjects()
		{
			this.m_queryList.Clear();
			if (this.m_centerObject != null)
			{
				this.m_queryList.Add(this.m_centerObject);
			}
			if (this.m_attachmentObject != null)
			{
				this.m_queryList.Add(this.m_attachmentObject);
			}
			if (this.m_ObjectNW != null)
			{
				this.m_queryList.Add(this.m_ObjectNW);
			}
			if (this.m_ObjectNE != null)
			{
				this.m_queryList.Add(this.m_ObjectNE);
			}
			if (this.m_ObjectSE != null)
			{
				this.m_queryList.Add(this.m_ObjectSE);
			}
			if (this.m_ObjectSW != null)
			{
				this.m_queryList.Add(this.m_ObjectSW);
			}
			return this.m_queryList;
		}

		public bool HasAnyObject()
		{
			return this.m_centerObject != null || this.m_attachmentObject != null || this.m_ObjectNW != null || this.m_ObjectNE != null || this.m_ObjectSE != null || this.m_ObjectSW != null;
		}

		/// <summary>
		/// The attachment object is never included here. Center and corners are included only if
		/// their entry is not marked NotInteractable.
		/// </summary>
		public List<TileObject> GetAllAccessibleObjects()
		{
			this.m_queryList.Clear();
			if (this.m_centerObject != null && !this.m_centerObject.m_state.m_gameDBObject.Entry.NotInteractable)
			{
				this.m_queryList.Add(this.m_centerObject);
			}
			if (this.m_ObjectNW != null && !this.m_ObjectNW.m_state.m_gameDBObject.Entry.NotInteractable)
			{
				this.m_queryList.Add(this.m_ObjectNW);
			}
			if (this.m_ObjectNE != null && !this.m_ObjectNE.m_state.m_gameDBObject.Entry.NotInteractable)
			{
				this.m_queryList.Add(this.m_ObjectNE);
			}
			if (this.m_ObjectSE != null && !this.m_ObjectSE.m_state.m_gameDBObject.Entry.NotInteractable)
			{
				this.m_queryList.Add(this.m_ObjectSE);
			}
			if (this.m_ObjectSW != null && !this.m_ObjectSW.m_state.m_gameDBObject.Entry.NotInteractable)
			{
				this.m_queryList.Add(this.m_ObjectSW);
			}
			return this.m_queryList;
		}

		/// <summary>
		/// Side codes: 0 is center, 9 is attachment, 1 is NE, 8 is NW, 2 is SE and 4 is SW. Any
		/// other value returns null.
		/// </summary>
		public TileObject GetObjectForSide(int side)
		{
			if (side == 0)
			{
				return this.m_centerObject;
			}
			if (side == 9)
			{
				return this.m_attachmentObject;
			}
			if (side == 1)
			{
				return this.m_ObjectNE;
			}
			if (side == 8)
			{
				return this.m_ObjectNW;
			}
			if (side == 2)
			{
				return this.m_ObjectSE;
			}
			if (side == 4)
			{
				return this.m_ObjectSW;
			}
			return null;
		}

		/// <summary>
		/// Only the center and attachment can make this true: the center when it is attached to a
		/// character, animated or moving, and the attachment when its entry is Sliding. Corner
		/// objects never count.
		/// </summary>
		public bool RequiresUpdate()
		{
			if (this.m_centerObject != null && (this.m_centerObject.IsAttachedToCharacter() || this.m_centerObject.m_state.m_gameDBObject.Entry.m_animated || this.m_centerObject.m_state.m_moving))
			{
				return true;
			}
			if (this.m_attachmentObject != null && this.m_attachmentObject.m_state.m_gameDBObject.Entry.Sliding)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A slot counts as free when it has no User, no Owner and no workspace owner for the
		/// current DayTime shift. The method picks the first free slot by priority: wall- or
		/// ceiling-attached corners (NE, NW, SE, SW), then any corner in the same order, then the
		/// attachment, then the center. Each call allocates two arrays.
		/// </summary>
		public TileObject GetTopObject()
		{
			foreach (TileObject tileObject in new TileObject[]
			{
				this.m_ObjectNE,
				this.m_ObjectNW,
				this.m_ObjectSE,
				this.m_ObjectSW
			})
			{
				if (tileObject != null && tileObject.User == null && tileObject.Owner == null && tileObject.GetWorkspaceOwner(DayTime.Instance.GetShift()) == null && (tileObject.m_state.m_gameDBObject.Entry.AttachedToWall || tileObject.m_state.m_gameDBObject.Entry.AttachedToCeiling))
				{
					return tileObject;
				}
			}
			// This second pass accepts corners that are neither wall- nor ceiling-attached.
			foreach (TileObject tileObject2 in new TileObject[]
			{
				this.m_ObjectNE,
				this.m_ObjectNW,
				this.m_ObjectSE,
				this.m_ObjectSW
			})
			{
				if (tileObject2 != null && tileObject2.User == null && tileObject2.Owner == null && tileObject2.GetWorkspaceOwner(DayTime.Instance.GetShift()) == null)
				{
					return tileObject2;
				}
			}
			if (this.m_attachmentObject != null && this.m_attachmentObject.User == null && this.m_attachmentObject.Owner == null && this.m_attachmentObject.GetWorkspaceOwner(DayTime.Instance.GetShift()) == null)
			{
				return this.m_attachmentObject;
			}
			// The center is chosen only when there is no attachment at all. An attachment that is
			// occupied, and so was not picked above, still prevents the center from being
			// returned, and the result is null.
			if (this.m_centerObject != null && this.m_centerObject.User == null && this.m_centerObject.Owner == null && this.m_attachmentObject == null && this.m_centerObject.GetWorkspaceOwner(DayTime.Instance.GetShift()) == null)
			{
				return this.m_centerObject;
			}
			return null;
		}

		public bool IsWall()
		{
			return this.m_centerObject != null && this.m_centerObject.m_state.m_gameDBObject.Entry.IsWall;
		}

		/// <summary>
		/// Compares by reference and clears only the first matching slot, checked in the order NW,
		/// NE, SW, SE, center, attachment.
		/// </summary>
		public void RemoveObject(TileObject tileObject)
		{
			if (this.m_ObjectNW == tileObject)
			{
				this.m_ObjectNW = null;
			}
			else if (this.m_ObjectNE == tileObject)
			{
				this.m_ObjectNE = null;
			}
			else if (this.m_ObjectSW == tileObject)
			{
				this.m_ObjectSW = null;
			}
			else if (this.m_ObjectSE == tileObject)
			{
				this.m_ObjectSE = null;
			}
			else if (this.m_centerObject == tileObject)
			{
				this.m_centerObject = null;
			}
			else if (this.m_attachmentObject == tileObject)
			{
				this.m_attachmentObject = null;
			}
			// Runs even when no slot matched, so passing a foreign or null object still marks the
			// tile dirty.
			base.SetDirty(true);
		}
	}
}
