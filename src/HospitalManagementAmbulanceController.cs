/*
 * Shows one ambulance's name, maintenance cost and daily call count against the configured
 * maximum, and toggles whether that ambulance is stopped. Init must first store the ambulance's
 * position in AmbulanceManager's full list. Update re-reads the texts every frame and skips them
 * while that index is past the end of the list.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HospitalManagementAmbulanceController : MonoBehaviour
{
	public GameObject m_icon;
	public GameObject m_textName;
	public GameObject m_textMaintenance;
	public GameObject m_textCalls;
	public GameObject m_buttonAddRemove;
	private int m_index;

	public void Init(int index)
	{
		m_index = index;
		// The button icon follows the stopped state, with one icon for stopped and another for
		// running.
		m_buttonAddRemove.GetComponent<IconButtonController>().SetIcon(AmbulanceManager.Instance.m_ambulances[m_index].IsStopped() ? 89 : 88);
		m_buttonAddRemove.GetComponent<IconButtonController>().SetOnClickedDelegate(StopAmbulance);
	}

	public void Update()
	{
		if (AmbulanceManager.Instance.m_ambulances.Count > m_index)
		{
			m_textName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("AMBULANCE_NAME");
			m_textMaintenance.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("AMBULANCE_MAINTENANCE") + " $" + AmbulanceManager.Instance.m_ambulances[m_index].m_state.m_maintenanceCost;
			m_textCalls.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("AMBULANCE_ER_CALLS") + "  " + AmbulanceManager.Instance.m_ambulances[m_index].m_state.m_callCount + "/" + Database.Instance.GetEntry<GameDBTweakableInt>("AMBULANCE_MAX_CALLS_PER_DAY").Value;
			UIManager.UpdateFont(m_textName);
			UIManager.UpdateFont(m_textMaintenance);
			UIManager.UpdateFont(m_textCalls);
		}
	}

	/// <summary>
	/// Flips the stopped flag and then reads it back to choose the icon, so the button matches the
	/// ambulance's actual state.
	/// </summary>
	private void StopAmbulance()
	{
		Ambulance ambulance = AmbulanceManager.Instance.m_ambulances[m_index];
		ambulance.SetStop(!ambulance.IsStopped());
		m_buttonAddRemove.GetComponent<IconButtonController>().SetIcon(ambulance.IsStopped() ? 89 : 88);
	}
}
