/*
 * Plots the hospital's daily patient history as a line each frame, with x the day index scaled to
 * 0..1 and y the count divided by the largest treated-plus-untreated daily total.
 * m_showOnlyTreated selects treated patients only, drawn green, or all patients, drawn black.
 */
using UnityEngine;

public class PatientGraphController : MonoBehaviour {
	public bool m_showOnlyTreated;

	// Update is called once per frame
	public void Update () {
		GetComponent<UILineRenderer>().SetCapacity(Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count);

		float maxPatients = float.MinValue;
		
		//get max value
		for (int h = 0; h < Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count; h++)
		{
			maxPatients = System.Math.Max(maxPatients, (float)(
				Solrelix.Hospital.Instance.m_state.m_statisticsHistory[h].m_treatedPatients
				+ Solrelix.Hospital.Instance.m_state.m_statisticsHistory[h].m_untreatedPatients));
		}

		// The maximum stays float.MinValue on an empty history and is 0 when every day had no
		// patients; both cases draw a flat line instead.
		if (maxPatients > 0) {
			for (int i = 0; i < Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count; i++)
			{
				// Both series are scaled by the combined maximum, so the treated line sits at or
				// below the total line.
				var value = m_showOnlyTreated ? Solrelix.Hospital.Instance.m_state.m_statisticsHistory[i].m_treatedPatients / maxPatients
					: (Solrelix.Hospital.Instance.m_state.m_statisticsHistory[i].m_treatedPatients + Solrelix.Hospital.Instance.m_state.m_statisticsHistory[i].m_untreatedPatients) / maxPatients;
				var day = (float)i / (Solrelix.Hospital.Instance.m_state.m_statisticsHistory.Count - 1);
				
				GetComponent<UILineRenderer>().Points[i] = new Vector2(day, value);
			}
		}
		else {
			GetComponent<UILineRenderer>().Points = new Vector2[] {new Vector2(0,0), new Vector2(1,0 )};
		}

		((UnityEngine.UI.Graphic)GetComponent<UILineRenderer>()).color = m_showOnlyTreated ? Color.green : Color.black;
		((UnityEngine.UI.Graphic)GetComponent<UILineRenderer>()).SetAllDirty();
	}
}
