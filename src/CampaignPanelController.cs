using UnityEngine;

public class CampaignPanelController : MonoBehaviour {

    /// <summary>
    /// Level buttons assigned in the inspector; nothing in this class reads them.
    /// </summary>
    public GameObject[] m_levelButtons;

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	}
}
