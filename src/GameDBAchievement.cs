using System.Xml.Serialization;
using GLib;

/// <summary>
/// Loaded from XML; setters are private, so values come only from data.
/// </summary>
[XmlRoot]
public class GameDBAchievement : DatabaseEntry
{
	[XmlElement]
	public DatabaseEntryRef<GameDBStatistic> StatisticRef { get; private set; }

	[XmlElement]
	public int StatisticValue { get; private set; }

	[XmlElement]
	public string PlatformValue { get; private set; }

	[XmlElement]
	public int IconIndex { get; private set; }

	[XmlElement]
	public bool Hidden { get; private set; }

	public GameDBAchievement()
	{
	}
}
