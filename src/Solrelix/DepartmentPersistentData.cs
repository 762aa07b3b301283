/*
 * Holds a hospital department's saved state for XML serialization: pointer lists for its staff,
 * patients, rooms and objects, daily statistics, dress code colours and status flags. The
 * constructor gives every list an empty instance, starts today's statistics, fills the default
 * dress codes and sets the certainty threshold, so a new department is usable before anything is
 * assigned.
 */
namespace Solrelix
{
using System.Collections.Generic;
using System.Xml.Serialization;
using GLib;
using UnityEngine;


/// <summary>
/// With no name given, XmlRoot names the root element after the class; XmlSerializer writes the
/// public fields and needs this public parameterless constructor.
/// </summary>
[XmlRoot]
public class DepartmentPersistentData
{
    public List<EntityIDPointer<Entity>> m_doctors;
    public List<EntityIDPointer<Entity>> m_nurses;
    public List<EntityIDPointer<Entity>> m_labSpecialists;
    public List<EntityIDPointer<Entity>> m_civilianEmployees;
    public List<EntityIDPointer<Entity>> m_patients;
    public List<EntityIDPointer<Room>> m_rooms;
    public List<EntityIDPointer<TileObject>> m_objects;
    public GameDBPointer<GameDBDepartment> m_departmentType;
    public List<DailyStatistics> m_statistics;
	public DailyStatistics m_todaysStatistics;
    public EntityIDPointer<Entity> m_chiefDoctor;
    public FakeMap<DressCodeCategories, GameDBColor> m_dressCodes;
    public int m_thresholdOfCertainty;
    public bool m_roomsValid;
    public int m_waitingPatientCount;
    public DepartmentValidity m_departmentValidity;
    public bool m_closed;
    public bool m_locked;
    public bool m_hospitalizationLocked;
    public bool m_acceptsOutpatients;
    public bool m_acceptsInpatients;

    public DepartmentPersistentData()
    {
        m_doctors = new List<EntityIDPointer<Entity>>();
        m_nurses = new List<EntityIDPointer<Entity>>();
        m_labSpecialists = new List<EntityIDPointer<Entity>>();
        m_civilianEmployees = new List<EntityIDPointer<Entity>>();
        m_patients = new List<EntityIDPointer<Entity>>();
        m_rooms = new List<EntityIDPointer<Room>>();
        m_objects = new List<EntityIDPointer<TileObject>>();
        m_statistics = new List<DailyStatistics>();
        // Today's statistics are stamped with the current day, so DayTime.Instance must already
        // exist whenever this object is built, deserialization included.
        m_todaysStatistics = new DailyStatistics(DayTime.Instance.GetDay());

        // Called after the lists are set up, so every new department starts with the full set of
        // default colours.
        FillDressCodeColors();

        // New departments start at 100 unless saved data overrides it.
        m_thresholdOfCertainty = 100;
    }

    // ------------------------------------------------------
    // Dress code things

    private void FillDressCodeColors()
    {
        // The map is created anew here, so calling this again resets every category to the
        // defaults below.
        m_dressCodes = new FakeMap<DressCodeCategories, GameDBColor>();
        m_dressCodes.Put(DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC,     new GameDBColor(){R = 0.00f, G = 0.00f, B = 1.00f});  //blue
        // Doctors in clinic and on call share the same blue; channels run from 0 to 1.
        m_dressCodes.Put(DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL,    new GameDBColor(){R = 0.00f, G = 0.00f, B = 1.00f});  //blue
        m_dressCodes.Put(DressCodeCategories.DRESS_CODE_SURGERY,           new GameDBColor(){R = 0.60f, G = 0.43f, B = 0.70f});  //violet
        m_dressCodes.Put(DressCodeCategories.DRESS_CODE_NURSES,            new GameDBColor(){R = 0.89f, G = 0.25f, B = 0.75f});  //pink
        m_dressCodes.Put(DressCodeCategories.DRESS_CODE_TECHNOLOGISTS,     new GameDBColor(){R = 0.60f, G = 0.43f, B = 0.84f});  //pale purple  
        m_dressCodes.Put(DressCodeCategories.DRESS_CODE_JANITORS,          new GameDBColor(){R = 0.0625f, G = 0.70f, B = 0.70f});  //turquoise
    }
}

}
