using System.Xml.Serialization;

/// <summary>
/// Game entry for tutorial.
/// </summary>
[XmlRootAttribute("GameDBIngameTutorial")]
public class GameDBIngameTutorial : DatabaseEntry
{
    /// <summary>
    /// Index to icon texture..
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }

    /// <summary>
    /// Tutorial pages belonging to this tutorial.
    /// </summary>
    [XmlArray("Pages")]
    [XmlArrayItem("Page")]
    public GameDBIngameTutorialPage[] Pages { get; set; }
}

/// <summary>
/// A single tutorial page. It derives from DatabaseEntry even though it is loaded nested inside a
/// tutorial.
/// </summary>
public class GameDBIngameTutorialPage : DatabaseEntry
{
    /// <summary>
    /// Index to icon texture..
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }

    /// <summary>
    /// Text parameter of the page.
    /// </summary>
    [XmlElement("TextLocID")]
    public string TextLocID { get; set; }

    /// <summary>
    /// UI element belonging to this tutorial page. It will be highlighted.
    /// </summary>
    [XmlElement("TutorialUIItemID")]
    public string TutorialUIItemID { get; set; }
}
