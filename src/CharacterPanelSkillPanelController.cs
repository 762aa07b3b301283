/*
 * Shows an employee's level, qualifications and specializations in three static segments of a
 * character panel, and wires the specialization items to open selection panels. UpdateSkills is
 * the entry point: it runs Init once if needed and fills the level segment through
 * FillCharacterLevelSegment. It rebuilds the qualification and specialization layouts only when
 * the skill set changed since the last call, then refreshes each shown item's data, hover scale
 * and tooltip. The cached flags and count are written at the end of each update, and the next call
 * compares against them.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Solrelix;
using GLib;

public class CharacterPanelSkillPanelController : MonoBehaviour {

    public GameObject m_prefabSkillLevelPanel;

    public GameObject m_levelSegmentStatic;
    public GameObject m_qualificationsSegmentStatic;
    public GameObject m_specializationsSegmentStatic;

    public GameObject m_selectFirstSpecializationPanel;
    public GameObject m_selectSecondSpecializationPanel;

    /// <summary>
    /// Snapshot of the skill set from the previous UpdateSkills call; any difference from the
    /// current skill set triggers a layout rebuild and new click listeners.
    /// </summary>
    private bool m_hasFirstSpecialization = false;
    private bool m_hasSecondSpecialization = false;
    private int m_qualificationCount = 0;
    /// <summary>
    /// Set by Init, so UpdateSkills runs Init only on its first call.
    /// </summary>
    private bool m_initialized = false;
    /// <summary>
    /// Character last passed to UpdateSkills. The click handlers read this field at click time, so
    /// they act on whichever character is shown when clicked, not the one shown when the listener
    /// was added.
    /// </summary>
    private EntityIDPointer<Entity> m_character;

    public void Init( ) {

        // Awake is called on each segment controller before its first SetLayout, so their setup
        // runs in that order. The qualification and specialization layouts set here stay until
        // UpdateSkills sees a change from the cached state.
        m_levelSegmentStatic.GetComponent<SegmentController>().Awake();
        m_qualificationsSegmentStatic.GetComponent<SegmentController>().Awake();
        m_specializationsSegmentStatic.GetComponent<SegmentController>().Awake();

        m_levelSegmentStatic.GetComponent<SegmentController>().SetLayout(1, 1);
        m_qualificationsSegmentStatic.GetComponent<SegmentController>().SetLayout(2, 2);
        m_specializationsSegmentStatic.GetComponent<SegmentController>().SetLayout(0, 2);
        m_initialized = true;
    }

    public void UpdateSkills(EmployeeComponent employeeComponent) {

        if (!m_initialized) {
            Init();
        }

        // Stored before anything else so the specialization click handlers below use this
        // character.
        m_character = employeeComponent.m_entity;

        FillCharacterLevelSegment(employeeComponent);

        SkillSet skillSet = employeeComponent.m_state.m_skillSet;
        bool hasFirstSpecialization = employeeComponent.m_state.m_skillSet.m_specialization1 != null;
        bool hasSecondSpecialization = employeeComponent.m_state.m_skillSet.m_specialization2 != null;
        int qualificationCount = employeeComponent.m_state.m_skillSet.m_qualifications.Count;

        // Layouts and listeners are rebuilt only when specialization presence or the qualification
        // count changed. On the first call the cached values are false, false and 0, so a
        // character with no specializations and no qualifications keeps the layouts set by Init.
        if (hasFirstSpecialization != m_hasFirstSpecialization || hasSecondSpecialization != m_hasSecondSpecialization || m_qualificationCount != qualificationCount) {

            // Example: first specialization set and second null gives 1, so the specialization
            // segment gets layout (1, 2).
            int specializationCount = (hasFirstSpecialization ? 1 : 0) + (hasSecondSpecialization ? 1 : 0);

            // Qualifications use their count for both layout arguments, so three qualifications
            // give (3, 3).
            m_qualificationsSegmentStatic.GetComponent<SegmentController>().SetLayout(skillSet.m_qualifications.Count, skillSet.m_qualifications.Count);
            m_specializationsSegmentStatic.GetComponent<SegmentController>().SetLayout(specializationCount, 2);

            // Item 0 of the specialization segment belongs to the first specialization. A click
            // picks the list for the selection panel from the character's behavior component,
            // checking doctor, nurse and lab specialist in that order, then hands over the
            // character, builds the buttons and shows the panel. If none of those components is
            // present, the panel keeps its previous m_specializationLevel.
            if (skillSet.m_specialization1 != null) {
                m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>( 0 ).onClick.AddListener( () => {
                    if (m_character.GetEntity().GetComponent<BehaviorDoctor>() != null) {
                        m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.DOCTOR_FIRST;
                    } else if (m_character.GetEntity().GetComponent<BehaviorNurse>() != null) {
                        m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.NURSE;
                    } else if (m_character.GetEntity().GetComponent<BehaviorLabSpecialist>() != null) {
                        m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_specializationLevel = DisplayedSpecializationLevel.LAB_SPECIALIST;
                    }
                    m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_character = m_character;
                    m_selectFirstSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().CreateButtons();
                    m_selectFirstSpecializationPanel.SetActive(true);
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
                });
            }

            if (skillSet.m_specialization2 != null) {
                // Item 1 opens the second selection panel, and the click only acts when the
                // current character has a BehaviorDoctor. No level is set and CreateButtons is not
                // called for this panel here.
                m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>( 1 ).onClick.AddListener( () => {
                    if (m_character.GetEntity().GetComponent<BehaviorDoctor>() != null) {
                        m_selectSecondSpecializationPanel.GetComponent<SelectSpecializationFloatingController>().m_character = m_character;
                        m_selectSecondSpecializationPanel.SetActive(true);
                        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
                    }
                });
            }
        }

        // Items are addressed by index, so this needs the qualification segment to hold at least
        // m_qualifications.Count items; the layout call above sets that whenever the count
        // changes.
        for (int i = 0; i < skillSet.m_qualifications.Count; i++) {

            m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>( i ).UpdateData( skillSet.m_qualifications[i] );

            // The tooltip is filled only while this item's hover delay says it should show. It
            // receives the localized skill name, its abbreviation and its icon index on the shared
            // perks tooltip.
            if (m_qualificationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( i ).ShouldShowToolTip() ) {
                TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[i].m_gameDBSkill.Entry),
                    StringTable.GetInstance().GetLocalizedText(skillSet.m_qualifications[i].m_gameDBSkill.Entry.AbbreviationLocID),
                    skillSet.m_qualifications[i].m_gameDBSkill.Entry.IconIndex);
            }
        }

        if (skillSet.m_specialization1 != null) {
            m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>( 0 ).UpdateData( skillSet.m_specialization1 );

            HoverTooltipDelay tooltipDelay = m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( 0 );
            // The hovered specialization item is scaled to 110% in x and y and reset to normal
            // size otherwise. This runs on every update, so the scale tracks the pointer only
            // while UpdateSkills keeps being called.
            if (tooltipDelay.IsMouseOver()) {
                tooltipDelay.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
            } else {
                tooltipDelay.gameObject.transform.localScale = Vector3.one;
            }

            if (tooltipDelay.ShouldShowToolTip()) {
                TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry),
                    StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization1.m_gameDBSkill.Entry.AbbreviationLocID),
                    skillSet.m_specialization1.m_gameDBSkill.Entry.IconIndex);
            }
        }

        // Repeats the steps for the first specialization, applied to item 1.
        if (skillSet.m_specialization2 != null) {
            m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<SkillLevelSegmentController>( 1 ).UpdateData( skillSet.m_specialization2 );

            HoverTooltipDelay tooltipDelay = m_specializationsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( 1 );
            if (tooltipDelay.IsMouseOver()) {
                tooltipDelay.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
            } else {
                tooltipDelay.gameObject.transform.localScale = Vector3.one;
            }

            if (tooltipDelay.ShouldShowToolTip()) {
                TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry),
                    StringTable.GetInstance().GetLocalizedText(skillSet.m_specialization2.m_gameDBSkill.Entry.AbbreviationLocID),
                    skillSet.m_specialization2.m_gameDBSkill.Entry.IconIndex);
            }
        }

        // Stored last so that the next call compares against what was just displayed.
        m_hasFirstSpecialization = hasFirstSpecialization;
        m_hasSecondSpecialization = hasSecondSpecialization;
        m_qualificationCount = qualificationCount;
    }

    /// <summary>
    /// Sets the level segment to one item and switches it to the item type of the character's role.
    /// It then fills the icon gauge, the level title, the progress gauge and the tooltip. Roles are
    /// tested in the order doctor, nurse, lab specialist, janitor, so only the first match is used;
    /// when none matches, only the layout is set.
    /// </summary>
    private void FillCharacterLevelSegment(EmployeeComponent employeeComponent) {

        m_levelSegmentStatic.GetComponent<SegmentController>().SetLayout(1, 1);

        if (employeeComponent.m_entity.GetComponent<BehaviorDoctor>() != null) {

            // SwitchType is called only when the type differs, so an unchanged role keeps its
            // existing item.
            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_DOCTOR) {
                m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_DOCTOR);
            }

            // Doctors have a five-step icon gauge, and the other roles below use three.
            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>( 0 ).SetValues( employeeComponent.m_state.m_level, 5);
            // The level title comes from the doctor table, indexed directly by the current level.
            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>( 0 ).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level] );

            // At doctor level 5 the progress gauge is drawn full as 100 of 100. Otherwise it shows
            // points against the points needed for the next level, so 40 points with 120 needed
            // gives 40 of 120.
            if (employeeComponent.m_state.m_level == 5) {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(100, 100,
                    StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level] ) );
            } else {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), 
                    StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsDoctor[employeeComponent.m_state.m_level] ) );
            }

            // Hovering the level item shows a fixed text tooltip keyed STAFF_LEVEL_DESCRIPTION,
            // and every role uses the same key.
            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( 0 ).ShouldShowToolTip() ) {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText( "STAFF_LEVEL_DESCRIPTION" );
            }


        } else if (employeeComponent.m_entity.GetComponent<BehaviorNurse>() != null) {

            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_NURSE) {
                m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_NURSE);
            }

            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>( 0 ).SetValues( employeeComponent.m_state.m_level, 3 );

            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>( 0 ).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level] );

            // Nurses show a full gauge at level 3, which matches the three-step icon gauge above.
            if (employeeComponent.m_state.m_level == 3) {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(100, 100,
                    StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level] ) );
            } else {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), 
                    StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsNurse[employeeComponent.m_state.m_level] ) );
            }

            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( 0 ).ShouldShowToolTip() ) {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText( "STAFF_LEVEL_DESCRIPTION" );
            }


        } else if (employeeComponent.m_entity.GetComponent<BehaviorLabSpecialist>() != null) {

            // Lab specialists follow the nurse pattern, with their own item type and title table.
            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_LAB_SPECIALIST) {
                m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_LAB_SPECIALIST);
            }

            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>( 0 ).SetValues( employeeComponent.m_state.m_level, 3 );

            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>( 0 ).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[employeeComponent.m_state.m_level] );

            if (employeeComponent.m_state.m_level == 3) {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(100, 100,
                    StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[employeeComponent.m_state.m_level] ) );
            } else {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), 
                    StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsLabSpecialist[employeeComponent.m_state.m_level] ) );
            }

            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( 0 ).ShouldShowToolTip() ) {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText( "STAFF_LEVEL_DESCRIPTION" );
            }

        } else if (employeeComponent.m_entity.GetComponent<BehaviorJanitor>() != null) {

            // Janitors follow the same three-level pattern, with their own item type and title
            // table.
            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetSegmentItemType() != SegmentItemType.CHARACTER_LEVEL_JANITOR) {
                m_levelSegmentStatic.GetComponent<SegmentController>().SwitchType(SegmentItemType.CHARACTER_LEVEL_JANITOR);
            }

            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>( 0 ).SetValues( employeeComponent.m_state.m_level, 3 );

            m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>( 0 ).text = StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsJanitor[employeeComponent.m_state.m_level] );

            if (employeeComponent.m_state.m_level == 3) {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(100, 100,
                    StringTable.GetInstance().GetLocalizedText(EmployeeComponent.sm_levelLocalizationIDsJanitor[employeeComponent.m_state.m_level] ) );
            } else {
                m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeController>( 0 ).SetValues(employeeComponent.m_state.m_points, employeeComponent.GetPointsNeededForNextLevel(), 
                    StringTable.GetInstance().GetLocalizedText( EmployeeComponent.sm_levelLocalizationIDsJanitor[employeeComponent.m_state.m_level] ) );
            }

            if (m_levelSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>( 0 ).ShouldShowToolTip() ) {
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText( "STAFF_LEVEL_DESCRIPTION" );
            }

        }
        
    }

}
