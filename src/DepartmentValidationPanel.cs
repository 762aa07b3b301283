/*
 * Shows whether a department meets its requirements, as green checked or red unchecked icons in
 * three fixed segments: clinic, hospitalization and surgery. UpdateDepartment is the entry point.
 * It sets the segment layouts once, then rewrites every item from the department's persistent data
 * on each call. A section that does not apply to the department's type is filled with gray "none"
 * items. Every item is passed as disabled, and each one's tooltip text comes from the string
 * table.
 */
using UnityEngine;
using Solrelix;
using GLib;

public class DepartmentValidationPanel : MonoBehaviour
{
    public GameObject m_clinicSegmentStatic;
    public GameObject m_hospitalizationSegmentStatic;
    public GameObject m_surgerySegmentStatic;

    /// <summary>
    /// Makes UpdateLayout set the three layouts only on the first UpdateDepartment call; it is
    /// never reset, so later calls only refill items.
    /// </summary>
    private bool m_initialized = false;

    /// <summary>
    /// UpdateLayout runs before FillData, so on the first call the segments have their layout
    /// before any items are written into them.
    /// </summary>
    public void UpdateDepartment(Department department)
    {
        UpdateLayout(department);
        FillData(department);
    }

    private void UpdateLayout(Department department)
    {
        if (m_initialized == false)
        {
            // FillData writes item indices 0 to 3 into the hospitalization segment and indices 0
            // and 1 into the clinic and surgery segments, which matches the sizes given here.
            m_clinicSegmentStatic.GetComponent<SegmentController>().SetLayout(2, 2);
            m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetLayout(4, 4);
            m_surgerySegmentStatic.GetComponent<SegmentController>().SetLayout(2, 2);
            m_initialized = true;
        }
    }

    private void FillData(Department department)
    {
        // With a clinic, the two items use the outpatient validity data. When NoClinic is true,
        // the same two slots instead show whether the rooms are valid and whether at least one lab
        // specialist is assigned, still under the equipment and staff tooltips.
        if (department.GetDepartmentType().NoClinic == false)
        {
            bool itemChecked = department.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms;
            // The icon is the checked or unchecked constant minus one, colored green when the
            // requirement is met and red when it is not; every item below repeats this pattern.
            m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(0, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_EQUIPMENT"), (itemChecked ? Color.green : Color.red));
            // Staff passes with at least one outpatient doctor; a count of zero gives the red
            // unchecked icon.
            itemChecked = department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0;
            m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(1, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_STAFF"), (itemChecked ? Color.green : Color.red));
        }
        else
        {
            bool itemChecked = department.m_departmentPersistentData.m_roomsValid;
            m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(0, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_EQUIPMENT"), (itemChecked ? Color.green : Color.red));
            itemChecked = department.m_departmentPersistentData.m_labSpecialists.Count > 0;
            m_clinicSegmentStatic.GetComponent<SegmentController>().SetItem(1, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_STAFF"), (itemChecked ? Color.green : Color.red));
        }

        // Hospitalization items are filled only when the type has a first doctor specialization.
        // Otherwise all four slots get the gray none state, which overwrites values written for a
        // department shown earlier.
        if (department.GetDepartmentType().FirstDoctorSpecialization != null)
        {
            bool itemChecked = department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms;
            m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(0, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_EQUIPMENT"), (itemChecked ? Color.green : Color.red));
            itemChecked = department.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0;
            m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(1, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_STRETCHERS"), (itemChecked ? Color.green : Color.red));
            // A shift passes only when both its doctor count and its nurse count are above zero;
            // for example, 2 day doctors and 0 day nurses leave the day shift red.
            itemChecked = (department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay > 0) && (department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay > 0);
            m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(2, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_DAY_SHIFT"), (itemChecked ? Color.green : Color.red));
            itemChecked = (department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight > 0) && (department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight > 0);
            m_hospitalizationSegmentStatic.GetComponent<SegmentController>().SetItem(3, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_NIGHT_SHIFT"), (itemChecked ? Color.green : Color.red));
        }
        else
        {
            for (int i = 0; i < 4; ++i)
            {
                SetSegmentToNone(m_hospitalizationSegmentStatic, i);
            }
        }

        // The surgery equipment item reads the same m_inpatientRooms flag as the hospitalization
        // equipment item, so when both segments are filled their icons agree.
        if (department.GetDepartmentType().SurgerySpecialization != null)
        {
            bool itemChecked = department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms;
            m_surgerySegmentStatic.GetComponent<SegmentController>().SetItem(0, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_SURGERY_EQUIPMENT"), (itemChecked ? Color.green : Color.red));
            itemChecked = department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff;
            m_surgerySegmentStatic.GetComponent<SegmentController>().SetItem(1, -1 + (itemChecked ? IconManager.ICON_CHECKED : IconManager.ICON_UNCHECKED), SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("TOOLTIP_SURGERY_STAFF"), (itemChecked ? Color.green : Color.red));
            // While the staff item's hover delay says its tooltip should show, the tooltip text is
            // set to the details key; this is reapplied on every FillData call.
            if (m_surgerySegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(1).ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_SURGERY_STAFF_DETAILS");
            }
        }
        else
        {
            SetSegmentToNone(m_surgerySegmentStatic, 0);
            SetSegmentToNone(m_surgerySegmentStatic, 1);
        }
    }

    /// <summary>
    /// Marks one slot as not applicable: ICON_NONE with the same minus-one offset as the other
    /// icons, a gray color and the SEGMENT_NONE localized tooltip.
    /// </summary>
    private void SetSegmentToNone(GameObject segment, int index)
    {
        segment.GetComponent<SegmentController>().SetItem(index, IconManager.ICON_NONE - 1, SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"), Color.gray);
    }
}
