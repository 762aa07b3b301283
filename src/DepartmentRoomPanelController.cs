/*
 * Builds three icon segments for the department window: rooms the department has, required room
 * types it lacks (MinCount above zero) and optional types it lacks (MinCount zero). UpdateRooms
 * first runs UpdateLayout, which counts the three groups and, only when a count changed or a
 * segment reports m_dirty, resizes the segments and attaches click listeners. FillData then writes
 * the icon, name and tooltip into each item on every call. Both passes walk RequiredRoomsClinic in
 * the same order and match requirements to rooms by room type, so item index i in the missing and
 * optional segments means the same requirement in both. Clicks switch to logistics mode and hide
 * the window two levels up, and an existing-room click also moves the camera to that room.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;

/**
 *  Panel displaying current rooms in Department Window with various listeners that hide Window and call for Logistics Panel
 */

 
public class DepartmentRoomPanelController : MonoBehaviour
{
    public GameObject m_existingRoomsObjectStatic;
    public GameObject m_missingRoomsObjectStatic;
    public GameObject m_optionalRoomsObjectStatic;

    // data representing last displayed state
    private int m_existingRoomsCount;
    private int m_missingRoomsCount;
    private int m_optionalRoomsCount;

    /**
    *   Updates current rooms to displayed department
    *   @param department current department instance, that provides data
    */
    public void UpdateRooms(Department department)
    {
        // update panel layout, if rooms were added or removed
        UpdateLayout(department);
        // inject new room data from department (status/name/icon)
        FillData(department);
    }


    /**
    *   Checks if department information changed, and only then rebuilds the display panels and their listeners, so that listeners don't get overwritten
    *   @param department current department instance, that provides data
    */
    private void UpdateLayout(Department department)
    {
        // existingRooms counts every room. missing and optional count requirement entries that
        // have no room of that type at all, so a type with MinCount 2 and one room built is not
        // counted as missing.
        int existingRooms = department.m_departmentPersistentData.m_rooms.Count;
        int missingRooms = 0;
        int optionalRooms = 0;

        // A null requirement list leaves both missing and optional at zero.
        if (department.GetDepartmentType().RequiredRoomsClinic != null)
        {
            foreach (GameDBDepartmentRoomRequirement Reqroom in department.GetDepartmentType().RequiredRoomsClinic)
            {

                if (Reqroom.MinCount > 0)
                {
                    bool found = false;
                    foreach (EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
                    {
                        // The requirement's room type is cast to a GameDBPointer and compared with
                        // each room's stored type. The first match ends the inner search.
                        if ((GameDBPointer<GameDBRoomType>)Reqroom.RoomDatabaseEntryRef.Entry == room.GetEntity().m_roomPersistentData.m_roomType)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        ++missingRooms;
                    }
                }
            }
            foreach (GameDBDepartmentRoomRequirement Reqroom in department.GetDepartmentType().RequiredRoomsClinic)
            {

                if (Reqroom.MinCount == 0)
                {
                    bool found = false;
                    foreach (EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
                    {
                        if ((GameDBPointer<GameDBRoomType>)Reqroom.RoomDatabaseEntryRef.Entry == room.GetEntity().m_roomPersistentData.m_roomType)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        ++optionalRooms;
                    }
                }
            }
        }

        // An m_dirty flag on any segment forces a rebuild even when the counts are unchanged. The
        // flags are cleared before the new layout is set.
        if (existingRooms != m_existingRoomsCount ||
            missingRooms != m_missingRoomsCount ||
            optionalRooms != m_optionalRoomsCount ||
            m_existingRoomsObjectStatic.GetComponent<SegmentController>().m_dirty ||
            m_missingRoomsObjectStatic.GetComponent<SegmentController>().m_dirty ||
            m_optionalRoomsObjectStatic.GetComponent<SegmentController>().m_dirty)
        {
            m_existingRoomsObjectStatic.GetComponent<SegmentController>().m_dirty = false;
            m_missingRoomsObjectStatic.GetComponent<SegmentController>().m_dirty = false;
            m_optionalRoomsObjectStatic.GetComponent<SegmentController>().m_dirty = false;
            m_existingRoomsObjectStatic.GetComponent<SegmentController>().SetLayout(existingRooms, 2);
            m_missingRoomsObjectStatic.GetComponent<SegmentController>().SetLayout(missingRooms, 1);
            m_optionalRoomsObjectStatic.GetComponent<SegmentController>().SetLayout(optionalRooms, 1);
            m_existingRoomsCount = existingRooms;
            m_missingRoomsCount = missingRooms;
            m_optionalRoomsCount = optionalRooms;

            // Each existing-room button gets a handler that opens logistics, moves the camera to
            // that room's center and floor, and hides the window two levels up.
            for (int i = 0; i < m_existingRoomsCount; ++i)
            {
                // i is copied so each closure keeps its own index. A for-loop variable captured
                // directly would give every handler the value it holds after the loop ends.
                int indexForCallback = i;

                if (m_existingRoomsObjectStatic.GetComponent<SegmentController>().IsInRange(i))
                {
                    m_existingRoomsObjectStatic.GetComponent<SegmentController>().GetItemComponent<Button>(i).onClick.AddListener(delegate ()
                    {
                        GameModePanelController.Instance.OnButtonLogisticsClicked();
                        // When clicked, this reads the room by index from the department captured
                        // at this relayout, using that room's center and floor index.
                        CameraController.sm_instance.ForceTo(department.m_departmentPersistentData.m_rooms[indexForCallback].GetEntity().GetCenter(), department.m_departmentPersistentData.m_rooms[indexForCallback].GetEntity().GetFloorIndex());
                        transform.parent.parent.gameObject.SetActive(false); // delete and recreate, cannot be toggled
                    });
                }
            }

            // Missing and optional handlers only open logistics and hide the window; they do not
            // move the camera.
            for (int i = 0; i < m_missingRoomsCount; ++i)
            {
                if (m_missingRoomsObjectStatic.GetComponent<SegmentController>().IsInRange(i))
                {
                    m_missingRoomsObjectStatic.GetComponent<SegmentController>().GetItemComponent<Button>(i).onClick.AddListener(delegate ()
                    {
                        GameModePanelController.Instance.OnButtonLogisticsClicked();
                        transform.parent.parent.gameObject.SetActive(false); // delete and recreate, cannot be toggled
                    });
                }
            }

            // This loop uses the local optionalRooms, which equals m_optionalRoomsCount after the
            // assignment above.
            for (int i = 0; i < optionalRooms; ++i)
            {
                if (m_optionalRoomsObjectStatic.GetComponent<SegmentController>().IsInRange(i) && m_optionalRoomsObjectStatic.GetComponent<SegmentController>().IsInRange(i))
                {
                    m_optionalRoomsObjectStatic.GetComponent<SegmentController>().GetItemComponent<Button>(i).onClick.AddListener(delegate ()
                    {
                        GameModePanelController.Instance.OnButtonLogisticsClicked();
                        transform.parent.parent.gameObject.SetActive(false); // delete and recreate, cannot be toggled
                    });
                }
            }
        }
    }

    /**
    *   Injects new data of name, icon & status into segmented display elements
    *   @param department current department instance, that provides data
    */
    private void FillData(Department department)
    {
        // i follows the position in the room list and advances even for rooms outside the
        // segment's range, so item i always shows room i.
        int i = 0;
        foreach (EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
        {
            if (m_existingRoomsObjectStatic.GetComponent<SegmentController>().IsInRange(i))
            {
                bool valid;
              
                // Valid rooms use the type's IconIndex and any other validity uses IconIndex + 1.
                // For example, icon 40 becomes 41 for a room whose m_valid is not OK.
                if (room.GetEntity().m_roomPersistentData.m_valid == RoomValidity.OK)
                {
                    //Inactive icon if valid
                    m_existingRoomsObjectStatic.GetComponent<SegmentController>().SetItem(i, room.GetEntity().m_roomPersistentData.m_roomType.Entry.IconIndex,
                                        SegmentItemInteractivity.DISABLED,
                                        StringTable.GetInstance().GetLocalizedText(room.GetEntity().m_roomPersistentData.m_roomType.Entry),
                                        false);
                    valid = true;
                }
                else
                {
                    //icon highlight on if invalid
                    m_existingRoomsObjectStatic.GetComponent<SegmentController>().SetItem(i, room.GetEntity().m_roomPersistentData.m_roomType.Entry.IconIndex +1,
                                                SegmentItemInteractivity.DISABLED,
                                                StringTable.GetInstance().GetLocalizedText(room.GetEntity().m_roomPersistentData.m_roomType.Entry),
                                                false);
                    valid = false;
                }

                // For existing rooms the tooltip gets false as its second argument along with the
                // computed valid flag. Missing and optional types pass true and false.
                if (m_existingRoomsObjectStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(i).ShouldShowToolTip())
                {
                    TooltipManager.Instance.GetTooltipComponent<TooltipRoom>().UpdateData(room.GetEntity().m_roomPersistentData.m_roomType.Entry, false, valid);
                }
                UIManager.CheckHover(m_existingRoomsObjectStatic, i, SegmentItemInteractivity.INTERACTIVE);
            }
            ++i;
        }
        // Called after all room items are written, once for this segment.
        m_existingRoomsObjectStatic.GetComponent<SegmentController>().UpdateVisibility();
        // i is reset and from here counts only requirements that are missing, which gives
        // consecutive item indices.
        i = 0;
        if (department.GetDepartmentType().RequiredRoomsClinic != null)
        {
            foreach (GameDBDepartmentRoomRequirement Reqroom in department.GetDepartmentType().RequiredRoomsClinic)
            {

                if (Reqroom.MinCount > 0)
                {
                    bool found = false;
                    foreach (EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
                    {
                        if ((GameDBPointer<GameDBRoomType>)Reqroom.RoomDatabaseEntryRef.Entry == room.GetEntity().m_roomPersistentData.m_roomType)
                        {
                            found = true;
                            break;
                        }
                    }
                    // With requirements A (MinCount 1, built), B (MinCount 1, absent) and C
                    // (MinCount 2, absent), B goes to item 0 and C to item 1.
                    if (!found)
                    {
                        if (m_missingRoomsObjectStatic.GetComponent<SegmentController>().IsInRange(i))
                        {
                            m_missingRoomsObjectStatic.GetComponent<SegmentController>().SetItem(i, Reqroom.RoomDatabaseEntryRef.Entry.IconIndex,
                                                             SegmentItemInteractivity.DISABLED,
                                                             StringTable.GetInstance().GetLocalizedText(Reqroom.RoomDatabaseEntryRef.Entry),
                                                             false);
                            if (m_missingRoomsObjectStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(i).ShouldShowToolTip())
                            {
                                TooltipManager.Instance.GetTooltipComponent<TooltipRoom>().UpdateData(Reqroom.RoomDatabaseEntryRef.Entry, true, false);
                            }
                        }

                        // Hover
                        UIManager.CheckHover(m_missingRoomsObjectStatic, i, SegmentItemInteractivity.INTERACTIVE);
                        // i advances whether or not the index was in range, which keeps it matched
                        // to the count UpdateLayout computed.
                        ++i;
                    }
                }
            }
            m_missingRoomsObjectStatic.GetComponent<SegmentController>().UpdateVisibility();
            // The optional pass repeats the same type match for MinCount 0 entries, with its own
            // index sequence starting at 0.
            i = 0;
            foreach (GameDBDepartmentRoomRequirement Reqroom in department.GetDepartmentType().RequiredRoomsClinic)
            {

                if (Reqroom.MinCount == 0)
                {

                    bool found = false;
                    foreach (EntityIDPointer<Room> room in department.m_departmentPersistentData.m_rooms)
                    {
                        if ((GameDBPointer<GameDBRoomType>)Reqroom.RoomDatabaseEntryRef.Entry == room.GetEntity().m_roomPersistentData.m_roomType)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        if (m_optionalRoomsObjectStatic.GetComponent<SegmentController>().IsInRange(i))
                        {
                            m_optionalRoomsObjectStatic.GetComponent<SegmentController>().SetItem(i, Reqroom.RoomDatabaseEntryRef.Entry.IconIndex,
                                                 SegmentItemInteractivity.DISABLED,
                                                 StringTable.GetInstance().GetLocalizedText(Reqroom.RoomDatabaseEntryRef.Entry),
                                                 false);
                            if (m_optionalRoomsObjectStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(i).ShouldShowToolTip())
                            {
                                TooltipManager.Instance.GetTooltipComponent<TooltipRoom>().UpdateData(Reqroom.RoomDatabaseEntryRef.Entry, true, false);
                            }

                            // Hover
                            UIManager.CheckHover(m_optionalRoomsObjectStatic, i, SegmentItemInteractivity.INTERACTIVE);
                        }
                        // As with missing rooms, the index advances only for unbuilt types, so
                        // built optional types leave no gap in the segment.
                        ++i;
                    }
                }
            }
            // This runs only when the requirement list is non-null. Otherwise the missing and
            // optional segments get no UpdateVisibility call in this method.
            m_optionalRoomsObjectStatic.GetComponent<SegmentController>().UpdateVisibility();
        }
    }
}
