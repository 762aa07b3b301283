/*
 * Draws screen-space panels over map tiles while the logistics view is open: a workspace panel and
 * an anchor for each staff desk, a panel for each hospitalization bed, and a number panel for each
 * room that holds a medical fridge or a queue. Awake creates the dictionaries that key these
 * panels, so it must run before the first Update. Each frame, Update calls UpdateWorkspacePanels,
 * which either clears all three sets or lets the Add methods create panels for new tiles and move,
 * rescale and refresh the ones that exist. Clicking a workspace panel assigns staff through the
 * static SetWorkspace and then forces a full rebuild. SwitchShift moves an employee's desk claim
 * from one shift to the other.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GLib;

/// <summary>
/// Unity component that holds the panel prefabs, the live panel instances and the staff-selection
/// state for the logistics overlay. It also acts as a singleton through Instance.
/// </summary>
public class LogisticsUIController : MonoBehaviour
{
    /// <summary>
    /// Prefabs that the Add methods instantiate. Each clone is parented under m_canvas and placed
    /// in screen coordinates.
    /// </summary>
    public GameObject m_prefabLogisticsWorkspacePanel;
    public GameObject m_prefabLogisticsAnchor;
    public GameObject m_prefabLogisticsBedPanel;
    public GameObject m_prefabLogisticsTextPanel;
    /// <summary>
    /// Parent for every panel and anchor built here, so their RectTransform positions are in the
    /// canvas's screen space.
    /// </summary>
    public GameObject m_canvas;

    /// <summary>
    /// Set in Awake, where a later instance replaces the earlier one.
    /// </summary>
    public static LogisticsUIController Instance { get; private set; }

	/// <summary>
	/// Live workspace panels, keyed by the desk tile object. Keys are added together with
	/// m_workspaceAnchors and cleared together with it.
	/// </summary>
	public Dictionary<Entity, GameObject> m_workspacePanels;
    /// <summary>
    /// Anchor objects drawn under each workspace panel. They use the same keys as
    /// m_workspacePanels, and the update path reads both dictionaries with the same key.
    /// </summary>
    public Dictionary<Entity, GameObject> m_workspaceAnchors;
    /// <summary>
    /// Bed panels, keyed by the bed tile object.
    /// </summary>
    public Dictionary<Entity, GameObject> m_bedPanels;
    /// <summary>
    /// Number panels, keyed by room rather than by tile. Several fridges or queues in one room
    /// therefore share one panel, and each pass of the loop overwrites its text, so the text shows
    /// the count of the matching object with the lowest list index.
    /// </summary>
    public Dictionary<Solrelix.Room, GameObject> m_textPanels;
    /// <summary>
    /// Department whose panels are on screen. When the active department differs from it, all
    /// panels are cleared before new ones are built.
    /// </summary>
    EntityIDPointer<Solrelix.Department> m_department;

    /// <summary>
    /// While this is non-null, clicking a workspace panel assigns this character to that desk
    /// instead of opening the owner's card. It is cleared after a successful assignment.
    /// </summary>
    public EntityIDPointer<Entity> m_characterSelectingWorkspace;

    /// <summary>
    /// ACTIVE_DEPARTMENT builds workspace, bed and text panels for the active department only. Any
    /// other mode builds workspace panels only, for every department.
    /// </summary>
    public LogisticsUIControllerMode m_mode;

    public GameObject m_characterCard;
    public GameObject m_employeeTable;

    /// <summary>
    /// Floating picker that workspace panels receive in Init. Each rebuild gives it the employee
    /// table, and ClearWorkspacePanels detaches it.
    /// </summary>
    public GameObject m_selectCharactersPanel;
    /// <summary>
    /// Shift toggle buttons. UpdateDayNightButtons keeps their inactive flags in line with
    /// HiringManager's current shift.
    /// </summary>
    public GameObject m_buttonDayShift;
    public GameObject m_buttonNightShift;


	/// <summary>
	/// Creates the four panel dictionaries before the first Update can touch them. It also claims
	/// the singleton slot and wires the shift buttons.
	/// </summary>
	public void Awake()
	{
        m_workspacePanels = new Dictionary<Entity, GameObject>();
        m_workspaceAnchors = new Dictionary<Entity, GameObject>();
        m_bedPanels = new Dictionary<Entity, GameObject>();
        m_textPanels = new Dictionary<Solrelix.Room, GameObject>();
        
        m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;


        // If another instance already holds the slot, that component is destroyed and this one
        // takes its place.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(Instance);
            Instance = this;
        }
        // Marks the day button inactive at startup, the same state UpdateDayNightButtons gives it
        // when the shift is DAY.
        m_buttonDayShift.GetComponent<IconButtonController>().SetInactive(true, false);
        m_buttonNightShift.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate () {
            // Changing shift is refused, with the forbidden sound, while HiringManager has a
            // workspace set. Both buttons perform the same check.
            if (Solrelix.HiringManager.Instance.m_workspace != null)
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                return;
            }
            // Stores the new shift and refreshes both this controller's buttons and the hiring
            // panel's buttons, so the two toggles agree. Only the night click also raises a global
            // event.
            Solrelix.HiringManager.Instance.m_shift = Solrelix.Shift.NIGHT;
            UpdateDayNightButtons();
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().UpdateShiftButtons();
            Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent() { m_eventType = Solrelix.GlobalEventType.GAME_MODE_NIGHT_SHIFT_CLICKED });
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
        });
        m_buttonDayShift.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate () {
            if (Solrelix.HiringManager.Instance.m_workspace != null)
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                return;
            }
            Solrelix.HiringManager.Instance.m_shift = Solrelix.Shift.DAY;
            UpdateDayNightButtons();
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().UpdateShiftButtons();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
        });
    }

    /// <summary>
    /// The button for the current shift is set inactive and the other one is not. For example, with
    /// shift NIGHT the day button gets false and the night button gets true.
    /// </summary>
    public void UpdateDayNightButtons()
    {
        m_buttonDayShift.GetComponent<IconButtonController>().SetInactive(Solrelix.HiringManager.Instance.m_shift == Solrelix.Shift.DAY, false);
        m_buttonNightShift.GetComponent<IconButtonController>().SetInactive(Solrelix.HiringManager.Instance.m_shift == Solrelix.Shift.NIGHT, false);
    }
	
	/// <summary>
	/// Runs the whole rebuild or refresh every frame, so panels follow camera moves and zoom
	/// without any other trigger.
	/// </summary>
	public void Update()
    {
        UpdateWorkspacePanels();
    }

    /// <summary>
    /// Rebuild entry point. With forceClear true, every panel is destroyed and built again in the
    /// same call, which is how an assignment is reflected at once. Without it, existing panels are
    /// only moved, rescaled and refreshed.
    /// </summary>
    public void UpdateWorkspacePanels(bool forceClear = false)
    {
        // With no active department nothing is drawn or cleared, so panels from the last valid
        // state stay as they are.
        if(Solrelix.Hospital.Instance.m_activeDepartment == null)
        {
            return;
        }
        // Outside the logistics view, or while a room is being placed or access rights edited, all
        // overlays are removed. They reappear on the first frame after these states end.
        if (ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.SettingAccessRights)
        {
            ClearWorkspacePanels();
            ClearBedPanels();
            ClearTextPanels();
            return;
        }
        // A change of department drops panels that belong to the old one before the Add methods
        // run. SetWorkspace can trigger this by selecting another department.
        if (Solrelix.Hospital.Instance.m_activeDepartment != m_department)
        {
            ClearWorkspacePanels();
            ClearBedPanels();
            ClearTextPanels();
            
            m_department = Solrelix.Hospital.Instance.m_activeDepartment;
        }
        if (forceClear)
        {
            ClearWorkspacePanels();
            ClearBedPanels();
            ClearTextPanels();
        }
        // The active department's entity must resolve. Otherwise, or in any other mode, the else
        // branch runs, and it only adds workspace panels.
        if (m_mode == LogisticsUIControllerMode.ACTIVE_DEPARTMENT && Solrelix.Hospital.Instance.m_activeDepartment.GetEntity() != null)
        {
            AddWorkspacePanels(Solrelix.Hospital.Instance.m_activeDepartment.GetEntity());
            AddBedPanels(Solrelix.Hospital.Instance.m_activeDepartment.GetEntity());
            AddTextPanels(Solrelix.Hospital.Instance.m_activeDepartment.GetEntity());
        }
        else
        {
            foreach (Solrelix.Department department in Solrelix.Hospital.Instance.m_departments)
            {
                AddWorkspacePanels(department);
            }
        }
        
        // Re-applied every call, so the picker always points at the current employee table.
        m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().m_table = m_employeeTable;
    }

    /// <summary>
    /// Walks the department's objects from last to first and handles desks tagged "pc" or
    /// "janitor_workspace" on the current floor that lie inside a room and are not missing a
    /// requirement. It creates a panel the first time a desk qualifies and repositions it on later
    /// calls.
    /// </summary>
    void AddWorkspacePanels(Solrelix.Department department)
    {
        for (int i = department.m_departmentPersistentData.m_objects.Count - 1; i >= 0; i--)
        {
            Solrelix.TileObject tileObject = department.m_departmentPersistentData.m_objects[i].GetEntity();
            Vector2i position = tileObject.m_state.m_position;
            if (!tileObject.HasTag("pc") && !tileObject.HasTag("janitor_workspace"))
            {
                continue;
            }
            if(tileObject.GetFloorIndex() != Solrelix.Hospital.Instance.m_currentFloorIndex)
            {
                continue;
            }
            if (Solrelix.MapScriptInterface.Instance.GetRoomAt(position, tileObject.GetFloorIndex()) == null)
                continue;
            // A janitor desk only qualifies when the room it stands in carries the
            // "janitor_workspace" tag itself.
            if (tileObject.HasTag("janitor_workspace"))
            {
                if (Solrelix.MapScriptInterface.Instance.GetRoomAt(position, tileObject.GetFloorIndex()) != null)
                {
                    if (!Solrelix.MapScriptInterface.Instance.GetRoomAt(position, tileObject.GetFloorIndex()).m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace"))
                        continue;
                }
                else
                    continue;
            }
            if (tileObject.m_state.m_placementValidity == Solrelix.PlacementValidationResult.MISSING_REQUIREMENT)
                continue;
            
            // Screen point for the panel, 1.5 world units above the tile and raised by one
            // FLOOR_HEIGHT for each floor index. On floor 2 the height is 1.5 + 2 * FLOOR_HEIGHT.
            // The next line computes the anchor point at floor level, without the 1.5 lift.
            Vector3 worldPos = Camera.main.WorldToScreenPoint(IsometricUtils.WorldToIsometric(new Vector2f(position.m_x, position.m_y)) + new Vector3(0, 1.5f + Solrelix.Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT, 0));
            Vector3 panelAnchorPos = Camera.main.WorldToScreenPoint(IsometricUtils.WorldToIsometric(new Vector2f(position.m_x, position.m_y)) + new Vector3(0, Solrelix.Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT, 0));

            // Panel scale shrinks as the zoom value grows. Zoom 1 gives 0.25 + 1 * 0.125 = 0.375,
            // and zoom 2 gives 0.25 + 0.5 * 0.125 = 0.3125.
            float zoomLevel = 0.25f + (1.0f / CameraController.sm_instance.GetZoomLevel()) * 0.125f;

            Entity currentOwner;
            // DAY reads the day owner. Every other shift reads the night owner, and the null check
            // on the pointer lets an unset night owner show as empty.
            switch (Solrelix.HiringManager.Instance.m_shift)
            {
                case (Solrelix.Shift.DAY):
                    currentOwner = tileObject.m_state.m_workspaceOwnerDay.GetEntity();
                    break;
                default:
                    currentOwner = tileObject.m_state.m_workspaceOwnerNight != null ? tileObject.m_state.m_workspaceOwnerNight.GetEntity() : null;
                    break;
            }
            
            // Creation path. A desk whose room fails the checks below is skipped before anything
            // is instantiated, so it is checked again on the next frame.
            if (!m_workspacePanels.ContainsKey(tileObject))
            {
                Solrelix.Room roomAt = Solrelix.MapScriptInterface.Instance.GetRoomAt(position, tileObject.GetFloorIndex());

                // The room's equipment must be OK, and its type must carry one of the four staff
                // workspace tags. The first tag that matches, in the order tested below, picks the
                // panel's character type.
                if (roomAt == null || !roomAt.GetEquipmentOk() || 
                    ( 
                    !roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("doctor_workspace") && 
                    !roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace") &&
                    !roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace") &&
                    !roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("nurse_workspace")
                    )
                   )

                    continue;

                // The anchor is offset upward by half its scaled height so that its bottom edge
                // sits on the tile. With sizeDelta.y 100 and scale 0.3125 the offset is 15.625.
                GameObject newAnchor = Instantiate(m_prefabLogisticsAnchor);
                m_workspaceAnchors[tileObject] = newAnchor;
                newAnchor.transform.SetParent(m_canvas.transform);
                newAnchor.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                newAnchor.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);
                newAnchor.GetComponent<RectTransform>().position = panelAnchorPos + new Vector3(0.0f, newAnchor.GetComponent<RectTransform>().sizeDelta.y * newAnchor.GetComponent<RectTransform>().localScale.y / 2.0f);
                
                GameObject newPanel = Instantiate(m_prefabLogisticsWorkspacePanel);
                if (roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("doctor_workspace"))
                {
                    newPanel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard, DisplayedCharacterType.DOCTOR, tileObject); 
                }
                else if (roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("lab_specialist_workspace"))
                {
                    newPanel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard, DisplayedCharacterType.LAB_SPECIALIST, tileObject);
                }
                else if (roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("nurse_workspace"))
                {
                    newPanel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard, DisplayedCharacterType.NURSE, tileObject);
                }
                else if (roomAt.m_roomPersistentData.m_roomType.Entry.HasTag("janitor_workspace"))
                {
                    newPanel.GetComponent<LogisticsWorkspacePanelController>().Init(m_selectCharactersPanel, m_characterCard, DisplayedCharacterType.JANITOR, tileObject);
                }

                // The panel and its buttons are registered as input blockers so clicks on them do
                // not reach the map editor. Every Clear method removes them again before
                // destroying the panel.
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(newPanel);
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(newPanel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtons);
                // roomAt and tileObject are the values found when this panel was built, and the
                // closure keeps using them for later clicks.
                newPanel.GetComponent<LogisticsWorkspacePanelController>().SetWorkspaceButtonClickedDelegate(delegate ()
                {
                    // Assignment path: a character chosen elsewhere is waiting for a desk.
                    if (m_characterSelectingWorkspace != null)
                    {
                        // The character must have the behavior that matches the panel's type. For
                        // example, a panel of type NURSE rejects a character without
                        // BehaviorNurse.
                        if (newPanel.GetComponent<LogisticsWorkspacePanelController>().m_characterType == DisplayedCharacterType.DOCTOR && m_characterSelectingWorkspace.GetEntity().GetComponent<Solrelix.BehaviorDoctor>() == null)
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                            return;
                        }
                        if (newPanel.GetComponent<LogisticsWorkspacePanelController>().m_characterType == DisplayedCharacterType.NURSE && m_characterSelectingWorkspace.GetEntity().GetComponent<Solrelix.BehaviorNurse>() == null)
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                            return;
                        }
                        if (newPanel.GetComponent<LogisticsWorkspacePanelController>().m_characterType == DisplayedCharacterType.LAB_SPECIALIST && m_characterSelectingWorkspace.GetEntity().GetComponent<Solrelix.BehaviorLabSpecialist>() == null)
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                            return;
                        }
                        if (newPanel.GetComponent<LogisticsWorkspacePanelController>().m_characterType == DisplayedCharacterType.JANITOR && m_characterSelectingWorkspace.GetEntity().GetComponent<Solrelix.BehaviorJanitor>() == null)
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                            return;
                        }
                        
                        // When the room type names a required skill, the employee must have it.
                        if (roomAt.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && !m_characterSelectingWorkspace.GetEntity().GetComponent<Solrelix.EmployeeComponent>().HasSkill(roomAt.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                            return;
                        }
                        // In rooms that accept outpatients, and in any room of the radiology
                        // department, only one employee per shift is allowed. If someone already
                        // works there, the assignment is refused unless this character's home room
                        // is already that room.
                        if (roomAt.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients || (roomAt.m_roomPersistentData.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")))
                        {
                            if (roomAt.GetEmployeeCount(Solrelix.HiringManager.Instance.m_shift) > 0 && m_characterSelectingWorkspace.GetEntity().GetComponent<Solrelix.EmployeeComponent>().m_state.m_homeRoom != roomAt)
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                                return;
                            }
                        }
                            
                        // Assigns the desk for the shift currently shown in the hiring view. Then
                        // it leaves selection mode, reopens the logistics panel and its right
                        // pane, and rebuilds every panel so the new owner appears.
                        SetWorkspace(m_characterSelectingWorkspace.GetEntity(), position, tileObject, Solrelix.HiringManager.Instance.m_shift);

                        m_characterSelectingWorkspace = null;
                        m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
                        MapEditorUIController.Instance.m_logisticsPanel.SetActive(true);
                        MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(true);
                        UpdateWorkspacePanels(true);
                    }
                    else
                    {
                        // Inspect path: opens the character card for the desk's owner in the
                        // current shift. It also switches the shown shift to the shift the owner
                        // works.
                        Entity character = tileObject.GetWorkspaceOwner(Solrelix.HiringManager.Instance.m_shift);
                        if (character != null)
                        {
                            GameModePanelController.Instance.OnButtonLogisticsClicked();
                            Solrelix.HiringManager.Instance.m_shift = character.GetComponent<Solrelix.EmployeeComponent>().m_state.m_shift;
                            UpdateDayNightButtons();

                            m_characterCard.SetActive(true);
                            m_characterCard.GetComponent<CharacterPanelController>().Character = character;
                        }
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
                    }
                }
                );
                // The panel's button shows only when the desk has an owner for the shift reported
                // by DayTime, or while a character is selecting a workspace.
                newPanel.GetComponent<LogisticsWorkspacePanelController>().m_button.SetActive((tileObject.GetWorkspaceOwner(Solrelix.DayTime.Instance.GetShift()) != null) || m_characterSelectingWorkspace != null);
                // Called with an index into the active department's characters of the given type.
                // It replaces the desk's owner for the current hiring shift.
                newPanel.GetComponent<LogisticsWorkspacePanelController>().SetDelegateCharacterSelected(delegate (int index, DisplayedCharacterType charType) 
                {
                    Entity newEntity = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity().GetCharacterOnIndex(index, charType);
                    if (newEntity != null)
                    {
                        Solrelix.Room workspaceRoom = Solrelix.MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
                        // Same one-employee-per-shift rule for outpatient and radiology rooms as
                        // in the click handler.
                        if (workspaceRoom.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients || (workspaceRoom.m_roomPersistentData.m_department.GetEntity().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")))
                        {
                            if (workspaceRoom.GetEmployeeCount(Solrelix.HiringManager.Instance.m_shift) > 0 && newEntity.GetComponent<Solrelix.EmployeeComponent>().m_state.m_homeRoom != workspaceRoom)
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
                                return;
                            }
                        }
                            

                        // currentOwner is read again when the character is picked. The old
                        // owner's workspace is reset before the new assignment so the tile is free
                        // to take.
                        currentOwner = tileObject.GetWorkspaceOwner(Solrelix.HiringManager.Instance.m_shift);
                        if (currentOwner != null)
                        { 
                            currentOwner.GetComponent<Solrelix.EmployeeComponent>().ResetWorkspace(true);
                        }
                        
                        // After the new owner takes the desk, the old owner looks for another
                        // workplace. Only doctors, nurses and lab specialists are then told to
                        // walk to it.
                        SetWorkspace(newEntity, position, tileObject, Solrelix.HiringManager.Instance.m_shift);

                        // find new workspace for changed character
                        if (currentOwner != null)
                        {
                            currentOwner.GetComponent<Solrelix.EmployeeComponent>().FindWorkplace();
                            if (currentOwner.GetComponent<Solrelix.BehaviorDoctor>() != null)
                            {
                                currentOwner.GetComponent<Solrelix.BehaviorDoctor>().GoToWorkPlace();
                            }
                            else if (currentOwner.GetComponent<Solrelix.BehaviorNurse>() != null)
                            {
                                currentOwner.GetComponent<Solrelix.BehaviorNurse>().GoToWorkplace();
                            }
                            else if (currentOwner.GetComponent<Solrelix.BehaviorLabSpecialist>() != null)
                            {
                                currentOwner.GetComponent<Solrelix.BehaviorLabSpecialist>().GoToWorkplace();
                            }
                        }
                            
                    }
                    else
                    {
                        Debug.LogError("Wrong character index " + index);
                    }
                }
                );

                // SetCharacter receives the owner read for this frame's shift, so the panel starts
                // with the right portrait.
                newPanel.transform.SetParent(m_canvas.transform);
                newPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                newPanel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(currentOwner);
                newPanel.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);
                newPanel.GetComponent<RectTransform>().position = worldPos;
                
                // Stored only after setup is complete. The anchor was stored earlier, so both
                // dictionaries now hold this key.
                m_workspacePanels[tileObject] = newPanel;
                newPanel.SetActive(true);
            }
            else
            {
                // Update path: relies on the anchor existing under the same key as the panel. It
                // re-applies position, scale and the current owner each frame, so shift changes
                // and zoom show without a rebuild.
                GameObject anchor = m_workspaceAnchors[tileObject];
                anchor.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                anchor.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);
                anchor.GetComponent<RectTransform>().position = panelAnchorPos + new Vector3(0.0f, anchor.GetComponent<RectTransform>().sizeDelta.y * anchor.GetComponent<RectTransform>().localScale.y / 2.0f);

                GameObject existingPanel = m_workspacePanels[tileObject];
                existingPanel.GetComponent<RectTransform>().position = worldPos;
                existingPanel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(currentOwner);
                existingPanel.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);

            }
            
        }
    }

    /// <summary>
    /// Same walk and filters as the workspace pass, for objects tagged "hospitalization". There is
    /// no room-type or equipment check here.
    /// </summary>
    void AddBedPanels(Solrelix.Department department)
    {
        for (int i = department.m_departmentPersistentData.m_objects.Count - 1; i >= 0; i--)
        {
            Solrelix.TileObject tileObject = department.m_departmentPersistentData.m_objects[i].GetEntity();
            Vector2i position = tileObject.m_state.m_position;
            if (!tileObject.HasTag("hospitalization"))
            {
                continue;
            }
            if (tileObject.GetFloorIndex() != Solrelix.Hospital.Instance.m_currentFloorIndex)
            {
                continue;
            }
            if (Solrelix.MapScriptInterface.Instance.GetRoomAt(position, tileObject.GetFloorIndex()) == null)
                continue;

            if (tileObject.m_state.m_placementValidity == Solrelix.PlacementValidationResult.MISSING_REQUIREMENT)
                continue;

            Vector3 worldPos = Camera.main.WorldToScreenPoint(IsometricUtils.WorldToIsometric(new Vector2f(position.m_x, position.m_y)) + new Vector3(0, 1.5f + Solrelix.Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT, 0));

            float zoomLevel = 0.25f + (1.0f / CameraController.sm_instance.GetZoomLevel()) * 0.125f;

            // A bed whose owner is a ProcedureScript is shown as empty, and any other owner is
            // shown as the bed's character.
            Entity bedOwner = tileObject.Owner;

            if (!m_bedPanels.ContainsKey(tileObject))
            {
                GameObject newPanel = Instantiate(m_prefabLogisticsBedPanel);
                // Bed panels get no picker and no character card, and use type PATIENT.
                newPanel.GetComponent<LogisticsWorkspacePanelController>().Init(null, null, DisplayedCharacterType.PATIENT, tileObject);
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(newPanel);
                newPanel.transform.SetParent(m_canvas.transform);
                newPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                if (bedOwner is Solrelix.ProcedureScript)
                {
                    newPanel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(null);

                }
                else
                {
                    newPanel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(bedOwner);
                }

                newPanel.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);
                newPanel.GetComponent<RectTransform>().position = worldPos;
                
                m_bedPanels[tileObject] = newPanel;
                // Reads the bed's owner at click time rather than the value captured when the
                // panel was built, so the card shows whoever is in the bed now.
                newPanel.GetComponent<LogisticsWorkspacePanelController>().SetWorkspaceButtonClickedDelegate(delegate ()
                {
                    Entity currentOwner = tileObject.Owner;
                    if (currentOwner != null)
                    {
                        m_characterCard.SetActive(true);
                        m_characterCard.GetComponent<CharacterPanelController>().Character = currentOwner;
                    }
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
                }
                );

                newPanel.SetActive(true);
            }
            else
            {
                GameObject existingPanel = m_bedPanels[tileObject];
                existingPanel.GetComponent<RectTransform>().position = worldPos;
                if (bedOwner is Solrelix.ProcedureScript)
                {
                    existingPanel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(null);

                }
                else
                {
                    existingPanel.GetComponent<LogisticsWorkspacePanelController>().SetCharacter(bedOwner);
                }
                existingPanel.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);

            }

        }

    }

    /// <summary>
    /// Shows a count for each room that contains a "medical_fridge" or "queue" object on the
    /// current floor, skipping objects missing a requirement.
    /// </summary>
    void AddTextPanels(Solrelix.Department department)
    {
        for (int i = department.m_departmentPersistentData.m_objects.Count - 1; i >= 0; i--)
        {
            Solrelix.TileObject tileObject = department.m_departmentPersistentData.m_objects[i].GetEntity();
            Vector2i position = tileObject.m_state.m_position;

            // An object is skipped if it has neither tag, if it is on another floor, or if it is
            // not inside a room.
            if ( (!tileObject.HasTag("medical_fridge") && !tileObject.HasTag("queue")) || tileObject.GetFloorIndex() != Solrelix.Hospital.Instance.m_currentFloorIndex ||  Solrelix.MapScriptInterface.Instance.GetRoomAt(position, tileObject.GetFloorIndex()) == null)
            {
                continue;
            }

            if (tileObject.m_state.m_placementValidity == Solrelix.PlacementValidationResult.MISSING_REQUIREMENT)
                continue;
            int number = 0;
            Solrelix.Room room = Solrelix.MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
            if (tileObject.HasTag("medical_fridge"))
            {
                // A fridge counts the lab procedures whose stat lab is this room and that are
                // still open. A procedure is left out when sampling has finished, or when results
                // are ready and its equipment index has passed the last required item.
                foreach (Solrelix.LabProcedure procedureComponent in Solrelix.LabProcedureManager.Instance.m_labProcedures)
                {
                    if (procedureComponent.m_state.m_statLab != null && procedureComponent.m_state.m_statLab.GetEntity() == room)
                    {
                        GameDBExamination examination = procedureComponent.m_state.m_examination.Entry.LabTestingExaminationRef.Entry;
                        int equipmentCount = examination.Procedure.RequiredEquipment.Length;
                        // With two pieces of required equipment, a ResultsReady procedure at index
                        // 2 is left out, while one at index 1 still counts.
                        if (procedureComponent.m_state.m_labProcedureState == Solrelix.LabProcedureState.SamplingFinished || (procedureComponent.m_state.m_labProcedureState == Solrelix.LabProcedureState.ResultsReady && procedureComponent.m_state.m_equipmentIndex >= equipmentCount))
                        {
                            continue;
                        }
                        number++;
                    }
                }
            }
            else
            {
                // For a queue, the count is the room's regular queue plus its lab queue, for
                // example 3 + 1 = 4.
                number += room.m_roomPersistentData.m_characterQueue.Count;
                number += room.m_roomPersistentData.m_characterQueueLab.Count;
            }

            Vector3 worldPos = Camera.main.WorldToScreenPoint(IsometricUtils.WorldToIsometric(new Vector2f(position.m_x, position.m_y)) + new Vector3(0, 1.5f + Solrelix.Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT, 0));

            float zoomLevel = 0.25f + (1.0f / CameraController.sm_instance.GetZoomLevel()) * 0.125f;

            if (!m_textPanels.ContainsKey(room))
            {
                GameObject newPanel = Instantiate(m_prefabLogisticsTextPanel);
                MapEditorUIController.Instance.m_panelsBlockingInput.Add(newPanel);
                newPanel.transform.SetParent(m_canvas.transform);
                newPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                newPanel.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);
                newPanel.GetComponent<RectTransform>().position = worldPos;
                newPanel.GetComponentInChildren<Text>().text = number.ToString();
                
                m_textPanels[room] = newPanel;
                // The closure keeps the tile object that created this room's panel and shows that
                // object's owner when clicked.
                newPanel.GetComponent<LogisticsWorkspacePanelController>().SetWorkspaceButtonClickedDelegate(delegate ()
                {
                    Entity currentOwner = tileObject.Owner;
                    if (currentOwner != null)
                    {
                        m_characterCard.SetActive(true);
                        m_characterCard.GetComponent<CharacterPanelController>().Character = currentOwner;
                    }
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
                }
                );

                newPanel.SetActive(true);
            }
            else
            {
                GameObject existingPanel = m_textPanels[room];
                existingPanel.GetComponent<RectTransform>().position = worldPos;
                existingPanel.GetComponent<RectTransform>().localScale = new Vector3(zoomLevel, zoomLevel, 1.0f);
                existingPanel.GetComponentInChildren<Text>().text = number.ToString();
            }

        }

    }

    /// <summary>
    /// The picker is detached from its parent first, so that it survives if it is currently a child
    /// of one of the panels being destroyed.
    /// </summary>
    public void ClearWorkspacePanels()
    {
        m_selectCharactersPanel.transform.SetParent(null);
        foreach (GameObject panel in m_workspacePanels.Values)
        {
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(panel);
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(panel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtons);
            // DestroyImmediate removes the panels within this call, so a forced rebuild in the
            // same frame can create the new ones right after. The dictionary is cleared only after
            // the loop, so it is not changed while being iterated.
            DestroyImmediate(panel);
        }
        m_workspacePanels.Clear();
        // Anchors have no input-blocker entries and only need to be destroyed.
        foreach (GameObject anchor in m_workspaceAnchors.Values)
        {
            DestroyImmediate(anchor);
        }
        m_workspaceAnchors.Clear();
	}

    /// <summary>
    /// Unregisters each bed panel and its buttons from the input-blocker list before destroying it.
    /// </summary>
    public void ClearBedPanels()
    {
        foreach (GameObject panel in m_bedPanels.Values)
        {
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(panel);
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(panel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtons);
            DestroyImmediate(panel);
        }
        m_bedPanels.Clear();
    }

    /// <summary>
    /// Same teardown for the room number panels.
    /// </summary>
    public void ClearTextPanels()
    {
        foreach (GameObject panel in m_textPanels.Values)
        {
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(panel);
            MapEditorUIController.Instance.m_panelsBlockingInput.Remove(panel.GetComponent<LogisticsWorkspacePanelController>().m_panelButtons);
            DestroyImmediate(panel);
        }
        m_textPanels.Clear();
    }

    /// <summary>
    /// Moves an employee to the desk at position. The previous tile is freed, and the desk and
    /// chair claims are dropped for the employee's current shift. The home room becomes the room at
    /// position on the current floor, and if that room exists the employee's workplace is set for
    /// the given shift.
    /// </summary>
    public static void SetWorkspace(GLib.Entity character, Vector2i position, Solrelix.TileObject tileObject, Solrelix.Shift shift)
	{
        Solrelix.EmployeeComponent employee = character.GetComponent<Solrelix.EmployeeComponent>();
        // Frees the tile of the previous workplace before the new position is stored.
        Solrelix.MapScriptInterface.Instance.FreeTile(employee.m_state.m_workPlacePosition, employee.m_state.m_workPlaceFloorIndex);
        employee.m_state.m_workPlacePosition = position;
        // reset current workspace
        if (employee.m_state.m_workDesk != null)
        {
            
            // The old claim is released for the shift stored on the employee, which can differ
            // from the shift passed in.
            switch (employee.m_state.m_shift)
            {
                case Solrelix.Shift.DAY:
                    employee.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay = null;
                    break;
                default:
                    employee.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight = null;
                    break;
            }
            employee.m_state.m_workDesk.GetEntity().Owner = null;

            employee.m_state.m_workDesk = null; 
        }
        if (employee.GetWorkChair() != null)
        {
            // The chair's claim for that shift is released only when this character is the chair's
            // user. The chair's Owner is cleared either way.
            if (employee.GetWorkChair().User == character)
            {
                switch (employee.m_state.m_shift)
                {
                    case Solrelix.Shift.DAY:
                        employee.GetWorkChair().m_state.m_workspaceOwnerDay = null;
                        break;
                    default:
                        employee.GetWorkChair().m_state.m_workspaceOwnerNight = null;
                        break;
                }
            }
            employee.GetWorkChair().Owner = null;
        }
        // The room is looked up on the currently viewed floor, not on the tile object's floor.
        Solrelix.Room room = Solrelix.MapScriptInterface.Instance.GetRoomAt(position, Solrelix.Hospital.Instance.m_currentFloorIndex);
        Solrelix.Floor currentHomeRoomFloor = null;
        if (employee.m_state.m_homeRoom != null)
        {
            // The old home room's floor is remembered so it can be revalidated once the employee
            // no longer belongs to it.
            currentHomeRoomFloor = Solrelix.Hospital.Instance.m_floors[employee.m_state.m_homeRoom.GetEntity().GetFloorIndex()];
        }
        employee.m_state.m_homeRoom = room;
        if (currentHomeRoomFloor != null)
        {
            currentHomeRoomFloor.ValidateRooms();
        }

        // With no room at position, the method stops here. The employee keeps the new
        // m_workPlacePosition and a null home room.
        if (room != null)
        {
            // different department => switch department
            Solrelix.Department department = room.m_roomPersistentData.m_department.GetEntity();
            // An employee assigned into another department changes department, and that department
            // becomes the active one. This makes the next UpdateWorkspacePanels clear and rebuild
            // for it.
            if (employee.m_state.m_department != department)
            {
                employee.SwitchDepartment(department);
                Solrelix.Hospital.Instance.SelectDepartment(department);
            }
            // SetWorkplace takes over the position, after which the temporary m_workPlacePosition
            // is reset to ZERO_VECTOR. The floor and all departments are then revalidated, and the
            // map editor leaves any placement state.
            employee.SetWorkplace(position, room.GetFloorIndex(), shift, tileObject);
            employee.m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
            Solrelix.Hospital.Instance.m_floors[room.GetFloorIndex()].ValidateRooms();
            Solrelix.Hospital.Instance.ValidateDepartments();
            // exit placement mode
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;

        }
        
    }

    /// <summary>
    /// Moves an employee to another shift while trying to keep the same desk. The old shift's
    /// claims are dropped and the desk is reclaimed for the new shift if nobody holds it there;
    /// otherwise a new workplace is searched for.
    /// </summary>
    public static void SwitchShift(GLib.Entity character, Solrelix.Shift shift)
    {
        Solrelix.EmployeeComponent employee = character.GetComponent<Solrelix.EmployeeComponent>();
        Solrelix.MapScriptInterface.Instance.FreeTile(employee.m_state.m_workPlacePosition, employee.m_state.m_workPlaceFloorIndex);
        // The desk is kept in a local so it can be reclaimed after m_workDesk has been cleared.
        Solrelix.TileObject workDesk = employee.m_state.m_workDesk != null ? employee.m_state.m_workDesk.GetEntity() : null;
        if (workDesk != null)
        {
            switch (employee.m_state.m_shift)
            {
                case Solrelix.Shift.DAY:
                    employee.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerDay = null;
                    break;
                default:
                    employee.m_state.m_workDesk.GetEntity().m_state.m_workspaceOwnerNight = null;
                    break;
            }
            employee.m_state.m_workDesk = null;
            // The chair is released and reset only when the employee had a desk.
            if (employee.GetWorkChair() != null)
            {
                if (employee.GetWorkChair().User == character)
                {
                    switch (employee.m_state.m_shift)
                    {
                        case Solrelix.Shift.DAY:
                            employee.GetWorkChair().m_state.m_workspaceOwnerDay = null;
                            break;
                        default:
                            employee.GetWorkChair().m_state.m_workspaceOwnerNight = null;
                            break;
                    }
                }
                employee.ResetWorkChair();
            }
        }
        
        // The new shift is stored before the reclaim below, which checks the desk's slot for that
        // shift.
        employee.m_state.m_shift = shift;

        if (workDesk != null)
        {
            switch (shift)
            {
                case Solrelix.Shift.DAY:
                    // If the day slot is free, the employee gets it back. If someone already holds
                    // it, the position is zeroed and FindWorkplace looks for another desk. The
                    // NIGHT case works the same way for the night slot.
                    if (workDesk.m_state.m_workspaceOwnerDay == null)
                    {
                        workDesk.m_state.m_workspaceOwnerDay = character;
                        employee.m_state.m_workDesk = workDesk;
                    }
                    else
                    {
                        employee.m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
                        employee.FindWorkplace();
                    }
                    break;
                case Solrelix.Shift.NIGHT:
                    if (workDesk.m_state.m_workspaceOwnerNight == null)
                    {
                        workDesk.m_state.m_workspaceOwnerNight = character;
                        employee.m_state.m_workDesk = workDesk;
                    }
                    else
                    {
                        employee.m_state.m_workPlacePosition = Vector2i.ZERO_VECTOR;
                        employee.FindWorkplace();
                    }
                    break;
                default:
                    // Any shift other than DAY or NIGHT throws, but only when the employee had a
                    // desk.
                    throw new System.ArgumentOutOfRangeException("shift", shift, null);
            }
        }

        // Revalidates the rooms on the home room's floor after the change.
        if (employee.m_state.m_homeRoom != null)
        {
            Solrelix.Floor currentHomeRoomFloor = Solrelix.Hospital.Instance.m_floors[employee.m_state.m_homeRoom.GetEntity().GetFloorIndex()];
            currentHomeRoomFloor.ValidateRooms(); 
        }
    }
}
