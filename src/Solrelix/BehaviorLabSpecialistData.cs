/*
 * Holds the saved state of a lab specialist behavior; GetPersistentData returns it and the second
 * constructor restores it.
 */
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
	[XmlRoot]
	public class BehaviorLabSpecialistData
	{
		/// <summary>
		/// New specialists start at home, waiting for their shift.
		/// </summary>
		public LabSpecialistState m_labSpecialistState = LabSpecialistState.AtHome;
		public float m_timeInState;
		public float m_idleTime;
		public EntityIDPointer<LabProcedure> m_currentLabProcedure = null;
		public EntityIDPointer<Entity> m_currentPatient = null;
		public float m_equipmentUseTime;
		public float m_processingResultsTime;
		public bool m_currentEquipmentBlocking;
		public bool m_bookmarked;
		public bool m_isBrowsing;
		public bool m_hadLunch;
	}
}
