/*
 * Drives the character info panel: selecting an entity through the Character setter records it in
 * the bookmark history, broadcasts a selection event and shows either the patient or the employee
 * sub-panel. Init builds eight history tabs and wires every button, and it runs once, from
 * whichever of Start or the setter comes first. Update runs each frame and also straight after
 * each selection, refreshing tabs, draw order, portrait, status text, icons and the camera-follow
 * state from the entity behind the stored pointer. The department picker calls back into
 * OnDepartmentSelected, which moves patients or employees to the chosen department.
 */
using GLib;
using Solrelix;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Registers itself as the SelectDepartmentListener of the department picker in Init, so
/// OnDepartmentSelected is its callback.
/// </summary>
public class CharacterPanelController : MonoBehaviour, SelectDepartmentListener
{
    public GameObject m_patientPanel;
    public GameObject m_employeePanel;
    public GameObject m_perkPanel;
    public GameObject m_buttonClose;

    public GameObject m_name;
    public GameObject m_genderage;
    public GameObject m_occupation;
    public GameObject m_insurance;
    public GameObject m_status;

    public GameObject m_personalInfoPanel;
    public GameObject m_personalInfoButtonsPanel;

    public GameObject m_portraitPanel;
    public PortraitSlot m_portraitSlot;

    public GameObject m_satisfactionGauge;

    public GameObject m_buttonDismiss;
    public GameObject m_buttonGoTo;
    public GameObject m_buttonAssignWorkspace;
    public GameObject m_buttonSwtichShift;
    public GameObject m_buttonFollow;
    public GameObject m_iconReferral;
    public GameObject m_iconCritical;
    /// <summary>
    /// Camera-follow flag: while true, Update moves the floor and camera to the character every
    /// frame. Each new selection and the follow button reset or toggle it.
    /// </summary>
    public bool m_follow = false;

    public GameObject m_patientsTable;

    public GameObject m_buttonOpenPatientsTable;

    public GameObject m_buttonAssignToDepartment;
    public GameObject m_assignToDepartmentPanel;
    public GameObject m_buttonSelectDepartmentSmall;

    public GameObject m_panelDisabled;

    public GameObject m_selectDoctorPanel;

    public GameObject m_nameCharacterPanel;
    public GameObject m_nameCharacterButton;

    /// <summary>
    /// Pointer to the shown entity; every handler and Update resolve it again with GetEntity, so a
    /// removed entity shows up as null rather than as a stale reference.
    /// </summary>
    private EntityIDPointer<Entity> m_character;

    private PerkPanelController m_perkPanelController;

    public GameObject m_prefabTabButton;
    /// <summary>
    /// Replaced in Init by a fresh list of eight instantiated tabs, and Update indexes it from 0 to
    /// 7, so it must hold eight tabs before Update runs.
    /// </summary>
    public List<GameObject> m_characterTabs;

    /// <summary>
    /// Guards Init so tabs and listeners are created once, although both Start and the setter may
    /// request it.
    /// </summary>
    private bool m_initialized = false;

    /// <summary>
    /// Set in Start, so it refers to the last instance whose Start ran.
    /// </summary>
    public static CharacterPanelController DEBUG_Instance = null;

    /// <summary>
    /// Setting a character is the selection path: it resets follow, fires a role-specific event,
    /// records history, picks and sizes the sub-panel and refreshes at once through Update.
    /// </summary>
    public Entity Character
    {
        get { return m_character.GetEntity(); }
        set
        {
            // Only a real change to a non-null character resets follow and broadcasts an event;
            // reselecting the same character skips straight to the layout refresh below.
            if (m_character != value && value != null)
            {
                m_follow = false;
                UpdateFollowButton();
                m_character = value;

                // BEWARE! THIS IS THE CLICK ENTRY POINT! On every new click, m_character changes and the logic in this conditional block runs!
                if (value.GetComponent<BehaviorPatient>() != null)
                {
                    // Examinations are recomputed for the patient's current medical condition and
                    // the availability flag is marked dirty before the event goes out, so
                    // listeners see fresh examination data.
                    value.GetComponent<ProcedureComponent>().UpdateAllExaminationsForMedicalCondition(value.GetComponent<BehaviorPatient>().GetComponent<BehaviorPatient>().m_state.m_medicalCondition, -1);
                    value.GetComponent<ProcedureComponent>().m_examinationAvailabilityDirty = true;
                    // One event per role, chosen in order patient, doctor, nurse, lab specialist;
                    // the first matching component wins, and other roles send no event.
                    GlobalEvent e = new GlobalEvent();
                    e.m_eventType = GlobalEventType.CHARACTER_SELECTED_PATIENT;
                    e.m_entity = m_character;
                    GlobalEventManager.Instance.OnGlobalEvent(e);
                }
                else if (value.GetComponent<BehaviorDoctor>() != null)
                {
                    GlobalEvent e = new GlobalEvent();
                    e.m_eventType = GlobalEventType.CHARACTER_SELECTED_DOCTOR;
                    e.m_entity = m_character;
                    GlobalEventManager.Instance.OnGlobalEvent(e);
                }
                else if (value.GetComponent<BehaviorNurse>() != null)
                {
                    GlobalEvent e = new GlobalEvent();
                    e.m_eventType = GlobalEventType.CHARACTER_SELECTED_NURSE;
                    e.m_entity = m_character;
                    GlobalEventManager.Instance.OnGlobalEvent(e);
                }
                else if (value.GetComponent<BehaviorLabSpecialist>() != null)
                {
                    GlobalEvent e = new GlobalEvent();
                    e.m_eventType = GlobalEventType.CHARACTER_SELECTED_LAB_SPECIALIST;
                    e.m_entity = m_character;
                    GlobalEventManager.Instance.OnGlobalEvent(e);
                }
            }
            // The pointer is stored here for every set, including null and a repeat of the same character.
            m_character = value;
            // Each set closes any open department picker, so it never stays open for a previous
            // character.
            m_assignToDepartmentPanel.SetActive(false);

            // The setter may run before Start, so it must build tabs and listeners itself before
            // the layout code below touches them.
            if (!m_initialized)
            {
                Init();
            }

            if (m_character != null)
            {
                // History is updated before Update runs at the end, so the new entry's tab is
                // already shown in this same refresh.
                BookmarkedCharacterManager.Instance.AddCharacterToHistory(value);

                if (m_character.GetEntity().GetComponent<BehaviorPatient>() != null)
                {
                    // The sub-panel is shifted left by half its width, e.g. a width of 400 puts it
                    // at x = -200, then the root panel's height becomes 830 for patients.
                    m_patientPanel.GetComponent<RectTransform>().localPosition = new Vector2(-m_patientPanel.GetComponent<RectTransform>().sizeDelta.x / 2, 0);
                    m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().SetCharacter(value);
                    m_patientPanel.SetActive(true);
                    m_employeePanel.SetActive(false);
                    GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 830);
                }
                else
                {
                    // Any non-patient takes the employee layout and a shorter root height of 665.
                    m_employeePanel.GetComponent<RectTransform>().localPosition = new Vector2(-m_employeePanel.GetComponent<RectTransform>().sizeDelta.x / 2, 0);
                    m_patientPanel.SetActive(false);
                    m_employeePanel.SetActive(true);
                    GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, 665);
                }
            }
            // Called directly so the panel is filled in the same frame as the selection rather
            // than on the next per-frame tick.
            Update();
        }
    }

    /// <summary>
    /// Unity start callback; Init runs here only if no earlier Character set already ran it.
    /// </summary>
    public void Start()
    {
        DEBUG_Instance = this;

        if (!m_initialized)
        {
            Init();
        }
    }

    /// <summary>
    /// Builds the tab strip and attaches all button handlers; the handlers read m_character when
    /// clicked, not when attached, so they act on whatever character is shown at that moment.
    /// </summary>
    void Init()
    {
        // Create 8 character tabs that will appear to the left of the panel
        // These will be collapsed and non-interactable until we add some history entries
        m_characterTabs = new List<GameObject>(8);
        // Tabs are stacked 68 units apart starting at y = -50, so tab 0 sits at -50 and tab 7 at
        // -526, along the panel's right edge at half its width.
        for (int i = 0; i < 8; ++i)
        {
            GameObject tabGO = GameObject.Instantiate(m_prefabTabButton);
            tabGO.name = "CharacterTab(Clone)" + i;
            tabGO.transform.SetParent(this.gameObject.transform);
            tabGO.GetComponent<RectTransform>().localPosition = new Vector2(GetComponent<RectTransform>().sizeDelta.x / 2, -50 - i * 68);
            tabGO.GetComponent<RectTransform>().localScale = Vector3.one;

            // The index is copied into a per-iteration local because the lambdas would otherwise
            // all share the loop variable i and see 8 once the loop ends.
            var indexForCallback = i;

            tabGO.GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                // Clicking a tab reselects that history entry through the setter, which fires the
                // selection event and refreshes the panel; an entry whose entity is gone is
                // ignored.
                var entity = BookmarkedCharacterManager.Instance.GetCharacterHistory()[indexForCallback].GetEntity();
                if (entity != null)
                {
                    Character = entity;
                }
            });
            tabGO.GetComponentInChildren<IconButtonController>().SetOnClickedDelegate(() =>
            {
                // The tab's icon button removes that entry from history; Update then hides tabs
                // beyond the new count.
                BookmarkedCharacterManager.Instance.GetCharacterHistory().RemoveAt(indexForCallback);
            });

            // Each tab is registered as an input-blocking panel so clicks on it are not treated as
            // map clicks.
            MapEditorUIController.Instance.m_panelsBlockingInput.Add(tabGO);
            m_characterTabs.Add(tabGO);
        }

        m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().Init();
        m_perkPanelController = m_perkPanel.GetComponent<PerkPanelController>();
        m_perkPanelController.Init();

        if (m_buttonDismiss.GetComponent<IconButtonController>() != null)
        {
            // Entities carrying BehaviorTest are deleted and dismissed; any other character is
            // fired and the current floor's rooms and the active department are revalidated.
            m_buttonDismiss.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                Entity entity = m_character.GetEntity();
                if(entity.GetComponent<BehaviorTest>() != null)
                {
                    entity.GetComponent<BehaviorTest>().OnDelete();
                    Hospital.Instance.DismissCharacter(entity);
                }
                else
                {
                    entity.GetComponent<EmployeeComponent>().GetFired();
                    Hospital.Instance.GetCurrentFloor().ValidateRooms();
                    MapScriptInterface.Instance.GetActiveDepartment().Validate();
                }

            });
        }

        m_buttonGoTo.GetComponent<Button>().onClick.AddListener(() =>
        {
            Entity entity = m_character.GetEntity();
            // The floor index is switched and OnFloorChanged is raised before the camera jump, so
            // the camera targets a tile on the floor that is now shown.
            Hospital.Instance.m_currentFloorIndex = m_character.GetEntity().GetComponent<WalkComponent>().GetFloorIndex();
            MapEditorController.sm_instance.OnFloorChanged();
            CameraController.sm_instance.ForceTo(entity.GetComponent<WalkComponent>().GetCurrentTile(), entity.GetComponent<WalkComponent>().GetFloorIndex());
        });

        m_buttonAssignWorkspace.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            Entity character = m_character.GetEntity();

            // A missing desk pointer and a desk pointer whose entity is gone both leave workSpace
            // null, which skips the camera jump but still enters assignment mode.
            TileObject workSpace = character.GetComponent<EmployeeComponent>().m_state.m_workDesk == null ? null : character.GetComponent<EmployeeComponent>().m_state.m_workDesk.GetEntity();
            if (workSpace != null)
            {
                Hospital.Instance.m_currentFloorIndex = workSpace.GetFloorIndex();
                MapEditorController.sm_instance.OnFloorChanged();
                CameraController.sm_instance.ForceTo(workSpace.m_state.m_position, workSpace.GetFloorIndex());
            }

            // Switches to logistics view and puts the editor into workspace-assigning mode for
            // this character, listing workspaces of all departments, then hides the logistics
            // panel and its right side.
            ViewModeController.Instance.SwitchMode(ViewModes.LOGISTICS);
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.AssigningWorkspace;

            LogisticsUIController.Instance.m_characterSelectingWorkspace = m_character;
            LogisticsUIController.Instance.m_mode = LogisticsUIControllerMode.ALL_DEPARTMENT_WORKSPACES;
            LogisticsUIController.Instance.UpdateWorkspacePanels();

            MapEditorUIController.Instance.m_logisticsPanel.SetActive(false);
            MapEditorUIController.Instance.m_logisticsPanel.GetComponent<DepartmentManagementLogisticsHybridController>().m_panelRight.SetActive(false);
        });

        m_buttonSwtichShift.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            Entity character = m_character.GetEntity();
            EmployeeComponent employee = character.GetComponent<EmployeeComponent>();

            // Toggles between DAY and NIGHT. Any shift other than DAY becomes DAY.
            Shift newShift = employee.m_state.m_shift == Shift.DAY ? Shift.NIGHT : Shift.DAY;
            LogisticsUIController.SwitchShift(character, newShift);

            // The department is validated after the shift change so its checks see the new shift.
            Department department = character.GetComponent<Behavior>().GetDepartment();
            department.Validate();
        });

        m_buttonOpenPatientsTable.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_patientsTable.SetActive(true);
            // The table is filtered by the shown character after it is activated.
            m_patientsTable.GetComponent<PatientsTable>().SetFilter(m_character.GetEntity());
        });

        m_buttonFollow.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            m_follow = !m_follow;
            UpdateFollowButton();
        });

        // Both department buttons share AssignToDepartment, so they apply the same transfer block
        // rules.
        m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetOnClickedDelegate(AssignToDepartment);
        m_buttonSelectDepartmentSmall.GetComponent<IconButtonController>().SetOnClickedDelegate(AssignToDepartment);

        m_buttonClose.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Only the pointer is cleared here; Update hides the panel once the stored pointer
            // yields no entity.
            m_character = null;
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
        });

        m_employeePanel.GetComponent<CharacterPanelSkillPanelController>().Init();
        m_employeePanel.GetComponent<CharacterPanelWorkPanelController>().Init();
        m_employeePanel.GetComponent<CharacterPanelPatientsPanelController>().Init();
        m_employeePanel.GetComponent<CharacterPanelRolesPanelController>().Init();

        // The picker reports its choice back through OnDepartmentSelected on this controller.
        m_assignToDepartmentPanel.GetComponent<SelectDepartmentFloatingController>().SetListener(this);

        m_nameCharacterButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            Entity character = m_character.GetEntity();

            // The naming dialog is moved to the sibling index that equals this panel's parent's
            // child count minus one, then filled with the current first and last name.
            m_nameCharacterPanel.GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.parent.childCount - 1);
            m_nameCharacterPanel.GetComponent<EditNamePanelController>().SetText(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_firstName, character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_lastName);
            // The UI enters Dialog state and records the dialog as active until the edit callback
            // below puts it back to Normal.
            UIStateManager.GetInstance().SetState(UIState.Dialog);
            InGameMenuController.Instance.m_activeDialogPanel = m_nameCharacterPanel;
            m_nameCharacterPanel.SetActive(true);
        });

        // On confirm the name is written to the character shown at confirm time, the dialog closes
        // and the UI returns to Normal state.
        m_nameCharacterPanel.GetComponent<EditNamePanelController>().SetDelegateOnTextEdited((string firstName, string lastName) =>
        {
            Entity character = m_character.GetEntity();
            character.GetComponent<CharacterPersonalInfoComponent>().SetName(firstName, lastName);
            m_nameCharacterPanel.SetActive(false);
            UIStateManager.GetInstance().SetState(UIState.Normal);
            InGameMenuController.Instance.m_activeDialogPanel = null;
        });

        m_initialized = true;
    }

    /// <summary>
    /// Shows the follow state by making the button's normal colour opaque white when following and
    /// fully transparent otherwise.
    /// </summary>
    public void UpdateFollowButton()
    {
        ColorBlock cb = m_buttonFollow.GetComponentInChildren<Button>().colors;
        cb.normalColor = m_follow ? Color.white : new Color(1, 1, 1, 0);
        m_buttonFollow.GetComponentInChildren<Button>().colors = cb;
        // Deactivating and reactivating re-enables the Button, so it reapplies its colour state
        // from the new block.
        m_buttonFollow.SetActive(false);
        m_buttonFollow.SetActive(true);
    }

    /// <summary>
    /// Moves the shown character to department index, and returns false only when a patient
    /// transfer is refused; employee moves and other cases return true.
    /// </summary>
    public bool OnDepartmentSelected(int index)
    {
        Department department = Hospital.Instance.m_departments[index];
        Entity character = m_character.GetEntity();
        if (m_character != null && character.GetComponent<BehaviorPatient>() != null)
        {
            HospitalizationComponent hospC = character.GetComponent<HospitalizationComponent>();
            // A patient may move when still hospitalized, not dead, and the target has a working
            // hospitalization; or when not hospitalized and the target has a working clinic. E.g.
            // a clinic patient going to a department without a working clinic is refused.
            bool shouldHospitalize = ((hospC.m_state.m_hospitalizationState != HospitalizationState.Dead && hospC.IsHospitalized() && department.HasWorkingHospitalization())
               || (!hospC.IsHospitalized() && department.HasWorkingClinic()));
            // Radiology is refused as a target whatever the checks above give.
            if(department.m_departmentPersistentData.m_departmentType == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY"))
            {
                shouldHospitalize = false;
            }

            if (shouldHospitalize)
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
                // The patient leaves the old department's list before ChangeDepartment, which
                // keeps the hospitalized flag it had.
                character.GetComponent<BehaviorPatient>().m_state.m_department.GetEntity().RemovePatient(character);
                character.GetComponent<BehaviorPatient>().ChangeDepartment(department, hospC.IsHospitalized());

                return true;
            }

            // cannot transfer
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            return false;
        }
        else if (m_character != null && character.GetComponent<EmployeeComponent>() != null)
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
            character.GetComponent<EmployeeComponent>().SwitchDepartment(department);
            // The home room is cleared because it belonged to the old department.
            character.GetComponent<EmployeeComponent>().m_state.m_homeRoom = null;
        }

        return true;
    }

    /// <summary>
    /// Opens the department picker unless the patient is in the ICU, collapsing, collapsing in bed,
    /// being transported or being stabilized; these match the cases for which Update picks the
    /// blocked tooltips.
    /// </summary>
    public void AssignToDepartment()
    {
        Entity character = m_character.GetEntity();
        BehaviorPatient patientA = character.GetComponent<BehaviorPatient>();
        if (patientA != null && ((patientA.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU")) || patientA.m_state.m_patientState == PatientState.Collapsing
            || character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing
            || character.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed
            || character.GetComponent<HospitalizationComponent>().IsBeingTransported()
            || character.GetComponent<HospitalizationComponent>().IsBeingStabilized()))
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            return;
        }

        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
        m_assignToDepartmentPanel.SetActive(true);
    }

    /// <summary>
    /// Per-frame refresh; also called from the setter. Rebuilds tabs and draw order first, then
    /// fills the panel or hides it when the entity is gone.
    /// </summary>
    public void Update()
    {
        Entity entity = m_character.GetEntity();

        // Update all visible history tabs
        for (int i = 0; i < 8; ++i)
        {
            // At most eight history entries get a tab; entries beyond the eighth are not shown.
            if (i < BookmarkedCharacterManager.Instance.GetCharacterHistory().Count)
            {
                m_characterTabs[i].SetActive(true);
                Entity bookmarkedEntity = BookmarkedCharacterManager.Instance.GetCharacterHistory()[i].GetEntity();
                m_characterTabs[i].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(bookmarkedEntity).GetTexture();
                m_characterTabs[i].GetComponentInChildren<Text>().text = bookmarkedEntity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

                // The first two Images in the tab, inactive ones included, act as selected and
                // unselected backgrounds, and only one of them is shown.
                Image[] bgs = m_characterTabs[i].GetComponentsInChildren<Image>(true);
                bool isSelected = BookmarkedCharacterManager.Instance.GetCharacterHistory()[i].GetEntity() == entity;
                bgs[0].gameObject.SetActive(isSelected);
                bgs[1].gameObject.SetActive(!isSelected);
            }
            else
            {
                m_characterTabs[i].SetActive(false);
            }
        }

        // First decide the z order (draw above other windows, but below its own tabs)
        for( int i = 0; i < 8; ++i )
        {
            if (i < BookmarkedCharacterManager.Instance.GetCharacterHistory().Count)
            {
                // Later tabs get lower sibling indices, so earlier ones draw on top; e.g. with 20
                // children tab 0 goes to 18 and tab 1 to 17.
                m_characterTabs[i].GetComponent<RectTransform>().SetSiblingIndex(this.gameObject.transform.parent.childCount - 2 - i);
            }
        }
        // Then if am possibility that we have the currently selected character as a bookmark too, move that bookmark to top
        for (int i = 0; i < 8; ++i)
        {
            if (i < BookmarkedCharacterManager.Instance.GetCharacterHistory().Count)
            {
                if (BookmarkedCharacterManager.Instance.GetCharacterHistory()[i].GetEntity() == entity)
                {
                    // This second pass runs after the first so the selected character's tab ends
                    // at the highest slot any tab uses.
                    m_characterTabs[i].GetComponent<RectTransform>().SetSiblingIndex(this.gameObject.transform.parent.childCount - 2);
                }
            }
        }

        // Keeps the doctor selection panel as the last child, drawn above the rest of this panel.
        m_selectDoctorPanel.GetComponent<RectTransform>().SetSiblingIndex(this.gameObject.transform.childCount - 1);

        if (entity == null)
        {
            // A vanished entity clears the pointer and hides the whole panel; the tabs updated
            // above still reflect history.
            m_character = null;
            gameObject.SetActive(false);
        }
        else
        {
            // Characters with personal info get a portrait and the full info panel; other entities
            // show only their Name.
            if (entity.GetComponent<CharacterPersonalInfoComponent>() != null)
            {
                m_portraitPanel.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(entity).GetTexture();
                GetComponentInChildren<PersonalInfoPanelController>().FillPersonalInfo(entity);
            }
            else
            {
                m_name.GetComponent<Text>().text = entity.Name;
                UIManager.UpdateFont(m_name);
            }

            // Total satisfaction is shown against a maximum of 100.
            m_satisfactionGauge.GetComponent<GaugeIconsController>().SetValues(entity.GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);

            if (m_buttonGoTo.GetComponentInChildren<HoverTooltipDelay>().ShouldShowToolTip())
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_CENTER_CHARACTER");
            }

            BehaviorPatient bp = entity.GetComponent<BehaviorPatient>();
            BehaviorDoctor bd = entity.GetComponent<BehaviorDoctor>();
            BehaviorNurse bn = entity.GetComponent<BehaviorNurse>();
            BehaviorLabSpecialist bl = entity.GetComponent<BehaviorLabSpecialist>();
            BehaviorJanitor bj = entity.GetComponent<BehaviorJanitor>();
            BehaviorParamedic bpara = entity.GetComponent<BehaviorParamedic>();

            SkillSet skillDisplaySet = null;
            if (bp != null)
            {
                // Tooltip choice follows the same order as AssignToDepartment's block: ICU first,
                // then collapse, transport or stabilization, else the normal tooltip.
                if (bp.GetDepartment().GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_ICU"))
                {
                    m_buttonAssignToDepartment.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SELECT_DEPARTMENT_ICU");
                }
                else if (bp.m_state.m_patientState == PatientState.Collapsing 
                        || entity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.Collapsing
                        || entity.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.CollapsingInBed
                        || entity.GetComponent<HospitalizationComponent>().IsBeingTransported()
                        || entity.GetComponent<HospitalizationComponent>().IsBeingStabilized())
                {
                    m_buttonAssignToDepartment.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SELECT_DEPARTMENT_TRANSPORTED");
                }
                else
                {
                    m_buttonAssignToDepartment.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SELECT_DEPARTMENT");
                }

                // The panel is re-shown on each refresh, and the department button icon follows
                // the patient's current department.
                gameObject.SetActive(true);

                m_patientPanel.GetComponent<CharacterPanelPatientPanelController>().FillPatientData(bp);
                m_status.GetComponent<Text>().text = bp.GetStateDescription();
                m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetIcon(bp.GetDepartment().GetDepartmentType().IconID);
            }
            else
            {
                m_buttonAssignToDepartment.GetComponentInChildren<IconButtonController>().SetTextLocID("TOOLTIP_SELECT_DEPARTMENT");
                gameObject.SetActive(true);

                EmployeeComponent employee = entity.GetComponent<EmployeeComponent>();
                if (employee != null)
                {
                    // Dismiss and shift icons follow the fired flag and the shift, so they update
                    // right after a dismiss or shift toggle.
                    m_buttonDismiss.GetComponent<IconButtonController>().SetIcon(employee.m_state.m_fired ? 83 : 82);
                    m_buttonSwtichShift.GetComponent<IconButtonController>().SetIcon(employee.m_state.m_shift == Shift.DAY ? 232 : 233);
                    // Only employees set this, and it gates the skill, work, patient and role
                    // sub-panel refresh below.
                    skillDisplaySet = employee.m_state.m_skillSet;
                    // Status checks run in order and the first match wins; a fired employee shows
                    // FIRED whatever role it has.
                    if (employee.IsFired())
                    {
                        m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("FIRED");
                    }
                    else if (bd != null)
                    {
                        // The localisation key is built from a prefix plus the enum name, e.g.
                        // DOCTOR_STATE_ followed by the doctor state's name.
                        m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("DOCTOR_STATE_" + bd.m_state.m_doctorState);
                    }
                    else if (bn != null)
                    {
                        m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("NURSE_STATE_" + bn.m_state.m_nurseState);
                    }
                    else if (bj != null)
                    {
                        m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("JANITOR_STATE_" + bj.m_state.m_janitorState);
                    }
                    else if (bl != null)
                    {
                        m_status.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TECHNOLOGIST_STATE_" + bl.m_state.m_labSpecialistState);
                    }
                    else if (bpara != null)
                    {
                        // Paramedic state is shown as its raw enum name without localisation.
                        m_status.GetComponent<Text>().text = bpara.m_state.m_paramedicState.ToString();
                    }
                    UIManager.UpdateFont(m_status);

                    m_buttonAssignToDepartment.GetComponent<IconButtonController>().SetIcon(entity.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity().GetDepartmentType().IconID);
                }
            }

            if (skillDisplaySet != null)
            {
                m_employeePanel.GetComponent<CharacterPanelSkillPanelController>().UpdateSkills(entity.GetComponent<EmployeeComponent>());
                m_employeePanel.GetComponent<CharacterPanelWorkPanelController>().UpdateWorkData(entity.GetComponent<EmployeeComponent>());
                m_employeePanel.GetComponent<CharacterPanelPatientsPanelController>().UpdatePatients(entity);
                m_employeePanel.GetComponent<CharacterPanelRolesPanelController>().UpdateData(entity);
            }

            if (m_perkPanelController != null)
            {
                m_perkPanelController.FillPerks(entity.GetComponent<PerkComponent>().m_perkSet);
            }

            // Follow moves the floor only when it differs, so OnFloorChanged fires only on a real
            // floor change, but the camera is forced to the current position each frame.
            if (m_follow)
            {
                int curFloor = Hospital.Instance.m_currentFloorIndex;
                if (entity.GetComponent<WalkComponent>().GetFloorIndex() != curFloor)
                {
                    Hospital.Instance.m_currentFloorIndex = entity.GetComponent<WalkComponent>().GetFloorIndex();
                    MapEditorController.sm_instance.OnFloorChanged();
                }
                CameraController.sm_instance.ForceTo(entity.GetComponent<WalkComponent>().m_state.m_currentPosition, entity.GetComponent<WalkComponent>().GetFloorIndex());
            }

            m_iconReferral.SetActive(bp != null && bp.m_state.m_fromReferral);
            // The critical icon shows only for patients whose worst known hazard is High.
            m_iconCritical.SetActive(bp != null && bp.GetWorstKnownHazard() == SymptomHazard.High);

            // Patients who have not finished reception get the disabling overlay; it is moved to
            // the last child so it covers the rest of its parent.
            m_panelDisabled.SetActive(entity.GetComponent<BehaviorPatient>() != null && !entity.GetComponent<BehaviorPatient>().m_state.m_finishedAtReception);
            m_panelDisabled.GetComponent<RectTransform>().SetSiblingIndex(m_panelDisabled.transform.parent.childCount - 1);
        }
    }

}
