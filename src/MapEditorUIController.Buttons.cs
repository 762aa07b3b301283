/*
 * Builds and refreshes the buttons of the map editor's building-mode panels: floors, walls, doors,
 * objects, prefabs and rooms, plus the colour-palette highlights beside them. Each Create method
 * instantiates a prefab, places it on a grid, sets its text and icon, wires its click to an action
 * method and records it in m_allButtons and usually a per-category list. The Update methods for
 * floors and walls destroy and rebuild only the current page, then resize their panel and page
 * label from the full item count. UpdateDoorButtons only recolours the buttons CreateDoorButtons
 * made, so both must walk the database entries in the same order and with the same filters. The
 * chosen colour indices live in m_materialColorObjects and m_materialColorDoors, keyed by colour
 * set, and every palette and door refresh reads them.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public partial class MapEditorUIController : MonoBehaviour
{
	/// <summary>
	/// Stores the picked palette index for the colour set that is current for the given item type,
	/// then redraws that type's buttons and palette highlight so both show the new colour. The beep
	/// plays whichever type is passed.
	/// </summary>
	public void OnColorAction( int index, BuildingModeItemType type )
	{
		if (type == BuildingModeItemType.OBJECT)
		{
			// The index is stored per colour set, so each set remembers its own choice when the
			// user switches between sets.
			m_materialColorObjects[m_currentColorSetObjects] = index;
			UpdateObjectButtons();
			UpdateObjectPaletteBackground();
		}

        if (type == BuildingModeItemType.DOOR)
        { 
            // Door buttons look up their tint through this dictionary in UpdateDoorButtons, so the
            // door buttons are refreshed before the palette.
            m_materialColorDoors[m_currentColorSetDoors] = index;
			UpdateDoorButtons();
            UpdateDoorPaletteBackground();
		}
        else
        {
			Debug.LogWarning("OnColorAction with index instead of color");
		}

		UISoundManager.sm_instance.PlaySoundEvent ("SFX_UI_BEEP",1.0f);
	}

	/// <summary>
	/// Greys the background of the floor palette button whose colour equals the current floor
	/// colour and clears all the others. The colour set must hold at least as many colours as there
	/// are buttons, because button i is matched against Colors[i].
	/// </summary>
	void UpdateFloorPaletteBackground()
	{
		GameDBColorSet colorSet = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_FLOORS");

		for(int i = 0;i < m_floorColorButtons.Count;i++)
		{
			// Image [0] is taken as the button's background. A fully transparent colour hides it
			// without disabling the button.
			m_floorColorButtons[i].GetComponentsInChildren<Image>()[0].color = (m_materialColorFloors == MapEditorController.GetUnityColor(colorSet.Colors[i])) ? Color.gray : new Color(0f,0f,0f,0f);
		}
	}

	/// <summary>
	/// Works like the floor palette, but for walls: button i is greyed only when Colors[i] of the
	/// wall colour set matches m_materialColorWalls.
	/// </summary>
	void UpdateWallPaletteBackground()
	{
		GameDBColorSet colorSet = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_WALLS");

		for(int i = 0;i < m_wallColorButtons.Count;i++)
		{
			m_wallColorButtons[i].GetComponentsInChildren<Image>()[0].color = (m_materialColorWalls == MapEditorController.GetUnityColor(colorSet.Colors[i])) ? Color.gray : new Color(0f,0f,0f,0f);
		}
	}

	/// <summary>
	/// Unlike floors and walls, doors store an index, not a colour, so the highlight goes by button
	/// position and never by a colour comparison.
	/// </summary>
	void UpdateDoorPaletteBackground()
	{
        // If the current door colour set has no stored index, the method stops before the indexer
        // below is reached and the palette stays as it was.
        if (!m_materialColorDoors.ContainsKey(m_currentColorSetDoors))
        {
            Debug.LogWarning("Door color set not tracked: " + ((m_currentColorSetDoors == null)? "NULL" : m_currentColorSetDoors.DatabaseID.ToString()));
            return;
        }

		for(int i = 0;i < m_doorColorButtons.Count;i++)
        {
			m_doorColorButtons[i].GetComponentsInChildren<Image>()[0].color = (i == m_materialColorDoors[m_currentColorSetDoors]) ? Color.gray : new Color(0f,0f,0f,0f);
		}
	}

	/// <summary>
	/// Highlights the object palette button whose position equals the stored index for the current
	/// object colour set. The loop count is fixed, so m_objectColorButtons must hold at least five
	/// entries.
	/// </summary>
	public void UpdateObjectPaletteBackground()
	{
		for(int i = 0;i < 5;i++)
		{
			m_objectColorButtons[i].GetComponentsInChildren<Image>()[0].color = (i == m_materialColorObjects[m_currentColorSetObjects]) ? Color.gray : new Color(0f,0f,0f,0f);
		}
	}


	/// <summary>
	/// Makes one door-panel button. The given position is the top of the slot, so half the prefab's
	/// height is subtracted to centre the button under it. Prefab doors route clicks to
	/// OnPrefabDoorButtonAction and tag the button PREFAB; the others route to OnDoorButtonAction
	/// and tag it DOOR. Every button goes into m_doorButtons in creation order, which
	/// UpdateDoorButtons depends on.
	/// </summary>
	public void CreateDoorTypeButton(Transform panel, Vector3 position, Vector2 size, string typeID, Sprite sprite, bool prefabDoor, Color materialColor)
	{
		GameObject button = (GameObject)Instantiate(m_doorButtonPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		button.transform.SetParent(panel, false);
		button.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0f, button.GetComponent<RectTransform>().sizeDelta.y / 2f, 0f); ;


		if (sprite != null)
		{
			// Image [1] is the icon. [0] is the background that the selection code recolours, so
			// this index must not change.
			Image image = button.GetComponentsInChildren<Image>()[1];
			image.material = m_uiColorReplacementMaterial;
			image.sprite = sprite;
			image.color = materialColor;
		}
		
		// typeID doubles as the string-table key for the label and as the id passed to the click
		// handler.
		button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(typeID);
		button.AddComponent<HoverTooltipDelay>();

        if (prefabDoor)
        {
			button.GetComponent<Button>().onClick.AddListener(() =>
			{
				OnPrefabDoorButtonAction(typeID);
			});

			button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.PREFAB, typeID);
		}
        else
		{
			button.GetComponent<Button>().onClick.AddListener(() =>
			{
				OnDoorButtonAction(typeID);
			});

			button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.DOOR, typeID);
		}

		m_allButtons.Add(button);
		m_doorButtons.Add(button);
	}

	void CreateRoomButton(int index, string typeID, Sprite sprite)
	{
    }

    /// <summary>
    /// Lays an object button on a grid of BULIDING_MODE_OBJECTS_PER_ROW columns. With 4 per row,
    /// index 6 gives column 2, row 1, so x = BORDER_X + 2 * SPACING_X and y drops one
    /// SPACING_Y_OBJECTS below the top border, less half the button height. The icon is tinted
    /// through the colour-replacement material with materialColor.
    /// </summary>
    void CreateObjectButton(int index, int textureID, string typeID, bool prefabObject, bool highlighted, bool isCompositeObject, int missingCount, bool missingOptional, bool missingInAnotherObject, Color materialColor, bool showText = true)
    {
        int columnIndex = index % UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		int rowIndex = index / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;

		GameObject button = (GameObject)Instantiate(m_objectButtonPrefab,new Vector3(0f,0f,0f),Quaternion.identity);
		button.transform.SetParent(m_objectPanel.transform, false);
		button.GetComponent<RectTransform>().anchoredPosition = new Vector3(UISettings.Instance.BUILDING_MODE_BORDER_X + columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X, -1 * UISettings.Instance.BUILDING_MODE_SPACING_Y_OBJECTS * rowIndex - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP - button.GetComponent<RectTransform>().sizeDelta.y / 2f, 1000f);
		Image iconImage = button.transform.Find("Icon").gameObject.GetComponentInChildren<Image>();
		iconImage.sprite = IconManager.Instance.GetIcon(textureID);
		iconImage.material = m_uiColorReplacementMaterial;
		iconImage.color = materialColor;

		// A hidden label gives an empty string. Otherwise a count above one is prefixed, so
		// missingCount 3 gives "3 x " followed by the localized name, while 0 or 1 gives just the
		// name.
		string objName = showText ? missingCount > 1 ? missingCount + " x " + StringTable.GetInstance().GetLocalizedText(typeID) : StringTable.GetInstance().GetLocalizedText(typeID) : string.Empty;
		button.GetComponentInChildren<Text>().text = objName;
        button.AddComponent<HoverTooltipDelay>();

        // Non-prefab objects go to ObjectButtonAction, and their controller type shows whether the
        // object is composite.
        if (prefabObject)
        {
			button.GetComponentInChildren<Button>().onClick.AddListener(() =>
			{
				OnPrefabObjectButtonAction(typeID);
			});

			button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.PREFAB, typeID);
		}
        else
        {
			button.GetComponentInChildren<Button>().onClick.AddListener(() =>
			{
				ObjectButtonAction(typeID);
			});

			if (isCompositeObject)
			{
				button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.COMPOSITEOBJECT, typeID);
			}
			else
			{
				button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.OBJECT, typeID);
			}

		}

		// The first matching case sets the tint, in this order: missing in another object, missing
		// required count, missing optional. When highlighted, each tint is multiplied by the
		// selection theme colour. Multiplying by 1.25f scales every channel, alpha included, so
		// the colour is brighter.
		if (highlighted)
        {
            if (missingInAnotherObject)
            {
                button.GetComponentInChildren<Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION * UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT * 1.25f;
            }
            else if (missingCount > 0)
            {
                button.GetComponentInChildren<Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION * UISettings.Instance.COLOR_BUILDING_MODE_REQUIRED;
            }
            else if (missingOptional)
			{
				button.GetComponentInChildren<Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION * UISettings.Instance.COLOR_BUILDING_MODE_OPTIONAL;
			}
			else
			{
				button.GetComponentInChildren<Image>().color = UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION;
			}
		}
		else
        {
            // An unhighlighted button with nothing missing keeps the prefab's own colour, because
            // no branch matches.
            if (missingInAnotherObject)
            {
                button.GetComponentInChildren<Image>().color = UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT * 1.25f;
            }
            else if (missingCount > 0)
            {
                button.GetComponentInChildren<Image>().color = UISettings.Instance.COLOR_BUILDING_MODE_REQUIRED;
            }
            else if (missingOptional)
            {
                button.GetComponentInChildren<Image>().color = UISettings.Instance.COLOR_BUILDING_MODE_OPTIONAL;
            }
        }

        m_allButtons.Add(button);
		m_objectButtons.Add(button);
    }

	/// <summary>
	/// Places a saved-prefab button on a fixed grid with 4 columns, 58 units apart and 64 units per
	/// row. Index 5 gives column 1, row 1, so the position is (90, -94). The button goes into
	/// m_allButtons only and is returned to the caller.
	/// </summary>
	GameObject CreateUserPrefabButton(int index, string prefabName, BuildingModeCategories category)
    {
		GameObject button = (GameObject)Instantiate(m_objectButtonPrefab,new Vector3(0f,0f,0f),Quaternion.identity);

		int columnIndex = index % 4;
		int rowIndex = index / 4;
		button.transform.SetParent(m_prefabPanel.transform, false);
		button.GetComponent<RectTransform>().anchoredPosition = new Vector3(32 + columnIndex * 58, -30 - 64 * rowIndex, 1000f);
		button.GetComponentInChildren<Text>().text = prefabName;

		GameObject iconObject = button.transform.Find("Icon").gameObject;
		Image iconImage = iconObject.GetComponentInChildren<Image>();
		// The icon is a fixed entry from IconManager, not one taken from the prefab.
		iconImage.sprite = IconManager.Instance.GetIcon(265);

		// The bool tells PrefabButtonAction which saved set the name comes from: false for dev
		// prefabs, true for user prefabs. Any other category leaves the button without a click
		// handler.
		if (category == BuildingModeCategories.SAVED_DEV_PREFABS)
        {
			button.GetComponentInChildren<Button>().onClick.AddListener(() =>
			{
				PrefabButtonAction(prefabName, false);
			});
		}
		else if (category == BuildingModeCategories.SAVED_USER_PREFABS)
        {
			button.GetComponentInChildren<Button>().onClick.AddListener(() =>
			{
				PrefabButtonAction(prefabName, true);
			});
		}

        m_allButtons.Add(button);
		return button;
    }

    /// <summary>
    /// Uses a two-column grid, 120 units apart with 130 units per row. Index 3 gives column 1, row
    /// 1, so the position is (180, -195). The label is the entry's localized abbreviation, and the
    /// DatabaseID string is both the click argument and the controller id.
    /// </summary>
    GameObject CreatePrefabButton( int index, GameDBPrefabObject prefabObject)
    {
		GameObject button = (GameObject)Instantiate(m_prefabButtonPrefab,new Vector3(0f,0f,0f),Quaternion.identity);

		int columnIndex = index % 2;
		int rowIndex = index / 2;
		button.transform.SetParent(m_prefabPanel.transform, false);
		button.GetComponent<RectTransform>().anchoredPosition = new Vector3( 60 + columnIndex * 120, -65 - 130 * rowIndex, 1000f);
		button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(prefabObject.AbbreviationLocID);

        button.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
			OnPrefabButtonAction(prefabObject.DatabaseID.ToString());
        });

        button.AddComponent<HoverTooltipDelay>();
		button.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.PREFAB, prefabObject.DatabaseID.ToString());

        m_allButtons.Add(button);
		return button;
    }

    /// <summary>
    /// Rebuilds only the floor buttons of page m_page, but counts every visible floor type so that
    /// the page count and panel size cover the whole list. With 16 per page, page 1 builds the
    /// items counted 16 to 31.
    /// </summary>
    public void UpdateFloorButtons()
    {
		int numButtons = 0;
		int firstButtonIndex = m_page * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
		int lastButtonIndex = (m_page + 1) * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
        
		// The old page is destroyed right away, so the new buttons can reuse list indices from
		// zero without stale objects still in the hierarchy.
		foreach(GameObject buttonFloor in m_floorButtons)
        {
			GameObject DestroyButtonFloor = buttonFloor;
			DestroyImmediate(DestroyButtonFloor);
		}
        m_floorButtons.Clear();


        // First pass for non-outdoors floors, second pass for outdoor floor types.
        // The temp loop over a array gives an option to swap the order.
        bool[] tempPasses = { false, true };
        // All indoor floors are counted before all outdoor ones, so the order of the array decides
        // which group comes first.
        foreach (bool outdoorsPass in tempPasses)
        {
            foreach (GameDBFloorType ft in Database.Instance.GetEntries<GameDBFloorType>())
            {
                if (!ft.HiddenInUI && ft.Outdoors == outdoorsPass)
                {
                    if (numButtons >= firstButtonIndex && numButtons < lastButtonIndex)
                    {
                        GLib.Vector2i textureIndex;
                        // Transparent floor types take a fixed texture index instead of their own
                        // TextureID.
                        textureIndex = ft.IsTransparent() ? TileTextureHelper.GetTextureIndex(165) : TileTextureHelper.GetTextureIndex(ft.TextureID);
                        // The sprite is cut from the shared tile texture at cell (x, y), in 256 by
                        // 128 cells. Index (2, 1), for example, is cut at (512, 128).
                        m_currentFloorSprites[textureIndex.m_x, textureIndex.m_y] = StreamingAssetManager.GetInstance().CreateSprite(MapRenderer.TILE_TEXTURE, new Rect(textureIndex.m_x * 256, textureIndex.m_y * 128, 256, 128));

                        // Grid slots are counted from the first item on the page, so every page
                        // starts at row 0.
                        int columnIndex = ((numButtons - firstButtonIndex) % 4);
                        int rowIndex = ((numButtons - firstButtonIndex) / 4);

                        CreateTileTypeButton(m_tilePanel.transform, new Vector3(columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X + UISettings.Instance.BUILDING_MODE_BORDER_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_FLOORS - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP, 1000f), new Vector2(32f, 32f), ft.DatabaseID.ToString(), ft.IconIndex);

                        // This read expects CreateTileTypeButton to have just appended the button
                        // at position numButtons - firstButtonIndex of m_floorButtons.
                        GameObject backgroundObject = m_floorButtons[numButtons - firstButtonIndex].transform.Find("Background").gameObject;
                        // The background gets the selection colour only when this floor's id
                        // equals the id the editor has selected.
                        backgroundObject.GetComponent<Image>().color = (ft.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID) ? UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION : new Color(1f,1f,1f,0f);

                        m_floorButtons[numButtons - firstButtonIndex].GetComponentsInChildren<Image>()[1].color = m_materialColorFloors;
                    }
                    ++numButtons;
                }
            }

            // Fill out the rest of the row, to make the panel height a bit prettier.
            while (numButtons % 4 != 0)
            {
                if (numButtons >= firstButtonIndex && numButtons < lastButtonIndex)
                {
                    m_floorButtons.Add(null);
                }
                ++numButtons;
            }
        }

        // Resize Tile Panel
        m_pageCount = numButtons / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE + 1;

		int numRows = (numButtons + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		SetPageButtonsActive(m_pageCount > 1);
		if (m_pageCount > 1)
		{
			m_textPage.GetComponent<Text>().text = (m_page + 1) + "/" + m_pageCount;
			// With more than one page, the panel keeps a full page's height even when the last
			// page is short.
			numRows = UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW; // During paging number of rows are not adjusted.
		}
		else
		{
			m_textPage.GetComponent<Text>().text = string.Empty;
			// Rounds the count up to whole rows of 4, so 9 buttons give 3 rows.
			numRows = (numButtons + 3) / 4;
		}

		// Only the height changes: the rows times the floor row spacing, plus the bottom border.
		m_tilePanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_tilePanel.GetComponent<RectTransform>().sizeDelta.x, numRows * UISettings.Instance.BUILDING_MODE_SPACING_Y_FLOORS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM);
        // The y offset is set to minus half the new height, so it changes whenever the panel's
        // height does.
        m_tilePanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_tilePanel.GetComponent<RectTransform>().sizeDelta.y / 2);
	}

	/// <summary>
	/// Works like UpdateFloorButtons, for walls: one page of non-hidden walls is rebuilt, every
	/// visible wall is counted for paging, and there are no indoor and outdoor passes and no row
	/// padding.
	/// </summary>
	public void UpdateWallButtons()
    {
		int numButtons = 0;
		foreach (GameObject buttonWall in m_wallButtons)
		{
			GameObject DestroyButtonWall = buttonWall;
			DestroyImmediate(DestroyButtonWall);
		}
		m_wallButtons.Clear();

		int firstButtonIndex = m_page * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
		int lastButtonIndex = (m_page + 1) * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;

		foreach (GameDBWall wall in Database.Instance.GetEntries<GameDBWall>())
        {
            if (!wall.Hidden)
            {
                int columnIndex = ((numButtons - firstButtonIndex) % 4);
                int rowIndex = ((numButtons - firstButtonIndex) / 4);

                if (numButtons >= firstButtonIndex && numButtons < lastButtonIndex)
                {
                    CreateWallTypeButton(
                        m_wallPanel.transform,
                        new Vector3(columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X + UISettings.Instance.BUILDING_MODE_BORDER_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_WALLS, 1000f),
                        new Vector2(32f, 32f),
                        wall.DatabaseID.ToString(),
                        IconManager.Instance.GetIcon(wall.IconIndex)
                    );

                    // Image [0] is the background, which shows the selection colour. Image [1] is
                    // the icon, tinted with the current wall colour.
                    m_wallButtons[numButtons - firstButtonIndex].GetComponentsInChildren<Image>()[0].color = (wall.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID) ? UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION : new Color(1f, 1f, 1f, 0f);
                    m_wallButtons[numButtons - firstButtonIndex].GetComponentsInChildren<Image>()[1].color = m_materialColorWalls;
                }
                ++numButtons;
            }
        }

		// Resize Wall Panel
		m_pageCount = numButtons / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE + 1;

		int numRows = (numButtons + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
		SetPageButtonsActive(m_pageCount > 1);
		if (m_pageCount > 1)
		{
			m_textPage.GetComponent<Text>().text = (m_page + 1) + "/" + m_pageCount;
			numRows = UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW; // During paging number of rows are not adjusted.
		}
		else
		{
			m_textPage.GetComponent<Text>().text = string.Empty;
			numRows = (numButtons + 3) / 4;
		}

		// The page label's text changes just above, and its font is updated here before the panel
		// is resized.
		UIManager.UpdateFont(m_textPage);
		m_wallPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_wallPanel.GetComponent<RectTransform>().sizeDelta.x, numRows * UISettings.Instance.BUILDING_MODE_SPACING_Y_WALLS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM);
		m_wallPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_wallPanel.GetComponent<RectTransform>().sizeDelta.y / 2);
	}

    /// <summary>
    /// Builds the door panel once. Regular doors that are not hidden come first, then prefab
    /// entries tagged "ui_door". One running counter places both groups, so the prefab doors
    /// continue on the same grid.
    /// </summary>
    private void CreateDoorButtons()
    {
        int numButtons = 0;
        foreach (GameDBDoor door in Database.Instance.GetEntries<GameDBDoor>())
        {
            if (!door.HiddenInUI)
            {
                int columnIndex = numButtons % 4;
                int rowIndex = numButtons / 4;

                CreateDoorTypeButton(
                    m_doorPanel.transform,
                    new Vector3(UISettings.Instance.BUILDING_MODE_BORDER_X + columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_DOORS - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP, 1000f),
                    new Vector2(32f, 32f),
                    door.DatabaseID.ToString(),
                    IconManager.Instance.GetIcon(door.IconIndex),
                    false,
                    Color.black
                );

                ++numButtons;
            }
        }

        // A prefab counts as a door only because of its "ui_door" tag. UpdateDoorButtons filters
        // by the same tag to keep its indices in step.
        foreach (GameDBPrefabObject prefabDoor in Database.Instance.GetEntries<GameDBPrefabObject>())
        {
            if (prefabDoor.HasTag("ui_door"))
            {
                int columnIndex = numButtons % 4;
                int rowIndex = numButtons / 4;

                CreateDoorTypeButton(
                    m_doorPanel.transform,
                    new Vector3(UISettings.Instance.BUILDING_MODE_BORDER_X + columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_DOORS - UISettings.Instance.BUILDING_MODE_BORDER_Y_TOP, 1000f),
                    new Vector2(32f, 32f),
                    prefabDoor.DatabaseID.ToString(),
                    IconManager.Instance.GetIcon(prefabDoor.IconIndex),
                    true,
                    Color.black
                );

                ++numButtons;
            }
        }

        // Resize Door Panel
        int numRows = (numButtons + 3) / 4;
        m_doorPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_doorPanel.GetComponent<RectTransform>().sizeDelta.x, numRows * UISettings.Instance.BUILDING_MODE_SPACING_Y_DOORS + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM);
        m_doorPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_doorPanel.GetComponent<RectTransform>().sizeDelta.y / 2);
    }

    /// <summary>
    /// Recolours the existing door buttons without recreating them. The buttons are reached by a
    /// running index, which assumes that m_doorButtons holds exactly the buttons CreateDoorButtons
    /// made and that the database still yields them in the same order.
    /// </summary>
    public void UpdateDoorButtons()
    {

        int numButtons = 0;
        foreach (GameDBDoor door in Database.Instance.GetEntries<GameDBDoor>())
        {
            if (!door.HiddenInUI)
            {
                m_doorButtons[numButtons].GetComponentsInChildren<Image>()[0].color = (door.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID) ? UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION : new Color(1f, 1f, 1f, 0f);

				// Each door's tint is the colour at the stored index of that door's own colour
				// set, so every colour set a door uses needs an entry in m_materialColorDoors.
				GameDBColorSet colorSet = GetColorSet(door);

                m_doorButtons[numButtons].GetComponentsInChildren<Image>()[1].color = MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorDoors[colorSet]]);
                ++numButtons;
            }
        }

        foreach (GameDBPrefabObject prefabDoor in Database.Instance.GetEntries<GameDBPrefabObject>())
        {
            if (prefabDoor.HasTag("ui_door"))
            {
                // A prefab door is highlighted only when no regular object id is selected and the
                // selected prefab's DatabaseID equals this entry's.
                m_doorButtons[numButtons].GetComponentsInChildren<Image>()[0].color = string.IsNullOrEmpty(MapEditorController.sm_instance.m_currentObjectDatabaseID) && PrefabManager.sm_instance.m_selectedGameDBPrefab != null && prefabDoor.DatabaseID.Equals(PrefabManager.sm_instance.m_selectedGameDBPrefab.DatabaseID) ? UISettings.Instance.THEME_COLOR_BUILDING_MODE_SELECTION : new Color(1f, 1f, 1f, 0f);

				var colorSet = GetColorSet(prefabDoor);

                m_doorButtons[numButtons].GetComponentsInChildren<Image>()[1].color = MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorDoors[colorSet]]);
                ++numButtons;
            }
        }
    }

    /// <summary>
    /// Lays out the room buttons of the active department in four blocks: required clinic rooms,
    /// optional clinic rooms, required hospitalization rooms and optional hospitalization rooms.
    /// Each optional block starts on a fresh row of 4. When the department has no clinic room list,
    /// the method returns right after clearing the old buttons.
    /// </summary>
    public void UpdateRoomButtons()
    {
        int numButtons = 0;
        foreach (GameObject buttonObject in m_roomButtons)
        {
            GameObject DestroyButtonFloor = buttonObject;
            DestroyImmediate(DestroyButtonFloor);
        }
        m_roomButtons.Clear();

        GameDBDepartment departmentType = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();

        if (departmentType.RequiredRoomsClinic == null)
        {
            return;
        }

        // Place required rooms together in the first lines
        foreach (GameDBDepartmentRoomRequirement req in departmentType.RequiredRoomsClinic)
        {
            // A MinCount above zero makes a room required, and those rooms fill the first rows.
            if (req.MinCount > 0)
            {
                CreateRoomButton(
                    numButtons++,
                    req.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(),
                    IconManager.Instance.GetIcon(req.RoomDatabaseEntryRef.Entry.IconIndex)
                );
            }
        }

        // Skip the unused button slots until the next line where optional rooms start
        numButtons = (numButtons - 1) / 4 * 4 + 4;

        // Optional rooms, with the locked icon when the room is locked
        foreach (GameDBDepartmentRoomRequirement req in departmentType.RequiredRoomsClinic)
        {
            if (req.MinCount == 0)
            {
                // A locked room uses the icon right after its usual one in IconManager, which is
                // why the locked flag adds 1 to IconIndex.
                bool roomIsLocked = InsuranceManager.Instance.IsRoomLocked(req.RoomDatabaseEntryRef.Entry);
                CreateRoomButton(
                    numButtons++,
                    req.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(),
                    IconManager.Instance.GetIcon(req.RoomDatabaseEntryRef.Entry.IconIndex + (roomIsLocked ? 1 : 0))
                );
            }
        }

        // Hospitalization rooms are optional per department, so both of their blocks check for
        // null first. The rounding between them still runs either way.
        if (departmentType.RequiredRoomsHospitalization != null)
        {
            // Repeat the same for hospitalization rooms
            foreach (GameDBDepartmentRoomRequirement req in departmentType.RequiredRoomsHospitalization)
            {
                if (req.MinCount > 0)
                {
                    CreateRoomButton(
                        numButtons++,
                        req.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(), IconManager.Instance.GetIcon(req.RoomDatabaseEntryRef.Entry.IconIndex)
                    );
                }
            }
        }

        // Skip the unused button slots until the next line where optional rooms start
        numButtons = (numButtons - 1) / 4 * 4 + 4;

        if (departmentType.RequiredRoomsHospitalization != null)
        {
            foreach (GameDBDepartmentRoomRequirement req in departmentType.RequiredRoomsHospitalization)
            {
                if (req.MinCount == 0)
                {
                    bool roomIsLocked = InsuranceManager.Instance.IsRoomLocked(req.RoomDatabaseEntryRef.Entry);
                    CreateRoomButton(
                        numButtons++,
                        req.RoomDatabaseEntryRef.Entry.DatabaseID.ToString(),
                        IconManager.Instance.GetIcon(req.RoomDatabaseEntryRef.Entry.IconIndex + (roomIsLocked ? 1 : 0))
                    );
                }
            }
        }
    }
}
