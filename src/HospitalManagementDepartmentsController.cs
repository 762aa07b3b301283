/*
 * Builds and refreshes the department list on the management screen. It shows one info row per
 * existing department, then a separator and one add row for each database department type that the
 * hospital lacks and that isn't hidden. Start builds the list once, and Update refreshes the info
 * rows every frame. Rows are stacked top-down by a fixed spacing, and the tutorial cover is kept
 * above them all. UpdateDepartmentPanels is also passed to each info row as its delete callback.
 */
using System.Collections.Generic;
using UnityEngine;

public class HospitalManagementDepartmentsController : MonoBehaviour {

    public GameObject m_prefabDepartmentPanel;
    public GameObject m_prefabDepartmentPanelAdd;
    public GameObject m_separator;

    /// <summary>
    /// Info rows come first, in department order, followed by the add rows; UpdateDepartments
    /// relies on that order.
    /// </summary>
    public List<GameObject> m_panels;

    public GameObject m_tutorialCoverForDepartments;

    public void Start()
    {
        UpdateDepartmentPanels();
    }

    public void Update()
    {
        UpdateDepartments();
    }

    public void UpdateDepartmentPanels()
    {
        foreach (var panel in m_panels)
            DestroyImmediate(panel);
        m_panels.Clear();

        int i = 0;
        var hasNewDepartments = false;

        foreach (var department in Solrelix.Hospital.Instance.m_departments)
        {
            GameObject panel = Instantiate(m_prefabDepartmentPanel);
	        panel.transform.SetParent(transform);
            // Row i sits at -(border + spacing * i). With border 10 and spacing 50, the third row
            // (i = 2) is at -110.
            panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER - UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * i);
            panel.GetComponent<RectTransform>().localScale = Vector3.one;
            panel.GetComponent<HospitalManagementDepartmentInfoController>().Init(department);
            m_panels.Add(panel);
            i++;
        }

        // The separator's y offset is -(spacing * departments) - 6, so with 3 departments and
        // spacing 50 it sits at -156.
        m_separator.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * i - 6);

        var departmentDB = Database.Instance.GetEntries<GameDBDepartment>();
        
        foreach (var db in departmentDB)
        {
            // Department types already in the hospital, or marked Hidden, get no add row.
            if (Solrelix.Hospital.Instance.HasDepartment(db) || db.Hidden) continue;
                
            hasNewDepartments = true;
            GameObject panel = Instantiate(m_prefabDepartmentPanelAdd);
            panel.transform.SetParent(transform);
            panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER - UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * i);
            panel.GetComponent<RectTransform>().localScale = Vector3.one;
            panel.GetComponent<HospitalManagementNewDepartmentController>().Init(db);
            m_panels.Add(panel);
            i++;
        }

        // The separator only shows when at least one add row exists.
        m_separator.SetActive(hasNewDepartments);

        // The height covers the border plus one spacing step per row of either kind.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x,
            UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER + UISettings.Instance.HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING * i);

        // Moving the cover to the last sibling index draws it over every row just created.
        m_tutorialCoverForDepartments.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount - 1);
    }

    public void UpdateDepartments()
    {
        int i = 0;

        foreach (var department in Solrelix.Hospital.Instance.m_departments)
        {
            // Info row i belongs to department i, since the info rows were created first in the
            // same order.
            m_panels[i].GetComponent<HospitalManagementDepartmentInfoController>().UpdateDepartment(department, UpdateDepartmentPanels, i);
            i++;
        }
    }
}
