/*
 * Persistent record of an employee: department, home room, skills, pay, workplace, progression,
 * supervision links, shift and status. Other entities are referenced through entity ID pointers
 * and database entries through database pointers, rather than by direct object references.
 */
using System.Collections.Generic;

using UnityEngine;
using GLib;

namespace Solrelix
{
	public class EmployeeComponentPersistentData
	{
		public EntityIDPointer<Department> m_department;
		public EntityIDPointer<Room> m_homeRoom;

		public SkillSet m_skillSet;

		public int m_salary;
		public int m_hiredLevel;
		public float m_hiredSalaryRandomization;

		public Vector2i m_workPlacePosition;
		public int m_workPlaceFloorIndex;
		public EntityIDPointer<TileObject> m_workDesk;

		public float m_commuteTime;
		public float m_efficiency;
		public int m_level;
		public int m_points;
		public bool m_leveledUpAfterHire;
		public int m_startDay;

		// Relationship to peers
		public EntityIDPointer<Entity> m_supervisor;
		/// <summary>
		/// The other direction of m_supervisor: the employees this one supervises.
		/// </summary>
		public List<EntityIDPointer<Entity>> m_supervisedEmployees;

		public GameDBPointer<GameDBDepartment> m_hiredForDepartment;
		public Shift m_shift;

		public bool m_fired;

		public uint m_allowedRolesFlags;
	}
}
