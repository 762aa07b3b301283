using UnityEngine;
using UnityEngine.UI;
using Solrelix;

/// <summary>
/// Game mode panel controller.
/// Switches between modes, e.g. Game, Building, Logistics
/// </summary>
public class GameModePanelController : MonoBehaviour 
{
	public GameObject m_canvasDraggablePanels;

	public GameObject m_panelBuilding;
	public GameObject m_panelLogistics;
	
	public GameObject m_buttonGame;
	public GameObject m_buttonBuilding;
	public GameObject m_buttonLogistics;
	public GameObject m_buttonEvents;
	public GameObject m_buttonDebugTools;
	public GameObject m_buttonMenu;

	public GameObject m_gameModeBorder;

	public GameObject m_buttonTutorial;

	public GameModeUILevel m_UILevel = GameModeUILevel.NORMAL;
	
	public GameObject m_mainPanel;
	public GameObject m_mainPanelTransparent;
	public GameObject m_notificationPanel;
	
	
	// Singleton
	private static GameModePanelController sm_instance;
	public static GameModePanelController Instance
	{
		get
		{
			return sm_instance;
		}
    }

    /// <summary>
	/// Handles that this behaviour is a singleton.
	/// </summary>
	public void Awake()
	{
		// The first instance to wake becomes the singleton; any later duplicate destroys its whole
		// game object.
		if(sm_instance == null)
		{
			sm_instance = this;
		} 
		else if(sm_instance != this)
		{			
			Destroy (gameObject);
		}
	}
    /// <summary>
    /// Sets up all button delegates and the initial state.
    /// </summary>
    public void Start()
	{
	   //all main mode buttons
		m_buttonGame.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonGameClicked);
		m_buttonBuilding.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonBuildingClicked);
		m_buttonLogistics.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonLogisticsClicked);
		// The events button and the F8 key both route to game mode rather than to a handler of
		// their own.
		m_buttonEvents.GetComponent<IconButtonController>().SetOnClickedDelegate(OnButtonGameClicked);
		
		// setup initial screen mode

		m_buttonGame.GetComponent<IconButtonController>().SetIcon(25);
		m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(28);
		m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
				
		
		// Outside the editor the level is advanced once at startup, so a build starts one step
		// after the serialized value (NORMAL by default), not at it.
		if(!Application.isEditor)
		{
			SwitchUILevel();
		}
	}

    /// <summary>
    /// Called each frame to check for keyboard shortcuts and update the game mode border.
    /// </summary>
	public void Update()
	{
		UpdateKeyboard();
		ChangeGameModeBorder();
	}

	/// <summary>
	/// Checks for keyboard inputs.
	/// </summary>
	public void UpdateKeyboard()
	{
		if (Input.GetKeyDown(KeyCode.F5))
		{
			OnButtonGameClicked();
		}
		else if(Input.GetKeyDown(KeyCode.F6))
		{
			OnButtonBuildingClicked();
		}
		else if(Input.GetKeyDown(KeyCode.F7))
		{
			OnButtonLogisticsClicked();
		}
		else if(Input.GetKeyDown(KeyCode.F8))
		{
			OnButtonGameClicked();
		}
		// This check sits outside the F5 to F8 chain, so U still works in the same frame as a mode
		// key.
		if(DebugControllerEngine.DEVELOPER_BUILD)
		{
			if(Input.GetKeyDown(KeyCode.U))
			{
				SwitchUILevel();
			}
		}
		else
		{
			// Without a developer build the debug tools button is forced off every frame,
			// overriding whatever SwitchUILevel set.
			m_buttonDebugTools.SetActive(false);
	    }
    }
    /// <summary>
    /// Sets the UI level to the next version.
    /// </summary>
	private void SwitchUILevel()
	{
		// Advances one level per call and wraps from HIDDEN back to DEBUG, so repeated presses
		// cycle through every level; this relies on the enum values being consecutive with DEBUG
		// first and HIDDEN last.
		m_UILevel += 1;
		if(m_UILevel > GameModeUILevel.HIDDEN)
		{
			m_UILevel = GameModeUILevel.DEBUG;
		}
		
		m_buttonDebugTools.SetActive(m_UILevel == GameModeUILevel.DEBUG);
		// Levels ordered at or before NORMAL keep the menu, mode buttons and main panels; any
		// level after NORMAL hides them all together.
		m_buttonMenu.SetActive(m_UILevel <= GameModeUILevel.NORMAL);
		
		m_buttonTutorial.SetActive(m_UILevel <= GameModeUILevel.NORMAL);
		
		m_buttonGame.SetActive(m_UILevel <= GameModeUILevel.NORMAL);
		m_buttonBuilding.SetActive(m_UILevel <= GameModeUILevel.NORMAL);
		m_buttonLogistics.SetActive(m_UILevel <= GameModeUILevel.NORMAL);
		m_buttonEvents.SetActive(m_UILevel <= GameModeUILevel.NORMAL);
		
		m_mainPanel.SetActive(m_UILevel <= GameModeUILevel.NORMAL);

		m_mainPanelTransparent.SetActive(m_UILevel <= GameModeUILevel.NORMAL);

		m_notificationPanel.SetActive(m_UILevel <= GameModeUILevel.NORMAL);
	}
    /// <summary>
    /// Triggers when the game mode is switched to game.
    /// </summary>
    public void OnButtonGameClicked()
	{
		if(UIStateManager.GetInstance().GetState() == UIState.Dialog)
			return; // Dialogue box do not allow game mode change, ignore input.
		
		// pressed "game" button, in wall / game mode
		
		if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
		{
			MapEditorController.sm_instance.m_objectMover.CancelMoveObject(Solrelix.Hospital.Instance.GetCurrentFloor());
		}
		
		MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
		// Clearing the prefab stops the floor renderer from keeping a placement preview after
		// leaving building.
		MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;
		
		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;

        MapEditorUIController.Instance.ResetRoomToValidate();

        ViewModeController.Instance.SwitchMode (ViewModes.GAME_NO_WALLS);
		
		m_buttonGame.GetComponent<IconButtonController>().SetIcon(25);
		m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(28);
		m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
		
		m_panelBuilding.SetActive(false);
		m_panelLogistics.SetActive(false);
		m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
		// hide the right panel if leaving logistics view
		
		m_canvasDraggablePanels.SetActive(true);
		
		// un-pause
		
		GlobalEvent mode_change = new GlobalEvent();
		mode_change.m_eventType = GlobalEventType.GAME_MODE_SWITCHED_GAME;
		GlobalEventManager.Instance.OnGlobalEvent(mode_change);

		// Sound stays paused when returning to game mode if either time multiplier is zero or the
		// tutorial is paused; a product of zero means at least one multiplier is zero.
		GLib.SoundEngine.Instance.SetPaused(GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI == 0 || TutorialController.Instance.IsPaused());
	}
	
	/// <summary>
    /// Triggers when the game mode is change to building.
    /// </summary>
	public void OnButtonBuildingClicked()
	{
		if(UIStateManager.GetInstance().GetState() == UIState.Dialog)
			return; // Dialogue box do not allow game mode change, ignore input.
		
		MapEditorUIController.Instance.ResetRoomToValidate();

        // Remove hire selection 
        if(HiringManager.Instance.HiredCharacter != null)
        {
            // Any character picked for hiring is dropped so it cannot be carried into building
            // mode.
            HiringManager.Instance.HiredCharacter = null;
        }
		
		// Icon ids come in pairs per button; the game button uses 25 when game mode is active and
		// 26 otherwise, building uses 27 active and 28 otherwise, logistics 29 active and 30
		// otherwise.
		m_buttonGame.GetComponent<IconButtonController>().SetIcon(26);
		m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(27);
		m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
		
		m_panelBuilding.SetActive(true);
		m_panelLogistics.SetActive(false);
		m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
		// hide the right panel if not logistics view

		m_canvasDraggablePanels.SetActive(false);
		// hide news panel on building and logistics
		
		m_panelBuilding.GetComponent<BuildingPanelController>().SwitchToLastMode();
		
		// pause

		GlobalEvent mode_change = new GlobalEvent();
		mode_change.m_eventType = GlobalEventType.GAME_MODE_SWITCHED_BUILDING;
		GlobalEventManager.Instance.OnGlobalEvent(mode_change);

		GLib.SoundEngine.Instance.SetPaused(true);
	}

    /// <summary>
    /// Switches the panels and icons to building mode.
    /// </summary>
	public void SwitchToBuilding()
	{
		m_buttonGame.GetComponent<IconButtonController>().SetIcon(26);
		m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(27);
		m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(30);
		
		m_panelBuilding.SetActive(true);
		m_panelLogistics.SetActive(false);
		m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
		// hide the right panel if leaving logistics view
		
		m_canvasDraggablePanels.SetActive(false);
		// hide news panel on building and logistics

		// pause

		GLib.SoundEngine.Instance.SetPaused(true);
	}

    /// <summary>
    /// Triggers when the game mode is change to Logistics.
    /// </summary>
	public void OnButtonLogisticsClicked()
	{
		if(UIStateManager.GetInstance().GetState() == UIState.Dialog)
			return; // Dialogue box do not allow game mode change, ignore input.
		
		// pressed logistics, in wall / logistics mode
		
		if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
		{
			MapEditorController.sm_instance.m_objectMover.CancelMoveObject(Solrelix.Hospital.Instance.GetCurrentFloor());
		}
		
		MapEditorController.sm_instance.SetState(MapEditorState.None, string.Empty);
		MapEditorController.sm_instance.CurrentFloorRenderer.Prefab = null;

		MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.None;

		MapEditorUIController.Instance.ResetRoomToValidate();

		MapEditorUIController.Instance.UpdateRoomButtons();

		ViewModeController.Instance.SwitchMode (ViewModes.LOGISTICS);
		
		m_buttonGame.GetComponent<IconButtonController>().SetIcon(26);
		m_buttonBuilding.GetComponent<IconButtonController>().SetIcon(28);
		m_buttonLogistics.GetComponent<IconButtonController>().SetIcon(29);
		
		m_canvasDraggablePanels.SetActive(true);

		m_panelBuilding.SetActive(false);
		m_panelLogistics.SetActive(true);
		// The right panel is shown for every active department except radiology.
		m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"));

		// Update is called directly so the logistics panel refreshes in the same frame it becomes
		// visible.
		m_panelLogistics.GetComponent<DepartmentManagementLogisticsHybridController>().Update();

		m_panelBuilding.GetComponent<BuildingPanelController>().HideAllPanels();
		
		// pause
			
		GLib.SoundEngine.Instance.SetPaused(true);
	}

    /// <summary>
    /// Changes the border colour around the building and logistics modes.
    /// </summary>
    public void ChangeGameModeBorder()
	{
		// At the HIDDEN level the border is always off, whatever the view mode.
		if(m_UILevel != GameModeUILevel.HIDDEN)
		{
			// The border colour follows the view mode that is current each frame, not the last
			// button pressed, so mode changes made elsewhere are shown too.
			if(ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS)
			{
				m_gameModeBorder.SetActive(true);
				m_gameModeBorder.GetComponent<Image>().color = UISettings.Instance.GAME_MODE_BUILDING;
			}
			else if(ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
			{
				m_gameModeBorder.SetActive(true);
				// In logistics the colour tracks the hiring manager's shift, so toggling day and
				// night recolours the border on the next frame.
				if(HiringManager.Instance.m_shift == Shift.DAY)
				{
					m_gameModeBorder.GetComponent<Image>().color = UISettings.Instance.GAME_MODE_MANAGEMENT_DAY;
				}
				else
				{
					m_gameModeBorder.GetComponent<Image>().color = UISettings.Instance.GAME_MODE_MANAGEMENT_NIGHT;
				}
			}
			else
			{
				m_gameModeBorder.SetActive(false);
			}
		}
		else
		{
			m_gameModeBorder.SetActive(false);
		}
	}
}
