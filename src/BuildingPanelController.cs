/*
 * Drives the building-mode toolbar: it turns button clicks into editor modes by setting shared
 * state on MapEditorController, MapEditorUIController and ViewModeController. It waits until
 * StreamingAssetManager is ready, then wires every toolbar button to a handler. Most handlers
 * funnel into SwitchMainCategory, which records the chosen category, resets editor state, shows
 * one group of sub-panels and resizes the category filter panel. The highlight helpers keep at
 * most one background active in each button row. A single live instance is kept through Awake, and
 * pointer enter/exit keep a hover flag current.
 */
using System;
using Solrelix;
using Ionic.Zlib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Singleton MonoBehaviour that also receives pointer enter/exit events from the UI event system
/// for its own RectTransform.
/// </summary>
public class BuildingPanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
	public GameObject m_panelWallsFloors;
	public GameObject m_panelFoundations;
	public GameObject m_panelFloors;
	public GameObject m_panelWalls;
	public GameObject m_panelDoors;
	public GameObject m_panelObjects;
	public GameObject m_panelPrefabs;
	public GameObject m_buttonFoundations;
	public GameObject m_buttonFoundationsCreate;
	public GameObject m_buttonFoundationsCreateBig;
	public GameObject m_buttonFoundationsRemoveWalls;
	public GameObject m_buttonFloorWalls;
	public GameObject m_buttonWalls;
	public GameObject m_buttonWallsBottom;
	public GameObject m_buttonWallsRectangle;
	public GameObject m_buttonDeleteWalls;
	public GameObject m_buttonDeleteWallsRectangle;
	public GameObject m_buttonFloors;
	public GameObject m_buttonPillars;
	public GameObject m_buttonElevators;
	public GameObject m_buttonAmbulances;
    public GameObject m_buttonDecals;
    /// <summary>
    /// Selection backgrounds for the walls/floors sub-category row; SwitchMainCategory uses index 0
    /// for walls, foundations and area locking, 1 for floors, 2 for pillars, 3 for both ambulances
    /// and decals, and 4 for elevators.
    /// </summary>
    public GameObject[] m_buttonBackgrounds;
	/// <summary>
	/// Each of these background arrays is driven by a matching Set*PanelHighlight method, which
	/// leaves only the element at the given index active.
	/// </summary>
	public GameObject[] m_wallButtonBackgrounds;
	public GameObject[] m_foundationsButtonBackgrounds;
	public GameObject[] m_floorButtonBackgrounds;
	public GameObject[] m_doorButtonBackgrounds;
	public GameObject[] m_objectButtonBackgrounds;
	public GameObject m_buttonDoors;
	public GameObject m_buttonObjects;
	public GameObject m_panelObjectFilters;

	public GameObject m_buttonPrefabPlace;
	public GameObject m_buttonPrefabsSavedUser;
	public GameObject m_buttonPrefabsSavedDev;

	/// <summary>
	/// Every bulldoze button gets the same click lambda in LateInit, which also moves the
	/// foundations and wall highlights to their bulldoze slots.
	/// </summary>
	public GameObject[] m_buttonsBulldoze;
	public GameObject[] m_buttonsBulldozeFoundations;
	public GameObject m_buttonPrefabCreate;

	public GameObject m_panelCategoryFilters;

	public GameObject m_textStatusBar;
	public GameObject m_panelTime;
	public GameObject m_panelDayNight;

	/// <summary>
	/// Category most recently accepted by SwitchMainCategory; SwitchToLastMode replays it. A call
	/// rejected by the dialog guard leaves it unchanged.
	/// </summary>
	public BuildingModeCategories m_mainCategory;

    /// <summary>
    /// Set once LateInit has run, so the button listeners are registered only once.
    /// </summary>
    bool m_initialized;

	/// <summary>
	/// Claimed by the first instance to run Awake; later instances destroy their own GameObject.
	/// </summary>
	private static BuildingPanelController sm_instance = null;
	public static BuildingPanelController Instance { get { return sm_instance; } }

    /// <summary>
    /// Set true on pointer enter and false on pointer exit over this panel.
    /// </summary>
    public bool m_isCursorOver = false;

	/// <summary>
	/// Counts down by one on every Update; this class never resets or clamps it, so it keeps
	/// falling below zero after it runs out.
	/// </summary>
	public int m_UIDelay;


	// Use this for initialization
	public void Awake () {
		// A second controller destroys its whole GameObject and returns, so the first instance
		// stays the one that Instance returns.
		if (sm_instance == null)
			sm_instance = this;
		else if (sm_instance != this)
		{
			Destroy (this.gameObject);
			return;
		}
	}
	
	// Update is called once per frame
	public void Update () {
		m_UIDelay -= 1;

        // Button wiring waits until StreamingAssetManager reports ready; on frames before that,
        // nothing is wired.
        if (!m_initialized)
        {
			if(StreamingAssetManager.GetInstance().IsReady())
            {
                LateInit();
                m_initialized = true;
            }
            // Adds this GameObject to MapEditorUIController's input-blocking collection on each
            // Update while m_initialized is false, including the Update on which LateInit
            // completes.
            MapEditorUIController.Instance.m_panelsBlockingInput.Add(gameObject);         
        }
    }

	/// <summary>
	/// Activates only the background at index. An index outside the array, such as -1, turns every
	/// background off.
	/// </summary>
	public void UpdateWallFloorButtonBackgrounds(int index)
	{
		for(int i = 0; i < m_buttonBackgrounds.Length; i++)
		{
			m_buttonBackgrounds[i].SetActive(i==index);
		}
	}

	/// <summary>
	/// Connects each toolbar button to its handler. It must run only once, so Update guards it with
	/// m_initialized.
	/// </summary>
	private void LateInit()
	{
		m_buttonFoundations.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonFoundationsClicked);
		m_buttonFoundationsCreate.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonFoundationsCreateClicked);
		// This large variant is a plain Unity Button, so it uses onClick instead of
		// IconButtonController, but it triggers the same foundations handler.
		m_buttonFoundationsCreateBig.GetComponent<Button>().onClick.AddListener(OnButtonFoundationsCreateClicked);
		m_buttonFoundationsRemoveWalls.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonFoundationsRemoveWallsClicked);
		m_buttonFloorWalls.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonFloorWallsClicked);
		m_buttonFloors.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonFloorsClicked);
		m_buttonWalls.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonWallsClicked);
		// The bottom walls button shares the main walls handler, so both select WALLS and
		// highlight wall slot 0.
		m_buttonWallsBottom.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonWallsClicked);
		m_buttonWallsRectangle.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonWallsRectangleClicked);
		m_buttonDeleteWalls.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonDeleteWallsClicked);
		m_buttonDeleteWallsRectangle.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonDeleteWallsRectangleClicked);
		m_buttonDoors.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonDoorsClicked);
		m_buttonPillars.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonPillarsClicked);
		m_buttonElevators.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonElevatorsClicked);
		m_buttonAmbulances.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonAmbulancesClicked);
        m_buttonDecals.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonDecalsClicked);
		m_buttonObjects.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonObjectsClicked);
		m_buttonPrefabCreate.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonPrefabCreateClicked);

		// SwitchMainCategory clears the prefab panel selection for SAVED_USER_PREFABS by setting
		// index -1, so index 9 has to be set afterwards to win. It is also set when the switch is
		// rejected by the dialog guard.
		m_buttonPrefabsSavedUser.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			SwitchMainCategory(BuildingModeCategories.SAVED_USER_PREFABS);
			m_panelPrefabs.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(9);
		});

		// In non-developer builds the saved-dev-prefabs button is hidden and never gets a handler.
		if(DebugControllerEngine.DEVELOPER_BUILD == false)
		{
			m_buttonPrefabsSavedDev.SetActive(false);
		}
		else
		{
			m_buttonPrefabsSavedDev.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
				{
					SwitchMainCategory(BuildingModeCategories.SAVED_DEV_PREFABS);
				});
		}


		m_buttonPrefabPlace.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
			{
				SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY);
			});

		
		// The highlights run even when OnButtonBulldozeClicked returns early because a dialog is
		// open.
		foreach (GameObject bulldozeButton in m_buttonsBulldoze)
		{
			bulldozeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
				{
					OnButtonBulldozeClicked();
					SetBottomFoundationsPanelHighlight(2);
					SetBottomWallPanelHighlight(4);
				});
		}
			
		// Foundation bulldozing highlights slot 1 of the foundations row, next to create at 0,
		// bulldoze-all at 2 and remove-walls at 3.
		foreach (GameObject bulldozeButton in m_buttonsBulldozeFoundations)
		{
			bulldozeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
			{
					OnButtonBulldozeFoundationsClicked();
					SetBottomFoundationsPanelHighlight(1);
				});
		}

		// Starts the wall row on the long-edge walls slot.
		SetBottomWallPanelHighlight(0);
	}

	/// <summary>
	/// Re-applies the stored category with an empty filterTag; for PREFAB_CATEGORY this brings back
	/// m_lastPrefabFilter and m_lastPrefabCategoryIndex.
	/// </summary>
	public void SwitchToLastMode()
	{
		SwitchMainCategory(m_mainCategory);
	}

	/// <summary>
	/// Central mode switch. Unless a dialog is open, it cancels any object move in progress, stores
	/// the category, resets the page to 0 and runs the matching branch. Each branch sets the
	/// selected top-level tab, highlights, editor state, mouse mode, view mode and visible panels.
	/// An enum value without a branch throws ArgumentOutOfRangeException after m_mainCategory has
	/// already been overwritten. filterTag matters only for PREFAB_CATEGORY.
	/// </summary>
	public void SwitchMainCategory(BuildingModeCategories category, string filterTag = "")
	{
		// Defaults to the caller's tag; only the PREFAB_CATEGORY branch reads it, and it may
		// replace it.
		string[] filter = { filterTag };

		// The guard comes before any state change, so while a dialog is open nothing here,
		// including m_mainCategory, is modified.
		if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
		{
			return;
		}
			
		// Resets rotation for the next placement and cancels any object or composite-object move
		// on the current floor before the mode changes underneath it.
		MapEditorController.sm_instance.m_objectRotationCounter = 0;
		if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
		{
			MapEditorController.sm_instance.m_objectMover.CancelMoveObject(Hospital.Instance.GetCurrentFloor());
		}

		m_mainCategory = category;
		MapEditorUIController.Instance.m_page = 0;

		switch(m_mainCategory)
		{
			// Foundation placement uses rectangle dragging in the floors view. Like the other
			// foundation and area branches, it assigns m_mapEditorState directly instead of
			// calling SetState, so whatever SetState does is skipped here.
			case BuildingModeCategories.FOUNDATIONS:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
				UpdateWallFloorButtonBackgrounds(0);
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
				HideAllPanels();
				m_panelWallsFloors.SetActive(false);
				m_panelFoundations.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_FOUNDATIONS);
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingFoundations;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				SetBottomFoundationsPanelHighlight(0);
				break;
			// Removing walls from the foundations tab reuses wall placement with the
			// KEYWORD_DELETE object id and long-edge dragging, and highlights foundations slot 3.
			case BuildingModeCategories.FOUNDATIONS_DELETE_WALLS:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
				UpdateWallFloorButtonBackgrounds(0);
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				HideAllPanels();
				m_panelWallsFloors.SetActive(false);
				m_panelFoundations.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_FOUNDATIONS);
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingWall;
				MapEditorController.sm_instance.m_currentObjectDatabaseID = MapEditorUIController.KEYWORD_DELETE;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.LongEdge;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				SetBottomFoundationsPanelHighlight(3);
				break;
			// Indoor and outdoor floors share this branch; they differ only in the filter tag and
			// in which remembered floor type is restored.
			case BuildingModeCategories.FLOORS:
			case BuildingModeCategories.FLOORS_OUTDOORS:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				UpdateWallFloorButtonBackgrounds(1);
				// The floor row highlights the delete slot (1) when the current object id is
				// KEYWORD_DELETE and the paint slot (0) otherwise. The id is read before the
				// floor-button calls below.
				SetFloorPanelHighlight(MapEditorController.sm_instance.m_currentObjectDatabaseID == MapEditorUIController.KEYWORD_DELETE ? 1 : 0);

				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				MapEditorUIController.Instance.m_objectFilters = m_mainCategory == BuildingModeCategories.FLOORS ? new [] { "indoors" } : new [] { "outdoors" };
				MapEditorUIController.Instance.OnFloorButtonAction(m_mainCategory == BuildingModeCategories.FLOORS ? MapEditorUIController.Instance.m_lastFloorTypeDatabaseID : MapEditorUIController.Instance.m_lastOutdoorFloorTypeDatabaseID);
				MapEditorUIController.Instance.UpdateFloorButtons();
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelFloors.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
				break;
			// Long-edge wall mode. It restores the last wall type, then records LongEdge as the
			// wall drag mode.
			case BuildingModeCategories.WALLS:
				UpdateWallFloorButtonBackgrounds(0);
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				MapEditorUIController.Instance.OnWallButtonAction(MapEditorUIController.Instance.m_lastWallTypeDatabaseID);
				MapEditorUIController.Instance.UpdateWallButtons();
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelWalls.SetActive(true);
				MapEditorUIController.Instance.m_wallMode = MapEditorUIController.MouseSelectionMode.LongEdge;
				// m_mouseMode was set to None above, so this block runs only if OnWallButtonAction
				// or UpdateWallButtons set it to Rectangle. In that case the mouse follows the new
				// wall mode and the editor enters PlacingWall.
				if(MapEditorUIController.Instance.m_mouseMode == MapEditorUIController.MouseSelectionMode.Rectangle)
				{
					MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.Instance.m_wallMode;
					MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingWall;
				}
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
				break;
			// Rectangle wall mode mirrors WALLS, with Rectangle as the wall mode and
			// PlacingWallRectangle as the state when a LongEdge mouse mode is found.
			case BuildingModeCategories.WALLS_RECTANGLE:
				UpdateWallFloorButtonBackgrounds(0);
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				MapEditorUIController.Instance.OnWallButtonAction(MapEditorUIController.Instance.m_lastWallTypeDatabaseID);
				MapEditorUIController.Instance.UpdateWallButtons();
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelWalls.SetActive(true);
				MapEditorUIController.Instance.m_wallMode = MapEditorUIController.MouseSelectionMode.Rectangle;
				if(MapEditorUIController.Instance.m_mouseMode == MapEditorUIController.MouseSelectionMode.LongEdge)
				{
					MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.Instance.m_wallMode;
					MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingWallRectangle;
				}
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
				break;
			// Doors and windows show only the doors panel. HideAllPanels leaves the walls/floors
			// row hidden, and the filter panel is collapsed to the NONE height.
			case BuildingModeCategories.DOORS_WINDOWS:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(2);
				SetDoorPanelHighlight(0);

				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				HideAllPanels();
				m_panelDoors.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE);
				break;
			// Pillars, elevators, ambulances and decals share one pattern: a single ui_* object
			// filter, the object list refreshed, object filters hidden, and the objects panel
			// shown beneath the walls/floors row.
			case BuildingModeCategories.PILLARS:
				UpdateWallFloorButtonBackgrounds(2);
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_objectFilters = new [] { "ui_pillars" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				// The object filter panel is hidden here explicitly because HideAllPanels does not
				// touch it.
				m_panelObjectFilters.SetActive(false);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelObjects.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
				break;
			case BuildingModeCategories.ELEVATORS:
				UpdateWallFloorButtonBackgrounds(4);
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_objectFilters = new [] { "ui_elevators" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				m_panelObjectFilters.SetActive(false);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelObjects.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
				break;
			case BuildingModeCategories.AMBULANCES:
				UpdateWallFloorButtonBackgrounds(3);
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_objectFilters = new [] { "ui_ambulances" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				m_panelObjectFilters.SetActive(false);
				HideAllPanels();
				m_panelWallsFloors.SetActive(true);
				m_panelObjects.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
				break;
            // Decals also reset the object row highlight to slot 0; ambulances and decals share
            // background index 3.
            case BuildingModeCategories.DECALS:
                UpdateWallFloorButtonBackgrounds(3);
                SetObjectPanelHighlight(0);
                this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(1);
                MapEditorController.sm_instance.SetState(MapEditorState.None);
                MapEditorUIController.Instance.m_objectFilters = new[] { "ui_decals" };
                MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
                MapEditorUIController.Instance.UpdateObjectButtons();
                ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
                m_panelObjectFilters.SetActive(false);
                HideAllPanels();
                m_panelWallsFloors.SetActive(true);
                m_panelObjects.SetActive(true);
                ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
                break;
			// Equipment objects get their own tab (3). The filter panel is shown and reset to its
			// first entry, and it stays visible because HideAllPanels does not touch it.
			case BuildingModeCategories.OBJECTS:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(3);
				SetObjectPanelHighlight(0);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_objectFilters = new [] { "ui_equipment" };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.UpdateObjectButtons();
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				m_panelObjectFilters.SetActive(true);
				m_panelObjectFilters.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
				HideAllPanels();
				m_panelObjects.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE);
				break;
			// Saved prefab lists use an empty filter, pass the category on to UpdatePrefabButtons,
			// clear the prefab panel selection and use the double-height filter panel.
			case BuildingModeCategories.SAVED_USER_PREFABS:
			case BuildingModeCategories.SAVED_DEV_PREFABS:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(4);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_objectFilters = new [] { string.Empty };
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				MapEditorUIController.Instance.UpdatePrefabButtons(category);
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				m_panelPrefabs.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(-1);
				HideAllPanels();
				m_panelPrefabs.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_DOUBLE);
				break;
			// Filter choice: with a tag, the tag is used and stored with the prefab panel's
			// current selected index. Without a tag, the stored filter and index are restored. If
			// nothing is stored yet, "ui_prefab_rooms" at index 0 is used and stored. For example,
			// a first call with no tag shows ui_prefab_rooms. A later call with tag "X" while
			// index 2 is selected stores X and 2, and SwitchToLastMode then restores both.
			case BuildingModeCategories.PREFAB_CATEGORY:
				if (string.IsNullOrEmpty(filterTag))
				{
					if (string.IsNullOrEmpty(MapEditorUIController.Instance.m_lastPrefabFilter))
					{
						filter = new[] { "ui_prefab_rooms" };
						m_panelPrefabs.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
						MapEditorUIController.Instance.m_lastPrefabCategoryIndex = 0;
						MapEditorUIController.Instance.m_lastPrefabFilter = "ui_prefab_rooms";
					}
					else
					{
						filter = new[] { MapEditorUIController.Instance.m_lastPrefabFilter };
						m_panelPrefabs.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(MapEditorUIController.Instance.m_lastPrefabCategoryIndex);
					}
				}
				else
				{
					// The index is read from the panel rather than passed in, so the panel's
					// selection must already reflect the clicked category button.
					MapEditorUIController.Instance.m_lastPrefabFilter = filterTag;
					MapEditorUIController.Instance.m_lastPrefabCategoryIndex =
						m_panelPrefabs.GetComponent<ButtonGroupPanelController>().m_selectedIndex;
				}

				// Raised on every PREFAB_CATEGORY switch, whether the filter came from the caller
				// or from memory.
				GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent(){m_eventType = GlobalEventType.GAME_MODE_PREFAB_CATEGORY_SELECTED});
				
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(4);
				MapEditorController.sm_instance.SetState(MapEditorState.None);
				MapEditorUIController.Instance.m_objectFilters = filter;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				MapEditorUIController.Instance.UpdatePrefabButtons(category);
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);
				HideAllPanels();
				m_panelPrefabs.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_DOUBLE);
				break;
			// Area locking and unlocking reuse the foundations layout with rectangle dragging in
			// the floors view, but collapse the filter panel to the NONE height.
			case BuildingModeCategories.LOCKING_AREA:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
				UpdateWallFloorButtonBackgrounds(0);
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
				HideAllPanels();
				m_panelWallsFloors.SetActive(false);
				m_panelFoundations.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE);
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.LockingArea;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				SetBottomFoundationsPanelHighlight(0);
				break;
			case BuildingModeCategories.UNLOCKING_AREA:
				this.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(0);
				UpdateWallFloorButtonBackgrounds(0);
				ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
				HideAllPanels();
				m_panelWallsFloors.SetActive(false);
				m_panelFoundations.SetActive(true);
				ResizeCategoryPanel(UISettings.Instance.BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE);
				MapEditorController.sm_instance.m_mapEditorState = MapEditorState.UnlockingArea;
				MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
				MapEditorUIController.Instance.SetPageButtonsActive(false);
				SetBottomFoundationsPanelHighlight(0);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

	}

	/// <summary>
	/// Calls MapEditorUIController.ResetRoomToValidate before switching, as the doors, objects and
	/// decals handlers also do.
	/// </summary>
	public void OnButtonFloorWallsClicked()
	{
		MapEditorUIController.Instance.ResetRoomToValidate();
		SwitchMainCategory(BuildingModeCategories.WALLS);
	}

	public void OnButtonFoundationsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.FOUNDATIONS);
	}

	/// <summary>
	/// Behaves exactly like the main foundations button.
	/// </summary>
	public void OnButtonFoundationsCreateClicked()
	{
		SwitchMainCategory(BuildingModeCategories.FOUNDATIONS);
	}

	public void OnButtonFoundationsRemoveWallsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.FOUNDATIONS_DELETE_WALLS);
	}

	public void OnButtonFloorsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.FLOORS);
	}

	public void OnButtonFloorsOutdoorsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.FLOORS_OUTDOORS);
	}

	/// <summary>
	/// The Set*PanelHighlight helpers share one rule: only the background at index stays active,
	/// and an out-of-range index clears the whole row.
	/// </summary>
	public void SetBottomWallPanelHighlight(int index)
	{
		for (int i = 0; i < m_wallButtonBackgrounds.Length; i++)
		{
			m_wallButtonBackgrounds[i].SetActive(i == index);
		}
	}

	public void SetBottomFoundationsPanelHighlight(int index)
	{
		for (int i = 0; i < m_foundationsButtonBackgrounds.Length; i++)
		{
			m_foundationsButtonBackgrounds[i].SetActive(i == index);
		}
	}

	public void SetFloorPanelHighlight(int index)
	{
		for (int i = 0; i < m_floorButtonBackgrounds.Length; i++)
		{
			m_floorButtonBackgrounds[i].SetActive(i == index);
		}
	}

	public void SetDoorPanelHighlight(int index)
	{
		for (int i = 0; i < m_doorButtonBackgrounds.Length; i++)
		{
			m_doorButtonBackgrounds[i].SetActive(i == index);
		}
	}

	public void SetObjectPanelHighlight(int index)
	{
		for (int i = 0; i < m_objectButtonBackgrounds.Length; i++)
		{
			m_objectButtonBackgrounds[i].SetActive(i == index);
		}
	}

    /// <summary>
    /// The highlight is applied after the switch, because SwitchMainCategory does not set the wall
    /// row highlight itself.
    /// </summary>
    void OnButtonWallsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.WALLS);
		SetBottomWallPanelHighlight(0);
	}

	void OnButtonWallsRectangleClicked()
	{
		SwitchMainCategory(BuildingModeCategories.WALLS_RECTANGLE);
		SetBottomWallPanelHighlight(1);
	}

	/// <summary>
	/// The order matters. SwitchMainCategory(WALLS) calls OnWallButtonAction with the last wall
	/// type, so the delete keyword has to be applied afterwards. Applied first, it would be
	/// followed by the switch's own call.
	/// </summary>
	void OnButtonDeleteWallsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.WALLS);
		MapEditorUIController.Instance.OnWallButtonAction(MapEditorUIController.KEYWORD_DELETE, true);
		SetBottomWallPanelHighlight(2);
	}

	void OnButtonDeleteWallsRectangleClicked()
	{
		SwitchMainCategory(BuildingModeCategories.WALLS_RECTANGLE);
		MapEditorUIController.Instance.OnWallButtonAction(MapEditorUIController.KEYWORD_DELETE, true);
		SetBottomWallPanelHighlight(3);
	}

		
	void OnButtonDoorsClicked()
	{
		MapEditorUIController.Instance.ResetRoomToValidate();
		SwitchMainCategory(BuildingModeCategories.DOORS_WINDOWS);
	}

	void OnButtonObjectsClicked()
	{
		MapEditorUIController.Instance.ResetRoomToValidate();
		SwitchMainCategory(BuildingModeCategories.OBJECTS);
	}

	/// <summary>
	/// Passes the category's filter tag through as filterTag, which stores it as the remembered
	/// prefab filter.
	/// </summary>
	void OnButtonPrefabCategoryClicked(string filter)
	{
		SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY, filter);
	}

	void OnButtonPillarsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.PILLARS);
	}

	void OnButtonElevatorsClicked()
	{
		SwitchMainCategory(BuildingModeCategories.ELEVATORS);
	}

	void OnButtonAmbulancesClicked()
	{
		SwitchMainCategory(BuildingModeCategories.AMBULANCES);
	}

    void OnButtonDecalsClicked()
    {
        MapEditorUIController.Instance.ResetRoomToValidate();
        SwitchMainCategory(BuildingModeCategories.DECALS);
    }

	/// <summary>
	/// Keeps the current width and sets the height, then sets the anchored position to x 0 and y
	/// minus half the height. For example, a height of 80 gives a position of (0, -40).
	/// </summary>
	void ResizeCategoryPanel(float height)
	{
		m_panelCategoryFilters.GetComponent<RectTransform>().sizeDelta = new Vector2(m_panelCategoryFilters.GetComponent<RectTransform>().sizeDelta.x, height);
		m_panelCategoryFilters.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -height / 2.0f);
	}

	/// <summary>
	/// Enters prefab-creation rectangle selection without changing m_mainCategory or the visible
	/// panels; it is ignored while a dialog is open.
	/// </summary>
	void OnButtonPrefabCreateClicked()
	{
		if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
		{
			return;
		}
		MapEditorController.sm_instance.SetState(MapEditorState.CreatingPrefab);
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
	}

	/// <summary>
	/// Goes through SetState, while foundation bulldozing below assigns m_mapEditorState directly.
	/// Both use rectangle dragging, but in different view modes.
	/// </summary>
	void OnButtonBulldozeClicked()
	{
		if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
		{
			return;
		}
		MapEditorController.sm_instance.SetState(MapEditorState.Bulldozing);
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
		ViewModeController.Instance.SwitchMode(ViewModes.BUILDING);

		SetObjectPanelHighlight(2);
	}

	void OnButtonBulldozeFoundationsClicked()
	{
		if (UIStateManager.GetInstance().GetState() == UIState.Dialog)
		{
			return;
		}
		MapEditorController.sm_instance.m_mapEditorState = MapEditorState.BulldozingFoundations;
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.Rectangle;
		ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
	}

	/// <summary>
	/// Hides every sub-panel that SwitchMainCategory can show. m_panelObjectFilters is not
	/// included, so the branches that use it set it themselves.
	/// </summary>
	public void HideAllPanels()
	{
		m_panelWallsFloors.SetActive(false);
		m_panelFoundations.SetActive(false);
		m_panelFloors.SetActive(false);
		m_panelWalls.SetActive(false);
		m_panelDoors.SetActive(false);
		m_panelObjects.SetActive(false);
		m_panelPrefabs.SetActive(false);
	}

	/// <summary>
	/// Hover tracking for m_isCursorOver; the event data is not used.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		m_isCursorOver = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		m_isCursorOver = false;
	}

	void SetCategoryPanelRowCount()
	{
	    
	}
}
