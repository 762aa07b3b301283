using System.Xml.Serialization;
using GLib;

/// <summary>
/// Hair ranges are read as bounds; nothing here checks that min is at most max.
/// </summary>
[XmlRoot]
public class GameDBAgeCategory : DatabaseEntry
{
	[XmlElement]
	public int MinAge { get; private set; }

	[XmlElement]
	public int MaxAge { get; private set; }

	[XmlElement]
	public float HairSaturationMin { get; private set; }

	[XmlElement]
	public float HairSaturationMax { get; private set; }

	[XmlElement]
	public float HairValueMin { get; private set; }

	[XmlElement]
	public float HairValueMax { get; private set; }

	[XmlElement]
	public int GlassesProbablility { get; private set; }

	public GameDBAgeCategory()
	{
	}
}
