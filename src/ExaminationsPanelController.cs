/*
 * Fills two segments of a patient's examination panel: recommended examinations, drawn only while
 * the condition has hidden symptoms, and one combined list of planned, running, lab and finished
 * examinations. Init adds the five-segment panel controller and must run before
 * UpdateExaminations, which depends on it. UpdateExaminations is called repeatedly. It re-lays out
 * segments and attaches button listeners only when a queue count, the recommended count or a dirty
 * flag has changed. On every call it refreshes icons, colours, tooltips and a sine pulse on
 * in-progress items. Clicks on recommended and planned items go by index to the two delegates.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;
using System.Collections.Generic;

public class ExaminationsPanelController : MonoBehaviour
{
    public GameObject m_availableExaminationsStaticSegment;
    public GameObject m_activeExaminationsStaticSegment;

    /// <summary>
    /// Counts saved at the end of the previous UpdateExaminations call. Planned starts at -1, which
    /// no count can equal, so the first call always rebuilds.
    /// </summary>
    int m_plannedExaminationsCount = -1;
    int m_activeExaminationsCount;
    int m_finishedExaminationsCount;
    int m_recommendedExaminationsCount;

    public delegate void ExaminationsPanelControllerDelegate(int index);
    ExaminationsPanelControllerDelegate m_delegateOnRecommendedClicked;
    ExaminationsPanelControllerDelegate m_delegateOnPlannedClicked;

    /// <summary>
    /// Accumulated time that drives the pulse of running examinations. It advances only while
    /// UpdateExaminations is being called.
    /// </summary>
    double m_animationTime;

    /// <summary>
    /// Unlike Awake in the diagnosis panel, this does not call UpdateSegments; the first rebuild in
    /// UpdateExaminations does that.
    /// </summary>
    public void Init()
    {
        var segmentedPanel = gameObject.AddComponent<SegmentedPanelController>();
        segmentedPanel.Init();
        segmentedPanel.SetSegmentCount(5);
    }

    public void ResetPages()
    {
        // Only the available segment is null-checked, so the active segment must be assigned
        // whenever it is.
        if (m_availableExaminationsStaticSegment != null)
        {
            m_availableExaminationsStaticSegment.GetComponent<SegmentController>().ResetPage();
            m_activeExaminationsStaticSegment.GetComponent<SegmentController>().ResetPage();
        }
    }

    public void UpdateExaminations(GLib.Entity patient)
    {
        // Adds one frame's deltaTime, which assumes exactly one call per frame for the pulse speed
        // to stay steady.
        m_animationTime += Time.deltaTime;

        ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();

        BehaviorPatient patientComponent = patient.GetComponent<BehaviorPatient>();

        // The patient's flag requests one recomputation of the examination data, and it is cleared
        // right after so this runs once per request.
        if (patientComponent.m_examinationsDirty)
        {
            procedureComponent.UpdateAllExaminationsForMedicalCondition(
                patientComponent.m_state.m_medicalCondition,
                8);
            patientComponent.m_examinationsDirty = false;
        }

        int plannedExaminationsCount = procedureComponent.m_state.m_procedureQueue.m_plannedExaminations.Count;
        // A running examination counts as one extra active item. For example, 2 lab procedures
        // plus a running examination give 3.
        int activeExaminationsCount = procedureComponent.m_state.m_procedureQueue.m_labProcedures.Count +
            (procedureComponent.m_state.m_procedureQueue.m_activeExamination != null ? 1 : 0);
        int finishedExaminationsCount = procedureComponent.m_state.m_procedureQueue.m_finishedExaminations.Count;
        int recommendedExaminationsCount = 0;

        List<GameDBExamination> sortedNecessaryExaminations = null;
        FakeMap<GameDBExamination, ProcedureSceneAvailability> examinationAvailability =
            procedureComponent.m_examinationAvailability;

        // With no hidden symptoms the recommended count stays 0 and the segment is laid out empty.
        // The boolean passed is true once a final diagnosis exists.
        if (patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetNumberOfHiddenSymptoms() > 0)
        {
            sortedNecessaryExaminations = procedureComponent.GetAllExaminationsForMedicalCondition(
                patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_diagnosedMedicalCondition != null);
            recommendedExaminationsCount = sortedNecessaryExaminations.Count;
        }

        // Availability changes are included, so an examination becoming unavailable triggers a
        // rebuild even when no count changes.
        if (plannedExaminationsCount != m_plannedExaminationsCount ||
            activeExaminationsCount != m_activeExaminationsCount ||
            finishedExaminationsCount != m_finishedExaminationsCount ||
            recommendedExaminationsCount != m_recommendedExaminationsCount ||
            m_availableExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty ||
            m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty ||
            patient.GetComponent<ProcedureComponent>().m_examinationAvailabilityDirty)
        {
            m_availableExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty = false;
            m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_dirty = false;
            patient.GetComponent<ProcedureComponent>().m_examinationAvailabilityDirty = false;

            m_availableExaminationsStaticSegment.GetComponent<SegmentController>().SetLayout(
                recommendedExaminationsCount,
                (int)(SegmentLayout.SEGMENT_LAYOUT_CENTER_RIGHT));
            // Holds every queue in one list. For example, 2 planned, 2 active and 3 finished give
            // 7 items.
            m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetLayout(
                plannedExaminationsCount + activeExaminationsCount + finishedExaminationsCount,
                (int)(SegmentLayout.SEGMENT_LAYOUT_CENTER_RIGHT));

            gameObject.GetComponent<SegmentedPanelController>().UpdateSegments();

            // Repeats the same update call as the dirty branch above whenever the recommended
            // count differs from the previous call.
            if (recommendedExaminationsCount != m_recommendedExaminationsCount)
            {
                procedureComponent.UpdateAllExaminationsForMedicalCondition(
                    patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition,
                    8);
            }

            for (int recommendedExaminationIndex = 0; recommendedExaminationIndex < recommendedExaminationsCount; recommendedExaminationIndex++)
            {
                if (m_availableExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(recommendedExaminationIndex))
                {
                    Button recommendedButton = m_availableExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(recommendedExaminationIndex);
                    if (recommendedButton != null)
                    {
                        // Copied so each closure keeps its own index rather than the shared loop
                        // variable.
                        int indexForCallback = recommendedExaminationIndex;
                        recommendedButton.onClick.AddListener(delegate() 
                        { 
                            if (m_delegateOnRecommendedClicked != null)
                            {
                                m_delegateOnRecommendedClicked(indexForCallback);
                            }
                        }
                        ); 
                    }
                }
            }

            // Only the first plannedExaminationsCount positions get listeners, so the callback
            // index equals the index in m_plannedExaminations. The running, lab and finished items
            // after them receive no click handler.
            for (int plannedExaminationIndex = 0; plannedExaminationIndex < plannedExaminationsCount; plannedExaminationIndex++)
            {
                if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(plannedExaminationIndex))
                {
                    Button activeButton = m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(plannedExaminationIndex);
                    if (activeButton != null)
                    {
                        int indexForCallback = plannedExaminationIndex;
                        activeButton.onClick.AddListener(delegate()
                            {
                                if (m_delegateOnPlannedClicked != null)
                                {
                                    m_delegateOnPlannedClicked(indexForCallback);
                                }
                            }
                        );
                    }
                }
            }
        }

        int index = 0;
        if (sortedNecessaryExaminations != null)
        {
            // Items follow the key order of the availability map. The index is advanced even for
            // off-page items so that every examination keeps its absolute position.
            foreach (GameDBExamination examination in examinationAvailability.m_keys)
            {
                if (m_availableExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
                {
                    int iconDiv = 0;
                    Color color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                    bool interactable = true;

                    // An unavailable examination is shown grey and disabled, and its tooltip
                    // receives the real availability reason. Available ones fall through to
                    // CheckTooltip, which always reports AVAILABLE.
                    if (!ProcedureScene.IsProcedureAvailable(examinationAvailability[examination]))
                    {
                        iconDiv = 0;
                        color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                        interactable = false;
                        UnavailableTooltip(m_availableExaminationsStaticSegment, examination, index, procedureComponent.m_examinationAvailability[examination]);

                    }

                    m_availableExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(index,
                        examination.IconIndex + iconDiv,
                        interactable ? SegmentItemInteractivity.INTERACTIVE : SegmentItemInteractivity.DISABLED,
                        StringTable.GetInstance().GetLocalizedText(examination),
                        true);

                    m_availableExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index, 1).color = color;

                    if (interactable)
                    {
                        CheckTooltip(m_availableExaminationsStaticSegment, examination, index);
                    }
                    UIManager.CheckHover(m_availableExaminationsStaticSegment, index, SegmentItemInteractivity.INTERACTIVE);
                }
                index++;
            }
        }

        // The active segment is filled in the order planned, running, lab, finished, one index per
        // item, which matches the total passed to SetLayout.
        index = 0;
        
        foreach (GameDBPointer<GameDBExamination> examination in procedureComponent.m_state.m_procedureQueue.m_plannedExaminations)
        {
            if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
            {
                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(
                    index,
                    examination.Entry.IconIndex,
                    SegmentItemInteractivity.INTERACTIVE,
                    StringTable.GetInstance().GetLocalizedText(examination.Entry),
                    true);

                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index, 1).color =
                    UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;

                CheckTooltip(m_activeExaminationsStaticSegment, examination.Entry, index);
                UIManager.CheckHover(m_activeExaminationsStaticSegment, index, SegmentItemInteractivity.INTERACTIVE);
            }
            index++;
        }

        if (procedureComponent.m_state.m_procedureQueue.m_activeExamination != null)
        {
            if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
            {
                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(
                    index,
                    procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry.IconIndex,
                    SegmentItemInteractivity.DISABLED,
                    StringTable.GetInstance().GetLocalizedText(procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry),
                    true);

                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index, 1).color =
                    UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;

                // Integer division by 2 and multiplication by 2 round toward zero to an even
                // number. With a scale of 10 and a sine of 0.75, 7.5 becomes 7 and then 6; a sine
                // of -0.75 gives -6.
                int pulseExtra = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float)System.Math.Sin(m_animationTime * 
                    UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;

                // The base icon size is 60 for BIG segments and 30 otherwise. With a pulse of 6, a
                // big icon becomes 66 by 66.
                int activeIconSize = m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG ? 60 : 30;

                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(index, 1).rectTransform.sizeDelta = 
                    new Vector3(activeIconSize + pulseExtra, activeIconSize + pulseExtra, 1.0f);

                CheckTooltip(m_activeExaminationsStaticSegment, procedureComponent.m_state.m_procedureQueue.m_activeExamination.Entry, index);
            }
            index++;
        }

        procedureComponent.CheckLabProcedures();

        foreach (EntityIDPointer<LabProcedure> procedure in procedureComponent.m_state.m_procedureQueue.m_labProcedures)
        {
            if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
            {
                // Lab items show the examination named by LabTestingExaminationRef, not the
                // examination that created the procedure.
                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(
                    index,
                    procedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry.IconIndex,
                    SegmentItemInteractivity.DISABLED,
                    StringTable.GetInstance().GetLocalizedText(procedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry),
                    true);

                int pulseExtra = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float)System.Math.Sin(m_animationTime *
                    UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;

                int activeIconSize = m_activeExaminationsStaticSegment.GetComponent<SegmentController>().m_segmentSize ==
                    SegmentSize.BIG ? 60 : 30;

                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(index, 1).rectTransform.sizeDelta =
                    new Vector3(activeIconSize + pulseExtra, activeIconSize + pulseExtra, 1.0f);

                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index, 1).color =
                    UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;

                CheckTooltip(m_activeExaminationsStaticSegment, 
                    procedure.GetEntity().m_state.m_examination.Entry.LabTestingExaminationRef.Entry, index);
            }
            index++;
        }

        foreach (ExaminationState examination in procedureComponent.m_state.m_procedureQueue.m_finishedExaminations)
        {
            if (m_activeExaminationsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
            {
                m_activeExaminationsStaticSegment.GetComponent<SegmentController>().SetItem(
                    index,
                    examination.m_examination.Entry.IconIndex,
                    SegmentItemInteractivity.DISABLED,
                    StringTable.GetInstance().GetLocalizedText(examination.m_examination.Entry),
                    true);

                Image iconImage = m_activeExaminationsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(index, 1);
                if (iconImage != null)
                {
                    // A finished examination is drawn as successful only if it uncovered at least
                    // one symptom; otherwise it is grey.
                    if (examination.m_discoveredSymptoms > 0)
                    {
                        iconImage.color = UISettings.Instance.EXAMINATION_COLOR_SUCCESSFUL;
                    }
                    else
                    {
                        iconImage.color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    }
                }

                CheckTooltip(m_activeExaminationsStaticSegment, examination.m_examination.Entry, index);
            }
            index++;
        }

        // Called after all items are set, on every call, not only after a rebuild.
        m_availableExaminationsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();
        m_activeExaminationsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();

        // Saved for the change test on the next call.
        m_plannedExaminationsCount = plannedExaminationsCount;
        m_activeExaminationsCount = activeExaminationsCount;
        m_finishedExaminationsCount = finishedExaminationsCount;
        m_recommendedExaminationsCount = recommendedExaminationsCount;
    }

    /// <summary>
    /// The first argument is the segment object that holds the item. The tooltip always receives
    /// AVAILABLE, so it is not used for unavailable items.
    /// </summary>
    public void CheckTooltip(GameObject examinationType, GameDBExamination examination, int index)
    {
        if (examinationType.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipExamination>().UpdateData(examination, ProcedureSceneAvailability.AVAILABLE);
        }
    }

    /// <summary>
    /// Like CheckTooltip, but passes the actual availability so the tooltip can explain why the
    /// examination cannot be chosen.
    /// </summary>
    public void UnavailableTooltip(GameObject examinationType, GameDBExamination examination, int index, ProcedureSceneAvailability availability)
    {
        if (examinationType.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipExamination>().UpdateData(examination, availability);
        }
    }

    /// <summary>
    /// Replaces any earlier delegate; with null, clicks on recommended items are ignored.
    /// </summary>
    public void SetDelegateOnRecommendedClicked(ExaminationsPanelControllerDelegate delegateOnClicked)
    {
        m_delegateOnRecommendedClicked = delegateOnClicked;
    }

    public void SetDelegateOnPlannedClicked(ExaminationsPanelControllerDelegate delegateOnClicked)
    {
        // Receives the index into m_plannedExaminations of the clicked planned examination.
        m_delegateOnPlannedClicked = delegateOnClicked;
    }
}
