/*
 * Holds one age band read from XML: the MinAge to MaxAge span, hair saturation and value bounds,
 * and a glasses probability, with no logic of its own.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBAgeCategory : DatabaseEntry
{
	[XmlElement]
	public int MinAge { get; set; }

	[XmlElement]
	public int MaxAge { get; set; }

	[XmlElement]
	public float HairSaturationMin { get; set; }

	[XmlElement]
	public float HairSaturationMax { get; set; }

	[XmlElement]
	public float HairValueMin { get; set; }

	[XmlElement]
	public float HairValueMax { get; set; }

	[XmlElement]
	public int GlassesProbablility { get; set; }

	public GameDBAgeCategory()
	{
	}
}
