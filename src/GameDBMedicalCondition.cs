/*
 * Defines XML-loaded records for diagnosis occurrence rates and medical conditions. A condition's
 * query methods walk its Symptoms array and compare the resolved symptom entries by reference.
 * After loading, OnPostLoad caches the main symptom and logs a warning when none of the
 * condition's treatments appears among its main symptoms' treatments. Until that hook runs,
 * GetMainSymptom returns null.
 */
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Game entry for occurrence rate of a diagnosis.
/// </summary>
[XmlRootAttribute("GameDBDiagnosisOccurrence")]
public class GameDBDiagnosisOccurrence : DatabaseEntry
{
    [XmlElement("OccurrenceRate")]
    public int OccurrenceRate {
        get; set;
    }

} // end of class GameDBDiagnosisOccurrence


/// <summary>
/// Game entry for medical condition or disease.
/// </summary>
[XmlRootAttribute("GameDBMedicalCondition")]
public class GameDBMedicalCondition : DatabaseEntry
{
    [XmlElement("AbbreviationLocID")]
    public string AbbreviationLocID { get; set;}

    /// <summary>
    /// Days after the last recovery of the first relapse.
    /// </summary>
    [XmlElement("Duration")]
    public int Duration { get; set; }

    /// <summary>
    /// Symptom properties.
    /// </summary>
    [XmlArray("Symptoms")]
    [XmlArrayItem("GameDBSymptomRules")]
    public GameDBSymptomRules[] Symptoms { get; set; }

    [XmlArray("Examinations")]
    [XmlArrayItem("ExaminationRef")]
    public DatabaseEntryRef<GameDBExamination>[] Examinations { get; set; }

    [XmlArray("Treatments")]
    [XmlArrayItem("TreatmentRef")]
    public DatabaseEntryRef<GameDBTreatment>[] Treatments { get; set; }

    [XmlElement("Disabled")]
    public bool Disabled { get; set; }

    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }
    [XmlElement( "WalkAnimSuffix" )]
    public string WalkAnimSuffix { get; set; }

    [XmlElement("WalkSpeedModifier")]
    public float WalkSpeedModifier { get; set; }

    /// <summary>
    /// How often we see this medical condition. The higher value is, the more rare diagnosis is.
    /// </summary>
    [XmlElement("OccurrenceRef")]
    public DatabaseEntryRef<GameDBDiagnosisOccurrence> OccurrenceRef { get; set; }
    [XmlElement("DepartmentRef")]
    public DatabaseEntryRef<GameDBDepartment> DepartmentRef { get; set; }
    [XmlElement("InsurancePayment")]
    public int InsurancePayment { get; set; }

    [XmlArray("Tags")]
    [XmlArrayItem("Tag")]
    public string[] Tags { get; set; }


    /// <summary>
    /// Matches by object reference, so only the exact symptom instance the database resolved
    /// counts, and Symptoms must be non-null.
    /// </summary>
    public bool HasSymptom(GameDBSymptom symptom)
    {
        foreach (GameDBSymptomRules symptomRule in Symptoms)
        {
            if (symptomRule.GameDBSymptomRef.Entry == symptom)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true at the first symptom that leaves the patient immobile or intubated, and every
    /// rule's symptom reference must resolve to an entry.
    /// </summary>
    public bool HasImmobileSymptom() {
        foreach( GameDBSymptomRules symptomRule in Symptoms ) {
            if( symptomRule.GameDBSymptomRef.Entry.PatientMobility == PatientMobility.IMOBILE 
             || symptomRule.GameDBSymptomRef.Entry.PatientMobility == PatientMobility.INTUBATED ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first matching rule's percentage, so a symptom missing from the list and one
    /// listed at 0 percent both yield 0.
    /// </summary>
    public int GetSymptomProbability(GameDBSymptom symptom)
    {
        foreach (GameDBSymptomRules symptomRule in Symptoms)
        {
            if (symptomRule.GameDBSymptomRef.Entry == symptom)
            {
                return symptomRule.ProbabilityPercent;
            }
        }
        return 0;
    }

    /// <summary>
    /// Set only by OnPostLoad, and it stays null for a condition with no symptom marked as main.
    /// </summary>
    [XmlIgnore]
    private GameDBSymptom m_mainSymptom;
    public GameDBSymptom GetMainSymptom() {
        return m_mainSymptom;
    }

    protected override void OnPostLoad() {
        bool missingTreatmentSequence = false;

        // Pairs every condition treatment with every treatment of every main symptom. The break
        // leaves only the innermost loop, so the outer loops keep running after a match, but the
        // flag stays true.
        foreach( DatabaseEntryRef< GameDBTreatment >  mcTreatmentRef in Treatments ) {
            foreach( GameDBSymptomRules symRuleRef in Symptoms ) {
                GameDBSymptom symptom = symRuleRef.GameDBSymptomRef.Entry;
                if( !symptom.IsMainSymptom || symptom.Treatments == null ) {
                    continue;
                }

                foreach( DatabaseEntryRef< GameDBTreatment > symptomTreatmentRef in symptom.Treatments ) {
                    GameDBTreatment symptomTreatment = mcTreatmentRef.Entry;
                    if( symptomTreatment == symptomTreatmentRef.Entry ) {
                        missingTreatmentSequence = true;
                        break;
                    }
                }
            }
        }

        // When several symptoms are marked main, the last one in Symptoms order is kept.
        foreach ( GameDBSymptomRules symRuleRef in Symptoms ) {
            if( symRuleRef.GameDBSymptomRef.Entry.IsMainSymptom ) {
                m_mainSymptom = symRuleRef.GameDBSymptomRef.Entry;
            }
        }

        // Warns when no pairing matched, which also happens when the condition has no treatments
        // or no main symptom with treatments.
        if( !missingTreatmentSequence ) {
            Debug.LogWarning( "Missing treatment for main symptom of " + DatabaseID + " in treatment sequence!" );
        }

    }

    /// <summary>
    /// A null Tags array means no tags, and matching uses string equality, so it is exact and
    /// case-sensitive.
    /// </summary>
    public bool HasTag( string tag ) {
        if( Tags == null ) {
            return false;
        }
        return System.Array.IndexOf( Tags, tag ) > -1;
    }

} // end of GameDBMedicalCondition class
