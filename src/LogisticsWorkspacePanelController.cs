/*
 * Drives one workspace card for a tile object. The card shows either the assigned character's
 * portrait and name, or a role icon with the text for "none", and it routes clicks on the card.
 * Init stores the shared select-characters panel, the role and the workspace. It also wires the
 * assign button to open that panel under this card and pass the picked index and role to the
 * character-selected delegate. SetCharacter reads both delegates at call time, so their setters
 * must run before it for the click listener and button visibility to use them. It also reads
 * m_workspace, so Init must come first.
 */
using System;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LogisticsWorkspacePanelController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void WorkspaceButtonClickedDelegate();

    /// <summary>
    /// Receives the index reported by the select-characters panel and the role captured when Init
    /// ran.
    /// </summary>
    public delegate void WorkspaceCharacterSeectedDelegate(int index, DisplayedCharacterType displayedCharacterType);

    public GameObject m_portrait;
    public GameObject m_icon;
    public GameObject m_name;
    public GameObject m_button;
    public GameObject m_panelButtons;
    public GameObject m_buttonAssign;

    /// <summary>
    /// This panel can be shared between cards: each assign click reparents it under the card that
    /// was clicked and replaces its selection callback.
    /// </summary>
    private GameObject m_selectCharactersPanel;

    /// <summary>
    /// Assigned directly from the Entity passed to SetCharacter. The click handler tests it against
    /// null to tell an empty slot, and Update resolves it with GetEntity for the tooltip.
    /// </summary>
    private EntityIDPointer<Entity> m_selectedCharacter;

    private WorkspaceButtonClickedDelegate m_delegateOnClicked;
    private WorkspaceCharacterSeectedDelegate m_delegateCharacterSelected;

    public DisplayedCharacterType m_characterType;
    /// <summary>
    /// False only for an empty slot in a room whose type has NoNightShift while the night shift is
    /// active. Clicks on the card then only play the forbidden sound.
    /// </summary>
    private bool m_interactionsAllowed;
    private EntityIDPointer<TileObject> m_workspace;

    public void Init(GameObject selectCharactersPanel, GameObject characterCard, DisplayedCharacterType characterType,
        TileObject tileObject)
    {
        m_selectCharactersPanel = selectCharactersPanel;

        m_characterType = characterType;

        m_workspace = tileObject;

        // Update queries this component each frame to decide whether the staff tooltip should be
        // refreshed.
        gameObject.AddComponent<HoverTooltipDelay>();

        if (m_buttonAssign != null)
        {
            // Drops listeners left on the Button itself before the click handler is set through
            // IconButtonController.
            m_buttonAssign.GetComponent<Button>().onClick.RemoveAllListeners();
            m_buttonAssign.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
            {
                // The room and shift are checked when the button is clicked, not during Init, so a
                // shift change after setup still blocks assignment at night.
                var room = MapScriptInterface.Instance.GetRoomAt(m_workspace.GetEntity().m_state.m_position,
                    m_workspace.GetEntity().GetFloorIndex());
                // Prevent selecting Staff for Work in Patient Rooms during night shift
                if (room != null && room.m_roomPersistentData.m_roomType.Entry.NoNightShift &&
                    HiringManager.Instance.m_shift == Shift.NIGHT)
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                    return;
                }

                // characterType and tileObject are captured by the closure. They hold the same
                // role and workspace stored in m_characterType and m_workspace.
                m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().m_characterType =
                    characterType;
                m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().m_room =
                    MapScriptInterface.Instance.GetRoomAt(tileObject.m_state.m_position, tileObject.GetFloorIndex());
                m_selectCharactersPanel.SetActive(true);

                // The shared panel may still sit under another card. Reparenting it and resetting
                // anchoredPosition and localScale places it at this card's anchor at unit scale.
                m_selectCharactersPanel.transform.SetParent(transform);
                m_selectCharactersPanel.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                m_selectCharactersPanel.GetComponent<RectTransform>().localScale = Vector3.one;

                // The callback is replaced on every open, so a selection reaches only the card
                // that opened the panel. If no selection delegate is set, the pick is ignored.
                m_selectCharactersPanel.GetComponent<SelectCharacterFloatingController>().SetOnClickedDelegate(
                    (index) =>
                    {
                        if (m_delegateCharacterSelected != null)
                            m_delegateCharacterSelected(index, characterType);
                    });
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1);
            });
        }
    }


    public void OnPointerEnter(PointerEventData eventData)
    {
        // Moving the card to the last sibling index draws it above its siblings while hovered,
        // because later UI siblings render on top.
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
        if (m_panelButtons != null)
        {
            m_panelButtons.SetActive(true);
        }
    }


    public void OnPointerExit(PointerEventData eventData)
    {
        if (m_panelButtons != null)
        {
            m_panelButtons.SetActive(false);
        }
    }

    /// <summary>
    /// With a character, shows the portrait and full name and allows interaction. With null, shows
    /// the role icon (or ICON_NONE when blocked at night) and the localized "none" text. After
    /// either branch, the main button is rewired and shown or hidden.
    /// </summary>
    public void SetCharacter(Entity character)
    {
        if (character != null)
        {
            // Update Portrait
            m_portrait.GetComponent<RawImage>().texture = PortraitManager.Instance.GetSlot(character).GetTexture();
            m_name.GetComponent<Text>().text =
                character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

            m_portrait.SetActive(true);
            m_icon.SetActive(false);

            m_interactionsAllowed = true;
        }
        else
        {
            m_portrait.GetComponent<RawImage>().texture = null;
            m_portrait.SetActive(false);
            m_icon.SetActive(true);

            var room = MapScriptInterface.Instance.GetRoomAt(m_workspace.GetEntity().m_state.m_position,
                m_workspace.GetEntity().GetFloorIndex());
            // This is the same night-shift rule as the assign button. An empty slot in such a room
            // shows no role icon and refuses clicks.
            if (room != null && room.m_roomPersistentData.m_roomType.Entry.NoNightShift &&
                HiringManager.Instance.m_shift == Shift.NIGHT)
            {
                m_icon.GetComponent<IconController>().SetIcon(IconManager.ICON_NONE);
                m_interactionsAllowed = false;
            }
            else
            {
                switch (m_characterType)
                {
                    case DisplayedCharacterType.DOCTOR:
                        m_icon.GetComponent<IconController>().SetIcon(IconManager.ICON_DOCTOR);
                        break;
                    case DisplayedCharacterType.NURSE:
                        m_icon.GetComponent<IconController>().SetIcon(IconManager.ICON_NURSE);
                        break;
                    case DisplayedCharacterType.LAB_SPECIALIST:
                        m_icon.GetComponent<IconController>().SetIcon(IconManager.ICON_LAB);
                        break;
                    case DisplayedCharacterType.JANITOR:
                        m_icon.GetComponent<IconController>().SetIcon(IconManager.ICON_JANITOR);
                        break;
                    case DisplayedCharacterType.PATIENT:
                        // Patient
                        m_icon.GetComponent<IconController>().SetIcon(150);
                        break;
                    default:
                        // Any role without a case here throws, so a new DisplayedCharacterType
                        // value needs an icon mapping first.
                        throw new ArgumentOutOfRangeException("characterType", m_characterType, null);
                }

                m_interactionsAllowed = true;
            }

            m_name.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE");
        }

        // Remember current entity
        m_selectedCharacter = character;

        // When no click delegate has been set, the listeners already on m_button are left
        // unchanged.
        if (m_delegateOnClicked != null)
        {
            /*
             * Setup onClick
             * - null, Clicked on WorkspaceCard opens the Staff Card for Hiring
             * - != null, Clicked on WorkspaceCard opens the Delegate delegatted to this control
             */
            m_button.GetComponent<Button>().onClick.RemoveAllListeners();
            m_button.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (m_interactionsAllowed)
                {
                    // The hiring card opens only when three things hold: the slot is empty, no
                    // character is currently choosing a workspace, and no freshly hired character
                    // is pending. Otherwise the click goes to the delegate.
                    if (m_selectedCharacter == null && LogisticsUIController.Instance.m_characterSelectingWorkspace ==
                        null && HiringManager.Instance.HiredCharacter == null)
                    {
                        var room = MapScriptInterface.Instance.GetRoomAt(m_workspace.GetEntity().m_state.m_position,
                            m_workspace.GetEntity().GetFloorIndex());
                        // Prevent hiring two or more employees to a patient room that should be cleared for visitor/no-ambulant patients
                        if (room != null && (room.m_roomPersistentData.m_roomType.Entry.AcceptsOutpatients ||
                            room.m_roomPersistentData.m_department.GetEntity().GetDepartmentType() ==
                            Database.Instance.GetEntry<GameDBDepartment>("DPT_RADIOLOGY")))
                        {
                            if (room.GetEmployeeCount(HiringManager.Instance.m_shift) > 0)
                            {
                                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                                return;
                            }
                        }

                        OpenHiringCard();
                    }
                    else
                    {
                        m_delegateOnClicked();
                    }
                }
                else
                {
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1);
                }
            });
        }

        // Visible when a character is assigned or a selection delegate exists. An empty slot with
        // only m_delegateOnClicked set has its button hidden.
        m_button.SetActive(m_selectedCharacter != null || m_delegateCharacterSelected != null);
    }

    /// <summary>
    /// Points HiringManager at this workspace and shows the hiring panel and its parent. It sets
    /// the shift button icons for the current shift, selects the role and refreshes the panel.
    /// PATIENT has no case here and throws.
    /// </summary>
    private void OpenHiringCard()
    {
        HiringManager.Instance.m_workspace = m_workspace;
        MapEditorUIController.Instance.m_hiringPanel.transform.parent.gameObject.SetActive(true);

        // The day and night shift buttons each get a different icon pair depending on which shift
        // is active.
        if (HiringManager.Instance.m_shift == Shift.DAY)
        {
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().m_buttonDayShift
                .GetComponent<IconButtonController>().SetIcon(298);
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().m_buttonNightShift
                .GetComponent<IconButtonController>().SetIcon(233);
        }
        else
        {
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().m_buttonDayShift
                .GetComponent<IconButtonController>().SetIcon(232);
            MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().m_buttonNightShift
                .GetComponent<IconButtonController>().SetIcon(299);
        }

        MapEditorUIController.Instance.m_hiringPanel.SetActive(true);

        switch (m_characterType)
        {
            case DisplayedCharacterType.DOCTOR:
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterDoctor);
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterDoctor);
                break;
            case DisplayedCharacterType.NURSE:
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterNurse);
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterNurse);
                break;
            case DisplayedCharacterType.LAB_SPECIALIST:
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterLabSpecialist);
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterLabSpecialist);
                break;
            case DisplayedCharacterType.JANITOR:
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterJanitor);
                MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>()
                    .SetCharacterType(LopitalTypes.CharacterJanitor);
                break;
            default:
                throw new ArgumentOutOfRangeException("characterType", m_characterType, null);
        }

        UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1);
        // Called directly after the role is set, so the panel content reflects the new workspace
        // and role at once.
        MapEditorUIController.Instance.m_hiringPanel.GetComponent<HiringPanelController>().Update();
    }

    public void SetWorkspaceButtonClickedDelegate(WorkspaceButtonClickedDelegate delegateOnClicked)
    {
        m_delegateOnClicked = delegateOnClicked;
    }

    public void SetDelegateCharacterSelected(WorkspaceCharacterSeectedDelegate delegateCharacterSelected)
    {
        m_delegateCharacterSelected = delegateCharacterSelected;
    }

    /// <summary>
    /// The tooltip is refreshed when no select panel was given. It is also refreshed when the panel
    /// is hidden and the hover delay says to show it. Only an assigned character with an
    /// EmployeeComponent is pushed to the staff tooltip.
    /// </summary>
    public void Update()
    {
        if (m_selectCharactersPanel == null || ((!m_selectCharactersPanel.activeSelf &&
                                                 gameObject.GetComponent<HoverTooltipDelay>().ShouldShowToolTip())))
        {
            if (m_selectedCharacter.GetEntity() != null &&
                m_selectedCharacter.GetEntity().GetComponent<EmployeeComponent>() != null)
            {
                TooltipManager.Instance.GetTooltipComponent<TooltipStaff>()
                    .UpdateData(m_selectedCharacter.GetEntity());
            }
        }
    }
}
