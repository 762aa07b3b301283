/*
 * Draws a medical condition's symptoms as a paged row of icon segments and animates their sizes.
 * Each UpdateSymptoms call advances a shared animation clock. It rebuilds the layout only when the
 * hidden or visible symptom counts change or the segment controller is marked dirty. It then puts
 * one summary item for all hidden symptoms in slot 0 and fills the following slots with visible,
 * spawned symptoms and their tooltips.
 */
using UnityEngine;
using Solrelix;
using UnityEngine.UI;
using System;

public class SymptomsPanelController : MonoBehaviour {

	private int m_activeSymptomCount = 0; // This is necessary to avoid unnecessary recreation of the panel (when the symptoms are not changing)
	private int m_hiddenSymptomCount = 0;

	private double m_animationTime = 0;

	public void Init() {
		GetComponent<SegmentController>().UpdatePageText();
	}

	public void ResetPages(){
		GetComponent<SegmentController>().ResetPage();
	}
	
	public void UpdateSymptoms(Solrelix.MedicalCondition medicalCondition) {
		m_animationTime += Time.deltaTime;
		int hiddenSymptomNum = medicalCondition.GetNumberOfHiddenSymptoms();
		int notHiddenSymptomNum = medicalCondition.GetSpawnedSymptomCount() - hiddenSymptomNum;

		SegmentController segmentController = GetComponent<SegmentController>();

		if(hiddenSymptomNum != m_hiddenSymptomCount || notHiddenSymptomNum != m_activeSymptomCount || segmentController.m_dirty){
            // One extra item holds the hidden-symptom summary, so 4 visible and 2 hidden symptoms
            // give a layout of 5 items.
            segmentController.SetLayout(notHiddenSymptomNum + (hiddenSymptomNum > 0 ? 1 : 0), 3);
            segmentController.m_dirty = false;
		}

		int segmentItemIterator = 0;

		if (hiddenSymptomNum > 0) {
            if(GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(0).ShouldShowToolTip()){
                TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText("TOOLTIP_HIDDEN_SYMPTOMS");
            }
            // The message key is chosen by count: 1, 2 to 4, or 5 and more.
            string hiddenSymptomMessage = StringTable.GetInstance ().GetLocalizedText (hiddenSymptomNum == 1 ? "HIDDEN_SYMPTOM_1" : (hiddenSymptomNum < 5 ? "HIDDEN_SYMPTOM_2_TO_4" : "HIDDEN_SYMPTOM_5_OR_MORE"));
            GetComponent<SegmentController>().SetItem(0, IconManager.ICON_HIDDEN_SYMPTOM, SegmentItemInteractivity.DISABLED, hiddenSymptomNum + " " + hiddenSymptomMessage, true);
            GetComponent<SegmentController>().GetItemImageComponent(segmentItemIterator, 1).color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
			// The base icon size is 60 for BIG segments and 30 otherwise.
			int baseSize = GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG ? 60 : 30;
			int extraSize = 0;
			if(medicalCondition.HasCriticalHiddenSymptom()){
				// The hidden icon pulses only if a hidden symptom is critical. The (int)/2*2 step
				// truncates toward zero to an even whole number, so 7.9 becomes 6 and -5.5 becomes
				// -4.
				extraSize = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY))/2*2;
			}
			GetComponent<SegmentController>().GetItemComponent<Image>(segmentItemIterator, 1).rectTransform.sizeDelta = new Vector3(baseSize+extraSize, baseSize+extraSize, 1.0f);
			segmentItemIterator++;
		}

		int iterator = 0;
		foreach (Symptom symptom in medicalCondition.m_symptoms) {
			// Symptoms beyond m_displayedItemCount are skipped, although notHiddenSymptomNum still
			// counts them.
			if(!symptom.m_hidden && symptom.m_spawned && segmentItemIterator < GetComponent<SegmentController>().m_displayedItemCount) {
				Color color 				= symptom.GetColor();
				string hazardLocID 		    = symptom.GetHazardLocalizationID();
				string mobilityLocID 		= symptom.GetMobilityLocalizationID();
				int hazardIconID 			= symptom.GetHazardIcon();
				GetComponent<SegmentController>().SetItem(segmentItemIterator, symptom.m_symptom.Entry.IconIndex, SegmentItemInteractivity.DISABLED, StringTable.GetInstance().GetLocalizedText(symptom.m_symptom.Entry), color);
                if(GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segmentItemIterator).ShouldShowToolTip()){
                    // iterator counts only the visible, spawned symptoms drawn so far and is the
                    // index passed to GetNonHiddenSymptom.
                    TooltipManager.Instance.GetTooltipComponent<TooltipSymptom>().UpdateData(medicalCondition.GetNonHiddenSymptom(iterator).m_symptom.Entry, hazardIconID, hazardLocID, mobilityLocID, !symptom.m_active, symptom.m_killedPatient, color);
				}
                int bas = GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG ? 60 : 30;
                int xtra = 0;
				// A newly active symptom swells once as sin(π t / T) over its first T =
				// ICON_PULSE_TIME_NEW seconds, peaking at T/2 and returning to zero at T.
				if(symptom.m_active && symptom.m_displayedTime < UISettings.Instance.ICON_PULSE_TIME_NEW){
					xtra = (int)(UISettings.Instance.ICON_PULSE_SCALE_NEW * (float)Math.Sin(3.14f*symptom.m_displayedTime/UISettings.Instance.ICON_PULSE_TIME_NEW))/2*2;
				} else {
					// After that, an active symptom with a collapse trigger, or one from a
					// collapse or surgery, pulses continuously on the shared clock. Any other
					// active symptom gets a second, half-size swell between 2T and 3T.
					if(symptom.m_active && (symptom.m_collapseTriggerTimeHours > 0.0f || symptom.m_fromCollapse || symptom.m_fromSurgery)){
						xtra = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float)Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY))/2*2;
					} else if(symptom.m_active && symptom.m_displayedTime > UISettings.Instance.ICON_PULSE_TIME_NEW*2.0f && symptom.m_displayedTime < UISettings.Instance.ICON_PULSE_TIME_NEW*3.0f) {
    					xtra = (int)((UISettings.Instance.ICON_PULSE_SCALE_NEW/2) * (float)Math.Sin(3.14f*(symptom.m_displayedTime - 2*UISettings.Instance.ICON_PULSE_TIME_NEW)/UISettings.Instance.ICON_PULSE_TIME_NEW))/2*2;
					}
				}
				// Displayed time advances only while the symptom is actually drawn.
				symptom.m_displayedTime += Time.deltaTime;
				GetComponent<SegmentController>().GetItemComponent<Image>(segmentItemIterator, 1).rectTransform.sizeDelta = new Vector3(bas+ xtra, bas + xtra, 1f);
				iterator++;
				segmentItemIterator++;
			}
		}
        GetComponent<SegmentController>().UpdateVisibility();
        // Storing the counts here lets the next call skip SetLayout when nothing has changed.
        m_activeSymptomCount = notHiddenSymptomNum;
		m_hiddenSymptomCount = hiddenSymptomNum;
	}
}
