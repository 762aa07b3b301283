/*
 * Keeps a patient's visit history as a list of day and medical condition entries. The persistent
 * data object owns the list, and the component only hands it out for saving; its Update does
 * nothing.
 */
using System.Collections.Generic;

using GLib;

namespace Solrelix
{
	public class HospitalVisit
	{
		public int m_day;
		public GameDBPointer<GameDBMedicalCondition> m_medicalCondition;
	}

	public class ArchivedPatientComponentPersistentData
	{
		public List<HospitalVisit> m_hospitalVisits;

		public ArchivedPatientComponentPersistentData()
		{
			m_hospitalVisits = new List<HospitalVisit>();
		}

		public ArchivedPatientComponentPersistentData(GameDBMedicalCondition medicalCondition, int day)
		{
			m_hospitalVisits = new List<HospitalVisit>();
			// Starts the history with its first visit.
			AddHospitalVisit(medicalCondition, day);
		}

		public void AddHospitalVisit(GameDBMedicalCondition medicalCondition, int day)
		{
			// Visits are appended in call order, and nothing checks for a repeated day or
			// condition.
			m_hospitalVisits.Add(new HospitalVisit {
				m_medicalCondition = medicalCondition,
				m_day = day
			});
		}
	}

	public class ArchivedPatientComponent : Component
	{
		ArchivedPatientComponentPersistentData m_state;

		/// <summary>
		/// Unlike the loading constructor, this one passes no parent entity to the base Component.
		/// </summary>
		public ArchivedPatientComponent(GameDBMedicalCondition medicalCondition, int day)
		{
			m_state = new ArchivedPatientComponentPersistentData(medicalCondition, day);
		}

		public ArchivedPatientComponent(Entity parent, ArchivedPatientComponentPersistentData archivedPatientComponentPersistentData) : base(parent)
		{
			m_state = archivedPatientComponentPersistentData;
		}

		public override void Update(float deltaTime)
		{
		}

		public override object GetPersistentData()
		{
			return m_state;
		}
	}
}
