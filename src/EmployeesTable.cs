/*
 * Shows a table of employees, one row per employee, with portrait, occupation, department, two
 * specializations, shift, salary and satisfaction. On each frame, Update asks GetEmployees for a
 * fresh list built from the departments' persistent data and filtered by m_filter. It then resizes
 * the visible rows when needed and fills the rows currently in view. SwitchFilter only changes the
 * filter, and the next Update picks it up. A row click looks the employee up again in a freshly
 * built list and opens the character panel for them, as long as this table is the registered
 * selection listener.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the employees of m_currentDepartment, or of every department while it is null, that match
/// the filter. Rows follow the department's role lists in order, the same order the select-character
/// pop-up uses when it takes over the row selection.
/// </summary>
public class EmployeesTable : MonoBehaviour, TableSelectionListener
{
    /// <summary>
    /// Null means every department of the hospital is listed, each department's employees after the
    /// previous one's.
    /// </summary>
    public Department m_currentDepartment = null;

    public GameObject m_characterPanelController;

    private DisplayedCharacterType m_filter = DisplayedCharacterType.ALL_EMPLOYEES;

    /// <summary>
    /// The table controller is added on activation, not in Start, because callers set another
    /// selection listener right after SetActive(true).
    /// </summary>
    public void Awake()
    {
        gameObject.AddComponent<TableController>();
        // Registers this table as selection listener straight away, so clicks open character
        // panels until another listener is set.
        SetStandlone();
    }

    public void Start()
    {
        gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_EMPLOYEES_HEADING");
        // Parallel arrays: DisplayEmployee writes columns 0 to 7 in this order.
        gameObject.GetComponent<TableController>().Init(0, new[]
        {
            "TABLE_EMPLOYEES_EMPLOYEE",
            "TABLE_EMPLOYEES_OCCUPATION",
            "TABLE_EMPLOYEES_DEPARTMENT",
            "TABLE_EMPLOYEES_SPECIALIZATION",
            "TABLE_EMPLOYEES_SPECIALIZATION",
            "TABLE_EMPLOYEES_SHIFT",
            "TABLE_EMPLOYEES_SALARY",
            "TABLE_EMPLOYEES_SATISFACTION",
        }, new[] { 120, 100, 100, 80, 80, 60, 70, 90 }, new[]
        {
            TableItemType.BUTTON_PORTRAIT,
            TableItemType.TEXT,
            TableItemType.ICON_TEXT_SMALL,
            TableItemType.ICON_TEXT_SMALL,
            TableItemType.ICON_TEXT_SMALL,
            TableItemType.ICON,
            TableItemType.TEXT,
            TableItemType.STARS
        }, 15);
        // Fills the rows right after Init rather than waiting for the next frame's Update.
        Update();
    }

    public void Update()
    {
        var tableComponent = gameObject.GetComponent<TableController>();
        // The list is rebuilt on every call, so hires, departures and filter changes show up on
        // the next frame.
        var employees = GetEmployees();

        // With 30 employees and a MaxRowCount of 15, 15 rows exist and DataCount is 30; rows are
        // rebuilt only when the visible count changes, for example when the list drops below 15.
        var maxRows = Math.Min(employees.Count, tableComponent.MaxRowCount);
        if (maxRows != tableComponent.RowCount)
        {
            tableComponent.Destroy();
            tableComponent.RowCount = maxRows;
            tableComponent.CreateRows();
        }
        tableComponent.DataCount = employees.Count;

        for (var i = 0; i < employees.Count; i++)
        {
            var displayedRowIndex = tableComponent.GetRowIndexForDataRow(i);
            // -1 marks an employee with no visible row at the current position; those are not
            // drawn.
            if (displayedRowIndex != -1)
            {
                DisplayEmployee(tableComponent, displayedRowIndex, employees[i].GetEntity());
            }
        }
    }

    public void SwitchFilter(DisplayedCharacterType characterType)
    {
        m_filter = characterType;
        // Position goes back to 0 so the newly filtered list is shown from its first entry.
        gameObject.GetComponent<TableController>().Position = 0;
    }

    /// <summary>
    /// Takes the row selection back from a pop-up, so a click opens the employee's character panel.
    /// </summary>
    public void SetStandlone()
    {
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    public void OnRowSelected(int index)
    {
        // The index is used as a position in a newly built list; the bound check drops a click on
        // an index past the current list's end.
        var employees = GetEmployees();
        if (m_characterPanelController != null && index < employees.Count)
        {
            m_characterPanelController.GetComponent<CharacterPanelController>().Character = employees[index].GetEntity();
            m_characterPanelController.SetActive(true);
            m_characterPanelController.GetComponent<DraggablePanelController>().MoveToFront();
        }
    }

    private List<EntityIDPointer<Entity>> GetEmployees()
    {
        var employees = new List<EntityIDPointer<Entity>>();
        if (m_currentDepartment != null)
        {
            AddEmployees(employees, m_currentDepartment);
        }
        else
        {
            foreach (var department in Hospital.Instance.m_departments)
            {
                AddEmployees(employees, department);
            }
        }
        return employees;
    }

    /// <summary>
    /// Clinic and hospitalization doctors are those whose home room's outpatient flag matches, as
    /// in SelectCharacterFloatingController.
    /// </summary>
    private void AddEmployees(List<EntityIDPointer<Entity>> employees, Department department)
    {
        var data = department.m_departmentPersistentData;
        // With ALL_EMPLOYEES every group is added in the order doctors, nurses, lab specialists,
        // civilian employees. The other filters add only their own groups in that same order;
        // DOCTORS_NURSES, for example, gives doctors then nurses.
        var all = m_filter == DisplayedCharacterType.ALL_EMPLOYEES;

        if (all || m_filter == DisplayedCharacterType.DOCTOR || m_filter == DisplayedCharacterType.DOCTORS_NURSES)
        {
            employees.AddRange(data.m_doctors);
        }
        // Clinic keeps doctors whose home room type accepts outpatients, hospitalization keeps
        // those whose type does not; a doctor with no home room type is in neither list.
        if (m_filter == DisplayedCharacterType.DOCTOR_CLINIC || m_filter == DisplayedCharacterType.DOCTOR_HOSPITALIZATION)
        {
            foreach (var doctor in data.m_doctors)
            {
                GameDBRoomType roomType = doctor.GetEntity().GetComponent<EmployeeComponent>().GetHomeRoomType();
                if (roomType != null && roomType.AcceptsOutpatients == (m_filter == DisplayedCharacterType.DOCTOR_CLINIC))
                {
                    employees.Add(doctor);
                }
            }
        }
        if (all || m_filter == DisplayedCharacterType.NURSE || m_filter == DisplayedCharacterType.DOCTORS_NURSES)
        {
            employees.AddRange(data.m_nurses);
        }
        if (all || m_filter == DisplayedCharacterType.LAB_SPECIALIST)
        {
            employees.AddRange(data.m_labSpecialists);
        }
        if (all || m_filter == DisplayedCharacterType.JANITOR)
        {
            employees.AddRange(data.m_civilianEmployees);
        }
    }

    private void DisplayEmployee(TableController tableController, int displayedRowIndex, Entity employee)
    {
        var personalInfo = employee.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo;
        var employeeComponent = employee.GetComponent<EmployeeComponent>();

        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Text>().text = personalInfo.GetFullName();
        tableController.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(employee).GetTexture();

        tableController.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(personalInfo.m_occupation.Entry);

        // The department comes from the employee's own state, so in the all-departments view each
        // row shows where that employee works.
        var department = employeeComponent.m_state.m_department.GetEntity();
        tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
        tableController.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(department.GetDepartmentType().IconID + 2);

        DisplaySpecialization(tableController.GetItem(displayedRowIndex, 3), employeeComponent.m_state.m_skillSet.m_specialization1);
        DisplaySpecialization(tableController.GetItem(displayedRowIndex, 4), employeeComponent.m_state.m_skillSet.m_specialization2);

        // Day shift and night shift icons, as in TooltipStaff.
        tableController.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(employeeComponent.m_state.m_shift == Shift.DAY ? 85 : 87);

        tableController.GetItem(displayedRowIndex, 6).m_gameObject.GetComponentInChildren<Text>().text = "$ " + employeeComponent.m_state.m_salary;

        // Satisfaction is drawn against a maximum of 100.
        tableController.GetItem(displayedRowIndex, 7).m_gameObject.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
    }

    /// <summary>
    /// Level 1 to 5 is shown as 0% to 100%, as in TooltipStaff.
    /// </summary>
    private void DisplaySpecialization(TableItem item, Skill specialization)
    {
        // The cast truncates: level 2.5 gives 37.5, shown as 37%. A null specialization shows the
        // localized none text and the none icon.
        item.m_gameObject.GetComponentInChildren<Text>().text = specialization == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : (int)((specialization.m_level - 1.0f) * 25.0f) + "%";
        item.m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(specialization == null ? IconManager.ICON_NONE : specialization.m_gameDBSkill.Entry.IconIndex);
    }
}
