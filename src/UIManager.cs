/*
 * Keeps one live UIManager, recomputes a UI scale every frame and applies it to every listed
 * canvas. It also offers static helpers that enlarge hovered segment items and set font style for
 * some languages. Update reads the view settings each frame, so a settings change takes effect on
 * the next frame without any other call.
 */
using System.Collections.Generic;

using UnityEngine;

using GLib;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Sets up the shared instance.
    /// </summary>
    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // A second manager destroys the older component, not its GameObject, and takes its
            // place, so the latest Awake wins.
            Destroy(Instance);
            Instance = this;
        }
    }

    //The shared instance of this class.
    public static UIManager    Instance { get; private set; }

    /// <summary>
    ///     The list of the different UI canvases.
    /// </summary>
    public List <GameObject>    m_canvases;
    public float                m_currentScale;

    /// <summary>
    ///     Function called once per frame.
    /// </summary>
    public void Update()
    {
        float currentHeight = Screen.height;

        m_currentScale = 1.0f;

        // Manual mode maps the setting linearly as 0.5 + value × 1.5, so 0 gives 0.5, 0.5 gives
        // 1.25 and 1 gives 2.0.
        if (SettingsManager.Instance.m_viewSettings.m_UIScaleAuto.m_value == true)
        {
            // Auto mode uses 0.8 at heights of 800 or less and 0.925 up to 900. It uses 1.333 from
            // 1400 up, and any height from 901 to 1399, such as 1080, keeps 1.0.
            if (currentHeight <= 800)
                m_currentScale = 0.8f;
            else if (currentHeight <= 900)
                m_currentScale = 0.925f;
            else if (currentHeight >= 1400)
                m_currentScale = 1.333f;
        }
        else
            m_currentScale = 0.5f + (SettingsManager.Instance.m_viewSettings.m_UIScale.m_value * 1.5f);

        //Loop through all canvases and update the scales.
        foreach (GameObject canvas in m_canvases)
        {
            // Every entry in m_canvases must carry a Canvas component for this assignment to
            // succeed.
            canvas.GetComponent<Canvas>().scaleFactor = m_currentScale;
        }
    }

    void OnDestroy()
    {
        m_canvases.Clear();
    }

    public static void CheckHover(GameObject segmentObject, int index, SegmentItemInteractivity interactive = SegmentItemInteractivity.INTERACTIVE)
    {
        // Items marked NONE have their Image looked up as component type 0; all other
        // interactivity values use type 1.
        int type = interactive == SegmentItemInteractivity.NONE ? 0 : 1;
        Image itemImage = segmentObject.GetComponent<SegmentController>().GetItemComponent<Image>(index, type);
        RawImage itemRawImg = segmentObject.GetComponent<SegmentController>().GetItemComponent<RawImage>(index);
        if (itemImage != null)
        {
            // Once an Image is found, the same item is expected to have a HoverTooltipDelay, which
            // is dereferenced without a check.
            var delay = segmentObject.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index);
            if (delay.IsMouseOver())
            {
                // The RawImage, when present, is the one scaled; hovering sets x and y to 1.1, and
                // leaving restores Vector3.one.
                if (itemRawImg != null)
                    itemRawImg.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
                else
                    itemImage.gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1.0f);
            }
            else if (itemRawImg != null)
                itemRawImg.gameObject.transform.localScale = Vector3.one;
            else
                itemImage.gameObject.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Update the font of this object's text
    /// </summary>
    public static void UpdateFont(GameObject textObject)
    {
        // Only jp, kr and zhtw force Normal style; any other language leaves the text's current
        // style untouched.
        if (StringTable.GetInstance().GetCurrentLanguage() == "jp" || StringTable.GetInstance().GetCurrentLanguage() == "kr" || StringTable.GetInstance().GetCurrentLanguage() == "zhtw")
            textObject.GetComponentInChildren<Text>().fontStyle = FontStyle.Normal;
    }

    /// <summary>
    /// Update the font of this object's mesh text
    /// </summary>
    public static void UpdateMeshFont(GameObject textObject)
    {
        if (StringTable.GetInstance().GetCurrentLanguage() == "jp" || StringTable.GetInstance().GetCurrentLanguage() == "kr" || StringTable.GetInstance().GetCurrentLanguage() == "zhtw")
            textObject.GetComponentInChildren<TextMesh>().fontStyle = FontStyle.Normal;
    }
}
