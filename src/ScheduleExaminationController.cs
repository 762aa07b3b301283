/*
 * Offers one button per examination in the database, lets the player schedule the chosen one for
 * m_character, and tints each button by availability. Start builds the buttons in the order
 * GetEntries returns. OnButtonAction and UpdateAvailableProcedures index a fresh GetEntries result
 * at the same position, so they rely on that order staying the same. The panel starts hidden and
 * closes after a schedule or through the close button.
 */
using GLib;
using Solrelix;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class ScheduleExaminationController : MonoBehaviour {
    public Entity m_character;
	public GameObject m_panel;
	public GameObject m_buttonPrefab;
	public List<GameObject> m_departmentButtons;
	public GameObject m_buttonClose;
	public int m_buttonCount;

	// --------------------------------------------------------------
	public void Start(){
		
		GameDBExamination[] examinationArr = Database.Instance.GetEntries<GameDBExamination> ();
		
		m_buttonCount = examinationArr.Length;
		m_departmentButtons = new List<GameObject>(m_buttonCount);

		for (int i = 0; i < m_buttonCount; i++) {
			GameObject Button = Instantiate (m_buttonPrefab, new Vector3 (0.0f, 0.0f, 0.0f), Quaternion.identity);
			Button.transform.SetParent (gameObject.transform, false);
			Button.GetComponent<RectTransform>().pivot = new Vector2(0.0f,0.0f);
			Button.GetComponent<RectTransform>().position = new Vector3(0.0f,0.0f,0.0f);
			// Buttons stack downward 20 units apart from y = -50: button 0 sits at -50 and button
			// 3 at -110.
			Button.GetComponent<RectTransform>().anchoredPosition = new Vector2 (10.0f, -50.0f + (-20.0f * i)); 
			Button.GetComponentInChildren<Text>().text = examinationArr [i].DatabaseID.ToString();
			// Passing i through AddListener gives each lambda its own copy of the index. A lambda
			// that captured the for-loop variable directly would see the value it has after the
			// loop ends.
			AddListener (i, Button);
			m_departmentButtons.Add (Button); 
		}

        //Close button
        m_buttonClose.GetComponent<Button>().onClick.AddListener(() => { m_panel.SetActive(false); });

		m_panel.SetActive (false);	// Hide panel at startup
	}


	private void AddListener(int index, GameObject button) {
		button.GetComponent<Button> ().onClick.AddListener (() => OnButtonAction (index));
	}

	public void OnButtonAction(int index){
        // With no character set, a click does nothing and the panel stays open.
        if (m_character != null)
        {
            BehaviorPatient behaviorActive = m_character.GetComponent<BehaviorPatient>();
            behaviorActive.ScheduleExamination(Database.Instance.GetEntries<GameDBExamination>()[index]);
            m_panel.SetActive(false);
        }
	}

	public void UpdateAvailableProcedures() {

		GameDBExamination[] GameDBExaminations = Database.Instance.GetEntries<GameDBExamination>();

        // Expects m_character to be set and to carry a ProcedureComponent.
        ProcedureComponent proceduresActive = m_character.GetComponent<ProcedureComponent>();
		for (int i = 0; i < m_buttonCount; ++i) {
            // A finished examination is disabled outright. Any other is enabled if at least one
            // department can build an AVAILABLE scene for it using only free equipment while
            // ignoring staff, and the search stops at the first such department.
            if (proceduresActive.m_state.m_procedureQueue.HasFinishedExamination(GameDBExaminations[i])) {
				m_departmentButtons[i].GetComponent<Image>().color = UISettings.Instance.COLOR_DISABLED;
			} else {
				bool v = false;
				foreach (Department department in Hospital.Instance.m_departments) {
                    ProcedureScene procedureScene = ProcedureSceneFactory.CreateProcedureScene(GameDBExaminations[i].Procedure,
                        m_character,
						department, 
						(Room)null, 
						AccessRights.PATIENT_PROCEDURE, 
						EquipmentListRules.ONLY_FREE,
						StaffSelectionRules.IGNORE);
                    if (procedureScene.m_availability == ProcedureSceneAvailability.AVAILABLE) {
						v = true;
						break;
					}
				}
				
				m_departmentButtons[i].GetComponent<Image>().color = v ? UISettings.Instance.COLOR_DEFAULT : UISettings.Instance.COLOR_DISABLED;
			}
		}
	}
}
