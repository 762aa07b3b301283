/*
 * Turns each update's mouse position and left clicks into map edits, choosing a handler by
 * MapEditorController's current state. The handlers cover edge placement of doors, wall objects
 * and edge prefabs, single-tile placement of objects, prefabs and characters, and footprint
 * placement of composite objects. Each one reads the tile under the cursor into
 * m_mouseTilePosition, asks the floor or prefab whether placement is allowed, and keeps the answer
 * in m_lastLocationValid to drive the renderer preview and the tile highlight. A click commits
 * only when that answer is accepted and the balance is above zero; it then charges Hospital and
 * refreshes accessibility or the object buttons. Rejected clicks play a forbidden sound and blink
 * a status or balance text, and Delete during a move refunds part of the cost and ends the move.
 */
using Solrelix;
using GLib;
using UnityEngine;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour
{
    /// <summary>
    /// Handles modes that act on a tile edge rather than a whole tile: it picks m_selectedEdge,
    /// keeps the edge visualization current, previews and buys edge prefabs, and on a click
    /// switches a door or places a wall object. Nothing here runs while the pointer is over UI, so
    /// clicks on panels never reach the map.
    /// </summary>
    private void UpdateMouseEdge()
    {
        if (!IsMouseInUI())
        {
            // An edge is picked from the wall at the cursor when wall snapping is on or a door or
            // prefab is being placed; in any other case m_selectedEdge keeps whatever value it
            // already had.
            if (SettingsManager.Instance.m_gameSettings.m_snapObjectOrientationToWall ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
            {
                // The direction of an existing wall at the tile wins; only when there is no wall
                // does the choice fall back to the pointer's position within the tile.
                GLib.Direction direction = Hospital.Instance.GetCurrentFloor().GetWallDirection(m_mouseTilePosition);
                if (direction != GLib.Direction.None)
                {
                    m_selectedEdge = direction;
                }
                else
                {
                    m_selectedEdge = GetDirectionFromEdgeSelection(0.33f);
                }
            }
            // This is refreshed after the edge choice above, so the wall lookup there sees the
            // tile stored by the previous update, while everything below uses the new one.
            m_mouseTilePosition = GetTilePosition();
            VisualizeEdgeSelection();

            // Wall objects only copy the edge into the object orientation; a None edge leaves the
            // previous orientation unchanged.
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall)
            {
                if (m_selectedEdge != Direction.None)
                {
                    MapEditorController.sm_instance.m_currentObjectOrientation = m_selectedEdge;
                }
            }
            else
            {
                // Edge prefabs are resolved to one directional variant of the selected database
                // prefab, previewed at its anchor, and bought on a click.
                if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
                {
                    if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null)
                    {
                        Prefab instance = null;

                        // NE and NW edges become the matching SW and SE edge of the neighbouring
                        // tile, so only the SW and SE variants are ever looked up. For example, a
                        // cursor at (5,7) with edge NE gives position (5,8) and edge SW, and the
                        // SW case below moves it back to (5,7); NW likewise goes from (5,7) to
                        // (6,7) as SE and back.
                        GLib.Vector2i position = m_mouseTilePosition;
                        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
                        {
                            if (m_selectedEdge == Direction.NE)
                            {
                                position += new Vector2i(0, 1);
                                m_selectedEdge = Direction.SW;
                            }
                        }
                        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
                        {
                            if (m_selectedEdge == Direction.NW)
                            {
                                position += new Vector2i(1, 0);
                                m_selectedEdge = Direction.SE;
                            }
                        }
                        // SW and SE shift the anchor one tile toward lower y or lower x before
                        // checking. An unmapped SW edge at (5,7) is therefore checked and placed
                        // at (5,6). An edge with no case here, such as None, leaves instance null,
                        // which clears the preview below.
                        switch (m_selectedEdge)
                        {
                            case Direction.NE:
                                {
                                    instance = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabNE];
                                }
                                break;
                            case Direction.SW:
                                {
                                    instance = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabSW];
                                    position = new Vector2i(position.m_x, position.m_y - 1);
                                }
                                break;
                            case Direction.SE:
                                {
                                    instance = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabSE];
                                    position = new Vector2i(position.m_x - 1, position.m_y);
                                }
                                break;
                            case Direction.NW:
                                {
                                    instance = PrefabManager.sm_instance.m_devPrefabs[PrefabManager.sm_instance.m_selectedGameDBPrefab.PrefabNW];
                                }
                                break;

                        }
                        // A null variant and a rejected location both remove the preview from the
                        // renderer.
                        if (instance != null)
                        {
                            // The verdict is kept in m_lastLocationValid, and CanPlacePrefab
                            // decides which results count as placeable.
                            m_lastLocationValid = instance.CanBePlaced(Hospital.Instance.GetCurrentFloor(),position, true, 4);
                            if (CanPlacePrefab(m_lastLocationValid))
                            {
                                // The preview follows the resolved variant and its shifted anchor,
                                // not the raw cursor tile.
                                MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = instance;
                                MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = position;

                                if (Input.GetMouseButtonDown(0))
                                {
                                    // Only the sign of the balance is checked here, not whether it
                                    // covers the prefab's Cost.
                                    if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                                    {
                                        // Instantiate receives the same adjusted position and edge
                                        // that were validated and previewed, so the built instance
                                        // matches the preview.
                                        Solrelix.PrefabInstance newPrefabObject = instance.Instantiate(Solrelix.Hospital.Instance.GetCurrentFloor(), position, m_selectedEdge, null, PrefabManager.sm_instance.m_selectedGameDBPrefab, PrefabManager.sm_instance.m_selectedGameDBPrefab.GetLayers(), true);
                                        Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, ExpenseCategory.BUILDING);
                                        // The floor is revalidated after the instance is added,
                                        // because the new object can change which objects,
                                        // patients and elevators are reachable.
                                        Hospital.Instance.GetCurrentFloor().AddPrefabInstance(newPrefabObject);
                                        //now check if any gfloor objects changed their accessible state due to this object
                                        Hospital.Instance.GetCurrentFloor().ValidateAccessibility();
                                        //now check if any patient have a possible target and free up their room reservation
                                        Hospital.Instance.GetCurrentFloor().ValidateAccessibilityPatients();
                                        Hospital.Instance.GetCurrentFloor().UpdateElevatorAccessibility();
                                    }
                                    else
                                    {
                                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                                        m_textBalance.GetComponent<Blinker>().Blink();
                                    }
                                }
                            }
                            else
                            {
                                MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
                            }
                        }
                        else
                        {
                            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
                        }
                        // Records the variant resolved this frame as the selected prefab,
                        // including null when none was found.
                        PrefabManager.sm_instance.m_selectedPrefab = instance;
                    }
                }
            }

            // Door and wall-object clicks are handled here; prefab clicks were already committed
            // in the branch above.
            if (Input.GetMouseButtonDown(0))
            {
                GLib.Vector2i pos = GetTilePosition();
                if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor)
                {
                    // With KEYWORD_DELETE as the current ID, the click goes through whatever the
                    // balance; building a door needs a positive balance. SwitchDoor receives the
                    // door entry looked up from the current database ID together with the selected
                    // edge.
                    if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0 || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE)
                    {
                        MapEditorController.sm_instance.SwitchDoor(pos, m_selectedEdge, Database.Instance.GetEntry<GameDBDoor>(MapEditorController.sm_instance.m_currentObjectDatabaseID), false);
                    }
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                        m_textBalance.GetComponent<Blinker>().Blink();
                    }
                }
                else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall)
                {
                    // No balance check and no fresh validation happen here; the click relies on
                    // m_lastLocationValid as it was last stored.
                    m_mouseTilePosition = GetTilePosition();
                    // Besides ALLOWED, these three results are also allowed; the blocking-neighbour
                    // case is allowed on purpose, as the inline note explains.
                    if (this.m_lastLocationValid == Solrelix.PlacementValidationResult.ALLOWED ||
                     this.m_lastLocationValid == Solrelix.PlacementValidationResult.CONNECTED ||
                     this.m_lastLocationValid == Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS || /* but path find fails because of it with given PATHFINDING_ALLOWS_OPENING_BLOCKING_NEIGHBOURS tweakable settings: (if setting is 0, then the neighbour is not found)*/
                     this.m_lastLocationValid == Solrelix.PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
                    {
                        //place object
                        MapEditorController.sm_instance.UpdateObject(true);
                    }
                    else
                    {
                        // The status-bar blink is skipped when the panel has no status text, but
                        // the forbidden sound always plays.
                        if (this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                        {
                            this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                        }
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles single-tile modes: it sends prefab placement to the two helpers below, snaps
    /// wall-attached objects to walls, and otherwise highlights only the hovered tile. Clicks then
    /// go to OnMousePressed, and Delete during a move refunds part of the object's cost and ends
    /// the move.
    /// </summary>
    private void UpdateMouseSingleTile()
    {
        m_mouseTilePosition = GetTilePosition();
        // Edge-anchored prefab placement only runs when a database prefab is selected. Without
        // one, these states fall through to the plain single-tile highlight at the end.
        if ((MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor) && PrefabManager.sm_instance.m_selectedGameDBPrefab != null)
        {
            UpdatePlacingPrefabObject();
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab)
        {
            UpdatePlacingPrefab();
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject && MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE)
        {
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
            {
                // With wall snapping on, only objects flagged AttachedToWall take the wall
                // direction as their orientation, and only when the tile has a wall. Free-standing
                // objects keep the orientation already set.
                if (SettingsManager.Instance.m_gameSettings.m_snapObjectOrientationToWall)
                {
                    GLib.Direction direction = Hospital.Instance.GetCurrentFloor().GetWallDirection(m_mouseTilePosition);
                    m_selectedEdge = direction == GLib.Direction.None ? GLib.Direction.None : direction;
                    GameDBObject gameDBObject = Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
                    if (gameDBObject != null)
                    {
                        if (gameDBObject.AttachedToWall == true && m_selectedEdge != Direction.None)
                        {
                            MapEditorController.sm_instance.m_currentObjectOrientation = m_selectedEdge;
                        }
                    }
                }
            }
        }
        else
        {
            // Every other state, including PlacingObject with the delete keyword, highlights the
            // single tile under the cursor as valid.
            UpdateTileSelection(m_mouseTilePosition, m_mouseTilePosition, SelectionValidationHighlighting.VALID, true);
        }

        // Click handling runs after the dispatch above. When a prefab helper has already acted on
        // the same click, OnMousePressed is still called but does nothing for prefab states.
        if (Input.GetMouseButtonDown(0))
        {
            OnMousePressed();
        }

        // Delete while moving gives a refund and ends the move instead of placing the object.
        if (Input.GetKeyDown(KeyCode.Delete) && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
        {
            // The refund is the tweakable percentage of the object's database cost. Multiplying
            // before dividing means integer division truncates only once: 50 percent of 1250 is
            // 50*1250/100 = 625, and 33 percent of 10 is 330/100 = 3.
            int damage = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry.Cost / 100;
            Hospital.Instance.Pay(damage, PaymentCategory.BUILDING_REFUNDS);
            MapEditorController.sm_instance.m_objectMover.OnObjectPlaced();

            UISoundManager.sm_instance.PlaySoundEvent("SFX_ENV_PATIENT_PAYS");
            // Clearing the ID, state, mouse mode and hover target returns the editor to idle, the
            // same reset done after a normal move.
            MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
            m_mouseMode = MouseSelectionMode.None;
            m_hoverOverObject = null;
        }
    }

    /// <summary>
    /// Commits single-tile actions for a click. It places or moves an object when the last
    /// validation accepted the spot, or drops a hired staff member or a spawned patient in
    /// character mode. Other states do nothing here.
    /// </summary>
    void OnMousePressed()
    {
        if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ||
            MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
        {
            // Four results count as placeable, so objects may go where they block neighbours or
            // are not accessible. Every other result is rejected with status-bar feedback and the
            // forbidden sound.
            if (this.m_lastLocationValid == Solrelix.PlacementValidationResult.ALLOWED ||
             this.m_lastLocationValid == Solrelix.PlacementValidationResult.CONNECTED ||
             this.m_lastLocationValid == Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS || /* but path find fails because of it with given PATHFINDING_ALLOWS_OPENING_BLOCKING_NEIGHBOURS tweakable settings: (if setting is 0, then the neighbour is not found)*/
             this.m_lastLocationValid == Solrelix.PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE)
            {
                //place object
                if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0 || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
                {
                    // UpdateObject gets true for a new object and false for a move. Moves and
                    // deletes also skip the balance check above.
                    MapEditorController.sm_instance.UpdateObject(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ? false : true);
                    //important
                    //if we are moving the object, we need to unselect the model AFTER we have placed it, else we will move it
                    //to the same location again and again.. 
                    if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject)
                    {
                        MapEditorController.sm_instance.m_objectMover.OnObjectPlaced();
                        MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;
                        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                        m_mouseMode = MouseSelectionMode.None;
                    }
                    // The object tab is refreshed only while m_roomToValidateObjects holds an
                    // entity.
                    if (m_roomToValidateObjects.GetEntity() != null)
                    {
                        UpdateObjectButtons(); //update the object tab if it is open
                    }
                    if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
                    {
                        //refresh renderers
                        MapEditorController.sm_instance.CurrentFloorRenderer.m_objectRenderer.DirtyObjectToHighlight();
                    }
                }
                else
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                    m_textBalance.GetComponent<Blinker>().Blink();
                }
            }
            else
            {
                if (this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                {
                    this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                }
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            }
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter)
        {
            // Placing a character needs a tile free of blocking objects that is either outside any
            // room or in a room whose equipment check passes.
            Floor floor = Hospital.Instance.GetCurrentFloor();
            if (!floor.IsAnyBlockingObjectAt(m_mouseTilePosition))
            {
                if (floor.m_roomTiles[m_mouseTilePosition.m_x, m_mouseTilePosition.m_y] == null || floor.m_roomTiles[m_mouseTilePosition.m_x, m_mouseTilePosition.m_y].GetEquipmentOk())
                {
                    // A pending hire takes priority over spawning a patient and is placed only on
                    // an indoor tile. On an outdoor tile, the patient branch below can still run
                    // when a patient type is selected.
                    if (HiringManager.Instance.HiredCharacter != null && !floor.IsOutdoors(m_mouseTilePosition))
                    {
                        // Hiring into the active department ends character mode and shows the
                        // hiring panel's parent again.
                        HiringManager.Instance.Hire(Hospital.Instance.m_activeDepartment.GetEntity(), floor, m_mouseTilePosition);
                        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                        m_mouseMode = MouseSelectionMode.None;

                        m_hiringPanel.transform.parent.gameObject.SetActive(true);
                    }
                    else if (MapEditorController.sm_instance.m_currentEntityType == (uint)LopitalTypes.CharacterPatient || MapEditorController.sm_instance.m_currentEntityType == (uint)LopitalTypes.CharacterPatientInBed)
                    {
                        // Patients are created for the active department's type from the selected
                        // entity type and database ID. Character mode stays active, so each
                        // further click adds another patient.
                        GLib.Entity character = LopitalEntityFactory.CreateCharacterByEntityType(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType(), floor, m_mouseTilePosition, MapEditorController.sm_instance.m_currentEntityType, MapEditorController.sm_instance.m_currentObjectDatabaseID);
                        floor.AddCharacter(character);
                        // Only walking patients are sent to a doctor straight away; patients in
                        // bed are just added to the floor.
                        if (MapEditorController.sm_instance.m_currentEntityType == (uint)LopitalTypes.CharacterPatient)
                        {
                            character.GetComponent<BehaviorPatient>().DEBUG_ForceGoToDoctor();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Previews and places the selected prefab anchored at the cursor tile, either on the current
    /// floor or, for AllFloors prefabs, at the same tile on every floor that is not a roof. The
    /// highlight at the end is drawn from m_lastLocationValid in both cases.
    /// </summary>
    private void UpdatePlacingPrefabObject() 
    {
        Prefab prefabToPlace = GetCurrentPrefab();
        PrefabManager.sm_instance.m_selectedPrefab = prefabToPlace;
        if (prefabToPlace != null)
        {
            // A missing database prefab is treated as a single-floor prefab.
            bool allFloors = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.AllFloors;
            if (!allFloors)
            {
                // The last argument is 4 while placing a prefab door and 31 otherwise; the result
                // drives both the click and the final highlight.
                m_lastLocationValid = prefabToPlace.CanBePlaced(Solrelix.Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, false, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor ? 4 : 31);
                if (CanPlacePrefab(m_lastLocationValid))
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                        {
                            // Only prefab objects get the radiology color set; prefab doors pass
                            // null.
                            GameDBColorSet colorSet = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY") : null;
                            Solrelix.PrefabInstance newPrefabObject = prefabToPlace.Instantiate(Solrelix.Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition,
                                m_selectedEdge,
                                colorSet, PrefabManager.sm_instance.m_selectedGameDBPrefab, PrefabManager.sm_instance.m_selectedGameDBPrefab.GetLayers(), true);

                            Hospital.Instance.GetCurrentFloor().AddPrefabInstance(newPrefabObject);
                            // A positive database cost is charged as it is. Otherwise the prefab's
                            // own m_costEstimation is charged and a warning is logged. The
                            // floating notification shows whichever amount was spent.
                            if (PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost > 0)
                            {
                                Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, ExpenseCategory.BUILDING);
                                NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Color.white);
                            }
                            else
                            {
                                Debug.LogWarning("Prefab uses computed cost estimation: " + PrefabManager.sm_instance.m_selectedGameDBPrefab.DatabaseID);
                                Hospital.Instance.Spend(prefabToPlace.m_costEstimation, ExpenseCategory.BUILDING);
                                NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + prefabToPlace.m_costEstimation, Color.white);
                            }
                            UpdateObjectButtons();
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                }
                else
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                    }
                }
                // The preview is hidden on the frame of a click and shown on every other frame, so
                // it returns on the next update.
                if (Input.GetMouseButtonDown(0) == false)
                {
                    MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;
                    MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefabToPlace;
                }
                else
                {
                    MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
                }
            }
            else
            {
                // For AllFloors prefabs, every non-roof floor is validated at the same tile. One
                // failure on any floor blocks the whole placement and stores NOT_ALLOWED_BLOCKED,
                // whatever that floor actually returned.
                bool canPlace = true;
                m_lastLocationValid = Solrelix.PlacementValidationResult.ALLOWED;
                foreach(Solrelix.Floor floor in Hospital.Instance.m_floors)
                {
                    if (floor.IsRoof() == true)
                    {
                        continue;
                    }
                    Solrelix.PlacementValidationResult prefabPlacable = prefabToPlace.CanBePlaced(floor, m_mouseTilePosition, false, 31);
                    if (!CanPlacePrefab(prefabPlacable))
                    {
                        canPlace = false;
                        m_lastLocationValid = Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                    }

                    // The highlight runs from the cursor to cursor plus size minus (2,2), so a
                    // size of (4,3) at (10,10) covers (10,10) to (12,11). Each floor overwrites
                    // the previous highlight, and the call after this branch draws it again.
                    UpdateTileSelection(m_mouseTilePosition, m_mouseTilePosition + prefabToPlace.m_persistentData.m_size - new Vector2i(2, 2),
                        !CanPlacePrefab(prefabPlacable) ? SelectionValidationHighlighting.INVALID : SelectionValidationHighlighting.VALID, true);
                    MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefabToPlace;
                    MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;
                }
                if (Input.GetMouseButtonDown(0))
                {
                    // The balance is checked once, before any floor is charged.
                    if (canPlace)
                    {
                        if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                        {
                            foreach (Solrelix.Floor floor in Hospital.Instance.m_floors)
                            {
                                if (floor.IsRoof() == true)
                                {
                                    continue;
                                }
                                GameDBColorSet colorSet = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject ? Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY") : null;
                                // Multi-floor instances take m_currentObjectOrientation rather
                                // than m_selectedEdge.
                                Solrelix.PrefabInstance newPrefabObject = prefabToPlace.Instantiate(floor, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, colorSet, PrefabManager.sm_instance.m_selectedGameDBPrefab, PrefabManager.sm_instance.m_selectedGameDBPrefab.GetLayers(), true);
                                floor.AddPrefabInstance(newPrefabObject);
                                // Cost is charged once per non-roof floor, so a cost of 200 over
                                // three such floors spends 600, with one notification per floor at
                                // the same tile.
                                if (PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost > 0)
                                {
                                    Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Solrelix.ExpenseCategory.BUILDING);
                                    NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Color.white);
                                }
                                else
                                {
                                    Debug.LogWarning("Prefab uses computed cost estimation: " + PrefabManager.sm_instance.m_selectedGameDBPrefab.DatabaseID);
                                    Hospital.Instance.Spend(prefabToPlace.m_costEstimation, Solrelix.ExpenseCategory.BUILDING);
                                    NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + prefabToPlace.m_costEstimation, Color.white);
                                }
                                // Each floor's accessibility, patient targets and elevator links
                                // are revalidated right after its own instance is added.
                                floor.ValidateAccessibility();
                                floor.ValidateAccessibilityPatients();
                                floor.UpdateElevatorAccessibility();
                            }
                            UpdateObjectButtons();
                        }
                        else
                        {
                            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                            m_textBalance.GetComponent<Blinker>().Blink();
                        }
                    }
                    else
                    {
                        m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                    }
                }
            }
            // Only NOT_ALLOWED_BLOCKED and NOT_ALLOWED_LOCKED_AREA paint the footprint invalid;
            // any other stored result is shown as valid.
            UpdateTileSelection(m_mouseTilePosition, m_mouseTilePosition + prefabToPlace.m_persistentData.m_size - new Vector2i(2, 2),
                    m_lastLocationValid == Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKED || m_lastLocationValid == Solrelix.PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA ?
                            SelectionValidationHighlighting.INVALID : SelectionValidationHighlighting.VALID, true);
        }
        else
        {
            // Without a resolved prefab, the preview is cleared and no highlight is drawn.
            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
        }
    } 

    /// <summary>
    /// Previews and places a prefab in PlacingPrefab mode, on the current floor or, for AllFloors
    /// prefabs, on every non-roof floor. Unlike UpdatePlacingPrefabObject, it always uses
    /// m_currentObjectOrientation, passes no color set, and draws a three-level highlight.
    /// </summary>
    private void UpdatePlacingPrefab()
    {
        Prefab prefabToPlace = GetCurrentPrefab();
        bool allFloors = PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.AllFloors;
        if (!allFloors)
        {
            m_lastLocationValid = prefabToPlace.CanBePlaced(Solrelix.Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, false, 31);
            // The highlight is invalid when CanPlacePrefab rejects the result, a warning when
            // placement is allowed but adds foundations or crops a room, and valid otherwise.
            UpdateTileSelection(m_mouseTilePosition, m_mouseTilePosition + prefabToPlace.m_persistentData.m_size - new Vector2i(2, 2), !CanPlacePrefab(m_lastLocationValid) ? SelectionValidationHighlighting.INVALID : (m_lastLocationValid == PlacementValidationResult.ALLOWED_ADDS_FOUNDATIONS || m_lastLocationValid == PlacementValidationResult.ALLOWED_CROPS_ROOM) ? SelectionValidationHighlighting.WARNING : SelectionValidationHighlighting.VALID, true);
            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefabToPlace;
            MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;
            if (CanPlacePrefab(m_lastLocationValid))
            {
                if (Input.GetMouseButtonDown(0))
                {
                    if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                    {
                        Solrelix.PrefabInstance newPrefabObject = prefabToPlace.Instantiate(Solrelix.Hospital.Instance.GetCurrentFloor(), m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, null, PrefabManager.sm_instance.m_selectedGameDBPrefab, 31, false);



                        // Each single-floor purchase raises GAME_MODE_PREFAB_PLACED and increments
                        // STAT_BUILD_PREFAB_ROOMS before the cost is spent.
                        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent { m_eventType = GlobalEventType.GAME_MODE_PREFAB_PLACED });

                        PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_PREFAB_ROOMS");

                        // The null check here means a missing database prefab falls back to the
                        // estimated cost, with a warning.
                        if (PrefabManager.sm_instance.m_selectedGameDBPrefab != null && PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost > 0)
                        {
                            Solrelix.Hospital.Instance.Spend(PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Solrelix.ExpenseCategory.BUILDING);
                            NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + PrefabManager.sm_instance.m_selectedGameDBPrefab.Cost, Color.white);
                        }
                        else
                        {
                            Debug.LogWarning("Prefab uses computed cost estimation");
                            Solrelix.Hospital.Instance.Spend(prefabToPlace.m_costEstimation, Solrelix.ExpenseCategory.BUILDING);
                            NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + prefabToPlace.m_costEstimation, Color.white);
                        }
                    }
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                        m_textBalance.GetComponent<Blinker>().Blink();
                    }
                }
            }
            else
            {
                if (Input.GetMouseButtonDown(0))
                {
                    m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                }
            }
        }
        else
        {
            // Multi-floor validation works as in UpdatePlacingPrefabObject: any failing floor
            // blocks the placement, and the last floor's highlight and preview stay on display.
            bool canPlace = true;
            m_lastLocationValid = Solrelix.PlacementValidationResult.ALLOWED;
            foreach (Solrelix.Floor floor in Hospital.Instance.m_floors)
            {
                if (floor.IsRoof() == true)
                {
                    continue;
                }
                Solrelix.PlacementValidationResult prefabPlacable = prefabToPlace.CanBePlaced(floor, m_mouseTilePosition, false, 31);
                if (!CanPlacePrefab(prefabPlacable))
                {
                    canPlace = false;
                    m_lastLocationValid = Solrelix.PlacementValidationResult.NOT_ALLOWED_BLOCKED;
                }

                UpdateTileSelection(m_mouseTilePosition, m_mouseTilePosition + prefabToPlace.m_persistentData.m_size - new Vector2i(2, 2), !CanPlacePrefab(prefabPlacable) ? SelectionValidationHighlighting.INVALID : SelectionValidationHighlighting.VALID, true);
                MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = prefabToPlace;
                MapEditorController.sm_instance.CurrentFloorRenderer.m_prefabPosition = m_mouseTilePosition;
            }
            if (Input.GetMouseButtonDown(0))
            {
                if (canPlace)
                {
                    if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                    {
                        // count tracks how many floors were built, so the notification can show
                        // the total.
                        int count = 0;
                        foreach (Solrelix.Floor floor in Hospital.Instance.m_floors)
                        {
                            if (floor.IsRoof() == true)
                            {
                                continue;
                            }
                            count++;
                            Solrelix.PrefabInstance newPrefabObject = prefabToPlace.Instantiate(floor, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, null, PrefabManager.sm_instance.m_selectedGameDBPrefab, 31, false);
                            floor.UpdateElevatorAccessibility();
                            // Every floor is charged m_costEstimation; the database Cost is not
                            // consulted in this branch.
                            Hospital.Instance.Spend(prefabToPlace.m_costEstimation, Solrelix.ExpenseCategory.BUILDING);
                        }
                        // Multiplication binds before string concatenation, so an estimate of 150
                        // over 4 floors shows "$600" rather than "$1504".
                        NotificationManager.GetInstance().AddFloatingIngameNotification(m_mouseTilePosition, "$" + prefabToPlace.m_costEstimation * count, Color.white);
                    }
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                        m_textBalance.GetComponent<Blinker>().Blink();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Highlights the bounding box of a composite object's parts around the cursor and handles
    /// clicks and Delete for placing or moving it. New placements only need a positive balance
    /// here, while a move must get exactly ALLOWED from CanPlaceCompositeObject.
    /// </summary>
    private void UpdateMouseComposite() 
    {
        m_mouseTilePosition = GetTilePosition();

        // These start values let the first part set every bound. With no parts or no database
        // entry, the box stays from (int.MaxValue, int.MaxValue) to (-1, -1).
        int minX = int.MaxValue;
        int minY = int.MaxValue;
        int maxX = -1;
        int maxY = -1;
        GameDBCompositeObject compositeObject = Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        if (compositeObject != null)
        {
            foreach (var part in compositeObject.CompositeObjectParts)
            {
                // Each part offset is transformed for the current orientation before the cursor is
                // added. With offsets (0,0), (1,0) and (0,2), the cursor at (4,4) and an
                // orientation that leaves them unchanged, the box is (4,4) to (5,6).
                Vector2i tile = m_mouseTilePosition + TileObject.TransformUsePositionForDirection(part.TileOffset, MapEditorController.sm_instance.m_currentObjectOrientation);
                minX = Mathf.Min(tile.m_x, minX);
                minY = Mathf.Min(tile.m_y, minY);
                maxX = Mathf.Max(tile.m_x, maxX);
                maxY = Mathf.Max(tile.m_y, maxY);
            }
        }
        // The box is always drawn as valid; validity only affects what a click does.
        UpdateTileSelection(new Vector2i(minX, minY), new Vector2i(maxX, maxY), SelectionValidationHighlighting.VALID, true);

        if (Input.GetMouseButtonDown(0))
        {
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
            {
                // New composite objects go straight to UpdateObject(true) with only the balance
                // checked here; moves take the branch below.
                if (MapEditorController.sm_instance.m_mapEditorState != MapEditorState.MovingCompositeObject)
                {
                    if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0)
                    {
                        MapEditorController.sm_instance.UpdateObject(true);
                    }
                    else
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                        m_textBalance.GetComponent<Blinker>().Blink();
                    }
                }
                else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject && MapEditorController.sm_instance.CanPlaceCompositeObject(compositeObject, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, Hospital.Instance.GetCurrentFloor()) == PlacementValidationResult.ALLOWED)
                {
                    // A valid move commits with UpdateObject(false), lets the mover finish, and
                    // returns the editor to idle.
                    MapEditorController.sm_instance.UpdateObject(false);
                    MapEditorController.sm_instance.m_objectMover.OnCompositeObjectPlaced();
                    MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;
                    MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                    m_mouseMode = MouseSelectionMode.None;
                }
                else
                {
                    // Reached only by a move that failed validation: the status text blinks if it
                    // exists, then the forbidden sound plays.
                    if (this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
                    {
                        this.m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Blinker>().Blink();
                    }
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
                }
                // Object buttons refresh after any click in these states, whether or not something
                // was placed.
                if (m_roomToValidateObjects.GetEntity() != null)
                {
                    UpdateObjectButtons(); //update the object tab if it is open
                }
            }
        }

        // Delete during a composite move refunds part of its cost and ends the move, as for single
        // objects.
        if (Input.GetKeyDown(KeyCode.Delete) && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
        {
            // This uses the same integer formula as the single-object refund, with the composite
            // entry's cost, so 25 percent of 400 gives 10000/100 = 100.
            int damage = Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_BUILDING_REFUND_PERCENT").Value * MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry.Cost / 100;
            Hospital.Instance.Pay(damage, PaymentCategory.BUILDING_REFUNDS);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_ENV_PATIENT_PAYS");
            MapEditorController.sm_instance.m_objectMover.OnCompositeObjectPlaced();
            MapEditorController.sm_instance.m_currentObjectDatabaseID = string.Empty;
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
            m_mouseMode = MouseSelectionMode.None;
            m_hoverOverObject = null;
        }
    }
}
