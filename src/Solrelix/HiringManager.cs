/*
 * Keeps a pool of generated job candidates (doctors, nurses, janitors, lab specialists) for each
 * hospital department, and turns a chosen candidate into a placed employee. Reset builds one empty
 * pool per database department. GenerateAvailableCharacters tops each pool up to the configured
 * size, and OnDayStart and Hire refill pools after they change. A caller sets HiredCharacter to a
 * pool entity before calling Hire, which places it, dresses it, removes it from its pool and
 * clears the field. CreateEntityListSave flattens every pool into one entity list, and Load
 * rebuilds the pools by reading each entity's department and behavior component.
 */
using GLib;
using System;
using UnityEngine;

namespace Solrelix
{
    public class HiringManager
    {
        #region singleton
        /// <summary>
        /// Initializing this instance runs Reset, which reads the department entries from
        /// Database.Instance, so the database must be readable before the singleton is first used.
        /// </summary>
        static readonly HiringManager sm_instance = new HiringManager();
        public static HiringManager Instance
        {
            get
            {
                return sm_instance;
            }
        }
        #endregion

        /// <summary>
        /// Candidate that Hire will place. Hire dereferences it without a null check and sets it
        /// back to null when done, so it must be set through HiredCharacter before every Hire call.
        /// </summary>
        private Entity m_hiredCharacter = null;

        /// <summary>
        /// Candidate pools keyed by department. Reset creates an entry for every database
        /// department, and this class indexes the map without ContainsKey checks everywhere except
        /// the first pass of Reset.
        /// </summary>
        public FakeMap<GameDBPointer<GameDBDepartment>, AvailableCharacters> m_availableCharacters;

        public EntityIDPointer<TileObject> m_workspace;
        /// <summary>
        /// Copied into the employee state of each character placed by Hire.
        /// </summary>
        public Shift m_shift;

        private HiringManager()
        {
            Reset();
        }

        /// <summary>
        /// Destroys the entities and portraits of existing pools, then replaces the whole map with
        /// one empty AvailableCharacters per database department. On the first call, from the
        /// constructor, the map is still null, so the destroy pass does nothing.
        /// </summary>
        public void Reset()
        {
            foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>())
            {
                if (m_availableCharacters != null && m_availableCharacters.ContainsKey(gameDBDepartment))
                {
                    DestroyAvailableCharacters(m_availableCharacters[gameDBDepartment]);
                }
            }

            // A new map is built instead of clearing the old one, so the lists that
            // DestroyAvailableCharacters left filled with destroyed entities are dropped with it.
            m_availableCharacters = new FakeMap<GameDBPointer<GameDBDepartment>, AvailableCharacters>();
            foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>())
            {
                m_availableCharacters.Put(gameDBDepartment, new AvailableCharacters());
            }
        }

        public void GenerateAllAvailableCharacters()
        {
            foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>())
            {
                GenerateAvailableCharacters(m_availableCharacters[gameDBDepartment], gameDBDepartment);
            }
        }

        /// <summary>
        /// Fills each role list of one pool up to m_numberOfCharactersForHire, creating only the
        /// missing entities. Each loop starts from the list's current count: with a setting of 3
        /// and one nurse left, two nurses are created, and a list already at 3 or more gets none.
        /// Doctors are generated only for departments with at least one SecondDoctorSpecializations
        /// entry, while nurses, janitors and lab specialists are generated for every department.
        /// </summary>
        public void GenerateAvailableCharacters(AvailableCharacters availableCharacters, GameDBDepartment gameDBDepartment)
        {
            int count = SettingsManager.Instance.m_gameSettings.m_numberOfCharactersForHire;
            if (gameDBDepartment.SecondDoctorSpecializations != null && gameDBDepartment.SecondDoctorSpecializations.Length > 0)
            {
                for (int i = availableCharacters.m_availableDoctors.Count; i < count; i++)
                {
                    // Doctor level is the department's MinDoctorLevel but never below 1, so a
                    // MinDoctorLevel of 0 gives level 1.
                    Entity entity = LopitalEntityFactory.CreateCharacterDoctor(gameDBDepartment, null, Vector2i.ZERO_VECTOR, Math.Max(1, gameDBDepartment.MinDoctorLevel));
                    // Each candidate records the department whose pool holds it. Hire and Load use
                    // this field to find that pool again.
                    entity.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
                    // The level at generation is kept as the hired level, together with a salary
                    // randomization drawn from UnityEngine.Random.Range(0f, 1f).
                    entity.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = entity.GetComponent<EmployeeComponent>().m_state.m_level;
                    entity.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
                    availableCharacters.m_availableDoctors.Add(entity);
                    // DestroyAvailableCharacters checks for this portrait slot before destroying
                    // the portrait geometry.
                    PortraitManager.Instance.CreatePortraitSlot(entity);
                }
            }
            // Nurses are created without a department argument but are still tagged with the
            // department below, like every other role.
            for (int i = availableCharacters.m_availableNurses.Count; i < count; i++)
            {
                Entity entity = LopitalEntityFactory.CreateCharacterNurse(null, Vector2i.ZERO_VECTOR);
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = entity.GetComponent<EmployeeComponent>().m_state.m_level;
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
                availableCharacters.m_availableNurses.Add(entity);
                PortraitManager.Instance.CreatePortraitSlot(entity);
            }
            for (int i = availableCharacters.m_availableJanitors.Count; i < count; i++)
            {
                Entity entity = LopitalEntityFactory.CreateCharacterJanitor(null, Vector2i.ZERO_VECTOR);
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = entity.GetComponent<EmployeeComponent>().m_state.m_level;
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
                availableCharacters.m_availableJanitors.Add(entity);
                PortraitManager.Instance.CreatePortraitSlot(entity);
            }
            for (int i = availableCharacters.m_availableLabSpecialists.Count; i < count; i++)
            {
                Entity entity = LopitalEntityFactory.CreateCharacterLabSpecialist(gameDBDepartment, null, Vector2i.ZERO_VECTOR);
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment = gameDBDepartment;
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredLevel = entity.GetComponent<EmployeeComponent>().m_state.m_level;
                entity.GetComponent<EmployeeComponent>().m_state.m_hiredSalaryRandomization = UnityEngine.Random.Range(0f, 1f);
                availableCharacters.m_availableLabSpecialists.Add(entity);
                PortraitManager.Instance.CreatePortraitSlot(entity);
            }
        }

        /// <summary>
        /// Destroys every entity in all four lists of the pool, removing its portrait geometry
        /// first when a slot exists. The lists themselves are not emptied here; Reset replaces the
        /// whole map right after calling this.
        /// </summary>
        public void DestroyAvailableCharacters(AvailableCharacters availableCharacters)
        {
            foreach (Entity entity in availableCharacters.m_availableDoctors)
            {
                if (PortraitManager.Instance.GetSlot(entity) != null)
                {
                    PortraitManager.Instance.DestroyPortraitGeometry(entity);
                }
                entity.Destroy();
            }
            foreach (Entity entity in availableCharacters.m_availableNurses)
            {
                if (PortraitManager.Instance.GetSlot(entity) != null)
                {
                    PortraitManager.Instance.DestroyPortraitGeometry(entity);
                }
                entity.Destroy();
            }
            foreach (Entity entity in availableCharacters.m_availableJanitors)
            {
                if (PortraitManager.Instance.GetSlot(entity) != null)
                {
                    PortraitManager.Instance.DestroyPortraitGeometry(entity);
                }
                entity.Destroy();
            }
            foreach (Entity entity in availableCharacters.m_availableLabSpecialists)
            {
                if (PortraitManager.Instance.GetSlot(entity) != null)
                {
                    PortraitManager.Instance.DestroyPortraitGeometry(entity);
                }
                entity.Destroy();
            }
        }

        /// <summary>
        /// For each department, runs the pool's own day-start step first and then refills the pool
        /// to full size, so any candidates that step removes are replaced the same day.
        /// </summary>
        public void OnDayStart()
        {
            foreach (GameDBDepartment gameDBDepartment in Database.Instance.GetEntries<GameDBDepartment>())
            {
                m_availableCharacters[gameDBDepartment].OnDayStart();
                GenerateAvailableCharacters(m_availableCharacters[gameDBDepartment], gameDBDepartment);
            }
        }

        public Entity HiredCharacter
        {
            get
            {
                return m_hiredCharacter;
            }
            set
            {
                m_hiredCharacter = value;
            }
        }

        /// <summary>
        /// Places HiredCharacter at the given floor and tile and makes it a working employee of the
        /// given department. The entity needs EmployeeComponent, AnimModelComponent, WalkComponent
        /// and PerkComponent. The pool it leaves is the one for its m_hiredForDepartment, which can
        /// differ from the department argument that supplies the dress code.
        /// </summary>
        public void Hire(Department department, Floor floor, Vector2i position)
        {
            m_hiredCharacter.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
            m_hiredCharacter.GetComponent<WalkComponent>().AddToHospital(position, floor);
            // The shift is set before AddCharacter, whose AddToHospital claims a workspace for it.
            m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_shift = m_shift;
            floor.AddCharacter(m_hiredCharacter);
            // Every hire is counted, and there is a second count when the character has the
            // PERK_ALCOHOLISM perk.
            PlayerStatistics.Instance.IncrementStatistic("STAT_HIRE", 1);

            if(m_hiredCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_ALCOHOLISM"))
                PlayerStatistics.Instance.IncrementStatistic("STAT_HIRE_ALCOHOLIC", 1);


            GameDBDepartment gameDBDepartment = m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_hiredForDepartment.Entry;

            m_hiredCharacter.GetComponent<EmployeeComponent>().m_state.m_workPlaceFloorIndex = floor.m_floorIndex;
            // The workplace search runs only after the character has been added to the floor and
            // given its workplace floor index.
            m_hiredCharacter.GetComponent<EmployeeComponent>().FindWorkplace();

            // The dress code starts as the clinic doctors' color, which stays in use for a
            // character with none of the four behavior components. Doctors whose home room type is
            // ROOM_TYPE_ON_CALL_ROOM get the on-call color instead, and nurses, lab specialists
            // and janitors each get their own category.
            GameDBColor dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC];
            if (m_hiredCharacter.GetComponent<BehaviorDoctor>() != null)
            {
                if (m_hiredCharacter.GetComponent<EmployeeComponent>().GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
                {
                    dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL];
                }
                else
                {
                    dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC];
                }
            }
            else if (m_hiredCharacter.GetComponent<BehaviorNurse>() != null)
            {
                dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_NURSES];
            }
            else if (m_hiredCharacter.GetComponent<BehaviorLabSpecialist>() != null)
            {
                dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_TECHNOLOGISTS];
            }
            else if (m_hiredCharacter.GetComponent<BehaviorJanitor>() != null)
            {
                dressCode = department.m_departmentPersistentData.m_dressCodes[DressCodeCategories.DRESS_CODE_JANITORS];
            }

            // Coat and pants both get the dress code's RGB, and RevertToDefaultClothes then
            // applies the changed default clothes.
            m_hiredCharacter.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(dressCode.R, dressCode.G, dressCode.B);
            m_hiredCharacter.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(dressCode.R, dressCode.G, dressCode.B);
            m_hiredCharacter.GetComponent<AnimModelComponent>().RevertToDefaultClothes();

            // The hired entity leaves its pool and the pool is refilled at once, so the pool stays
            // at the configured size after every hire.
            m_availableCharacters[gameDBDepartment].RemoveCharacter(m_hiredCharacter);
            GenerateAvailableCharacters(m_availableCharacters[gameDBDepartment], gameDBDepartment);
            m_hiredCharacter = null;

            // With the new employee in place, patient examination lists are marked dirty, the
            // department is validated, and insurance requirements and objectives are rechecked
            // immediately.
            Hospital.Instance.DirtyAllPatientExamintionLists();

            department.Validate();

            InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
        }

        /// <summary>
        /// Flattens every pool into one list, department by department in key order: doctors,
        /// nurses, janitors, then lab specialists. Neither department nor role is stored
        /// separately, because Load recovers both from each entity's m_hiredForDepartment and
        /// behavior component.
        /// </summary>
        public EntityListSave CreateEntityListSave()
        {
            EntityListSave entityListSave = new EntityListSave();
            foreach (GameDBPointer<GameDBDepartment> gameDBDepartmentPointer in m_availableCharacters.m_keys)
            {
                GameDBDepartment gameDBDepartment = gameDBDepartmentPointer.Entry;
                AvailableCharacters availableCharacters = m_availableCharacters[gameDBDepartment];
                foreach (Entity entity in availableCharacters.m_availableDoctors)
                {
                    entityListSave.m_entities.Add(new EntitySave(entity));
                }
                foreach (Entity entity in availableCharacters.m_availableNurses)
                {
                    entityListSave.m_entities.Add(new EntitySave(entity));
                }
                foreach (Entity entity in availableCharacters.m_availableJanitors)
                {
                    entityListSave.m_entities.Add(new EntitySave(entity));
                }
                foreach (Entity entity in availableCharacters.m_availableLabSpecialists)
                {
                    entityListSave.m_entities.Add(new EntitySave(entity));
                }
            }
            return entityListSave;
        }

        /// <summary>
        /// Rebuilds the pools from a save. Reset first destroys the current candidates and creates
        /// empty pools, then each saved entity is loaded onto the given floor and filed under its
        /// department and role. A null save or null entity list leaves every pool empty, and this
        /// method does not generate new candidates.
        /// </summary>
        public void Load(EntityListSave entityListSave, Floor floor)
        {
            Reset();
            if (entityListSave != null && entityListSave.m_entities != null)
            {
                foreach (EntitySave entitySave in entityListSave.m_entities)
                {
                    Entity entity = LopitalEntityFactory.LoadEntity(entitySave, floor);
                    EmployeeComponent employeeComponent = entity.GetComponent<EmployeeComponent>();
                    // An entity tagged with a department that is no longer in the database is
                    // logged and added to no pool.
                    if (employeeComponent.m_state.m_hiredForDepartment.IsDeleted)
                    {
                        Debug.LogWarning("Ignored characters for hire from a missing DPT");
                        continue;
                    }

                    // Every role flag bit is set, and the cached role count is recomputed from the
                    // new flags.
                    employeeComponent.m_state.m_allowedRolesFlags = uint.MaxValue;
                    employeeComponent.CacheRoleCount();

                    AvailableCharacters availableCharacters = m_availableCharacters[employeeComponent.m_state.m_hiredForDepartment.Entry];

                    // The role comes from the behavior component. An entity with none of the four
                    // is filed in no list but still gets a portrait slot below.
                    if (entity.GetComponent<BehaviorDoctor>() != null)
                    {
                        availableCharacters.m_availableDoctors.Add(entity);
                    }
                    else if (entity.GetComponent<BehaviorNurse>() != null)
                    {
                        availableCharacters.m_availableNurses.Add(entity);
                    }
                    else if (entity.GetComponent<BehaviorJanitor>() != null)
                    {
                        availableCharacters.m_availableJanitors.Add(entity);
                    }
                    else if (entity.GetComponent<BehaviorLabSpecialist>() != null)
                    {
                        availableCharacters.m_availableLabSpecialists.Add(entity);
                    }

                    PortraitManager.Instance.CreatePortraitSlot(entity);

                    // A specialization whose skill entry has been deleted is cleared to null, with
                    // a warning for each one.
                    if (entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1 != null && entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1.m_gameDBSkill.IsDeleted)
                    {
                        Debug.LogWarning("Deleted broken specializaiton 1");
                        entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization1 = null;
                    }
                    if (entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2 != null && entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2.m_gameDBSkill.IsDeleted)
                    {
                        Debug.LogWarning("Deleted broken specializaiton 2");
                        entity.GetComponent<EmployeeComponent>().m_state.m_skillSet.m_specialization2 = null;
                    }
                }
            }
        }
    }
}
