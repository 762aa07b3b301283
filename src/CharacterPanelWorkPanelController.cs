/*
 * Shows an employee's supervisor in a one-slot segment with name, portrait, rank icons and a staff
 * tooltip. Init prepares the segment with no items shown. UpdateWorkData switches the item type
 * and layout only when supervisor presence or the portrait type differs from the values cached at
 * the end of the previous call.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
using GLib;

public class CharacterPanelWorkPanelController : MonoBehaviour {

    public GameObject m_supervisorSegmentStatic;

    /// <summary>
    /// Cache of the last displayed state. The doctor type matches the default, so a doctor with no
    /// supervisor needs no switch on the first update.
    /// </summary>
    private bool m_hasSupervisor = false;
    private SegmentItemType m_supervisorSegmentItemType = SegmentItemType.PORTRAIT_DOCTOR;


    public void Init() {
        m_supervisorSegmentStatic.GetComponent<SegmentController>().Awake();
        m_supervisorSegmentStatic.GetComponent<SegmentController>().SetLayout(0, 1);
    }

    public void UpdateWorkData(EmployeeComponent employeeComponent) {

        bool hasSupervisor = employeeComponent.m_state.m_supervisor.GetEntity() != null;
        // A doctor's supervisor is shown with the doctor portrait and a 5-step rank gauge.
        // Everyone else's supervisor uses the nurse portrait and a 3-step gauge.
        SegmentItemType newSupervisorType = employeeComponent.m_entity.GetComponent<BehaviorDoctor>() != null ? SegmentItemType.PORTRAIT_DOCTOR : SegmentItemType.PORTRAIT_NURSE;

        // Example: a nurse who gains a supervisor changes both values, so the item becomes
        // PORTRAIT_NURSE and the layout shows one item.
        if (hasSupervisor != m_hasSupervisor || newSupervisorType != m_supervisorSegmentItemType) {
            m_supervisorSegmentStatic.GetComponent<SegmentController>().SwitchType(newSupervisorType);
            m_supervisorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasSupervisor ? 1 : 0, 1);
        }

        if (hasSupervisor) {
            Entity supervisorEntity = employeeComponent.m_state.m_supervisor.GetEntity();
            if (supervisorEntity == null) {
                Debug.LogWarning("Cleared broken supervisor pointer!");
                employeeComponent.m_state.m_supervisor = (Entity)null;
                // Returning here leaves the cached fields unchanged, so the next call still
                // compares against the earlier state.
                return;
            }
            // Name, portrait texture and tooltip are read from the supervisor entity on every
            // call, so they stay current without a layout rebuild.
            m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>( 0 ).text = supervisorEntity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>( 0 ).texture = PortraitManager.Instance.GetSlot(supervisorEntity).GetTexture();
            if (m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( 0 ).ShouldShowToolTip() ) {
                GameObject goSlotDataStaff = TooltipManager.Instance.GetTooltip<TooltipStaff>();
                goSlotDataStaff.GetComponent<TooltipStaff>().UpdateData( supervisorEntity );
            }

            if (newSupervisorType == SegmentItemType.PORTRAIT_DOCTOR) {
                m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>( 0 ).SetValues( supervisorEntity.GetComponent<EmployeeComponent>().m_state.m_level, 5 );
            } else {
                m_supervisorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>( 0 ).SetValues( supervisorEntity.GetComponent<EmployeeComponent>().m_state.m_level, 3 );
            }

        }

        // Cached so that later calls with the same supervisor presence and role skip SwitchType
        // and SetLayout.
        m_hasSupervisor = hasSupervisor;
        m_supervisorSegmentItemType = newSupervisorType;
    }

}
