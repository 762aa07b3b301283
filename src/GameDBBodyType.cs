/*
 * Database entry from XML that carries only a body type Name.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBBodyType : DatabaseEntry
{
	[XmlElement]
	public string Name { get; set; }

	public GameDBBodyType()
	{
	}
}
