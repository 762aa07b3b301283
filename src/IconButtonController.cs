/*
 * Drives an icon button. Once the icon atlas and streamed assets are ready, it sets the sprite and
 * hooks the click, swaps to the inactive icon on demand, grows on hover when clickable, and shows
 * a localized tooltip after a hover delay. Update holds all of this and polls readiness each
 * frame. Start and OnEnable call Update directly, so changes apply without waiting a frame.
 * OnClick runs the delegate from SetOnClickedDelegate only while the button is active, and
 * otherwise plays a refusal sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class IconButtonController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public int m_iconIndex;
    public int m_iconIndexInactive;

    bool m_inactive;

    public delegate void IconButtonOnClickDelegate();

    public string m_soundEventDatabaseID;
    public GameObject m_toolTipObject;
    public string m_toolTipTextLocalizationID;
    private bool m_initialized;
    private bool m_pointerOver;
    private float m_pointerOverTime;
    private GameObject m_toolTipInstance;


    private bool m_dirty;

    IconButtonOnClickDelegate m_iconButtonOnClickDelegate = null;

    public void Start()
    {
        Update();
    }

    // Update is called once per frame        
    public void Update()
    {
        // Runs once: readiness of both managers is polled each frame until true. The click
        // listener is added only here, so it is added once per component.
        if (!m_initialized && StreamingAssetManager.GetInstance() != null && 
            StreamingAssetManager.GetInstance().IsReady() && IconManager.Instance.m_initialized)
        {
            GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_iconIndex);

            if (GetComponent<Button>() != null)
            {
                GetComponent<Button>().onClick.AddListener(OnClick);
            }
            SetTextLocID(m_toolTipTextLocalizationID);
            m_initialized = true;
        }

        // Pending icon changes wait for the atlas, then pick the inactive or the normal index.
        if (m_dirty && IconManager.Instance.m_initialized)
        {
            GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_inactive ? m_iconIndexInactive : m_iconIndex);
            m_dirty = false;
        }

        if (m_pointerOver)
        {
            m_pointerOverTime += Time.deltaTime;
            // Only buttons with a delegate scale up to 110% on hover; others stay at normal size.
            if (m_iconButtonOnClickDelegate != null)
            {
                gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1);
            }
            else
            {
                gameObject.transform.localScale = Vector3.one;
            }
        }
        else
        {
            gameObject.transform.localScale = Vector3.one;
        }

        // The tooltip object is fetched lazily, since the tooltip manager can be null when this
        // runs.
        if (m_toolTipInstance == null && TooltipManager.Instance != null)
        {
            m_toolTipInstance = TooltipManager.Instance.GetTooltip<TooltipText>();
        }

        // The tooltip text is set every frame once hover time passes the configured delay. Hover
        // time resets on pointer enter and exit.
        if (m_toolTipInstance != null && m_pointerOverTime > SettingsManager.Instance.m_viewSettings.m_tooltipDelay.m_value)
        {
            if (!string.IsNullOrEmpty(m_toolTipTextLocalizationID))
            {
                m_toolTipInstance.GetComponent<TooltipText>().SetText(m_toolTipTextLocalizationID);
            }
            else
            {
                m_toolTipInstance.GetComponent<TooltipText>().SetText("NO_LOC_SET_FOR_BUTTON");
            }
        }
    }

    public void SetOnClickedDelegate(IconButtonOnClickDelegate iconButtonOnClickDelegate)
    {
        // Only one delegate is kept; a second call replaces the first and logs a warning.
        if (m_iconButtonOnClickDelegate != null)
        {
            Debug.LogWarning("Overwriting delegate on button " + gameObject.name);
        }
        m_iconButtonOnClickDelegate = iconButtonOnClickDelegate;
    }

    void OnDisable()
    {
        // Hides the tooltip and clears hover state when disabled. This is skipped if no tooltip
        // was ever fetched.
        if (m_toolTipInstance != null)
        {
            m_toolTipInstance.SetActive(false);
            m_pointerOver = false;
            m_pointerOverTime = 0;
        }
    }

    void OnEnable()
    {
        Update();
    }

    public void SetTextLocID(string text)
    {
        m_toolTipTextLocalizationID = text;
    }

    public void SetIcon(int iconIndex)
    {
        m_iconIndex = iconIndex;
        m_dirty = true;
    }

    public void SetInactiveIcon(int iconIndex)
    {
        m_iconIndexInactive = iconIndex;
        m_dirty = true;
    }

    public void SetInactive(bool inactive, bool force = false)
    {
        // force queues a redraw even when the state is unchanged.
        if (m_inactive != inactive || force)
        {
            m_dirty = true;
        }
        m_inactive = inactive;
    }
    public void OnClick()
    {
        if (m_iconButtonOnClickDelegate != null)
        {
            if (!m_inactive)
            {
				m_iconButtonOnClickDelegate();

                if (!string.IsNullOrEmpty(m_soundEventDatabaseID))
                {
                    UISoundManager.sm_instance.PlaySoundEvent(m_soundEventDatabaseID, 1.0f);
                }
            }
            else
            {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
            }
        }
        else
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);

            Debug.LogWarning("Icon button has no delegate! " + gameObject.name);
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_pointerOver = true;
        m_pointerOverTime = 0;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_pointerOver = false;
        m_pointerOverTime = 0;
    }
}
