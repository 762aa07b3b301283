/*
 * Builds a vertical list of buttons, one per in-game tutorial entry in the database, when the
 * component starts. Start sizes the panel to fit all entries, then adds the buttons in database
 * order. Clicking a button hides the current tutorial element and makes that tutorial current at
 * page 0. It also sets the tutorial button's icon and hides this list.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialInGameListController : MonoBehaviour
{
    public GameObject                m_tutorialButtonPrefab;
    public GameObject                m_buttonTutorial;

    public List<GameObject>          m_tutorialButtons;

    private const int                SPACING = 48;

    public void Start()
    {
        m_tutorialButtons = new List<GameObject>();
        int nrOfButtons = Database.Instance.GetEntries<GameDBIngameTutorial>().Length;
        // Height is count × 48 + 20, so 3 tutorials give 164.
        GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, nrOfButtons * SPACING + 20);
        for (int i = 0; i < Database.Instance.GetEntries<GameDBIngameTutorial>().Length; ++i)
        {
            AddTutorialButton(i);
        }
    }

    private void AddTutorialButton(int index)
    {
        GameObject Button = Instantiate(m_tutorialButtonPrefab);
        Button.transform.SetParent(gameObject.transform);
        // Count is read before the Add at the end, so button i sits at y = −i × 48 − 25: the first
        // at −25, the second at −73.
        Button.transform.localPosition = new Vector3(0, -m_tutorialButtons.Count * SPACING - 25, 0);
        Button.GetComponent<RectTransform>().localScale = Vector3.one;

        GameDBIngameTutorial tutorial = Database.Instance.GetEntries<GameDBIngameTutorial>()[index];
        Button.GetComponentInChildren<IconController>().SetIcon(tutorial.IconIndex);
        Button.GetComponentInChildren<UnityEngine.UI.Text>().text = StringTable.GetInstance().GetLocalizedText(tutorial.DatabaseID.ToString());
        // The lambda captures this call's own tutorial local, so each button keeps the entry it
        // was made for.
        Button.GetComponentInChildren<UnityEngine.UI.Button>().onClick.AddListener(() => {
            TutorialController.Instance.HideCurrentElement();
            TutorialController.Instance.m_state.m_ingameTutorial = tutorial;
            TutorialController.Instance.m_state.m_ingameTutorialPage = 0;
            m_buttonTutorial.GetComponent<IconButtonController>().SetIcon(273);
            gameObject.SetActive(false);
        });

        m_tutorialButtons.Add(Button);
    }
}
