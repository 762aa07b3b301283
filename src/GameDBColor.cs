/*
 * Three float RGB channels read from XML; unlike the entries here, it derives from no database
 * type.
 */
using System.Xml;
using System.Xml.Serialization;
using GLib;

public class GameDBColor
{
	[XmlElement]
	public float R { get; set; }
	[XmlElement]
	public float G { get; set; }
	[XmlElement]
	public float B { get; set; }

	public GameDBColor()
	{
	}
}
