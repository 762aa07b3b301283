/*
 * Builds and refreshes the map editor's building palettes, which are the type buttons, the colour
 * swatches and the page arrows, and wires the editor buttons to their actions. LateInit runs the
 * one-time setup in a fixed order. Each Create*Palette rebuilds a list of swatch buttons before
 * the matching Update*Palette indexes into that list. Floor and wall swatches send their colour
 * straight to OnColorAction. Door and object swatches are rebound to send a slot index into the
 * currently selected colour set. UpdateScrolling recomputes the page count for the active category
 * and clamps m_page before refreshing that category's buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour
{
	/// <summary>
	/// Runs setup in dependency order. The palettes are created before UpdateDoorPalette and
	/// UpdateObjectPalette index into their button lists, and m_currentFloorSprites is allocated
	/// before the cursor reads from it.
	/// </summary>
	private void LateInit()
	{
		this.UpdateObjectList();

		// Every colour set starts at slot 0, in both the object map and the door map. The two
		// loops fill separate dictionaries with the same keys.
		foreach (GameDBColorSet colorSet in (Database.Instance.GetEntries<GameDBColorSet>()))
		{
			m_materialColorObjects[colorSet] = 0;
		}

		foreach (GameDBColorSet colorSet in (Database.Instance.GetEntries<GameDBColorSet>()))
		{
			m_materialColorDoors[colorSet] = 0;
		}

		foreach (GameDBFloorType floorType in (Database.Instance.GetEntries<GameDBFloorType>()))
		{
			m_floorTypeVariationIndex[floorType] = 0;
		}

		// Loaded once and assigned to the images of tile and wall type buttons. The `as` cast
		// gives null if the resource is not a Material.
		m_uiColorReplacementMaterial = Resources.Load("Materials/ui_color_replacement", typeof(Material)) as Material;

		// User prefabs are saved under persistentDataPath with false as the second argument. The
		// developer button below saves under streamingAssetsPath with true.
		m_buttonPrefabSave.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.OnButtonPrefabSaveClicked(Path.Combine(Application.persistentDataPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath), false);
			InGameMenuController.Instance.m_activeDialogType = DialogType.SavePrefab;
		});
		m_buttonPrefabDelete.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			// Deletes only while a prefab is being placed and a user prefab name is set. Otherwise
			// the click does nothing and plays no sound.
			if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab && !string.IsNullOrEmpty(m_currentUserPrefab))
			{
				string path = Path.Combine(Path.Combine(Application.persistentDataPath,
					SettingsManager.Instance.m_gameSettings.m_prefabsPath), m_currentUserPrefab);
				FileInfo fileInfo = new FileInfo(path);
				fileInfo.Delete();

				// Rebuilds the user prefab list so the deleted file's button disappears.
				this.UpdatePrefabButtons(BuildingModeCategories.SAVED_USER_PREFABS);

				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
			}
		});

		// The developer save button may be absent. When present, it is hidden in non-developer
		// builds and gets a click handler only in developer builds.
		if (m_DEBUG_buttonDevPrefabSave != null)
		{
			if (!DebugControllerEngine.DEVELOPER_BUILD)
			{
				m_DEBUG_buttonDevPrefabSave.SetActive(value: false);
			}
			else
			{
				m_DEBUG_buttonDevPrefabSave.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
				{
					this.OnButtonPrefabSaveClicked(Path.Combine(Application.streamingAssetsPath, SettingsManager.Instance.m_gameSettings.m_prefabsPath), true);
					InGameMenuController.Instance.m_activeDialogType = DialogType.SavePrefab;
				});
			}
		}

		// Grid indexed as [x, y] by the texture index from TileTextureHelper, as the cursor sprite
		// lookup below does.
		m_currentFloorSprites = new Sprite[16, 32];
		m_buttonLeft.GetComponent<Button>().onClick.AddListener(delegate
		{
			// m_page is decremented and then clamped at 0, so a click on page 0 stays on page 0.
			// UpdateScrolling then refreshes the active category.
			if (m_page >= 0)
			{
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_DOWN", 1f);
			}

			this.m_page--;
			this.m_page = Math.Max(0, this.m_page);
			this.UpdateScrolling();
		});
		m_buttonRight.GetComponent<Button>().onClick.AddListener(delegate
		{
			// The sound plays only when a later page exists. m_page is incremented anyway and
			// pulled back by UpdateScrolling's clamp: with 3 pages, page 2 becomes 3 and is
			// clamped back to 2.
			if (m_page < m_pageCount - 1)
			{
				UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_SCROLL_UP", 1f);
			}

			this.m_page++;
			this.UpdateScrolling();
		});
		m_buttonObjectsAll.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			// Clears the filter and returns to the first page, so the object list shows all
			// entries again.
			this.m_page = 0;
			this.m_objectFilters = null;
			this.UpdateObjectButtons();
		});
		this.CountObjects();
		this.UpdateFloorButtons();
		this.UpdateWallButtons();
		this.CreateFloorPalette();
		this.CreateWallPalette();
		this.CreateDoorPalette();
		this.UpdateDoorPalette();
		// The starting floor and wall colours are the first entries of the same colour sets the
		// palettes were built from. They are converted with GetUnityColor rather than the
		// divide-by-256 used for the swatches.
		m_materialColorFloors = MapEditorController.GetUnityColor(Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_FLOORS").Colors[0]);
        m_materialColorWalls = MapEditorController.GetUnityColor(Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_WALLS").Colors[0]);

		this.UpdateFloorPaletteBackground();
		this.UpdateWallPaletteBackground();
		this.UpdateDoorPaletteBackground();
		this.CreateObjectPalette();
		this.UpdateObjectPalette();
		m_buttonDeleteDoors.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.OnDoorButtonAction(KEYWORD_DELETE);
		});
		m_buttonDeleteRooms.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.OnRoomButtonAction(KEYWORD_DELETE);
		});
		m_buttonDeleteRoomsInPrefabs.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.OnRoomButtonAction(KEYWORD_DELETE);
		});
		m_buttonMarkFree.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			// The free, staff-only and closed buttons map to PEDESTRIAN, PATIENT_PROCEDURE and
			// STAFF. The right-hand copies below use the same mapping.
			this.SetSettingAccessRights(AccessRights.PEDESTRIAN);
		});
		m_buttonMarkStaffOnly.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.SetSettingAccessRights(AccessRights.PATIENT_PROCEDURE);
		});
		m_buttonMarkClosed.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.SetSettingAccessRights(AccessRights.STAFF);
		});
		m_buttonDeleteRoomsRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.OnRoomButtonAction(KEYWORD_DELETE);
		});
		m_buttonMarkFreeRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.SetSettingAccessRights(AccessRights.PEDESTRIAN);
		});
		m_buttonMarkStaffOnlyRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.SetSettingAccessRights(AccessRights.PATIENT_PROCEDURE);
		});
		m_buttonMarkClosedRight.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.SetSettingAccessRights(AccessRights.STAFF);
		});
		m_buttonAddFoundationWalls.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			// Walls span from (1, 1) to the floor size minus (1, 1). On a 64 by 64 floor that is
			// (1, 1) to (63, 63).
			MapEditorController.sm_instance.AddFoundationWalls(new Vector2i(1, 1), Hospital.Instance.GetCurrentFloor().Size - new Vector2i(1, 1));
		});
		m_buttonCreateNewFloor.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			// Both add-floor buttons cancel the current action before showing the confirmation
			// panel.
			CancelWhateverAction();
			m_panelConfirmAddFloor.SetActive(true);
		});
		m_buttonCreateNewFloorBig.GetComponent<Button>().onClick.AddListener(delegate
		{
			CancelWhateverAction();
			m_panelConfirmAddFloor.SetActive(true);
		});
		this.UpdateRoomButtons();
		this.CreateDoorButtons();
		this.UpdateDoorButtons();
		this.UpdateObjectButtons();

		m_buttonDeleteObjects.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.ObjectButtonAction(KEYWORD_DELETE);
			// Only the building-panel delete sets the object panel highlight to 1. The
			// prefab-panel delete below leaves the highlight as it is.
			this.m_buildingPanel.GetComponent<BuildingPanelController>().SetObjectPanelHighlight(1);
		});
		m_buttonDeleteObjectsPrefabPanel.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate
		{
			this.ObjectButtonAction(KEYWORD_DELETE);
		});
		// Both prefab lists are filled at startup, so either category can be opened without a
		// rebuild.
		this.UpdatePrefabButtons(BuildingModeCategories.SAVED_USER_PREFABS);
		this.UpdatePrefabButtons(BuildingModeCategories.SAVED_DEV_PREFABS);

		// The tile selection holds 9604 quads. It has vertex colours, unlike the edge and line selections.
		this.m_selectionObject = new RendererObject("TileSelection", "Materials/floor_selection", "Textures/tiles_4096_atlas.png", 9604, twoTextures: false, vertexColors: true, this.m_selectionHierarchyParent);
		this.m_edgeSelectionObject = new RendererObject("EdgeSelection", "Materials/walls", "Textures/tiles_4096_atlas.png", 1, this.m_selectionHierarchyParent);
		this.m_lineSelectionObject = new RendererObject("LineSelection", "Materials/floor", "Textures/tiles_4096_atlas.png", 128, this.m_selectionHierarchyParent);
		// Two crosshair renderers are created, one named for each diagonal, each with room for 96
		// quads.
		this.m_crosshairSelectionObjectSWNE = new RendererObject("CrossHairSelection", "Materials/floor_selection", "Textures/tiles_4096_atlas.png", 96, twoTextures: false, vertexColors: true, this.m_selectionHierarchyParent);
		// Renderer.material returns a per-renderer material instance. The 0.2 opacity therefore
		// dims only this crosshair, not the tile selection that uses the same material resource.
		this.m_crosshairSelectionObjectSWNE.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.2f);
		this.m_crosshairSelectionObjectSENW = new RendererObject("CrossHairSelection", "Materials/floor_selection", "Textures/tiles_4096_atlas.png", 96, twoTextures: false, vertexColors: true, this.m_selectionHierarchyParent);
		this.m_crosshairSelectionObjectSENW.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", 0.2f);
		this.m_cursorObject = new GameObject("Cursor");
		this.m_cursorTextObject = new GameObject("CursorText");
		this.m_cursorTextObject.AddComponent<TextMesh>();
		// The cursor shows the sprite stored at the texture index that TileTextureHelper gives for
		// 0.
		Vector2i textureIndex = TileTextureHelper.GetTextureIndex(0);
		this.m_cursorObject.AddComponent<SpriteRenderer>().sprite = this.m_currentFloorSprites[textureIndex.m_x, textureIndex.m_y];
		this.m_cursorObject.GetComponent<SpriteRenderer>().material = Resources.Load("Materials/walls", typeof(Material)) as Material;
		RouteVisualizer.InitInstance(IconManager.Instance.GetIcon(161), IconManager.Instance.GetIcon(160));
		m_departmentSelectionPanel.GetComponent<SelectDepartmentIconPanelController>().CreateButtons();

		// The last-used IDs default to the first wall entry and the first floor type entry, and
		// the outdoor floor defaults to the concrete brick type. Indexing [0] throws if either
		// entry array is empty.
		m_lastWallTypeDatabaseID = Database.Instance.GetEntries<GameDBWall>()[0].DatabaseID.ToString();
		m_lastFloorTypeDatabaseID = Database.Instance.GetEntries<GameDBFloorType>()[0].DatabaseID.ToString();
		m_lastOutdoorFloorTypeDatabaseID = Database.Instance.GetEntry<GameDBFloorType>("FLOOR_TYPE_CONCRETE_BRICK").DatabaseID.ToString();
    }

    /// <summary>
    /// Puts the editor into access-rights painting. The rights value is stored in
    /// m_currentEntityType as a uint, and the mouse is switched to rectangle selection so an area
    /// can be marked.
    /// </summary>
    private void SetSettingAccessRights(AccessRights accessRights)
    {
        MapEditorController.sm_instance.m_mapEditorState = MapEditorState.SettingAccessRights;
        MapEditorController.sm_instance.m_currentEntityType = (uint)accessRights;
        this.m_mouseMode = MouseSelectionMode.Rectangle;
    }

    /// <summary>
    /// Both lists are cleared before refilling, so repeated calls do not duplicate entries. Each
    /// list is sorted by its localized display text with String.Compare.
    /// </summary>
    private void UpdateObjectList()
    {
        this.m_objectsSorted.Clear();
        this.m_objectsSorted.AddRange(Database.Instance.GetEntries<GameDBObject>());
        this.m_objectsSorted.Sort((GameDBObject gameDBObject1, GameDBObject gameDBObject2)
            => String.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1),
                StringTable.GetInstance().GetLocalizedText(gameDBObject2)));
        this.m_compositeObjectsSorted.Clear();
        this.m_compositeObjectsSorted.AddRange(Database.Instance.GetEntries<GameDBCompositeObject>());
        this.m_compositeObjectsSorted.Sort(((GameDBCompositeObject gameDBObject1, GameDBCompositeObject gameDBObject2)
            => String.Compare(StringTable.GetInstance().GetLocalizedText(gameDBObject1),
                StringTable.GetInstance().GetLocalizedText(gameDBObject2))));
    }

    private void UpdateScrolling()
	{
		if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.OBJECTS)
		{
			// This is a ceiling division. For 25 objects at 12 per page: 1 + 24 / 12 = 3 pages.
			// For 24 objects: 1 + 23 / 12 = 2. For 0 objects: 1 + (-1) / 12 = 1, since integer
			// division truncates toward zero, and m_page clamps to 0.
			this.m_pageCount = 1 + (this.m_totalObjectCount - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
			this.m_page = Math.Min(this.m_page, this.m_pageCount - 1);
			this.UpdateObjectButtons();
		}
		else if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.SAVED_USER_PREFABS || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.SAVED_DEV_PREFABS || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.PREFAB_CATEGORY)
		{
			// Prefab pages use their own per-page setting, and the active prefab category is
			// refreshed.
			this.m_pageCount = 1 + (this.m_totalPrefabCount - 1) / UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE;
			this.m_page = Math.Min(this.m_page, this.m_pageCount - 1);
			UpdatePrefabButtons(BuildingPanelController.Instance.m_mainCategory);
		}
		else if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.FLOORS || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.FLOORS_OUTDOORS)
		{
			// Floor types with HiddenInUI set take no slot. Indoor and outdoor floor categories
			// both count every visible floor type and use the object per-page setting.
			int visibleFloorCount = 0;

			foreach (GameDBFloorType floor in Database.Instance.GetEntries<GameDBFloorType>())
			{
				if (!floor.HiddenInUI)
				{
					visibleFloorCount++;
				}
			}

			this.m_pageCount = 1 + (visibleFloorCount - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
			this.m_page = Math.Min(this.m_page, this.m_pageCount - 1);
			this.UpdateFloorButtons();
		}
		else if (BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.WALLS || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.WALLS_RECTANGLE || BuildingPanelController.Instance.m_mainCategory == BuildingModeCategories.FOUNDATIONS_DELETE_WALLS)
		{
			// Walls marked Hidden are left out of the count. Categories not matched by any branch
			// keep m_page unchanged and refresh nothing.
			int visibleWallCount = 0;

			foreach (GameDBWall database in Database.Instance.GetEntries<GameDBWall>())
			{
				if (!database.Hidden)
				{
					visibleWallCount++;
				}
			}
			this.m_pageCount = 1 + (visibleWallCount - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
			this.m_page = Math.Min(this.m_page, this.m_pageCount - 1);
			this.UpdateWallButtons();
		}
	}

	/// <summary>
	/// Old swatches are destroyed before the list is cleared, so a rebuild leaves no stray buttons.
	/// Swatches are laid out five per row: colour 7 goes to column 2, row 1, with rows stepping
	/// downward. Channels are divided by 256, so 255 becomes about 0.996. Index -1 makes each
	/// swatch send its colour directly.
	/// </summary>
	private void CreateFloorPalette()
	{
		int colorIndex = 0;

		foreach (GameObject floorColorButton in this.m_floorColorButtons)
		{
			DestroyImmediate(floorColorButton);
		}

		this.m_floorColorButtons.Clear();

		foreach (GameDBColor colorPreset in Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_FLOORS").Colors)
		{
			int columnIndex = colorIndex % 5;
			int rowIndex = colorIndex / 5;

			Color color = new Color((float)(int)colorPreset.R / 256f, (float)(int)colorPreset.G / 256f, (float)(int)colorPreset.B / 256f);
			CreateColorButton(this.m_tileColorsPanel.transform, new Vector3(columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000f), new Vector2(32f, 32f), IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM), color, this.m_floorColorButtons, BuildingModeItemType.FLOOR, -1);
			colorIndex++;
		}
	}

	/// <summary>
	/// Same five-per-row layout, built from the wall colour set; clicks send the colour with the
	/// WALL type.
	/// </summary>
	private void CreateWallPalette()
	{
		int colorIndex = 0;

		foreach (GameObject wallColorButton in this.m_wallColorButtons)
		{
			DestroyImmediate(wallColorButton);
		}

		this.m_wallColorButtons.Clear();

		foreach (GameDBColor colorPreset in Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_WALLS").Colors)
		{
			int columnIndex = colorIndex % 5;
			int rowIndex = colorIndex / 5;

			Color color = new Color((float)(int)colorPreset.R / 256f, (float)(int)colorPreset.G / 256f, (float)(int)colorPreset.B / 256f);
			CreateColorButton(this.m_wallColorsPanel.transform, new Vector3(columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000f), new Vector2(32f, 32f), IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM), color, this.m_wallColorButtons, BuildingModeItemType.WALL, -1);
			colorIndex++;
		}
	}

	/// <summary>
	/// Built from the default door set, which is also recorded as the current door set.
	/// UpdateDoorPalette later recolours and rebinds these same buttons.
	/// </summary>
	private void CreateDoorPalette()
	{
		int colorIndex = 0;

		foreach (GameObject doorColorButton in this.m_doorColorButtons)
		{
			DestroyImmediate(doorColorButton);
		}

		this.m_doorColorButtons.Clear();

		foreach (GameDBColor colorPreset in Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS").Colors)
		{
			int columnIndex = colorIndex % 5;
			int rowIndex = colorIndex / 5;

			Color color = new Color((float)(int)colorPreset.R / 256f, (float)(int)colorPreset.G / 256f, (float)(int)colorPreset.B / 256f);
			CreateColorButton(this.m_doorColorsPanel.transform, new Vector3(columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X, -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000f), new Vector2(32f, 32f), IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM), color, this.m_doorColorButtons, BuildingModeItemType.DOOR, -1);
			colorIndex++;
		}

		m_currentColorSetDoors = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS");
	}

	public void UpdateDoorPalette()
	{
        // The colour set is the selected door's own set, else the selected prefab's set, else the
        // default door set. With neither a door nor a prefab selected, only the background is
        // refreshed.
        GameDBDoor selectedDoor = Database.Instance.GetEntry<GameDBDoor>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        GameDBPrefabObject gameDBPrefab = PrefabManager.sm_instance.m_selectedGameDBPrefab;
        if (selectedDoor != null || gameDBPrefab != null)
        {
            GameDBColorSet gameDBColorSet = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS");
            if (selectedDoor != null && selectedDoor.ColorSetRef != null)
            {
                gameDBColorSet = selectedDoor.ColorSetRef.Entry;
            }
            else if (gameDBPrefab != null && gameDBPrefab.ColorSetRef != null)
            {
                gameDBColorSet = gameDBPrefab.ColorSetRef.Entry;
            }

            int colorIndex = 0;
            // Buttons are indexed by colour slot, so the chosen set must not have more colours
            // than CreateDoorPalette created buttons for the default door set.
            foreach (GameDBColor colorPreset in gameDBColorSet.Colors)
            {
                // The loop counter is copied so each listener keeps its own index. Capturing colorIndex
                // directly would give every button the final count.
                int colorCallbackIndex = colorIndex;
                Color tileColor = new Color((float)(int)colorPreset.R / 256f, (float)(int)colorPreset.G / 256f, (float)(int)colorPreset.B /
                                                                                                                256f);
                this.m_doorColorButtons[colorIndex].SetActive(value: true);
                // Tints the second Image found under the button, the same image CreateColorButton
                // coloured.
                this.m_doorColorButtons[colorIndex].GetComponentsInChildren<Image>()[1].color = tileColor;
                // Removing the runtime listeners drops the colour-based handler from
                // CreateColorButton, which only logs a warning for doors, before the index-based
                // handler is added.
                this.m_doorColorButtons[colorIndex].GetComponent<Button>().onClick.RemoveAllListeners();
                this.m_doorColorButtons[colorIndex].GetComponent<Button>().onClick.AddListener(delegate
                {
                    OnColorAction(colorCallbackIndex, BuildingModeItemType.DOOR);
                }
                );
                colorIndex++;
            }
            // Hides the buttons beyond the set's colour count. With 8 buttons and 5 colours,
            // buttons 5 to 7 are hidden.
            for (int j = 0; j < this.m_doorColorButtons.Count; j++)
            {
                this.m_doorColorButtons[j].SetActive(j < gameDBColorSet.Colors.Length);
            }

            m_currentColorSetDoors = gameDBColorSet;
        }

        UpdateDoorPaletteBackground();
	}

	/// <summary>
	/// Creates five grey placeholder swatches, each bound to its slot index 0 to 4.
	/// UpdateObjectPalette later gives them real colours.
	/// </summary>
	private void CreateObjectPalette()
	{
        int buttonIndex = 0;
        foreach (GameObject objectColorButton in this.m_objectColorButtons)
        {
            DestroyImmediate(objectColorButton);
        }

        this.m_objectColorButtons.Clear();

        for (int colorIndex = 0; colorIndex < 5; colorIndex++)
        {
            int columnIndex = buttonIndex % 5;
            int rowIndex = buttonIndex / 5;

            CreateColorButton(m_objectColorsPanel.transform,
                new Vector3(columnIndex * UISettings.Instance.BUILDING_MODE_SPACING_X_PALETTE + UISettings.Instance.BUILDING_MODE_BORDER_X,
                    -rowIndex * UISettings.Instance.BUILDING_MODE_SPACING_Y_PALETTE, 1000f), new Vector2(32f, 32f),
                IconManager.Instance.GetIcon(IconManager.ICON_PALETTE_ITEM),
                Color.gray, this.m_objectColorButtons,
                BuildingModeItemType.OBJECT, colorIndex);
            buttonIndex++;
        }

        m_currentColorSetObjects = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT");
    }

    public void UpdateObjectPalette()
	{
		// The current ID is looked up as a plain object, a composite object and a prefab. Each
		// lookup that does not match is expected to give null.
		GameDBObject objectEntry = Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
		GameDBCompositeObject compositeObjectEntry = Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
		GameDBPrefabObject gameDBPrefab = Database.Instance.GetEntry<GameDBPrefabObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
		int colorIndex = 0;

		if (objectEntry != null || compositeObjectEntry != null || gameDBPrefab != null)
		{
			// A prefab starts from the radiology set and anything else from the default set. An
			// object's own set, or the first composite part's set, then overrides that choice.
			GameDBColorSet gameDBColorSet = ((gameDBPrefab == null) ?
				Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT") :
				Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECT_RADIOLOGY"));

			if (objectEntry != null && objectEntry.ColorSetRef != null)
			{
				gameDBColorSet = objectEntry.ColorSetRef.Entry;
			}
			else if (compositeObjectEntry != null && compositeObjectEntry.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef != null)
			{
				gameDBColorSet = (GameDBColorSet)compositeObjectEntry.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef;
			}

			// Only five object buttons exist, so a colour set with more than five colours would
			// index past the list.
			foreach (GameDBColor colorPreset in gameDBColorSet.Colors)
			{
				int colorCallbackIndex = colorIndex;
				Color tileColor = new Color((float)(int)colorPreset.R / 256f, (float)(int)colorPreset.G / 256f, (float)(int)colorPreset.B /
					256f);
				this.m_objectColorButtons[colorIndex].SetActive(value: true);
				this.m_objectColorButtons[colorIndex].GetComponentsInChildren<Image>()[1].color = tileColor;
				this.m_objectColorButtons[colorIndex].GetComponent<Button>().onClick.RemoveAllListeners();
				this.m_objectColorButtons[colorIndex].GetComponent<Button>().onClick.AddListener(delegate
				{
					this.OnColorAction(colorCallbackIndex, BuildingModeItemType.OBJECT);
				}
				);
				colorIndex++;
			}
			for (int j = 0; j < this.m_objectColorButtons.Count; j++)
			{
				this.m_objectColorButtons[j].SetActive(j < gameDBColorSet.Colors.Length);
			}

			m_currentColorSetObjects = gameDBColorSet;
		}

		this.UpdateObjectPaletteBackground();
		// colorIndex counts the colours applied. The panel is shown only with two or more colours.
		// With one colour or no selection it is hidden, and the bottom panel moves back from -74
		// to 0.
		this.m_objectColorsPanel.SetActive(colorIndex > 1);
		this.m_objectBottomPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, (colorIndex > 1) ? (-74) : 0);
	}

    /// <summary>
    /// Objects that belong to a composite are not counted on their own; each composite counts once.
    /// UpdateScrolling uses this total for the object page count.
    /// </summary>
    private void CountObjects()
	{
		this.m_totalObjectCount = 0;

		foreach (GameDBObject database in Database.Instance.GetEntries<GameDBObject>())
		{
			if (!database.PartOfCompositeObject)
			{
				this.m_totalObjectCount++;
			}
		}

		this.m_totalObjectCount += Database.Instance.GetEntries<GameDBCompositeObject>().Length;
	}

	/// <summary>
	/// Resets to page 0 so the filtered list starts at its first page.
	/// </summary>
	public void SetObjectFilter(string[] filters)
	{
		this.m_page = 0;
		this.m_objectFilters = filters;
		this.UpdateObjectButtons();
	}

	/// <summary>
	/// The page text stays active either way, but is blanked when the arrows are hidden.
	/// </summary>
	public void SetPageButtonsActive(bool active)
	{
		this.m_buttonLeft.SetActive(active);
		this.m_buttonRight.SetActive(active);
		this.m_textPage.SetActive(true);

		if (!active)
		{
			this.m_textPage.GetComponent<Text>().text = string.Empty;
        }
	}

    /// <summary>
    /// The button is placed half its own height below the given position. Its click captures
    /// floorTypeID, and the button is tracked in both m_allButtons and m_floorButtons.
    /// </summary>
    public void CreateTileTypeButton(Transform panel, Vector3 position, Vector2 size, string floorTypeID, int iconIndex)
	{
		GameObject gameObject = Instantiate(this.m_tileButtonPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		gameObject.transform.SetParent(panel, worldPositionStays: false);
		gameObject.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0f, gameObject.GetComponent<RectTransform>().sizeDelta.y / 2f, 0f);
        Image image = gameObject.GetComponentsInChildren<Image>()[1];
        gameObject.GetComponentInChildren<IconController>().SetIcon(iconIndex);
        image.material = m_uiColorReplacementMaterial;
        gameObject.GetComponentInChildren<Text>().text = string.Empty;
		gameObject.GetComponent<Button>().onClick.AddListener(delegate
		{
			this.OnFloorButtonAction(floorTypeID);
		});
		gameObject.AddComponent<HoverTooltipDelay>();
		gameObject.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.FLOOR, floorTypeID);
		this.m_allButtons.Add(gameObject);
		this.m_floorButtons.Add(gameObject);
	}

    /// <summary>
    /// The sprite is optional. When it is null, the prefab's own image and material are kept and
    /// only the click, tooltip and tracking are set up.
    /// </summary>
    public void CreateWallTypeButton(Transform panel, Vector3 position, Vector2 size, string typeID, Sprite sprite)
	{
		GameObject gameObject = Instantiate(this.m_wallButtonPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		gameObject.transform.SetParent(panel, worldPositionStays: false);
		gameObject.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0f, gameObject.GetComponent<RectTransform>().sizeDelta.y / 2f, 0f);
        if (sprite != null)
        {
            Image image = gameObject.GetComponentsInChildren<Image>()[1];
            image.sprite = sprite;
            image.material = m_uiColorReplacementMaterial;
        }
        gameObject.GetComponent<Button>().onClick.AddListener(delegate
		{
			this.OnWallButtonAction(typeID, true);
		});
		gameObject.AddComponent<HoverTooltipDelay>();
		gameObject.AddComponent<BuildingModeButtonController>().Init(BuildingModeItemType.WALL, typeID);
		this.m_allButtons.Add(gameObject);
		this.m_wallButtons.Add(gameObject);
	}

    /// <summary>
    /// Built from the wall button prefab with its inner rect set to 40 by 40. Index -1 binds the
    /// colour-based handler; any other index binds the slot-based handler. The new button is added
    /// to both m_allButtons and the caller's list.
    /// </summary>
    public void CreateColorButton(Transform panel, Vector3 position, Vector2 size, Sprite sprite, Color color, List<GameObject> buttons, BuildingModeItemType type, int index)
	{
		GameObject gameObject = Instantiate(this.m_wallButtonPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
		gameObject.transform.SetParent(panel, worldPositionStays: false);
		gameObject.GetComponent<RectTransform>().anchoredPosition = position - new Vector3(0f, gameObject.GetComponent<RectTransform>().sizeDelta.y / 2f, 0f);
        if (sprite != null)
        {
            Image image = gameObject.GetComponentsInChildren<Image>()[1];
            gameObject.GetComponentsInChildren<RectTransform>()[1].sizeDelta = new Vector2(40f, 40f);
            image.sprite = sprite;
            image.color = color;
        }
        if (index == -1)
		{
			gameObject.GetComponent<Button>().onClick.AddListener(delegate
			{
				this.OnColorAction(color, type);
			});
		}
		else
		{
			gameObject.GetComponent<Button>().onClick.AddListener(delegate
			{
				this.OnColorAction(index, type);
			});
		}

		gameObject.AddComponent<HoverTooltipDelay>();
		this.m_allButtons.Add(gameObject);
		buttons.Add(gameObject);
	}

	/// <summary>
	/// Floors and walls take the colour directly and refresh their buttons and palette background.
	/// Doors and objects are chosen by slot index, so a colour here only logs a warning. The beep
	/// plays in every case.
	/// </summary>
	public void OnColorAction(Color color, BuildingModeItemType type)
	{
		switch (type)
		{
		case BuildingModeItemType.FLOOR:
			m_materialColorFloors = color;
			UpdateFloorButtons();
			UpdateFloorPaletteBackground();
			break;
		case BuildingModeItemType.WALL:
			m_materialColorWalls = color;
			UpdateWallButtons();
			UpdateWallPaletteBackground();
			break;
		case BuildingModeItemType.DOOR:
			Debug.LogWarning("OnColorAction with color instead of index (for door)");
			break;
		case BuildingModeItemType.OBJECT:
			Debug.LogWarning("OnColorAction with color instead of index (for object)");
			break;
		}
		UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_BEEP", 1f);
	}
}
