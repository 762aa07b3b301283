/*
 * Pulses a UI element's RectTransform scale up and back down over m_blinkTime seconds, once per
 * Blink call or repeatedly when m_looping is set.
 */
using UnityEngine;
using UnityEngine.UI;

public class Blinker : MonoBehaviour 
{
	private float m_currentBlinkTime;
	public float m_blinkTime;
	public float m_blinkSizePercent;
	public bool m_looping;

	private void Start(){
		if(m_looping)
			m_currentBlinkTime = m_blinkTime;
	}

	private void Update() {
		if(m_currentBlinkTime > 0.0f) {
			m_currentBlinkTime -= Time.deltaTime;

			float newScale = 1.0f;

			if(m_currentBlinkTime > 0.0f) {
				// The sine of remaining over total time, times pi, rises from 0 to 1 and back, so
				// 20 percent peaks at scale 1.2 halfway through.
				newScale = 1.0f + (m_blinkSizePercent / 100.0f) * (float)System.Math.Sin(m_currentBlinkTime / m_blinkTime * 3.1415f);
			}
			else if(m_looping)
				m_currentBlinkTime = m_blinkTime;

			GetComponent<RectTransform>().localScale = new Vector3(newScale, newScale, 1.0f);
		}
	}

	public void Blink() {
		m_currentBlinkTime = m_blinkTime;
	}
}
