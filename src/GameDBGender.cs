/*
 * Holds an XML-loaded gender record that links a gender to its animated 8-direction model
 * controller and facial features set, with a localized name key and a sound event suffix.
 */
using System.Xml.Serialization;


[XmlRootAttribute("GameDBGender")]
public class GameDBGender : DatabaseEntry {
    [XmlElement("GameDBAnimatedModel8DirControllerRef")]
    public DatabaseEntryRef< GameDBAnimatedModel8DirController > GameDBAnimatedModel8DirControllerRef { get; set; }

    [XmlElement("GameDBFacialFeaturesRef")]
    public DatabaseEntryRef< GameDBFacialFeatures > GameDBFacialFeaturesRef { get; set; }

    [XmlElement("NameLocID")]
    public string NameLocID { get; set; }

    [XmlElement("SoundEventSuffix")]
    public string SoundEventSuffix { get; set; }
}
