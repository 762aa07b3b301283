/*
 * Confirmation dialog whose confirm button flips the active department's closed flag, so the same
 * dialog both closes and reopens it; cancel and confirm both hide the dialog afterwards.
 */
using UnityEngine;

public class ConfirmCloseDepartmentController : MonoBehaviour {
	public GameObject m_cancelButton;
	public GameObject m_confirmButton;


	// Use this for initialization
	public void Start () {
		m_cancelButton.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener(() => { gameObject.SetActive(false); });
		m_confirmButton.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener(() =>
		  { 
			Solrelix.Hospital.Instance.GetActiveDepartment().SetClosed(! Solrelix.Hospital.Instance.GetActiveDepartment ().m_departmentPersistentData.m_closed);
			gameObject.SetActive(false);
		  }
		  );
	}
}
