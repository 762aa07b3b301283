/*
 * Builds and pages a grid of segment item objects under a localized heading. Init, or Awake on a
 * static layout, must create the item list before SetLayout runs. SetLayout records the item count
 * and span, rebuilds the items through CreateItems unless SetContent supplied custom content, and
 * clamps the page. Only one page of items exists at a time: callers fill and read items by global
 * index, which is shifted by the current page. Arrow buttons and the mouse wheel change the page,
 * refresh the heading and set m_dirty, which nothing here clears.
 */
using GLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using Solrelix;

public class SegmentController : MonoBehaviour 
{
    /// <summary>
    /// When above zero, it replaces m_segmentSpan in the tier thresholds, makes Awake create the
    /// list, selects the static top borders and keeps the heading width fixed.
    /// </summary>
    public int m_staticSegmentSpan = 0; 
    /// <summary>
    /// Sets the top column tier; zero falls back to 4.
    /// </summary>
    public int m_staticCountPerColumn = 0;
	/// <summary>
	/// When non-zero, item x positions start from this border plus half an item width.
	/// </summary>
	public int m_staticLeftBorder = 0;
    /// <summary>
    /// Zero falls back to the UISettings horizontal spacing.
    /// </summary>
    public int m_staticHorizontalSpacing = 0;
    /// <summary>
    /// Set by SetLayout. It multiplies the column count to give the number of items on one page.
    /// </summary>
    public int m_segmentSpan = 0;
	public int m_itemCount = 0;
	public SegmentResizing m_segmentResizing = SegmentResizing.FIXED;
	public bool m_isForcedToOne = false;
	public bool m_inactive = false;
    public GameObject m_heading = null;
    public string m_locTextDatabaseID = null;
    public GameObject m_leftArrowButton = null;
    public GameObject m_rightArrowButton = null;

    private List<GameObject> m_items;
	private GameObject m_specificContent = null;
	public SegmentItemType m_segmentItemType = SegmentItemType.AUTOMATICALLY_RESIZED;

    /// <summary>
    /// Zero-based. SetItem and the getters subtract m_page * m_displayedItemCount from global
    /// indices.
    /// </summary>
    private int m_page = 0;
    /// <summary>
    /// Items per page, computed in CreateItems; zero makes GetPageCount return zero.
    /// </summary>
    public int m_displayedItemCount = 0;
    public bool m_dirty = false;
    public SegmentSize m_segmentSize = SegmentSize.MEDIUM;

    public void Awake()
    {
		// The list is created here only for static layouts. Otherwise Init must run first, because
		// SetLayout's DestroyItems iterates the list.
		if(m_staticSegmentSpan > 0 && m_items == null)
		{
			m_items = new List<GameObject>();
		}

        if(m_leftArrowButton != null)
        {
            // Goes back one page unless already on the first, then refreshes the heading and
            // arrows.
            m_leftArrowButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                if (m_page > 0)
                {
                    --m_page;
                    m_dirty = true;
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN");
                    UpdatePageText();
                }
            });
        }

        if(m_rightArrowButton != null)
        {
            m_rightArrowButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Advances only while a later page exists.
                int pageCount = GetPageCount();
                if (m_page < pageCount - 1)
                {
                    ++m_page;
                    m_dirty = true;
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP");
                    UpdatePageText();
                }
            });
        }
    }

    public void Init(SegmentItemType segmentItemType, string headingTextDatabaseID)
    {
		// Replaces the item list, so Init has to come before SetLayout.
		m_items = new List<GameObject>();
        m_segmentItemType = segmentItemType;

        m_locTextDatabaseID = headingTextDatabaseID;
        GameObject heading = GameObject.Instantiate<GameObject>(StreamingAssetManager.GetInstance().m_segmentPanelHeadingPrefab);
        heading.transform.SetParent(transform, false);
        // Moves the heading down by half its own height from its anchor.
        heading.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -heading.GetComponent<RectTransform>().sizeDelta.y / 2.0f);

		string headingText = StringTable.GetInstance().GetLocalizedText(m_locTextDatabaseID);
		heading.GetComponentInChildren<Text>().text = headingText;
		UIManager.UpdateFont(heading);
		// The width comes from an estimate based on the localized text and the font size.
		heading.GetComponent<RectTransform>().sizeDelta = new Vector2(UIFactory.GetTextWidthEstimate(headingText, heading.GetComponentInChildren<Text>().fontSize), heading.GetComponent<RectTransform>().sizeDelta.y);
        heading.GetComponent<Image>().color = UISettings.Instance.THEME_COLOR_SEGMENT_HEADING;
        m_heading = heading;
    }

    public void Update()
    {
        // checking mouse wheel scroll input
        var scrollInput = Input.GetAxis("Mouse ScrollWheel");
        Vector2 mousePosition = Input.mousePosition;

        // Scrolling up pages back and scrolling down pages forward, in the same way as the arrow
        // buttons, but only when BlocksMouse returns true for this object.
        if(scrollInput > 0.0f)
        {
            if(MapEditorUIController.BlocksMouse(mousePosition, gameObject))
            {
                if (m_page > 0)
                {
                    --m_page;
                    m_dirty = true;
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN");
                    UpdatePageText();
                }
            }
        }
        if(scrollInput < 0.0f)
        {
            if(MapEditorUIController.BlocksMouse(mousePosition, gameObject))
            {
                int pageCount = GetPageCount();
                if (m_page < pageCount - 1)
                {
                    ++m_page;
                    m_dirty = true;
                    UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP");
                    UpdatePageText();
                }
            }
        }
    }
    
    public void ResetPage()
    {
        m_page = 0;
    }

    public bool IsFixed()
    {
        return m_segmentResizing == SegmentResizing.FIXED;
    }

	public void SetContent(GameObject specificContent)
	{
		m_specificContent = specificContent;
		m_specificContent.transform.SetParent(gameObject.transform, false);
		// Places the content half its height plus the custom-content top border below the anchor.
		// Once content is set, SetLayout builds no items.
		m_specificContent.GetComponent<RectTransform>().anchoredPosition = new Vector2(0.0f, -m_specificContent.GetComponent<RectTransform>().sizeDelta.y * 0.5f - UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_CUSTOM_CONTENT);
	}

	public void SetLayout(int itemCount, int segmentSpan)
    {
		m_itemCount = itemCount;
		m_segmentSpan = segmentSpan;
		// Items are rebuilt on every call, even when the counts have not changed.
		DestroyItems();
		if(m_specificContent == null)
		{
			CreateItems();
		}
        if(m_staticSegmentSpan > 0)
        {
            UpdatePageText();
        }
        // Clamps the page into the new range. With zero pages, Min gives -1 and Max lifts it back
        // to 0.
        m_page = Math.Max(0, Math.Min(m_page, GetPageCount() - 1));
    }

	public GameObject GetSpecificContent()
	{
		return m_specificContent;
	}

	private void DestroyItems()
	{
		for(int i = 0; i < m_items.Count; ++i)
		{
			GameObjectManager.DestroyGameObject(m_items[i]);
        }
        m_items.Clear();
    }

    public SegmentItemType GetSegmentItemType()
    {
        return m_segmentItemType;
    }

    /// <summary>
    /// Rebuilds the items for the new type, using the stored count and span.
    /// </summary>
    public void SwitchType(SegmentItemType type)
    {
        DestroyItems();
        m_segmentItemType = type;
        CreateItems();
    }

    public void UpdatePageText()
    {
        if (m_heading != null)
		{
			int pageCount = GetPageCount();
			
			// With more than one page the heading gets a page suffix, so page index 1 of 3 shows
			// 2/3. The arrows are shown only in that case.
			string headingText =
				pageCount > 1
                ? StringTable.GetInstance().GetLocalizedText(m_locTextDatabaseID) + " " + (m_page + 1) + "/" + pageCount
                : StringTable.GetInstance().GetLocalizedText(m_locTextDatabaseID);
            m_heading.GetComponentInChildren<Text>().text = headingText;
			UIManager.UpdateFont(m_heading);
            // Static layouts keep their heading width; other layouts resize the heading to fit the
            // new text.
            if(m_staticSegmentSpan == 0)
            {
                m_heading.GetComponent<RectTransform>().sizeDelta = new Vector2(UIFactory.GetTextWidthEstimate(headingText, m_heading.GetComponentInChildren<Text>().fontSize), m_heading.GetComponent<RectTransform>().sizeDelta.y);
            }
			
            if (m_leftArrowButton != null)
            {
                m_leftArrowButton.SetActive(pageCount > 1);
            }

            if (m_rightArrowButton != null)
            {
                m_rightArrowButton.SetActive(pageCount > 1);
            }
        }
    }

	//Prepare ordered segment panel - items and set right base size of the pane based on number ocmpressed parameters
	private void CreateItems()
	{
		int fourPaneRow = 4;
		int twoPaneRow = 2;
		int onePaneRow = 1;
		int maxConstraintFourpane = 4;
		int maxConstraintTwopane = 2;
		int maxConstraintOnepane = 1;

        UnityEngine.Object segmentItemPrefab = null;

        // p is the top tier's column count, and the lower tiers are p/2 and p/4. Each tier's cap
        // is its columns times the span, so with p=4 and span 3 the caps are 3, 6 and 12.
        int p = m_staticCountPerColumn > 0 ? m_staticCountPerColumn : 4;
        int maxSpan = m_staticSegmentSpan > 0 ? m_staticSegmentSpan : m_segmentSpan;

        int itemColumns = 1;

        fourPaneRow = p;
		twoPaneRow = p/2;
        onePaneRow = p/4;

        maxConstraintFourpane = fourPaneRow * maxSpan;
        maxConstraintTwopane = twoPaneRow * maxSpan;
        maxConstraintOnepane = onePaneRow * maxSpan;
        
        // With caps 3, 6 and 12, five items fall under 6 and get two columns. Twenty items exceed
        // every cap, which leaves itemColumns at 1 for the factory. The floor below also covers
        // p/4 being 0 when p is under 4.
        if(m_itemCount <= maxConstraintOnepane)
        {
            itemColumns = onePaneRow;
        }
        else if(m_itemCount <= maxConstraintTwopane)
        {
            itemColumns = twoPaneRow;
        }
        else if(m_itemCount <= maxConstraintFourpane)
        {
            itemColumns = fourPaneRow;
        }
        itemColumns = Math.Max(1, itemColumns);
        // These two types are capped at two columns, and the branch below never gives them the
        // small prefab.
        if(m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE)
        {
            itemColumns = Math.Min(2, itemColumns);
        }
		else if(m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT)
        {
            itemColumns = Math.Min(2, itemColumns);
        }

        // The tier picks the factory's size argument and m_segmentSize, and SetItem later reads
        // m_segmentSize to offset icons.
        if(m_itemCount <= maxConstraintOnepane)
        {
            segmentItemPrefab = SegmentItemFactory.CreateSegmentItem(m_segmentItemType, itemColumns, m_itemCount, 4);
            m_segmentSize = SegmentSize.BIG;
        }
        else if(m_itemCount <= maxConstraintTwopane || m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE
			|| m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT)
        {
            segmentItemPrefab = SegmentItemFactory.CreateSegmentItem(m_segmentItemType, itemColumns, m_itemCount, 2);
            m_segmentSize = SegmentSize.MEDIUM;
        }
        else
        {
            segmentItemPrefab = SegmentItemFactory.CreateSegmentItem(m_segmentItemType, itemColumns, m_itemCount, 1);
            m_segmentSize = SegmentSize.SMALL;
        }

        int vspacing = 0;
        int maxVisibleItems = 0;
        
        // The column count is chosen again, floored at 1 but without the two-column cap. This is
        // the value that positions and pages the items.
        if(m_itemCount <= maxConstraintOnepane)
        {
            itemColumns = Math.Max(1, onePaneRow);
            vspacing = UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_LARGE;
        }
        else if(m_itemCount <= maxConstraintTwopane || m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PERCENTAGE
			|| m_segmentItemType == SegmentItemType.AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT)
        {
            itemColumns = Math.Max(1, twoPaneRow);
            vspacing = UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM;
        }
        else
        {
            itemColumns = fourPaneRow;
            vspacing = UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_SMALL;
        }

        // Static and non-static layouts read separate UISettings top offsets, each chosen by the
        // final column count.
        int belowHeaderHeight = 0;
        if(m_staticSegmentSpan != 0)
        {
            if(itemColumns <= 1)
            {
                belowHeaderHeight = UISettings.Instance.SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE;
            }
            else if(itemColumns < 3)
            {
                belowHeaderHeight = UISettings.Instance.SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM;
            }
            else
            {
                belowHeaderHeight = UISettings.Instance.SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL;
            }
        }
        else
        {
            if(itemColumns <= 1)
            {
                belowHeaderHeight = UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE;
            }
            else if(itemColumns < 3)
            {
                belowHeaderHeight = UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM;
            }
            else
            {
                belowHeaderHeight = UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL;
            }
        }

        // The page size is the column count times m_segmentSpan, capped by the item count. With
        // twenty items, four columns and a span of 3, one page holds 12.
        m_displayedItemCount = Math.Min(m_itemCount, itemColumns * m_segmentSpan);
        int hspacing = m_staticHorizontalSpacing > 0 ? m_staticHorizontalSpacing : UISettings.Instance.SEGMENTED_PANEL_HORIZONAL_SPACING;
        // At least one item is always created, so an empty segment still has a slot for the
        // placeholder below.
        for (int i = 0; i < Math.Max(1, m_displayedItemCount); ++i)
		{
			// row sets the x position and column sets the y position. Items therefore stack top to
			// bottom in groups of itemColumns and then step one hspacing right. With two columns,
			// item 3 lands at row 1, column 1.
			int row = i / itemColumns;
			int column = i % itemColumns;
            
			GameObject item = GameObject.Instantiate(segmentItemPrefab) as GameObject;
			item.transform.SetParent(gameObject.transform, false);
            item.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 1f);
            item.GetComponent<RectTransform>().anchorMax = new Vector2(0f, 1f);
            item.GetComponent<RectTransform>().anchoredPosition = new Vector2(m_staticLeftBorder != 0 ? m_staticLeftBorder + item.GetComponent<RectTransform>().sizeDelta.x / 2 + row * hspacing : hspacing / 2 + row * hspacing, -vspacing / 2 - (vspacing * column) - belowHeaderHeight);

			item.AddComponent<HoverTooltipDelay>();
			item.name = item.name + i;
			m_items.Add(item);
		}
		// Empty segments show a SEGMENT_NONE placeholder. Selectable doctor and nurse types get an
		// interactive plus icon, moved one index on when inactive; every other type gets a
		// disabled none icon.
		if(m_itemCount == 0)
		{
			if(m_segmentItemType == SegmentItemType.PORTRAIT_DOCTOR_SELECTABLE || m_segmentItemType == SegmentItemType.PORTRAIT_NURSE_SELECTABLE)
			{
				SetItem(0,IconManager.ICON_PLUS + (m_inactive ? 1 : 0),
					SegmentItemInteractivity.INTERACTIVE,
					StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"),
					true); // :LOC
			}
			else
			{
				SetItem(0, IconManager.ICON_NONE,
					SegmentItemInteractivity.DISABLED,
					StringTable.GetInstance().GetLocalizedText("SEGMENT_NONE"),
					true); // :LOC
			}
		}
        UpdatePageText();
    }

    private int GetPageCount()
    {
        // Ceiling division: 20 items at 12 per page gives 1 + 1 = 2 pages.
        return m_displayedItemCount == 0 ? 0 : m_itemCount / m_displayedItemCount + (m_itemCount % m_displayedItemCount > 0 ? 1 : 0);
    }
    
	public void SetItem(int index, int iconIndex,
		SegmentItemInteractivity interactive, string text, bool offsetMedium = true)
	{
        // Maps a global index to a slot on the current page. Indices past the built slots are
        // dropped with a warning.
        int localIndex = index - m_page * m_displayedItemCount;
        if (localIndex >= m_items.Count)
		{
			Debug.LogWarning("Segment data overflow, TODO implement notification icon");
			return;
		}

		// The first Image in the item is the button background: the normal sprite for interactive
		// items, the hidden sprite for disabled and checkbox items. Other kinds leave it
		// untouched.
		if(interactive == SegmentItemInteractivity.INTERACTIVE)
		{
			m_items[localIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
		}
		else if(interactive == SegmentItemInteractivity.DISABLED || interactive == SegmentItemInteractivity.CHECKBOX)
        {
            m_items[localIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
        }
        
        // Items with no interactivity show the icon on the first Image; all others show it on the
        // second.
        int iconListIndex = interactive == SegmentItemInteractivity.NONE ? 0 : 1;
        Image image = m_items[localIndex].GetComponentsInChildren<Image>()[iconListIndex];
        // In medium segments the icon index goes up by one for disabled, interactive and
        // non-interactive items, unless offsetMedium is false.
        image.sprite = IconManager.Instance.GetIcon(iconIndex + ((offsetMedium && m_segmentSize == SegmentSize.MEDIUM && (interactive == SegmentItemInteractivity.DISABLED || interactive == SegmentItemInteractivity.INTERACTIVE || interactive == SegmentItemInteractivity.NONE)) ? 1 : 0));
        m_items[localIndex].GetComponentInChildren<Text>().text = text;
    }

    /// <summary>
    /// Works like the other overload, except the medium offset always applies and the icon is
    /// tinted.
    /// </summary>
    public void SetItem(int index, int iconIndex, SegmentItemInteractivity interactive, string text, Color color)
    {
        int localIndex = index - m_page * m_displayedItemCount;
        if (localIndex >= m_items.Count)
        {
            Debug.LogWarning("Segment data overflow, TODO implement notification icon");
            return;
        }

        if (interactive == SegmentItemInteractivity.INTERACTIVE)
        {
            m_items[localIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON);
        }
        else if (interactive == SegmentItemInteractivity.DISABLED || interactive == SegmentItemInteractivity.CHECKBOX)
        {
            m_items[localIndex].GetComponentsInChildren<Image>()[0].sprite = IconManager.Instance.GetIcon(IconManager.ICON_BUTTON_HIDDEN);
        }

        int iconListIndex = interactive == SegmentItemInteractivity.NONE ? 0 : 1;
        Image image = m_items[localIndex].GetComponentsInChildren<Image>()[iconListIndex];
        image.sprite = IconManager.Instance.GetIcon(iconIndex + ((m_segmentSize == SegmentSize.MEDIUM && (interactive == SegmentItemInteractivity.DISABLED || interactive == SegmentItemInteractivity.INTERACTIVE || interactive == SegmentItemInteractivity.NONE)) ? 1 : 0));
		image.color = color;
        m_items[localIndex].GetComponentInChildren<Text>().text = text;
    }

    public void UpdateVisibility()
    {
        var pageCount = m_displayedItemCount == 0 ? 0 : m_itemCount / m_displayedItemCount + (m_itemCount % m_displayedItemCount > 0 ? 1 : 0);
        for (int i = 0; i < m_displayedItemCount; ++i)
        {
            // Only the last of several pages can be partly filled, and its spare slots are hidden.
            // With 20 items, 12 per page and page 1, slots 0 to 7 stay active and slots 8 to 11
            // are hidden.
            if (m_page == pageCount - 1 && pageCount > 1)
            {
                m_items[i].SetActive(m_displayedItemCount * (pageCount - 1) + i < m_itemCount);
            }
            else
            {
                m_items[i].SetActive(true);
            }
        }
    }

    public T GetItemComponent<T>(int index) where T : UnityEngine.Component
    {
        // An index before the current page gives a negative local index. That passes this check,
        // and IsInRange then sends it to the first item. An index beyond the built slots returns
        // null.
        var localIndex = index - m_page * m_displayedItemCount;
        if (localIndex >= m_items.Count)
        {
            Debug.LogWarning("Segment data overflow - GetItemComponent version");
            return null;
        }

        if (!IsInRange(index))
        {
            Debug.LogWarning("Segment page out of range");
            return m_items[0].GetComponentInChildren<T>();
        }
        else
        {
            return m_items[localIndex].GetComponentInChildren<T>();
        }
    }

    public T GetItemComponent<T>(int index, int componentIndex) where T : UnityEngine.Component
    {
        var localIndex = index - m_page * m_displayedItemCount;
        if (localIndex >= m_items.Count)
        {
            Debug.LogWarning("Segment data overflow - GetItemComponent version");
            return null;
        }

        if (!IsInRange(index))
        {
            Debug.LogWarning("Segment page out of range");
            return m_items[0].GetComponentsInChildren<T>()[componentIndex];
        }
        else
        {
            return m_items[localIndex].GetComponentsInChildren<T>()[componentIndex];
        }
    }

    public Image GetItemImageComponent(int index, int imageIndex)
    {
        var localIndex = index - m_page * m_displayedItemCount;
        if (localIndex >= m_items.Count)
        {
            Debug.LogWarning("Segment data overflow - GetItemComponent version");
            return null;
        }

        if (!IsInRange(index))
        {
            Debug.LogWarning("Segment page out of range");
            // This fallback returns the first Image of item 0 and ignores imageIndex.
            return m_items[0].GetComponentInChildren<Image>();
        }
        else
        {
            return m_items[localIndex].GetComponentsInChildren<Image>()[imageIndex];
        }
    }

    public bool IsInRange(int index)
    {
        // With no items per page, index 0 still counts as in range, which keeps the single
        // placeholder slot reachable.
        if (m_displayedItemCount == 0 && index == 0) return true;
        return index >= m_page * m_displayedItemCount && index < (m_page + 1) * m_displayedItemCount;
    }
	
	/// <summary>
	/// Only CreateItems reads this, when it builds the empty placeholder, so it must be set before
	/// SetLayout.
	/// </summary>
	public void SetInactive(bool inactive)
	{
		m_inactive = inactive;
	}
}
