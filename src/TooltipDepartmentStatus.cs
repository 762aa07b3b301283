/*
 * Shows a department's readiness as six checkbox icons read from its persisted validity data, then
 * positions the panel at the mouse and keeps it alive; the panel size is not changed here.
 */
using Solrelix;
using UnityEngine;

public class TooltipDepartmentStatus : TooltipBase
{
    public GameObject m_outpatientEquipmentCheckbox;
    public GameObject m_outpatientStaffCheckbox;
    public GameObject m_hospitalizationEquipmentCheckbox;
    public GameObject m_hospitalizationDayShiftCheckbox;
    public GameObject m_hospitalizationNightShiftCheckbox;
    public GameObject m_hospitalizationStretchersCheckbox;

    public void UpdateData(Department department)
    {
        // Each checkbox gets icon 186 when its condition holds and 187 otherwise; room checks read
        // booleans, while staff and stretcher checks need a count above zero.
        m_outpatientEquipmentCheckbox.GetComponent<IconController>().SetIcon(
            department.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms ? 186 : 187
        );
        m_outpatientStaffCheckbox.GetComponent<IconController>().SetIcon(
            department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0 ? 186 : 187
        );
        m_hospitalizationEquipmentCheckbox.GetComponent<IconController>().SetIcon(
            department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms ? 186 : 187
        );
        // A shift counts only when both its doctors and its nurses are above zero; e.g. 2 day
        // doctors with 0 day nurses yields 187.
        m_hospitalizationDayShiftCheckbox.GetComponent<IconController>().SetIcon(
            department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay > 0 && department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay > 0 ? 186 : 187
        );
        m_hospitalizationNightShiftCheckbox.GetComponent<IconController>().SetIcon(
            department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight > 0 && department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight > 0 ? 186 : 187
        );
        m_hospitalizationStretchersCheckbox.GetComponent<IconController>().SetIcon(
            department.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount > 0 ? 186 : 187
        );

        SetPositionToMouse();

        KeepActive();
        // Moving the panel to the last sibling index draws it above its siblings.
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
