using System.Xml.Serialization;

/// <summary>
/// Role of employee in the hospital.
/// </summary>
[XmlRootAttribute("GameDBEmployeeRole")]
public class GameDBEmployeeRole : DatabaseEntry
{
    /// <summary>
    /// Id of the bit used as a flag in EMPLOYEE_FLAGS_ROLE bitfield.
    /// </summary>
    [XmlElement("FlagBit")]
    public uint FlagBit { get; set; }

    /// <summary>
    /// Occupations that can fulfill this role.
    /// </summary>
    [XmlArray("AllowedOccupations")]
    [XmlArrayItem("OccupationRef")]
    public DatabaseEntryRef< GameDBOccupation >[] AllowedOccupations { get; set; }

    /// <summary>
    /// Skills required to fulfill this role.
    /// </summary>
    [XmlArray("RequiredSkills")]
    [XmlArrayItem("SkillRef")]
    public DatabaseEntryRef< GameDBSkill >[] RequiredSkills { get; set; }

    /// <summary>
    /// Is role always considered to be checked in list of roles on employee card?
    /// </summary>
    [XmlElement("AlwaysChecked")]
    public bool AlwaysChecked { get; set; }
    
    /// <summary>
    /// Can only one of this employee be working at the same time (hospitalization)?
    /// </summary>
    [XmlElement("OnlyHospitalization")]
    public bool OnlyHospitalization { get; set; }
}
