/*
 * Draws the profit history or, when m_drawAxis is set, the axis lines and min/max labels, each
 * frame. Both modes compute the same range from the history: the profit extremes, with the top
 * raised to at least zero, widened by 10% of the span and rounded to hundreds, so a line instance
 * and an axis instance over the same history use the same scale.
 */
using UnityEngine;

public class ProfitGraphController : MonoBehaviour {
	public bool m_drawAxis;
	
	public GameObject m_textMax;
	public GameObject m_textMin;
	
	// Update is called once per frame
	public void Update () {
		float maxProfit = float.MinValue;
		float minProfit = float.MaxValue;
		
		//get max value
		for (int h = 0; h < Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count; h++)
		{
			maxProfit = System.Math.Max(maxProfit, Solrelix.Hospital.Instance.m_state.m_statisticsHistory[h].m_profit);
			minProfit = System.Math.Min(minProfit, Solrelix.Hospital.Instance.m_state.m_statisticsHistory[h].m_profit);
		}
		
		//round, and add a little
		maxProfit = System.Math.Max(maxProfit, 0);
		// Example: profits 200 and 1000 give range 800, top 1080 rounded to 1100 and bottom 120
		// rounded to 100, a span of 1000.
		var profitRange = (maxProfit - minProfit);
		
		maxProfit += profitRange*0.1f;
		// Math.Round on a double rounds exact halves to even, so 250 becomes 200 and 350 becomes
		// 400.
		maxProfit = (float)System.Math.Round(maxProfit / 100) * 100;
		
		minProfit -= profitRange*0.1f;
		minProfit = (float)System.Math.Round(minProfit / 100) * 100;
		
		var spanProfit = maxProfit - minProfit;
		
		if (! m_drawAxis) {
			GetComponent<UILineRenderer>().SetCapacity(Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count);
			
			if (spanProfit > 0)
			{
				for (int i = 0; i < Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count; i++)
				{
					var value = (Solrelix.Hospital.Instance.m_state.m_statisticsHistory[i].m_profit - minProfit) / (spanProfit);
					// Max(1, ...) keeps a one-day history from dividing by zero; that single day
					// sits at x 0.
					var day = (float)i / System.Math.Max(1, Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count - 1);
					
					GetComponent<UILineRenderer>().Points[i] = new Vector2(day, value);
					// Marks, per point, whether that day's profit was negative.
					GetComponent<UILineRenderer>().m_negativeValue[i] = (Solrelix.Hospital.Instance.m_state.m_statisticsHistory[i].m_profit < 0);

				}
			}
			else {
				GetComponent<UILineRenderer>().Points = new Vector2[] {new Vector2(0,0), new Vector2(1,0 )};
			}
		} else {	
			if (spanProfit > 0) {
				m_textMin.SetActive(true);	
				m_textMax.SetActive(true);
				m_textMin.GetComponent<UnityEngine.UI.Text>().text = ((int)minProfit).ToString();
				m_textMax.GetComponent<UnityEngine.UI.Text>().text = ((int)maxProfit).ToString();
				GetComponent<UILineRenderer>().SetCapacity(6);
				
				// Points 0 and 1 span the zero-profit level at height (0 - min) / span; points 2
				// to 5 are the bottom and top edges.
				var value1 = (0 - minProfit) / (spanProfit);
				var day1 = 0f;
				GetComponent<UILineRenderer>().Points[0] = new Vector2(day1, value1);
				var value2 = (0 - minProfit) / (spanProfit);
				var day2 = 1f;
				GetComponent<UILineRenderer>().Points[1] = new Vector2(day2, value2);
				
				GetComponent<UILineRenderer>().Points[2] = new Vector2(0, 0);
				GetComponent<UILineRenderer>().Points[3] = new Vector2(1, 0);
				
				GetComponent<UILineRenderer>().Points[4] = new Vector2(0, 1);
				GetComponent<UILineRenderer>().Points[5] = new Vector2(1, 1);
			} else {
				// When the span is not positive the labels are hidden and only a baseline is
				// drawn.
				m_textMin.SetActive(false);	
				m_textMax.SetActive(false);
				
				GetComponent<UILineRenderer>().SetCapacity(2);
				GetComponent<UILineRenderer>().Points = new Vector2[] {new Vector2(0,0), new Vector2(1,0 )};
				
			}
		}

		((UnityEngine.UI.Graphic)GetComponent<UILineRenderer>()).SetAllDirty();
	}
}
