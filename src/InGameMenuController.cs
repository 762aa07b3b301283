/*
 * Drives the in-game file menu. Once streaming assets are ready, it wires the menu buttons to
 * handlers. It opens new-map, save and load dialogs as prefab panels on the overlay canvas and
 * applies the chosen action to the hospital singletons. The active dialog panel, the dialog type
 * and the loading state are shared fields read by Update, the button delegates and the confirm
 * handlers. Loading is spread across frames by a small state machine in Update: show the loading
 * text, run the load, then hide the text. Saves are zip archives wrapping one XML file written or
 * read by GameSave, and Destroy tears the current session down before a load or an exit.
 */
using System;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class InGameMenuController : MonoBehaviour
{
	/// <summary>
	/// Keeps a single instance: the first one to wake becomes sm_instance and any later copy
	/// destroys its own GameObject. The dialog type starts at None either way.
	/// </summary>
	void Awake()
	{
		m_activeDialogType = DialogType.None;
		if(sm_instance == null)
	        sm_instance = this;
	    else if(sm_instance != this)
	        Destroy(gameObject);
	}
	
	/// <summary>
	/// Assigned only in Awake, so Instance is null until the first instance wakes.
	/// </summary>
	private static InGameMenuController sm_instance = null;
	public static InGameMenuController Instance
	{
	    get { return sm_instance; }
	}

	public GameObject m_panel;
	/// <summary>
	/// Chooses what Return does in Update and, for save and load, which directory the confirm
	/// handlers and LoadSavedGame use. It is reset to None on cancel, on confirm and when the menu
	/// closes.
	/// </summary>
	public DialogType m_activeDialogType;
	/// <summary>
	/// The panel created by OnNewMap, OnSave or OnLoad. StartLoad and OnLoadConfirmed read its
	/// "LimitedTextField" child, so it must still exist when the loading state machine reaches
	/// Load.
	/// </summary>
	public GameObject m_activeDialogPanel;

	public GameObject m_overlayCanvas;
	public GameObject m_prefabNewMapPanel;
	public GameObject m_prefabSaveMapPanel;
	public GameObject m_filePanel;

	public GameObject m_newMapButton;
	public GameObject m_saveButton;
	public GameObject m_loadButton;
	public GameObject m_saveScenarioButton;
	public GameObject m_loadScenarioButton;
	public GameObject m_achievementsButton;
	public GameObject m_achievementsPanel;
	public GameObject m_exitToMenuButton;
	public GameObject m_exitToDesktopButton;
	public GameObject m_keyboardLayoutButton;
	public GameObject m_keyboardLayoutPanel;
	public GameObject m_buttonBack;
	public GameObject m_buttonAllNotificationsLog;
	public GameObject m_buttonRestoreNotificationsToDefaults;

	public GameObject m_departmentSelectionPanel;

	public GameObject m_menuButton;

	/// <summary>
	/// Children of the new-map panel, cached in OnNewMap so the Return-key path in Update can pass
	/// them to OnNewMapConfirmed.
	/// </summary>
	private GameObject m_activeDialogDropdownWidth; 
	private GameObject m_activeDialogDropdownHeight; 
	private GameObject m_activeDialogNameTextField;

	/// <summary>
	/// Advanced one step per Update call once StartLoad sets it to EnableLoadScreen.
	/// </summary>
	private LoadingState m_loadingState = LoadingState.None;
	string m_mapToLoad = null;

	/// <summary>
	/// Set by the exit-to-menu button and acted on at the next Update.
	/// </summary>
	private bool m_exitToMenu = false;

	/// <summary>
	/// LateInit adds listeners rather than replacing them, so this flag makes sure Update calls it
	/// only once.
	/// </summary>
	private bool m_initialized = false;

	void Update()
	{
		// Until the StreamingAssetManager exists and reports ready, Update returns early every
		// frame. In that time none of LateInit's listeners are added and no loading or Return
		// handling happens.
		if (!m_initialized)
		{
			if (StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady())
			{
				LateInit();
				m_initialized = true;
			}
			else
			{
				return;
			}
		}

		

	    if(m_exitToMenu == true)
		{
			// Unity performs the scene change from LoadScene after this frame, so the rest of this
			// Update still runs against the torn-down session.
			Destroy();
			SceneManager.LoadScene("title_screen");
		}

		// Each state lasts one frame, so the loading text can be drawn before the blocking load.
		// For example, StartLoad sets EnableLoadScreen; frame 1 shows the text, frame 2 runs
		// OnLoadConfirmed, and frame 3 hides the text and returns to None.
		switch (m_loadingState)
		{
			case LoadingState.None:
				break;

			case LoadingState.EnableLoadScreen:
		        MapEditorUIController.Instance.m_loadingText.SetActive(true);
				m_loadingState = LoadingState.Load;
				break;

			case LoadingState.Load:
				// The state moves on before the load runs. Because of this, the next frame hides
				// the loading text even if OnLoadConfirmed throws.
				m_loadingState = LoadingState.DisableLoadScreen;
				OnLoadConfirmed(m_activeDialogPanel);
				break;

			case LoadingState.DisableLoadScreen:
		        MapEditorUIController.Instance.m_loadingText.SetActive(false);
				m_loadingState = LoadingState.None;
				break;

			default:
				throw new ArgumentOutOfRangeException();
		}

		// Return acts as the open dialog's OK button, but only while UIStateManager is in Dialog
		// state. Save and SaveScenario share the save handler. Load and LoadScenario both only
		// queue a load through StartLoad.
		if((UIStateManager.GetInstance().GetState() == UIState.Dialog) && Input.GetKeyUp(KeyCode.Return))
		{
			switch (m_activeDialogType)
			{
				case DialogType.New:
					OnNewMapConfirmed(m_activeDialogPanel, m_activeDialogDropdownWidth, m_activeDialogDropdownHeight, m_activeDialogNameTextField);
					break;

				case DialogType.Save:
				case DialogType.SaveScenario:
					OnSaveConfirmed(m_activeDialogPanel);
					break;
					
				case DialogType.Load:
				case DialogType.LoadScenario:
					StartLoad();
					break;
			}
		}
	}

	public void Reload()
	{
		// remove interface listeners
		m_newMapButton.GetComponent<Button>().onClick.RemoveAllListeners();
		// RemoveAllListeners clears only listeners added from code, such as LateInit's. The
		// listeners LateInit put on the keyboard, achievements, notification and exit-to-desktop
		// buttons stay.
		m_saveButton.GetComponent<Button>().onClick.RemoveAllListeners();
		m_saveScenarioButton.GetComponent<Button>().onClick.RemoveAllListeners();
		m_loadButton.GetComponent<Button>().onClick.RemoveAllListeners();
		m_loadScenarioButton.GetComponent<Button>().onClick.RemoveAllListeners();

		m_exitToMenuButton.GetComponent<Button>().onClick.RemoveAllListeners();
		m_buttonBack.GetComponent<Button>().onClick.RemoveAllListeners();
	}

	/// <summary>
	/// Called once from Update when streaming assets are ready. Each save or load button opens its
	/// dialog first, then sets m_activeDialogType, then hides the file panel. The two load buttons
	/// differ only in folder: maps under persistentDataPath, scenarios under streamingAssetsPath.
	/// </summary>
	public void LateInit()
	{
		// interface listeners
		m_newMapButton.GetComponent<Button>().onClick.AddListener(delegate { OnNewMap(); m_filePanel.SetActive(false);});

		m_saveButton.GetComponent<Button>().onClick.AddListener(delegate               
			{
				OnSave(System.IO.Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath));
				// Set after OnSave returns. OnSaveConfirmed reads it to choose the target
				// directory.
				m_activeDialogType = DialogType.Save;  
				m_filePanel.SetActive(false);
			}); // add listener to button

		// The save-scenario button is hidden and gets no listener here.
		m_saveScenarioButton.SetActive(false);
		 
		m_loadButton.GetComponent<Button>().onClick.AddListener(delegate 
			{
				OnLoad(System.IO.Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath));
				m_activeDialogType = DialogType.Load;
				m_filePanel.SetActive(false);
			});
		 
		m_loadScenarioButton.GetComponent<Button>().onClick.AddListener(delegate 
			{
				OnLoad(System.IO.Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_scenariosPath));
				m_activeDialogType = DialogType.LoadScenario; m_filePanel.SetActive(false);
			});


       // The button only switches on the loading text and sets a flag. Update performs Destroy and
       // the scene load the next time it runs.
       m_exitToMenuButton.GetComponent<Button>().onClick.AddListener(delegate
           {
		       UISoundManager.sm_instance.StopIngameMusic();
		       MapEditorUIController.Instance.m_loadingText.SetActive(true);
               m_exitToMenu = true;
			   UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1 );
           });

       m_exitToDesktopButton.GetComponent<Button>().onClick.AddListener(delegate
           {
               TitleScreenMenuController.Shutdown();
           });

       m_buttonBack.GetComponent<Button>().onClick.AddListener(delegate
           {
               CloseMenu();
           });

 		m_keyboardLayoutButton.GetComponent<Button>().onClick.AddListener(delegate
 			{ 
 				CloseMenu();
 				m_keyboardLayoutPanel.SetActive(true);
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1 );
 			});

		m_achievementsButton.GetComponent<Button>().onClick.AddListener(delegate
 			{ 
 				m_achievementsPanel.SetActive(true);
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1 );
 			});

		m_buttonAllNotificationsLog.GetComponent<Button>().onClick.AddListener(delegate
 			{ 
 				PlayerProfile.Instance.SetAllNotificationsToLog();
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1 );
 			});

		m_buttonRestoreNotificationsToDefaults.GetComponent<Button>().onClick.AddListener(delegate
 			{ 
 				PlayerProfile.Instance.RestoreAllNotificationsToDefaults();
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1 );
 			});
	}

	/// <summary>
	/// Hides the menu panel and clears the dialog type. It neither changes the UIStateManager state
	/// nor destroys a dialog panel.
	/// </summary>
	private void CloseMenu()
	{
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1 );
		m_activeDialogType = DialogType.None;
		m_panel.SetActive(false);
       	m_menuButton.GetComponent<IconButtonController>().SetIcon(34);
	}

	/// <summary>
	/// Builds the new-map dialog and caches its widgets. The child names must match the prefab, or
	/// Find returns null and .gameObject throws. OK and Return both lead to OnNewMapConfirmed;
	/// Cancel restores Normal UI state and destroys the panel.
	/// </summary>
	void OnNewMap()
	{
		m_activeDialogPanel = Instantiate(m_prefabNewMapPanel) as GameObject;
		// Passing false keeps the prefab's local layout under the canvas. The anchored position
		// then puts the pivot on its anchor point.
		m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
		m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        m_menuButton.GetComponent<IconButtonController>().SetIcon(34);

		var ButtonOk = m_activeDialogPanel.transform.Find("ButtonOk").gameObject;
		var ButtonCancel = m_activeDialogPanel.transform.Find("ButtonCancel").gameObject;
		m_activeDialogDropdownWidth = m_activeDialogPanel.transform.Find("DropdownWidth").gameObject;
		m_activeDialogDropdownHeight = m_activeDialogPanel.transform.Find("DropdownHeight").gameObject;
		m_activeDialogNameTextField = m_activeDialogPanel.transform.Find("NameLimitedTextField").gameObject;

		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1 );
		UIStateManager.GetInstance().SetState(UIState.Dialog);

		m_activeDialogType = DialogType.New;

		ButtonOk.GetComponent<Button>().onClick.AddListener(delegate
		{
			OnNewMapConfirmed(m_activeDialogPanel, m_activeDialogDropdownWidth, m_activeDialogDropdownHeight, m_activeDialogNameTextField);
		});
		
		ButtonCancel.GetComponent<Button>().onClick.AddListener(delegate
		{	
			UIStateManager.GetInstance().SetState(UIState.Normal);
			m_activeDialogType = DialogType.None;
			Destroy(m_activeDialogPanel);
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1 );
		});
	}

	/// <summary>
	/// Resets the managers, destroys the editor state and resets Hospital, then builds a fresh
	/// ground floor of the chosen size. After that it creates hospital data, a roof, the camera
	/// target, department buttons and sounds. The panel is destroyed last, after every read from
	/// its widgets.
	/// </summary>
	void OnNewMapConfirmed(GameObject newMapPanel, GameObject dropdownWidthObject, GameObject dropdownHeightObject, GameObject nameInputField)
	{
		UIStateManager.GetInstance().SetState(UIState.Normal);
		m_activeDialogType = DialogType.None;
		MapEditorUIController.Instance.CloseAllDraggablePanels();

		MapEditorUIController.Instance.Reset();
		NotificationManager.GetInstance().Reset();
		SoundEngine.Instance.Reset(); 
		Dropdown widthDropdown = dropdownWidthObject.GetComponent<Dropdown>();
		Dropdown heightDropdown = dropdownHeightObject.GetComponent<Dropdown>();

		DayTime.Instance.Reset();
		InsuranceManager.Instance.Reset();
		
		Debug.Log("OnNewMapConfirmed "+widthDropdown.options[widthDropdown.value] + ", " + heightDropdown.options[heightDropdown.value]);

		ProcedureManager.GetInstance().Reset();
		AmbulanceManager.Instance.Reset();
		LabProcedureManager.Instance.Reset();

		MapEditorController.sm_instance.Destroy();
		Hospital.Instance.Reset();

        //read hospital name from input field
        Hospital.Instance.m_state.m_hospitalName = nameInputField.GetComponent<InputField>().text;
		// The selected option texts are parsed as the floor size. For example, "64" and "48" give
		// a 64x48 Floor at index 0. A non-numeric option text makes Int32.Parse throw.
		MapEditorController.sm_instance.SetFloor(new Floor(new Vector2i(Int32.Parse(widthDropdown.options[widthDropdown.value].text), Int32.Parse(heightDropdown.options[heightDropdown.value].text)), 0));
		Hospital.Instance.GetCurrentFloor().CreateNew();

        MapScriptInterface.InitInstance();
        Hospital.Instance.CreateNew();
		MapEditorController.sm_instance.AddRoof();
		
		// Aims the camera at the middle of the new floor. For 64x48, Size / 2 is (32,24).
		CameraController.sm_instance.ForceTo(Hospital.Instance.GetCurrentFloor().Size / 2, Hospital.Instance.GetCurrentFloor().m_floorIndex);

		BookmarkedCharacterManager.Instance.Reset();
        
		m_departmentSelectionPanel.GetComponent<SelectDepartmentIconPanelController>().CreateButtons();
		MapEditorUIController.Instance.UpdateRoomButtons();
		HospitalManagementPanelController.Instance.UpdateDepartments();
		HospitalManagementPanelController.Instance.UpdateInsurance();
		MapEditorController.sm_instance.CreateSounds();

		Destroy(newMapPanel);
	}

	/// <summary>
	/// Opens the shared file dialog for saving and fills its list from path, with localised title
	/// and button labels. Unlike OnNewMap, it leaves m_activeDialogType to the caller.
	/// </summary>
	void OnSave(string path)
	{
		UIStateManager.GetInstance().SetState(UIState.Dialog);
		m_menuButton.GetComponent<IconButtonController>().SetIcon(34);
		
		m_activeDialogPanel = Instantiate(m_prefabSaveMapPanel) as GameObject;
		m_activeDialogPanel.GetComponentInChildren<FileList>().FillFileList(path);
		m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
		m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		var ButtonOk = m_activeDialogPanel.transform.Find("ButtonOk").gameObject;
		var ButtonCancel = m_activeDialogPanel.transform.Find("ButtonCancel").gameObject;

		var titleText = m_activeDialogPanel.transform.Find("HeadingPanel/Text").gameObject.GetComponent<Text>();
		titleText.text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE_MAP");
		ButtonOk.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_SAVE_MAP");
		ButtonCancel.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("CANCEL");

		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1 );

		ButtonOk.GetComponent<Button>().onClick.AddListener(delegate
			{
				OnSaveConfirmed(m_activeDialogPanel);                
			});
		
		ButtonCancel.GetComponent<Button>().onClick.AddListener(delegate
			{
				UIStateManager.GetInstance().SetState(UIState.Normal);
				m_activeDialogType = DialogType.None;
				Destroy(m_activeDialogPanel);
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1 );
			});
	}


	/// <summary>
	/// Writes the hospital under the typed name. A Save dialog type writes to the maps folder; any
	/// other type writes to the scenarios folder. A name with neither ending gets ".zip": "clinic"
	/// becomes "clinic.zip". GameSave then writes "clinic.xml" beside it, the XML is zipped, and
	/// the loose XML is deleted. A name ending in "xml" is saved as plain XML.
	/// </summary>
	void OnSaveConfirmed(GameObject saveMapPanel)
	{
		UIStateManager.GetInstance().SetState(UIState.Normal);

		var nameInputField = saveMapPanel.transform.Find("LimitedTextField").gameObject;

		string upperSaveFileName = nameInputField.GetComponent<InputField>().text;
		GameSave gameSave = new GameSave(Hospital.Instance);

		string directory = (m_activeDialogType == DialogType.Save) ? System.IO.Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath) : System.IO.Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_scenariosPath);

		string filename = System.IO.Path.Combine(directory, upperSaveFileName);

		if (!filename.EndsWith("xml") && !filename.EndsWith("zip"))
		{
			filename += ".zip";
		}

		if (filename.EndsWith("zip"))
		{
			string xmlFilename = filename.Replace(".zip", ".xml");

			using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
			{
				gameSave.Save(xmlFilename);

				// An empty in-archive path puts the XML at the zip root. LoadSavedGame extracts it
				// from there straight into the directory.
				zip.AddFile(xmlFilename, string.Empty);

				zip.Save(filename);

				// zip.Save has already written the archive, so the temporary XML is no longer
				// needed.
				System.IO.File.Delete(xmlFilename);
			}
		}
		else
		{
			gameSave.Save(filename);
		}

		// Analytics and the log get the name as typed, without the directory or added extension.
		AnalyticsManager.Instance.CreateEvent("core.SaveGame", "core.SaveGameFileName", upperSaveFileName);
		Debug.Log("Saved game: " + upperSaveFileName);

		Destroy(saveMapPanel);
		m_activeDialogType = DialogType.None;
	}

	/// <summary>
	/// Static, so it can be called without the menu instance. It always writes a zip into the maps
	/// folder. The name comes from the day and the truncated hour, each padded to two digits: day 7
	/// at 14.6 hours gives "autosave_D07_H14.zip". The same day and hour give the same name.
	/// </summary>
	public static void AutoSave()
	{
		UIStateManager.GetInstance().SetState(UIState.Normal);   
		GameSave gameSave = new GameSave(Hospital.Instance);

		string mapDirectory = System.IO.Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath);

		if (!System.IO.File.Exists(mapDirectory))
		{
			System.IO.Directory.CreateDirectory(mapDirectory);
		}

		string filename = "autosave_D" + DayTime.Instance.GetDay().ToString("D2") + "_H" + ((int)DayTime.Instance.GetDayTimeHours()).ToString("D2") + ".zip";

		string autosaveFile = System.IO.Path.Combine(mapDirectory, filename);

		string xmlFilename = autosaveFile.Replace(".zip", ".xml");

		using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
		{
			gameSave.Save(xmlFilename);
			zip.AddFile(xmlFilename, string.Empty);
			zip.Save(autosaveFile);

			System.IO.File.Delete(xmlFilename);
		}
		
		Debug.LogWarning("Autosaved: " + autosaveFile);
	}

	/// <summary>
	/// Reuses the save prefab as a load dialog. The name field is disabled and read-only, so it
	/// cannot be typed into; StartLoad later reads whatever text it holds. A file-list selection,
	/// OK and Return all call StartLoad.
	/// </summary>
	void OnLoad(string path)
	{	
		UIStateManager.GetInstance().SetState(UIState.Dialog);
		m_menuButton.GetComponent<IconButtonController>().SetIcon(34);
		m_activeDialogPanel = Instantiate(m_prefabSaveMapPanel) as GameObject;
		m_activeDialogPanel.GetComponentInChildren<FileList>().FillFileList(path);
		m_activeDialogPanel.transform.SetParent(m_overlayCanvas.transform, false);
		m_activeDialogPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

		var nameInputField = m_activeDialogPanel.transform.Find("LimitedTextField").gameObject;
		nameInputField.GetComponent<InputField>().enabled = false;
		nameInputField.GetComponent<InputField>().readOnly = true;
		var ButtonCancel = m_activeDialogPanel.transform.Find("ButtonCancel").gameObject;
		ButtonCancel.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("CANCEL");
		var ButtonOk = m_activeDialogPanel.transform.Find("ButtonOk").gameObject;
		ButtonOk.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_LOAD_MAP");

		var titleText = m_activeDialogPanel.transform.Find("HeadingPanel/Text").gameObject.GetComponent<Text>();
		titleText.text = StringTable.GetInstance().GetLocalizedText("MAP_EDITOR_LOAD_MAP");

		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1 );

		m_activeDialogPanel.GetComponentInChildren<FileList>().SetFileListDelegate(StartLoad);

		ButtonOk.GetComponent<Button>().onClick.AddListener(StartLoad);

		ButtonCancel.GetComponent<Button>().onClick.AddListener(delegate
		{
			UIStateManager.GetInstance().SetState(UIState.Normal);
			m_activeDialogType = DialogType.None;
			Destroy(m_activeDialogPanel);
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1 );
		});
	}

	/// <summary>
	/// Does not load. It records the name and arms the state machine, so the load runs two Update
	/// calls later. The panel stays open until OnLoadConfirmed destroys it.
	/// </summary>
	private void StartLoad()
	{
		var nameInputField = m_activeDialogPanel.transform.Find("LimitedTextField").gameObject;
		string loadFileName = nameInputField.GetComponent<InputField>().text;
		m_mapToLoad = loadFileName;
		m_loadingState = LoadingState.EnableLoadScreen;
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1 );
	}

	/// <summary>
	/// Load itself resets UI state through Destroy and clears the dialog type at its end. The reset
	/// below matters when the name is empty, because then Load returns before doing either.
	/// </summary>
	void OnLoadConfirmed(GameObject loadMapPanel)
	{
		var nameInputField = loadMapPanel.transform.Find("LimitedTextField").gameObject;
		string loadFileName = nameInputField.GetComponent<InputField>().text;

		// The scenario-configuration block at the end of Load checks this field.
		PlayerProfile.Instance.m_currentLevel = null;
		Load(loadFileName);

		Destroy(loadMapPanel);

		if (string.IsNullOrEmpty(loadFileName))
		{
			UIStateManager.GetInstance().SetState(UIState.Normal);
			m_activeDialogType = DialogType.None;
		}

		UISoundManager.sm_instance.StopTitleMusic();
	}

	/// <summary>
	/// Rebuilds the whole hospital from a save. A null or empty name returns before any teardown.
	/// Otherwise the order is: tear down the session, read the save, build the floors, validate
	/// them, reload the managers, then refresh UI and sound.
	/// </summary>
	public void Load(string loadFileName)
	{
        if (string.IsNullOrEmpty(loadFileName))
        {
            return;
        }

		AnalyticsManager.Instance.CreateEvent("core.LoadGame", "core.LoadGameFileName", loadFileName);

        Destroy();

        // LoadSavedGame returns null unless the dialog type is Load or LoadScenario. The floor
        // loop below then dereferences it, so the type must be set before calling Load.
        GameSave gameSave = LoadSavedGame(loadFileName, m_activeDialogType);

        // load first floor to get the map size, can't init currentfloor unless we set the correct new size
		int floorIndex = 0;
		int currentFloorIndex = 0;
        //Load all floors
		foreach(var newFloorData in gameSave.GetFloorPersistentData())
		{
			// Each floor takes its size from its own saved map data and its index from its
			// position in the list.
			var floor = new Floor(newFloorData.m_mapPersistentData.m_size, floorIndex);
			floor.Load(newFloorData.m_mapPersistentData, newFloorData.m_entityList);

			//Only for ground floor (!)
			if (floorIndex == 0)
			{
		        // When the save has no global entity list, the ground floor's own entity list is
		        // loaded instead.
		        if(gameSave.m_entityListGlobal != null)
		        {
		            Hospital.Instance.LoadEntities(gameSave.m_entityListGlobal);
		        }
		        else
		        {
		            Hospital.Instance.LoadEntities(gameSave.GetFloorPersistentData()[0].m_entityList);
		        }

		        // Archived patients, hiring and ambulances are all loaded against the ground
		        // floor. A missing archive list resets that manager. A missing hiring list leaves
		        // HiringManager as the earlier Destroy left it.
		        if(gameSave.m_entityListArchivedPatients != null)
		        {
		            ArchivedPatientManager.Instance.Load(gameSave.m_entityListArchivedPatients, floor);
		        }
		        else
		        {
		            ArchivedPatientManager.Instance.Reset();
		        }

				if (gameSave.m_entityListHiringManager != null)
				{
					HiringManager.Instance.Load(gameSave.m_entityListHiringManager, floor);
				}

		        AmbulanceManager.Instance.Reset();
		        if(gameSave.m_entityListAmbulances != null)
		        {
					AmbulanceManager.Instance.Load(gameSave.m_entityListAmbulances, floor);
		        }

				MapEditorController.sm_instance.SetFloor(floor);
				

				// A zero camera position counts as having no saved view. The floor index then
				// stays 0, and the camera goes to the middle of the ground floor at zoom 0.5, with
				// game speed and wall visibility left unchanged.
				if( gameSave.m_playerData.m_cameraPosition.lengthSquared() > 0 )
				{
                    currentFloorIndex = gameSave.m_playerData.m_currentFloorIndex;
                    GameTimeController.Instance.TimeMultiplier = gameSave.m_playerData.m_gameSpeed;
					CameraController.sm_instance.ForceTo(gameSave.m_playerData.m_cameraPosition, currentFloorIndex);
                    CameraController.sm_instance.SetZoomSafe(gameSave.m_playerData.m_cameraZoom);  
                    SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value = gameSave.m_playerData.m_wallVisibility;
				}
				else
				{
					CameraController.sm_instance.ForceTo(floor.Size / 2, 0);
                    CameraController.sm_instance.SetZoomSafe(0.5f);
				}

                MapScriptInterface.InitInstance();
			}
			else
			{
				// Floors after the ground floor are appended in save order.
				MapEditorController.sm_instance.AddFloor(floor, false);
			}

			floorIndex++;
		}
        
		// ValidateLoad runs only after every floor has been added.
		foreach (var floor in Hospital.Instance.m_floors)
		{
			floor.ValidateLoad();
		}
        
		// Clamps the saved floor index to the last floor: a saved index of 3 with two floors gives
		// 1.
		Hospital.Instance.m_currentFloorIndex = Math.Min(currentFloorIndex, Hospital.Instance.m_floors.Count - 1);

		// Drops any character pending hire before a fresh candidate list is generated.
		if(HiringManager.Instance.HiredCharacter != null)
		{
			HiringManager.Instance.HiredCharacter.Destroy();
			HiringManager.Instance.HiredCharacter = null;
		}

		HiringManager.Instance.GenerateAllAvailableCharacters();
        
		ProcedureManager.GetInstance().Reset();

        // Procedures load against the current floor, which was set just above.
        ProcedureManager.GetInstance().Load(gameSave.m_entityListProcedures, Hospital.Instance.GetCurrentFloor());
		
		foreach (var floor in Hospital.Instance.m_floors)
		{
			floor.Validate();

			floor.UpdateWaitingRoomData();

			floor.ConnectDoors();

			floor.ValidateAccessibility();
            floor.ValidateAccessibilityPatients();
            floor.UpdateElevatorAccessibility();

			floor.ValidateRooms();
		}

		Hospital.Instance.ValidateDepartments();

		LabProcedureManager.Instance.Reset();

		InsuranceManager.Instance.UpdateInsuranceCompanyRequirementsAndObjectives(InsuranceCheckMode.IMMEDIATE);
		
		// Lab procedures and events are reset first and then loaded only if the save has them.
		if(gameSave.m_entityListLabProcedures != null)
		{
			LabProcedureManager.Instance.Load(gameSave.m_entityListLabProcedures, Hospital.Instance.GetCurrentFloor());
		}

		GlobalScriptManager.GetInstance().Reset();
		if(gameSave.m_entityListEvents != null)
		{
			GlobalScriptManager.GetInstance().Load(gameSave.m_entityListEvents);
		}

		LogisticsUIController.Instance.ClearWorkspacePanels();
		m_departmentSelectionPanel.GetComponent<SelectDepartmentIconPanelController>().CreateButtons();
		MapEditorUIController.Instance.OnLoadConfirmed();
		HospitalManagementPanelController.Instance.UpdateDepartments();
		HospitalManagementPanelController.Instance.UpdateInsurance();

		MapEditorController.sm_instance.OnFloorChanged();

		HiringManager.Instance.m_shift = DayTime.Instance.GetShift();
		HiringManager.Instance.m_workspace = (TileObject)null;

		AmbulanceManager.Instance.UpdateFromMap();
		Hospital.Instance.GetGroundFloor().FindSpawners();

		// A single-floor save gets a roof added here.
		if (gameSave.GetFloorPersistentData().Count == 1)
		{
			MapEditorController.sm_instance.AddRoof();
		}

		m_activeDialogType = DialogType.None;
		// Clears the unloading flag that Destroy set, before sounds are created and game mode
		// starts.
		MapEditorController.sm_instance.m_unloading = false;
		MapEditorController.sm_instance.CreateSounds(); 
		GameModePanelController.Instance.OnButtonGameClicked();
		// Sound is paused when the effective speed is zero, for example multiplier 0 times UI
		// multiplier 1, or when the tutorial reports paused.
		SoundEngine.Instance.SetPaused((GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI) == 0 || TutorialController.Instance.IsPaused());

		if( PlayerProfile.Instance.m_currentLevel!= null && PlayerProfile.Instance.m_currentLevel.UseScenarioConfiguration ) 
		{
			// the scenario configuration has priority over other settings
			Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled     = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled;
            Hospital.Instance.m_state.m_hospitalConfiguration.m_freeBuilding     = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding;
            Hospital.Instance.m_state.m_hospitalConfiguration.m_unlockAll        = PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll;

            // With unlock-all, every department and its hospitalization are unlocked, along with
            // rooms and ambulances.
            if(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll)
            {
            	foreach(var department in Hospital.Instance.m_departments)
            	{
            		department.Unlock();
            		department.UnlockHospitalization();
            	}

                InsuranceManager.Instance.m_state.DEBUG_UnlockRooms();
                InsuranceManager.Instance.m_state.m_ambulancesUnlocked            = true;
            }
		}        
		
		EntityManager.GetInstance().CheckAllPointers();
	}

	/// <summary>
	/// Tears down the running session: it marks the editor as unloading, closes panels, sets the UI
	/// state to Normal and resets or destroys the managers and hospital. Load calls it before
	/// reading a save, and Update calls it before switching to the title screen. The unloading flag
	/// stays set until Load clears it.
	/// </summary>
	public void Destroy()
	{        
		MapEditorController.sm_instance.m_unloading = true;		
		MapEditorUIController.Instance.CloseAllDraggablePanels();
        MapEditorUIController.Instance.Reset();
		UIStateManager.GetInstance().SetState(UIState.Normal);
		NotificationManager.GetInstance().Reset();
		SoundEngine.Instance.Reset();
		PortraitManager.Instance.Destroy();         
		EntityManager.GetInstance().Reset();
        Hospital.Instance.Destroy();           
        HiringManager.Instance.Reset();
        MapEditorController.sm_instance.Destroy();
        Hospital.Instance.Destroy();
        Hospital.Instance.Reset();
		BookmarkedCharacterManager.Instance.Reset();
		TutorialController.Instance.Reset();
	}

	/// <summary>
	/// Picks the folder by dialog type, as OnSaveConfirmed does, and returns null for any other
	/// type. For a zip, entries are extracted into that folder with overwriting, and entries that
	/// resolve outside it are skipped. The XML read is the zip name with ".xml", so "clinic.zip"
	/// must contain "clinic.xml" at its root; it is deleted after reading. Other names are read
	/// directly.
	/// </summary>
	private static GameSave LoadSavedGame(string loadFileName, DialogType dialogType)
	{
		GameSave gameSave = null;

		if (dialogType == DialogType.Load || dialogType == DialogType.LoadScenario)
		{
			string directory = (dialogType == DialogType.Load) ? System.IO.Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath) : System.IO.Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_scenariosPath);
			string filename = System.IO.Path.Combine(directory, loadFileName);

			if (filename.EndsWith(".zip"))
			{
				string xmlFilename = filename.Replace(".zip", ".xml");

				using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(filename))
				{
					foreach (Ionic.Zip.ZipEntry zipEntryToExtract in zip)
					{
						if (!IsInsideDirectory(directory, zipEntryToExtract.FileName))
						{
							continue;
						}

						zipEntryToExtract.Extract(directory, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
					}

					gameSave = GameSave.Load(xmlFilename);

					System.IO.File.Delete(xmlFilename);
				}
			}
			else
			{
				gameSave = GameSave.Load(filename);
			}
		}

		return gameSave;
	}

	/// <summary>
	/// Adds a trailing separator to the base so that a folder "maps" does not match a sibling
	/// "maps2". GetFullPath collapses ".." in the entry, so "../x.xml" resolves outside the base
	/// and returns false, while "clinic.xml" returns true. The comparison is ordinal and
	/// case-sensitive.
	/// </summary>
	private static bool IsInsideDirectory(string directory, string entryName)
	{
		string basePath = System.IO.Path.GetFullPath(directory);
		if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
		{
			basePath += System.IO.Path.DirectorySeparatorChar;
		}

		string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(basePath, entryName));
		return fullPath.StartsWith(basePath, StringComparison.Ordinal);
	}
}
