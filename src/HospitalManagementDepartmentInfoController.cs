/*
 * Shows one department's summary row on the management screen: icon, localized name, today's
 * running profit, cure ratio, staff count, hospitalized patients, reputation stars and a validity
 * check, plus the hover tooltips for the check and the stars. Init connects the close button.
 * UpdateDepartment stores the department and redraws every field, and the list controller calls it
 * every frame. CloseDepartment toggles the stored department between open and closed, so it acts
 * on whichever department the latest UpdateDepartment call passed in.
 */
using System.Text;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HospitalManagementDepartmentInfoController : MonoBehaviour
{
    public GameObject m_icon;
    public GameObject m_name;
    public GameObject m_textProfit;
    public GameObject m_textCured;
    public GameObject m_textDoctors;
    public GameObject m_textHospitalized;
    public GameObject m_deleteButton;

    public GameObject m_validationIcon;

    public GameObject m_gaugeStars;

    /// <summary>
    /// Department set by UpdateDepartment and read back by CloseDepartment and the prestige
    /// tooltip.
    /// </summary>
    private EntityIDPointer<Department> m_department;

    private DeleteDepartmentButtonDelegate m_deleteDepartmentButtonDelegate;
    
    public delegate void DeleteDepartmentButtonDelegate();

    public void Init(Department department)
    {
        // The close button acts on the department stored by the latest UpdateDepartment call.
        m_deleteButton.GetComponent<IconButtonController>().SetOnClickedDelegate(CloseDepartment);
    }

    public void UpdateDepartment(Department department, DeleteDepartmentButtonDelegate deleteDepartmentButtonDelegate, int index)
    {
        m_department = department;
        m_deleteDepartmentButtonDelegate = deleteDepartmentButtonDelegate;
        // Profit is computed for the current day only; this row has no day selection.
        DailyStatistics stats = department.GetComputedStatistics(DayTime.Instance.GetDay());

        m_icon.GetComponent<IconButtonController>().SetIcon(department.GetDepartmentType().IconID);
        m_name.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
        UIManager.UpdateFont(m_name);

        m_textProfit.GetComponent<Text>().text = "$" + stats.m_runningProfit;
        // The cure ratio is treated over treated plus untreated, so 7 treated and 3 untreated
        // reads "7/10".
        m_textCured.GetComponent<Text>().text = department.m_departmentPersistentData.m_todaysStatistics.m_treatedPatients + "/" + (department.m_departmentPersistentData.m_todaysStatistics.m_treatedPatients + department.m_departmentPersistentData.m_todaysStatistics.m_untreatedPatients);
        // The staff count sums doctors, nurses and lab specialists.
        m_textDoctors.GetComponent<Text>().text = (department.m_departmentPersistentData.m_doctors.Count + department.m_departmentPersistentData.m_nurses.Count + department.m_departmentPersistentData.m_labSpecialists.Count).ToString();
        // Hospitalized patients over the count of valid objects of the "hospitalization" kind.
        m_textHospitalized.GetComponent<Text>().text = department.GetHospitalizedPatientCount() + "/" + department.GetValidObjectCount("hospitalization");

        // Icon 89 marks a closed department and 88 an open one; CloseDepartment uses the same
        // pair.
        m_deleteButton.GetComponent<IconButtonController>().SetIcon(department.IsClosed() ? 89 : 88);

        // Reputation is scaled to a 0-100 gauge and truncated by the int cast, so 0.756 shows as
        // 75 of 100.
        m_gaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int) (department.m_departmentPersistentData.m_todaysStatistics.m_reputation * 100), 100);

        var useICU = false;
        var useClinic = false;
        // Radiology only needs a working clinic and the ICU only a working hospitalization, while
        // every other department needs both. The two flags record which special case applied, for
        // the tooltip below.
        if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
        {
            useClinic = true;
            if (department.HasWorkingClinic())
                m_validationIcon.GetComponent<IconController>().SetIcon(IconManager.ICON_CHECKED);
            else m_validationIcon.GetComponent<IconController>().SetIcon(IconManager.ICON_WARNING_RED);
        }
        else if (department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
        {
            useICU = true;
            if (department.HasWorkingHospitalization())
                m_validationIcon.GetComponent<IconController>().SetIcon(IconManager.ICON_CHECKED);
            else m_validationIcon.GetComponent<IconController>().SetIcon(IconManager.ICON_WARNING_RED);
        }else
        if (department.HasWorkingClinic() && department.HasWorkingHospitalization())
            m_validationIcon.GetComponent<IconController>().SetIcon(IconManager.ICON_CHECKED);
        else m_validationIcon.GetComponent<IconController>().SetIcon(IconManager.ICON_WARNING_RED);

        // The tooltip reads back the icon just set, so the message follows the result of the check
        // above.
        if (m_validationIcon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if (m_validationIcon.GetComponent<IconController>().m_iconIndex == IconManager.ICON_CHECKED)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                var sb = new StringBuilder();

                // The single-cause cases pass a string-table key to SetText. The general case
                // localizes each missing part itself and puts one per line, so with both missing
                // the clinic line comes first and the hospitalization line follows. The finished
                // text then goes to SetTextDirect.
                if (useClinic)
                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_BROKEN_CLINIC");
                else if (useICU)
                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_BROKEN_HOSPITALIZATION");
                else
                {
                    if (!department.HasWorkingClinic())
                    {
                        sb.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_BROKEN_CLINIC"));
                        sb.Append("\n");
                    }
                    if (!department.HasWorkingHospitalization())
                        sb.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_BROKEN_HOSPITALIZATION"));

                    TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(sb.ToString(), true);
                }
            }
        }

        if (m_gaugeStars.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipPrestigeDepartment>();
            // The prestige tooltip receives the stored department entity along with the localized
            // title and description.
            tooltip.GetComponent<TooltipPrestigeDepartment>().UpdateData(StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE"), 14, StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_PRESTIGE_DEPARTMENT_DESCRIPTION"),
                TextAnchor.UpperCenter, m_department.GetEntity());
        }
    }

    void CloseDepartment()
    {
        // Flips the closed state and updates the icon right away, without waiting for the next
        // UpdateDepartment.
        m_department.GetEntity().SetClosed(!m_department.GetEntity().IsClosed());
        m_deleteButton.GetComponent<IconButtonController>().SetIcon(m_department.GetEntity().IsClosed() ? 89 : 88);
    }
}
