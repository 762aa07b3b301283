/*
 * Draws a four-slice ring chart of doctors, nurses, lab specialists and janitors every frame,
 * using the same scheme per slice: a filled image whose fillAmount is the cumulative share up to
 * that slice's end, plus an icon and count label at the slice's middle angle on circles of radius
 * LEGEND_DISTANCE and TEXT_DISTANCE. Slices follow a fixed order, doctors first, each starting
 * where the previous one ended. Icons and labels are created the first time any staff exist and
 * are all parented under the doctors ring.
 */
using UnityEngine;

public class StaffGraphController : MonoBehaviour {
	public GameObject m_graphCircularDoctors;
	public GameObject m_graphCircularNurses;
	public GameObject m_graphCircularLab;
	public GameObject m_graphCircularJanitors;
	public GameObject m_textTotalCount;

	public int LEGEND_DISTANCE=  72;
	public int TEXT_DISTANCE= 40;

	private GameObject m_iconDoctors;
	private GameObject m_iconNurses;
	private GameObject m_iconLab;
	private GameObject m_iconJanitors;
	private GameObject m_textDoctorCount;
	private GameObject m_textNurseCount;
	private GameObject m_textLabCount;
	private GameObject m_textJanitorCount;

	
	// Update is called once per frame
	public void Update () {
		int countDoctors = Solrelix.Hospital.Instance.CountDoctors ();
		int countNurses = Solrelix.Hospital.Instance.CountNurses ();
		int countLab = Solrelix.Hospital.Instance.CountLabSpecialists ();
		int countJanitors = Solrelix.Hospital.Instance.CountJanitors ();
		// nextOffset accumulates the headcount of slices already placed and marks where the next
		// slice starts.
		int countTotal = countDoctors + countNurses + countLab + countJanitors;
		int nextOffset = 0;
	

		m_textTotalCount.GetComponent<UnityEngine.UI.Text> ().text = countTotal.ToString();

		// With no staff the doctors ring fills completely; the other rings, icons and labels keep
		// whatever they showed last.
		if (countTotal == 0) {
			m_graphCircularDoctors.GetComponent<UnityEngine.UI.Image>().fillAmount = 1.0f;
		} else {
			// All eight objects are created together, so a null doctors icon means none of them
			// exist yet.
			if (m_iconDoctors == null){
				//create the icons and the text labels
				m_iconDoctors = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
				m_iconDoctors.transform.SetParent(m_graphCircularDoctors.transform);
				m_iconDoctors.GetComponent<IconController>().SetIcon(IconManager.ICON_DOCTOR);

				m_iconNurses = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
				m_iconNurses.transform.SetParent(m_graphCircularDoctors.transform);
				m_iconNurses.GetComponent<IconController>().SetIcon(IconManager.ICON_NURSE);

				m_iconLab = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
				m_iconLab.transform.SetParent(m_graphCircularDoctors.transform);
				m_iconLab.GetComponent<IconController>().SetIcon(IconManager.ICON_LAB);

				m_iconJanitors = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_iconSimpleSmall);
				m_iconJanitors.transform.SetParent(m_graphCircularDoctors.transform);
				m_iconJanitors.GetComponent<IconController>().SetIcon(IconManager.ICON_JANITOR);

				m_textDoctorCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
				m_textDoctorCount.transform.SetParent(m_graphCircularDoctors.transform);

				m_textNurseCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
				m_textNurseCount.transform.SetParent(m_graphCircularDoctors.transform);
				
				m_textLabCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
				m_textLabCount.transform.SetParent(m_graphCircularDoctors.transform);
				
				m_textJanitorCount = (GameObject)Instantiate(StreamingAssetManager.GetInstance().m_textSmallWhite);
				m_textJanitorCount.transform.SetParent(m_graphCircularDoctors.transform);
			}



			// Example with 2 doctors, 1 nurse, 1 lab specialist and 0 janitors: total 4, doctors
			// midpoint (0 + 1) / 4 = 0.25 of a turn.
			float icon1Angle = (nextOffset + (float)countDoctors/2f) / (float)countTotal;
			nextOffset = countDoctors;

			// x uses Sin and y uses Cos, so 0 is up and 0.25 is to the right; 6.28 approximates
			// two pi.
			m_iconDoctors.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(LEGEND_DISTANCE * System.Math.Sin(6.28f*icon1Angle)), (float)(LEGEND_DISTANCE * System.Math.Cos(6.28f*icon1Angle)));
			m_textDoctorCount.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(TEXT_DISTANCE * System.Math.Sin(6.28f*icon1Angle)), (float)(TEXT_DISTANCE * System.Math.Cos(6.28f*icon1Angle)));
			m_textDoctorCount.GetComponent<UnityEngine.UI.Text> ().text = countDoctors.ToString();

			// The doctors ring fills 2/4 in the example.
			m_graphCircularDoctors.GetComponent<UnityEngine.UI.Image>().fillAmount = (float)nextOffset / (float)countTotal;

			// Nurses start at 2: midpoint (2 + 0.5) / 4 = 0.625, ring filled to 3/4.
			float icon2Angle = (nextOffset + (float)countNurses/2f) / (float)countTotal;
			nextOffset += countNurses;

			m_iconNurses.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(LEGEND_DISTANCE * System.Math.Sin(6.28f*icon2Angle)), (float)(LEGEND_DISTANCE * System.Math.Cos(6.28f*icon2Angle)));
			m_textNurseCount.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(TEXT_DISTANCE * System.Math.Sin(6.28f*icon2Angle)), (float)(TEXT_DISTANCE * System.Math.Cos(6.28f*icon2Angle)));
			m_textNurseCount.GetComponent<UnityEngine.UI.Text> ().text = countNurses.ToString();

			m_graphCircularNurses.GetComponent<UnityEngine.UI.Image>().fillAmount = (float)nextOffset / (float)countTotal;

			// Lab midpoint is (3 + 0.5) / 4 = 0.875, ring filled to 4/4.
			float icon3Angle = (nextOffset + (float)countLab/2f) / (float)countTotal;
			nextOffset += countLab;

			m_iconLab.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(LEGEND_DISTANCE * System.Math.Sin(6.28f*icon3Angle)), (float)(LEGEND_DISTANCE * System.Math.Cos(6.28f*icon3Angle)));
			m_textLabCount.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(TEXT_DISTANCE * System.Math.Sin(6.28f*icon3Angle)), (float)(TEXT_DISTANCE * System.Math.Cos(6.28f*icon3Angle)));
			m_textLabCount.GetComponent<UnityEngine.UI.Text> ().text = countLab.ToString();
			m_graphCircularLab.GetComponent<UnityEngine.UI.Image>().fillAmount = (float)nextOffset / (float)countTotal;

			// A zero count still places its icon and label, at the end of the previous slice: in
			// the example janitors land at 4/4 = 1, the top, with label 0.
			float icon4Angle = (nextOffset + (float)countJanitors/2f) / (float)countTotal;
			nextOffset += countJanitors;

			m_iconJanitors.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(LEGEND_DISTANCE * System.Math.Sin(6.28f*icon4Angle)), (float)(LEGEND_DISTANCE * System.Math.Cos(6.28f*icon4Angle)));
			m_textJanitorCount.GetComponent<RectTransform>().anchoredPosition = new Vector2( (float)(TEXT_DISTANCE * System.Math.Sin(6.28f*icon4Angle)), (float)(TEXT_DISTANCE * System.Math.Cos(6.28f*icon4Angle)));
			m_textJanitorCount.GetComponent<UnityEngine.UI.Text> ().text = countJanitors.ToString();

			// The last ring always ends at 1 because nextOffset now equals countTotal.
			m_graphCircularJanitors.GetComponent<UnityEngine.UI.Image>().fillAmount = (float)nextOffset / (float)countTotal;
		}
	}
}
