/*
 * Entry holding a list of GameDBColor values from the Colors XML array.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBColorSet : DatabaseEntry
{
	[XmlArray("Colors")]
	[XmlArrayItem("GameDBColor")]
	public GameDBColor[] Colors { get; set; }

	public GameDBColorSet()
	{
	}
}
