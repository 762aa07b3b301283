using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

namespace Solrelix
{
	/// <summary>
	/// Root of an entity list; each floor stores one of these next to its map data.
	/// </summary>
	[XmlRoot("EntityData")]
	public class EntityListSave
	{
		public List<EntitySave> m_entities;

		// The default constructor
		// It is required because the XML serializer can *only* deserialize classes with an “empty constructor”
		public EntityListSave()
		{
			m_entities = new List<EntitySave>();
		}

		// Static metadata
		public const long SAVE_ENTITY_VERSION = 201701230001;
		public const long SAVE_MIN_SUPPORTED_ENTITY_VERSION = 0;

		// Instance metadata
		long m_entityVersion = SAVE_ENTITY_VERSION; // gets overriden from the savefile
		/// <summary>
		/// An older version is only logged as an error; the value is still stored and loading
		/// carries on.
		/// </summary>
		[XmlElement("EntityVersion")] public long EntityVersion { get { return m_entityVersion; } set { m_entityVersion = value; if (m_entityVersion < SAVE_MIN_SUPPORTED_ENTITY_VERSION) { Debug.LogError("Save data have old entity version " + m_entityVersion + ", oldest supported is " + SAVE_MIN_SUPPORTED_ENTITY_VERSION); } } }
	}
}
