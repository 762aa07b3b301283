/*
 * Describes a procedure's participants and setup: the patient, doctors, nurses, other employees,
 * an optional lab specialist, up to 20 equipment objects, a room, and an availability bit mask.
 * The class is marked for XmlSerializer, so public fields are saved and loaded. Validate then
 * moves the older single doctor and nurse fields into their lists. EmployeeCharacter resolves the
 * acting employee. IsProcedureAvailable decides from the mask whether the procedure can go ahead.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;

namespace Solrelix
{
[XmlRoot]
public class ProcedureScene
{
	
	 public ProcedureScene()
	{
		m_doctors     = new List<GLib.EntityIDPointer<GLib.Entity>>();
		m_nurses      = new List<GLib.EntityIDPointer<GLib.Entity>>();
		m_indistinctEmployees = new List<GLib.EntityIDPointer<GLib.Entity>>();
		{
			// The debug lists are created only when running in the editor and stay null elsewhere.
			if(Application.isEditor)
			{
				m_DEBUGmissingSkills    = new List<GameDBPointer<GameDBSkill>>();
				m_DEBUGmissingObjectTags= new List<string>();
			}
		}
	}
		
	/// <summary>
	/// Run after loading: a non-null legacy m_doctor or m_nurse is appended to its list and then
	/// nulled. That keeps the move from repeating on a later call and keeps the field out of the
	/// next save.
	/// </summary>
	public void Validate()
	{
		if(m_doctor != null)
		{
			Debug.LogWarning("Fixed old format of doctor in procedure scene");
			m_doctors.Add(m_doctor);
			m_doctor = null;
		}
		if(m_nurse != null)
		{
			Debug.LogWarning("Fixed old format of nurse in procedure scene");
			m_nurses.Add(m_nurse);
			m_nurse = null;
		}
	}
	
	public GLib.Entity MainCharacter 					{ get { return m_patient.GetEntity(); } }
	
	/// <summary>
	/// Priority order: a lab specialist whose entity resolves, then the first doctor, then the
	/// first nurse, otherwise null. Only index 0 of each list is tried, so a second doctor is never
	/// used even if the first does not resolve.
	/// </summary>
	public GLib.Entity EmployeeCharacter
	{ 
		get 
		{ 
			if(m_labSpecialist != null && m_labSpecialist.GetEntity() != null)
			{
				return m_labSpecialist.GetEntity();
			}
				
			if(m_doctors != null && m_doctors.Count>0)
			{
				if(m_doctors[0].GetEntity() != null)
					return m_doctors[0].GetEntity();
			}
			if(m_nurses != null && m_nurses.Count>0)
			{
				if(m_nurses[0].GetEntity() != null)
					return m_nurses[0].GetEntity();
			}
			return null; 
		} 
	
	}
	
	/// <summary>
	/// Excluded from XML because m_doctors already carries the data. The setter leaves exactly one
	/// entry and needs m_doctors to be non-null.
	/// </summary>
	[XmlIgnore]	public GLib.EntityIDPointer<GLib.Entity> Doctor
	{
		get			 	{ if(m_doctors != null && m_doctors.Count>0) return m_doctors[0]; else return null; }
		set				{ if(m_doctors.Count > 0) m_doctors.Clear(); m_doctors.Add(value); }
	}
	/// <summary>
	/// Same single-entry rule as Doctor, applied to m_nurses.
	/// </summary>
	[XmlIgnore]	public GLib.EntityIDPointer<GLib.Entity> Nurse
	{
		get			 	{ if(m_nurses != null && m_nurses.Count>0) return m_nurses[0]; else return null; }
		set				{ if(m_nurses.Count > 0) m_nurses.Clear(); m_nurses.Add(value); }
	}
	
	public List<GLib.EntityIDPointer<GLib.Entity>> m_doctors;
	public List<GLib.EntityIDPointer<GLib.Entity>> m_nurses;
	public List<GLib.EntityIDPointer<GLib.Entity>> m_indistinctEmployees;
	
	public GLib.EntityIDPointer<GLib.Entity>	m_nurse;
	public GLib.EntityIDPointer<GLib.Entity>	m_doctor;
	
	public GLib.EntityIDPointer<GLib.Entity>	m_patient;
	
	public GLib.EntityIDPointer<GLib.Entity>	m_labSpecialist;
	
	private const int MAX_EQUIPMENT_COUNT 					= 20;
	public  GLib.EntityIDPointer<TileObject>[] m_equipment 	= new GLib.EntityIDPointer<TileObject>[MAX_EQUIPMENT_COUNT];
	
	/// <summary>
	/// Each filled slot gives up its object: the object's User is reset only when it is a
	/// Department, and other users are left alone. Every slot ends up null.
	/// </summary>
	public void ClearEquipment()
	{
		for(int e=0; e<MAX_EQUIPMENT_COUNT; e++)
		{
			if(m_equipment[e] != null)
			{
				if(m_equipment[e].GetEntity().User is Department)
					m_equipment[e].GetEntity().User = null;
			}
				
			m_equipment[e] = null;
		}
	}
	
	public ProcedureSceneAvailability m_availability = ProcedureSceneAvailability.UNKNOWN;
	
	/// <summary>
	/// Treats the value as bit flags, and any one of the tested flags blocks the procedure. For
	/// example, STAFF_UNAVAILABLE combined with other bits returns false. Flags not tested here,
	/// such as UNKNOWN on its own, do not block.
	/// </summary>
	public static bool IsProcedureAvailable(ProcedureSceneAvailability availability)
	{
		if((availability & ProcedureSceneAvailability.NO_FREE_BED) > 0)
			return false;
        if ((availability & ProcedureSceneAvailability.PATIENT_CAN_NOT_TALK) > 0)
			return false;
        if ((availability & ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE) > 0)
			return false;
        if ((availability & ProcedureSceneAvailability.STAFF_NOT_QUALIFIED) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.ONLY_CLINIC) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.STAFF_UNAVAILABLE) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.DOCTOR_CAN_NOT_PRESCRIBE) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.ALREADY_HOSPITALIZED) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.EMERGENCY_NO_SURGERY) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.REQUIRED_HOSPITALIZATION_UNAVAILABLE) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.EMERGENCY_NO_HOSPITALIZATION) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.NOT_AVAILABLE_DEPARTMENT) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.NO_ROOM) > 0)
			return false;
		if ((availability & ProcedureSceneAvailability.STAFF_UNAVAILABLE_NIGHT) > 0)
			return false;
		return true;
	}
	
	public List<GameDBPointer<GameDBSkill>> m_DEBUGmissingSkills;
	public List<string> m_DEBUGmissingObjectTags;
	public GLib.EntityIDPointer<Room> m_room;
	
	/// <summary>
	/// Builds the enum's name for the mask, then each missing skill's DatabaseID and each missing
	/// object tag, each followed by ", ".
	/// </summary>
	public string DEBUG_GetAvalabilityDescription()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(m_availability.ToString());
		foreach(GameDBPointer<GameDBSkill> skill in m_DEBUGmissingSkills)
		{
			sb.Append(skill.Entry.DatabaseID);
			sb.Append(", ");
		}
		foreach(string tag in m_DEBUGmissingObjectTags)
		{
			sb.Append(tag);
			sb.Append(", ");
		}
		return sb.ToString();
	}
}
}
