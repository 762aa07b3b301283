/*
 * Keeps the hospital-wide list of lab procedures in one static instance. AddLabProcedure creates
 * and appends procedures, and UpdateLabProcedures advances each one and then drops from the list
 * those left in the Finished state. Departments query idle procedures that belong to their
 * patients. The list is written out as one entity save per procedure. Load only passes saved
 * entities to the entity factory and adds nothing itself; an already built procedure enters the
 * list through the overload that takes a LabProcedure.
 */
using GLib;
using Solrelix;
using System.Collections.Generic;

namespace Solrelix
{
    /// <summary>
    /// Manages hospital-wide lab procedures
    /// </summary>
    public class LabProcedureManager : Entity
    {
        #region Singleton
        /// <summary>
        /// Created by the static initializer, so the instance exists before first use and is never
        /// replaced; Reset empties it instead.
        /// </summary>
        private static readonly LabProcedureManager sm_instance = new LabProcedureManager();
        private LabProcedureManager()
        {
            m_labProcedures = new List<LabProcedure>();
            m_finishedLabProcedures = new List<LabProcedure>();
        }

        public static LabProcedureManager Instance
        {
            get { return sm_instance; }
        }
        #endregion

        // Data:
        public readonly List<LabProcedure>  m_labProcedures;
        private readonly List<LabProcedure> m_finishedLabProcedures;

        // Methods:
        public void Reset()
        {
            // Destroys each procedure before the list is cleared.
            foreach (LabProcedure labProcedure in m_labProcedures)
            {
                labProcedure.Destroy();
            }
            m_labProcedures.Clear();
        }

        public void UpdateLabProcedures (int updateCount, float deltaTime) {
            // Updates run before removal, so a procedure that reaches Finished during this tick is
            // removed in the same call. RemoveAll runs after the loop because changing the list
            // inside the foreach would break the enumeration.
            foreach (LabProcedure labProcedure in m_labProcedures) {
                labProcedure.Update(updateCount, deltaTime);
            }
            m_labProcedures.RemoveAll(labProcedure => labProcedure.m_state.m_labProcedureState == LabProcedureState.Finished);     
            m_finishedLabProcedures.Clear();
        }

        public LabProcedure AddLabProcedure(Entity patient, GameDBExamination examination, TileObject storage)
        {
            // The new procedure starts in SamplingFinished, which counts as idle, so the next idle
            // query can return it.
            LabProcedure labProcedure = new LabProcedure(patient, examination, storage);
            m_labProcedures.Add(labProcedure);
            return labProcedure;
        }

        public void AddLabProcedure (LabProcedure loadedLabProcedure)
        {
            m_labProcedures.Add(loadedLabProcedure);
        }

        /// <summary>
        /// Returns the first idle procedure, in list order, whose patient still exists and belongs
        /// to the department; returns null when none matches.
        /// </summary>
        public LabProcedure GetFirstIdleLabProcedure(Department department)
        {
            foreach (LabProcedure labProcedure in m_labProcedures)
            {
                // As in GetIdleLabProcedures, procedures whose patient is gone are skipped.
                if (labProcedure.m_state.m_patient == null || labProcedure.m_state.m_patient.GetEntity() == null)
                    continue;
                if (labProcedure.IsIdle() && labProcedure.m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department == department)
                    return labProcedure;
            }
            return null;
        }
        /// <summary>
        /// Unlike GetFirstIdleLabProcedure, an idle procedure must also be assigned to the given
        /// stat lab, unless its patient is hospitalized. A hospitalized patient's procedure is
        /// therefore listed for every stat lab of its department.
        /// </summary>
        public List<LabProcedure> GetIdleLabProcedures(Department department, Room statLab)
        {
            List<LabProcedure> idleLabProcedures = new List<LabProcedure>();
            foreach (LabProcedure labProcedure in m_labProcedures)
            {                
                if (labProcedure.m_state.m_patient == null || labProcedure.m_state.m_patient.GetEntity() == null)
                    continue;
                Department testDepartment = labProcedure.m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_department.GetEntity();
                if (labProcedure.IsIdle() && testDepartment == department)
                {
                    if (labProcedure.m_state.m_statLab == statLab || labProcedure.m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsHospitalized())
                    {
                        idleLabProcedures.Add(labProcedure);
                    }                    
                }
            }
            return idleLabProcedures;
        }

        /// <summary>
        /// Saves one EntitySave per procedure in list order; procedures that ended in the last
        /// update are already gone from the list.
        /// </summary>
        public EntityListSave CreateEntityListSave () {
            EntityListSave entitySave = new EntityListSave();
            foreach (LabProcedure labProcedure in m_labProcedures) {
                entitySave.m_entities.Add(new EntitySave(labProcedure));
            }
            return entitySave;
        }

        /// <summary>
        /// A null save or a null entity list is ignored, leaving the current procedures untouched.
        /// </summary>
        public void Load (EntityListSave entityListSave, Floor floor) {
            if (entityListSave != null && entityListSave.m_entities != null) {
                foreach (EntitySave entity in entityListSave.m_entities) {
                    LopitalEntityFactory.LoadEntity(entity, floor);    
                }                
            }
        }
    }
}
