/*
 * Holds the fields a procedure component saves through XML serialization: current and reserved
 * procedure scripts, the procedure queue, and the last procedure's details.
 */
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{    
    /// <summary>
    /// Persistent data.
    /// </summary>
    [XmlRoot]
    public class ProcedureComponentPersistentData
    {
        public EntityIDPointer<ProcedureScript> m_currentProcedureScript;
        public EntityIDPointer<ProcedureScript> m_reservedProcedureScript;
        public ProcedureQueue m_procedureQueue;

        public string m_lastProcedureID;
        public bool m_lastSurgeryUnnecessary;
    }
}
