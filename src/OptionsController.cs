/*
 * Builds the options screens as stacked rows created from prefabs. Each row is wrapped in a plain
 * helper object that wires its button and refreshes its label every frame. BoolFlagPanel toggles a
 * bool settings flag. MessageLevelPanel switches a message's notification level in the player
 * profile. SliderPanel is used for float flags. Three MonoBehaviours create these rows in Start.
 * They size their RectTransform to the row count, place each new row from the number of rows
 * already added, and call each helper's Update every frame. The order of the Add calls in Start
 * therefore sets the order of the rows on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Solrelix;
     
/// <summary>
/// Wraps one bool-flag row prefab, which must have children named "Name" and "Button".
/// </summary>
public class BoolFlagPanel
{
    public GameObject               m_boolFlagPanelGameObject;
    public GameObject               m_boolFlagPanelText;
    public GameObject               m_boolFlagPanelButton;
    public GenericFlag<bool>        m_flag;


    public BoolFlagPanel( GenericFlag<bool> flag, GameObject boolFlagPanelGameObject, bool localized )
    {
        m_flag = flag;
        m_boolFlagPanelGameObject = boolFlagPanelGameObject;

        m_boolFlagPanelText = m_boolFlagPanelGameObject.transform.Find("Name").gameObject;        
        // Debug lists pass localized = false to show the raw flag name. The main options list
        // shows the string-table text.
        m_boolFlagPanelText.GetComponentInChildren<Text>().text = localized ? StringTable.GetInstance().GetLocalizedText( flag.GetName() ): flag.GetName();

        m_boolFlagPanelButton = m_boolFlagPanelGameObject.transform.Find("Button").gameObject;
        m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.AddListener
        (
            () =>
            {
                // A click inverts the flag. The tiles of the ground floor and the current floor
                // are marked dirty, presumably so the map redraws, then the settings are saved and
                // a beep plays.
                m_flag.m_value = !m_flag.m_value;

                if( Hospital.Instance != null && Hospital.Instance.GetGroundFloor() != null )
                {
                    Hospital.Instance.GetGroundFloor().DirtyAllTiles();
                    Hospital.Instance.GetCurrentFloor().DirtyAllTiles();
                }

                SettingsManager.Instance.Save();

                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
            }
        );


    }

    /// <summary>
    /// Called every frame to set the button label to "[X]" or "[  ]". When updateText is true the
    /// name is also set from the string table, whatever was passed as localized.
    /// </summary>
    public void Update( bool updateText )
    {
        m_boolFlagPanelButton.GetComponentInChildren<Text>().text = m_flag.m_value ? "[X]" : "[  ]";

        if( updateText )
        {
            m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText( m_flag.GetName() );
        }
        
    }

}

/// <summary>
/// One options row that switches a notification message between POPUP and LOG in the
/// player profile.
/// </summary>
public class MessageLevelPanel
{    
    public GameObject               m_panelGameObject;
    public GameObject               m_boolFlagPanelText;
    public GameObject               m_boolFlagPanelButton;
    public string    m_messageID;

    public MessageLevelPanel( string messageID, GameObject panelGameObject )
    {
        m_messageID = messageID;
        m_panelGameObject = panelGameObject;

        m_boolFlagPanelText = m_panelGameObject.transform.Find("Name").gameObject;        
        m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText( messageID );

        m_boolFlagPanelButton = m_panelGameObject.transform.Find("Button").gameObject;
        m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.AddListener
        (
            () =>
            {
                // Any level other than POPUP, including LOG, toggles to POPUP; POPUP toggles to
                // LOG. The profile is saved on each click.
                Solrelix.NotificationLevel value = PlayerProfile.Instance.GetNotificationLevel( messageID );
                PlayerProfile.Instance.SetNotificationLevel( messageID, value == NotificationLevel.POPUP ? NotificationLevel.LOG : NotificationLevel.POPUP );
                PlayerProfile.Instance.Save();

                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
            }
        );


    }

    public void Update( bool updateText )
    {
        // The button shows the localized text keyed by the enum name of the current level.
        m_boolFlagPanelButton.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText( PlayerProfile.Instance.GetNotificationLevel( m_messageID ).ToString() );
        if( updateText )
        {
            m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText( m_messageID );
        }
    }

}

public class OptionsController : MonoBehaviour
{
    public GameObject               m_boolFlagPanel;
    public GameObject               m_sliderPanel;
    public List< BoolFlagPanel >    m_boolPanels;
    public List< SliderPanel >    m_sliderPanels;
    public bool                     m_updateTextEveryFrame;

    /// <summary>
    /// Vertical step between rows of this list, in local units.
    /// </summary>
    private const int ROW_HEIGHT = 22;

    // Use this for initialization
    public void Start() {

        m_boolPanels = new List< BoolFlagPanel >();
        m_sliderPanels = new List< SliderPanel >();

        // Game-settings bool flags are counted here too, so the panel height covers view, sound
        // and game rows.
        int count = SettingsManager.Instance.m_viewSettings.m_allBoolFlags.Length + SettingsManager.Instance.m_viewSettings.m_allFloatFlags.Length + SettingsManager.Instance.m_soundSettings.m_allFloatFlags.Length + SettingsManager.Instance.m_gameSettings.m_allBoolFlags.Length;

        // One extra row of height is added on top of the flag count. For example, 10 flags give
        // (10 + 1) * 22 = 242.
        GetComponent< RectTransform >().sizeDelta = new Vector2( 360.0f, (count+1) * ROW_HEIGHT );

        // Rows are added in this order: view bools, view floats, sound floats, then game bools.
        // That order is their top-to-bottom order on screen.
        foreach( GenericFlag<bool> flag in SettingsManager.Instance.m_viewSettings.m_allBoolFlags )
        {
            AddBoolFlagPanel( flag );
        }

        foreach( GenericFlag<float> flag in SettingsManager.Instance.m_viewSettings.m_allFloatFlags )
        {
            AddSliderPanel( flag );
        }

        foreach( GenericFlag<float> flag in SettingsManager.Instance.m_soundSettings.m_allFloatFlags )
        {
            AddSliderPanel( flag );
        }

        foreach( GenericFlag<bool> flag in SettingsManager.Instance.m_gameSettings.m_allBoolFlags )
        {
            AddBoolFlagPanel( flag );
        }
        
    }

    /// <summary>
    /// Places the new row below every row added so far, bool or slider. For example, after 3 bool
    /// rows and 1 slider the next row goes at y = -88.
    /// </summary>
    void AddBoolFlagPanel( GenericFlag<bool> flag )
    {
        GameObject newFlagPanel = GameObject.Instantiate( m_boolFlagPanel );
        newFlagPanel.transform.SetParent( this.gameObject.transform );
        newFlagPanel.transform.localPosition = new Vector3( 0.0f, -(m_boolPanels.Count + m_sliderPanels.Count) * ROW_HEIGHT, 0.0f);
        // Reparenting can leave a scale inherited from the old parent, so the scale is reset to
        // one.
        newFlagPanel.GetComponent< RectTransform >().localScale = Vector3.one;
        
        BoolFlagPanel panel = new BoolFlagPanel( flag, newFlagPanel, true );
        m_boolPanels.Add( panel );
    }

    void AddSliderPanel( GenericFlag<float> flag )
    {
        GameObject newFlagPanel = GameObject.Instantiate( m_sliderPanel );
        newFlagPanel.transform.SetParent( this.gameObject.transform );
        newFlagPanel.transform.localPosition = new Vector3( 0.0f, -(m_boolPanels.Count + m_sliderPanels.Count) * ROW_HEIGHT, 0.0f);
        newFlagPanel.GetComponent< RectTransform >().localScale = Vector3.one;

        SliderPanel panel = new SliderPanel( flag, newFlagPanel, true );
        m_sliderPanels.Add( panel );
    }
    
    /// <summary>
    /// Refreshes every row each frame so the labels follow flag values changed anywhere else.
    /// </summary>
    public void Update()
    {
        foreach( BoolFlagPanel flagPanel in m_boolPanels )
        {
            flagPanel.Update( m_updateTextEveryFrame );
        }

        foreach( SliderPanel sliderPanel in m_sliderPanels )
        {
            sliderPanel.Update( m_updateTextEveryFrame );
        }

    }

}

/// <summary>
/// Debug variant of the options list. It uses 21-unit rows, includes debug bool flags instead of
/// game bools, and shows raw flag names.
/// </summary>
public class OptionsListController : MonoBehaviour
{
    public GameObject               m_boolFlagPanel;
    public GameObject               m_sliderPanel;
    public List< BoolFlagPanel >    m_boolPanels;
    public List< SliderPanel >    m_sliderPanels;
    public bool                     m_updateEveryFrame;
    public GameObject m_debugPanel;

    // Use this for initialization
    public void Start() {
       
        m_boolPanels = new List< BoolFlagPanel >();
        m_sliderPanels = new List< SliderPanel >();

        int count = SettingsManager.Instance.m_viewSettings.m_allBoolFlags.Length + SettingsManager.Instance.m_viewSettings.m_allFloatFlags.Length + SettingsManager.Instance.m_debugSettings.m_allBoolFlags.Length + SettingsManager.Instance.m_soundSettings.m_allFloatFlags.Length;

        // The size is set before any row is added, because each row's position is read from this
        // rect's height.
        GetComponent< RectTransform >().sizeDelta = new Vector2( 360.0f, (count+1) * 21 );

        foreach( GenericFlag<bool> flag in SettingsManager.Instance.m_viewSettings.m_allBoolFlags )
        {
            AddBoolFlagPanel( flag );
        }

        foreach( GenericFlag<float> flag in SettingsManager.Instance.m_viewSettings.m_allFloatFlags )
        {
            AddSliderPanel( flag );
        }

        foreach( GenericFlag<bool> flag in SettingsManager.Instance.m_debugSettings.m_allBoolFlags )
        {
            AddBoolFlagPanel( flag );
        }

        foreach( GenericFlag<float> flag in SettingsManager.Instance.m_soundSettings.m_allFloatFlags )
        {
            AddSliderPanel( flag );
        }

        // Offsets the debug panel by half its own width and height, moving it left and down from
        // its anchor.
        m_debugPanel.GetComponent< RectTransform >().anchoredPosition = new Vector2( -m_debugPanel.GetComponent< RectTransform >().sizeDelta.x/2.0f, -m_debugPanel.GetComponent< RectTransform >().sizeDelta.y/2.0f);

    }

    /// <summary>
    /// Rows count down from the top edge of a centred rect. For example, 9 flags give height 210,
    /// so the first row sits at 105 - 21 = 84 and the next at 63.
    /// </summary>
    void AddBoolFlagPanel( GenericFlag<bool> flag )
    {
        GameObject newFlagPanel = GameObject.Instantiate( m_boolFlagPanel );
        newFlagPanel.transform.SetParent( this.gameObject.transform );
        newFlagPanel.transform.localPosition = new Vector3( 0.0f, GetComponent<RectTransform>().rect.height/2.0f - ( m_boolPanels.Count  + m_sliderPanels.Count + 1) * 21, 0.0f);
        newFlagPanel.GetComponent< RectTransform >().localScale = Vector3.one;
        
        BoolFlagPanel panel = new BoolFlagPanel( flag, newFlagPanel, false );
        m_boolPanels.Add( panel );
    }

    void AddSliderPanel( GenericFlag<float> flag )
    {
        GameObject newFlagPanel = GameObject.Instantiate( m_sliderPanel );
        newFlagPanel.transform.SetParent( this.gameObject.transform );
        newFlagPanel.transform.localPosition = new Vector3( 0.0f, GetComponent<RectTransform>().rect.height/2.0f - ( m_boolPanels.Count + m_sliderPanels.Count + 1 ) * 21, 0.0f);
        newFlagPanel.GetComponent< RectTransform >().localScale = Vector3.one;
        
        SliderPanel panel = new SliderPanel( flag, newFlagPanel, false );
        m_sliderPanels.Add( panel );
    }

    public void Update()
    {
        foreach( BoolFlagPanel flagPanel in m_boolPanels )
        {
            flagPanel.Update( m_updateEveryFrame );
        }

        foreach( SliderPanel sliderPanel in m_sliderPanels )
        {
            sliderPanel.Update( m_updateEveryFrame );
        }
    }

}

/// <summary>
/// Lists one MessageLevelPanel row per notification entry in the database, 30 units apart.
/// </summary>
public class OptionsMessagesController : MonoBehaviour
{
    public GameObject               m_prefabPanel;
    public List< MessageLevelPanel > m_messagePanels;
    public bool                     m_updateTextEveryFrame;

    private const int ROW_HEIGHT = 30;

    // Use this for initialization
    public void Start() {
       
        m_messagePanels = new List< MessageLevelPanel >();

        // The height comes from the profile's notification-level count, while the rows come from
        // the database entries below.
        int count = PlayerProfile.Instance.m_notificationLevels.Count;

        GetComponent< RectTransform >().sizeDelta = new Vector2( 360.0f, (count+1) * ROW_HEIGHT );

        foreach( GameDBNotification db in Database.Instance.GetEntries<GameDBNotification>() )
        {
            AddMessagePanel( db.DatabaseID.ToString() );
        }        

        // Sets the first Scrollbar found under the grandparent to 1.0 so the list opens at that
        // end of its range.
        transform.parent.parent.gameObject.GetComponentInChildren< Scrollbar >().value = 1.0f;
    }

    void AddMessagePanel(  string messageID  )
    {
        GameObject newPanel = GameObject.Instantiate( m_prefabPanel );
        newPanel.transform.SetParent( this.gameObject.transform );
        // Rows start from the top of the centred rect and are shifted down by half a row. For
        // example, a height of 150 puts the first row at 75 - 30 + 15 = 60.
        newPanel.transform.localPosition = new Vector3( 0.0f, GetComponent<RectTransform>().rect.height/2.0f - ( m_messagePanels.Count + 1 ) * ROW_HEIGHT + 15, 0.0f);
        newPanel.GetComponent< RectTransform >().localScale = Vector3.one;
        
        MessageLevelPanel panel = new MessageLevelPanel( messageID, newPanel );
        m_messagePanels.Add( panel );
    }

    public void Update()
    {
        foreach( MessageLevelPanel flagPanel in m_messagePanels )
        {
            flagPanel.Update( m_updateTextEveryFrame );
        }
    }

}
