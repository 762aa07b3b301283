/*
 * Fills and runs one notification popup. Set takes a NotificationMessage plus optional delegates
 * and shows or hides the three buttons by their actions. SetParams then fills in the portrait or
 * icon, title, message, department icon and button labels. Start wires the buttons once; their
 * handlers read m_message and the stored delegates at click time, so they act on the message from
 * the latest Set. OnButton carries out each action, removing the popup and resuming a popup-caused
 * pause where needed. Set must run before the panel updates, since Update and the handlers read
 * m_message.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using GLib;
using Solrelix;

public class PopupPanelController : MonoBehaviour 
{
    public GameObject m_buttonMessageLevel;
    public GameObject m_textMessageLevel;
    public GameObject m_messageLevelTooltipArea;
    private PopupButtonDelegate m_delegateButtonA;
    private PopupButtonDelegate m_delegateButtonB;
    private PopupButtonDelegate m_delegateButtonC;
    private NotificationMessage m_message;
    public delegate void PopupButtonDelegate();
    public GameObject m_portraitBackground;
    public GameObject m_portrait;
    public GameObject m_icon;
    public GameObject m_iconDepartment;
    public GameObject m_buttonA;
    public GameObject m_buttonB;
    public GameObject m_buttonC;
    public GameObject m_textCharacterName;
    public GameObject m_textMessageTitle;
    public GameObject m_textMessage;
    public GameObject m_characterPanelController;

    public void Start()
    {
        // Both the level icon and the area around its label call the same toggle.
        m_buttonMessageLevel.GetComponent<IconButtonController>().SetOnClickedDelegate(SwitchMessageLevel);
        m_messageLevelTooltipArea.GetComponent<Button>().onClick.AddListener(SwitchMessageLevel);

        m_buttonA.GetComponent<Button>().onClick.AddListener(
            () => {
                OnButton(m_message.m_actionButtonA, m_delegateButtonA);
                return;
            }
            );
        m_buttonB.GetComponent<Button>().onClick.AddListener(
            () => {
                OnButton(m_message.m_actionButtonB, m_delegateButtonB);
                return;
            }
            );
        m_buttonC.GetComponent<Button>().onClick.AddListener(
            () => {
                OnButton(m_message.m_actionButtonC, m_delegateButtonC);
                return;
            }
            );
        m_portrait.GetComponent<Button>().onClick.AddListener(
            () =>
            {
                // Clicking the portrait opens the character panel without closing the popup.
                // Messages with no character do nothing.
                if (m_message != null && m_message.m_character != null)
                {
                    m_characterPanelController.GetComponent<CharacterPanelController>().Character = m_message.m_character.GetEntity();
                    m_characterPanelController.SetActive(true);
                }
                return;
            }
            );
        
    }

    /// <summary>
    /// Toggles this notification title between POPUP and LOG and saves the profile at once.
    /// </summary>
    void SwitchMessageLevel()
    {
        // Any level other than POPUP switches to POPUP.
        NotificationLevel ignore = PlayerProfile.Instance.GetNotificationLevel(m_message.m_textTitleLocID);
        PlayerProfile.Instance.SetNotificationLevel(m_message.m_textTitleLocID, ignore == NotificationLevel.POPUP ? NotificationLevel.LOG : NotificationLevel.POPUP);
        PlayerProfile.Instance.Save();
    }

    void Update()
    {

        // Enter triggers button C, just as clicking it would, unless C is hidden for this message.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (m_message.m_actionButtonC != PopupButtonAction.POPUP_HIDDEN_BUTTON)
            {
                OnButton(m_message.m_actionButtonC, m_delegateButtonC);
            }
        }
        // The tooltip text is set only once the tooltip area's hover delay has passed and a text
        // tooltip exists.
        if (m_messageLevelTooltipArea.GetComponent<HoverTooltipDelay>().ShouldShowToolTip() && TooltipManager.Instance != null && TooltipManager.Instance.GetTooltipComponent<TooltipText>() != null)
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("BUTTON_SWITCH_MESSAGE_LEVEL");
        }
    }

    void OnButton(PopupButtonAction action, PopupButtonDelegate popupButtonDelegate)
    {
        switch (action)
        {
            // Hidden and send-home actions do nothing here. A custom action does nothing if no
            // delegate was given.
            case PopupButtonAction.POPUP_HIDDEN_BUTTON:
                break;
            case PopupButtonAction.POPUP_CUSTOM_DELEGATE:
                if (popupButtonDelegate != null)
                {
                    popupButtonDelegate();
                }
                break;
            // OK and TRY close the popup. Game time and sound are resumed, and the state set back
            // to running, only when no popups remain and the pause came from a popup.
            case PopupButtonAction.POPUP_OK:
            case PopupButtonAction.POPUP_TRY:
                {
                    NotificationManager.GetInstance().RemoveTopPopup();
                    gameObject.SetActive(false);

                    if (NotificationManager.GetInstance().m_popups.Count == 0 && NotificationManager.GetInstance().m_pauseState == NotificationPauseState.GAME_PAUSED_BY_POPUP)
                    {
                        NotificationManager.GetInstance().m_pauseState = NotificationPauseState.GAME_RUNNING;
                        GameTimeController.Instance.Unpause();
                        SoundEngine.Instance.SetPaused(false);
                    }
                }
                break;
            // CONTINUE closes the popup but never touches the pause state.
            case PopupButtonAction.POPUP_CONTINUE:
                NotificationManager.GetInstance().RemoveTopPopup();
                gameObject.SetActive(false);
                break;
            case PopupButtonAction.POPUP_GOTO:
                {
                    // GOTO switches the current floor to the character's floor, refreshes the
                    // editor for it, moves the camera to the character's tile and opens the
                    // character panel. The popup stays open.
                    if (m_message.m_character != null)
                    {
                        m_characterPanelController.GetComponent<CharacterPanelController>().Character = m_message.m_character.GetEntity();
                        Hospital.Instance.m_currentFloorIndex = m_message.m_character.GetEntity().GetComponent<WalkComponent>().GetFloorIndex();
                        MapEditorController.sm_instance.OnFloorChanged();
                        CameraController.sm_instance.ForceTo(m_message.m_character.GetEntity().GetComponent<WalkComponent>().GetCurrentTile(),
                                                            m_message.m_character.GetEntity().GetComponent<WalkComponent>().GetFloorIndex()
                        );
                        m_characterPanelController.SetActive(true);
                    }
                }
                break;
            case PopupButtonAction.POPUP_SEND_HOME:
                break;
            // Opens hospital management on the insurance tab and closes the popup without resuming
            // a pause.
            case PopupButtonAction.POPUP_OPEN_INSURANCE:
                HospitalManagementPanelController.Instance.gameObject.SetActive(true); 
                HospitalManagementPanelController.Instance.SetTab(HospitalManagementPanelController.HospitalManagementTabs.INSURANCE);
                NotificationManager.GetInstance().RemoveTopPopup();
                gameObject.SetActive(false);
                break;
            default:
                // Actions not listed above throw.
                throw new ArgumentOutOfRangeException("action", action, null);
        }
    }

    public void Set(NotificationMessage message, PopupButtonDelegate delegateA = null, PopupButtonDelegate delegateB = null, PopupButtonDelegate delegateC = null)
    {
        // The level label shows the localized name of the title's current level.
        m_textMessageLevel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(PlayerProfile.Instance.GetNotificationLevel(message.m_textTitleLocID).ToString());

        m_iconDepartment.SetActive(false);
        // A button is shown only when its action is not the hidden action.
        m_buttonA.SetActive(!(message.m_actionButtonA == PopupButtonAction.POPUP_HIDDEN_BUTTON));
        m_buttonB.SetActive(!(message.m_actionButtonB == PopupButtonAction.POPUP_HIDDEN_BUTTON));
        m_buttonC.SetActive(!(message.m_actionButtonC == PopupButtonAction.POPUP_HIDDEN_BUTTON));

        // Missing delegates are stored as null, so delegates from a previous popup are cleared.
        m_delegateButtonA = delegateA;
        m_delegateButtonB = delegateB;
        m_delegateButtonC = delegateC;

        SetParams(message);
    }

    void SetParams(NotificationMessage message)
    {
        m_message = message;
        // With a character, the portrait and name are shown. Without one, a plain icon is shown
        // and the name is cleared.
        if (m_message.m_character != null)
        {
            m_textCharacterName.GetComponentInChildren<Text>().text = m_message.m_character.GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
            m_portraitBackground.SetActive(true);
            m_portrait.SetActive(true);
            m_icon.SetActive(false);
            m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot( m_message.m_character.GetEntity() ).GetTexture();
        }
        else
        {
            m_portraitBackground.SetActive(false);
            m_portrait.SetActive(false);
            m_icon.SetActive(true);
            // An override above zero replaces the default icon index.
            if (message.m_iconOverride > 0)
            {
                m_icon.GetComponent<IconController>().SetIcon(message.m_iconOverride);
            }
            else
            {
                m_icon.GetComponent<IconController>().SetIcon(228);
            }
            m_textCharacterName.GetComponentInChildren<Text>().text = "";
        }
        
        UIManager.UpdateFont(m_textMessageTitle);
        UIManager.UpdateFont(m_textCharacterName);

        // An empty title or message ID leaves the previous popup's text in place.
        if (!string.IsNullOrEmpty(m_message.m_textTitleLocID))
        {
            m_textMessageTitle.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_textTitleLocID);
        }

        if (!string.IsNullOrEmpty(m_message.m_textLocID))
        {
            m_textMessage.GetComponentInChildren<Text>().text = m_message.GetLocalizedMessage();
            // The message is placed below the title, so a title 40 px tall puts it at y = -64.
            m_textMessage.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_textMessage.GetComponent<RectTransform>().anchoredPosition.x, -m_textMessageTitle.GetComponent<Text>().preferredHeight-24);
        }

        if (m_message.m_character != null)
        {
            Department department = m_message.m_character.GetEntity().GetComponent<Behavior>().GetDepartment();
            // Characters in the default department get no department icon.
            if (department.GetDepartmentType() == Database.Instance.GetEntry<GameDBDepartment>("DPT_DEFAULT"))
            {
                m_iconDepartment.SetActive(false);
            }
            else
            {
                m_iconDepartment.SetActive(true);
                // Update is called directly so the new sprite is applied now rather than on the
                // icon's next frame, provided the atlas is ready.
                m_iconDepartment.GetComponent<IconController>().SetIcon(department.GetDepartmentType().IconID + 1);
                m_iconDepartment.GetComponent<IconController>().Update();
            }
        }
        else
        {
            m_iconDepartment.SetActive(false);
        }

        // Button labels are localized from the action's enum name, for example the ID POPUP_OK.
        m_buttonA.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_actionButtonA.ToString());
        m_buttonB.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_actionButtonB.ToString());
        m_buttonC.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(m_message.m_actionButtonC.ToString());
    }
}
