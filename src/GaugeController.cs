/*
 * Draws a horizontal bar whose width is proportional to current over max, with an optional
 * "current/max" label. In custom mode the bar stays hidden until a maximum above 1 is set, and it
 * keeps its own height.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class GaugeController : MonoBehaviour
{
    public GameObject m_gaugePanel;
    public GameObject m_gaugeIcon;
    public GameObject m_gaugeText;

    const int GAUGE_HEIGHT = 12;
    public bool m_custom = false;
    public int m_width = 60;

	void Start ()
    {
        if (m_custom)
        {
            m_gaugePanel.SetActive(false);
        }
	}

    public void SetValues(int currentValue, int maxValue)
    {
        // Integer math with a width of 60: 3 of 4 gives 45, and anything above max is clamped to
        // 60. A zero max gives an empty bar instead of a division by zero.
        int height = maxValue == 0 ? 0 : m_width * currentValue / maxValue;
        height = System.Math.Min(height, m_width);

        if (!m_custom)
        {
            // One pixel is added to the width, so a zero value still draws 1 px.
            m_gaugePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(height + 1, GAUGE_HEIGHT);
        }
        else
        {
            if (maxValue > 1)  
            {
                m_gaugePanel.SetActive(true);
                m_gaugePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(height + 1, m_gaugePanel.GetComponent<RectTransform>().sizeDelta.y);
            }
        }
        if (m_gaugeText != null)
        {
            m_gaugeText.GetComponent<Text>().text = "" + currentValue + "/" + maxValue;
        }
    }
    public void SetValues(int currentValue, int maxValue, string text)
    {
        int height = maxValue == 0 ? 0 : m_width * currentValue / maxValue;
        height = System.Math.Min(height, m_width);
        // This overload draws without the extra pixel and replaces the label with the given text.
        m_gaugePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(height, GAUGE_HEIGHT);
        m_gaugeText.GetComponent<Text>().text = text;
    }
}
