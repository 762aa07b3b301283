/*
 * Deactivates its own GameObject when Awake runs, so it starts hidden.
 */
using UnityEngine;

public class HideOnAwakeController : MonoBehaviour {
    public HideOnAwakeController()
    {
    }

    public void Awake()
    {
        gameObject.SetActive(false);
    }
}
