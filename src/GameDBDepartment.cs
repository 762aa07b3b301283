/*
 * Describes a hospital department loaded from XML: the room types it needs for clinic and
 * hospitalization work, minimum staff counts, required skills, prestige modifiers and display
 * settings. After loading, OnPostLoad scans every medical condition the Database holds and keeps
 * those whose DepartmentRef points at this entry, sorting them into weighted pools by mobility and
 * the clinic tag. AllowsRoom and CanHaveAnyRoom both match room types against the two requirement
 * lists, and only AllowsRoom weighs unlock state. The diagnosis getters return null until
 * OnPostLoad has run.
 */
using System.Xml.Serialization;
using GLib;
using System.Collections.Generic;
using UnityEngine;
using Solrelix;

[XmlRoot]
public class GameDBDepartment : DatabaseEntry
{
	/// <summary>
	/// Every condition of this department, filled by OnPostLoad and not serialized.
	/// </summary>
	private List<GameDBMedicalCondition>			m_diagnoses;
	/// <summary>
	/// Clinic pool: only the mobile conditions tagged "clinic", so it is a subset of the mobile
	/// pool.
	/// </summary>
	private WeightedRandomizer<GameDBMedicalCondition>	m_diagnosisRandomizerClinic;
	private WeightedRandomizer<GameDBMedicalCondition>	m_diagnosisRandomizerMobile;
	/// <summary>
	/// Each condition of this department goes into exactly one of the mobile and immobile pools.
	/// </summary>
	private WeightedRandomizer<GameDBMedicalCondition>	m_diagnosisRandomizerImmobile;

	[XmlElement]
	public bool LockedByDefault { get; set; }

	[XmlElement]
	public bool HospitalizationLockedByDefault { get; set; }	
	[XmlArray ("RequiredRoomsClinic")]
	public GameDBDepartmentRoomRequirement[] RequiredRoomsClinic { get; set; }
	
	[XmlArray ("RequiredRoomsHospitalization")]
	public GameDBDepartmentRoomRequirement[] RequiredRoomsHospitalization { get; set; }

	[XmlElement]
	public int	MinClinicnDoctorsDay { get; set; }
	
	[XmlElement]
	public int  MinClinicnTechnologistDay { get; set; }
	
	[XmlElement]
	public int MinHospitalizationDoctorsDay { get; set; }
	
	[XmlElement]
	public int MinHospitalizationDoctorNight { get; set; }
	
	[XmlElement]
	public int MinHospitalizationNursesDay { get; set; }
	
	[XmlElement]
	public int MinHospitalizationNursesNight { get; set; }
	
	[XmlElement]
	public int  MinSurgeonsDay { get; set; }
	
	[XmlElement]
	public int  MinAnestezilogistDay { get; set; }
	
	[XmlElement]
	public int  MinSurgeryNurseDay { get; set; }
	
	[XmlElement]
	public int  MinStretchers { get; set; }

	[XmlElement]
	public int IconID { get; set; }

	[XmlArray("PatientRounds")]
	[XmlArrayItem("ExaminationRef")]
	public DatabaseEntryRef<GameDBExamination>[] PatientRoundsExaminations { get; set; }

	[XmlElement]
	public bool Hidden { get; set; }

	[XmlElement]
	public int  MinDoctorLevel { get; set; }
	
	[XmlElement]
	public DatabaseEntryRef<GameDBSkill>  FirstDoctorSpecialization { get; set; }
	
	[XmlElement]
	public DatabaseEntryRef<GameDBSkill>  LabQualification { get; set; }
	
	[XmlArray("SecondDoctorSpecializations")]
	[XmlArrayItem("SkillRef")]
	public  DatabaseEntryRef<GameDBSkill>[] SecondDoctorSpecializations { get; set; }
	
	[XmlElement]
	public DatabaseEntryRef<GameDBSkill>  SurgerySpecialization { get; set; }
	
	[XmlElement]
	public bool NoClinic { get; set; }

	[XmlArray("EmergencyTreatments")]
	[XmlArrayItem("TreatmentRef")]
	public DatabaseEntryRef<GameDBTreatment>[] EmergencyTreatments { get; set; }

	[XmlElement]
	public int PatientGenerationWeight { get; set; }

	[XmlElement]
	public string PrefabTag { get; set; }

	[XmlElement]
    public int PrefabButtonIndex { get; set; }

    [XmlElement]
    public float PrestigeModifierStaff { get; set; }

    [XmlElement]
    public float PrestigeModifierPatients { get; set; }

    [XmlElement]
    public float PrestigeModifierTreated { get; set; }

    [XmlElement]
    public float PrestigeModifierDead { get; set; }

	[XmlElement]
	public int DisplayIndex { get; set; }

    /// <summary>
    /// The clinic list is checked first, so a room type in both lists follows the clinic rule. For
    /// example, if it is in both with departmentUnlocked true and hospitalizationUnlocked false,
    /// the result is ALLOWED. Entries are compared with == on the resolved requirement entries.
    /// </summary>
    public Solrelix.PlacementValidationResult AllowsRoom(GameDBRoomType roomType, bool departmentUnlocked, bool hospitalizationUnlocked)
    {
        if (RequiredRoomsClinic != null)
        {
            foreach (GameDBDepartmentRoomRequirement roomRequirement in RequiredRoomsClinic)
            {
                if (roomRequirement.RoomDatabaseEntryRef.Entry == roomType)
                {
                    return departmentUnlocked ? PlacementValidationResult.ALLOWED: PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
                }
            }            
        }

		if (RequiredRoomsHospitalization != null)
		{
            foreach (GameDBDepartmentRoomRequirement roomRequirement in RequiredRoomsHospitalization)
            {
                if (roomRequirement.RoomDatabaseEntryRef.Entry == roomType)
                {
                    // Hospitalization rooms need both the department and its hospitalization
                    // unlocked.
                    return departmentUnlocked && hospitalizationUnlocked ? PlacementValidationResult.ALLOWED: PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE;
                }
            }
		}

        // A room in neither list is refused whatever the unlock flags are, and so is every room
        // when both lists are null.
        return PlacementValidationResult.NOT_ALLOWED_AT_DEPARTMENT;
    }

	protected override void OnPostLoad()
	{
		// Runs the base post-load step before building the pools.
		base.OnPostLoad();

		// Creating the list and pools again means a repeat call rebuilds them instead of adding
		// conditions twice.
		m_diagnoses = new List<GameDBMedicalCondition>();
		m_diagnosisRandomizerClinic = new WeightedRandomizer<GameDBMedicalCondition>();
		m_diagnosisRandomizerMobile = new WeightedRandomizer<GameDBMedicalCondition>();
		m_diagnosisRandomizerImmobile = new WeightedRandomizer<GameDBMedicalCondition>();

		foreach (GameDBMedicalCondition medicalCondition in Database.Instance.GetEntries<GameDBMedicalCondition>())
		{
			// Conditions with no DepartmentRef, or with one that points at another department, are
			// skipped.
			if ((medicalCondition.DepartmentRef != null) && (medicalCondition.DepartmentRef.Entry == this ))
			{
				m_diagnoses.Add(medicalCondition);

				// The OccurrenceRate of the condition's occurrence entry is its weight in every
				// pool it joins.
				if (medicalCondition.HasImmobileSymptom())
				{
					m_diagnosisRandomizerImmobile.AddObject(medicalCondition, medicalCondition.OccurrenceRef.Entry.OccurrenceRate);
				}
				else
				{
					m_diagnosisRandomizerMobile.AddObject(medicalCondition, medicalCondition.OccurrenceRef.Entry.OccurrenceRate);

					// Only mobile conditions are checked for the clinic tag, so an immobile
					// condition never enters the clinic pool even when tagged.
					if (medicalCondition.HasTag("clinic"))
					{
						m_diagnosisRandomizerClinic.AddObject(medicalCondition, medicalCondition.OccurrenceRef.Entry.OccurrenceRate);
					}
                }
			}
		}

		// Logs the pool sizes in clinic, mobile, immobile order, for example "Department X: 2 + 5
		// + 1 C/M/I diagnoses".
		Debug.Log("Department " + DatabaseID + ": " + m_diagnosisRandomizerClinic.Count + " + " + m_diagnosisRandomizerMobile.Count + " + " + m_diagnosisRandomizerImmobile.Count + " C/M/I diagnoses");
	}

	/// <summary>
	/// Null until OnPostLoad has run.
	/// </summary>
	[XmlIgnore]
	public List<GameDBMedicalCondition> Diagnoses 
	{ 
		get { return m_diagnoses; } 
	}

	[XmlIgnore]
	public WeightedRandomizer<GameDBMedicalCondition> DiagnosisRandomizerClinic
	{ 
		get { return m_diagnosisRandomizerClinic; } 
	}

	[XmlIgnore]
	public WeightedRandomizer<GameDBMedicalCondition> DiagnosisRandomizerMobile
	{ 
		get { return m_diagnosisRandomizerMobile; } 
	}

	[XmlIgnore]
	public WeightedRandomizer<GameDBMedicalCondition> DiagnosisRandomizerImmobile
	{ 
		get { return m_diagnosisRandomizerImmobile; } 
	}

	/// <summary>
	/// True as soon as any given room type matches an entry in either requirement list. It ignores
	/// unlock state, and an empty array gives false.
	/// </summary>
	public bool CanHaveAnyRoom(DatabaseEntryRef<GameDBRoomType>[] roomTypes)
	{
		foreach (DatabaseEntryRef<GameDBRoomType> roomType in roomTypes)
		{
			if (RequiredRoomsClinic != null)
			{
				foreach (GameDBDepartmentRoomRequirement roomRequirement in RequiredRoomsClinic)
				{
					if (roomType.Entry == roomRequirement.RoomDatabaseEntryRef.Entry)
					{
						return true;
					}
				}
			}

			if (RequiredRoomsHospitalization != null)
			{
				foreach (GameDBDepartmentRoomRequirement roomRequirement in RequiredRoomsHospitalization)
				{
					if (roomType.Entry == roomRequirement.RoomDatabaseEntryRef.Entry)
					{
						return true;
					}
				}
			}
			
		}

		return false;
	}
}
