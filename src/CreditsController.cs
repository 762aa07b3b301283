/*
 * Scrolls a credits list that restarts at the top each time it is enabled and hides itself when
 * the back button is pressed. Each frame the list drifts slowly unless the player holds a scroll
 * input.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsController : MonoBehaviour
{
    public GameObject m_credits;
    public GameObject m_buttonBack;

    private float m_time = 0;

    private void OnEnable()
    {
        m_credits.GetComponentInChildren<Scrollbar>().value = 1; //go to top
    }

    public void Start()
    {
        m_buttonBack.GetComponent<Button>().onClick.AddListener(() => {
            gameObject.SetActive(false);
        });
    }

    public void Update()
    {
        // Left mouse or Up scrolls toward the top at 0.05 per second and Down scrolls the other
        // way at the same rate. With neither held, the list drifts down at 0.01 per second.
        if (Input.GetMouseButton(0) || Input.GetKey(KeyCode.UpArrow))
        {
            m_credits.GetComponentInChildren<Scrollbar>().value += 0.05f * Time.deltaTime;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_credits.GetComponentInChildren<Scrollbar>().value -= 0.05f * Time.deltaTime;
        }
        else
        {
            m_credits.GetComponentInChildren<Scrollbar>().value -= 0.01f * Time.deltaTime;
        }
    }
}
