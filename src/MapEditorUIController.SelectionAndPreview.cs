/*
 * Builds the map editor's placement feedback for each frame: the cursor sprite and its text, tile
 * and edge selection highlights, the wall drag line, and preview objects for single, composite and
 * prefab placements. UpdateCursor branches on MapEditorController's editor state and hands off to
 * the drag, object, composite and prefab helpers. Those helpers end in UpdateTileSelection, which
 * draws a tile range through the current floor renderer. State is shared through fields:
 * m_lastLocationValid holds the latest placement verdict and tints the selection objects,
 * m_currentCost feeds the cursor text, and m_selectionStart with m_dragging carry a drag from one
 * frame to the next. UpdateCursor resets m_lastLocationValid to ALLOWED before any branch runs, so
 * the tint reflects only checks made during that call.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Solrelix;
using GLib;

public partial class MapEditorUIController : MonoBehaviour 
{ 
	#region map editor functionality

	/// <summary>
	/// Draws the selection for the start..end range with highlighting picked from the editor state
	/// alone: ONLY_INDOORS_VALID while placing a wall rectangle, VALID otherwise. The last argument
	/// to UpdateSelectionGeometry is fixed at false here. The four-argument overload computes that
	/// flag from the foundation states instead.
	/// </summary>
	private void UpdateTileSelection(Vector2i start, Vector2i end, bool belowObjects)
	{
		 
		// Selection objects hang under this parent. Without it the method does nothing and leaves
		// any earlier selection geometry as it was.
		if (m_selectionHierarchyParent != null)
		{
			m_selectionObject.m_gameObject.SetActive(true);

			// -1 is kept in every state except PlacingCharacter, which passes a fixed sprite index
			// instead.
			int selectionSpriteIndex = -1;
			if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter)
			{
				selectionSpriteIndex = 484;
			}
			MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(
				start, 
				end,
				m_selectionObject,
				selectionSpriteIndex,
				MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle ? SelectionValidationHighlighting.ONLY_INDOORS_VALID : SelectionValidationHighlighting.VALID,
				belowObjects,
				false				
				);

			// The tint comes from m_lastLocationValid, not from the highlighting mode, so callers
			// must set that field before this call to colour the current result.
			ObjectRenderer.SetColorForObject(m_selectionObject.m_gameObject, m_lastLocationValid);
		}
   }

	/// <summary>
	/// Same as the overload above, but the caller chooses the highlighting. Wall rectangles are
	/// sent to a separate renderer routine.
	/// </summary>
	private void UpdateTileSelection(Vector2i start, Vector2i end, SelectionValidationHighlighting highlighting, bool belowObjects)
	{
		if (m_selectionHierarchyParent != null)
		{
			m_selectionObject.m_gameObject.SetActive(true);

			// UpdateSelectionGeometrySkipMiddle takes neither a sprite index nor the final flag
			// that the other branch passes.
			if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle)
			{
				MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometrySkipMiddle(
					start,
					end,
					m_selectionObject,
					highlighting,
					belowObjects
					);
			}
			else
			{
				int selectionSpriteIndex = -1;
				if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingCharacter)
				{
					selectionSpriteIndex = 484;
				}
				// The final flag is true only in the PlacingFoundations and BulldozingFoundations
				// states.
				MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSelectionGeometry(
					start,
					end,
					m_selectionObject,
					selectionSpriteIndex,
					highlighting,
					belowObjects,
					MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations
					);
			}

			ObjectRenderer.SetColorForObject(m_selectionObject.m_gameObject, m_lastLocationValid);
		}
	}

	/// <summary>
	/// Finds which of the four edges of the hovered tile the mouse is near. The mouse is mapped
	/// into isometric tile coordinates, and the fraction inside the tile decides the edge.
	/// tolerance is the width of the band along each edge, as a fraction of the tile.
	/// </summary>
	public Direction GetDirectionFromEdgeSelection(float tolerance)
	{
		Direction dir = Direction.None;

		Vector2 mousePos = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);
		// Adding half a tile makes the integer part name the tile and the fraction measure the
		// position within it.
		Vector2 iso = (IsometricUtils.IsometricToWorld(mousePos, Hospital.Instance.m_currentFloorIndex)) + new Vector2(0.5f, 0.5f);
			
		// For example, iso (3.8, 7.25) gives realUV (0.8, 0.25).
		Vector2 realUV = iso - new Vector2((int)iso.x, (int)iso.y);

		// This branch matches near the low-x side only where the point is closer to that side than
		// to the nearest y side, so corners split along the diagonal. With tolerance 0.33, (0.1,
		// 0.3) is SE, because 0.3 > 0.1. The point (0.2, 0.1) fails here and falls through to SW.
		if (realUV.x < tolerance && ((realUV.y < 0.5f && realUV.y > realUV.x) || (realUV.y > 0.5f && (1-realUV.y) > realUV.x)))
		{
			dir = Direction.SE;
		}
		else if (realUV.x > 1 - tolerance && ((realUV.y > 0.5f && realUV.x > realUV.y)|| (realUV.y < 0.5f && (1-realUV.y) < realUV.x)))
		{
			dir = Direction.NW;
		}
		else if (realUV.y < tolerance)
		{
			dir = Direction.SW;
		}
		else if (realUV.y > 1 - tolerance)
		{
			dir = Direction.NE;
		}
		// Points in the middle of the tile, such as (0.5, 0.5), return Direction.None.
		return dir;
	}

	/// <summary>
	/// Drives a straight wall drag on each frame. While the button is held, the line runs from the
	/// anchor to the mouse, snapped to one axis. Releasing after a real drag adds the walls.
	/// Afterwards the cursor text shows the line length and the price.
	/// </summary>
	public void UpdateLongEdgeDragging()
	{
		if (IsMouseInUI())
		{
			return;
		}

		Vector2i edgePos = GetEdgePosition();
		Vector2i endPos = Vector2i.ZERO_VECTOR;

		if (Input.GetMouseButton(0))
		{
			// m_dragging only becomes true on the frame the button goes down, further below. If
			// the press began elsewhere, the anchor keeps following the mouse.
			if (m_dragging == false)
			{
				m_selectionStart = edgePos;
			}

			// The line snaps to the axis with the larger offset. Start (2,5) with the mouse at
			// (9,6) gives end (9,5), and the mouse at (3,12) gives end (2,12). A tie goes to the y
			// axis.
			if (System.Math.Abs(m_selectionStart.m_x - edgePos.m_x) > System.Math.Abs(m_selectionStart.m_y - edgePos.m_y))
			{
				endPos = new Vector2i(edgePos.m_x, m_selectionStart.m_y);
			}
			else
			{
				endPos = new Vector2i(m_selectionStart.m_x, edgePos.m_y);
			}

			m_lineSelectionObject.m_gameObject.SetActive(true);
			MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(m_selectionStart, endPos, m_lineSelectionObject);

			// The edge within the tile is re-read on every held frame, using a 0.33 band.
			m_selectedEdge = GetDirectionFromEdgeSelection(0.33f);

			m_selectionEnd = endPos;

			if (Input.GetMouseButtonDown(0))
			{
				m_dragging = true;
			}
		}
		else
		{
			// create walls - this is the final click
			if (m_dragging && MapEditorController.sm_instance != null)
			{
				// The test compares only the current balance, not this drag's price. Delete mode
				// skips the test.
				if (Hospital.Instance.m_state.m_budget.m_currentBalance > 0 || MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE) // only allow to place walls if we can afford it
				{
					MapEditorController.sm_instance.AddWalls();

					// Selection objects are hidden only after walls are added. A refused release
					// instead plays a sound and blinks the balance text.
					HideAllSelectionObjects();
				}
				else
				{
					UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_FORBIDDEN", 1.0f);
					m_textBalance.GetComponent<Blinker>().Blink();
				}
			}

			// After release, the line shrinks to the single edge under the mouse, so the marker
			// follows the cursor between drags.
			m_dragging = false;
			m_lineSelectionObject.m_gameObject.SetActive(true);
			MapEditorController.sm_instance.CurrentFloorRenderer.CreateLineSelectionGeometry(edgePos, edgePos, m_lineSelectionObject);
		}

		m_cursorTextObject.SetActive(m_dragging);

		if (MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE)
		{
			m_currentCost = 0;
		}
		else
		{
			// The price covers the anchor up to this frame's snapped end. While the button is up,
			// endPos still holds its ZERO_VECTOR start value.
			Range2i actualRange = MapEditorController.sm_instance.GetSafeRange(m_selectionStart, endPos);
			m_currentCost = MapEditorController.sm_instance.GetAddWallsPrice(actualRange);
		}

		if (m_currentCost > 0)
		{
			// The length is the longer axis difference without +1, unlike the rectangle drag.
			// Start (2,5) and end (9,5) show 7.
			m_cursorTextObject.GetComponent<TextMesh>().text = "    " + (System.Math.Max(System.Math.Abs(m_selectionStart.m_x - m_selectionEnd.m_x), System.Math.Abs(m_selectionStart.m_y - m_selectionEnd.m_y))) + "\n    $" + m_currentCost;
		}
		else
		{
			m_cursorTextObject.GetComponent<TextMesh>().text = "    " + (System.Math.Max(System.Math.Abs(m_selectionStart.m_x - m_selectionEnd.m_x), System.Math.Abs(m_selectionStart.m_y - m_selectionEnd.m_y)));
		}
	}

	/// <summary>
	/// Highlights one edge quad of the hovered tile, chosen from m_selectedEdge, at depth -10. For
	/// Direction.None no geometry is rebuilt, but the object is still made active with whatever
	/// geometry it already held.
	/// </summary>
	private void VisualizeEdgeSelection()
	{
		Vector2i dragStart = GetTilePosition();

		// select which quad to highlight
		int selectionSpriteIndex = -1;
		switch(m_selectedEdge)
		{
		case Direction.NE:
			selectionSpriteIndex = 480;
			break;
		case Direction.NW:
			selectionSpriteIndex = 481;
			break;
		case Direction.SW:
			selectionSpriteIndex = 482;
			break;
		case Direction.SE:
			selectionSpriteIndex = 483;
			break;
		}

		if (selectionSpriteIndex != -1)
		{
			// The quad is tinted by m_lastLocationValid, so it takes the verdict from the latest
			// placement check.
			MapEditorController.sm_instance.CurrentFloorRenderer.UpdateSingleTile(dragStart, selectionSpriteIndex, -10.0f, m_edgeSelectionObject);

			ObjectRenderer.SetColorForObject(m_edgeSelectionObject.m_gameObject, m_lastLocationValid);
		}

		m_edgeSelectionObject.m_gameObject.SetActive(true);
	}

	/// <summary>
	/// Places and scales the cursor sprite and its text near the mouse, then picks the sprite, text
	/// and previews from the editor state. It runs the object and composite previews, and the
	/// rectangle drag feedback while dragging a wall rectangle.
	/// </summary>
	private void UpdateCursor()
	{
		Vector2i tilePosition = GetTilePosition();

		// The verdict resets on each call. States that run no check therefore tint as ALLOWED.
		m_lastLocationValid = PlacementValidationResult.ALLOWED;

		if (m_cursorObject != null)
		{
			Vector2 mousePos = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);

			// Text size grows with camera zoom. An orthographic size of 4 gives 0.1 * 5 = 0.5.
			m_cursorTextObject.GetComponent<TextMesh>().characterSize = 0.1f * (1.0f + Camera.main.orthographicSize);

			// Both cursor objects sit below and right of the mouse at z = -5. SetCursorToIcon
			// later overrides this scale.
			m_cursorObject.transform.position = new Vector3(mousePos.x + 0.5f, mousePos.y - 1.5f, -5);
			m_cursorObject.transform.localScale = new Vector3(CURSOR_SCALE_FLOOR, CURSOR_SCALE_FLOOR, CURSOR_SCALE_FLOOR);

			m_cursorTextObject.transform.position = new Vector3(mousePos.x + 1.0f, mousePos.y - CURSOR_SCALE_TEXT, -5);
			m_cursorTextObject.transform.localScale = new Vector3(CURSOR_SCALE_TEXT, CURSOR_SCALE_TEXT, CURSOR_SCALE_TEXT);

			if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor)
			{
				GameDBFloorType floorType = Database.Instance.GetEntry<GameDBFloorType>(MapEditorController.sm_instance.m_currentObjectDatabaseID);

				// Transparent floor types hide the sprite. Other types show their texture cell
				// from m_currentFloorSprites, indexed by TileTextureHelper.
				if (floorType.IsTransparent() == false)
				{
					Vector2i selectionSprite = TileTextureHelper.GetTextureIndex(floorType.TextureID);

					m_cursorObject.GetComponent<SpriteRenderer>().sprite = m_currentFloorSprites[selectionSprite.m_x, selectionSprite.m_y];
					m_cursorObject.SetActive(true);
				}
				else
				{
					m_cursorObject.SetActive(false);
				}
				m_cursorTextObject.SetActive(m_dragging);
			}
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWall || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle)
			{
				if (MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE)
				{
					m_cursorObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

					GameDBWall wallType = Database.Instance.GetEntry<GameDBWall>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
					m_cursorObject.GetComponent<SpriteRenderer>().sprite = IconManager.Instance.GetIcon(wallType.IconIndex);


					// Only rectangle drags update their selection here. Straight wall lines are
					// handled by UpdateLongEdgeDragging.
					if (m_dragging && MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle)
					{
						UpdateDraggingSelectionAndCursor(tilePosition, m_selectionStart, true);
					}

					m_cursorObject.SetActive(true);
				}
				else
				{
					SetCursorToIcon(IconManager.ICON_DELETE_WALLS, MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle);
				}
			}
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingDoor)
			{
				// SwitchDoor is called on every call in door mode, with the hovered tile, the last
				// selected edge and the door entry, and this includes delete mode.
				MapEditorController.sm_instance.SwitchDoor(GetTilePosition(), m_selectedEdge, Database.Instance.GetEntry<GameDBDoor>(MapEditorController.sm_instance.m_currentObjectDatabaseID), true);

				if (MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE)
				{
					m_cursorObject.SetActive(false);
				}
				else
				{
					SetCursorToIcon(IconManager.ICON_DELETE_DOORS, false);
				}
			}
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom)
			{
				// Room placement always shows the sprite in cell [0,0] and puts the text right at
				// the mouse, without the usual offset.
				m_cursorObject.GetComponent<SpriteRenderer>().sprite = m_currentFloorSprites[0, 0];
				m_cursorObject.SetActive(true);
				
				m_cursorTextObject.transform.position = new Vector3(mousePos.x, mousePos.y, -5);
				m_cursorTextObject.SetActive(m_dragging);
			}
			
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject
				|| MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObjectToWall
				|| MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject
				|| MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject)
			{
				if (MapEditorController.sm_instance.m_currentObjectDatabaseID != KEYWORD_DELETE)
				{
					string objDatabaseID = MapEditorController.sm_instance.m_currentObjectDatabaseID;

					// Moving an object previews the moved instance's own entry. Otherwise the
					// entry is looked up by the current database ID.
					GameDBObject objectType = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ? MapEditorController.sm_instance.m_objectMover.m_movedObject.m_state.m_gameDBObject.Entry : Database.Instance.GetEntry<GameDBObject>(objDatabaseID);
					GameDBCompositeObject compositeObjectType = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject ? MapEditorController.sm_instance.m_objectMover.m_movedCompositeObject.m_compositeObjectPersistentData.m_compositeObject.Entry : Database.Instance.GetEntry<GameDBCompositeObject>(objDatabaseID);

					// For a composite, the whole shape is checked and previewed. objectType
					// becomes the first part's entry, which only drives the selection and status
					// text below.
					if (compositeObjectType != null)
					{
						objectType = compositeObjectType.CompositeObjectParts[0].ObjectRef.Entry;

						m_cursorObject.SetActive(false);

						PlacementValidationResult allowed = MapEditorController.sm_instance.CanPlaceCompositeObject(compositeObjectType, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, Hospital.Instance.GetCurrentFloor());
						UpdateCompositeObjectPreview(compositeObjectType, allowed);
					}
					else
					{
						m_cursorObject.SetActive(true);
					}

					if (objectType != null)
					{
						// updateLastLocationValid is false for composites. This keeps the
						// composite verdict and avoids adding a second preview for the first part.
						UpdateObjectPreview(objectType, compositeObjectType == null);
					}
				}
				else
				{
					// In delete mode the target tile still follows the mouse.
					m_objectPlacementPosition = m_mouseTilePosition;
					SetCursorToIcon(IconManager.ICON_DELETE, false);
				}

				m_cursorTextObject.SetActive(false);
			}
			else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject || MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor)
			{
				// Prefab object and prefab door modes preview the prefab selected in
				// PrefabManager. PlacingPrefab asks GetCurrentPrefab instead.
				UpdatePrefabPreview(PrefabManager.sm_instance.m_selectedPrefab);

				m_cursorObject.SetActive(false);
				m_cursorTextObject.SetActive(false);
			}
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab)
			{
				Prefab prefabInst = GetCurrentPrefab();
				
				UpdatePrefabPreview(prefabInst);

				m_cursorObject.SetActive(false);
				m_cursorTextObject.SetActive(false);
			}
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations)
			{
				SetCursorToIcon(IconManager.ICON_FOUNDATIONS_PLACE, true);
			}
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations)
			{
				SetCursorToIcon(IconManager.ICON_FOUNDATIONS_REMOVE, true);
			}
			else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.Bulldozing)
			{
				SetCursorToIcon(IconManager.ICON_BULLDOZE, true);
			}
			else if(MapEditorController.sm_instance.m_mapEditorState == MapEditorState.DeletingObjects)
			{
				SetCursorToIcon(IconManager.ICON_DELETE, true);
			}
			else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.AssigningWorkspace)
			{
				// nothing to do - using cursor from workspace assignment mode
			}
			else if (IsMouseOutOfBounds() == false)
			{
				m_cursorObject.SetActive(true);
                m_cursorObject.GetComponent<SpriteRenderer>().sprite = null;

				if(GameModePanelController.Instance.m_UILevel == GameModeUILevel.DEBUG)
				{
					m_cursorTextObject.GetComponent<TextMesh>().text = "    " + tilePosition.m_x + ", " + tilePosition.m_y;
				}
				else
				{
					m_cursorTextObject.GetComponent<TextMesh>().text = "    ";
				}
				m_cursorTextObject.SetActive(true);
			}
			else
			{ 
				// if mouse is out of bounds
				m_cursorTextObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Shows an icon cursor at half scale, which overrides the scale UpdateCursor set just before.
	/// showText decides whether the size and cost text stays visible.
	/// </summary>
	void SetCursorToIcon(int index, bool showText)
	{
		m_cursorObject.GetComponent<SpriteRenderer>().sprite = IconManager.Instance.GetIcon(index);
		m_cursorObject.SetActive(true);
		m_cursorTextObject.SetActive(showText);

		m_cursorObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
	}

	/// <summary>
	/// Orders the drag corners and computes the inclusive size. Start (5,2) with the mouse at (3,4)
	/// gives min (3,2), max (5,4) and dist 3 x 3. It then sets the price and highlighting for the
	/// state and writes the cursor text.
	/// </summary>
	private void UpdateDraggingSelectionAndCursor(Vector2i tilePosition, Vector2i selectionStart, bool onlyIndoorsValid)
	{
		Vector2i min = new Vector2i(System.Math.Min(selectionStart.m_x, tilePosition.m_x), System.Math.Min(selectionStart.m_y, tilePosition.m_y));
		Vector2i max = new Vector2i(System.Math.Max(selectionStart.m_x, tilePosition.m_x), System.Math.Max(selectionStart.m_y, tilePosition.m_y));

		Vector2i dist = new Vector2i(max.m_x - min.m_x + 1, max.m_y - min.m_y + 1);

		m_cursorTextObject.SetActive(m_dragging);

		if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingWallRectangle)
		{
			if (MapEditorController.sm_instance.m_currentObjectDatabaseID == KEYWORD_DELETE)
			{
				m_currentCost = 0;
			}
			else
			{
				Range2i actualRange = MapEditorController.sm_instance.GetSafeRange(min, max);
				m_currentCost = MapEditorController.sm_instance.GetFillWallsPrice(actualRange);
			}

			UpdateTileSelection(min, max, SelectionValidationHighlighting.ONLY_INDOORS_VALID, false);
		}
		else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFloor)
		{
			GameDBFloorType floorType = Database.Instance.GetEntry<GameDBFloorType>(MapEditorController.sm_instance.m_currentObjectDatabaseID);

			// Outdoor floor types mark only outdoor tiles valid, and indoor types mark only indoor
			// tiles valid.
			SelectionValidationHighlighting selectionHighlighting = floorType.Outdoors ? SelectionValidationHighlighting.ONLY_OUTDOORS_VALID : SelectionValidationHighlighting.ONLY_INDOORS_VALID;
			m_currentCost = MapEditorController.sm_instance.GetFloorCost(min, max);

			UpdateTileSelection(min, max, selectionHighlighting, false);
		}
		else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingRoom)
		{
			// CanPlaceRoom judges the whole rectangle. Its result sets both the highlighting and
			// the status bar.
			PlacementValidationResult allowed = CanPlaceRoom(min, max);
			// Three results count as placeable.
			SelectionValidationHighlighting selectionHighlighting = (allowed == PlacementValidationResult.ALLOWED || allowed == PlacementValidationResult.CONNECTED || allowed == PlacementValidationResult.ALLOWED_ROOM) ? SelectionValidationHighlighting.VALID : (allowed == PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED) ? SelectionValidationHighlighting.INVALID : SelectionValidationHighlighting.INVALID;

			UpdateTileSelection(min, max, selectionHighlighting, false);

			if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
			{
				m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(true);
				GameDBRoomType roomType = Database.Instance.GetEntry<GameDBRoomType>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
				// A size mismatch adds the room type's minimum width x height to the message. A
				// null room type shows the delete hint.
				if (allowed == PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED)
				{
					m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText((DatabaseEntry)roomType) + " " + StringTable.GetInstance().GetLocalizedText(allowed.ToString()) + "\n"+ roomType.MinWidth+ " x " + roomType.MinHeight; ;
				}
				else if (roomType == null)
				{
					m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("DELETE_ROOM_HINT"); ;
				
				}
				else
				{

					m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText((DatabaseEntry)roomType) + " " + StringTable.GetInstance().GetLocalizedText(allowed.ToString());

				}

				// The icon uses one of three fixed indices: one for placeable results, one for the
				// size mismatch and one for everything else.
				m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon((allowed == PlacementValidationResult.ALLOWED || allowed == PlacementValidationResult.ALLOWED_ROOM
				                                                                                                                         || allowed == PlacementValidationResult.CONNECTED) ?
					172 : (allowed == PlacementValidationResult.SIZE_REQUIREMENT_NOT_MATCHED) ? 169 : 170);
			}
		}
		else if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations ||
            MapEditorController.sm_instance.m_mapEditorState == MapEditorState.BulldozingFoundations ||
            MapEditorController.sm_instance.m_mapEditorState == MapEditorState.Bulldozing)			
		{
			// The range is clamped to leave a one-tile border. On a 20 x 20 floor, min is at least
			// (1,1) and max at most (18,18). dist was computed before clamping, so the text shows
			// the unclamped size.
			min = new Vector2i(System.Math.Max(min.m_x, 1), System.Math.Max(min.m_y, 1));
			Vector2i size = Hospital.Instance.GetCurrentFloor().Size;
			max = new Vector2i(System.Math.Min(max.m_x, size.m_x - 2), System.Math.Min(max.m_y, size.m_y - 2));

			if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingFoundations)
			{
				m_currentCost = MapEditorController.sm_instance.GetFoundationsCost(min, max);
			}
			else
			{
				m_currentCost = 0;
			}
			// In these states the highlighting is NOT_LOCKED, with belowObjects true. Only
			// PlacingFoundations is priced.
			UpdateTileSelection(min, max, SelectionValidationHighlighting.NOT_LOCKED, true);
		}
		else
		{
			UpdateTileSelection(min, max, SelectionValidationHighlighting.VALID, true);
		}

		// A price of zero or less leaves out the second line, so delete and bulldoze drags show
		// only the size.
		if (m_currentCost > 0)
		{
			m_cursorTextObject.GetComponent<TextMesh>().text = "    " + dist.m_x + " x " + dist.m_y + "\n    $" + m_currentCost;
		}
		else
		{
			m_cursorTextObject.GetComponent<TextMesh>().text = "    " + dist.m_x + " x " + dist.m_y;
		}
	}

	/// <summary>
	/// Previews one object at the mouse tile. Objects attached to a host first look for a host one
	/// tile back on both axes, then fall back to the mouse tile. When updateLastLocationValid is
	/// false, no checks run and no preview object is added, but the status text and selection are
	/// still refreshed.
	/// </summary>
	private void UpdateObjectPreview(GameDBObject objectType, bool updateLastLocationValid)
	{
		m_cursorObject.SetActive(false);
		float heightOffset = 0.0f;
		Vector2f bitmapOffset = Vector2f.ZERO_VECTOR;
		Direction orientation = MapEditorController.sm_instance.m_currentObjectOrientation;
		TileObject decoratedObject = null;

		m_objectPlacementPosition = m_mouseTilePosition;

		if (objectType.AttachedToObject)
		{
			// For example, a mouse at (6,4) first tries a host at (5,3).
			Vector2i attachmentPosition = m_mouseTilePosition + new Vector2i(-1, -1);

			if (updateLastLocationValid)
			{
				m_lastLocationValid = Hospital.Instance.GetCurrentFloor().CanPlaceObject(objectType, attachmentPosition, MapEditorController.sm_instance.m_currentObjectOrientation, false);
			}

			if (m_lastLocationValid == PlacementValidationResult.ALLOWED)
			{
				// The host tile is read only when the placement check there succeeded.
				decoratedObject = Hospital.Instance.GetCurrentFloor().m_tileObjects[attachmentPosition.m_x, attachmentPosition.m_y].m_centerObject;
			}
			
			if (decoratedObject == null ||
			    decoratedObject.m_state.m_gameDBObject.Entry.AttachmentSlot == null)
			{
				// With no usable host at the offset tile, the mouse tile is tried. If no center
				// object is there either, the placement position stays on the mouse tile and the
				// verdict stays from the offset tile's check.
				attachmentPosition = m_mouseTilePosition;
				decoratedObject = Hospital.Instance.GetCurrentFloor().m_tileObjects[attachmentPosition.m_x, attachmentPosition.m_y].m_centerObject;
				if (decoratedObject != null)
				{
					m_objectPlacementPosition = attachmentPosition;
					if (updateLastLocationValid)
					{
						m_lastLocationValid = Hospital.Instance.GetCurrentFloor().CanPlaceObject(objectType, m_objectPlacementPosition, MapEditorController.sm_instance.m_currentObjectOrientation, false);
					}
				}
			}
			else
			{
				m_objectPlacementPosition = attachmentPosition;
			}

			if (decoratedObject != null && decoratedObject.m_state.m_gameDBObject.Entry.AttachmentSlot != null)
			{
				heightOffset = decoratedObject.m_state.m_gameDBObject.Entry.AttachmentSlot.HeightOffset;
				// The slot's depth offset is rotated by the host's orientation, and its height
				// offset lifts the preview. Some slots force the host's orientation onto the
				// attached object.
				bitmapOffset = TileObject.TransformOffsetForDirection(new Vector2f(decoratedObject.m_state.m_gameDBObject.Entry.AttachmentSlot.DepthOffset, 0.0f), decoratedObject.Orientation);
				if (decoratedObject.m_state.m_gameDBObject.Entry.AttachmentSlot.ForcesAttachmentOrientation)
				{
					orientation = decoratedObject.Orientation;					
				}
			}
		}
		else if (updateLastLocationValid)
		{
			m_lastLocationValid = Hospital.Instance.GetCurrentFloor().CanPlaceObject(objectType, m_mouseTilePosition, MapEditorController.sm_instance.m_currentObjectOrientation, false);
		}		

		if (m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar != null)
		{
			GameDBCompositeObject compositeObject = Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
			// When the current database ID names a composite, its name is used in place of the
			// part's name.
			string objectName = compositeObject != null ? StringTable.GetInstance().GetLocalizedText(compositeObject) : StringTable.GetInstance().GetLocalizedText(objectType);

			m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.SetActive(true);
			m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponent<Text>().text = objectName+ " " + StringTable.GetInstance().GetLocalizedText(m_lastLocationValid.ToString());
			// Here the blocking-neighbours result has its own icon. The room path gives that icon
			// to a size mismatch instead.
			m_buildingPanel.GetComponent<BuildingPanelController>().m_textStatusBar.GetComponentInChildren<IconController>().SetIcon((m_lastLocationValid == PlacementValidationResult.ALLOWED || m_lastLocationValid == PlacementValidationResult.CONNECTED) ?
				172 : (m_lastLocationValid == PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS) ? 169 : 170);
		}

		Direction forcedOrientation = Hospital.Instance.GetCurrentFloor().GetForcedOrientation(m_mouseTilePosition, objectType);

		// A forced orientation from the floor overrides both the chosen orientation and a
		// slot-forced one.
		if (forcedOrientation != Direction.None)
		{
			orientation = forcedOrientation;
		}

		GameDBColorSet colorSet = GetColorSet(objectType);
		// m_materialColorObjects keeps a chosen colour index for each colour set.
		if (m_materialColorObjects[colorSet] >= colorSet.Colors.Length)
		{
			m_materialColorObjects[colorSet] = 0; // fallback for case when the color set gets changed externally
		}

		if (objectType.AttachedToObject && decoratedObject != null)
		{								
			if (updateLastLocationValid)
			{
				TileObjectPreview preview = new TileObjectPreview(objectType, m_objectPlacementPosition, orientation, heightOffset, bitmapOffset, m_lastLocationValid, false, false, MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorObjects[colorSet]]));
				Hospital.Instance.GetCurrentFloor().AddPreviewObject(preview);
			}

			// The selection covers only m_objectPlacementPosition, which for attached objects can
			// be the host tile rather than the mouse tile.
			UpdateTileSelection(m_objectPlacementPosition, m_objectPlacementPosition, SelectionValidationHighlighting.VALID, true); 
		}
		else
		{
			if (updateLastLocationValid)
			{
				TileObjectPreview preview = new TileObjectPreview(objectType, m_objectPlacementPosition, orientation, heightOffset, bitmapOffset, m_lastLocationValid, false, false, MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorObjects[colorSet]]));
				Hospital.Instance.GetCurrentFloor().AddPreviewObject(preview);
			}

			UpdateTileSelection(m_objectPlacementPosition, m_objectPlacementPosition, SelectionValidationHighlighting.VALID, true);
		}
	}

	/// <summary>
	/// Adds a preview for every part of a composite. Each part's offset is rotated by the current
	/// orientation and added to the mouse tile. A part's own orientation, unless it is None, is
	/// combined with the current one.
	/// </summary>
	private void UpdateCompositeObjectPreview(GameDBCompositeObject compositeObjectType, PlacementValidationResult allowed)
	{
		m_cursorObject.SetActive(false);

		foreach (GameDBCompositeObjectPart objPart in compositeObjectType.CompositeObjectParts)
		{
			Vector2i pos = m_mouseTilePosition + TileObject.TransformUsePositionForDirection(objPart.TileOffset, MapEditorController.sm_instance.m_currentObjectOrientation);
			Direction orientation = objPart.Orientation == Direction.None ? MapEditorController.sm_instance.m_currentObjectOrientation : TileObject.TransformOrientation(MapEditorController.sm_instance.m_currentObjectOrientation, objPart.Orientation);

			// A failed whole-shape verdict is copied to every part. When the shape is allowed, a
			// single part can only downgrade it to NOT_ALLOWED_BLOCKED. That downgrade then
			// sticks, so parts added earlier keep the tint they had before it.
			if (allowed != PlacementValidationResult.ALLOWED)
			{
				m_lastLocationValid = allowed;
			}
			else
			{
				PlacementValidationResult partAllowed = Hospital.Instance.GetCurrentFloor().CanPlaceObject(objPart.ObjectRef.Entry, pos, orientation, false);
				if (partAllowed == PlacementValidationResult.NOT_ALLOWED_BLOCKED)
				{
					m_lastLocationValid = PlacementValidationResult.NOT_ALLOWED_BLOCKED;
				}
			}

			GameDBColorSet colorSet = GetColorSet(compositeObjectType);
			// Previews in this loop pass true in the eighth argument, where single-object previews
			// pass false.
			TileObjectPreview preview = new TileObjectPreview(objPart.ObjectRef.Entry, pos, orientation, 0, Vector2f.ZERO_VECTOR, m_lastLocationValid, false, true, MapEditorController.GetUnityColor(colorSet.Colors[m_materialColorObjects[colorSet]]));
			Hospital.Instance.GetCurrentFloor().AddPreviewObject(preview);
		}
	}

	#endregion 
}
