// Stand-in for an outside UI line-graph component that can't be had here: a UI Graphic that turns
// its Points (0..1 of its rect on each axis) into line quads, kept in m_vertices/m_colors when it
// is set dirty. Points flagged in m_negativeValue end segments in m_negativeColor.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UILineRenderer : MaskableGraphic
{
    public Vector2[] Points = new Vector2[0];
    public bool[] m_negativeValue = new bool[0];

    // Line width in rect units, and the colour of a segment that ends in a loss.
    public float m_lineThickness = 2;
    public Color m_negativeColor = Color.red;

    // Four corners per segment.
    public readonly List<Vector2> m_vertices = new List<Vector2>();
    public readonly List<Color> m_colors = new List<Color>();

    public void SetCapacity(int capacity)
    {
        if (Points.Length != capacity) Points = new Vector2[capacity];
        if (m_negativeValue.Length != capacity) m_negativeValue = new bool[capacity];
    }

    public override void SetAllDirty()
    {
        base.SetAllDirty();
        m_vertices.Clear();
        m_colors.Clear();

        Rect rect = rectTransform != null ? rectTransform.rect : new Rect(0, 0, 1, 1);
        for (int i = 0; i + 1 < Points.Length; i++)
        {
            Vector2 start = new Vector2(rect.x + Points[i].x * rect.width, rect.y + Points[i].y * rect.height);
            Vector2 end = new Vector2(rect.x + Points[i + 1].x * rect.width, rect.y + Points[i + 1].y * rect.height);
            Vector2 direction = (end - start).normalized;
            Vector2 offset = new Vector2(-direction.y, direction.x) * (m_lineThickness / 2);
            Color segmentColor = i + 1 < m_negativeValue.Length && m_negativeValue[i + 1] ? m_negativeColor : color;

            m_vertices.Add(start - offset);
            m_vertices.Add(start + offset);
            m_vertices.Add(end + offset);
            m_vertices.Add(end - offset);
            for (int c = 0; c < 4; c++) m_colors.Add(segmentColor);
        }
    }
}
