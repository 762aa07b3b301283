/*
 * Holds the saved state of a running procedure script: its name, its scene, the current state name
 * and time spent in it, 20 float parameters, and the database entries it serves.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptPersistentData
	{
		public string m_scriptName;

		public ProcedureScene m_procedureScene;

		public string m_state;

		public float m_timeInState;

		public float[] m_params = new float[20];

		public GameDBPointer<GameDBExamination> m_examination;

		public GameDBPointer<GameDBTreatment> m_treatment;

		public GameDBPointer<GameDBProcedure> m_procedure;

		/// <summary>
		/// Returns the direct procedure first, then the examination's procedure, then the
		/// treatment's, or null when none is set.
		/// </summary>
		public GameDBProcedure GetProcedure()
		{
			if (m_procedure != (GameDBPointer<GameDBProcedure>)(GameDBProcedure)null)
			{
				return m_procedure.Entry;
			}
			if (m_examination != (GameDBPointer<GameDBExamination>)(GameDBExamination)null)
			{
				return m_examination.Entry.Procedure;
			}
			if (m_treatment != (GameDBPointer<GameDBTreatment>)(GameDBTreatment)null)
			{
				return m_treatment.Entry.Procedure;
			}
			return null;
		}
	}
}
