/*
 * Holds the tutorial controller's data: visibility of each tutorial UI element, whether the
 * tutorial paused the game, the current message's text key, parameter, icon, character counter and
 * next-button flag, and the in-game tutorial with its page.
 */
using System;
using UnityEngine;

public class TutorialControllerPersistentData {
    public FakeMap<TutorialUIElements, bool> m_uiElementsVisible;
    public bool m_pausedByTutorial;
    public string m_currentMessageLocID;
    public string m_currentMessageParameter;
    public int m_currentMessageIconID;
    public int m_currentMessageCharacterCounter;
    public bool m_currentMessageNextButton;
    public GameDBPointer<GameDBIngameTutorial> m_ingameTutorial;
    public int m_ingameTutorialPage;

    public TutorialControllerPersistentData() {
        this.m_uiElementsVisible = new FakeMap<TutorialUIElements, bool>();
        // Every enum value is first put as hidden; the four elements below are then put again with
        // true, so they start visible.
        foreach (TutorialUIElements value in Enum.GetValues(typeof(TutorialUIElements))) {
            this.m_uiElementsVisible.Put(value, false);
        }
        this.m_uiElementsVisible.Put(TutorialUIElements.StandardUIGameTimePanel, true);
        this.m_uiElementsVisible.Put(TutorialUIElements.StandardUIGameModePanel, true);
        this.m_uiElementsVisible.Put(TutorialUIElements.EventsAndObjectives, true);
        this.m_uiElementsVisible.Put(TutorialUIElements.Schedules, true);
    }
}
