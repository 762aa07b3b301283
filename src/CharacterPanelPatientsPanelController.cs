/*
 * Lists a doctor's current and released patients as items in one static segment; a
 * SegmentedPanelController added in Init is set to five segments. UpdatePatients rebuilds the item
 * layout and the click listeners only when the doctor or either patient count changes. It
 * refreshes names, portraits, tint, mood gauges and hovered tooltips on every call. Clicking an
 * item opens the parent character panel on that patient.
 */
using UnityEngine;
using UnityEngine.UI;

using Solrelix;

// Displays information specific to beeing a doctor.
public class CharacterPanelPatientsPanelController : MonoBehaviour {
	
	// -----------------------------------------------------------------------

	// Variables (Set in Editor) -------------------------------------------

	public GameObject m_allPatientsSegmentStatic;
	
	// Variables (Internal) ------------------------------------------------
	private int m_currentPatientsCount = -1;
	/// <summary>
	/// The current count starts at -1, which no list count can equal, so the first UpdatePatients
	/// call always builds the layout.
	/// </summary>
	private int m_releasedPatientsCount;
	private GLib.EntityIDPointer<GLib.Entity> m_character;
	
	// -----------------------------------------------------------------------

	// Methods -------------------------------------------------------------

	public void Init() {
		// The controller is added at runtime, so Init must run before anything that needs it.
		var segController = gameObject.AddComponent<SegmentedPanelController>();
		segController.Init();
		segController.SetSegmentCount(5);
		segController.UpdateSegments();
	}
	
	public void UpdatePatients(GLib.Entity character) {
		// The doctor is compared before being overwritten, so switching doctors forces a rebuild
		// even when the counts match.
		var charChanged = (m_character != character);
		m_character = character;

		// check if we need to update the layout
		var patientsData = Hospital.Instance.GetPatientsOfADoctor(m_character.GetEntity());
		// Both lists share one running segment index, current patients first. With 3 current and 2
		// released, for example, segments 0–2 are current and 3–4 are released.
		int segIndex = 0;
		if (m_currentPatientsCount != patientsData.m_currentPatients.Count ||
			m_releasedPatientsCount != patientsData.m_releasedPatients.Count ||
			charChanged) {
			// prepare layout
			m_allPatientsSegmentStatic.GetComponent<SegmentController>().SetLayout(patientsData.m_currentPatients.Count + patientsData.m_releasedPatients.Count, 2);

			// current patients
			for (int i = 0; i < patientsData.m_currentPatients.Count; i++) {
				// When a segment is out of range, segIndex still advances, so later items keep
				// their positions.
				if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segIndex)) {
					// A C# for loop shares one variable i across iterations, so each delegate
					// needs its own copy or every click would see the final value.
					var index = i;
					var button = m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(segIndex);
					if (button != null) {
						button.onClick.AddListener(delegate {
							// The list is fetched again at click time, so index refers to the
							// doctor's list as it stands then.
							var data = Hospital.Instance.GetPatientsOfADoctor(m_character.GetEntity());
							SelectPatient(data.m_currentPatients[index]);
						});
					}
				}
				segIndex++;
			}

			// released patients
			for (int i = 0; i < patientsData.m_releasedPatients.Count; i++) {
				if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segIndex)) {
					var index = i;
					var button = m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(segIndex);
					if (button != null) {
						button.onClick.AddListener(delegate {
							var data = Hospital.Instance.GetPatientsOfADoctor(m_character.GetEntity());
							SelectPatient(data.m_releasedPatients[index]);
						});
					}
				}
				segIndex++;
			}
		}

		// update data
		segIndex = 0;
		// Data refresh runs on every call, rebuild or not. Satisfaction is shown on a gauge with a
		// maximum of 100.
		for (int i = 0; i < patientsData.m_currentPatients.Count; i++) {
			if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segIndex)) {
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(segIndex).text = patientsData.m_currentPatients[i].GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segIndex).texture = PortraitManager.Instance.GetSlot(patientsData.m_currentPatients[i]).GetTexture();
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segIndex).color = Color.white;
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(segIndex).SetValues(patientsData.m_currentPatients[i].GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
				
				// tooltip
				if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segIndex).ShouldShowToolTip()) {
					TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData( patientsData.m_currentPatients[i] );
				}
			}
			segIndex++;
		}
		
		for (int i = 0; i < patientsData.m_releasedPatients.Count; i++) {
			if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().IsInRange(segIndex)) {
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Text>(segIndex).text = patientsData.m_releasedPatients[i].GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segIndex).texture = PortraitManager.Instance.GetSlot(patientsData.m_releasedPatients[i]).GetTexture();
				// Released patients get a gray portrait tint, while current patients get white.
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<RawImage>(segIndex).color = Color.gray;
				m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<GaugeIconsController>(segIndex).SetValues(patientsData.m_releasedPatients[i].GetComponent<MoodComponent>().GetTotalSatisfaction(), 100);
				
				// tooltip
				if (m_allPatientsSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segIndex).ShouldShowToolTip()) {
					TooltipManager.Instance.GetTooltipComponent<TooltipPatient>().UpdateData( patientsData.m_releasedPatients[i] );
				}
			}
			segIndex++;
		}
		
		// The counts are saved for the change test on the next call.
		m_currentPatientsCount = patientsData.m_currentPatients.Count;
		m_releasedPatientsCount = patientsData.m_releasedPatients.Count;
	}

	/// <summary>
	/// A null patient is ignored. Otherwise the parent CharacterPanelController is switched to the
	/// patient, then activated and brought to the front.
	/// </summary>
	private void SelectPatient(GLib.Entity patient) {
		// select character
		if (patient != null) {
			var windowManager = transform.parent.gameObject;
			// update reference
			windowManager.GetComponent<CharacterPanelController>().Character = patient;
			
			// open window
			windowManager.SetActive(true);
			
			// move to front
			windowManager.GetComponent<DraggablePanelController>().MoveToFront();
		}
	}
	
	// -----------------------------------------------------------------------
}
