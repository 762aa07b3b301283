using System.Xml.Serialization;

/// <summary>
/// Three-phase animation: entry, looping idle, then exit.
/// </summary>
[XmlRoot]
public class AnimationSetup : DatabaseEntry
{
	public AnimationSetup()
	{
	}

	/// <summary>
	/// Names are plain strings, so misspellings surface only at runtime.
	/// </summary>
	[XmlElement]
	public string AnimationNameIn { get; private set; }

	[XmlElement]
	public string AnimationNameIdle { get; private set; }

	[XmlElement]
	public string AnimationNameOut { get; private set; }
}
