/*
 * Drives a department's staff panel: the chief doctor and chief nurse segments, a certainty
 * threshold gauge and four average-need gauges. Init adds a SegmentedPanelController with five
 * segments, lays out the static segments and hooks the certainty gauge so a click writes the
 * department's threshold. UpdateEmployees is called repeatedly with the current department. It
 * compares chief-doctor and staff presence with the values cached on the previous call and
 * rebuilds segment layout and click listeners only when one changed or on the first call, while
 * names, portraits, tooltips and gauges are refreshed on every call.
 */
using Solrelix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DepartmentEmployeePanelController : MonoBehaviour
{
    public DepartmentPanelController m_parent;
    public GameObject m_certaintyPanelCertaintyGauge;
    public GameObject m_gaugeDoctors;
    public GameObject m_gaugeNurses;
    public GameObject m_gaugeSpecialists;
    public GameObject m_gaugeJanitors;
    public GameObject m_needsPanelGaugeHunger;
    public GameObject m_needsPanelGaugeBladder;
    public GameObject m_needsPanelGaugeRest;
    public GameObject m_needsPanelGaugeSatisfaction;
    public GameObject m_chiefDoctorSegmentStatic;
    public GameObject m_chiefNurseSegmentStatic;
    public GameObject m_certaintySegmentStatic;
    public GameObject m_selectChiefDoctorPanel;
    public GameObject m_selectChiefNursePanel;

    /// <summary>
    /// m_hasChiefDoctor, m_hasAnyDoctor and m_hasAnyNurse hold the presence values seen on the
    /// previous UpdateEmployees call; m_initialized forces the first call to rebuild.
    /// </summary>
    bool m_hasChiefDoctor;
    bool m_hasChiefNurse;
    bool m_hasAnyDoctor;
    bool m_hasAnyNurse;
    bool m_initialized;

    public void Init(DepartmentPanelController parent)
    {
        m_parent = parent;

        // The segmented controller is added at runtime here and later fetched with GetComponent,
        // so Init must run before UpdateEmployees.
        SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanelController.Init();
        segmentedPanelController.SetSegmentCount(5);

        // Both static segments start with a one-item layout; AddSeletionListeners below reads item
        // 0 of each.
        m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout(1, 1);
        m_chiefNurseSegmentStatic.GetComponent<SegmentController>().SetLayout(1, 1);

        GetComponent<SegmentedPanelController>().UpdateSegments();
        AddSeletionListeners();

        m_certaintyPanelCertaintyGauge.GetComponent<GaugeCircularController>().SetOnClickedDelegate((float value) =>
        {
            // The gauge reports a fraction, stored as a whole percentage: 0.456 becomes 45 because
            // the cast truncates.
            m_parent.m_department.m_departmentPersistentData.m_thresholdOfCertainty = (int)(100.0f * value);
        });
    }

    public void UpdateEmployees(Department department)
    {
        bool hasChiefDoctor = department.m_departmentPersistentData.m_chiefDoctor != null;
        bool hasAnyDoctor = department.m_departmentPersistentData.m_doctors.Count > 0;
        bool hasAnyNurse = department.m_departmentPersistentData.m_nurses.Count > 0;

        // Layout changes only when presence changes; hiring the first nurse flips hasAnyNurse and
        // triggers one rebuild, while later hires do not. Chief nurse presence is not part of this
        // test.
        if(m_hasChiefDoctor != hasChiefDoctor || hasAnyDoctor != m_hasAnyDoctor || hasAnyNurse != m_hasAnyNurse || !m_initialized)
        {
            // The chief doctor segment shows one item only when a chief exists, and is set
            // inactive while the department has no doctors at all.
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().m_itemCount = hasChiefDoctor ? 1 : 0;
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetInactive(!hasAnyDoctor);
            m_chiefNurseSegmentStatic.GetComponent<SegmentController>().SetInactive(!hasAnyNurse);
            GetComponent<SegmentedPanelController>().UpdateSegments();
            m_initialized = true;

            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasChiefDoctor ? 1 : 0, 1);

            // Listeners are reattached after each rebuild; AddSeletionListeners clears existing
            // ones first, so repeated rebuilds leave one handler per button.
            AddSeletionListeners();
        }

        if (hasChiefDoctor)
        {
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = department.m_departmentPersistentData.m_chiefDoctor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(department.m_departmentPersistentData.m_chiefDoctor.GetEntity()).GetTexture();
			// Shows the chief doctor's level on a gauge out of 5.
			m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(department.m_departmentPersistentData.m_chiefDoctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level, 5);

            // Tooltip content is pushed only while the hover delay says the tooltip should be
            // showing.
            if (m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData(department.m_departmentPersistentData.m_chiefDoctor.GetEntity());
            }
        }

        if (m_certaintySegmentStatic.GetComponentInChildren <HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_CERTAINTY_GAUGE");
        }

        UIManager.CheckHover(m_chiefDoctorSegmentStatic, 0, SegmentItemInteractivity.INTERACTIVE);
        UIManager.CheckHover(m_chiefNurseSegmentStatic, 0, SegmentItemInteractivity.INTERACTIVE);

        // The integer percentage is turned back into a 0..1 fraction for the gauge, with a label
        // such as "45%".
        m_certaintyPanelCertaintyGauge.GetComponent<GaugeCircularController>().SetValues(department.m_departmentPersistentData.m_thresholdOfCertainty / 100.0f, department.m_departmentPersistentData.m_thresholdOfCertainty + "%");

        // Each need is looked up in the returned dictionary by its database entry.
        Dictionary<GameDBNeed, float> averageNeeds = department.GetAverageEmployeeNeeds();
        // Hunger, bladder and rest are inverted so a fuller gauge means a lower need: an average
        // of 30 shows as 70 out of 100. Satisfaction is shown uninverted.
        m_needsPanelGaugeHunger.GetComponent<GaugeIconsController>().SetValues(100 - (int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_STAFF")], 100);
        m_needsPanelGaugeBladder.GetComponent<GaugeIconsController>().SetValues(100 - (int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER")], 100);
        m_needsPanelGaugeRest.GetComponent<GaugeIconsController>().SetValues(100 - (int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_REST")], 100);
        m_needsPanelGaugeSatisfaction.GetComponent<GaugeIconsController>().SetValues((int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION")], 100);

        // Cached only at the end so the comparison above always sees the previous call's values.
        m_hasChiefDoctor = hasChiefDoctor;
        m_hasAnyDoctor = hasAnyDoctor;
        m_hasAnyNurse = hasAnyNurse;
    }

    /// <summary>
    /// Clears existing click handlers, then adds one that opens the chief doctor or chief nurse
    /// picker panel.
    /// </summary>
    private void AddSeletionListeners()
    {
        // Selecting Chief Doctor
        m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.RemoveAllListeners();
        m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(() =>
        {
            // Reads the hospital's active department at click time, not the department passed to
            // UpdateEmployees; with no doctors the click does nothing.
            if (Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_doctors.Count > 0)
            {
                m_selectChiefDoctorPanel.SetActive(true);
            }
        });

        // Selecting Chief Nurse
        m_chiefNurseSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.RemoveAllListeners();
        m_chiefNurseSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(() =>
        {
            // Same rule for nurses: the picker opens only when the active department has at least
            // one nurse.
            if (Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_nurses.Count > 0)
            {
                m_selectChiefNursePanel.SetActive(true);
            }
        });
    }
}
