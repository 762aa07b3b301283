using System.Xml.Serialization;

/// <summary>
/// Game entry for notification.
/// </summary>
[XmlRootAttribute("GameDBNotification")]
public class GameDBNotification : DatabaseEntry {
    /// <summary>
    /// Localized text of notification.
    /// </summary>
    [XmlElement("TextLocID")]
    public string TextLocID { get; set; }

    /// <summary>
    /// Configuration of message to display - console vs. HUD and message color.
    /// </summary>
    [XmlElement("DefaultMessageLevel")]
    public Solrelix.NotificationLevel DefaultMessageLevel { get; set; }

    /// <summary>
    /// Button 1 dialog definition for notifications that are displayed as popup.
    /// </summary>
    [XmlElement("PopupButtonActionA")]
    public PopupButtonAction PopupButtonActionA { get; set; }
    
    /// <summary>
    /// Button 2 dialog definition for notifications that are displayed as popup.
    /// </summary>
    [XmlElement("PopupButtonActionB")]
    public PopupButtonAction PopupButtonActionB { get; set; }
    
    /// <summary>
    /// Button 3 dialog definition for notifications that are displayed as popup.
    /// </summary>
    [XmlElement("PopupButtonActionC")]
    public PopupButtonAction PopupButtonActionC { get; set; }

    /// <summary>
    /// Sound event played with the notification. It is a reference entry and may be left unset.
    /// </summary>
    [XmlElement("SoundEventRef")]
    public DatabaseEntryRef< GameDBSoundEvent > SoundEventRef { get; set; }

    /// <summary>
    /// Index to icon serving as visual representation.
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }
}
