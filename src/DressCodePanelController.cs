/*
 * A panel that shows the active department's icon and localized name, refreshed every frame. Its
 * close button only deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class DressCodePanelController : MonoBehaviour 
{
	public GameObject m_closeButton;
	public GameObject m_departmentIcon;
	public GameObject m_textDepartmentName;

	private void Start() {
		m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
		{
		    gameObject.SetActive(false);
		});
	}

	private void Update() {
		// Adds one to the department type's IconID to choose the icon shown here.
		m_departmentIcon.GetComponent<IconController>().SetIcon(Solrelix.Hospital.Instance.GetActiveDepartment().GetDepartmentType().IconID + 1);
		m_textDepartmentName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(Solrelix.Hospital.Instance.GetActiveDepartment().GetDepartmentType());
		UIManager.UpdateFont(m_textDepartmentName);
	}
}
