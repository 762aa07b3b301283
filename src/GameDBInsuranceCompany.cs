using System.Xml.Serialization;

/// <summary>
/// Requirement of the insurance company that the player has to meet.
/// </summary>
[XmlRootAttribute( "GameDBInsuranceCompanyRequirement" )]
public class GameDBInsuranceCompanyRequirement : DatabaseItem {
    /// <summary>
    /// The type of the entry described.
    /// </summary>
    [XmlElement( "ConditionType" )]
    public InsuranceCompanyConditionType ConditionType { get; set; }

    /// <summary>
    /// The value to look/check against. 
    /// </summary>
    [XmlElement( "ConditionDatabaseID" )]
    public string ConditionDatabaseID { get; set; }
    
    /// <summary>
    /// The value of condition if it's numeric.
    /// </summary>
    [XmlElement( "ConditionValue" )]
    public int ConditionValue { get; set; }

    /// <summary>
    /// Should this requirement be visible in objective list?
    /// </summary>
    [XmlElement( "Hidden" )]
    public bool Hidden { get; set; }
} // end of GameDBInsuranceCompanyRequirements class



/// <summary>
/// Reward given by the insurance company.
/// </summary>
[XmlRootAttribute( "GameDBInsuranceCompanyReward" )]
public class GameDBInsuranceCompanyReward : DatabaseItem {
    /// <summary>
    /// The desired type of the entry described.
    /// </summary>
    [XmlElement( "RewardType" )]
    public InsuranceCompanyReward RewardType { get; set; }
    
    /// <summary>
    /// The desired value to assign. 
    /// </summary>
    [XmlElement( "RewardParam" )]
    public string RewardParam { get; set; }
} // end of GameDBInsuranceCompanyReward class



/// <summary>
/// Pairs one requirement with the reward given when that requirement is met.
/// </summary>
[XmlRootAttribute("GameDBInsuranceCompanyObjective")]
public class GameDBInsuranceCompanyObjective : DatabaseItem
{
    /// <summary>
    /// Difficulty description for player.
    /// </summary>
    [XmlElement("Requirement")]
    public GameDBInsuranceCompanyRequirement Requirement { get; set; }
    /// <summary>
    /// Reward granted for meeting the requirement above.
    /// </summary>
    [XmlElement("Reward")]
    public GameDBInsuranceCompanyReward Reward { get; set; }
} // end of GameDBInsuranceCompanyObjective class


/// <summary>
/// Entry of game database defining the insurance company, its
/// requirements and default statistics.
/// </summary>
[XmlRootAttribute( "GameDBInsuranceCompany" )]
public class GameDBInsuranceCompany : DatabaseEntry {
    /// <summary>
    /// Index to icon texture..s
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }

    /// <summary>
    /// Conditions the player has to satisfy for this insurance company.
    /// </summary>
    [XmlArray("Requirements")]
    [XmlArrayItem("Requirement")]
    public GameDBInsuranceCompanyRequirement[] Requirements { get; set; }

    /// <summary>
    /// Requirement and reward pairs offered by this company.
    /// </summary>
    [XmlArray("Objectives")]
    [XmlArrayItem("Objective")]
    public GameDBInsuranceCompanyObjective[] Objectives { get; set; }

    /// <summary>
    /// Relative weights for spawning patients. Their sum is given by GetOverallSpawnRate.
    /// </summary>
    [XmlArray("PatientSpawnRates")]
    [XmlArrayItem("PatientSpawnRate")]
    public int[] PatientSpawnRates { get; set; }

    /// <summary>
    /// Percentage of treatment cost that the company covers.
    /// </summary>
    [XmlElement("CoverCostPercent")]
    public int CoverCostPercent { get; set; }

    /// <summary>
    /// When true, the company does not have to be unlocked before it can be used.
    /// </summary>
    [XmlElement("AlwaysAvailable")]
    public bool AlwaysAvailable { get; set; }

    /// <summary>
    /// Default amount of patients visiting per day.
    /// </summary>
    [XmlElement( "PatientsPerDay" )]
	public int PatientsPerDay { get; set; }
	
    /// <summary>
    /// Linear factor for amount of patients.
    /// </summary>
	[XmlElement( "PatientsPerDayIncrease" )]
	public int PatientsPerDayIncrease { get; set; }

    /// <summary>
    /// Immobile patients per day.
    /// </summary>
	[XmlElement( "ImmobilePerDay" )]
	public int ImmobilePerDay { get; set; }
	
    /// <summary>
    /// Immobile patient growth linear factor.
    /// </summary>
	[XmlElement( "ImmobilePerDayIncrease" )]
	public int ImmobilePerDayIncrease { get; set; }

    /// <summary>
    /// When unlocked, insurance will add this to numbers of patients per day.
    /// </summary>
    [XmlElement("UnlockedExtraPatientsPerDay")]
    public int UnlockedExtraPatientsPerDay { get; set; }

    /// <summary>
    /// When unlocked, insurance will add this to numbers of immobile per day.
    /// </summary>
    [XmlElement("UnlockedExtraImmobilePerDay")]
    public int UnlockedExtraImmobilePerDay { get; set; }

    /// <summary>
    /// Unlock another company (by DatabaseName) after finishing this one.
    /// </summary>
    [XmlElement("UnlockCompany")]
    public string UnlockCompany { get; set; }

    /// <summary>
    /// Entry is hidden by default so it can't be accessed by button.
    /// </summary>
    [XmlElement("HiddenByDefault")]
    public bool HiddenByDefault { get; set; }

    /// <summary>
    /// Sums all spawn weights, for example 5, 3 and 2 give 10. PatientSpawnRates must not be null,
    /// because a missing array throws here. An empty array gives 0.
    /// </summary>
    public int GetOverallSpawnRate() {
        int overallRate = 0;
        foreach( int rate in PatientSpawnRates ) {
            overallRate += rate;
        }
        return overallRate;
    }
	
} // end of GameDBInsuranceCompany class
