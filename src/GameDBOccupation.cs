/*
 * Describes one staff occupation read from XML: the body types, age categories and clothing styles
 * it excludes or allows, whether it can be generated, a preferred gender with a probability, and
 * salary figures. The class only holds data, and each array stays null when its element is absent.
 */
using System.Xml.Serialization;

[XmlRoot]
public class GameDBOccupation : DatabaseEntry
{
	public GameDBOccupation()
	{
	}

	[XmlArray("IncompatibleBodyTypes")]
	[XmlArrayItem("BodyTypeRef")]
	public DatabaseEntryRef<GameDBBodyType>[] IncompatibleBodyTypes { get; set; }

	[XmlArray("IncompatibleAgeCategories")]
	[XmlArrayItem("AgeCategoryRef")]
	public DatabaseEntryRef<GameDBAgeCategory>[] IncompatibleAgeCategories { get; set; }

	/// <summary>
	/// Compatible and incompatible styles share the ClothingStyleRef item name but sit under
	/// separate list elements.
	/// </summary>
	[XmlArray("CompatibleClothingStyles")]
	[XmlArrayItem("ClothingStyleRef")]
	public DatabaseEntryRef<GameDBClothingStyle>[] CompatibleClothingStyles { get; set; }

	[XmlArray("IncompatibleClothingStyles")]
	[XmlArrayItem("ClothingStyleRef")]
	public DatabaseEntryRef<GameDBClothingStyle>[] IncompatibleClothingStyles { get; set; }

	[XmlElement]
	public bool CanBeGenerated { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBGender> PreferredGender { get; set; }

	[XmlElement]
	public int PreferredGenderProbability { get; set; }

	[XmlElement]
	public int SalaryBase { get; set; }

	[XmlElement]
	public int SalaryPerLevel { get; set; }

	[XmlElement]
	public int SalaryHiredExtraPerLevelMin { get; set; }

	[XmlElement]
	public int SalaryHiredExtraPerLevelMax { get; set; }
}
