/*
 * Defines the kinds of cell a table row can hold. Each concrete class instantiates its own prefab
 * from the streaming asset manager in its constructor and keeps it in m_gameObject, which the base
 * class parents, positions and destroys. CreateTableItem maps a TableItemType to a new cell and
 * throws for types it does not handle. IsResizable tells the row whether to stretch a cell to its
 * column width. The icon-list cell builds a row of hidden icons up front and reveals them one at a
 * time through SetIcon.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public abstract class TableItem
{
    public GameObject m_gameObject;
    /// <summary>
    /// Default icon-list capacity used by CreateTableItem. TableRow passes no capacity, so its icon
    /// lists get this many slots.
    /// </summary>
    public const int MAX_ICONS = 15;

    /// <summary>
    /// Every cell type in this file implements this as a no-op.
    /// </summary>
    public abstract void SetTooltip(GameObject tooltip);

    /// <summary>
    /// capacity only matters for ICON_LIST; the other types ignore it.
    /// </summary>
    public static TableItem CreateTableItem(TableItemType tableItemType, int capacity = MAX_ICONS)
    {
        switch (tableItemType)
        {
            case TableItemType.ICON:
                return new TableItemIcon();
            case TableItemType.ICON_TEXT_SMALL:
                return new TableItemIconTextSmall();
            case TableItemType.ICON_TEXT_MEDIUM:
                return new TableItemIconTextMedium();
            case TableItemType.BUTTON_TEXT:
                return new TableItemButtonText();
            case TableItemType.BUTTON_PORTRAIT:
                return new TableItemButtonPortrait();
            case TableItemType.TEXT:
                return new TableItemText();
            case TableItemType.STARS:
                return new TableItemStars();
            case TableItemType.ICON_LIST:
                return new TableItemIconList(capacity);
            case TableItemType.LEVEL_DOCTOR:
                return new TableItemLevelDoctor();
            default:
                // An unmatched value throws instead of returning null.
                throw new ArgumentOutOfRangeException("tableItemType", tableItemType, null);
        }
    }

    public void Destroy()
    {
        GameObjectManager.DestroyGameObject(m_gameObject);
    }

    /// <summary>
    /// Passing false keeps the local position, rotation and scale, so the prefab's local layout
    /// survives the reparent.
    /// </summary>
    public void SetParent(GameObject parent)
    {
        m_gameObject.transform.SetParent(parent.transform, false);
    }

    /// <summary>
    /// Top-left anchors make the position an offset from the parent's top-left corner, so callers
    /// pass a negative y to move down.
    /// </summary>
    public void SetAnchoredPosition(Vector2 anchoredPosition)
    {
        m_gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
        m_gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
        m_gameObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// Among these cells, only IconTextSmall, IconTextMedium and Text override this to return true.
    /// </summary>
    public virtual bool IsResizable()
    {
        return false;
    }
}

public class TableItemIcon : TableItem
{
    public bool m_clickable;
    public int m_iconIndex;
    public int m_iconSize;

    public TableItemIcon()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemIcon;
        // The cast assumes the prefab reference is a GameObject; any other object type makes it
        // throw.
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }
}

public class TableItemIconTextSmall : TableItem
{
    public bool m_clickable;
    public int m_iconIndex;
    public int m_iconSize;
    public string m_text;

    /// <summary>
    /// Uses the icon-text prefab. The medium variant loads a separate prefab but otherwise behaves
    /// the same.
    /// </summary>
    public TableItemIconTextSmall()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemIconText;
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }

    public override bool IsResizable()
    {
        return true;
    }
}

public class TableItemIconTextMedium : TableItem
{
    public bool m_clickable;
    public int m_iconIndex;
    public int m_iconSize;
    public string m_text;

    public TableItemIconTextMedium()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemIconTextMedium;
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }

    public override bool IsResizable()
    {
        return true;
    }
}

/// <summary>
/// When this cell is in the first column, TableRow hooks its IconButtonController child to report
/// row selection.
/// </summary>
public class TableItemButtonText : TableItem
{
    public bool m_clickable;
    public int m_iconIndex;
    public int m_iconSize;
    public string m_text;

    public TableItemButtonText()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemButtonText;
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }
}

/// <summary>
/// When this cell is in the first column, TableRow hooks its Button child's onClick to report row
/// selection.
/// </summary>
public class TableItemButtonPortrait : TableItem
{
    public bool m_clickable;
    public int m_iconIndex;
    public int m_iconSize;
    public string m_text;

    public TableItemButtonPortrait()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemButtonPortrait;
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }
}

public class TableItemText : TableItem
{
    public TableItemText()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemText;
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }

    public override bool IsResizable()
    {
        return true;
    }
}

public class TableItemStars : TableItem
{
    public TableItemStars()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemStars;
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }
}

public class TableItemIconList : TableItem
{
    public GameObject[] m_icons;
    private int m_capacity;

    public TableItemIconList(int capacity)
    {
        m_capacity = capacity;

        // Slots run from 0 to capacity minus 1.
        m_icons = new GameObject[capacity];

        // Create parent gameobject
        var prefab = StreamingAssetManager.GetInstance().m_tableItemEmpty;
        m_gameObject = (GameObject) Object.Instantiate(prefab);

        // Create all icons objects, but hide them all
        for (int i = 0; i < capacity; ++i)
        {
            // Icons are spaced 22 units apart horizontally from the parent's origin, so icon 3
            // sits at x 66.
            Object iconPrefab = StreamingAssetManager.GetInstance().m_iconSimpleSmall;
            GameObject icon = (GameObject) Object.Instantiate(iconPrefab);
            icon.transform.SetParent(m_gameObject.transform);
            icon.GetComponent<RectTransform>().anchoredPosition = new Vector2(22 * i, 0f);
            m_icons[i] = icon;
            // Each slot stays hidden until SetIcon gives it an icon index of 0 or more.
            icon.SetActive(false);
        }
    }

    public void SetIcon(int itemIndex, int iconIndex, Color color)
    {
        // An index at or beyond capacity logs a warning and changes nothing.
        if (itemIndex >= m_capacity)
        {
            Debug.LogWarning("Out of icon range: " + itemIndex);
            return;
        }

        // An icon index below 0 hides the slot, but the icon and colour are still assigned either
        // way.
        m_icons[itemIndex].SetActive(iconIndex > -1);
        m_icons[itemIndex].GetComponent<IconController>().SetIcon(iconIndex);
        m_icons[itemIndex].GetComponentInChildren<Image>().color = color;
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }
}

public class TableItemLevelDoctor : TableItem
{
    public TableItemLevelDoctor()
    {
        var prefab = StreamingAssetManager.GetInstance().m_tableItemLevelDoctor;
        m_gameObject = (GameObject) Object.Instantiate(prefab);
    }

    public override void SetTooltip(GameObject tooltip)
    {
    }
}
