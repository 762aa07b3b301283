/*
 * Turns a click on a round gauge into a 0..1 value measured clockwise from the top and reports it
 * through the delegate set with SetOnClickedDelegate. SetValues only draws the fill and the label.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class GaugeCircularController : MonoBehaviour
{
    public delegate void GaugeCircularDelegate(float value);

    public GameObject m_gaugeIcon;
    public GameObject m_gaugeText;

    GaugeCircularDelegate m_delegateOnClicked;

    public float m_value = 0.5f;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void SetValues(float currentValue, string text)
    {
        m_gaugeIcon.GetComponent<Image>().fillAmount = currentValue;
        m_gaugeText.GetComponent<Text>().text = text;
    }

    public void SetOnClickedDelegate(GaugeCircularDelegate gaugeCircularDelegate)
    {
        m_delegateOnClicked = gaugeCircularDelegate;
    }

    public void OnClick()
    {
        Vector2 localPoint;
        // Passing null as the camera maps the mouse position for a screen-space overlay canvas.
        // Clicks outside the rectangle are ignored.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
            GetComponent<RectTransform>(), Input.mousePosition, null, out localPoint))
        {
            return;
        }

        Vector2 normalizedPoint = localPoint.normalized;
        // Asin of x gives the angle from straight up in the upper-right quarter, and the branches
        // extend it to a full turn. For example, (0.707, -0.707) gives PI - PI/4 = 3PI/4, value
        // 0.375, and (-0.707, 0.707) gives 2PI - PI/4, value 0.875.
        float angle = Mathf.Asin(normalizedPoint.x);

        if (normalizedPoint.y < 0)
        {
            angle = Mathf.PI - angle;
        }
        else if (normalizedPoint.y > 0 && normalizedPoint.x < 0)
        {
            angle = 2 * Mathf.PI + angle;
        }
        
        m_value = angle / (2 * Mathf.PI);

        if (m_delegateOnClicked != null)
        {
            m_delegateOnClicked.Invoke(m_value);
        }
    }
}
