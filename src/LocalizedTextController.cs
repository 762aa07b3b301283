/*
 * Sets a Text to a localized string and font once streamed assets are ready. With
 * m_automaticSwitch, it also refreshes whenever the current language differs from m_languageCode.
 */
using UnityEngine;
using UnityEngine.UI;


public class LocalizedTextController : MonoBehaviour
{
    public string m_textLocalizationID;
    public string m_languageCode;
    public bool m_automaticSwitch;

    private bool m_initialized;

    public void Start()
    {
        Update();
    }

    // Update is called once per frame        
    public void Update()
    {
        if (!m_initialized && StreamingAssetManager.GetInstance() != null && StreamingAssetManager.GetInstance().IsReady())
        {
            UIManager.UpdateFont(gameObject);
            GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_textLocalizationID);
            m_initialized = true;
        }

        if (m_automaticSwitch && StringTable.GetInstance().GetCurrentLanguage() != m_languageCode)
        {
            UIManager.UpdateFont(gameObject);
            GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_textLocalizationID);
            // Storing the code means the refresh happens once per language change. If the stored
            // code starts out different from the current language, the first such frame also
            // refreshes.
            m_languageCode = StringTable.GetInstance().GetCurrentLanguage();
        }
    }
}
