/*
 * Draws a two-slice ring chart of waiting versus hospitalized patients every frame. Each slice is
 * a filled image whose fillAmount is the cumulative share up to that slice's end, and a small icon
 * and count label sit at the slice's middle angle on circles of radius LEGEND_DISTANCE and
 * TEXT_DISTANCE. The icons and labels are created the first time there are patients.
 */
using UnityEngine;

public class PatientCircularGraphController : MonoBehaviour {
	public GameObject m_graphCircularWaiting;
	public GameObject m_graphCircularHospitalized;
	public GameObject m_textTotalCount;

	public int LEGEND_DISTANCE=  72;
	public int TEXT_DISTANCE= 40;

	private GameObject m_iconWaiting;
	private GameObject m_iconHospitalized;
	private GameObject m_textWaitingCount;
	private GameObject m_textHospitalizedCount;


	// Update is called once per frame
	public void Update () {
		int countWaiting = Solrelix.Hospital.Instance.CountWaitingPatients ();
		int countHospitalized = Solrelix.Hospital.Instance.CountHospitalizedPatients ();
		int countTotal = countWaiting + countHospitalized;
		int nextOffset = 0;

		m_textTotalCount.GetComponent<UnityEngine.UI.Text> ().text = countTotal.ToString();

		// With no patients the waiting ring fills completely; existing icons and labels keep their
		// last positions and counts.
		if (countTotal == 0) {
			m_graphCircularWaiting.GetComponent<UnityEngine.UI.Image>().fillAmount = 1.0f;
		} else {
			// All four objects are created together, so checking the waiting icon tells whether
			// any of them exist yet.
			if (m_iconWaiting == null){
				//create the icons and the text labels
				m_iconWaiting = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
				m_iconWaiting.transform.SetParent(m_graphCircularWaiting.transform);
				m_iconWaiting.GetComponent<IconController>().SetIcon(IconManager.ICON_WAITING);

				m_iconHospitalized = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
				m_iconHospitalized.transform.SetParent(m_graphCircularWaiting.transform);
				m_iconHospitalized.GetComponent<IconController>().SetIcon(IconManager.ICON_HOSPITALIZED);

				m_textWaitingCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
				m_textWaitingCount.transform.SetParent(m_graphCircularWaiting.transform);
				
				m_textHospitalizedCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
				m_textHospitalizedCount.transform.SetParent(m_graphCircularWaiting.transform);
			}


			// The angle is the slice midpoint as a fraction of a turn: with 3 waiting and 1
			// hospitalized, (0 + 1.5) / 4 = 0.375.
			float icon1Angle = (nextOffset + (float)countWaiting / 2f) / (float)countTotal;
			nextOffset = countWaiting;

			// Sin gives x and Cos gives y, so angle 0 points straight up and larger angles move
			// clockwise; 6.28 approximates two pi.
			m_iconWaiting.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(LEGEND_DISTANCE * System.Math.Sin(6.28f*icon1Angle)), (float)(LEGEND_DISTANCE * System.Math.Cos(6.28f*icon1Angle)));
			m_textWaitingCount.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(TEXT_DISTANCE * System.Math.Sin(6.28f*icon1Angle)), (float)(TEXT_DISTANCE * System.Math.Cos(6.28f*icon1Angle)));
			m_textWaitingCount.GetComponent<UnityEngine.UI.Text> ().text = countWaiting.ToString();

			// The waiting ring fills only its own share, 3/4 in the example.
			m_graphCircularWaiting.GetComponent<UnityEngine.UI.Image>().fillAmount = (float)nextOffset / (float)countTotal;

			// The second slice starts where waiting ended: (3 + 0.5) / 4 = 0.875 in the example.
			float icon2Angle = (nextOffset + (float)countHospitalized / 2f) / (float)countTotal;
			nextOffset += countHospitalized;

			m_iconHospitalized.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(LEGEND_DISTANCE * System.Math.Sin(6.28f*icon2Angle)), (float)(LEGEND_DISTANCE * System.Math.Cos(6.28f*icon2Angle)));
			m_textHospitalizedCount.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(TEXT_DISTANCE * System.Math.Sin(6.28f*icon2Angle)), (float)(TEXT_DISTANCE * System.Math.Cos(6.28f*icon2Angle)));
			m_textHospitalizedCount.GetComponent<UnityEngine.UI.Text> ().text = countHospitalized.ToString();

			// Cumulative share, which comes to 1 because both counts together make up the total.
			m_graphCircularHospitalized.GetComponent<UnityEngine.UI.Image>().fillAmount = (float)nextOffset / (float)countTotal;
		}
	}
}
