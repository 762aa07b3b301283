/// <summary>
/// Segment spans passed to SegmentController.SetLayout in the five-unit patient panels: a wide left
/// segment, a narrow right one, or two halves beside the symptoms.
/// </summary>
public enum SegmentLayout
{
    SEGMENT_LAYOUT_RIGHT = 1,
    SEGMENT_LAYOUT_CENTER_RIGHT = 2,
    SEGMENT_LAYOUT_LEFT = 3,
}
