using UnityEngine;
using UnityEngine.UI;
using Solrelix;

/**
 * @brief Main Panel Manager for Department WIndow, allows multiple panels to be used and switched to according to in-game user selection
 */

public class DepartmentPanelController : MonoBehaviour, SelectDepartmentListener
{
    // Current department data to be displayed
    public Solrelix.Department m_department;

    // Flag if panel was initialized
    private bool m_initialized = false;


    // Main panel
    public GameObject m_mainPanel;
    public GameObject m_closeButton;

    // General department outliner
    public GameObject m_departmentName;
    public GameObject m_departmentStatusText;
    public GameObject m_selectDepartmentButton;

    // Floating Panels
    public GameObject m_selectDepartmentPanel;
    public GameObject m_selectDoctorPanel;
    public GameObject m_selectNursePanel;

    // Department Employees
    public GameObject m_employeesPanelSegmented;
    public GameObject m_employeesTable;
    public GameObject m_employeesPanelEmployeeTableButtonAll;

    //department Patients
    public GameObject m_patientsPanelSegmented;
    public GameObject m_patientsTable;
    public GameObject m_patientsPanelPatientsTableButton;

    //department Rooms
    public GameObject m_roomsPanel;

    // Validation Panel
    public GameObject m_validationPanel;

    // Character Panel
    public GameObject m_characterPanelController;

    public GameObject m_nameDepartmentButton;
    public GameObject m_nameDepartmentPanel;

    //Close Department Button
    public GameObject m_closeDepartmentButton;


    /// <summary>
    /// Start is guarded by m_initialized so that Update can call it early without attaching every
    /// button listener a second time; a second pass would add duplicate onClick handlers.
    /// </summary>
    public void Start()
    {
        if (!m_initialized)
        {
            //attach map for select department button
            m_selectDepartmentButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                m_selectDepartmentPanel.SetActive(true);
            });

            // attach open table to all employees button
            m_employeesPanelEmployeeTableButtonAll.GetComponent<Button>().onClick.AddListener(() =>
            {
                m_employeesTable.SetActive(true);

                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
                // Clearing the department before switching the filter lets the table list
                // employees of the whole hospital rather than only this department.
                m_employeesTable.GetComponent<EmployeesTable>().m_currentDepartment = null;
                m_employeesTable.GetComponent<EmployeesTable>().SwitchFilter(DisplayedCharacterType.ALL_EMPLOYEES);
                // Moving the table to the last sibling index makes it draw above the other
                // children of its parent.
                m_employeesTable.GetComponent<RectTransform>().SetSiblingIndex(m_employeesTable.transform.parent.childCount - 1);
                m_employeesTable.GetComponent<EmployeesTable>().SetStandlone();
            });

            // attach open table to all patients button
            m_patientsPanelPatientsTableButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                m_patientsTable.SetActive(true);
                m_patientsTable.GetComponent<PatientsTable>().ResetFilter();

                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
                m_patientsTable.GetComponent<RectTransform>().SetSiblingIndex(m_employeesTable.transform.parent.childCount - 1);
            });

            // Name Department buttons
            m_nameDepartmentButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
            {
                // The edit field is prefilled with the localized department type name of the
                // department shown at click time.
                m_nameDepartmentPanel.GetComponent<EditTextPanelController>().SetText(StringTable.GetInstance().GetLocalizedText(m_department.m_departmentPersistentData.m_departmentType.Entry));
                m_nameDepartmentPanel.SetActive(true);
                // The dialog is registered both as UI state and as the active dialog panel of the
                // in-game menu.
                UIStateManager.GetInstance().SetState(UIState.Dialog);
                InGameMenuController.Instance.m_activeDialogPanel = m_nameDepartmentPanel;
            });
            m_nameDepartmentPanel.GetComponent<EditTextPanelController>().SetDelegateOnTextEdited(OnEditTextDelegate);

            // attach close menu button
            m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
            {
                m_mainPanel.SetActive(false);
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
            });

            // attach listener to employee segmented view 
            m_employeesPanelSegmented.GetComponent<DepartmentEmployeePanelController>().Init(this);

            // attach listener to select department panel
            m_selectDepartmentPanel.GetComponent<SelectDepartmentFloatingController>().SetListener(this);

            // attach listener to select doctor panel
            m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate(new SelectCharacterFloatingController.SelectCharacterDelegate(OnDoctorSelected));
            // Both character pickers share the employees table held by this controller.
            m_selectDoctorPanel.GetComponent<SelectCharacterFloatingController>().m_table = m_employeesTable;

            // attach listener to select nurse panel
            m_selectNursePanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate(new SelectCharacterFloatingController.SelectCharacterDelegate(OnNurseSelected));
            m_selectNursePanel.GetComponent<SelectCharacterFloatingController>().m_table = m_employeesTable;

            // set all floating panels to display above all other ui elements
            m_selectDepartmentPanel.GetComponent<RectTransform>().SetSiblingIndex(m_selectDepartmentPanel.transform.parent.childCount - 1);
            m_selectDoctorPanel.GetComponent<RectTransform>().SetSiblingIndex(m_selectDepartmentPanel.transform.parent.childCount - 1);
            m_selectNursePanel.GetComponent<RectTransform>().SetSiblingIndex(m_selectDepartmentPanel.transform.parent.childCount - 1);

            //Close department button
            m_closeDepartmentButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
            {
                // The department is read from the hospital at click time instead of m_department,
                // and its closed flag is flipped, so each click alternates between closing and
                // reopening it.
                Hospital.Instance.GetActiveDepartment().SetClosed(!Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_closed);
            });

            m_initialized = true;
        }
    }

    /**
     * @brief Updates Active Department to new selected index
     * 
     * @param index Department index where to switch
     */
    public bool OnDepartmentSelected(int index)
    {
        // The hospital switches the active department, and room buttons are refreshed afterwards
        // so they match the new department.
        Hospital.Instance.SelectDepartment(index);

        // update room buttons
        MapEditorUIController.Instance.UpdateRoomButtons();
        // Returning true tells the select panel to close after the choice.
        return true; // panel closes on confirmation
    }

    /**
     * @brief Switches doctor to another available character
     * 
     * @param index Doctor index in department
     */
    public void OnDoctorSelected(int index)
    {
        // The index is passed unchanged to the department, which decides which doctor it refers
        // to.
        m_department.SetChiefDoctor(index);

    }

    /**
    * @brief Switches nurse to another available character
    * 
    * @param index Nurse index in department
    */
    public void OnNurseSelected(int index)
    {

    }
    /// <summary>
    /// Update refreshes the whole window every frame from the active department.
    /// </summary>
    public void Update()
    {
        if (!m_initialized)
        {
            // This makes sure the listeners exist before the first refresh uses the panels.
            Start();
        }

        // m_department is replaced each frame. When there is no active department it becomes null,
        // nothing below runs, and the panels keep their last content.
        m_department = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity();

        if (m_department != null)
        {
            // update department name
            m_departmentName.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_department.m_departmentPersistentData.m_departmentType.Entry);

            // update panel outliner
            m_employeesPanelSegmented.GetComponent<DepartmentEmployeePanelController>().UpdateEmployees(m_department);
            m_patientsPanelSegmented.GetComponent<DepartmentPatientPanelController>().UpdateDepartment(Hospital.Instance.m_activeDepartment.GetEntity());
            m_roomsPanel.GetComponent<DepartmentRoomPanelController>().UpdateRooms(m_department);

            // update validation panel
            m_validationPanel.GetComponent<DepartmentValidationPanel>().UpdateDepartment(m_department);

            //Show current department 
            m_selectDepartmentButton.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(m_department.GetDepartmentType().IconID + 1);

            // icon to close/open
            m_closeDepartmentButton.GetComponent<IconButtonController>().SetIcon(m_department.IsClosed() ? 89 : 88);

            // The status text follows the closed flag each frame, so it also reflects changes made
            // outside this window.
            m_departmentStatusText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_department.IsClosed() ? "DEPARTMENT_CLOSED" : "DEPARTMENT");

            // update tooltip
            if (m_selectDepartmentButton.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                // The tooltip is only written while the hover delay on the select button has
                // elapsed.
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_SELECT");
            }
        }
    }

    /**
     * @brief Switches currently active character
     * 
     * @param index Index of character
     */
    public void SwitchCharacter(int index, bool employee)
    {
        // For employees the index counts through doctors, then nurses, then civilian employees.
        // For example, with 2 doctors and 3 nurses, index 2 is the first nurse and index 5 is the
        // first civilian. An index past the combined count throws.
        if (employee)
        {
            // NOTE slow, but functionality is not often used
            var employees = new System.Collections.Generic.List<GLib.EntityIDPointer<GLib.Entity>>();
            employees.AddRange(m_department.m_departmentPersistentData.m_doctors);
            employees.AddRange(m_department.m_departmentPersistentData.m_nurses);
            employees.AddRange(m_department.m_departmentPersistentData.m_civilianEmployees);

            // The list is rebuilt on every call so the order always matches the current department
            // data.
            m_characterPanelController.GetComponent<CharacterPanelController>().Character = employees[index].GetEntity();
        }
        else
        {
            // For patients the index refers directly to the department's patient list.
            m_characterPanelController.GetComponent<CharacterPanelController>().Character = m_department.m_departmentPersistentData.m_patients[index].GetEntity();
        }

        m_characterPanelController.SetActive(true);
    }

    public void OnEditTextDelegate(string value)
    {
    }
}
