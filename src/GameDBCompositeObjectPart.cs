/*
 * One piece of a composite object: the object to place, its tile offset, z offset and orientation,
 * all read from XML.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBCompositeObjectPart : DatabaseItem
{
	[XmlElement]
	public Vector2i TileOffset { get; set; }
	[XmlElement]
	public float ZOffset { get; set; }
	[XmlElement(ElementName = "Orientation")]
	public Direction Orientation { get; set; }
	[XmlElement]
	public DatabaseEntryRef<GameDBObject> ObjectRef { get; set; }
	
	public GameDBCompositeObjectPart()
	{
	}
}
