/*
 * Describes one procedure type read from XML: dress and hospitalization levels, staff selection,
 * skill, role, equipment and room requirements, animation setups, complications, staff bed
 * positions and speech bubble references. The first six members are public fields rather than
 * properties, and both kinds are serialized. CollapseTreatment, AnimationSetup, BedPositionsStaff
 * and the complication list are read as nested child objects. Several arrays use XML element names
 * that differ from their property names, so data files must follow the attribute names.
 */
using Solrelix;
using System.Xml.Serialization;

[XmlRoot]
public class GameDBProcedure : DatabaseEntry
{
	[XmlElement]
	public DressLevel DressLevel;

	[XmlElement]
	public DressLevel DressLevelAfter;

	[XmlElement]
	public HospitalizationLevel HospitalizationLevel;

	[XmlElement]
	public StaffSelectionRules StaffSelectionRules;

	[XmlElement]
	public ProcedureAnimationState ProcedureAnimationState;

	[XmlElement]
	public GameDBProcedureCollapseTreatment CollapseTreatment;

	public GameDBProcedure()
	{
	}

	[XmlElement]
	public int RequiredIndistinctEmployeeCount { get; set; }

	[XmlArray("RequiredSkillsToPrescribe")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredSkillsToPrescribe { get; set; }

	/// <summary>
	/// Serialized as RequiredDoctorQualificationList with SkillRef items, so renaming the property
	/// leaves the data format unchanged.
	/// </summary>
	[XmlArray("RequiredDoctorQualificationList")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredDoctorQualifications { get; set; }

	[XmlArray("RequiredDoctorRoles")]
	[XmlArrayItem("RoleRef")]
	public DatabaseEntryRef<GameDBEmployeeRole>[] RequiredDoctorRoles { get; set; }

	[XmlArray("RequiredNurseQualificationList")]
	[XmlArrayItem("SkillRef")]
	public DatabaseEntryRef<GameDBSkill>[] RequiredNurseQualifications { get; set; }

	[XmlArray("RequiredNurseRoles")]
	[XmlArrayItem("RoleRef")]
	public DatabaseEntryRef<GameDBEmployeeRole>[] RequiredNurseRoles { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSkill> RequiredStatLabQualificationRef { get; set; }

	/// <summary>
	/// Each item is a full RequiredEquipment entry with a tag, an optional flag, a duration and a
	/// specialist-blocking flag.
	/// </summary>
	[XmlArray("RequiredEquipmentList")]
	[XmlArrayItem("RequiredEquipment")]
	public RequiredEquipment[] RequiredEquipment { get; set; }

	[XmlArray("RequiredRoomTypeList")]
	[XmlArrayItem("RequiredRoomTypeRef")]
	public DatabaseEntryRef<GameDBRoomType>[] RequiredRoomTypes { get; set; }

	[XmlElement]
	public bool AllowedOutsideOfRoom { get; set; }

	[XmlElement]
	public string ProcedureScript { get; set; }

	[XmlElement]
	public int Priority { get; set; }

	[XmlElement]
	public int AnimationFrame { get; set; }

	/// <summary>
	/// Lying and sitting poses each carry their own in, idle and out animation names.
	/// </summary>
	[XmlElement]
	public AnimationSetup AnimationSetupLying { get; set; }

	[XmlElement]
	public AnimationSetup AnimationSetupSitting { get; set; }

	[XmlElement]
	public bool Biohazard { get; set; }

	[XmlElement]
	public bool BottomProcedure { get; set; }

	[XmlArray("Complications")]
	[XmlArrayItem("Complication")]
	public GameDBProcedureComplication[] Complications { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBDepartment> DetachedDepartmentRef { get; set; }

	[XmlElement]
	public BedPositionsStaff BedPositionsStaff { get; set; }

	[XmlElement]
	public bool ReplacementSurgery { get; set; }

	[XmlElement]
	public string SpeechBubbleRefPlease { get; set; }

	[XmlElement]
	public string SpeechBubbleRefUse { get; set; }
}
