/*
 * Rewrites the hospital's all-time and daily statistics texts every frame from Hospital state,
 * through ToStringNoBudget.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HospitalManagementStatisticsController : MonoBehaviour 
{
	public GameObject m_textStatistics;
	public GameObject m_textStatisticsDay;

    // Use this for initialization
    public void Start () 
	{
	}
	
	// Update is called once per frame
	public void Update () 
	{
		m_textStatistics.GetComponent<Text>().text = Hospital.Instance.m_state.m_allTimeStatistics.ToStringNoBudget();
		m_textStatisticsDay.GetComponent<Text>().text = Hospital.Instance.m_state.m_dailyStatistics.ToStringNoBudget();
	}
}
