using System.Xml.Serialization;
using GLib;

/// <summary>
/// Loaded from XML, so values come only from data.
/// </summary>
[XmlRoot]
public class GameDBAchievement : DatabaseEntry
{
	[XmlElement]
	public DatabaseEntryRef<GameDBStatistic> StatisticRef { get; set; }

	[XmlElement]
	public int StatisticValue { get; set; }

	[XmlElement]
	public string PlatformValue { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public bool Hidden { get; set; }

	public GameDBAchievement()
	{
	}
}
