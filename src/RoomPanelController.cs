/*
 * Panel for a selected room: Start builds the equipment and employee sub-controllers, adds
 * Employees and Maintenance tabs to the composite panel, wires delete and close, then hides
 * itself. Each frame it shows the room type's database ID as the name or, with no room, hands both
 * sub-controllers empty lists. Delete removes m_room from the current floor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Solrelix;
using GLib;

public class RoomPanelController : MonoBehaviour {
	public Room m_room;
	public GameObject m_mainPanel;
	public GameObject m_nameText;
	public GameObject m_closeButton;
	public GameObject m_deleteButton;
	public GameObject m_objectPanel;
	public GameObject m_objectMaintenanceGauge;
	public GameObject m_prefabObjectButton;
	public GameObject m_portraitButtonPrefab;
	public GameObject m_employeesPanel;
	public GameObject m_characterPanelController;

	private EquipmentPanelController m_equipmentPanelController;
	private CharacterListPanelController m_employeePanelController;
	// Use this for initialization
	public void Start () {
		m_equipmentPanelController = new EquipmentPanelController ();
		m_equipmentPanelController.Init (m_objectPanel, m_objectMaintenanceGauge);

		m_employeePanelController = new CharacterListPanelController ();
		m_employeePanelController.Init (m_employeesPanel, m_portraitButtonPrefab, null, this, 10, true);

		m_deleteButton.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener (() => OnDeleteRoom());
		// Close hides m_mainPanel while delete hides this game object; these need not be the same
		// object.
		m_closeButton.GetComponent<UnityEngine.UI.Button> ().onClick.AddListener (() => m_mainPanel.SetActive(false));

		GetComponent<CompositePanelController> ().AddPanel (m_employeesPanel, null, "Employees");
		GetComponent<CompositePanelController> ().AddPanel (m_objectPanel, null, "Maintenance");

		// Start only runs while the object is active, so the panel must be active once for the
		// listeners and tabs to be set up before it hides itself.
		gameObject.SetActive (false);
	}

	void OnDeleteRoom(){
		Hospital.Instance.GetCurrentFloor ().RemoveRoom (Vector2i.ZERO_VECTOR, Vector2i.ZERO_VECTOR, m_room);
		gameObject.SetActive (false);
	}

	public void UpdatePortraits(){

	}
	// Update is called once per frame
	public void Update () {
		if (m_room != null) {
			m_nameText.GetComponent<Text> ().text = m_room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString();


			UpdatePortraits ();
		} else {
			// With no room, both sub-controllers are given empty lists on every frame.
			m_equipmentPanelController.UpdateObjectButtons (new List<EntityIDPointer<TileObject>> ());
			m_employeePanelController.UpdatePortraits (new List<EntityIDPointer<Entity>> ());
		}
	}

	public void SwitchCharacter(int index){
	}
}
