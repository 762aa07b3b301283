/*
 * Builds the department equipment panel as three segments, storage, maintenance and urgent, under
 * a SegmentedPanelController added at runtime and set for five segments. Init creates the
 * segments, gives each its layout and applies them in one UpdateSegments call.
 */
using Solrelix;
using UnityEngine;

public class DepartmentMaintenancePanelController : MonoBehaviour
{
    GameObject m_storageObject;
    GameObject m_maintenanceObject;
    GameObject m_urgentObject;

    int m_urgentCount;

    public void Init(GameObject storagePanel, GameObject maintenancePanel, GameObject urgentPanel)
    {
        SegmentedPanelController segmentedPanelController = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanelController.Init();
        segmentedPanelController.SetSegmentCount(5);

        // Only the storage segment has no separator; maintenance and urgent each get a left
        // separator dividing them from the segment before.
        m_storageObject = segmentedPanelController.CreateSegmentPanel("EquipmentPanelSegmentStorage", "SEGMENT_HEADING_EQUIPMENT_STORAGE",
            gameObject, storagePanel, SegmentResizing.FIXED, SegmentPanelType.NO_SEPARATOR, SegmentItemType.AUTOMATICALLY_RESIZED);
        m_maintenanceObject = segmentedPanelController.CreateSegmentPanel("EquipmentPanelSegmentMaintenance", "SEGMENT_HEADING_EQUIPMENT_MAINTENANCE",
            gameObject, maintenancePanel, SegmentResizing.FIXED, SegmentPanelType.LEFT_SEPARATOR, SegmentItemType.AUTOMATICALLY_RESIZED);
        m_urgentObject = segmentedPanelController.CreateSegmentPanel("EquipmentPanelSegmentUrgent", "SEGMENT_HEADING_EQUIPMENT_URGENT",
           gameObject, urgentPanel, SegmentResizing.FIXED, SegmentPanelType.LEFT_SEPARATOR, SegmentItemType.AUTOMATICALLY_RESIZED);

        // Storage and maintenance get layout (1, 2) and urgent (1, 1); the UpdateSegments call
        // that follows applies them.
        m_storageObject.GetComponent<SegmentController>().SetLayout(1, 2);
        m_maintenanceObject.GetComponent<SegmentController>().SetLayout(1, 2);
        m_urgentObject.GetComponent<SegmentController>().SetLayout(1, 1);

        GetComponent<SegmentedPanelController>().UpdateSegments();
    }

    public void UpdateEquipment(Department department)
    {

    }
}
