// Stand-in for an outside UI line-graph component that can't be had here: a UI Graphic that keeps
// its Points (0..1 of its rect on each axis) and which of them are losses; nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

public class UILineRenderer : MaskableGraphic
{
    public Vector2[] Points = new Vector2[0];
    public bool[] m_negativeValue = new bool[0];

    public void SetCapacity(int capacity)
    {
        if (Points.Length != capacity) Points = new Vector2[capacity];
        if (m_negativeValue.Length != capacity) m_negativeValue = new bool[capacity];
    }
}
