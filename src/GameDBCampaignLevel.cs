/*
 * Describes one campaign level from XML: its map and script files, unlock settings, department
 * type, patient count and percentage to keep, and references to its medical conditions.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBCampaignLevel : DatabaseEntry
{
	[XmlElement]
	public string  MapFile { get; set; }

	[XmlElement]
	public string LevelScript { get; set; }

	/// <summary>
	/// A field rather than a property, set to false when the XML leaves it out.
	/// </summary>
	[XmlElement]
    public bool UseScenarioConfiguration = false;

	[XmlElement]
	public string AchievementToUnlock { get; set; }

	[XmlElement]
	public string DepartmentType { get; set; }

	[XmlElement]
	public bool UnlockedByDefault { get; set; }

	[XmlElement]
	public int  PatientCount { get; set; }	

	[XmlElement]
	public int  PercentageToKeep { get; set; }	

	[XmlArray("MedicalConditions")]
	[XmlArrayItem("MedicalConditionRef")]
	public DatabaseEntryRef<GameDBMedicalCondition>[] MedicalConditions { get; set; }

	

	public GameDBCampaignLevel()
	{
	}
}
