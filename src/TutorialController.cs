/*
 * Shows and hides tutorial overlays (covers, arrows, blocks and panels) on the game UI, and
 * records each element's visibility in a state object so the layout can be rebuilt from it. A
 * single reachable instance maps each TutorialUIElements key to a scene object. Each frame, Update
 * rebuilds the objective and event cards when their counts change and refreshes their text, icons
 * and positions. It then advances the word-by-word reveal of the scripted message and the paged
 * in-game tutorial box. Awake must run before anything else, because it creates the state, the
 * card lists and the key-to-object map, and wires the buttons; Reset and SetPersistentData replace
 * the state and reapply it through UpdateUI.
 */
using UnityEngine;
using GLib;
using System.Collections.Generic;
using UnityEngine.UI;

public class TutorialController : MonoBehaviour
{
	/// <summary>
	/// Replaced in Awake, Reset and SetPersistentData. Every visibility change, the current
	/// scripted message, the in-game tutorial page and the pause flag are written here, so UpdateUI
	/// can restore the whole overlay from this object alone.
	/// </summary>
	public TutorialControllerPersistentData m_state;
	/// <summary>
	/// Scene objects assigned in the inspector. Those added in FillUIElements are reached through
	/// their TutorialUIElements key. A field left unassigned is stored as null, so showing or
	/// hiding it only logs a warning.
	/// </summary>
	public GameObject m_standardUIGameTimePanel;
	public GameObject m_standardUIGameModePanel;
	public GameObject m_eventsAndObjectives;
	public GameObject m_schedules;
	public GameObject m_blockLogisticsMode;
	public GameObject m_coverSelectDepartment;
	public GameObject m_coverHMdepartment;
	public GameObject m_coverInsurance;
	public GameObject m_coverAmbulance;
	public GameObject m_coverBudget;
	public GameObject m_coverStatisctics;
	public GameObject m_coverNightTime;
	public GameObject m_highlightGameMode;
	public GameObject m_arrowTimeManipulation;
	public GameObject m_arrowBookMark;
	public GameObject m_arrowLogisticsMode;
	public GameObject m_arrowHMdepartment;
	public GameObject m_arrowInsurance;
	public GameObject m_arrowAmbulance;
	public GameObject m_arrowBudget;
	public GameObject m_arrowStatictics;
	public GameObject m_arrowNightTime;
	public GameObject m_arrowSchedule;
	public GameObject m_arrowObjectives;
	public GameObject m_benchmarkPanel;
	public GameObject m_coverMainPanelCategories;
	public GameObject m_coverWallsConfiguration;
	public GameObject m_arrowWallsConfiguration;
	public GameObject m_arrowSwitchDepartment;
	public GameObject m_arrowIngameTutorial;
	public GameObject m_arrowIngameTutorialHiring;
	//ARROWS for hospital building panel
	public GameObject m_coverSelectEmergency;
	public GameObject m_coverSelectRadilogy;
	public GameObject m_coverSelectICU;
	public GameObject m_coverSelectGS;
	public GameObject m_coverSelectDepartmenRest;
	public GameObject m_coverHiringCard;
	public GameObject m_coverHospitalManagementCard;
	public GameObject m_coverStaffCard;

	public GameObject m_arrowSwitchToGS;

	public GameObject m_arrowBuildingMode;
	public GameObject m_arrowFoundationTools;
	public GameObject m_arrowBuildingFoundation;
	public GameObject m_arrowConstructionTools;
	public GameObject m_arrowWalls;
	public GameObject m_arrowPrefabs;
	public GameObject m_arrowMaterial;
	public GameObject m_arrowWindoors;
	public GameObject m_arrowObjects;
	public GameObject m_arrowDecorations;
	public GameObject m_arrowDecals;
	public GameObject m_arrowAmbulanceBuilding;
	public GameObject m_arrowElevator;
	public GameObject m_arrowPrefabsPlace;
	public GameObject m_arrowSavedPrefabs;
	public GameObject m_arrowPrefabsControl;

	// Select DEPARTMENTS
	public GameObject m_coverChiefSelect;
	public GameObject m_coverCertainty;
	public GameObject m_coverRoomPanel;
	public GameObject m_blockRoomPanel;
	public GameObject m_coverCardHMdepartment;
	public GameObject m_coverCardInsurance;
	public GameObject m_coverCardAmbulance;
	public GameObject m_coverCardBudget;
	public GameObject m_coverCardStatistics;
	public GameObject m_arrowSelectDepartment;
	public GameObject m_coverDepValidation;
	public GameObject m_coverDepButtons;
	public GameObject m_arrowAddDoctor;
	public GameObject m_coverAddDoctor;
	public GameObject m_coverHireStaff;
	public GameObject m_arrowHiringAgency;
	public GameObject m_arrowHiringProfesion;
	public GameObject m_arrowHiringSelection;

	public GameObject m_coverLevels;
	public GameObject m_coverSkills;
	public GameObject m_coverSpecializations;
	public GameObject m_coverStaffStatistics;
	public GameObject m_coverPatientsPanel;
	public GameObject m_coverRolesPanel;
	public GameObject m_blockSendHomeEmployee;

	public GameObject m_coverHospitalManagementButtons;
	public GameObject m_coverClinicManagement;
	public GameObject m_coverClinicManagementHiring;
	public GameObject m_coverHospitalizationManagement;
	public GameObject m_arrowMandatoryRooms;
	public GameObject m_arrowMandatoryRoomsHospitalization;
	public GameObject m_arrowChief;
	public GameObject m_arrowCertainty;
	public GameObject m_arrowTables;
	public GameObject m_arrowCloseDepartement;
	public GameObject m_arrowCheckers;
	public GameObject m_arrowContract;
	public GameObject m_arrowInsurancePayment;
	public GameObject m_arrowInsuranceIntake;
	public GameObject m_arrowPrestige;
	public GameObject m_arrowPrestigeDepartement;
	public GameObject m_coverClinicStaff;

	public GameObject m_coverBlockClosingDepartmentManagement;
	public GameObject m_coverBlockClosingDepartment;
	public GameObject m_coverBlockClosingAmbulance;
	public GameObject m_coverBlockClosingAmbulanceChallenge;
	public GameObject m_coverBlockClosingInsurance;
	public GameObject m_coverBlockBankMoney;
	public GameObject m_coverBlockRoomControl;
	
	public GameObject m_blockChangeDepartment;

	public GameObject m_coverDiagnoses;
	public GameObject m_blockSendHome;
	public GameObject m_coverBlockDiagnoses;

	public GameObject m_coverBlockPlayersControl;
	public GameObject m_coverSymptoms;
	public GameObject m_coverControl;
	public GameObject m_coverExaminations;
	public GameObject m_coverTreatments;
	public GameObject m_coverNeeds;

	public GameObject m_arrowPortrait;
	public GameObject m_arrowLastSelected;
	public GameObject m_arrowPlayersControl;   
	public GameObject m_arrowChangeDepartment;
	public GameObject m_arrowSatisfaction;

	public GameObject m_tutorialTextBox;
	public GameObject m_tutorialTextBoxNextButton;
	public GameObject m_tutorialTextBoxIcon;
	public GameObject m_tutorialTextBoxPortrait;
	public GameObject m_tutorialTextBoxName;

	public GameObject m_ingameTutorialTextBox;
	public GameObject m_ingameTutorialTextBoxNextButton;
	public GameObject m_ingameTutorialTextBoxPreviousButton;
	public GameObject m_ingameTutorialTextBoxIcon;
	public GameObject m_ingameTutorialTextBoxCloseButton;

	public GameObject m_patientsTable;

	public GameObject m_eventsPanel;
	public GameObject m_eventPanelPrefab;
	/// <summary>
	/// One card per GameDBEvent entry, in the same order as the database array. Update writes card
	/// i from eventsList[i], and each click handler looks up its event by the same index.
	/// </summary>
	private List<GameObject> m_eventsPanels;
	
	public GameObject m_objectivesPanel;
	public GameObject m_objectivePanelPrefab;
	/// <summary>
	/// Script objectives come first and insurance objectives after them, so insurance objective i
	/// lives at index i + totalObjectiveCount.
	/// </summary>
	private List<GameObject> m_objectivePanels;

	/// <summary>
	/// Set in Awake; Instance returns null before that.
	/// </summary>
	private static TutorialController sm_instance;

	/// <summary>
	/// Only the keys added here are walked by UpdateUI. Show, Hide, Get and ChangeIElementColor use
	/// the dictionary indexer, so passing a key that was never added throws KeyNotFoundException
	/// rather than logging the warning.
	/// </summary>
	private Dictionary<TutorialUIElements, GameObject> m_uiElements;

	public GameObject m_buttonTutorial;
	public GameObject m_ingameTutorialListPanel;

	/// <summary>
	/// Localized text with the b, i and u tags removed, so a prefix cut by Substring never carries
	/// a half-open rich-text tag. The formatted text is shown only once the reveal has finished.
	/// </summary>
	private string m_unformattedTutorialText;
	/// <summary>
	/// Number of characters the reveal counter grows by each frame. For example, a 120-character
	/// message becomes the full formatted text on the 24th frame, when the counter reaches 120 and
	/// is no longer below the length.
	/// </summary>
	private const int TEXT_SPEED = 5;

	public TutorialController()
	{

	}
	/// <summary>
	/// Stores each field's current reference under its key, so it must run after the serialized
	/// fields are set; Awake calls it for that reason. Writing a key that is already present just
	/// replaces its value.
	/// </summary>
	private void FillUIElements()
	{
		m_uiElements = new Dictionary<TutorialUIElements, GameObject>();

			m_uiElements[TutorialUIElements.CoverNightTime] = m_coverNightTime;
			m_uiElements[TutorialUIElements.BlockLogisitcsMode] = m_blockLogisticsMode;
			m_uiElements[TutorialUIElements.HighlightGameMode] = m_highlightGameMode;
			m_uiElements[TutorialUIElements.CoverSelectDepartment] = m_coverSelectDepartment;
			m_uiElements[TutorialUIElements.StandardUIGameTimePanel] = m_standardUIGameTimePanel;
			m_uiElements[TutorialUIElements.StandardUIGameModePanel] = m_standardUIGameModePanel;
			m_uiElements[TutorialUIElements.Schedules] = m_schedules;
			m_uiElements[TutorialUIElements.EventsAndObjectives] = m_eventsAndObjectives;
			m_uiElements[TutorialUIElements.CoverHMdepartment] = m_coverHMdepartment;
			m_uiElements[TutorialUIElements.CoverInsurance] = m_coverInsurance;
			m_uiElements[TutorialUIElements.CoverAmbulance] = m_coverAmbulance;
			m_uiElements[TutorialUIElements.CoverBudget] = m_coverBudget;
			m_uiElements[TutorialUIElements.CoverStatistics] = m_coverStatisctics;
			m_uiElements[TutorialUIElements.CoverInsurance] = m_coverInsurance;

		// ARROWS
			m_uiElements[TutorialUIElements.ArrowTimeManipulation] = m_arrowTimeManipulation;
			m_uiElements[TutorialUIElements.ArrowBookMark] = m_arrowBookMark;
			m_uiElements[TutorialUIElements.ArrowLogisticsMode] = m_arrowLogisticsMode;
			m_uiElements[TutorialUIElements.ArrowSelectDepartment] = m_arrowSelectDepartment;
			m_uiElements[TutorialUIElements.ArrowInsurance] = m_arrowInsurance;
			m_uiElements[TutorialUIElements.ArrowNightTime] = m_arrowNightTime;
			m_uiElements[TutorialUIElements.ArrowHMdepartment] = m_arrowHMdepartment;
			m_uiElements[TutorialUIElements.ArrowAmbulance] = m_arrowAmbulance;
			m_uiElements[TutorialUIElements.ArrowBudget] = m_arrowBudget;
			m_uiElements[TutorialUIElements.ArrowStatictics] = m_arrowStatictics;
			m_uiElements[TutorialUIElements.ArrowSchedule] = m_arrowSchedule;
			m_uiElements[TutorialUIElements.ArrowSObjective] = m_arrowObjectives;
			m_uiElements[TutorialUIElements.BenchmarkPanel] = m_benchmarkPanel;
			m_uiElements[TutorialUIElements.CoverMainPanelCategories] = m_coverMainPanelCategories;
			m_uiElements[TutorialUIElements.CoverWallsConfiguration] = m_coverWallsConfiguration;
			m_uiElements[TutorialUIElements.ArrowWallsConfiguration] = m_arrowWallsConfiguration;
			m_uiElements[TutorialUIElements.ArrowSwitchDepartment] = m_arrowSwitchDepartment;
			m_uiElements[TutorialUIElements.ArrowIngameTutorial] = m_arrowIngameTutorial;
			m_uiElements[TutorialUIElements.ArrowIngameTutorialHiring] = m_arrowIngameTutorialHiring;

		//ARROWS for hospital building panel
			m_uiElements[TutorialUIElements.CoverSelectEmergency] = m_coverSelectEmergency;
			m_uiElements[TutorialUIElements.CoverSelectRadiology] = m_coverSelectRadilogy;
			m_uiElements[TutorialUIElements.CoverSelectICU] = m_coverSelectICU;
			m_uiElements[TutorialUIElements.CoverSelectGS] = m_coverSelectGS;
			m_uiElements[TutorialUIElements.CoverSelectDepartmentRest] = m_coverSelectDepartmenRest;
			m_uiElements[TutorialUIElements.CoverHiringCard] = m_coverHiringCard;
			m_uiElements[TutorialUIElements.CoverHospitalManagementCard] = m_coverHospitalManagementCard;
			m_uiElements[TutorialUIElements.CoverStaffCard] = m_coverStaffCard;
		
			m_uiElements[TutorialUIElements.ArrowSwitchToGS] = m_arrowSwitchToGS;

			m_uiElements[TutorialUIElements.ArrowBuildingMode] = m_arrowBuildingMode;
			m_uiElements[TutorialUIElements.ArrowFoundationTools] = m_arrowFoundationTools;
			m_uiElements[TutorialUIElements.ArrowBuildingFoundation] = m_arrowBuildingFoundation;
			m_uiElements[TutorialUIElements.ArrowConstructionTools] = m_arrowConstructionTools;
			m_uiElements[TutorialUIElements.ArrowWalls] = m_arrowWalls;
			m_uiElements[TutorialUIElements.ArrowPrefabs] = m_arrowPrefabs;
			m_uiElements[TutorialUIElements.ArrowMaterial] = m_arrowMaterial;
			m_uiElements[TutorialUIElements.ArrowWindoors] = m_arrowWindoors;
			m_uiElements[TutorialUIElements.ArrowObjects] = m_arrowObjects;
			m_uiElements[TutorialUIElements.ArrowDecorations] = m_arrowDecorations;
			m_uiElements[TutorialUIElements.ArrowDecals] = m_arrowDecals;
			m_uiElements[TutorialUIElements.ArrowAmbulanceBuilding] = m_arrowAmbulanceBuilding;
			m_uiElements[TutorialUIElements.ArrowElevator] = m_arrowElevator;
			m_uiElements[TutorialUIElements.ArrowPrefabsPlace] = m_arrowPrefabsPlace;
			m_uiElements[TutorialUIElements.ArrowSavedPrefabs] = m_arrowSavedPrefabs;
			m_uiElements[TutorialUIElements.ArrowPrefabsControl] = m_arrowPrefabsControl;

		// Select DEPARTMENTS
			m_uiElements[TutorialUIElements.CoverChiefSelect] = m_coverChiefSelect;
			m_uiElements[TutorialUIElements.CoverCertainty] = m_coverCertainty;
			m_uiElements[TutorialUIElements.CoverStaffStatistics] = m_coverStaffStatistics;
			m_uiElements[TutorialUIElements.CoverPatientsPanel] = m_coverPatientsPanel;
			m_uiElements[TutorialUIElements.CoverRoomPanel] = m_coverRoomPanel;
			m_uiElements[TutorialUIElements.BlockRoomPanel] = m_blockRoomPanel;

			m_uiElements[TutorialUIElements.CoverCardHMdepartment] = m_coverCardHMdepartment;
			m_uiElements[TutorialUIElements.CoverCardInsurance] = m_coverCardInsurance;
			m_uiElements[TutorialUIElements.CoverCardAmbulance] = m_coverCardAmbulance;
			m_uiElements[TutorialUIElements.CoverCardBudget] = m_coverCardBudget;
			m_uiElements[TutorialUIElements.CoverCardStatistics] = m_coverCardStatistics;
			m_uiElements[TutorialUIElements.CoverDepValidation] = m_coverDepValidation;
			m_uiElements[TutorialUIElements.CoverDepButtons] = m_coverDepButtons;

			m_uiElements[TutorialUIElements.ArrowAddDoctor] = m_arrowAddDoctor;
			m_uiElements[TutorialUIElements.CoverAddDoctor] = m_coverAddDoctor;
			m_uiElements[TutorialUIElements.CoverHireStaff] = m_coverHireStaff;
			m_uiElements[TutorialUIElements.ArrowHiringAgency] = m_arrowHiringAgency;
			m_uiElements[TutorialUIElements.ArrowHiringProfesion] = m_arrowHiringProfesion;
			m_uiElements[TutorialUIElements.ArrowHiringSelection] = m_arrowHiringSelection;

			m_uiElements[TutorialUIElements.CoverHospitalManagementButtons] = m_coverHospitalManagementButtons;
			m_uiElements[TutorialUIElements.CoverClinicManagement] = m_coverClinicManagement;
			m_uiElements[TutorialUIElements.CoverClinicManagementHiring] = m_coverClinicManagementHiring;
			m_uiElements[TutorialUIElements.CoverHospitalizationManagement] = m_coverHospitalizationManagement;
			m_uiElements[TutorialUIElements.ArrowMandatoryRooms] = m_arrowMandatoryRooms ;
			m_uiElements[TutorialUIElements.ArrowMandatoryRoomsHospitalization] = m_arrowMandatoryRoomsHospitalization ;
			m_uiElements[TutorialUIElements.ArrowChief] = m_arrowChief;
			m_uiElements[TutorialUIElements.ArrowCertainty] = m_arrowCertainty;
			m_uiElements[TutorialUIElements.ArrowTables] = m_arrowTables;
			m_uiElements[TutorialUIElements.ArrowCloseDepartement] = m_arrowCloseDepartement;
			m_uiElements[TutorialUIElements.ArrowCheckers] = m_arrowCheckers;
			m_uiElements[TutorialUIElements.ArrowContract] = m_arrowContract;
			m_uiElements[TutorialUIElements.ArrowInsurancePayment] = m_arrowInsurancePayment;
			m_uiElements[TutorialUIElements.ArrowInsuranceIntake] = m_arrowInsuranceIntake;
			m_uiElements[TutorialUIElements.ArrowPrestige] = m_arrowPrestige;
			m_uiElements[TutorialUIElements.ArrowPrestigeDepartement] = m_arrowPrestigeDepartement;
			m_uiElements[TutorialUIElements.CoverClinicStaff] = m_coverClinicStaff;

			m_uiElements[TutorialUIElements.CoverBlockClosingDepartmentManagement] = m_coverBlockClosingDepartmentManagement;
			m_uiElements[TutorialUIElements.CoverBlockClosingDepartment] = m_coverBlockClosingDepartment;
			m_uiElements[TutorialUIElements.CoverBlockClosingInsurance] = m_coverBlockClosingInsurance;
			m_uiElements[TutorialUIElements.CoverBlockClosingAmbulance] = m_coverBlockClosingAmbulance;
			m_uiElements[TutorialUIElements.CoverBlockClosingAmbulanceChallenge] = m_coverBlockClosingAmbulanceChallenge;
			m_uiElements[TutorialUIElements.CoverBlockBankMoney] = m_coverBlockBankMoney;
			m_uiElements[TutorialUIElements.CoverBlockRoomControl] = m_coverBlockRoomControl;

			m_uiElements[TutorialUIElements.CoverLevels] = m_coverLevels;
			m_uiElements[TutorialUIElements.CoverSkills] = m_coverSkills;
			m_uiElements[TutorialUIElements.CoverSpecializations] = m_coverSpecializations;
			m_uiElements[TutorialUIElements.CoverRolesPanel] = m_coverRolesPanel;
			m_uiElements[TutorialUIElements.BlockSendHomeButtonEmployee] = m_blockSendHomeEmployee;

			m_uiElements[TutorialUIElements.BlockChangeDepartment] = m_blockChangeDepartment;
			m_uiElements[TutorialUIElements.BlockSendHomeButton] = m_blockSendHome;
			
			m_uiElements[TutorialUIElements.BlockPlayersControl] = m_coverBlockPlayersControl;
			
			m_uiElements[TutorialUIElements.BlockPatientCardDiagnoses] = m_coverBlockDiagnoses;
			m_uiElements[TutorialUIElements.CoverPatientCardDiagnoses] = m_coverDiagnoses;
			m_uiElements[TutorialUIElements.CoverPatientControl] = m_coverControl;
			m_uiElements[TutorialUIElements.CoverPatientCardSymptoms] = m_coverSymptoms;
			m_uiElements[TutorialUIElements.CoverPatientCardExaminations] = m_coverExaminations;
			m_uiElements[TutorialUIElements.CoverPatientCardTreatments] = m_coverTreatments;
			m_uiElements[TutorialUIElements.CoverPatientCardNeeds] = m_coverNeeds;

			m_uiElements[TutorialUIElements.ArrowPortrait] = m_arrowPortrait;
			m_uiElements[TutorialUIElements.ArrowLastSelected] = m_arrowLastSelected;
			m_uiElements[TutorialUIElements.ArrowPlayersControl] = m_arrowPlayersControl;
			m_uiElements[TutorialUIElements.ArrowChangeDepartment] = m_arrowChangeDepartment;
			m_uiElements[TutorialUIElements.ArrowSatisfaction] = m_arrowSatisfaction;
	}

	/// <summary>
	/// Null until an instance has run Awake.
	/// </summary>
	public static TutorialController Instance
	{
		get
		{
			return sm_instance;
		}
	}

	private void Awake()
	{
		// A second controller destroys the earlier component at once, so Instance always points at
		// the newest one.
		if (sm_instance != null)
			DestroyImmediate(sm_instance);

		sm_instance = this;

		m_objectivePanels = new List<GameObject>();
		m_eventsPanels = new List<GameObject>();

		// A fresh state for a new session; a loaded game swaps it out through SetPersistentData.
		m_state = new TutorialControllerPersistentData();

		FillUIElements();

		// Next on the scripted box only hides the object and broadcasts TUTORIAL_CLICKED_NEXT.
		// m_currentMessageLocID stays set, so the reveal keeps writing into the hidden box, and a
		// later UpdateUI reopens it unless HideTextBox was called.
		m_tutorialTextBoxNextButton.GetComponentInChildren<Button>().onClick.AddListener(delegate ()
		{
			UISoundManager.sm_instance.Beep(1.0f);
			m_tutorialTextBox.SetActive(false);
			Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent {m_eventType = Solrelix.GlobalEventType.TUTORIAL_CLICKED_NEXT});

		});

		// Reads activeSelf before toggling. An open list gets icon index 273 and then closes. A
		// closed list first broadcasts GAME_MODE_INGAME_TUTORIAL_CLICKED, then gets icon index 272
		// and opens.
		m_buttonTutorial.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
		{
			if(m_ingameTutorialListPanel.activeSelf)
			{
				m_buttonTutorial.GetComponent<IconButtonController>().SetIcon(273);
			}
			else
			{
				Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent {m_eventType = Solrelix.GlobalEventType.GAME_MODE_INGAME_TUTORIAL_CLICKED});
				m_buttonTutorial.GetComponent<IconButtonController>().SetIcon(272);
			}


			m_ingameTutorialListPanel.SetActive(!m_ingameTutorialListPanel.activeSelf);
		});

		// HideCurrentElement has to run before the tutorial is cleared, because it reads the
		// current page to know which element to hide. Clearing the tutorial makes
		// UpdateIngameTutorialUI deactivate the box on the next frame.
		m_ingameTutorialTextBoxCloseButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
		{
			this.HideCurrentElement();
			m_state.m_ingameTutorial = null;
			m_state.m_ingameTutorialPage = 0;
		});

		// The old page's highlight is hidden before the index moves, otherwise it would stay
		// visible. For example, with 3 pages, Next on page 2 gives 3 ≥ 3, so the tutorial is
		// cleared and the page is reset to 0.
		m_ingameTutorialTextBoxNextButton.GetComponent<Button>().onClick.AddListener(delegate ()
		{

			if(m_state.m_ingameTutorial != null)
			{
				this.HideCurrentElement();
				m_state.m_ingameTutorialPage ++;
				if(m_state.m_ingameTutorialPage >= m_state.m_ingameTutorial.Entry.Pages.Length)
				{
					m_state.m_ingameTutorial = null;
					m_state.m_ingameTutorialPage = 0;
				}
			}
		});
		// Clamps the page at 0. UpdateIngameTutorialUI also hides this button on page 0.
		m_ingameTutorialTextBoxPreviousButton.GetComponent<Button>().onClick.AddListener(delegate ()
		{

			if(m_state.m_ingameTutorial != null)
			{
				this.HideCurrentElement();
				m_state.m_ingameTutorialPage --;
				if(m_state.m_ingameTutorialPage < 0)
				{
					m_state.m_ingameTutorialPage = 0;
				}
			}
		});
	}

	/// <summary>
	/// Does nothing until the database is loaded, since the event list and the event cards come
	/// from it.
	/// </summary>
	public void Update()
	{
		if (!Database.Instance.Loaded)
		{
			return;
		}

		int totalObjectiveCount = Solrelix.GlobalScriptManager.GetInstance().GetTotalObjectiveCount();
		int insuranceObjectiveCount = Solrelix.InsuranceManager.Instance.GetActiveObjectiveCount();
		GameDBEvent[] eventsList = Database.Instance.GetEntries<GameDBEvent>();

		// Cards are destroyed and recreated only when the combined count changes; their contents
		// are refreshed every frame further down. For example, 2 script objectives and 1 insurance
		// objective give 3 cards, and only i = 2 is created with fromInsurance true.
		if (totalObjectiveCount + insuranceObjectiveCount != m_objectivePanels.Count)
		{
			foreach (GameObject gameObject in m_objectivePanels)
			{
				UnityEngine.Object.DestroyImmediate(gameObject);
			}
			m_objectivePanels.Clear();
			int addedIndex = 0;
			for (int i = 0; i < totalObjectiveCount + insuranceObjectiveCount; ++i)
			{
				CreateObjectivePanel(addedIndex, i >= totalObjectiveCount);
				addedIndex++;
			}
		}

		// Events
		bool hospitalComplete = Solrelix.Hospital.Instance.CheckCompleteHospitalization();
		// False when no DayTime instance exists. Otherwise true only for hours strictly above 8
		// and below 15, so 8 and 15 themselves count as outside the daytime window.
		bool dayTime = Solrelix.DayTime.Instance != null && Solrelix.DayTime.Instance.GetDayTimeHours() > 8 && Solrelix.DayTime.Instance.GetDayTimeHours() < 15;
		
		// A null list leaves the existing cards untouched. A matching count skips the rebuild,
		// even if the entries themselves have changed.
		if (eventsList != null && eventsList.Length != m_eventsPanels.Count)
		{
			foreach (GameObject gameObject in m_eventsPanels)
			{
				UnityEngine.Object.DestroyImmediate(gameObject);
			}
			m_eventsPanels.Clear();
			int addedIndex = 0;
			for (int i = 0; i < eventsList.Length; ++i)
			{
				CreateEventPanel(addedIndex);
				addedIndex++;
			}
		}

		// The events bar needs the EventsAndObjectives entry to be visible, the UI level to be
		// below HIDDEN, and one of the two game view modes. SetPersistentData adds that entry to
		// loaded states that lack it.
		m_eventsPanel.SetActive(m_state.m_uiElementsVisible[TutorialUIElements.EventsAndObjectives] && GameModePanelController.Instance.m_UILevel < GameModeUILevel.HIDDEN && (ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS));
		if (eventsList != null)
		{
			for (int i = 0; i < eventsList.Length; i ++)
			{
				GameDBEvent gameDBEvent = eventsList[i];
				// The countdown shows the remaining time of the script currently running for this
				// event, and is blank when there is none.
				Solrelix.GlobalScript eventScript = Solrelix.GlobalScriptManager.GetInstance().GetScriptForEvent(eventsList[i]);
				Text textComp = m_eventsPanels[i].GetComponentInChildren<Text>();
				if(eventScript != null)
				{
					textComp.text = GetTimeText(eventScript);
				}
				else
				{
					textComp.text = string.Empty;
				}
				
				// Icon index 209 with the unlock tooltip appears when hospitalization is
				// incomplete, or when a day-only event is outside daytime. Otherwise every card
				// shows its own event icon while GetEventCount is zero, and icon index 382 when it
				// is not. The click handler in CreateEventPanel applies the same hospital and
				// daytime conditions, but tests m_scriptEntities.Count instead.
				if(!hospitalComplete || (eventsList[i].OnlyDay && !dayTime))
				{
					m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetIcon(209);
					m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_EVENTS_UNLOCK");
				}
				else 
				{
					if(Solrelix.GlobalScriptManager.GetInstance().GetEventCount() == 0)
					{
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetIcon(gameDBEvent.IconIndex);
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetTextLocID(gameDBEvent.DatabaseID.ToString());
					}
					else
					{
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetIcon(382);
						m_eventsPanels[i].GetComponentInChildren<IconButtonController>().SetTextLocID(gameDBEvent.DatabaseID.ToString());
					}
				}

				
			}
		}
		
		// Set objectives pos
		m_objectivesPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_objectivesPanel.GetComponent<RectTransform>().anchoredPosition.x, -200f);

		// Objectives

		m_objectivesPanel.SetActive(m_state.m_uiElementsVisible[TutorialUIElements.EventsAndObjectives] && (totalObjectiveCount + insuranceObjectiveCount) > 0 && GameModePanelController.Instance.m_UILevel < GameModeUILevel.HIDDEN && (ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS));
		// Script objective cards are stacked 48 units apart; for example, i = 2 sits at y = -96.
		// The icon index is 186 when the objective is completed and 32 otherwise. These positions
		// override the ones set in CreateObjectivePanel.
		for (int i = 0; i < totalObjectiveCount; ++i)
		{
			Solrelix.GlobalScriptObjective objective = Solrelix.GlobalScriptManager.GetInstance().GetObjective(i);
			Text textComp = m_objectivePanels[i].GetComponentInChildren<Text>();
			textComp.text = objective.GetText() + "\n" + objective.GetProgressPercent() + "%";
			m_objectivePanels[i].GetComponentInChildren<IconController>().SetIcon(objective.IsCompleted() ? 186 : 32);
			m_objectivePanels[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -48 * i);
		}
		// Insurance cards continue the same stack with an extra 24-unit drop. With 2 script
		// objectives, insurance card 0 sits at -48 × 2 - 24 = -120. The icon is the company's icon
		// index plus 3.
		for (int i = 0; i < insuranceObjectiveCount; ++i)
		{
			GameDBInsuranceCompanyRequirement objective = Solrelix.InsuranceManager.Instance.GetObjectiveRequirement(i);
			Text textComp = m_objectivePanels[i + totalObjectiveCount].GetComponentInChildren<Text>();
			textComp.text = Solrelix.InsuranceCompany.GetRequirementLocalizedText(objective);
			m_objectivePanels[i + totalObjectiveCount].GetComponentInChildren<IconController>().SetIcon(Solrelix.InsuranceManager.Instance.GetInsuranceCompanyIcon(i) + 3);
			m_objectivePanels[i + totalObjectiveCount].GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -48 * (i + totalObjectiveCount) - 24);
		}

		// The scripted message is refreshed first, then the in-game tutorial box.
		UpdateScriptedTutorialMessage();
		UpdateIngameTutorialUI();

	}

	/// <summary>
	/// Runs only while a scripted message is set. The counter grows by TEXT_SPEED each frame, and
	/// the box shows a prefix of the stripped text until the counter reaches its length.
	/// </summary>
	private void UpdateScriptedTutorialMessage()
	{
		if(!string.IsNullOrEmpty(m_state.m_currentMessageLocID))
		{
			m_state.m_currentMessageCharacterCounter += TEXT_SPEED;

			// The cut is extended to the next space at or after the counter, so words are never
			// split. For "Build a ward now" (16 characters): counter 5 shows "Build", counter 10
			// shows "Build a ward" (the next space is at 12), counter 15 finds no space and shows
			// all 16 characters, and counter 20 moves to the branch below.
			if(m_unformattedTutorialText.Length > m_state.m_currentMessageCharacterCounter)
			{
				int aux = System.Math.Min(m_unformattedTutorialText.Length, m_state.m_currentMessageCharacterCounter);
				int finalPos = m_unformattedTutorialText.IndexOf(" ", aux);
				m_tutorialTextBox.GetComponentInChildren<Text>().text = m_unformattedTutorialText.Substring(0, finalPos != -1 ? finalPos : m_unformattedTutorialText.Length);
			}
			else
			{
				// Once the reveal is done, the full localized text, with markup and the optional
				// parameter, is rewritten every frame.
				if(string.IsNullOrEmpty(m_state.m_currentMessageParameter))
				{
					m_tutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_state.m_currentMessageLocID);
				}
				else
				{
					m_tutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_state.m_currentMessageLocID, m_state.m_currentMessageParameter);
				}

				
			}
		}
	}

	/// <summary>
	/// The box is active exactly while a tutorial is selected. Its contents are rebuilt every frame
	/// from the current page.
	/// </summary>
	private void UpdateIngameTutorialUI()
	{
		m_ingameTutorialTextBox.SetActive(m_state.m_ingameTutorial != null);

		if(m_state.m_ingameTutorial != null)
		{
			// While the hiring tutorial is open, this event is broadcast on every frame, not just
			// once.
			if(m_state.m_ingameTutorial.Entry.DatabaseID.ToString() == "INGAME_TUTORIAL_HIRING")
			{
				Solrelix.GlobalEventManager.Instance.OnGlobalEvent(new Solrelix.GlobalEvent {m_eventType = Solrelix.GlobalEventType.GAME_MODE_INGAME_TUTORIAL_HIRING_CLICKED});
			}
			
			int totalPages = m_state.m_ingameTutorial.Entry.Pages.Length;
			// Next and Previous keep the page within 0 to Length - 1; reaching Length clears the
			// tutorial instead.
			GameDBIngameTutorialPage page = m_state.m_ingameTutorial.Entry.Pages[m_state.m_ingameTutorialPage];

			m_ingameTutorialTextBoxIcon.GetComponent<IconController>().SetIcon(page.IconIndex);
			m_ingameTutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(page.TextLocID);

			// TutorialUIItemID must be the exact name of a TutorialUIElements value, or Enum.Parse
			// throws. Pages meant to highlight nothing use None.
			TutorialUIElements item = (TutorialUIElements)System.Enum.Parse(typeof(TutorialUIElements), page.TutorialUIItemID);

			if(item != TutorialUIElements.None)
			{
				this.ShowUIElement(item);
				this.ChangeIElementColor(item, UISettings.Instance.TUTORIAL_COLOR_INFO);
			}

			// Shows Previous from the second page on. The last page labels Next as BUTTON_DONE;
			// for example, with 3 pages, page 2 shows Done.
			m_ingameTutorialTextBoxPreviousButton.SetActive(m_state.m_ingameTutorialPage > 0);
			m_ingameTutorialTextBoxNextButton.GetComponentInChildren<Text>().text = m_state.m_ingameTutorialPage == totalPages -1 ?StringTable.GetInstance().GetLocalizedText("BUTTON_DONE") : StringTable.GetInstance().GetLocalizedText("BUTTON_NEXT") ;
		}
	}

	/// <summary>
	/// Hides the element that the current page highlights. The element is recorded as hidden in the
	/// state even if it was visible before the page showed it, and its tint is left as it is.
	/// </summary>
	public void HideCurrentElement()
	{
		if(m_state.m_ingameTutorial != null)
		{
			GameDBIngameTutorialPage page = m_state.m_ingameTutorial.Entry.Pages[m_state.m_ingameTutorialPage];

			TutorialUIElements item = (TutorialUIElements)System.Enum.Parse(typeof(TutorialUIElements), page.TutorialUIItemID);

			if(item != TutorialUIElements.None)
			{
				this.HideUIElement(item);
			}
		}
	}
	
	/// <summary>
	/// Starts from a new default state, then pushes it onto every mapped element and the scripted
	/// box.
	/// </summary>
	public void Reset()
	{
		m_state = new TutorialControllerPersistentData();
		UpdateUI();
	}
	
	/// <summary>
	/// The four listed elements are added as visible only when their key is missing. An existing
	/// entry, whether true or false, is kept. UpdateUI then applies the result.
	/// </summary>
	public void SetPersistentData(TutorialControllerPersistentData state)
	{
		m_state = state;

		// HOTFIX blocked tutorial
		TutorialUIElements[] elementsToEnable = {TutorialUIElements.StandardUIGameModePanel,
			TutorialUIElements.StandardUIGameTimePanel,
			TutorialUIElements.EventsAndObjectives,
			TutorialUIElements.Schedules
		};
		
		foreach(TutorialUIElements item in elementsToEnable)
		{
			if(!m_state.m_uiElementsVisible.ContainsKey(item))
			{
				m_state.m_uiElementsVisible.Put(item, true);
			}
		}		
				
		UpdateUI();
	}

	/// <summary>
	/// Truncates to whole minutes, then formats as hours:two-digit minutes. For example, 2.51 h
	/// gives 150.6, truncated to 150 minutes, which is shown as "2:30".
	/// </summary>
	private string GetTimeText(Solrelix.GlobalScript globalScript)
	{
		float timeRemainingHours = globalScript.GetRemainingTimeHours();
		int timeRemainingMinutes = (int)(timeRemainingHours * 60.0f);
		
		int timeRemainingMinutesModulos = timeRemainingMinutes % 60;
		int timeRemainingHourRounded = timeRemainingMinutes / 60;
		return string.Format("{0}:{1:00}", timeRemainingHourRounded, timeRemainingMinutesModulos);
	}

	/// <summary>
	/// Creates a card under the objectives panel, anchored at its bottom-left, at y = -48 × index,
	/// with a hover tooltip delay. Update repositions it every frame anyway.
	/// </summary>
	private void CreateObjectivePanel(int index, bool fromInsurance)
	{
		GameObject objectiveCardGameObject = (GameObject)Instantiate(m_objectivePanelPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		objectiveCardGameObject.transform.SetParent(m_objectivesPanel.transform, false);
		objectiveCardGameObject.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
		objectiveCardGameObject.GetComponent<RectTransform>().position = new Vector3(0f, 0f, 0f);
		objectiveCardGameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, -48 * index);
		objectiveCardGameObject.AddComponent<HoverTooltipDelay>();
		objectiveCardGameObject.SetActive(true);

		// The handler captures index and fromInsurance when the card is created. A script card
		// opens the patients table filtered to the characters of the script for that objective
		// index. An insurance card opens the hospital management panel on its insurance tab, and
		// plays the open sound only if the panel was closed.
		objectiveCardGameObject.GetComponentInChildren<Button>().onClick.AddListener(delegate ()
		{
			if(!fromInsurance)
			{
				m_patientsTable.SetActive(true);
				Solrelix.GlobalScript globalScript = Solrelix.GlobalScriptManager.GetInstance().GetScriptForObjective(index);	
				m_patientsTable.GetComponent<PatientsTable>().SetFilter(globalScript.m_stateData.m_characters);
			}
			else
			{
				if(!HospitalManagementPanelController.Instance.gameObject.activeSelf)
				{
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
				}
				
				HospitalManagementPanelController.Instance.gameObject.SetActive(true);
				HospitalManagementPanelController.Instance.SetTab(HospitalManagementPanelController.HospitalManagementTabs.INSURANCE);
			}

		});

		m_objectivePanels.Add(objectiveCardGameObject);
	}

	/// <summary>
	/// Creates a card under the events bar at x = 70 + 40 × index, y = 5; index 2, for example,
	/// lands at x = 150. Its tooltip text id is the event's DatabaseID.
	/// </summary>
	private void CreateEventPanel(int index)
	{
		GameObject objectiveCardGameObject = (GameObject)Instantiate(m_eventPanelPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		objectiveCardGameObject.transform.SetParent(m_eventsPanel.transform, false);
		objectiveCardGameObject.GetComponent<RectTransform>().pivot = new Vector2(0f, 0f);
		objectiveCardGameObject.GetComponent<RectTransform>().position = new Vector3(0f, 0f, 0f);
		objectiveCardGameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(70 + 40 * index, 5f);
		objectiveCardGameObject.AddComponent<HoverTooltipDelay>();
		objectiveCardGameObject.SetActive(true);
		objectiveCardGameObject.GetComponentInChildren<IconButtonController>().SetTextLocID(Database.Instance.GetEntries<GameDBEvent>()[index].DatabaseID.ToString());

		// The event starts only when no script entities exist, hospitalization is complete, and a
		// day-only event is inside the 8-to-15 window. A developer build skips all of these
		// checks. The event is looked up again by index at click time, so the database order must
		// match the order the cards were built in.
		objectiveCardGameObject.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
		{
			bool hospitalComplete = Solrelix.Hospital.Instance.CheckCompleteHospitalization();
			bool dayTime = Solrelix.DayTime.Instance.GetDayTimeHours() > 8 && Solrelix.DayTime.Instance.GetDayTimeHours() < 15;
			
			GameDBEvent gameDBEvent = Database.Instance.GetEntries<GameDBEvent>()[index];
			if((Solrelix.GlobalScriptManager.GetInstance().m_scriptEntities.Count == 0 && hospitalComplete && (!gameDBEvent.OnlyDay || dayTime)) || DebugControllerEngine.DEVELOPER_BUILD)
			{
			Solrelix.GlobalScript globalScript = Solrelix.LopitalEntityFactory.InstantiateGlobalScript(gameDBEvent, null);
				globalScript.Activate();	
			}
		});

		m_eventsPanels.Add(objectiveCardGameObject);
	}

	/// <summary>
	/// Writes every mapped element's stored visibility back through Show or Hide, which also
	/// records the same value again. A stored message is reopened through the icon overload, so the
	/// reveal restarts from zero and the open sound plays again.
	/// </summary>
	public void UpdateUI()
	{
		foreach(TutorialUIElements key in m_uiElements.Keys)
		{
			if(m_state.m_uiElementsVisible[key])
			{
				this.ShowUIElement(key);
			}
			else
			{
				this.HideUIElement(key);
			}
		}

		if(!string.IsNullOrEmpty(m_state.m_currentMessageLocID))
		{
			this.ShowTextBox(m_state.m_currentMessageLocID, m_state.m_currentMessageIconID, m_state.m_currentMessageNextButton);
		}
		else
		{
			this.HideTextBox();
		}


	}

	/// <summary>
	/// Records the message in the state so UpdateUI can restore it, and resets the counter so the
	/// reveal starts over. The text component is not written here; the first Update after this call
	/// fills it.
	/// </summary>
	public void ShowTextBox(string textLocID, int iconID, bool showNextButton, string parameter = "")
	{
		m_state.m_currentMessageLocID = textLocID;
		m_state.m_currentMessageIconID = iconID;
		m_state.m_currentMessageNextButton = showNextButton;

		m_state.m_currentMessageCharacterCounter = 0;
        m_state.m_currentMessageParameter = parameter;

		m_tutorialTextBoxIcon.GetComponentInChildren<IconController>().SetIcon(iconID);
		m_tutorialTextBoxPortrait.SetActive(false);
		m_tutorialTextBoxName.SetActive(false);
		m_tutorialTextBoxIcon.SetActive(true);
		m_tutorialTextBoxNextButton.SetActive(showNextButton);
		m_tutorialTextBox.SetActive(true);
        if (string.IsNullOrEmpty(m_state.m_currentMessageParameter))
        {
            // The tag-stripped copy is what the reveal cuts into prefixes. The formatted text is
            // fetched again once the reveal completes.
            m_unformattedTutorialText = StringTable.GetInstance().GetLocalizedText(textLocID).Replace("<b>", string.Empty).Replace("</b>", string.Empty).Replace("<i>", string.Empty).Replace("</i>", string.Empty).Replace("<u>", string.Empty).Replace("</u>", string.Empty);
        }
        else
        {
            m_unformattedTutorialText = StringTable.GetInstance().GetLocalizedText(textLocID, m_state.m_currentMessageParameter).Replace("<b>", string.Empty).Replace("</b>", string.Empty).Replace("<i>", string.Empty).Replace("</i>", string.Empty).Replace("<u>", string.Empty).Replace("</u>", string.Empty);
        }
		
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
	}

	/// <summary>
	/// Expects the character to have a CharacterPersonalInfoComponent and a portrait slot. The full
	/// text is written at once, but the reveal still runs, so the next Update replaces it with a
	/// prefix. This overload does not record an icon id.
	/// </summary>
	public void ShowTextBox(string textLocID, Entity character, bool showNextButton)
	{
		m_state.m_currentMessageLocID = textLocID;
		m_state.m_currentMessageNextButton = showNextButton;
		m_state.m_currentMessageCharacterCounter = 0;

		m_tutorialTextBox.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(textLocID);
		m_tutorialTextBoxName.GetComponentInChildren<Text>().text = character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
		m_tutorialTextBoxIcon.SetActive(false);
		m_tutorialTextBoxPortrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
		m_tutorialTextBoxPortrait.SetActive(true);
		m_tutorialTextBoxName.SetActive(true);
		m_tutorialTextBoxIcon.SetActive(false);
		m_tutorialTextBoxNextButton.SetActive(showNextButton);
		m_tutorialTextBox.SetActive(true);
		m_unformattedTutorialText = StringTable.GetInstance().GetLocalizedText(textLocID).Replace("<b>", string.Empty).Replace("</b>", string.Empty).Replace("<i>", string.Empty).Replace("</i>", string.Empty).Replace("<u>", string.Empty).Replace("</u>", string.Empty);
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN");
	}

	/// <summary>
	/// Clearing the message id stops UpdateScriptedTutorialMessage and stops UpdateUI from
	/// reopening the box. The icon id is reset to -1.
	/// </summary>
	public void HideTextBox()
	{
		m_state.m_currentMessageLocID = string.Empty;
		m_state.m_currentMessageIconID = -1;
		m_state.m_currentMessageNextButton = false;
		m_tutorialTextBox.SetActive(false);
	}

	/// <summary>
	/// Visibility is recorded before the object check, so an unassigned element is still stored as
	/// visible.
	/// </summary>
	public void ShowUIElement(TutorialUIElements element)
	{
		m_state.m_uiElementsVisible.Put(element, true);

		if(m_uiElements[element] != null)
		{
		m_uiElements[element].SetActive(true);
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to "+element);
		}
	}

	/// <summary>
	/// Returns null, with a warning, when the field behind the key was never assigned.
	/// </summary>
	public GameObject GetUIElement(TutorialUIElements element)
	{
		if(m_uiElements[element] != null)
		{
		return m_uiElements[element];
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to "+element);
			return null;
		}
	}

	/// <summary>
	/// Expects an Image on the object itself. The tint stays after the element is hidden.
	/// </summary>
	public void ChangeIElementColor(TutorialUIElements element, Color color)
	{
		if(m_uiElements[element] != null)
		{
			m_uiElements[element].GetComponent<Image>().color = color;
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to "+element);
		}
	}

	/// <summary>
	/// Like ShowUIElement, it records the state first, so an unassigned element still counts as
	/// hidden.
	/// </summary>
	public void HideUIElement(TutorialUIElements element)
	{
		m_state.m_uiElementsVisible.Put(element, false);

		if(m_uiElements[element] != null)
		{
		m_uiElements[element].SetActive(false);
		}
		else
		{
			Debug.LogWarning("TutorialController - object not assigned to "+element);
		}

	}

	/// <summary>
	/// Reads the stored visibility, not the object's active state.
	/// </summary>
	public bool IsUIElementHidden(TutorialUIElements element)
	{
		return !m_state.m_uiElementsVisible[element];
	}

	/// <summary>
	/// Only records the flag and pauses or resumes sound; game time is not touched here. Unpausing
	/// resumes sound only if TimeMultiplier × TimeMultiplierUI &gt; 0. For example, a time
	/// multiplier of 1 with a UI multiplier of 0 gives 0, so the sound stays paused.
	/// </summary>
	public void SetPaused(bool paused)
	{
		m_state.m_pausedByTutorial = paused;
		if (paused)
		{
			SoundEngine.Instance.SetPaused(true);
		}
		else if (GameTimeController.Instance.TimeMultiplier * GameTimeController.Instance.TimeMultiplierUI > 0)
		{
			SoundEngine.Instance.SetPaused(false);
		}
	}

	/// <summary>
	/// Reports only the tutorial's own pause flag, not whether game time is actually stopped.
	/// </summary>
	public bool IsPaused()
	{
		return m_state.m_pausedByTutorial;
	}
}
