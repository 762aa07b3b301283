/*
 * Fades the logo in over one second, holds it for one, fades it out over the third, then loads the
 * title_screen scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SplashScreenController : MonoBehaviour
{
    public GameObject m_logo;
    float m_time;

    public void Update()
    {
        if(m_time < 1)
        {
            m_logo.GetComponent<Image>().color = new Color(1, 1, 1, m_time);
        }
        else if(m_time < 2)
        {
            m_logo.GetComponent<Image>().color = Color.white;
        }
        else if(m_time <= 3)
        {
            // Alpha runs from 1 down to 0, e.g. 0.5 at 2.5 seconds.
            m_logo.GetComponent<Image>().color = new Color(1, 1, 1, 3 - m_time);
        }
        else
        {
            SceneManager.LoadScene("title_screen");
        }

        m_time += Time.deltaTime;
    }
}
