/*
 * Wraps one slider row for a float flag; the prefab needs "Name", "Gauge" and "Button" children.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;
     
public class SliderPanel
{
    public GameObject               m_panelInstance;
    public GameObject               m_boolFlagPanelText;
    public GameObject               m_boolFlagPanelGauge;
    public GameObject               m_boolFlagPanelButton;
    public GenericFlag<float>       m_flag;

    public SliderPanel( GenericFlag<float> flag, GameObject panelInstance, bool localized )
    {
        m_flag = flag;
        m_panelInstance = panelInstance;

        m_boolFlagPanelText = m_panelInstance.transform.Find("Name").gameObject;        
        m_boolFlagPanelText.GetComponentInChildren<Text>().text = localized ? StringTable.GetInstance().GetLocalizedText( flag.GetName() ) : flag.GetName();

        m_boolFlagPanelGauge = m_panelInstance.transform.Find("Gauge").gameObject;


        m_boolFlagPanelButton = m_panelInstance.transform.Find("Button").gameObject;
        // A click sets the flag from where on the button it landed, then saves the settings,
        // reapplies the sound settings and beeps.
        m_boolFlagPanelButton.GetComponentInChildren<Button>().onClick.AddListener
        (
            () =>
            {
                Vector2 mousePosition;
                // Passing a null camera converts the point as for a screen-space overlay canvas;
                // if no local point is produced, the click is ignored.
                if( !RectTransformUtility.ScreenPointToLocalPointInRectangle( m_boolFlagPanelButton.GetComponent<RectTransform>(), Input.mousePosition, null, out mousePosition) )
                {
                    return;
                }

                // Turns the local x into a fraction of the button width, which gives 0 at the left
                // edge and 1 at the right edge when the pivot is centred.
                float xpos = (mousePosition.x + m_boolFlagPanelButton.GetComponent< RectTransform >().sizeDelta.x * 0.5f) / m_boolFlagPanelButton.GetComponent< RectTransform >().sizeDelta.x;

                // Rounds to the nearest 0.05. For example, 0.62 gives (int)12.9 / 20 = 0.60, while
                // 0.64 gives (int)13.3 / 20 = 0.65; a click at the right edge gives 1.0.
                float value = (int)(20.0f * ( xpos + 0.025f) ) / 20.0f;

                m_flag.m_value = value;

                SettingsManager.Instance.Save();

                GLib.SoundEngine.Instance.ApplySettings();

                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
            }
        );


    }

    public void Update( bool updateText )
    {
        // The gauge shows the value as a whole percentage out of 100, truncated, so 0.65 shows as
        // 65.
        m_boolFlagPanelGauge.GetComponentInChildren<GaugeController>().SetValues( (int) (100.0f * m_flag.m_value), 100 );

        if( updateText )
        {
            m_boolFlagPanelText.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText( m_flag.GetName() );
        }
        
    }

}
