/*
 * Shows current over max as the fill amount of the top-layer image, so 3 of 4 fills 0.75.
 */
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class GaugeIconsController : MonoBehaviour
{
    public GameObject m_gaugeTopLayer;

	public GaugeIconsController()
	{
	}

    public void SetValues(int currentValue, int maxValue)
    {
        m_gaugeTopLayer.GetComponent<Image>().fillAmount = (float) currentValue / (float) maxValue;
    }

}
