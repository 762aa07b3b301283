/*
 * Sets up the title screen. Awake reads the base database and then each addon's database, loads
 * languages, statistics, achievements and the player profile, and picks a language. Start wires up
 * the buttons and requests title music. Update keeps the texture resolution button's label in step
 * with the setting.
 */
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleScreenController : MonoBehaviour {

    public GameObject m_animTestButton;
    public GameObject m_hiresTexturesButton;
    public GameObject m_bugsButton;
    public GameObject m_translationsButton;
    public GameObject m_errorText;

    private string m_errorMessages;

	// Use this for initialization
	public void Awake () {
        Database.Instance.ReadFiles(Application.streamingAssetsPath + "/Database/", false);
	    // Addons are read after the base database, with the second ReadFiles argument set to true.
	    LoadAddons();

        StringTable.GetInstance().LoadLanguages();
        PlayerStatistics.Instance.Load();
	    AchievementManager.Instance.Load();
        PlayerProfile.Instance.Load();
        // Languages are loaded first, so the profile's language can be switched to when none is
        // active.
        if (StringTable.GetInstance().GetCurrentLanguage() == null)
        {
            StringTable.GetInstance().SwitchLanguage(PlayerProfile.Instance.GetCurrentLanguage());
        }
    }

    private void LoadAddons()
    {
        var addonsPath = Application.streamingAssetsPath + "/Addons/";
        DirectoryInfo addonsDirectory = new DirectoryInfo(addonsPath);
        StringBuilder errorMessages = new StringBuilder();
        // The Addons folder must exist, since GetDirectories throws outside the try. Each
        // subfolder's Database folder is read, and a failing addon adds one line to the error text
        // without stopping the rest.
        foreach (var subdirectory in addonsDirectory.GetDirectories())
        {
            var databaseFolder = Path.Combine(subdirectory.FullName, "Database");
            Debug.Log("Loading database from addon path: " + databaseFolder);
            try
            {
                Database.Instance.ReadFiles(databaseFolder, true);
            }
            catch (System.Exception e)
            {
                errorMessages.Append(e.Message).Append("\n");
            }
        }

        m_errorMessages = errorMessages.ToString();
        m_errorText.GetComponent<Text>().text = m_errorMessages;
    }
	
	public void Start () {

        var onClickAnimTest = m_animTestButton.GetComponent<Button>().onClick;
        onClickAnimTest.AddListener(OnAnimTestButtonClicked);

        var onClickHiresTextures = m_hiresTexturesButton.GetComponent<Button>().onClick;
        onClickHiresTextures.AddListener(OnHiresTexturesButtonClicked);

	    var onClickBugs = m_bugsButton.GetComponent<Button>().onClick;
	    onClickBugs.AddListener(() =>
	    {
	        // Opens an external forum page in the default browser.
	        Application.OpenURL("https://forum.example/f21-bug-reports");
	    });

	    var onClickTranslations = m_translationsButton.GetComponent<Button>().onClick;
	    onClickTranslations.AddListener(() =>
	    {
	        Application.OpenURL("https://forum.example/f17-translations");
	    });

        DebugControllerEngine.CheckRequirements();
        UISoundManager.sm_instance.m_titleScreenMusicState = UISoundManager.MenuMusicState.TITLE_SCREEN_MUSIC_REQUESTED;
    }
    
    public void Update()
    {
        // Runs every frame, so the label follows the setting wherever it changes; with low-res on
        // it shows TEXTURES_LO_RES.
        m_hiresTexturesButton.GetComponentInChildren<Text>().text = SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value 
            ? StringTable.GetInstance().GetLocalizedText("TEXTURES_LO_RES") 
            : StringTable.GetInstance().GetLocalizedText("TEXTURES_HI_RES");
    }

    void OnGameTestButtonClicked()
    {
        // Clears the current level and sets the flag that StreamingAssetManager.Update turns into
        // LoadAsync; the manager survives the scene switch.
        PlayerProfile.Instance.m_currentLevel = null;
        StreamingAssetManager.GetInstance().m_loadRequested = true;
        SceneManager.LoadScene("main_scene_default");
    }

    void OnAnimTestButtonClicked()
    {
        SceneManager.LoadScene("anim_test_scene");
    }

    void OnHiresTexturesButtonClicked()
    {
        SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value = !SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value;
        // Calling Update refreshes the label at once; the new setting affects textures only when
        // they are next loaded.
        Update();
    }
}
