using System.Xml.Serialization;
using GLib;

/// <summary>
/// Bounds for random colour picks; the order of min and max is not checked.
/// </summary>
[XmlRoot]
public class GameDBColorRangeSettings : DatabaseEntry
{
	[XmlElement]
	public float HueMin { get; private set; }

	[XmlElement]
	public float HueMax { get; private set; }

	[XmlElement]
	public float SaturationMin { get; private set; }

	[XmlElement]
	public float SaturationMax { get; private set; }

	[XmlElement]
	public float ValueMin { get; private set; }

	[XmlElement]
	public float ValueMax { get; private set; }

	public GameDBColorRangeSettings()
	{
	}
}
