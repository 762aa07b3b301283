using System.Xml.Serialization;

/// <summary>
/// Rules for which patient population will see medical condition.
/// </summary>
[XmlRootAttribute("GameDBSymptomRules")]
public sealed class GameDBSymptomRules : DatabaseItem
{
    /// <summary>
    /// Chance, as a percentage, that the symptom appears with this condition.
    /// </summary>
    [XmlElement("ProbabilityPercent")]
    public int ProbabilityPercent { get; set; }
    /// <summary>
    /// Day on which the symptom may first appear.
    /// </summary>
    [XmlElement("DayOfFirstOccurence")]
    public int DayOfFirstOccurence { get; set; }
    /// <summary>
    /// Symptom that these rules apply to.
    /// </summary>
    [XmlElement("GameDBSymptomRef")]
    public DatabaseEntryRef<GameDBSymptom> GameDBSymptomRef { get; set; }
} // end of GameDBSymptomRules class
