/*
 * Wires the department heading buttons. Start sets the hire button to configure and open the
 * hiring panel for the active department and the current shift, and the budget button to open the
 * hospital management panel on its budget tab. Update refreshes the statistics panel with profit
 * data for the active department every frame.
 */
using Solrelix;
using UnityEngine;

public class DepartmentHeadingController : MonoBehaviour
{

    public GameObject m_buttonHire;
    public GameObject m_hiringPanel;
    public GameObject m_buttonBudget;
    public GameObject m_panelHospitalManagement;
    public GameObject m_panelStatistics;

    public void Start()
    {
        m_buttonHire.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            HiringManager.Instance.m_workspace = null; // Reset this! Only assign clicked bed/machine!
            // Radiology hires lab specialists; every other department type hires doctors.
            if (Hospital.Instance.GetActiveDepartment().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
            {
                m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(LopitalTypes.CharacterDoctor);
            }
            else
            {
                m_hiringPanel.GetComponent<HiringPanelController>().SetCharacterType(LopitalTypes.CharacterLabSpecialist);
            }

            m_hiringPanel.GetComponent<HiringPanelController>().SetButtons(242, 243, 245, 247);

            // The day and night shift buttons get different icon indices depending on which shift
            // is current, and the hiring manager's shift is then set to match.
            if(DayTime.Instance.GetShift() == Shift.DAY)
            {
                m_hiringPanel.GetComponent<HiringPanelController>().m_buttonDayShift.GetComponent<IconButtonController>().SetIcon(298);
                m_hiringPanel.GetComponent<HiringPanelController>().m_buttonNightShift.GetComponent<IconButtonController>().SetIcon(233);
            }
            else
            {
                m_hiringPanel.GetComponent<HiringPanelController>().m_buttonDayShift.GetComponent<IconButtonController>().SetIcon(232);
                m_hiringPanel.GetComponent<HiringPanelController>().m_buttonNightShift.GetComponent<IconButtonController>().SetIcon(299);
            }

            HiringManager.Instance.m_shift = DayTime.Instance.GetShift();

            // The panel is refreshed and raised before being shown, so it opens with the new
            // character type and shift already applied.
            m_hiringPanel.GetComponent<HiringPanelController>().Update();
            m_hiringPanel.GetComponent<DraggablePanelController>().MoveToFront();
            m_hiringPanel.SetActive(true);

			// A global event announces the click after the panel is open.
			GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_ADD_DOCTOR_CLICKED });
        });

        m_buttonBudget.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs.BUDGET);
        });
    }

    public void Update()
    {
        m_panelStatistics.GetComponent<StatisticsPanelController>().UpdateData(Hospital.Instance.m_activeDepartment.GetEntity(), StatisticsPanelControllerMode.PROFIT);
    }

    private void OnButtonHospitalManagementClicked(HospitalManagementPanelController.HospitalManagementTabs tab)
    {
        // Ignored while the UI is in the dialog state.
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
            return;

        GameModePanelController.Instance.OnButtonGameClicked();

        if (!m_panelHospitalManagement.activeSelf)
        {
            // The open sound plays only when the panel was hidden, so clicking while it is open
            // just switches tabs.
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
        }

        m_panelHospitalManagement.SetActive(true);
        HospitalManagementPanelController.Instance.SetTab(tab);
    }
}
