/*
 * Answers location and staffing queries for scripts over the shared hospital state reached through
 * Hospital.Instance: it picks staff for procedures, chooses rooms, finds tile objects, locates
 * dirty tiles and moves objects on the floor grid. Many searches walk a department's persistent
 * lists (doctors, nurses, lab specialists, rooms, objects) or scan a floor or room rectangle. They
 * filter by shift, room validity, access rights and use or ownership, and keep the candidate with
 * the smallest squared distance, where each floor of difference adds a heavy penalty. The class
 * keeps no state beyond one shared instance, which InitInstance must create before Instance is
 * read. Many searches return null or Vector2i.ZERO_VECTOR when nothing qualifies, so a real hit on
 * the ZERO_VECTOR tile looks the same as no result, and object moves are two-step: PickUpObject
 * lifts a centre object into the floor's moving list and MoveObject later sets it down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using UnityEngine;

using GLib;

namespace Solrelix
{
    /// <summary>
    /// Every method reads the live hospital through Hospital.Instance, DayTime.Instance and
    /// Database.Instance and nothing is cached, so two calls can give different answers when the
    /// hospital changed between them.
    /// </summary>
    public class MapScriptInterface
    {
        /// <summary>
        /// Holds the one shared instance; it stays null until InitInstance runs, and Instance
        /// returns whatever is stored here without creating anything.
        /// </summary>
        private static MapScriptInterface sm_instance = null;
        /// <summary>
        /// Scales a floor difference before it is squared and added to a squared tile distance: one
        /// floor apart adds 100*100 = 10,000 and two floors add 40,000. A candidate 30 tiles away
        /// on the same floor (900) therefore beats one standing directly above or below.
        /// GetRandomSpawnPosition also reuses this value as the upper bound of a random draw.
        /// </summary>
        private const int FLOOR_DISTANCE_FACTOR = 100;

        public MapScriptInterface()
        {
            
        }

        /// <summary>
        /// Creates a fresh instance on every call and replaces the stored one; a reference taken
        /// earlier from Instance keeps pointing at the replaced object.
        /// </summary>
        public static void InitInstance()
        {
            sm_instance = new MapScriptInterface();   
        }

        public static MapScriptInterface Instance
        {
            get
            {
                return sm_instance;
            }
        }

        /// <summary>
        /// Passes hasToBeFree = true, which switches on both the current-shift filter and the
        /// IsFree(patient) check inside the room-based search.
        /// </summary>
        public Entity FindClosestFreeDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, Room room,
                                                             Vector2i position, int floorIndex, ProcedureScene scene, Entity patient = null, GameDBEmployeeRole role = null)
        {
            return FindClosestDoctorWithQualification(qualifications, department, room, position, floorIndex, scene, true, patient, role);
        }

        /// <summary>
        /// Same as the room-based wrapper but matches doctors by the type of their home room
        /// instead of one specific room; hasToBeFree is forced to true.
        /// </summary>
        public Entity FindClosestFreeDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, DatabaseEntryRef<GameDBRoomType>[] roomTypes,
                                                             Vector2i position, int floorIndex, ProcedureScene scene, Entity patient = null, GameDBEmployeeRole role = null)
        {
            return FindClosestDoctorWithQualification(qualifications, department, roomTypes, position, floorIndex, scene, true, patient, role);
        }

        /// <summary>
        /// Walks every character in the hospital, not one department, and returns the first doctor
        /// in list order that passes all filters; no distance is considered. Characters without an
        /// EmployeeComponent, without a BehaviorDoctor or without a home room are skipped, and
        /// minLevel 0 admits every level. Returns null when nobody passes.
        /// </summary>
        public Entity FindDoctorAssignedToARoomType(GameDBRoomType type, Entity patient, bool hasToBeFree = false, Department department = null,
                                                    GameDBEmployeeRole role = null, int minLevel = 0)
        {
            foreach (GLib.EntityIDPointer<GLib.Entity> employee in Hospital.Instance.m_characters)
            {
                Entity employeeEntity = employee.GetEntity();
                BehaviorDoctor doctor = employeeEntity.GetComponent<BehaviorDoctor>();
                EmployeeComponent employeeComp = employeeEntity.GetComponent<EmployeeComponent>();
                if (employeeComp == null)
                {
                    continue;
                }

                // Unlike the nurse and closest-doctor searches, the current shift is required here
                // even when hasToBeFree is false, so off-shift doctors are never returned.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift)
                {
                    continue;
                }

                // doctor is null for employees that are not doctors, so nurses and other staff
                // drop out here; a null department parameter disables the department filter below.
                if (doctor != null && employeeComp.m_state.m_homeRoom != null)
                {
                    if (department != null && employeeComp.m_state.m_department.GetEntity() != department)
                    {
                        continue;
                    }

                    // Compares the home room's type entry with type by reference and rejects fired
                    // doctors before any free check is made.
                    if (employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type && !employeeComp.IsFired())
                    {
                        // With hasToBeFree false every matching doctor qualifies whatever it is
                        // doing; with true, IsFree is asked about this particular patient.
                        if (!hasToBeFree || doctor.IsFree(patient))
                        {
                            if (role != null && !employeeComp.HasRole(role))
                            {
                                continue;
                            }

                            if (employeeComp.m_state.m_level < minLevel)
                            {
                                continue;
                            }

                            // Returning here makes the result depend on the order of
                            // Hospital.Instance.m_characters.
                            return employeeEntity;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applies exactly the filters of FindDoctorAssignedToARoomType but collects every match;
        /// the list holds the same pointers read from m_characters and is empty, never null, when
        /// nobody qualifies.
        /// </summary>
        public List<EntityIDPointer<Entity>> FindDoctorsAssignedToARoomType(GameDBRoomType type, Entity patient, bool hasToBeFree = false,
                                                                            Department department = null, GameDBEmployeeRole role = null, int minLevel = 0)
        {
            List<EntityIDPointer<Entity>> returnValue = new List<EntityIDPointer<Entity>>();
            foreach (GLib.EntityIDPointer<GLib.Entity> employee in Hospital.Instance.m_characters)
            {
                Entity employeeEntity = employee.GetEntity();
                BehaviorDoctor doctor = employeeEntity.GetComponent<BehaviorDoctor>();
                EmployeeComponent employeeComp = employeeEntity.GetComponent<EmployeeComponent>();
                if (employeeComp == null)
                {
                    continue;
                }

                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift)
                {
                    continue;
                }

                if (doctor != null && employeeComp.m_state.m_homeRoom != null)
                {
                    if (department != null && employeeComp.m_state.m_department.GetEntity() != department)
                    {
                        continue;
                    }

                    if (employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type && !employeeComp.IsFired())
                    {
                        if (!hasToBeFree || doctor.IsFree(patient))
                        {
                            if (role != null && !employeeComp.HasRole(role))
                            {
                                continue;
                            }

                            if (employeeComp.m_state.m_level < minLevel)
                            {
                                continue;
                            }

                            returnValue.Add(employee);
                        }
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Chooses among the department's doctors, excluding those already in the scene so one
        /// doctor is not picked twice. In a waiting room the first suitable doctor wins; elsewhere
        /// the nearest by floor-weighted squared distance wins. Returns null when no doctor passes.
        /// </summary>
        public Entity FindClosestDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, Room room,
                                                         Vector2i position, int floorIndex, ProcedureScene scene = null, bool hasToBeFree = false, Entity patient = null,
                                                         GameDBEmployeeRole role = null)
        {
            Entity bestCandidate = null;

            // Starts at int.MaxValue so the first doctor that reaches the distance test always
            // becomes the candidate.
            int minSquareDistance = int.MaxValue;
            // A null room means no room restriction; only a non-null room of the waiting type
            // switches to the nearby-room branch below.
            bool isHospitalWaitingRoom = (room != null) && (room.m_roomPersistentData.m_roomType == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING"));

            // Looked up once so the loop can keep doctors whose home room is an on-call room away
            // from waiting-room duty.
            GameDBRoomType onCallRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM");

            foreach (GLib.EntityIDPointer<GLib.Entity> employeeEntityPtr in department.m_departmentPersistentData.m_doctors)
            {
                Entity employeeEntity = employeeEntityPtr.GetEntity();
                BehaviorDoctor doctor = employeeEntity.GetComponent<BehaviorDoctor>();
                EmployeeComponent employeeComp = employeeEntity.GetComponent<EmployeeComponent>();

                // The shift filter applies only when hasToBeFree is true, so a non-free search can
                // return doctors who are off shift.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                // IsDoctorSelectedAlready returns false for a null scene, so without a scene
                // nobody is excluded here.
                if (IsDoctorSelectedAlready(scene, employeeEntity))
                {
                    continue;
                }

                // Doctors without a skill set, and fired doctors, never reach the qualification
                // test.
                if (employeeComp.m_state.m_skillSet != null && !employeeComp.IsFired())
                {
                    bool hasOneOfQualifications = false;
                    if (qualifications == null)
                    {
                        hasOneOfQualifications = true; // not always true but isn't supposed to be used in these cases anyway.
                    }
                    else
                    {
                        // Any one listed qualification is enough; the loop stops at the first
                        // skill the doctor has.
                        foreach(DatabaseEntryRef<GameDBSkill> qualification in qualifications)
                        {
                            if (employeeComp.HasSkill(qualification.Entry))
                            {
                                hasOneOfQualifications = true;
                                break;
                            }
                        }
                    }

                    if (hasOneOfQualifications == true)
                    {
                        if (role != null && !employeeComp.HasRole(role))
                        {
                            continue;
                        }

                        if (isHospitalWaitingRoom)
                        {
                            // With hasToBeFree false the first qualifying doctor is taken with no
                            // home-room checks. With true the doctor must be free for this patient
                            // and have a home room whose validity is OK (MISSING_STAFF is not
                            // enough), which is not an on-call room and which appears in the
                            // waiting room's m_nearbyRooms.
                            if (!hasToBeFree || (doctor.IsFree(patient) &&
                                employeeComp.m_state.m_homeRoom != null &&
                                employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK &&
                                employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry != onCallRoomType &&
                                room.m_roomPersistentData.m_nearbyRooms.Contains(employeeComp.m_state.m_homeRoom.GetEntity())))
                            {
                                bestCandidate = employeeEntity;
                                // Breaks out of the department loop, so in a waiting room the
                                // result is the first suitable doctor in m_doctors order, not the
                                // nearest one.
                                break;
                            }
                        }
                        else
                        {
                            if (!hasToBeFree || doctor.IsFree(patient))
                            {
                                // Outside waiting rooms a null room accepts any home room; a given
                                // room requires the doctor's home room to be exactly that room.
                                if (room == null || employeeComp.m_state.m_homeRoom == room)
                                {
                                    if (employeeComp.HasValidHomeRoom())
                                    {
                                        // Worked example: target on floor 0 at (10,10), doctor on
                                        // floor 1 at (13,14). Floor part 1*100 = 100, XY part
                                        // 3*3+4*4 = 25, total 25 + 100*100 = 10,025. Another
                                        // doctor on floor 0 at (40,10) scores 900 and wins.
                                        int squareDistanceFloorDelta = Math.Abs(floorIndex - employeeEntity.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;
                                        int squareDistanceXY = (employeeEntity.GetComponent<WalkComponent>().GetCurrentTile() - position).LengthSquared();
                                        int squareDistance = squareDistanceXY + squareDistanceFloorDelta * squareDistanceFloorDelta;
                                        // Strict less-than keeps the earlier doctor in m_doctors
                                        // when two are equally far.
                                        if (squareDistance < minSquareDistance)
                                        {
                                            bestCandidate = employeeEntity;
                                            minSquareDistance = squareDistance;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return bestCandidate;
        }

        /// <summary>
        /// Same selection as the room-based overload without the waiting-room branch: doctors are
        /// first filtered by whether their home room type appears in roomTypes, then by skill,
        /// freedom, valid home room and role, and the nearest by floor-weighted squared distance is
        /// returned, or null.
        /// </summary>
        public Entity FindClosestDoctorWithQualification(DatabaseEntryRef<GameDBSkill>[] qualifications, Department department, DatabaseEntryRef<GameDBRoomType>[] roomTypes,
                                                         Vector2i position, int floorIndex, ProcedureScene scene = null, bool hasToBeFree = false, Entity patient = null,
                                                         GameDBEmployeeRole role = null)
        {
            Entity bestCandidate = null;

            int minSquareDistance = int.MaxValue;

            foreach (GLib.EntityIDPointer<GLib.Entity> employeeEntityPtr in department.m_departmentPersistentData.m_doctors)
            {
                Entity employeeEntity = employeeEntityPtr.GetEntity();
                BehaviorDoctor doctor = employeeEntity.GetComponent<BehaviorDoctor>();
                EmployeeComponent employeeComp = employeeEntity.GetComponent<EmployeeComponent>();

                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                if (IsDoctorSelectedAlready(scene, employeeEntity))
                {
                    continue;
                }

                bool isDoctorOfRightRoomType = false;
                GameDBRoomType homeRoomType = employeeComp.GetHomeRoomType();
                // roomTypes is iterated without a null check, so callers must pass an array; an
                // empty array rejects every doctor.
                foreach(DatabaseEntryRef<GameDBRoomType> roomType in roomTypes)
                {
                    if (roomType.Entry == homeRoomType)
                    {
                        isDoctorOfRightRoomType = true;
                        break;
                    }
                }

                // Room-type filtering happens before the skill test, so doctors of other rooms
                // never reach the qualification loop.
                if (!isDoctorOfRightRoomType)
                {
                    continue;
                }

                if (employeeComp.m_state.m_skillSet != null && !employeeComp.IsFired())
                {
                    bool hasOneOfQualifications = false;
                    if (qualifications == null)
                    {
                        hasOneOfQualifications = true; // not always true but isn't supposed to be used in these cases anyway.
                    }
                    else
                    {
                        foreach(DatabaseEntryRef<GameDBSkill> qualification in qualifications)
                        {
                            if (employeeComp.HasSkill(qualification.Entry))
                            {
                                hasOneOfQualifications = true;
                                break;
                            }
                        }
                    }

                    if (hasOneOfQualifications == true)
                    {
                        if (!hasToBeFree || doctor.IsFree(patient))
                        {
                            // HasValidHomeRoom is required even when hasToBeFree is false, so
                            // doctors without a usable home room are never chosen by this
                            // overload.
                            if (employeeComp.HasValidHomeRoom())
                            {
                                // The role test sits after the freedom and home-room tests; its
                                // position changes only how much work is done per doctor, not the
                                // result.
                                if (role != null && !employeeComp.HasRole(role))
                                {
                                    continue;
                                }

                                // Same distance formula as the room-based overload, where a worked
                                // example is traced.
                                int squareDistanceFloorDelta = Math.Abs(floorIndex - employeeEntity.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;
                                int squareDistanceXY = (employeeEntity.GetComponent<WalkComponent>().GetCurrentTile() - position).LengthSquared();
                                int squareDistance = squareDistanceXY + squareDistanceFloorDelta * squareDistanceFloorDelta;
                                if (squareDistance < minSquareDistance)
                                {
                                    bestCandidate = employeeEntity;
                                    minSquareDistance = squareDistance;
                                }
                            }
                        }
                    }
                }
            }

            return bestCandidate;
        }

        /// <summary>
        /// Forces hasToBeFree to true, so only on-shift nurses whose IsFree() holds are considered.
        /// </summary>
        public Entity FindClosestFreeNurseWithQualification(GameDBSkill qualification, Department department, GameDBRoomType roomType, 
                                                            Vector2i position, int floorIndex, ProcedureScene scene, GameDBEmployeeRole role = null)
        {
            return FindClosestNurseWithQualification(qualification, department, roomType, position, floorIndex, scene, true, role);
        }

        /// <summary>
        /// Chooses the nearest nurse of the department who has the single given skill, the optional
        /// role and a home room of roomType and is not fired; distance uses the floor-weighted
        /// squared formula and ties keep the earlier nurse in m_nurses.
        /// </summary>
        public Entity FindClosestNurseWithQualification(GameDBSkill qualification, Department department, GameDBRoomType roomType, 
                                                        Vector2i position, int floorIndex, ProcedureScene scene = null, bool hasToBeFree = false, GameDBEmployeeRole role = null)
        {
            Entity bestCandidate = null;

            int minSquareDistance = int.MaxValue;

            foreach (GLib.EntityIDPointer<GLib.Entity> employeeEntityPtr in department.m_departmentPersistentData.m_nurses)
            {
                Entity employeeEntity = employeeEntityPtr.GetEntity();
                BehaviorNurse nurse = employeeEntity.GetComponent<BehaviorNurse>();
                EmployeeComponent employeeComp = employeeEntity.GetComponent<EmployeeComponent>();

                if (employeeComp == null)
                {
                    return null;
                }

                // As with doctors, the shift is only enforced for free searches.
                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                // Excludes nurses already listed in the scene's m_nurses; a null scene excludes
                // nobody.
                if(IsNurseSelectedAlready(scene, employeeEntity))
                {
                    continue;
                }

                if (employeeComp.m_state.m_skillSet != null && employeeComp.HasSkill(qualification))
                {
                    if (role != null && !employeeComp.HasRole(role))
                    {
                        continue;
                    }

                    // IsFree is called without a patient here, unlike the doctor searches.
                    if (hasToBeFree == false || nurse.IsFree())
                    {
                        // Home room type and fired status are checked last, just before the
                        // distance comparison.
                        if (employeeComp.GetHomeRoomType() == roomType && !employeeComp.IsFired())
                        {
                            int squareDistanceFloorDelta = Math.Abs(floorIndex - employeeEntity.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;
                            int squareDistanceXY = (employeeEntity.GetComponent<WalkComponent>().GetCurrentTile() - position).LengthSquared();
                            int squareDistance = squareDistanceXY + squareDistanceFloorDelta * squareDistanceFloorDelta;
                            if (squareDistance < minSquareDistance)
                            {
                                bestCandidate = employeeEntity;
                                minSquareDistance = squareDistance;
                            }
                        }
                    }
                }
            }

            return bestCandidate;
        }

        /// <summary>
        /// Walks all hospital characters and returns the first nurse in list order whose home room
        /// has this type and who matches the optional department and role; there is no distance
        /// ranking. The shift must match only when hasToBeFree is true. Null when none passes.
        /// </summary>
        public Entity FindNurseAssignedToARoomType(GameDBRoomType type, bool hasToBeFree = false, Department department = null, GameDBEmployeeRole role = null)
        {
            foreach (GLib.EntityIDPointer<GLib.Entity> employee in Hospital.Instance.m_characters)
            {
                Entity employeeEntity = employee.GetEntity();
                BehaviorNurse nurse = employeeEntity.GetComponent<BehaviorNurse>();
                EmployeeComponent employeeComp = employeeEntity.GetComponent<EmployeeComponent>();
                if (employeeComp == null)
                {
                    continue;
                }

                if (DayTime.Instance.GetShift() != employeeComp.m_state.m_shift && hasToBeFree)
                {
                    continue;
                }

                // nurse is null for characters that are not nurses, which drops them here together
                // with nurses lacking a home room.
                if (nurse != null && employeeComp.m_state.m_homeRoom != null)
                {
                    if (department != null && employeeComp.m_state.m_department.GetEntity() != department)
                    {
                        continue;
                    }

                    if (employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type && !employeeComp.IsFired())
                    {
                        if (!hasToBeFree || nurse.IsFree())
                        {
                            if (role != null && !employeeComp.HasRole(role))
                            {
                                continue;
                            }

                            return employeeEntity;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the department's lab specialists and returns the first that has the skill and
        /// role, has a home room of the given type, is not fired and works the requested shift;
        /// with hasToBeFree it must also be free for this patient. No distance is considered, and
        /// null means none fits.
        /// </summary>
        public Entity FindLabSpecialistAssingedToARoomType(Entity patient, Department department, GameDBRoomType type, GameDBSkill skill, GameDBEmployeeRole role, bool hasToBeFree, Shift shift)
        {
            foreach (GLib.EntityIDPointer<GLib.Entity> entityPtr in department.m_departmentPersistentData.m_labSpecialists)
            {
                EmployeeComponent employeeComp = entityPtr.GetEntity().GetComponent<EmployeeComponent>();
                if (employeeComp == null)
                {
                    continue;
                }

                if (!employeeComp.HasSkill(skill))
                {
                    continue;
                }

                // Unlike the doctor and nurse searches, role is passed straight to HasRole without
                // a null shortcut.
                if (!employeeComp.HasRole(role))
                {
                    continue;
                }

                if (employeeComp.m_state.m_homeRoom != null &&
                    employeeComp.m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry == type && !employeeComp.IsFired())
                {
                    // Shift.ANY matches every specialist whatever its shift; any other value must
                    // equal the specialist's assigned shift.
                    if (shift == employeeComp.m_state.m_shift || shift == Shift.ANY)
                    {
                        if (!hasToBeFree)
                        {
                            return entityPtr.GetEntity();
                        }
                        else
                        {
                            // When hasToBeFree is true the specialist entity must carry a
                            // BehaviorLabSpecialist component, since its IsFree is called
                            // directly.
                            if (entityPtr.GetEntity().GetComponent<BehaviorLabSpecialist>().IsFree(patient))
                            {
                                return entityPtr.GetEntity();
                            }
                        }
                    }
                }                
            }

            return null;
        }

        /// <summary>
        /// Returns the first lab specialist of the department whose home room is exactly room, who
        /// is not fired and whose shift is the current one; hasToBeFree adds an IsFree() check with
        /// no patient.
        /// </summary>
        public Entity FindLabSpecialistAssingedToRoom(Department department, Room room, bool hasToBeFree = false)
        {
            foreach (GLib.EntityIDPointer<GLib.Entity> entityPtr in department.m_departmentPersistentData.m_labSpecialists)
            {
                EmployeeComponent employeeComp = entityPtr.GetEntity().GetComponent<EmployeeComponent>();
                if (employeeComp == null)
                {
                    continue;
                }

                if (employeeComp.m_state.m_homeRoom != null &&
                    employeeComp.m_state.m_homeRoom == room && !employeeComp.IsFired() &&
                    DayTime.Instance.GetShift() == employeeComp.m_state.m_shift)
                {
                        if (!hasToBeFree)
                        {
                            return entityPtr.GetEntity();
                        }
                        else
                        {
                            if (entityPtr.GetEntity().GetComponent<BehaviorLabSpecialist>().IsFree())
                            {
                                return entityPtr.GetEntity();
                            }
                        }
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the nearest employee of any medical kind who is not already part of the scene and
        /// is free for this patient, using the floor-weighted squared distance. scene is read
        /// without a null check, so a scene is required.
        /// </summary>
        public Entity FindClosestFreeMedicalEmployee(Vector2i position, int floorIndex, ProcedureScene scene, Entity patient)
        {
            Entity bestCandidate = null;

            int minSquareDistance = int.MaxValue;

            foreach (GLib.EntityIDPointer<GLib.Entity> employeeEntityPtr in Hospital.Instance.m_characters)
            {

                Entity employeeEntity = employeeEntityPtr.GetEntity();

                if(employeeEntity.GetComponent<EmployeeComponent>() == null) //Make sure it's an employee
                {
                    continue;
                }

                if(employeeEntity.GetComponent<BehaviorJanitor>() != null) //Make sure it's not a janitor
                {
                    continue;
                }
                 
                if(employeeEntity.GetComponent<BehaviorParamedic>() != null) //Make sure it's not a paramedic
                {
                    continue;
                }

                // Three scene lists are checked so that an employee already assigned to this scene
                // in any role is not chosen again.
                if (scene.m_indistinctEmployees.Contains(employeeEntity))
                {
                    continue;
                }

                if(scene.m_doctors.Contains(employeeEntity))
                {
                    continue;
                }

                if(scene.m_nurses.Contains(employeeEntity))
                {
                    continue;
                }

                // Each behaviour the entity carries is checked in turn; an entity with several of
                // them must be free in all, and an employee with none of the three passes without
                // a free check.
                if(employeeEntity.GetComponent<BehaviorDoctor>() != null)
                {
                    if(employeeEntity.GetComponent<BehaviorDoctor>().IsFree(patient) == false)
                    {
                        continue;
                    }
                }

                if (employeeEntity.GetComponent<BehaviorNurse>() != null)
                {
                    if (employeeEntity.GetComponent<BehaviorNurse>().IsFree(patient) == false)
                    {
                        continue;
                    }
                }

                if (employeeEntity.GetComponent<BehaviorLabSpecialist>() != null)
                {
                    if (employeeEntity.GetComponent<BehaviorLabSpecialist>().IsFree(patient) == false)
                    {
                        continue;
                    }
                }


                // Every surviving employee must have a WalkComponent with a floor, as its floor
                // and tile are read directly.
                int squareDistanceFloorDelta = Math.Abs(floorIndex - employeeEntity.GetComponent<WalkComponent>().Floor.m_floorIndex) * FLOOR_DISTANCE_FACTOR;
                int squareDistanceXY = (employeeEntity.GetComponent<WalkComponent>().GetCurrentTile() - position).LengthSquared();
                int squareDistance = squareDistanceXY + squareDistanceFloorDelta * squareDistanceFloorDelta;
                if (squareDistance < minSquareDistance)
                {
                    bestCandidate = employeeEntity;
                    minSquareDistance = squareDistance;
                }
            }
            return bestCandidate;
        }

        /// <summary>
        /// Returns the first room of the department, in m_rooms order, whose type is type and whose
        /// validity is OK or MISSING_STAFF, so a room still waiting for staff is acceptable. Null
        /// when none.
        /// </summary>
        public Room FindValidRoomWithType(GameDBRoomType type, Department department)
        {
            foreach (GLib.EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
            {
                if (room.GetEntity().m_roomPersistentData.m_roomType.Entry == type)
                {
                    if (room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK ||
                        room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                    {
                        return room.GetEntity();
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Like FindValidRoomWithType but a room matches if its type equals any entry of roomTypes;
        /// the first matching usable room in department order is returned.
        /// </summary>
        public Room FindValidRoomWithTypes(DatabaseEntryRef<GameDBRoomType>[] roomTypes, Department department)
        {
            foreach (GLib.EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
            {
                bool isOfRightRoomType = false;
                GameDBRoomType roomType = room.GetEntity().m_roomPersistentData.m_roomType.Entry;
                foreach(DatabaseEntryRef<GameDBRoomType> type in roomTypes)
                {
                    if (type.Entry == roomType)
                    {
                        isOfRightRoomType = true;
                        break;
                    }
                }

                if (!isOfRightRoomType)
                {
                    continue;
                }

                if (room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK ||
                    room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                {
                    return room.GetEntity();
                }
            }

            return null;
        }

        /// <summary>
        /// Collects every room that FindValidRoomWithType would accept, in department order; the
        /// list is empty rather than null when nothing fits.
        /// </summary>
        public List<Room> FindValidRoomsWithType(GameDBRoomType type, Department department)
        {
            List<Room> validRooms = new List<Room>();
            foreach (GLib.EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
            {
                if (room.GetEntity().m_roomPersistentData.m_roomType.Entry == type)
                {
                    if (room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK ||
                        room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                    {
                        validRooms.Add(room.GetEntity());
                    }
                }
            }

            return validRooms;
        }

        /// <summary>
        /// Picks the room of the given type whose queue-to-chair ratio is lowest, among rooms with
        /// at least one nearby room of neighborType. Example: 3 queued on 4 chairs scores 0.75 and
        /// beats 2 queued on 2 chairs at 1.0; ties keep the earlier room.
        /// </summary>
        public Room FindLeastFullRoomWithType(GameDBRoomType type, GameDBRoomType neighborType, Department department)
        {
            float minimumFullness = float.MaxValue;
            Room leastFullRoom = null;

            foreach (GLib.EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = room.GetEntity().m_roomPersistentData;
                // Float division: with zero chairs the ratio is positive infinity or NaN, and
                // neither compares below float.MaxValue, so chairless rooms never win here.
                float fullness = (float)data.m_characterQueue.Count / (float)data.m_chairCount;
                // ContainsKey is tested first so the dictionary indexer is only read for keys that
                // exist.
                if (data.m_roomType.Entry == type && fullness < minimumFullness && data.m_nearbyRoomTypeCount.ContainsKey(neighborType) && data.m_nearbyRoomTypeCount[neighborType] > 0)
                {
                    leastFullRoom = room.GetEntity();
                    minimumFullness = fullness;
                }
            }

            return leastFullRoom;
        }

        // find the least full room of the given type which has a neighboring room accepting outpatients
        public Room FindLeastFullRoomAroundOutpatientOffice(GameDBRoomType type, Department department)
        {
            float minimumFullness = float.MaxValue;
            Room leastFullRoom = null;

            foreach (GLib.EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = room.GetEntity().m_roomPersistentData;
                // Chairless rooms are treated as exactly full (1.0) instead of dividing by zero,
                // so one can still win. Example: a chairless room at 1.0 beats 5 queued on 4
                // chairs (1.25) but loses to 2 queued on 4 chairs (0.5).
                float fullness = data.m_chairCount == 0 ? 1f : (float)data.m_characterQueue.Count / (float)data.m_chairCount;

                bool hasOutpatientNeighbor = false;
                // Every room type in the database is tested for every department room, stopping at
                // the first type that accepts outpatients and has a positive nearby count.
                foreach (GameDBRoomType roomType in Database.Instance.GetEntries<GameDBRoomType>())
                {
                    if (roomType.AcceptsOutpatients && data.m_nearbyRoomTypeCount.ContainsKey(roomType) && data.m_nearbyRoomTypeCount[roomType] > 0)
                    {
                        hasOutpatientNeighbor = true;
                        break;
                    }
                }

                // The type check comes after the neighbour scan, so the database loop also runs
                // for rooms of other types.
                if (data.m_roomType.Entry == type && fullness < minimumFullness && hasOutpatientNeighbor)
                {
                    leastFullRoom = room.GetEntity();
                    minimumFullness = fullness;
                }
            }

            return leastFullRoom;
        }

        /// <summary>
        /// Keeps scanning after a match, so the result is the last room in m_rooms order whose type
        /// has the tag, that no character has reserved and that holds a hospitalized patient; null
        /// when none.
        /// </summary>
        public Room FindUnreservedRoomWithTagInDepartement(Department department, string tag)
        {
            Room room = null;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = roomPtr.GetEntity().m_roomPersistentData;
                // The patient check needs the room's own floor, fetched by the room's floor index.
                if (data.m_roomType.Entry.HasTag(tag) &&
                    data.m_reservedByCharacter == null &&
                    roomPtr.GetEntity().HasHospitalizedPatient(Hospital.Instance.m_floors[roomPtr.GetEntity().GetFloorIndex()]))
                {
                    room = roomPtr.GetEntity();
                }
            }

            return room;
        }

        /// <summary>
        /// Same last-match scan as the tag search above, but the room must contain a patient
        /// accepted by HasHospitalizedHungryPatientForLunch.
        /// </summary>
        public Room FindUnreservedRoomWithTagInDepartmentForLunch(Department department, string tag)
        {
            Room room = null;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = roomPtr.GetEntity().m_roomPersistentData;
                if (data.m_roomType.Entry.HasTag(tag) &&
                    data.m_reservedByCharacter == null &&
                    roomPtr.GetEntity().HasHospitalizedHungryPatientForLunch(Hospital.Instance.m_floors[roomPtr.GetEntity().GetFloorIndex()]))
                {
                    room = roomPtr.GetEntity();
                }
            }

            return room;
        }

        /// <summary>
        /// Same last-match scan with HasHospitalizedPatientForMedicine as the patient test.
        /// </summary>
        public Room FindUnreservedRoomWithTagInDepartmentForMedicine(Department department, string tag)
        {
            Room room = null;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = roomPtr.GetEntity().m_roomPersistentData;
                if (data.m_roomType.Entry.HasTag(tag) &&
                    data.m_reservedByCharacter == null &&
                    roomPtr.GetEntity().HasHospitalizedPatientForMedicine(Hospital.Instance.m_floors[roomPtr.GetEntity().GetFloorIndex()]))
                {
                    room = roomPtr.GetEntity();
                }
            }

            return room;
        }


        /// <summary>
        /// Matches the exact room type instead of a tag; otherwise the same as the tag search,
        /// including the last-match result.
        /// </summary>
        public Room FindUnreservedRoomOfTypeInDepartement(Department department, GameDBRoomType type)
        {
            Room room = null;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = roomPtr.GetEntity().m_roomPersistentData;
                if (data.m_roomType.Entry == type &&
                    data.m_reservedByCharacter == null &&
                    roomPtr.GetEntity().HasHospitalizedPatient(Hospital.Instance.m_floors[roomPtr.GetEntity().GetFloorIndex()]))
                {
                    room = roomPtr.GetEntity();
                }
            }

            return room;
        }

        /// <summary>
        /// No reservation check here: a room tagged with tag that holds a patient for this doctor's
        /// rounds qualifies even if reserved, and the last such room in m_rooms order is returned.
        /// </summary>
        public Room FindRoomWithTagInDepartmentForDoctorsRounds(Department department, string tag, Entity doctor)
        {
            Room room = null;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = roomPtr.GetEntity().m_roomPersistentData;
                if (data.m_roomType.Entry.HasTag(tag) &&
                    roomPtr.GetEntity().HasHospitalizedPatientForDoctorsRounds(Hospital.Instance.m_floors[roomPtr.GetEntity().GetFloorIndex()], doctor))
                {
                    room = roomPtr.GetEntity();
                }
            }

            return room;
        }

        /// <summary>
        /// Like the rounds search, reservations are ignored and the last tagged room with a patient
        /// due for check-up is returned.
        /// </summary>
        public Room FindRoomWithTagInDepartmentForPatientCheckUp(Department department, string tag)
        {
            Room room = null;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                RoomPersistentData data = roomPtr.GetEntity().m_roomPersistentData;
                if (data.m_roomType.Entry.HasTag(tag) &&
                    roomPtr.GetEntity().HasHospitalizedPatientForPatientCheckUp(Hospital.Instance.m_floors[roomPtr.GetEntity().GetFloorIndex()]))
                {
                    room = roomPtr.GetEntity();
                }
            }

            return room;
        }

        /// <summary>
        /// Finds, on otherRoom's floor only, the room of the given type whose centre is nearest to
        /// otherRoom's centre. Rooms flagged MISSING_EQUIPMENT, INACCESSIBLE or
        /// INACCESSIBLE_PATIENTS are skipped while every other validity passes; otherRoom itself is
        /// returned if it is in the department's list and has the type.
        /// </summary>
        public Room FindRoomClosestToOtherRoom(GameDBRoomType type, Department department, Room otherRoom)
        {
            // A float seeded from int.MaxValue, so the first eligible room always becomes the
            // candidate.
            float minSquaredDistance = int.MaxValue;
            Room closestRoom = null;

            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                if (roomPtr.GetEntity().m_roomPersistentData.m_roomType.Entry == type &&
                    roomPtr.GetEntity().m_roomPersistentData.m_valid != RoomValidity.MISSING_EQUIPMENT &&
                    roomPtr.GetEntity().m_roomPersistentData.m_valid != RoomValidity.INACCESSIBLE &&
                    roomPtr.GetEntity().m_roomPersistentData.m_valid != RoomValidity.INACCESSIBLE_PATIENTS &&
                    roomPtr.GetEntity().GetFloorIndex() == otherRoom.GetFloorIndex())
                {
                    // Squared distance between room centres avoids a square root; only the
                    // ordering matters.
                    float squaredDistance = roomPtr.GetEntity().GetCenter().subtract(otherRoom.GetCenter()).lengthSquared();
                    if (squaredDistance < minSquaredDistance)
                    {
                        closestRoom = roomPtr.GetEntity();
                        minSquaredDistance = squaredDistance;
                    }
                }
            }

            return closestRoom;
        }

        /// <summary>
        /// Direct grid lookup with no bounds check: a position outside the floor throws
        /// IndexOutOfRangeException, and a tile outside any room gives null.
        /// </summary>
        public Room GetRoomAt(Vector2i position, int floorIndex)
        {
            return Hospital.Instance.m_floors[floorIndex].m_roomTiles[position.m_x, position.m_y];
        }

        /// <summary>
        /// Bounds-checked lookup: positions outside the floor return null instead of throwing;
        /// floorIndex itself is still used unchecked.
        /// </summary>
        public Room GetRoomAtSafe(Vector2i position, int floorIndex)
        {
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            if (position.m_x < 0 || position.m_x >= floor.m_size.m_x ||
                position.m_y < 0 || position.m_y >= floor.m_size.m_y)
            {
                return null; 
            }
            return floor.m_roomTiles[position.m_x, position.m_y];            
        }

        /// <summary>
        /// Looks up the room under a walker's current tile on its own floor, returning null when
        /// the tile is outside the grid.
        /// </summary>
        public Room GetRoomAt(WalkComponent walkComponent)
        {
            Floor floor = Hospital.Instance.m_floors[walkComponent.Floor.m_floorIndex];
            Vector2i currentTile = walkComponent.GetCurrentTile();
            if (currentTile.m_x < 0 || currentTile.m_x >= floor.m_size.m_x ||
                currentTile.m_y < 0 || currentTile.m_y >= floor.m_size.m_y)
            {
                return null;
            }
            return floor.m_roomTiles[currentTile.m_x, currentTile.m_y];
        }

        /// <summary>
        /// Scans every tile of room's bounding box that the room contains and returns the nearest
        /// object carrying all tags that this character may use. An object qualifies if it has no
        /// user or this character as user, no owner or owner as owner, is not broken, is valid and
        /// stands on a usable tile. Returns null for a null room or when nothing qualifies.
        /// </summary>
        public TileObject FindClosestFreeObjectWithTags(Entity character, Entity owner, Vector2i position, Room room, string[] tags, AccessRights accessRights,
                                                       bool allowObjectsWithAttachments = false, DatabaseEntryRef<GameDBRoomType>[] roomTypes = null, bool allowedOutsideOfRoom = false)
        {
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;

            if (room == null)
            {
                Debug.LogWarning("Looking for object in null room!");
                return null;
            }

            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            // Both bounds are inclusive and come from the room's stored corners; IsPositionInRoom
            // then drops box tiles the room does not contain.
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
                        // A tile passes if its logistics access right is at most the caller's; a
                        // PATIENT caller also passes on any tile whose patient accessibility is
                        // not FLOOR_FOUNDATIONS.
                        if (floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, y] <= accessRights || (accessRights == AccessRights.PATIENT && floor.m_accessibilityPatients[x, y] != Hospital.FLOOR_FOUNDATIONS))
                        {
                            // The distance gate comes before any object inspection, so a tile no
                            // nearer than the current best is skipped outright and equal distances
                            // keep the earlier find.
                            int squaredDistance = (x - position.m_x) * (x - position.m_x) + (y - position.m_y) * (y - position.m_y);
                            if (squaredDistance < minSquaredDistance)
                            {
                                TileObjects tileObjects = floor.m_tileObjects[x, y];
                                Room roomAt = floor.m_roomTiles[x, y];

                                // Tiles outside any room count as usable; tiles in a room need
                                // validity OK or MISSING_STAFF.
                                bool isValid = roomAt == null ||
                                                (roomAt.m_roomPersistentData.m_valid == RoomValidity.OK ||
                                                 roomAt.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF);

                                // A hospitalized character may not use objects standing in rooms
                                // whose type accepts outpatients.
                                if (character.GetComponent<HospitalizationComponent>() != null && character.GetComponent<HospitalizationComponent>().IsHospitalized() == true &&
                                        (roomAt != null && roomAt.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients == true))
                                {
                                    isValid = false;
                                }

                                // When roomTypes is given, the tile's room type must be in it;
                                // tiles outside rooms pass only if allowedOutsideOfRoom is set. A
                                // null roomTypes skips this filter.
                                bool isOfRightRoomType = (allowedOutsideOfRoom && roomAt == null);

                                if (roomTypes != null && roomAt != null)
                                {
                                    foreach (DatabaseEntryRef<GameDBRoomType> roomType in roomTypes)
                                    {
                                        if (roomType.Entry == roomAt.m_roomPersistentData.m_roomType.Entry)
                                        {
                                            isOfRightRoomType = true;
                                        }
                                    }
                                }

                                if (roomTypes == null || isOfRightRoomType == true)
                                { 
                                    if (tileObjects.m_centerObject != null && tileObjects.m_centerObject.HasAllTags(tags))
                                    {
                                        if (tileObjects.m_centerObject.User == null || tileObjects.m_centerObject.User == character)
                                        {
                                            if (tileObjects.m_centerObject.Owner == null || tileObjects.m_centerObject.Owner == owner)
                                            {
                                                if (!tileObjects.m_centerObject.IsBroken() && tileObjects.m_centerObject.IsValid() && isValid == true)
                                                {
                                                    // The attachment rule applies only to the centre
                                                    // object: one with something attached is refused
                                                    // unless allowObjectsWithAttachments is true.
                                                    if (allowObjectsWithAttachments || tileObjects.m_attachmentObject == null)
                                                    {
                                                        foundObject = tileObjects.m_centerObject;
                                                        minSquaredDistance = squaredDistance;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // Non-centre objects skip the attachment rule, and a match
                                    // here replaces a centre match from the same tile because both
                                    // use the same distance.
                                    foreach (TileObject tileObject in tileObjects.GetAllNonCenterObjects())
                                    {
                                        if (tileObject != null)
                                        {
                                            if (tileObject.HasAllTags(tags))
                                            {
                                                if (tileObject.User == null || tileObject.User == character)
                                                {
                                                    if (tileObject.Owner == null || tileObject.Owner == owner)
                                                    {
                                                        if (!tileObject.IsBroken() && tileObject.IsValid() && isValid == true)
                                                        {
                                                            foundObject = tileObject;
                                                            minSquaredDistance = squaredDistance;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }

            return foundObject;
        }

        /// <summary>
        /// Returns the object on the nearest in-room tile that carries all tags, with no checks for
        /// user, owner, broken state or validity; within one tile the first match in GetAllObjects
        /// order wins. room must not be null.
        /// </summary>
        public TileObject FindClosestObjectWithTags(Vector2i position, Room room, string[] tags)
        {
            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
                        int squaredDistance = (x - position.m_x) * (x - position.m_x) + (y - position.m_y) * (y - position.m_y);
                        if (squaredDistance < minSquaredDistance)
                        {
                            List<TileObject> presentObjects = floor.m_tileObjects[x, y].GetAllObjects();
                            foreach (TileObject tileObject in presentObjects)
                            {
                                if (tileObject.HasAllTags(tags))
                                {
                                    foundObject = tileObject;
                                    minSquaredDistance = squaredDistance;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            return foundObject;
        }

        /// <summary>
        /// Collects every tagged, unbroken, valid object from the room's accessible tiles, testing
        /// the centre, attachment and four corner slots of each tile separately. Only the centre
        /// object obeys allowObjectsWithAttachments; the attached object itself is always eligible.
        /// A null room yields an empty list.
        /// </summary>
        public List<TileObject> FindAllObjectWithTags(Room room, string[] tags, AccessRights accessRights,
                                                      bool allowObjectsWithAttachments = false)
        {
            List<TileObject> foundObjects = new List<TileObject>();
            if (room == null)
            {
                return foundObjects;
            }

            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    // Unlike the closest-object search, there is no PATIENT accessibility
                    // exception here: only the logistics access right decides.
                    if (room.IsPositionInRoom(new Vector2i(x, y)) &&
                        floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, y] <= accessRights)
                    {
                        if (floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasAllTags(tags) && !floor.m_tileObjects[x, y].m_centerObject.IsBroken() && floor.m_tileObjects[x, y].m_centerObject.IsValid())
                        {
                            if (allowObjectsWithAttachments || floor.m_tileObjects[x, y].m_attachmentObject == null)
                            {
                                foundObjects.Add(floor.m_tileObjects[x, y].m_centerObject);
                            }
                        }

                        if (floor.m_tileObjects[x, y].m_attachmentObject != null && floor.m_tileObjects[x, y].m_attachmentObject.HasAllTags(tags) && !floor.m_tileObjects[x, y].m_attachmentObject.IsBroken() && floor.m_tileObjects[x, y].m_attachmentObject.IsValid())
                        {
                            foundObjects.Add(floor.m_tileObjects[x, y].m_attachmentObject);
                        }

                        if (floor.m_tileObjects[x, y].m_ObjectNW != null && floor.m_tileObjects[x, y].m_ObjectNW.HasAllTags(tags) && !floor.m_tileObjects[x, y].m_ObjectNW.IsBroken() && floor.m_tileObjects[x, y].m_ObjectNW.IsValid())
                        {
                            foundObjects.Add(floor.m_tileObjects[x, y].m_ObjectNW);
                        }

                        if (floor.m_tileObjects[x, y].m_ObjectNE != null && floor.m_tileObjects[x, y].m_ObjectNE.HasAllTags(tags) && !floor.m_tileObjects[x, y].m_ObjectNE.IsBroken() && floor.m_tileObjects[x, y].m_ObjectNE.IsValid())
                        {
                            foundObjects.Add(floor.m_tileObjects[x, y].m_ObjectNE);
                        }

                        if (floor.m_tileObjects[x, y].m_ObjectSE != null && floor.m_tileObjects[x, y].m_ObjectSE.HasAllTags(tags) && !floor.m_tileObjects[x, y].m_ObjectSE.IsBroken() && floor.m_tileObjects[x, y].m_ObjectSE.IsValid())
                        {
                            foundObjects.Add(floor.m_tileObjects[x, y].m_ObjectSE);
                        }

                        if (floor.m_tileObjects[x, y].m_ObjectSW != null && floor.m_tileObjects[x, y].m_ObjectSW.HasAllTags(tags) && !floor.m_tileObjects[x, y].m_ObjectSW.IsBroken() && floor.m_tileObjects[x, y].m_ObjectSW.IsValid())
                        {
                            foundObjects.Add(floor.m_tileObjects[x, y].m_ObjectSW);
                        }
                    }
                }
            }

            return foundObjects;
        }

        /// <summary>
        /// Searches the department's object list across floors and returns the nearest object with
        /// tag by floor-weighted squared distance. needsToBeFree false ignores user and owner;
        /// hospitalized true rejects objects in rooms that accept outpatients. Room validity, room
        /// types and, for PATIENT callers, the room type's own access rights narrow the result
        /// further.
        /// </summary>
        public TileObject FindClosestObjectWithTag(Vector2i position, int floorIndex, Department department, string tag, AccessRights accessRights,
                                                    DatabaseEntryRef<GameDBRoomType>[] roomTypes = null, bool allowedOutsideOfRoom = false, bool needsToBeFree = true,
                                                    bool hospitalized = false)
        {
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;
            foreach (GLib.EntityIDPointer<TileObject> tileObjectPtr in department.m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = tileObjectPtr.GetEntity();

                Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];
                // Both reads yield the same floor, so the access check and the room lookup use one
                // grid.
                Floor storageFloor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];

                if (storageFloor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] <= accessRights)
                {
                    // Worked example: caller on floor 2 at (5,5), object on floor 0 at (5,8): XY
                    // part 9, floor part (2*100)^2 = 40,000, total 40,009.
                    int squaredFloorDelta = Math.Abs(floorIndex - tileObject.GetFloorIndex()) * FLOOR_DISTANCE_FACTOR;
                    int squaredDistance = (tileObject.m_state.m_position.m_x - position.m_x) * (tileObject.m_state.m_position.m_x - position.m_x) +
                                        (tileObject.m_state.m_position.m_y - position.m_y) * (tileObject.m_state.m_position.m_y - position.m_y) +
                                        squaredFloorDelta * squaredFloorDelta;

                    Room room = floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y];
                    bool is_valid = room == null || (room.m_roomPersistentData.m_valid == RoomValidity.OK ||
                                 room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF);

                    if (hospitalized == true && room != null && room.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients == true)
                    {
                         is_valid = false;
                    }
                    
                    bool isOfRightRoomType = (allowedOutsideOfRoom && room == null);

                    if (roomTypes != null && room != null)
                    {
                        foreach(DatabaseEntryRef<GameDBRoomType> roomType in roomTypes)
                        {
                            if (roomType.Entry == room.m_roomPersistentData.m_roomType.Entry)
                            {
                                isOfRightRoomType = true;
                            }
                        }
                    }

                    // An object counts as free only when it has neither user nor owner;
                    // needsToBeFree false makes every object free.
                    bool isFree = (tileObject.User == null && tileObject.Owner == null) || !needsToBeFree;
                    if (tileObject.HasTag(tag) &&
                        isFree && 
                        !tileObject.IsBroken() && squaredDistance < minSquaredDistance && 
                        tileObject.IsValid() && 
                        is_valid)
                    {
                        if (roomTypes == null || isOfRightRoomType == true)
                        {
                            // PATIENT callers also need the object's room type to have access
                            // rights at most PATIENT, or no room at all; other callers skip this
                            // test.
                            if (accessRights == AccessRights.PATIENT)
                            {
                                if (floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] == null || floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_roomPersistentData.m_roomType.Entry.AccessRights <= AccessRights.PATIENT)
                                {                      
                                    foundObject = tileObject;
                                    minSquaredDistance = squaredDistance;
                                }
                            }
                            else
                            {
                                foundObject = tileObject;
                                minSquaredDistance = squaredDistance;
                            }
                        }
                    }
                }
            }

            return foundObject;
        }
   
        /// <summary>
        /// Collects centre objects with tag from one floor, skipping the outermost ring of tiles
        /// because x and y run from 1 to size minus 2.
        /// </summary>
        public List<TileObject> FindAllCenterObjectsWithTag(int floorIndex, string tag)
        {
            List<TileObject> objects = new List<TileObject>();
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            for (int x = 1; x < floor.Size.m_x - 1; x++)
            {
                for (int y = 1; y < floor.Size.m_y - 1; y++)
                {
                    if (floor.m_tileObjects[x,y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag(tag))
                    {
                        objects.Add(floor.m_tileObjects[x, y].m_centerObject);
                    }
                }
            }

            return objects;
        }

        /// <summary>
        /// Single-floor form of FindClosestObjectWithTag: scans centre objects of floorIndex with
        /// the outer ring excluded, applies the same access, validity, room-type, freedom and
        /// PATIENT room checks, and keeps the nearest by plain squared tile distance.
        /// </summary>
        public TileObject FindClosestCenterObjectWithTag(Vector2i position, int floorIndex, string tag, AccessRights accessRights,
                                                         DatabaseEntryRef<GameDBRoomType>[] roomTypes = null, bool allowedOutsideOfRoom = false, bool needsToBeFree = true)
        {
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            for (int x = 1; x < floor.Size.m_x - 1; x++)
            {
                for (int y = 1; y < floor.Size.m_y - 1; y++)
                {
                    if (floor.m_tileObjects[x, y].m_centerObject != null)
                    {
                        TileObject tileObject = floor.m_tileObjects[x, y].m_centerObject;
                        if (floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] <= accessRights)
                        {
                            int squaredDistance = (tileObject.m_state.m_position.m_x - position.m_x) * (tileObject.m_state.m_position.m_x - position.m_x) +
                                                (tileObject.m_state.m_position.m_y - position.m_y) * (tileObject.m_state.m_position.m_y - position.m_y);

                            Room room = floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y];
                            bool is_valid = room == null || (room.m_roomPersistentData.m_valid == RoomValidity.OK ||
                                                             room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF);

                            bool isOfRightRoomType = (allowedOutsideOfRoom && room == null);
                            if (roomTypes != null && room != null)
                            {
                                foreach (DatabaseEntryRef<GameDBRoomType> roomType in roomTypes)
                                {
                                    if (roomType.Entry == room.m_roomPersistentData.m_roomType.Entry)
                                    {
                                        isOfRightRoomType = true;
                                    }
                                }
                            }

                            bool isFree = (tileObject.User == null && tileObject.Owner == null) || !needsToBeFree;
                            if (tileObject.HasTag(tag) && 
                                isFree &&
                                !tileObject.IsBroken() && squaredDistance < minSquaredDistance && 
                                tileObject.IsValid() && is_valid)
                            {
                                if (roomTypes == null || isOfRightRoomType == true)
                                {
                                    if (accessRights == AccessRights.PATIENT)
                                    {
                                        if (floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] == null || floor.m_roomTiles[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_roomPersistentData.m_roomType.Entry.AccessRights <= AccessRights.PATIENT)
                                        {
                                            foundObject = tileObject;
                                            minSquaredDistance = squaredDistance;
                                        }
                                    }
                                    else
                                    {
                                        foundObject = tileObject;
                                        minSquaredDistance = squaredDistance;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return foundObject;
        }

        /// <summary>
        /// Counts every object in the department's list carrying tag, whether broken, in use or
        /// invalid.
        /// </summary>
        public int CountObjectsWithTag(Department department, string tag)
        {
            int count = 0;
            foreach (GLib.EntityIDPointer<TileObject> tileObjectPtr in department.m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = tileObjectPtr.GetEntity();
                if (tileObject.HasTag(tag))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Nearest unused, unowned, unbroken, valid object of the department carrying all tags,
        /// optionally restricted to rooms of roomType, with floors weighted as in the other
        /// searches. Objects outside rooms pass only when roomType is null.
        /// </summary>
        public TileObject FindClosestFreeObjectWithTags(Vector2i position, int floorIndex, Department department, string[] tags, AccessRights accessRights, GameDBRoomType roomType)
        {
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;
            foreach (GLib.EntityIDPointer<TileObject> tileObjectPtr in department.m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = tileObjectPtr.GetEntity();

                Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];

                if (floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] <= accessRights)
                {
                    int squaredFloorDelta = Math.Abs(floorIndex - tileObject.GetFloorIndex()) * FLOOR_DISTANCE_FACTOR;
                    int squaredDistance = (tileObject.m_state.m_position.m_x - position.m_x) * (tileObject.m_state.m_position.m_x - position.m_x) +
                                            (tileObject.m_state.m_position.m_y - position.m_y) * (tileObject.m_state.m_position.m_y - position.m_y) +
                                            squaredFloorDelta * squaredFloorDelta;

                    // GetRoomAt is unchecked, so every object position must lie inside its floor's
                    // grid.
                    Room room = GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
                    if (tileObject.HasAllTags(tags))
                    {
                        if (roomType == null || (room != null && room.m_roomPersistentData.m_roomType == roomType))
                        {
                            if (tileObject.User == null && tileObject.Owner == null && !tileObject.IsBroken() && squaredDistance < minSquaredDistance && tileObject.IsValid())
                            {
                                if (room == null || (room.m_roomPersistentData.m_valid == RoomValidity.OK || room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF))
                                {
                                    if (accessRights == AccessRights.PATIENT)
                                    {
                                        if (room == null || room.m_roomPersistentData.m_roomType.Entry.AccessRights <= AccessRights.PATIENT)
                                        {
                                            foundObject = tileObject;
                                            minSquaredDistance = squaredDistance;
                                        }
                                    }
                                    else
                                    {
                                        foundObject = tileObject;
                                        minSquaredDistance = squaredDistance;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return foundObject;
        }

        /// <summary>
        /// Finds the nearest free workspace (an object tagged pc or janitor_workspace) in rooms
        /// tagged roomTag, then applies notification rules for the room at position. The object
        /// must have no user and no workspace owner for shift, stand on a staff-access tile, be
        /// unbroken and valid, sit in a usable room, and the employee must have the room type's
        /// required skill.
        /// </summary>
        public TileObject FindClosestWorkspace(Vector2i position, int floorIndex, Department department, string roomTag, Shift shift, EmployeeComponent employeeComponent)
        {
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;
            foreach (GLib.EntityIDPointer<TileObject> tileObjectPtr in department.m_departmentPersistentData.m_objects)
            {
                TileObject tileObject = tileObjectPtr.GetEntity();

                Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];
                // Staff access is fixed here, whatever kind of employee is asking.
                if (floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y] <= AccessRights.STAFF)
                {
                    int squaredFloorDelta = Math.Abs(floorIndex - tileObject.GetFloorIndex()) * FLOOR_DISTANCE_FACTOR;
                    int squaredDistance = (tileObject.m_state.m_position.m_x - position.m_x) * (tileObject.m_state.m_position.m_x - position.m_x) +
                                            (tileObject.m_state.m_position.m_y - position.m_y) * (tileObject.m_state.m_position.m_y - position.m_y) +
                                            squaredFloorDelta * squaredFloorDelta;
                    Room room = GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());

                    if (tileObject.User == null && tileObject.GetWorkspaceOwner(shift) == null)
                    {
                        if (tileObject.HasTag("pc") || tileObject.HasTag("janitor_workspace"))
                        {
                            if (!tileObject.IsBroken() && squaredDistance < minSquaredDistance && tileObject.IsValid())
                            {
                                // A janitor workspace inside a room whose type lacks the
                                // janitor_workspace tag is skipped.
                                if (tileObject.HasTag("janitor_workspace") && room != null && !room.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace"))
                                {
                                    continue;
                                }

                                // Workspaces outside rooms never qualify because a room carrying
                                // roomTag is required.
                                if (room != null && (room.m_roomPersistentData.m_roomType.Entry.HasTag(roomTag)))
                                {
                                    if (room.m_roomPersistentData.m_valid == RoomValidity.OK || room.m_roomPersistentData.m_valid == RoomValidity.MISSING_STAFF)
                                    {
                                        // Rooms needing a skill the employee lacks are skipped;
                                        // the test uses the employee's skill set directly.
                                        if (room.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !employeeComponent.m_state.m_skillSet.HasSkill(room.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                                        {
                                            continue;
                                        }

                                        foundObject = tileObject;
                                        minSquaredDistance = squaredDistance;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The room at the caller's own position drives the two notifications that follow,
            // independent of where the found workspace stands.
            Room rt = GetRoomAt(position, floorIndex);
            // The missing-skill notification fires only when no workspace was found and the caller
            // stands in a room whose required skill they lack.
            if (foundObject == null && rt != null && rt.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null &&
                !employeeComponent.m_state.m_skillSet.HasSkill(rt.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
            {
                NotificationManager.GetInstance().AddMessage(employeeComponent.m_entity, "NOTIF_MISSING_SKILL", StringTable.GetInstance().GetLocalizedText(rt.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry), 0);
            }

            // If the caller stands in an outpatient room or a room of a radiology department that
            // already counts an employee for shift, the room-full notification is sent and any
            // found workspace is discarded.
            if (rt != null && (rt.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients || rt.m_roomPersistentData.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")) && rt.GetEmployeeCount(shift) > 0)
            {
                NotificationManager.GetInstance().AddMessage(employeeComponent.m_entity, "NOTIF_ROOM_FULL");
                foundObject = null;
            }

            return foundObject;
        }

        /// <summary>
        /// Single-tag wrapper that puts tag in a one-element array for
        /// FindClosestFreeObjectWithTags.
        /// </summary>
        public TileObject FindClosestFreeObjectWithTag(Entity character, Entity owner, Vector2i position, Room room, string tag, AccessRights accessRights,
                                                            bool allowObjectsWithAttachments = false, DatabaseEntryRef<GameDBRoomType>[] roomTypes = null, bool allowedOutsideOfRoom = false)
        {
            return FindClosestFreeObjectWithTags(character, owner, position, room, new string[] { tag }, accessRights, allowObjectsWithAttachments, roomTypes, allowedOutsideOfRoom); 
        }

        /// <summary>
        /// Walks objects of every department and returns the nearest unused, unowned, valid object
        /// that needs maintenance. Distance is plain XY: floors are ignored, so an object on
        /// another floor at the same coordinates counts as distance 0.
        /// </summary>
        public TileObject FindClosestFreeObjectForMaintenance(Vector2i position)
        {
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;
            
            foreach(Department department in Hospital.Instance.m_departments)
            {
                foreach (GLib.EntityIDPointer<TileObject> tileObjectPtr in department.m_departmentPersistentData.m_objects)
                {
                    TileObject tileObject = tileObjectPtr.GetEntity();

                    int squaredDistance = (tileObject.m_state.m_position.m_x - position.m_x) * (tileObject.m_state.m_position.m_x - position.m_x) +
                                            (tileObject.m_state.m_position.m_y - position.m_y) * (tileObject.m_state.m_position.m_y - position.m_y);
                    if (tileObject.User == null && tileObject.Owner == null && squaredDistance < minSquaredDistance && 
                        tileObject.NeedsMaintenance() && tileObject.IsValid())
                    {
                        foundObject = tileObject;
                        minSquaredDistance = squaredDistance;
                    }
                }
            }

            return foundObject;
        }
            
        /// <summary>
        /// Unchecked grid lookup; the result is null when the tile has no centre object.
        /// </summary>
        public TileObject GetCenterObjectAt(Vector2i position, int floorIndex)
        {
            return Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject;
        }

        /// <summary>
        /// An empty tile logs a warning and reports access as possible, so callers get true rather
        /// than an exception.
        /// </summary>
        public bool CanAccessObject(Vector2i at, Vector2i from, int floorIndex)
        {
            if (GetCenterObjectAt(at, floorIndex) == null)
            {
                Debug.LogWarning("Checking access to null object at " + at);
                return true;
            }
            return GetCenterObjectAt(at, floorIndex).CanBeAccessedFrom(from, Hospital.Instance.m_floors[floorIndex]);
        }

        /// <summary>
        /// Tries up to 100 random positions drawn from the room's corner coordinates and returns
        /// the first that lies in the room, holds no object, has no tile user and has access rights
        /// at most accessRights. Returns Vector2i.ZERO_VECTOR when every try fails.
        /// </summary>
        public Vector2i GetRandomFreePosition(Room room, AccessRights accessRights)
        {
            int MAX_PLACING_TRY_OUT = 100;

            for (int i = 0; i < MAX_PLACING_TRY_OUT; i++)
            {
                Vector2i position = new Vector2i(UnityEngine.Random.Range(room.m_roomPersistentData.m_positionTop.m_x, room.m_roomPersistentData.m_positionBottom.m_x-1),
                                                 UnityEngine.Random.Range(room.m_roomPersistentData.m_positionTop.m_y, room.m_roomPersistentData.m_positionBottom.m_y-1));

                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

                if (room.IsPositionInRoom(position) && !floor.IsAnyObjectAt(position) && 
                    floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user == null &&
                    floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y] <= accessRights)
                {
                    return position;
                }
            }

            return Vector2i.ZERO_VECTOR;
        }

        /// <summary>
        /// Draws positions from the room's biggest area segment and returns the first without a
        /// blocking object and without a tile user, giving Vector2i.ZERO_VECTOR after 10 failures.
        /// Non-blocking objects, room membership and access rights are not tested here, unlike
        /// GetRandomFreePosition.
        /// </summary>
        public Vector2i GetRandomFreePositionInBiggestSegment(Room room)
        {
            int MAX_PLACING_TRY_OUT = 10; // If we don't find a free space in 10 times, the room is too crowded

            for (int i = 0; i < MAX_PLACING_TRY_OUT; i++)
            {
                // The segment is requested again on each try.
                Range2i segment = room.GetBiggestAreaSegment();

                Vector2i position = new Vector2i(UnityEngine.Random.Range(segment.m_end.m_x, segment.m_start.m_x - 1),
                                                 UnityEngine.Random.Range(segment.m_end.m_y, segment.m_start.m_y - 1));
    
                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
    
                if (!floor.IsAnyBlockingObjectAt(position) && floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user == null)
                {
                    return position;
                }
            }

            return Vector2i.ZERO_VECTOR;
        }

        /// <summary>
        /// Looks for a hospitalization-tagged bed inside the room whose owner has a
        /// HospitalizationComponent with m_lunchReady false, and returns that bed object, or null.
        /// </summary>
        public TileObject GetFirstHungryHospitalizedPatient(Room room)
        {
            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            TileObject bedTileObject = null;

            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)) && 
                        floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") &&
                        floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null &&
                        !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_lunchReady)
                    {
                        bedTileObject = floor.m_tileObjects[x, y].m_centerObject;
                        break;
                    }
                }
            }

            return bedTileObject;
        }

        /// <summary>
        /// The bed must be occupied (User set) and owned by a patient whose medicine is prescribed
        /// but not yet received and whose HospitalizationComponent reports free.
        /// </summary>
        public TileObject GetFirstHospitalizedPatientForMedicne(Room room)
        {
            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            TileObject bedTileObject = null;

            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)) &&
                        floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") &&
                        floor.m_tileObjects[x, y].m_centerObject.User != null && floor.m_tileObjects[x, y].m_centerObject.Owner != null && floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null &&
                        floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicinePrescribed &&
                        !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_medicineReceived &&
                        floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().IsFree())
                    {
                        bedTileObject = floor.m_tileObjects[x, y].m_centerObject;
                        break;
                    }
                }
            }

            return bedTileObject;
        }

        /// <summary>
        /// The bed must be occupied and owned by a patient whose assigned doctor is this doctor,
        /// who has not finished doctor's rounds and whose HospitalizationComponent reports free.
        /// </summary>
        public TileObject GetFirstHospitalizedPatientForDoctorsRounds(Room room, Entity doctor)
        {
            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            TileObject bedTileObject = null;

            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)) &&
                        floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") &&
                        floor.m_tileObjects[x, y].m_centerObject.User != null && floor.m_tileObjects[x, y].m_centerObject.Owner != null &&
                        floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<BehaviorPatient>().m_state.m_doctor.GetEntity() == doctor &&
                        floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null &&
                        !floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_finishedDoctorsRounds &&
                        floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().IsFree())
                    {
                        bedTileObject = floor.m_tileObjects[x, y].m_centerObject;
                        break;
                    }
                }
            }

            return bedTileObject;
        }

        /// <summary>
        /// A patient is due when m_checkUpTime, converted from real seconds to in-game hours,
        /// exceeds the component's CheckUpTime(). Example: a conversion of 5 hours against a
        /// CheckUpTime() of 4 returns that bed.
        /// </summary>
        public TileObject GetFirstHospitalizedPatientForCheckUp(Room room)
        {
            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            TileObject bedTileObject = null;

            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)) &&
                        floor.m_tileObjects[x, y].m_centerObject != null && floor.m_tileObjects[x, y].m_centerObject.HasTag("hospitalization") &&
                        floor.m_tileObjects[x, y].m_centerObject.User != null && floor.m_tileObjects[x, y].m_centerObject.Owner != null &&
                        floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>() != null &&
                        DayTime.Instance.RealTimeSecondsToIngameTimeHours(floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().m_state.m_checkUpTime) > floor.m_tileObjects[x, y].m_centerObject.Owner.GetComponent<HospitalizationComponent>().CheckUpTime())
                    {
                        bedTileObject = floor.m_tileObjects[x, y].m_centerObject;
                        break;
                    }
                }
            }

            return bedTileObject;
        }

        /******* Tile handling ***********************************************************************************/
        public void ReserveTile(Vector2i position, Entity entity, int floorIndex)
        {
            // Reserves the tile for entity even if another user holds it; the previous holder is
            // only logged, so the last caller wins.
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            if (floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user != null)
            {
                entity.LogWarning("Overridden user of tile at: " + position.ToString() + ", was " + floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user.ToString());
            }

            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user = entity;
        }

        public void FreeTile(Vector2i position, int floorIndex)
        {
            // Clears the reservation whoever holds it; there is no ownership check.
            Floor floor = Hospital.Instance.m_floors[floorIndex];

            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user = null;
        }

        public Entity GetTileReservedBy(Vector2i position, int floorIndex)
        {
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            return floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_user.GetEntity();
        }
        /*********************************************************************************************************/

        /******* Department Handling *****************************************************************************/
        public Department GetDefaultDepartment()
        {
            return Hospital.Instance.m_defaultDepartment;
        }

        public Department GetActiveDepartment()
        {
            return Hospital.Instance.m_activeDepartment.GetEntity();
        }
        
        /// <summary>
        /// First department in Hospital.Instance.m_departments of this type, or null.
        /// </summary>
        public Department GetDepartmentOfType(GameDBDepartment gameDBDepartment)
        {
            foreach(Department dep in Hospital.Instance.m_departments)
            {
                if(dep.GetDepartmentType() == gameDBDepartment)
                {
                    return dep;
                }
            }

            return null;
        }

        public Department GetRandomDepartmentOfType(GameDBDepartment gameDBDepartment)
        {
            List<Department> departments = new List<Department>();
            foreach (Department dep in Hospital.Instance.m_departments)
            {
                if (dep.GetDepartmentType() == gameDBDepartment)
                {
                    departments.Add(dep);
                }
            }

            // An empty list returns null here; indexing an empty list below would throw.
            if (departments.Count == 0)
            {
                return null;
            }

            // Integer Random.Range excludes its maximum, so the index runs from 0 to Count-1.
            return departments[UnityEngine.Random.Range(0, departments.Count)];
        }

        /// <summary>
        /// Among departments of this type that accept outpatients or inpatients, returns the one
        /// with the fewest waiting patients; ties keep the earlier department, and null means none
        /// of them accepts patients.
        /// </summary>
        public Department GetLeastBusyDepartmentOfType(GameDBDepartment gameDBDepartment)
        {
            int minimumPatientCount = int.MaxValue;
            Department leastBusyDepartment = null;
            foreach (Department dep in Hospital.Instance.m_departments)
            {
                if (dep.GetDepartmentType() == gameDBDepartment)
                {
                    if (dep.AcceptsOutpatients() || dep.AcceptsInpatients())
                    {
                        if (dep.m_departmentPersistentData.m_waitingPatientCount < minimumPatientCount)
                        {
                            leastBusyDepartment = dep;
                            minimumPatientCount = dep.m_departmentPersistentData.m_waitingPatientCount;
                        }
                    }
                }
            }

            return leastBusyDepartment;
        }

        public void DismissCharacter(Entity character)
        {
            Hospital.Instance.DismissCharacter(character, true);
        }

        /*********************************************************************************************************/

        public bool EmergencyAcceptsPatients()
        {
            // True as soon as any emergency-type department accepts outpatients or inpatients.
            GameDBDepartment emergencyDepartment = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
            foreach (Department dep in Hospital.Instance.m_departments)
            {
                if (dep.GetDepartmentType() == emergencyDepartment)
                {
                    if (dep.AcceptsOutpatients() || dep.AcceptsInpatients())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool HospitalAcceptsPatients()
        {
            // True if any department accepts outpatients or inpatients; false for a hospital with
            // no departments.
            foreach (Department dep in Hospital.Instance.m_departments)
            {
                if (dep.AcceptsOutpatients() || dep.AcceptsInpatients())
                {
                    return true;
                }
            }

            return false;
        }


        /******* Cleaning Handling ***********************************************************************************/
        public Vector2i FindDirtiestTileInAnyUnreservedRoom(int floorIndex)
        {
            // Two passes over the whole floor: first the bloodiest tile, then, only if no blood
            // tile has a positive level, the dirtiest tile above level 10. Tiles must lie in a
            // room nobody reserved and hold no objects. Returns Vector2i.ZERO_VECTOR when both
            // passes find nothing.
            float dirtiest = 0;
            Vector2i position = Vector2i.ZERO_VECTOR;
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD &&
                        floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                        floor.m_roomTiles[x, y] != null &&
                        floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null &&
                        floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                    {
                        dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                        position = new Vector2i(x, y);
                    }
                }
            }

            // Blood wins whenever any qualifying blood tile has a positive level, even if a
            // non-blood tile is dirtier.
            if (dirtiest > 0)
            {
                return position;
            }

            position = Vector2i.ZERO_VECTOR;
            dirtiest = 0;
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    // The fixed threshold 10 ignores light dirt; blood tiles above it are eligible
                    // here too.
                    if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10 &&
                        floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                        floor.m_roomTiles[x, y] != null &&
                        floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null &&
                        floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                    {
                        dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                        position = new Vector2i(x, y);
                    }
                }
            }

            return position;
        }

        /// <summary>
        /// Department-wide search over the floors of its rooms, returning x, y and floor index as a
        /// Vector3i. Blood is searched room by room and returned from the first room in m_rooms
        /// order that has any; otherwise a second pass looks for tiles above threshold.
        /// </summary>
        public Vector3i FindDirtiestTileInAnyUnreservedRoomAnyFloor(Department department, int threshold = 15)
        {
            float dirtiest = 0;
            Vector2i position = Vector2i.ZERO_VECTOR;
            int floorIndex = 0;

            // blood has absolute preference
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                Room room = roomPtr.GetEntity();
                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
                // Room membership here is tested only through floor.m_roomTiles being non-null,
                // with no IsPositionInRoom call.
                for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x < room.m_roomPersistentData.m_positionTop.m_x; x++)
                {
                    for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y < room.m_roomPersistentData.m_positionTop.m_y; y++)
                    {
                        if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD &&
                            floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                            floor.m_roomTiles[x, y] != null &&
                            floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null &&
                            floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                        {
                            dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            position = new Vector2i(x, y);
                            floorIndex = room.GetFloorIndex();
                        }
                    }
                }

                // The check sits inside the room loop, so the first room with blood returns even
                // if a later room has more.
                if (dirtiest > 0)
                {
                    return new Vector3i(position.m_x, position.m_y, floorIndex);
                }
            }

            // Reached only when no blood was found; floorIndex is still 0 then, so an empty result
            // is (0,0) on floor 0.
            position = Vector2i.ZERO_VECTOR;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                Room room = roomPtr.GetEntity();
                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
                dirtiest = 0;
                for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x < room.m_roomPersistentData.m_positionTop.m_x; x++)
                {
                    for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y < room.m_roomPersistentData.m_positionTop.m_y; y++)
                    {
                        if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > threshold &&
                            floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                            floor.m_roomTiles[x, y] != null &&
                            floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null &&
                            floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                        {
                            dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            position = new Vector2i(x, y);
                            floorIndex = room.GetFloorIndex();
                        }
                    }
                }
            }

            return new Vector3i(position.m_x, position.m_y, floorIndex);
        }

        /// <summary>
        /// Same two-pass search as the any-floor version, but only rooms on floorIndex count and
        /// the returned Vector3i always carries floorIndex.
        /// </summary>
        public Vector3i FindDirtiestTileInAnyUnreservedRoom(Department department, int floorIndex, int threshold = 10)
        {
            float dirtiest = 0;
            Vector2i position = Vector2i.ZERO_VECTOR;

            // Blood on current floor has preference
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                Room room = roomPtr.GetEntity();
                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
                for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x < room.m_roomPersistentData.m_positionTop.m_x; x++)
                {
                    for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y < room.m_roomPersistentData.m_positionTop.m_y; y++)
                    {
                        // The floor test runs per tile, so rooms on other floors are still walked
                        // but never match.
                        if (room.GetFloorIndex() == floorIndex &&
                            floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD &&
                            floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                            floor.m_roomTiles[x, y] != null &&
                            floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null &&
                            floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                        {
                            dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            position = new Vector2i(x, y);
                        }
                    }
                }

                if (dirtiest > 0)
                {
                    return new Vector3i(position.m_x, position.m_y, floorIndex);
                }
            }

            position = Vector2i.ZERO_VECTOR;
            foreach (GLib.EntityIDPointer<Room> roomPtr in department.m_departmentPersistentData.m_rooms)
            {
                Room room = roomPtr.GetEntity();
                Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
                dirtiest = 0;
                for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x < room.m_roomPersistentData.m_positionTop.m_x; x++)
                {
                    for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y < room.m_roomPersistentData.m_positionTop.m_y; y++)
                    {
                        if (room.GetFloorIndex() == floorIndex &&
                            floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > threshold &&
                            floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                            floor.m_roomTiles[x, y] != null &&
                            floor.m_roomTiles[x, y].m_roomPersistentData.m_reservedByCharacter == null &&
                            floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                        {
                            dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            position = new Vector2i(x, y);
                        }
                    }
                }
            }

            return new Vector3i(position.m_x, position.m_y, floorIndex);
        }

        /// <summary>
        /// Returns the bloodiest object-free tile inside the room; failing that, ZERO_VECTOR when
        /// bloodOnly, otherwise the dirtiest object-free room tile above level 10.
        /// </summary>
        public Vector2i FindDirtiestTileInARoom(Room room, bool bloodOnly = false)
        {
            float dirtiest = 0.0f;
            Vector2i bloodStain = Vector2i.ZERO_VECTOR;

            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

            // Bloodstains first
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
                        if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD &&
                            floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                            floor.m_roomTiles[x, y] != null &&
                            floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                        {
                            dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                            bloodStain = new Vector2i(x, y);
                        }
                    }
                }
            }

            if (dirtiest > 0)
            {
                return bloodStain;
            }

            if (bloodOnly)
            {
                return Vector2i.ZERO_VECTOR;
            }

            // No bloodstains, just find the dirtiest tile
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10.0f &&
                        floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > dirtiest &&
                        floor.m_roomTiles[x, y] != null &&
                        floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                    {
                        dirtiest = floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel;
                        bloodStain = new Vector2i(x, y);
                    }
                }
            }

            return bloodStain;
        }

        /// <summary>
        /// Returns the first tile in column order (x outer, y inner) that lies in the room, has
        /// dirt above 10 and no blocking object; non-blocking objects are allowed, unlike the
        /// dirtiest searches. ZERO_VECTOR means none.
        /// </summary>
        public Vector2i FindFirstDirtyTile(Room room)
        {
            Vector2i bloodStain = Vector2i.ZERO_VECTOR;

            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    if (room.IsPositionInRoom(new Vector2i(x, y)))
                    {
                        if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10.0f &&
                            floor.m_roomTiles[x, y] != null &&
                            floor.m_tileObjects[x, y].IsAnyObjectBlocking() == false)
                        {
                            return new Vector2i(x, y);
                        }
                    }
                }
            }

            return bloodStain;
        }

        /// <summary>
        /// Blood comes first through FindDirtiestTileInARoom with bloodOnly; only when that yields
        /// ZERO_VECTOR does the serpentine scan run.
        /// </summary>
        public Vector2i FindFirstDirtyTileZigZag(Room room)
        {
            Vector2i bloodStain = FindDirtiestTileInARoom(room, true);
            if (bloodStain != Vector2i.ZERO_VECTOR)
            {
                return bloodStain;
            }


            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];

            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                // Even columns run bottom to top and odd columns top to bottom, so successive
                // results follow a snake path; example: with y from 0 to 3, column 4 visits 0..3
                // and column 5 visits 3..0.
                if (x%2 == 0)
                {
                    for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                    {
                        if (room.IsPositionInRoom(new Vector2i(x, y)))
                        {
                            // Blood qualifies at any level here, other dirt only above 10.
                            if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD ||
                                floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10.0f)
                            {
                                if (floor.m_roomTiles[x, y] != null &&
                                    floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                                {
                                    return new Vector2i(x, y);
                                }
                            }
                        }
                    }
                }
                else
                {
                    for (int y = room.m_roomPersistentData.m_positionTop.m_y; y >= room.m_roomPersistentData.m_positionBottom.m_y; y--)
                    {
                        if (room.IsPositionInRoom(new Vector2i(x, y)))
                        {
                            if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtType == DirtType.BLOOD ||
                                floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10.0f)
                            {
                                if (floor.m_roomTiles[x, y] != null &&
                                    floor.m_tileObjects[x, y].GetAllObjects().Count == 0)
                                {
                                    return new Vector2i(x, y);
                                }
                            }
                        }
                    }
                }
            }

            return bloodStain;
        }

        /// <summary>
        /// Scans the whole floor in x-then-y order for the first tile with dirt above 10, no
        /// reservation, foundation value 2 and no blocking object; the tile need not be inside a
        /// room.
        /// </summary>
        public Vector2i FindFirstDirtyIndoorsTile(int floorIndex)
        {
            Vector2i bloodStain = Vector2i.ZERO_VECTOR;

            Floor floor = Hospital.Instance.m_floors[floorIndex];

            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    if (floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10.0f &&
                        floor.m_mapPersistentData.m_tiles[x, y].m_user == null &&
                        floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 2 &&
                        floor.m_tileObjects[x, y].IsAnyObjectBlocking() == false)
                    {
                        return new Vector2i(x, y);
                    }
                }
            }

            return bloodStain;
        }

        /// <summary>
        /// Finds the nearest centre of a 3x3 block where every tile is unreserved, has foundation
        /// value 2, has an access right below PATIENT_PROCEDURE, has no center or blocking object, and is
        /// accessible. Scanning from 1 to size-2 keeps the ±1 neighbours in range.
        /// </summary>
        public Vector2i FindClosestTileToCollapseOn(Vector2i position, int floorIndex)
        {
            int closestSquaredDistance = int.MaxValue;
            Vector2i tileToCollapseOn = Vector2i.ZERO_VECTOR;

            Floor floor = Hospital.Instance.m_floors[floorIndex];
            for (int x = 1; x < floor.Size.m_x - 1; x++)
            {
                for (int y = 1; y < floor.Size.m_y - 1; y++)
                {
                    int squareDistance = (x - position.m_x) * (x - position.m_x) +
                            (y - position.m_y) * (y - position.m_y);

                    // Only tiles strictly nearer than the best found so far get the 3x3 test, so
                    // farther tiles cost one distance computation.
                    if (squareDistance < closestSquaredDistance)
                    {
                        bool suitable = true;
                        for (int dx = -1; dx <= 1; dx++)
                        {
                            for (int dy = -1; dy <= 1; dy++)
                            {
                                // SE walls are tested only for dx 0 and 1 and SW walls only for dy
                                // 0 and 1, so the dx = -1 column's SE walls and the dy = -1 row's
                                // SW walls are not counted.
                                if (dx > -1 && floor.m_mapPersistentData.m_tileWalls[x + dx, y + dy].m_wallSE != null)
                                {
                                    suitable = false;
                                }

                                if (dy > -1 && floor.m_mapPersistentData.m_tileWalls[x + dx, y + dy].m_wallSW != null)
                                {
                                    suitable = false;
                                }

                                if (floor.m_mapPersistentData.m_tiles[x + dx, y + dy].m_user != null ||
                                    floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + dx, y + dy] != 2 ||
                                    floor.m_roomAccessRights[x + dx, y + dy] >= AccessRights.PATIENT_PROCEDURE ||
                                    floor.m_tileObjects[x + dx, y + dy].IsAnyObjectBlocking() ||
                                    floor.m_tileObjects[x + dx, y + dy].m_centerObject != null ||
                                    floor.m_accessibility[x + dx, y + dy] == Hospital.FLOOR_FOUNDATIONS)
                                {
                                    suitable = false;
                                    // This break leaves only the dy loop; the test below then
                                    // leaves the dx loop. A wall hit sets suitable without
                                    // breaking, so the rest of that column is still read.
                                    break;
                                }
                            }

                            if (suitable == false)
                            {
                                break;
                            }
                        }

                        if (suitable)
                        {
                            closestSquaredDistance = squareDistance;
                            tileToCollapseOn = new Vector2i(x, y);
                        }
                    }
                }
            }

            return tileToCollapseOn;
        }

        /// <summary>
        /// Finds the nearest tile (x,y) in the room such that the 2x2 block x-1..x, y-1..y lies in
        /// the room and each tile is unreserved, has foundation value 2, holds no blocking or
        /// centre object and is accessible, with the same wall tests as the collapse search limited
        /// to dx and dy in -1..0. ZERO_VECTOR when none.
        /// </summary>
        public Vector2i FindClosest2x2Area(Vector2i position, Room room)
        {
            int closestSquaredDistance = int.MaxValue;
            Vector2i area = Vector2i.ZERO_VECTOR;

            Floor floor = Hospital.Instance.m_floors[room.GetFloorIndex()];
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x; x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y; y <= room.m_roomPersistentData.m_positionTop.m_y; y++)
                {
                    int squareDistance = (x - position.m_x) * (x - position.m_x) +
                            (y - position.m_y) * (y - position.m_y);

                    if (squareDistance < closestSquaredDistance)
                    {
                        bool suitable = true;
                        for (int dx = -1; dx <= 0; dx++)
                        {
                            for (int dy = -1; dy <= 0; dy++)
                            {
                                if (!room.IsPositionInRoom(new Vector2i(x + dx, y + dy)))
                                {
                                    suitable = false;
                                    break;
                                }

                                if (dx > -1 && floor.m_mapPersistentData.m_tileWalls[x + dx, y + dy].m_wallSE != null)
                                {
                                    suitable = false;
                                }

                                if (dy > -1 && floor.m_mapPersistentData.m_tileWalls[x + dx, y + dy].m_wallSW != null)
                                {
                                    suitable = false;
                                }

                                if (floor.m_mapPersistentData.m_tiles[x + dx, y + dy].m_user != null ||
                                    floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x + dx, y + dy] != 2 ||
                                    floor.m_tileObjects[x + dx, y + dy].IsAnyObjectBlocking() ||
                                    floor.m_tileObjects[x + dx, y + dy].m_centerObject != null ||
                                    floor.m_accessibility[x + dx, y + dy] == Hospital.FLOOR_FOUNDATIONS)
                                {
                                    suitable = false;
                                    break;
                                }
                            }

                            if (suitable == false)
                            {
                                break;
                            }
                        }

                        if (suitable)
                        {
                            closestSquaredDistance = squareDistance;
                            area = new Vector2i(x, y);
                        }
                    }
                }
            }

            return area;
        }

        /// <summary>
        /// Nearest tile on the whole floor with dirt above 10, no reservation, foundation value 2
        /// and no blocking object; ties keep the first in x-then-y order.
        /// </summary>
        public Vector2i FindClosestDirtyIndoorsTile(Vector2i position, int floorIndex)
        {
            int closestSquaredDistance = int.MaxValue;
            Vector2i closestBloodStain = Vector2i.ZERO_VECTOR;

            Floor floor = Hospital.Instance.m_floors[floorIndex];

            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                { 
                    int squareDistance = (x - position.m_x) * (x - position.m_x) +
                                         (y - position.m_y) * (y - position.m_y);

                    if (squareDistance < closestSquaredDistance &&
                        floor.m_mapPersistentData.m_tiles[x, y].m_dirtLevel > 10.0f &&
                        floor.m_mapPersistentData.m_tiles[x, y].m_user == null &&
                        floor.m_mapPersistentData.m_foundationsLayer.m_foundations[x, y] == 2 &&
                        floor.m_tileObjects[x, y].IsAnyObjectBlocking() == false)
                    {
                        closestSquaredDistance = squareDistance;
                        closestBloodStain = new Vector2i(x, y);
                    }
                }
            }

            return closestBloodStain;
        }

        /// <summary>
        /// Resets the tile to plain DIRT at level zero with a random variant 0 or 1 (integer
        /// Random.Range excludes 2) and marks it with SetDirty(true).
        /// </summary>
        public void CleanTile(Vector2i position, int floorIndex)
        {
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType = DirtType.DIRT; 
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_randomDirtType = UnityEngine.Random.Range(0, 2);
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtLevel = 0.0f;
            floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].SetDirty(true);
        }

        public DirtType GetDirtType(Vector2i position, int floorIndex)
        {
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            return floor.m_mapPersistentData.m_tiles[position.m_x, position.m_y].m_dirtType;
        }

        public bool IsAccessibleNoWalls(Vector2i startPosition, Vector2i endPosition, int floorIndex)
        {
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            // Delegates to the floor's accessibility test that ignores doors.
            return floor.IsAccessibleIgnoreDoors(startPosition, endPosition);
        }

        public bool IsOutdoors(Vector2i position, int floorIndex)
        {
            return Hospital.Instance.m_floors[floorIndex].IsOutdoors(position);
        }

        // Makes sure that a doctor is only assigned to one scene (to make sure that some doctors aren't assigned three times, and some not at all)
        public bool IsDoctorSelectedAlready(ProcedureScene scene, Entity doctor)
        {
            // A null scene means no one has been selected yet, so the method returns false.
            if (scene != null)
            {
                foreach (EntityIDPointer<Entity> formerDoctorPtr in scene.m_doctors)
                {
                    if(formerDoctorPtr.GetEntity() == doctor)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        // Makes sure that a nurse is only assigned to one scene (to make sure that some nurses aren't assigned three times, and some not at all)
        public bool IsNurseSelectedAlready(ProcedureScene scene, Entity nurse)
        {
            if (scene != null)
            {
                foreach (EntityIDPointer<Entity> formerNursePtr in scene.m_nurses)
                {
                    if (formerNursePtr.GetEntity() == nurse)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        /********** Object handling ************************************************************************************/
        public bool MoveObject(TileObject tileObject, Vector2i newPosition)
        {
            // Sets down a picked-up object or shifts a placed centre object to newPosition,
            // returning false with a log when another centre object occupies the target. On
            // success the target tile's dirt is zeroed, both tiles are flagged, and position,
            // orientation and m_movePosition are updated.
            Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];

            // A moving object was lifted by PickUpObject, so its old tile already has no centre
            // entry and only the target needs writing.
            if (tileObject.m_state.m_moving)
            {
                if (floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != null &&
                    floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != tileObject)
                {
                    tileObject.LogWarning("Can't move object, something is already at " + newPosition);
                    return false;
                }

                floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject = tileObject;
                // Leaving m_movingObjects and clearing m_moving and m_attachedToCharacter ends the
                // carry state started by PickUpObject.
                floor.m_movingObjects.Remove(tileObject);
                tileObject.m_state.m_moving = false;
                tileObject.m_state.m_attachedToCharacter = false;
            }
            else
            {
                // A placed object can only be moved if the grid really holds it as the centre
                // object of its stored position.
                if ( floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject != tileObject )
                {
                    tileObject.LogWarning("Can't move non-center object at " + newPosition);
                    return false;
                }

                if (floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != null && floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != tileObject)
                {
                    tileObject.LogWarning("Can't move object, something is already at " + newPosition);
                    return false;
                }

                // When newPosition is the current position the grid is left alone; clearing the
                // old tile first would erase the object from its own tile.
                if (floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != tileObject)
                {
                    floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject = null;
                    floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject = tileObject;
                }
            }

            floor.m_mapPersistentData.m_tiles[newPosition.m_x, newPosition.m_y].m_dirtLevel = 0;

            // This flags the old tile because m_position still holds the old value; it must run
            // before m_position is updated below.
            floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);
            floor.m_tileObjects[newPosition.m_x, newPosition.m_y].SetDirty(true);

            tileObject.m_state.m_position = newPosition;
            // The new orientation comes from m_state.m_moveOrientation, and m_movePosition is
            // snapped to the new tile.
            tileObject.Orientation = tileObject.m_state.m_moveOrientation;
            tileObject.m_state.m_movePosition = new Vector2f(newPosition);

            return true;
        }

        /// <summary>
        /// Removes every part of the composite object from each floor's moving list and drops the
        /// composite from each floor's list, then removes each part from its department and
        /// destroys it. The list removal on all floors finishes before any part is destroyed.
        /// </summary>
        public void RemoveMovingCompositeObject(CompositeObject compositeObject)
        {
            foreach (Floor floor in Hospital.Instance.m_floors)
            {
                foreach (EntityIDPointer<TileObject> tileObjectPtr in compositeObject.m_compositeObjectPersistentData.m_parts)
                {
                    if (floor.m_movingObjects.Contains(tileObjectPtr.GetEntity()))
                    {
                        floor.m_movingObjects.Remove(tileObjectPtr.GetEntity());
                    }
                }

                if (floor.m_compositeObjects.Contains(compositeObject))
                {
                    floor.m_compositeObjects.Remove(compositeObject);
                }
            }

            foreach (EntityIDPointer<TileObject> tileObjectPtr in compositeObject.m_compositeObjectPersistentData.m_parts)
            {
                tileObjectPtr.GetEntity().m_state.m_department.GetEntity().RemoveObject(tileObjectPtr.GetEntity());
                tileObjectPtr.GetEntity().Destroy();
            }
        }

        /// <summary>
        /// Runs the same occupancy checks as MoveObject, with the same warnings, but changes
        /// nothing.
        /// </summary>
        public bool CanMoveObject(TileObject tileObject, Vector2i newPosition)
        {
            Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];

            if (tileObject.m_state.m_moving)
            {
                if (floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != null && floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != tileObject)
                {
                    tileObject.LogWarning("Can't move object, something is already at " + newPosition);
                    return false;
                }
            }
            else
            {
                if (floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject != tileObject)
                {
                    tileObject.LogWarning("Can't move non-center object at " + newPosition);
                    return false;
                }

                if (floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != null && floor.m_tileObjects[newPosition.m_x, newPosition.m_y].m_centerObject != tileObject)
                {
                    tileObject.LogWarning("Can't move object, something is already at " + newPosition);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lifts a centre object off the grid: clears its tile, adds it to the floor's moving list,
        /// flags the tile and sets m_moving. The stored position stays as it was until MoveObject
        /// sets it down; non-centre objects are refused.
        /// </summary>
        public bool PickUpObject(TileObject tileObject)
        {
            Floor floor = Hospital.Instance.m_floors[tileObject.GetFloorIndex()];

            if (floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject != tileObject)
            {
                tileObject.LogWarning("Can't move non-center object at " + tileObject.m_state.m_position);
                return false;
            }

            floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].m_centerObject = null;

            floor.m_movingObjects.Add(tileObject);

            floor.m_tileObjects[tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y].SetDirty(true);

            tileObject.m_state.m_moving = true;
            return true;
        }
        /***************************************************************************************************************/


        public Vector2i GetRandomSpawnPosition()
        {
            // Without spawners on the ground floor, a random value from 0 to 99 chooses an edge:
            // above 50 (49 of 100 values) gives (0,2), otherwise (width-1,2). With spawners, a
            // random spawner's position is returned.
            Floor groundFloor = Hospital.Instance.GetGroundFloor();
            if (groundFloor.m_spawners == null || groundFloor.m_spawners.Count == 0)
            {
                int m_iRandom = UnityEngine.Random.Range(0, FLOOR_DISTANCE_FACTOR);

                if (m_iRandom > 50)
                {
                    return new Vector2i(0, 2);
                }

                return new Vector2i(groundFloor.m_size.m_x - 1, 2);
            }

            // Integer Random.Range excludes its maximum, so every spawner index from 0 to Count-1
            // can be drawn.
            TileObject tileObject = groundFloor.m_spawners[UnityEngine.Random.Range(0, groundFloor.m_spawners.Count)];

            return tileObject.m_state.m_position;
        }

        /// <summary>
        /// Scans the walker's floor for the nearest elevator-tagged centre object by squared XY
        /// distance from the walker's tile; ZERO_VECTOR when none is reachable.
        /// </summary>
        public Vector2i GetClosestAccessibleElevatorPosition(WalkComponent walkComponent)
        {
            Floor floor = Hospital.Instance.m_floors[walkComponent.GetFloorIndex()];
            int minSquareDistance = int.MaxValue;
            TileObject elevator = null;
            Vector2i pathfindingTile = walkComponent.GetCurrentTile();
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    TileObject potentialElevator = floor.m_tileObjects[x, y].m_centerObject;
                    if (potentialElevator != null && potentialElevator.HasTag("elevator"))
                    {
                        // An elevator counts if patients can reach its tile, or if the walker is
                        // an employee and the general accessibility grid reaches it.
                        if (floor.m_accessibilityPatients[x, y] != Hospital.FLOOR_FOUNDATIONS
                            || (walkComponent.m_entity.GetComponent<EmployeeComponent>() != null && floor.m_accessibility[x,y] != Hospital.FLOOR_FOUNDATIONS ))
                        {
                            int squareDistance = (potentialElevator.m_state.m_position.m_x - pathfindingTile.m_x) * (potentialElevator.m_state.m_position.m_x - pathfindingTile.m_x) +
                                            (potentialElevator.m_state.m_position.m_y - pathfindingTile.m_y) * (potentialElevator.m_state.m_position.m_y - pathfindingTile.m_y);
                            if (squareDistance < minSquareDistance)
                            {
                                elevator = potentialElevator;
                                minSquareDistance = squareDistance;
                            }
                        }
                    }
                }
            }

            return elevator != null ? elevator.m_state.m_position : Vector2i.ZERO_VECTOR;
        }

        /// <summary>
        /// True if the room's type is among the treatment procedure's required room types; room is
        /// not null-checked here, unlike the examination variant.
        /// </summary>
        public bool IsRoomValidForTreatment(Room room, GameDBTreatment treatment)
        {
            foreach (DatabaseEntryRef<GameDBRoomType> roomType in treatment.Procedure.RequiredRoomTypes)
            {
                if (roomType.Entry == room.m_roomPersistentData.m_roomType.Entry)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Collects the required room types the department type allows, optionally without
        /// outpatient types, in procedure order, and returns the first usable room of the first
        /// type that has one. RECEIPT and PRESCRIPTION treatments log a warning and return null.
        /// </summary>
        public Room FindRoomForTreatment(GameDBTreatment treatment, Department department, bool excludeOutpatientRooms = false)
        {
            Room room = null;
            if (treatment.TreatmentType == TreatmentType.RECEIPT ||
                treatment.TreatmentType == TreatmentType.PRESCRIPTION)
            {
                Debug.LogWarning("Shouldn't be searching for room for RECEIPTs or PRESCRIPTIONs");
                return null;
            }

            List<GameDBRoomType> roomTypes = new List<GameDBRoomType>();
            GameDBDepartment departmentType = department.GetDepartmentType();
            foreach (DatabaseEntryRef<GameDBRoomType> roomType in treatment.Procedure.RequiredRoomTypes)
            {
                if (excludeOutpatientRooms && roomType.Entry.AcceptsOutpatients)
                {
                    continue;
                }
                // AllowsRoom is called with both flags true; only an ALLOWED result keeps the
                // type.
                if (departmentType.AllowsRoom(roomType, true, true) == PlacementValidationResult.ALLOWED)
                {
                    roomTypes.Add(roomType);
                }
            }

            foreach (GameDBRoomType roomType in roomTypes)
            {
                room = FindValidRoomWithType(roomType, department);

                if (room != null)
                {
                    break;
                }
            }

            return room;
        }

        /// <summary>
        /// A null room is never valid; otherwise the room's type must be one of the examination
        /// procedure's required room types.
        /// </summary>
        public bool IsRoomValidForExamination(Room room, GameDBExamination examination)
        {
            if (room == null)
            {
                return false;
            }

            foreach (DatabaseEntryRef<GameDBRoomType> roomType in examination.Procedure.RequiredRoomTypes)
            {
                if (roomType.Entry == room.m_roomPersistentData.m_roomType.Entry)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same type filtering and first-room search as FindRoomForTreatment, without the
        /// treatment-type guard.
        /// </summary>
        public Room FindRoomForExamination(GameDBExamination examination, Department department, bool excludeOutpatientRooms = false)
        {
            Room room = null;

            List<GameDBRoomType> roomTypes = new List<GameDBRoomType>();
            GameDBDepartment departmentType = department.GetDepartmentType();
            foreach (DatabaseEntryRef<GameDBRoomType> roomType in examination.Procedure.RequiredRoomTypes)
            {
                if (excludeOutpatientRooms && roomType.Entry.AcceptsOutpatients)
                {
                    continue;
                }
                if (departmentType.AllowsRoom(roomType, true, true) == PlacementValidationResult.ALLOWED)
                {
                    roomTypes.Add(roomType);
                }
            }

            foreach (GameDBRoomType roomType in roomTypes)
            {
                room = FindValidRoomWithType(roomType, department);

                if (room != null)
                {
                    break;
                }
            }

            return room;
        }

        /********************************* DEBUG ******************************************************************/
        public int CountFoundations()
        {
            return Hospital.Instance.GetGroundFloor().CountFoundations();
        }

        public Vector2i DEBUG_GetPedestiranSpawnPosition()
        {
            // Fixed debug spawn tile at the left edge, row 1.
            return new Vector2i(0, 1);
        }

        public Vector2i DEBUG_GetPedestiranDestinationPosition()
        {
            Floor groundFloor = Hospital.Instance.GetGroundFloor();
            // Debug destination on the last column of the ground floor, row 1.
            return new Vector2i(groundFloor.m_size.m_x - 1, 1);
        }

        /// <summary>
        /// Returns the nearest top object of any tile on the floor, measured from each object's
        /// stored position, with no tag or state filtering.
        /// </summary>
        public TileObject DEBUG_FindClosestObject(Vector2i position, int floorIndex)
        {
            int minSquaredDistance = int.MaxValue;
            TileObject foundObject = null;
            Floor floor = Hospital.Instance.m_floors[floorIndex];
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    TileObject tileObject = floor.m_tileObjects[x, y].GetTopObject();
                    if (tileObject != null)
                    {
                        int squaredDistance = (tileObject.m_state.m_position.m_x - position.m_x) * (tileObject.m_state.m_position.m_x - position.m_x) +
                                            (tileObject.m_state.m_position.m_y - position.m_y) * (tileObject.m_state.m_position.m_y - position.m_y);
                        if (squaredDistance < minSquaredDistance)
                        {
                            foundObject = tileObject;

                            minSquaredDistance = squaredDistance;
                        }
                    }
                }
            }

            return foundObject;
        }

    }

}
