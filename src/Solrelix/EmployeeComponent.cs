/*
 * Tracks an employee's job state on its entity: efficiency, level and experience, salary, shift,
 * desk, home room, supervisor, department and a bit mask of allowed roles. All of it lives in one
 * persistent-data object, which GetPersistentData returns for saving. Update recomputes the salary
 * on every tick. FindWorkplace, SetWorkplace and SetWorkspaceObject claim a desk by writing this
 * entity into the desk's day or night owner slot, and ResetWorkspace releases those claims. When
 * no desk fits, GoToCommonRoom places the employee in a common room instead. CacheRoleCount prunes
 * the role flags after a desk is set, and ResetRoles rebuilds them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;

using GLib;

namespace Solrelix
{
	public class EmployeeComponent : GLib.Component
	{
		/// <summary>
		/// Holds every saved field; GetPersistentData returns this same object, so changes made
		/// through it are what gets saved.
		/// </summary>
		public EmployeeComponentPersistentData m_state;

		/// <summary>
		/// Written only by CacheRoleCount and read by GetRoleCount; it stays zero until
		/// CacheRoleCount first runs.
		/// </summary>
		private int m_cachedRoleCount;

		/// <summary>
		/// Defaults for a new employee: efficiency 1, level 1 and an empty supervised list. The
		/// mask has every bit set, so all roles start allowed until CacheRoleCount or ResetRoles
		/// clears bits.
		/// </summary>
		public EmployeeComponent(Entity parent) : base(parent)
		{
			m_state = new EmployeeComponentPersistentData();
			m_state.m_efficiency = 1.0f;
			m_state.m_level = 1;
			m_state.m_supervisedEmployees = new List<EntityIDPointer<Entity>>();
			m_state.m_allowedRolesFlags = uint.MaxValue;			
		}

		/// <summary>
		/// Adopts loaded state as it is; FixCompatibility is what brings out-of-range fields back
		/// to the constructor's defaults.
		/// </summary>
		public EmployeeComponent(Entity parent, EmployeeComponentPersistentData state) : base(parent)
		{
			m_state = state;
		}

		/// <summary>
		/// Repairs loaded data: a missing list, non-positive efficiency, a level below 1 and a zero
		/// role mask are reset. A saved mask of 0 cannot be told apart from missing data, so it
		/// comes back as all roles allowed.
		/// </summary>
		public void FixCompatibility()
		{
			if (m_state.m_supervisedEmployees == null)
			{
				m_state.m_supervisedEmployees = new List<EntityIDPointer<Entity>>();
			}

			if (m_state.m_efficiency <= 0.0f)
			{
				m_state.m_efficiency = 1.0f;
			}
			if (m_state.m_level < 1)
			{
				m_state.m_level = 1;
			}
			if (m_state.m_allowedRolesFlags == 0)
			{
				m_state.m_allowedRolesFlags = uint.MaxValue;
			}

			m_state.m_skillSet.FixCompatibility();
		}

		/// <summary>
		/// Counts the roles whose allowed occupations include this employee's occupation. It clears
		/// the bit of every other role, and of a matching role the employee lacks the skills or
		/// workspace for. It only clears bits, so a role removed here comes back only through
		/// SetAllowedRole(bit, true) or ResetRoles.
		/// </summary>
		public void CacheRoleCount()
		{
			m_cachedRoleCount = 0;
			foreach (GameDBEmployeeRole employeeRole in Database.Instance.GetEntries<GameDBEmployeeRole>())
			{
				if (HasOccupationForRole(employeeRole))
				{
					m_cachedRoleCount++;
					// A matching role is still counted even when its bit is cleared here, so the
					// cached count can exceed the number of allowed roles.
					if (!HasSkillForRole(employeeRole) || !HasWorkspaceForRole(employeeRole))
					{
						SetAllowedRole(employeeRole.FlagBit, false);
					}
				}
				else
				{
					SetAllowedRole(employeeRole.FlagBit, false);
				}
			}
		}

		public override object GetPersistentData()
		{
			return m_state;
		}

		/// <summary>
		/// Salary is rebuilt on every update, so level-ups and revealed perks show in it without
		/// any extra call.
		/// </summary>
		public override void Update(float deltaTime)
		{
			ComputeSalary();
		}

		public void ComputeSalary()
		{
			// Salary is SalaryBase plus a per-level extra plus a hiring extra, all read from the
			// occupation entry in the personal info.
			GameDBOccupation gameDBOccupation = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry;

			// Interpolates between the min and max hired extra by the randomization factor, then
			// multiplies by the hired level and truncates to int. Example: hired level 2, min 10,
			// max 30, factor 0.5 gives 2 * (10 + 0.5 * 20) = 40.
			int hiredSalaryExtra = (int)(m_state.m_hiredLevel * (gameDBOccupation.SalaryHiredExtraPerLevelMin + m_state.m_hiredSalaryRandomization * (gameDBOccupation.SalaryHiredExtraPerLevelMax - gameDBOccupation.SalaryHiredExtraPerLevelMin)));

			int levelExtra = gameDBOccupation.SalaryPerLevel * m_state.m_level;

			// A loyal employee who has levelled since hiring gets the level extra cut by 20% in
			// integer math: 150 becomes 150 - 3000/100 = 120, and 7 becomes 7 - 140/100 = 6.
			if(m_state.m_leveledUpAfterHire && m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_LOYAL"))
			{
				if(m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_LOYAL"))
				{
					m_entity.GetComponent<PerkComponent>().RevealPerk("PERK_LOYAL", m_entity.GetComponent<Behavior>().IsBookmarked());
				}
				levelExtra = levelExtra - (20 * levelExtra / 100);
			}

			m_state.m_salary = gameDBOccupation.SalaryBase + levelExtra + hiredSalaryExtra;
		}

		/// <summary>
		/// Releases only the claims this entity holds. The tile reservation is freed, and each desk
		/// owner slot is cleared, only where it points at this entity, so another shift's owner
		/// keeps the desk. The floor index is kept, and the home room is kept unless resetRoom is
		/// true.
		/// </summary>
		public void ResetWorkspace(bool resetRoom = false)
		{
			if (MapScriptInterface.Instance.GetTileReservedBy(m_state.m_workPlacePosition, m_state.m_workPlaceFloorIndex) == m_entity)
			{
				MapScriptInterface.Instance.FreeTile(m_state.m_workPlacePosition, m_state.m_workPlaceFloorIndex);
			}

			if(m_state.m_workDesk.GetEntity() != null && m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay == (EntityIDPointer<Entity>)m_entity)
			{
				m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay = null;
			}
			if (m_state.m_workDesk.GetEntity() != null && m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight == (EntityIDPointer<Entity>)m_entity)
			{
				m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight = null;
			}

			// Must run before the desk is nulled, because GetWorkChair finds the chair through the
			// desk.
			ResetWorkChair();
			m_state.m_workDesk = null;
			// The zero vector serves as the "no workplace position" marker that FindWorkplace
			// checks before it searches.
			m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
			if (resetRoom)
			{
				m_state.m_homeRoom = null;
			}
		}

		public void ResetWorkChair()
		{
			if (GetWorkChair() != null && GetWorkChair().User == m_entity)
			{
				GetWorkChair().User = null;
			}
		}

		/// <summary>
		/// Drops a desk reference whose entity no longer exists. It then either falls back to a
		/// common room, searches for a desk, or only refreshes the use tile of the desk it already
		/// has.
		/// </summary>
		public void FindWorkplace()
		{
			if (m_state.m_workDesk != null && m_state.m_workDesk.GetEntity() == null)
			{
				m_state.m_workDesk = null;
				m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
			}

			// A home room whose equipment is no longer OK releases everything, including the room,
			// before the common-room fallback.
			if (m_state.m_homeRoom != null && !m_state.m_homeRoom.GetEntity().GetEquipmentOk())
			{
				ResetWorkspace(true);
				GoToCommonRoom();
				return;
			}

			// With a home room, the search starts from the walk destination on the stored floor
			// and uses the Behavior's department.
			if (m_state.m_workDesk == null && m_state.m_workPlacePosition == Vector2i.ZERO_VECTOR && m_state.m_homeRoom.GetEntity() != null)
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestWorkspace(m_entity.GetComponent<WalkComponent>().GetDestinationTile(), m_state.m_workPlaceFloorIndex, m_entity.GetComponent<Behavior>().GetDepartment(), m_entity.GetComponent<Behavior>().GetWorkspaceRoomTag(), m_state.m_shift, this);
				
				if (tileObject != null)
				{
					Room newHomeRoom = MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
					if (newHomeRoom != null)
					{
						// A night-shift employee whose nearest desk lies in a NoNightShift room
						// does not claim it; the home room is cleared and the common room is used.
						if(!newHomeRoom.m_roomPersistentData.m_roomType.Entry.NoNightShift || m_state.m_shift == Shift.DAY)
						{
							SetWorkspaceObject(tileObject);
						}
						else
						{
							m_state.m_homeRoom = null;
							GoToCommonRoom();
						}
					}
					else
					{
						m_state.m_homeRoom = null;
						GoToCommonRoom();
					}
				}
				else
				{
					m_state.m_homeRoom = null;
					GoToCommonRoom();
				}
			}
			else if (m_state.m_workDesk == null && m_state.m_workPlacePosition == Vector2i.ZERO_VECTOR && m_state.m_homeRoom.GetEntity() == null)
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestWorkspace(m_entity.GetComponent<WalkComponent>().GetCurrentTile(), m_entity.GetComponent<WalkComponent>().GetFloorIndex(), m_state.m_department.GetEntity(), m_entity.GetComponent<Behavior>().GetWorkspaceRoomTag(), m_state.m_shift, this);
				if (tileObject != null)
				{
					SetWorkspaceObject(tileObject);
				}
				else
				{
					GoToCommonRoom();
				}
			}
			else if (m_state.m_workDesk != null)
			{
				m_state.m_workPlacePosition = m_state.m_workDesk.GetEntity().GetDefaultUseTile();
			}
		}

		/// <summary>
		/// Claims the desk for the current shift, stores its use tile and floor, and walks there
		/// only if the Behavior asks for it. The home room must be set before CacheRoleCount,
		/// because HasWorkspaceForRole reads it.
		/// </summary>
		void SetWorkspaceObject(TileObject deskObject)
		{
			if(m_state.m_shift == Shift.DAY)
			{
				deskObject.m_state.m_workspaceOwnerDay = m_entity;
			}
			else
			{
				deskObject.m_state.m_workspaceOwnerNight = m_entity;
			}
			m_state.m_workDesk = deskObject;
			Vector2i tile = deskObject.GetDefaultUseTile();
			m_state.m_workPlacePosition = tile;
			m_state.m_workPlaceFloorIndex = deskObject.GetFloorIndex();
			if (m_entity.GetComponent<Behavior>().ShouldMoveToNewWorkspace())
			{
				m_entity.GetComponent<WalkComponent>().SetDestination(m_state.m_workPlacePosition, deskObject.GetFloorIndex());
			}

			m_state.m_homeRoom = MapScriptInterface.Instance.GetRoomAt(deskObject.m_state.m_position, deskObject.GetFloorIndex());

			CacheRoleCount();
		}

		/// <summary>
		/// The chair is the centre object on the desk's default use tile, and only if it carries
		/// the office_chair tag. A desk reference whose entity is gone is logged and cleared here,
		/// so this getter can change state.
		/// </summary>
		public TileObject GetWorkChair()
		{
			if (m_state.m_workDesk == null)
			{
				return null;
			}
			
			if (m_state.m_workDesk.GetEntity() == null)
			{
				m_entity.LogError("Had to delete broken workplace!");
				m_state.m_workDesk = null;
				return null;
			}

			Vector2i tile = m_state.m_workDesk.GetEntity().GetDefaultUseTile();

			TileObject tileObject = MapScriptInterface.Instance.GetCenterObjectAt(tile, m_state.m_workDesk.GetEntity().GetFloorIndex());

			if (tileObject != null && tileObject.HasTag("office_chair"))
			{
				return tileObject;
			}

			return null;
		}

		/// <summary>
		/// Posts NOTIF_NO_WORKSPACE before searching, so it is sent even when a common room is
		/// found.
		/// </summary>
		public void GoToCommonRoom()
		{
			GameDBRoomType gameDBRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
			NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_NO_WORKSPACE");
			m_state.m_homeRoom = MapScriptInterface.Instance.FindValidRoomWithType(gameDBRoomType, m_state.m_department.GetEntity());
			if (m_state.m_homeRoom != null)
			{
				// A non-zero position here keeps later FindWorkplace calls out of their search
				// branches, which require the zero vector.
				m_state.m_workPlacePosition = MapScriptInterface.Instance.GetRandomFreePosition(m_state.m_homeRoom.GetEntity(), AccessRights.STAFF);
				m_state.m_workPlaceFloorIndex = m_state.m_homeRoom.GetEntity().GetFloorIndex();
			}
			else
			{
				// No common room for the department leaves the zero-vector marker and floor 0.
				m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
				m_state.m_workPlaceFloorIndex = 0;
			}
		}

		/// <summary>
		/// Assigns a given workspace directly. If none is given, it takes the attachment object on
		/// the tile, or else the centre object, but only if that object is tagged
		/// janitor_workspace. Unlike SetWorkspaceObject, it neither sets the home room nor recaches
		/// roles.
		/// </summary>
		public void SetWorkplace(Vector2i position, int floorIndex, Shift shift, TileObject workspaceObject = null)
		{
			TileObject tileObject = workspaceObject;
			
			if(tileObject == null)
			{
				tileObject = Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_attachmentObject;
			}
			
			if (tileObject == null && Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject != null && Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject.HasTag("janitor_workspace"))
			{
				tileObject = Hospital.Instance.m_floors[floorIndex].m_tileObjects[position.m_x, position.m_y].m_centerObject;
			}
			
			if (tileObject != null)
			{
				// Any Shift value other than DAY or NIGHT claims no owner slot.
				switch(shift)
				{
					case Shift.DAY:
						tileObject.m_state.m_workspaceOwnerDay = m_entity;
						break;
					case Shift.NIGHT:
						tileObject.m_state.m_workspaceOwnerNight = m_entity;
						break;
				}

				m_state.m_shift = shift;
				m_state.m_workDesk = tileObject;
				Vector2i tile = tileObject.GetDefaultUseTile();
				m_state.m_workPlacePosition = tile;
				if (m_entity.GetComponent<Behavior>().ShouldMoveToNewWorkspace())
				{
					m_entity.GetComponent<WalkComponent>().SetDestination(m_state.m_workPlacePosition, floorIndex);
				}
			}
			// The floor index is stored even when no object was found, while the shift and desk
			// are left unchanged.
			m_state.m_workPlaceFloorIndex = floorIndex;
		}

		/// <summary>
		/// Runs at the start of each day: efficiency goes back to 1 and a fresh commute time is
		/// drawn.
		/// </summary>
		public void OnDayStart()
		{
			m_state.m_efficiency = 1.0f;
			
			if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_LONG_COMMUTE"))
			{
				// With the long-commute perk the commute is uniform in 0.25 to 2.0. Otherwise it
				// is 0.125 plus up to another 0.125.
				m_state.m_commuteTime = Random.Range(15.0f / 60.0f, 2.0f);
			}
			else
			{
				m_state.m_commuteTime = 7.5f / 60.0f + Random.Range(0.0f, 7.5f / 60.0f);
			}

			// Random.Range(0, 100) on ints yields 0 to 99, so this branch has a 4 in 100 chance,
			// and only on the day shift. It overrides the commute with 2 to 4 and halves
			// efficiency.
			if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_ALCOHOLISM") && m_state.m_shift == Shift.DAY && Random.Range(0, 100) < 4)
			{
				m_state.m_commuteTime = 2.0f + Random.Range(0.0f, 2.0f);
				m_state.m_efficiency = 0.5f;
				// The notification and the reveal happen only while the perk is still hidden, but
				// the hungover modifier is added on every hit.
				if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_ALCOHOLISM"))
				{
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_EMPLOYEE_GOT_DRUNK");
					m_entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_ALCOHOLISM");
				}
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_HUNGOVER");
			}
		}

		public bool HasSkill(string skillDatabaseID)
		{
			return m_state.m_skillSet.HasSkill(skillDatabaseID);
		}

		public bool HasSkill(GameDBSkill gameDBSkill)
		{
			return m_state.m_skillSet.HasSkill(gameDBSkill);
		}

		/// <summary>
		/// Returns on the first skill held; an empty array yields false.
		/// </summary>
		public bool HasAnySkill(DatabaseEntryRef<GameDBSkill>[] skills)
		{
			foreach(DatabaseEntryRef<GameDBSkill> skill in skills)
			{
				if(m_state.m_skillSet.HasSkill(skill.Entry))
				{
					return true;
				}
			}

			return false;
		}

		public float GetSkillLevel(string skillDatabaseID)
		{
			return m_state.m_skillSet.GetSkillLevel(skillDatabaseID);
		}

		public float GetSkillLevel(GameDBSkill gameDBSkill)
		{
			return m_state.m_skillSet.GetSkillLevel(gameDBSkill);
		}

		/// <summary>
		/// The raw points go to the skill unscaled, and the same raw points then go through
		/// AddExperiencePoints, which applies the leveling rate and perks.
		/// </summary>
		public void AddSkillPoints(string skillDatabaseID, int points)
		{
			Skill skill = m_state.m_skillSet.GetSkill(Database.Instance.GetEntry<GameDBSkill>(skillDatabaseID));
			skill.AddPoints(points, m_entity);
			AddExperiencePoints(points);
		}

		public void AddSkillPointsToMainQualification(int points)
		{
			// Index 0 of the qualifications is treated as the main qualification, so at least one
			// must exist.
			m_state.m_skillSet.m_qualifications[0].AddPoints(points, m_entity);
			AddExperiencePoints(points);
		}

		/// <summary>
		/// Scales points by the LEVELING_RATE_PERCENT tweakable and adjusts them for learner perks.
		/// It raises the level at most once per call.
		/// </summary>
		public AddExperienceResult AddExperiencePoints(int points)
		{
			float multiplier = Database.Instance.GetEntry<GameDBTweakableFloat>("LEVELING_RATE_PERCENT").Value / 100.0f;

			if(m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_LEARNER"))
			{
				// Truncation happens before the perk factor. With a rate of 150 and 100 points,
				// (int)150 * 110 / 100 gives 165, and the slow learner gets 135.
				m_state.m_points += (int)(points * multiplier) * 110 / 100;
			}
			else if(m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW_LEARNER"))
			{
				m_state.m_points += (int)(points * multiplier) * 90 / 100;
			}
			else
			{
				m_state.m_points += (int)(points * multiplier);
			}

			// Doctors cap at level 5 and everyone else at 3, matching the lengths of the
			// localization tables below.
			int maxLevelsAllowedForDepartment = m_entity.GetComponent<BehaviorDoctor>() != null ? 5 : 3;

			// Only one level per call: with 950 points, 400 is taken off and 550 carries over. At
			// the cap, points keep accumulating without a level-up.
			if (m_state.m_points >= GetPointsNeededForNextLevel() && m_state.m_level<maxLevelsAllowedForDepartment)
			{
				m_state.m_points = m_state.m_points - GetPointsNeededForNextLevel();
				m_state.m_level++;
				// This flag triggers the loyal-perk salary cut in ComputeSalary.
				m_state.m_leveledUpAfterHire = true; 

				if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_FAST_LEARNER"))
				{
					m_entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_FAST_LEARNER");
				}
				if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_SLOW_LEARNER"))
				{
					m_entity.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_SLOW_LEARNER");
				}

				string msgID = "NOTIF_CHARACTER_LEVELED_UP";

				if(m_state.m_level == 2)
				{
					msgID = "NOTIF_CHARACTER_LEVELED_UP_FIRST_SPECIALIZATION";
				}
				else if(m_state.m_level == 4 && m_entity.GetComponent<BehaviorDoctor>() != null)
				{
					msgID = "NOTIF_CHARACTER_LEVELED_UP_SECOND_SPECIALIZATION";
				}

				// Doctors get any missing specialization: the first once above level 1, and the
				// second once above level 3, based on the department type.
				if (m_entity.GetComponent<BehaviorDoctor>() != null)
				{
					if (m_state.m_level > 1 && m_state.m_skillSet.m_specialization1 == null)
					{
						m_state.m_skillSet.AddFirstSpecialization();
					}
					if (m_state.m_level > 3 && m_state.m_skillSet.m_specialization1 != null && m_state.m_skillSet.m_specialization2 == null)
					{
						m_state.m_skillSet.AddSecondSpecialization(m_state.m_department.GetEntity().GetDepartmentType(), 1.0f);
					}
				
					if (m_entity.GetComponent<Behavior>().IsBookmarked())
					{
						// The tables are indexed by the new level, with "NONE" at index 0 so that
						// level n maps to entry n.
						NotificationManager.GetInstance().AddMessage(m_entity, msgID, StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsDoctor[m_state.m_level]));
					}
				}
				else if (m_entity.GetComponent<BehaviorNurse>() != null)
				{
					if (m_entity.GetComponent<Behavior>().IsBookmarked())
					{
						NotificationManager.GetInstance().AddMessage(m_entity, msgID, StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsNurse[m_state.m_level]));
					}
				}
				
				else if (m_entity.GetComponent<BehaviorLabSpecialist>() != null)
				{
					if (m_entity.GetComponent<Behavior>().IsBookmarked())
					{
						NotificationManager.GetInstance().AddMessage(m_entity, msgID, StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsLabSpecialist[m_state.m_level]));
					}
				}
				
				else if (m_entity.GetComponent<BehaviorJanitor>() != null)
				{
					if (m_entity.GetComponent<Behavior>().IsBookmarked())
					{
						NotificationManager.GetInstance().AddMessage(m_entity, msgID, StringTable.GetInstance().GetLocalizedText(sm_levelLocalizationIDsJanitor[m_state.m_level]));
					}
				}
				else
				{
					// Employees without one of the four behaviours are notified whether or not
					// they are bookmarked.
					NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_CHARACTER_LEVELED_UP", "TODO");
				}

				return AddExperienceResult.LEVEL_UP;
			}

			return AddExperienceResult.NONE;
		}

		/// <summary>
		/// Every level costs a flat 400 points.
		/// </summary>
		public int GetPointsNeededForNextLevel()
		{
			return 400;
		}

		public float GetFirstQualificationLevel()
		{
			return m_state.m_skillSet.GetFirstQualificationLevel();
		}

		/// <summary>
		/// A GOOD_BOSS supervisor unlocks the achievement on each call, is revealed, and replaces
		/// HAS_BOSS with GOOD_BOSS on this employee. Any supervisor removes NO_BOSS.
		/// </summary>
		public void CheckBossModifiers()
		{
			Entity boss = m_entity.GetComponent<EmployeeComponent>().m_state.m_supervisor != null ? m_entity.GetComponent<EmployeeComponent>().m_state.m_supervisor.GetEntity() : null;
			if (boss != null)
			{
				if (boss.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GOOD_BOSS"))
				{
					AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_RIGHT_BOSS"));

					if(boss.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_GOOD_BOSS"))
					{
						boss.GetComponent<PerkComponent>().m_perkSet.RevealPerk("PERK_GOOD_BOSS");
					}
					if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_HAS_BOSS"))
					{
						m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_HAS_BOSS");
					}
					m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_GOOD_BOSS");
				}
				else
				{
					m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_HAS_BOSS");
				}
				if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NO_BOSS"))
				{
					m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NO_BOSS");
				}
			}
			else if(m_entity.GetComponent<Behavior>().GetDepartment().m_departmentPersistentData.m_departmentType.Entry != Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
			{
				if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_HAS_BOSS"))
				{
					m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_HAS_BOSS");
				}
				if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_GOOD_BOSS"))
				{
					m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_GOOD_BOSS");
				}
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NO_BOSS");
			}
		}

		/// <summary>
		/// The depressed modifier is added on every call, while the perk is revealed only while it
		/// is still hidden.
		/// </summary>
		public void CheckMoodModifiers(bool isBookmarked)
		{
			//Depressed
			if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DEPRESSED"))
			{
				if (m_entity.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_DEPRESSED"))
				{
					m_entity.GetComponent<PerkComponent>().RevealPerk("PERK_DEPRESSED", isBookmarked);
				}
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DEPRESSED");
			}
		}

		/// <summary>
		/// Gives NICE_ENVIRONMENT if a free decoration-tagged object is found in the home room, and
		/// UGLY_ENVIRONMENT otherwise, removing the opposite modifier first. Nothing changes
		/// without a home room.
		/// </summary>
		public void CheckRoomSatisfactionBonuses()
		{
			EmployeeComponent employeeComponent = m_entity.GetComponent<EmployeeComponent>();
			if (employeeComponent.m_state.m_homeRoom != null)
			{
				TileObject tileObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(m_entity, null, m_entity.GetComponent<GridComponent>().GetGridPosition(), employeeComponent.m_state.m_homeRoom.GetEntity(), "decoration", AccessRights.STAFF, false);
				if (tileObject != null)
				{
					if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT"))
					{
						m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
					}
					m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
				}
				else
				{
					if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT"))
					{
						m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_ENVIRONMENT");
					}
					m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_UGLY_ENVIRONMENT");
				}
			}
		}

		/// <summary>
		/// Takes the desk's room when a live desk exists. Otherwise it takes the room the walker is
		/// in, but only if that room's equipment is OK, and keeps the old home room if not.
		/// </summary>
		public void UpdateHomeRoom()
		{
			if (m_state.m_workDesk != null && m_state.m_workDesk.GetEntity() != null)
			{
				m_state.m_homeRoom = MapScriptInterface.Instance.GetRoomAt(m_state.m_workDesk.GetEntity().m_state.m_position, m_state.m_workDesk.GetEntity().m_state.m_floorIndex);
			}
			else
			{
				Room room = MapScriptInterface.Instance.GetRoomAt(m_entity.GetComponent<WalkComponent>());
				if (room != null && room.GetEquipmentOk())
				{
					m_state.m_homeRoom = room;
				}
			}
		}

		/// <summary>
		/// Removes the employee from the old department before the reference changes, so an old
		/// department must exist.
		/// </summary>
		public void SwitchDepartment(Department department)
		{
			m_state.m_department.GetEntity().RemoveCharacter(m_entity);
			m_state.m_department = department;
			m_state.m_department.GetEntity().AddCharacter(m_entity);
		}

		/// <summary>
		/// An employee counts as idle when the home room is a common room.
		/// </summary>
		public bool IsIdleEmployee()
		{
			GameDBRoomType gameDBRoomType = Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_COMMON_ROOM");
			return m_state.m_homeRoom.GetEntity() != null && m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType == gameDBRoomType;
		}

		/// <summary>
		/// An employee with no home room counts as a clinic employee.
		/// </summary>
		public bool IsClinicEmployee()
		{
			return m_state.m_homeRoom == null || m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients;
		}

		public bool HasValidHomeRoom()
		{
			return m_state.m_homeRoom != null && m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK;
		}

		public GameDBRoomType GetHomeRoomType()
		{
			if (m_state.m_homeRoom == null)
			{
				return null;
			}
			return m_state.m_homeRoom.GetEntity().m_roomPersistentData.m_roomType.Entry;
		}

		/// <summary>
		/// m_fired guards the effects, so repeated calls notify, speak and count only once.
		/// </summary>
		public void GetFired()
		{
			if (!m_state.m_fired)
			{
				m_state.m_fired = true;
				NotificationManager.GetInstance().AddMessage(m_entity, "NOTIF_CHARACTER_FIRED");
				m_entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FIRED", 10.0f);
				m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_FIRED");
				PlayerStatistics.Instance.IncrementStatistic("STAT_FIRE", 1);
			}
		}

		public bool IsFired()
		{
			return m_state.m_fired;
		}

		public int GetRoleCount()
		{
			return m_cachedRoleCount;
		}

		/// <summary>
		/// False when there is no personal info component, when the occupation is null, or when no
		/// allowed occupation matches.
		/// </summary>
		public bool HasOccupationForRole(GameDBEmployeeRole employeeRole)
		{
			if (m_entity.GetComponent<CharacterPersonalInfoComponent>() != null)
			{
				GameDBOccupation occupation = m_entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry;
				if (occupation != null)
				{
					foreach (DatabaseEntryRef<GameDBOccupation> allowedOccupation in employeeRole.AllowedOccupations)
					{
						if (allowedOccupation.Entry == occupation)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// A null RequiredSkills means no requirement, while an empty array fails, because
		/// HasAnySkill returns false on it.
		/// </summary>
		public bool HasSkillForRole(GameDBEmployeeRole employeeRole)
		{
			if (employeeRole.RequiredSkills == null || HasAnySkill(employeeRole.RequiredSkills))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Restricts only OnlyHospitalization roles, which need an on-call room or a nurses station
		/// as the home room. Without a home room entity, every role passes.
		/// </summary>
		public bool HasWorkspaceForRole(GameDBEmployeeRole employeeRole)
		{
			if (m_state.m_homeRoom.GetEntity() != null)
			{
				bool hospitalization = GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM") || GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_NURSES_STATION");
				if (employeeRole.OnlyHospitalization && !hospitalization)
				{
					return false;
				}
			}
			return true;
		}

		public bool HasRole(GameDBEmployeeRole employeeRole)
		{
			return ((int)m_state.m_allowedRolesFlags & employeeRole.FlagBit) != 0;
		}

		/// <summary>
		/// ORs the bits in or masks them out, so a value with several bits changes them all.
		/// </summary>
		public void SetAllowedRole(uint flagBit, bool allowed)
		{
			if(allowed)
			{
				m_state.m_allowedRolesFlags |= flagBit;
			}
			else
			{
				m_state.m_allowedRolesFlags &= ~flagBit;
			}
		}

		/// <summary>
		/// Clears every role bit, then re-enables roles that match the occupation and the skills.
		/// AlwaysChecked roles stay cleared. Unlike CacheRoleCount it ignores the workspace and
		/// leaves the cached count unchanged. The department is revalidated after each enabled
		/// role.
		/// </summary>
		public void ResetRoles()
		{
			foreach (GameDBEmployeeRole employeeRole in Database.Instance.GetEntries<GameDBEmployeeRole>())
			{
				SetAllowedRole(employeeRole.FlagBit, false);

				if (HasOccupationForRole(employeeRole) && !employeeRole.AlwaysChecked)
				{
					if (employeeRole.RequiredSkills == null || HasAnySkill(employeeRole.RequiredSkills))
					{
						SetAllowedRole(employeeRole.FlagBit, true);
						m_entity.GetComponent<Behavior>().GetDepartment().Validate();
					}
				}
			}
		}

		/// <summary>
		/// The base is satisfaction * 0.5 + 50, so a satisfaction of 40 gives 70. Perks then add or
		/// subtract by shift, and the night-owl and early-bird perks cancel each other.
		/// </summary>
		private float GetEfficiencyPercent()
		{
			float value = m_entity.GetComponent<MoodComponent>().GetTotalSatisfaction() * 0.5f + 50.0f;

			PerkComponent perkComponent = m_entity.GetComponent<PerkComponent>();
			
			if (perkComponent.m_perkSet.HasPerk("PERK_GOOD_BOSS"))
			{
				value += 5.0f;
			}

			if (perkComponent.m_perkSet.HasPerk("PERK_NIGHT_OWL"))
			{
				if (m_state.m_shift == Shift.DAY)
				{
					value -= 20.0f;
				}
				else
				{
					value += 20.0f;
				}
			}

			if (perkComponent.m_perkSet.HasPerk("PERK_EARLY_BIRD"))
			{
				if (m_state.m_shift == Shift.DAY)
				{
					value += 20.0f;
				}
				else
				{
					value -= 20.0f;
				}
			}
			return value;
		}

		/// <summary>
		/// Divides 100 by the percent: 80% gives 1.25 and 125% gives 0.8. A percent of 0 gives
		/// positive infinity under float division.
		/// </summary>
		public float GetEfficiencyTimeMultiplier()
		{
			return 100.0f / GetEfficiencyPercent();
		}

		public float GetAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills)
		{
			return m_state.m_skillSet.GetAnyApplicableSkillLevel(requiredSkills);
		}

		public void AddPointsToAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills, int value)
		{
			m_state.m_skillSet.AddPointsToAnyApplicableSkillLevel(requiredSkills, value, m_entity);
		}

		public static string[] sm_levelLocalizationIDsDoctor =
		{
			"NONE",
			"DOCTOR_LEVEL_1",
			"DOCTOR_LEVEL_2",
			"DOCTOR_LEVEL_3",
			"DOCTOR_LEVEL_4",
			"DOCTOR_LEVEL_5"
		};

		public static string[] sm_levelLocalizationIDsNurse =
		{
			"NONE",
			"NURSE_LEVEL_1",
			"NURSE_LEVEL_2",
			"NURSE_LEVEL_3"
		};

		public static string[] sm_levelLocalizationIDsLabSpecialist =
		{
			"NONE",
			"LAB_SPECIALIST_LEVEL_1",
			"LAB_SPECIALIST_LEVEL_2",
			"LAB_SPECIALIST_LEVEL_3"
		};

		public static string[] sm_levelLocalizationIDsJanitor =
		{
			"NONE",
			"JANITOR_LEVEL_1",
			"JANITOR_LEVEL_2",
			"JANITOR_LEVEL_3"
		};
	}
}
