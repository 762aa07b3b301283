using System.Xml.Serialization;

/// <summary>
/// Perk that changes one skill by a fixed amount.
/// </summary>
[XmlRoot]
public class GameDBPerk : DatabaseEntry
{
	public GameDBPerk()
	{
	}

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> ModifiedSkill { get; private set; }

	/// <summary>
	/// Amount applied to ModifiedSkill; may be negative.
	/// </summary>
	[XmlElement]
	public int ModifiedSkillValue { get; private set; }

	[XmlElement]
	public string AbbreviationLocID { get; private set; }

	[XmlElement]
	public bool HiddenByDefault { get; private set; }

	[XmlElement]
	public int IconIndex { get; private set; }
}
