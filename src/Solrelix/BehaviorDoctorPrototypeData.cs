/*
 * Public fields for a doctor behavior that XmlSerializer reads and writes as a root element:
 * state, timers, patient pointers, flags, diagnosis counts and the next diagnostic approach.
 */
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
	[XmlRoot]
	public class BehaviorDoctorPrototypeData
	{
		public DoctorState m_doctorState;

		public float m_timeInState;
		public float m_timeCounter;
		public int m_reportsToFileCount;
		public EntityIDPointer<Entity> m_currentPatient;
		public EntityIDPointer<Entity> m_lastProcedurePatient;
		public bool m_bookmarked;
		public bool m_isBrowsing;
		public bool m_hadLunch;
		public int m_correctlyDiagnosedPatients;
		public int m_misdiagnosedPatients;
		public DiagnosticApproach m_nextDiagnosticApproach;
	}
}
