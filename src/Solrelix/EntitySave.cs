/*
 * A serializable snapshot of one entity: its name, ID, the entity's own persistent data and the
 * persistent data of its components, all stored as plain objects. Constructors capture every
 * component that has data, a single chosen component, or just a data object with no entity.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using GLib;

namespace Solrelix
{
	// XmlSerializer only writes or reads an object-typed value whose runtime type it knows, so
	// every concrete class stored in m_persistentData or m_entityComponentData has to be listed
	// here; an unlisted type makes serialization fail.
	[XmlInclude(typeof(WalkComponentPersistentData))]
	[XmlInclude(typeof(GridComponentPersistentData))]
	[XmlInclude(typeof(AnimModelComponentPersistentData))]
	[XmlInclude(typeof(UseComponentPersistentData))]
	[XmlInclude(typeof(ProcedureComponentPersistentData))]
	[XmlInclude(typeof(SpeechComponentPersistentData))]
	[XmlInclude(typeof(BehaviorPatientStateData))]
	[XmlInclude(typeof(BehaviorDoctorPrototypeData))]
	[XmlInclude(typeof(BehaviorNursePrototypeData))]
	[XmlInclude(typeof(BehaviorJanitorStateData))]
	[XmlInclude(typeof(BehaviorPedestrianPersistentData))]
	[XmlInclude(typeof(BehaviorLabSpecialistData))]
	[XmlInclude(typeof(BehaviorParamedicPersistentData))]
	[XmlInclude(typeof(BehaviorVisitorPersistentData))]
	[XmlInclude(typeof(BehaviorTestPersistentData))]
	[XmlInclude(typeof(CharacterPersonalInfo))]
	[XmlInclude(typeof(Mood))]
	[XmlInclude(typeof(EmployeeComponentPersistentData))]
	[XmlInclude(typeof(AnimatedObjectComponentPersistentData))]
	[XmlInclude(typeof(PerkSet))]
	[XmlInclude(typeof(PropComponentPersistentData))]
	[XmlInclude(typeof(ArchivedPatientComponentPersistentData))]
	[XmlInclude(typeof(HospitalizationComponentPersistentData))]
	[XmlInclude(typeof(StretcherComponentPersistentData))]
	[XmlInclude(typeof(SlideComponentPersistentData))]
	[XmlInclude(typeof(TileObjectPersistentData))]
	[XmlInclude(typeof(CompositeObjectPersistentData))]
	[XmlInclude(typeof(PrefabInstancePersistentData))]
	[XmlInclude(typeof(RoomPersistentData))]
	[XmlInclude(typeof(DepartmentPersistentData))]
	[XmlInclude(typeof(ProcedureScriptPersistentData))]
	[XmlInclude(typeof(LabProcedurePersistentData))]
	[XmlInclude(typeof(DayTimePersistentData))]
	[XmlInclude(typeof(HospitalPersistentData))]
	[XmlInclude(typeof(PrefabPersistentData))]
	[XmlInclude(typeof(InsuranceManagerPersistentData))]
	[XmlInclude(typeof(NotificationManagerPersistentData))]
	[XmlInclude(typeof(BookmarkedCharacterManagerPersistentData))]
	[XmlInclude(typeof(DoorPersistentData))]
	[XmlInclude(typeof(AmbulancePersistentData))]
	[XmlInclude(typeof(GlobalScriptPersistentData))]

	// GOALS
	[XmlInclude(typeof(ObjectiveCurePatient))]
	[XmlInclude(typeof(ObjectiveCurePatients))]
	[XmlInclude(typeof(ObjectiveStabilizePatient))]
	[XmlInclude(typeof(ObjectivePlaceRoom))]
	[XmlInclude(typeof(ObjectiveEquipRoom))]
	[XmlInclude(typeof(ObjectiveHireEmployee))]
	[XmlInclude(typeof(ObjectiveMantainPrestige))]
	[XmlInclude(typeof(ObjectiveMantainHighIncome))]
	[XmlInclude(typeof(ObjectiveCompleteHospitalization))]
	[XmlInclude(typeof(ObjectiveTreatPatientsPercentage))]

	//Tutorial
	[XmlInclude(typeof(TutorialControllerPersistentData))]

	
	[XmlRoot("Entity")]
	public class EntitySave
	{		
		public string m_name;
		public uint m_entityID;
		public object m_persistentData;

		// Written as a Components element with one Component child per entry.
		[XmlArray("Components")]
		[XmlArrayItem("Component")]
		public List<object> m_entityComponentData;

		// The default constructor
		// It is required because the XML serializer can *only* deserialize classes with an “empty constructor”
		public EntitySave()
		{
			// Created here so a deserialized entity without a Components element still has an
			// empty list rather than null.
			m_entityComponentData = new List<object>();
		}
		
		public EntitySave(Entity entity)
		{
			m_entityComponentData = new List<object>();
			
			m_entityID = entity.GetEntityID();

			m_name = entity.Name;
			m_persistentData = entity.GetPersistentData();

			// Components whose GetPersistentData returns null are skipped, so the list holds only
			// components with something to save; GetPersistentData is called twice for each kept
			// component.
			foreach(GLib.Component component in entity.GetComponents())
			{
				if(component.GetPersistentData() != null)
				{
					m_entityComponentData.Add(component.GetPersistentData());
				}
			}
		}

		// Entity ID stays 0 and the name null; only the given object is saved.
		public EntitySave(object persistentData)
		{
			m_entityComponentData = new List<object>();
			
			m_persistentData = persistentData;
		}

		// Saves the entity's data with just this one component, which is left out when it has no
		// persistent data.
		public EntitySave(Entity entity, GLib.Component component)
		{
			m_entityComponentData = new List<object>();
			
			m_entityID = entity.GetEntityID();
			
			m_name = entity.Name;
			m_persistentData = entity.GetPersistentData();
			
			if(component.GetPersistentData() != null)
			{
				m_entityComponentData.Add(component.GetPersistentData());
			}
		}
	}
}
