/*
 * Shows one stacked panel for each schedule that is currently active and not hidden in the UI, and
 * slides the whole strip on or off screen based on a view setting. Start must run before Update,
 * since it creates both lists and wires the hide button to flip that setting. Each Update rebuilds
 * the active list from the database and recreates the panels only when the count changes. It then
 * rewrites every panel's text, so panels are matched to schedules purely by position.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Solrelix;

public class SchedulePanelController : MonoBehaviour {
	public GameObject m_prefabPanel;
	private List<GameObject> m_panels;
	private List<GameDBSchedule> m_activeSchedules;

	public GameObject m_hideButton;
	
	// Use this for initialization
	public void Start () {
		m_panels = new List<GameObject>();
		m_activeSchedules = new List<GameDBSchedule>(10);

		m_hideButton.GetComponent<IconButtonController>().SetOnClickedDelegate( delegate(){
				SettingsManager.Instance.m_viewSettings.m_showSchedule.m_value = !SettingsManager.Instance.m_viewSettings.m_showSchedule.m_value;
		});



	}

	public void Update(){

		m_activeSchedules.Clear();

		// The panel shows only when the setting is on, the UI is not hidden, the view is one of
		// the two game modes and the tutorial does not hide schedules.
		bool showSchedule = SettingsManager.Instance.m_viewSettings.m_showSchedule.m_value && GameModePanelController.Instance.m_UILevel < GameModeUILevel.HIDDEN && 
			(ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS) && 
				!TutorialController.Instance.IsUIElementHidden( TutorialUIElements.Schedules );

		// Only the x of the anchored position changes, 100 when shown and -92 when hidden; y is
		// kept as it is.
		if( showSchedule ){
			GetComponent<RectTransform>().anchoredPosition = new Vector2(100, GetComponent<RectTransform>().anchoredPosition.y);
			m_hideButton.GetComponent<IconButtonController>().SetIcon( 190 );
		}else{
			GetComponent<RectTransform>().anchoredPosition = new Vector2(-92, GetComponent<RectTransform>().anchoredPosition.y);
			m_hideButton.GetComponent<IconButtonController>().SetIcon( 113 );
		}

		foreach (GameDBSchedule item in Database.Instance.GetEntries<GameDBSchedule>()) {
			if( !item.HiddenInUI && Solrelix.DayTime.Instance.IsScheduleActive( item ) )
				m_activeSchedules.Add( item );
		}


		// new panels created?
		if( m_activeSchedules.Count != m_panels.Count ){
			// destroy everything and create new ones
			foreach (GameObject panel in m_panels) {
				DestroyImmediate( panel );

			}
			m_panels.Clear();
			// A change in count rebuilds everything. The same count with different schedules
			// reuses the old panels, which stays correct because the text loop below rewrites them
			// every frame.
			int index = 0;
			foreach (GameDBSchedule item in m_activeSchedules) {
				CreatePanel( index );
				index++;
			}
		}



		int indexPanelCount = 0;
		foreach (GameDBSchedule item in m_activeSchedules) {
			Text[] texts = m_panels[indexPanelCount].GetComponentsInChildren<Text>();
			
			// For a schedule with StartTime 8 and EndTime 16 the first Text child reads "8:00 -
			// 16:00"; the prefab is expected to have at least two Text children, in this order.
			texts[0].text = item.StartTime + ":00 - " + item.EndTime + ":00";
			texts[1].text = StringTable.GetInstance().GetLocalizedText( item );

			indexPanelCount++;
		}


	}

	private void CreatePanel( int index ){
		
		GameObject panel = Instantiate(m_prefabPanel, new Vector3(0,0,0), Quaternion.identity) as GameObject;
		panel.transform.SetParent(this.gameObject.transform, false);
		panel.GetComponent<RectTransform> ().pivot = new Vector2(0f, 0f);
		panel.GetComponent<RectTransform>().position = new Vector3(0,0,0);
		// Panels stack upward from the bottom-left pivot, 48 units apart: index 0 sits at y 0 and
		// index 2 at y 96.
		panel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 48 * index);
		panel.AddComponent<HoverTooltipDelay>();
		panel.SetActive(true);
		
		m_panels.Add(panel);
	}

}
