using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBCampaignLevel : DatabaseEntry
{
	[XmlElement]
	public string  MapFile { get; private set; }

	[XmlElement]
	public string LevelScript { get; private set; }

	/// <summary>
	/// A public field, unlike the other entries, so it defaults to false when the element is
	/// absent.
	/// </summary>
	[XmlElement]
    public bool UseScenarioConfiguration = false;

	[XmlElement]
	public string AchievementToUnlock { get; private set; }

	[XmlElement]
	public string DepartmentType { get; private set; }

	[XmlElement]
	public bool UnlockedByDefault { get; private set; }

	[XmlElement]
	public int  PatientCount { get; private set; }	

	[XmlElement]
	public int  PercentageToKeep { get; private set; }	

	[XmlArray("MedicalConditions")]
	[XmlArrayItem("MedicalConditionRef")]
	public DatabaseEntryRef<GameDBMedicalCondition>[] MedicalConditions { get; private set; }

	

	public GameDBCampaignLevel()
	{
	}
}
