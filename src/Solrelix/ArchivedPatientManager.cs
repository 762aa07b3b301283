/*
 * Keeps one process-wide list of archived copies of patient entities. The entity factory builds
 * each copy when a patient is archived. The list is turned into an EntityListSave for saving and
 * rebuilt from one on load. The single instance is created eagerly in a static field and reached
 * through Instance. Reset runs in the constructor and again at the start of Load, so a load never
 * appends to earlier entries.
 */
using System.Collections.Generic;
using UnityEngine;
using GLib;

namespace Solrelix
{
    public class ArchivedPatientManager 
    {
        /// <summary>
        /// Created once when the type is first used; the private constructor keeps this the only
        /// instance.
        /// </summary>
        private static readonly ArchivedPatientManager sm_instance = new ArchivedPatientManager();

        /// <summary>
        /// Holds the factory-built archived copies, not the patient entities passed to
        /// ArchivePatient.
        /// </summary>
        public List<Entity> m_archivedPatients;

        //---------------------------------------------------------

        private ArchivedPatientManager()
        {
            Reset();
        }

        //---------------------------------------------------------

        public static ArchivedPatientManager Instance
        {
            get
            {
                return sm_instance;
            }
        }

        //---------------------------------------------------------

        public void Reset()
        {
            m_archivedPatients = new List<Entity>();
        }

        //---------------------------------------------------------

        public void OnDayStart()
        {
        }

        //---------------------------------------------------------

        public void ArchivePatient(Entity patient)
        {
            // Only the factory's result is stored; the patient argument itself is not kept in the
            // list.
            Entity archivedPatient = LopitalEntityFactory.CreateArchivedPatient(patient);
            m_archivedPatients.Add(archivedPatient);
        }

        //---------------------------------------------------------

        public EntityListSave CreateEntityListSave()
        {
            EntityListSave entityListSave = new EntityListSave();

            foreach (Entity entity in m_archivedPatients)
            {
                // One EntitySave per archived entity, in list order; an empty list gives a save
                // with no entries.
                entityListSave.m_entities.Add(new EntitySave(entity));
            }

            return entityListSave;
        }

        public void Load(EntityListSave entityListSave, Floor floor)
        {
            // Clearing first means a null save, or one with a null entity list, leaves the manager
            // empty instead of keeping earlier archives.
            Reset();

            if (entityListSave != null && entityListSave.m_entities != null)
            {
                foreach (EntitySave entitySave in entityListSave.m_entities)
                {
                    // Entities are rebuilt against the given floor in the order they were saved.
                    Entity patient = LopitalEntityFactory.LoadEntity(entitySave, floor);
                    m_archivedPatients.Add(patient);
                }
            }
        }
    }
}
