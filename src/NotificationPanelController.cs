/*
 * Drives the notification strip: it shows either the newest message or, with the log expanded, up
 * to eight messages, and it shows the first queued popup. Start builds a fixed pool of eight
 * message panels from a prefab and wires their buttons back to OnMessageSelected and
 * OnMessageClear by slot index. Each frame, Update reads NotificationManager's message list and
 * m_lastShownMessageIndex. It works out how many slots to show, fills them newest-first, and hides
 * the rest. It also resizes the strip and positions the close-log button. The expanded flag set by
 * the log buttons is the shared state that decides both how many slots are filled and how a slot
 * index maps back to a message.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Solrelix;

public class NotificationPanelController : MonoBehaviour ,  IPointerEnterHandler, IPointerExitHandler
{
    public GameObject m_prefabNotificationPanel;
    public GameObject m_panel;
    /// <summary>
    /// Pool of panel instances, always recreated in Start with MAX_MESSAGES entries; slot 0 sits at
    /// the bottom and holds the newest shown message.
    /// </summary>
    public GameObject[] m_notificationMessagePanels;
    public GameObject m_characterPanelController;
    public GameObject m_clearAllButton;
    public GameObject m_popupPanel;
    public GameObject m_backgroundPanel;
    public const int MAX_MESSAGES = 8;
    /// <summary>
    /// When true the strip shows up to MAX_MESSAGES rows and slot indices map from
    /// m_lastShownMessageIndex; when false only the newest message is used.
    /// </summary>
    public bool m_expanded = false;
    public GameObject m_openLogButton;
    public GameObject m_closeLogButton;

    /// <summary>
    /// Rows actually shown this frame, from 0 to MAX_MESSAGES; it is forced to 0 in building and
    /// logistics view modes.
    /// </summary>
    private int m_shownMessageCount;

    /// <summary>
    /// Set by the pointer enter and exit callbacks so that the scroll wheel only scrolls the log
    /// while the cursor is over this panel.
    /// </summary>
    private bool m_isCursorOver = false;

	public static NotificationPanelController Instance
	{
		get { return sm_instance; }
	}

    private static NotificationPanelController sm_instance;

	public void Awake()
	{	
		// The first instance to wake becomes the singleton, and any later copy destroys its own
		// GameObject.
		if(sm_instance == null)
		{
			sm_instance = this;
		}
		else if( sm_instance != this )
		{
			Destroy(gameObject);
		}
	}

	// Use this for initialization
	public void Start ()
    {
        // Any array assigned in the inspector is replaced, because the pool must hold exactly
        // MAX_MESSAGES freshly created panels.
        m_notificationMessagePanels = new GameObject[MAX_MESSAGES];

        for( int i = 0; i < MAX_MESSAGES; i++ )
        {
            CreatePanel( i );
        }

        m_clearAllButton.GetComponent< IconButtonController >().SetOnClickedDelegate( new IconButtonController.IconButtonOnClickDelegate( OnClearAll ) );
        m_openLogButton.GetComponent< IconButtonController >().SetOnClickedDelegate( new IconButtonController.IconButtonOnClickDelegate( ()=>{ m_expanded = true; } ) );
        m_closeLogButton.GetComponent< IconButtonController >().SetOnClickedDelegate( new IconButtonController.IconButtonOnClickDelegate( ()=>{ m_expanded = false; } ) );
        // Moving the close button to the last sibling makes the UI draw it over the message panels
        // created just above.
        m_closeLogButton.GetComponent< RectTransform >().SetSiblingIndex( m_closeLogButton.transform.parent.childCount - 1 );

    }

    /// <summary>
    /// Instantiates slot `index` under m_panel, stacks it one panel-height above the previous slot,
    /// and binds its two buttons to that slot number.
    /// </summary>
    void CreatePanel( int index )
    {
        m_notificationMessagePanels[ index ] = GameObject.Instantiate( m_prefabNotificationPanel );
        m_notificationMessagePanels[ index ].transform.SetParent( m_panel.transform, false );
        m_notificationMessagePanels[ index ].GetComponent< RectTransform >().pivot = new Vector2( 0.0f, 0.0f );
        m_notificationMessagePanels[ index ].GetComponent< RectTransform >().position = new Vector3( 0.0f, 0.0f, 0.0f );
        // With a bottom-left pivot, y is the panel height times the slot number, so a 71-unit
        // panel in slot 2 sits at y = 142; x moves it left by its own width.
        m_notificationMessagePanels[ index ].GetComponent< RectTransform >().anchoredPosition = new Vector2( -m_notificationMessagePanels[ index ].GetComponent< RectTransform >().sizeDelta.x, m_notificationMessagePanels[ index ].GetComponent< RectTransform >().sizeDelta.y * index );

        GameObject mainButton = m_notificationMessagePanels[ index ].transform.Find("MainButton").gameObject;
        // The lambda captures this call's `index` parameter, so every slot reports its own number
        // when clicked.
        mainButton.GetComponent< UnityEngine.UI.Button >().onClick.AddListener( () => { OnMessageSelected( index ); } );

        GameObject closeButton = m_notificationMessagePanels[ index ].transform.Find("CloseButton").gameObject;
        closeButton.GetComponent< IconButtonController >().SetOnClickedDelegate( new IconButtonController.IconButtonOnClickDelegate( () => { OnMessageClear( index ); } ) );

        m_notificationMessagePanels[ index ].SetActive( false );
    }

    /// <summary>
    /// Turns a slot number into a message index. When collapsed the newest message is used whatever
    /// the slot. When expanded, slot n maps to m_lastShownMessageIndex - n, the same order Update
    /// fills.
    /// </summary>
    public void OnMessageSelected( int index )
    {
        if( !m_expanded )
        {
            int msgIndex = NotificationManager.GetInstance().m_messages.Count - 1;
            NotificationManager.GetInstance().ShowLogMessageAsPopup( msgIndex );
        }else{

            // Example: if m_lastShownMessageIndex is 10, slot 2 maps to message 8.
            int msgIndex = NotificationManager.GetInstance().m_lastShownMessageIndex - index;
            NotificationManager.GetInstance().ShowLogMessageAsPopup( msgIndex );
        }
    }

    /// <summary>
    /// Uses the same slot-to-message mapping as OnMessageSelected, so that clearing removes the
    /// message the slot is showing.
    /// </summary>
    public void OnMessageClear( int index )
    {
        if( !m_expanded )
        {
            int msgIndex = NotificationManager.GetInstance().m_messages.Count - 1;
            NotificationManager.GetInstance().ClearMessage( msgIndex );
        }else{

            int msgIndex = NotificationManager.GetInstance().m_lastShownMessageIndex - index;
            NotificationManager.GetInstance().ClearMessage( msgIndex );
        }
    }

    public void OnClearAll()
    {
        NotificationManager.GetInstance().ClearAllMessages();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        m_isCursorOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_isCursorOver = false;
    }

    // Update is called once per frame
    public void Update()
    {
        if( m_isCursorOver )
        {
            // A positive wheel axis scrolls the log up and a negative one scrolls it down; zero
            // does nothing.
            float scrollspeed = Input.GetAxis("Mouse ScrollWheel");

            if( scrollspeed > 0.0f )
            {
                NotificationManager.GetInstance().ScrollUp();
            }
            else if( scrollspeed < 0.0f )
            {
                NotificationManager.GetInstance().ScrollDown();
            }
        }

        // Collapsed shows one row and expanded shows up to eight.
        int targetPanelCount = m_expanded ? MAX_MESSAGES : 1;

        if( NotificationManager.GetInstance() == null )
        {
            return;
        }
        // The shown count cannot exceed the message count, so 3 messages while expanded gives 3
        // rows.
        m_shownMessageCount = Mathf.Min( NotificationManager.GetInstance().m_messages.Count, targetPanelCount );

        if( ViewModeController.Instance.m_currentMode == ViewModes.BUILDING || 
            ViewModeController.Instance.m_currentMode == ViewModes.BUILDING_FLOORS ||
            ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS)
        {
            m_shownMessageCount = 0;
        }
        
        // The background panel shows only when no message row is visible.
        m_backgroundPanel.SetActive( m_shownMessageCount == 0 );

        // Opening the log is offered only when there is more than one message and the log is
        // collapsed.
        m_openLogButton.SetActive( ( NotificationManager.GetInstance().m_messages.Count > 1 ) && !m_expanded );
        m_closeLogButton.SetActive( m_expanded );

        // Number of trailing slots to hide, counted from the top of the pool. Expanded with 3
        // messages gives 8 - 3 = 5, which hides slots 3 to 7.
        int shiftStep = targetPanelCount - Math.Min(targetPanelCount, NotificationManager.GetInstance().m_messages.Count );

        // Places the close button 6 units above the top shown row, and above one row when nothing
        // is shown.
        m_closeLogButton.GetComponent< RectTransform >().anchoredPosition = new Vector2( m_closeLogButton.GetComponent< RectTransform >().anchoredPosition.x, Math.Max( 1, m_shownMessageCount) * m_notificationMessagePanels[0].GetComponent< RectTransform >().sizeDelta.y + 6.0f ); 
        // The strip is 288 wide and 71 per shown row, with at least one row of height.
        GetComponent< RectTransform >().sizeDelta = new Vector2( 288.0f, Math.Max(1, m_shownMessageCount) * 71 );

        if( m_shownMessageCount == 0 )
        {
            for( int i = 0; i < MAX_MESSAGES; i++ )
            {
                m_notificationMessagePanels[i].SetActive( false );
            }
        }
        else if( m_shownMessageCount == 1 )
        {
            m_notificationMessagePanels[0].SetActive( true );
            // The single-row case always shows the newest message, the last one in the list.
            m_notificationMessagePanels[0].GetComponent< NotificationMessagePanelController >().UpdateMessage( NotificationManager.GetInstance().m_messages[ NotificationManager.GetInstance().m_messages.Count - 1] );
            // Hides slots 1 to 7 below, leaving only slot 0 visible.
            shiftStep = 7;
        }
        else
        {
            int current = 0;
            // Walks backwards from m_lastShownMessageIndex. Slot 0 gets that message, slot 1 the
            // one before, and so on, stopping at targetPanelCount slots. For example, with index
            // 10 and 8 slots, messages 10 down to 3 are shown.
            for( int i = NotificationManager.GetInstance().m_lastShownMessageIndex; i >= 0; i-- )
            {
                if( current < targetPanelCount  )
                {
                    m_notificationMessagePanels[current].SetActive( true );
                    m_notificationMessagePanels[current].GetComponent< NotificationMessagePanelController >().UpdateMessage( NotificationManager.GetInstance().m_messages[i]);
                }
                current++;
            }
        }

        for( int i = MAX_MESSAGES - shiftStep; i < MAX_MESSAGES; i++ )
        {
            m_notificationMessagePanels[i].SetActive( false );
        }


        // Only the first queued popup is shown. While one is up, sound is paused if the game-time
        // multiplier is 0 and unpaused otherwise.
        if( NotificationManager.GetInstance().m_popups.Count > 0 )
        {
            NotificationMessage msg = NotificationManager.GetInstance().m_popups[0];
            m_popupPanel.SetActive( true );
            m_popupPanel.GetComponent< PopupPanelController >().Set( msg );

            if( GameTimeController.Instance.TimeMultiplier == 0 )
            {
                GLib.SoundEngine.Instance.SetPaused( true );
            }
            else
            {
                GLib.SoundEngine.Instance.SetPaused( false );
            }
        }
        else
        {
            m_popupPanel.SetActive(false);
        }


    }
}
