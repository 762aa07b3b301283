/*
 * Builds and drives a table panel. Init creates the column headings and a fixed set of row objects
 * with separators, and hooks up the heading's close button. The rows are a window of at most
 * maxRows entries onto a longer data list. m_position is the index of the first visible data row,
 * and Update moves it with the mouse wheel while the pointer is over the table. Row clicks arrive
 * through OnSelectionChanged, which turns the row index into a data index for the listener;
 * GetRowIndexForDataRow does the reverse.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TableController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Number of row objects CreateRows builds. It also sets how many rows and separators Destroy
    /// removes.
    /// </summary>
    private int m_rowCount;
    public int m_columnCount;
    public string[] m_columnNames;
    public int[] m_columnWidths;
    public TableItemType[] m_itemTypes;

    public bool m_isFixed;
    public bool m_isForcedToOne;
    private GameObject m_heading;
    private GameObject m_closeButton;

    public List<TableRow> m_tableRows;
    public List<GameObject> m_separators;
    private TableSelectionListener m_listener;
    /// <summary>
    /// Number of data entries, set by callers. It decides whether scrolling is possible at all.
    /// </summary>
    public int m_dataCount;
    public int m_maxRows;
    /// <summary>
    /// Index of the first data entry shown. Update keeps it between 0 and DataCount minus
    /// MaxRowCount.
    /// </summary>
    public int m_position;
    private bool m_pointerOver;

    public void Init(int rowCount, string[] columnNames, int[] columnWidths, TableItemType[] itemTypes,
        int maxRowCount = 15)
    {
        m_rowCount = rowCount;
        m_maxRows = maxRowCount;
        m_columnCount = columnNames.Length;
        m_columnNames = columnNames;
        m_columnWidths = columnWidths;
        m_itemTypes = itemTypes;

        // The layout is built first. Find returns null for a missing path, so this object must
        // contain Heading and Heading/ClosePanelButton.
        CreateHeadings();
        CreateRows();

        m_heading = transform.Find("Heading").gameObject;
        m_heading.GetComponent<Image>().color = UISettings.Instance.THEME_COLOR_PANEL_HEADING;
        m_closeButton = transform.Find("Heading/ClosePanelButton").gameObject;
        m_closeButton.GetComponent<IconButtonController>().SetOnClickedDelegate(() =>
        {
            gameObject.SetActive(false);
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED");
        });
    }

    public void Update()
    {
        // When all the data fits, the view is pinned to the top and the wheel is ignored. For
        // example, 12 entries with 15 max rows keeps the position at 0.
        if (m_dataCount <= m_maxRows)
        {
            m_position = 0;
            return;
        }

        if (m_pointerOver)
        {
            var sw = Input.GetAxis("Mouse ScrollWheel");
            // Wheel up scrolls toward the start and wheel down toward the end, one step per frame
            // whatever the wheel's magnitude. With 20 entries and 15 rows, the position ranges
            // from 0 to 5.
            if (sw > 0.0f)
            {
                m_position--;
                if (m_position < 0)
                {
                    m_position = 0;
                }
            }
            else if (sw < 0.0f)
            {
                m_position++;
                if (m_position > (m_dataCount - m_maxRows))
                {
                    m_position = m_dataCount - m_maxRows;
                }
            }
        }
    }

    public void Destroy()
    {
        for (int i = 0; i < m_rowCount; ++i)
        {
            m_tableRows[i].Destroy();
        }

        // There is one separator fewer than there are rows, matching CreateRows.
        for (int i = 0; i < (m_rowCount - 1); ++i)
        {
            GameObjectManager.DestroyGameObject(m_separators[i]);
        }
    }

    public int RowCount
    {
        get { return m_rowCount; }
        set { m_rowCount = value; }
    }

    public int DataCount
    {
        get { return m_dataCount; }
        set { m_dataCount = value; }
    }

    public int MaxRowCount
    {
        get { return m_maxRows; }
    }

    public int Position
    {
        get { return m_position; }
        set { m_position = value; }
    }

    public void CreateHeadings()
    {
        // Each heading is centred in its column at startX plus half the column width, then startX
        // moves past that column. Widths 100 and 60 starting at x 20 centre the headings at 70 and
        // 150.
        var startX = UISettings.Instance.TABLE_FIRST_ROW_X;

        for (var columnIter = 0; columnIter < m_columnCount; ++columnIter)
        {
            var header = (GameObject) Instantiate(StreamingAssetManager.GetInstance().m_segmentPanelHeadingPrefab);
            header.transform.SetParent(gameObject.transform, false);
            header.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
            header.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
            var text = StringTable.GetInstance().GetLocalizedText(m_columnNames[columnIter]);
            header.GetComponentInChildren<Text>().text = text;
            // The font is updated before the size estimate reads the text's font size.
            UIManager.UpdateFont(header);
            // The width comes from an estimate for the localized text at that font size; the
            // height is fixed at 12.
            header.GetComponent<RectTransform>().sizeDelta = new Vector2(
                UIFactory.GetTextWidthEstimate(text, header.GetComponentInChildren<Text>().fontSize), 12);
            header.GetComponent<RectTransform>().anchoredPosition =
                new Vector2(startX + m_columnWidths[columnIter] / 2, -40);

            startX += m_columnWidths[columnIter];
        }
    }

    public void CreateRows()
    {
        m_tableRows = new List<TableRow>();
        m_separators = new List<GameObject>();

        // The total width is all the column widths plus a fixed 40-unit margin.
        int totalWidth = 40;
        for (int i = 0; i < m_columnCount; ++i)
        {
            totalWidth += m_columnWidths[i];
        }

        for (int iter = 0; iter < m_rowCount; ++iter)
        {
            var tableRow = new TableRow();
            tableRow.Init(m_columnCount, m_columnWidths, m_itemTypes, iter, base.gameObject);
            m_tableRows.Add(tableRow);
        }

        // Separator i sits below row i. It starts 25 units past the first column and ends 25 units
        // before the total width.
        for (int i = 0; i < (m_rowCount - 1); i++)
        {
            var separator = Instantiate((GameObject) StreamingAssetManager.GetInstance().m_tableRowSeparator);
            // SetParent without false keeps the world transform, so the scale is reset to one
            // afterwards.
            separator.transform.SetParent(base.gameObject.transform);
            separator.transform.GetComponent<RectTransform>().localScale = Vector3.one;
            separator.GetComponent<RectTransform>().sizeDelta = new Vector2(totalWidth - m_columnWidths[0] - 50, 1);
            separator.GetComponent<RectTransform>().anchoredPosition = new Vector2(
                m_columnWidths[0] + separator.GetComponent<RectTransform>().sizeDelta.x / 2 + 25,
                -UISettings.Instance.TABLE_FIRST_ROW_Y - UISettings.Instance.TABLE_ROW_HEIGHT * i - 16);

            m_separators.Add(separator);
        }

        // The panel height covers every row plus the first-row offset, minus 4 units.
        GetComponent<RectTransform>().sizeDelta = new Vector2(totalWidth,
            m_rowCount * UISettings.Instance.TABLE_ROW_HEIGHT + UISettings.Instance.TABLE_FIRST_ROW_Y - 4);
    }

    public bool IsFixed()
    {
        return m_isFixed;
    }

    /// <summary>
    /// Does nothing; the table keeps the size CreateRows gave it.
    /// </summary>
    public void SetLayout(int columnCount, int segmentSpan)
    {
    }

    public void SetTableSelectionListener(TableSelectionListener listener)
    {
        m_listener = listener;
    }

    public TableSelectionListener GetTableSelectionListener()
    {
        return m_listener;
    }

    public void OnSelectionChanged(int index)
    {
        if (m_listener != null)
        {
            // The clicked row index is relative to the screen, and adding m_position gives the
            // data index. For example, row 2 at position 5 reports data row 7.
            m_listener.OnRowSelected(index + m_position);
        }
    }

    public TableItem GetItem(int row, int column)
    {
        return m_tableRows[row].GetItem(column);
    }

    public int GetRowIndexForDataRow(int dataRow)
    {
        // Maps a data index to a visible row, or to -1 when that entry is scrolled out of view. At
        // position 5 with 15 max rows, data 7 gives row 2, while data 4 and data 20 both give -1.
        var rowIndex = dataRow - m_position;
        if (rowIndex < 0)
        {
            return -1;
        }

        if (rowIndex >= m_maxRows)
        {
            return -1;
        }

        return rowIndex;
    }


    /// <summary>
    /// The hover state only gates mouse-wheel scrolling in Update.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        m_pointerOver = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        m_pointerOver = false;
    }
}
