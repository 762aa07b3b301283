/*
 * Drives one campaign level button. On Start it fills the label and the optional description with
 * localized text keyed by m_levelDatabaseID. A click selects that level in the player profile and
 * loads the main scene, but only if the level is unlocked or the build is a developer build. Each
 * frame it tints the image white when unlocked and gray when locked, refreshes the texts when the
 * language changes, and shows the star icon once the level is finished.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;

public class LevelButtonController : MonoBehaviour {

	public string m_levelDatabaseID;
	public GameObject m_textDescription;
    public GameObject m_starIcon;

    /// <summary>
    /// Language read at the end of the previous Update; the texts are reloaded whenever the current
    /// language differs from it.
    /// </summary>
    string m_languageID;

    // Use this for initialization
    void Start () {
        GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID);
		UIManager.UpdateFont(this.gameObject);

        if (m_textDescription != null) {
			m_textDescription.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID + "_DESCRIPTION");
		}

		GetComponentInChildren<Button>().onClick.AddListener(() => {
			if (DebugControllerEngine.DEVELOPER_BUILD || PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)))
			{
				PlayerProfile.Instance.m_currentLevel = Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID);
				// The scenario configuration is reset only for levels that do not use one.
				if(!PlayerProfile.Instance.m_currentLevel.UseScenarioConfiguration ) {
					PlayerProfile.Instance.ResetScenarioConfiguration();
				}
                StreamingAssetManager.GetInstance().m_loadRequested = true;
                UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1f);
				SceneManager.LoadScene("main_scene_default");
			}
		});
	}
	
	// Update is called once per frame
	void Update () {
        // With more than one Image in this object and its children, only the second one found is
        // tinted.
        if (GetComponentsInChildren<Image>().Count() > 1)
        {
            GetComponentsInChildren<Image>()[1].color = PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)) ? Color.white : Color.gray;
        }
        else
        {
            GetComponentInChildren<Image>().color = PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)) ? Color.white : Color.gray;
        }

        if (m_languageID != StringTable.GetInstance().GetCurrentLanguage())
        {
            GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID);
            UIManager.UpdateFont(this.gameObject);

            if (m_textDescription != null)
            {
                m_textDescription.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_levelDatabaseID + "_DESCRIPTION");
            }
        }

        if (m_starIcon != null)
        {
            m_starIcon.SetActive(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>(m_levelDatabaseID)));
        }

        // Stored after the comparison above, so the next frame sees a change only if the language
        // switches again.
        m_languageID = StringTable.GetInstance().GetCurrentLanguage();
    }
}
