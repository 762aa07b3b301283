/*
 * Fills a floating panel with one icon button per skill that
 * Skill.DEPRECATEDGetSecondSpecializations returns for a parent skill, and writes the clicked
 * skill into the character's skill set. Enabling the panel rebuilds the row. Update feeds the
 * perks tooltip from whichever button's HoverTooltipDelay asks for it, and hides the panel on a
 * left press outside its rect.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using GLib;
using Solrelix;

/// <summary>
/// Floating pop-up with one icon button per specialization the character may switch to: the
/// sub-skills of the main qualification for a first specialization, or of the first specialization
/// for a doctor's second. A click replaces the specialization and keeps its level.
/// </summary>
public class SelectSpecializationFloatingController : MonoBehaviour {

	public GameObject m_prefabButton;
	/// <summary>
	/// Parallel to m_specializations: the button at index i shows and selects the skill at the same
	/// index, and Update and OnSelectSpecialization rely on that.
	/// </summary>
	private List<GameObject> m_selectSpecializationButtons = new List<GameObject>();
	private List<GameDBSkill> m_specializations = new List<GameDBSkill>();

	public DisplayedSpecializationLevel m_specializationLevel;
	public EntityIDPointer<Entity> m_character;

	public int positionX = 40;
	public int positionY = -80;

	public void OnEnable()
	{
		CreateButtons();
	}

	public void Update()
	{
		for( int i = 0; i < m_selectSpecializationButtons.Count; i++ )
		{
			if( m_selectSpecializationButtons[i].GetComponent<HoverTooltipDelay>().ShouldShowToolTip () )
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipPerks>().UpdateData(
					StringTable.GetInstance().GetLocalizedText(m_specializations[i]),
					StringTable.GetInstance().GetLocalizedText(m_specializations[i].AbbreviationLocID),
					m_specializations[i].IconIndex);
			}
		}

		Vector2 relPos = Input.mousePosition;
		// A press inside the panel is left to the buttons. A left press anywhere else hides the
		// panel, and Unity then stops calling Update until it is enabled again.
		if( Input.GetMouseButtonDown( 0 ) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), relPos ) )
		{
			this.gameObject.SetActive (false);
		}
	}

	public void CreateButtons()
	{
		foreach( GameObject button in m_selectSpecializationButtons )
		{
			// DestroyImmediate takes the old buttons off the panel at once, before the new row is
			// added under the same parent in this call.
			DestroyImmediate( button );
		}
		m_selectSpecializationButtons.Clear ();
		m_specializations.Clear ();

		// Nothing to offer while no character is set, as when the pop-up is first enabled.
		if( m_character.GetEntity() == null )
		{
			return;
		}

		SkillSet skillSet = m_character.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet;
		// The second doctor specialization lists the children of the first specialization, and
		// every other level lists those of the first qualification. A null parent leaves the list
		// empty, so the panel is just OFFSET_VERTICAL wide.
		Skill parent = m_specializationLevel == DisplayedSpecializationLevel.DOCTOR_SECOND ? skillSet.m_specialization1 : skillSet.m_qualifications[0];
		if( parent != null )
		{
			m_specializations.AddRange( Skill.DEPRECATEDGetSecondSpecializations( parent.m_gameDBSkill.Entry ) );
		}

		// One SPACING per button plus OFFSET_VERTICAL, as in SelectDepartmentFloatingController.
		Vector2 size = new Vector2( m_specializations.Count * SelectDepartmentFloatingController.SPACING + SelectDepartmentFloatingController.OFFSET_VERTICAL, SelectDepartmentFloatingController.HEIGHT );
		this.gameObject.GetComponent<RectTransform>().sizeDelta = size;
		this.gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2( positionX + size.x / 2, positionY );

		for( int index = 0; index < m_specializations.Count; index++ )
		{
			GameObject button = Instantiate(m_prefabButton, new Vector3(0,0,0), Quaternion.identity) as GameObject;
			button.transform.SetParent(this.gameObject.transform, false);
			button.GetComponent<RectTransform> ().pivot = new Vector2 (0f, 0f);
			// Buttons have a bottom-left pivot and step right by SPACING from LEFT_BORDER. Index
			// 2, for example, sits at LEFT_BORDER + 2 * SPACING.
			button.GetComponent<RectTransform>().anchoredPosition = new Vector2( SelectDepartmentFloatingController.LEFT_BORDER + SelectDepartmentFloatingController.SPACING * index, - SelectDepartmentFloatingController.OFFSET_VERTICAL );
			// Copied per iteration so each listener keeps its own index.
			int buttonIndex = index;
			button.GetComponent<Button>().onClick.AddListener(delegate() { OnSelectSpecialization(buttonIndex); });
			button.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon( m_specializations[index].IconIndex );
			button.AddComponent<HoverTooltipDelay>();
			m_selectSpecializationButtons.Add(button);
		}
	}

	private void OnSelectSpecialization(int index)
	{
		if( m_character.GetEntity() != null )
		{
			SkillSet skillSet = m_character.GetEntity().GetComponent<EmployeeComponent>().m_state.m_skillSet;
			if( m_specializationLevel == DisplayedSpecializationLevel.DOCTOR_SECOND )
			{
				// DOCTOR_SECOND writes the second slot and any other level writes the first,
				// matching the parent that CreateButtons chose.
				skillSet.m_specialization2 = new Skill( m_specializations[index], skillSet.m_specialization2.m_level );
			}
			else
			{
				skillSet.m_specialization1 = new Skill( m_specializations[index], skillSet.m_specialization1.m_level );
			}
			UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
		}
		// The panel closes after any click, even when the character is gone and nothing changed.
		this.gameObject.SetActive (false);
	}
}
