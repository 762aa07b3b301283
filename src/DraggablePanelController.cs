/*
 * Lets the player drag a UI panel with the left mouse button while keeping it on screen, and
 * brings it to the front when it is grabbed. Pointer down records the panel's and the mouse's
 * start positions, and Update then moves the panel by the mouse offset until pointer up. Unless
 * the panel is pinned, Escape or Delete closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class DraggablePanelController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
{
	public GameObject m_buttonPin;
	public bool m_pinned = false;

	bool m_mouseDown = false;
	Vector3 m_startMousePosition;
	Vector3 m_currentPosition;

	public void Start() {
		if(m_buttonPin != null) {
			m_buttonPin.GetComponent<Button>().onClick.AddListener(delegate() 
			{
				m_pinned = !m_pinned;
				m_buttonPin.GetComponent<IconButtonController>().SetIcon(m_pinned ? 58 : 57);
			});
		}
	}
	
	public void OnPointerDown( PointerEventData pointerEventData ) {
		if( Input.GetMouseButton( 0 ) ) {
			m_mouseDown = true;
			m_currentPosition = gameObject.transform.position;
			m_startMousePosition = Input.mousePosition;

			// The last sibling index draws above the other panels under the same parent.
			MoveToFront();
		}
	}

	public void MoveToFront() {
		GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.parent.childCount-1);
	}

	public void OnPointerUp( PointerEventData pointerEventData ) {
		m_mouseDown = false;

	}

	public void Update() {
		if( m_mouseDown ) {
			Vector3 mousePos = Input.mousePosition;

			Vector3 offset = mousePos - m_startMousePosition;

			Vector3 newPos = m_currentPosition + offset;

			LimitPanelPositionToScreen( newPos );
		}

		if(!m_pinned) {
		    // Delete only closes the panel while the map editor is idle, and neither key closes it
		    // while a dialog is open.
		    if (((Input.GetKeyDown(KeyCode.Delete) && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.None) || Input.GetKeyDown(KeyCode.Escape))) {
		        if (UIStateManager.GetInstance().GetState() != UIState.Dialog) {
		            gameObject.SetActive(false);
		        }
		    }
		}
	}

	public void LimitPanelPositionToScreen( Vector3 position ) {
	    RectTransform rect = gameObject.GetComponent<RectTransform>();

	    // Horizontally, the position stays at least the scaled half-width minus 8 from each edge.
	    // Vertically, it stays between 104 scaled units plus 8 and the screen height plus 8.
	    float xMargin = rect.rect.width * UIManager.Instance.m_currentScale / 2 - 8.0f;
	    float yMargin = -8.0f;

	    position.x = System.Math.Max(
			position.x,
	        xMargin
	    );
		position.x = System.Math.Min(
			position.x,
	        Screen.width - xMargin
	    );

		position.y = System.Math.Max(
	        104.0f * UIManager.Instance.m_currentScale - yMargin,
			position.y
		);
		position.y = System.Math.Min(
			position.y,
	        Screen.height - yMargin
		);

		gameObject.transform.position = position;
	}
}
