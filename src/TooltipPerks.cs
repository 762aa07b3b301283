/*
 * Shows a heading, a body text and an icon, then grows the panel's height to fit the body. Both
 * strings are displayed exactly as passed, with no StringTable lookup, so callers must supply text
 * that is already localized.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;
using Updater = UnityEngine.Events.UnityAction;

public class TooltipPerks : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_icon;
    
    public void UpdateData(string headingLocalizationId, string textLocalizationID, int iconIndex, TextAnchor textAlignment = TextAnchor.UpperLeft)
    {
        m_textHeading.GetComponent<Text>().text = headingLocalizationId;
        UIManager.UpdateFont(m_textHeading);
        m_textMain.GetComponent<Text>().text = textLocalizationID;
        m_textMain.GetComponent<Text>().alignment = textAlignment;
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);

        var rect = gameObject.GetComponent<RectTransform>();
        // Only the height changes: it is the body's preferredHeight plus a fixed 75, so a
        // preferredHeight of 40 gives 115. The width stays as it was.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 75f);

        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
