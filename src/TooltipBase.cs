/*
 * Base for tooltip panels: KeepActive shows the panel and arms a two-frame counter, and Update
 * counts it down and hides the panel, so a tooltip stays visible only while its owner refreshes it
 * every frame; SetPositionToMouse places the panel beside the cursor.
 */
using UnityEngine;

public class TooltipBase : MonoBehaviour
{
    /// <summary>
    /// Starts at zero, so an active panel that was never kept alive is hidden on its first Update.
    /// </summary>
    private int m_despawnFrameCounter;

    public void KeepActive()
    {
        m_despawnFrameCounter = 2;
        gameObject.SetActive(true);
    }

    public void Update()
    {
        // After KeepActive sets 2, one Update leaves 1 and the next reaches 0 and hides the panel.
        m_despawnFrameCounter--;
        if (m_despawnFrameCounter <= 0)
        {
            gameObject.SetActive(false);
        }
    }

    public void SetPositionToMouse()
    {
        // Converts the cursor to a centre-relative position in UI scale; e.g. at 1920x1080, scale
        // 1, size 300x200 and cursor (1900, 50), x is 1090 and y is -606.
        Vector3 anchorPosition = new Vector3(
            (Input.mousePosition.x - Screen.width * 0.5f) / UIManager.Instance.m_currentScale + GetComponent<RectTransform>().sizeDelta.x * 0.5f,
            (Input.mousePosition.y - Screen.height * 0.5f) / UIManager.Instance.m_currentScale - (GetComponent<RectTransform>().sizeDelta.y * 0.5f + 16) / UIManager.Instance.m_currentScale);

        // Only the right and bottom edges are clamped: in that example, x drops to 810 and y rises
        // to -440.
        if (anchorPosition.x > (Screen.width * 0.5f - GetComponent<RectTransform>().sizeDelta.x * 0.5f) / UIManager.Instance.m_currentScale)
        {
            anchorPosition.x = (Screen.width * 0.5f - GetComponent<RectTransform>().sizeDelta.x * 0.5f) / UIManager.Instance.m_currentScale;
        }

        if (anchorPosition.y < (-Screen.height * 0.5f + GetComponent<RectTransform>().sizeDelta.y * 0.5f) / UIManager.Instance.m_currentScale)
        {
            anchorPosition.y = (-Screen.height * 0.5f + GetComponent<RectTransform>().sizeDelta.y * 0.5f) / UIManager.Instance.m_currentScale;
        }

        GetComponent<RectTransform>().anchoredPosition3D = anchorPosition;
    }
}
