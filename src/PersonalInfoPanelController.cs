/*
 * Fills a character inspection panel for either an employee or a patient, and refreshes the hover
 * tooltips of its need gauges. Awake wires both favorite buttons to toggle the bookmark on
 * whichever character FillPersonalInfo last received, so FillPersonalInfo must run before either
 * button can act. FillPersonalInfo picks the employee or patient sub-panel by whether the entity
 * has an EmployeeComponent. It then writes the name, texts, favorite icons and gauge values. Once
 * Update has seen the streaming assets become ready, it also rebuilds the text of any gauge
 * tooltip that is due to show.
 */
using UnityEngine;
using UnityEngine.UI;

public class PersonalInfoPanelController : MonoBehaviour {
    public GameObject m_patientPersonalInfoPanel;
    public GameObject m_nameText;
    public GameObject m_genderageText;
    public GameObject m_occupationText;
    public GameObject m_insuranceText;
    public GameObject m_balanceText;

    public GameObject m_employeePersonalInfoPanel;
    public GameObject m_employeeGenderageText;
    public GameObject m_employeeOccupationText;
    public GameObject m_employeeSalaryText;
    public GameObject m_employeeEmployedText;

    public GameObject m_needGaugeHunger;
	public GameObject m_needGaugeBladder;
	public GameObject m_needGaugeRest;
    public GameObject m_needGaugeDiscomfort;
	public GameObject m_needGaugeSatisfaction;

    public GameObject m_buttonFavoritePatient;
    public GameObject m_textFavoritePatient;
    public GameObject m_iconFavoritePatient;
    public GameObject m_buttonFavoriteEmployee;
    public GameObject m_iconFavoriteEmployee;
    
    // Fields
    private bool m_initialized;
    /// <summary>
    /// Set by each FillPersonalInfo call. The button delegates from Awake resolve it to an entity
    /// only at click time, so a click always acts on the character shown most recently.
    /// </summary>
    private GLib.EntityIDPointer<GLib.Entity> m_character;

    // Methods
    private void Awake()
    {
        // Both buttons run the same toggle. Which one the player sees depends on the sub-panel
        // that FillPersonalInfo activates.
        m_buttonFavoritePatient.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
        {
            GLib.Entity entity = m_character.GetEntity();
            entity.GetComponent<Solrelix.Behavior>().SwitchBookmarked();
        });
        m_buttonFavoriteEmployee.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
        {
            GLib.Entity entity = m_character.GetEntity();
            entity.GetComponent<Solrelix.Behavior>().SwitchBookmarked();
        });
    }
    
    public void Update() {
		if(!m_initialized && StreamingAssetManager.GetInstance().IsReady()){
			m_initialized = true;
		}
	}

    public void FillPersonalInfo(GLib.Entity character) {
        m_character = character;

        // The displayed name is the first and last name joined by a single space.
        string name = character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_firstName + " " + character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_lastName;
        m_nameText.GetComponent<Text>().text = name;
        UIManager.UpdateFont(m_nameText);
        
        // Employee status depends only on whether an EmployeeComponent is present. Every other
        // entity goes down the patient branch.
        bool isEmployee = (character.GetComponent<Solrelix.EmployeeComponent>() != null);
        if (isEmployee)
        {
            m_employeePersonalInfoPanel.SetActive(true);
            m_patientPersonalInfoPanel.SetActive(false);

            m_iconFavoritePatient.SetActive(false);
            m_iconFavoriteEmployee.SetActive(character.GetComponent<Solrelix.Behavior>().IsBookmarked());
            // The small favorite icon and the button icon read the same bookmark state. After
            // SwitchBookmarked changes that state, both flip together on the next fill.
            m_iconFavoriteEmployee.GetComponent<IconButtonController>().SetIcon(character.GetComponent<Solrelix.Behavior>().IsBookmarked() ? 81 : 0);
            m_buttonFavoriteEmployee.GetComponent<IconButtonController>().SetIcon(character.GetComponent<Solrelix.Behavior>().IsBookmarked() ? 163 : 164);

            m_employeeGenderageText.GetComponent<Text>().text = character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();
            UIManager.UpdateFont(m_employeeGenderageText);
            m_employeeOccupationText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry.DatabaseID.ToString());
            UIManager.UpdateFont(m_employeeOccupationText);
            m_employeeSalaryText.GetComponent<Text>().text = "$" + character.GetComponent<Solrelix.EmployeeComponent>().m_state.m_salary;
            UIManager.UpdateFont(m_employeeSalaryText);
            // The days-employed count includes the start day itself. A start on day 5 viewed on
            // day 7 gives (7 - 5) + 1 = 3, followed by the localized day abbreviation.
            m_employeeEmployedText.GetComponent<Text>().text = ((Solrelix.DayTime.Instance.GetDay() - character.GetComponent<Solrelix.EmployeeComponent>().m_state.m_startDay) + 1) + StringTable.GetInstance().GetLocalizedText("DAY_ABBREVIATION");
            UIManager.UpdateFont(m_employeeEmployedText);
        }
		else
		{
            m_employeePersonalInfoPanel.SetActive(false);
            m_patientPersonalInfoPanel.SetActive(true);

            Solrelix.BehaviorPatient behaviorPatient = character.GetComponent<Solrelix.BehaviorPatient>();
			// Without a BehaviorPatient, the patient sub-panel is still activated but none of its
			// texts or icons are written, so they keep whatever the previous character left there.
			if(behaviorPatient != null){
                // In the ternaries below, player control outranks bookmarking. A player-controlled
                // patient gets the player-control icon, button and text whether bookmarked or not.
                // Only otherwise does the bookmark choose between the favorite and AI-control
                // variants.
                m_iconFavoritePatient.SetActive(behaviorPatient.m_state.m_controlMode == Solrelix.PatientControlMode.PlayerControl || behaviorPatient.IsBookmarked());
                m_iconFavoriteEmployee.SetActive(false);
                m_iconFavoritePatient.GetComponent<IconButtonController>().SetIcon(behaviorPatient.m_state.m_controlMode == Solrelix.PatientControlMode.PlayerControl ? 162 : behaviorPatient.IsBookmarked() ? 81 : 0);
                m_buttonFavoritePatient.GetComponent<IconButtonController>().SetIcon(behaviorPatient.m_state.m_controlMode == Solrelix.PatientControlMode.PlayerControl ? 161 : behaviorPatient.IsBookmarked() ? 163 : 160);
                m_textFavoritePatient.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(behaviorPatient.m_state.m_controlMode == Solrelix.PatientControlMode.PlayerControl ? "PLAYER_CONTROL" : behaviorPatient.IsBookmarked() ? "FAVORITE" : "AI_CONTROL");

                m_genderageText.GetComponent<Text>().text = character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.GetGendrage();
                UIManager.UpdateFont(m_genderageText);

                m_occupationText.GetComponent <Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_occupation.Entry);
                UIManager.UpdateFont(m_occupationText);

                // The balance text may be absent from the layout and is then skipped. Its value
                // comes from GetInsurancePayment(false), prefixed with "$".
                if (m_balanceText != null) {
                    m_balanceText.GetComponent<Text>().text = "$" + behaviorPatient.GetInsurancePayment(false);
                    UIManager.UpdateFont(m_balanceText);
                }

                // A patient with no insurance company shows the fixed, unlocalized string
                // "Uninsured".
                if (character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany != null) {
                    m_insuranceText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(character.GetComponent<Solrelix.CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry);
                } else {
                    m_insuranceText.GetComponent<Text>().text = "Uninsured";
                }
                UIManager.UpdateFont(m_insuranceText);
            }
		}
		// The bladder gauge's presence stands for the whole gauge group; the other gauges used
		// inside this block have no null checks of their own.
		if(m_needGaugeBladder != null){
            // Employees get the rest gauge and patients get the discomfort gauge in its place, so
            // exactly one of the two is active.
            m_needGaugeRest.SetActive(isEmployee);
            m_needGaugeDiscomfort.SetActive(!isEmployee);

            if (!isEmployee) {
                // Discomfort and satisfaction are shown as raw totals. Rest, bladder and hunger
                // are shown as 100 minus the need value after truncation to int: a bladder value
                // of 30.7 becomes 30, which fills the gauge to 70 of 100.
                m_needGaugeDiscomfort.GetComponentInChildren<GaugeIconsController>().SetValues(character.GetComponent<Solrelix.MoodComponent>().GetTotalDiscomfort(), 100);
            } else {
                m_needGaugeRest.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)character.GetComponent<Solrelix.MoodComponent>().GetNeed("NEED_REST").m_currentValue, 100);
            }
			m_needGaugeBladder.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)character.GetComponent<Solrelix.MoodComponent>().GetNeed("NEED_BLADDER").m_currentValue, 100);

			// Patients and staff read different hunger needs. An entity with neither component
			// leaves the hunger gauge at its previous value.
			if(character.GetComponent<Solrelix.BehaviorPatient>() != null){
				m_needGaugeHunger.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)character.GetComponent<Solrelix.MoodComponent>().GetNeed("NEED_HUNGER_PATIENT").m_currentValue, 100);
			} else if(character.GetComponent<Solrelix.EmployeeComponent>() != null) {
				m_needGaugeHunger.GetComponentInChildren<GaugeIconsController>().SetValues(100 - (int)character.GetComponent<Solrelix.MoodComponent>().GetNeed("NEED_HUNGER_STAFF").m_currentValue, 100);
			}
			m_needGaugeSatisfaction.GetComponentInChildren<GaugeIconsController>().SetValues(character.GetComponent<Solrelix.MoodComponent>().GetTotalSatisfaction(), 100);
		}
		
		// Each block below rebuilds a tooltip only when its gauge's hover delay wants one shown.
		// Several blocks can run in one call, and often none do.
		if(m_initialized){
            // This one heading-icon-text tooltip is shared by the hunger, bladder and rest blocks.
            // The satisfaction and discomfort blocks use the text-list tooltip instead.
            GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipHeadingIconTextController>();

			string headingLocID = string.Empty;
			string descriptionLocID = string.Empty;

            int iconID = 0;
			// iterator counts the entries already written, so a separator goes between entries
			// rather than after the last one.
			int iterator = 0;

            Solrelix.MoodComponent moodComponent = character.GetComponent<Solrelix.MoodComponent>();

            if(m_needGaugeSatisfaction != null && m_needGaugeSatisfaction.GetComponent<HoverTooltipDelay>().ShouldShowToolTip()){
                System.Text.StringBuilder satisfactionModifierBuilder = new System.Text.StringBuilder ();
				int numSatisfactionModifiers = character.GetComponent<Solrelix.MoodComponent> ().m_state.m_satisfactionModifiers.Count;
				foreach (GameDBPointer<GameDBSatisfactionModifier> modifier in character.GetComponent<Solrelix.MoodComponent> ().m_state.m_satisfactionModifiers) {
                    // Each entry is the localized modifier name followed directly by its
                    // satisfaction value.
                    satisfactionModifierBuilder.Append(StringTable.GetInstance().GetLocalizedText(modifier.Entry) + character.GetComponent<Solrelix.MoodComponent>().GetSingleModifierSatisfaction(modifier.Entry));
                    iterator++;
					// With three modifiers the text gets two line breaks, one between each pair of
					// entries.
					if(numSatisfactionModifiers != iterator) {
						satisfactionModifierBuilder.Append("\n");
					}
				}
				descriptionLocID = "NEED_SATISFACTION_DESC";
				// An empty modifier list shows the SAT_MOD_NONE text instead of an empty body.
				TooltipManager.Instance.GetTooltip<TooltipTextList>().GetComponent<TooltipTextList>().UpdateData(
					StringTable.GetInstance().GetLocalizedText("NEED_SATISFACTION"), 
					StringTable.GetInstance().GetLocalizedText(descriptionLocID),
					numSatisfactionModifiers == 0 ? StringTable.GetInstance().GetLocalizedText("SAT_MOD_NONE") : satisfactionModifierBuilder.ToString(), 
					200, TextAnchor.UpperCenter);
			} 

			if(m_needGaugeHunger != null && m_needGaugeHunger.GetComponent<HoverTooltipDelay>().ShouldShowToolTip()){
				iconID = 194;
				// The heading and description differ for patients and staff, while the icon stays
				// the same.
				if(character.GetComponent<Solrelix.BehaviorPatient>() != null){
					tooltip.GetComponent<TooltipHeadingIconTextController> ().UpdateData (
						StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_PATIENTS"),
						StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_PATIENTS_DESC"),
						iconID, TextAnchor.UpperCenter);
				} else {
					tooltip.GetComponent<TooltipHeadingIconTextController> ().UpdateData (
						StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_STAFF"),
						StringTable.GetInstance().GetLocalizedText("NEED_HUNGER_STAFF_DESC"),
						iconID, TextAnchor.UpperCenter);
				}
			}

            if (m_needGaugeBladder != null && m_needGaugeBladder.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                iconID = 196;
                tooltip.GetComponent<TooltipHeadingIconTextController>().UpdateData(
                    StringTable.GetInstance().GetLocalizedText("NEED_BLADDER"),
                    StringTable.GetInstance().GetLocalizedText("NEED_BLADDER_DESC"), 
                    iconID, TextAnchor.UpperCenter);
            }
            
			if(m_needGaugeDiscomfort != null && m_needGaugeDiscomfort.GetComponent<HoverTooltipDelay>().ShouldShowToolTip()){
                int discomfortModifierCountSymptoms  = character.GetComponent<Solrelix.MoodComponent> ().m_state.m_discomfortModifiersSymptoms.Count;
                int undiscoveredDiscomfortModifiers  = 0;
                bool anyModifierDiscovered           = false;
                System.Text.StringBuilder discomfortModifierBuilder = new System.Text.StringBuilder ();

                // Entries whose flag is false are listed with their localized name and discomfort
                // level. Entries whose flag is true are only tallied into
                // undiscoveredDiscomfortModifiers.
                foreach (GameDBPointer<GameDBSymptom> symptomKey in moodComponent.m_state.m_discomfortModifiersSymptoms.m_keys) {
                    bool tmp = moodComponent.m_state.m_discomfortModifiersSymptoms[symptomKey];
					if(tmp == false) {
                        discomfortModifierBuilder.Append(StringTable.GetInstance().GetLocalizedText(symptomKey.Entry) + character.GetComponent<Solrelix.MoodComponent>().GetDiscomfortLevelSymptom(symptomKey.Entry));
						anyModifierDiscovered = true;
					} else {
						anyModifierDiscovered = false;
                        undiscoveredDiscomfortModifiers++;
					}
					iterator++;
                    if (discomfortModifierCountSymptoms != iterator && anyModifierDiscovered) {
                        discomfortModifierBuilder.Append("\n");
                    }
				}
				// The tallied entries become one trailing line, such as "2x " followed by the
				// localized unknown-discomfort text.
				if (undiscoveredDiscomfortModifiers != 0) {
                    discomfortModifierBuilder.Append(undiscoveredDiscomfortModifiers + "x " + StringTable.GetInstance().GetLocalizedText("DISC_DISCOMFORT_UNKNOWN"));
				}

                int discomfortModifierCountExaminations    = character.GetComponent<Solrelix.MoodComponent> ().m_state.m_discomfortModifiersExaminations.Count;
				iterator = 0;
                foreach (GameDBPointer<GameDBExamination> examinationKey in moodComponent.m_state.m_discomfortModifiersExaminations) {
                    // Before the first examination, a newline separates this group from the
                    // symptom lines when any symptoms exist.
                    if(iterator == 0 && discomfortModifierCountSymptoms != 0) {
						discomfortModifierBuilder.Append("\n");
					}
                    discomfortModifierBuilder.Append(StringTable.GetInstance().GetLocalizedText(examinationKey.Entry) + character.GetComponent<Solrelix.MoodComponent>().GetDiscomfortLevelExamination(examinationKey.Entry));
					iterator++;
                    if (discomfortModifierCountExaminations != iterator) {
                        discomfortModifierBuilder.Append("\n");
                    }
				}

                int discomfortModifierCountTreatments = character.GetComponent<Solrelix.MoodComponent>().m_state.m_discomfortModifiersTreatments.Count;
				iterator = 0;
                foreach (GameDBPointer<GameDBTreatment> treatmentKey in moodComponent.m_state.m_discomfortModifiersTreatments) {
                    // Treatments get a leading separator only when the symptom and examination
                    // groups are both non-empty.
                    if(iterator == 0 && discomfortModifierCountSymptoms != 0 && discomfortModifierCountExaminations != 0) {
						discomfortModifierBuilder.Append("\n");
					}
                    discomfortModifierBuilder.Append(StringTable.GetInstance().GetLocalizedText(treatmentKey.Entry) + character.GetComponent<Solrelix.MoodComponent>().GetDiscomfortLevelTreatment(treatmentKey.Entry));
					iterator++;
                    if (discomfortModifierCountTreatments != iterator) {
                        discomfortModifierBuilder.Append("\n");
                    }
				}
				headingLocID = "NEED_DISCOMFORT";
				descriptionLocID = "NEED_DISCOMFORT_DESC";
				iconID = 198;

				// When all three groups are empty, DISC_DISCOMFORT_NONE replaces the built text.
				TooltipManager.Instance.GetTooltip<TooltipTextList>().GetComponent<TooltipTextList>().UpdateData(
					StringTable.GetInstance().GetLocalizedText(headingLocID), 
                    StringTable.GetInstance().GetLocalizedText(descriptionLocID), 
                    discomfortModifierCountSymptoms + discomfortModifierCountExaminations + discomfortModifierCountTreatments == 0 ? StringTable.GetInstance().GetLocalizedText("DISC_DISCOMFORT_NONE") : discomfortModifierBuilder.ToString(), 
                    iconID, TextAnchor.UpperCenter);
			}

			// The rest tooltip reuses the shared heading-icon-text tooltip, like hunger and
			// bladder.
			if(m_needGaugeRest != null && m_needGaugeRest.GetComponent<HoverTooltipDelay>().ShouldShowToolTip()){
				iconID = 198;
				tooltip.GetComponent<TooltipHeadingIconTextController> ().UpdateData (
					StringTable.GetInstance().GetLocalizedText("NEED_REST"), 
					StringTable.GetInstance().GetLocalizedText("NEED_REST_DESC"),
                    iconID, TextAnchor.UpperCenter);
            }
		}
	}
}
