/*
 * Describes one perk read from XML: the skill it modifies and by how much, its abbreviation text
 * ID, its icon and whether it starts hidden.
 */
using System.Xml.Serialization;

[XmlRoot]
public class GameDBPerk : DatabaseEntry
{
	public GameDBPerk()
	{
	}

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> ModifiedSkill { get; set; }

	[XmlElement]
	public int ModifiedSkillValue { get; set; }

	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public bool HiddenByDefault { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }
}
