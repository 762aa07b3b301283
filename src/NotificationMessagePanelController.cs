using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One notification row: shows a staff portrait when the message's character still exists,
/// otherwise an info icon.
/// </summary>
public class NotificationMessagePanelController : MonoBehaviour
{
    public GameObject m_title;
    public GameObject m_characterName;
    public GameObject m_icon;
    public GameObject m_portrait;

    public void UpdateMessage(NotificationMessage message)
    {
        // A null entity can mean a stale reference to a released character or no character at all;
        // the two cases are handled apart below.
        if (message.m_character.GetEntity() != null)
        {
            m_title.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(message.m_textTitleLocID);
            UIManager.UpdateFont(m_title);

            // Update staff name and icon
            m_characterName.GetComponent<Text>().text =
                message.m_character.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo
                    .ToString();

            m_portrait.SetActive(true);
            m_icon.SetActive(false);
            m_portrait.GetComponent<RawImage>().texture =
                PortraitManager.Instance.GetSlot(message.m_character.GetEntity()).GetTexture();
        }
        else
        {
            // The character referenced in the message may have been released already, may happen after a night shift for instance
            // that the character is released but some messages are still logged.
            if (message.m_character != null)
            {
                // A stale reference is cleared on this call, which leaves the portrait and icon
                // unchanged; the icon branch is only reached on a later call once the reference is
                // null.
                message.m_character = null;
                Debug.LogWarning("Cleared a released character from log.");
            }
            else
            {
                m_portrait.SetActive(false);
                m_icon.SetActive(true);
                m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(169);
            }

            m_characterName.GetComponent<Text>().text = string.Empty;
            m_title.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(message.m_textTitleLocID);
            UIManager.UpdateFont(m_title);
        }
    }
}
