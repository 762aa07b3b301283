/*
 * Debug overlay that rebuilds one text block every frame. The block lists active global script
 * events and lab procedures, per-insurer patient counts, and active procedures, with each
 * procedure's state and any patient name. A button toggles the debug flag that highlights
 * characters under procedures and relabels itself to match.
 */
using UnityEngine;
using Solrelix;
using GLib;
using UnityEngine.UI;

public class ProcedurePanelController : MonoBehaviour
{
    public GameObject m_text;
    public GameObject m_panel;
    public GameObject m_highlightButton;
    

    // Use this for initialization
	void Start ()
    {
        // The panel starts hidden; nothing in this class shows it again.
        m_panel.SetActive( false );

        m_highlightButton.GetComponent< UnityEngine.UI.Button >().onClick.AddListener(()=>
        {
            SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value = !SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value;
            m_highlightButton.GetComponentInChildren< UnityEngine.UI.Text>().text = SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value ? "Highlight [X]" : "Highlight [  ]";
        });
    }
	
	// Update is called once per frame
	void Update ()
    {
        string text = "ACTIVE EVENTS:\n";

        for( int i = 0; i < GlobalScriptManager.GetInstance().m_scriptEntities.Count; i++ )
        {
            // Each event line is its runtime type name followed by its current state.
            text += GlobalScriptManager.GetInstance().m_scriptEntities[i].GetType() + " " + GlobalScriptManager.GetInstance().m_scriptEntities[i].m_stateData.m_state + "\n";
        }

        text += "\nACTIVE LAB PROCEDURES:\n";
        for( int i = 0; i < LabProcedureManager.Instance.m_labProcedures.Count; i++ )
        {
            // Each lab procedure is appended using its own string conversion, with no separator
            // added here.
            text += LabProcedureManager.Instance.m_labProcedures[i];
        }

        text += "\nINSURANCE:\n";
        for( int i = 0; i < InsuranceManager.Instance.m_state.m_insuranceCompanies.Count; i++ )
        {
            InsuranceCompany company = InsuranceManager.Instance.m_state.m_insuranceCompanies[i];

            text += StringTable.GetInstance().GetLocalizedText( company.m_gameDBInsuranceCompany.Entry );
            // The two "To spawn" numbers are generated outpatients and generated immobile
            // patients, followed by the active patient count.
            text += "  To spawn: " + company.DEBUG_CountGeneratedOutpatients() + " + " + company.DEBUG_CountGeneratedImmobile() + "   Active: " + company.DEBUG_CountPatients() + "\n";
        }

        text += "\nACTIVE PROCEDURES:\n";

        // Two passes over the same list. The first pass shows procedures whose type name contains
        // neither "Need" nor "FreeTime". The second pass shows only those that contain one of
        // them, so those procedures are grouped at the end.
        foreach( bool scriptType in new bool[]{ false, true } )
        {
            for( int i = 0; i < ProcedureManager.GetInstance().m_scriptEntities.Count; i++ )
            {
                string typeName = ProcedureManager.GetInstance().m_scriptEntities[i].GetType().ToString();

                if( ( typeName.Contains( "Need" ) || typeName.Contains( "FreeTime" ) ) != scriptType )
                {
                    continue;
                }
            
                string patientString = string.Empty;

                // The patient suffix is added only when the procedure scene has a patient.
                if( ProcedureManager.GetInstance().m_scriptEntities[i].m_stateData.m_procedureScene.m_patient != null )
                {
                    patientString = "        PATIENT: " +  ProcedureManager.GetInstance().m_scriptEntities[i].m_stateData.m_procedureScene.m_patient.GetEntity().Name;
                }

                text += ProcedureManager.GetInstance().m_scriptEntities[i].GetType() + " " + ProcedureManager.GetInstance().m_scriptEntities[i].m_stateData.m_state + patientString +  "\n";
            }
        }

        m_text.GetComponent< Text >().text = text;
	}
}
