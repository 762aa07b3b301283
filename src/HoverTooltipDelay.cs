/*
 * Tracks how long the pointer has stayed over this UI element, so a tooltip can appear only after
 * a configured delay. Enter and exit events set the hover flag and zero the timer. Update adds
 * frame time while hovering, and ShouldShowToolTip compares the total with the delay setting.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HoverTooltipDelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    private bool m_pointerOver;
    private float m_pointerOverTime;

    private void Update()
    {
        // 1. Update the elapsed time
        if (m_pointerOver)
        {
            m_pointerOverTime += Time.deltaTime;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_pointerOver = true;
        m_pointerOverTime = 0.0f;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_pointerOver = false;
        m_pointerOverTime = 0.0f;
    }

    private void OnDisable()
    {
        // Resetting here makes a re-enabled element start unhovered with a zero timer, instead of
        // resuming an old hover.
        m_pointerOver = false;
        m_pointerOverTime = 0.0f;
    }

    // Returns true if the tooltip should be shown
    public bool ShouldShowToolTip()
    {
        // The comparison is strict: with a delay of 0.5 the tooltip shows from the first frame on
        // which the accumulated time exceeds 0.5.
        return m_pointerOverTime > SettingsManager.Instance.m_viewSettings.m_tooltipDelay.m_value;
    }

    public bool IsMouseOver()
    {
        return m_pointerOver;
    }
}
