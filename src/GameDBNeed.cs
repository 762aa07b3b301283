using System.Xml.Serialization;

/// <summary>
/// Game entry for need.
/// </summary>
[XmlRootAttribute("GameDBNeed")]
public class GameDBNeed : DatabaseEntry
{
    /// <summary>
    /// Procedure carried out to satisfy this need.
    /// </summary>
    [XmlElement("Procedure")]
    public GameDBProcedure Procedure { get; set; }

    /// <summary>
    /// Percentage by which the need changes each second.
    /// </summary>
    [XmlElement("ChangePerSecondPercent")]
    public float ChangePerSecondPercent { get; set; }

    /// <summary>
    /// Happiness change when this need is satisified.
    /// </summary>
    [XmlElement("SatisfactionModifierSatisfied")]
    public DatabaseEntryRef<GameDBSatisfactionModifier> SatisfactionModifierSatisfied { get; set; }
    /// <summary>
    /// Happiness change when this need is in critical level.
    /// </summary>
    [XmlElement("SatisfactionModifierCritical")]
    public DatabaseEntryRef<GameDBSatisfactionModifier> SatisfactionModifierCritical { get; set; }

} // end of GameDBNeed class

/// <summary>
/// Named level of a need, with a localized name and description.
/// </summary>
[XmlRootAttribute("NeedLevel")]
public class NeedLevel : DatabaseEntry {
    /// <summary>
    /// Localization ID of the level's name.
    /// </summary>
    [XmlElement("NameLocId")]
    public string NameLocId { get; set; }
    /// <summary>
    /// Localization ID of the level's description.
    /// </summary>
    [XmlElement("DescriptionLocId")]
    public string DescriptionLocId { get; set; }
}
