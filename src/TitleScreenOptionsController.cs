/*
 * Sets up the options panel buttons: Back hides this panel's own GameObject, and the two
 * notification buttons call PlayerProfile to send every notification to the log or to restore the
 * defaults. Each button plays the UI beep.
 */
using UnityEngine;
using UnityEngine.UI;
public class TitleScreenOptionsController : MonoBehaviour
{
    public GameObject m_backButton;
    public GameObject m_buttonAllNotificationsLog;
    public GameObject m_buttonRestoreNotificationsToDefaults;
    public void Start()
    {
        m_backButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
            // Only this panel is deactivated; the main menu's Options button shows it again.
            gameObject.SetActive(false);
        });
        m_buttonAllNotificationsLog.GetComponent<Button>().onClick.AddListener(() => {
            PlayerProfile.Instance.SetAllNotificationsToLog();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
        m_buttonRestoreNotificationsToDefaults.GetComponent<Button>().onClick.AddListener(() => {
            PlayerProfile.Instance.RestoreAllNotificationsToDefaults();
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
    }
}
