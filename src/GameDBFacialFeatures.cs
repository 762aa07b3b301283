using System.Xml.Serialization;

/// <summary>
/// Game entry for patient facial features.
/// </summary>
[XmlRootAttribute("GameDBFacialFeatures")]
public class GameDBFacialFeatures : DatabaseEntry {
    /// <summary>
    /// Head shape variations.
    /// </summary>
    [XmlArray("HeadShapes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef< GameDBFacialFeature >[] HeadShapes { get; set; }

    /// <summary>
    /// Hair style variations.
    /// </summary>
    [XmlArray("HairStyles")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] HairStyles { get; set; }

    /// <summary>
    /// Beard style variations.
    /// </summary>
    [XmlArray("BeardStyles")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] BeardStyles { get; set; }

    /// <summary>
    /// Eye shape variations.
    /// </summary>
    [XmlArray("EyeShapes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] EyeShapes { get; set; }

    /// <summary>
    /// Glass style variations.
    /// </summary>
    [XmlArray("Glasses")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] Glasses { get; set; }

    /// <summary>
    /// Wrinkle types.
    /// </summary>
    [XmlArray("WrinkleTypes")]
    [XmlArrayItem("GameDBFacialFeatureRef")]
    public DatabaseEntryRef<GameDBFacialFeature>[] WrinkleTypes { get; set; }

    /// <summary>
    /// Number of noses in default texture.
    /// </summary>
    [XmlElement("NoseCount")]
    public int NoseCount { get; set; }
}

/// <summary>
/// One selectable facial feature variant, with the body types, ages and races it must not be
/// combined with.
/// </summary>
[XmlRootAttribute("GameDBFacialFeature")]
public class GameDBFacialFeature : DatabaseEntry {
    /// <summary>
    /// Offsets in texture for this feature, enabling re-texturing.
    /// </summary>
    [XmlArray("TextureOffsets")]
    [XmlArrayItem("GameDBTextureOffset")]
    public GameDBTextureOffset[] TextureOffsets { get; set; }

    /// <summary>
    /// Incompatible body types.
    /// </summary>
    [XmlArray("IncompatibleBodyTypes")]
    [XmlArrayItem("IncompatibleBodyType")]
    public DatabaseEntryRef< GameDBBodyType >[] IncompatibleBodyTypes { get; set; }

    /// <summary>
    /// Incompatible age categories.
    /// </summary>
    [XmlArray("IncompatibleAgeCategories")]
    [XmlArrayItem("IncompatibleAgeCategory")]
    public DatabaseEntryRef< GameDBAgeCategory >[] IncompatibleAgeCategories { get; set; }

    /// <summary>
    /// Incompatible races.
    /// </summary>
    [XmlArray("IncompatibleRaces")]
    [XmlArrayItem("IncompatibleRace")]
    public DatabaseEntryRef< GameDBRace >[] IncompatibleRaces { get; set; }
}
