using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Game entry for examination.
/// </summary>
[XmlRootAttribute("GameDBExamination")]
public class GameDBExamination : DatabaseEntry {
    /// <summary>
    /// Cached count computed in OnPostLoad; it stays zero until post-load runs.
    /// </summary>
    private int m_referencedByMedicalConditionCount;

    /// <summary>
    /// Abbreviation for this examination.
    /// </summary>
    [XmlElement("AbbreviationLocID")]
    public string AbbreviationLocID { get; set; }
    
    /// <summary>
    /// Procedure properties for this examination.
    /// </summary>
    [XmlElement("Procedure")]
    public GameDBProcedure Procedure { get; set; }

    /// <summary>
    /// Cost of performing this examination.
    /// </summary>
    [XmlElement("Cost")]
    public int Cost { get; set; }

    /// <summary>
    /// Index to icon serving as visual representation.
    /// </summary>
    [XmlElement("IconIndex")]
    public int IconIndex { get; set; }

    /// <summary>
    /// How long the examination takes, in hours.
    /// </summary>
    [XmlElement("DurationHours")]
    public float DurationHours { get; set; }

    /// <summary>
    /// How uncomfortable is this examination for patient?
    /// </summary>
    [XmlElement("DiscomfortLevel")]
    public SymptomHazard DiscomfortLevel { get; set; }

    /// <summary>
    /// Type of the examination.
    /// </summary>
    [XmlElement("ExaminationType")]
    public ExaminationType ExaminationType { get; set; }
    
    /// <summary>
    /// Examination used for testing results when this being physical exam.
    /// </summary>
    [XmlElement("LabTestingExaminationRef")]
    public DatabaseEntryRef<GameDBExamination> LabTestingExaminationRef { get; set; }

    /// <summary>
    /// Number of examination slots across all medical conditions that point at this exam, either
    /// directly or as the lab test of a listed exam. A condition listing it twice counts twice.
    /// </summary>
    public int ReferencedByMedicalConditionCount {
        get { return m_referencedByMedicalConditionCount; }
    }

    protected override void OnPostLoad() {
        base.OnPostLoad();

        // Reset before counting, so running post-load again does not add to the old total.
        m_referencedByMedicalConditionCount = 0;
        foreach (GameDBMedicalCondition mc in Database.Instance.GetEntries<GameDBMedicalCondition>()) {
            foreach (DatabaseEntryRef<GameDBExamination> examRef in mc.Examinations) {
                // This reads every condition's Examinations and each referenced exam's lab link.
                // Those references must resolve when this runs.
                if (examRef.Entry == this || (examRef.Entry.LabTestingExaminationRef != null && examRef.Entry.LabTestingExaminationRef.Entry == this)) {
                    m_referencedByMedicalConditionCount++;
                }
            }
        }

        // The warning fires only when both qualification lists are absent; having either one is
        // enough.
        if (Procedure.RequiredDoctorQualifications == null && Procedure.RequiredSkillsToPrescribe == null) {
            Debug.LogWarning("Missing required doctor/prescribing qualifications for " + DatabaseID);
        }

        // Only needs to be specified for lab tests.
        if (LabTestingExaminationRef != null) {
            // A lab exam with no room types is only warned about here. The fallback room named in
            // the message is chosen elsewhere.
            if (LabTestingExaminationRef.Entry.Procedure.RequiredRoomTypes == null || LabTestingExaminationRef.Entry.Procedure.RequiredRoomTypes.Length == 0) {
                Debug.LogWarning( "Stat lab exam " + LabTestingExaminationRef.Entry.DatabaseID + " doesn't have room type specified, using ROOM_TYPE_STAT_LAB" );
            }
        }
    }
} // end of GameDBExamination class
