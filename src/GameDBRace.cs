/*
 * Holds a race's appearance ranges read from XML: minimum and maximum hue, saturation and value
 * for skin and hair, plus ranges for the hair and eye indexes.
 */
using System.Xml.Serialization;

[XmlRoot]
public class GameDBRace : DatabaseEntry
{
	public GameDBRace()
	{
	}

	/// <summary>
	/// Each Min/Max pair is stored as read; this class does not order, clamp or sample the values.
	/// </summary>
	[XmlElement]
	public float SkinHueMin { get; set; }

	[XmlElement]
	public float SkinHueMax { get; set; }

	[XmlElement]
	public float SkinSaturationMin { get; set; }

	[XmlElement]
	public float SkinSaturationMax { get; set; }

	[XmlElement]
	public float SkinValueMin { get; set; }

	[XmlElement]
	public float SkinValueMax { get; set; }

	[XmlElement]
	public float HairHueMin { get; set; }

	[XmlElement]
	public float HairHueMax { get; set; }

	[XmlElement]
	public float HairSaturationMin { get; set; }

	[XmlElement]
	public float HairSaturationMax { get; set; }

	[XmlElement]
	public float HairValueMin { get; set; }

	[XmlElement]
	public float HairValueMax { get; set; }

	[XmlElement]
	public int HairIndexMin { get; set; }

	[XmlElement]
	public int HairIndexMax { get; set; }

	[XmlElement]
	public int EyeIndexMin { get; set; }

	[XmlElement]
	public int EyeIndexMax { get; set; }
}
