/*
 * Holds all active procedure scripts in one static instance and drives them from Update. Each
 * tick, every script runs with Unity's delta time scaled by updateCount. A script whose patient
 * entity no longer exists is collected during that pass and removed afterwards, once its equipment
 * ownership is reset and its doctors and nurses are unreserved. An exception from one script is
 * logged and reported, so the remaining scripts still run. The debug methods remove the scripts
 * for one patient, or send cancel-override messages to every participant before emptying the list.
 */
namespace Solrelix
{
    using GLib;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Manages hospital-wide procedure scripts.
    /// </summary>
    public class ProcedureManager
    {
        public List<ProcedureScript> m_scriptEntities;

        #region Singleton

        //Singleton pattern
        private static ProcedureManager sm_instance = new ProcedureManager();

        private ProcedureManager()
        {
            m_scriptEntities = new List<ProcedureScript>();
        }
       
        public static ProcedureManager GetInstance()
        {
            return sm_instance;
        }

        #endregion

        //Methods

        public void AddScript(ProcedureScript script)
        {
            m_scriptEntities.Add(script);
        }

        public void RemoveScript(ProcedureScript script)
        {
            m_scriptEntities.Remove(script);
        }

        public void Update(int updateCount)
        {
            // Remove procedures with patients that have been destroyed
            List<ProcedureScript> scriptsToBeRemoved = new List<ProcedureScript>();

            foreach (ProcedureScript script in m_scriptEntities)
            {
                try
                {
                    // Only a patient pointer that is set but fails CheckEntity marks the script; a
                    // null pointer does not. A marked script still gets its ScriptUpdate call this
                    // tick.
                    if (script.m_stateData.m_procedureScene.m_patient != null && !script.m_stateData.m_procedureScene.m_patient.CheckEntity())
                        scriptsToBeRemoved.Add(script);
                    
                    // Multiplies Unity's Time.deltaTime by the batched update count; for example,
                    // 0.016 s and 3 updates give 0.048 s.
                    script.ScriptUpdate(Time.deltaTime * updateCount);
                }
                catch (Exception ex)
                {
                    // After logging and reporting, the loop moves on to the next script. A script
                    // that throws before its patient check is not marked on this pass.
                    Debug.LogError(ex.GetType() + ex.StackTrace);
                    AnalyticsManager.Instance.ReportException(ex);
                }
            }

            foreach (ProcedureScript script in scriptsToBeRemoved)
            {
                script.LogError(script.GetType().Name + " - patient doesn't exist anymore!");
                script.ResetOwnerOfEquipment();
                // Null and CheckEntity tests skip deleted staff while the others are released.
                foreach (EntityIDPointer<Entity> doctor in script.m_stateData.m_procedureScene.m_doctors)
                {
                    if (doctor != null && doctor.CheckEntity())
                        doctor.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                foreach (EntityIDPointer<Entity> nurse in script.m_stateData.m_procedureScene.m_nurses)
                {
                    if (nurse != null && nurse.CheckEntity())
                        nurse.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                m_scriptEntities.Remove(script);
            }
        }

        /// <summary>
        /// Finds scripts by comparing their patient pointer with the given entity, then releases
        /// them the way Update's removal pass does.
        /// </summary>
        public void DEBUG_ClearScriptsForPatient(Entity patient)
        {
            List<ProcedureScript> scriptsToBeRemoved = new List<ProcedureScript>();
            foreach (ProcedureScript script in m_scriptEntities)
            {
                if (script.m_stateData.m_procedureScene.m_patient == patient)
                {
                    scriptsToBeRemoved.Add(script);
                }
            }
            foreach (ProcedureScript script in scriptsToBeRemoved)
            {
                Debug.LogError("Removed abandoned script: " + script.GetType() + " for " + patient.Name);
                script.ResetOwnerOfEquipment();
                foreach (EntityIDPointer<Entity> doctor in script.m_stateData.m_procedureScene.m_doctors)
                {
                    doctor.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                foreach (EntityIDPointer<Entity> nurse in script.m_stateData.m_procedureScene.m_nurses)
                {
                    nurse.GetEntity().GetComponent<Behavior>().SetReserved(false);
                }
                m_scriptEntities.Remove(script);
                
            }
        }

        public void Reset()
        {
            m_scriptEntities.Clear();
        }

        /// <summary>
        /// Sends CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT to whichever of the patient, Doctor, Nurse and
        /// lab specialist are set, resets equipment ownership, and then empties the list. Unlike
        /// Update, it unreserves no staff here.
        /// </summary>
        public void DEBUG_ResetProcedures()
        {
            foreach (ProcedureScript script in m_scriptEntities)
            {
                if (script.m_stateData.m_procedureScene.m_patient != null && script.m_stateData.m_procedureScene.m_patient.GetEntity() != null)
                {
                    script.m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));                    
                }
                if (script.m_stateData.m_procedureScene.Doctor != null)
                {
                    script.m_stateData.m_procedureScene.Doctor.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));                    
                }
                if (script.m_stateData.m_procedureScene.Nurse != null)
                {
                    script.m_stateData.m_procedureScene.Nurse.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));                    
                }
                if (script.m_stateData.m_procedureScene.m_labSpecialist != null)
                {
                    script.m_stateData.m_procedureScene.m_labSpecialist.GetEntity().GetComponent<Behavior>().ReceiveMessage(new Message(Messages.CANCEL_OVERRIDE_BY_PROCEDURE_SCRIPT));
                }
                script.ResetOwnerOfEquipment();
            }
            m_scriptEntities.Clear();
        }

        /// <summary>
        /// Serializes the scripts in list order, one EntitySave each.
        /// </summary>
        public EntityListSave CreateEntityListSave () {
            EntityListSave entitySave = new EntityListSave();
            foreach (ProcedureScript script in m_scriptEntities) {
                entitySave.m_entities.Add(new EntitySave(script));
            }
            return entitySave;
        }
        
        /// <summary>
        /// Ignores a null save or a null entity list. Scripts are only passed to the entity factory
        /// here, not added to the list.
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
