using System.Xml.Serialization;
using GLib;

[XmlRoot]
public class GameDBClothingStyle : DatabaseEntry
{
	[XmlArray("AllowedTops")]
	[XmlArrayItem("GameDBClothesRef")]
	public DatabaseEntryRef<GameDBClothes>[] AllowedTops { get; private set; }
	
	[XmlArray("AllowedBottoms")]
	[XmlArrayItem("GameDBClothesRef")]
	public DatabaseEntryRef<GameDBClothes>[] AllowedBottoms { get; private set; }
	
	[XmlArray("AllowedShoes")]
	[XmlArrayItem("GameDBClothesRef")]
	public DatabaseEntryRef<GameDBClothes>[] AllowedShoes { get; private set; }
	
	[XmlArray("CompatibleGenders")]
	[XmlArrayItem("GameDBGenderRef")]
	public DatabaseEntryRef<GameDBGender>[] CompatibleGenders { get; private set; }
	
	/// <summary>
	/// A and B are separate colour ranges, one per colour channel of the clothes.
	/// </summary>
	[XmlElement]
	public DatabaseEntryRef<GameDBColorRangeSettings> ColorRangeSettingsA { get; private set; }
	
	[XmlElement]
	public DatabaseEntryRef<GameDBColorRangeSettings> ColorRangeSettingsB { get; private set; }

	public GameDBClothingStyle()
	{
	}
}
