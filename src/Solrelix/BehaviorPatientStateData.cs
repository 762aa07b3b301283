/*
 * Holds the saved state of a patient behavior as public fields that XmlSerializer writes and
 * reads: links to staff, department, chair and waiting room, game-database entries, the current
 * state with its timers, and flags. It contains no logic.
 */
using UnityEngine;
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
    //========================================

    [XmlRootAttribute]
    public class BehaviorPatientStateData
    {
        /// <summary>
        /// Related entities are stored as EntityIDPointer values, not as direct object references,
        /// so the serialized record holds IDs.
        /// </summary>
        public EntityIDPointer<Department> m_department;
        public EntityIDPointer<Entity>  m_doctor;
        public EntityIDPointer<Entity>  m_nurse;
        public EntityIDPointer<Entity>  m_labSpecialist;
        public EntityIDPointer<Entity>  m_watchingNurse;
        public EntityIDPointer<TileObject> m_chair;
        public EntityIDPointer<Room>    m_waitingRoom;
        /// <summary>
        /// The patient's current state, with the seconds spent in it stored in the next field.
        /// </summary>
        public PatientState             m_patientState;
        public float                    m_timeInState;
        public float                    m_waitingTime;
        public float                    m_playerControlwaitingTime;
        public MedicalCondition         m_medicalCondition;
        /// <summary>
        /// Waiting-room tile reserved for the patient, in integer tile coordinates.
        /// </summary>
        public Vector2i                 m_reservedWaitingRoomTile;
        public SymptomHazard            m_priority;
        /// <summary>
        /// Fields typed GameDBPointer refer to game-database entries: room type, treatment,
        /// procedure and symptom.
        /// </summary>
        public GameDBPointer<GameDBRoomType> m_hopspitalizationRoomType;
        public bool                     m_finishedAtReception;
        public bool                     m_usedQueueMachine;
        public bool                     m_triedToSitAndFailed;
        public bool                     m_sentHome;
        public bool                     m_sentAway;
        public bool                     m_deathTriggered;
        public GameDBPointer<GameDBTreatment> m_requestedHospitalizationTreatment;
        public bool                     m_hidden;
        public float                    m_fVisitTime;
        public int                      m_moneySpent;
        public int                      m_showBoredBubble;
        public PatientControlMode       m_controlMode;
        public bool                     m_wasControled;
        public bool                     m_bookmarked;
        public bool                     m_waitingForPlayer;
        public GameDBPointer<GameDBProcedure>  m_collapseProcedure;
        public GameDBPointer<GameDBSymptom>    m_collapseSymptom;
        /// <summary>
        /// A count, kept as an int alongside the boolean outcome flag that follows.
        /// </summary>
        public int                      m_criticalCollapseCount;
        public bool                     m_willSurviveCollapse;
        public EntityIDPointer<Entity>  m_archivedPatient;
        public EntityIDPointer<Entity>  m_visitor;
        public bool                     m_waitingForBedReported;
        public bool                     m_fromReferral;
        public bool                     m_fromAmbulance;
        public bool                     m_fromLevel;
        public bool                     m_fromLevelImmortal;
        public bool                     m_untreated;
        /// <summary>
        /// The patient's event state, stored with the rest of the record.
        /// </summary>
        public PatientEventState m_eventState;
    }
}
