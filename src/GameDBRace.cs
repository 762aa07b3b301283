using System.Xml.Serialization;

/// <summary>
/// Ranges from which character skin, hair and eye appearance are picked.
/// </summary>
[XmlRoot]
public class GameDBRace : DatabaseEntry
{
	public GameDBRace()
	{
	}

	/// <summary>
	/// Hue, saturation and value each have a min and max bound; no check here ensures min is not
	/// above max.
	/// </summary>
	[XmlElement]
	public float SkinHueMin { get; private set; }

	[XmlElement]
	public float SkinHueMax { get; private set; }

	[XmlElement]
	public float SkinSaturationMin { get; private set; }

	[XmlElement]
	public float SkinSaturationMax { get; private set; }

	[XmlElement]
	public float SkinValueMin { get; private set; }

	[XmlElement]
	public float SkinValueMax { get; private set; }

	[XmlElement]
	public float HairHueMin { get; private set; }

	[XmlElement]
	public float HairHueMax { get; private set; }

	[XmlElement]
	public float HairSaturationMin { get; private set; }

	[XmlElement]
	public float HairSaturationMax { get; private set; }

	[XmlElement]
	public float HairValueMin { get; private set; }

	[XmlElement]
	public float HairValueMax { get; private set; }

	/// <summary>
	/// Hair and eye indices are integer bounds; whether the max is inclusive depends on the caller.
	/// </summary>
	[XmlElement]
	public int HairIndexMin { get; private set; }

	[XmlElement]
	public int HairIndexMax { get; private set; }

	[XmlElement]
	public int EyeIndexMin { get; private set; }

	[XmlElement]
	public int EyeIndexMax { get; private set; }
}
