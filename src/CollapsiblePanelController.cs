/*
 * Wraps one content panel in a movable, collapsible frame inside a CompositePanelController. Init
 * reparents the content and the optional button bar, applies the heading and static flags, then
 * expands the frame. The parent writes m_requestedY, and Update eases toward it each frame unless
 * the panel is static. Collapse, Expand and Hide change what GetHeight reports, and the parent
 * uses that value to stack panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollapsiblePanelController : MonoBehaviour 
{
	public GameObject m_heading;
	public GameObject m_headingPanel;
	public GameObject m_contentPanel;
	public GameObject m_buttonsPanel;
	public GameObject m_buttonMoveUp;
	public GameObject m_buttonMoveDown;
	public GameObject m_buttonCollapse;
	CompositePanelController m_parent;

	public bool m_static = false;
	bool m_collapsed = false;
	bool m_hidden = false;
    public bool m_isHeading = false;

	/// <summary>
	/// Target vertical position written by the parent's layout. Static panels ignore it because the
	/// parent places them directly.
	/// </summary>
	public int m_requestedY = 0;

	public void Init( GameObject panelContent, GameObject panelButtons, CompositePanelController parent, string heading, bool isStatic, bool isHeadingPanel ) {
		m_contentPanel = panelContent;
		m_buttonsPanel = panelButtons;
		SetHeading( heading );
		SetParent( parent );
		SetStatic( isStatic );
		SetIsHeading( isHeadingPanel );
		
		// Passing false keeps the prefab's local layout under the new parent rather than its world
		// position.
		transform.SetParent(parent.transform, false);
		panelContent.transform.SetParent(transform, false);

		// Moves the content down by half the heading height, or by half the top border for heading
		// panels, so a 30-high heading puts it at y -15.
		float offset = isHeadingPanel ? -(UISettings.Instance.COLLAPSIBLE_PANEL_TOP_BORDER / 2) : -GetHeadingHeight()/2;
		panelContent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, offset);
		if (panelButtons != null) {
			panelButtons.GetComponent<RectTransform>().anchorMin = new Vector2(0, 1);
			panelButtons.GetComponent<RectTransform>().anchorMax = new Vector2(0, 1);
			// Anchors the button bar top-left under the heading's parent, then offsets it by half
			// its size so its top-left corner sits on that anchor.
			panelButtons.transform.SetParent(m_heading.transform.parent, false);
			panelButtons.GetComponent<RectTransform>().anchoredPosition = new Vector2(panelButtons.GetComponent<RectTransform>().sizeDelta.x/2, -panelButtons.GetComponent<RectTransform>().sizeDelta.y/2);
		}


		if(m_headingPanel != null) {
			m_headingPanel.GetComponent<RectTransform>().SetSiblingIndex(gameObject.transform.parent.childCount-1);
			m_headingPanel.GetComponent<Image>().color = UISettings.Instance.THEME_COLOR_PANEL_HEADING;
		}

		// Expand takes its height from the content panel, so the content must be assigned first,
		// as it is above.
		Expand();
	}

	public void Start() {
		if(m_buttonMoveUp != null) {
			// Whenever m_buttonMoveUp is assigned, the move-down and collapse buttons must be
			// assigned as well.
			m_buttonMoveUp.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
			{
			    m_parent.MoveUp(gameObject);
			    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_INCREASE", 1);
			});
			m_buttonMoveDown.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
			{
			    m_parent.MoveDown(gameObject);
			    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_DECREASE", 1);
			});

			m_buttonCollapse.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate()
			{
			    if (!m_collapsed) {
			        Collapse();
			        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1);
			    } else {
			        Expand();
			        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);
			    }
			});
		}
	}

	public void Update() {
		if(!m_static) {
			float currentY = GetComponent<RectTransform>().anchoredPosition.y;
			
			// Each frame covers two thirds of the remaining gap and snaps once a step is under 5.
			// Moving from 0 to -90 passes about -60, -80 and -86.7, then snaps to -90.
			float delta = (m_requestedY - currentY) * 0.666f;

			if(System.Math.Abs(delta) < 5) {
				GetComponent<RectTransform>().anchoredPosition = (Vector2)new Vector3(0, m_requestedY, 0);
			}
			else {
				GetComponent<RectTransform>().anchoredPosition = (Vector2)new Vector3(0, currentY + delta, 0);
			}
		}
	}

	public void SetParent(CompositePanelController parent) {
		m_parent = parent;
	}

	public void SetIsHeading(bool isHeading) {
		m_isHeading = isHeading;
	}

	public void SetStatic(bool isStatic) {
		m_static = isStatic;
		if(m_buttonMoveUp != null) {
			m_buttonMoveUp.SetActive(!m_static);
		}
		if(m_buttonMoveDown != null) {
			m_buttonMoveDown.SetActive(!m_static);
		}
		if(m_buttonCollapse != null) {
			m_buttonCollapse.SetActive(!m_static);
		}
	}

	public void SetHeading(string text) {
		if(m_heading != null) {
			m_heading.GetComponent<Text>().text = text;
			UIManager.UpdateFont(m_heading);
		}
	}

	public void Collapse() {
		m_collapsed = true;

		// Keeps the width, shrinks the height to the heading alone and hides the content.
		GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, GetHeadingHeight());
		m_contentPanel.SetActive(false);
	}

	public void Expand() {
		m_collapsed = false;

		GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, GetHeadingHeight() + m_contentPanel.GetComponent<RectTransform>().sizeDelta.y);
		m_contentPanel.SetActive(true);
	}

	public void Hide() {
		m_hidden = true;
		gameObject.SetActive(false);
	}

	public void Unhide() {
		m_hidden = false;
		gameObject.SetActive(true);
	}

	public bool IsHidden() {
		return m_hidden;
	}

	public int GetHeight() {
		// A hidden panel takes no space in the parent's stack.
		if(m_hidden) {
			return 0;
		}
		else if(m_collapsed) {
			return (int)m_headingPanel.GetComponent<RectTransform>().sizeDelta.y;
		}
		else {
			return GetHeadingHeight() + (int)m_contentPanel.GetComponent<RectTransform>().sizeDelta.y;
		}
	}

	public int GetHeadingHeight() {
	    if (m_isHeading) {
	        return UISettings.Instance.COLLAPSIBLE_PANEL_TOP_BORDER;
	    }
	    // A heading panel uses the configured top border as its heading height. A panel without a
	    // heading object reports 0.
	    return m_headingPanel == null ? 0 : (int)m_headingPanel.GetComponent<RectTransform>().sizeDelta.y;
	}
}
