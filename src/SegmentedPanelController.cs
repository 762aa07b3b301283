/*
 * Lays out a row of segment panels that share a fixed total number of span units. Segments are
 * made through CreateSegmentPanel, which also registers them. UpdateSegments then gives each one a
 * span: fixed segments keep their own, dynamic ones share the remaining units in proportion to
 * their item counts, and tiny shares are forced to one unit. The last segment absorbs rounding so
 * that all spans add up to the segment count, and each panel is placed left to right using
 * UISettings spacing. Init must run before any segment is added, because it creates the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class SegmentedPanelController : MonoBehaviour
{
    /// <summary>
    /// Kept in creation order. That order is the left-to-right layout order, and the last entry
    /// absorbs rounding.
    /// </summary>
    public List<GameObject> m_segments;
    /// <summary>
    /// Total span units across the panel, set by SetSegmentCount before UpdateSegments runs.
    /// </summary>
    private int m_segmentCount;
    /// <summary>
    /// Span units left over for dynamic segments. Steps 1 and 3 of UpdateSegments recompute it from
    /// scratch.
    /// </summary>
    private int m_dynamicSegmentCount;

    public void Init()
    {
        // Calling this again replaces the list, so earlier segments drop out of layout while their
        // objects stay in the scene.
        m_segments = new List<GameObject>();
    }

    public void SetSegmentCount(int segmentCount)
    {
        m_segmentCount = segmentCount;
    }

    public void AddSegment(GameObject segmentObject)
    {
        m_segments.Add(segmentObject);
    }

    public void UpdateSegments()
    {
        // Correct the span based on the item count

        // 1. Update and calculate count of fixed sizes span and count of dynamic width
        m_dynamicSegmentCount = m_segmentCount;
        var totalItemCount = 0;
        foreach (var segmentObj in m_segments)
        {
            var segmentController = segmentObj.GetComponent<SegmentController>();
            if (segmentController.IsFixed())
            {
                m_dynamicSegmentCount -= segmentController.m_segmentSpan;
            }
            else
            {
                // Clearing the flag makes step 2 reconsider every dynamic segment on each call.
                segmentController.m_isForcedToOne = false;
                totalItemCount += segmentController.m_itemCount;
            }
        }

        // 2. Update the segment span of dynamic width
        foreach (var segmentObj in m_segments)
        {
            var segmentController = segmentObj.GetComponent<SegmentController>();
            if (!segmentController.IsFixed() && !segmentController.m_isForcedToOne)
            {
                if (totalItemCount == 0)
                {
                    // With no items in any dynamic segment, each dynamic segment gets a single
                    // unit.
                    segmentController.m_segmentSpan = 1;
                }
                else
                {
                    // Integer division truncates. For example, 3 items out of 10 with 8 free units
                    // gives 24 / 10 = 2.
                    segmentController.m_segmentSpan = segmentController.m_itemCount * m_dynamicSegmentCount /
                                                      totalItemCount;
                    // Edge case: if it is zero we still need to display something, so let's force it to one Segment
                    segmentController.m_isForcedToOne = segmentController.m_segmentSpan == 0 ||
                                                        segmentController.m_itemCount <= 1;
                    // Forced segments leave the proportional pool and count as one-unit segments
                    // in step 3. A segment holding one item is forced even when its share would be
                    // larger.
                    if (segmentController.m_isForcedToOne)
                    {
                        segmentController.m_segmentSpan = 1;
                    }
                }
            }
        }

        // 3. Update the total number of segments, and the remaining segments span
        totalItemCount = 0;
        // Forced segments have now taken one unit each, so the free units are recounted and only
        // the remaining dynamic segments share them.
        m_dynamicSegmentCount = m_segmentCount;
        foreach (var segmentObj in m_segments)
        {
            var segmentController = segmentObj.GetComponent<SegmentController>();
            if (segmentController.IsFixed() || segmentController.m_isForcedToOne)
            {
                m_dynamicSegmentCount -= segmentController.m_segmentSpan;
            }
            else
            {
                totalItemCount += segmentController.m_itemCount;
            }
        }

        // 4. Display all the segments pannels
        var spanOffset = 0;
        foreach (var segmentObj in m_segments)
        {
            var segmentController = segmentObj.GetComponent<SegmentController>();
            // Forced segments skip both branches below and keep this default of one unit.
            var spanSize = 1;
            if (!segmentController.IsFixed() && !segmentController.m_isForcedToOne)
            {
                // Adding 0.49 before truncating rounds to the nearest unit, with exact halves
                // going down: a share of 2.5 becomes 2, and 2.51 becomes 3.
                spanSize = (int) (0.49f + ((float) segmentController.m_itemCount * (float) m_dynamicSegmentCount /
                                           (float) totalItemCount));
            }
            else if (segmentController.IsFixed())
            {
                spanSize = segmentController.m_segmentSpan;
            }

            // Keeps at least one unit even when rounding gives zero.
            spanSize = Mathf.Max(spanSize, 1);
            segmentController.m_segmentSpan = spanSize;
            // This compares the object reference with the final list entry. By this point every
            // earlier span has been written, so the sum below uses each segment's final span.
            if (segmentObj == m_segments[m_segments.Count - 1])
            {
                var totalSpans = 0;
                foreach (var anotherSegmentObj in m_segments)
                {
                    totalSpans += anotherSegmentObj.GetComponent<SegmentController>().m_segmentSpan;
                }

                // For example, with a count of 12, spans summing to 11 give the last segment one
                // extra unit, and a sum of 13 takes one away.
                segmentController.m_segmentSpan += (m_segmentCount - totalSpans);
                spanSize = segmentController.m_segmentSpan;
            }

            segmentController.SetLayout(segmentController.m_itemCount, spanSize);

            // Correct Layout
            segmentObj.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
            segmentObj.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
            segmentObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                UISettings.Instance.SEGMENTED_PANEL_LEFT_BORDER + UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING *
                spanOffset + UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING / 2 * segmentController.m_segmentSpan,
                -UISettings.Instance.SEGMENTED_PANEL_SEGMENT_HEIGHT / 2f);
            segmentObj.GetComponent<RectTransform>().sizeDelta = new Vector2(
                UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING * segmentController.m_segmentSpan,
                UISettings.Instance.SEGMENTED_PANEL_SEGMENT_HEIGHT);

            // Running total of units to the left of the next segment.
            spanOffset += segmentController.m_segmentSpan;
        }
    }

    public GameObject CreateSegmentPanel(string segmentName, string locTextDatabaseID, GameObject parent,
        SegmentResizing isFixed, SegmentPanelType withSeparator,
        SegmentItemType segmentItemType = SegmentItemType.AUTOMATICALLY_RESIZED)
    {
        // Picks the separator or plain panel prefab and parents it without keeping its world
        // position. It then attaches a new SegmentController, which starts at one item over one
        // unit until UpdateSegments sets the real span.
        var segment =
            (GameObject) Instantiate(withSeparator == SegmentPanelType.LEFT_SEPARATOR
                ? StreamingAssetManager.GetInstance().m_segmentPanelWithSeparatorPrefab
                : StreamingAssetManager.GetInstance().m_segmentPanelNoSeparatorPrefab);
        segment.transform.SetParent(parent.transform, false);
        segment.AddComponent<SegmentController>().Init(segmentItemType, locTextDatabaseID);
        segment.GetComponent<SegmentController>().m_segmentResizing = isFixed;
        segment.GetComponent<SegmentController>().SetLayout(1, 1);
        AddSegment(segment);
        return segment;
    }

    /// <summary>
    /// Works like the overload above, except that the given content object is passed to the segment
    /// controller before the first layout.
    /// </summary>
    public GameObject CreateSegmentPanel(string segmentName, string locTextDatabaseID, GameObject parent,
        GameObject specificContent, SegmentResizing isFixed, SegmentPanelType withSeparator,
        SegmentItemType segmentItemType = SegmentItemType.AUTOMATICALLY_RESIZED)
    {
        var segment =
            (GameObject) Instantiate(withSeparator == SegmentPanelType.LEFT_SEPARATOR
                ? StreamingAssetManager.GetInstance().m_segmentPanelWithSeparatorPrefab
                : StreamingAssetManager.GetInstance().m_segmentPanelNoSeparatorPrefab);
        segment.transform.SetParent(parent.transform, false);
        segment.AddComponent<SegmentController>().Init(segmentItemType, locTextDatabaseID);
        segment.GetComponent<SegmentController>().m_segmentResizing = isFixed;
        segment.GetComponent<SegmentController>().SetContent(specificContent);
        segment.GetComponent<SegmentController>().SetLayout(1, 1);
        AddSegment(segment);
        return segment;
    }
}
