using System.Xml.Serialization;


/// <summary>
/// Game entry for hospital door.
/// </summary>
[XmlRootAttribute("GameDBDoor")]
public class GameDBDoor : DatabaseEntry
{
    /// <summary>
    /// Abbreviation text .
    /// </summary>
    [XmlElement("AbbreviationLocID")]
    public string AbbreviationLocID { get; set; }

    /// <summary>
    /// Texture for the SW face tiles (closed state).
    /// </summary>
    [XmlElement("TextureIDSW")]
    public int TextureIDSW { get; set; }

    /// <summary>
    /// Texture for the SW back tiles (closed state).
    /// </summary>
    [XmlElement("TextureIDBackSW")]
    public int TextureIDBackSW { get; set; }

    /// <summary>
    /// Texture for the SE face tiles (closed state).
    /// </summary>
    [XmlElement("TextureIDSE")]
    public int TextureIDSE { get; set; }

    /// <summary>
    /// Texture for the SE back tiles (closed state).
    /// </summary>
    [XmlElement("TextureIDBackSE")]
    public int TextureIDBackSE { get; set; }

    /// <summary>
    /// Texture for the frame.
    /// </summary>
    [XmlElement("FrameTextureID")]
    public int FrameTextureID { get; set; }

    /// <summary>
    /// Texture for the frame cross-section.
    /// </summary>
    [XmlElement("FrameCrossSectionTextureID")]
    public int FrameCrossSectionTextureID { get; set; }

    /// <summary>
    /// Is tile behind passable?
    /// </summary>
    [XmlElement("Passable")]
    public bool Passable { get; set; }

    /// <summary>
    /// Number of frames in sliding animation.
    /// </summary>
    [XmlElement("AnimationFrames")]
    public int AnimationFrames { get; set; }

    /// <summary>
    /// Direction of automatic sliding animation (0 for NW, 2 for NE).
    /// </summary>
    [XmlElement("SlideDirection")]
    public int SlideDirection { get; set; }

    /// <summary>
    /// Offset for the height of the wall over the open doors on the SW wall.
    /// </summary>
    [XmlElement("OpeningZOffsetSW")]
    public float OpeningZOffsetSW { get; set; }

    /// <summary>
    /// Offset for the height of the wall over the open doors on the SE wall.
    /// </summary>
    [XmlElement("OpeningZOffsetSE")]
    public float OpeningZOffsetSE { get; set; }

    /// <summary>
    /// Price of this door type, read straight from the game data.
    /// </summary>
    [XmlElement("Cost")]
    public int Cost { get; set; }

    /// <summary>
    /// Sound event played when the door opens; optional reference to a sound entry.
    /// </summary>
    [XmlElement("SoundEventOpen")]
    public DatabaseEntryRef< GameDBSoundEvent > SoundEventOpen { get; set; }

    /// <summary>
    /// Sound event played when the door closes.
    /// </summary>
    [XmlElement("SoundEventClose")]
    public DatabaseEntryRef< GameDBSoundEvent > SoundEventClose { get; set; }

    /// <summary>
    /// Index of the icon shown for this door in the build UI.
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }

    /// <summary>
    /// When true, the door type is kept out of the selection UI.
    /// </summary>
    [XmlElement("HiddenInUI")]
    public bool HiddenInUI { get; set; }
    /// <summary>
    /// Door type paired with this one as its inverse, held as a database reference.
    /// </summary>
    [XmlElement("InverseDoorType")]
    public DatabaseEntryRef<GameDBDoor> InverseDoorType { get; set; }

    /// <summary>
    /// Color set applied to this door.
    /// </summary>
    [XmlElement("ColorSetRef")]
    public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; set; }


    /// <summary>
    /// Fills in SE textures that the data left out, so only the SW set has to be authored.
    /// </summary>
    protected override void OnPostLoad() {
        base.OnPostLoad();

        // A zero SE texture counts as unset, so texture ID 0 can never be chosen on purpose for SE
        // tiles.
        if (TextureIDSE == 0) {
            // The SE frames are taken to follow the SW animation frames in the texture IDs. For
            // example, SW 40 with 8 frames gives SE 48.
            TextureIDSE = TextureIDSW + AnimationFrames;
        }

        // Same rule for the back tiles: back SW 60 with 8 frames gives back SE 68.
        if (TextureIDBackSE == 0) {
            TextureIDBackSE = TextureIDBackSW + AnimationFrames;
        }
    }
}
