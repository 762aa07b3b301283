/*
 * Dialog for adding a floor: two checkbox buttons toggle whether tiles and walls are copied, and
 * confirm passes both flags to the map editor's AddFloor before hiding the dialog.
 */
using UnityEngine;

public class ConfirmNewFloorController : MonoBehaviour {
	public GameObject m_copyTilesCheckbox;
	public GameObject m_copyWallsCheckbox;
	public GameObject m_cancelButton;
	public GameObject m_confirmButton;
	
	/// <summary>
	/// Both copy options start enabled when the component is created and are not reset when the
	/// dialog is hidden and shown again.
	/// </summary>
	bool m_copyTiles = true;
	bool m_copyWalls = true;

	// Use this for initialization
	public void Start () {
		m_cancelButton.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener(() => { gameObject.SetActive(false); });
		m_confirmButton.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener(() => { MapEditorController.sm_instance.AddFloor (m_copyTiles, m_copyWalls); gameObject.SetActive(false); });

		
		m_copyTilesCheckbox.GetComponent<IconButtonController> ().SetOnClickedDelegate (delegate() {
			m_copyTiles = !m_copyTiles;
		});
		
		m_copyWallsCheckbox.GetComponent<IconButtonController> ().SetOnClickedDelegate (delegate() {
			m_copyWalls = !m_copyWalls;
		});
	}

	public void Update() {
		// Icons are reapplied every frame from the flags rather than in the click handlers, so
		// each icon tracks its flag however the flag changes.
		m_copyTilesCheckbox.GetComponent<IconButtonController> ().SetIcon (m_copyTiles ? 69 : 71);
		m_copyWallsCheckbox.GetComponent<IconButtonController> ().SetIcon (m_copyWalls ? 69 : 71);
	}
}
