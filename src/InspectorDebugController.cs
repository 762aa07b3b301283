/*
 * Starts the parent ScrollRect at the top-left, then clamps its vertical scroll position to 0–1
 * every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class InspectorDebugController : MonoBehaviour
{
    private void Start()
    {

        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition=new Vector2(0,1);
    }

    private void Update()
    {
        // Also forces horizontal back to 0; for example, y 1.2 becomes 1 and y -0.3 becomes 0.
        gameObject.GetComponentInParent<ScrollRect>().normalizedPosition = new Vector2(0, System.Math.Max(System.Math.Min(gameObject.GetComponentInParent<ScrollRect>().normalizedPosition.y, 1f), 0f));
    }
}
