/*
 * Builds and refreshes a department statistics table on the same GameObject. Start attaches a
 * TableController, sizes it to one row per hospital department with seven columns, fills every
 * cell and registers itself for row selection. Each frame, Update rebuilds the rows when the
 * department count has changed and then rewrites every cell from current department data. A
 * selected row index is passed straight to the hospital as a department index.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class DepartmentTable : MonoBehaviour, TableSelectionListener {
        
    public void Start() {
        GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_DEP_HEADING");

        gameObject.AddComponent<TableController>();
        // The headings, widths and item types are parallel arrays with one entry per column, and
        // their order fixes the column numbers that FillData writes to by index (0 name, 1 beds,
        // up to 6 reputation stars).
        gameObject.GetComponent<TableController>().Init(Hospital.Instance.m_departments.Count, 
                                                        new string[] { "TABLE_DEP_DEPARTMENT", "TABLE_DEP_BEDS", "TABLE_DEP_WAITING", "TABLE_DEP_DOCTORS", "TABLE_DEP_CURED", "TABLE_DEP_BALANCE", "TABLE_DEP_REPUTATION" },
                                                        new int[] { 120, 64, 64, 64, 64, 64, 80 },
                                                        new TableItemType[] { TableItemType.ICON_TEXT_MEDIUM, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_TEXT_SMALL, TableItemType.TEXT, TableItemType.STARS },
                                                        15);
        FillData();
        // The listener is registered only after the first fill.
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    public void Update() {

        // FillData addresses rows 0 to Count-1, so the rows are torn down and recreated before
        // filling whenever a department is added or removed.
        if (Hospital.Instance.m_departments.Count != gameObject.GetComponent<TableController>().RowCount) {
            gameObject.GetComponent<TableController>().Destroy();
            gameObject.GetComponent<TableController>().RowCount = Hospital.Instance.m_departments.Count;
            gameObject.GetComponent<TableController>().CreateRows();
            

        }
        FillData();
    }

    void FillData() {
        TableController tc = GetComponent<TableController>();

        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++) {
            Department dep = Hospital.Instance.m_departments[i];

            tc.GetItem(i, 0).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(dep.m_departmentPersistentData.m_departmentType.Entry);
            tc.GetItem(i, 1).m_gameObject.GetComponentInChildren<Text>().text = "0";
            tc.GetItem(i, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(150);
            tc.GetItem(i, 2).m_gameObject.GetComponentInChildren<Text>().text = dep.m_departmentPersistentData.m_patients.Count.ToString();
            tc.GetItem(i, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(153);
            tc.GetItem(i, 3).m_gameObject.GetComponentInChildren<Text>().text = dep.m_departmentPersistentData.m_doctors.Count.ToString();
            tc.GetItem(i, 3).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(130);

            // Cured and balance show the previous day's statistics: on day 3 they come from day 2.
            // Day 0 has no previous day, and a day with no recorded statistics returns null, so
            // both fall back to zeros.
            if (DayTime.Instance.GetDay() > 0 && dep.GetStatistics(DayTime.Instance.GetDay() - 1) != null) {
                tc.GetItem(i, 4).m_gameObject.GetComponentInChildren<Text>().text = dep.GetStatistics(DayTime.Instance.GetDay() - 1).m_treatedPatients.ToString();
                tc.GetItem(i, 5).m_gameObject.GetComponentInChildren<Text>().text = "$" + dep.GetStatistics(DayTime.Instance.GetDay() - 1).m_profit;
                // A profit of zero or less is shown in red and a positive one in black.
                tc.GetItem(i, 5).m_gameObject.GetComponentInChildren<Text>().color = dep.GetStatistics(DayTime.Instance.GetDay() - 1).m_profit > 0 ? Color.black : Color.red;
            } else {
                tc.GetItem(i, 4).m_gameObject.GetComponentInChildren<Text>().text = "0";
                tc.GetItem(i, 5).m_gameObject.GetComponentInChildren<Text>().text = "$0";
            }

            tc.GetItem(i, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(159);

            tc.GetItem(i, 6).m_gameObject.GetComponentInChildren<GaugeIconsController>().SetValues(3, 5);
        }
    }

    Department m_currentDepartment;
    /// <summary>
    /// Row i was filled from m_departments[i], so the row index doubles as the department index.
    /// </summary>
    public void OnRowSelected(int index) {
        Debug.Log("Row selected " + index);
        Hospital.Instance.SelectDepartment(index);
    }
}
