/*
 * Drives the hiring screen: each frame it picks the candidate list for the chosen staff type from
 * HiringManager's available characters for the active department, fills up to four candidate cards
 * from it, and refreshes the department label, required-skill display and staff statistics. Button
 * handlers wired once in Init change the staff type, shift, department or candidate pool, and most
 * of them do nothing while HiringManager holds a workspace. Update depends on the cards and
 * handlers built by Init, so both Start and Update call Init behind the m_initialized flag. The
 * class also acts as the listener for the floating department selector.
 */
using System.Collections.Generic;
using GLib;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HiringPanelController : MonoBehaviour, SelectDepartmentListener
{
    public GameObject m_panel;
	/// <summary>
	/// Reassigned every Update to the list object held by HiringManager for the current type and
	/// active department.
	/// </summary>
	private List<Entity> m_characters;
	/// <summary>
	/// Update returns early for anything other than the four staff types, so only those values show
	/// candidates.
	/// </summary>
	private LopitalTypes m_characterType;

	public GameObject m_buttonDoctors;
	public GameObject m_buttonNurses;
	public GameObject m_buttonLabSpecialists;
	public GameObject m_buttonJanitors;
	public GameObject m_buttonDayShift;
	public GameObject m_buttonNightShift;
	public GameObject m_textRequiredSkillLabel;
	public GameObject m_textRequiredSkill;
	public GameObject m_iconRequiredSkill;
	public GameObject m_buttonSelectDepartment;
	public GameObject m_panelSelectDepartment;
	public GameObject m_textDepartmentName;
	public GameObject m_buttonClose;
	public GameObject m_buttonReroll;
	public GameObject m_buttonUncoverPerks;
	public GameObject m_buttonCycleLevels;
	public GameObject m_textStatisticsDoctors;
	public GameObject m_textStatisticsNurses;
	public GameObject m_textStatisticsSpecialists;
	public GameObject m_textStatisticsJanitors;
	public GameObject m_tutorialCoverForHiring;

	public GameObject m_personalInfoPanelPrefab;
	/// <summary>
	/// The four candidate cards built in Init; Update shows card i only while the current list has
	/// more than i entries.
	/// </summary>
	private List<GameObject> m_personalInfoPanels;
	private bool m_initialized;
	/// <summary>
	/// Frames left before reroll accepts another click: each reroll sets it to 2 and every Update
	/// subtracts one, so a second click within two frames is ignored.
	/// </summary>
	private int m_agencyPortraitGenerationSafetyDelay;

	/// <summary>
	/// Start and Update both guard Init with m_initialized, so the handlers are added and the cards
	/// built only once.
	/// </summary>
	public void Start()
    {
        if (!m_initialized)
            Init();
    }

	private void Init()
	{
		// Values at or below CharacterPatient are not staff types, and the default zero value
		// falls here, so the screen opens on doctors.
		if (m_characterType <= LopitalTypes.CharacterPatient)
			m_characterType = LopitalTypes.CharacterDoctor;
		
		// Cards are stacked downwards, one card height apart; with a card height of 100 the
		// anchored y values come out as -348, -448, -548 and -648.
		m_personalInfoPanels = new List<GameObject>();
		for (int i = 0; i < 4; i++)
		{
			GameObject panel = Instantiate(m_personalInfoPanelPrefab);
			panel.transform.SetParent(gameObject.transform);
			panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, panel.GetComponent<RectTransform>().sizeDelta.y / 2 - panel.GetComponent<RectTransform>().sizeDelta.y * i - 398);
			panel.GetComponent<HiringCardCharacterPanelController>().Init(gameObject);
			// Scale is reset after reparenting because SetParent keeps the world transform by
			// default, which can leave the card scaled to match its new parent.
			panel.GetComponent<RectTransform>().localScale = Vector3.one;
			m_personalInfoPanels.Add(panel);
		}

		// Making the tutorial cover the last sibling makes it draw above the cards just added.
		m_tutorialCoverForHiring.GetComponent<RectTransform>().SetSiblingIndex(transform.childCount - 1);
		
		m_panelSelectDepartment.SetActive(false);
		// The department picker opens only while no workspace is set; the same guard locks the
		// four staff-type buttons below.
		m_buttonSelectDepartment.GetComponent<Button>().onClick.AddListener(delegate
		{
			if (HiringManager.Instance.m_workspace == null)
				m_panelSelectDepartment.SetActive(true);
		});

		m_buttonDoctors.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			if (HiringManager.Instance.m_workspace == null)
				SetCharacterType(LopitalTypes.CharacterDoctor);
		});

		m_buttonNurses.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			if (HiringManager.Instance.m_workspace == null)
				SetCharacterType(LopitalTypes.CharacterNurse);
		});

		m_buttonJanitors.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			if (HiringManager.Instance.m_workspace == null)
				SetCharacterType(LopitalTypes.CharacterJanitor);
		});

		m_buttonLabSpecialists.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			if (HiringManager.Instance.m_workspace == null)
				SetCharacterType(LopitalTypes.CharacterLabSpecialist);
		});

		// Clearing the workspace here lifts the lock the other buttons check.
		m_buttonClose.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			HiringManager.Instance.m_workspace = null;
			m_panel.SetActive(false);
		});

		// Reroll replaces the candidate pool for the active department's type: the old candidates
		// are destroyed first, a fresh AvailableCharacters is stored under the same type and
		// filled, and 2500 is spent under the hiring-agency category. Clicks while the delay is
		// above zero do nothing and cost nothing.
		m_buttonReroll.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			if (m_agencyPortraitGenerationSafetyDelay <= 0)
			{
				GameDBDepartment type = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
				HiringManager.Instance.DestroyAvailableCharacters(HiringManager.Instance.m_availableCharacters[type]);
				HiringManager.Instance.m_availableCharacters.Put(type, new AvailableCharacters());

				HiringManager.Instance.GenerateAvailableCharacters(HiringManager.Instance.m_availableCharacters[type], type);
				Hospital.Instance.Spend(2500, ExpenseCategory.HIRING_AGENCY);
				m_agencyPortraitGenerationSafetyDelay = 2;
			}
		});

		// Reveals every perk of each current-type candidate for the active department and charges
		// 1000; the default case returns before Spend, so a non-staff type costs nothing. Unlike
		// the type buttons, this runs even while a workspace is set.
		m_buttonUncoverPerks.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			GameDBDepartment type = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
			switch (m_characterType)
			{
				case LopitalTypes.CharacterDoctor:
					foreach (Entity character in HiringManager.Instance.m_availableCharacters[type].m_availableDoctors)
						character.GetComponent<PerkComponent>().RevealAllPerks(false);
					break;
				case LopitalTypes.CharacterNurse:
					foreach (Entity character in HiringManager.Instance.m_availableCharacters[type].m_availableNurses)
						character.GetComponent<PerkComponent>().RevealAllPerks(false);
					break;
				case LopitalTypes.CharacterJanitor:
					foreach (Entity character in HiringManager.Instance.m_availableCharacters[type].m_availableJanitors)
						character.GetComponent<PerkComponent>().RevealAllPerks(false);
					break;
				case LopitalTypes.CharacterLabSpecialist:
					foreach (Entity character in HiringManager.Instance.m_availableCharacters[type].m_availableLabSpecialists)
						character.GetComponent<PerkComponent>().RevealAllPerks(false);
					break;
				default:
					return;
			}
			Hospital.Instance.Spend(1000, ExpenseCategory.HIRING_AGENCY);
		});

		// The shift buttons set HiringManager's shift and refresh both this panel's and
		// LogisticsUIController's shift buttons; while a workspace is set they only play the
		// forbidden sound.
		m_buttonDayShift.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			if (HiringManager.Instance.m_workspace == null)
			{
				HiringManager.Instance.m_shift = Shift.DAY;
				LogisticsUIController.Instance.UpdateDayNightButtons();
				UpdateShiftButtons();
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
			}
			else {
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
			}
		});

		m_buttonNightShift.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate ()
		{
			if (HiringManager.Instance.m_workspace == null)
			{
				HiringManager.Instance.m_shift = Shift.NIGHT;
				LogisticsUIController.Instance.UpdateDayNightButtons();
				UpdateShiftButtons();
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
			}
			else {
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1f);
			}
		});

		m_panelSelectDepartment.GetComponent<SelectDepartmentFloatingController>().SetListener(this);

		m_initialized = true;
	}

	/// <summary>
	/// Gives the pair of shift buttons one icon set for DAY and another for any other shift value.
	/// </summary>
	public void UpdateShiftButtons()
	{
		if (HiringManager.Instance.m_shift == Shift.DAY)
		{
			m_buttonDayShift.GetComponent<IconButtonController>().SetIcon(298);
			m_buttonNightShift.GetComponent<IconButtonController>().SetIcon(233);
		}
		else
		{
			m_buttonDayShift.GetComponent<IconButtonController>().SetIcon(232);
			m_buttonNightShift.GetComponent<IconButtonController>().SetIcon(299);
		}
	}

	public void Update()
	{
		if (!m_initialized)
			Init();

		// The delay counts down before the switch below, so it keeps falling even on frames where
		// that switch returns early.
		if (m_agencyPortraitGenerationSafetyDelay > 0)
			m_agencyPortraitGenerationSafetyDelay--;

		// All four type buttons are reset to white first, so only the selected one keeps the
		// active colour.
		m_buttonDoctors.GetComponent<Image>().color = Color.white;
		m_buttonNurses.GetComponent<Image>().color = Color.white;
		m_buttonJanitors.GetComponent<Image>().color = Color.white;
		m_buttonLabSpecialists.GetComponent<Image>().color = Color.white;
		GameDBDepartment gmbType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
		switch (m_characterType)
		{
			case LopitalTypes.CharacterDoctor:
				m_buttonDoctors.GetComponent<Image>().color = UISettings.Instance.COLOR_ACTIVE;
				m_characters = HiringManager.Instance.m_availableCharacters[gmbType].m_availableDoctors;
				break;
			case LopitalTypes.CharacterNurse:
				m_buttonNurses.GetComponent<Image>().color = UISettings.Instance.COLOR_ACTIVE;
				m_characters = HiringManager.Instance.m_availableCharacters[gmbType].m_availableNurses;
				break;
			case LopitalTypes.CharacterJanitor:
				m_buttonJanitors.GetComponent<Image>().color = UISettings.Instance.COLOR_ACTIVE;
				m_characters = HiringManager.Instance.m_availableCharacters[gmbType].m_availableJanitors;
				break;
			case LopitalTypes.CharacterLabSpecialist:
				m_buttonLabSpecialists.GetComponent<Image>().color = UISettings.Instance.COLOR_ACTIVE;
				m_characters = HiringManager.Instance.m_availableCharacters[gmbType].m_availableLabSpecialists;
				break;
			// For a non-staff type the method stops here, leaving the labels, statistics and cards
			// as they were on the last full frame.
			default:
				return;
		}
		
		Department department = Hospital.Instance.m_activeDepartment.GetEntity();
		m_buttonSelectDepartment.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(department.GetDepartmentType().IconID + 1);
		// With a workspace set, the label adds the name of the room at the workspace's position
		// and floor, and shows the skill that room type requires if it has one. With no room found
		// there, or no workspace, only the department name shows and the skill widgets are hidden.
		if (HiringManager.Instance.m_workspace != null)
		{
			Room room = MapScriptInterface.Instance.GetRoomAt(HiringManager.Instance.m_workspace.GetEntity().m_state.m_position, HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex());
			if (room != null)
			{
				m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry) + ", " + StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry);
				if (room.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null)
				{
					m_textRequiredSkill.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(room.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry);
					m_iconRequiredSkill.GetComponent<IconController>().SetIcon(room.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry.IconIndex);
					m_textRequiredSkillLabel.SetActive(true);
					m_textRequiredSkill.SetActive(true);
					m_iconRequiredSkill.SetActive(true);
				}
				else
				{
					m_textRequiredSkillLabel.SetActive(false);
					m_textRequiredSkill.SetActive(false);
					m_iconRequiredSkill.SetActive(false);
				}
			}
			else
			{
				m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
				m_textRequiredSkillLabel.SetActive(false);
				m_textRequiredSkill.SetActive(false);
				m_iconRequiredSkill.SetActive(false);
			}
		}
		else
		{
			m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry);
			m_textRequiredSkillLabel.SetActive(false);
			m_textRequiredSkill.SetActive(false);
			m_iconRequiredSkill.SetActive(false);
		}
		
		// Each statistic reads staff count / capacity, where capacity sums the matching workspace
		// counts; 3 doctors with 2 on-call workspaces and 2 outpatient offices show as 3/4.
		m_textStatisticsDoctors.GetComponentInChildren<Text>().text = 
			department.m_departmentPersistentData.m_doctors.Count + "/" + (department.m_workspaceStatistics.m_onCallWorkspaceCount + department.m_workspaceStatistics.m_outpatientOfficeCount);
		m_textStatisticsNurses.GetComponentInChildren<Text>().text =
			department.m_departmentPersistentData.m_nurses.Count + "/" + (department.m_workspaceStatistics.m_nursesStationWorkspaceCount + department.m_workspaceStatistics.m_receptionWorkspaceCount);
		m_textStatisticsSpecialists.GetComponentInChildren<Text>().text =
			department.m_departmentPersistentData.m_labSpecialists.Count + "/" + (department.m_workspaceStatistics.m_statlabWorkspaceCount + department.m_workspaceStatistics.m_xrayWorkspaceCount);
		m_textStatisticsJanitors.GetComponentInChildren<Text>().text = 
			department.m_departmentPersistentData.m_civilianEmployees.Count + "/" + department.m_workspaceStatistics.m_cleaningCartCount;

		// Salary is recomputed before each visible card is filled, and cards past the end of the
		// list are hidden; with two candidates, cards 0 and 1 show while 2 and 3 are hidden.
		for (int i = 0; i < 4; i++)
		{
			if (i < m_characters.Count)
			{
				m_characters[i].GetComponent<EmployeeComponent>().ComputeSalary();
				m_personalInfoPanels[i].GetComponentInChildren<HiringCardCharacterPanelController>().FillPersonalInfo(m_characters[i]);
			}
			m_personalInfoPanels[i].SetActive(i < m_characters.Count);
		}
	}

    /// <summary>
    /// Stores the type and swaps the type-button icons. Each button has two icon IDs, and only the
    /// chosen type's button gets the other one: the doctors button shows 242 when doctors are
    /// chosen and 241 otherwise. A type outside the four leaves the icons unchanged.
    /// </summary>
    public void SetCharacterType(LopitalTypes characterType)
    {
        m_characterType = characterType;
        if (m_characterType == LopitalTypes.CharacterDoctor)
			SetButtons(242, 243, 245, 247);
		else if (m_characterType == LopitalTypes.CharacterNurse)
			SetButtons(241, 244, 245, 247);
        else if (m_characterType == LopitalTypes.CharacterJanitor)
            SetButtons(241, 243, 245, 248);
        else if (m_characterType == LopitalTypes.CharacterLabSpecialist)
			SetButtons(241, 243, 246, 247);
    }

	public void SetButtons(int doctors, int nurses, int specialists, int janitors)
	{
		m_buttonDoctors.GetComponent<IconButtonController>().SetIcon(doctors);
		m_buttonNurses.GetComponent<IconButtonController>().SetIcon(nurses);
		m_buttonLabSpecialists.GetComponent<IconButtonController>().SetIcon(specialists);
		m_buttonJanitors.GetComponent<IconButtonController>().SetIcon(janitors);
	}

	/// <summary>
	/// Called by the department selector wired in Init; it switches the hospital's active
	/// department, which changes the pool Update reads on the next frame, and refreshes the map
	/// editor's room buttons. It returns true in every case.
	/// </summary>
	public bool OnDepartmentSelected(int index)
	{
		Hospital.Instance.SelectDepartment(index);
		MapEditorUIController.Instance.UpdateRoomButtons();
        return true;
    }
}
