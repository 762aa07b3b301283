/*
 * Builds one row of table cells under the table's object, one cell per column, placed left to
 * right at the row's height. The first cell is wired to report this row's selection to the
 * parent's TableController. Without an item-type array, the first column is a text button and the
 * rest are small icon-text cells.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TableRow
{
    private List<TableItem> m_items;
    public int m_columnCount;
    public int[] m_columnWidths;
    public TableItemType[] m_itemTypes;
    public int m_rowIndex;
    public GameObject m_parent;

    public TableRow()
    {
        m_items = new List<TableItem>();
    }

    public void Init(int columnCount, int[] columnWidths, TableItemType[] itemTypes, int rowIndex, GameObject parent)
    {
        m_columnCount = columnCount;
        m_columnWidths = columnWidths;
        m_itemTypes = itemTypes;
        m_rowIndex = rowIndex;
        m_parent = parent;
        // Cells are only created here, so Init must run before GetItem.
        CreateItems(parent);
    }

    private void CreateItems(GameObject parent)
    {
        int startX = UISettings.Instance.TABLE_FIRST_ROW_X;
        for (int iter = 0; iter < m_columnCount; ++iter)
        {
            TableItem tableItem;
            // When types are given, m_itemTypes needs one entry per column.
            if (m_itemTypes != null)
            {
                tableItem = TableItem.CreateTableItem(m_itemTypes[iter]);
            }
            else
            {
                tableItem = iter == 0
                    ? TableItem.CreateTableItem(TableItemType.BUTTON_TEXT)
                    : TableItem.CreateTableItem(TableItemType.ICON_TEXT_SMALL);
            }

            // Only the first column is hooked, and only button cells actually get a listener.
            if (iter == 0)
            {
                AddSelectionListener(tableItem);
            }

            tableItem.SetParent(parent);

            // Resizable cells are stretched to the column width and keep their prefab height. The
            // other cells keep their prefab width.
            if (tableItem.IsResizable())
            {
                tableItem.m_gameObject.GetComponent<RectTransform>().sizeDelta =
                    new Vector2(m_columnWidths[iter], tableItem.m_gameObject.GetComponent<RectTransform>().sizeDelta.y);
            }

            // x is the column's left edge plus half the cell width, and y steps down one row
            // height per row below the first-row offset. Row 2 with a row height of 30 and an
            // offset of 60 sits at y -120.
            tableItem.SetAnchoredPosition(new Vector2(
                startX + tableItem.m_gameObject.GetComponent<RectTransform>().sizeDelta.x / 2,
                -m_rowIndex * UISettings.Instance.TABLE_ROW_HEIGHT -
                UISettings.Instance.TABLE_FIRST_ROW_Y));

            m_items.Add(tableItem);
            startX += m_columnWidths[iter];
        }
    }

    private void AddSelectionListener(TableItem tableItem)
    {
        if (tableItem is TableItemButtonText)
        {
            var button = ((TableItemButtonText) tableItem).m_gameObject.GetComponentInChildren<IconButtonController>();
            // The lambda reads m_parent and m_rowIndex at click time and looks up TableController
            // on each click, so the parent must carry that component.
            button.SetOnClickedDelegate(() => m_parent.GetComponent<TableController>().OnSelectionChanged(m_rowIndex));
        }
        else if (tableItem is TableItemButtonPortrait)
        {
            var button = ((TableItemButtonPortrait) tableItem).m_gameObject.GetComponentInChildren<Button>();
            button.onClick.AddListener(() => { m_parent.GetComponent<TableController>().OnSelectionChanged(m_rowIndex); });
        }
    }

    public void Destroy()
    {
        foreach (var item in m_items)
        {
            item.Destroy();
        }

        // Clearing removes the references to destroyed cells, so GetItem throws afterwards instead
        // of returning one of them.
        m_items.Clear();
    }

    public TableItem GetItem(int column)
    {
        return m_items[column];
    }
}
