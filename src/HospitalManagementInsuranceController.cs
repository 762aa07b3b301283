/*
 * Builds the insurance tab's list of company rows and keeps them refreshed. UpdateInsurancePanels
 * destroys the old rows and creates one row for each company that is not hidden. It stacks the
 * rows downward and then resizes the container to fit them. UpdateIncuranceCompanies calls Update
 * on each row. Start runs both once, and Update runs the refresh every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HospitalManagementInsuranceController : MonoBehaviour {
    public GameObject m_prefabInsuranceCompanyPanel;
    public List<GameObject> m_panels;

    public GameObject m_tutorialCoverForInsurance;

    public void Start()
    {
        UpdateInsurancePanels();
        UpdateIncuranceCompanies();
    }
    
    public void Update () 
	{
	    UpdateIncuranceCompanies();
    }
    
    public void UpdateInsurancePanels()
	{
	    foreach (GameObject panel in m_panels)
	    {
	        // DestroyImmediate removes the old rows at once. Otherwise they would still count in
	        // transform.childCount when the tutorial cover is moved to the front.
	        DestroyImmediate(panel);
	    }
	    m_panels.Clear();

        var entries = Database.Instance.GetEntries<GameDBInsuranceCompany>();

        int index = 0;
		foreach (GameDBInsuranceCompany entry in entries)
		{
		    Solrelix.InsuranceCompany ic = Solrelix.InsuranceManager.Instance.GetInsuranceCompany(entry);
		    if (ic.m_hidden)
		    {
		        continue;
		    }
		    var panel = Instantiate(m_prefabInsuranceCompanyPanel);
		    panel.transform.SetParent(transform);
		    // Row y = -(BORDER + SPACING * index). Index counts only the rows shown, so hidden
		    // companies leave no gap.
		    panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0,-UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_BORDER-UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_SPACING*index);
			panel.GetComponent<HospitalManagementInsuranceCompanyController>().Init(entry);
		    // The scale is reset after SetParent, because keeping world position while reparenting
		    // can change the local scale.
		    panel.transform.localScale = Vector3.one;

            m_panels.Add(panel);
            index++;
		}
	    // Height = BORDER + SPACING * rows shown. For example, 3 rows give BORDER + 3 * SPACING.
	    GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_BORDER + UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_SPACING * (index));
        //put tutorial window to most forward
        m_tutorialCoverForInsurance.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount - 1);
    }

    public void UpdateIncuranceCompanies()
    {
        foreach (GameObject panel in m_panels)
        {
            panel.GetComponent<HospitalManagementInsuranceCompanyController>().Update();
        }
    }
	
}
