/*
 * Groups several tile objects into one placeable object. Its persistent data keeps the database
 * entry, position, orientation, color and part list, and most methods loop over the parts to query
 * or change them together. Moving takes two steps: Force previews each part at a new position and
 * orientation, then Place commits that preview on the map. PickUp, Force and Place index parts in
 * the order of the database entry's part list, so parts must be added in that order.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using GLib;
using UnityEngine;
using Solrelix;

namespace Solrelix
{
	/// <summary>
	/// Everything a composite object saves; m_parts holds ID pointers to the part tile objects.
	/// </summary>
	[XmlRoot]
	public class CompositeObjectPersistentData
	{
		[XmlArray]
		public List<EntityIDPointer<TileObject>> m_parts;

		[XmlElement]
		public GameDBPointer<GameDBCompositeObject> m_compositeObject;

		[XmlElement]
		public Vector2i m_position;

		[XmlElement]
		public Direction m_orientation;

		[XmlElement]
		public Color m_materialColor;

		[XmlElement]
		public bool m_hidden;
	}

	public class CompositeObject : Entity
	{
		/// <summary>
		/// A new object starts with an empty part list, and parts are attached afterwards through
		/// AddPart.
		/// </summary>
		public CompositeObject(GameDBCompositeObject compositeObject, Vector2i position, Direction orientation, Color materialColor)
		{
			m_compositeObjectPersistentData = new CompositeObjectPersistentData();
			m_compositeObjectPersistentData.m_parts = new List<EntityIDPointer<TileObject>>();
			m_compositeObjectPersistentData.m_compositeObject = compositeObject;
			m_compositeObjectPersistentData.m_position = position;
			m_compositeObjectPersistentData.m_orientation = orientation;
			m_compositeObjectPersistentData.m_materialColor = materialColor;
		}

		public CompositeObject(CompositeObjectPersistentData compositeObjectPersistentData)
		{
			m_compositeObjectPersistentData = compositeObjectPersistentData;
		}

		public void AddPart(TileObject tileObject)
		{
			m_compositeObjectPersistentData.m_parts.Add(tileObject);
		}

		public override object GetPersistentData()
		{
			return m_compositeObjectPersistentData;
		}

		/// <summary>
		/// Returns the user of the first part, in list order, that has one, or null.
		/// </summary>
		public Entity GetFirstUser()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().User != null)
				{
					return part.GetEntity().User;
				}
			}
			return null;
		}

		public Entity GetFirstOwner()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().Owner != null)
				{
					return part.GetEntity().Owner;
				}
			}

			return null;
		}

		/// <summary>
		/// A part counts as unusable when its placement result is one of the three listed;
		/// MISSING_REQUIREMENT is checked by HasMissingRequirementPart instead.
		/// </summary>
		public bool HasUnusablePart()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE ||
				    part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.NOT_ALLOWED_NO_ACCESS ||
				    part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED)
				{
					return true;
				}
			}
			return false;
		}
		
		public bool HasMissingRequirementPart()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Deletion is refused when any part has a user or owner, or is attached to an object whose
		/// composite parent is a different object. An attachment whose entity cannot be found only
		/// logs a warning and does not block deletion.
		/// </summary>
		public bool CanBeDeleted()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				if (part.GetEntity().User != null || part.GetEntity().Owner != null)
				{
					return false;
				}
				if (part.GetEntity().m_state.m_attachment != null &&
				    (part.GetEntity().m_state.m_attachment.GetEntity() == null || part.GetEntity().m_state.m_attachment.GetEntity().m_state.m_compositeParent != this))
				{
					if(part.GetEntity().m_state.m_attachment.GetEntity() == null)
					{
						LogWarning("Broken attachement!");
					}
					else
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Marks each part dirty and, given a floor, also the floor's tile object at the part's
		/// position; a null floor skips that second step.
		/// </summary>
		public void DirtyAllParts(Floor floor)
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				TileObject tileObject = part.GetEntity();
				tileObject.SetDirty(true);
				if(floor != null)
				{
					floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
				}
			}
		}

		/// <summary>
		/// Only parts that are ALLOWED or ALLOWED_NOT_ACCESSIBLE change; parts already refused for
		/// another reason keep their result.
		/// </summary>
		public void SetMissingRequirementToAllParts()
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				TileObject tileObject = part.GetEntity();
				if (tileObject.m_state.m_placementValidity == PlacementValidationResult.ALLOWED ||
				    tileObject.m_state.m_placementValidity == PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
				{
					tileObject.m_state.m_placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
				}
			}
		}

		public void SetOwnerToAllParts(Entity owner)
		{
			foreach (EntityIDPointer<TileObject> part in m_compositeObjectPersistentData.m_parts)
			{
				TileObject tileObject = part.GetEntity();
				tileObject.Owner = owner;
				tileObject.SetDirty(true);
			}
		}

		public void PickUp()
		{
			int index = 0;
			foreach(GameDBCompositeObjectPart part in m_compositeObjectPersistentData.m_compositeObject.Entry.CompositeObjectParts)
			{
				TileObject tileObject = m_compositeObjectPersistentData.m_parts[index].GetEntity();
				MapScriptInterface.Instance.PickUpObject(tileObject);
				index++;
			}
		}

		/// <summary>
		/// Each part's preview position is the given position plus the part's tile offset turned to
		/// the new orientation, so the parts keep their layout when the object rotates. The parts'
		/// map positions are not changed here.
		/// </summary>
		public void Force(Vector2f position, Direction orientation)
		{
			int index = 0;
			foreach(GameDBCompositeObjectPart part in m_compositeObjectPersistentData.m_compositeObject.Entry.CompositeObjectParts)
			{
				Vector2f partPosition = position.add(new Vector2f(TileObject.TransformUsePositionForDirection(part.TileOffset, orientation)));
				TileObject tileObject = m_compositeObjectPersistentData.m_parts[index].GetEntity();

				tileObject.Orientation = orientation;
				tileObject.m_state.m_moveOrientation = orientation;
				tileObject.m_state.m_movePosition = partPosition;
				tileObject.m_state.m_moving = true;
				tileObject.SetDirty(true);

				Hospital.Instance.m_floors[tileObject.GetFloorIndex()].m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);

				index++;
			}
		}

		/// <summary>
		/// Moves each part to the position stored by Force, so Force must run first.
		/// </summary>
		public void Place()
		{
			int index = 0;
			foreach(GameDBCompositeObjectPart part in m_compositeObjectPersistentData.m_compositeObject.Entry.CompositeObjectParts)
			{
				TileObject tileObject = m_compositeObjectPersistentData.m_parts[index].GetEntity();
				// Moves each part to its previewed move position, then clears the pending move so the part
				// no longer counts as moving.
				MapScriptInterface.Instance.MoveObject(tileObject, tileObject.m_state.m_movePosition.ToVector2i());
				tileObject.m_state.m_moveOrientation = Direction.None;
				tileObject.m_state.m_movePosition = Vector2f.ZERO_VECTOR;
				tileObject.m_state.m_moving = false;
				tileObject.SetDirty(true);
				Hospital.Instance.m_floors[tileObject.GetFloorIndex()].m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);

				index++;
			}
		}

		public CompositeObjectPersistentData m_compositeObjectPersistentData;
	}
}
