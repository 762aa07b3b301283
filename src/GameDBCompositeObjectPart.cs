using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBCompositeObjectPart : DatabaseItem
{
	[XmlElement]
	public Vector2i TileOffset { get; private set; }
	[XmlElement]
	public float ZOffset { get; private set; }
	[XmlElement(ElementName = "Orientation")]
	public Direction Orientation { get; private set; }
	[XmlElement]
	public DatabaseEntryRef<GameDBObject> ObjectRef { get; private set; }
	
	public GameDBCompositeObjectPart()
	{
	}
}
