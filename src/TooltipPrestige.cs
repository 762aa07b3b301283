/*
 * Builds the hospital prestige tooltip. It shows today's and yesterday's reputation as
 * percentages, one gauge row per department, an overall star gauge, event and budget bonuses, the
 * patient intake modifier and the insurance payment modifier. Reputation values are fractions that
 * are multiplied by 100 and truncated to int. The panel height comes from the heading and main
 * text plus a fixed allowance.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;
using System.Collections.Generic;
using Updater = UnityEngine.Events.UnityAction;

public class TooltipPrestige : TooltipBase
{
    public GameObject m_textHeading;

    public GameObject m_pretigeTodayText;
    public GameObject m_pretigeTodayPercentText;
    public GameObject m_pretigeYesterdayText;
    public GameObject m_pretigeYesterdayPercentText;

    public GameObject m_textMain;
    public GameObject m_eventBonusText;
    public GameObject m_eventBonusSignsText;
    public GameObject m_moneyBonusText;
    public GameObject m_moneyBonusSignsText;
    public GameObject m_patientsIntakeText;
    public GameObject m_patientsIntakePercentText;
    public GameObject m_insurancePaymentText;
    public GameObject m_insurancePaymentPercentText;
    
    public GameObject m_icon;
    public GameObject m_overallGaugeStars;

    /// <summary>
    /// Rows are filled in the order of Hospital.Instance.m_departments, one per department. This
    /// list needs at least as many entries as there are departments, or the indexer throws.
    /// </summary>
    public List<GameObject> m_prestigeNameGauge;
    
    public void UpdateData(string headingText, int iconIndex, string textID, TextAnchor textAlignment)
    {
        m_textHeading.GetComponent<Text>().text = headingText;
        UIManager.UpdateFont(m_textHeading);
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);

        m_pretigeTodayText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TODAY");
        // For example, a reputation of 0.876 becomes 87.6, which the cast truncates to 87, so the
        // text reads "87%".
        m_pretigeTodayPercentText.GetComponent<Text>().text = (int)(Hospital.Instance.m_state.m_dailyStatistics.m_reputation *100.0f) + "%";
                                                                    
        DailyStatistics previousStatistics = Hospital.Instance.GetPreviousStatistics();
        m_pretigeYesterdayText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("YESTERDAY");
        // When there are no previous statistics, yesterday shows "0%".
        m_pretigeYesterdayPercentText.GetComponent<Text>().text = (previousStatistics == null ? 0 : (int)(previousStatistics.m_reputation * 100.0f)) + "%";

        m_textMain.GetComponent<Text>().text = textID;

        int index = 0;
        int globalCount = Hospital.Instance.m_departments.Count;
        foreach (var department in Hospital.Instance.m_departments)
        {
            var statistics = department.m_departmentPersistentData.m_todaysStatistics;
            // The second argument is true when the department has either a working clinic or a
            // working hospitalization.
            m_prestigeNameGauge[index].GetComponent<PrestigeNameGaugeController>().UpdateData(StringTable.GetInstance().GetLocalizedText(department.m_departmentPersistentData.m_departmentType.Entry),
                                                                                                department.HasWorkingClinic() || department.HasWorkingHospitalization(),
                                                                                                (int)(statistics.m_reputation * 100.0f));
            if (globalCount != index)
            {
                index++;
            }
        }

        var reputationPercent =  Hospital.Instance.m_state.m_dailyStatistics.m_reputation * 100.0f;
        // Today's hospital reputation also drives the star gauge, on a 0 to 100 scale.
        m_overallGaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int)(reputationPercent), 100);

            string eventBonusSignsText;
            var eventReputation = Hospital.Instance.GetEventReputationModifier();
            // A zero modifier shows the localized "none" text instead of calling ValueToPluses.
            // The budget modifier below follows the same rule.
            if(eventReputation ==0)
            {
                eventBonusSignsText = StringTable.GetInstance().GetLocalizedText("DESC_NONE");
            }
            else
            {
                eventBonusSignsText = DailyStatistics.ValueToPluses(eventReputation);
            }

            m_eventBonusText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("EVENT_BONUS");
            m_eventBonusSignsText.GetComponent<Text>().text = eventBonusSignsText;
                         
            string moneyBonusSignsText;
            var budgetReputation = Hospital.Instance.GetBudgetReputationModifier();
            if(budgetReputation == 0)
            {
                moneyBonusSignsText = StringTable.GetInstance().GetLocalizedText("DESC_NONE");
            }
            else
            {
                moneyBonusSignsText = DailyStatistics.ValueToPluses(budgetReputation);
            }

            m_moneyBonusText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("MONEY_BONUS");
            m_moneyBonusSignsText.GetComponent<Text>().text = moneyBonusSignsText;

            var prestigePatients = Hospital.Instance.GetPrestigePatientsModifierLastDay();
            // On day 1 or earlier, the intake value is forced to 100, so it shows as "100%" in
            // white.
            if(DayTime.Instance.GetDay() <= 1)
            {
                prestigePatients = 100;
            }

           // Intake values below 100 turn yellow, while 100 and above stay white.
           if(prestigePatients < 100)
            {
                m_patientsIntakePercentText.GetComponent<Text>().color = Color.yellow;
            }
            else
            {
                m_patientsIntakePercentText.GetComponent<Text>().color = Color.white;
            }

            m_patientsIntakeText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_PRESTIGE_INTAKE");
            m_patientsIntakePercentText.GetComponent<Text>().text = prestigePatients+"%";

            var prestigePayment = Hospital.Instance.GetPrestigeInsurancePaymentModifierLastDay();
            // A positive payment modifier uses EXAMINATION_COLOR_SUCCESSFUL, and zero or negative
            // values stay white.
            if(prestigePayment > 0)
            {
                m_insurancePaymentPercentText.GetComponent<Text>().color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
            }
            else
            {
                m_insurancePaymentPercentText.GetComponent<Text>().color = Color.white;
            }
            m_insurancePaymentText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_PRESTIGE_PAYMENT");
            // The expression is evaluated left to right, so the numbers are added before the
            // string is joined. A value of 15 gives "115%" and -10 gives "90%".
            m_insurancePaymentPercentText.GetComponent<Text>().text = 100+prestigePayment+"%";

        {
            var rect = gameObject.GetComponent<RectTransform>();
            var rect2 = m_textMain.GetComponent<RectTransform>();
            // The main text rect is first resized to its preferredHeight. The panel height is then
            // the heading and main preferredHeights plus 380 and 100, so heights of 30 and 60 give
            // 570.
            rect2.sizeDelta = new Vector2(rect2.sizeDelta.x, rect2.GetComponent<Text>().preferredHeight);
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textHeading.GetComponent<Text>().preferredHeight + m_textMain.GetComponent<Text>().preferredHeight + 380.0f + 100.0f);
        }
           
        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
