/*
 * Declares XML-serialized definitions for game database entries: room types and their equipment
 * requirements, schedules, skills, sound settings, localized string tables, symptoms, treatments,
 * tweakable values, voices and walls. Most types only carry data read by XmlSerializer. A few
 * override OnPostLoad to derive values by scanning other entries through
 * Database.Instance.GetEntries: cached object lists for room types, reference counts for symptoms
 * and treatments, and a word count for string tables. GameDBRoomType.UpdateLocalizedData sorts
 * lists that OnPostLoad creates, so it needs OnPostLoad to have run first.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

/// <summary>
/// Room type definition; the three Required*Cached lists are not serialized and stay null until
/// OnPostLoad creates them.
/// </summary>
[XmlRoot]
public class GameDBRoomType : DatabaseEntry
{
	[XmlElement] public String            AbbreviationLocID       { get; set; }
	[XmlElement] public int               TextureID               { get; set; }
	[XmlElement] public int               IconIndex               { get; set; }
	[XmlElement] public Solrelix.AccessRights AccessRights         { get; set; }
	[XmlElement] public DatabaseEntryRef<GameDBSoundEvent> FullRoomSoundEvent { get; set; }

	/// <summary>
	/// Each element's Tag is matched against object tags in OnPostLoad to fill the cached lists;
	/// the XML uses GameDBRequiredEquipment as the item element name.
	/// </summary>
	[XmlArray("RequiredEquipment"), XmlArrayItem("GameDBRequiredEquipment")]
	public GameDBRoomEquipmentRequirement[] RequiredEquipment { get; set; }

	[XmlElement] public int               MinWidth                { get; set; }
	[XmlElement] public int               MinHeight               { get; set; }
	[XmlElement] public bool              LockedByDefault         { get; set; }
	
	[XmlArray("BuildingModeFilters"), XmlArrayItem("Tag")]
	public String[] BuildingModeFilterTags { get; set; }
	
	[XmlElement] public bool              AcceptsOutpatients      { get; set; }
	[XmlElement] public bool              NoNightShift            { get; set; }

	[XmlArray("Tags"), XmlArrayItem("Tag")]
	public String[] Tags { get; set; }

	/// <summary>
	/// These return the cached list instances themselves, so a caller that adds to or removes from
	/// a returned list changes the room type's cache.
	/// </summary>
	[XmlIgnore] public List<GameDBObject>            RequiredObjectsCached { get { return m_requiredObjectsCached; } }
	[XmlIgnore] public List<GameDBCompositeObject>   RequiredCompositeObjectsCached { get { return m_requiredCompositeObjectsCached; } }
	[XmlIgnore] public List<GameDBPrefabObject>      RequiredPrefabObjectsCached { get { return m_requiredPrefabsCached; } }
	[XmlElement] public DatabaseEntryRef<GameDBSkill> RequiredSkill { get; set; }
	[XmlElement] public float                        StatisticsMultiplier { get; set; }

	private List<GameDBObject>          m_requiredObjectsCached;
	private List<GameDBCompositeObject> m_requiredCompositeObjectsCached;
	private List<GameDBPrefabObject>    m_requiredPrefabsCached;

	/// <summary>
	/// A null Tags array means "no tags", so the method returns false instead of throwing.
	/// Array.IndexOf uses default string equality, which is exact and case-sensitive: with Tags
	/// {"Bed","Sink"}, HasTag("bed") is false.
	/// </summary>
	public bool HasTag(string tag)
	{
		if (Tags == null) return false;
		return Array.IndexOf(Tags, tag) > -1;
	}

    /// <summary>
    /// For each requirement, scans every loaded entry of one object kind and keeps those carrying
    /// the requirement's tag. The Contains check stops an object matching several requirements from
    /// being added twice: with tags "Bed" and "Monitor", an object tagged with both is listed once.
    /// The work grows with requirements × entries × list length.
    /// </summary>
    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        // The lists are created even when RequiredEquipment is null, so the cached properties and
        // UpdateLocalizedData then see empty lists rather than null; any earlier contents are
        // replaced.
        m_requiredObjectsCached = new List<GameDBObject>();
        m_requiredCompositeObjectsCached = new List<GameDBCompositeObject>();
        m_requiredPrefabsCached = new List<GameDBPrefabObject>();

        if (RequiredEquipment != null)
        {
            foreach (var requirement in RequiredEquipment)
            {
                foreach (var obj in Database.Instance.GetEntries<GameDBObject>())
                {
                    if (obj.HasTag(requirement.Tag) && !m_requiredObjectsCached.Contains(obj))
                    {
                        m_requiredObjectsCached.Add(obj);
                    }
                }
            }

            // The same tag scan is repeated for composite objects and then prefabs. Each kind
            // fills its own list, so which list an entry lands in depends only on the type it is
            // fetched as.
            foreach (var requirement in RequiredEquipment)
            {
                foreach (var obj in Database.Instance.GetEntries<GameDBCompositeObject>())
                {
                    if (obj.HasTag(requirement.Tag) && !m_requiredCompositeObjectsCached.Contains(obj))
                    {
                        m_requiredCompositeObjectsCached.Add(obj);
                    }
                }
            }


            foreach (var requirement in RequiredEquipment)
            {
                foreach (var obj in Database.Instance.GetEntries<GameDBPrefabObject>())
                {
                    if (obj.HasTag(requirement.Tag) && !m_requiredPrefabsCached.Contains(obj))
                    {
                        m_requiredPrefabsCached.Add(obj);
                    }
                }
            }
        }
    }

	/// <summary>
	/// Orders the object and composite lists by localized text with String.Compare, which compares
	/// using the current culture. The prefab list keeps the order in which OnPostLoad found its
	/// entries. If OnPostLoad has not run, the fields are still null and Sort throws.
	/// </summary>
	public override void UpdateLocalizedData()
	{
		m_requiredObjectsCached.Sort((GameDBObject gameDBObject1, GameDBObject gameDBObject2) => 
		{
			return String.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1), StringTable.GetInstance().GetLocalizedText(gameDBObject2));
		});

		m_requiredCompositeObjectsCached.Sort((GameDBCompositeObject gameDBObject1, GameDBCompositeObject gameDBObject2) => 
		{
			return String.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1), StringTable.GetInstance().GetLocalizedText(gameDBObject2));
		});
	}
}

/// <summary>
/// Tag is a public field rather than a property; XmlSerializer reads and writes both the same way.
/// </summary>
[XmlRoot]
public class GameDBRoomEquipmentRequirement : DatabaseItem
{
	[XmlElement] public int     MinCount { get; set; }
	[XmlElement] public int     MaxCount { get; set; }
	[XmlElement] public String  Tag;
}

[XmlRoot]
public class GameDBSatisfactionModifier : DatabaseEntry
{
	[XmlElement] public int             Value     { get; set; }
}

/// <summary>
/// DoctorsRounds is stored under the XML element name Examinations, with ExaminationRef items, so
/// the XML name differs from the property name.
/// </summary>
[XmlRoot]
public class GameDBSchedule : DatabaseEntry
{
	[XmlElement] public float                               StartTime           { get; set; }
	[XmlElement] public float                               EndTime             { get; set; }
	[XmlElement] public bool                                HiddenInUI          { get; set; }

	[XmlArray("Examinations"), XmlArrayItem("ExaminationRef")]
	public DatabaseEntryRef<GameDBExamination>[]            DoctorsRounds       { get; set; }
}

[XmlRoot]
public class GameDBSkill : DatabaseEntry
{
	[XmlElement] public String                              AbbreviationLocID       { get; set; }
	[XmlElement] public int                                 IconIndex               { get; set; }
	/// <summary>
	/// Points at another skill entry, which lets skills form a parent/child chain.
	/// </summary>
	[XmlElement] public DatabaseEntryRef<GameDBSkill>       ParentSkill             { get; set; }
	[XmlElement] public int                                 ExtraLevelingPercent    { get; set; }
}

[XmlRoot]
public class GameDBSoundBus : DatabaseEntry
{
	[XmlElement] public String   MixerGroup    { get; set; }
	[XmlElement] public int      PlaybackLimit { get; set; }
}

[XmlRoot]
public class GameDBSoundConfig : DatabaseEntry
{
	[XmlElement] public float    LowPassCenter     { get; set; }
	[XmlElement] public float    LowPassEdge       { get; set; }
	[XmlElement] public float    VolumeDBZoomIn    { get; set; }
	[XmlElement] public float    VolumeDBZoomOut   { get; set; }
}

[XmlRoot]
public class GameDBSoundEnvelope : DatabaseEntry
{
	[XmlElement] public float   Sustain   { get; set; }
	[XmlElement] public float   Release   { get; set; }
}

[XmlRoot]
public class GameDBSoundEvent : DatabaseEntry
{
	[XmlArray("AudioClips"), XmlArrayItem("AudioClip")]
	public String[] AudioClips { get; set; }

	[XmlElement] public DatabaseEntryRef<GameDBSoundBus>        SoundBusRef { get; set; }
	[XmlElement] public float                                   VolumeDB    { get; set; }
}

[XmlRoot]
public class GameDBSpeechBubble : DatabaseEntry
{
	[XmlElement] public int    TextureID  { get; set; }
}

[XmlRoot]
public class GameDBStatistic : DatabaseEntry
{
	[XmlElement] public int     Value         { get; set; }
	[XmlElement] public String  PlatformValue { get; set; }

}

/// <summary>
/// One LocID/Text pair of a string table; Text may be absent, which GameDBStringTable.OnPostLoad
/// reports as an error.
/// </summary>
[XmlRoot]
public class GameDBLocalizedString : DatabaseItem
{
    [XmlElement] public String LocID { get; set; }
    [XmlElement] public String Text  { get; set; }
}

[XmlRoot]
public sealed class GameDBStringTable : DatabaseEntry
{
    [XmlElement] public String LanguageCode        { get; set; }
    [XmlElement] public String LanguageNameLocalized { get; set; }

	[XmlArray("Contributors"), XmlArrayItem("Name")]
	public String[] ContributorNames { get; set; }

	[XmlArray("LocalizedStrings"), XmlArrayItem("GameDBLocalizedString")]
	public GameDBLocalizedString[] LocalizedStrings { get; set; }

    /// <summary>
    /// Counts words by splitting each present Text on single spaces and counting the pieces, so
    /// "Hello  world" (two spaces) counts as 3 and an empty string counts as 1. An entry with no
    /// Text but a LocID is logged as an error naming the language code and LocID. An entry with
    /// neither is skipped without a message. The total is logged once per table, under its
    /// DatabaseID.
    /// </summary>
    protected override void OnPostLoad()
    {
        int totalWordCount = 0;

        foreach (var localizedString in LocalizedStrings)
        {
            if (localizedString.Text != null)
            {
                int wordCount = localizedString.Text.Split(' ').Length;
                totalWordCount += wordCount;
            }
            else if (localizedString.LocID != null)
            {
                UnityEngine.Debug.LogError("Missing string " + LanguageCode + ":" + localizedString.LocID);
            }
        }

        UnityEngine.Debug.Log("Word count in " + DatabaseID + ": \t" + totalWordCount);
    }
}

[XmlRoot]
public class GameDBSymptom : DatabaseEntry
{
	[XmlElement] public String                              DescriptionLocID        { get; set; }
	[XmlElement] public DatabaseEntryRef<GameDBDepartment>  DepartmentRef           { get; set; }

	[XmlArray("Examinations"), XmlArrayItem("ExaminationRef")]
	public DatabaseEntryRef<GameDBExamination>[]            Examinations            { get; set; }
	
	[XmlArray("Treatments"), XmlArrayItem("TreatmentRef")]
	public DatabaseEntryRef<GameDBTreatment>[]              Treatments              { get; set; }
	[XmlElement] public DatabaseEntryRef<GameDBProcedure>   CollapseProcedureRef    { get; set; }
	[XmlElement] public DatabaseEntryRef<GameDBSymptom>     CollapseSymptomRef      { get; set; }
	[XmlElement] public float                               RiskOfCollapseStartHours{ get; set; }
	[XmlElement] public float                               RiskOfCollapseEndHours  { get; set; }
	[XmlElement] public bool                                PlanAllTreatments       { get; set; }
	[XmlElement] public bool                                Visible                 { get; set; }
	[XmlElement] public bool                                PatientComplains        { get; set; }
	[XmlElement] public SymptomHazard                       Hazard                  { get; set; }
	[XmlElement] public int                                 ShameLevel              { get; set; }
	[XmlElement] public SymptomHazard                       DiscomfortLevel         { get; set; }
	[XmlElement] public bool                                IsMainSymptom           { get; set; }
	[XmlElement] public float                               RiskOfDeathStartHours   { get; set; }
	[XmlElement] public float                               RiskOfDeathEndHours     { get; set; }
	[XmlElement] public PatientMobility                     PatientMobility         { get; set; }
	[XmlElement] public bool                                CanNotTalk              { get; set; }
	[XmlElement] public int                                 BleedingLevel           { get; set; }
	[XmlElement] public bool                                DiscoveredByMonitoring  { get; set; }
	[XmlElement] public int                                 IconIndex               { get; set; }

	/// <summary>
	/// Not serialized; it holds zero until this symptom's OnPostLoad counts the references to it.
	/// </summary>
	[XmlIgnore] public int                                  ReferencedByDiagnosisCount { get { return m_referencedByDiagnosisCount; } }
	private int m_referencedByDiagnosisCount;

    /// <summary>
    /// Counts the symptom rules, across every medical condition, whose ref resolves to this
    /// symptom. A condition that lists it twice adds 2. Rules with a null ref are logged with the
    /// condition's DatabaseID and skipped, so one bad rule does not stop the count.
    /// </summary>
    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        m_referencedByDiagnosisCount = 0;
        foreach (var diag in Database.Instance.GetEntries<GameDBMedicalCondition>())
        {
            foreach (var symRule in diag.Symptoms)
            {
                if (symRule.GameDBSymptomRef == null)
                {
                    UnityEngine.Debug.LogWarning("Missing symptom in symptom rules in " + diag.DatabaseID);
                    continue;
                }

                if (symRule.GameDBSymptomRef.Entry == this) m_referencedByDiagnosisCount++;
            }
        }
    }
}

[XmlRoot]
public class GameDBTreatment : DatabaseEntry
{
	[XmlElement] public String                              AbbreviationLocID           { get; set; }
	[XmlElement] public GameDBProcedure                     Procedure                   { get; set; }
	[XmlElement] public int                                 Cost                        { get; set; }
	[XmlElement] public int                                 IconIndex                   { get; set; }
	[XmlElement] public float                               DurationHours               { get; set; }
	[XmlElement] public SymptomHazard                       DiscomfortLevel             { get; set; }
	[XmlElement] public int                                 SuccessRatePercent          { get; set; }
	[XmlElement] public TreatmentType                       TreatmentType               { get; set; }
	[XmlElement] public ReceiptType                         ReceiptType                 { get; set; }
	[XmlElement] public DatabaseEntryRef<GameDBTreatment>   HospitalizationTreatmentRef { get; set; }
	[XmlElement] public bool                                AllowedWithAnyHospitalization { get; set; }

	[XmlElement] public int                                 ReferencedByMedicalConditionCount { get { return m_referencedByMedicalConditionCount; } }
	private int m_referencedByMedicalConditionCount;

    /// <summary>
    /// Counts the references to this treatment across all medical conditions' Treatments arrays,
    /// the same way symptoms are counted. It then logs a warning only when the procedure has
    /// neither doctor qualifications nor prescribing skills; setting either one suppresses the
    /// warning.
    /// </summary>
    protected override void OnPostLoad()
    {
        base.OnPostLoad();

        m_referencedByMedicalConditionCount = 0;
        foreach (var diag in Database.Instance.GetEntries<GameDBMedicalCondition>())
        {
            foreach (var treatmentRef in diag.Treatments)
            {
                if (treatmentRef.Entry == this) m_referencedByMedicalConditionCount++;
            }
        }

        if (Procedure.RequiredDoctorQualifications == null && Procedure.RequiredSkillsToPrescribe == null) UnityEngine.Debug.LogWarning("Missing required doctor/prescribing qualifications for " + DatabaseID);
    }
}

[XmlRoot]
public class GameDBTweakableFloat : DatabaseEntry
{
	[XmlElement] public float     Value  { get; set; }
}

[XmlRoot]
public class GameDBTweakableInt : DatabaseEntry
{
	[XmlElement] public int Value  { get; set; }
}

[XmlRoot]
public class GameDBVoice : DatabaseEntry
{
	[XmlElement] public String SoundEventSuffix { get; set; }

	[XmlArray("Tags"), XmlArrayItem("Tag")]
	public String[] Tags { get; set; }

	/// <summary>
	/// Same rule as the room type's HasTag: a null Tags array returns false, and matching is exact
	/// and case-sensitive.
	/// </summary>
	public bool HasTag(string tag)
	{
		if (Tags == null) return false;
		return Array.IndexOf(Tags, tag) > -1;
	}
}

[XmlRoot]
public class GameDBWall : DatabaseEntry
{
	[XmlElement] public String AbbreviationLocID    { get; set; }
	[XmlElement] public int    TextureID            { get; set; }
	[XmlElement] public int    TextureIDPattern     { get; set; }
	[XmlElement] public bool   AlwaysVisible        { get; set; }
	[XmlElement] public bool   Invisible            { get; set; }
	[XmlElement] public int    Cost                 { get; set; }
	[XmlElement] public int    IconIndex            { get; set; }
	[XmlElement] public bool   Hidden               { get; set; }
}
