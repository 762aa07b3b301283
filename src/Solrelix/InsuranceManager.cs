/*
 * Holds the game's insurance companies and records which room types and events are locked, and
 * drives the daily patient cycle through those companies. InsuranceManagerPersistentData is the
 * XML-serialized state: a list of InsuranceCompany objects built from the database plus two lock
 * maps. InsuranceManager owns one instance of it, building a fresh one in Reset or adopting a
 * loaded one in SetPersistentData. Each day start recounts and recycles patients for every
 * company, then, if the hospital accepts patients, checks requirements and respawns patients for
 * visible companies. The objective-list methods walk the visible companies with the same
 * conditions in the same order, so their indexes agree.
 */
using GLib;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// Serialized through System.Xml.Serialization. The parameterless constructor leaves every
    /// field unset for the loader to fill, and SetPersistentData fills in the company list and any
    /// lock map that is missing.
    /// </summary>
    [XmlRoot]
    public class InsuranceManagerPersistentData
    {
        public List<InsuranceCompany> m_insuranceCompanies;

        /// <summary>
        /// Maps each room type to its locked flag, where true means locked. IsRoomLocked adds room
        /// types that are missing from the map on demand.
        /// </summary>
        public FakeMap<GameDBPointer<GameDBRoomType>, bool> m_lockedRooms;

        /// <summary>
        /// Maps each event to its locked flag. Every event starts locked, and IsEventLocked adds
        /// untracked events as locked.
        /// </summary>
        public FakeMap<GameDBPointer<GameDBEvent>, bool> m_lockedEvents;

        public int m_rewardedGreatInterns;

        public bool m_ambulancesUnlocked;

        public InsuranceManagerPersistentData()
        {
            

        }
        /// <summary>
        /// Creates the list if it is null, then adds one company for each database insurance
        /// company not yet present, matching each company's pointer Entry against the database
        /// entry. Existing companies keep their state, so on loaded data this only appends
        /// companies missing from the save. Only newly added companies take HiddenByDefault.
        /// </summary>
        public void AddInsuranceCompanies()
        {
            if (this.m_insuranceCompanies == null)
            {
                this.m_insuranceCompanies = new List<InsuranceCompany>();
            }
            foreach (GameDBInsuranceCompany gameDBInsuranceCompany in Database.Instance.GetEntries<GameDBInsuranceCompany>())
            {
                bool found = false;
                foreach (InsuranceCompany insuranceCompany in this.m_insuranceCompanies)
                {
                    if (insuranceCompany.m_gameDBInsuranceCompany.Entry == gameDBInsuranceCompany)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    this.m_insuranceCompanies.Add(new InsuranceCompany(gameDBInsuranceCompany));
                    this.GetInsuranceCompany(gameDBInsuranceCompany).SetHidden(gameDBInsuranceCompany.HiddenByDefault);
                }
            }
        }


        /// <summary>
        /// Finds the company whose pointer equals the given entry. If none does, a new company is
        /// appended and returned, so unlike InsuranceManager.GetInsuranceCompany this never returns
        /// null.
        /// </summary>
        public InsuranceCompany GetInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            foreach (InsuranceCompany insuranceCompany in this.m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany == gameDBInsuranceCompany)
                {
                    return insuranceCompany;
                }
            }
            InsuranceCompany insuranceCompany2 = new InsuranceCompany(gameDBInsuranceCompany);
            this.m_insuranceCompanies.Add(insuranceCompany2);
            return insuranceCompany2;
        }

        /// <summary>
        /// Replaces the room lock map with one entry per database room type, each set to that
        /// type's LockedByDefault.
        /// </summary>
        public void AddLockedRooms()
        {
            this.m_lockedRooms = new FakeMap<GameDBPointer<GameDBRoomType>, bool>();
            foreach (GameDBRoomType gameDBRoomType in Database.Instance.GetEntries<GameDBRoomType>())
            {
                this.m_lockedRooms.Put(gameDBRoomType, gameDBRoomType.LockedByDefault);
            }
        }

        /// <summary>
        /// Replaces the event lock map, marking every database event as locked.
        /// </summary>
        public void AddLockedEvents()
        {
            this.m_lockedEvents = new FakeMap<GameDBPointer<GameDBEvent>, bool>();

            foreach (GameDBEvent gameDBEvent in Database.Instance.GetEntries<GameDBEvent>())
            {
                this.m_lockedEvents.Put(gameDBEvent, true);
            }
        }

        /// <summary>
        /// Marks every database room type as unlocked, adding entries for any that are not yet
        /// tracked.
        /// </summary>
        public void DEBUG_UnlockRooms()
        {
            foreach (GameDBRoomType gameDBRoomType in Database.Instance.GetEntries<GameDBRoomType>())
            {
                this.m_lockedRooms.Put(gameDBRoomType, false);
            }
        }
    }

    /// <summary>
    /// Single entity that wraps InsuranceManagerPersistentData. Its Update override is empty, so
    /// all work runs through explicit calls such as OnDayStart and
    /// UpdateInsuranceCompanyRequirementsAndObjectives.
    /// </summary>
    public class InsuranceManager : Entity
    {
        /// <summary>
        /// Built during static initialization, and its constructor's Reset reads insurance
        /// companies, room types and events from Database.Instance.
        /// </summary>
        private static readonly InsuranceManager sm_instance = new InsuranceManager();

        public static InsuranceManager Instance
        {
            get
            {
                return sm_instance;
            }
        }

        /// <summary>
        /// All saveable state. GetPersistentData hands this object out, and SetPersistentData
        /// replaces it.
        /// </summary>
        public InsuranceManagerPersistentData m_state;

        public InsuranceManager()
        {
            this.Reset();
        }
        public override void Update(int updateCount, float deltaTime)
        {

        }

        /// <summary>
        /// Starts from fresh state: every database company (hidden according to HiddenByDefault),
        /// room locks from LockedByDefault, and every event locked.
        /// </summary>
        public void Reset()
        {
            this.m_state = new InsuranceManagerPersistentData();
            this.m_state.AddInsuranceCompanies();
            this.m_state.AddLockedRooms();
            this.m_state.AddLockedEvents();
        }

        public override object GetPersistentData()
        {
            return this.m_state;
        }

        /// <summary>
        /// Adopts loaded state and brings it in line with the current database. Companies added
        /// since the save are appended, and a lock map that is null or empty is rebuilt from
        /// defaults.
        /// </summary>
        public void SetPersistentData(InsuranceManagerPersistentData persistentData)
        {
            this.m_state = persistentData;
            this.m_state.AddInsuranceCompanies();

            if (this.m_state.m_lockedRooms == null || this.m_state.m_lockedRooms.Count == 0)
            {
                this.m_state.AddLockedRooms();
            }
            if (this.m_state.m_lockedEvents == null || this.m_state.m_lockedEvents.Count == 0)
            {
                this.m_state.AddLockedEvents();
            }

            // Room types not locked by default are dropped from the map. A later IsRoomLocked call
            // re-adds such a room with LockedByDefault, which is false for these types, so they
            // read as unlocked whatever the save held.
            foreach (GameDBRoomType gameDBRoomType in Database.Instance.GetEntries<GameDBRoomType>())
            {
                if (!gameDBRoomType.LockedByDefault)
                {
                    this.m_state.m_lockedRooms.Remove(gameDBRoomType);
                }
            }
        }

        /// <summary>
        /// Releases patients for every company before spawning new ones. Spawning is skipped when
        /// MapScriptInterface reports that the hospital does not accept patients.
        /// </summary>
        public void OnDayStart()
        {
            this.ReleasePatients();
            if (MapScriptInterface.Instance.HospitalAcceptsPatients())
            {
                this.SpawnPatients();
            }
        }

        /// <summary>
        /// Checks unlock requirements for visible companies only; hidden companies are left as they
        /// are.
        /// </summary>
        public void UpdateInsuranceCompanies(InsuranceCheckMode insuranceCheckMode)
        {
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (!insuranceCompany.m_hidden)
                {
                    insuranceCompany.CheckRequirements(insuranceCheckMode);
                }
            }
        }

        /// <summary>
        /// Contracts every company marked AlwaysAvailable, whether hidden or not, and recalculates
        /// its patient counts.
        /// </summary>
        public void ContractInsuranceCompanies()
        {
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany.Entry.AlwaysAvailable)
                {
                    insuranceCompany.SetContracted(true);
                    insuranceCompany.CalculatePatientCounts();
                }
            }
        }

        /// <summary>
        /// Ends every contract, including always-available ones, then recounts and respawns
        /// patients for each company.
        /// </summary>
        public void UnContractInsuranceCompanies()
        {
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                insuranceCompany.SetContracted(false);
                insuranceCompany.CalculatePatientCounts();
                insuranceCompany.RespawnPatients();
            }
        }

        /// <summary>
        /// The company must be in the list, because GetInsuranceCompany returns null otherwise and
        /// these calls would throw a NullReferenceException.
        /// </summary>
        public void ContractInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            this.GetInsuranceCompany(gameDBInsuranceCompany).SetContracted(true);
            this.GetInsuranceCompany(gameDBInsuranceCompany).CalculatePatientCounts();
        }

        /// <summary>
        /// Only visible, always-available companies recount and respawn their immobile patients.
        /// </summary>
        public void RespawnImmobilePatients()
        {
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany.Entry.AlwaysAvailable && !insuranceCompany.m_hidden)
                {
                    insuranceCompany.CalculatePatientCounts();
                    insuranceCompany.RespawnImmobilePatients();
                }
            }
        }

        /// <summary>
        /// Every company recounts first and then every company recycles, so all counts are computed
        /// before any recycling. Hospital.Validate runs after both passes.
        /// </summary>
        private void ReleasePatients()
        {
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                insuranceCompany.CalculatePatientCounts();
            }
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                insuranceCompany.RecyclePatients(false);
            }
            Hospital.Instance.Validate();
        }

        /// <summary>
        /// Runs an immediate requirement check, then recounts and respawns patients for every
        /// visible company. Contract state is not checked in this method.
        /// </summary>
        public void SpawnPatients()
        {
            this.UpdateInsuranceCompanies(InsuranceCheckMode.IMMEDIATE);

            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (!insuranceCompany.m_hidden)
                {
                    insuranceCompany.CalculatePatientCounts();
                    insuranceCompany.RespawnPatients();
                }
            }
        }

        /// <summary>
        /// Matches by DatabaseID and returns null when no company matches.
        /// ContractInsuranceCompany, HideInsuranceCompany and UnhideInsuranceCompany depend on a
        /// match being found.
        /// </summary>
        public InsuranceCompany GetInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (insuranceCompany.m_gameDBInsuranceCompany.Entry.DatabaseID.Equals(gameDBInsuranceCompany.DatabaseID))
                {
                    return insuranceCompany;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks at random among companies that spawned at least one immobile patient today.
        /// UnityEngine.Random.Range with int bounds excludes the upper bound, so with two
        /// candidates the index is 0 or 1. With no candidates it falls back to the first company,
        /// which requires a non-empty list.
        /// </summary>
        public InsuranceCompany GetRandomImmobileCompany()
        {
            List<InsuranceCompany> immobiles = new List<InsuranceCompany>();
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if(insuranceCompany.m_immobileSpawnedToday > 0)
                    immobiles.Add(insuranceCompany);
            }
            if(immobiles.Count > 0)
                return immobiles[Random.Range(0, immobiles.Count)];
            return this.m_state.m_insuranceCompanies[0];
        }

        /// <summary>
        /// IMMEDIATE refreshes the hospital's current statistics first so that the checks see
        /// up-to-date numbers, while other modes use the statistics as they stand. Requirements are
        /// checked before objectives, and objectives are checked only for visible companies.
        /// </summary>
        public void UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode insuranceCheckMode = InsuranceCheckMode.IMMEDIATE)
        {
            if (insuranceCheckMode == InsuranceCheckMode.IMMEDIATE)
            {
                Hospital.Instance.UpdateCurrentStatistics();
            }
            Debug.Log("Checking insurance objectives, statistics: " + Hospital.Instance.m_state.m_dailyStatistics);
            this.UpdateInsuranceCompanies(insuranceCheckMode);

            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (!insuranceCompany.m_hidden)
                {
                    if (insuranceCompany.IsContracted() || insuranceCompany.m_gameDBInsuranceCompany.Entry.AlwaysAvailable) // contractible always allowed missions
                    {
                        insuranceCompany.CheckObjectives(insuranceCheckMode);
                    }
                }
            }
        }

        /// <summary>
        /// A tracked room returns its stored flag. An untracked non-null room is added with its
        /// LockedByDefault value and a warning, then read back. A null room type that is not
        /// tracked gives false.
        /// </summary>
        public bool IsRoomLocked(GameDBRoomType roomType)
        {
            if (this.m_state.m_lockedRooms.ContainsKey(roomType))
            {
                return this.m_state.m_lockedRooms[roomType];
            }

            if (roomType != null)
            {
                Debug.LogWarning("Room " + roomType.DatabaseID + " was not tracked as locked/unlocked, fixed!");
                this.m_state.m_lockedRooms.Put(roomType, roomType.LockedByDefault);
                return this.m_state.m_lockedRooms[roomType];
            }
            return false;
        }

        /// <summary>
        /// Changes only room types already in the map. Untracked ones are ignored here and get
        /// their default when IsRoomLocked next adds them.
        /// </summary>
        public void UnlockRoom(GameDBRoomType roomType)
        {
            if (this.m_state.m_lockedRooms.ContainsKey(roomType))
            {
                this.m_state.m_lockedRooms.Put(roomType, false);
            }
        }

        /// <summary>
        /// Changes only events already in the map, and IsEventLocked later adds any untracked event
        /// as locked.
        /// </summary>
        public void UnlockEvent(GameDBEvent eventType)
        {
            if (this.m_state.m_lockedEvents.ContainsKey(eventType))
            {
                this.m_state.m_lockedEvents.Put(eventType, false);
            }
        }

        /// <summary>
        /// Unlike a room, an untracked event is always added as locked (true), with no per-event
        /// default.
        /// </summary>
        public bool IsEventLocked(GameDBEvent eventType)
        {
            if (this.m_state.m_lockedEvents.ContainsKey(eventType))
            {
                return this.m_state.m_lockedEvents[eventType];
            }

            if (eventType != null)
            {
                Debug.LogWarning("Event " + eventType.DatabaseID + " was not tracked as locked/unlocked, fixed!");
                this.m_state.m_lockedEvents.Put(eventType, true);
                return this.m_state.m_lockedEvents[eventType];
            }
            return false;
        }

        /// <summary>
        /// Each visible company can count twice: once while it is not yet available and its first
        /// requirement is not hidden, and once while it is contracted with objectives left
        /// (m_activeObjective below Objectives.Length). For example, one visible unavailable
        /// company with a shown first requirement plus one contracted company on objective 1 of 3
        /// gives 2.
        /// </summary>
        public int GetActiveObjectiveCount()
        {
            int count = 0;
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (!insuranceCompany.m_hidden)
                {
                    if (!insuranceCompany.IsAvailable() && !insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0].Hidden)
                    {
                        count++;
                    }
                    if (insuranceCompany.IsContracted() && insuranceCompany.m_activeObjective < insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives.Length)
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Returns the entry at the given index in the walk that GetActiveObjectiveCount counts:
        /// the first requirement for a company not yet available, or the active objective's
        /// requirement for a contracted one. In the two-company example, index 0 gives the first
        /// company's Requirements[0] and index 1 the second's current objective requirement. An
        /// index past the end gives null.
        /// </summary>
        public GameDBInsuranceCompanyRequirement GetObjectiveRequirement(int index)
        {
            int currentIndex = 0;
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (!insuranceCompany.m_hidden)
                {
                    if (!insuranceCompany.IsAvailable() && !insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0].Hidden)
                    {
                        if (currentIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0];
                        }
                        else
                        {
                            currentIndex++;
                        }
                    }
                    if (insuranceCompany.IsContracted() && insuranceCompany.m_activeObjective < insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives.Length)
                    {
                        if (currentIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives[insuranceCompany.m_activeObjective].Requirement;
                        }
                        else
                        {
                            currentIndex++;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Walks the same entries as GetObjectiveRequirement but returns the company's IconIndex,
        /// and returns 119 for an index past the end. These three methods must keep identical
        /// conditions and order, or the counts, requirements and icons stop lining up.
        /// </summary>
        public int GetInsuranceCompanyIcon(int index)
        {
            int currentIndex = 0;
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (!insuranceCompany.m_hidden)
                {
                    if (!insuranceCompany.IsAvailable() && !insuranceCompany.m_gameDBInsuranceCompany.Entry.Requirements[0].Hidden)
                    {
                        if (currentIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.IconIndex;
                        }
                        else
                        {
                            currentIndex++;
                        }
                    }
                    if (insuranceCompany.IsContracted() && insuranceCompany.m_activeObjective < insuranceCompany.m_gameDBInsuranceCompany.Entry.Objectives.Length)
                    {
                        if (currentIndex == index)
                        {
                            return insuranceCompany.m_gameDBInsuranceCompany.Entry.IconIndex;
                        }
                        else
                        {
                            currentIndex++;
                        }
                    }
                }
            }

            return 119;
        }

        /// <summary>
        /// Hides every company, including always-available ones.
        /// </summary>
        public void HideAllInsuranceCompanies()
        {
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                insuranceCompany.SetHidden(true);
            }
        }

        public void HideInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            this.GetInsuranceCompany(gameDBInsuranceCompany).SetHidden(true);
        }

        public void UnhideInsuranceCompany(GameDBInsuranceCompany gameDBInsuranceCompany)
        {
            this.GetInsuranceCompany(gameDBInsuranceCompany).SetHidden(false);
        }

        /// <summary>
        /// Sums the mobile and immobile patients spawned today by visible, contracted companies.
        /// </summary>
        public int GetSpawnedPatientCount()
        {
            int total = 0;
            foreach (InsuranceCompany insuranceCompany in this.m_state.m_insuranceCompanies)
            {
                if (!insuranceCompany.m_hidden)
                {
                    if (insuranceCompany.IsContracted())
                    {
                        total += insuranceCompany.m_patientsSpawnedToday + insuranceCompany.m_immobileSpawnedToday;
                    }
                }
            }

            return total;
        }
    }
}
