/*
 * Shows a room type's name and a body text. The body holds the room's abbreviation text, the
 * localized size label with the minimum width and height, and the localized equipment label. The
 * panel height is then fitted to the body.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;
using Updater = UnityEngine.Events.UnityAction;


public class TooltipRoom : TooltipBase
{
    public GameObject m_textRoomName;
    public GameObject m_textMain;
    
    public void UpdateData(GameDBRoomType room, bool description, bool roomValid)
    {
        m_textRoomName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(room);
        UIManager.UpdateFont(m_textRoomName);
        StringBuilder sb = new StringBuilder(256);
        sb.Append(StringTable.GetInstance().GetLocalizedText(room.AbbreviationLocID));
        sb.Append("\n\n");
        sb.Append(StringTable.GetInstance().GetLocalizedText("DESC_ROOM_SIZE"));
        // The size label is followed directly by the numbers with no added space, so MinWidth 3
        // and MinHeight 4 give the label then "3 x 4".
        sb.Append(room.MinWidth);
        sb.Append(" x ");
        sb.Append(room.MinHeight);
        sb.Append("\n\n");
        sb.Append(StringTable.GetInstance().GetLocalizedText("DESC_ROOM_EQUIPMENT"));
        m_textMain.GetComponent<Text>().text = sb.ToString();

        var rect = gameObject.GetComponent<RectTransform>();
        // The height is the body's preferredHeight plus a fixed 73, so 100 gives 173.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 73f);

        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
