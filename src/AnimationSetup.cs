/*
 * Holds the in, idle and out animation names for one pose, read from XML.
 */
using System.Xml.Serialization;

[XmlRoot]
public class AnimationSetup : DatabaseEntry
{
	public AnimationSetup()
	{
	}

	[XmlElement]
	public string AnimationNameIn { get; set; }

	[XmlElement]
	public string AnimationNameIdle { get; set; }

	[XmlElement]
	public string AnimationNameOut { get; set; }
}
