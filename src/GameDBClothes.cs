/*
 * Clothing entry from XML: texture offsets for each slice, and whether it uses a single color.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBClothes : DatabaseEntry
{
	[XmlArray("TextureOffsets")]
	[XmlArrayItem("GameDBTextureOffset")]
	public GameDBTextureOffset[] TextureOffsets { get; set; }

	[XmlElement]
	public bool SingleColor { get; set; }

	public GameDBClothes()
	{
	}
}
