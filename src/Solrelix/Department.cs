/*
 * Tracks one hospital department: its rooms, placed objects, staff lists, patients, daily money
 * figures and lock flags. All of this lives in a single persistent data object that is saved and
 * restored as a unit. Validate purges unresolvable pointers and then recomputes the room,
 * outpatient and inpatient validity fields. AcceptsOutpatients, AcceptsInpatients, CanHospitalize
 * and the HasWorking methods read those stored fields instead of recounting, and UpdateCodes
 * likewise fills three cached flags served by cheap getters. Money enters today's statistics
 * through Pay and PayWages; OnDayStart closes today's figures, appends them to the history and
 * replaces them, and GetComputedStatistics turns any day's figures into a profit line.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GLib;
using UnityEngine.UI;

namespace Solrelix
{
	/// <summary>
	/// Every public query reads from m_departmentPersistentData, so a department rebuilt from
	/// loaded data answers the same as the one that was saved, apart from the runtime-only fields
	/// declared below it.
	/// </summary>
	public class Department : Entity
	{
		/// <summary>
		/// Holds the saved state: the object, room, staff and patient pointer lists, the statistics
		/// history, the validity results, and the lock, close and dress-code settings.
		/// GetPersistentData hands out this same object.
		/// </summary>
		public DepartmentPersistentData m_departmentPersistentData;
		// Runtime data

        public DepartmentWorkspaceStatistics m_workspaceStatistics;
        
        /// <summary>
        /// Set by UpdateCodes when any patient's first planned treatment is surgery; it stays stale
        /// until UpdateCodes runs again.
        /// </summary>
        private bool m_surgeryScheduledCACHED;
        /// <summary>
        /// Set by UpdateCodes when a hospitalized patient here is collapsing, awaiting
        /// stabilization or at high hazard, or when an ICU patient needs surgery from this
        /// department.
        /// </summary>
        private bool m_criticalPatientsCACHED;
        /// <summary>
        /// Set by UpdateCodes when a hospitalized patient has planned examinations or treatments
        /// and is not already being examined, treated or moved to one.
        /// </summary>
        private bool m_hopitalizedWithScheduledProceduresCACHED;

		/// <summary>
		/// Builds a new department from a database type. Both lock flags start from the type's
		/// defaults, so Unlock and UnlockHospitalization can later clear them.
		/// </summary>
		public Department(GameDBDepartment departmentType) : base("Department", 66u)
		{
			m_departmentPersistentData = new DepartmentPersistentData();
			m_departmentPersistentData.m_departmentType = departmentType;
            m_departmentPersistentData.m_locked = departmentType.LockedByDefault;
            m_departmentPersistentData.m_hospitalizationLocked = departmentType.HospitalizationLockedByDefault;
		}

		/// <summary>
		/// Wraps data restored from a save. The object is kept as it is, not copied, so later
		/// changes write straight into it.
		/// </summary>
		public Department(DepartmentPersistentData departmentPersistentData)
		{
			m_departmentPersistentData = departmentPersistentData;

			// Loaded data may lack today's statistics. A fresh set stamped with the current day
			// gives Pay and PayWages a target to add into.
			if (m_departmentPersistentData.m_todaysStatistics == null) {
				m_departmentPersistentData.m_todaysStatistics = new DailyStatistics(DayTime.Instance.GetDay());
			}
		}

		/// <summary>
		/// Repairs the department after loading or structural changes. Broken pointers are first
		/// collected and only then removed, because removing from a List while a foreach walks it
		/// throws InvalidOperationException. The later validation passes dereference doctor and
		/// nurse entities without null checks, so this purge has to run before them.
		/// </summary>
		public void Validate()
		{
			List<EntityIDPointer<TileObject>> objectsToRemove = new List<EntityIDPointer<TileObject>> ();
			foreach (EntityIDPointer<TileObject> objectRef in m_departmentPersistentData.m_objects) {
				if (objectRef.GetEntity () == null) {
					objectsToRemove.Add (objectRef);
				}
			}
			foreach (EntityIDPointer<TileObject> objectRef in objectsToRemove) {
				Debug.LogWarning ("Deparment had a broken object pointer with ID " + objectRef.m_entityID + ", removed.");
				m_departmentPersistentData.m_objects.Remove (objectRef);
			}
			// Purge any broken pointers
			List<EntityIDPointer<Room>> roomToRemove = new List<EntityIDPointer<Room>> ();
			foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms) {
				if (roomRef.GetEntity () == null) {
					roomToRemove.Add (roomRef);
				}
			}
			foreach (EntityIDPointer<Room> roomRef in roomToRemove) {
				Debug.LogWarning ("Deparment had a broken room pointer with ID " + roomRef.m_entityID + ", removed.");
				m_departmentPersistentData.m_rooms.Remove (roomRef);
			}
			List<EntityIDPointer<Entity>> doctorToRemove = new List<EntityIDPointer<Entity>> ();
			foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_doctors) {
				if (entityRef.GetEntity () == null) {
					doctorToRemove.Add (entityRef);
				} else {
					// For every live doctor the role count is recached. A current patient pointer
					// that no longer resolves is set to null, so behaviour code does not follow a
					// dead patient.
					entityRef.GetEntity ().GetComponent<EmployeeComponent> ().CacheRoleCount ();
					if (entityRef.GetEntity ().GetComponent<BehaviorDoctor> ().m_state.m_currentPatient != null && entityRef.GetEntity ().GetComponent<BehaviorDoctor> ().m_state.m_currentPatient.GetEntity () == null) {
						entityRef.GetEntity ().LogWarning ("Doctor had a broken patient!");
						entityRef.GetEntity ().GetComponent<BehaviorDoctor> ().m_state.m_currentPatient = null;
					}
				}
			}
			foreach (EntityIDPointer<Entity> entityRef in doctorToRemove) {
				Debug.LogWarning ("Deparment had a broken doctor pointer with ID " + entityRef.m_entityID + ", removed.");
				m_departmentPersistentData.m_doctors.Remove (entityRef);
			}
			List<EntityIDPointer<Entity>> nurseToRemove = new List<EntityIDPointer<Entity>> ();
			foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_nurses) {
				if (entityRef.GetEntity () == null) {
					nurseToRemove.Add (entityRef);
				} else {
					// Nurses get the same treatment as doctors: the role count is recached and a
					// dangling current patient is cleared.
					entityRef.GetEntity ().GetComponent<EmployeeComponent> ().CacheRoleCount ();
					if (entityRef.GetEntity ().GetComponent<BehaviorNurse> ().m_state.m_currentPatient != null && entityRef.GetEntity ().GetComponent<BehaviorNurse> ().m_state.m_currentPatient.GetEntity () == null) {
						entityRef.GetEntity ().LogWarning ("Nurse had a broken patient!");
						entityRef.GetEntity ().GetComponent<BehaviorNurse> ().m_state.m_currentPatient = null;
					}
				}
			}
			foreach (EntityIDPointer<Entity> entityRef in nurseToRemove) {
				Debug.LogWarning ("Deparment had a broken nurse pointer with ID " + entityRef.m_entityID + ", removed.");
				m_departmentPersistentData.m_nurses.Remove (entityRef);
			}
			// Lab specialists and civilian employees with unresolvable pointers are only skipped
			// here; unlike doctors and nurses, they stay in their lists.
			foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_labSpecialists) {
				if (entityRef.GetEntity () != null) {
					entityRef.GetEntity ().GetComponent<EmployeeComponent> ().CacheRoleCount ();
					if (entityRef.GetEntity ().GetComponent<BehaviorLabSpecialist> ().m_state.m_currentPatient != null && entityRef.GetEntity ().GetComponent<BehaviorLabSpecialist> ().m_state.m_currentPatient.GetEntity () == null) {
						entityRef.GetEntity ().LogWarning ("Lab spec. had a broken patient!");
						entityRef.GetEntity ().GetComponent<BehaviorLabSpecialist> ().m_state.m_currentPatient = null;
					}
				}
			}
			foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_civilianEmployees) {
				if (entityRef.GetEntity () != null) {
					entityRef.GetEntity ().GetComponent<EmployeeComponent> ().CacheRoleCount ();
				}
			}
			// Patients are walked by index so that deleted ones can be removed in place, and iter
			// advances only when the current entry is kept. Example: with entries A, B (deleted),
			// C, index 0 keeps A; index 1 removes B, so C slides to index 1; index 1 is tested
			// again and keeps C; the loop stops at 2.
			List<EntityIDPointer<Entity>> patientsToRemove = new List<EntityIDPointer<Entity>> ();
			int iter = 0;
			while (iter < m_departmentPersistentData.m_patients.Count) {
				EntityIDPointer<Entity> patientRef = m_departmentPersistentData.m_patients [iter];
				if (patientRef.CheckEntity () == false) {
					Debug.LogWarning ("Deparment had a deleted patient " + patientRef.m_entityID + ", removed.");
					m_departmentPersistentData.m_patients.RemoveAt (iter);
				} else {
					// A live patient whose medical condition is null is only queued during the
					// scan. It is destroyed after the loop has finished.
					if (patientRef.GetEntity ().GetComponent<BehaviorPatient> ().m_state.m_medicalCondition == null) {
						patientsToRemove.Add (patientRef);
					}
					iter++;
				}
			}
			// Each queued patient is taken out of this department, the hospital's character list,
			// the bookmarks and the portrait geometry before its entity is destroyed, so those
			// four places drop it before the Destroy call.
			foreach (EntityIDPointer<Entity> patientRef in patientsToRemove) {
				Debug.LogError ("Deparment had a patient with a deleted diagnosis " + patientRef.m_entityID + ", removed.");
				m_departmentPersistentData.m_patients.Remove (patientRef);
				Hospital.Instance.m_characters.Remove (patientRef.GetEntity ());
				BookmarkedCharacterManager.Instance.RemoveCharacter (patientRef.GetEntity ());
				PortraitManager.Instance.DestroyPortraitGeometry (patientRef.GetEntity ());
				patientRef.GetEntity ().Destroy ();
			}

			// Validate additional aspects of the department
			ValidateRooms ();
			// Outpatient and inpatient figures are rebuilt from the pruned lists. They overwrite
			// the validity fields that the Accepts and HasWorking methods read.
			ValidateOutpatients ();
			ValidateInpatients ();
		}

		/// <summary>
		/// Hands everything except patients and statistics to another department. Each list is
		/// appended to the target and then cleared, and rooms and employees have their department
		/// reference pointed at the target. Nothing is checked for duplicates, so an entry already
		/// in the target list ends up there twice. Objects only change lists; no per-object field
		/// is updated.
		/// </summary>
		public void MoveTo(Department department)
		{
			//  Move objects
			foreach (EntityIDPointer<TileObject> objectRef in m_departmentPersistentData.m_objects) {
				department.m_departmentPersistentData.m_objects.Add (objectRef);
			}
			m_departmentPersistentData.m_objects.Clear ();
			// Move rooms
			foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms) {
				department.m_departmentPersistentData.m_rooms.Add (roomRef);
				// GetEntity is dereferenced without a check, so unresolvable room and employee
				// pointers must be purged, as Validate does, before a move.
				roomRef.GetEntity ().m_roomPersistentData.m_department = department;
			}
			m_departmentPersistentData.m_rooms.Clear ();
			// Move employees
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_doctors) {
				department.m_departmentPersistentData.m_doctors.Add (employeeRef);
				employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_department = department;
			}
			m_departmentPersistentData.m_doctors.Clear ();
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_nurses) {
				department.m_departmentPersistentData.m_nurses.Add (employeeRef);
				employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_department = department;
			}
			m_departmentPersistentData.m_nurses.Clear ();
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_labSpecialists) {
				department.m_departmentPersistentData.m_labSpecialists.Add (employeeRef);
				employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_department = department;
			}
			m_departmentPersistentData.m_labSpecialists.Clear ();
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_civilianEmployees) {
				department.m_departmentPersistentData.m_civilianEmployees.Add (employeeRef);
				employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_department = department;
			}
			m_departmentPersistentData.m_civilianEmployees.Clear ();
		}

		/// <summary>
		/// Returns the live persistent object rather than a copy. A saver therefore sees the
		/// current state, and any edits made through the returned object change this department.
		/// </summary>
		public override object GetPersistentData()
		{
			return m_departmentPersistentData;
		}

		/// <summary>
		/// The TileObject is converted to a pointer for both the Contains test and the Add, which
		/// keeps each object listed at most once.
		/// </summary>
		public void AddObject(TileObject tileObject)
		{
			if (m_departmentPersistentData.m_objects.Contains (tileObject) == false) {
				m_departmentPersistentData.m_objects.Add (tileObject);
			}
		}

		/// <summary>
		/// Rooms follow the same once-only rule as AddObject. ValidateRooms, ValidateInpatients and
		/// the room counters all walk this list.
		/// </summary>
		public void AddRoom(Room room)
		{
			if (m_departmentPersistentData.m_rooms.Contains (room) == false) {
				m_departmentPersistentData.m_rooms.Add (room);
			}
		}

		/// <summary>
		/// Removing an object that is not listed leaves the list unchanged.
		/// </summary>
		public void RemoveObject(TileObject tileObject)
		{
			if (m_departmentPersistentData.m_objects.Contains (tileObject)) {
				m_departmentPersistentData.m_objects.Remove (tileObject);
			}
		}

		/// <summary>
		/// Same as RemoveObject: removing an absent room does nothing.
		/// </summary>
		public void RemoveRoom(Room room)
		{
			if (m_departmentPersistentData.m_rooms.Contains (room)) {
				m_departmentPersistentData.m_rooms.Remove (room);
			}
		}

		/// <summary>
		/// Drops a character from every list it may appear in and clears every boss link to it. A
		/// character with a BehaviorPatient component is searched only in the patient list. Any
		/// other character is searched in all four staff lists, because AddCharacter can file one
		/// character into several. A warning is logged if nothing matched, but boss links are still
		/// cleared.
		/// </summary>
		public void RemoveCharacter(Entity character)
		{
			bool found = false;
			if (character.GetComponent<BehaviorPatient> () != null) {
				if (m_departmentPersistentData.m_patients.Contains (character)) {
					m_departmentPersistentData.m_patients.Remove (character);
					found = true;
				}
			} else {
				if (m_departmentPersistentData.m_nurses.Contains (character)) {
					m_departmentPersistentData.m_nurses.Remove (character);
					found = true;
				}
				if (m_departmentPersistentData.m_doctors.Contains (character)) {
					m_departmentPersistentData.m_doctors.Remove (character);
					found = true;
				}
				if (m_departmentPersistentData.m_labSpecialists.Contains (character)) {
					m_departmentPersistentData.m_labSpecialists.Remove (character);
					found = true;
				}
				if (m_departmentPersistentData.m_civilianEmployees.Contains (character)) {
					m_departmentPersistentData.m_civilianEmployees.Remove (character);
					found = true;
				}
			}
			if (!found) {
				LogWarning ("Character not present in this department.");
			}
			// Remove from bosses
			if (m_departmentPersistentData.m_chiefDoctor == character) {
				m_departmentPersistentData.m_chiefDoctor = null;
			}
			// Supervisor links are cleared on the remaining staff in all four lists. These loops
			// dereference every entry, so every staff pointer must resolve.
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_doctors) {
				if (employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor == character) {
					employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor = null;
				}
			}
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_nurses) {
				if (employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor == character) {
					employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor = null;
				}
			}
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_labSpecialists) {
				if (employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor == character) {
					employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor = null;
				}
			}
			foreach (EntityIDPointer<Entity> employeeRef in m_departmentPersistentData.m_civilianEmployees) {
				if (employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor == character) {
					employeeRef.GetEntity ().GetComponent<EmployeeComponent> ().m_state.m_supervisor = null;
				}
			}
		}

		/// <summary>
		/// Files a character into every staff list whose behaviour component it carries, skipping
		/// any list that already holds it. Only janitors reach m_civilianEmployees, and patients
		/// are not handled here because AddPatient covers them. Calling this twice for the same
		/// character changes nothing.
		/// </summary>
		public void AddCharacter(Entity character)
		{
			if (character.GetComponent<BehaviorNurse> () != null && 
				m_departmentPersistentData.m_nurses.Contains (character) == false) {
				m_departmentPersistentData.m_nurses.Add (character);
			}
			if (character.GetComponent<BehaviorDoctor> () != null && 
				m_departmentPersistentData.m_doctors.Contains (character) == false) {
				m_departmentPersistentData.m_doctors.Add (character);
			}
			if (character.GetComponent<BehaviorLabSpecialist> () != null && 
				m_departmentPersistentData.m_labSpecialists.Contains (character) == false) {
				m_departmentPersistentData.m_labSpecialists.Add (character);
			}
			if (character.GetComponent<BehaviorJanitor> () != null &&
				m_departmentPersistentData.m_civilianEmployees.Contains (character) == false) {
				m_departmentPersistentData.m_civilianEmployees.Add (character);
			}
		}

		/// <summary>
		/// Resets every staff member's mood, then closes today's statistics, and the order matters.
		/// The previous statistics are fetched before today's entry is appended, and Calculate
		/// fills today's entry using them. Only then is today's entry archived and replaced by an
		/// empty set stamped with DayTime's current day.
		/// </summary>
		public void OnDayStart()
		{
			// Reset needs of day start
			foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_doctors) {
				OnDayStart (characterRef);
			}
			foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_nurses) {
				OnDayStart (characterRef);
			}
			foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_labSpecialists) {
				OnDayStart (characterRef);
			}
			foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_civilianEmployees) {
				OnDayStart (characterRef);
			}

			DailyStatistics previousStatistics = GetPreviousStatistics ();
			m_departmentPersistentData.m_todaysStatistics.Calculate (m_departmentPersistentData.m_departmentType.Entry, previousStatistics);
			m_departmentPersistentData.m_statistics.Add (m_departmentPersistentData.m_todaysStatistics);
			m_departmentPersistentData.m_todaysStatistics = new DailyStatistics (DayTime.Instance.GetDay ());
		}

		/// <summary>
		/// Reads the history entry at index day minus 2, or returns null when the history is empty
		/// or too short. Example: on day 5 with four archived entries, 4 &gt; 3 holds, so
		/// m_statistics[3] is returned; with three entries, 3 &gt; 3 fails and null comes back. The
		/// index assumes one entry per day in order, so skipped or extra entries shift the result.
		/// </summary>
		public DailyStatistics GetPreviousStatistics()
		{
			DailyStatistics previousStatistics = m_departmentPersistentData.m_statistics.Count > 0 && m_departmentPersistentData.m_statistics.Count > DayTime.Instance.GetDay () - 2 ? m_departmentPersistentData.m_statistics [DayTime.Instance.GetDay () - 2] : null;
			return previousStatistics;
		}

		/// <summary>
		/// Shared by all four staff loops in OnDayStart. The entity must resolve and carry a
		/// MoodComponent, otherwise the call throws NullReferenceException.
		/// </summary>
		private void OnDayStart(EntityIDPointer<Entity> character)
		{
			character.GetEntity ().GetComponent<MoodComponent> ().Reset (-1.0f);
			character.GetEntity ().GetComponent<MoodComponent> ().ResetSatisfaction ();
		}

		/// <summary>
		/// Decides which wage bucket a home room belongs to. A department type with no clinic
		/// requirement list treats every room as a clinic room. Otherwise a room counts only if its
		/// type appears among the clinic requirements, whatever their MinCount.
		/// </summary>
		private static bool IsRoomClinicRoom(GameDBDepartment department, GameDBRoomType roomType)
		{
			if (department.RequiredRoomsClinic == null) {
				return true;
			}
			foreach (GameDBDepartmentRoomRequirement roomReq in department.RequiredRoomsClinic) {
				if (roomReq.RoomDatabaseEntryRef.Entry == roomType) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Pay the specified amount for the specified category.
		/// </summary>
		public void Pay(int amount, PaymentCategory category, Entity character)
		{
			// Only clinic insurance, hospitalized insurance and food income are recorded in
			// today's department statistics. Every category, recorded or not, is still passed on
			// to Hospital.Pay afterwards.
			switch (category)
			{
			case PaymentCategory.INSURANCE_CLINIC:
				m_departmentPersistentData.m_todaysStatistics.m_incomeClinic += amount;
				break;
			case PaymentCategory.INSURANCE_HOSPITALIZED:
				m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization += amount;
				break;
			case PaymentCategory.FOOD:
				m_departmentPersistentData.m_todaysStatistics.m_incomeFood += amount;
				break;
			default:
				// Nothing to count here
				break;
			}
			Hospital.Instance.Pay(amount, category);
		}

		/// <summary>
		/// Searches by stored day number, so it still works if the entries are out of order. It
		/// returns null when no entry carries that day, including for today, whose figures stay in
		/// m_todaysStatistics until OnDayStart archives them.
		/// </summary>
		public DailyStatistics GetStatistics(int day)
		{
			foreach (DailyStatistics statistics in m_departmentPersistentData.m_statistics) {
				if (statistics.m_day == day) {
					return statistics;
				}
			}

			return null;
		}

        /// <summary>
        /// Once-only add, following the same rule as AddObject and AddRoom.
        /// </summary>
        public void AddPatient(Entity patient)
        {
            if (m_departmentPersistentData.m_patients.Contains(patient) == false)
            {
                m_departmentPersistentData.m_patients.Add(patient);
            }
        }

        /// <summary>
        /// Removing a patient who is not listed leaves the list unchanged; List.Remove just returns
        /// false.
        /// </summary>
        public void RemovePatient(Entity patient)
        {
            m_departmentPersistentData.m_patients.Remove(patient);
        }

		/// <summary>
		/// Reads flags stored by the last ValidateRooms and ValidateOutpatients, so the answer lags
		/// behind changes until Validate runs. Radiology is judged on room validity and having any
		/// lab specialist at all, desk or not. A type marked NoClinic never accepts. All other
		/// types need usable clinic rooms and at least one outpatient doctor with a home room and a
		/// desk.
		/// </summary>
		public bool AcceptsOutpatients()
		{
			if (this.GetDepartmentType () == Database.Instance.GetEntry<GameDBDepartment> ("DPT_RADIOLOGY")) {
				return m_departmentPersistentData.m_roomsValid && m_departmentPersistentData.m_labSpecialists.Count > 0;
			}
			if (this.GetDepartmentType ().NoClinic) {
				return false;
			}
			return (m_departmentPersistentData.m_departmentValidity.m_outpatientRooms && m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0);
		}

		/// <summary>
		/// Radiology uses the same rule as in AcceptsOutpatients. For other types, every staff
		/// count from the last ValidateInpatients must reach the type's minimum, and the stretcher
		/// count must reach MinStretchers. Example: MinHospitalizationNursesDay 3 with two day
		/// nurses counted gives false even if everything else passes. NoClinic is not consulted
		/// here.
		/// </summary>
		public bool AcceptsInpatients()
		{
            GameDBDepartment departmentType = GetDepartmentType();
            if (departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
            {
                return m_departmentPersistentData.m_roomsValid && m_departmentPersistentData.m_labSpecialists.Count > 0;
            }

			return 	m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= departmentType.MinHospitalizationDoctorsDay &&
                    m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= departmentType.MinHospitalizationDoctorNight &&
                    m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= departmentType.MinHospitalizationNursesDay && 
                    m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= departmentType.MinHospitalizationNursesNight && 
					m_departmentPersistentData.m_departmentValidity.m_inpatientRooms &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount >= departmentType.MinStretchers;
		}

		/// <summary>
		/// Sets m_roomsValid from the clinic requirements and clears janitor reservations that no
		/// longer match. The flag starts true and can only be turned false, so a type with no
		/// clinic requirements, or only MinCount 0 entries, always comes out valid.
		/// </summary>
		public void ValidateRooms()
		{
			m_departmentPersistentData.m_roomsValid = true;

			// Only process clinic rooms here, so require matching tiles's count is sufficient, since partial or non containing rooms will be "owned" by the actual department they belong
			if (GetDepartmentType ().RequiredRoomsClinic != null) {
				foreach (GameDBDepartmentRoomRequirement requirement in GetDepartmentType ().RequiredRoomsClinic) {
					// One room of the required type that is neither INACCESSIBLE nor
					// MISSING_EQUIPMENT satisfies a requirement whatever MinCount says, so
					// MinCount 2 with one usable room still passes. Other states, such as
					// MISSING_STAFF, count as usable here.
					if (requirement.MinCount > 0) {
						bool found = false;
						foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms) {
							// In theory there could be multiple the same type of room, but they would be each required
							if (requirement.RoomDatabaseEntryRef.Entry == roomRef.GetEntity ().m_roomPersistentData.m_roomType &&
								roomRef.GetEntity ().m_roomPersistentData.m_valid != RoomValidity.INACCESSIBLE &&
								roomRef.GetEntity ().m_roomPersistentData.m_valid != RoomValidity.MISSING_EQUIPMENT) {
								found = true;
								break;
							}
						}
						if (found == false) {
							m_departmentPersistentData.m_roomsValid = false;
						}
					}
				}
			}
			// Test any room is missing reservation, for example in case the janitor is deleted while cleaning, and mark the room accordingly
			foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms) {
				Room room = roomRef.GetEntity ();
				// A reservation is dropped only when the reserving character is a janitor whose
				// current room is a different room; reservations by other characters are left
				// alone. The reserving pointer is dereferenced without a check, so it must
				// resolve.
				if (room.m_roomPersistentData.m_reservedByCharacter != null && 
					room.m_roomPersistentData.m_reservedByCharacter.GetEntity ().GetComponent<BehaviorJanitor> () != null &&
					room.m_roomPersistentData.m_reservedByCharacter.GetEntity ().GetComponent<BehaviorJanitor> ().m_state.m_room != room) {
					room.m_roomPersistentData.m_reservedByCharacter.GetEntity ().LogError ("Janitor has abandoned a room!");
					room.m_roomPersistentData.m_reservedByCharacter = null; //room was previously	dirty, but this means this room cannot be enterred, which would cause the patient to violate the room
				}
			}
		}

        /// <summary>
        /// Recomputes the outpatient part of the validity record from scratch. The counters are
        /// zeroed first, so repeated calls do not accumulate. Room sufficiency here uses
        /// GetRoomCountWithEquipment, which accepts only OK and MISSING_STAFF rooms, whereas
        /// ValidateRooms rejects only INACCESSIBLE and MISSING_EQUIPMENT. The two tests therefore
        /// agree only if those four are the only room states.
        /// </summary>
        public void ValidateOutpatients()
        {
            m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors = 0;
            m_departmentPersistentData.m_departmentValidity.m_receptionists = 0;
            m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists = 0;

            m_departmentPersistentData.m_departmentValidity.m_outpatientRooms = true;
            if (m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsClinic != null)
            {
                foreach (GameDBDepartmentRoomRequirement requirement in m_departmentPersistentData.m_departmentType.Entry.RequiredRoomsClinic)
                {
                    // The loop stops at the first unmet requirement, because one missing room
                    // already makes the flag false. The room type's database ID is turned into a
                    // string and looked up again inside GetRoomCountWithEquipment.
                    if (requirement.MinCount > 0 && GetRoomCountWithEquipment(requirement.RoomDatabaseEntryRef.Entry.DatabaseID.ToString()) == 0)
                    {
                        m_departmentPersistentData.m_departmentValidity.m_outpatientRooms = false;
                        break;
                    }
                }
            }

			GameDBDepartment radiologyDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_RADIOLOGY");
			// Radiology counts lab specialists with a home room and a desk as outpatient
			// specialists. Every other type counts doctors who have a desk and whose home room
			// type accepts outpatients. Only one of the two counters can become nonzero for a
			// given department.
			if (m_departmentPersistentData.m_departmentType.Entry == radiologyDepartment) {
				foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_labSpecialists) {
					EmployeeComponent employeeComponent = entityRef.GetEntity ().GetComponent<EmployeeComponent> ();
					if (employeeComponent.m_state.m_homeRoom != null &&
						employeeComponent.m_state.m_workDesk != null) {
						m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists++;
					}
				}
			} else {
				foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_doctors) {
					EmployeeComponent employeeComponent = entityRef.GetEntity ().GetComponent<EmployeeComponent> ();
					if (employeeComponent.m_state.m_homeRoom != null &&
						employeeComponent.m_state.m_homeRoom.GetEntity ().m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients &&
						employeeComponent.m_state.m_workDesk != null) {
						m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors++;
					}
				}
			}

			// Receptionists are nurses based in a reception room with a desk. They are counted for
			// every department type, radiology included.
			GameDBRoomType receptionRoomType = Database.Instance.GetEntry<GameDBRoomType> ("ROOM_TYPE_RECEPTION");
            foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_nurses)
            {
                EmployeeComponent employeeComponent = entityRef.GetEntity().GetComponent<EmployeeComponent>();
				if (employeeComponent.m_state.m_homeRoom != null &&
                    employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == receptionRoomType &&
                    employeeComponent.m_state.m_workDesk != null)
                {
                    m_departmentPersistentData.m_departmentValidity.m_receptionists++;
                }
            }
        }

        /// <summary>
        /// Rebuilds the inpatient part of the validity record. Types without a first doctor
        /// specialization return at once, leaving any previously stored inpatient values untouched.
        /// Otherwise the method checks the hospitalization rooms and counts qualified day and night
        /// staff. It then stores those counts and the stretcher total, and derives the combined
        /// staff flags from them.
        /// </summary>
        public void ValidateInpatients()
        {
			if (this.GetDepartmentType ().FirstDoctorSpecialization == null) {
				// Departments which have no patients
				return;
			}
            GameDBRoomType onCallRoomRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");
            GameDBRoomType nursesStationRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
            m_departmentPersistentData.m_departmentValidity.m_inpatientRooms = true;
            // Uses the same rule as the clinic check in ValidateRooms: one usable room of each
            // type with MinCount above zero is enough.
            if (GetDepartmentType().RequiredRoomsHospitalization != null)
            {
                foreach (GameDBDepartmentRoomRequirement requirement in GetDepartmentType().RequiredRoomsHospitalization)
                {
                    if (requirement.MinCount > 0)
                    {
                        bool found = false;
                        foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms)
                        {
                            // In theory there could be multiple of the same type of room, but they would be each required
                            if (requirement.RoomDatabaseEntryRef.Entry == roomRef.GetEntity().m_roomPersistentData.m_roomType &&
                                roomRef.GetEntity().m_roomPersistentData.m_valid != RoomValidity.INACCESSIBLE &&
                                roomRef.GetEntity().m_roomPersistentData.m_valid != RoomValidity.MISSING_EQUIPMENT)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found == false)
                        {
                            m_departmentPersistentData.m_departmentValidity.m_inpatientRooms = false;
                        }
                    }
                }
            }
            // The counts are gathered in locals and written to the validity record together once
            // both staff loops have finished.
            int doctorDayCount = 0;
            int doctorNightCount = 0;
            int nurseDayCount = 0;
            int nurseNightCount = 0;
            int surgeonDayCount = 0;
            int surgeonNightCount = 0;
			int surgeonNightAssistantCount = 0;
			int surgeonDayAssistantCount = 0;
			int anesthesiologistNightCount = 0;
			int anesthesiologistCount = 0;
            int surgeryNurseDayCount = 0;
            int surgeryNurseNightCount = 0;

			// The role entries are fetched once per call. The anesthesiology and surgery-nursing
			// skill entries are looked up inside the loops, once for each qualifying employee.
			GameDBEmployeeRole surgeryRole = Database.Instance.GetEntry<GameDBEmployeeRole> ("EMPL_ROLE_SURGERY");
			GameDBEmployeeRole anestheticRole = Database.Instance.GetEntry<GameDBEmployeeRole> ("EMPL_ROLE_SURGERY_ANESTHESIOLOGY");
			GameDBEmployeeRole assistantRole = Database.Instance.GetEntry<GameDBEmployeeRole> ("EMPL_ROLE_SURGERY_ASSIST");
			foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_doctors)
            {
                EmployeeComponent employeeComponent = entityRef.GetEntity().GetComponent<EmployeeComponent>();
                // A doctor counts for inpatients only if not fired, based in an on-call room,
                // given a desk and holding the department's first specialization. Any shift other
                // than DAY is counted as night.
                if (!employeeComponent.IsFired() && employeeComponent.m_state.m_homeRoom != null && 
                    employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == onCallRoomRoomType &&
                    employeeComponent.m_state.m_workDesk != null &&
					employeeComponent.HasSkill(m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization))
                {
                    if (employeeComponent.m_state.m_shift == Shift.DAY)
                    {
                        doctorDayCount++;
						// Surgeon, anesthesiologist and assistant all require the department to
						// have a surgery specialization. The surgeon test is independent, but the
						// assistant test is an else branch, so a doctor counted as
						// anesthesiologist is never also counted as assistant. The assistant's
						// specialization check always holds here, because the outer condition
						// already required it, so the assistant role alone decides.
						if (GetDepartmentType().SurgerySpecialization != null && 
							employeeComponent.HasSkill(GetDepartmentType().SurgerySpecialization.Entry) &&
							employeeComponent.HasRole(surgeryRole))
                        {
							surgeonDayCount++;
                        }
						if (GetDepartmentType().SurgerySpecialization != null && 
							employeeComponent.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ANESTHESIOLOGY")) &&
							employeeComponent.HasRole(anestheticRole))
						{
							anesthesiologistCount++;
						}
						else if (GetDepartmentType().SurgerySpecialization != null &&
						         employeeComponent.HasSkill(m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization) &&
						         employeeComponent.HasRole(assistantRole))
						{						
							surgeonDayAssistantCount++;
						}
                    }
                    else
                    {
						// The night branch mirrors the day branch, counter for counter.
						doctorNightCount++;
						if (GetDepartmentType().SurgerySpecialization != null && 
							employeeComponent.HasSkill(GetDepartmentType().SurgerySpecialization.Entry) &&
							employeeComponent.HasRole(surgeryRole))
						{
							surgeonNightCount++;
						}
						if (GetDepartmentType().SurgerySpecialization != null && 
							employeeComponent.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ANESTHESIOLOGY")) &&
							employeeComponent.HasRole(anestheticRole))
						{
							anesthesiologistNightCount++;
						}
						else if (GetDepartmentType().SurgerySpecialization != null &&
						         employeeComponent.HasSkill(m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization) &&
						         employeeComponent.HasRole(assistantRole))
						{						
							surgeonNightAssistantCount++;
						}
                    }
                }
            }
			GameDBEmployeeRole surgeryNurseRole = Database.Instance.GetEntry<GameDBEmployeeRole> ("EMPL_ROLE_SURGERY_NURSE");
            foreach (EntityIDPointer<Entity> entityRef in m_departmentPersistentData.m_nurses)
            {
                EmployeeComponent employeeComponent = entityRef.GetEntity().GetComponent<EmployeeComponent>();
                // Inpatient nurses must be unfired, based in a nurses' station and given a desk. A
                // surgery nurse is also counted in the plain day or night total, so the three day
                // nurses required below can include the surgery nurse.
                if (!employeeComponent.IsFired() && employeeComponent.m_state.m_homeRoom != null && 
                    employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == nursesStationRoomType &&
                    employeeComponent.m_state.m_workDesk != null)
                {
                    if (employeeComponent.m_state.m_shift == Shift.DAY)
                    {
                        nurseDayCount++;
						if (GetDepartmentType().SurgerySpecialization != null && 
							employeeComponent.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY")) &&
							employeeComponent.HasRole(surgeryNurseRole))
                        {
                            surgeryNurseDayCount++;
                        }
                    }
                    else
                    {
                        nurseNightCount++;
						if (GetDepartmentType().SurgerySpecialization != null && 
							employeeComponent.HasSkill(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY")) &&
							employeeComponent.HasRole(surgeryNurseRole))
                        {
                            surgeryNurseNightCount++;
                        }
                    }
                }
            }
            m_departmentPersistentData.m_departmentValidity.m_surgeonsDay = surgeonDayCount;
			m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountDay = surgeonDayAssistantCount;
            m_departmentPersistentData.m_departmentValidity.m_surgeonsNight = surgeonNightCount;
			m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountNight = surgeonNightAssistantCount;
			m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay = anesthesiologistCount;
			m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNight = anesthesiologistNightCount;
            m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay = surgeryNurseDayCount;
            m_departmentPersistentData.m_departmentValidity.m_surgeryNursesNight = surgeryNurseNightCount;
            // The stretcher total is whatever MapScriptInterface reports for objects tagged
            // stretcher_patient in this department.
            m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount = MapScriptInterface.Instance.CountObjectsWithTag(this, "stretcher_patient");
            m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay = doctorDayCount;
            m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay = nurseDayCount;
            m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight = doctorNightCount;
            m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight = nurseNightCount;

			// Surgery staffing needs at least one surgeon, one assistant, one anesthesiologist and
			// one surgery nurse on the shift, plus three nurses in that shift's total. Example:
			// day counts of 1, 1, 1 and 1 with two day nurses give false, and a third day nurse
			// makes it true. The night flag likewise needs three night nurses.
			m_departmentPersistentData.m_departmentValidity.m_surgeryStaff = m_departmentPersistentData.m_departmentValidity.m_surgeonsDay >= 1 &&
				m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountDay >= 1 &&
				m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay >= 1 &&
				m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay >= 1 &&
                    m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= 3;
			m_departmentPersistentData.m_departmentValidity.m_surgeryStaffNight = m_departmentPersistentData.m_departmentValidity.m_surgeonsNight >= 1 &&
				m_departmentPersistentData.m_departmentValidity.m_surgeonAssistCountNight >= 1 &&
				m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNight >= 1 &&
				m_departmentPersistentData.m_departmentValidity.m_surgeryNursesNight >= 1 &&
                    m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= 3;

			// Emergency and ICU need one doctor and one nurse per shift. Other types need three
			// day nurses but only one night nurse. Example: 1 day doctor, 1 night doctor, 2 day
			// nurses and 1 night nurse make m_inpatientStaff true in the ICU and false elsewhere,
			// while m_inpatientStaffNight is true in both.
			GameDBDepartment erDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_EMERGENCY");
			GameDBDepartment icuDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_ICU");
			if (m_departmentPersistentData.m_departmentType.Entry == erDepartment || m_departmentPersistentData.m_departmentType.Entry == icuDepartment) {
				// No surgeons in those departments, this is required
				m_departmentPersistentData.m_departmentValidity.m_inpatientStaff = m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= 1 &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= 1 && 
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= 1 &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= 1;
				m_departmentPersistentData.m_departmentValidity.m_inpatientStaffDay = m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= 1 &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= 1;
				m_departmentPersistentData.m_departmentValidity.m_inpatientStaffNight = m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= 1 &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= 1;
			} else {
				// Normal departments below
				m_departmentPersistentData.m_departmentValidity.m_inpatientStaff = m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= 1 &&
                m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= 1 && 
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= 3 &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= 1;
				m_departmentPersistentData.m_departmentValidity.m_inpatientStaffDay = m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= 1 &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= 3;
				m_departmentPersistentData.m_departmentValidity.m_inpatientStaffNight = m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= 1 &&
					m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= 1;
			}
        }

        /// <summary>
        /// Returns true on the first patient who is still untreated, not in the Spawned, Leaving or
        /// Left state, and not hospitalized. Unresolvable entries are skipped.
        /// </summary>
        public bool HasAnyWaitingPatients()
        {
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                if (characterRef.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = characterRef.GetEntity().GetComponent<BehaviorPatient>();
                    if (behaviorPatient.HasBeenTreated() ||
                        behaviorPatient.m_state.m_patientState == PatientState.Spawned ||
                        behaviorPatient.m_state.m_patientState == PatientState.Leaving ||
                        behaviorPatient.m_state.m_patientState == PatientState.Left)
                    {
                        continue;
                    }
                    HospitalizationComponent hospitalizationComponent = characterRef.GetEntity().GetComponent<HospitalizationComponent>();
                    if (hospitalizationComponent.IsHospitalized())
                    {
                        continue;
                    }
                    return true;
                }
            }
            return false;
        }
        
        /// <summary>
        /// Refreshes the three cached flags using two passes over this department's patients and
        /// one pass over the ICU's. HasSurgeryScheduled, HasAnyCriticalPatients and
        /// HasAnyHospitalizedPatientsWithScheduledProcedures only return the stored values, so this
        /// must run before they are read.
        /// </summary>
        public void UpdateCodes()
        {
            m_criticalPatientsCACHED = false;
            m_hopitalizedWithScheduledProceduresCACHED = false;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                if (characterRef.GetEntity() != null)
                {
                    ProcedureComponent procedureComponent = characterRef.GetEntity().GetComponent<ProcedureComponent>();
                    BehaviorPatient behaviorPatient = characterRef.GetEntity().GetComponent<BehaviorPatient>();
                    HospitalizationComponent hospitalizationComponent = characterRef.GetEntity().GetComponent<HospitalizationComponent>();

                    // Only hospitalized patients take part in the critical and scheduled-procedure
                    // flags.
                    if (!hospitalizationComponent.IsHospitalized()) continue;

                    if (procedureComponent.m_state.m_procedureQueue.m_plannedExaminations.Count > 0 ||
                        procedureComponent.m_state.m_procedureQueue.m_plannedTreatments.Count > 0)
                    {
						// A patient with planned examinations or treatments sets the flag only
						// while not already being examined, treated or transported to either.
						if (hospitalizationComponent.m_state.m_hospitalizationState != HospitalizationState.BeingExamined &&
							hospitalizationComponent.m_state.m_hospitalizationState != HospitalizationState.BeingTreated &&
							hospitalizationComponent.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToExamination &&
							hospitalizationComponent.m_state.m_hospitalizationState != HospitalizationState.BeingTransportedToTreatment) 
						{
							m_hopitalizedWithScheduledProceduresCACHED = true;
						}
                    }

					// A patient waiting for stabilization or collapsing in bed sets the critical
					// flag and ends the whole loop. Patients later in the list are then not
					// checked for the scheduled-procedure flag either.
					if (characterRef.GetEntity ().GetComponent<HospitalizationComponent> ().m_state.m_hospitalizationState == HospitalizationState.WaitingForStabilization ||
						characterRef.GetEntity ().GetComponent<HospitalizationComponent> ().m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed) {
						m_criticalPatientsCACHED = true;
						break;
					}
                    // The remaining patients are critical only if untreated, with a worst known
                    // hazard of at least High given their procedure queue, and not waiting for a
                    // bed or transport, transported away, or gone. The comparison relies on the
                    // declared order of SymptomHazard.
                    if (behaviorPatient.HasBeenTreated() ||
                        behaviorPatient.m_state.m_medicalCondition.GetWorstKnownHazard(characterRef.GetEntity().GetComponent<ProcedureComponent>().m_state.m_procedureQueue) < SymptomHazard.High ||
						characterRef.GetEntity ().GetComponent<HospitalizationComponent> ().m_state.m_hospitalizationState == HospitalizationState.WaitingForBed)
                    {
                        continue;
                    }

					if (characterRef.GetEntity ().GetComponent<HospitalizationComponent> ().m_state.m_hospitalizationState == HospitalizationState.WaitingForTransport ||
						characterRef.GetEntity ().GetComponent<HospitalizationComponent> ().m_state.m_hospitalizationState == HospitalizationState.TransportedAway ||
                        behaviorPatient.m_state.m_patientState == PatientState.Left)
                    {
                        continue;
                    }

                    m_criticalPatientsCACHED = true;
                }
            }

            // ICU patients also make this department critical when their worst known hazard is
            // exactly High, their treatment is surgery and their diagnosis belongs to this
            // department type. When no ICU exists, this pass is skipped.
            Department icu = MapScriptInterface.Instance.GetDepartmentOfType (Database.Instance.GetEntry<GameDBDepartment> ("DPT_ICU"));
            if (icu != null) {
                foreach (EntityIDPointer<Entity> characterRef in icu.m_departmentPersistentData.m_patients) {
                    MedicalCondition condition = characterRef.GetEntity ().GetComponent<BehaviorPatient> ().m_state.m_medicalCondition;
                    GameDBTreatment treatment = condition.GetTreatment ();
                    if (characterRef.GetEntity ().GetComponent<BehaviorPatient> ().GetWorstKnownHazard () == SymptomHazard.High &&
                        treatment != null &&
                        treatment.TreatmentType == TreatmentType.SURGERY &&
                        condition.m_diagnosedMedicalCondition != null &&
                        condition.m_diagnosedMedicalCondition.Entry.DepartmentRef.Entry == this.m_departmentPersistentData.m_departmentType.Entry) {
                        m_criticalPatientsCACHED = true;
                    }
                }
            }

            // The surgery flag covers every patient here, hospitalized or not. It looks only at
            // the first planned treatment, so a surgery queued second does not count.
            m_surgeryScheduledCACHED = false;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                if (characterRef.GetEntity() != null)
                {
                    ProcedureComponent procedureComponent = characterRef.GetEntity().GetComponent<ProcedureComponent>();
                    if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatments.Count == 0)
                    {
                        continue;
                    }
                    if (procedureComponent.m_state.m_procedureQueue.m_plannedTreatments[0].Entry.TreatmentType != TreatmentType.SURGERY)
                    {
                        continue;
                    }
                    m_surgeryScheduledCACHED = true;
                }
            }
        }

        /// <summary>
        /// Returns the value from the last UpdateCodes call; before the first call it is false, the
        /// default for a bool field.
        /// </summary>
        public bool HasSurgeryScheduled()
        {
            return m_surgeryScheduledCACHED;
        }

        public bool HasAnyCriticalPatients()
        {
            return m_criticalPatientsCACHED;
        }

        public bool HasAnyHospitalizedPatientsWithScheduledProcedures()
        {
            return m_hopitalizedWithScheduledProceduresCACHED;
        }

        /// <summary>
        /// Counts patients in one of five waiting-related states, Wandering included. This is a
        /// different test from UpdateWaitingPatientsCount, which asks IsInWaitingRoom and stores
        /// its result.
        /// </summary>
        public int GetWaitingPatientCount()
        {
            int count = 0;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                if (characterRef.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = characterRef.GetEntity().GetComponent<BehaviorPatient>();
                    if (behaviorPatient.m_state.m_patientState == PatientState.WaitingGoingToChair ||
                        behaviorPatient.m_state.m_patientState == PatientState.WaitingSitting ||
                        behaviorPatient.m_state.m_patientState == PatientState.WaitingBeingCalled ||
                        behaviorPatient.m_state.m_patientState == PatientState.Wandering ||
                        behaviorPatient.m_state.m_patientState == PatientState.WaitingStandingIdle)
                    {
                        count++;
                    }
                }
            }
            return count;
        }
        
        /// <summary>
        /// A patient counts when already overridden by hospitalization or when a hospitalization
        /// treatment has been requested. A patient with a request who is not yet in that state is
        /// therefore counted too.
        /// </summary>
        public int GetHospitalizedPatientCount()
        {
            int count = 0;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                if (characterRef.GetEntity() != null)
                {
                    BehaviorPatient behaviorPatient = characterRef.GetEntity().GetComponent<BehaviorPatient>();
					if (behaviorPatient.m_state.m_patientState == PatientState.OverriddenByHospitalization ||
						behaviorPatient.m_state.m_requestedHospitalizationTreatment != null)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

		/// <summary>
		/// Returns the patient with the highest worst known hazard. The first list entry is the
		/// fallback, and only a strictly higher hazard replaces it, so ties keep the earlier
		/// patient. If nobody exceeds None, the first entry is returned, which is null if its
		/// pointer does not resolve. Example: hazards None, High, High return the second patient.
		/// An empty list gives null.
		/// </summary>
		public Entity GetMostCriticalPatient()
		{
			if (m_departmentPersistentData.m_patients.Count == 0) {
				return null;
			}
			SymptomHazard hazard = SymptomHazard.None;
			Entity patient = m_departmentPersistentData.m_patients [0].GetEntity ();
			foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients) {
				if (characterRef.GetEntity () != null) {
					BehaviorPatient behaviorPatient = characterRef.GetEntity ().GetComponent<BehaviorPatient> ();
					SymptomHazard behviorHazard = behaviorPatient.GetWorstKnownHazard ();
					if (behviorHazard > hazard) {
						hazard = behviorHazard;
						patient = behaviorPatient.m_entity;
					}
				}
			}
			return patient;
		}

        /// <summary>
        /// Averages three needs and total satisfaction over all staff, reading the needs by
        /// position: slots 0, 1 and 2 are reported as staff hunger, bladder and rest. The divisor
        /// is the sum of the four list sizes, so a character filed in two lists counts twice in
        /// both the sums and the divisor. With no staff, every value is 0 divided by 0, which for
        /// float gives NaN.
        /// </summary>
        public Dictionary<GameDBNeed, float> GetAverageEmployeeNeeds()
        {
            float need0 = 0;
            float need1 = 0;
            float need2 = 0;
            float need5 = 0;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_doctors)
            {
                Mood mood = characterRef.GetEntity().GetComponent<MoodComponent>().m_state;
                need0 += mood.m_needs[0].m_currentValue;
                need1 += mood.m_needs[1].m_currentValue;
                need2 += mood.m_needs[2].m_currentValue;
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_nurses)
            {
                Mood mood = characterRef.GetEntity().GetComponent<MoodComponent>().m_state;
                need0 += mood.m_needs[0].m_currentValue;
                need1 += mood.m_needs[1].m_currentValue;
                need2 += mood.m_needs[2].m_currentValue;
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_labSpecialists)
            {
                Mood mood = characterRef.GetEntity().GetComponent<MoodComponent>().m_state;
                need0 += mood.m_needs[0].m_currentValue;
                need1 += mood.m_needs[1].m_currentValue;
                need2 += mood.m_needs[2].m_currentValue;
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_civilianEmployees)
            {
                Mood mood = characterRef.GetEntity().GetComponent<MoodComponent>().m_state;
                need0 += mood.m_needs[0].m_currentValue;
                need1 += mood.m_needs[1].m_currentValue;
                need2 += mood.m_needs[2].m_currentValue;
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            int count = m_departmentPersistentData.m_doctors.Count + 
                        m_departmentPersistentData.m_nurses.Count + 
                        m_departmentPersistentData.m_labSpecialists.Count +
                        m_departmentPersistentData.m_civilianEmployees.Count;
            return new Dictionary<GameDBNeed, float> { 
                { Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_STAFF"), need0 / count }, 
                { Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER"), need1 / count }, 
                { Database.Instance.GetEntry<GameDBNeed>("NEED_REST"), need2 / count },
                // Skip discomfort, which is for patients only
                { Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION"), need5 / count }
            };
        }
        
        /// <summary>
        /// Reads slots 0 to 3 as patient hunger, bladder, boredom and discomfort, so slot 2 is
        /// boredom here but rest in the staff averages. An empty patient list gives NaN values, and
        /// every patient pointer must resolve.
        /// </summary>
        public Dictionary<GameDBNeed, float> GetAveragePatientNeeds()
        {
            float need0 = 0;
            float need1 = 0;
            float need2 = 0;
            float need3 = 0;
            float need5 = 0;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                Mood mood = characterRef.GetEntity().GetComponent<MoodComponent>().m_state;
                need0 += mood.m_needs[0].m_currentValue;
                need1 += mood.m_needs[1].m_currentValue;
                need2 += mood.m_needs[2].m_currentValue;
                need3 += mood.m_needs[3].m_currentValue;
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            int count = m_departmentPersistentData.m_patients.Count;
            return new Dictionary<GameDBNeed, float> { 
                { Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT"), need0 / count }, 
                { Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER"), need1 / count },
                { Database.Instance.GetEntry<GameDBNeed>("NEED_BOREDOM"), need2 / count },
                { Database.Instance.GetEntry<GameDBNeed>("NEED_DISCOMFORT"), need3 / count },
                { Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION"), need5 / count }
            };
        }

        /// <summary>
        /// Averages total satisfaction over all staff and divides by an extra 100. Example: two
        /// staff at 80 and 60 give 140 / (100 × 2) = 0.7. With no staff the result is 0 / 0, which
        /// is NaN.
        /// </summary>
        public float GetAverageSatisfactionStaff()
        {
            float need5 = 0;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_doctors)
            {
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_nurses)
            {
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_labSpecialists)
            {
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_civilianEmployees)
            {
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            int count = m_departmentPersistentData.m_doctors.Count + 
                        m_departmentPersistentData.m_nurses.Count + 
                        m_departmentPersistentData.m_labSpecialists.Count +
                        m_departmentPersistentData.m_civilianEmployees.Count;
            return need5 / (100.0f * count);
        }
        
        /// <summary>
        /// Applies the same scaling to patients: three patients at 90, 50 and 70 give 210 / 300 =
        /// 0.7.
        /// </summary>
        public float GetAverageSatisfactionPatients()
        {
            float need5 = 0;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                need5 += characterRef.GetEntity().GetComponent<MoodComponent>().GetTotalSatisfaction();
            }
            int count = m_departmentPersistentData.m_patients.Count;
            return need5 / (100.0f * count);
        }

        /// <summary>
        /// Makes the doctor at the index chief and points every employee's supervisor at that
        /// chief, the chief's own entry included. Each employee then runs CheckBossModifiers. An
        /// index outside the doctor list throws ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        public void SetChiefDoctor(int index)
        {
            m_departmentPersistentData.m_chiefDoctor = m_departmentPersistentData.m_doctors[index];
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_doctors)
            {
                characterRef.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                characterRef.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_labSpecialists)
            {
                characterRef.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                characterRef.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_nurses)
            {
                characterRef.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                characterRef.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_civilianEmployees)
            {
                characterRef.GetEntity().GetComponent<EmployeeComponent>().m_state.m_supervisor = m_departmentPersistentData.m_chiefDoctor;
                characterRef.GetEntity().GetComponent<EmployeeComponent>().CheckBossModifiers();
            }
        }

        /// <summary>
        /// Treats the selected lists as one concatenated list in the order doctors, nurses, lab
        /// specialists, janitors, subtracting each skipped list's size from the index. Example:
        /// with 3 doctors and 4 nurses, ALL_EMPLOYEES and index 5 skip the doctors, leave offset 2,
        /// and return nurses[2]. DOCTORS_NURSES gives the same for that index. An index past every
        /// selected list returns null, and a negative index makes the List indexer throw.
        /// </summary>
        public Entity GetCharacterOnIndex(int index, DisplayedCharacterType displayedCharacterType)
        {
            int currentOffset = index;
            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES ||
                displayedCharacterType == DisplayedCharacterType.DOCTOR ||
                displayedCharacterType == DisplayedCharacterType.DOCTORS_NURSES)
            {
                if (currentOffset < m_departmentPersistentData.m_doctors.Count)
                {
                    return m_departmentPersistentData.m_doctors[currentOffset].GetEntity();
                }
                currentOffset -= m_departmentPersistentData.m_doctors.Count;
            }
            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES ||
                displayedCharacterType == DisplayedCharacterType.NURSE ||
                displayedCharacterType == DisplayedCharacterType.DOCTORS_NURSES)
            {
                if (currentOffset < m_departmentPersistentData.m_nurses.Count)
                {
                    return m_departmentPersistentData.m_nurses[currentOffset].GetEntity();
                }
                currentOffset -= m_departmentPersistentData.m_nurses.Count;
            }
            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES ||
                displayedCharacterType == DisplayedCharacterType.LAB_SPECIALIST)
            {
                if (currentOffset < m_departmentPersistentData.m_labSpecialists.Count)
                {
                    return m_departmentPersistentData.m_labSpecialists[currentOffset].GetEntity();
                }
                currentOffset -= m_departmentPersistentData.m_labSpecialists.Count;
            }
            if (displayedCharacterType == DisplayedCharacterType.ALL_EMPLOYEES ||
                displayedCharacterType == DisplayedCharacterType.JANITOR)
            {
                if (currentOffset < m_departmentPersistentData.m_civilianEmployees.Count)
                {
                    return m_departmentPersistentData.m_civilianEmployees[currentOffset].GetEntity();
                }
            }
            return null;
        }

		/// <summary>
		/// Stores in the persistent data the number of patients for whom IsInWaitingRoom is true.
		/// Every patient pointer must resolve.
		/// </summary>
		public void UpdateWaitingPatientsCount(){
			m_departmentPersistentData.m_waitingPatientCount = 0;
			foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
			{
				if (characterRef.GetEntity().GetComponent<BehaviorPatient>().IsInWaitingRoom())
				{
					m_departmentPersistentData.m_waitingPatientCount++;
				}
			}
		}

		/// <summary>
		/// Counts rooms of a type looked up by database ID, skipping unresolvable room pointers.
		/// With onlyValid set, only rooms in state OK count, so a room missing staff is left out
		/// here but included by GetRoomCountWithEquipment.
		/// </summary>
		public int GetRoomCount(string roomTypeDatabaseID, bool onlyValid = false)
		{
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(roomTypeDatabaseID);
            int count = 0;
			foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms) {
				if (roomRef.GetEntity () != null && roomRef.GetEntity ().m_roomPersistentData.m_roomType == roomType) {
					if (onlyValid == false || roomRef.GetEntity ().m_roomPersistentData.m_valid == RoomValidity.OK) {						
						count++;
					}
				}
			}
			return count;
		}

        /// <summary>
        /// Counts rooms of the type that are OK or only MISSING_STAFF; these are the rooms
        /// ValidateOutpatients treats as equipped.
        /// </summary>
        public int GetRoomCountWithEquipment(string roomTypeDatabaseID)
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(roomTypeDatabaseID);
            int count = 0;
            foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms)
            {
                if (roomRef.GetEntity() != null && roomRef.GetEntity().m_roomPersistentData.m_roomType == roomType)
                {
                    if (roomRef.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK || roomRef.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts every resolvable room whose type accepts outpatients, whatever its validity
        /// state.
        /// </summary>
        public int GetOutpatientRoomCount()
        {
            int count = 0;
            foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms)
            {
                if (roomRef.GetEntity() != null && roomRef.GetEntity().m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients)
                {
                    count ++;
                }
            }
            return count;
        }

        /// <summary>
        /// Every object is tested on its own floor only, at the object's coordinates. An
        /// object is counted when the tile at that position belongs to a room
        /// of the given type.
        /// </summary>
        public int GetObjectCount(string tag, string roomTypeDatabaseID)
        {
            GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(roomTypeDatabaseID);
            int count = 0;
            foreach (Floor floor in Hospital.Instance.m_floors)
            {
                foreach (EntityIDPointer<TileObject> tileObjectRef in m_departmentPersistentData.m_objects)
                {
                    TileObject tileObject = tileObjectRef.GetEntity();
                    // The floor test comes last in the condition, so the room tile at the object's
                    // coordinates is read on every floor before that test runs. The coordinates
                    // must therefore be in range for every floor's tile grid. Each object can
                    // match only its own floor, so none is counted twice.
                    if (tileObject.HasTag(tag) && 
                        floor.m_roomTiles[tileObject.m_state.m_position.m_x,tileObject.m_state.m_position.m_y] != null &&
                        floor.m_roomTiles[tileObject.m_state.m_position.m_x,tileObject.m_state.m_position.m_y].m_roomPersistentData.m_roomType == roomType &&
                        Hospital.Instance.m_floors[tileObject.GetFloorIndex()] == floor)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Counts tagged objects that stand on a room tile of their own floor and report IsValid,
        /// whatever that room's type.
        /// </summary>
        public int GetValidObjectCount(string tag)
        {
            int count = 0;
            foreach (EntityIDPointer<TileObject> tileObjectRef in m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = tileObjectRef.GetEntity();
                Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];
                if (tileObject.HasTag(tag) && 
                    floor.m_roomTiles[tileObject.m_state.m_position.m_x,tileObject.m_state.m_position.m_y] != null &&
                    tileObject.IsValid())
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Works like GetObjectCount but matches the room's type by tag and reads only the object's
        /// own floor, so no loop over floors is needed.
        /// </summary>
        public int GetObjectCountByRoomTag(string tag, string roomTag)
        {
            int count = 0;
            foreach (EntityIDPointer<TileObject> tileObjectRef in m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = tileObjectRef.GetEntity();
                Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];
                if (tileObject.HasTag(tag) && 
                    floor.m_roomTiles[tileObject.m_state.m_position.m_x,tileObject.m_state.m_position.m_y] != null &&
                    floor.m_roomTiles[tileObject.m_state.m_position.m_x,tileObject.m_state.m_position.m_y].m_roomPersistentData.m_roomType.Entry.HasTag(roomTag))
                {
                    count++;
                }
            }
            return count;
        }
        
        /// <summary>
        /// Despite the method name, the parameter is a room tag. A patient counts when
        /// hospitalized, given a bed, and the room at the bed's position carries that tag. A bed
        /// outside any room is not counted.
        /// </summary>
        public int CountHospitalizedPatientsByRoomType(string roomTag)
        {
            int count = 0;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                if (characterRef.GetEntity().GetComponent<BehaviorPatient>().m_state.m_patientState == PatientState.OverriddenByHospitalization &&
                    characterRef.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_bed != null)
                {
                    TileObject tileObject = characterRef.GetEntity().GetComponent<HospitalizationComponent>().m_state.m_bed.GetEntity();
                    Room room = MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
                    if (room != null && room.m_roomPersistentData.m_roomType.Entry.HasTag(roomTag))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        /// <summary>
        /// Picks the patient with the highest total satisfaction. Starting from float.MinValue lets
        /// any ordinary value win the first comparison, later ties keep the earlier patient, and an
        /// empty list gives null.
        /// </summary>
        public Entity GetHappiestPatient()
        {
            float happinessLevel = float.MinValue;
            Entity patient = null;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                Entity character = characterRef.GetEntity();
                MoodComponent moodComponent = character.GetComponent<MoodComponent>();
                float currentLevel = moodComponent.GetTotalSatisfaction();
                if (currentLevel > happinessLevel)
                {
                    happinessLevel = currentLevel;
                    patient = character;
                }
            }
            return patient;
        }

        /// <summary>
        /// Mirror image of GetHappiestPatient: starts from float.MaxValue and keeps the lowest
        /// satisfaction, with ties keeping the earlier patient.
        /// </summary>
        public Entity GetAngriestPatient()
        {
            float happinessLevel = float.MaxValue;
            Entity patient = null;
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_patients)
            {
                Entity character = characterRef.GetEntity();
                MoodComponent moodComponent = character.GetComponent<MoodComponent>();
                float currentLevel = moodComponent.GetTotalSatisfaction();
                if (currentLevel < happinessLevel)
                {
                    happinessLevel = currentLevel;
                    patient = character;
                }
            }
            return patient;
        }

        /// <summary>
        /// Refreshes the workspace figures: outpatient rooms in any state; pc objects in on-call,
        /// reception and nurses' station rooms; pc objects in rooms tagged
        /// lab_specialist_workspace; and cleaning objects in cleaning closets.
        /// </summary>
        public void UpdateWorkspaceStatistics()
        {
            m_workspaceStatistics.m_outpatientOfficeCount = GetOutpatientRoomCount();
            m_workspaceStatistics.m_onCallWorkspaceCount = GetObjectCount("pc", "ROOM_TYPE_ON_CALL_ROOM");
            m_workspaceStatistics.m_receptionWorkspaceCount = GetObjectCount("pc", "ROOM_TYPE_RECEPTION");
            m_workspaceStatistics.m_nursesStationWorkspaceCount = GetObjectCount("pc", "ROOM_TYPE_NURSES_STATION");
            m_workspaceStatistics.m_statlabWorkspaceCount = GetObjectCountByRoomTag("pc", "lab_specialist_workspace");
            m_workspaceStatistics.m_cleaningCartCount = GetObjectCount("cleaning", "ROOM_TYPE_CLEANING_CLOSET");
        }

        /// <summary>
        /// Builds a set of flags describing why hospitalizing for this procedure would fail. The
        /// staff and room flags come from the last ValidateInpatients, while the bed flag comes
        /// from a live search. A result still equal to UNKNOWN means none of the four problems was
        /// found. Example: no night nurses and no free bed give STAFF_UNAVAILABLE_NIGHT combined
        /// with NO_FREE_BED.
        /// </summary>
        public ProcedureSceneAvailability CanHospitalize(GameDBProcedure procedure)
        {
            ProcedureSceneAvailability sceneResult = ProcedureSceneAvailability.UNKNOWN;

			// Those depend on synced staff (Could use cached, synced counts)
			if (m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay == 0 ||
				m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay == 0) {
				sceneResult |= ProcedureSceneAvailability.STAFF_UNAVAILABLE ;
			}
			if (m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight == 0 ||
				m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight == 0) {
				sceneResult |= ProcedureSceneAvailability.STAFF_UNAVAILABLE_NIGHT;
			}
            if (!m_departmentPersistentData.m_departmentValidity.m_inpatientRooms)
            {
                sceneResult |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
            }

            // Only the procedure's first required room type is considered, and an empty
            // RequiredRoomTypes throws.
            GameDBRoomType roomType = procedure.RequiredRoomTypes[0].Entry;

            // Intensive care rooms are searched for in the ICU department and any other room type
            // in this one. Trauma center rooms look for objects tagged operating_table_head, and
            // all others look for hospitalization objects.
            Department destinationDepartment = roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_INTENSIVE_CARE_UNIT")? 
                MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")) : 
                this;
            string tag = roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_TRAUMA_CENTER")? "operating_table_head" : "hospitalization";
            TileObject bed = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(Vector2i.ZERO_VECTOR,
                                                                                       0,
                                                                                       destinationDepartment, 
                                                                                       new string[] { tag }, 
                                                                                       AccessRights.PATIENT_PROCEDURE, 
                                                                                       roomType);
            if (bed == null)
            {
                sceneResult |= ProcedureSceneAvailability.NO_FREE_BED;
            }

            return sceneResult;
        }

		/// <summary>
		/// Writes the closed flag to the department and to each of its rooms. It then revalidates
		/// and dirties the rooms on every floor, not only this department's, validating before
		/// dirtying.
		/// </summary>
		public void SetClosed(bool closed)
		{
			m_departmentPersistentData.m_closed = closed;
			foreach (EntityIDPointer<Room> roomRef in m_departmentPersistentData.m_rooms) {
				roomRef.GetEntity ().m_roomPersistentData.m_closed = closed;
			}
			foreach (Floor floor in Hospital.Instance.m_floors) {
				floor.ValidateRooms ();
				floor.DirtyAllRooms ();
			}
		}

        public bool IsClosed()
        {
            return m_departmentPersistentData.m_closed;
        }

		/// <summary>
		/// Shortcut used throughout the class; it returns the database entry behind the stored type
		/// reference.
		/// </summary>
		public GameDBDepartment GetDepartmentType()
		{
			return m_departmentPersistentData.m_departmentType.Entry;
		}

		/// <summary>
		/// Builds a profit view for one day. Today uses m_todaysStatistics; a past day uses history
		/// index day minus 1, or an empty set if the history is too short. Income is copied, wages
		/// are negated, and the running profit is their sum. Example: clinic 500, hospitalization
		/// 200, food 50, clinic wages 300 and hospitalization wages 100 give 500 + 200 + 50 - 300 -
		/// 100 = 350.
		/// </summary>
		public DailyStatistics GetComputedStatistics(int day)
		{
			DailyStatistics statistics = day == DayTime.Instance.GetDay () ? m_departmentPersistentData.m_todaysStatistics : m_departmentPersistentData.m_statistics.Count > day - 1? m_departmentPersistentData.m_statistics[day - 1] : new DailyStatistics();
			DailyStatistics runningProfit = new DailyStatistics () { m_incomeClinic = statistics.m_incomeClinic, m_incomeFood = statistics.m_incomeFood, m_incomeHospitalization = statistics.m_incomeHospitalization };
			if (day == DayTime.Instance.GetDay ()) {
				runningProfit.m_wagesClinic = -statistics.m_wagesClinic;
				runningProfit.m_wagesHospitalization = -statistics.m_wagesHospitalization;
			} else if (m_departmentPersistentData.m_statistics.Count > 0 && DayTime.Instance.GetDay () >= 2) {
				DailyStatistics wageStatus = m_departmentPersistentData.m_statistics.Count > day - 1? m_departmentPersistentData.m_statistics[day - 1] : new DailyStatistics();
				runningProfit.m_wagesClinic = -wageStatus.m_wagesClinic;
				runningProfit.m_wagesHospitalization = -wageStatus.m_wagesHospitalization;
			}
			runningProfit.m_runningProfit = runningProfit.m_incomeClinic + runningProfit.m_incomeHospitalization + runningProfit.m_incomeFood +
			                                runningProfit.m_wagesClinic + runningProfit.m_wagesHospitalization;
			return runningProfit;
		}

		/// <summary>
		/// Charges wages only to employees on the given shift. A character filed in two staff lists
		/// is charged twice.
		/// </summary>
		public void PayWages(Shift shift)
		{
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_doctors)
            {
                PayWages(characterRef, shift);
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_nurses)
            {
                PayWages(characterRef, shift);
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_labSpecialists)
            {
                PayWages(characterRef, shift);
            }
            foreach (EntityIDPointer<Entity> characterRef in m_departmentPersistentData.m_civilianEmployees)
            {
                PayWages(characterRef, shift);
            }
		}

        /// <summary>
        /// The salary goes to hospitalization wages only when the employee's home room is not a
        /// clinic room according to IsRoomClinicRoom; an employee with no home room counts as
        /// clinic. Each payment is also spent at hospital level under WAGES. Example: salaries of
        /// 100 in a clinic room and 150 in a non-clinic room add 100 to clinic wages, 150 to
        /// hospitalization wages and 250 to hospital spending.
        /// </summary>
        private void PayWages(EntityIDPointer<Entity> character, Shift shift)
        {
            EmployeeComponent employeeComponent = character.GetEntity().GetComponent<EmployeeComponent>();
            if (employeeComponent != null && employeeComponent.m_state.m_shift == shift)
            {
                if (employeeComponent.m_state.m_homeRoom != null)
                {
                    GameDBRoomType roomType = employeeComponent.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry;
                    GameDBDepartment department = m_departmentPersistentData.m_departmentType.Entry;
                    if (IsRoomClinicRoom(department, roomType))
                    {
                        m_departmentPersistentData.m_todaysStatistics.m_wagesClinic += employeeComponent.m_state.m_salary;
                    }
                    else
                    {
                        m_departmentPersistentData.m_todaysStatistics.m_wagesHospitalization += employeeComponent.m_state.m_salary;
                    }
                }
                else
                {
                    m_departmentPersistentData.m_todaysStatistics.m_wagesClinic += employeeComponent.m_state.m_salary;
                }
                Hospital.Instance.Spend(employeeComponent.m_state.m_salary, ExpenseCategory.WAGES);
            }
        }

        /// <summary>
        /// The ICU never reports a working clinic. Radiology needs outpatient specialists and other
        /// types need outpatient doctors, with usable rooms in both cases. Unlike
        /// AcceptsOutpatients, this does not consult NoClinic or m_roomsValid.
        /// </summary>
        public bool HasWorkingClinic()
        {
			GameDBDepartment radiologyDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_RADIOLOGY");
			GameDBDepartment icuDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_ICU");
			if (m_departmentPersistentData.m_departmentType.Entry == icuDepartment) {
				return false;
			}
            bool outpatientsAvailable;

            if (m_departmentPersistentData.m_departmentType.Entry == radiologyDepartment)
            {
                outpatientsAvailable = m_departmentPersistentData.m_departmentValidity.m_outpatientRooms && m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists > 0;
            }
            else
            {
                outpatientsAvailable = m_departmentPersistentData.m_departmentValidity.m_outpatientRooms && m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0;
            }
            return outpatientsAvailable;
        }

        /// <summary>
        /// Radiology never reports working hospitalization. Emergency and ICU need inpatient staff,
        /// rooms and at least one stretcher, and other types also need day surgery staffing. The
        /// night surgery flag is not used here, and every input comes from the last
        /// ValidateInpatients.
        /// </summary>
        public bool HasWorkingHospitalization()
        {
			GameDBDepartment erDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_EMERGENCY");
			GameDBDepartment radiologyDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_RADIOLOGY");
			GameDBDepartment icuDepartment = Database.Instance.GetEntry<GameDBDepartment> ("DPT_ICU");
            if (m_departmentPersistentData.m_departmentType.Entry == radiologyDepartment)
            {
                return false;
            }
            if (m_departmentPersistentData.m_departmentType.Entry == erDepartment || m_departmentPersistentData.m_departmentType.Entry == icuDepartment)
            {
                return (m_departmentPersistentData.m_departmentValidity.m_inpatientStaff && 
						m_departmentPersistentData.m_departmentValidity.m_inpatientRooms && 
						m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0);
            }
			return (m_departmentPersistentData.m_departmentValidity.m_inpatientStaff && 
			        m_departmentPersistentData.m_departmentValidity.m_inpatientRooms && 
			        m_departmentPersistentData.m_departmentValidity.m_surgeryStaff && 
					m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0);
        }

        public void Unlock()
        {
            m_departmentPersistentData.m_locked = false;
        }

        public void UnlockHospitalization()
        {
            m_departmentPersistentData.m_hospitalizationLocked = false;
        }

        /// <summary>
        /// Restores only the locks that the type has by default. A flag whose type is unlocked by
        /// default keeps its current value, even if DEBUG_ForceLocks set it.
        /// </summary>
        public void DEBUG_ResetUnlocks()
        {
            if (m_departmentPersistentData.m_departmentType.Entry.LockedByDefault)
            {
                m_departmentPersistentData.m_locked = true;
            }
            if (m_departmentPersistentData.m_departmentType.Entry.HospitalizationLockedByDefault)
            {
                m_departmentPersistentData.m_hospitalizationLocked = true;
            }
        }

        /// <summary>
        /// Locks both the department and its hospitalization regardless of the type's defaults;
        /// only Unlock, UnlockHospitalization or a reset undoes this.
        /// </summary>
        public void DEBUG_ForceLocks()
        {
            m_departmentPersistentData.m_locked = true;
            m_departmentPersistentData.m_hospitalizationLocked = true;
        }

        /// <summary>
        /// Takes the stored dress code for the category and converts it to a Unity color. The
        /// category must have an entry in m_dressCodes.
        /// </summary>
        public Color GetColorForCategory(DressCodeCategories category)
        {
            return MapEditorController.GetUnityColor(m_departmentPersistentData.m_dressCodes[category]);
        }
	}
}
