/*
 * Fills a room list item's icon and label from the database entry named by m_roomDatabaseID. It
 * waits in Update until the database is loaded and streaming assets are ready, then does this
 * once.
 */
using UnityEngine;
using Solrelix;
using GLib;
using UnityEngine.UI;

public class RoomItemController : MonoBehaviour
{
    public string m_roomDatabaseID;
    public GameObject m_icon;
    public GameObject m_text;

    /// <summary>
    /// Set after the first successful fill so the lookup is not repeated every frame.
    /// </summary>
    private bool m_initialized = false;
	
	// Update is called once per frame
	void Update()
    {
        if( Database.Instance.Loaded && StreamingAssetManager.GetInstance().IsReady() && !m_initialized )
        {
            GameDBRoomType roomType = Database.Instance.GetEntry< GameDBRoomType >( m_roomDatabaseID );
            m_icon.GetComponent< IconController >().SetIcon( roomType.IconIndex );
            m_text.GetComponent< Text >().text = StringTable.GetInstance().GetLocalizedText( m_roomDatabaseID );
            m_initialized = true;
        }
    }
}
