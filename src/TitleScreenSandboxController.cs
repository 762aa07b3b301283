/*
 * Sandbox setup panel with three toggles for death, unlock-all and free building. Each click flips
 * one boolean in PlayerProfile's sandbox hospital configuration and beeps. The checkbox icons are
 * not changed by the clicks. Update redraws them every frame from the stored booleans, so they
 * also reflect changes made anywhere else.
 */
using UnityEngine;
using UnityEngine.UI;
public class TitleScreenSandboxController : MonoBehaviour
{
    public GameObject m_backButton;
    public GameObject m_configurationDeathButton;
    public GameObject m_configurationAllUnlockedButton;
    public GameObject m_configurationFreeBuildingButton;
    public void Start()
    {
        m_backButton.GetComponent<Button>().onClick.AddListener(() => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
            gameObject.SetActive(false);
        });
        // GetComponentInChildren finds the Button on the object itself or on one of its children.
        m_configurationDeathButton.GetComponentInChildren<Button>().onClick.AddListener(() => {
            // Flips the stored value, so two clicks bring it back to where it started.
            PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled = !PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled;
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
        m_configurationAllUnlockedButton.GetComponentInChildren<Button>().onClick.AddListener(() => {
            PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll = !PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll;
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
        m_configurationFreeBuildingButton.GetComponentInChildren<Button>().onClick.AddListener(() => {
            PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding = !PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding;
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1.0f);
        });
    }
    public void Update()
    {
        // Polling every frame keeps the icons tied to PlayerProfile instead of to the click
        // handlers.
        UpdateButtons();
    }
    private void UpdateButtons()
    {
        // For each setting, one icon is shown and the other hidden: when m_deathEnabled is true,
        // the checked icon is active and the unchecked one inactive.
        m_configurationDeathButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled);
        m_configurationDeathButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_deathEnabled);

        m_configurationAllUnlockedButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll);
        m_configurationAllUnlockedButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_unlockAll);

        m_configurationFreeBuildingButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconChecked.SetActive(PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding);
        m_configurationFreeBuildingButton.GetComponentInChildren<TitleScreenCheckbox>().m_iconUnchecked.SetActive(!PlayerProfile.Instance.m_sandboxHospitalConfiguration.m_freeBuilding);
    }
}
