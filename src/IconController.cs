/*
 * Displays one atlas icon on a child Image, with an alternate index for an inactive state. Update
 * polls until streamed assets and the icon atlas are ready and sets the first sprite. After that
 * it applies any change queued by SetIcon or SetInactive.
 */
using UnityEngine;
using UnityEngine.UI;

public class IconController : MonoBehaviour
{
    public int m_iconIndex;
    public int m_iconIndexInactive;

    bool m_inactive;

    private bool m_initialized;
    private bool m_dirty;

    public void Start()
    {
        Update();
    }

    // Update is called once per frame        
    public void Update()
    {
        if (!m_initialized && StreamingAssetManager.GetInstance() != null &&
            StreamingAssetManager.GetInstance().IsReady() && IconManager.Instance.m_initialized)
        {
            GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_iconIndex);
            m_initialized = true;
        }

        // Like IconButtonController this waits for the atlas, so SetIcon before it is
        // loaded is applied once initialization completes.
        if (m_dirty && m_initialized)
        {
            GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(m_inactive ? m_iconIndexInactive : m_iconIndex);
            m_dirty = false;
        }
    }

    public void SetIcon(int iconIndex)
    {
        m_iconIndex = iconIndex;
        m_dirty = true;
    }

    public void SetInactive(bool inactive)
    {
        // Only a real change of state queues a redraw; repeating the same value does nothing.
        if (m_inactive != inactive)
        {
            m_dirty = true;
        }
        m_inactive = inactive;
    }
}
