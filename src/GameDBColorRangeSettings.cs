/*
 * Minimum and maximum bounds for hue, saturation and value, read from XML and referenced by
 * clothing styles.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBColorRangeSettings : DatabaseEntry
{
	[XmlElement]
	public float HueMin { get; set; }

	[XmlElement]
	public float HueMax { get; set; }

	[XmlElement]
	public float SaturationMin { get; set; }

	[XmlElement]
	public float SaturationMax { get; set; }

	[XmlElement]
	public float ValueMin { get; set; }

	[XmlElement]
	public float ValueMax { get; set; }

	public GameDBColorRangeSettings()
	{
	}
}
