/*
 * Drives one hiring card. FillPersonalInfo copies a character entity's name, age and gender,
 * occupation, salary, portrait, skills, specializations, level gauge and perks into the card's UI
 * objects, tints the background when the entity's perk set is marked great, and remembers the
 * entity. The hire button listener set up in Init acts on that remembered entity. Init must run
 * before FillPersonalInfo, because it fetches the perk panel controller that FillPersonalInfo
 * uses, and FillPersonalInfo must run before any click, because the listener reads the stored
 * entity. A successful hire either places the character at the hiring manager's chosen workspace
 * or switches the map editor into character placement; a refused hire blinks the parent panel's
 * required-skill text and plays a forbidden sound.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This shows element of card and controls color of card background
/// </summary>
public class HiringCardCharacterPanelController : MonoBehaviour
{
    /// <summary>
    /// Each element is looked up with GetComponent when used, so each object must carry the
    /// component the code asks for (Text, Image, RawImage, HoverTooltipDelay or
    /// GaugeIconsController in a child).
    /// </summary>
    public GameObject m_employeePersonalInfoPanel;
    public GameObject m_employeeNameText;
    public GameObject m_employeeGenderageText;
    public GameObject m_employeeOccupationText;
    public GameObject m_employeeSalaryText;
    public GameObject m_portrait;
    public GameObject m_skill01Icon;
    public GameObject m_skill01Text;
    public GameObject m_skill02Icon;
    public GameObject m_skill02Text;
    public GameObject m_specialization01Icon;
    public GameObject m_specialization01Text;
    public GameObject m_specialization02Icon;
    public GameObject m_specialization02Text;
    /// <summary>
    /// SetLevelGauge toggles these four together, so a call with a single true flag leaves exactly
    /// one role gauge visible.
    /// </summary>
    public GameObject m_levelGaugeDoctors;
	public GameObject m_levelGaugeNurses;
    public GameObject m_levelGaugeTechnologosts;
	public GameObject m_levelGaugeJanitors;

    public GameObject m_perkPanel;
    /// <summary>
    /// Assigned in Init; FillPersonalInfo calls FillPerks on it, so it is null until Init has run.
    /// </summary>
    private PerkPanelController m_perkPanelController;

    public GameObject m_buttonHire;
    /// <summary>
    /// The hiring panel passed to Init; it must hold a HiringPanelController for the refusal blink,
    /// and either it or its own parent is hidden after a hire.
    /// </summary>
    private GameObject m_parent;

    /// <summary>
    /// Entity last passed to FillPersonalInfo; the hire listener reads it when clicked, not when
    /// registered.
    /// </summary>
    private GLib.Entity m_character;

    /// <summary>
    /// Caches the perk panel controller and registers the hire click handler; each call adds
    /// another listener to the same button.
    /// </summary>
    public void Init(GameObject parent)
    {
        m_parent = parent;

        m_perkPanelController = m_perkPanel.GetComponent<PerkPanelController>();
        m_perkPanelController.Init();
        
        m_buttonHire.GetComponent<Button>().onClick.AddListener(() =>
        {
            var department = Solrelix.Hospital.Instance.m_activeDepartment.GetEntity();
            // Starts false and becomes true only when the character has one of the four role
            // behaviors and the hospital is below its character limit, so a character with no such
            // behavior is always refused.
            bool spaceForCharacter = false;

            if (m_character.GetComponent<Solrelix.BehaviorDoctor>() != null)
            {
                if (!Solrelix.Hospital.Instance.ReachedCharacterLimit())
                {
                    spaceForCharacter = true;
                }
            }
            else if (m_character.GetComponent<Solrelix.BehaviorNurse>() != null)
            {
                if (!Solrelix.Hospital.Instance.ReachedCharacterLimit())
                {
                    spaceForCharacter = true;
                }
            }
            else if (m_character.GetComponent<Solrelix.BehaviorLabSpecialist>() != null)
            {
                if (!Solrelix.Hospital.Instance.ReachedCharacterLimit())
                {
                    spaceForCharacter = true;
                }
            }
            else if (m_character.GetComponent<Solrelix.BehaviorJanitor>() != null)
            {
                if (!Solrelix.Hospital.Instance.ReachedCharacterLimit())
                {
                    spaceForCharacter = true;
                }
            }
            
            //check for required skill in workspace
            if (Solrelix.HiringManager.Instance.m_workspace != null)
            {
                // The room under the pending workspace is found from its position and floor index;
                // if no room is found, the skill check is skipped.
                var room = Solrelix.MapScriptInterface.Instance.GetRoomAt(Solrelix.HiringManager.Instance.m_workspace.GetEntity().m_state.m_position, Solrelix.HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex());

                if (room != null)
                {
                    if (room.m_roomPersistentData.m_roomType.Entry.RequiredSkill != null)
                    {
                        // A room type that requires a skill the character lacks overrides the
                        // limit check above and refuses the hire even when there is space.
                        if (!m_character.GetComponent<Solrelix.EmployeeComponent>().HasSkill(room.m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry))
                        {
                            spaceForCharacter = false;
                        }
                    }
                }
            }
            

            // Example: a nurse with free space whose target room needs a skill she does not have
            // ends here with false and takes the refusal branch.
            if (spaceForCharacter)
            {
                //hire character + hide panel
                Solrelix.HiringManager.Instance.HiredCharacter = m_character;

                if (Solrelix.HiringManager.Instance.m_workspace != null)
                {
                    // The shift must be copied onto the employee before Hire so the new hire
                    // carries the chosen shift.
                    m_character.GetComponent<Solrelix.EmployeeComponent>().m_state.m_shift = Solrelix.HiringManager.Instance.m_shift;
                    // Hires into the workspace's department, on the hospital floor matching the
                    // workspace's floor index, at the workspace's position.
                    Solrelix.HiringManager.Instance.Hire(Solrelix.HiringManager.Instance.m_workspace.GetEntity().m_state.m_department.GetEntity(), Solrelix.Hospital.Instance.m_floors[Solrelix.HiringManager.Instance.m_workspace.GetEntity().GetFloorIndex()], Solrelix.HiringManager.Instance.m_workspace.GetEntity().m_state.m_position);
                    m_parent.SetActive(false);
                    
                    // Cleared after hiring, so the next click with no new workspace takes the map
                    // placement path.
                    Solrelix.HiringManager.Instance.m_workspace = null;
                }
                else
                {
                    // With no workspace, the editor switches to placing a character of this
                    // entity's type with single-tile mouse selection, and the panel's parent is
                    // hidden so the whole hiring view closes.
                    MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingCharacter;
                    MapEditorController.sm_instance.m_currentEntityType = GLib.EntityIDHumanReadable.GetType(m_character.GetEntityID());
                    MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
                    Solrelix.HiringManager.Instance.HiredCharacter.GetComponent<Solrelix.AnimModelComponent>().PlayAnimation("hanging", true);
                    m_parent.transform.parent.gameObject.SetActive(false);
                }

                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP");
            }
            else
            {
                //blink if there isn't place -> remind to build some workspace.
                m_parent.GetComponent<HiringPanelController>().m_textRequiredSkill.GetComponent<Blinker>().Blink();
                // The same forbidden sound plays whether the refusal came from the character limit
                // or from a missing skill.
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN");
            }

        });



    }

    public void Update()
    {
       
    }

    /// <summary>
    /// Fills card with character personal info and sets color of card background
    /// </summary>
    /// <param name="character">character to show</param>
    public void FillPersonalInfo(GLib.Entity character)
    {
        // Stored first so the hire listener and the perk fill at the end both use this entity.
        m_character = character;

        Solrelix.EmployeeComponent emloyeeComponent = character.GetComponent<Solrelix.EmployeeComponent>();

        Solrelix.SkillSet skillSet = emloyeeComponent.m_state.m_skillSet;

        //color highlight for great
        GetComponent<Image>().color = character.GetComponent<Solrelix.PerkComponent>().m_perkSet.m_great ? new Color(0.9f, 1f, 0.9f, 0.9f) : new Color(1f, 1f, 1f, 0.9f);

        //personal info
        string name = character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_firstName + " " + character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_lastName;
        // The displayed name is the first name, a space, then the last name.
        m_employeeNameText.GetComponent<Text>().text = name;
        m_employeePersonalInfoPanel.SetActive(true);
        m_employeeGenderageText.GetComponent<Text>().text = character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();

        if (character.GetComponent<Solrelix.BehaviorDoctor>() != null)
        {
            // The role is chosen by behavior component in the order doctor, nurse, lab specialist,
            // janitor, and the employee level indexes that role's localization ID array, so the
            // level must be a valid index there; other characters fall back to their personal-info
            // occupation entry.
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Solrelix.EmployeeComponent.sm_levelLocalizationIDsDoctor[emloyeeComponent.m_state.m_level]);
        }
        else if (character.GetComponent<Solrelix.BehaviorNurse>() != null)
        {
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Solrelix.EmployeeComponent.sm_levelLocalizationIDsNurse[emloyeeComponent.m_state.m_level]);
        }
        else if (character.GetComponent<Solrelix.BehaviorLabSpecialist>() != null)
        {
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Solrelix.EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[emloyeeComponent.m_state.m_level]);
        }
		else if (character.GetComponent<Solrelix.BehaviorJanitor>() != null)
		{
			m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Solrelix.EmployeeComponent.sm_levelLocalizationIDsJanitor[emloyeeComponent.m_state.m_level]);
		}
        else
        {
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry);
        }

        // The salary is shown as a dollar sign followed by the value's default string form.
        m_employeeSalaryText.GetComponent<Text>().text = "$" + character.GetComponent<Solrelix.EmployeeComponent>().m_state.m_salary;

        if (character.GetComponent<Solrelix.CharacterPersonalInfoComponent>() != null)
        {
            // The portrait texture comes from the PortraitManager slot for this entity.
            m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
        }

        //skills  
        if(!skillSet.m_qualifications[0].m_gameDBSkill.IsDeleted)
        {
            m_skill01Icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(skillSet.m_qualifications[0].m_gameDBSkill.Entry.IconIndex);
            m_skill01Text.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[0].m_gameDBSkill.Entry) + GetSkillLevelText(skillSet.m_qualifications[0]);
            if (m_skill01Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() || m_skill01Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowSkillToolTip(skillSet, 0);
            }
        }
        else
        {
            // When the first skill's database entry is deleted, the skill set is repaired instead,
            // and the first slot's icon and text keep whatever they showed before this call.
            skillSet.FixCompatibility();
        }

        // Index 1 is read only when the list has at least two entries; otherwise the slot shows
        // the none icon and the localized SEGMENT_NONE text.
        if (skillSet.m_qualifications.Count > 1)
        {
            m_skill02Icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(skillSet.m_qualifications[1].m_gameDBSkill.Entry.IconIndex);
            m_skill02Text.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[1].m_gameDBSkill.Entry) + GetSkillLevelText(skillSet.m_qualifications[1]);
            if (m_skill02Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() || m_skill02Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                ShowSkillToolTip(skillSet, 1);
            }
        }
        else
        {
            m_skill02Icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
            m_skill02Text.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
        }

        // A null specialization shows the none icon and SEGMENT_NONE text instead of a skill and
        // its level.
        m_specialization01Icon.GetComponent<Image>().sprite = (skillSet.m_specialization1 != null) ? IconManager.Instance.GetIcon(skillSet.m_specialization1.m_gameDBSkill.Entry.IconIndex) : IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
        m_specialization01Text.GetComponent<Text>().text = (skillSet.m_specialization1 != null) ? StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry) + GetSkillLevelText(skillSet.m_specialization1) : StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
        // Tooltips are raised from inside this fill, when the hover delay on either the icon or
        // the text reports ready.
        if (m_specialization01Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() || m_specialization01Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowSpecialization1ToolTip(skillSet);
        }

        m_specialization02Icon.GetComponent<Image>().sprite = (skillSet.m_specialization2 != null) ? IconManager.Instance.GetIcon(skillSet.m_specialization2.m_gameDBSkill.Entry.IconIndex) : IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
        m_specialization02Text.GetComponent<Text>().text = (skillSet.m_specialization2 != null) ? StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry) + GetSkillLevelText(skillSet.m_specialization2) : StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
        if (m_specialization02Icon.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() || m_specialization02Text.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
        {
            ShowSpecialization2ToolTip(skillSet);
        }

		// The doctor gauge is given a maximum of 5 and the other roles 3, with the employee level
		// as the current value; a character with none of these behaviors leaves the gauges as they
		// were.
		if (character.GetComponent<Solrelix.BehaviorDoctor>() != null) {
			SetLevelGauge (true, false, false, false);
			m_levelGaugeDoctors.GetComponentInChildren<GaugeIconsController> ().SetValues (emloyeeComponent.m_state.m_level, 5);
		} else if (character.GetComponent<Solrelix.BehaviorNurse>() != null) {
			SetLevelGauge (false, true, false, false);
			m_levelGaugeNurses.GetComponentInChildren<GaugeIconsController> ().SetValues (emloyeeComponent.m_state.m_level, 3);
		} else if (character.GetComponent<Solrelix.BehaviorLabSpecialist>() != null) {
			SetLevelGauge (false, false, true, false);
			m_levelGaugeTechnologosts.GetComponentInChildren<GaugeIconsController> ().SetValues (emloyeeComponent.m_state.m_level, 3);
        } else if (character.GetComponent<Solrelix.BehaviorJanitor>() != null) {
			SetLevelGauge (false, false, false, true);
			m_levelGaugeJanitors.GetComponentInChildren<GaugeIconsController> ().SetValues (emloyeeComponent.m_state.m_level, 3);
		}
        
        // Perks are filled last through the controller cached in Init.
        m_perkPanelController.FillPerks(m_character.GetComponent<Solrelix.PerkComponent>().m_perkSet);
    }

    /// <summary>
    /// Maps skill level to a percentage suffix, 25 per level above 1, truncated toward zero: level
    /// 1 gives " (0%)", level 3 gives " (50%)", and level 2.5 gives 37.5, shown as " (37%)"; a
    /// level below 1 yields a negative percentage.
    /// </summary>
    private string GetSkillLevelText(Solrelix.Skill skill)
    {
        return " (" + (int)(25f * (skill.m_level - 1f)) + "%)";
    }

    /// <summary>
    /// Fills the shared perks tooltip with the qualification's localized name, its localized
    /// abbreviation text and its icon; index must be a valid position in the qualifications list.
    /// </summary>
    public void ShowSkillToolTip(Solrelix.SkillSet skillSet, int index)
    {
        TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[index].m_gameDBSkill.Entry),
                                                                               StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[index].m_gameDBSkill.Entry.AbbreviationLocID),
                                                                               skillSet.m_qualifications[index].m_gameDBSkill.Entry.IconIndex, TextAnchor.UpperLeft);
    }

    /// <summary>
    /// With no first specialization the plain text tooltip gets the SEGMENT_NONE key as passed;
    /// otherwise the perks tooltip is filled the same way as for a qualification.
    /// </summary>
    public void ShowSpecialization1ToolTip(Solrelix.SkillSet skillSet)
    {
        if (skillSet.m_specialization1 == null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("SEGMENT_NONE");
        }
        else
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry),
                                                                                   StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry.AbbreviationLocID),
                                                                                   skillSet.m_specialization1.m_gameDBSkill.Entry.IconIndex, TextAnchor.UpperLeft);
        }
    }

    /// <summary>
    /// Same as the first specialization tooltip, but reads the second specialization slot.
    /// </summary>
    public void ShowSpecialization2ToolTip(Solrelix.SkillSet skillSet)
    {
        if (skillSet.m_specialization2 == null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("SEGMENT_NONE");
        }
        else
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry),
                                                                                   StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry.AbbreviationLocID),
                                                                                   skillSet.m_specialization2.m_gameDBSkill.Entry.IconIndex, TextAnchor.UpperLeft);
        }
    }

	/// <summary>
	/// Sets each role gauge's active state directly from its flag, with no check that only one flag
	/// is true.
	/// </summary>
	public void SetLevelGauge(bool doctorOn, bool nurseOn, bool labSpecialistOn, bool janitor){
		m_levelGaugeDoctors.SetActive (doctorOn);
		m_levelGaugeNurses.SetActive (nurseOn);
		m_levelGaugeTechnologosts.SetActive (labSpecialistOn);
		m_levelGaugeJanitors.SetActive (janitor);
	}
}
