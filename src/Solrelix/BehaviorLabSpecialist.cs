/*
 * Runs a lab specialist employee as a per-frame state machine over m_state.m_labSpecialistState:
 * Update dispatches to one UpdateState method, and each waits on its walk, use or procedure before
 * calling SwitchState. Outside lab work the specialist commutes, sits at a workplace, browses,
 * eats, fills needs and free time, and goes home at shift end. In a room tagged stat_lab, idle
 * specialists pick up LabProcedure objects and advance them through SelectNextLabProcedureStep.
 * That method sets both the procedure's state and the specialist's, covering sample fetching,
 * fridge storage, note writing and each piece of required equipment.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;
using UnityEngine.UI;

namespace Solrelix
{
	public class BehaviorLabSpecialist : Behavior
	{
		/// <summary>
		/// Saved state; the second constructor adopts a loaded instance as is.
		/// </summary>
		public BehaviorLabSpecialistData m_state;

		/// <summary>
		/// A new data object starts in AtHome, so a fresh specialist waits for its shift and
		/// commutes before working.
		/// </summary>
		public BehaviorLabSpecialist(GLib.Entity character) : base(character)
		{
			m_state = new BehaviorLabSpecialistData();
		}

		public BehaviorLabSpecialist(GLib.Entity character, BehaviorLabSpecialistData state) : base(character)
		{
			m_state = state;
		}

		/// <summary>
		/// Places a newly hired specialist: the room at its walk destination becomes the home room
		/// when it carries the workspace tag, otherwise the closest free workspace for the shift is
		/// assigned, or the common room when none exists. The behavior state itself is not changed
		/// here.
		/// </summary>
		public override void AddToHospital()
		{
			EmployeeComponent component = GetComponent<EmployeeComponent>();
			component.m_state.m_department = MapScriptInterface.Instance.GetActiveDepartment();
			// find an existing workspace to continue working at
			Room roomAt = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex);
			bool isWorkroom = roomAt != null && roomAt.m_roomPersistentData.m_roomType.Entry.HasTag(GetWorkspaceRoomTag());
			if (isWorkroom)
			{
				component.m_state.m_homeRoom = roomAt;
			}
			else
			{
				TileObject workspace = MapScriptInterface.Instance.FindClosestWorkspace(GetComponent<WalkComponent>().GetDestinationTile(), Hospital.Instance.GetCurrentFloor().m_floorIndex, Hospital.Instance.m_activeDepartment.GetEntity(), GetWorkspaceRoomTag(), component.m_state.m_shift, component);
				if (workspace != null)
				{
					component.SetWorkplace(workspace.m_state.m_position, Hospital.Instance.GetCurrentFloor().m_floorIndex, component.m_state.m_shift);
				}
				else
				{
					component.GoToCommonRoom();
				}
			}

			component.m_state.m_startDay = DayTime.Instance.GetDay();

			if (component.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor != null)
			{
				component.m_state.m_supervisor = component.m_state.m_department.GetEntity().m_departmentPersistentData.m_chiefDoctor;
				component.CheckBossModifiers();
			}
			GetComponent<WalkComponent>().Floor = Hospital.Instance.GetCurrentFloor();
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		public void SwitchState(LabSpecialistState state)
		{
			m_state.m_labSpecialistState = state;
			m_state.m_timeInState = 0;

			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
				m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_labSpecialistState);
		}

		/// <summary>
		/// The state timer grows by deltaTime before the current state's method runs, so timed
		/// checks include this frame.
		/// </summary>
		public override void Update(float deltaTime)
		{
			m_state.m_timeInState += deltaTime;

			// A patient pointer whose entity has been deleted is dropped at the start of each
			// update, before any state method reads it.
			if (m_state.m_currentPatient != null && m_state.m_currentPatient.GetEntity() == null)
			{
				m_entity.LogError("Cleaned up deleted patient " + m_state.m_currentPatient.m_entityID);
				m_state.m_currentPatient = null;
			}

			// AtHome is the only state that does not flag the hospital as active this frame;
			// OverridenByProcedureScript and states without a case still flag it.
			bool pauseWhenSimpauseActive = true;

			switch (m_state.m_labSpecialistState)
			{
				case LabSpecialistState.Idle:
					UpdateStateIdle(deltaTime);
					break;
				case LabSpecialistState.GoingToWorkplace:
					UpdateStateGoingToWorkplace();
					break;
				case LabSpecialistState.FulfillingNeeds:
					UpdateStateFulfillingNeeds();
					break;
				case LabSpecialistState.FillingFreeTime:
					UpdateStateFillingFreeTime();
					break;
				// A procedure script drives the character; ReceiveMessage leaves this state on the
				// cancel message.
				case LabSpecialistState.OverridenByProcedureScript:
					break;
				case LabSpecialistState.GoingHome:
					UpdateStateGoingHome();
					break;
				case LabSpecialistState.AtHome:
					UpdateStateAtHome();
					pauseWhenSimpauseActive = false;
					break;
				case LabSpecialistState.Commuting:
					UpdateStateCommuting();
					break;
				case LabSpecialistState.GoingForSample:
					UpdateStateGoingForSample();
					break;
				case LabSpecialistState.GoingForSampleFromHospitalizedPatient:
					UpdateStateGoingForSampleFromHospitalizedPatient();
					break;
				case LabSpecialistState.TakingSample:
					UpdateStateTakingSample();
					break;
				case LabSpecialistState.ProcessingSampleFromPatient:
					UpdateStateProcessingSampleFromPatient();
					break;
				case LabSpecialistState.GoingToStoreSampleFromPatient:
					UpdateStateGoingToStoreSampleFromPatient();
					break;
				case LabSpecialistState.StoringSampleFromPatient:
					UpdateStateStoringSampleFromPatient();
					break;
				case LabSpecialistState.SampleFromPatientStored:
					UpdateStateSampleFromPatientStored();
					break;
				case LabSpecialistState.ReturningWithSample:
					UpdateStateReturningWithSample();
					break;
				case LabSpecialistState.GoingToEquipment:
					UpdateStateGoingToEquipment();
					break;
				case LabSpecialistState.UsingEquipment:
					UpdateStateUsingEquipment();
					break;
				case LabSpecialistState.StoppedUsingEquipment:
					UpdateStateStoppedUsingEquipment();
					break;
				case LabSpecialistState.StartWritingNotes:
					UpdateStateWritingNotes();
					break;
				case LabSpecialistState.StopWritingNotes:
					UpdateStopWritingNotes();
					break;
			}
			
			if (pauseWhenSimpauseActive)
			{
				Hospital.Instance.hadAnyActiveCharactersThisFrame = true;
			}
		}

		/// <summary>
		/// With a work chair, being at work means sitting on it; without one, standing on the
		/// workplace tile is enough.
		/// </summary>
		public bool IsAtWorkplace(EmployeeComponent employeeComponent)
		{
			if (employeeComponent.GetWorkChair() != null)
			{
				return GetComponent<WalkComponent>().IsSittingOn(employeeComponent.GetWorkChair());
			}

			if (employeeComponent.m_state.m_workPlacePosition == GetComponent<WalkComponent>().GetCurrentTile())
			{
				// no chair, but we are on the same tile
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the current patient entity, or null when unset or deleted; the setter warns when
		/// a different patient replaces an existing one but assigns in every case.
		/// </summary>
		public GLib.Entity CurrentPatient
		{
			get
			{
				if (m_state.m_currentPatient == null)
				{
					return null;
				}

				return m_state.m_currentPatient.GetEntity();
			}
			set
			{
				if (m_state.m_currentPatient != null && value != null && m_state.m_currentPatient != value)
				{
					m_entity.LogWarning("Overwriting current patient (" + m_state.m_currentPatient + " -> " + value.GetEntityID() + ")");
				}

				m_state.m_currentPatient = value;
			}
		}

		private void UpdateStateIdle(float deltaTime)
		{
			m_state.m_idleTime += deltaTime;
			EmployeeComponent component = GetComponent<EmployeeComponent>();

			// Wrong shift, firing or a closed department sends the specialist to a random spawn
			// point on floor 0, turns the desk light off and clears m_hadLunch so the next shift
			// may eat again.
			if (DayTime.Instance.GetShift() != GetComponent<EmployeeComponent>().m_state.m_shift || component.IsFired() || GetDepartment().m_departmentPersistentData.m_closed)
			{
				GetComponent<WalkComponent>().SetDestination(MapScriptInterface.Instance.GetRandomSpawnPosition(), 0);
				SwitchState(LabSpecialistState.GoingHome);
				
				TileObject item = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
				if (item != null)
				{
					item.SetLightEnabled(false);
					item.GetComponent<AnimatedObjectComponent>().ForceFrame(0);
				}
				m_state.m_hadLunch = false;

				if (component.IsFired())
				{
					component.ResetWorkspace(false);
				}
			} else
			{
				GetComponent<SpeechComponent>().HideBubble();
				if (component.m_state.m_homeRoom != null && component.m_state.m_homeRoom.GetEntity() != null)
				{
					// GoToWorkplace always calls SwitchState, which zeroes m_timeInState, so on an
					// update that starts a walk the timed block below is skipped.
					component.FindWorkplace();

					if (!IsAtWorkplace(component))
					{
						GoToWorkplace();
					}
					
					var isStatLab = GetComponent<EmployeeComponent>().m_state.m_homeRoom != null &&
					                GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag("stat_lab");
					// This block runs about once per second: m_timeInState must exceed 1 and is
					// reset to 0 at the end, which rate-limits the procedure, lunch and needs
					// checks.
					if (m_state.m_timeInState > 1f && m_state.m_labSpecialistState != LabSpecialistState.OverridenByProcedureScript)
					{
						if (isStatLab)
						{
							// check idle lab procedures
							List<LabProcedure> idleLabProcedures = LabProcedureManager.Instance.GetIdleLabProcedures(GetComponent<EmployeeComponent>().m_state.m_department.GetEntity(), GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity());
							// The first idle procedure for which a step can start becomes the
							// current one; SelectNextLabProcedureStep has already switched the
							// specialist's state, so the update ends here.
							foreach (var procedure in idleLabProcedures)
							{
								if (SelectNextLabProcedureStep(procedure))
								{
									m_state.m_currentLabProcedure = procedure;

									if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInLabProcedures.m_value)
										m_entity.Log("SELECTED " + procedure);
									return;
								}
							}
						}

						if (!m_state.m_isBrowsing && GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null)
						{
							GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
						}

						// Browsing starts once the specialist sits at the work chair: relax
						// animations are queued and the desk shows a random frame from 1 to 4,
						// since the integer Random.Range excludes 5; CancelBrowsing sets it back
						// to 1.
						if (!m_state.m_isBrowsing && component.GetWorkChair() != null && IsAtWorkplace(component))
						{
							GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_in", false, true);
							GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_idle", true);

							GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(UnityEngine.Random.Range(1, 5));
							m_state.m_isBrowsing = true;
						}

						// Lunch is tried during the scheduled lunch time and counts as had only
						// when the lunch procedure actually starts, so it happens at most once per
						// shift.
						if (DayTime.Instance.IsScheduledActionTime("SCHEDULE_STAFF_LUNCH", true) && !m_state.m_hadLunch)
						{
							GameDBProcedure procedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_STAFF_LUNCH");
							if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE)
							{
								GetComponent<ProcedureComponent>().StartProcedure(procedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
								m_state.m_hadLunch = true;
								CancelBrowsing();
								SwitchState(LabSpecialistState.FulfillingNeeds);
								return;
							}
						}
						// Needs and free time are checked only after a third of an in-game hour of
						// idle time, converted to real seconds; m_idleTime restarts whatever the
						// outcome.
						if (m_state.m_idleTime > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.333f))
						{
							// evaluate needs
							if (CheckNeeds(AccessRights.STAFF))
							{
								CancelBrowsing();
								SwitchState(LabSpecialistState.FulfillingNeeds);
							}
							else if (!GetDepartment().HasAnyWaitingPatients() || component.IsIdleEmployee())
							{
								// idle time
								if (m_state.m_currentPatient == null && !GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_HARD_WORKER"))
								{
									// Free time needs no waiting patients or an idle employee, no
									// current patient, no hard worker perk, an available free-time
									// procedure and the debug switch off.
									var nurseFreeTimeProcedure = Database.Instance.GetEntry<GameDBProcedure>("CONTROL_PROCEDURE_NURSE_FREE_TIME");
									if (GetComponent<ProcedureComponent>().GetProcedureAvailabilty(nurseFreeTimeProcedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE) == ProcedureSceneAvailability.AVAILABLE && !SettingsManager.Instance.m_debugSettings.m_disableFreeTime.m_value)
									{
										GetComponent<AnimModelComponent>().QueueAnimation("sit_relax_pc_out", false);
										
										GetComponent<ProcedureComponent>().StartProcedure(nurseFreeTimeProcedure, m_entity, GetDepartment(), AccessRights.STAFF, EquipmentListRules.ONLY_FREE);
										CancelBrowsing();
										SwitchState(LabSpecialistState.FillingFreeTime);
									}
								}
							}

							m_state.m_idleTime = 0;
						}

						m_state.m_timeInState = 0;
					}
				}
				else if (component.m_state.m_workPlacePosition != Vector2i.ZERO_VECTOR)
				{
					// if still at workplace, set it as home, because it is probably a reserved room that has been cut off
					Room roomAt = MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex());
					// Outside any room the workspace is reset and the specialist heads to the
					// common room.
					if (roomAt != null)
					{
						component.m_state.m_homeRoom = roomAt;
						component.FindWorkplace();
						GoToWorkplace();
					}
					else
					{
						component.ResetWorkspace();
						component.GoToCommonRoom();
					}
				}
				else
				{
					// With no workplace, the specialist wanders to a random free spot in a valid
					// common room, using GoingToWorkplace as the walking state so arrival returns
					// it to Idle.
					GameDBRoomType type = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");

					// find common room for random wandering
					Room room = MapScriptInterface.Instance.FindValidRoomWithType(type, GetDepartment());
					if (room != null)
					{
						Vector2i randomDest = MapScriptInterface.Instance.GetRandomFreePosition(room, GetAccessRights());
						if (randomDest != Vector2i.ZERO_VECTOR)
						{
							GetComponent<WalkComponent>().SetDestination(randomDest, room.GetFloorIndex());
							SwitchState(LabSpecialistState.GoingToWorkplace);
						}
					}
				}
			}
		}

		/// <summary>
		/// On arrival a standing specialist faces the workplace, the desk light comes on with frame
		/// 1, room, mood and boss modifiers are rechecked, and the state returns to Idle.
		/// </summary>
		private void UpdateStateGoingToWorkplace()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (!GetComponent<WalkComponent>().IsSitting())
				{
					m_entity.GetComponent<AnimModelComponent>().SetDirection(GetWorkplaceUseDirection());
					m_entity.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
				}
				TileObject item = GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
				if (item != null)
				{
					item.SetLightEnabled(true);
					item.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
				}
				GetComponent<EmployeeComponent>().CheckRoomSatisfactionBonuses();
				GetComponent<EmployeeComponent>().CheckMoodModifiers(IsBookmarked());
				GetComponent<EmployeeComponent>().CheckBossModifiers();
				GetComponent<EmployeeComponent>().UpdateHomeRoom();
				CancelBrowsing();
				GetComponent<AnimModelComponent>().RevertToDefaultClothes();
				SwitchState(LabSpecialistState.Idle);
			}
		}

		/// <summary>
		/// Firing while a need procedure runs releases the workspace at once; when the procedure
		/// ends a fired specialist goes to Idle, which sends it home.
		/// </summary>
		private void UpdateStateFulfillingNeeds()
		{
			if (GetComponent<EmployeeComponent>().IsFired())
			{
				GetComponent<EmployeeComponent>().ResetWorkspace(false);
			}
			
			if (!GetComponent<ProcedureComponent>().IsBusy())
			{
				if (!GetComponent<EmployeeComponent>().IsFired())
				{
					GoToWorkplace();
				}
				else
				{
					SwitchState(LabSpecialistState.Idle);
				}
			}
		}

		/// <summary>
		/// Like UpdateStateFulfillingNeeds, but a specialist already at the workplace goes straight
		/// to Idle without a new walk.
		/// </summary>
		private void UpdateStateFillingFreeTime()
		{
			if (GetComponent<EmployeeComponent>().IsFired())
			{
				GetComponent<EmployeeComponent>().ResetWorkspace(false);
			}
			
			if (!GetComponent<ProcedureComponent>().IsBusy())
			{
				if (!IsAtWorkplace(GetComponent<EmployeeComponent>()) && !GetComponent<EmployeeComponent>().IsFired())
				{
					GoToWorkplace();
				}
				else
				{
					SwitchState(LabSpecialistState.Idle);
				}
			}
		}

		/// <summary>
		/// Arrival at the spawn point; the final state is FiredAtHome for fired specialists and
		/// AtHome otherwise.
		/// </summary>
		private void UpdateStateGoingHome()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				SwitchState(LabSpecialistState.AtHome);
				if (GetComponent<EmployeeComponent>().IsFired())
				{
					SwitchState(LabSpecialistState.FiredAtHome);
				}
				else
				{
					SwitchState(LabSpecialistState.AtHome);
				}
			}
		}
		
		private void UpdateStateAtHome()
		{
			// at least once per day the needs should be reset
			// this prevent that a need is left on 0 for a very long time when the employee does not get a chance to fill it (e.g. problems with hunger of employees that have the ECU night shift schedule)
			if (m_state.m_timeInState > 20f)
			{
				GetComponent<MoodComponent>().Reset(10);
				m_state.m_timeInState = 0;
			}
			
			// At shift start the mood is reset and the commute begins; the specialist stays hidden
			// until it ends.
			if (DayTime.Instance.GetShift() == GetComponent<EmployeeComponent>().m_state.m_shift && !GetDepartment().IsClosed())
			{
				GetComponent<MoodComponent>().Reset();
				SwitchState(LabSpecialistState.Commuting);
			}
		}

		/// <summary>
		/// Waits the employee's commute time, given in in-game hours and converted to real seconds;
		/// a department closed meanwhile sends the specialist back home.
		/// </summary>
		private void UpdateStateCommuting()
		{
			if (m_state.m_timeInState > DayTime.Instance.IngameTimeHoursToRealTimeSeconds(GetComponent<EmployeeComponent>().m_state.m_commuteTime))
			{
				if (!GetDepartment().IsClosed())
				{
					GetComponent<MoodComponent>().Reset();
					GetComponent<EmployeeComponent>().FindWorkplace();
					GoToWorkplace();
				}
				else
				{
					SwitchState(LabSpecialistState.AtHome);
				}
			}
		}

		/// <summary>
		/// Advances one lab procedure by one step if this specialist can take it, setting both the
		/// procedure's state and the specialist's, and returns true only when the specialist got
		/// new work. Waiting states such as SampleBeingDelivered or BeingTested return false so the
		/// caller looks elsewhere; an unknown state throws.
		/// </summary>
		private bool SelectNextLabProcedureStep(LabProcedure procedure)
		{
			switch (procedure.m_state.m_labProcedureState)
			{
				case LabProcedureState.SamplingFinished:
					GLib.Entity patient = procedure.m_state.m_patient.GetEntity();
					bool isHospitalized = patient.GetComponent<HospitalizationComponent>().IsHospitalized();
					// optimization to avoid unnecessary pathfindings
					if (procedure.m_state.m_usedEquipment.GetEntity().User == null && isHospitalized)
					{
						// The sampling equipment is freed and the hospitalized patient's sample
						// fetched: the bubble shows the examination icon, the equipment is
						// reserved, and SampleBeingDelivered keeps other specialists off this
						// procedure.
						procedure.FreeEquipment();
                        m_state.m_currentPatient = patient;
                        var examination = procedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
                        GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", examination.IconIndex, 4f);
                        GetComponent<WalkComponent>().SetDestination(procedure.m_state.m_usedEquipment.GetEntity().m_state.m_position, procedure.m_state.m_usedEquipment.GetEntity().GetFloorIndex());
						GetComponent<UseComponent>().ReserveObject(procedure.m_state.m_usedEquipment.GetEntity());
						procedure.SwitchState(LabProcedureState.SampleBeingDelivered);
						SwitchState(LabSpecialistState.GoingForSampleFromHospitalizedPatient);
						return true;
					}
					return false;
				case LabProcedureState.SampleBeingDelivered:
					break;
				case LabProcedureState.DeliveredToStatLab:
					// The sample has arrived; the specialist writes notes at the desk, after which
					// UpdateStateReturningWithSample marks the procedure ReadyForTesting.
					SwitchState(LabSpecialistState.ProcessingSampleFromPatient);
					return true;
				case LabProcedureState.ReadyForTesting:
					var testingExamination = procedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
					int requiredEquipentCount = testingExamination.Procedure.RequiredEquipment.Length;
					// m_equipmentIndex walks the examination's RequiredEquipment list; with three
					// entries, indices 0 to 2 each need a piece of equipment and index 3 means
					// testing is done.
					if (procedure.m_state.m_equipmentIndex < requiredEquipentCount)
					{
						// find the equipment to use it
						TileObject equipment = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, procedure, GetComponent<WalkComponent>().GetCurrentTile(), MapScriptInterface.Instance.GetRoomAt(GetComponent<WalkComponent>().GetCurrentTile(), GetComponent<WalkComponent>().GetFloorIndex()), testingExamination.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag, AccessRights.STAFF, false);
						if (equipment == null)
						{
							// When the search finds nothing, equipment the procedure already holds
							// is reused if it carries the required tag.
							if (procedure.m_state.m_usedEquipment != null && procedure.m_state.m_usedEquipment.GetEntity() != null && procedure.m_state.m_usedEquipment.GetEntity().m_state.m_gameDBObject.Entry.HasTag(testingExamination.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag))
							{
								m_entity.LogWarning("Already using the equipment");
								equipment = procedure.m_state.m_usedEquipment.GetEntity();
							}
						}
						if (equipment != null)
						{
							// the higher the skill level, the faster the procedure
							float skillLevel = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION");
							if (GetComponent<EmployeeComponent>().HasSkill("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"))
							{
								skillLevel += GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY");
							}

							// Science education level plus biochemistry level when that skill
							// exists, e.g. 3 and 2 give 5, which SetProcedureTime uses to shorten
							// blocking equipment.
							SetProcedureTime(skillLevel, procedure);
							GetComponent<UseComponent>().ReserveObject(equipment);
							procedure.m_state.m_usedEquipment = equipment;

							GetComponent<WalkComponent>().SetDestination(equipment.GetDefaultUsePosition(), equipment.GetFloorIndex());
							procedure.SwitchState(LabProcedureState.ReservedForTesting);
							SwitchState(LabSpecialistState.GoingToEquipment);
							m_state.m_currentEquipmentBlocking = testingExamination.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].BlocksSpecialist;
							return true;
						}
					}
					else
					{
						// testing is done
						procedure.SwitchState(LabProcedureState.ResultsReady);
						// Results are ready; a hospitalized patient's lab procedures finish at
						// once, and false is still returned because the specialist has no new
						// task.
						var labProcedurePatient = procedure.m_state.m_patient.GetEntity();
						if (labProcedurePatient.GetComponent<HospitalizationComponent>().IsHospitalized())
						{
							labProcedurePatient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
						}
					}
					return false;
				case LabProcedureState.BeingTested:
					break;
				case LabProcedureState.ReservedForTesting:
					break;
				case LabProcedureState.ProcessingResults:
					// During results processing the sample is collected from the used equipment
					// once nobody uses it; GoingForSample then either takes it or, for blocking
					// equipment, goes back to write notes.
					TileObject resultsEquipment = procedure.m_state.m_usedEquipment.GetEntity();
					if (resultsEquipment != null && resultsEquipment.User == null)
					{
						GetComponent<UseComponent>().ReserveObject(resultsEquipment);
						GetComponent<WalkComponent>().SetDestination(resultsEquipment.GetDefaultUsePosition(), resultsEquipment.GetFloorIndex());
						procedure.SwitchState(LabProcedureState.SampleBeingDelivered);
						SwitchState(LabSpecialistState.GoingForSample);
						return true;
					}
					break;
				case LabProcedureState.ResultsReady:
					break;
				case LabProcedureState.Finished:
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}

			return false;
		}
		
		/// <summary>
		/// Non-blocking equipment is used once to take the sample. For blocking equipment the use
		/// is interrupted, GoToWorkplace sets the walk, and the SwitchState after it replaces
		/// GoingToWorkplace with StartWritingNotes, which waits for that walk.
		/// </summary>
		private void UpdateStateGoingForSample()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				if (!m_state.m_currentEquipmentBlocking)
				{
					GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
					SwitchState(LabSpecialistState.TakingSample);
				}
				else
				{
					GoToWorkplace();
					GetComponent<UseComponent>().Interrupt();
					SwitchState(LabSpecialistState.StartWritingNotes);
				}
			}
		}

		/// <summary>
		/// Arrival at the sampling equipment: one single use picks up the sample, and the next
		/// state waits for that use to end.
		/// </summary>
		private void UpdateStateGoingForSampleFromHospitalizedPatient()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(LabSpecialistState.GoingToStoreSampleFromPatient);
            }
        }

		/// <summary>
		/// GoToWorkplace starts the walk, and StartWritingNotes replaces its state and waits for
		/// arrival.
		/// </summary>
		private void UpdateStateTakingSample()
		{
			if (!GetComponent<UseComponent>().IsBusy())
			{
                GetComponent<SpeechComponent>().HideBubble();
                GoToWorkplace();
				SwitchState(LabSpecialistState.StartWritingNotes);
			}
		}

		/// <summary>
		/// After the pickup, the closest free medical_fridge in the home room is reserved and
		/// walked to; without a free fridge the state stays and the search repeats every update.
		/// </summary>
		private void UpdateStateGoingToStoreSampleFromPatient()
        {
            if (!GetComponent<UseComponent>().IsBusy())
            {
				var homeRoom = GetComponent<EmployeeComponent>().m_state.m_homeRoom.GetEntity();

				TileObject refrigerator = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, GetComponent<WalkComponent>().GetCurrentTile(), homeRoom, "medical_fridge", AccessRights.STAFF, false);
				if (refrigerator != null)
                {
					GetComponent<UseComponent>().ReserveObject(refrigerator);
			
					GetComponent<WalkComponent>().SetDestination(refrigerator.GetDefaultUsePosition(), refrigerator.GetFloorIndex());
					SwitchState(LabSpecialistState.StoringSampleFromPatient);
				}
			}
        }

		/// <summary>
		/// One single use of the fridge stores the sample.
		/// </summary>
		private void UpdateStateStoringSampleFromPatient()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(LabSpecialistState.SampleFromPatientStored);
            }
        }

		/// <summary>
		/// Once stored, the patient's lab procedures switch to DeliveredToStatLab, which the Idle
		/// scan turns into ProcessingSampleFromPatient; m_currentPatient is cleared so IsFree can
		/// report the specialist free again.
		/// </summary>
		private void UpdateStateSampleFromPatientStored()
        {
            if (!GetComponent<UseComponent>().IsBusy())
            {
				if (m_state.m_currentPatient == null)
				{
					m_entity.LogWarning("Sample from a non-existent patient still processing");
                    GoToWorkplace();
					return;
				}
                m_state.m_currentPatient.GetEntity().GetComponent<ProcedureComponent>().SwitchLabProceduresToDeliveredToStatLab();
                m_state.m_currentPatient = null;
                GoToWorkplace();
            }
        }

        /// <summary>
        /// A specialist away from the desk walks back first; GoingToWorkplace ends in Idle, whose
        /// scan finds the procedure still DeliveredToStatLab and returns here, now at the
        /// workplace.
        /// </summary>
        private void UpdateStateProcessingSampleFromPatient()
        {
            if (!IsAtWorkplace(GetComponent<EmployeeComponent>()))
                {
                    GoToWorkplace();
                }
                else
                {
                    SwitchState(LabSpecialistState.StartWritingNotes);
                }
        }
		/// <summary>
		/// Waits for the walk to the desk; with a work desk the typing animations are queued,
		/// without one the notes are skipped and the specialist goes Idle.
		/// </summary>
		public void UpdateStateWritingNotes()
        {
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                if (GetComponent<EmployeeComponent>().m_state.m_workDesk != null)
                {
                    GetComponent<AnimModelComponent>().QueueAnimation("sit_type_in", false, true);
                    GetComponent<AnimModelComponent>().QueueAnimation("sit_type_idle", true);

                    SwitchState(LabSpecialistState.StopWritingNotes);
                }
                else
                {
                    SwitchState(LabSpecialistState.Idle);
                }
            }
        }

        /// <summary>
        /// Typing lasts 3 s of real time before the notes end.
        /// </summary>
        public void UpdateStopWritingNotes()
        {
            if (m_state.m_timeInState > 3f)
            {
                GetComponent<AnimModelComponent>().QueueAnimation("sit_type_out", false, true);
				GetComponent<AnimModelComponent>().QueueAnimation("sit_idle", false);
                SwitchState(LabSpecialistState.ReturningWithSample);
            }
        }

		/// <summary>
		/// The procedure becomes ReadyForTesting and its next step is selected at once; Idle is set
		/// first so a selected step's SwitchState overrides it, and if nothing can start the
		/// specialist stays Idle.
		/// </summary>
		private void UpdateStateReturningWithSample()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				m_state.m_currentLabProcedure.GetEntity().SwitchState(LabProcedureState.ReadyForTesting);
				CancelBrowsing();
				SwitchState(LabSpecialistState.Idle);
				SelectNextLabProcedureStep(m_state.m_currentLabProcedure.GetEntity());
			}
		}

		/// <summary>
		/// Arrival at the testing equipment; a procedure deleted meanwhile returns the specialist
		/// to Idle. Self-service time is 12 minus the combined skill, e.g. 3 + 2 gives 7 s. A
		/// positive procedure duration keeps the equipment in use until interrupted, otherwise one
		/// single use suffices.
		/// </summary>
		private void UpdateStateGoingToEquipment()
		{
			if (!GetComponent<WalkComponent>().IsBusy())
			{
				GetComponent<SpeechComponent>().HideBubble();
				if (m_state.m_currentLabProcedure.GetEntity() == null)
				{
					SwitchState(LabSpecialistState.Idle);
					return;
				}
				
                GetComponent<AnimModelComponent>().SetDirection(m_state.m_currentLabProcedure.GetEntity().m_state.m_usedEquipment.GetEntity().GetUseOrientation());
				// the higher the skill level, the faster the procedure
				float skillLevel = GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION");
				if (GetComponent<EmployeeComponent>().HasSkill("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"))
				{
					skillLevel += GetComponent<EmployeeComponent>().GetSkillLevel("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY");
				}

                m_state.m_equipmentUseTime = 12 - (skillLevel);

                var hasDuration = m_state.m_currentLabProcedure.GetEntity().m_state.m_durationHours > 0;
                if (hasDuration)
				{
					GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
					SwitchState(LabSpecialistState.UsingEquipment);
				}
				else
				{
					GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
					SwitchState(LabSpecialistState.StoppedUsingEquipment);
				}
				
				// Marked BeingTested once use starts, a state SelectNextLabProcedureStep leaves
				// alone.
				m_state.m_currentLabProcedure.GetEntity().SwitchState(LabProcedureState.BeingTested);
			}
		}
		
		/// <summary>
		/// A missing or finished procedure interrupts the use and drops it; StoppedUsingEquipment
		/// then sees no procedure and goes Idle.
		/// </summary>
		private void UpdateStateUsingEquipment()
		{
			if (m_state.m_currentLabProcedure.GetEntity() == null)
			{
				m_entity.LogError("Lab specialist saved using equipment but with no procedure");
				m_state.m_currentLabProcedure = null;
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
				return;
			}
			
			if (m_state.m_currentLabProcedure.GetEntity().m_state.m_labProcedureState == LabProcedureState.Finished)
			{
				// should not happen, the machine is freed in LabProceduresInDepartmentScript checkAllAssigned
				m_entity.LogError("Lab specialist using equipment for finished procedure " + m_state.m_currentLabProcedure);
				m_state.m_currentLabProcedure = null;
				GetComponent<UseComponent>().Interrupt();
				SwitchState(LabSpecialistState.StoppedUsingEquipment);
				return;
			}
			
			// Non-blocking equipment is released after m_equipmentUseTime seconds, e.g. 7 s;
			// blocking equipment holds the specialist until the procedure reports IsIdle.
			var isSelfService = m_state.m_timeInState > m_state.m_equipmentUseTime && !m_state.m_currentEquipmentBlocking;
			var isAutomatedProcedureCompleted = m_state.m_currentLabProcedure.GetEntity().IsIdle() && m_state.m_currentEquipmentBlocking;
            if (isSelfService || isAutomatedProcedureCompleted)
            {
                GetComponent<UseComponent>().Interrupt();
                SwitchState(LabSpecialistState.StoppedUsingEquipment);
            }
		}
		
		private void UpdateStateStoppedUsingEquipment()
		{
			// Runs once the interrupted or single use has ended.
			if (!GetComponent<UseComponent>().IsBusy())
			{
				if (m_state.m_currentLabProcedure == null)
				{
					SwitchState(LabSpecialistState.Idle);
					return;
				}
				
				CancelBrowsing();
				GameDBExamination examination = m_state.m_currentLabProcedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
				int requiredEquipentCount = examination.Procedure.RequiredEquipment.Length;
				// Past the last equipment entry the results are ready and a hospitalized patient's
				// lab procedures finish; otherwise non-blocking equipment goes back through
				// ReserveEquipment.
				if (m_state.m_currentLabProcedure.GetEntity().m_state.m_equipmentIndex >= requiredEquipentCount)
				{
					m_state.m_currentLabProcedure.GetEntity().SwitchState(LabProcedureState.ResultsReady);
					var labProcedurePatient = m_state.m_currentLabProcedure.GetEntity().m_state.m_patient.GetEntity();
					if (m_state.m_currentLabProcedure.GetEntity().m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized())
					{
						labProcedurePatient.GetComponent<ProcedureComponent>().FinishLabProceduresWithResultsReady();
					}
				}
				else
				{
					// free machine for other procedures after blockage
					if (!m_state.m_currentEquipmentBlocking)
					{
						m_state.m_currentLabProcedure.GetEntity().ReserveEquipment();	
					}
				}

				// False means no step can start for this procedure now, so the specialist lets it
				// go and idles; the Idle scan can pick it up later.
				if (!SelectNextLabProcedureStep(m_state.m_currentLabProcedure.GetEntity()))
				{
					m_state.m_currentLabProcedure = null;
					SwitchState(LabSpecialistState.Idle);
				}
			}
		}


		/// <summary>
		/// Chooses how to reach the workplace. A home room with equipment not OK loses the
		/// workspace and sends the specialist to the common room. Otherwise the specialist sits on
		/// the work chair, walks to the desk use position if more than 0.25 away, or walks to the
		/// workplace tile. Already there, it goes straight to Idle.
		/// </summary>
		public void GoToWorkplace()
		{
			CancelBrowsing();
			
			EmployeeComponent component = GetComponent<EmployeeComponent>();
			if (component.m_state.m_homeRoom != null && component.m_state.m_homeRoom.GetEntity() != null && !component.m_state.m_homeRoom.GetEntity().GetEquipmentOk())
			{
				component.ResetWorkspace();
				component.GoToCommonRoom();
				SwitchState(LabSpecialistState.GoingToWorkplace);
				return;
			}

			if (GetComponent<EmployeeComponent>().GetWorkChair() != null)
			{
				GetComponent<WalkComponent>().GoSit(GetComponent<EmployeeComponent>().GetWorkChair());
				SwitchState(LabSpecialistState.GoingToWorkplace);
			}
            else if (GetWorkDesk() != null)
            {
                Vector2f workdeskPos = GetWorkDesk().GetDefaultUsePosition();
                if (workdeskPos.subtract(GetComponent<WalkComponent>().m_state.m_currentPosition).length() > 0.25f)
                {
                    GetComponent<WalkComponent>().SetDestination(workdeskPos, GetWorkDesk().GetFloorIndex());
                }
                SwitchState(LabSpecialistState.GoingToWorkplace);
            }
			else if (GetComponent<EmployeeComponent>().m_state.m_workPlacePosition != GetComponent<WalkComponent>().GetCurrentTile())
			{
				GetComponent<WalkComponent>().SetDestination(GetComponent<EmployeeComponent>().m_state.m_workPlacePosition, GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex);
				SwitchState(LabSpecialistState.GoingToWorkplace);
			}
			else
			{
				SwitchState(LabSpecialistState.Idle);
			}
		}

		/// <summary>
		/// Returns the first neighbouring tile in Vector2i.ALL_DIRECTIONS order that has no center
		/// object and is reachable from the current tile without crossing walls; when none
		/// qualifies the current tile is returned with a warning.
		/// </summary>
		public Vector2i GetStandingInteractionPosition()
		{
			WalkComponent walk = GetComponent<WalkComponent>();
			Vector2i currentPosition = walk.GetCurrentTile();

			foreach (var direction in Vector2i.ALL_DIRECTIONS)
			{
				var newPosition = currentPosition + direction;
				if (MapScriptInterface.Instance.GetCenterObjectAt(newPosition, walk.GetFloorIndex()) == null && MapScriptInterface.Instance.IsAccessibleNoWalls(newPosition, currentPosition, walk.GetFloorIndex()))
				{
					return newPosition;
				}
			}

			m_entity.LogWarning("No accessible interaction position for " + currentPosition);
			return currentPosition;
		}

		/// <summary>
		/// Starts the procedure of the most critical need above 50 that is available on the same
		/// floor with free equipment, and reports whether one started.
		/// </summary>
		private bool CheckNeeds(AccessRights accessRights)
		{
			// evaluate needs
			List<Need> sortedNeeds = GetComponent<MoodComponent>().GetNeedsSortedFromMostCritical();
			foreach (var need in sortedNeeds)
			{
				if (need.m_currentValue > 50f)
				{
					ProcedureSceneAvailability needAvailability = GetComponent<ProcedureComponent>().GetProcedureAvailabilty(need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR);

					if (needAvailability == ProcedureSceneAvailability.AVAILABLE)
					{
						GetComponent<ProcedureComponent>().StartProcedure(need.m_gameDBNeed.Entry.Procedure, m_entity, GetDepartment(), accessRights, EquipmentListRules.ONLY_FREE_SAME_FLOOR);
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Ends browsing and sets the desk back to frame 1.
		/// </summary>
		public void CancelBrowsing()
		{
			m_state.m_isBrowsing = false;
			if (GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity() != null)
			{
				GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity().GetComponent<AnimatedObjectComponent>().ForceFrame(1);
			}
		}

		/// <summary>
		/// Every message interrupts browsing. The override messages set the state field directly
		/// rather than through SwitchState, so m_timeInState keeps running and no change is logged.
		/// Rest is lowered with Reduce, bladder and hunger with ReduceRandomized.
		/// </summary>
		override public void ReceiveMessage(Message message)
		{
			CancelBrowsing();

			if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
			{
				m_entity.Log("Received message " + message.m_messageID);
			}

			// override for procedure
			if (message.m_messageID == Messages.OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				m_state.m_labSpecialistState = LabSpecialistState.OverridenByProcedureScript;
			}
			if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT)
			{
				m_state.m_labSpecialistState = LabSpecialistState.Idle;
			}

			if (message.m_messageID == Messages.BLADDER_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
			}
			else if (message.m_messageID == Messages.HUNGER_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_STAFF").ReduceRandomized(message.m_mainParameter, GetComponent<MoodComponent>());
			}
			else if (message.m_messageID == Messages.REST_REDUCED)
			{
				GetComponent<MoodComponent>().GetNeed("NEED_REST").Reduce(message.m_mainParameter, GetComponent<MoodComponent>());
			}
		}

		/// <summary>
		/// Free means Idle, no current patient and not fired; the overload also accepts a current
		/// patient that is the one being asked about.
		/// </summary>
		public override bool IsFree()
		{
			return (int) m_state.m_labSpecialistState == (int) LabSpecialistState.Idle && m_state.m_currentPatient == null && !GetComponent<EmployeeComponent>().IsFired();
		}

		public override bool IsFree(GLib.Entity patient)
		{
			return (int) m_state.m_labSpecialistState == (int) LabSpecialistState.Idle && (m_state.m_currentPatient == null || m_state.m_currentPatient.GetEntity() == patient) && !GetComponent<EmployeeComponent>().IsFired();
		}

		/// <summary>
		/// Commuting counts as hidden along with both at-home states.
		/// </summary>
		public override bool IsHidden()
		{
			return m_state.m_labSpecialistState == LabSpecialistState.AtHome || m_state.m_labSpecialistState == LabSpecialistState.Commuting || m_state.m_labSpecialistState == LabSpecialistState.FiredAtHome;
		}

		/// <summary>
		/// Reads the required-equipment entry at the procedure's current index: biohazard_trash
		/// shows the biohazard bubble, lab_sink shows none, anything else the examination icon.
		/// Blocking equipment divides the duration by the skill level, e.g. 6 hours at level 3
		/// gives 2 hours; as float division, a level of 0 yields infinity. Non-blocking equipment
		/// keeps the full duration.
		/// </summary>
		public void SetProcedureTime(float skillLevel, LabProcedure procedure)
		{
			GameDBExamination examination = procedure.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
			float durationHours = examination.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].DurationHours;
			if (examination.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag.Equals("biohazard_trash"))
			{
				GetComponent<SpeechComponent>().SetBubble("BUBBLE_BIOHAZARD", -1f);
			} else if (!examination.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].Tag.Equals("lab_sink"))
			{
				GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", examination.IconIndex, -1f);
			}
			m_state.m_currentEquipmentBlocking = examination.Procedure.RequiredEquipment[procedure.m_state.m_equipmentIndex].BlocksSpecialist;
			if (m_state.m_currentEquipmentBlocking)
			{
				procedure.m_state.m_durationHours = durationHours / skillLevel;
			}
			else
			{
				procedure.m_state.m_durationHours = durationHours;
			}
		}

		public override bool IsBookmarked()
		{
			return m_state.m_bookmarked;
		}

		/// <summary>
		/// The flag is set only when the manager accepts the character, so a refused add leaves it
		/// unbookmarked.
		/// </summary>
		public override void SwitchBookmarked()
		{
			if (m_state.m_bookmarked)
			{
				BookmarkedCharacterManager.Instance.RemoveCharacter(m_entity);
				m_state.m_bookmarked = false;
			}
			else
			{
				if (BookmarkedCharacterManager.Instance.AddBookmarkedCharacter(m_entity))
				{
					m_state.m_bookmarked = true;
				}
			}
		}

		/// <summary>
		/// Only walk is replaced, by walk_slow, when the need at index 2 of the mood component's
		/// list is above 80; every other ID passes through.
		/// </summary>
		public override string GetSpecificAnimation(string animationID)
		{
			if (animationID == "walk")
			{
				if (GetComponent<MoodComponent>().m_state.m_needs[2].m_currentValue > 80)
				{
					return "walk_slow";
				}
			}
			return animationID;
		}

		/// <summary>
		/// Sets the state directly; clearing the reservation always lands in Idle, whatever state
		/// came before.
		/// </summary>
		public override void SetReserved(bool reserved)
		{
			m_state.m_labSpecialistState = reserved ? LabSpecialistState.OverridenReservedForProcedure : LabSpecialistState.Idle;
		}

		public override bool GetReserved()
		{
			return m_state.m_labSpecialistState == LabSpecialistState.OverridenReservedForProcedure;
		}

		/// <summary>
		/// A workspace move is refused while a procedure script, a reservation, free time or a need
		/// procedure controls the specialist.
		/// </summary>
		public override bool ShouldMoveToNewWorkspace()
		{
			return m_state.m_labSpecialistState != LabSpecialistState.OverridenByProcedureScript && m_state.m_labSpecialistState != LabSpecialistState.OverridenReservedForProcedure && m_state.m_labSpecialistState != LabSpecialistState.FillingFreeTime && m_state.m_labSpecialistState != LabSpecialistState.FulfillingNeeds;
		}

		/// <summary>
		/// AddToHospital uses this tag both to accept the destination room and to search for a
		/// workspace.
		/// </summary>
		public override string GetWorkspaceRoomTag()
		{
			return "lab_specialist_workspace";
		}
	}
}
