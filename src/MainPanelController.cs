/*
 * Runs the main in-game bar. Start wires the bar's buttons once, mostly to singleton controllers:
 * floors, zoom, time speed, skipping the night, view toggles, the management tabs and the patient
 * and employee tables. Update runs every frame. It rewrites the day and clock text, greys out time
 * buttons by view mode and current speed, refreshes the balance statistics and handles the PageUp,
 * PageDown and Escape keys. SwitchMenu toggles the pause menu and keeps InGameMenuController's
 * dialog type in step with it. All management-tab buttons go through
 * OnButtonHospitalManagementClicked.
 */
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class MainPanelController : MonoBehaviour
{
    public GameObject m_timeText;
    public GameObject m_balanceText;
    public GameObject m_menu;
    public GameObject m_menuButton;
    public GameObject m_floorUpButton;
    public GameObject m_floorDownButton;
    public GameObject m_zoomInButton;
    public GameObject m_zoomOutButton;
    public GameObject m_transparentObjectsButton;
    public GameObject m_transparentWindowsButton;

    public GameObject m_buttonTime0x;
    public GameObject m_buttonTime1x;
    public GameObject m_buttonTime4x;
    public GameObject m_buttonTime10x;
    public GameObject m_stepOneHourButton;

    public GameObject m_panelHospitalManagement;

    public GameObject m_buttonHospitalManagementInsurance;
    public GameObject m_buttonHospitalManagementDepartments;
    public GameObject m_buttonHospitalManagementBudget;
    public GameObject m_buttonHospitalManagementStatistics;
    public GameObject m_buttonHospitalManagementAmbulances;
    public GameObject m_buttonHospitalManagementBalanceBudget;
    public GameObject m_buttonPatientsTable;
    public GameObject m_buttonEmployeeTable;

    public GameObject m_patientsTable;
    public GameObject m_employeesTable;

    public GameObject m_panelStatistics;

    // Use this for initialization
    public void Start()
    {
        m_menu.SetActive(false);
        m_menuButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Resetting the editor state and mouse mode before toggling means opening the menu
            // ends any active editing tool.
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
            MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
            SwitchMenu();
        });
        m_floorUpButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            MapEditorController.sm_instance.OnFloorUp();
        });
        m_floorDownButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            MapEditorController.sm_instance.OnFloorDown();
        });
        m_zoomInButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            CameraController.sm_instance.ZoomIn();
            // Only zooming in raises a global event; zooming out does not.
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
            {
                m_eventType = GlobalEventType.GAME_ZOOMED_IN,
            });
        });
        m_zoomOutButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            CameraController.sm_instance.ZoomOut();
        });
        m_buttonTime0x.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Pausing sets the multiplier to 0 and pauses sound here. The other speeds are handled
            // entirely by GameTimeController's own methods.
            GameTimeController.Instance.TimeMultiplier = 0;
            SoundEngine.Instance.SetPaused(true);
        });
        m_buttonTime1x.GetComponent<IconButtonController>()
            .SetOnClickedDelegate(GameTimeController.Instance.OnGameSpeedNormal);
        m_buttonTime4x.GetComponent<IconButtonController>()
            .SetOnClickedDelegate(GameTimeController.Instance.OnGameSpeedFast);
        m_buttonTime10x.GetComponent<IconButtonController>()
            .SetOnClickedDelegate(GameTimeController.Instance.OnGameSpeedFastest);
        m_stepOneHourButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Only skip to the next day if the shift is currently in the night, after pressing the skip button the shift will automatically
            // be swaped to the day shift.
            if (DayTime.Instance.GetShift() == Shift.NIGHT)
            {
                // The handler does nothing during the day. That matches Update, which keeps this
                // button inactive unless the shift is NIGHT.
                DayTime.Instance.SkipUntilMorning();
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED,
                });
            }
        });
        m_transparentObjectsButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SettingsManager.Instance.m_viewSettings.m_transparentObjectsHidden.m_value =
                !SettingsManager.Instance.m_viewSettings.m_transparentObjectsHidden.m_value;
        });
        m_transparentWindowsButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value =
                !SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value;
            // After the windows setting flips, every wall and object on the current floor is
            // marked dirty so they pick up the new setting.
            Hospital.Instance.GetCurrentFloor().DirtyAllWalls();
            Hospital.Instance.GetCurrentFloor().DirtyAllObjects();
        });
        m_buttonHospitalManagementInsurance.GetComponent<IconButtonController>().SetOnClickedDelegate(
            () =>
            {
                OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.INSURANCE);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_INSURANCE_CLICKED,
                });
            });
        m_buttonHospitalManagementDepartments.GetComponent<IconButtonController>().SetOnClickedDelegate(
            () =>
            {
                OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.DEPARTMENTS);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_HM_DEPARTMENT_CLICKED,
                });
            });
        m_buttonHospitalManagementBudget.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.BUDGET);
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
            {
                m_eventType = GlobalEventType.GAME_MODE_BUDGET_CLICKED,
            });
        });

        // The balance text's plain Button opens the same budget tab and raises the same event as
        // the budget icon button.
        m_buttonHospitalManagementBalanceBudget.GetComponent<Button>().onClick.AddListener(() =>
        {
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.BUDGET);
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
            {
                m_eventType = GlobalEventType.GAME_MODE_BUDGET_CLICKED,
            });
        });

        m_buttonPatientsTable.GetComponent<Button>().onClick.AddListener(() =>
        {
            // The filter is reset and the untreated category chosen before activation. Calling
            // Update then makes the table show fresh contents when it opens.
            m_patientsTable.GetComponent<PatientsTable>().ResetFilter();
            m_patientsTable.GetComponent<PatientsTable>().SetUntreatedPatientCategory();
            m_patientsTable.SetActive(true);
            m_patientsTable.GetComponent<PatientsTable>().Update();
        });

        m_buttonEmployeeTable.GetComponent<Button>().onClick.AddListener(() =>
        {
            m_employeesTable.SetActive(true);
        });

        m_buttonHospitalManagementStatistics.GetComponent<IconButtonController>().SetOnClickedDelegate(
            () =>
            {
                OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.STATISTICS);

                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_STATICTICS_CLICKED,
                });
            });
        m_buttonHospitalManagementAmbulances.GetComponent<IconButtonController>().SetOnClickedDelegate(
            () =>
            {
                OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.AMBULANCES);
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_MODE_AMBULANCE_CLICKED,
                });
            });
    }

    // Update is called once per frame
    public void Update()
    {
        // True only in GAME_NO_WALLS or GAME_WALLS. Outside those modes every time button below is
        // inactive.
        bool buildingOrTestmode = ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS ||
                                  ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS;
        if (DayTime.Instance != null)
        {
            m_timeText.GetComponent<Text>().text =
                StringTable.GetInstance().GetLocalizedText("STATISTICS_PERIOD_DAY")
                + " "
                + DayTime.Instance.GetDay()
                + StringTable.GetInstance().GetLocalizedText("DAY_SUFFIX")
                + "   "
                + DayTime.Instance.GetDayTimeHMS().ToStringHHMM();

            // The skip button is inactive outside those modes, while time is LOCKED, or during the
            // day shift, so it can only be pressed at night.
            m_stepOneHourButton.GetComponent<IconButtonController>()
                .SetInactive(!buildingOrTestmode ||
                             GameTimeController.Instance.CurrentTimeMode == GameTimeController.TimeMode.LOCKED ||
                             DayTime.Instance.GetShift() == Shift.DAY, false);
        }

        // Each speed button is greyed out while it is the active multiplier. For example, at
        // multiplier 4 the 4x button is inactive and 0x, 1x and 10x stay usable.
        m_buttonTime0x.GetComponent<IconButtonController>()
            .SetInactive(!buildingOrTestmode || GameTimeController.Instance.TimeMultiplier == 0, false);
        m_buttonTime1x.GetComponent<IconButtonController>()
            .SetInactive(!buildingOrTestmode || GameTimeController.Instance.TimeMultiplier == 1, true);
        m_buttonTime4x.GetComponent<IconButtonController>()
            .SetInactive(!buildingOrTestmode || GameTimeController.Instance.TimeMultiplier == 4, false);
        m_buttonTime10x.GetComponent<IconButtonController>()
            .SetInactive(!buildingOrTestmode || GameTimeController.Instance.TimeMultiplier == 10, false);

        // Balance statistics are recomputed on every frame with a null first argument.
        m_panelStatistics.GetComponent<StatisticsPanelController>()
            .UpdateData(null, StatisticsPanelControllerMode.BALANCE);

        // The transparent-objects toggle is inactive in GAME_NO_WALLS, USER_INTERFACE and BUILDING
        // views.
        m_transparentObjectsButton.GetComponent<IconButtonController>().SetInactive(
            ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS ||
            ViewModeController.Instance.m_currentMode == ViewModes.USER_INTERFACE ||
            ViewModeController.Instance.m_currentMode == ViewModes.BUILDING, true);

        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            MapEditorController.sm_instance.OnFloorUp();
        }

        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            MapEditorController.sm_instance.OnFloorDown();
        }

        // Escape toggles the menu only when four things hold: no editor state is set, time is not
        // LOCKED, no closable panel is open and no dialog panel is active. Otherwise this key
        // press does nothing here.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.None &&
                GameTimeController.Instance.CurrentTimeMode != GameTimeController.TimeMode.LOCKED &&
                !MapEditorUIController.Instance.AnyClosablePanelActive() 
                && InGameMenuController.Instance.m_activeDialogPanel == null)
                SwitchMenu();
        }
    }

    /// <summary>
    /// Flips the menu's active state, then reads it back to choose the button icon, the sound and
    /// the dialog type.
    /// </summary>
    public void SwitchMenu()
    {
        m_menu.SetActive(!m_menu.activeSelf);
        if (m_menu.activeSelf)
        {
            m_menuButton.GetComponent<IconButtonController>().SetIcon(33);
            // The dialog type is PauseMenu while the menu is open and None once it closes, so
            // other code can tell the pause menu is showing.
            InGameMenuController.Instance.m_activeDialogType = DialogType.PauseMenu;
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);
        }
        else
        {
            m_menuButton.GetComponent<IconButtonController>().SetIcon(34);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1);
            InGameMenuController.Instance.m_activeDialogType = DialogType.None;
        }
    }

    /// <summary>
    /// Ignored while the UI state is Dialog. Otherwise it calls GameModePanelController first, then
    /// shows the panel on the requested tab.
    /// </summary>
    private void OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs tab)
    {
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
            return;

        GameModePanelController.Instance.OnButtonGameClicked();

        // The open sound plays only when the panel was hidden, so switching tabs on an open panel
        // is silent.
        if (!m_panelHospitalManagement.activeSelf)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);
        }

        m_panelHospitalManagement.SetActive(true);
        HospitalManagementPanelController.Instance.SetTab(tab);
    }
}
