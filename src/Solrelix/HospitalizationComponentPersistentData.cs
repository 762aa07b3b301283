/*
 * Holds hospitalization progress as public fields with no behavior: the current state and time in
 * it, references to a treatment, a bed and monitoring objects, timers, and progress flags.
 */
using System.Collections.Generic;
using GLib;

namespace Solrelix
{
    public class HospitalizationComponentPersistentData
    {
        public HospitalizationState m_hospitalizationState;
        public float m_timeInState;
        public GameDBPointer<GameDBTreatment> m_hospitalizationTreatment;
        public EntityIDPointer<TileObject> m_bed;
        /// <summary>
        /// No initializer, so this list is null until code assigns one.
        /// </summary>
        public List<EntityIDPointer<TileObject>> m_monitoringObjects;

        public float m_elapsedHospitalizationTime;
        /// <summary>
        /// Like every numeric field here, starts at zero when the object is constructed.
        /// </summary>
        public float m_prescribedHospitalizationTime;

        public float m_playerControlwaitingTime;

        public float m_sleepTime;
        public float m_checkUpTime;
        /// <summary>
        /// Every bool below starts false until code sets it.
        /// </summary>
        public bool m_lunchReady;
        public bool m_lunchEaten;
        public bool m_finishedDoctorsRounds;
        public bool m_medicinePrescribed;
        public bool m_fluidstandMedicine;
        public bool m_bloodBag;
        public bool m_oxygenMask;
        public bool m_medicineReceived;
        public bool m_oustideRoom;
        public bool m_preemptiveExaminatioPlanned;
        public bool m_icuStabilization;
        public bool m_traumaStabilization;
        public bool m_waitingForBedReported;
        public bool m_unclearDepartmentReported;
        public bool m_visitedEmergency;
        public bool m_deliveredByAmbulance;
    }
}
