/*
 * Sets the name label. For an active department it shows a prestige gauge at totalPrestige out of
 * 100; otherwise it shows the none icon instead.
 */
using UnityEngine;
using UnityEngine.UI;


public class PrestigeNameGaugeController : MonoBehaviour
{
	public GameObject m_iconNone;
	public GameObject m_prestigeGauge;
	public GameObject m_textName;


	public void UpdateData(string textName, bool activeDepartment, int totalPrestige)
	{
		m_textName.GetComponent<Text>().text = textName;
    
		if(activeDepartment)
		{
			m_iconNone.SetActive(false);
			m_prestigeGauge.SetActive(true);
			m_prestigeGauge.GetComponent<GaugeIconsController>().SetValues(totalPrestige, 100);
		}
		else
		{
			m_iconNone.SetActive(true);
			m_prestigeGauge.SetActive(false);
		}
	}
}
