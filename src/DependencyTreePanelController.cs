/*
 * Hides this panel's game object when its close button is clicked, wired in Start.
 */
using UnityEngine;

public class DependencyTreePanelController : MonoBehaviour {

	public GameObject m_closeButton;

	private void Start () {
		m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => {
			gameObject.SetActive(false);
		});
	}
}
