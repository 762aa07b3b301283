/*
 * Builds a fixed row of six portrait buttons under a background object and keeps them in step with
 * a list of characters. Init creates the buttons once and wires each click to whichever department
 * or room panel controller was supplied, passing the button's slot index. UpdatePortraits then
 * shows the first characters in list order with last name and portrait texture and hides the
 * unused slots, while FreePortraits hides them all. Init must run before either update method,
 * since both index the button array it creates.
 */
using Solrelix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterListPanelController
{
    [SerializeField]
    private GameObject[] m_portraitButtons;

    /// <summary>
    /// Slot count used to create the buttons and to bound both update loops; the button array is
    /// sized from it in Init.
    /// </summary>
    private int SLOTS = 6;
    private DepartmentPanelController m_departmentPanelController;
    private RoomPanelController m_roomPanelController;
    private bool m_employees;

    public void Init(GameObject portraitBackground, GameObject portraitButtonPrefab, DepartmentPanelController departmentPanelController, RoomPanelController roomPanelController, int startingPortraitSlot, bool employees)
    {
        m_portraitButtons = new GameObject[SLOTS];
        m_departmentPanelController = departmentPanelController;
        m_roomPanelController = roomPanelController;
        m_employees = employees;

        for (int i = 0; i < SLOTS; ++i)
        {
            GameObject portraitButton = GameObject.Instantiate(portraitButtonPrefab);
            portraitButton.transform.SetParent(portraitBackground.transform, false);
            // Buttons are laid out left to right 70 units apart starting at 40, so slot 0 sits at
            // x=40 and slot 5 at x=390.
            portraitButton.GetComponent<RectTransform>().anchoredPosition = new Vector3(40 + i * 70, 0, 0);

            // Copy of the loop variable so each click closure captures its own slot number rather
            // than the final value of i.
            int index = i;

            // If both controllers are supplied, both listeners are attached and one click notifies
            // each of them.
            if (m_departmentPanelController != null)
            {
                portraitButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    m_departmentPanelController.SwitchCharacter(index, m_employees);
                });
            }

            if (m_roomPanelController != null)
            {
                portraitButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    m_roomPanelController.SwitchCharacter(index);
                });
            }

            m_portraitButtons[i] = portraitButton;
        }
    }

    public void UpdatePortraits(List<GLib.EntityIDPointer<GLib.Entity>> characters)
    {
        for (int i = 0; i < Mathf.Min(characters.Count, SLOTS); ++i)
        {
            m_portraitButtons[i].SetActive(true);
            m_portraitButtons[i].GetComponentInChildren<Text>().text = characters[i].GetEntity().GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_lastName;
			m_portraitButtons[i].GetComponentInChildren<RawImage>().texture = PortraitManager.Instance.GetSlot(characters[i].GetEntity()).GetTexture();
        }

        // Starts at characters.Count, so with 4 characters slots 4 and 5 are hidden; with 6 or
        // more characters this loop does not run.
        for (int i = characters.Count; i < SLOTS; ++i)
        {
            m_portraitButtons[i].SetActive(false);
        }
    }

    public void FreePortraits()
    {
        for (int i = 0; i < SLOTS; ++i)
        {
            m_portraitButtons[i].SetActive(false);
        }
    }
}
