/*
 * Maintains a strip of icon buttons, one per hospital department, plus a department management
 * button and an optional add-department button. A single instance is kept through Awake and
 * exposed as Instance. Start creates the button list, so CreateButtons and Update rely on it
 * having run. CreateButtons rebuilds every department button and must run again after the
 * department list changes, because Update and SetButtonColors index buttons by department
 * position. Update then recolors buttons to mark the active department, keeps the add button after
 * the last icon, shows tooltips and enlarges hovered icons. Clicking an icon either selects that
 * department or, if it is already selected, opens the management view.
 */
using System;
using System.Collections.Generic;
using Solrelix;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SelectDepartmentIconPanelController : MonoBehaviour {

    public GameObject       m_mainPanel;
    public GameObject       m_prefabButton;
    public GameObject       m_prefabNewDepartmentPanel;

    List<GameObject>        m_selectDepartmentButtons;
    GameObject              m_newDepartmentButton;
    public GameObject       m_departmentManagementButton;

    private static SelectDepartmentIconPanelController sm_instance;    

    /// <summary>
    /// When true, CreateButtons creates the add-department button, but only once.
    /// </summary>
    public bool             m_createAddDepartmentButton = false;



    /// <summary>
    /// The first instance to wake becomes the singleton, and any later instance destroys its whole
    /// GameObject.
    /// </summary>
    public void Awake() {
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            GameObject.Destroy(this.gameObject);
            
        }
    }

    

    public static SelectDepartmentIconPanelController Instance {
        get {
            return sm_instance;
        }
    }
    public void Start() {

        

        m_selectDepartmentButtons = new List<GameObject>();
        
        
    }

    public void Update() {

        // SetButtonColors reads the active department entity, so it is skipped while there is
        // none. The add button takes the slot after the last icon: with 3 departments it sits at x
        // 80 + 30*3 = 170. Otherwise it takes the first slot at x 80.
        if (m_selectDepartmentButtons.Count > 0 && Hospital.Instance.m_activeDepartment.GetEntity() != null) {
            SetButtonColors();
            if (m_newDepartmentButton != null)
            {
                m_newDepartmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(80f + 30f * m_selectDepartmentButtons.Count, -15f);
            }

        } else  {
            if (m_newDepartmentButton != null)
            {
                m_newDepartmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(80f, -15f);
            }
        }

        if (m_departmentManagementButton.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() && TooltipManager.Instance.GetTooltipComponent<TooltipText>() != null) {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_CURRENT");
        }

        if (m_selectDepartmentButtons.Count == 0) {
            return;
        }

        // The loop runs over departments but indexes buttons, so the two lists must have the same
        // length.
        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++) {
            HoverTooltipDelay htd = m_selectDepartmentButtons[i].GetComponent<HoverTooltipDelay>();
            if (htd.ShouldShowToolTip()) {
                // The tooltip text is the department type's database ID converted to a string.
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText( Hospital.Instance.m_departments[i].m_departmentPersistentData.m_departmentType.Entry.DatabaseID.ToString() );
            }

            Image im = m_selectDepartmentButtons[i].GetComponent<Image>();
            if (im != null) {
                if (htd.IsMouseOver()) {
                    // A hovered department icon grows by 10%, and the management button below
                    // grows by 5%.
                    im.gameObject.transform.localScale = new Vector3(1.10f, 1.10f, 1f);
                } else {
                    im.gameObject.transform.localScale = Vector3.one;
                }
            }



        }

        // department management button
        m_departmentManagementButton.SetActive(true);
        Image im2 = m_departmentManagementButton.GetComponent<Image>();
        if (im2 != null) {
            if (m_departmentManagementButton.GetComponent<HoverTooltipDelay>().IsMouseOver())
            {
                im2.gameObject.transform.localScale = new Vector3(1.05f, 1.05f, 1f);
            }
            else
            {
                im2.gameObject.transform.localScale = Vector3.one;
            }
        }
    }

    void OnButtonNewDepartmentClicked() {
        m_prefabNewDepartmentPanel.SetActive(true);
        
    }

    public void CreateButtons() {
        
        // The old buttons are destroyed immediately rather than at the end of the frame, before
        // their replacements are made.
        foreach (GameObject button in m_selectDepartmentButtons) {
            DestroyImmediate(button);
        }
        m_selectDepartmentButtons.Clear();

        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++) {

            // The list was just cleared and the helper appends, so the new button lands at index
            // i.
            CreateDepartmentSelectionButton(i);
            
            // This base icon is overwritten by SetButtonColors at the end of CreateButtons.
            m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().IconID);
            m_selectDepartmentButtons[i].SetActive(true);
        }

        // The previous listener is removed first, so calling CreateButtons repeatedly keeps a
        // single click handler.
        m_departmentManagementButton.GetComponent<Button>().onClick.RemoveListener(OnButtonDepartmentManagementClicked);
        m_departmentManagementButton.GetComponent<Button>().onClick.AddListener(OnButtonDepartmentManagementClicked);

        // Create add department button
        if (m_newDepartmentButton == null && m_createAddDepartmentButton) {
            m_newDepartmentButton = (GameObject)Instantiate(m_prefabButton, new Vector3(0,0,0), Quaternion.identity);
            m_newDepartmentButton.transform.SetParent(m_mainPanel.transform, false);
            m_newDepartmentButton.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
            m_newDepartmentButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);

            m_newDepartmentButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_PLUS);
            // The plus button opens the new-department panel.
            m_newDepartmentButton.GetComponent<Button>().onClick.AddListener(delegate { OnButtonNewDepartmentClicked(); });

            m_newDepartmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(80f, -15f);
        }
        SetButtonColors();
        
    }
    void SetButtonColors() {
        for (int i = 0; i < Hospital.Instance.m_departments.Count; i++)
        {   
            if (Hospital.Instance.m_activeDepartment == Hospital.Instance.m_departments[i])
            {
                m_selectDepartmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_ACTIVE;
            }
            else {
                m_selectDepartmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_DEFAULT;
            }

            // The icon is offset from the type's IconID by +1 when the department accepts
            // outpatients or inpatients, and by +3 when it accepts neither. With IconID 40 that
            // gives 41 or 43.
            m_selectDepartmentButtons[i].GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_departments[i].GetDepartmentType().IconID + 1 + ((Hospital.Instance.m_departments[i].AcceptsOutpatients() || Hospital.Instance.m_departments[i].AcceptsInpatients()) ? 0 : 2));
        }

        // The management button shows the active department's icon at offset 0, or at offset 3
        // when that department accepts no patients.
        m_departmentManagementButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry.IconID + ((Hospital.Instance.m_activeDepartment.GetEntity().AcceptsOutpatients() || Hospital.Instance.m_activeDepartment.GetEntity().AcceptsInpatients()) ? 0 : 3));
    }

    

    /// <summary>
    /// Buttons are spaced 30 units apart from x 80, so index 0 sits at 80 and index 1 at 110. Index
    /// is a parameter, so each click delegate keeps its own value. The button starts inactive, and
    /// CreateButtons activates it after setting its sprite.
    /// </summary>
    void CreateDepartmentSelectionButton(int index)
    {
        GameObject newButton = (GameObject)Instantiate(m_prefabButton, new Vector3(0f, 0f), Quaternion.identity);
        newButton.transform.SetParent(m_mainPanel.transform, false);
        newButton.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
        newButton.GetComponent<RectTransform>().position = new Vector3(0, 0, 0);
        newButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(80f + 30f * index, -15f);
        
        // set button listener method
        newButton.GetComponent<Button>().onClick.AddListener(delegate { OnSelectDepartment(index); });

        // Add tooltip component
        newButton.AddComponent<HoverTooltipDelay>();

        newButton.SetActive(false);

        m_selectDepartmentButtons.Add(newButton);
    }

    /// <summary>
    /// Nothing happens while a dialog is open. The window sound plays only when the view is not
    /// already in logistics mode, but the mode switch and the event happen either way.
    /// </summary>
    void OnButtonDepartmentManagementClicked() {

        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
        {
            return;
        }

        if (ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
        }

        GameModePanelController.Instance.OnButtonLogisticsClicked();

        // post event
        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_DEPARTMENT_CARD_OPENED });
    }
    /// <summary>
    /// A click on the already selected department opens the management view. Any other click
    /// selects it, hides the main panel, marks the map editor's department rooms dirty and posts
    /// the switch event with the new active department's type.
    /// </summary>
    void OnSelectDepartment(int index) {

        if (Hospital.Instance.IsDepartmentSelected(index))
        {
            OnButtonDepartmentManagementClicked();
        }
        else
        {
            Hospital.Instance.SelectDepartment(index);

            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);

            m_mainPanel.SetActive(false);

            gameObject.SetActive(true);
            MapEditorUIController.Instance.m_departmentRoomsDirty = true;

            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_DEPARTMENT_SWITCHED, m_department = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType() });
        }
        
    }
}
