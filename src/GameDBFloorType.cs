using System.Xml.Serialization;

/// <summary>
/// Game entry for hospital floor.
/// </summary>
[XmlRootAttribute("GameDBFloorType")]
public class GameDBFloorType : DatabaseEntry
{
    /// <summary>
    /// Abbreviation text.
    /// </summary>
    [XmlElement("AbbreviationLocID")]
    public string AbbreviationLocID { get; set; }

    /// <summary>
    /// Graphical model.
    /// </summary>
    [XmlElement("TextureID")]
    public int TextureID { get; set; }

    /// <summary>
    /// Index to icon serving as visual representation.
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }

    /// <summary>
    /// Use special tiles appearance, linking based on neighbouring tiles.
    /// </summary>
    [XmlElement("ConnectedTiles")]
    public bool ConnectedTiles { get; set; }

    /// <summary>
    /// Use special tiles appearance, linking based on neighbouring tiles.
    /// </summary>
    [XmlElement("ConnectedTilesByColor")]
    public bool ConnectedTilesByColor { get; set; }

    /// <summary>
    /// Was this floor wxplicitly defined as having high chance to be chosen (smaller number means more probable).
    /// </summary>
    [XmlElement("HighPriority")]
    public bool HighPriority { get; set; }

    /// <summary>
    /// Cost for pathfinding over this floor type.
    /// </summary>
    [XmlElement("PathCost")]
    public float PathCost { get; set; }

    /// <summary>
    /// Cost for purchasing one tile of this floor type.
    /// </summary>
    [XmlElement("Cost")]
    public int Cost { get; set; }

    /// <summary>
    /// Maximal level where this floor type does not get dirty.
    /// </summary>
    [XmlElement("MaxDirtLevel")]
    public int MaxDirtLevel { get; set; }

    /// <summary>
    /// Count of texture variations. Must lie in consecutive IDs with base texture ID.
    /// </summary>
    [XmlElement("TextureVariations")]
    public int TextureVariations { get; set; }

    /// <summary>
    /// Are texture variations in sequential order (otherwise it is random order)?
    /// </summary>
    [XmlElement("TextureVariationsSequential")]
    public bool TextureVariationsSequential { get; set; }

    /// <summary>
    /// Is this floor suitable for the outdoors?
    /// </summary>
    [XmlElement("Outdoors")]
    public bool Outdoors { get; set; }

    /// <summary>
    /// When true, the floor type is kept out of the selection UI.
    /// </summary>
    [XmlElement("HiddenInUI")]
    public bool HiddenInUI { get; set; }

    /// <summary>
    /// Specular strength used when rendering this floor.
    /// </summary>
    [XmlElement("Specular")]
    public float Specular { get; set; }

    /// <summary>
    /// A negative TextureID marks a transparent floor, so zero and positive IDs are real textures.
    /// </summary>
    public bool IsTransparent() {
        return TextureID < 0;
    }
}
