/*
 * Keeps one panel for each ambulance that is not external. It rebuilds the whole set whenever
 * AmbulanceManager's ambulance count differs from the number of panels, then asks the management
 * panel to resize.
 */
using System.Collections.Generic;
using UnityEngine;
using Solrelix;

public class HospitalManagementAmbulancesController : MonoBehaviour
{
	public GameObject m_prefabPanel;
	public List<GameObject> m_panels;
	public GameObject m_tutorialCoverForAmbulances;
	public GameObject m_tutorialCoverForChallengeAmbulances;

	public void Start()
	{
		UpdateAmbulancePanels();
	}

	public void Update()
	{
        if (AmbulanceManager.Instance.GetAmbulanceCount() != m_panels.Count)
		{
			UpdateAmbulancePanels();
			HospitalManagementPanelController.Instance.UpdateSize();
		}
	}

	public void UpdateAmbulancePanels()
	{
		foreach (GameObject panel in m_panels)
			DestroyImmediate(panel);
		m_panels.Clear();

		// index counts the panels shown and sets the layout, while ambulanceIndex is the position
		// in the full list, so each panel reads the right ambulance when external ones are
		// skipped. With a border of 10 and spacing of 50, three panels sit at y -10, -60 and -110
		// and the container is 160 high.
		int index = 0;
		int ambulanceIndex = 0;
		foreach (Ambulance ambulance in AmbulanceManager.Instance.m_ambulances)
		{
			if (!ambulance.m_state.m_external)
			{
				GameObject panel = Instantiate(m_prefabPanel);
				panel.transform.SetParent(transform);
				panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_BORDER - UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_SPACING * index);
				panel.GetComponent<RectTransform>().localScale = Vector3.one;
				panel.GetComponent<HospitalManagementAmbulanceController>().Init(ambulanceIndex);
				m_panels.Add(panel);
				++index;
			}
			++ambulanceIndex;
		}
		GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_BORDER + UISettings.Instance.HOSPITAL_MANAGEMENT_INSURANCE_SPACING * index);
		// Both tutorial covers move to the end of the child list so they draw over the new panels,
		// with the challenge cover on top.
		m_tutorialCoverForAmbulances.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount - 1);
		m_tutorialCoverForChallengeAmbulances.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount - 1);
	}
}
