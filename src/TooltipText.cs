/*
 * Shows a single block of text in a tooltip, either looked up by localization ID or passed in
 * as-is. It grows the tooltip's height to fit the text and leaves its width unchanged. Both
 * methods then keep the tooltip active and move it last among its siblings so it draws on top.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipText : TooltipBase {

    /// <summary>
    /// Method used to update text, width, height.
    /// </summary>
    /// <param name="textLocalizationID">Gets localizated desription text.</param>
    public void SetText(string textLocalizationID)
    {
        Text textComponent = GetComponentInChildren<Text>();
        textComponent.text = StringTable.GetInstance().GetLocalizedText(textLocalizationID);

        RectTransform rectTransform = GetComponent<RectTransform>();
        // Height is the text's preferred height plus 32 of padding, so a preferred height of 48
        // gives 80.
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, textComponent.preferredHeight + 32);

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }

    public void SetTextDirect(string text, bool setPositionToMouse = true )
    {
        Text textComponent = GetComponentInChildren<Text>();
        textComponent.text = text;

        RectTransform rectTransform = GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, textComponent.preferredHeight + 32);

        // Passing false leaves the tooltip wherever it already is.
        if( setPositionToMouse )
            SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
