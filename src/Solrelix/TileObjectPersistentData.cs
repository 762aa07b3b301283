using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using System.Xml.Schema;
using GLib;


///////////////////////////////////////////////////////////////////////////
// TileObject
///////////////////////////////////////////////////////////////////////////
namespace Solrelix 
{
	/// <summary>
	/// Plain field holder for a placed object's state, with no behaviour of its own.
	/// </summary>
	public class TileObjectPersistentData 
	{
		public GameDBPointer<GameDBObject>					m_gameDBObject;
		public Vector2i										m_position;
		public Direction									m_orientation;
		public int											m_floorIndex;
		public EntityIDPointer<Entity>						m_user;									// when placed on floor this is pointer to the map
		public EntityIDPointer<Entity>						m_owner;								// patient owning this, who has paid for this if used by multiple patients them its a room
		public EntityIDPointer<Entity> 						m_workspaceOwnerDay;					//  daytime
		public EntityIDPointer<Entity> 						m_workspaceOwnerNight;					//  night time
		/// <summary>
		/// The attachment and attachment parent pointers link two objects from both sides, so
		/// changing one link means updating the matching field on the other object.
		/// </summary>
		public EntityIDPointer<TileObject>					m_attachment;
		public EntityIDPointer<TileObject>					m_attachmentParent;
		public EntityIDPointer<CompositeObject>				m_compositeParent;
		public EntityIDPointer<PrefabInstance>				m_prefabParent;							// if this object has been placed via a prefab
		public	EntityIDPointer<Department>					m_department;
		public float 										m_wear;
		public bool											m_attachedToCharacter;					// when on character, always renders
		public	PlacementValidationResult					m_placementValidity;
		public	List<string>								m_missingRequirements;
		public bool											m_lightEnabled;							// normal lights have their own bool, but those added with NeedsLight must use this
		/// <summary>
		/// The move position and orientation hold the pending placement while m_moving is set,
		/// separate from m_position and m_orientation.
		/// </summary>
		public	Vector2f									m_movePosition;							// used for moving the object
		public	Direction									m_moveOrientation;						// used for moving the object
		public TileObjectValidity						m_validity;
		public		Color									m_materialColor;						// The computed color representation of the tile - component material and object color and sunlight
		public bool											m_moving = false;						//  Is this tileobject being moved
		public bool											m_loopingSoundEvent = false;			// This tileobject has an associated looping sound that needs to be triggered off
		/// <summary>
		/// Zero means no error; any other value identifies which error applies, so a new error code
		/// must not be zero.
		/// </summary>
		public int											m_error = 0;							// 0 if not error, otherwise this is an identifying index for the error



	}

}
