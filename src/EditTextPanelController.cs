/*
 * Single-field edit dialog. SetText fills the input field, confirm reports the text to the
 * delegate, and cancel clears the dialog state and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class EditTextPanelController : MonoBehaviour 
{
	
	public delegate void EditTextDelegate(string value);

	EditTextDelegate m_delegateOnTextEdited;

	public GameObject m_buttonConfirm;
	public GameObject m_buttonCancel;

	public GameObject m_text;

	private void Start() {
		m_buttonConfirm.GetComponent<Button>().onClick.AddListener(delegate() 
		{
			if(m_delegateOnTextEdited != null) {
				// Reads the Text on m_text itself, which need not belong to the InputField that
				// SetText writes. Closing is left to the delegate.
				m_delegateOnTextEdited( m_text.GetComponent<Text>().text );
			}
		});
		
		m_buttonCancel.GetComponent<Button>().onClick.AddListener(delegate() 
		{
			InGameMenuController.Instance.m_activeDialogPanel = null;
			UIStateManager.GetInstance().SetState( UIState.Normal );
			gameObject.SetActive( false );
		});
	}

	public void SetText( string text ) {	
		GetComponentInChildren<InputField>().text = text;
	}

	public void SetDelegateOnTextEdited( EditTextDelegate editTextDelegate ) {
		m_delegateOnTextEdited = editTextDelegate;
	}
}
