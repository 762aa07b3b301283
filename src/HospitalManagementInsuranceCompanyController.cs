/*
 * Shows one insurance company as a row in the hospital management insurance tab, and signs or
 * cancels its contract when the row's button is clicked. Init stores the company's database entry
 * and wires the button. Update is run by Unity each frame and is also called by the list
 * controller. On each call it looks up the live InsuranceCompany for that entry through
 * InsuranceManager. It then rewrites the counts, icons, cover-cost percentage, button state and
 * objective texts from that object. Only the entry is kept, so a contract change made by the click
 * handler shows on the next refresh.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HospitalManagementInsuranceCompanyController : MonoBehaviour 
{
    public GameObject m_icon;
    public GameObject m_textName;
    public GameObject[] m_requirementIcons;
    
    public GameObject m_textTrauma;
    public GameObject m_textDiseases;
    public GameObject m_iconTrauma;
    public GameObject m_iconDiseases;
    public GameObject m_textIncoming;
    public GameObject m_textIncomingLabel;

    public GameObject m_textObjectiveLabel;
    public GameObject m_textUnlockObjectiveLabel;
    public GameObject m_textRewardLabel;
    public GameObject m_textUnlockObjective;
    public GameObject m_textObjective;
    public GameObject m_textReward;
    public GameObject m_textCoverCostPercent;

    public GameObject m_buttonAddRemove;

    /// <summary>
    /// The only state this row keeps. The live company is looked up again from it on every click
    /// and every refresh.
    /// </summary>
    private GameDBInsuranceCompany m_gameDBInsuranceCompany;
    
    public void Init(GameDBInsuranceCompany gameDBInsuranceCompany)
    {
        // Init has to run before the button is clicked. Until it does, Update stops after
        // resetting the counts.
        m_gameDBInsuranceCompany = gameDBInsuranceCompany;

        m_buttonAddRemove.GetComponent<IconButtonController>().SetOnClickedDelegate ( delegate {
            // The lookup happens inside the click so that the handler acts on the company's
            // current contract state.
            InsuranceCompany m_insuranceCompany = InsuranceManager.Instance.GetInsuranceCompany(m_gameDBInsuranceCompany);

            // A contracted company can be cancelled whether or not it is available. Signing a
            // contract needs IsAvailable.
            if (m_insuranceCompany.IsContracted()) { //Is contracted
                m_insuranceCompany.SetContracted(false);
            }
            else if (m_insuranceCompany.IsAvailable())
            {
                m_insuranceCompany.SetContracted(true);
                // When a contract is signed, the patient counts are recalculated first and the
                // patients are respawned after that.
                m_insuranceCompany.CalculatePatientCounts();
                m_insuranceCompany.RespawnPatients();
                
                // The achievement call is made every time a contract is signed here, not only the
                // first time.
                AchievementManager.Instance.UnlockCustomAchievement(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_SIGN_INSURANCE"));
            }
        });

    }
	
	public void Update () 
	{
	    // Both counts are reset before the null check. A row with no entry yet therefore shows
	    // these texts.
	    m_textDiseases.GetComponent<Text>().text = "0, 0";
	    m_textTrauma.GetComponent<Text>().text = "0, 0";

	    if (m_gameDBInsuranceCompany == null)
	    {
	        return;
	    }

	    InsuranceCompany m_insuranceCompany = InsuranceManager.Instance.GetInsuranceCompany(m_gameDBInsuranceCompany);

	    if (m_insuranceCompany != null)
	    {
	        // For a contracted company the texts show today's spawned counts. Otherwise they
	        // preview the per-day values from the database entry. The diseases text holds patients
	        // and the trauma text holds immobile patients.
	        if (m_insuranceCompany.IsContracted())
	        {
	            m_textDiseases.GetComponent<Text>().text = m_insuranceCompany.m_patientsSpawnedToday.ToString();
	            m_textTrauma.GetComponent<Text>().text = m_insuranceCompany.m_immobileSpawnedToday.ToString();
	        }
	        else
	        {
	            m_textDiseases.GetComponent<Text>().text = m_insuranceCompany.m_gameDBInsuranceCompany.Entry.PatientsPerDay.ToString();
                m_textTrauma.GetComponent<Text>().text = m_insuranceCompany.m_gameDBInsuranceCompany.Entry.ImmobilePerDay.ToString();
            }
	    }
	    
        
	    // The icon is IconIndex when contracted and IconIndex + 1 when not. For example, IconIndex
	    // 40 shows 40 when contracted and 41 when not.
	    m_icon.GetComponent<IconButtonController>().SetIcon(m_gameDBInsuranceCompany.IconIndex + (m_insuranceCompany.IsContracted() ? 0 : 1));

        m_textName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_gameDBInsuranceCompany);
	    UIManager.UpdateFont(m_textName);

	    // The percentage is 100 + last day's prestige payment modifier + CoverCostPercent. For
	    // example, a modifier of -5 and CoverCostPercent 10 gives "105%". The colour below checks
	    // only the sign of CoverCostPercent and ignores the prestige part.
	    m_textCoverCostPercent.GetComponent<Text>().text = (100 + Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay() + m_gameDBInsuranceCompany.CoverCostPercent) + "%";
        m_textCoverCostPercent.GetComponent<Text>().color = m_gameDBInsuranceCompany.CoverCostPercent >= 0 ? UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL : UISettings.Instance.SYMPTOM_COLOR_HAZARD_MEDIUM;

        // The flags in m_requirementsPassed are read by the same index as Requirements. A single
        // false flag fails the whole check. A null Requirements list counts as passed.
        int requirementIndex = 0;
	    bool requirementsPassed = true;
	    if (m_gameDBInsuranceCompany.Requirements != null)
	    {
	        foreach (GameDBInsuranceCompanyRequirement requirement in m_gameDBInsuranceCompany.Requirements)
	        {
    	        if (!m_insuranceCompany.m_requirementsPassed[requirementIndex])
    	        {
    	            requirementsPassed = false;
    	        }

	            requirementIndex++;
	        }
	    }

	    // The active icon and the inactive icon of the button are picked from the contract state
	    // and the availability state.
	    m_buttonAddRemove.GetComponent<IconButtonController>().SetIcon(m_insuranceCompany.IsContracted() ? 79 : 316);
        m_buttonAddRemove.GetComponent<IconButtonController>().SetInactiveIcon(m_insuranceCompany.IsAvailable() || m_insuranceCompany.IsContracted() ? 79 : 317);
	    // The button is disabled only when a requirement fails and the company is not contracted.
	    // A contracted company can therefore always be cancelled.
	    if (!requirementsPassed && !m_insuranceCompany.IsContracted())
	    {
	        m_buttonAddRemove.GetComponent<IconButtonController>().SetInactive(true,false);
	    }
	    else
	    {
            m_buttonAddRemove.GetComponent<IconButtonController>().SetInactive(false, false);
	    }

	    m_textRewardLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_REWARD");
	    m_textIncomingLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_NUMBER_OF_PATIENTS");
        

	    // Objective, reward and incoming texts are white while contracted and gray otherwise.
	    Color textColor = Color.white;
	    if (!m_insuranceCompany.IsContracted())
	    {
	        textColor = Color.gray;
        }

        m_iconDiseases.GetComponent<IconButtonController>().SetInactive(!m_insuranceCompany.IsContracted(), false);
        m_iconTrauma.GetComponent<IconButtonController>().SetInactive(!m_insuranceCompany.IsContracted(), false);
	    m_textObjectiveLabel.GetComponent<Text>().color = textColor;
        m_textRewardLabel.GetComponent<Text>().color = textColor;
        m_textObjective.GetComponent<Text>().color = textColor;
        m_textReward.GetComponent<Text>().color = textColor;
        m_textIncoming.GetComponent<Text>().color = textColor;

        if (m_insuranceCompany.IsContracted())
        {
            // While contracted, the counts turn yellow when last day's prestige patient modifier
            // is below 100, and white otherwise.
            if (Hospital.Instance.GetPrestigePatientsModifierLastDay() < 100)
            {
                m_textDiseases.GetComponent<Text>().color = Color.yellow;
                m_textTrauma.GetComponent<Text>().color = Color.yellow;
            }
            else
            {
                m_textDiseases.GetComponent<Text>().color = Color.white;
                m_textTrauma.GetComponent<Text>().color = Color.white;
            }
        }
        else
	    {
	        m_textDiseases.GetComponent<Text>().color = Color.gray;
	        m_textTrauma.GetComponent<Text>().color = Color.gray;
        }

	    // Available or always-available companies show their current objective. Other companies
	    // show their first unlock requirement.
	    if (m_insuranceCompany.IsAvailable() || m_gameDBInsuranceCompany.AlwaysAvailable)
	    {
	        m_textUnlockObjectiveLabel.SetActive(false);
	        m_textUnlockObjective.SetActive(false);
	        
	        // An objective is shown only while m_activeObjective is a valid index into Objectives.
	        // A null list, an empty list or an index past the end shows the completion text.
	        if (m_gameDBInsuranceCompany.Objectives != null && m_gameDBInsuranceCompany.Objectives.Length > 0 && m_insuranceCompany.m_activeObjective < m_gameDBInsuranceCompany.Objectives.Length)
	        {
	            m_textObjectiveLabel.SetActive(true);
	            m_textRewardLabel.SetActive(true);
	            m_textObjective.SetActive(true);
	            m_textReward.SetActive(true);

                // The label shows a 1-based position. For example, m_activeObjective 0 with 3
                // objectives gives the label followed by "1/3".
                m_textObjectiveLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_OBJECTIVE") + (1 + m_insuranceCompany.m_activeObjective) + "/" + m_gameDBInsuranceCompany.Objectives.Length;
	            GameDBInsuranceCompanyObjective objective = m_gameDBInsuranceCompany.Objectives[m_insuranceCompany.m_activeObjective];
                m_textObjective.GetComponent<Text>().text = InsuranceCompany.GetRequirementLocalizedText(objective.Requirement);
                m_textReward.GetComponent<Text>().text = m_insuranceCompany.GetRewardLocalizedText(objective.Reward);
	        }
	        else
	        {
	            // The objective label stays visible and carries the completion text. The reward
	            // and objective texts are hidden.
	            m_textObjectiveLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_OBJECTIVES_COMPLETE");
	            m_textUnlockObjectiveLabel.SetActive(false);
                m_textRewardLabel.SetActive(false);
                m_textObjective.SetActive(false);
                m_textReward.SetActive(false);
            }
	    }
	    else
	    {
	        m_textObjectiveLabel.SetActive(false);
	        m_textObjective.SetActive(false);
	        m_textReward.SetActive(false);
	        m_textUnlockObjectiveLabel.SetActive(true);

 	        m_textUnlockObjectiveLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("INSURANCE_UNLOCK_OBJECTIVE");
	        m_textUnlockObjectiveLabel.SetActive(true);
            m_textUnlockObjective.SetActive(true);
            if (m_gameDBInsuranceCompany.Requirements != null)
	        {
	            // Only the first requirement is shown. When Requirements is null, the unlock text
	            // keeps whatever it showed before.
	            GameDBInsuranceCompanyRequirement requirement = m_gameDBInsuranceCompany.Requirements[0];
	            m_textUnlockObjective.GetComponent<Text>().text = InsuranceCompany.GetRequirementLocalizedText(requirement);
            }
        }
	    

    }

}
