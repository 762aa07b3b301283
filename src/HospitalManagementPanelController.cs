/*
 * Singleton controller for the hospital management window. It switches between five tabs, sizes
 * the window to the active tab, and renames the hospital. SetTab shows only the chosen tab, sets
 * the tab button icons and raises a global event. It then rebuilds that tab's content, sets the
 * title and calls UpdateSize. Start wires the close, tab and name buttons and opens the
 * departments tab. Update shows the hospital name and refreshes the profit statistics every frame.
 * Other controllers call UpdateDepartments or UpdateInsurance through Instance to refresh a tab
 * and resize the window.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HospitalManagementPanelController : MonoBehaviour {
    public GameObject m_panel;
    public GameObject m_panelStatistics;
    public GameObject m_panelInsurance;
    public GameObject m_textHospitalName;
    public GameObject m_textCurrentSheet;
    public GameObject m_closeButton;

    public GameObject m_tabDepartments;
    public GameObject m_tabInsurance;
    public GameObject m_tabStatistics;
    public GameObject m_tabBudget;
    public GameObject m_tabAmbulances;

    public GameObject m_tabButtonDepartments;
    public GameObject m_tabButtonInsurance;
    public GameObject m_tabButtonStatistics;
    public GameObject m_tabButtonBudget;
    public GameObject m_tabButtonAmbulances;

    public GameObject m_nameHospitalButton;
    public GameObject m_nameHospitalPanel;

    private HospitalManagementTabs m_activeTabType; 
    /// <summary>
    /// This is the tab UpdateSize measures. It is null until SetTab first runs, and UpdateSize does
    /// nothing while it is null.
    /// </summary>
    public GameObject m_activeTab;

    public static HospitalManagementPanelController Instance { get; private set; }
    public void Awake()
    {
        // The first instance is kept. Any later copy destroys its own GameObject.
        if (Instance == null)
            Instance = this;
        else if (Instance != this)
            Destroy(gameObject);
    }

    public void SetTab(HospitalManagementTabs tab)
    {
        m_activeTabType = tab;

        // Exactly one of the five tab objects ends up active.
        m_tabDepartments.SetActive(m_activeTabType == HospitalManagementTabs.DEPARTMENTS);
        m_tabInsurance.SetActive(m_activeTabType == HospitalManagementTabs.INSURANCE);
        m_tabStatistics.SetActive(m_activeTabType == HospitalManagementTabs.STATISTICS);
        m_tabBudget.SetActive(m_activeTabType == HospitalManagementTabs.BUDGET);
        m_tabAmbulances.SetActive(m_activeTabType == HospitalManagementTabs.AMBULANCES);

        switch (m_activeTabType)
        {
            case HospitalManagementTabs.DEPARTMENTS:
                m_activeTab = m_tabDepartments;
                // The arguments are in the order departments, insurance, ambulance, budget,
                // statistics. Each case differs from 224, 226, 77, 228, 230 only in the selected
                // tab's own slot.
                SetButtons(225, 226, 77, 228, 230);

                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_HM_DEPARTMENT_CLICKED });

                m_tabDepartments.GetComponent<HospitalManagementDepartmentsController>().UpdateDepartmentPanels();
                break;
            case HospitalManagementTabs.INSURANCE:
                m_activeTab = m_tabInsurance;
                SetButtons(224, 227, 77, 228, 230);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_INSURANCE_CLICKED });

                m_tabInsurance.GetComponent<HospitalManagementInsuranceController>().UpdateInsurancePanels();
                break;
            // Selecting the statistics tab rebuilds nothing; its controller updates itself.
            case HospitalManagementTabs.STATISTICS:
                m_activeTab = m_tabStatistics;
                SetButtons(224, 226, 77, 228, 231);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_STATICTICS_CLICKED });
                break;
            case HospitalManagementTabs.BUDGET:
                m_activeTab = m_tabBudget;
                SetButtons(224, 226, 77, 229, 230);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_BUDGET_CLICKED });

                // The budget tab is set to the current day before its panels are built.
                m_tabBudget.GetComponent<HospitalManagementBudgetController>().m_day = DayTime.Instance.GetDay();
                m_tabBudget.GetComponent<HospitalManagementBudgetController>().UpdateDepartmentBudgetPanels();
                break;
            case HospitalManagementTabs.AMBULANCES:
                m_activeTab = m_tabAmbulances;
                SetButtons(224, 226, 78, 228, 230);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_AMBULANCE_CLICKED });

                m_tabAmbulances.GetComponent<HospitalManagementAmbulancesController>().UpdateAmbulancePanels();
                break;

            default:
                // Any value outside the five tabs throws.
                throw new ArgumentOutOfRangeException();
        }

        // The title's string key is the enum name, for example "BUDGET". Renaming an enum member
        // changes which key is looked up.
        m_textCurrentSheet.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_activeTabType.ToString());
        UIManager.UpdateFont(m_textCurrentSheet);

        UpdateSize();
    }

    public void UpdateSize()
    {
        if (m_activeTab != null)
        {
            // Window height = tab height + 155, and the tab's anchored y = -height / 2 - 165. For
            // example, a 400-high tab gives a window 555 high and y = -365.
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, m_activeTab.GetComponent<RectTransform>().sizeDelta.y + 155);
            m_activeTab.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_activeTab.GetComponent<RectTransform>().sizeDelta.y / 2f - 165);
        }
    }

    public void SetButtons(int departments, int insurance, int ambulance, int budget, int statistics)
    {
        m_tabButtonDepartments.GetComponent<IconButtonController>().SetIcon(departments);
        m_tabButtonInsurance.GetComponent<IconButtonController>().SetIcon(insurance);
        m_tabButtonAmbulances.GetComponent<IconButtonController>().SetIcon(ambulance);
        m_tabButtonBudget.GetComponent<IconButtonController>().SetIcon(budget);
        m_tabButtonStatistics.GetComponent<IconButtonController>().SetIcon(statistics);
    }
    
    // Use this for initialization
    public void Start()
    {
        // m_panel is hidden here, and Update turns it back on from the first frame that follows.
        m_panel.SetActive(false);
        // Close deactivates the whole window, which stops this Update until the window is shown
        // again.
        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate { gameObject.SetActive(false); UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1f); });
        m_tabButtonDepartments.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate { SetTab(HospitalManagementTabs.DEPARTMENTS); });
        m_tabButtonInsurance.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate { SetTab(HospitalManagementTabs.INSURANCE); });
        m_tabButtonStatistics.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate { SetTab(HospitalManagementTabs.STATISTICS); });
        m_tabButtonBudget.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate { SetTab(HospitalManagementTabs.BUDGET); });
        m_tabButtonAmbulances.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate { SetTab(HospitalManagementTabs.AMBULANCES); });

        // Renaming fills the editor with the current name, shows it, enters the dialog state and
        // registers it as the active dialog. OnEditTextDelegate undoes each of these steps.
        m_nameHospitalButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate {
            m_nameHospitalPanel.GetComponent<EditTextPanelController>().SetText(Hospital.Instance.m_state.m_hospitalName);
            m_nameHospitalPanel.SetActive(true);
            UIStateManager.GetInstance().SetState(UIState.Dialog);
            InGameMenuController.Instance.m_activeDialogPanel = m_nameHospitalPanel;
        });

        m_nameHospitalPanel.GetComponent<EditTextPanelController>().SetDelegateOnTextEdited(OnEditTextDelegate);

        // The departments tab is opened in Start, so m_activeTab is set before the first Update
        // and the first resize.
        SetTab(HospitalManagementTabs.DEPARTMENTS);
    }

    // Update is called once per frame
    public void Update () 
	{
	    m_panel.SetActive(true);
	    // A null or empty name shows the localized NO_NAME text.
	    m_textHospitalName.GetComponent<Text>().text = string.IsNullOrEmpty(Hospital.Instance.m_state.m_hospitalName) ? StringTable.GetInstance().GetLocalizedText("NO_NAME") : Hospital.Instance.m_state.m_hospitalName;
        UIManager.UpdateFont(m_textHospitalName);

        m_panelStatistics.GetComponent<StatisticsPanelController>().UpdateData(null, StatisticsPanelControllerMode.PROFIT);
    }

    public void OnEditTextDelegate(string value)
    {
        // The value is stored as typed. An empty value makes the header show NO_NAME.
        Hospital.Instance.m_state.m_hospitalName = value;
        UIStateManager.GetInstance().SetState(UIState.Normal);
        InGameMenuController.Instance.m_activeDialogPanel = null;
        m_nameHospitalPanel.SetActive(false);
    }

    public void UpdateDepartments()
    {
        m_tabDepartments.GetComponent<HospitalManagementDepartmentsController>().UpdateDepartmentPanels();
        UpdateSize();
    }

    /// <summary>
    /// This refreshes only the rows that already exist. The set of rows is rebuilt only when SetTab
    /// selects the insurance tab.
    /// </summary>
    public void UpdateInsurance()
    {
        m_tabInsurance.GetComponent<HospitalManagementInsuranceController>().UpdateIncuranceCompanies();
        UpdateSize();
    }
    
    public enum HospitalManagementTabs
    {
        DEPARTMENTS,
        INSURANCE,
        STATISTICS,
        BUDGET,
        AMBULANCES
    }

}
