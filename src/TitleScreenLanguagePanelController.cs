/*
 * Builds one button per language in StringTable once the database is loaded. While a button is
 * hovered, it shows a tooltip with that language's name and contributors. Clicking a button stores
 * the language in the player profile and switches StringTable to it.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public class TitleScreenLanguagePanelController : MonoBehaviour
{
    public GameObject m_prefabButon;
    public Dictionary<string, GameObject> m_languageButtons;
    public GameObject m_tooltip;

    public bool m_inititalized;

    public void Awake()
    {

    }

    // Update is called once per frame
    public void Update()
    {
        // The buttons are built only once, since m_inititalized stays true after the first build.
        if (!m_inititalized && Database.Instance.Loaded)
        {
            m_languageButtons = new Dictionary<string, GameObject>();
            int bIndex = 0;
            foreach (var language in StringTable.GetInstance().m_languages)
            {
                GameObject newButton = Object.Instantiate(m_prefabButon);
                newButton.transform.SetParent(gameObject.transform);
                newButton.GetComponentInChildren<UnityEngine.UI.Text>().text = language.Value.m_localizedName;
                UIManager.UpdateFont(newButton);

                var rt = newButton.GetComponent<RectTransform>();
                // Buttons stack downward 30 units apart, so the third sits at y = -60.
                rt.anchoredPosition = new Vector2(0, -30 * bIndex);

                var onClick = newButton.GetComponent<UnityEngine.UI.Button>().onClick;
                // The lambda captures this iteration's language, so each button switches to its
                // own language.
                onClick.AddListener(() =>
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1);
                    PlayerProfile.Instance.SetCurrentLanguage(language.Value.m_languageCode);
                    StringTable.GetInstance().SwitchLanguage(language.Value.m_languageCode);
                });

                m_languageButtons[language.Value.m_languageCode] = newButton;
                bIndex++;
            }

            m_inititalized = true;
        }

        // show language contributors
        int i = 0;
        // The keys are language codes that are looked up again in m_languages, so both
        // dictionaries must share keys.
        foreach (var languageButton in m_languageButtons)
        {
            if (languageButton.Value.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())
            {
                var builder = new StringBuilder();
                var language = StringTable.GetInstance().m_languages[languageButton.Key];
                builder.Append(language.m_localizedName);
                builder.Append("\n\n");
                foreach (string contributor in language.m_contributors)
                {
                    builder.Append(contributor);
                    builder.Append("\n");
                }

                // Parenting the tooltip to the button lets the offset (60, 0) be set relative to
                // it. Moving it back to the panel keeps its world position, since SetParent keeps
                // world position by default.
                m_tooltip.transform.SetParent(languageButton.Value.transform);
                m_tooltip.GetComponent<RectTransform>().anchoredPosition = new Vector2(60, 0);
                m_tooltip.GetComponent<TooltipText>().SetTextDirect(builder.ToString(), false);
                m_tooltip.transform.SetParent(languageButton.Value.transform.parent);
            }
            i++;
        }
    }
}
