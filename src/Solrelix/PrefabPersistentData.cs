/*
 * Holds a prefab's size, tiles, walls, objects, composite objects and rooms for XML serialization.
 */
using System.Collections.Generic;
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
	/// <summary>
	/// XmlSerializer writes each public field below as a child element.
	/// </summary>
	[XmlRoot]
	public class PrefabPersistentData
	{
		public Vector2i m_size;
		public List<PrefabTile> m_tiles;
		public List<PrefabTileWalls> m_tileWalls;
		public List<PrefabTileObjects> m_tileObjects;
		public List<CompositeObjectPersistentData> m_compositeObjects;
		public List<PrefabRoom> m_rooms;
	}
}
