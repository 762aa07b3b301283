/*
 * Defines a clothing style from XML as references to other database entries: which clothes may
 * serve as tops, bottoms and shoes, which genders the style fits, and two separate color range
 * settings, A and B.
 */
using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBClothingStyle : DatabaseEntry
{
	[XmlArray("AllowedTops")]
	[XmlArrayItem("GameDBClothesRef")]
	public DatabaseEntryRef<GameDBClothes>[] AllowedTops { get; set; }
	
	[XmlArray("AllowedBottoms")]
	[XmlArrayItem("GameDBClothesRef")]
	public DatabaseEntryRef<GameDBClothes>[] AllowedBottoms { get; set; }
	
	[XmlArray("AllowedShoes")]
	[XmlArrayItem("GameDBClothesRef")]
	public DatabaseEntryRef<GameDBClothes>[] AllowedShoes { get; set; }
	
	[XmlArray("CompatibleGenders")]
	[XmlArrayItem("GameDBGenderRef")]
	public DatabaseEntryRef<GameDBGender>[] CompatibleGenders { get; set; }
	
	[XmlElement]
	public DatabaseEntryRef<GameDBColorRangeSettings> ColorRangeSettingsA { get; set; }
	
	[XmlElement]
	public DatabaseEntryRef<GameDBColorRangeSettings> ColorRangeSettingsB { get; set; }

	public GameDBClothingStyle()
	{
	}
}
