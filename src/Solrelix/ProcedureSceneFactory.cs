/*
 * Assembles a ProcedureScene, the patient, room, staff and equipment needed to run one procedure,
 * and records what is missing as flags in m_availability. The first CreateProcedureScene searches
 * the map through MapScriptInterface in a fixed order: doctors, nurses, a lab specialist, unnamed
 * medical employees and finally equipment. The staff step has to come first because the equipment
 * step picks its room from newRoom and from the lab specialist's home room. SortRooms and
 * GetAllRoomsForProcedure feed the room-by-room equipment search. AddObjectToScene stores each
 * found object in the slot that matches its RequiredEquipment position. The second
 * CreateProcedureScene does no searching; it checks a cast the caller has already chosen.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
	public class ProcedureSceneFactory
	{
		/// <summary>
		/// Returns a scene even when parts are missing; callers read m_availability to learn why.
		/// The partly filled scene is passed into each staff search. Staff selection follows
		/// staffSelectionRulesOverride unless it is IGNORE. equipmentListRules chooses among the
		/// equipment search modes further down.
		/// </summary>
		public static ProcedureScene CreateProcedureScene(
			GameDBProcedure procedure,
			Entity patient,
			Department department,
			Room patientRoom,
			AccessRights accessRights,
			EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE,
			StaffSelectionRules staffSelectionRulesOverride = StaffSelectionRules.IGNORE)
		{
			ProcedureScene procedureScene = new ProcedureScene();
			// Shortages are added with |=, so one scene can report, for example, STAFF_BUSY and
			// EQUIPMENT_UNAVAILABLE together.
			procedureScene.m_availability = ProcedureSceneAvailability.UNKNOWN;
			// Set only by the per-qualification doctor search below. The equipment step uses it as
			// the second choice after the patient's own room.
			Room newRoom = null;
			// The patient's room is the scene's room by default, even when it is null or invalid.
			// Only a successful room-by-room equipment search replaces it.
			procedureScene.m_room = (EntityIDPointer<Room>)patientRoom;
			if (patientRoom != null)
			{
				if (patientRoom.m_roomPersistentData.m_valid != RoomValidity.OK)
				{
					procedureScene.m_availability |= ProcedureSceneAvailability.NO_ROOM;
				}
			}

			procedureScene.m_patient = (EntityIDPointer<Entity>)patient;
			// A patient without a HospitalizationComponent counts as not hospitalized here.
			bool patientIsHospitalized = patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized();
			// IGNORE as an override means the procedure's own StaffSelectionRules apply.
			StaffSelectionRules staffSelectionRules = staffSelectionRulesOverride != StaffSelectionRules.IGNORE ? staffSelectionRulesOverride : procedure.StaffSelectionRules;
			// Hospitalized patients are served from the on-call room type, and the
			// per-qualification search also falls back to it.
			DatabaseEntryRef<GameDBRoomType> onCallRef = new DatabaseEntryRef<GameDBRoomType>(Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"));
			if (procedure.RequiredDoctorQualifications != null)
			{
				// The whole qualification array goes to one pair of searches, and at most one
				// doctor is stored, in Doctor.
				if (staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM || staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_OR_DEFAULT_ROOM)
				{
					// A hospitalized patient ignores the procedure's room types and is matched
					// only against the on-call room type.
					DatabaseEntryRef<GameDBRoomType>[] roomTypeRefs = patientIsHospitalized ? new DatabaseEntryRef<GameDBRoomType>[1] { onCallRef } : procedure.RequiredRoomTypes;
					bool patientIsInWaitingRoom = patientRoom != null && patientRoom.m_roomPersistentData.m_roomType == (GameDBPointer<GameDBRoomType>)Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_WAITING");
					Entity potentiallyBusyDoctorInGoodRoom = null;
					Entity availableDoctor = null;
					// The default role is EMPL_ROLE_EXM_TRT. A patient hospitalized with the
					// trauma treatment needs the surgery role instead.
					GameDBEmployeeRole employeeRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT");
					if (patientIsHospitalized && patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
					{
						employeeRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
					}

					// For a patient in the waiting room, both searches are given the patient's
					// room instead of roomTypeRefs.
					if (patientIsInWaitingRoom)
					{
						// Both searches always run. The non-free result only matters when
						// FindClosestFreeDoctorWithQualification finds nobody, and then it decides
						// between STAFF_BUSY and STAFF_UNAVAILABLE.
						potentiallyBusyDoctorInGoodRoom = MapScriptInterface.Instance.FindClosestDoctorWithQualification(
							procedure.RequiredDoctorQualifications,
							department,
							patientRoom,
							patient.GetComponent<WalkComponent>().GetCurrentTile(),
							patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
							procedureScene,
							false,
							null,
							employeeRole);
						availableDoctor = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(
							procedure.RequiredDoctorQualifications,
							department,
							patientRoom,
							patient.GetComponent<WalkComponent>().GetCurrentTile(),
							patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
							procedureScene,
							patient,
							employeeRole);
					}
					else
					{
						potentiallyBusyDoctorInGoodRoom = MapScriptInterface.Instance.FindClosestDoctorWithQualification(
							procedure.RequiredDoctorQualifications,
							department,
							roomTypeRefs,
							patient.GetComponent<WalkComponent>().GetCurrentTile(),
							patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
							procedureScene,
							false,
							null,
							employeeRole);
						availableDoctor = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(
							procedure.RequiredDoctorQualifications,
							department,
							roomTypeRefs,
							patient.GetComponent<WalkComponent>().GetCurrentTile(),
							patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
							procedureScene,
							patient,
							employeeRole);
					}

					// A free doctor wins. A doctor found only by the non-free search gives
					// STAFF_BUSY, and none at all gives STAFF_UNAVAILABLE. In both failure cases
					// Doctor stays unset.
					if (availableDoctor != null)
					{
						procedureScene.Doctor = (EntityIDPointer<Entity>)availableDoctor;
					}
					else if (potentiallyBusyDoctorInGoodRoom != null)
					{
						procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
					}
					else
					{
						// Only the first required qualification is recorded, even when several
						// were requested. The list is filled only while running in the Unity
						// editor.
						if (Application.isEditor)
						{
							procedureScene.m_DEBUGmissingSkills.Add((GameDBPointer<GameDBSkill>)procedure.RequiredDoctorQualifications[0].Entry);
						}

						procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
					}
				}
				else if (staffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS || staffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_OR_DEFAULT_ROOM)
				{
					// The procedure's room types are used only when the rule is not DEFAULT_ROOMS,
					// the list is non-empty and the patient is not hospitalized. Every other case
					// falls back to the on-call room type alone.
					DatabaseEntryRef<GameDBRoomType>[] requiredRoomTypes = ((staffSelectionRules != StaffSelectionRules.DEFAULT_ROOMS && procedure.RequiredRoomTypes != null && procedure.RequiredRoomTypes.Length != 0) && !patient.GetComponent<HospitalizationComponent>().IsHospitalized()) ? procedure.RequiredRoomTypes : new DatabaseEntryRef<GameDBRoomType>[1] { onCallRef };
					// Kept in newRoom for the equipment step; this result does not influence which
					// doctors are chosen.
					newRoom = MapScriptInterface.Instance.FindValidRoomWithTypes(requiredRoomTypes, department);
					int index = 0;
					DatabaseEntryRef<GameDBSkill>[] requiredDoctorQualifications = procedure.RequiredDoctorQualifications;
					// Each qualification gets its own search, and the doctors found are appended
					// to m_doctors in qualification order.
					foreach (DatabaseEntryRef<GameDBSkill> doctorQualification in requiredDoctorQualifications)
					{
						// When RequiredDoctorRoles is present it is read at the same index as the
						// qualification, so it needs at least as many entries as
						// RequiredDoctorQualifications. The trauma-to-surgery swap applies only
						// when no roles are listed.
						GameDBEmployeeRole doctorRole = procedure.RequiredDoctorRoles == null ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_EXM_TRT") : procedure.RequiredDoctorRoles[index].Entry;
						if (patientIsHospitalized && procedure.RequiredDoctorRoles == null && patient.GetComponent<HospitalizationComponent>().GetHospitalizationTreatment() == Database.Instance.GetEntry<GameDBTreatment>("TRT_HOSPITALIZATION_TRAUMA"))
						{
							doctorRole = Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_SURGERY");
						}
						Entity availableDoctor2 = MapScriptInterface.Instance.FindClosestFreeDoctorWithQualification(
							new DatabaseEntryRef<GameDBSkill>[1] { doctorQualification },
							department,
							requiredRoomTypes,
							patient.GetComponent<WalkComponent>().GetCurrentTile(),
							patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
							procedureScene,
							patient,
							doctorRole);
						// On failure the busy or unavailable flag is set and the loop stops. The
						// remaining qualifications are never searched, and doctors already added
						// stay in m_doctors.
						if (availableDoctor2 != null)
						{
							procedureScene.m_doctors.Add((EntityIDPointer<Entity>)availableDoctor2);
						}
						else
						{
							Entity potentiallyBusyDoctorInGoodRoom = MapScriptInterface.Instance.FindClosestDoctorWithQualification(
								new DatabaseEntryRef<GameDBSkill>[1] { doctorQualification },
								department,
								requiredRoomTypes,
								patient.GetComponent<WalkComponent>().GetCurrentTile(),
								patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
								procedureScene,
								false,
								null,
								doctorRole);
							if (potentiallyBusyDoctorInGoodRoom != null)
							{
								procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
							}
							else
							{
								if (Application.isEditor)
								{
									procedureScene.m_DEBUGmissingSkills.Add((GameDBPointer<GameDBSkill>)doctorQualification.Entry);
								}

								procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
							}
							break;
						}
						index++;
					}
				}
			}
			// This step runs regardless of the doctor result, so flags from both steps can
			// combine.
			if (procedure.RequiredNurseQualifications != null && procedure.RequiredNurseQualifications.Length > 0)
			{
				// All nurses are searched in one room type. That is the nurses' station, or the
				// first required room type unless the rule is DEFAULT_ROOMS.
				GameDBRoomType roomType = staffSelectionRules == StaffSelectionRules.DEFAULT_ROOMS || procedure.RequiredRoomTypes == null || procedure.RequiredRoomTypes.Length == 0
					? Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION")
					: procedure.RequiredRoomTypes[0].Entry;
				int nurseIndex = 0;
				foreach (DatabaseEntryRef<GameDBSkill> nurseQualification in procedure.RequiredNurseQualifications)
				{
					// RequiredNurseRoles, when present, is indexed in step with the
					// qualifications. nurseIndex is advanced only on success, because every failure
					// breaks out of the loop.
					GameDBEmployeeRole nurseRole = procedure.RequiredNurseRoles == null ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_PATIENT_CARE") : procedure.RequiredNurseRoles[nurseIndex].Entry;
					// The non-free search runs on every iteration, even when a free nurse is then
					// found. Its result only matters when the free search fails.
					Entity nurse = MapScriptInterface.Instance.FindClosestNurseWithQualification(
						nurseQualification.Entry,
						department,
						roomType,
						patient.GetComponent<WalkComponent>().GetCurrentTile(),
						patient.GetComponent<WalkComponent>().GetFloorIndex(),
						procedureScene,
						false,
						nurseRole);
					Entity availableNurse = MapScriptInterface.Instance.FindClosestFreeNurseWithQualification(
						nurseQualification.Entry,
						department,
						roomType,
						patient.GetComponent<WalkComponent>().GetCurrentTile(),
						patient.GetComponent<WalkComponent>().GetFloorIndex(),
						procedureScene,
						nurseRole);
					// A found nurse is kept, and the loop moves on to the next qualification.
					if (availableNurse != null)
					{
						procedureScene.m_nurses.Add((EntityIDPointer<Entity>)availableNurse);
						nurseIndex++;
						continue;
					}
					if (nurse != null)
					{
						procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
						break;
					}
					if (Application.isEditor)
					{
						procedureScene.m_DEBUGmissingSkills.Add((GameDBPointer<GameDBSkill>)nurseQualification.Entry);
					}

					procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
					break;
				}
			}
			// A lab specialist is searched only when the procedure names required room types. The
			// specialist's home room later decides where equipment is searched.
			if (procedure.RequiredStatLabQualificationRef != null && procedure.RequiredRoomTypes != null && procedure.RequiredRoomTypes.Length > 0)
			{
				Entity availableLabSpecialist = null;
				Entity busyLabSpecialist = null;
				// Hospitalized patients are served by a separate lab role.
				GameDBEmployeeRole labRole = patient.GetComponent<HospitalizationComponent>().IsHospitalized() ? Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB_FOR_HOSPITALIZED") : Database.Instance.GetEntry<GameDBEmployeeRole>("EMPL_ROLE_LAB");
				if (procedure.RequiredRoomTypes != null && procedure.RequiredRoomTypes.Length > 0)
				{
					// First pass: the specialist comes from the first required room type, in list
					// order, that has one matching the current shift with the true flag.
					foreach (DatabaseEntryRef<GameDBRoomType> roomTypeRef in procedure.RequiredRoomTypes)
					{
						GameDBRoomType roomType = roomTypeRef.Entry;
						availableLabSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomType(
							patient,
							department,
							roomType,
							procedure.RequiredStatLabQualificationRef.Entry,
							labRole,
							true,
							DayTime.Instance.GetShift());
						if (availableLabSpecialist != null)
						{
							break;
						}
					}
					// Second pass, run only when the first pass found nobody: it uses the false
					// flag and Shift.ANY, and any specialist it finds is reported as busy.
					if (!(availableLabSpecialist != null))
					{
						foreach (DatabaseEntryRef<GameDBRoomType> roomTypeRef in procedure.RequiredRoomTypes)
						{
							GameDBRoomType roomType = roomTypeRef.Entry;
							busyLabSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomType(
								patient,
								department,
								roomType,
								procedure.RequiredStatLabQualificationRef.Entry,
								labRole,
								false,
								Shift.ANY);
							if (busyLabSpecialist != null)
							{
								break;
							}
						}
					}
				}
				else
				{
					GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_STAT_LAB");
					availableLabSpecialist = MapScriptInterface.Instance.FindLabSpecialistAssingedToARoomType(
						patient,
						department,
						roomType,
						procedure.RequiredStatLabQualificationRef.Entry,
						labRole,
						true,
						DayTime.Instance.GetShift());
					Debug.LogWarning("Stat lab TESTING doesn't have room type specified, using ROOM_TYPE_STAT_LAB");
				}
				// A busy specialist is still stored in the scene, unlike busy doctors and nurses,
				// so the equipment step can use that specialist's home room.
				if (availableLabSpecialist != null)
				{
					procedureScene.m_labSpecialist = (EntityIDPointer<Entity>)availableLabSpecialist;
				}
				else if (busyLabSpecialist != null)
				{
					procedureScene.m_labSpecialist = (EntityIDPointer<Entity>)busyLabSpecialist;
					procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_BUSY;
				}
				else
				{
					if (Application.isEditor)
					{
						procedureScene.m_DEBUGmissingSkills.Add((GameDBPointer<GameDBSkill>)procedure.RequiredStatLabQualificationRef.Entry);
					}

					procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB;
				}
			}
			// Each unnamed employee needs its own search. The loop stops at the first failure, and
			// employees found before it stay in the list. A count of 0 skips this step.
			if (procedure.RequiredIndistinctEmployeeCount > 0)
			{
				for (int x = 0; x < procedure.RequiredIndistinctEmployeeCount; x++)
				{
					Entity indistinctEmployee = MapScriptInterface.Instance.FindClosestFreeMedicalEmployee(
						patient.GetComponent<WalkComponent>().GetCurrentTile(),
						patient.GetComponent<WalkComponent>().Floor.m_floorIndex,
						procedureScene,
						patient);
					if (indistinctEmployee == null)
					{
						procedureScene.m_availability |= ProcedureSceneAvailability.STAFF_UNAVAILABLE;
						break;
					}
					procedureScene.m_indistinctEmployees.Add((EntityIDPointer<Entity>)indistinctEmployee);
				}
			}
			// For a hospitalized patient, ONLY_CLINIC is set when every required room type accepts
			// outpatients. An empty RequiredRoomTypes array leaves isClinicPatient true and so
			// also sets ONLY_CLINIC; a null array skips the check.
			if (patient != null && patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized() && procedure.RequiredRoomTypes != null)
			{
				bool isClinicPatient = true;
				foreach (DatabaseEntryRef<GameDBRoomType> roomTypeRef in procedure.RequiredRoomTypes)
				{
					if (!roomTypeRef.Entry.AcceptsOutpatients)
					{
						isClinicPatient = false;
						break;
					}
				}
				if (isClinicPatient)
				{
					procedureScene.m_availability |= ProcedureSceneAvailability.ONLY_CLINIC;
				}
			}
			// The equipment search takes one of three forms: a fixed room, a department-wide
			// search when no room types are required, or a nearest-first walk over all matching
			// rooms. ONLY_FREE_SAME_FLOOR uses the separate branch after this one, and IGNORE
			// skips equipment entirely.
			if (procedure.RequiredEquipment != null && equipmentListRules != EquipmentListRules.IGNORE && equipmentListRules != EquipmentListRules.ONLY_FREE_SAME_FLOOR)
			{
				int equipmentIndex = 0;
				Room roomWithEquipment = null;
				// The room is chosen in this order: the patient's room if it allows the procedure,
				// then newRoom from the doctor search. A stored lab specialist's home room
				// overrides both.
				if (patientRoom != null && patientRoom.AllowsProcedure(procedure))
				{
					roomWithEquipment = patientRoom;
				}
				else if (newRoom != null && newRoom.AllowsProcedure(procedure))
				{
					roomWithEquipment = newRoom;
				}
				if (procedureScene.m_labSpecialist != (EntityIDPointer<Entity>)(Entity)null)
				{
					roomWithEquipment = procedureScene.m_labSpecialist.GetEntity().GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
				}
				if (roomWithEquipment != null)
				{
					// A missing tool sets EQUIPMENT_UNAVAILABLE, but the loop continues, so every
					// other tool is still looked up and stored.
					foreach (RequiredEquipment requiredTool in procedure.RequiredEquipment)
					{
						TileObject equipmentObject = null;
						equipmentObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(
							patient,
							patient,
							patient.GetComponent<WalkComponent>().GetCurrentTile(),
							roomWithEquipment,
							requiredTool.Tag,
							accessRights,
							true,
							((procedure.RequiredRoomTypes == null) ? null : procedure.RequiredRoomTypes),
							procedure.AllowedOutsideOfRoom);
						// Under ANY, a tool that is not free still counts: the search is repeated
						// without the free requirement.
						if (equipmentObject == null && equipmentListRules == EquipmentListRules.ANY)
						{
							equipmentObject = MapScriptInterface.Instance.FindClosestObjectWithTags(patient.GetComponent<WalkComponent>().GetCurrentTile(), roomWithEquipment, new string[1] { requiredTool.Tag });
						}
						if (equipmentObject != null)
						{
							AddObjectToScene(equipmentListRules, department, equipmentObject, patient, procedureScene, equipmentIndex);
						}
						else
						{
							procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
							if (Application.isEditor)
							{
								procedureScene.m_DEBUGmissingObjectTags.Add(requiredTool.Tag);
							}
						}
						// The index advances on a miss too, so slot i of m_equipment always
						// belongs to RequiredEquipment entry i, and a missing tool leaves its slot
						// untouched.
						equipmentIndex++;
					}
				}
				else if (procedure.RequiredRoomTypes == null)
				{
					// No usable room was found and no room types are required, so each tool is
					// searched around the patient's tile and floor across the department. The last
					// argument passes whether the patient is hospitalized.
					foreach (RequiredEquipment requiredTool in procedure.RequiredEquipment)
					{
						TileObject equipmentObject = null;
						// The ANY retry differs from this call only in that flag, which changes
						// from true to false.
						equipmentObject = MapScriptInterface.Instance.FindClosestObjectWithTag(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), department, requiredTool.Tag, accessRights, null, procedure.AllowedOutsideOfRoom, true, patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized());
						if (equipmentObject == null && equipmentListRules == EquipmentListRules.ANY)
						{
							equipmentObject = MapScriptInterface.Instance.FindClosestObjectWithTag(patient.GetComponent<WalkComponent>().GetCurrentTile(), patient.GetComponent<WalkComponent>().GetFloorIndex(), department, requiredTool.Tag, accessRights, null, procedure.AllowedOutsideOfRoom, false, patient.GetComponent<HospitalizationComponent>() != null && patient.GetComponent<HospitalizationComponent>().IsHospitalized());
						}
						if (equipmentObject != null)
						{
							AddObjectToScene(equipmentListRules, department, equipmentObject, patient, procedureScene, equipmentIndex);
						}
						else
						{
							procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
							if (Application.isEditor)
							{
								procedureScene.m_DEBUGmissingObjectTags.Add(requiredTool.Tag);
							}
						}
						equipmentIndex++;
					}
				}
				else
				{
					// An empty room list is reported as EQUIPMENT_UNAVAILABLE, with a "No room"
					// debug tag.
					List<Room> availableRooms = GetAllRoomsForProcedure(department, procedure, equipmentListRules);
					if (availableRooms.Count == 0)
					{
						procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
						if (Application.isEditor)
						{
							procedureScene.m_DEBUGmissingObjectTags.Add("No room");
						}
					}
					else
					{
						// Rooms are tried nearest first, and the first room that holds every tool
						// is kept.
						SortRooms(availableRooms, patient);
						foreach (Room availableRoom in availableRooms)
						{
							equipmentIndex = 0;
							// Each attempt starts from an empty equipment list and debug tag list.
							// When every room fails, only the last tried room's partial results
							// remain.
							procedureScene.ClearEquipment();
							if (Application.isEditor)
							{
								procedureScene.m_DEBUGmissingObjectTags.Clear();
							}
							bool valid = true;
							foreach (RequiredEquipment requiredTool in procedure.RequiredEquipment)
							{
								TileObject equipmentObject = null;
								// ONLY_FREE requires free objects under PATIENT_PROCEDURE access.
								// Any other rule accepts any object with the tag.
								if (equipmentListRules == EquipmentListRules.ONLY_FREE)
								{
									equipmentObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(patient, patient, patient.GetComponent<WalkComponent>().GetCurrentTile(), availableRoom, new string[1] { requiredTool.Tag }, AccessRights.PATIENT_PROCEDURE, true, null, false);
								}
								else
								{
									equipmentObject = MapScriptInterface.Instance.FindClosestObjectWithTags(patient.GetComponent<WalkComponent>().GetCurrentTile(), availableRoom, new string[1] { requiredTool.Tag });
								}
								if (equipmentObject != null)
								{
									AddObjectToScene(equipmentListRules, department, equipmentObject, patient, procedureScene, equipmentIndex);
								}
								else
								{
									valid = false;
									if (Application.isEditor)
									{
										procedureScene.m_DEBUGmissingObjectTags.Add(requiredTool.Tag);
									}
									// One missing tool rejects the whole room, and the rest of its
									// tools are not searched.
									break;
								}
								equipmentIndex++;
							}
							// A complete room becomes the scene's room and clears
							// EQUIPMENT_UNAVAILABLE, including the flag set by earlier failed
							// rooms.
							if (valid)
							{
								procedureScene.m_room = (EntityIDPointer<Room>)availableRoom;
								procedureScene.m_availability &= ~ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
								break;
							}

							procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
						}
					}
				}
			}
			else if (procedure.RequiredEquipment != null && equipmentListRules == EquipmentListRules.ONLY_FREE_SAME_FLOOR)
			{
				// Same-floor mode searches around the patient's tile and floor without a room. It
				// stops at the first tool it cannot find, so later slots stay empty.
				int equipmentIndex = 0;
				foreach (RequiredEquipment requiredTool in procedure.RequiredEquipment)
				{
					TileObject equipmentObject = null;
					equipmentObject = MapScriptInterface.Instance.FindClosestCenterObjectWithTag(
						patient.GetComponent<WalkComponent>().GetCurrentTile(),
						patient.GetComponent<WalkComponent>().GetFloorIndex(),
						requiredTool.Tag,
						accessRights,
						null,
						false,
						true);
					if (equipmentObject != null)
					{
						AddObjectToScene(equipmentListRules, department, equipmentObject, patient, procedureScene, equipmentIndex);
					}
					else
					{
						procedureScene.m_availability |= ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
						if (Application.isEditor)
						{
							procedureScene.m_DEBUGmissingObjectTags.Add(requiredTool.Tag);
						}
						break;
					}
					equipmentIndex++;
				}
			}
			// Under ONLY_FREE, AddObjectToScene marks each picked object with the department as
			// User. This pass resets User to null on every picked object the patient does not
			// already use, so the returned scene lists the objects without leaving them marked.
			if (equipmentListRules == EquipmentListRules.ONLY_FREE)
			{
				EntityIDPointer<TileObject>[] equipment = procedureScene.m_equipment;
				for (int i = 0; i < equipment.Length; i++)
				{
					EntityIDPointer<TileObject> tileObjectPointer = equipment[i];
					if (tileObjectPointer != (EntityIDPointer<TileObject>)(TileObject)null && tileObjectPointer.GetEntity().User != patient)
					{
						tileObjectPointer.GetEntity().User = null;
					}
				}
			}
			// If the flags still equal UNKNOWN, no step added a shortage and the scene becomes
			// AVAILABLE. Otherwise NO_ROOM is masked off and the other flags are returned as they
			// are.
			if (procedureScene.m_availability == ProcedureSceneAvailability.UNKNOWN)
			{
				procedureScene.m_availability = ProcedureSceneAvailability.AVAILABLE;
			}
			else
			{
				procedureScene.m_availability &= ~ProcedureSceneAvailability.NO_ROOM;
			}
			return procedureScene;
		}

		/// <summary>
		/// Sorts the rooms in place by squared distance from the patient's tile to each room's
		/// bottom position, counting one floor of difference as 100 tiles. Example: the patient is
		/// at (10,5) on floor 0. A room at (40,5) on floor 0 scores 30² = 900, and one at (10,5) on
		/// floor 1 scores 100² = 10000, so the same-floor room is tried first.
		/// </summary>
		private static void SortRooms(List<Room> availableRooms, Entity patient)
		{
			Vector2i _tempPatientPosition = patient.GetComponent<WalkComponent>().GetCurrentTile();
			Vector3 patientPosition3D = new Vector3(_tempPatientPosition.m_x, _tempPatientPosition.m_y, patient.GetComponent<WalkComponent>().GetFloorIndex());
			availableRooms.Sort((Room room1, Room room2) =>
			{
				Vector3 r1PositionBySelf = new Vector3(room1.m_roomPersistentData.m_positionBottom.m_x, room1.m_roomPersistentData.m_positionBottom.m_y, room1.GetFloorIndex());
				float room1SquaredDistance = (r1PositionBySelf.x - patientPosition3D.x) * (r1PositionBySelf.x - patientPosition3D.x) + (r1PositionBySelf.y - patientPosition3D.y) * (r1PositionBySelf.y - patientPosition3D.y) + (100f * r1PositionBySelf.z - 100f * patientPosition3D.z) * (100f * r1PositionBySelf.z - 100f * patientPosition3D.z);
				Vector3 r2PositionBySelf = new Vector3(room2.m_roomPersistentData.m_positionBottom.m_x, room2.m_roomPersistentData.m_positionBottom.m_y, room2.GetFloorIndex());
				float room2SquaredDistance = (r2PositionBySelf.x - patientPosition3D.x) * (r2PositionBySelf.x - patientPosition3D.x) + (r2PositionBySelf.y - patientPosition3D.y) * (r2PositionBySelf.y - patientPosition3D.y) + (100f * r2PositionBySelf.z - 100f * patientPosition3D.z) * (100f * r2PositionBySelf.z - 100f * patientPosition3D.z);
				// Rooms at equal distance, or a room compared with itself, compare as equal.
				return room1SquaredDistance.CompareTo(room2SquaredDistance);
			});
		}

		/// <summary>
		/// Stores tileObject in scene.m_equipment[index], the slot for the index-th required tool.
		/// An index past the end of the array logs an error and the object is dropped. Under
		/// ONLY_FREE the object's User becomes the department unless the patient already uses it;
		/// the first CreateProcedureScene resets those marks before returning.
		/// </summary>
		public static void AddObjectToScene(EquipmentListRules equipmentListRules, Department department, TileObject tileObject, Entity patient, ProcedureScene scene, int index)
		{
			if (index >= scene.m_equipment.Length)
			{
				Debug.LogError("Equipment index out of range!");
				return;
			}
			if (equipmentListRules == EquipmentListRules.ONLY_FREE && tileObject.User != patient)
			{
				tileObject.User = department;
			}
			scene.m_equipment[index] = (EntityIDPointer<TileObject>)tileObject;
		}

		/// <summary>
		/// Lists the valid department rooms whose type matches one of the procedure's
		/// RequiredRoomTypes; that array must not be null. Under ONLY_FREE, rooms tagged
		/// operating_room that a character has reserved are skipped. A room is added once per
		/// matching entry, so a type listed twice adds the room twice.
		/// </summary>
		private static List<Room> GetAllRoomsForProcedure(Department department, GameDBProcedure procedure, EquipmentListRules equipmentListRules)
		{
			List<Room> availableRooms = new List<Room>();
			foreach (EntityIDPointer<Room> roomPointer in department.m_departmentPersistentData.m_rooms)
			{
				Room room = roomPointer.GetEntity();
				if (equipmentListRules == EquipmentListRules.ONLY_FREE && room.m_roomPersistentData.m_roomType.Entry.HasTag("operating_room") && room.m_roomPersistentData.m_reservedByCharacter != (EntityIDPointer<Entity>)(Entity)null)
				{
					continue;
				}

				if (room.m_roomPersistentData.m_valid == RoomValidity.OK)
				{
					DatabaseEntryRef<GameDBRoomType>[] requiredRoomTypes = procedure.RequiredRoomTypes;
					foreach (DatabaseEntryRef<GameDBRoomType> roomTypeReference in requiredRoomTypes)
					{
						if (room.m_roomPersistentData.m_roomType.Entry == roomTypeReference.Entry)
						{
							availableRooms.Add(room);
						}
					}
				}
			}
			return availableRooms;
		}

		/// <summary>
		/// Checks a caller-chosen patient, doctor, nurse, lab specialist and room against the
		/// procedure instead of searching. m_availability is assigned rather than ORed, so only the
		/// last failing check is reported. For example, a null doctor gives STAFF_UNAVAILABLE, but
		/// a missing lab specialist later replaces it with STAFF_UNAVAILABLE_LAB.
		/// </summary>
		public static ProcedureScene CreateProcedureScene(GameDBProcedure procedure, Entity patient, Entity doctor, Entity nurse, Entity labSpecialist, AccessRights accessRights, Room room, EquipmentListRules equipmentListRules = EquipmentListRules.ONLY_FREE)
		{
			ProcedureScene procedureScene = new ProcedureScene();
			procedureScene.m_availability = ProcedureSceneAvailability.AVAILABLE;
			procedureScene.m_patient = (EntityIDPointer<Entity>)patient;
			procedureScene.Doctor = (EntityIDPointer<Entity>)doctor;
			procedureScene.Nurse = (EntityIDPointer<Entity>)nurse;
			procedureScene.m_labSpecialist = (EntityIDPointer<Entity>)labSpecialist;
			if (procedure.RequiredDoctorQualifications != null)
			{
				bool canPrescribe = false;
				if (doctor == null)
				{
					procedureScene.m_availability = ProcedureSceneAvailability.STAFF_UNAVAILABLE;
				}
				else
				{
					// When RequiredSkillsToPrescribe is set, it alone decides; otherwise the
					// doctor qualifications are checked. A doctor who passes neither check gives
					// DOCTOR_CAN_NOT_PRESCRIBE.
					if (procedure.RequiredSkillsToPrescribe != null)
					{
						if (doctor.GetComponent<EmployeeComponent>().HasAnySkill(procedure.RequiredSkillsToPrescribe))
						{
							canPrescribe = true;
						}
					}
					else if (procedure.RequiredDoctorQualifications != null && doctor.GetComponent<EmployeeComponent>().HasAnySkill(procedure.RequiredDoctorQualifications))
					{
						canPrescribe = true;
					}
					if (!canPrescribe)
					{
						procedureScene.m_availability = ProcedureSceneAvailability.DOCTOR_CAN_NOT_PRESCRIBE;
					}
					// Under REQUIRED_ROOM_IGNORE_DOCTOR the doctor is checked but is not kept in
					// the scene.
					if (procedure.StaffSelectionRules == StaffSelectionRules.REQUIRED_ROOM_IGNORE_DOCTOR)
					{
						procedureScene.Doctor = (EntityIDPointer<Entity>)(Entity)null;
					}
				}
			}
			else
			{
				procedureScene.Doctor = (EntityIDPointer<Entity>)(Entity)null;
			}
			if (procedure.RequiredNurseQualifications != null && procedure.RequiredNurseQualifications.Length > 0)
			{
				// Only the first nurse qualification is checked against the given nurse.
				if (nurse == null || !nurse.GetComponent<EmployeeComponent>().HasSkill(procedure.RequiredNurseQualifications[0].Entry))
				{
					procedureScene.m_availability = ProcedureSceneAvailability.STAFF_UNAVAILABLE;
				}
			}
			else
			{
				procedureScene.Nurse = (EntityIDPointer<Entity>)(Entity)null;
			}
			if (procedure.RequiredStatLabQualificationRef != null)
			{
				if (labSpecialist == null)
				{
					procedureScene.m_availability = ProcedureSceneAvailability.STAFF_UNAVAILABLE_LAB;
				}
			}
			else
			{
				procedureScene.m_labSpecialist = (EntityIDPointer<Entity>)(Entity)null;
			}

			if (procedure.RequiredEquipment != null && equipmentListRules != EquipmentListRules.IGNORE)
			{
				int equipmentIndex = 0;
				// With no room given, equipment is looked for in this order: the room at the
				// patient's position for an observation-level hospitalization, else the lab
				// specialist's home room, else the doctor's home room, else the room at the
				// patient's position.
				Room roomWithEquipment = room;
				if (room == null)
				{
					if (patient.GetComponent<HospitalizationComponent>().IsHospitalized() && patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry.Procedure.HospitalizationLevel == HospitalizationLevel.OBSERVATION)
					{
						roomWithEquipment = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
					}
					else if (labSpecialist != null)
					{
						roomWithEquipment = labSpecialist.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
					}
					else if (doctor != null)
					{
						roomWithEquipment = doctor.GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();
					}
					else
					{
						roomWithEquipment = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
					}
				}

				foreach (RequiredEquipment requiredTool in procedure.RequiredEquipment)
				{
					// Each tool is looked up in roomWithEquipment: only free objects under
					// ONLY_FREE, any object under ANY. A null room, or any other rule such as
					// ONLY_FREE_SAME_FLOOR, logs a warning and sets NO_ROOM for that tool.
					if (roomWithEquipment != null && equipmentListRules == EquipmentListRules.ONLY_FREE)
					{
						TileObject equipmentObject = null;
						equipmentObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTags(
							patient,
							patient,
							patient.GetComponent<WalkComponent>().GetCurrentTile(),
							roomWithEquipment,
							new string[1] { requiredTool.Tag },
							accessRights,
							true,
							((procedure.RequiredRoomTypes == null) ? null : procedure.RequiredRoomTypes),
							procedure.AllowedOutsideOfRoom);
						if (equipmentObject != null)
						{
							// Written straight into the slot, without the range check and User
							// marking that AddObjectToScene applies.
							procedureScene.m_equipment[equipmentIndex] = (EntityIDPointer<TileObject>)equipmentObject;
						}
						else
						{
							procedureScene.m_availability = ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
						}
					}
					else if (roomWithEquipment != null && equipmentListRules == EquipmentListRules.ANY)
					{
						TileObject equipmentObject = null;
						equipmentObject = MapScriptInterface.Instance.FindClosestObjectWithTags(patient.GetComponent<WalkComponent>().GetCurrentTile(), roomWithEquipment, new string[1] { requiredTool.Tag });
						if (equipmentObject != null)
						{
							procedureScene.m_equipment[equipmentIndex] = (EntityIDPointer<TileObject>)equipmentObject;
						}
						else
						{
							procedureScene.m_availability = ProcedureSceneAvailability.EQUIPMENT_UNAVAILABLE;
						}
					}
					else
					{
						patient.LogWarning("Trying to start procedure outside of all rooms");
						procedureScene.m_availability = ProcedureSceneAvailability.NO_ROOM;
					}
					equipmentIndex++;
				}
			}
			return procedureScene;
		}
	}
}
