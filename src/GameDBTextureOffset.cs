/*
 * Maps a slice ID to a texture ID; sealed, so no type can derive from it.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public sealed class GameDBTextureOffset : DatabaseItem	 
{
	[XmlElement]
	public string SliceID { get; set; }
	
	[XmlElement]
	public int TextureID { get; set; }

	public GameDBTextureOffset()
	{
	}
}
