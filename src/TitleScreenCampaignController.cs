/*
 * Hides the campaign panel after a beep when its back button is clicked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TitleScreenCampaignController : MonoBehaviour
{
    public GameObject m_backButton;

    // Use this for initialization
    public void Start()
    {
        var onClickBack = m_backButton.GetComponent<Button>().onClick;
        onClickBack.AddListener(() =>
        {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1);
            // Deactivating this object hides the whole panel.
            gameObject.SetActive(false);
        });
    }
}
