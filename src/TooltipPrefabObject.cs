/*
 * Shows a prefab object's name and a body made of its cost plus one line of descriptive text. If
 * the object's PrefabNW maps to a dev prefab with at least one room, the name uses the object's
 * abbreviation and the second line names the first room's type. Otherwise the name comes from the
 * object entry itself and the second line is its abbreviation text. The panel height then follows
 * the body.
 */
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;


public class TooltipPrefabObject : TooltipBase
{
    public GameObject m_prefabObjectName;
    public GameObject m_textMain;
    
    public void UpdateData(GameDBPrefabObject prefabObjectType)
    {
        // A PrefabNW that is not a key of the dev prefabs gives null, like a stored null.
        Prefab prefab;
        PrefabManager.sm_instance.m_devPrefabs.TryGetValue(prefabObjectType.PrefabNW, out prefab);
        // A missing prefab and a prefab with no rooms both take the else branch, so m_rooms[0] is
        // read only when it exists.
        if (prefab != null && prefab.m_persistentData.m_rooms.Count > 0)
        {
            m_prefabObjectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(prefabObjectType.AbbreviationLocID);
            m_textMain.GetComponent<Text>().text = "$ " + prefabObjectType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(prefab.m_persistentData.m_rooms[0].m_roomType.Entry.AbbreviationLocID);
        }
        else
        {
            m_prefabObjectName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(prefabObjectType);
            m_textMain.GetComponent<Text>().text = "$ " + prefabObjectType.Cost + "\n" + StringTable.GetInstance().GetLocalizedText(prefabObjectType.AbbreviationLocID);
        }

        UIManager.UpdateFont(m_prefabObjectName);

        var rect = gameObject.GetComponent<RectTransform>();
        // The height is the body's preferredHeight plus a fixed 70, so a preferredHeight of 48
        // gives 118.
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight + 70f);

        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
