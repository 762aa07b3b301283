/*
 * Handles the map editor's build-panel button actions. Each handler switches MapEditorController
 * into a placing or deleting state and sets the mouse selection mode that decides how clicks are
 * read; most also play a beep, refresh their button group and set
 * BuildingPanelController.m_UIDelay to 2. UpdatePrefabPreview checks the selected prefab at the
 * mouse tile and reports the result in the status bar. When CanPlacePrefab accepts that result, it
 * also adds preview objects to the current floor. Saving a prefab goes through a dialog whose OK
 * button calls OnPrefabSaveConfirmed, and ResetControls returns the editor to no state.
 */
using GLib;
using Solrelix;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour
{
    /// <summary>
    /// Passed as the type ID to the wall and door handlers in place of a real type.
    /// OnWallButtonAction never stores it as the last wall type, and OnDoorButtonAction uses it to
    /// pick highlight 1 instead of 0.
    /// </summary>
    public static string KEYWORD_DELETE = "DELETE";

    /// <summary>
    /// Set by the handlers below: Rectangle for floors, rooms and object deletion, Edge for doors
    /// and prefab doors, SingleTile for plain objects and prefabs, Composite for composite objects,
    /// and m_wallMode's value for walls. ResetControls puts it back to None.
    /// </summary>
    public enum MouseSelectionMode
    {
        None,			// Mouse currently not used
        SingleTile,		// Actions on single objects
        Composite,		// Composite objects
        Rectangle,		// Place floors and rooms
        Edge,			// Place doors
        LongEdge,		// Place walls
        SingleTileArrow	// Actions on single objectbs with arrows
    }

    public enum ObjectFiltering
    {
        REQURED,
        OPTIONAL,
        OTHER
    }

    /// <summary>
    /// Validates the prefab at the mouse tile on the current floor and shows the result in the
    /// building panel's status bar. It adds one preview per contained object only when the result
    /// passes CanPlacePrefab. A null prefab returns at once, so nothing is reported or previewed.
    /// </summary>
    private void UpdatePrefabPreview(Prefab prefab)
    {
        if (prefab == null)
            return;

        // The last argument to CanBePlaced is 4 while placing a prefab door and 31 in every other
        // state.
        int bitmask = (MapEditorController.sm_instance.m_mapEditorState != MapEditorState.PlacingPrefabDoor) ? 31 : 4;
        var canPlacePrefab = prefab.CanBePlaced(Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, false, bitmask);

        if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
        {
            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(true);

            // The text is the localized THIS_PREFAB label followed by the localized text keyed by
            // the result's enum name, e.g. the key ALLOWED for PlacementValidationResult.ALLOWED.
            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("THIS_PREFAB") + " " + StringTable.GetInstance().GetLocalizedText(canPlacePrefab.ToString());

            // Icon 172 is used for ALLOWED and 169 for ALLOWED_ADDS_FOUNDATIONS or
            // ALLOWED_CROPS_ROOM. Every other result, including any allowed value not named here,
            // gets 170.
            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(
                canPlacePrefab == PlacementValidationResult.ALLOWED ? 172 : (canPlacePrefab == PlacementValidationResult.ALLOWED_ADDS_FOUNDATIONS
                || canPlacePrefab == PlacementValidationResult.ALLOWED_CROPS_ROOM) ? 169 : 170);
        }

        if (CanPlacePrefab(canPlacePrefab))
        {
            // The tint comes from this color set at the index stored for it in
            // m_materialColorObjects. It is applied only in the PlacingPrefabObject state;
            // otherwise each object keeps its own stored material color.
            GameDBColorSet colorSet = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY");

            Color tint = MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorObjects[colorSet]]);

            // Each prefab tile can hold a center object, an attachment and one object per diagonal
            // edge. Every non-null one gets its own preview at the mouse tile plus the tile's
            // offset, keeping its stored orientation. Previews are marked ALLOWED because this
            // block runs only after the whole prefab passed.
            foreach (PrefabTileObjects o in prefab.m_persistentData.m_tileObjects)
            {
                if (o.m_centerObject != null)
                {
                    var toPreview = new TileObjectPreview(o.m_centerObject.m_gameDBObject.Entry, this.m_mouseTilePosition + o.m_position, o.m_centerObject.m_orientation, 0.0f, Vector2f.ZERO_VECTOR, PlacementValidationResult.ALLOWED, true, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? tint : o.m_centerObject.m_materialColor);
                    Hospital.Instance.GetCurrentFloor().AddPreviewObject(toPreview);
                }

                if (o.m_attachmentObject != null)
                {
                    var toPreview = new TileObjectPreview(o.m_attachmentObject.m_gameDBObject.Entry, this.m_mouseTilePosition + o.m_position, o.m_attachmentObject.m_orientation, 0.0f, Vector2f.ZERO_VECTOR, PlacementValidationResult.ALLOWED, true, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? tint : o.m_attachmentObject.m_materialColor);
                    Hospital.Instance.GetCurrentFloor().AddPreviewObject(toPreview);
                }
                if (o.m_objectNE != null)
                {
                    var toPreview = new TileObjectPreview(o.m_objectNE.m_gameDBObject.Entry, this.m_mouseTilePosition + o.m_position, o.m_objectNE.m_orientation, 0.0f, Vector2f.ZERO_VECTOR, PlacementValidationResult.ALLOWED, true, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? tint : o.m_objectNE.m_materialColor);
                    Hospital.Instance.GetCurrentFloor().AddPreviewObject(toPreview);
                }
                if (o.m_objectNW != null)
                {
                    var toPreview = new TileObjectPreview(o.m_objectNW.m_gameDBObject.Entry, this.m_mouseTilePosition + o.m_position, o.m_objectNW.m_orientation, 0.0f, Vector2f.ZERO_VECTOR, PlacementValidationResult.ALLOWED, true, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? tint : o.m_objectNW.m_materialColor);
                    Hospital.Instance.GetCurrentFloor().AddPreviewObject(toPreview);
                }
                if (o.m_objectSE != null)
                {
                    var toPreview = new TileObjectPreview(o.m_objectSE.m_gameDBObject.Entry, this.m_mouseTilePosition + o.m_position, o.m_objectSE.m_orientation, 0.0f, Vector2f.ZERO_VECTOR, PlacementValidationResult.ALLOWED, true, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? tint : o.m_objectSE.m_materialColor);
                    Hospital.Instance.GetCurrentFloor().AddPreviewObject(toPreview);
                }
                if (o.m_objectSW != null)
                {
                    var toPreview = new TileObjectPreview(o.m_objectSW.m_gameDBObject.Entry, this.m_mouseTilePosition + o.m_position, o.m_objectSW.m_orientation, 0.0f, Vector2f.ZERO_VECTOR, PlacementValidationResult.ALLOWED, true, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? tint : o.m_objectSW.m_materialColor);
                    Hospital.Instance.GetCurrentFloor().AddPreviewObject(toPreview);
                }
            }

            // Composite objects are expanded into their parts: each part's offset is rotated by
            // the composite's orientation and added to the composite position and the mouse tile.
            // For example, with the mouse at (10,10) and the composite at (2,3), a part lands at
            // (12,13) plus its rotated offset.
            foreach (var co in prefab.m_persistentData.m_compositeObjects)
            {
                foreach (var ee in co.m_compositeObject.Entry.CompositeObjectParts)
                {
                    var previewPos = m_mouseTilePosition + co.m_position + TileObject.TransformUsePositionForDirection(ee.TileOffset, co.m_orientation);
                    // A part orientation of N is treated as NE before being rotated by the
                    // composite orientation. Unlike single objects, composite parts always use the
                    // composite's stored material color, never the tint.
                    var toPreview = new TileObjectPreview(ee.ObjectRef.Entry, previewPos, TileObject.TransformOrientation(ee.Orientation == Direction.N ? Direction.NE : ee.Orientation, co.m_orientation), 0.0f, Vector2f.ZERO_VECTOR, PlacementValidationResult.ALLOWED, true, true, co.m_materialColor);
                    Hospital.Instance.GetCurrentFloor().AddPreviewObject(toPreview);
                }
            }
        } 
    }

    /// <summary>
    /// Hides the tile, edge and line selection markers and clears the floor's preview objects. All
    /// of this is skipped when m_selectionObject is null, so previews are not cleared in that case
    /// either.
    /// </summary>
    private void HideAllSelectionObjects()
    {
        if (this.m_selectionObject != null)
        {
            this.m_selectionObject.m_gameObject.SetActive(false);
            this.m_edgeSelectionObject.m_gameObject.SetActive(false);
            this.m_lineSelectionObject.m_gameObject.SetActive(false);

            Hospital.Instance.GetCurrentFloor().ClearPreviewObjects();
        }
    }

    /// <summary>
    /// Opens the prefab save dialog listing the files under path, and does nothing if a dialog is
    /// already open. It marks the UI as being in a dialog, which makes later calls return until OK
    /// or Cancel sets the state back to Normal.
    /// </summary>
    private void OnButtonPrefabSaveClicked(string path, bool devPrefab)
    {
        if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
            return;

        UIStateManager.GetInstance().SetState(UIState.Dialog);
        InGameMenuController.Instance.m_activeDialogPanel = Instantiate(m_prefabSaveMapPanel);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponentInChildren<FileList>().FillFileList(path);
        // Reparenting with worldPositionStays false makes the panel follow the overlay canvas
        // layout; the zero anchored position then centers it.
        InGameMenuController.Instance.m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
        InGameMenuController.Instance.m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        // Translations
        GameObject buttonCancelObject = InGameMenuController.Instance.m_activeDialogPanel.transform.Find("ButtonCancel").gameObject;
        GameObject buttonOkObject = InGameMenuController.Instance.m_activeDialogPanel.transform.Find("ButtonOk").gameObject;
        GameObject headingObject = InGameMenuController.Instance.m_activeDialogPanel.transform.Find("HeadingPanel/Text").gameObject;
        headingObject.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SAVE_PREFAB");
        buttonOkObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("SAVE_PREFAB");
        buttonCancelObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("CANCEL");

        UIManager.UpdateFont(headingObject);
        UIManager.UpdateFont(buttonOkObject);
        UIManager.UpdateFont(buttonCancelObject);

        // OK reads m_activeDialogPanel when clicked, not when the listener is added, and passes
        // devPrefab through to choose the save folder. Cancel undoes the Dialog state, clears the
        // dialog type and destroys the panel without saving.
        buttonOkObject.GetComponent<Button>().onClick.AddListener(() => { OnPrefabSaveConfirmed(InGameMenuController.Instance.m_activeDialogPanel, devPrefab); });
        buttonCancelObject.GetComponent<Button>().onClick.AddListener(() => {
            UIStateManager.GetInstance().SetState(UIState.Normal);
            InGameMenuController.Instance.m_activeDialogType = DialogType.None;
            Destroy(InGameMenuController.Instance.m_activeDialogPanel);
        });
    }

	// The user confirmed the prefab save
    private void OnPrefabSaveConfirmed(GameObject savePrefabPanel, bool devPrefab)
    {
        // Leaves the Dialog state first, then reads the file name from the panel's
        // LimitedTextField.
        UIStateManager.GetInstance().SetState(UIState.Normal);

        var fileNameHolder = savePrefabPanel.transform.Find("LimitedTextField").gameObject;
        var fileName = fileNameHolder.GetComponent<InputField>().text;
        // A name not ending in xml gets .xml appended, so lobby becomes lobby.xml while lobby.xml
        // is kept.
        if(!fileName.EndsWith("xml"))
            fileName = fileName + ".xml";

        // The NW copy of the current user prefab is saved under streaming assets for dev prefabs
        // or under persistent data otherwise. Either root is joined with the configured prefabs
        // path.
        if(devPrefab)
        {
            GameSave.SavePrefab(PrefabManager.sm_instance.GetUserPrefabCopy(Direction.NW), System.IO.Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath + "/" + fileName));
        }
        else
        {
            GameSave.SavePrefab(PrefabManager.sm_instance.GetUserPrefabCopy(Direction.NW), System.IO.Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath + "/" + fileName));
        }

        // After saving, the panel is destroyed, the dialog type cleared and the buttons for the
        // SAVED_USER_PREFABS category rebuilt.
        Destroy(savePrefabPanel);
        InGameMenuController.Instance.m_activeDialogType = DialogType.None;
        UpdatePrefabButtons(BuildingModeCategories.SAVED_USER_PREFABS);
    }

    /// <summary>
    /// Starts rectangle placement of floorTypeID. The remembered last floor type is split by
    /// whether m_objectFilters equals outdoors, so the indoor and outdoor choices are kept
    /// separately.
    /// </summary>
    public void OnFloorButtonAction(string floorTypeID, bool withSound = true)
    {
        var outdoorBuilding = this.m_objectFilters.Equals("outdoors");

        this.m_mouseMode = MouseSelectionMode.Rectangle;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingFloor, floorTypeID);
        if (withSound)
            UISoundManager.sm_instance.Beep(1.5f);

        if (outdoorBuilding)
            this.m_lastOutdoorFloorTypeDatabaseID = floorTypeID;
        else this.m_lastFloorTypeDatabaseID = floorTypeID;
        UpdateFloorButtons();
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

	// Weäre placing a wall
    public void OnWallButtonAction(string wallTypeID, bool withSound = true)
    {
        // m_wallMode decides both the mouse mode and the state. LongEdge gives PlacingWall with
        // bottom highlight 0; any other mode gives PlacingWallRectangle with highlight 1.
        this.m_mouseMode = m_wallMode;

        if (m_wallMode == MouseSelectionMode.LongEdge)
        {
			// Basic wall
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingWall, wallTypeID);
            BuildingPanelController.Instance.SetBottomWallPanelHighlight(0);
        }
        else
        {
			// Rectangle wall
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingWallRectangle, wallTypeID);
            BuildingPanelController.Instance.SetBottomWallPanelHighlight(1);
        }

        if (withSound) UISoundManager.sm_instance.Beep(1.5f);

        // The delete keyword is not remembered, so the last wall type stays a real wall type.
        if (wallTypeID != KEYWORD_DELETE)
            this.m_lastWallTypeDatabaseID = wallTypeID;
        UpdateWallButtons();
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    /// <summary>
    /// Door placement and door deletion share Edge mode and the PlacingDoor state; the ID only
    /// changes which highlight is set.
    /// </summary>
    private void OnDoorButtonAction(string doorTypeID)
    {
        this.m_mouseMode = MouseSelectionMode.Edge;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingDoor, doorTypeID);

        m_buildingPanel.GetComponent<BuildingPanelController>().SetDoorPanelHighlight(doorTypeID != KEYWORD_DELETE ? 0 : 1);
        UISoundManager.sm_instance.Beep(1.5f);

        UpdateDoorButtons();
        UpdateDoorPalette();
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    /// <summary>
    /// Selects a database prefab object and passes its name into the PlacingPrefabObject state, the
    /// state in which UpdatePrefabPreview tints previews. It also resets the rotation counter so
    /// rotation counts from zero again.
    /// </summary>
    private void OnPrefabObjectButtonAction(string prefabName)
    {
        var gdbObject = Database.Instance.GetEntry<GameDBPrefabObject>(prefabName);
        PrefabManager.sm_instance.m_selectedGameDBPrefab = gdbObject;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefabObject, prefabName);
        m_mouseMode = MouseSelectionMode.SingleTile;

        m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelHighlight(0);
        UISoundManager.sm_instance.Beep(1.5f);
        MapEditorController.sm_instance.m_objectRotationCounter = 0;
        BuildingPanelController.Instance.m_UIDelay = 2;
    }
	
    /// <summary>
    /// Same selection as above, but it enters PlacingPrefab with an empty ID and leaves the
    /// rotation counter and object highlight as they are.
    /// </summary>
    private void OnPrefabButtonAction(string prefabName)
    {
        var gdbObject = Database.Instance.GetEntry<GameDBPrefabObject>(prefabName);
        PrefabManager.sm_instance.m_selectedGameDBPrefab = gdbObject;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefab, string.Empty);
        m_mouseMode = MouseSelectionMode.SingleTile;

        UISoundManager.sm_instance.Beep(1.5f);
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    /// <summary>
    /// Prefab doors are placed on edges, and in this state UpdatePrefabPreview passes 4 instead of
    /// 31 to CanBePlaced.
    /// </summary>
    private void OnPrefabDoorButtonAction(string prefabName)
    {
        var gdbObject = Database.Instance.GetEntry<GameDBPrefabObject>(prefabName);
        PrefabManager.sm_instance.m_selectedGameDBPrefab = gdbObject;
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefabDoor, string.Empty);
        m_mouseMode = MouseSelectionMode.Edge;

        UISoundManager.sm_instance.Beep(1.5f);

        UpdateDoorButtons();
        UpdateDoorPalette();
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    /// <summary>
    /// A room that InsuranceManager reports as locked only plays the forbidden sound; mouse mode
    /// and editor state stay unchanged.
    /// </summary>
    public void OnRoomButtonAction(string roomTypeID)
    {
        GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(roomTypeID);
        if (!InsuranceManager.Instance.IsRoomLocked(roomType))
        {
            this.m_mouseMode = MouseSelectionMode.Rectangle;
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingRoom, roomTypeID);
            UISoundManager.sm_instance.Beep(1.5f);
        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
        }

    }

	// Whenever a object button is pressed
    void ObjectButtonAction(string objectTypeID)
    {
        // The ID is looked up both as a plain and as a composite object. Matching neither starts
        // rectangle deletion; a composite match wins over a plain one and uses Composite mode;
        // otherwise SingleTile is used. Placing modes also pick the color set for the matched
        // entry.
        var gameDBObject = Database.Instance.GetEntry<GameDBObject>(objectTypeID);
		var gameDBCompositeObject = Database.Instance.GetEntry<GameDBCompositeObject>(objectTypeID);

        if (gameDBObject == null && gameDBCompositeObject == null)
        {
            this.m_mouseMode = MouseSelectionMode.Rectangle;
            MapEditorController.sm_instance.SetState(MapEditorState.DeletingObjects, objectTypeID);
        }
        else if (gameDBCompositeObject != null)
        {
            this.m_mouseMode = MouseSelectionMode.Composite;
            this.m_currentColorSetObjects = GetColorSet(gameDBCompositeObject);
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingObject, objectTypeID);
        }
        else
        {
            this.m_mouseMode = MouseSelectionMode.SingleTile;
            this.m_currentColorSetObjects = GetColorSet(gameDBObject);
            MapEditorController.sm_instance.SetState(MapEditorState.PlacingObject, objectTypeID);
        }

        UISoundManager.sm_instance.Beep(1.5f);

        // In the prefab category the prefab button list is rebuilt instead of the object buttons
        // and their highlight.
        if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.PREFAB_CATEGORY)
        {
            UpdatePrefabButtons(BuildingPanelController.Instance.m_mainCategory);
        }
        else
        {
            UpdateObjectButtons();
            this.m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelHighlight(0);
        }

        MapEditorController.sm_instance.m_objectRotationCounter = 0;
        BuildingPanelController.Instance.m_UIDelay = 2;
    }

    /// <summary>
    /// Makes prefabName the prefab to place. COPY takes the NW copy PrefabManager already holds and
    /// resets orientation to NW. A user or dev name must be a key of its dictionary; SetUserPrefab
    /// then builds its four rotations and m_selectedPrefab is cleared. m_currentUserPrefab keeps
    /// the name only for user prefabs.
    /// </summary>
    private void PrefabButtonAction(string prefabName, bool user)
    {
        if (prefabName == "COPY")
        {
            m_currentUserPrefab = string.Empty;
            MapEditorController.sm_instance.m_currentObjectOrientation = Direction.NW;
            PrefabManager.sm_instance.m_selectedPrefab = PrefabManager.sm_instance.GetUserPrefabCopy(Direction.NW);
        }
        else if (user)
        {
            m_currentUserPrefab = prefabName;
            PrefabManager.sm_instance.SetUserPrefab(PrefabManager.sm_instance.m_userPrefabs[prefabName]);
            PrefabManager.sm_instance.m_selectedPrefab = null;
        }
        else
        {
            m_currentUserPrefab = string.Empty;
            PrefabManager.sm_instance.SetUserPrefab(PrefabManager.sm_instance.m_devPrefabs[prefabName]);
            PrefabManager.sm_instance.m_selectedPrefab = null;
            
        }
        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefab, string.Empty);
        m_mouseMode = MouseSelectionMode.SingleTile;
        BuildingPanelController.Instance.m_UIDelay = 2;
        UISoundManager.sm_instance.Beep(1.5f);
    }
	

    /// <summary>
    /// After a load is confirmed, drops the room and objects pending validation and the character
    /// shown in the character panel. It then hides that panel and refreshes the room buttons.
    /// </summary>
    public void OnLoadConfirmed()
    {
        this.m_roomToValidateObjects = (Room)null;
        this.m_objectsToValidateObjects.Clear();
        this.m_characterPanel.GetComponent<CharacterPanelController>().Character = null;
        m_characterPanel.SetActive(false);
        UpdateRoomButtons();
    }

    public void CloseAllDraggablePanels()
    {
        m_departmentPanelController.SetActive(false);
        m_characterPanel.SetActive(false);
        m_hospitalManagementPanel.SetActive(false);
        m_hiringPanel.SetActive(false);

        m_departmentPanelController.GetComponent<DepartmentPanelController>().m_employeesTable.SetActive(false);
        m_departmentPanelController.GetComponent<DepartmentPanelController>().m_patientsTable.SetActive(false);
        NotificationPanelController.Instance.m_popupPanel.SetActive(false);
    }

    /// <summary>
    /// A reset during a drag only ends the drag and keeps the current mode. Otherwise the selected
    /// object ID is cleared and the button group for the current state refreshed. That refresh must
    /// come before the state is set to None, since the choice reads the state, which is assigned
    /// directly rather than through SetState.
    /// </summary>
    public void ResetControls()
    {
        if (m_dragging)
        {
            m_dragging = false;
        }
        else
        {
            MapEditorController.sm_instance.m_currentObjectDatabaseID = null;
			// Update buttons depending on the mode
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWall || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle)
                this.UpdateWallButtons();
            else if ((MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject) || (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall)
                || (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject))
                this.UpdateObjectButtons();
            else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor)
                this.UpdateFloorButtons();
            else if ((MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor) || (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor))
                this.UpdateDoorButtons();

            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
            this.m_mouseMode = MouseSelectionMode.None;
        }
    }

    /// <summary>
    /// True unless the result is one of the eight NOT_ALLOWED values listed, so the allowed results
    /// and any value not named here let the preview be drawn.
    /// </summary>
    private bool CanPlacePrefab(PlacementValidationResult canPlacePrefab)
    {
        return canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_BLOCKED
            && canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA
            && canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_AT_DEPARTMENT
            && canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS
            && canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS
            && canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE
            && canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_ROOF
            && canPlacePrefab != PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR;
    }
}
