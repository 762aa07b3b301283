using System.Xml.Serialization;
using GLib;

[XmlRoot]
public sealed class GameDBTextureOffset : DatabaseItem	 
{
	[XmlElement]
	public string SliceID { get; private set; }
	
	[XmlElement]
	public int TextureID { get; private set; }

	public GameDBTextureOffset()
	{
	}
}
