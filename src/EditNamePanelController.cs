/*
 * Dialog with first-name and last-name fields. SetText prefills them, and confirm passes both
 * strings to the delegate given to SetDelegateOnTextEdited. Cancel clears the active dialog,
 * returns the UI to the normal state and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditNamePanelController : MonoBehaviour 
{
	public delegate void EditNameDelegate(string name, string surname);

	EditNameDelegate m_delegateOnTextEdited;

	public GameObject m_buttonConfirm;
	public GameObject m_buttonCancel;

	public GameObject m_textName;
	public GameObject m_textLastName;

	private void Start() {
		m_buttonConfirm.GetComponent<Button>().onClick.AddListener(delegate() 
		{
			if(m_delegateOnTextEdited != null) {
				// Reads the second Text under each field rather than the first. Confirm does not
				// close the dialog; closing is left to the delegate.
				m_delegateOnTextEdited( m_textName.GetComponentsInChildren<Text>()[1].text, m_textLastName.GetComponentsInChildren<Text>()[1].text );
			}
		});
		
		m_buttonCancel.GetComponent<Button>().onClick.AddListener(delegate() 
		{
			InGameMenuController.Instance.m_activeDialogPanel = null;
			UIStateManager.GetInstance().SetState( UIState.Normal );
			gameObject.SetActive( false );
		});
	}

	public void SetText( string textName, string textLastName ) {	
		m_textName.GetComponentInChildren<InputField>().text = textName;
		m_textLastName.GetComponentInChildren<InputField>().text = textLastName;
	}
	public void SetDelegateOnTextEdited( EditNameDelegate editNameDelegate ) {
		m_delegateOnTextEdited = editNameDelegate;
	}
}
