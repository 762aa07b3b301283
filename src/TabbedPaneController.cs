/*
 * Shows one panel at a time. Awake activates only the first panel, wires each button to show the
 * panel at its own index and hide the rest, and makes the close button hide the whole pane.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabbedPaneController : MonoBehaviour
{
    public GameObject[] m_buttons;
    public GameObject[] m_panels;
    public GameObject m_closeButton;

    private void Awake()
    {
        for (int i = 0; i < m_panels.Length; ++i)
        {
            m_panels[i].SetActive(i == 0);
        }

        for (int i = 0; i < m_buttons.Length; ++i)
        {
            // Copied on each iteration so that each listener keeps its own index rather than
            // sharing the loop variable.
            var index = i;
            m_buttons[i].GetComponent<Button>().onClick.AddListener(() =>
            {
                for (int j = 0; j < m_panels.Length; ++j)
                {
                    m_panels[j].SetActive(index == j);
                }
            });
        }

        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() => { gameObject.SetActive(false); });
    }
}
