/*
 * Stacks CollapsiblePanelController frames vertically and resizes itself to fit them. AddPanel
 * creates a frame from one of two prefabs, lets it adopt the content, and lays everything out at
 * once. After that, Update recomputes the layout every frame, so collapse, hide and reorder calls
 * only change state and the panels glide to their new slots. Callers find a panel by its content
 * object, not by its frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CompositePanelController : MonoBehaviour 
{
	public GameObject m_prefabCollapsiblePanel;
	public GameObject m_prefabHeadingPanel;

	/// <summary>
	/// The list order is the top-to-bottom display order, and MoveUp and MoveDown change it.
	/// </summary>
	List<GameObject> m_collapsiblePanels;

	private void Awake() {
		// The list is also created in AddPanel, in case a panel is added before Awake has run.
		if(m_collapsiblePanels == null) {
			m_collapsiblePanels = new List<GameObject>();
		}
	}

	public void AddPanel( GameObject panelContent, GameObject panelButtons, string heading, bool isStatic = false, bool isHeadingPanel = false ) {
		if(m_collapsiblePanels == null)	{
			m_collapsiblePanels = new List<GameObject>();
		}

        GameObject newCollapsiblePanelGO = isHeadingPanel ? Instantiate(m_prefabHeadingPanel) : Instantiate(m_prefabCollapsiblePanel);

        newCollapsiblePanelGO.GetComponent<CollapsiblePanelController>().Init(panelContent, panelButtons, this, heading, isStatic, isHeadingPanel);
		m_collapsiblePanels.Add( newCollapsiblePanelGO );
		UpdatePanels( true );
	}

	public void CollapsePanel( GameObject panel ) {
		GameObject collapsiblePanel = GetCollapsiblePanelForContentPanel(panel);
		if(collapsiblePanel != null) {
			collapsiblePanel.GetComponent<CollapsiblePanelController>().Collapse();
			UpdatePanels(false);
		}
	}

	public void ExpandPanel( GameObject panel ) {
		GameObject collapsiblePanel = GetCollapsiblePanelForContentPanel(panel);
		if(collapsiblePanel != null) {
			collapsiblePanel.GetComponent<CollapsiblePanelController>().Expand();
			UpdatePanels(false);
		}
	}

	public void HidePanel( GameObject panel ) {
		GameObject collapsiblePanel = GetCollapsiblePanelForContentPanel(panel);
		if(collapsiblePanel != null) {
			collapsiblePanel.GetComponent<CollapsiblePanelController>().Hide();
			UpdatePanels(false);
		}
	}

	public void UnhidePanel( GameObject panel ) {
		GameObject collapsiblePanel = GetCollapsiblePanelForContentPanel(panel);
		if(collapsiblePanel != null) {
			collapsiblePanel.GetComponent<CollapsiblePanelController>().Unhide();
			UpdatePanels(false);
		}
	}

	/// <summary>
	/// Linear search by reference. When no frame wraps the given content it logs a warning and
	/// returns null, and the callers then do nothing.
	/// </summary>
	private GameObject GetCollapsiblePanelForContentPanel(GameObject panel) {
		foreach( GameObject collapsiblePanelGo in m_collapsiblePanels ) {
			if(collapsiblePanelGo.GetComponent<CollapsiblePanelController>().m_contentPanel == panel) {
				return collapsiblePanelGo;
			}
		}

		Debug.LogWarning("No collapsible panel for " + panel.name);
		return null;
	}

	public void Update() {
		UpdatePanels(false);
	}

	public void UpdatePanels( bool force ) {
		// Starts at minus the first panel's heading height. Heading panels add their heading
		// height back before being placed, so a leading heading panel with a 20 border lands at 0.
		int currentY = m_collapsiblePanels.Count == 0 ? 0 : -m_collapsiblePanels[0].GetComponent<CollapsiblePanelController>().GetHeadingHeight();
		foreach( GameObject collapsiblePanelGo in m_collapsiblePanels ) {
			if(!collapsiblePanelGo.GetComponent<CollapsiblePanelController>().IsHidden()) {
			    if (collapsiblePanelGo.GetComponent<CollapsiblePanelController>().m_isHeading) {
			        currentY += collapsiblePanelGo.GetComponent<CollapsiblePanelController>().GetHeadingHeight();
			    }
				collapsiblePanelGo.GetComponent<CollapsiblePanelController>().m_requestedY = currentY;

				// A forced layout and static panels are moved at once. Other panels only get a
				// target that their own Update eases toward.
				if(force || collapsiblePanelGo.GetComponent<CollapsiblePanelController>().m_static) {
					collapsiblePanelGo.GetComponent<RectTransform>().anchoredPosition = (Vector2)new Vector3(0, currentY, 0);
				}

				// A 100-high panel with spacing 10 moves the cursor down by 110.
				currentY -= collapsiblePanelGo.GetComponent<CollapsiblePanelController>().GetHeight() + UISettings.Instance.COLLAPSIBLE_PANEL_VERTICAL_SPACING;
			}
		}

		// currentY ends up negative, so its negation plus the bottom border gives the total stack
		// height.
		GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, -currentY + UISettings.Instance.COLLAPSIBLE_PANEL_BOTTOM_BORDER);
	}

	public int GetIndexOf( GameObject panel ) {
		for( int i = 0; i < m_collapsiblePanels.Count; ++i ) {
			// Compares controller components, so panel must be the frame object, not its content.
			// A result of -1 means not found.
			if(panel.GetComponent<CollapsiblePanelController>() == m_collapsiblePanels[i].GetComponent<CollapsiblePanelController>()) {
				return i;
			}
		}
		return -1;
	}

	public void MoveUp( GameObject panel ) {
		int index = GetIndexOf(panel);
		if(index > 0) {
			Swap(m_collapsiblePanels, index-1, index);
		}
	}

	public void MoveDown( GameObject panel ) {
		int index = GetIndexOf(panel);
		// The explicit check excludes -1 here, while index > 0 in MoveUp already does so.
		if(index < m_collapsiblePanels.Count-1 && index >= 0) {
			Swap(m_collapsiblePanels, index, index+1);
		}
	}

	public static void Swap<T>(IList<T> list, int indexA, int indexB) {
		T tmp = list[indexA];
		list[indexA] = list[indexB];
		list[indexB] = tmp;
	}
}
