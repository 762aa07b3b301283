/*
 * Holds the icon and text objects of one department's budget row, which
 * HospitalManagementBudgetController fills every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class HospitalManagementDepartmentBudget : MonoBehaviour
{
    public GameObject m_icon;
    public GameObject m_textIncomePatientsClinic;
    public GameObject m_textIncomePatientsHospitalization;
    public GameObject m_textIncomeOther;
    public GameObject m_textWagesClinic;
    public GameObject m_textWagesHospitalization;
    public GameObject m_textTotal;
}
