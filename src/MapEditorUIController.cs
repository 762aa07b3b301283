/*
 * Runs the map editor's on-screen interface as a single-instance Unity component. Awake registers
 * the instance and prepares the button lists. Update then drives each frame: while the streaming
 * asset manager is not ready it only shows a loading label and gauge, and once assets are ready it
 * calls LateInit and starts counting frames. From the second counted frame on, it handles keyboard
 * shortcuts, mouse tracking, cursor and zoom over the map, page scrolling over the building panel,
 * and cancelling on Escape or right click. CancelWhateverAction undoes whatever
 * MapEditorController's current state is doing, then resets the shared controls and highlights.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using GLib;
using Ionic.Zip;
using UnityEngine.UI;
using Solrelix;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public partial class MapEditorUIController : MonoBehaviour
{
    /// <summary>
    /// The single live instance returned by Instance; it is set by the first component to run
    /// Awake.
    /// </summary>
    private static MapEditorUIController sm_instance;

    public MouseSelectionMode m_wallMode = MouseSelectionMode.LongEdge;
    public GameObject m_overlayCanvas;
    public GameObject m_buildingPanel;
    public GameObject m_logisticsPanel;
    public GameObject m_tilePanel;
    public GameObject m_tileColorsPanel;
    public GameObject m_wallPanel;
    public GameObject m_wallColorsPanel;
    public GameObject m_doorPanel;
    public GameObject m_doorColorsPanel;
    public GameObject m_roomPanel;
    public GameObject m_objectPanel;
    public GameObject m_objectColorsPanel;
    public GameObject m_objectBottomPanel;
    public GameObject m_prefabPanel;
    public GameObject m_gameModePanel;

    public GameObject m_tileButtonPrefab;
    public GameObject m_wallButtonPrefab;
    public GameObject m_doorButtonPrefab;
    public GameObject m_roomButtonPrefab;
    public GameObject m_objectButtonPrefab;
    public GameObject m_prefabButtonPrefab;

    public GameObject m_buttonMarkFree;
    public GameObject m_buttonMarkStaffOnly;
    public GameObject m_buttonMarkClosed;
    public GameObject m_buttonMarkFreeRight;
    public GameObject m_buttonMarkStaffOnlyRight;
    public GameObject m_buttonMarkClosedRight;
    public GameObject m_buttonDeleteDoors;
    public GameObject m_buttonDeleteObjects;
    public GameObject m_buttonDeleteObjectsPrefabPanel;
    public GameObject m_buttonDeleteRooms;
    public GameObject m_buttonDeleteRoomsRight;
    public GameObject m_buttonDeleteRoomsInPrefabs;
    public GameObject m_buttonAddFoundationWalls;
    public GameObject m_buttonCreateNewFloor;
    public GameObject m_buttonCreateNewFloorBig;
    
    public GameObject m_loadingText;
    public GameObject m_loadingGauge;
    public GameObject m_gameUI;

    public GameObject m_buttonPrefabSave;
    public GameObject m_buttonPrefabDelete;
    public GameObject m_DEBUG_buttonDevPrefabSave;
    public GameObject m_prefabSaveMapPanel;
    
    public GameObject m_debugInspectorController;
    
    public GameObject m_characterPanel;

    public GameObject m_departmentPanelController;

    public GameObject m_hospitalManagementPanel;

    public GameObject m_hiringPanel;
    
    public GameObject m_buttonLeft;
    public GameObject m_buttonRight;

    public GameObject m_textPage;

    public GameObject m_buttonObjectsAll;

    public GameObject m_buttonLogisticsSelectDepartment;
    public GameObject m_buttonLogisticsSelectDepartmentRight;
    public GameObject m_textLogisticsDepartment;

    public GameObject m_departmentSelectionPanel;

    public GameObject m_schedulePanel;

    public GameObject m_panelConfirmAddFloor;

    public GameObject m_textBalance;

    public List<GameObject> m_panelsBlockingInput;

    public Vector2i m_mouseTilePosition;
    public Vector2i m_selectionStart;
    public Vector2i m_selectionEnd;
    public Vector2i m_objectPlacementPosition;
    public Direction m_selectedEdge = Direction.N;

    public Entity m_selectedObject = null;
    public Entity m_hoverOverObject = null;

    public MouseSelectionMode m_mouseMode;

    public PlacementValidationResult m_lastLocationValid;

    public String[] m_objectFilters;

    private RendererObject m_selectionObject;
    private RendererObject m_edgeSelectionObject;
    private RendererObject m_lineSelectionObject;
    private RendererObject m_crosshairSelectionObjectSWNE;
    private RendererObject m_crosshairSelectionObjectSENW;

    /// <summary>
    /// Null means loading has not finished. Update keeps showing the loading screen while it is
    /// null, and resets it to null whenever the streaming asset manager reports not ready, which
    /// sends the UI back into loading.
    /// </summary>
    private Sprite[,] m_currentFloorSprites = null;
    private GameObject m_cursorObject;
    private GameObject m_cursorTextObject;

    public bool m_dragging;

    private const float CURSOR_SCALE_ICONS = 0.5f;
    private const float CURSOR_SCALE_FLOOR = 0.15f;
    private const float CURSOR_SCALE_WALLS = 0.5f;
    private const float CURSOR_SCALE_TEXT = 0.25f;

    public String m_lastWallTypeDatabaseID;
    public String m_lastFloorTypeDatabaseID;
    public String m_lastOutdoorFloorTypeDatabaseID;
    public String m_lastObjectDatabaseID;
    public String m_lastPrefabFilter;
    public int m_lastPrefabCategoryIndex;

    private GameDBColorSet m_currentColorSetObjects;
    private GameDBColorSet m_currentColorSetDoors;

    public Color m_materialColorFloors = Color.gray;
    public Color m_materialColorWalls = Color.gray;
    /// <summary>
    /// Maps each object colour set to a chosen int index, so each set keeps its own value; the door
    /// dictionary below works the same way for door colour sets.
    /// </summary>
    public Dictionary<GameDBColorSet, int> m_materialColorObjects = new Dictionary<GameDBColorSet, int>();
    public Dictionary<GameDBColorSet, int> m_materialColorDoors = new Dictionary<GameDBColorSet, int>();

    public Dictionary<GameDBFloorType, int> m_floorTypeVariationIndex = new Dictionary<GameDBFloorType, int>(); 
    private List<EntityIDPointer<TileObject>> m_objectsToValidateObjects = new List<EntityIDPointer<TileObject>>();
    private EntityIDPointer<Room> m_roomToValidateObjects;

    private readonly List<GameDBObject> m_objectsSorted = new List<GameDBObject>();
    private readonly List<GameDBCompositeObject> m_compositeObjectsSorted = new List<GameDBCompositeObject>();

    private Material m_uiColorReplacementMaterial;
    
    public bool m_departmentRoomsDirty = false;
    
    private GameObject m_selectionHierarchyParent;
    private List<GameObject> m_prefabButtons;
    private List<GameObject> m_allButtons;
    private List<GameObject> m_floorButtons;
    private List<GameObject> m_floorColorButtons;
    private List<GameObject> m_wallButtons;
    private List<GameObject> m_wallColorButtons;
    private List<GameObject> m_doorButtons;
    private List<GameObject> m_doorColorButtons;
    private List<GameObject> m_objectButtons;
    private List<GameObject> m_objectColorButtons;
    private List<GameObject> m_roomButtons;

    /// <summary>
    /// Zero-based page of the building panel button list. Update changes it only from the mouse
    /// wheel while the pointer is over the building panel, then calls UpdateScrolling.
    /// </summary>
    public int m_page;
    public int m_pageCount;

    /// <summary>
    /// Frames counted since m_currentFloorSprites became non-null, held at 0 while it is null.
    /// Update hides the loading text when it reaches exactly 2 and returns early below 2, so input
    /// and mouse handling start on the second loaded frame.
    /// </summary>
    public int m_frameCounterAfterLoad;

    private int m_currentCost;
    private int m_totalObjectCount;
    private int m_totalPrefabCount;
    /// <summary>
    /// Cleared to empty by every CancelWhateverAction.
    /// </summary>
    private string m_currentUserPrefab = string.Empty;

    /// <summary>
    /// Keeps the first instance as the singleton and destroys the GameObject of any later one. It
    /// then shows the loading text and hides the game UI until Update finds assets ready. It also
    /// creates the empty button lists and a GeneratedSelection object, whose local position Update
    /// moves to the current floor offset each frame.
    /// </summary>
    public void Awake()
    {
        if (sm_instance == null)
        {
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            Destroy(gameObject);
        }

        m_loadingText.SetActive(true);
        m_gameUI.SetActive(false);

        m_selectionHierarchyParent = new GameObject("GeneratedSelection");
        m_prefabButtons = new List<GameObject>();
        m_allButtons = new List<GameObject>();
        m_floorButtons = new List<GameObject>();
        m_floorColorButtons = new List<GameObject>();
        m_wallButtons = new List<GameObject>();
        m_wallColorButtons = new List<GameObject>();
        m_doorButtons = new List<GameObject>();
        m_doorColorButtons = new List<GameObject>();
        m_objectButtons = new List<GameObject>();
        m_objectColorButtons = new List<GameObject>();
        m_roomButtons = new List<GameObject>();
    }


    public static MapEditorUIController Instance
    {
        get { return sm_instance; }
    }


    /// <summary>
    /// Removes every listener from the save button and destroys each button in m_allButtons before
    /// rerunning LateInit. Because the listeners are removed first, any handler attached to the
    /// save button afterwards replaces the earlier ones rather than adding to them.
    /// </summary>
    public void Reload()
    {
        m_buttonPrefabSave.GetComponent<Button>().onClick.RemoveAllListeners();

        foreach (GameObject buttonObject in m_allButtons)
        {
            Destroy(buttonObject);
        }

        m_roomButtons.Clear();

        LateInit();
    }

    public void Update()
    {
        // Does nothing while the time controller or editor controller is missing, or while the
        // editor is unloading.
        if (GameTimeController.Instance == null || MapEditorController.sm_instance == null || MapEditorController.sm_instance.m_unloading)
        {
            return;
        }
        
        // The status bar is always hidden. The time panel shows only in the two game view modes,
        // and only if the tutorial is not hiding it. The day/night panel shows only in logistics
        // view, and not while placing a room or setting access rights.
        if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
        {
            m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(false);
            m_buildingPanel.GetComponent<BuildingPanelController>().m_panelTime.SetActive((ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS) && !TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel));
            m_buildingPanel.GetComponent<BuildingPanelController>().m_panelDayNight.SetActive(ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS && MapEditorController.sm_instance.m_mapEditorState != MapEditorState.PlacingRoom && (MapEditorController.sm_instance.m_mapEditorState != MapEditorState.SettingAccessRights));
        }

        // If the time panel is hidden, Space cancels the current action and switches to game mode.
        // Otherwise it is passed to the time controller.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (!m_buildingPanel.GetComponent<BuildingPanelController>().m_panelTime.activeSelf)
            {
                CancelWhateverAction();
                GameModePanelController.Instance.OnButtonGameClicked(); 
            }
            else
            {
                GameTimeController.Instance.OnSpacePressed();
            }
        }
        // Keys 1 to 3 set the game speed. They are ignored while the tutorial hides the time
        // panel.
        if (Input.GetKeyDown(KeyCode.Alpha1) && !TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel))
        {
            GameTimeController.Instance.OnGameSpeedNormal();
        }
        if (Input.GetKeyDown(KeyCode.Alpha2) && !TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel))
        {
            GameTimeController.Instance.OnGameSpeedFast();
        }
        if (Input.GetKeyDown(KeyCode.Alpha3) && !TutorialController.Instance.IsUIElementHidden(TutorialUIElements.StandardUIGameTimePanel))
        {
            GameTimeController.Instance.OnGameSpeedFastest();
        }
        

        //Hide all Selection Object
        HideAllSelectionObjects();

        // Losing asset readiness drops the floor sprites, which restarts the loading branch below.
        if (StreamingAssetManager.GetInstance() != null && !StreamingAssetManager.GetInstance().IsReady())
        {
            m_currentFloorSprites = null;
        }

        if (m_currentFloorSprites == null)
        {
            m_frameCounterAfterLoad = 0;
            // The loading label is localized only once the database has loaded, and stays empty
            // before that.
            if (Database.Instance.Loaded)
            {
                m_loadingText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("LOADING");
            }
            else
            {
                m_loadingText.GetComponentInChildren<Text>().text = string.Empty;
            }

            // Once assets are ready, LateInit builds the UI and the game UI is shown. Until then,
            // the gauge receives the two components of GetLoadingProgress.
            if (StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady())
            {
                LateInit();
                m_gameUI.SetActive(true);
            }
            else if (StreamingAssetManager.GetInstance() != null)
            {
                Vector2i loadingProgress = StreamingAssetManager.GetInstance().GetLoadingProgress();
                m_loadingGauge.GetComponentInChildren<GaugeController>().SetValues(loadingProgress.m_x, loadingProgress.m_y);
            }
        }
        else
        {
            m_frameCounterAfterLoad++;
        }

        // Trace: on the frame assets become ready the counter is 0. On the next two loaded frames
        // it becomes 1 (return early) and then 2, when the loading text hides, the title music
        // stops and the frame carries on.
        if (m_frameCounterAfterLoad == 2)
        {
            m_loadingText.SetActive(false);

            UISoundManager.sm_instance.StopTitleMusic();
        }
        else if (m_frameCounterAfterLoad < 2)
        {
            return;
        }

        //Update Mouse position with awareness of screen border
        UpdateMouse();
        // Attachment highlighting runs before the UI check, so it updates even while the pointer
        // is over the interface.
        UpdateAttachmentHighlighting();
        // Over the map, the cursor is updated and the wheel zooms. Only zooming in raises a global
        // event.
        if (!IsMouseInUI())
        {
            UpdateCursor();
            float wheelDelta = Input.GetAxis("Mouse ScrollWheel");

            if (wheelDelta > 0f)
            {
                CameraController.sm_instance.ZoomIn();
                GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent
                {
                    m_eventType = GlobalEventType.GAME_ZOOMED_IN
                });
            }
            else if (wheelDelta < 0f)
            {
                CameraController.sm_instance.ZoomOut();
            }
        }
        else if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
        {
            if (BuildingPanelController.Instance != null && BuildingPanelController.Instance.m_isCursorOver)
            {
                float wheelDelta = Input.GetAxis("Mouse ScrollWheel");

                // Wheel up goes back a page only while the left button is active. Example: from
                // page 0 it drops to -1, so no sound plays, and it is clamped back to 0.
                if (wheelDelta > 0f && m_buttonLeft.activeInHierarchy)
                {
                    m_page--;
                    if (m_page >= 0)
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN");
                    }

                    m_page = Math.Max(0, m_page);
                    UpdateScrolling();
                }
                else if (wheelDelta < 0f && m_buttonRight.activeInHierarchy)
                {
                    // The sound plays only when m_page is below m_pageCount - 1 before the
                    // increment. Example: with m_pageCount 3, moving from page 1 to page 2 plays
                    // it.
                    if (m_page < m_pageCount - 1)
                    {
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP");
                    }

                    m_page++;
                    UpdateScrolling();
                }
            }

            // Clears the floor renderer's prefab preview while the pointer is over the UI.
            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
            
            m_cursorObject.SetActive(false);
            m_selectionObject.m_gameObject.SetActive(false);

            m_crosshairSelectionObjectSENW.m_gameObject.SetActive(false);
            m_crosshairSelectionObjectSWNE.m_gameObject.SetActive(false);
            m_lineSelectionObject.m_gameObject.SetActive(false);
        }

        // Keeps the selection parent at the current floor's offset, so selection visuals follow
        // floor changes.
        m_selectionHierarchyParent.transform.localPosition = IsometricUtils.GetFloorOffsetFixedZ(Hospital.Instance.m_currentFloorIndex);

        //Updated logistics header panel
        UpdateLogisticsHeading();

        // Cancels on key or right-button release, not press, and never while the UI state is
        // Dialog.
        if (Input.GetKeyUp(KeyCode.Escape) || Input.GetMouseButtonUp(1))
        {
            if (UIStateManager.GetInstance().GetState() != UIState.Dialog)
            {
                CancelWhateverAction();
            }
        }
    }

    /// <summary>
    /// Runs at most one state-specific undo, the first that matches in order. A locked time mode
    /// resets fast-forward. Moving an object cancels the move on the current floor. Placing a
    /// character drops the hired character and returns to game mode. Assigning a workspace reopens
    /// the logistics panel. Afterwards it always resets rotation, the object panel highlight, the
    /// prefab preview, controls, bottom panel highlights and the current user prefab.
    /// </summary>
    private void CancelWhateverAction()
    {
        // A locked time mode takes precedence, and in that case the editor state branches are
        // skipped.
        if (GameTimeController.Instance.CurrentTimeMode == GameTimeController.TimeMode.LOCKED)
        {
            DayTime.Instance.ResetFastForwardTime();
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
        {
            MapEditorController.sm_instance.m_objectMover.CancelMoveObject(Hospital.Instance.GetCurrentFloor());
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter)
        {
            HiringManager.Instance.HiredCharacter = null;
            GameModePanelController.Instance.OnButtonGameClicked();
        }
        else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.AssigningWorkspace)
        {
            // Clearing the character that is selecting a workspace and restoring active-department
            // mode before SwitchMode and UpdateWorkspacePanels(true) returns the player to
            // logistics with the right panel open.
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
            LogisticsUIController.Instance.m_characterSelectingWorkspace = (Entity)null;
            LogisticsUIController.Instance.m_mode = LogisticsUIControllerMode.ACTIVE_DEPARTMENT;
            ViewModeController.Instance.SwitchMode(ViewModes.LOGISTICS);
            LogisticsUIController.Instance.UpdateWorkspacePanels(true);
            m_logisticsPanel.SetActive(true);
            m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(true);
        }

        // The common reset below runs in every case, including when no branch above matched.
        MapEditorController.sm_instance.m_objectRotationCounter = 0;
        if (m_buildingPanel.GetComponent<BuildingPanelController>().m_mainCategory == BuildingModeCategories.OBJECTS)
        {
            m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelHighlight(0);
        }
        if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
        {
            MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
        }

        ResetControls();

        if (BuildingPanelController.Instance != null)
        {
            BuildingPanelController.Instance.SetBottomWallPanelHighlight(-1);
            BuildingPanelController.Instance.SetBottomFoundationsPanelHighlight(-1);
        }
        m_currentUserPrefab = string.Empty;
    }

    /// <summary>
    /// Clears only the hover object; selection and mode fields are left as they are.
    /// </summary>
    public void Reset()
    {
        m_hoverOverObject = null;
    }

    /// <summary>
    /// Refreshes both department button icons and the department name from the active department.
    /// With no active department, the previous icon and text stay. The icon is looked up at the
    /// department type's IconID plus one.
    /// </summary>
    private void UpdateLogisticsHeading()
    {
        if (Hospital.Instance.m_activeDepartment != (Department)null)
        {
            m_buttonLogisticsSelectDepartment.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 1);
            m_buttonLogisticsSelectDepartmentRight.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().IconID + 1);
            m_textLogisticsDepartment.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText((DatabaseEntry)Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_departmentType.Entry);
        }
    }

    /// <summary>
    /// Chooses the object type to highlight: the moved object's type while moving, the type for the
    /// current database ID while placing, and null otherwise. Null is passed on to the object
    /// renderer, whenever one exists.
    /// </summary>
    private void UpdateAttachmentHighlighting()
    {
        GameDBObject gameDBObjectToHighlight = (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject) ? MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry : (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject) ? Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID) : null;
        if (MapEditorController.sm_instance.CurrentFloorRenderer != null)
        {
            MapEditorController.sm_instance.CurrentFloorRenderer.m_objectRenderer.SetObjectToHighlight(gameDBObjectToHighlight);
        }
    }

    /// <summary>
    /// Returns the NW texture ID, falling back to the back NW ID when NW is -1. The result is still
    /// -1 if both are -1.
    /// </summary>
    public int GetObjectTexureID(GameDBObject objectType)
    {
        int objectTextureId = objectType.TextureIDNW;
        if (objectTextureId == -1)
        {
            objectTextureId = objectType.TextureIDBackNW;
        }

        return objectTextureId;
    }
}
