/*
 * Turns the mouse into map-editor actions for the current floor. It maps the cursor's screen
 * position to a floor tile, finds the entity under that tile and keeps a hover highlight on it by
 * marking entities dirty for redraw. When the editor is idle, a press of the edit button selects a
 * room or picks up a tile or composite object into the object mover. While dragging, a rectangle
 * from the press tile to the current tile is drawn each frame and, on release, applied according
 * to MapEditorController's state. The methods share fields such as m_hoverOverObject, m_dragging
 * and the selection corners, plus the editor singleton's state, orientation and database ID.
 */
using Solrelix;
using GLib;
using System;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0162

public partial class MapEditorUIController : MonoBehaviour
{   
    /// <summary>
    /// On the frame the edit button goes down, the entity under the cursor becomes the selection
    /// and may start a move; on every other frame this only refreshes hover, and only while the
    /// editor state is None.
    /// </summary>
    private void UpdateMouseIdle(Vector2 mouseCoords)
    {
        if (Input.GetMouseButtonDown(UIConstants.EDIT_BUTTON))
        {
            GLib.Entity selectedEntity = GetEntityUnderCursor();
            // This is stored even when nothing is under the cursor, so clicking an empty tile
            // clears the selection.
            m_selectedObject = selectedEntity;
            var r = selectedEntity as Room;
            // A room fails both casts in the building branch below, so clicking a room selects it
            // for validation but never starts a move.
            if (r != null)
            {
                SelectRoomToValidate(r);
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_OBJECT_SELECTED");
                // The debug inspector is only given the room while it is visible in the hierarchy.
                if (m_debugInspectorController.activeInHierarchy)
                {
                    m_debugInspectorController.GetComponent<DebugInspectorController>().SetEntity(r);
                }
            }
            // Objects can only be picked up in the BUILDING view mode; in other modes a click just
            // selects.
            if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING)
            {
                TileObject tileObject = selectedEntity as TileObject;
                CompositeObject compositeObject = selectedEntity as CompositeObject;
                // A tile object that belongs to a prefab instance is never moved on its own here.
                if (tileObject != null && tileObject.m_state.m_prefabParent == null)
                {
                    // The pickup tile is kept in m_mouseTilePosition, and the state is switched to
                    // MovingObject before the mover takes the object. Orientation and database ID
                    // are then copied back from the mover, so placement continues with the
                    // object's own rotation and type.
                    m_mouseTilePosition = GetTilePosition();
                    MapEditorController.sm_instance.m_mapEditorState = MapEditorState.MovingObject;

                    MapEditorController.sm_instance.m_objectMover.PickUpObject(tileObject, Solrelix.Hospital.Instance.GetCurrentFloor());
                    MapEditorController.sm_instance.m_currentObjectOrientation = MapEditorController.sm_instance.m_objectMover.m_originalOrientation;
                    MapEditorController.sm_instance.m_currentObjectDatabaseID = MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry.DatabaseID.ToString();
                    // The palette switches to the picked object's color set, and the entry nearest
                    // its current material color is selected, so the palette shows the colour the
                    // object already has.
                    m_currentColorSetObjects = GetColorSet(tileObject.m_state.m_gameDBObject.Entry);
                    SetClosestColor(m_currentColorSetObjects, tileObject.m_state.m_materialColor);
                    UpdateObjectPalette();
                    this.m_mouseMode = MouseSelectionMode.SingleTile;

                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_OBJECT_SELECTED");

                }
                else if (compositeObject != null)
                {
                    // A composite that cannot be deleted is left where it is, and the click does
                    // nothing more.
                    if (compositeObject.CanBeDeleted())
                    {

                        // The first part stands in for the whole composite: its prefab membership
                        // and material colour decide the pickup and the palette. So m_parts must
                        // hold at least one part.
                        if (compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_prefabParent == null)
                        {
                            m_mouseTilePosition = GetTilePosition();
                            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.MovingCompositeObject;
                            MapEditorController.sm_instance.m_objectMover.PickUpCompositeObject(compositeObject, Solrelix.Hospital.Instance.GetCurrentFloor());
                            MapEditorController.sm_instance.m_currentObjectOrientation = MapEditorController.sm_instance.m_objectMover.m_originalOrientation;
                            MapEditorController.sm_instance.m_currentObjectDatabaseID = MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID.ToString();
                            m_currentColorSetObjects = GetColorSet(compositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry);
                            SetClosestColor(m_currentColorSetObjects, compositeObject.m_compositeObjectPersistentData.m_parts[0].GetEntity().m_state.m_materialColor);
                            UpdateObjectPalette();
                            // Composite mode, rather than SingleTile, tells later mouse handling
                            // that a multi-tile object is being carried.
                            this.m_mouseMode = MouseSelectionMode.Composite;

                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_OBJECT_SELECTED");
                        }
                    }
                }
            }

        }
        else
        {
            // Hovering with characters enabled only happens when no editor operation is active.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.None)
                UpdateHoverOverObjects(true, mouseCoords);
        }
    }

    /// <summary>
    /// Finds the palette entry nearest a colour by the sum of the absolute R, G and B differences,
    /// with the 0–255 entry channels scaled to 0–1. For a target of (0.5,0.5,0.5), the entry
    /// (128,128,128) scores about 0.006 and (255,0,0) scores 1.5, so index 0 wins. A strict
    /// comparison keeps the earlier index on a tie. An empty palette stores index 0.
    /// </summary>
    private void SetClosestColor(GameDBColorSet colorSet, UnityEngine.Color color)
    {
        float bestDifference = Single.MaxValue;
        int bestIndex = 0;
        for (int i=0; i<colorSet.Colors.Length; i++)
        {
            GameDBColor c = colorSet.Colors[i];
            float diff = Math.Abs(c.R/255f - color.r) + System.Math.Abs(c.G / 255f - color.g) + System.Math.Abs(c.B / 255f - color.b);
            if (diff < bestDifference)
            {
                bestDifference = diff;
                bestIndex = i;
            }
        }
        m_materialColorObjects[colorSet] = bestIndex;
    }

    /// <summary>
    /// Picks the prefab for the current orientation. A selected database prefab is looked up in
    /// m_devPrefabs under its per-direction key; otherwise a rotated copy of the user prefab is
    /// requested. An orientation other than NE, SW, SE or NW returns null in the database case.
    /// </summary>
    Solrelix.Prefab GetCurrentPrefab()
    {
        Solrelix.Prefab prefab = null;
        if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null)
        {
            switch (MapEditorController.sm_instance.m_currentObjectOrientation)
            {
                case Direction.NE:
                    prefab = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabNE];
                    break;
                case Direction.SW:
                    prefab = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabSW];
                    break;
                case Direction.SE:
                    prefab = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabSE];
                    break;
                case Direction.NW:
                    prefab = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabNW];
                    break;
                default:
                    break;
            }
        }
        else
        {
            prefab = PrefabManager.sm_instance.GetUserPrefabCopy(MapEditorController.sm_instance.m_currentObjectOrientation);
        }
        return prefab;
    }

    /// <summary>
    /// Moves the hover highlight from the previous target to the entity now under the cursor. The
    /// old target is marked dirty so it redraws without the highlight, and the new one is marked
    /// dirty to draw with it. When characters is true, a character raycast at mouseCoords takes
    /// priority over objects. Nothing is picked in the GAME_NO_WALLS and USER_INTERFACE view modes,
    /// so the hover clears there.
    /// </summary>
    private void UpdateHoverOverObjects(bool characters, Vector2 mouseCoords)
    {
        Entity oldObject = m_hoverOverObject;
        Entity newObject = (ViewModeController.Instance.m_currentMode != ViewModes.GAME_NO_WALLS && ViewModeController.Instance.m_currentMode != ViewModes.USER_INTERFACE) ? GetEntityUnderCursor() : null;
        // The list of objects with missing requirements is rebuilt from scratch on every call.
        m_objectsToValidateObjects.Clear();


        // A destroyed entity is dropped before the checks below read its state; oldObject still
        // holds the reference for the comparison.
        if (m_hoverOverObject != null && m_hoverOverObject.DEBUG_destroyed)
        {
            UnityEngine.Debug.LogWarning("Hover over object has been destroyed, cleared!");
            m_hoverOverObject = null;
        }
        // When the target changes and the old one was a prefab instance, all its objects are
        // marked dirty so their highlight is drawn off.
        if (oldObject != newObject)
        {
            if (oldObject is PrefabInstance)
            {
                (oldObject as PrefabInstance).DirtyAllObjects(Solrelix.Hospital.Instance.GetCurrentFloor());
            }
        }

        // At this point m_hoverOverObject still holds the target from the previous call; it is
        // only replaced further down.
        if (m_hoverOverObject is TileObject)
        {
            TileObject tileObject = (TileObject)m_hoverOverObject;
            // A hovered object with a missing requirement is listed for the object buttons only
            // while the building panel shows the OBJECTS category.
            if (tileObject.m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
            {
                if (m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.OBJECTS)
                {
                    m_objectsToValidateObjects.Add(tileObject);
                    UpdateObjectButtons();
                }
            }
            UpdateTileSelection(tileObject.m_state.m_position, tileObject.m_state.m_position, SelectionValidationHighlighting.VALID, true);
        }
        else if (m_hoverOverObject is CompositeObject)
        {
            // Computes the bounding box of all parts. The min and max start at the opposite
            // integer extremes, so the first part sets both. Parts at (3,5), (4,5) and (4,6) give
            // the box (3,5)–(4,6), which is then highlighted as one selection.
            bool missing = false;
            int min_x = int.MaxValue; int min_y = int.MaxValue;
            int max_x = int.MinValue; int max_y = int.MinValue;
            foreach (EntityIDPointer<TileObject> objbb in ((CompositeObject)m_hoverOverObject).m_compositeObjectPersistentData.m_parts)
            {
                if (objbb.GetEntity().m_state.m_placementValidity == PlacementValidationResult.MISSING_REQUIREMENT)
                {
                    m_objectsToValidateObjects.Add(objbb.GetEntity());
                    missing = true;
                }
                if (objbb.GetEntity().m_state.m_position.m_x > max_x)
                {
                    max_x = objbb.GetEntity().m_state.m_position.m_x;
                }
                if (objbb.GetEntity().m_state.m_position.m_y > max_y)
                {
                    max_y = objbb.GetEntity().m_state.m_position.m_y;
                }
                if (objbb.GetEntity().m_state.m_position.m_x < min_x)
                {
                    min_x = objbb.GetEntity().m_state.m_position.m_x;
                }
                if (objbb.GetEntity().m_state.m_position.m_y < min_y)
                {
                    min_y = objbb.GetEntity().m_state.m_position.m_y;
                }
            }
            UpdateTileSelection(new GLib.Vector2i(min_x, min_y), new GLib.Vector2i(max_x, max_y), SelectionValidationHighlighting.VALID, true);
            // The object buttons are refreshed only when at least one part was missing a
            // requirement and the OBJECTS category is showing.
            if (missing)
            {
                if (BuildingPanelController.Instance != null && BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.OBJECTS)
                {
                    UpdateObjectButtons();
                }
            }
        }

        // Marks the previous target dirty so it redraws without the highlight: all parts of a
        // composite, and both the tile and the object for a tile object.
        if (m_hoverOverObject != null)
        {
            if (m_hoverOverObject is CompositeObject)
            {
                    ((CompositeObject)m_hoverOverObject).DirtyAllParts(Solrelix.Hospital.Instance.GetCurrentFloor());
            }
            // If the target is changing, the missing-requirement list is emptied again, so the
            // object buttons stop reflecting the old object.
            if (newObject != m_hoverOverObject)
            {
                m_objectsToValidateObjects.Clear();
                if (BuildingPanelController.Instance != null && BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.OBJECTS)
                {
                    UpdateObjectButtons();
                }
            }
            if (m_hoverOverObject is TileObject)
            {
                Vector2i tilePos = ((TileObject)m_hoverOverObject).m_state.m_position;
                Solrelix.Hospital.Instance.GetCurrentFloor().m_tileObjects[tilePos.m_x, tilePos.m_y].SetDirty(true);
            }
            m_hoverOverObject.SetDirty(true);
        }

        if (newObject != null)
        {
            // A tile that belongs to a prefab instance or a composite makes the whole parent the
            // hover target, and all its pieces are marked dirty so they highlight together.
            if (newObject is TileObject && ((TileObject)newObject).m_state.m_prefabParent != null)
            {
                Solrelix.PrefabInstance prefabInstance = ((TileObject)newObject).m_state.m_prefabParent.GetEntity();
                m_hoverOverObject = prefabInstance;
                prefabInstance.DirtyAllObjects(Solrelix.Hospital.Instance.GetCurrentFloor());
            }
            else if (newObject is TileObject && ((TileObject)newObject).m_state.m_compositeParent != null)
            {
                Solrelix.CompositeObject compositeObject = ((TileObject)newObject).m_state.m_compositeParent.GetEntity();
                m_hoverOverObject = compositeObject;
                compositeObject.DirtyAllParts(Solrelix.Hospital.Instance.GetCurrentFloor());

            }
            else if (newObject is Room && ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
            {
                Room r = (Room)newObject;
                // In LOGISTICS mode, a room's validation lines are joined with ", ", and the last
                // two characters are dropped before the text is shown. For example, "Too small\nNo
                // door\n" becomes "Too small, No door". The status bar replaces the day/night
                // panel and shows the room type's icon.
                string statusText = r.GetValidationText().Replace("\n", ", ");
                if (statusText.Length > 0)
                {
                    m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(true);
                    m_buildingPanel.GetComponent<BuildingPanelController>().m_panelDayNight.SetActive(false);
                    m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Text>().text = statusText.Substring(0, statusText.Length - 2);
                    m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon(r.m_roomPersistentData.m_roomType.Entry.IconIndex);
                    // The icon controller's Update is called directly, so the new icon appears
                    // without waiting for its own frame update.
                    m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().Update();
                }

                m_hoverOverObject = newObject;
                newObject.SetDirty(true);
            }
            else
            {
                m_hoverOverObject = newObject;
                newObject.SetDirty(true);
            }
        }
        else
        {
            // With nothing under the cursor, the hover is cleared.
            m_hoverOverObject = null;
        }
        // When characters are included, a character hit overrides the object picked above. If no
        // character is hit, the hover falls back to that object, which is marked dirty again.
        if (characters)
        {
            Entity newCharacter = RayCastCharacter(mouseCoords);
            m_hoverOverObject = newCharacter;

            if (m_hoverOverObject == null && newObject != null)
            {
                m_hoverOverObject = newObject;
                m_hoverOverObject.SetDirty(true);
            }
        }

    }

    /// <summary>
    /// Returns what sits on the cursor's tile. The top tile object is resolved to its prefab
    /// instance or composite parent when it has one; otherwise the room on that tile is returned,
    /// or null if there is none. In LOGISTICS mode tile objects are ignored, so only rooms are
    /// found. Callers also get a side effect: the found object, or all its prefab or composite
    /// pieces, are marked dirty.
    /// </summary>
    Entity GetEntityUnderCursor()
    {
        Entity newObject=null;
        GLib.Vector2i vec = GetTilePosition();
        TileObject to = Solrelix.Hospital.Instance.GetCurrentFloor().m_tileObjects[vec.m_x, vec.m_y].GetTopObject();
        if (to!=null && ViewModeController.Instance.m_currentMode != ViewModes.LOGISTICS)
        {
            if (to.m_state.m_prefabParent != null)
            {
                newObject = to.m_state.m_prefabParent.GetEntity();
                to.m_state.m_prefabParent.GetEntity().DirtyAllObjects(Solrelix.Hospital.Instance.GetCurrentFloor());
            }
            else if (to.m_state.m_compositeParent != null)
            {
                newObject = to.m_state.m_compositeParent.GetEntity();
                to.m_state.m_compositeParent.GetEntity().DirtyAllParts(Solrelix.Hospital.Instance.GetCurrentFloor());

            }
            else
            {
                newObject = to;
                Solrelix.Hospital.Instance.GetCurrentFloor().m_tileObjects[vec.m_x, vec.m_y].SetDirty(true);
            }
        }
        else if (Solrelix.Hospital.Instance.GetCurrentFloor().m_roomTiles[vec.m_x, vec.m_y] != null)
        {
            newObject = Solrelix.Hospital.Instance.GetCurrentFloor().m_roomTiles[vec.m_x, vec.m_y];
        }
        return newObject;
    }


    /// <summary>
    /// Only acts in the LOGISTICS, BUILDING and BUILDING_FLOORS view modes, and only for room types
    /// with at least one building filter tag. It switches to building mode, records the room so
    /// IsRoomHighlighted returns true for it, raises the room-selected event, opens the OBJECTS
    /// category and filters the objects by the room type's tags.
    /// </summary>
    void SelectRoomToValidate(Room room)
    {
        if (ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS)
        {
            if (room.m_roomPersistentData.m_roomType.Entry.BuildingModeFilterTags != null && room.m_roomPersistentData.m_roomType.Entry.BuildingModeFilterTags.Length > 0)
            {
                ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
                m_roomToValidateObjects = room;
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_ROOM_SELECTED });
                m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
                BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.OBJECTS);
                this.SetObjectFilter(room.m_roomPersistentData.m_roomType.Entry.BuildingModeFilterTags);
            }
        }
    }

    public void ResetRoomToValidate()
    {
        m_roomToValidateObjects = null;
    }

    /// <summary>
    /// Compares by reference, so only the exact room passed to SelectRoomToValidate matches, and
    /// nothing matches after ResetRoomToValidate.
    /// </summary>
    public bool IsRoomHighlighted(Room room)
    {
        return m_roomToValidateObjects == room;
    }
    /// <summary>
    /// Draws two full-length lines across the floor through the cursor: one along x at its y, and
    /// one along y at its x. On a 64×48 floor with the cursor at (10,20), they run (0,20)–(63,20)
    /// and (10,0)–(10,47). LongEdge mode uses the edge position and line geometry. Otherwise the
    /// tile position is used, or the object placement position while PlacingObject, so the
    /// crosshair follows the object being placed.
    /// </summary>
    private void UpdateCrosshair()
    {
        Floor currentFloor = Hospital.Instance.GetCurrentFloor();

        if (m_mouseMode == MouseSelectionMode.LongEdge)
        {
            Vector2i edgePos = GetEdgePosition();
            MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(new Vector2i(0, edgePos.m_y), new Vector2i(currentFloor.Size.m_x - 1, edgePos.m_y), m_crosshairSelectionObjectSENW);
            MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(new Vector2i(edgePos.m_x, 0), new Vector2i(edgePos.m_x,  currentFloor.Size.m_y - 1), m_crosshairSelectionObjectSWNE);

        }
        else
        {
            var pos = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ? m_objectPlacementPosition : GetTilePosition();
            MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(new Vector2i(0, pos.m_y), new Vector2i(currentFloor.Size.m_x - 1, pos.m_y), m_crosshairSelectionObjectSENW, 0x1CF, SelectionValidationHighlighting.VALID, false, false);
            MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(new Vector2i(pos.m_x, 0), new Vector2i(pos.m_x, currentFloor.Size.m_y - 1), m_crosshairSelectionObjectSWNE, 0x1CF, SelectionValidationHighlighting.VALID, false, false);
        }
        
    }

    /// <summary>
    /// The mouse counts as over the UI when a dialog is open, when the building panel is hovered or
    /// still within its UI delay, or when the mouse lies inside any active panel in
    /// m_panelsBlockingInput.
    /// </summary>
    private bool IsMouseInUI()
    {
        if (InGameMenuController.Instance != null && InGameMenuController.Instance.m_activeDialogType != DialogType.None)
        {
            return true;
        }
        if (BuildingPanelController.Instance != null && BuildingPanelController.Instance.gameObject.activeInHierarchy)
        {
            if (BuildingPanelController.Instance.m_isCursorOver || BuildingPanelController.Instance.m_UIDelay > 0)
            {
                return true;
            }
        }

        var mousePosition = Input.mousePosition;

        foreach (var panel in m_panelsBlockingInput)
        {
            if (BlocksMouse(mousePosition, panel))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only panels with a DraggablePanelController that are unpinned and active count; panels
    /// without that component are ignored.
    /// </summary>
    public bool AnyClosablePanelActive()
    {
        foreach (var panel in m_panelsBlockingInput)
        {
            if (panel.GetComponent<DraggablePanelController>() != null && panel.GetComponent<DraggablePanelController>().m_pinned == false && panel.activeInHierarchy)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>
    /// Returns false for inactive panels. Otherwise it tests the mouse against the rectangle
    /// between the panel's world corners 0 and 2, which Unity returns as bottom-left and top-right.
    /// The comparisons are strict, so a position exactly on an edge does not block.
    /// </summary>
    public static bool BlocksMouse(Vector2 mousePosition, GameObject panel)
    {
        if (!panel.activeInHierarchy)
        {
            return false;
        }

        var panelTransform = panel.GetComponent<RectTransform>();

        var corners = new Vector3[4];
        panelTransform.GetWorldCorners(corners);


        if (mousePosition.x > corners[0].x && mousePosition.x < corners[2].x && mousePosition.y > corners[0].y && mousePosition.y < corners[2].y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same unclamped conversion as GetTilePosition and reports positions outside 0 to
    /// Size−1 on either axis.
    /// </summary>
    private bool IsMouseOutOfBounds()
    {
        Vector2 currentWorldPosition = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        Vector2 floatTilePos = IsometricUtils.IsometricToWorld(currentWorldPosition, Hospital.Instance.m_currentFloorIndex);
        // Adding 0.5 and casting rounds to the nearest tile for positive values (2.4 gives 2, 2.6
        // gives 3). Because the cast truncates toward zero, any value above −1.5 gives 0.
        var mapPosition = new Vector2i((int)(floatTilePos.x + 0.5f), (int)(floatTilePos.y + 0.5f));

        //Valid map position
        if (mapPosition.m_x < 0 || mapPosition.m_y < 0 || mapPosition.m_x > Hospital.Instance.GetCurrentFloor().Size.m_x - 1 || mapPosition.m_y > Hospital.Instance.GetCurrentFloor().Size.m_y - 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the tile under the cursor, clamped into the floor, or the zero vector when there is
    /// no hospital or current floor. While placing a hired character, the result is shifted by 4 on
    /// both axes after clamping, so near the low edges it can go negative: clamped (2,3) becomes
    /// (−2,−1).
    /// </summary>
    private Vector2i GetTilePosition()
    {
        if (Hospital.Instance == null || Hospital.Instance.GetCurrentFloor() == null)
        {
            return Vector2i.ZERO_VECTOR;
        }

        Vector2 currentWorldPosition = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        Vector2 floatTilePos = IsometricUtils.IsometricToWorld(currentWorldPosition, Hospital.Instance.m_currentFloorIndex);
        var mapPosition = new Vector2i((int)(floatTilePos.x + 0.5f), (int)(floatTilePos.y + 0.5f));

        // Clamp map position
        mapPosition = new Vector2i(Math.Max(0, Math.Min(mapPosition.m_x, Hospital.Instance.GetCurrentFloor().Size.m_x - 1)), Math.Max(0, Math.Min(mapPosition.m_y, Hospital.Instance.GetCurrentFloor().Size.m_y - 1)));

        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter && HiringManager.Instance.HiredCharacter != null)
        {
            mapPosition -= new Vector2i(4, 4);
        }
        return mapPosition;
    }

    /// <summary>
    /// Reports whether the rounded tile already lies inside the floor, that is, whether clamping
    /// would change nothing.
    /// </summary>
    public bool IsMouseInMap()
    {
        Vector2 currentWorldPosition = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        Vector2 floatTilePos = IsometricUtils.IsometricToWorld(currentWorldPosition, Hospital.Instance.m_currentFloorIndex);
        var mapPosition = new Vector2i((int)(floatTilePos.x + 0.5f), (int)(floatTilePos.y + 0.5f));

        // Clamp map position
        Vector2i clampedMapPosition = new Vector2i(Math.Max(0, Math.Min(mapPosition.m_x, Hospital.Instance.GetCurrentFloor().Size.m_x - 1)), Math.Max(0, Math.Min(mapPosition.m_y, Hospital.Instance.GetCurrentFloor().Size.m_y - 1)));


        return mapPosition == clampedMapPosition;
    }


    /// <summary>
    /// Subtracting half a tile before the same +0.5 rounding makes the result the truncated float
    /// position. A float x of 3.9 gives 3 here but 4 in GetTilePosition, so edge lines snap to tile
    /// boundaries. The result is clamped like a tile.
    /// </summary>
    private Vector2i GetEdgePosition()
    {
        Vector2 currentWorldPosition = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
        Vector2 floatTilePos = IsometricUtils.IsometricToWorld(currentWorldPosition, Hospital.Instance.m_currentFloorIndex) - new Vector2(0.5f, 0.5f);
        var mapPosition = new Vector2i((int)(floatTilePos.x + 0.5f), (int)(floatTilePos.y + 0.5f));

        // Clamp map position
        mapPosition = new Vector2i(Math.Max(0, Math.Min(mapPosition.m_x, Hospital.Instance.GetCurrentFloor().Size.m_x - 1)), Math.Max(0, Math.Min(mapPosition.m_y, Hospital.Instance.GetCurrentFloor().Size.m_y - 1)));


        return mapPosition;
    }

    /// <summary>
    /// Runs the rectangle-drag tools. A press of the edit button inside the map starts a drag at
    /// the clamped tile. While dragging, the rectangle from the start tile to the current tile is
    /// redrawn each frame. When the button is no longer held, the selection end is recorded and the
    /// current editor state's action is applied to the rectangle.
    /// </summary>
    private void UpdateDragging()
    {
        Vector2i mapPosition = GetTilePosition();
        //Valid after clamping as we want to clamp the map position but still check if the position was valid later on
       
            m_lastLocationValid = IsMouseInMap() ? PlacementValidationResult.ALLOWED : PlacementValidationResult.NOT_ALLOWED_IS_OUT_OF_BOUNDS;
        // A drag only starts on the frame the button goes down and only inside the map; a press
        // outside leaves m_dragging false, so nothing is applied on release.
        if (Input.GetMouseButtonDown(UIConstants.EDIT_BUTTON) && !m_dragging)
        {
            //Start drag if position is valid
            if (IsMouseInMap())
                {
                    m_selectionStart = mapPosition;
                    m_dragging = true;
                }
            
        }
        if (m_dragging)
        {
            // The last argument is true only for PlacingWallRectangle and is passed the same way
            // whether or not a drag is in progress.
            UpdateDraggingSelectionAndCursor(mapPosition, m_selectionStart, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle);
        }
        else
        {
            // Without a drag, the delete tool still highlights what is under the cursor.
            // Characters are off here, so the coordinates passed are not read by
            // UpdateHoverOverObjects.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.DeletingObjects)
                UpdateHoverOverObjects(false, new Vector2(mapPosition.m_x, mapPosition.m_y));
            UpdateDraggingSelectionAndCursor(mapPosition, mapPosition, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle);
        }
        // This branch also runs on every frame the button is not held; m_dragging is then already
        // false and is simply reset.
        if (!Input.GetMouseButton(UIConstants.EDIT_BUTTON))
        {
            //Apply stuff
            if (m_dragging)
            {
                m_selectionEnd = mapPosition;

                if (MapEditorController.sm_instance != null)
                {
                    if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor)
                    {
                        // Floor, wall and foundation placement need a balance above zero, so a
                        // balance of exactly zero is refused with the forbidden sound and a
                        // blinking balance. Walls are still allowed without money when the
                        // selected ID is the delete keyword.
                        if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                        {
                            MapEditorController.sm_instance.FillFloor();
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWall)
                    {
                        if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0 || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE)
                        {
                            MapEditorController.sm_instance.FillWalls();
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle)
                    {
                        if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0 || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE)
                        {
                            MapEditorController.sm_instance.FillWalls();
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom)
                    {
                        // A room is built only when CanPlaceRoom returns ALLOWED, ALLOWED_ROOM or
                        // CONNECTED; any other result blinks the status bar when there is one.
                        var result = CanPlaceRoom(m_selectionStart, m_selectionEnd);
                        if (result == PlacementValidationResult.ALLOWED || result == PlacementValidationResult.ALLOWED_ROOM || result == PlacementValidationResult.CONNECTED)
                        {
                            MapEditorController.sm_instance.UpdateRoom();
                        }
                        else
                        {
                            if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                            {
                                m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                            }
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.CreatingPrefab)
                    {
                        // The two drag corners are put in order, so a drag from (6,7) to (2,4)
                        // stores the prefab area (2,4)–(6,7).
                        Vector2i prefabMinPos = new Vector2i(Math.Min(m_selectionStart.m_x, m_selectionEnd.m_x), Math.Min(m_selectionStart.m_y, m_selectionEnd.m_y));
                        Vector2i prefabMaxPos = new Vector2i(Math.Max(m_selectionStart.m_x, m_selectionEnd.m_x), Math.Max(m_selectionStart.m_y, m_selectionEnd.m_y));
                        PrefabManager.sm_instance.SetUserPrefab(new Solrelix.Prefab(Hospital.Instance.GetCurrentFloor(), prefabMinPos, prefabMaxPos));
                        UISoundManager.sm_instance.Beep(1);
                        // A newly captured prefab always starts at NW orientation, and the editor
                        // moves straight into PlacingPrefab with a single-tile cursor.
                        MapEditorController.sm_instance.m_currentObjectOrientation = Direction.NW;
                        PrefabManager.sm_instance.m_selectedPrefab = PrefabManager.sm_instance.GetUserPrefabCopy(Direction.NW);
                        MapEditorController.sm_instance.SetState(MapEditorState.PlacingPrefab);
                        m_mouseMode = MouseSelectionMode.SingleTile;
                        UISoundManager.sm_instance.Beep(1.5f);
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.SettingAccessRights)
                    {
                        MapEditorController.sm_instance.FillAccessRights();
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.DeletingObjects)
                    {
                        MapEditorController.sm_instance.DeleteObjects();
                        // After deletion the object buttons are refreshed, except while the prefab
                        // category is showing.
                        if (BuildingPanelController.Instance.m_mainCategory != BuildingModeCategories.PREFAB_CATEGORY)
                        {
                            UpdateObjectButtons();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.Bulldozing)
                    {
                        MapEditorController.sm_instance.Bulldoze(false);
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations)
                    {
                        MapEditorController.sm_instance.Bulldoze(true);
                        // The roof is recomputed only when the current floor's index is
                        // m_floors.Count − 2; with four entries in m_floors, that is floor index
                        // 2.
                        if (Hospital.Instance.m_currentFloorIndex == Hospital.Instance.m_floors.Count - 2)
                        {
                            Floor roof = Hospital.Instance.GetRoof();
                            roof.UpdateRoofOnTopOf(Hospital.Instance.GetCurrentFloor());
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations)
                    {
                        if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                        {
                            MapEditorController.sm_instance.FillFoundations(m_selectionStart, m_selectionEnd, false, false);
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.LockingArea)
                    {
                        MapEditorController.sm_instance.SetAreaLocked(m_selectionStart, m_selectionEnd, true);
                    }
                    else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.UnlockingArea)
                    {
                        MapEditorController.sm_instance.SetAreaLocked(m_selectionStart, m_selectionEnd, false);
                    }




                }
            }
            // The drag ends after the action so the next press starts a new selection.
            m_dragging = false;
        }
    }

    /// <summary>
    /// Checks run in order. The delete keyword is always ALLOWED. Any outdoor tile in the safe
    /// range gives NOT_ALLOWED_ONLY_INDOORS. Then the size is tested: the longer side is compared
    /// with MinWidth and the shorter with MinHeight, so it does not matter which way the rectangle
    /// is turned. A drag from (2,7) to (6,4) is 5×4; with MinWidth 5 and MinHeight 3 that gives
    /// ALLOWED_ROOM. A smaller room with a matching neighbour gives CONNECTED, and anything else
    /// gives SIZE_REQUIREMENT_NOT_MATCHED.
    /// </summary>
    private PlacementValidationResult CanPlaceRoom(Vector2i selectionStart, Vector2i selectionEnd)
    {
        var startPosition = new Vector2i(Math.Min(selectionStart.m_x, selectionEnd.m_x), Math.Min(selectionStart.m_y, selectionEnd.m_y));
        var endPosition = new Vector2i(Math.Max(selectionStart.m_x, selectionEnd.m_x), Math.Max(selectionStart.m_y, selectionEnd.m_y));
        var size = new Vector2i(endPosition.m_x - startPosition.m_x + 1, endPosition.m_y - startPosition.m_y + 1);
        var smallSideLength = Math.Min(size.m_x, size.m_y);
        var bigSideLength = Math.Max(size.m_x, size.m_y);

        Range2i safeRange = MapEditorController.sm_instance.GetSafeRange(selectionStart, selectionEnd);

        if (MapEditorController.sm_instance.m_currentObjectDatabaseID.Equals(MapEditorUIController.KEYWORD_DELETE))
        {
            return PlacementValidationResult.ALLOWED;
        }

        // The room type comes from the database using the same ID string set when the tool was
        // chosen.
        GameDBRoomType rt = Database.Instance.GetEntry<GameDBRoomType>(MapEditorController.sm_instance.m_currentObjectDatabaseID);

        Floor floor = Hospital.Instance.GetCurrentFloor();
        for (int i=safeRange.m_start.m_x; i<=safeRange.m_end.m_x;i++)
        {
            for(int j=safeRange.m_start.m_y; j<=safeRange.m_end.m_y; j++)
            {
                if (floor.IsOutdoors(new Vector2i(i,j)))
                {
                    return PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS;
                }
            }
        }
        if (bigSideLength >= rt.MinWidth && smallSideLength >= rt.MinHeight)
        {
            return PlacementValidationResult.ALLOWED_ROOM;
        }
        else if (Room.GetSimilarNeighbour(rt, m_selectionStart, Hospital.Instance.GetCurrentFloor()) != null)
        {
            return PlacementValidationResult.CONNECTED;
        }
        return PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED;
    }






}
