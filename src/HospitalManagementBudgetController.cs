/*
 * Drives the hospital budget screen: it keeps one budget row per department under this object,
 * lets the player step through past days and change the loan, and refreshes every figure each
 * frame. Start builds the rows and wires the buttons. Update rebuilds the rows whenever the
 * hospital's department count no longer matches them, then redraws the loan and budget texts. Rows
 * are filled by position, so the n-th row shows the n-th department of the hospital's list. m_day
 * is the selected day; the buttons change it, and UpdateBudgets clamps it again before use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HospitalManagementBudgetController : MonoBehaviour
{
    public GameObject m_prefabPanel;

    public GameObject m_textLoan;
    public GameObject m_textInterest;

    public GameObject m_buttonIncreaseLoan;
    public GameObject m_buttonDecreaseLoan;

    public GameObject m_textIncomePatientsClinic;
    public GameObject m_textIncomePatientsHospitalization;
    public GameObject m_textIncomeOther;
    public GameObject m_textWagesClinic;
    public GameObject m_textWagesHospitalization;
    public GameObject m_textTotal;

    public GameObject m_textBuilding;
    public GameObject m_textEvents;
    public GameObject m_textAmbulances;
    public GameObject m_textOther;
    public GameObject m_textTotalEverything;

    public GameObject m_buttonPreviousDay;
    public GameObject m_buttonNextDay;
    public GameObject m_todayYesterdayText;
    
    /// <summary>
    /// Prefix put before every amount on this screen; the amounts themselves are joined on as plain
    /// numbers.
    /// </summary>
    private string currency = "$";

    /// <summary>
    /// Selected day, counted from 1. UpdateBudgets pulls it back into the range 1 to the current
    /// day every frame, and snaps it to today while the active department has no statistics.
    /// </summary>
    public int m_day;
    
    /// <summary>
    /// Budget rows built by UpdateDepartmentBudgetPanels, in the same order as the hospital's
    /// departments.
    /// </summary>
    public List<GameObject> m_panels;

    public void Start()
    {
        UpdateDepartmentBudgetPanels();

        m_buttonPreviousDay.GetComponent<Button>().onClick.AddListener(() =>
        {
            // Stepping back stops at day 1, so pressing again on day 1 leaves it at 1.
            m_day--;

            if (m_day < 1)
                m_day = 1;
        });

        m_buttonNextDay.GetComponent<Button>().onClick.AddListener(() =>
        {
            m_day++;

            // Stepping forward stops at the current day, so a future day can't be selected this
            // way.
            if(m_day > Solrelix.DayTime.Instance.GetDay())
                m_day = Solrelix.DayTime.Instance.GetDay();
            });

        m_buttonIncreaseLoan.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // IncreaseLoan reports whether the change was allowed; a false result plays the
            // forbidden sound.
            if(!Solrelix.Hospital.Instance.m_state.m_budget.IncreaseLoan())
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);

        });

        m_buttonDecreaseLoan.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            // Same rule as above for paying the loan back.
            if (!Solrelix.Hospital.Instance.m_state.m_budget.DecreaseLoan())
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
            });
	}
	
	public void Update () {
	    // A department was added or removed since the rows were built. Rebuilding first gives
	    // UpdateBudgets below exactly one row per department, and the enclosing panel is then
	    // resized to the new height.
	    if (Solrelix.Hospital.Instance.m_departments.Count != m_panels.Count)
	    {
	        UpdateDepartmentBudgetPanels();
            HospitalManagementPanelController.Instance.UpdateSize();
	    }

        UpdateLoans();
        UpdateBudgets();
	}

    private void UpdateLoans()
    {
        // With a loan of 5000 the texts read "$5000" and "-$50": the interest shown is one
        // hundredth of the loan, marked as a cost.
        if (Solrelix.Hospital.Instance.m_state.m_budget.m_loan > 0)
        {
            m_textLoan.GetComponent<Text>().text = currency + Solrelix.Hospital.Instance.m_state.m_budget.m_loan;
            m_textInterest.GetComponent<Text>().text = "-" + currency + (Solrelix.Hospital.Instance.m_state.m_budget.m_loan / 100);
        }

        else
        {
            // Without a positive loan, the same figures are shown without the minus sign.
            m_textLoan.GetComponent<Text>().text = currency + Solrelix.Hospital.Instance.m_state.m_budget.m_loan;
            m_textInterest.GetComponent<Text>().text = currency + Solrelix.Hospital.Instance.m_state.m_budget.m_loan / 100;
        }

        // Both texts take the hazard colour while a loan is outstanding and white otherwise.
        m_textLoan.GetComponent<Text>().color = Solrelix.Hospital.Instance.m_state.m_budget.m_loan > 0 ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : Color.white;
        m_textInterest.GetComponent<Text>().color = Solrelix.Hospital.Instance.m_state.m_budget.m_loan > 0 ? UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW : Color.white;
    }

    public void UpdateDepartmentBudgetPanels()
    {
        // DestroyImmediate removes the old rows at once, before the new ones are parented here in
        // the same call.
        foreach (var panel in m_panels)
            DestroyImmediate(panel);
        m_panels.Clear();

        // Counting from 1 leaves one spacing step below the 90-unit header before the first row.
        var i = 1;
        foreach (var department in Solrelix.Hospital.Instance.m_departments)
        {
            GameObject panel = Instantiate(m_prefabPanel);
	        panel.transform.SetParent(transform);
            // A row's y offset is -90 - spacing * i. With a spacing of 40, three departments sit
            // at -130, -170 and -210.
            panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -90 - UISettings.Instance.HOSPITAL_MANAGEMENT_BUDGET_SPACING * i);
            panel.GetComponent<RectTransform>().localScale = Vector3.one;
            m_panels.Add(panel);
            i++;
        }

        // After the loop i is the department count plus one, so the height is 90 + spacing *
        // (count + 1) + 185. For three departments and spacing 40 that is 90 + 160 + 185 = 435.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x,
            90 + UISettings.Instance.HOSPITAL_MANAGEMENT_BUDGET_SPACING * i + 185);
    }

    public void UpdateBudgets()
	{
        int i = 0;

        // While the active department has no recorded statistics, the view is pinned to today
        // whatever day was chosen.
        if (Solrelix.Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_statistics.Count == 0)
            m_day = Solrelix.DayTime.Instance.GetDay();

        // m_day is public, so it is kept within 1 to the current day here even if it was set
        // without the buttons.
        if (m_day >= Solrelix.DayTime.Instance.GetDay())
            m_day = Solrelix.DayTime.Instance.GetDay();

        if (m_day < 1)
            m_day = 1;
        
        // Shows the localized word for today when the current day is selected. Otherwise it shows
        // the period label, a space, the day number and the day suffix.
        m_todayYesterdayText.GetComponentInChildren<Text>().text = m_day == Solrelix.DayTime.Instance.GetDay() ?
            StringTable.GetInstance().GetLocalizedText("TODAY") : StringTable.GetInstance().GetLocalizedText("STATISTICS_PERIOD_DAY") + " " + m_day + StringTable.GetInstance().GetLocalizedText("DAY_SUFFIX");

        // Rows are taken by position i, which relies on m_panels having been rebuilt to match
        // m_departments in Update.
        foreach (var department in Solrelix.Hospital.Instance.m_departments)
        {
            GameDBDepartment dbDepartment = department.GetDepartmentType();
            HospitalManagementDepartmentBudget budget = m_panels[i].GetComponent<HospitalManagementDepartmentBudget>();

            // Per-department figures for the selected day come from each department. The
            // hospital-wide totals further down are read from the hospital state instead.
            Solrelix.DailyStatistics statistics = department.GetComputedStatistics(m_day);

            budget.m_icon.GetComponent<IconController>().SetIcon(dbDepartment.IconID);

            // A zero amount shows as a dash rather than "$0". The food income line below is the
            // only row figure shown even when it is zero.
            budget.m_textIncomePatientsClinic.GetComponent<Text>().text = (statistics.m_incomeClinic == 0) ? "-" : currency + statistics.m_incomeClinic;
            budget.m_textIncomePatientsClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;

            budget.m_textIncomePatientsHospitalization.GetComponent<Text>().text = (statistics.m_incomeHospitalization == 0) ? "-" : currency + statistics.m_incomeHospitalization;
            budget.m_textIncomePatientsHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;

            budget.m_textIncomeOther.GetComponent<Text>().text = currency + statistics.m_incomeFood;
            
            budget.m_textWagesClinic.GetComponent<Text>().text = (statistics.m_wagesClinic == 0) ? "-" : currency + statistics.m_wagesClinic;
            budget.m_textWagesClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;

            budget.m_textWagesHospitalization.GetComponent<Text>().text = (statistics.m_wagesHospitalization == 0) ? "-" : currency + statistics.m_wagesHospitalization;
            budget.m_textWagesHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;

            // The row total is the department's running profit, again a dash when zero.
            budget.m_textTotal.GetComponent<Text>().text = (statistics.m_runningProfit == 0) ? "-" : currency + statistics.m_runningProfit;

            // Radiology and departments flagged NoClinic get a yellow total whatever its sign.
            // Every other department is red when its running profit is negative and green
            // otherwise.
            if (dbDepartment == Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY") || dbDepartment.NoClinic)
                budget.m_textTotal.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_YELLOW;
            else budget.m_textTotal.GetComponent<Text>().color = statistics.m_runningProfit < 0 ? UISettings.Instance.COLOR_BUDGET_RED : UISettings.Instance.COLOR_BUDGET_GREEN;

            i++;
        }

        // Today's totals are the live daily statistics. A past day reads the history entry at
        // m_day - 1, so day 3 reads index 2. If the history is shorter than that, a new empty
        // DailyStatistics is shown.
        Solrelix.DailyStatistics totalStatistics = m_day == Solrelix.DayTime.Instance.GetDay() ? 
            Solrelix.Hospital.Instance.m_state.m_dailyStatistics : (Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count > m_day - 1 ? Solrelix.Hospital.Instance.m_state.m_statisticsHistory[m_day - 1] : new Solrelix.DailyStatistics());

        m_textIncomePatientsClinic.GetComponent<Text>().text = currency + totalStatistics.m_incomeClinic;
        m_textIncomePatientsClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;

        m_textIncomePatientsHospitalization.GetComponent<Text>().text = currency + totalStatistics.m_incomeHospitalization;
        m_textIncomePatientsHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_GREEN;

        // Wages are negated for display, so a stored 200 reads "$-200".
        m_textWagesClinic.GetComponent<Text>().text = currency + -totalStatistics.m_wagesClinic;
        m_textWagesClinic.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;

        m_textWagesHospitalization.GetComponent<Text>().text = currency + -totalStatistics.m_wagesHospitalization;
        m_textWagesHospitalization.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;
        
        // This income-and-wages total uses m_runningProfit, while the bottom line further down
        // uses m_profit.
        int totalProfit = totalStatistics.m_runningProfit;
        m_textTotal.GetComponent<Text>().text = currency + totalProfit;
        m_textTotal.GetComponent<Text>().color = totalProfit < 0 ? UISettings.Instance.COLOR_BUDGET_RED : UISettings.Instance.COLOR_BUDGET_GREEN;

        // Building expenses are negated like wages. The text is green only when the stored expense
        // is zero or below.
        m_textBuilding.GetComponent<Text>().text = currency + -totalStatistics.m_expensesBuilding;
        m_textBuilding.GetComponent<Text>().color = totalStatistics.m_expensesBuilding <= 0 ? UISettings.Instance.COLOR_BUDGET_GREEN : UISettings.Instance.COLOR_BUDGET_RED;

        // Ambulance expenses are shown as stored, without negation, and always in red.
        m_textAmbulances.GetComponent<Text>().text = currency + totalStatistics.m_expensesAmbulance;
        m_textAmbulances.GetComponent<Text>().color = UISettings.Instance.COLOR_BUDGET_RED;

        // Events show a net figure: income 300 against expenses 500 reads "$-200" in red, while a
        // tie or a surplus is green.
        m_textEvents.GetComponent<Text>().text = currency + (totalStatistics.m_incomeEvents - totalStatistics.m_expensesEvents);
        m_textEvents.GetComponent<Text>().color = totalStatistics.m_incomeEvents >= totalStatistics.m_expensesEvents ? UISettings.Instance.COLOR_BUDGET_GREEN : UISettings.Instance.COLOR_BUDGET_RED;

        // The "Other" line combines objective income, minus interest and penalties. Food income is
        // already part of the total above.
        int total = totalStatistics.m_incomeObjectives - totalStatistics.m_expensesInterest - totalStatistics.m_expensesPenalties;
        m_textOther.GetComponent<Text>().text = currency + total;
        m_textOther.GetComponent<Text>().color = total >= 0 ? UISettings.Instance.COLOR_BUDGET_GREEN : UISettings.Instance.COLOR_BUDGET_RED;

        // The grand total across everything is green at zero or above.
        int totalE = totalStatistics.m_profit;
        m_textTotalEverything.GetComponent<Text>().text = currency + totalE;
        m_textTotalEverything.GetComponent<Text>().color = totalE < 0 ? UISettings.Instance.COLOR_BUDGET_RED : UISettings.Instance.COLOR_BUDGET_GREEN;
    }
}
