using Solrelix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Money readout with today's treated patients. BALANCE shows the hospital's current balance,
/// PROFIT today's running profit of the department, or of the whole hospital when the department
/// is null. Negative values are shown in red.
/// </summary>
public class StatisticsPanelController : MonoBehaviour
{
    public GameObject m_textValue;
    public GameObject m_textTreatedPatients;

    public void UpdateData(Department department, StatisticsPanelControllerMode mode)
    {
        DailyStatistics today = department == null ? Hospital.Instance.m_state.m_dailyStatistics : department.GetComputedStatistics(DayTime.Instance.GetDay());
        int value = mode == StatisticsPanelControllerMode.BALANCE ? Hospital.Instance.m_state.m_budget.m_currentBalance : today.m_runningProfit;

        m_textValue.GetComponent<Text>().text = "$" + value;
        m_textValue.GetComponent<Text>().color = value < 0 ? Color.red : Color.black;

        // The computed department record carries only money, so the count is read from the live one.
        m_textTreatedPatients.GetComponent<Text>().text = (department == null ? today : department.m_departmentPersistentData.m_todaysStatistics).m_treatedPatients.ToString();
    }
}
