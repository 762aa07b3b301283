/*
 * Fills a prefab row made of an icon, a name text and a value text. It sets both strings, looks up
 * the sprite by icon index, and tints only the value text with the given colour.
 */
using UnityEngine;
using UnityEngine.UI;

public class SegmentItemIconTextTextIconController : MonoBehaviour
{
    public GameObject m_icon;
    public GameObject m_textName;
    public GameObject m_textValue;

    public void UpdateData(string textName, string textValue, int iconIndex, Color color)
    {
        var textNameComp = m_textName.GetComponent<Text>();
        var textValueComp = m_textValue.GetComponent<Text>();

        textNameComp.text = textName;
        textValueComp.text = textValue;
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);
        textValueComp.color = color;
    }
}
