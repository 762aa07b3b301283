/*
 * Fills a patient's treatment panel from their ProcedureComponent: one segment lists treatments
 * for the patient's medical condition, a second lists planned, active, hospitalization and
 * finished treatments in that order. UpdateTreatments is called repeatedly; when any count differs
 * from the last call or either segment is dirty, it re-lays out both segments and attaches click
 * handlers that forward the clicked index to the delegates set through
 * SetDelegateOnRecommendedClicked and SetDelegateOnPlannedClicked. Each call then rewrites icons,
 * colours, tooltips and hover state for items in range, pulses active entries using accumulated
 * time, and caches the counts. The segments and a SegmentedPanelController must already be on the
 * object.
 */
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class TreatmentPanelController : MonoBehaviour
{
    public GameObject m_availableTreatmentsStaticSegment;
    public GameObject m_activeTreatmentsStaticSegment;

    /// <summary>
    /// Starts at -1 so the first UpdateTreatments call always sees a change, since a real count is
    /// never negative.
    /// </summary>
    int m_plannedTreatmentsCount = -1;
    int m_activeTreatmentsCount;
    int m_finishedTreatmentsCount;
    int m_recommendedTreatmentsCount;
    /// <summary>
    /// Receives the item's position within its segment.
    /// </summary>
    public delegate void TreatmentsPanelControllerDelegate(int index);
    TreatmentPanelController.TreatmentsPanelControllerDelegate m_delegateOnRecommendedClicked;
    TreatmentPanelController.TreatmentsPanelControllerDelegate m_delegateOnPlannedClicked;
    /// <summary>
    /// Accumulates frame time across calls to drive the pulsing of active treatment icons.
    /// </summary>
    double m_animationTime;

    public void Init()
    {
    }

    public void ResetPages()
    {
        // Nothing is reset when the available segment is not assigned; otherwise both segments go
        // back to their first page.
        if (m_availableTreatmentsStaticSegment != null)
        {
            m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().ResetPage();
            m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().ResetPage();
        }
    }

    public void UpdateTreatments(GLib.Entity patient)
    {
        m_animationTime += Time.deltaTime;

        ProcedureComponent procedureComponent = patient.GetComponent<ProcedureComponent>();
        int plannedCount = procedureComponent.m_state.m_procedureQueue.m_plannedTreatments.Count;
        int activeCount = procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates.Count;
        // Hospitalization takes one extra slot in the active list, drawn after the real active
        // treatments.
        activeCount += patient.GetComponent<HospitalizationComponent>().IsHospitalized() ? 1 : 0;
        int finishedCount = procedureComponent.m_state.m_procedureQueue.m_finishedTreatmentStates.Count;
        // The keys of this map are the treatments listed in the available segment, and each value
        // decides whether that treatment is offered.
        FakeMap<GameDBTreatment, ProcedureSceneAvailability> treatmentAvailabilities = procedureComponent.GetAllTreatmentsForMedicalCondition(patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition, true);
        int recommendedCount = treatmentAvailabilities.Count;

        // Rebuild when any count changed since the last call or a segment flagged itself dirty; a
        // treatment moving from planned to active changes both counts.
        if (plannedCount != m_plannedTreatmentsCount || activeCount != m_activeTreatmentsCount || finishedCount != m_finishedTreatmentsCount
            || recommendedCount != m_recommendedTreatmentsCount
            || m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty || m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty)
        {
            // Dirty flags are cleared before relayout so the next call rebuilds only on a new
            // change.
            m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty = false;
            m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_dirty = false;

            m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().SetLayout(recommendedCount, 2);
            // One layout covers all of the lower lists: 2 planned, 1 active plus hospitalization
            // and 3 finished give 7 items.
            m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetLayout(plannedCount + activeCount + finishedCount, 2);

            GetComponent<SegmentedPanelController>().UpdateSegments();

            // Only the first plannedCount items, the planned treatments, get click handlers in the
            // lower segment; active, hospitalization and finished entries get none.
            for (int index = 0; index < plannedCount; ++index)
            {
                // IsInRange gates every item access, since the segment may hold fewer items than
                // the lists.
                if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
                {
                    Button button = m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(index);
                    if (button != null)
                    {
                        // Copied per iteration so each handler reports its own index.
                        int indexForCallback = index;
                        button.onClick.AddListener(() =>
                        {
                            // The delegate is read at click time, so one set after the layout
                            // still receives clicks; with none set the click is ignored.
                            if (m_delegateOnPlannedClicked != null)
                            {
                                m_delegateOnPlannedClicked(indexForCallback);
                            }
                        });
                    }
                }
            }
            for (int index = 0; index < recommendedCount; ++index)
            {
                if (m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(index))
                {
                    Button button = m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Button>(index);
                    if (button != null)
                    {
                        int indexForCallback = index;
                        button.onClick.AddListener(() =>
                        {
                            if (m_delegateOnRecommendedClicked != null)
                            {
                                m_delegateOnRecommendedClicked(indexForCallback);
                            }
                        });
                    }
                }
            }
        }

        // localIndex counts every entry, including those out of range, so positions stay aligned
        // with the layout and with the indices given to click handlers.
        int localIndex = 0;

        // Update Available Treatments
        foreach (GameDBTreatment treatment in treatmentAvailabilities.m_keys)
        {
            if (m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(localIndex))
            {
                int index = 0;
                Color color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
                bool interactable = true;
                // Unavailable treatments are greyed and made non-interactive, and their tooltip
                // takes the availability from the component's m_treatmentAvailability map rather
                // than from this call's result.
                if (!ProcedureScene.IsProcedureAvailable(treatmentAvailabilities[treatment]))
                {
                    index = 0;
                    color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    interactable = false;

                    ShowUnavailableTreatmentTooltip(m_availableTreatmentsStaticSegment, treatment, localIndex, procedureComponent.m_treatmentAvailability[treatment]);
                }
                m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(localIndex, treatment.IconIndex + index,
                    interactable ? SegmentItemInteractivity.INTERACTIVE : SegmentItemInteractivity.DISABLED,
                    StringTable.GetInstance().GetLocalizedText(treatment), true);
                // Image 1 of the item is tinted; the same image is resized for pulsing in the
                // active loops.
                m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(localIndex, 1).color = color;

                // Available treatments get the tooltip reporting AVAILABLE.
                if(interactable)
                {
                    CheckTooltip(m_availableTreatmentsStaticSegment, treatment, localIndex);
                }

                UIManager.CheckHover(
                    m_availableTreatmentsStaticSegment,
                    localIndex,
                    SegmentItemInteractivity.INTERACTIVE
                );
            }
            ++localIndex;
        }

        // Reset once here: planned, active, hospitalization and finished share this counter so
        // they fill consecutive slots of the lower segment.
        localIndex = 0;
        // Update Planned Treatments
        foreach (GameDBPointer<GameDBTreatment> treatment in procedureComponent.m_state.m_procedureQueue.m_plannedTreatments)
        {
            if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(localIndex))
            {
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(localIndex, treatment.Entry.IconIndex,
                    SegmentItemInteractivity.INTERACTIVE,
                    StringTable.GetInstance().GetLocalizedText(treatment.Entry), true);
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(localIndex, 1).color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
                CheckTooltip(m_activeTreatmentsStaticSegment, treatment.Entry, localIndex);

                UIManager.CheckHover(
                    m_activeTreatmentsStaticSegment,
                    localIndex,
                    SegmentItemInteractivity.INTERACTIVE
                );
            }
            ++localIndex;
        }

        // Update Active Treatments
        foreach (TreatmentState treatmentState in procedureComponent.m_state.m_procedureQueue.m_activeTreatmentStates)
        {
            if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(localIndex))
            {
                // Pulse offset is sine times scale, truncated to int, then /2*2 drops it to an
                // even number toward zero: scale 10 and sine 0.75 give 7.5, then 7, then 6; sine
                // -0.75 gives -6. The icon thus oscillates around 60 for big segments or 30
                // otherwise.
                int size = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float)System.Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
                int fullsize = m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG ? 60 : 30;

                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(localIndex, 1).rectTransform.sizeDelta = new Vector3(fullsize + size, fullsize + size, 1.0f);

                // Active entries are disabled and drawn in the hazard colour.
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(localIndex, treatmentState.m_treatment.Entry.IconIndex,
                    SegmentItemInteractivity.DISABLED,
                    StringTable.GetInstance().GetLocalizedText(treatmentState.m_treatment.Entry), true);
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(localIndex, 1).color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
                CheckTooltip(m_activeTreatmentsStaticSegment, treatmentState.m_treatment.Entry, localIndex);
            }
            ++localIndex;
        }

        // Draw hospitalization as a treatment
        if (patient.GetComponent<HospitalizationComponent>().IsHospitalized())
        {
            // Hospitalization is drawn like an active treatment, pulsing and disabled, using the
            // hospitalization treatment entry.
            if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(localIndex))
            {
                int size = (int)(UISettings.Instance.ICON_PULSE_SCALE * (float) System.Math.Sin(m_animationTime * UISettings.Instance.ICON_PULSE_FREQUENCY)) / 2 * 2;
                int fullsize = m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().m_segmentSize == SegmentSize.BIG ? 60 : 30;

                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemComponent<Image>(localIndex, 1).rectTransform.sizeDelta = new Vector3(fullsize + size, fullsize + size, 1.0f);

                var hospitalizationTreatmentEntry = patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationTreatment.Entry;
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(localIndex, hospitalizationTreatmentEntry.IconIndex,
                    SegmentItemInteractivity.DISABLED,
                    StringTable.GetInstance().GetLocalizedText(hospitalizationTreatmentEntry), true);
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(localIndex, 1).color = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
                CheckTooltip(m_activeTreatmentsStaticSegment, hospitalizationTreatmentEntry, localIndex);
            }
            // Advanced only when hospitalized, matching the extra slot added to activeCount.
            ++localIndex;
        }

        // Update Finished Treatments
        foreach (TreatmentState treatmentState in procedureComponent.m_state.m_procedureQueue.m_finishedTreatmentStates)
        {
            if (m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().IsInRange(localIndex))
            {
                // Finished entries are disabled but keep the success colour.
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().SetItem(localIndex, treatmentState.m_treatment.Entry.IconIndex,
                    SegmentItemInteractivity.DISABLED,
                    StringTable.GetInstance().GetLocalizedText(treatmentState.m_treatment.Entry), true);
                m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().GetItemImageComponent(localIndex, 1).color = UISettings.Instance.TREATMENT_COLOR_SUCCESSFUL;
                CheckTooltip(m_activeTreatmentsStaticSegment, treatmentState.m_treatment.Entry, localIndex);
            }
            ++localIndex;
        }

        // Visibility is refreshed after every item has been written.
        m_availableTreatmentsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();
        m_activeTreatmentsStaticSegment.GetComponent<SegmentController>().UpdateVisibility();

        // Cached last so the next call compares against what was just drawn.
        m_plannedTreatmentsCount = plannedCount;
        m_activeTreatmentsCount = activeCount;
        m_finishedTreatmentsCount = finishedCount;
        m_recommendedTreatmentsCount = recommendedCount;
    }

    /// <summary>
    /// Reports the treatment as AVAILABLE; unavailable ones go through
    /// ShowUnavailableTreatmentTooltip instead.
    /// </summary>
    public void CheckTooltip(GameObject treatmentObject, GameDBTreatment treatment, int index)
    {
        if (treatmentObject.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipTreatment>().UpdateData(treatment, ProcedureSceneAvailability.AVAILABLE);
        }
    }

    /// <summary>
    /// Like CheckTooltip but passes the given availability through to the tooltip.
    /// </summary>
    public void ShowUnavailableTreatmentTooltip(GameObject treatmentType, GameDBTreatment treatment, int index, ProcedureSceneAvailability availability)
    {
        if (treatmentType.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(index).ShouldShowToolTip())
        {
            TooltipManager.Instance.GetTooltipComponent<TooltipTreatment>().UpdateData(treatment, availability);
        }
    }

    /// <summary>
    /// Replaces any earlier delegate; passing null makes clicks on available treatments do nothing.
    /// </summary>
    public void SetDelegateOnRecommendedClicked(TreatmentPanelController.TreatmentsPanelControllerDelegate delegateOnClicked)
    {
        m_delegateOnRecommendedClicked = delegateOnClicked;
    }

    /// <summary>
    /// Replaces any earlier delegate; passing null makes clicks on planned treatments do nothing.
    /// </summary>
    public void SetDelegateOnPlannedClicked(TreatmentPanelController.TreatmentsPanelControllerDelegate delegateOnClicked)
    {
        m_delegateOnPlannedClicked = delegateOnClicked;
    }
}
