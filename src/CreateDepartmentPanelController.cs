/*
 * Builds one button per department entry in the database when the panel starts, stacked vertically
 * in the main panel. Clicking an entry creates that department in the hospital, rebuilds the
 * department icon buttons, refreshes the management panel's department list and hides this panel.
 * The close button also hides it.
 */
using Solrelix;
using UnityEngine;

public class CreateDepartmentPanelController : MonoBehaviour {

	public GameObject m_mainPanel;
	public GameObject m_closeButton;
	public GameObject m_prefabButton;
	private GameObject[] m_createDepartmentButtons;
	// Use this for initialization
	public void Start () {
	
		int count = Database.Instance.GetEntries<GameDBDepartment> ().Length;
		m_createDepartmentButtons = new GameObject[count];
		for(int i=0; i<count; ++i)
		{
			CreateDepartmentButton(i);
		}
		
		m_closeButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { gameObject.SetActive(false); });
	}
	
	void CreateDepartmentButton(int index)
	{
		GameDBDepartment entry = Database.Instance.GetEntries<GameDBDepartment>()[index];
                
		GameObject button = (GameObject )Object.Instantiate (
			m_prefabButton, 
			new Vector3(0,0,0),
			Quaternion.identity);
		button.transform.SetParent (m_mainPanel.transform, false);
		
		button.GetComponent<RectTransform> ().pivot = new Vector2 (0f, 0f);
		button.GetComponent<RectTransform> ().position = new Vector3(0, 0, 0);
		// Buttons stack downward from y -70 in 25-unit steps: index 0 sits at -70, index 2 at
		// -120.
		button.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (10, -70 - 25*index);
		
		button.GetComponentInChildren<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText(entry);

        // The first database entry gets the disabled color and no click handler, so it cannot be
        // created from this panel.
        if (index == 0) {
            button.GetComponent<UnityEngine.UI.Image>().color = UISettings.Instance.COLOR_DISABLED;
        }
        else {
            button.GetComponent<UnityEngine.UI.Image>().color = UISettings.Instance.COLOR_DEFAULT;
            // index is a method parameter, so each lambda captures its own value rather than a
            // shared loop variable.
            button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { this.OnCreateDepartment(index); });
        }
        
		m_createDepartmentButtons [index] = button;
	}
	
	void OnCreateDepartment(int index){

        Solrelix.Hospital.Instance.CreateDepartment(Database.Instance.GetEntries<GameDBDepartment>()[index]);

        SelectDepartmentIconPanelController.Instance.CreateButtons();
        HospitalManagementPanelController.Instance.UpdateDepartments();
        gameObject.SetActive(false);
	}
	
}
