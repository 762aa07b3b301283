using System.Xml.Serialization;

/// <summary>
/// Game entry for event variation.
/// </summary>
[XmlRootAttribute("GameDBEvent")]
public class GameDBEvent : DatabaseEntry {

    /// <summary>
    /// Name of script responsible for this event. The value is the same as class name.
    /// </summary>
    [XmlElement("EventScriptName")]
    public string EventScriptName { get; set; }

    /// <summary>
    /// Index to icon texture..
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }

    /// <summary>
    /// If true, day will be started with this event without popup - this is for static event
    /// that is not influenced by player's perspective.
    /// </summary>
    [XmlElement("OnlyDay")]
    public bool OnlyDay { get; set; }

    /// <summary>
    /// Different variations of this event - gameplay behaviors.
    /// </summary>
    [XmlArray("Variations")]
    [XmlArrayItem("Variation")]
    public GameDBEventVariation[] Variations { get; set; }
} // end of GameDBEvent class


/// <summary>
/// One variation of event that is basically game behavior.
/// </summary>
public class GameDBEventVariation {
    /// <summary>
    /// Localized text visible on selection button.
    /// </summary>
    [XmlElement("DescriptionLocID")]
    public string DescriptionLocID { get; set; }

    /// <summary>
    /// Count of sick patients to generate in this event.
    /// </summary>
    [XmlElement("PatientCount")]
    public int PatientCount { get; set; }

    /// <summary>
    /// Count of sick patients to generate in this event if disaster is ongoing.
    /// </summary>
    [XmlElement("PatientCountDisaster")]
    public int PatientCountDisaster { get; set; }

    /// <summary>
    /// Duration of game event in hours.
    /// </summary>
    [XmlElement("DurationHours")]
    public float DurationHours { get; set; }
 
    /// <summary>
    /// Possible medical conditions in this event with its probabilistic weights.
    /// </summary>
    [XmlArray("MedicalConditions")]
    [XmlArrayItem("MedicalConditionRef")]
    public DatabaseEntryRef< GameDBMedicalCondition >[] MedicalConditions { get; set; }

    /// <summary>
    /// Possible medical conditions in this event (in disaster state) with its probabilistic weights.
    /// </summary>
    [XmlArray("MedicalConditionsDisaster")]
    [XmlArrayItem("MedicalConditionRef")]
    public DatabaseEntryRef< GameDBMedicalCondition >[] MedicalConditionsDisaster { get; set; }
} // end of GameDBEventVariation class
