/*
 * Holds two entity lists, current and released, both created empty. Readonly fixes the list
 * references, not their contents.
 */
using GLib;
using System.Collections.Generic;

namespace Solrelix
{
	public class PatientsOfADoctor
	{
		public readonly List<Entity> m_currentPatients;
		public readonly List<Entity> m_releasedPatients;

		public PatientsOfADoctor()
		{
			m_currentPatients = new List<Entity>();
			m_releasedPatients = new List<Entity>();
		}
	}
}
