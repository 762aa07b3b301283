/*
 * Controls game speed as an integer multiplier that the pause toggle, unpause and speed buttons
 * change. A locked mode forces a fixed multiplier and shows an overlay. The last positive
 * multiplier is remembered, so pausing to zero and then resuming restores the earlier speed. The
 * speed buttons also unpause sound and raise a global time-pressed event.
 */
using UnityEngine;
using GLib;
using Solrelix;


public class GameTimeController : MonoBehaviour
{
    public enum TimeMode
    {
        NORMAL,
        LOCKED
    }

    public static GameTimeController Instance { get; private set; }
    public GameObject m_overlay;
    private TimeMode m_timeMode;
    private int m_timeMultiplier = 1;
    private int m_lastTimeMultiplier = 1;
    private int m_timeMultiplierUI = 1;

    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            // A newer controller takes over, and the older component is destroyed, not its game
            // object.
            Destroy(Instance);
            Instance = this;
        }
    }

    public void OnSpacePressed()
    {
        // Toggles pause without touching m_lastTimeMultiplier: from 4 it goes to 0, then back to
        // 4.
        if (m_timeMultiplier > 0)
        {
            m_timeMultiplier = 0;
        }
        else
        {
            m_timeMultiplier = m_lastTimeMultiplier;
        }
    }

    public TimeMode CurrentTimeMode 
    {
        get
        {
	        return m_timeMode;
        }
        set
        {
            m_timeMode = value;
		    // The overlay shows in any mode other than NORMAL, so m_overlay must be assigned
		    // before this setter runs.
		    m_overlay.SetActive(	m_timeMode != TimeMode.NORMAL );
        }
    }

    public int TimeMultiplier
    {
        get
        {
            // LOCKED reports 25 but leaves the stored multiplier untouched, so returning to NORMAL
            // restores it.
            return m_timeMode == TimeMode.LOCKED ? 25 : m_timeMultiplier;
        }

        set
        {
            m_timeMultiplier = value;
            // Zero and negative values are not remembered, so Unpause and the space toggle return
            // to the last positive speed.
            if( value > 0 )
            {
                m_lastTimeMultiplier = value;
            }
        }
    }

    public void Unpause()
    {
        m_timeMultiplier = m_lastTimeMultiplier;
    }

    public int TimeMultiplierUI
    {
        get
        {
            return m_timeMultiplierUI;
        }

        set
        {
            m_timeMultiplierUI = value;
        }
    }

    public void OnGameSpeedNormal()
    {
        TimeMultiplier = 1;
        SoundEngine.Instance.SetPaused(false);
        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED });
    }

     public void OnGameSpeedFast()
    {
        TimeMultiplier = 4;
        SoundEngine.Instance.SetPaused(false);
        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED });
    }

    public void OnGameSpeedFastest()
    {        
        TimeMultiplier = 10;
        SoundEngine.Instance.SetPaused(false);
        GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_TIME_PRESSED });
    }
}
