using System.Xml.Serialization;

/// <summary>
/// Attachment slot used for placing objects to board in room.
/// </summary>
[XmlRootAttribute("GameDBAttachmentSlot")]
public class GameDBAttachmentSlot : DatabaseItem {
    /// <summary>
    /// Optional diagonal offset of attachment.
    /// </summary>
    [XmlElement("HeightOffset")]
    public float HeightOffset { get; set; }
    
    /// <summary>
    /// Optional depthwise offset of attachment.
    /// </summary>
    [XmlElement("DepthOffset")]
    public float DepthOffset { get; set; }
    
    /// <summary>
    /// Tags that are allowed to be attached to this slot.
    /// </summary>
    [XmlArray("AllowedTags")]
    [XmlArrayItem("Tag")]
    public string[] AllowedTags { get; set; }

    /// <summary>
    /// When true, an attachment in this slot takes the slot's orientation.
    /// </summary>
    [XmlElement("ForcesAttachmentOrientation")]
    public bool ForcesAttachmentOrientation { get; set; }
} // end of GameDBAttachmentSlot class


/// <summary>
/// Slot for attaching other rooms to current one.
/// </summary>
[XmlRootAttribute("GameDBConnectedSlot")]
public class GameDBConnectedSlot : DatabaseItem {
    /// <summary>
    /// Relative position of slot - this is rotated by furniture orientation.
    /// </summary>
    [XmlElement("PositionX")]
    public int PositionX { get; set; }

    /// <summary>
    /// Relative position of slot - this is rotated by furniture orientation.
    /// </summary>
    [XmlElement("PositionY")]
    public int PositionY { get; set; }

    /// <summary>
    /// Tags that are allowed to be attached to this slot.
    /// </summary>
    [XmlArray("AllowedTags")]
    [XmlArrayItem("Tag")]
    public string[] AllowedTags { get; set; }

    /// <summary>
    /// Direction kept as raw text; it is not parsed in this class.
    /// </summary>
    [XmlElement("ForcedDirection")]
    public string ForcedDirection { get; set; }

    /// <summary>
    /// The room tag to use - will be added to every tile on that level.
    /// </summary>
    [XmlElement("RoomTag")]
    public string RoomTag { get; set; }

    /// <summary>
    /// Is connected slot required (if at least of of these is not satisfied, the room is not buildable?).
    /// </summary>
    [XmlElement("Required")]
    public bool Required { get; set; }
} // end of GameDBConnectedSlot class


/// <summary>
/// Object required or prohibited for this room.
/// </summary>
[XmlRootAttribute("GameDBRequiredObject")]
public class GameDBRequiredObject : DatabaseItem {
    /// <summary>
    /// Tag that is checked on other tiles.
    /// </summary>
    [XmlElement("Tag")]
    public string Tag { get; set; }

    /// <summary>
    /// Maximal distance in tiles from within this tile must be such object.
    /// </summary>
    [XmlElement("MaxDistance")]
    public int MaxDistance { get; set; }

    /// <summary>
    /// Only objects of this type are to be considered also outside of this room (in adjacent rooms).
    /// </summary>
    [XmlElement("RoomTag")]
    public string RoomTag { get; set; }
} // end of GameDBRequiredObject class
