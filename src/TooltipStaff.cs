/*
 * Fills a staff tooltip from an employee entity: name, portrait, shift icon, salary, satisfaction,
 * two specialization slots, department icon, occupation text and a level gauge. The role is found
 * by checking for behavior components in a fixed order. The first match chooses which of four
 * level gauges SetLevelGauge shows. For doctors and nurses, it also replaces the occupation text
 * with a title picked by level.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;
using Updater = UnityEngine.Events.UnityAction;

public class TooltipStaff : TooltipBase
{
    public GameObject m_textStaffName;
    public GameObject m_textSpecialization1;
    public GameObject m_textSpecialization2;
    public GameObject m_textOccupation;
    public GameObject m_textSalary;
    
    public GameObject m_staffIcon;
    public GameObject m_shiftIcon;
    public GameObject m_specializationIcon1;
    public GameObject m_specializationIcon2;
    public GameObject m_departementsIcon;
    
    public GameObject m_gaugeSatisfaction;
    public GameObject m_gaugeLevelDoctor;
    public GameObject m_gaugeLevelNurse;
    public GameObject m_gaugeLevelLabSpecialist;
    public GameObject m_gaugeLevelJanitor;

    /// <summary>
    /// The employee must carry CharacterPersonalInfoComponent, EmployeeComponent and MoodComponent.
    /// It also needs a department reachable through m_state.m_department.GetEntity().
    /// </summary>
    public void UpdateData(Entity employee)
    {
        var personalInfo = employee.GetComponent<CharacterPersonalInfoComponent>();
        var employeeComponent = employee.GetComponent<EmployeeComponent>();
        
        m_textStaffName.GetComponent<Text>().text = personalInfo.m_personalInfo.GetFullName();
        UIManager.UpdateFont(m_textStaffName);
        m_staffIcon.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(employee).GetTexture();

        // Every shift other than Shift.DAY gets icon 87.
        if(employeeComponent.m_state.m_shift == Shift.DAY)
        {
            m_shiftIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(85);
        }
        else
        {
            m_shiftIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(87);
        }
        //Image of medic
        m_staffIcon.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(employee).GetTexture();
        //Salary
        m_textSalary.GetComponent<Text>().text = "$ " + employeeComponent.m_state.m_salary.ToString();
        
        m_gaugeSatisfaction.GetComponent<GaugeIconsController>().SetValues(employee.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
        
        var specilization1 = employeeComponent.m_state.m_skillSet.m_specialization1;
        var specilization2 = employeeComponent.m_state.m_skillSet.m_specialization2;
        // The level is converted to a percentage as (level - 1) * 25, then truncated: level 1
        // gives 0%, 3 gives 50% and 5 gives 100%. An empty slot shows the SEGMENT_NONE text and
        // the ICON_NONE_WHITE icon.
        m_textSpecialization1.GetComponent<Text>().text = specilization1 == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : (int)((specilization1.m_level - 1.0f) * 25.0f)  + "%";
        m_specializationIcon1.GetComponent<Image>().sprite = specilization1 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) : IconManager.Instance.GetIcon(specilization1.m_gameDBSkill.Entry.IconIndex);
        m_textSpecialization2.GetComponent<Text>().text = specilization2 == null ? StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE") : (int)((specilization2.m_level - 1.0f) * 25.0f) + "%";
        m_specializationIcon2.GetComponent<Image>().sprite = specilization2 == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) : IconManager.Instance.GetIcon(specilization2.m_gameDBSkill.Entry.IconIndex);

        // The department icon uses the same +1 index offset as the patient tooltip.
        m_departementsIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(employeeComponent.m_state.m_department.GetEntity().GetDepartmentType().IconID + 1);
                                                                                      
        // This default occupation from personal info is kept for lab specialists, janitors and any
        // role that matches no branch.
        string occupation = StringTable.GetInstance().GetLocalizedText(personalInfo.m_personalInfo.m_occupation.Entry);
        // When no behavior matches, SetLevelGauge is not called, so the four gauges keep whatever
        // visibility an earlier call left.
        if (employee.GetComponent<BehaviorDoctor>() != null)
        {
            // m_level indexes the doctor title table directly and must be within its bounds. The
            // doctor gauge has a maximum of 5, while the other roles use 3.
            occupation = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level]);
            SetLevelGauge(true, false, false, false);
            m_gaugeLevelDoctor.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 5);
        }
        else if (employee.GetComponent<BehaviorNurse>() != null)
        {
            // The nurse title table is indexed by m_level in the same way, so m_level must be
            // within its bounds too.
            occupation = StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level]);
            SetLevelGauge(false, true, false, false);
            m_gaugeLevelNurse.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 3);
        }
        else if (employee.GetComponent<BehaviorLabSpecialist>() != null)
        {
            SetLevelGauge(false, false, true, false);
            m_gaugeLevelLabSpecialist.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 3);
        }
        else if (employee.GetComponent<BehaviorJanitor>() != null)
        {
            SetLevelGauge(false, false, false, true);
            m_gaugeLevelJanitor.GetComponentInChildren<GaugeIconsController>().SetValues(employee.GetComponent<EmployeeComponent>().m_state.m_level, 3);
        }

        m_textOccupation.GetComponent<Text>().text = occupation;

        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }

    /// <summary>
    /// Turns each of the four level gauges on or off. The calls in UpdateData pass exactly one
    /// true, so only the matching role's gauge is visible.
    /// </summary>
    public void SetLevelGauge(bool doctorOn, bool nurseOn, bool labSpecialistOn, bool janitor)
    {
        m_gaugeLevelDoctor.SetActive(doctorOn);
        m_gaugeLevelNurse.SetActive(nurseOn);
        m_gaugeLevelLabSpecialist.SetActive(labSpecialistOn);
        m_gaugeLevelJanitor.SetActive(janitor);
    }
}
