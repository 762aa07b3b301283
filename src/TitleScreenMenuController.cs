/*
 * Drives the title screen's main menu. Start attaches click handlers: most buttons beep and show
 * their sub-screen, and Quit arms a delayed exit. Load fills the load screen's file list from the
 * maps folder under persistent data, localizes its labels, and sends both a file pick and the Ok
 * button to StartLoad. StartLoad puts the chosen save into PlayerProfile, sets the load-requested
 * flag and opens the main scene. Update counts time for the quit delay and hides three sub-screens
 * while Escape is held.
 */
using Ionic.Zip;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
public class TitleScreenMenuController : MonoBehaviour
{
    public GameObject m_sandboxButton;
    public GameObject m_campaignButton;
    public GameObject m_loadButton;
    public GameObject m_optionsButton;
    public GameObject m_creditsButton;
    public GameObject m_quitButton;
    public GameObject m_sandboxScreen;
    public GameObject m_campaignScreen;
    public GameObject m_loadScreen;
    public GameObject m_optionsScreen;
    public GameObject m_creditsScreen;
    public GameObject m_hiresTexturesButton;
    public void Awake()
    {
    }
    public void Start()
    {
        // Start runs once, so each of these listeners is attached a single time.
        m_sandboxButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            m_sandboxScreen.SetActive(true);
        });
        m_campaignButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            m_campaignScreen.SetActive(true);
        });
        m_loadButton.GetComponent<Button>().onClick.AddListener(() => {
            m_loadScreen.SetActive(true);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            // The maps path setting is taken as relative to Application.persistentDataPath.
            string mapPath = Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_mapsPath);
            m_loadScreen.GetComponentInChildren<FileList>().FillFileList(mapPath);
            GameObject inputField = m_loadScreen.transform.Find("LimitedTextField").gameObject;
            // The name field cannot be typed into. StartLoad reads whatever text the field holds
            // at the time of the click.
            inputField.GetComponent<InputField>().enabled = false;
            inputField.GetComponent<InputField>().readOnly = true;
            GameObject buttonCancel = m_loadScreen.transform.Find("ButtonCancel").gameObject;
            buttonCancel.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("BACK");
            GameObject buttonLoad = m_loadScreen.transform.Find("ButtonOk").gameObject;
            buttonLoad.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");
            GameObject headerText = m_loadScreen.transform.Find("HeadingPanel/Text").gameObject;
            headerText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("LOAD_MAIN_MENU");
            UIManager.UpdateFont(buttonCancel);
            UIManager.UpdateFont(buttonLoad);
            UIManager.UpdateFont(headerText);
            // Picking a file in the list and pressing Ok both run StartLoad. The Ok and Back
            // listeners are cleared and added again on every click of Load, so one press runs
            // them once.
            m_loadScreen.GetComponentInChildren<FileList>().SetFileListDelegate(new FileList.FileListDelegate(StartLoad));
            buttonLoad.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonLoad.GetComponent<Button>().onClick.AddListener(StartLoad);
            buttonCancel.GetComponent<Button>().onClick.RemoveAllListeners();
            buttonCancel.GetComponent<Button>().onClick.AddListener(() => {
                UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
                m_loadScreen.SetActive(false);
            });
        });
        m_optionsButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            m_optionsScreen.SetActive(true);
        });
        m_creditsButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_BEEP", 1.0f);
            m_creditsScreen.SetActive(true);
        });
        m_quitButton.GetComponent<Button>().onClick.AddListener(OnQuitButtonClicked);
    }
    private void StartLoad()
    {
        GameObject inputField = m_loadScreen.transform.Find("LimitedTextField").gameObject;
        string saveToLoad = inputField.GetComponent<InputField>().text;
        // Clearing the current level and setting m_loadRequested before LoadScene lets the new
        // scene load from the save instead of a level.
        PlayerProfile.Instance.m_currentSave = saveToLoad;
        PlayerProfile.Instance.m_currentLevel = null;
        StreamingAssetManager.GetInstance().m_loadRequested = true;
        UnityEngine.SceneManagement.SceneManager.LoadScene("main_scene_default");
    }
    public void Update()
    {
        // Runs every frame; OnQuitButtonClicked sets it back to zero.
        m_timeInState += Time.deltaTime;
        // Exits only after more than one second has passed since Quit was clicked, so the flatline
        // sound has begun first.
        if (m_quitting && m_timeInState > 1.0f)
        {
            Shutdown();
        }
        // GetKey is true on every frame the key is held. The load and credits screens are left as
        // they are.
        if (Input.GetKey(KeyCode.Escape))
        {
            m_sandboxScreen.SetActive(false);
            m_campaignScreen.SetActive(false);
            m_optionsScreen.SetActive(false);
        }
    }
    float m_timeInState = 0.0f;
    bool m_quitting = false;
    private void OnQuitButtonClicked()
    {
        UISoundManager.sm_instance.PlaySoundEvent("SFX_MEDICAL_FLATLINE", 1.0f);
        m_quitting = true;
        m_timeInState = 0.0f;
    }
    public static void Shutdown()
    {
        // In the editor nothing happens. Elsewhere, Process.Kill ends the process at once rather
        // than going through Application.Quit.
        if (!Application.isEditor)
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
    }
}
