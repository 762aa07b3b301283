/*
 * Refreshes the patient summary in the department window: each UpdateDepartment call lays out the
 * three single-item segments (most critical, angriest and happiest patient) only when the patient
 * count differs from the previous call, fills each with a name, portrait and satisfaction gauge,
 * and then sets four average-need gauges. m_patientCount carries the count from one call to the
 * next. Click listeners are attached after each relayout and look the patient up again at click
 * time. OpenCharacterCard then hands that patient to the character panel held by the
 * DepartmentPanelController on the parent object.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;

/**
 * @brief Panel Controller for Patients Summary on Department Window
 */

public class DepartmentPatientPanelController : MonoBehaviour
{

    // Patient Needs
    public GameObject m_needsPanelGaugeHunger;
    public GameObject m_needsPanelGaugeBladder;
    public GameObject m_needsPanelGaugeDiscomfort;
    public GameObject m_needsPanelGaugeSatisfaction;


    // Characters
    public GameObject m_mostCriticalPatientSegmentObjectStatic;
    public GameObject m_mostAngryPatientSegmentObjectStatic;
    public GameObject m_mostHappyPatientSegmentObjectStatic;


    /// <summary>
    /// -1 can never equal a real list count, so the first UpdateDepartment call always takes the
    /// layout branch.
    /// </summary>
    private int m_patientCount = -1;

    /// <summary>
    /// DepartmentPanelController.Update calls this every frame with the active department, so the
    /// per-call work here repeats each frame.
    /// </summary>
    public void UpdateDepartment(Solrelix.Department department)
    {
        // NOTE it's a bit heavy to manage all the information here, might even be moved into department data itself
        int count = department.m_departmentPersistentData.m_patients.Count;

        // Each segment gets one item when any patient exists and zero when there are none, so a
        // count change from 3 to 5 leaves the layout as it was but still reattaches the listeners.
        if (m_patientCount != count)
        {
            // if patient count in department's changed, we need to update presenter controllers
            m_mostCriticalPatientSegmentObjectStatic.GetComponent<SegmentController>().SetLayout((count > 0) ? 1 : 0, 1);
            m_mostAngryPatientSegmentObjectStatic.GetComponent<SegmentController>().SetLayout((count > 0) ? 1 : 0, 1);
            m_mostHappyPatientSegmentObjectStatic.GetComponent<SegmentController>().SetLayout((count > 0) ? 1 : 0, 1);
            // This runs only when the count changes, so listeners are added once per change rather
            // than once per frame.
            AddSelectionListeners();
        }

        // Inside this block the critical patient is used without a null check, which relies on the
        // patient list being nonempty. The angriest and happiest lookups are null-checked.
        if (count > 0)
        {
            Entity critical = department.GetMostCriticalPatient();
            m_mostCriticalPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = critical.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_mostCriticalPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(critical).GetTexture();
            // The gauge shows total satisfaction against a maximum of 100.
            m_mostCriticalPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(critical.GetComponent<Solrelix.MoodComponent>().GetTotalSatisfaction(), 100);
            // Once the pointer has hovered long enough over this item, the shared patient tooltip
            // is refreshed with this patient's data.
            if (m_mostCriticalPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(critical);
            }

            Entity angriest = department.GetAngriestPatient();
            if (angriest != null)
            {
                m_mostAngryPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = angriest.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
                m_mostAngryPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(angriest).GetTexture();
                m_mostAngryPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(angriest.GetComponent<Solrelix.MoodComponent>().GetTotalSatisfaction(), 100);
                if (m_mostAngryPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(angriest);
                }
            }

            Entity happiest = department.GetHappiestPatient();
            if (happiest != null)
            {
                m_mostHappyPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = happiest.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
                m_mostHappyPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(happiest).GetTexture();
                m_mostHappyPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(happiest.GetComponent<Solrelix.MoodComponent>().GetTotalSatisfaction(), 100);
                if (m_mostHappyPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData(happiest);
                }
            }
        }

        // update needs
        System.Collections.Generic.Dictionary<GameDBNeed, float> averageNeeds = department.GetAveragePatientNeeds();
        // Hunger and bladder averages are shown inverted: an average hunger of 30 is displayed as
        // 70 of 100. The int cast truncates, so 29.9 becomes 29 and shows as 71. Discomfort and
        // satisfaction are shown uninverted. The dictionary indexer throws if a need key is
        // absent.
        m_needsPanelGaugeHunger.GetComponent<GaugeIconsController>().SetValues(100 - (int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT")], 100);
        m_needsPanelGaugeBladder.GetComponent<GaugeIconsController>().SetValues(100 - (int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_BLADDER")], 100);
        m_needsPanelGaugeDiscomfort.GetComponent<GaugeIconsController>().SetValues((int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_DISCOMFORT")], 100);
        m_needsPanelGaugeSatisfaction.GetComponent<GaugeIconsController>().SetValues((int)averageNeeds[Database.Instance.GetEntry<GameDBNeed>("NEED_SATISFACTION")], 100);
        // Stored last so that the next call compares against this frame's count.
        m_patientCount = count;
    }

    /**
     * @brief Set up listeners on items to open character cards
     */
    public void AddSelectionListeners()
    {
        // Each handler reads the patient from the hospital's active department at click time, not
        // from the department passed to UpdateDepartment. This keeps the card in step with later
        // selections.
        m_mostCriticalPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(delegate
        {
            Entity critical = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity().GetMostCriticalPatient();
            if (critical != null) // prevent ctd
            {
                OpenCharacterCard(critical);
            }
        });

        m_mostAngryPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(delegate
        {
            Entity angriest = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity().GetAngriestPatient();
            if (angriest != null) // prevent ctd
            {
                OpenCharacterCard(angriest);
            }
        });

        m_mostHappyPatientSegmentObjectStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(delegate
        {
            Entity happiest = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity().GetHappiestPatient();
            if (happiest != null) // prevent ctd
            {
                OpenCharacterCard(happiest);
            }
        });
    }


    /// <summary>
    /// Reaches the DepartmentPanelController on the parent object, so this panel must be a direct
    /// child of the object holding that controller.
    /// </summary>
    private void OpenCharacterCard(Entity character)
    {
        transform.parent.gameObject.GetComponent<DepartmentPanelController>().m_characterPanelController.GetComponent<CharacterPanelController>().Character = character;
        transform.parent.gameObject.GetComponent<DepartmentPanelController>().m_characterPanelController.SetActive(true);
        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1.0f);
    }
}
