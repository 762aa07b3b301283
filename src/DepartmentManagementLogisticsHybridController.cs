/*
 * Drives the per-frame management panel for the hospital's active department. It lays out staff,
 * room and validity widgets and fills them from the department's persistent data and its database
 * type entry. It also wires buttons to hiring, tech tree, dress code, closing, tables, certainty
 * and prefab building. Update waits until streaming assets and icons are ready, runs Init once to
 * create segments and click handlers, then every frame refreshes statistics, chief doctor, patient
 * gauges, staff segments, room buttons and validity icons. When the active department differs from
 * the one stored at the end of the previous frame, Update reapplies the layout for that department
 * type and rebuilds the room buttons.
 */
using System.Collections.Generic;
using System.Text;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// A MonoBehaviour whose public GameObject fields must be assigned before Update runs, because Init
/// and the per-frame updates read them and their components directly. The private segment fields
/// are filled at runtime by the three Create...Segments methods, which Init calls once.
/// </summary>
public class DepartmentManagementLogisticsHybridController : MonoBehaviour
{
    /// <summary>
    /// Y of the first row of every generated staff segment. Later rows go down from here in steps
    /// of SPACING, so the fourth row sits at -15 - 25 * 3 = -90. Room buttons start 3 units lower
    /// still, at -18.
    /// </summary>
    private const int MARGIN_TOP = -15;
    /// <summary>
    /// X positions of the two columns in the hospitalization panels. Doctors, nurses and both
    /// technician rows use COLUMN1. Surgeons, anesthesiologists, surgery nurses and stretchers use
    /// COLUMN2. The clinic panel uses a single column at x 40 instead.
    /// </summary>
    private const int COLUMN1 = 30;
    private const int COLUMN2 = 150;
    /// <summary>
    /// Vertical step between staff segment rows. Room buttons use their own step of 26 and a column
    /// width of 115, so changing this value does not move them.
    /// </summary>
    private const int SPACING = 25;

    public GameObject m_openHiringPanelButton;
    public GameObject m_techTreeButton;
    public GameObject m_dressCodeButton;
    public GameObject m_closeDepartmentButton;
    /// <summary>
    /// Shown when the close button is pressed on an open department. Reopening a closed department
    /// happens directly from the button handler without this panel.
    /// </summary>
    public GameObject m_confirmCloseDepartmentPanel;
    public GameObject m_statisticsPanel;
    public GameObject m_techTreePanel;
    public GameObject m_dressCodePanel;
    public GameObject m_roomPanelClinic;
    public GameObject m_roomPanelHospitalization;
    /// <summary>
    /// Shown in place of the room buttons while the department, or for the second text its
    /// hospitalization part, is locked. Update turns them off again once buttons are created.
    /// </summary>
    public GameObject m_roomsLockedClinicText;
    public GameObject m_roomsLockedHospitalizationText;

    public GameObject m_panelClinic;

    public GameObject m_staffClinicPanel;
    //  Outpatient Staff 
    public GameObject m_patientsGaugeWaiting;
    /// <summary>
    /// Patient gauges filled by UpdatePatients. Each must have a GaugeController on itself or a
    /// child, because GetComponentInChildren is used to find it.
    /// </summary>
    public GameObject m_patientsGaugeNormal;
    public GameObject m_patientsGaugeHigh;
    public GameObject m_patientsGaugeDead;
    
    /// <summary>
    /// Clinic segments instantiated by CreateClinicStaffSegments in one column. The lab and janitor
    /// rows are moved every frame by UpdateClinicStaffSegments, depending on whether the department
    /// is radiology.
    /// </summary>
    private GameObject m_staffClinicSegmentDoctors;
    private GameObject m_staffClinicSegmentReceptionist;
    private GameObject m_staffClinicSegmentLab;
    private GameObject m_staffClinicSegmentJanitor;

    //  Hospitalization Staff
    public GameObject m_panelHospitalization;
    public GameObject m_staffHospitalizationPanel;
    
    /// <summary>
    /// Day hospitalization segments, four rows in each of two columns. The five surgery and
    /// technician segments are hidden for emergency and ICU departments, and the stretchers segment
    /// is moved into the gap they leave.
    /// </summary>
    private GameObject m_staffHospitalizationSegmentDoctors;
    private GameObject m_staffHospitalizationSegmentNurses;
    private GameObject m_staffHospitalizationSegmentCardioTech;
    private GameObject m_staffHospitalizationSegmentUSGTech;
    private GameObject m_staffHospitalizationSegmentSurgeons;
    private GameObject m_staffHospitalizationSegmentAnesthesiologists;
    private GameObject m_staffHospitalizationSegmentSurgeryNurses;
    private GameObject m_staffHospitalizationSegmentStretchers;

    //  Night Staff
    public GameObject m_staffHospitalizationPanelNight;
    
    /// <summary>
    /// Night counterparts of the day segments. There is no stretchers segment here, so the second
    /// column on the night panel has only three rows.
    /// </summary>
    private GameObject m_staffHospitalizationSegmentDoctorsNight;
    private GameObject m_staffHospitalizationSegmentNursesNight;
    private GameObject m_staffHospitalizationSegmentCardioTechNight;
    private GameObject m_staffHospitalizationSegmentUSGTechNight;
    private GameObject m_staffHospitalizationSegmentSurgeonsNight;
    private GameObject m_staffHospitalizationSegmentAnesthesiologistsNight;
    private GameObject m_staffHospitalizationSegmentSurgeryNursesNight;

    /// <summary>
    /// The button cycles the active department's certainty threshold. The text shows the band the
    /// threshold falls into, as set by UpdateCertaintyUI.
    /// </summary>
    public GameObject m_buttonCertainty;
    public GameObject m_textCertainty;

    
    public GameObject m_panelStatistics;

    public GameObject m_panelBottom;
    public GameObject m_panelRight;
    
    /// <summary>
    /// Segment with a single item slot for the chief doctor. UpdateEmployees sets its item count to
    /// 1 or 0 and its inactive state from the current department's doctors.
    /// </summary>
    public GameObject m_chiefDoctorSegmentStatic;
    public GameObject m_selectChiefDoctorPanel;
    
    //valdity markers
    public GameObject m_validityIconDepartment;
    /// <summary>
    /// Each validity icon needs an IconController and a HoverTooltipDelay component on the same
    /// object, because UpdateValidity reads both with GetComponent.
    /// </summary>
    public GameObject m_validityIconClinicRooms;
    public GameObject m_validityIconClinicStaff;
    public GameObject m_validityIconHospitalization;
    public GameObject m_validityIconHospitalizationRooms;
    public GameObject m_validityIconHospitalizationStaff;
    public GameObject m_validityIconHospitalizationStaffNight;

    //  Table buttons
    public GameObject m_buttonTablePatients;
    public GameObject m_tablePatients;
    public GameObject m_buttonTableStaffClinic;
    public GameObject m_buttonTableStaffHospitalization;
    public GameObject m_buttonTableStaffHospitalizationNight;
    /// <summary>
    /// One staff table opened by all three staff buttons: clinic, day hospitalization and night
    /// hospitalization.
    /// </summary>
    public GameObject m_tableStaff;
    
    /// <summary>
    /// Values seen on the previous UpdateEmployees call. A change in either one triggers a relayout
    /// of the chief doctor segment and re-adds its click listener.
    /// </summary>
    private bool m_hasChiefDoctor = false;
    private bool m_hasAnyDoctor = false;

    /// <summary>
    /// Becomes true on the first Update in which streaming assets and icons are ready, right after
    /// Init has run.
    /// </summary>
    private bool m_initialized = false;


    //  Buttons
    public GameObject m_buttonPrefabsLeft;
    /// <summary>
    /// Both prefab buttons, left and right, call GoToPrefabs.
    /// </summary>
    public GameObject m_buttonPrefabsRight;
    
    /// <summary>
    /// Room buttons owned by this controller, stored in the order CreateRoomButtons produced them.
    /// UpdateRoomButtons reads them by position, so both methods must walk the requirement array
    /// the same way: required rooms first, then optional ones.
    /// </summary>
    private List<GameObject> m_roomButtons;
    private List<GameObject> m_roomButtonsHospitalization;

    /// <summary>
    /// The department seen at the end of the last Update that found an active department. Comparing
    /// against it detects a switch of the active department.
    /// </summary>
    EntityIDPointer<Department> m_department;

    /// <summary>
    /// One-time setup. It creates the button lists, attaches every click handler, prepares the
    /// chief doctor and certainty widgets, then generates all staff segments. It reads the active
    /// department's data, so an active department must exist when Update first calls it.
    /// </summary>
    private void Init()
    {
        m_roomButtons = new List<GameObject>();
        m_roomButtonsHospitalization = new List<GameObject>();

        // The hiring handler prepares the shared hiring panel from the map editor UI, fills it for
        // the active department and the current shift, shows it, and then raises a global event
        // announcing the click.
        m_openHiringPanelButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            GameObject hiringPanelGameObject = MapEditorUIController.Instance.m_hiringPanel;

            HiringManager.Instance.m_workspace = null;
            
            // A radiology department hires lab specialists. Every other department type hires
            // doctors.
            if (Hospital.Instance.GetActiveDepartment().GetDepartmentType() != Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
            {
                hiringPanelGameObject.GetComponent<HiringPanelController>().SetCharacterType(LopitalTypes.CharacterDoctor);
            }
            else
            {
                hiringPanelGameObject.GetComponent<HiringPanelController>().SetCharacterType(LopitalTypes.CharacterLabSpecialist);
            }
            hiringPanelGameObject.GetComponent<HiringPanelController>().SetButtons(242, 243, 245, 247);
            // The two shift button icons follow HiringManager's current shift. Day uses 298 for
            // the day button and 233 for the night button; night uses 232 and 299.
            if (HiringManager.Instance.m_shift == Shift.DAY)
            {
                hiringPanelGameObject.GetComponent<HiringPanelController>().m_buttonDayShift.GetComponent<IconButtonController>().SetIcon(298);
                hiringPanelGameObject.GetComponent<HiringPanelController>().m_buttonNightShift.GetComponent<IconButtonController>().SetIcon(233);
            }
            else
            {
                hiringPanelGameObject.GetComponent<HiringPanelController>().m_buttonDayShift.GetComponent<IconButtonController>().SetIcon(232);
                hiringPanelGameObject.GetComponent<HiringPanelController>().m_buttonNightShift.GetComponent<IconButtonController>().SetIcon(299);
            }
            // The panel is refreshed and brought to the front before it is activated. The global
            // event is raised only after the panel is visible.
            hiringPanelGameObject.GetComponent<HiringPanelController>().Update();
            hiringPanelGameObject.GetComponent<DraggablePanelController>().MoveToFront();
            hiringPanelGameObject.SetActive(true);
			GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent()
			{
				m_eventType = GlobalEventType.GAME_MODE_ADD_DOCTOR_CLICKED
			});
        });

        m_techTreeButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_techTreePanel.SetActive(true);
        });
        m_dressCodeButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_dressCodePanel.SetActive(true);
        });


        // The button works as a toggle. A closed department is reopened at once, while closing an
        // open one goes through the confirmation panel.
        m_closeDepartmentButton.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            if (Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_closed)
            {
                Hospital.Instance.GetActiveDepartment().SetClosed(false);
            }
            else
            {
                m_confirmCloseDepartmentPanel.SetActive(true);
            }
        });
        // The patient filter is reset on every open, so the table always starts unfiltered.
        m_buttonTablePatients.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_tablePatients.GetComponent<PatientsTable>().ResetFilter();
            m_tablePatients.SetActive(true);
        });
        // The clinic, day and night staff buttons all open the same staff table; nothing here
        // tells the table which group was clicked.
        m_buttonTableStaffClinic.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_tableStaff.SetActive(true);
        });
        m_buttonTableStaffHospitalization.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_tableStaff.SetActive(true);
        });
        m_buttonTableStaffHospitalizationNight.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_tableStaff.SetActive(true);
        });


        // The layout has one item when a chief doctor is assigned and zero otherwise. The second
        // argument is kept at 1. UpdateEmployees redoes this layout whenever the chief or doctor
        // presence changes.
        m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout(Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_chiefDoctor == null ? 0 : 1,1);

        // This delay component on the segment's button lets UpdateEmployees decide when to fill
        // the chief doctor tooltip.
        m_chiefDoctorSegmentStatic.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();

        // The selection panel passes the index of the chosen doctor to OnDoctorSelected, which
        // assigns it as chief of the active department.
        m_selectChiefDoctorPanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate(OnDoctorSelected);

        // Shows the stored threshold before any click. Update calls this again when the active
        // department changes.
        UpdateCertaintyUI();

        // Cycles through three preset thresholds. Below 33 the threshold becomes 50, from 33 to 65
        // it becomes 100, otherwise it becomes 0. Starting from 0, clicks give 50 (medium), then
        // 100 (high), then 0 (low). A loaded value such as 40 jumps straight to 100.
        m_buttonCertainty.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            Department department = Hospital.Instance.GetActiveDepartment();
            if (department.m_departmentPersistentData.m_thresholdOfCertainty < 33)
            {
                department.m_departmentPersistentData.m_thresholdOfCertainty = 50;
                UpdateCertaintyUI();
            }
            else if (department.m_departmentPersistentData.m_thresholdOfCertainty < 66)
            {
                department.m_departmentPersistentData.m_thresholdOfCertainty = 100;
                UpdateCertaintyUI();
            }
            else
            {
                department.m_departmentPersistentData.m_thresholdOfCertainty = 0;
                UpdateCertaintyUI();
            }
            // A beep plays after every click, whichever branch ran.
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });

        // Both prefab buttons share one handler, which switches to building mode on the
        // department's prefab category.
        m_buttonPrefabsLeft.GetComponent<IconButtonController>().SetOnClickedDelegate(GoToPrefabs);
        m_buttonPrefabsRight.GetComponent<IconButtonController>().SetOnClickedDelegate(GoToPrefabs);

        // The segments must exist before the UpdateClinicStaffSegments,
        // UpdateHospitalizationStaffSegments and UpdateHospitalizationStaffSegmentsNight calls
        // later in the same Update, which run right after Init returns.
        CreateClinicStaffSegments();
        CreateHospitalizationStaffSegments();
        CreateHospitalizationStaffSegmentsNight();

        // Hooks the chief doctor button. UpdateEmployees calls this again after each relayout, and
        // RemoveAllListeners inside keeps the button to a single handler.
        AddSeletionListeners();
    }

    /// <summary>
    /// Leaves the management view for building. It first switches the view mode and the game mode
    /// panel, then selects the prefab button and the main category that the active department's
    /// type entry names.
    /// </summary>
    private void GoToPrefabs()
    {
        ViewModeController.Instance.SwitchMode(ViewModes.BUILDING_FLOORS);
        MapEditorUIController.Instance.m_gameModePanel.GetComponent<GameModePanelController>().SwitchToBuilding();
        
        Department department = Solrelix.Hospital.Instance.GetActiveDepartment();                
        // PrefabButtonIndex and PrefabTag come from the department type entry, so each department
        // type opens its own prefab category.
        BuildingPanelController.Instance.m_panelPrefabs.GetComponent<ButtonGroupPanelController>().SetSelectedIndex(department.m_departmentPersistentData.m_departmentType.Entry.PrefabButtonIndex);
        BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY, department.m_departmentPersistentData.m_departmentType.Entry.PrefabTag);
    }

    /// <summary>
    /// Instantiates four segments from the shared small icon/text prefab under the clinic staff
    /// panel. They sit at x 40 and y -15, -40, -65 and -90 for doctors, receptionists, lab and
    /// janitors.
    /// </summary>
    private void CreateClinicStaffSegments()
    {
        m_staffClinicSegmentDoctors = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        // With worldPositionStays false the prefab keeps its local layout, so the anchoredPosition
        // set next is measured in the panel's own space.
        m_staffClinicSegmentDoctors.transform.SetParent(m_staffClinicPanel.transform, false);
        m_staffClinicSegmentDoctors.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP, 0);
        
        m_staffClinicSegmentReceptionist = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffClinicSegmentReceptionist.transform.SetParent(m_staffClinicPanel.transform, false);
        m_staffClinicSegmentReceptionist.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP - SPACING, 0);

        m_staffClinicSegmentLab = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffClinicSegmentLab.transform.SetParent(m_staffClinicPanel.transform, false);
        m_staffClinicSegmentLab.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP - SPACING * 2, 0);
        
        m_staffClinicSegmentJanitor = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffClinicSegmentJanitor.transform.SetParent(m_staffClinicPanel.transform, false);
        m_staffClinicSegmentJanitor.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP - SPACING * 3, 0);

        // Each segment's button gets a HoverTooltipDelay. The update methods query it with
        // GetComponentInChildren before writing a tooltip.
        m_staffClinicSegmentDoctors.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffClinicSegmentReceptionist.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffClinicSegmentLab.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffClinicSegmentJanitor.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
    }
    
    /// <summary>
    /// Builds the day hospitalization grid. Column 1 holds doctors, nurses, cardio tech and USG
    /// tech at y -15, -40, -65 and -90. Column 2 holds surgeons, anesthesiologists, surgery nurses
    /// and stretchers at the same heights.
    /// </summary>
    private void CreateHospitalizationStaffSegments()
    {
        m_staffHospitalizationSegmentDoctors = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentDoctors.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentDoctors.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP, 0);
        
        m_staffHospitalizationSegmentNurses = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentNurses.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentNurses.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP - SPACING, 0);

        m_staffHospitalizationSegmentCardioTech = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentCardioTech.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentCardioTech.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP - SPACING * 2, 0);
        
        m_staffHospitalizationSegmentUSGTech = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentUSGTech.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentUSGTech.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP - SPACING * 3, 0);

        m_staffHospitalizationSegmentSurgeons = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentSurgeons.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentSurgeons.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP, 0);
        
        m_staffHospitalizationSegmentAnesthesiologists = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentAnesthesiologists.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentAnesthesiologists.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP - SPACING, 0);
        
        m_staffHospitalizationSegmentSurgeryNurses = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentSurgeryNurses.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentSurgeryNurses.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP - SPACING * 2, 0);
        
        // Stretchers start at the bottom of column 2. UpdateHospitalizationStaffSegments moves
        // them to column 1 for emergency and ICU departments and back here for all other types.
        m_staffHospitalizationSegmentStretchers = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentStretchers.transform.SetParent(m_staffHospitalizationPanel.transform, false);
        m_staffHospitalizationSegmentStretchers.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP - SPACING * 3, 0);

        m_staffHospitalizationSegmentDoctors.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentNurses.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentCardioTech.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentUSGTech.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentSurgeons.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentAnesthesiologists.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentSurgeryNurses.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentStretchers.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
    }
    
    /// <summary>
    /// Builds the same grid on the night panel without a stretchers segment. Column 1 keeps four
    /// rows and column 2 has three, and every segment gets a HoverTooltipDelay as in the day grid.
    /// </summary>
    private void CreateHospitalizationStaffSegmentsNight()
    {
        m_staffHospitalizationSegmentDoctorsNight = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentDoctorsNight.transform.SetParent(m_staffHospitalizationPanelNight.transform, false);
        m_staffHospitalizationSegmentDoctorsNight.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP, 0);
        
        m_staffHospitalizationSegmentNursesNight = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentNursesNight.transform.SetParent(m_staffHospitalizationPanelNight.transform, false);
        m_staffHospitalizationSegmentNursesNight.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP - SPACING, 0);

        m_staffHospitalizationSegmentCardioTechNight = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentCardioTechNight.transform.SetParent(m_staffHospitalizationPanelNight.transform, false);
        m_staffHospitalizationSegmentCardioTechNight.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP - SPACING * 2, 0);
        
        m_staffHospitalizationSegmentUSGTechNight = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentUSGTechNight.transform.SetParent(m_staffHospitalizationPanelNight.transform, false);
        m_staffHospitalizationSegmentUSGTechNight.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP - SPACING * 3, 0);

        m_staffHospitalizationSegmentSurgeonsNight = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentSurgeonsNight.transform.SetParent(m_staffHospitalizationPanelNight.transform, false);
        m_staffHospitalizationSegmentSurgeonsNight.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP, 0);
        
        m_staffHospitalizationSegmentAnesthesiologistsNight = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentAnesthesiologistsNight.transform.SetParent(m_staffHospitalizationPanelNight.transform, false);
        m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP - SPACING, 0);
        
        m_staffHospitalizationSegmentSurgeryNursesNight = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);
        m_staffHospitalizationSegmentSurgeryNursesNight.transform.SetParent(m_staffHospitalizationPanelNight.transform, false);
        m_staffHospitalizationSegmentSurgeryNursesNight.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP - SPACING * 2, 0);
        
        m_staffHospitalizationSegmentDoctorsNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentNursesNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentCardioTechNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentUSGTechNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentSurgeonsNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        m_staffHospitalizationSegmentSurgeryNursesNight.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
    }

    /// <summary>
    /// Per-frame entry point. It waits for assets, initialises once, and skips everything while
    /// there is no active department. It then refreshes statistics, employees and patients, handles
    /// a department switch, and updates the staff segments, room buttons and validity icons before
    /// storing the department for the next frame.
    /// </summary>
    public void Update()
    {
        // Nothing runs, not even Init, until the streaming asset manager is ready and icons are
        // initialised. Init instantiates prefabs from the streaming asset manager.
        if(!StreamingAssetManager.GetInstance().IsReady() || !IconManager.Instance.m_initialized)
        {
            return;
        }
        if(!m_initialized)
        {
            Init();
            m_initialized = true;
        }

        Department department = Hospital.Instance.GetActiveDepartment();
        // With no active department, the panel keeps whatever it last showed and m_department is
        // left unchanged.
        if(department == null)
        {
            return;
        }

        // The statistics panel is refreshed every frame in profit mode.
        m_statisticsPanel.GetComponent<StatisticsPanelController>().UpdateData(department, StatisticsPanelControllerMode.PROFIT);

        UpdateEmployees(department);
        UpdatePatients(department);

        // A department switch rebuilds everything that depends on the department type: panel
        // layout, both room button lists and the certainty display.
        if (department != m_department)
        {
            //  Hide panels according the dpeartment type
            UpdateLayout(department);
            
            //  Clear Room buttons
            foreach (GameObject button in m_roomButtons)
            {
                // DestroyImmediate removes the old buttons within this frame, before the new set
                // is instantiated into the same panels just below.
                DestroyImmediate(button);
            }
            m_roomButtons.Clear();

            foreach (GameObject button in m_roomButtonsHospitalization)
            {
                DestroyImmediate(button);
            }
            m_roomButtonsHospitalization.Clear();

            // Clinic rooms need an unlocked department. Hospitalization rooms also need
            // hospitalization itself unlocked. In the locked case only the lock text is turned on;
            // the room panel's active state is not changed here.
            if (!department.m_departmentPersistentData.m_locked)
            {
                CreateRoomButtons(true);
                m_roomPanelClinic.SetActive(true);
                m_roomsLockedClinicText.SetActive(false);
            }
            else
            {
                m_roomsLockedClinicText.SetActive(true);
            }

            if (!department.m_departmentPersistentData.m_locked && !department.m_departmentPersistentData.m_hospitalizationLocked)
            {
                CreateRoomButtons(false);
                m_roomPanelHospitalization.SetActive(true);
                m_roomsLockedHospitalizationText.SetActive(false);                
            }
            else
            {
                m_roomsLockedHospitalizationText.SetActive(true);
            }

            
            // The threshold is stored per department, so the certainty icon and text are refreshed
            // after a switch.
            UpdateCertaintyUI();
        }

        // The close button shows icon 89 while the department is closed and 88 while it is open.
        // It is refreshed every frame, so closing through the confirmation panel shows up without
        // further calls.
        m_closeDepartmentButton.GetComponent<IconButtonController>().SetIcon(department.IsClosed() ? 89 : 88);
        
        UpdateClinicStaffSegments(department);
        UpdateHospitalizationStaffSegments(department);
        UpdateHospitalizationStaffSegmentsNight(department);

        // Recreates the buttons whenever the list is empty, for example after the department is
        // unlocked while it stays active. If the type has no clinic requirements,
        // CreateRoomButtons adds nothing, so this branch runs again every frame.
        if (!department.m_departmentPersistentData.m_locked)
        {
            if (m_roomButtons.Count == 0)
            {
                CreateRoomButtons(true);
                m_roomPanelClinic.SetActive(true);
                m_roomsLockedClinicText.SetActive(false);
            }
            // Runs every frame to refresh room counts, colours, locked icons and the hover scale
            // of each button.
            UpdateRoomButtons(true);
        }

        // Same rule for hospitalization rooms: they need both the department and its
        // hospitalization part unlocked before buttons are created or updated.
        if (!department.m_departmentPersistentData.m_locked && !department.m_departmentPersistentData.m_hospitalizationLocked)
        {
            if (m_roomButtonsHospitalization.Count == 0)
            {
                CreateRoomButtons(false);
                m_roomPanelHospitalization.SetActive(true);
                m_roomsLockedHospitalizationText.SetActive(false);            
            }
            UpdateRoomButtons(false);
        }

        UpdateValidity(department);

        // Stored last, so the next frame compares against the department handled in this one.
        m_department = department;
    }

    /// <summary>
    /// Positions the panels by department type. Radiology keeps the clinic panel and hides the
    /// right panel. Types flagged NoClinic hide the clinic panel and pull the statistics and bottom
    /// panels up. All other types show both panels.
    /// </summary>
    private void UpdateLayout(Department department)
    {
        //  RADIOLOGY
        GameDBDepartment radiologyDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");

        // This compares the type reference itself with the database entry, while the other methods
        // in this class compare its Entry.
        if (department.m_departmentPersistentData.m_departmentType == radiologyDepartments)
        {
            m_panelClinic.SetActive(true);
            m_panelRight.SetActive(false);
            // In the tall layout the statistics panel sits at y -446, the bottom panel at -576,
            // and the whole panel is 241 by 610. Only the y value changes; x keeps its current
            // value.
            m_panelStatistics.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_panelStatistics.GetComponent<RectTransform>().anchoredPosition.x, -446);
            m_panelBottom.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_panelBottom.GetComponent<RectTransform>().anchoredPosition.x, -576);
            GetComponent<RectTransform>().sizeDelta = new Vector2(241, 610);
        }
        else if (department.m_departmentPersistentData.m_departmentType.Entry.NoClinic)
        {
            m_panelClinic.SetActive(false);
            m_panelRight.SetActive(true);
            m_panelStatistics.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_panelStatistics.GetComponent<RectTransform>().anchoredPosition.x, -125);
            m_panelBottom.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_panelBottom.GetComponent<RectTransform>().anchoredPosition.x, -255);
            GetComponent<RectTransform>().sizeDelta = new Vector2(241, 290);
        }
        else
        {
            m_panelClinic.SetActive(true);
            m_panelRight.SetActive(true);
            m_panelStatistics.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_panelStatistics.GetComponent<RectTransform>().anchoredPosition.x, -446);
            m_panelBottom.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_panelBottom.GetComponent<RectTransform>().anchoredPosition.x, -576);
            GetComponent<RectTransform>().sizeDelta = new Vector2(241, 610);
        }
    }
    /// <summary>
    /// Fills the clinic segments. Radiology shows only lab technologists and janitors, moved up to
    /// the first two rows. Other types show doctors and receptionists above them. Each segment
    /// writes its tooltip only while its HoverTooltipDelay says so.
    /// </summary>
    private void UpdateClinicStaffSegments(Department department)
    {
        GameDBDepartment radiologyDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");

        // For radiology, doctors and receptionists are hidden. Lab moves to y -15 and janitors to
        // y -40, so no empty rows remain at the top.
        if (department.m_departmentPersistentData.m_departmentType.Entry == radiologyDepartments)
        {
            //  RADIOLOGY          
            m_staffClinicSegmentDoctors.SetActive(false);
            m_staffClinicSegmentReceptionist.SetActive(false);
            m_staffClinicSegmentLab.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP, 0);
            m_staffClinicSegmentJanitor.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP - SPACING, 0);
        }
        else
        {
            //  other             
            m_staffClinicSegmentDoctors.SetActive(true);
            m_staffClinicSegmentReceptionist.SetActive(true);
            m_staffClinicSegmentLab.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP - SPACING * 2, 0);
            m_staffClinicSegmentJanitor.GetComponent<RectTransform>().anchoredPosition = new Vector3(40, MARGIN_TOP - SPACING * 3, 0);

            // The count text is the number of outpatient doctors. The colour is the hazard colour
            // when that number is 0 and the success colour otherwise.
            m_staffClinicSegmentDoctors.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText("DOCTORS"),
            department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors.ToString(),
            IconManager.ICON_DOCTOR,
            //  set color red if there are 0 doctors and it is not the radiology dept
            (department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors == 0 && department.m_departmentPersistentData.m_departmentType.Entry != radiologyDepartments) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);

            // The emergency department, found through MapScriptInterface by its database type,
            // gets a doctor tooltip based on general medicine. Every other department uses its
            // first doctor specialization.
            if (m_staffClinicSegmentDoctors.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                if(department == MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY")))
                {
                    ShowDoctorTooltipEmergency(department);
                }
                else
                {
                    ShowDoctorTooltip(department);
                }
            }

            // Receptionists always use the success colour. The count comes from the validity data,
            // not from a staff list.
            m_staffClinicSegmentReceptionist.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText("RECEPTIONISTS"),
            department.m_departmentPersistentData.m_departmentValidity.m_receptionists.ToString(),
            IconManager.ICON_NURSE,
            UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (m_staffClinicSegmentReceptionist.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("RECEPTIONIST"),
                    StringTable.GetInstance().GetLocalizedText("RECEPTIONIST_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST").DatabaseID.ToString()),
                    442, TextAnchor.UpperLeft
                    );
            }
        }
        // The text counts the entries in m_labSpecialists, but the colour depends on
        // m_outpatientSpecialists. The hazard colour appears only for radiology with 0 outpatient
        // specialists; every other type gets the success colour.
        m_staffClinicSegmentLab.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
        StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGISTS"),
        department.m_departmentPersistentData.m_labSpecialists.Count.ToString(),
        IconManager.ICON_LAB,
        //  set color red if there are 0 labs and it is the radiology dept
        (department.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists == 0 && department.m_departmentPersistentData.m_departmentType.Entry == radiologyDepartments) ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (m_staffClinicSegmentLab.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // When the department type has no lab qualification, icon 424 and the default
            // science-education skill text are used. Otherwise both the icon and the text come
            // from the qualification entry.
            int icon = department.m_departmentPersistentData.m_departmentType.Entry.LabQualification != null ? 
                department.m_departmentPersistentData.m_departmentType.Entry.LabQualification.Entry.IconIndex : 
                424;
            string id = department.m_departmentPersistentData.m_departmentType.Entry.LabQualification == null ? 
                StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION").DatabaseID.ToString()) :
                StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry.LabQualification.Entry);

            // Radiology's lab tooltip adds the required daytime technologist count from the type
            // entry. Other types show only the description and the qualification.
            if (department.m_departmentPersistentData.m_departmentType.Entry == radiologyDepartments)
            {				
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST"),
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_DESCRIPTION") + " " +
                    id + "\n\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") +
                    department.m_departmentPersistentData.m_departmentType.Entry.MinClinicnTechnologistDay,
                    icon, TextAnchor.UpperLeft
                    );
            }
            else
            {   					
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST"),
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_DESCRIPTION") + " " +
                    id,
                    icon, TextAnchor.UpperLeft
                    );
            }
        }

        // The janitor count is the number of entries in m_civilianEmployees, always shown in the
        // success colour.
        m_staffClinicSegmentJanitor.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
        StringTable.GetInstance().GetLocalizedText("JANITORS"),
        department.m_departmentPersistentData.m_civilianEmployees.Count.ToString(),
        IconManager.ICON_JANITOR,
        UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
        if (m_staffClinicSegmentJanitor.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("JANITOR"),
                StringTable.GetInstance().GetLocalizedText("JANITOR_DESCRIPTION"),
                1019, TextAnchor.UpperLeft
                );
        }
    }

    /// <summary>
    /// Fills the day hospitalization segments as "actual/minimum". A segment uses the success
    /// colour when actual is at least the minimum: 2/3 shows the hazard colour, while 3/3 and 4/3
    /// show success. Emergency and ICU show only doctors, nurses and stretchers.
    /// </summary>
    private void UpdateHospitalizationStaffSegments(Department department)
    {
        GameDBDepartment emergencyDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        GameDBDepartment icuDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
 
        m_staffHospitalizationSegmentDoctors.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("DOCTORS"),
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorsDay,
                IconManager.ICON_DOCTOR,
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsDay >= department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorsDay ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
        if (m_staffHospitalizationSegmentDoctors.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            // The doctor tooltip lists both the day and the night minimum, and the night doctors
            // segment reuses it.
            ShowHospitalizationDoctorTooltip(department);
        }

        m_staffHospitalizationSegmentNurses.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("NURSES"),
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesDay,
                IconManager.ICON_NURSE,
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesDay >= department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesDay ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
        if (m_staffHospitalizationSegmentNurses.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowHospitalizationNurseTooltip(department);
        }

        // Stretchers follow the same "count/minimum" rule as staff, using the stretcher count from
        // the validity data against MinStretchers.
        m_staffHospitalizationSegmentStretchers.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("STRETCHERS"),
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinStretchers,
                154,
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount >= department.m_departmentPersistentData.m_departmentType.Entry.MinStretchers ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
        if (m_staffHospitalizationSegmentStretchers.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowStretchersTooltip(department);
        }

        // Emergency and ICU departments hide the five surgery and technician segments on every
        // frame. Other types re-enable them, so switching type restores them.
        if (department.m_departmentPersistentData.m_departmentType.Entry == emergencyDepartments || department.m_departmentPersistentData.m_departmentType.Entry == icuDepartments)
        {
            m_staffHospitalizationSegmentCardioTech.SetActive(false);
            m_staffHospitalizationSegmentUSGTech.SetActive(false);
            m_staffHospitalizationSegmentSurgeons.SetActive(false);
            m_staffHospitalizationSegmentAnesthesiologists.SetActive(false);
            m_staffHospitalizationSegmentSurgeryNurses.SetActive(false);
            // Moves stretchers to column 1, row 3 (x 30, y -65), the slot under nurses that cardio
            // tech would use, so the shortened list has no gap.
            m_staffHospitalizationSegmentStretchers.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN1, MARGIN_TOP - SPACING * 2, 0);
        }
        else
        {
            m_staffHospitalizationSegmentCardioTech.SetActive(true);
            m_staffHospitalizationSegmentUSGTech.SetActive(true);
            m_staffHospitalizationSegmentSurgeons.SetActive(true);
            m_staffHospitalizationSegmentAnesthesiologists.SetActive(true);
            m_staffHospitalizationSegmentSurgeryNurses.SetActive(true);
            // Puts stretchers back at column 2, row 4 (x 150, y -90) for types that show the full
            // grid.
            m_staffHospitalizationSegmentStretchers.GetComponent<RectTransform>().anchoredPosition = new Vector3(COLUMN2, MARGIN_TOP - SPACING * 3, 0);

            m_staffHospitalizationSegmentCardioTech.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("LAB_TECH_CARDIO"),
                "0",
                IconManager.ICON_LAB,
                UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (m_staffHospitalizationSegmentCardioTech.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_CARDIO"),
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_CARDIO_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY").DatabaseID.ToString()),
                    450, TextAnchor.UpperLeft
                    );
            }

            m_staffHospitalizationSegmentUSGTech.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("LAB_TECH_USG"),
                "0",
                IconManager.ICON_LAB,
                UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (m_staffHospitalizationSegmentUSGTech.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_USG"),
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_USG_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG").DatabaseID.ToString()),
                    446, TextAnchor.UpperLeft
                    );
            }

            m_staffHospitalizationSegmentSurgeons.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("SURGEONS"),
                department.m_departmentPersistentData.m_departmentValidity.m_surgeonsDay + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinSurgeonsDay,
                IconManager.ICON_DOCTOR,
                department.m_departmentPersistentData.m_departmentValidity.m_surgeonsDay >= department.m_departmentPersistentData.m_departmentType.Entry.MinSurgeonsDay && department.m_departmentPersistentData.m_departmentValidity.m_surgeonsNight >= 0 ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
            if (m_staffHospitalizationSegmentSurgeons.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowHospitalizationSurgeonTooltip(department);
            }

            // Anesthesiologists and surgery nurses follow the plain "day count/day minimum" rule,
            // and their tooltips list only the day minimum.
            m_staffHospitalizationSegmentAnesthesiologists.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("ANESTHESIOLOGISTS"),
                department.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinAnestezilogistDay,
                IconManager.ICON_DOCTOR,
                department.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsDay >= department.m_departmentPersistentData.m_departmentType.Entry.MinAnestezilogistDay ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
            if(m_staffHospitalizationSegmentAnesthesiologists.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowHospitalizationAnesthesiologistTooltip(department);
            }

            m_staffHospitalizationSegmentSurgeryNurses.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("SURGERY_NURSES"),
                department.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinSurgeryNurseDay,
                IconManager.ICON_NURSE,
                department.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesDay >= department.m_departmentPersistentData.m_departmentType.Entry.MinSurgeryNurseDay ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
            if(m_staffHospitalizationSegmentSurgeryNurses.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowHospitalizationSurgeryNurseTooltip(department);
            }
        }
    }

    /// <summary>
    /// Night version of the hospitalization segments. Doctors and nurses use the night counts and
    /// night minimums with the same colour rule as the day panel, and their tooltips are the same
    /// shared ones that list both shifts.
    /// </summary>
    private void UpdateHospitalizationStaffSegmentsNight(Department department)
    {
        GameDBDepartment emergencyDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        GameDBDepartment icuDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
 
        m_staffHospitalizationSegmentDoctorsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("DOCTORS"),
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorNight,
                IconManager.ICON_DOCTOR,
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientDoctorsNight >= department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorNight ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
        if (m_staffHospitalizationSegmentDoctorsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowHospitalizationDoctorTooltip(department);
        }

        m_staffHospitalizationSegmentNursesNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("NURSES"),
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight + "/" + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesNight,
                IconManager.ICON_NURSE,
                department.m_departmentPersistentData.m_departmentValidity.m_inpatientNursesNight >= department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesNight ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW);
        if (m_staffHospitalizationSegmentNursesNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowHospitalizationNurseTooltip(department);
        }

        // The same five segments are hidden for emergency and ICU as on the day panel. No
        // repositioning is needed, because this panel has no stretchers segment.
        if (department.m_departmentPersistentData.m_departmentType.Entry == emergencyDepartments || department.m_departmentPersistentData.m_departmentType.Entry == icuDepartments)
        {
            m_staffHospitalizationSegmentCardioTechNight.SetActive(false);
            m_staffHospitalizationSegmentUSGTechNight.SetActive(false);
            m_staffHospitalizationSegmentSurgeonsNight.SetActive(false);
            m_staffHospitalizationSegmentAnesthesiologistsNight.SetActive(false);
            m_staffHospitalizationSegmentSurgeryNursesNight.SetActive(false);
        }
        else
        {
            m_staffHospitalizationSegmentCardioTechNight.SetActive(true);
            m_staffHospitalizationSegmentUSGTechNight.SetActive(true);
            m_staffHospitalizationSegmentSurgeonsNight.SetActive(true);
            m_staffHospitalizationSegmentAnesthesiologistsNight.SetActive(true);
            m_staffHospitalizationSegmentSurgeryNursesNight.SetActive(true);

            m_staffHospitalizationSegmentCardioTechNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("LAB_TECH_CARDIO"),
                "0",
                IconManager.ICON_LAB,
                UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (m_staffHospitalizationSegmentCardioTechNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_CARDIO"),
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_CARDIO_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY").DatabaseID.ToString()),
                    450, TextAnchor.UpperLeft
                    );
            }

            m_staffHospitalizationSegmentUSGTechNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("LAB_TECH_USG"),
                "0",
                IconManager.ICON_LAB,
                UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (m_staffHospitalizationSegmentUSGTechNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_USG"),
                    StringTable.GetInstance().GetLocalizedText("LAB_TECHNOLOGIST_USG_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG").DatabaseID.ToString()),
                    446, TextAnchor.UpperLeft
                    );
            }

            m_staffHospitalizationSegmentSurgeonsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("SURGEONS"),
                department.m_departmentPersistentData.m_departmentValidity.m_surgeonsNight + "/" + "0",
                IconManager.ICON_DOCTOR,
                UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if (m_staffHospitalizationSegmentSurgeonsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowHospitalizationSurgeonTooltip(department);
            }

            m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("ANESTHESIOLOGISTS"),
                department.m_departmentPersistentData.m_departmentValidity.m_anesthesiologistsNight + "/" + "0",
                IconManager.ICON_DOCTOR,
                UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if(m_staffHospitalizationSegmentAnesthesiologistsNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowHospitalizationAnesthesiologistTooltip(department);
            }

            m_staffHospitalizationSegmentSurgeryNursesNight.GetComponent<SegmentItemIconTextTextIconController>().UpdateData(
                StringTable.GetInstance().GetLocalizedText("SURGERY_NURSES"),
                department.m_departmentPersistentData.m_departmentValidity.m_surgeryNursesNight + "/" + "0",
                IconManager.ICON_NURSE,
                UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);
            if(m_staffHospitalizationSegmentSurgeryNursesNight.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowHospitalizationSurgeryNurseTooltip(department);
            }
        }
    }
    /// <summary>
    /// Emergency doctor tooltip. It names the general medicine qualification, uses fixed icon 420,
    /// and appends the daytime clinic doctor minimum from the type entry.
    /// </summary>
    private void ShowDoctorTooltipEmergency(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText("DOCTOR"),
            StringTable.GetInstance().GetLocalizedText("DOCTOR_CLINIC_DESCRIPTION") + " " +
            StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_QUALIF_GENERAL_MEDICINE").DatabaseID.ToString()) + "\n\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") +
            department.m_departmentPersistentData.m_departmentType.Entry.MinClinicnDoctorsDay + "\n",
            420, TextAnchor.UpperLeft
            );
    }

    /// <summary>
    /// Clinic doctor tooltip for non-emergency departments. The text and icon both come from the
    /// type's FirstDoctorSpecialization entry, so that reference must resolve for any department
    /// that reaches this method.
    /// </summary>
    private void ShowDoctorTooltip(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText("DOCTOR"),
            StringTable.GetInstance().GetLocalizedText("DOCTOR_CLINIC_DESCRIPTION") + " " +
            StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization.Entry) + "\n\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") +
            department.m_departmentPersistentData.m_departmentType.Entry.MinClinicnDoctorsDay,
            department.m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization.Entry.IconIndex, TextAnchor.UpperLeft
            );
    }

    /// <summary>
    /// Shared by the day and night doctor segments. It lists the required counts for both shifts,
    /// so hovering either segment shows the same text.
    /// </summary>
    private void ShowHospitalizationDoctorTooltip(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText("DOCTOR"),
            StringTable.GetInstance().GetLocalizedText("DOCTOR_HOSPITALIZATION_DESCRIPTION") + " " +
            StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization.Entry) + "\n\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorsDay + "\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_NIGHT") + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationDoctorNight,
            department.m_departmentPersistentData.m_departmentType.Entry.FirstDoctorSpecialization.Entry.IconIndex, TextAnchor.UpperLeft
            );
    }
    
    /// <summary>
    /// Shared by the day and night nurse segments. It names the patient care qualification and
    /// lists both the day and night minimums, with fixed icon 444.
    /// </summary>
    private void ShowHospitalizationNurseTooltip(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText("NURSE"),
            StringTable.GetInstance().GetLocalizedText("NURSE_DESCRIPTION") + " " +
            StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_QUALIF_PATIENT_CARE").DatabaseID.ToString()) + "\n\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesDay + "\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_NIGHT") + department.m_departmentPersistentData.m_departmentType.Entry.MinHospitalizationNursesNight,
            444, TextAnchor.UpperLeft
            );
    }

    /// <summary>
    /// The stretcher tooltip puts the description, a blank line and then the required count
    /// straight after the "required" label, with no line break before the number.
    /// </summary>
    private void ShowStretchersTooltip(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText("STRETCHERS"),
            StringTable.GetInstance().GetLocalizedText("STRETCHERS_DESCRIPTION") + " " + "\n\n" +
            StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + department.m_departmentPersistentData.m_departmentType.Entry.MinStretchers,
            214, TextAnchor.UpperLeft
            );
    }

    /// <summary>
    /// Used by both surgeon segments. The text and icon come from the type's SurgerySpecialization
    /// entry, and only the day minimum is listed.
    /// </summary>
    private void ShowHospitalizationSurgeonTooltip(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("SURGEON"),
                    StringTable.GetInstance().GetLocalizedText("SURGEON_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry.SurgerySpecialization.Entry) + "\n\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") +
                    department.m_departmentPersistentData.m_departmentType.Entry.MinSurgeonsDay,
                    department.m_departmentPersistentData.m_departmentType.Entry.SurgerySpecialization.Entry.IconIndex, TextAnchor.UpperLeft
                    );
    }

    /// <summary>
    /// Used by both anesthesiologist segments. It names the anesthesiology skill, uses fixed icon
    /// 448, and lists only the day minimum.
    /// </summary>
    private void ShowHospitalizationAnesthesiologistTooltip(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("ANESTHESIOLOGIST"),
                    StringTable.GetInstance().GetLocalizedText("ANESTHESIOLOGIST_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_SPEC_ANESTHESIOLOGY").DatabaseID.ToString()) + "\n\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") +
                    department.m_departmentPersistentData.m_departmentType.Entry.MinAnestezilogistDay,
                    448, TextAnchor.UpperLeft
                    );
    }

    /// <summary>
    /// Used by both surgery nurse segments. It names the medical-surgery nursing skill, uses fixed
    /// icon 456, and lists only the day minimum.
    /// </summary>
    private void ShowHospitalizationSurgeryNurseTooltip(Department department)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipHeadingIconSmallTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("SURGERY_NURSE"),
                    StringTable.GetInstance().GetLocalizedText("SURGERY_NURSE_DESCRIPTION") + " " +
                    StringTable.GetInstance().GetLocalizedText(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY").DatabaseID.ToString()) + "\n\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_REQUIRED") + "\n" +
                    StringTable.GetInstance().GetLocalizedText("STAFF_HOSPITALIZATION_COUNT_DAY") +
                    department.m_departmentPersistentData.m_departmentType.Entry.MinSurgeryNurseDay,
                    456, TextAnchor.UpperLeft
                    );
    }

    /// <summary>
    /// Sets every validity icon to checked or red warning from the department's validity data. Each
    /// block then writes a tooltip only while that icon's HoverTooltipDelay says it should show.
    /// The department and hospitalization icons take their state from HasWorkingClinic and
    /// HasWorkingHospitalization.
    /// </summary>
    private void UpdateValidity(Department department)
    {
        GameDBDepartment emergencyDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_EMERGENCY");
        GameDBDepartment radiologyDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY");
        GameDBDepartment icuDepartments = Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU");
        
        //  CLINIC ROOMS      
        m_validityIconClinicRooms.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if(m_validityIconClinicRooms.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if(department.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_ROOMS");
            }
        }
        
        //  CLINIC STAFF
        m_validityIconClinicStaff.GetComponent<IconController>().SetIcon((department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0 || department.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists > 0) ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if(m_validityIconClinicStaff.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if(department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors > 0 || department.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists > 0)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_STAFF");
            }
        }

        //  PROVISION ROOMS
        m_validityIconHospitalizationRooms.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if(m_validityIconHospitalizationRooms.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if(department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_ROOMS");
            }
        }

        //  PROVISION STAFF
        m_validityIconHospitalizationStaff.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffDay && (department.m_departmentPersistentData.m_departmentType.Entry == emergencyDepartments || department.m_departmentPersistentData.m_departmentType.Entry == icuDepartments|| department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff)
            && department.m_departmentPersistentData.m_departmentValidity.m_inpatientStretcherCount >= department.m_departmentPersistentData.m_departmentType.Entry.MinStretchers ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if(m_validityIconHospitalizationStaff.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if(department.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffDay && (department.m_departmentPersistentData.m_departmentType.Entry == emergencyDepartments || department.m_departmentPersistentData.m_departmentType.Entry == icuDepartments || department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff))
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_STAFF");
            }
        }

        //  PROVISION STAFF NIGHT
        m_validityIconHospitalizationStaffNight.GetComponent<IconController>().SetIcon(department.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffNight ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if(m_validityIconHospitalizationStaffNight.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if(department.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffNight)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_MISSING_STAFF");
            }
        }
        
        //  DEPARTMENT
        bool isClinicValid = department.HasWorkingClinic();
        bool isHospitalizationValid = department.HasWorkingHospitalization();
        // ICU hides the department-level icon, but the hover check below still runs on the hidden
        // object.
        if (department.m_departmentPersistentData.m_departmentType.Entry == icuDepartments)
        {
            m_validityIconDepartment.SetActive(false);
        }
        else
        {
            m_validityIconDepartment.SetActive(true);
            m_validityIconDepartment.GetComponent<IconController>().SetIcon(isClinicValid ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        }
        if(m_validityIconDepartment.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if(isClinicValid)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                // The failure tooltip is built from the missing parts: a rooms line ending in a
                // newline, then a staff line when both outpatient doctors and specialists are zero
                // or below. It is passed through SetTextDirect because the text is already
                // localised.
                StringBuilder builder = new StringBuilder();
                if(!department.m_departmentPersistentData.m_departmentValidity.m_outpatientRooms)
                {
                    builder.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_MANAGEMENT_MISSING_ROOMS"));
                    builder.Append("\n");
                }
                if(department.m_departmentPersistentData.m_departmentValidity.m_outpatientDoctors <= 0 && department.m_departmentPersistentData.m_departmentValidity.m_outpatientSpecialists <= 0)
                {
                    builder.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_MANAGEMENT_MISSING_STAFF"));
                }
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(builder.ToString(), true);
            }
        }

        //  HOSPITALIZATION
        m_validityIconHospitalization.GetComponent<IconController>().SetIcon(isHospitalizationValid ? IconManager.ICON_CHECKED : IconManager.ICON_WARNING_RED);
        if(m_validityIconHospitalization.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            if(isHospitalizationValid)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_MANAGEMENT_OK");
            }
            else
            {
                StringBuilder builder = new StringBuilder();
                if(!department.m_departmentPersistentData.m_departmentValidity.m_inpatientRooms)
                {
                    builder.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_MANAGEMENT_MISSING_ROOMS"));
                    builder.Append("\n");
                }

                // Staff is reported missing when day inpatient staff is absent, or when a type
                // other than emergency and ICU lacks surgery staff. That line is prefixed with "-
                // ".
                if (!department.m_departmentPersistentData.m_departmentValidity.m_inpatientStaffDay ||
                        ((department.m_departmentPersistentData.m_departmentType.Entry != emergencyDepartments && department.m_departmentPersistentData.m_departmentType.Entry != icuDepartments) &&
                            !department.m_departmentPersistentData.m_departmentValidity.m_surgeryStaff))
                {
                    builder.Append("- ");
                    builder.Append(StringTable.GetInstance().GetLocalizedText("TOOLTIP_MANAGEMENT_MISSING_STAFF"));
                }
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetTextDirect(builder.ToString(), true);
            }
        }
    }

    /// <summary>
    /// Updates the chief doctor segment. It relays out the segment only when chief or doctor
    /// presence changes, and refills the name, portrait, level gauge and tooltip every frame while
    /// a chief is assigned.
    /// </summary>
    public void UpdateEmployees(Department department)
    {
        bool hasChiefDoctor = department.m_departmentPersistentData.m_chiefDoctor != null;
        bool hasAnyDoctor = department.m_departmentPersistentData.m_doctors.Count > 0;
        // Relayout sets the item count, greys the segment out when the department has no doctors,
        // and re-adds the click listener for the rebuilt item.
        if (m_hasChiefDoctor != hasChiefDoctor || m_hasAnyDoctor != hasAnyDoctor || !m_initialized)
        {
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().m_itemCount = hasChiefDoctor ? 1 : 0;
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetInactive(!hasAnyDoctor);
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().SetLayout(hasChiefDoctor ? 1 : 0, 1);
            AddSeletionListeners();
        }
        if (hasChiefDoctor)
        {
            // Name, portrait and level are all read from the chief's entity. The level gauge is
            // drawn against a maximum of 5.
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(0).text = department.m_departmentPersistentData.m_chiefDoctor.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(0).texture = PortraitManager.Instance.GetSlot(department.m_departmentPersistentData.m_chiefDoctor.GetEntity()).GetTexture();
            m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(0).SetValues(department.m_departmentPersistentData.m_chiefDoctor.GetEntity().GetComponent<EmployeeComponent>().m_state.m_level, 5);
            if (m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData(department.m_departmentPersistentData.m_chiefDoctor.GetEntity());
            }
        }
        else if (m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_DEPARTMENT_CHIEF_DOCTOR");
        }
        // The current state is stored here so the next call can detect a change.
        m_hasChiefDoctor = hasChiefDoctor;
        m_hasAnyDoctor = hasAnyDoctor;

        UIManager.CheckHover(m_chiefDoctorSegmentStatic, 0, SegmentItemInteractivity.INTERACTIVE);
    }

    /// <summary>
    /// Fills the four patient gauges with value/maximum pairs. The waiting count comes from the
    /// hospital as a whole, while the chair count comes from this department's waiting rooms.
    /// </summary>
    public void UpdatePatients(Department department)
    {
        int waiting = Hospital.Instance.CountWaitingPatients();
        int clinicChairsCount = department.GetObjectCountByRoomTag("sitting", "waiting_room");
        int normalBedCount = department.GetObjectCountByRoomTag("hospitalization", "hospitalization_normal");
        // Beds are counted by the "hospitalization" object tag inside rooms tagged normal or high,
        // and patients by the same two room types, giving occupied/available for each gauge.
        int highBedCount = department.GetObjectCountByRoomTag("hospitalization", "hospitalization_high");
        int normalPatientCount = department.CountHospitalizedPatientsByRoomType("hospitalization_normal");
        int highPatientCount = department.CountHospitalizedPatientsByRoomType("hospitalization_high");

        m_patientsGaugeWaiting.GetComponentInChildren<GaugeController>().SetValues(waiting, clinicChairsCount);
        m_patientsGaugeNormal.GetComponentInChildren<GaugeController>().SetValues(normalPatientCount, normalBedCount);
        m_patientsGaugeHigh.GetComponentInChildren<GaugeController>().SetValues(highPatientCount, highBedCount);
        m_patientsGaugeDead.GetComponentInChildren<GaugeController>().SetValues(department.m_departmentPersistentData.m_todaysStatistics.m_deadPatients, department.m_departmentPersistentData.m_todaysStatistics.m_deadPatients);
    }

    /// <summary>
    /// Maps the active department's threshold to three bands: below 33 is low (icon 174), below 66
    /// is medium (175), and everything else is high (176). The value 50 set by the button therefore
    /// shows medium, and 100 shows high.
    /// </summary>
    public void UpdateCertaintyUI()
    {
        Department department = Hospital.Instance.GetActiveDepartment();
        if (department.m_departmentPersistentData.m_thresholdOfCertainty < 33)
        {
            m_buttonCertainty.GetComponent<IconButtonController>().SetIcon(174);
            m_textCertainty.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("CERTAINTY_LOW");
        }
        else if (department.m_departmentPersistentData.m_thresholdOfCertainty < 66)
        {
            m_buttonCertainty.GetComponent<IconButtonController>().SetIcon(175);
            m_textCertainty.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("CERTAINTY_MEDIUM");
        }
        else
        {
            m_buttonCertainty.GetComponent<IconButtonController>().SetIcon(176);
            m_textCertainty.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("CERTAINTY_HIGH");
        }

        // Called after the text changes so the localised string gets the right font.
        UIManager.UpdateFont(m_textCertainty);
    }

    /// <summary>
    /// RemoveAllListeners first, so repeated calls from Init and UpdateEmployees leave exactly one
    /// handler on the chief doctor button.
    /// </summary>
    private void AddSeletionListeners()
    {
        m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.RemoveAllListeners();
        m_chiefDoctorSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(0).onClick.AddListener(() =>
        {
            // The selection panel opens only when the active department has at least one doctor to
            // choose from. Otherwise the click does nothing.
            if (Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_doctors.Count > 0)
            {
                m_selectChiefDoctorPanel.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Receives the doctor index chosen in the selection panel and passes it on unchanged to the
    /// active department.
    /// </summary>
    public void OnDoctorSelected(int index)
    {
        Hospital.Instance.GetActiveDepartment().SetChiefDoctor(index);
    }

    /// <summary>
    /// Instantiates one button per required room of the active department's type, for clinic or
    /// hospitalization. Rooms with a minimum count above zero come first, then optional ones, all
    /// numbered with one running index that sets the grid position.
    /// </summary>
    public void CreateRoomButtons(bool clinic)
    {
        GameDBDepartment dbDepartmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        
        GameDBDepartmentRoomRequirement[] requiredRooms = clinic ? dbDepartmentType.RequiredRoomsClinic : dbDepartmentType.RequiredRoomsHospitalization;
        
        List<GameObject> roomButtons = clinic ? m_roomButtons : m_roomButtonsHospitalization;

        // A type with no requirement array for this part gets no buttons, and the list stays
        // empty.
        if (requiredRooms == null)
        {
            return;
        }

        GameObject roomPanel = clinic ? m_roomPanelClinic : m_roomPanelHospitalization;

        int index = 0;
        foreach (GameDBDepartmentRoomRequirement room in requiredRooms)
        {
            if (room.MinCount > 0)
            {
                // The clinic grid uses 5 rows per column and hospitalization 4. The ninth clinic
                // button (index 8) goes to column 1, row 3.
                roomButtons.Add(CreateRoomButton(index++, room.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), roomPanel, clinic ? 5 : 4));
            }
        }
        // The second pass adds optional rooms with a minimum of exactly zero after all required
        // ones. An entry with a negative minimum matches neither pass and gets no button.
        foreach (GameDBDepartmentRoomRequirement room in requiredRooms)
        {
            if (room.MinCount == 0)
            {
                roomButtons.Add(CreateRoomButton(index++, room.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), roomPanel, clinic ? 5 : 4));
            }
        }
    }
    
    /// <summary>
    /// Refreshes the existing buttons in the same order CreateRoomButtons used. A list built for a
    /// different requirement array would be read at the wrong positions.
    /// </summary>
    public void UpdateRoomButtons(bool clinic)
    {
        GameDBDepartment dbDepartmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        
        GameDBDepartmentRoomRequirement[] requiredRooms = clinic ? dbDepartmentType.RequiredRoomsClinic : dbDepartmentType.RequiredRoomsHospitalization;
        
        List<GameObject> roomButtons = clinic ? m_roomButtons : m_roomButtonsHospitalization;
        
        if (requiredRooms == null)
        {
            return;
        }

        int index = 0;
        foreach (GameDBDepartmentRoomRequirement room in requiredRooms)
        {
            if (room.MinCount > 0)
            {
                // A required room shows the success colour once at least one room of that type
                // with its equipment exists, and the hazard colour while there are none.
                Color valueColor = Hospital.Instance.m_activeDepartment.GetEntity().GetRoomCountWithEquipment(room.RoomDatabaseEntryRef.Entry.DatabaseID.ToString()) > 0 ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
                UpdateRoomButton(roomButtons[index], room.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), room.RoomDatabaseEntryRef.Entry.IconIndex, valueColor);

                HoverTooltipDelay hoverComponent = roomButtons[index].GetComponentInChildren<HoverTooltipDelay>();
                // A hovered button's image is scaled to 1.1 and every other button is reset to 1,
                // so the enlargement follows the mouse from frame to frame.
                if (hoverComponent.IsMouseOver())
                {
                    roomButtons[index].GetComponentInChildren<Image>().gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
                }
                else
                {
                    roomButtons[index].GetComponentInChildren<Image>().gameObject.transform.localScale = new Vector3(1, 1, 1);
                }
                index++;
            }
        }
        foreach (GameDBDepartmentRoomRequirement room in requiredRooms)
        {
            if (room.MinCount == 0)
            {
                // An optional room always uses the success colour. When InsuranceManager reports
                // it locked, the icon index is raised by 1 to select the next icon.
                bool isLocked = InsuranceManager.Instance.IsRoomLocked(room.RoomDatabaseEntryRef.Entry);
                UpdateRoomButton(roomButtons[index], room.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), room.RoomDatabaseEntryRef.Entry.IconIndex + (isLocked ? 1 : 0) , UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL);

                HoverTooltipDelay hoverComponent = roomButtons[index].GetComponentInChildren<HoverTooltipDelay>();
                if (hoverComponent.IsMouseOver())
                {
                    roomButtons[index].GetComponentInChildren<Image>().gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
                }
                else
                {
                    roomButtons[index].GetComponentInChildren<Image>().gameObject.transform.localScale = new Vector3(1, 1, 1);
                }
                index++;
            }
        }
    }

    /// <summary>
    /// Creates one room button at a grid cell given by its index and the rows per column. With
    /// index 7 and 5 rows, column = 1 and row = 2, so x = 50 + 115 = 165 and y = -15 - 3 - 52 =
    /// -70.
    /// </summary>
    private GameObject CreateRoomButton(int index, string typeID, GameObject roomPanel, int rows)
    {
        GameObject button = Instantiate(StreamingAssetManager.GetInstance().m_segmentItemSmallIconTextTextPrefab, new Vector3(0, 0, 0), Quaternion.identity);

        int column = index / rows;
        int row = index % rows;

        button.transform.SetParent(roomPanel.transform, false);
        // The z value of 1000 is passed in the anchoredPosition vector; the x and y give the grid
        // placement.
        button.GetComponent<RectTransform>().anchoredPosition = new Vector3(50 + column * 115, MARGIN_TOP - 3 - row * 26, 1000);

        // The lambda captures typeID, so each button sends its own room type to the map editor
        // when clicked.
        button.GetComponentInChildren<Button>().onClick.AddListener(
            () =>
            {
                MapEditorUIController.Instance.OnRoomButtonAction(typeID);
            }
        );

        button.GetComponentInChildren<Button>().gameObject.AddComponent<HoverTooltipDelay>();
        // The button also gets a BuildingModeButtonController, initialised as a room item with the
        // same type ID.
        button.GetComponentInChildren<Button>().gameObject.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.ROOM, typeID);

        return button;
    }
    
    /// <summary>
    /// Shows the localised room name and the number of rooms of that type with their equipment in
    /// the active department, with the icon and colour chosen by the caller.
    /// </summary>
    private void UpdateRoomButton(GameObject prefabButon, string typeID, int iconIndex, Color color)
    {
        int count = Hospital.Instance.GetActiveDepartment().GetRoomCountWithEquipment(typeID);

        prefabButon.GetComponentInChildren<SegmentItemIconTextTextIconController>().UpdateData(
            StringTable.GetInstance().GetLocalizedText(typeID),
            count.ToString(),
            iconIndex,
            color);
    }
}
