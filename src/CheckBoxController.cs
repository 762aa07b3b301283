/*
 * A toggle that switches between two IconManager icons on click, plays an optional sound and
 * reports the new state to a delegate. It also shows a localized text tooltip once the pointer has
 * rested on it long enough. Setup waits in Update until the streaming assets and IconManager are
 * ready, because the icon, the click listener and the label all depend on them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CheckBoxController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler 
{
	public int m_iconIndexUnchecked;
	public int m_iconIndexChecked;

	public string m_soundEventDatabaseID;
	public string m_textLocalizationID;
	public string m_toolTipTextLocalizationID;

	bool m_initialized;
	/// <summary>
	/// Starts unchecked and has no setter, so OnClick is the only place it changes.
	/// </summary>
	bool m_checked;

	bool m_pointerOver;
	float m_pointerOverTime;

	public delegate void CheckBoxControllerDelegate(bool value);
	CheckBoxControllerDelegate m_delegateOnClicked;

	public void Update() {
		if(!m_initialized) {
			if(StreamingAssetManager.GetInstance().IsReady() && IconManager.Instance.m_initialized) {
				GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_checked ? m_iconIndexChecked : m_iconIndexUnchecked);
				if(GetComponentInChildren<Button>() != null) {
					// The m_initialized guard runs this once, so the listener is not added again
					// on every frame.
					GetComponentInChildren<Button>().onClick.AddListener(OnClick);
				}

				GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_textLocalizationID);

				m_initialized = true;
			}
		}

		if(m_pointerOver) {
			m_pointerOverTime += Time.deltaTime;
		}

		GameObject tooltip = TooltipManager.Instance.GetTooltip<TooltipText>();
		// m_pointerOverTime only grows while the pointer is over the control and resets on enter
		// and exit. After the configured delay this places the tooltip, in coordinates relative to
		// the screen centre, with its left edge at the cursor and one tooltip height below it.
		if( tooltip != null && m_pointerOverTime > SettingsManager.Instance.m_viewSettings.m_tooltipDelay.m_value )  {
			tooltip.GetComponent<RectTransform>().anchoredPosition3D = new Vector3( Input.mousePosition.x - Screen.width * 0.5f + tooltip.GetComponent<RectTransform>().sizeDelta.x * 0.5f, Input.mousePosition.y - Screen.height * 0.5f - tooltip.GetComponent<RectTransform>().sizeDelta.y, 0.0f );
			tooltip.GetComponentInChildren<TooltipText>().SetText( m_toolTipTextLocalizationID );
		}
	}

	public void SetTooltipText( string text ) {
		m_toolTipTextLocalizationID = text;
	}

	public void SetOnClickedDelegate(CheckBoxControllerDelegate checkBoxControllerDelegate) {
		m_delegateOnClicked = checkBoxControllerDelegate;
	}

	public void OnClick() {
		if(!string.IsNullOrEmpty(m_soundEventDatabaseID))
			UISoundManager.sm_instance.PlaySoundEvent(m_soundEventDatabaseID, 1);

		m_checked = !m_checked;

		GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_checked ? m_iconIndexChecked : m_iconIndexUnchecked);

		if(m_delegateOnClicked != null) {
			m_delegateOnClicked(m_checked);
		}
	}

	public void OnPointerEnter(PointerEventData eventData) {
		m_pointerOver = true;
		m_pointerOverTime = 0.0f;
	}
	
	public void OnPointerExit(PointerEventData eventData) {
		m_pointerOver = false;
		m_pointerOverTime = 0.0f;
	}
}
