/*
 * Builds preview wall and door objects for a prefab at a map position and keeps them in four grids
 * sized to the floor, so the previous preview can be destroyed before the next is drawn. SetMap
 * must run first: it stores the floor and allocates the grids that ClearAll and RenderPrefabWalls
 * index. RenderPrefabWalls clears the grids and checks placement with the prefab. For each prefab
 * tile it then asks the map renderer's wall renderer to create SW and SE wall objects and door
 * objects. The private helpers supply texture indices and corner modifiers derived from
 * neighbouring prefab walls.
 */
using UnityEngine;
using Solrelix;

//stores the objects of a prefab on the map and enebles access to them by PrefabWallObjects

public class PrefabRenderer  {

	/// <summary>
	/// Each grid is indexed by tile x, y and holds the object created for that tile or null; the
	/// dimensions come from SetMap.
	/// </summary>
	public GameObject[,] m_wallObjectsSWFront;
	public GameObject[,] m_wallObjectsSEFront;
	public GameObject[,] m_doorObjectsSW;
	public GameObject[,] m_doorObjectsSE;

	private Floor m_floor;


	public PrefabRenderer ()
	{
	}

	//must be called before RenderPrefabWalls
	public void SetMap( Floor floor ) {
		m_floor = floor;

		// Replacing the arrays drops the references held in the previous ones without destroying
		// those objects.
		m_wallObjectsSWFront = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_wallObjectsSEFront = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_doorObjectsSW = new GameObject[floor.Size.m_x, floor.Size.m_y];
		m_doorObjectsSE = new GameObject[floor.Size.m_x, floor.Size.m_y];
	}

	//deletes the old gameobjects, when a door is overwritten with a wall
	public void ClearAll( MapRenderer mapRenderer ) {
	

		// The loop bounds come from m_floor, so SetMap must have been called; each stored object
		// is destroyed through GameObjectManager.
		for (int x = 0; x < m_floor.Size.m_x; x++) {
			for (int y = 0; y < m_floor.Size.m_y; y++) {
				if (m_wallObjectsSWFront [x, y] != null) {
					GameObjectManager.DestroyGameObject (m_wallObjectsSWFront[x, y]);
					m_wallObjectsSWFront [x, y] = null;
				}

				if (m_wallObjectsSEFront [x, y] != null) {
					GameObjectManager.DestroyGameObject (m_wallObjectsSEFront[x, y]);
					m_wallObjectsSEFront [x, y] = null;
				}
				if (m_doorObjectsSW [x, y] != null) {
					GameObjectManager.DestroyGameObject (m_doorObjectsSW[x, y]);
					m_doorObjectsSW [x, y] = null;
				}
				if (m_doorObjectsSE [x, y] != null) {
					GameObjectManager.DestroyGameObject (m_doorObjectsSE[x, y]);
				}
			}
		}
	}

	//stores the prefab at the right position
	public void RenderPrefabWalls( Prefab prefab, GLib.Vector2i position, MapRenderer mapRenderer) {
		// Clearing first means only the latest preview remains, and an early return below leaves
		// the map with no preview objects at all.
		ClearAll (mapRenderer);

		// While a prefab door is being placed the mask passed to CanBePlaced is 4, otherwise 31.
		int allowedBits = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor ? 4 : 31;
		
		// Only the three NOT_ALLOWED results tested below stop rendering; any other result still
		// draws the preview.
		PlacementValidationResult placeable = prefab.CanBePlaced (m_floor, position, false, allowedBits);
		//just draw no walls, if prefab can't be placed
		if( placeable == PlacementValidationResult.NOT_ALLOWED_BLOCKED
		   || placeable == PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA
		   || placeable == PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE ) {
			return;
		}

		for (int x = 0; x < prefab.m_persistentData.m_size.m_x; x++) {
			for (int y = 0; y < prefab.m_persistentData.m_size.m_y; y++) {
                
                //skip wall placement if outside the map
                if (x + position.m_x >= m_floor.Size.m_x-1 || y + position.m_y >= m_floor.Size.m_y-1)
                {
                    // Tiles whose map position reaches the last row or column are skipped, e.g. on
                    // a floor 20 wide a tile at map x 19 gets no wall, door or preview object.
                    continue;
                }

				//ideally we'd render southwest and south east walls at one spot 
				if (prefab.m_tileWalls [x, y].m_wallSW != null && !prefab.m_tileWalls[x, y].m_wallSW.Entry.Invisible) {
					// Invisible wall entries are skipped; the index holds the texture column base
					// in m_x and the texture row in m_y.
					GLib.Vector2i wallIndex = GetWallIndexSW( prefab.m_tileWalls[x, y] );

                    GLib.Vector2i wallModifiers = GetWallModifiersSW(x, y, prefab);

					// The modifiers shift the column separately for each end of the wall; e.g.
					// wallLine 3 gives base column 8, and a SW wall at x-1 adds 2, so cornerR is
					// 10.
					int cornerL = wallIndex.m_x + wallModifiers.m_x;
					int cornerR = wallIndex.m_x + wallModifiers.m_y;
					// The wall object is stored at map coordinates, so ClearAll finds it wherever
					// the prefab was drawn.
					m_wallObjectsSWFront [x + position.m_x, y + position.m_y] 
					     = mapRenderer.m_wallRenderer.CreateWallObjectSWWhole (x + position.m_x, 
					                                                           y + position.m_y, 
					                                                           cornerL, cornerR, 
					                                                           wallIndex.m_y,
					                                                           prefab.m_tileWalls[x, y].m_wallSW.Entry.TextureIDPattern,
					                                                           UnityEngine.Color.white,
					                                                     true, 1, 0, null,null, 2
					);
				}

				if (prefab.m_tileWalls [x, y].m_wallSE != null && !prefab.m_tileWalls[x, y].m_wallSE.Entry.Invisible) {
					GLib.Vector2i wallIndex = GetWallIndexSE( prefab.m_tileWalls[x, y] );
					GLib.Vector2i wallModifiers = GetWallModifiersSE(x, y, prefab);
					// SE columns start 4 further along than SW ones, e.g. wallLine 2 gives column
					// 4 in row 1, and the top and bottom modifiers are added to that base.
					int cornerT = wallIndex.m_x + wallModifiers.m_x;
					int cornerB = wallIndex.m_x + wallModifiers.m_y;
					
					
					m_wallObjectsSEFront [x + position.m_x, y + position.m_y] = mapRenderer.m_wallRenderer.CreateWallObjectSEWhole (x + position.m_x, 
					                                                                                              y + position.m_y, 
					                                                                                              cornerT, cornerB, 
					                                                                                              wallIndex.m_y,
					                                                                                              prefab.m_tileWalls[x, y].m_wallSE.Entry.TextureIDPattern,
					                                                           									  UnityEngine.Color.white, 
					                                                     												true, 1, 0, null,null, 2);
				}


				// A door is drawn only where the tile also has a wall on the same side.
				if (prefab.m_tileWalls [x, y] != null && prefab.m_tileWalls [x, y].m_wallSW != null && prefab.m_tileWalls [x, y].m_doorSW != null) {

					GLib.Direction orientation = prefab.m_tileWalls [x, y].m_doorSWOrientation;

					GameDBDoor doorEntry = prefab.m_tileWalls [x, y].m_doorSW.Entry;

					// Doors that have an inverse type and face NE or NW are switched to the
					// opposite direction and the inverse entry, so the texture choice below sees
					// the flipped values.
					if (doorEntry.InverseDoorType != null) {
						if( orientation == GLib.Direction.NE || orientation == GLib.Direction.NW ) {
							orientation = GLib.Pathfinder.GetOppositeDirection( orientation );
							doorEntry = doorEntry.InverseDoorType.Entry;
						}
					}


					// An SW orientation selects the back texture; any other orientation uses the
					// front SW texture.
					int textureIndex = orientation == GLib.Direction.SW ? doorEntry.TextureIDBackSW : doorEntry.TextureIDSW;
					GLib.Vector2i doorTexOffset = TileTextureHelper.GetDoorTextureOffsets( textureIndex );

					GameDBColorSet colorSet = MapEditorUIController.GetColorSet (doorEntry);
				
					// While a prefab door is being placed the tint is the door colour set's colour
					// at the index chosen in the UI; otherwise the colour stored on the prefab
					// tile is used. Both are converted to HSV before being passed to
					// CreateDoorObject.
					Color tint = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor
					             ? GLib.MathUtils.ConvertRGBToHSV( MapEditorController.GetUnityColor( colorSet.Colors [ MapEditorUIController.Instance.m_materialColorDoors[ colorSet ] ])  )
					             : GLib.MathUtils.ConvertRGBToHSV( prefab.m_tileWalls [x, y].m_doorColorSW );
				
					GameObject doorObject = mapRenderer.m_wallRenderer.CreateDoorObject( 
					                                    x + position.m_x, y + position.m_y, 
					                                    doorTexOffset.m_x, doorTexOffset.m_y, WallRenderer.WINDOW_Z_OFFSET, 
					                                    1,
					                                    m_floor, mapRenderer.m_lightMap, tint, 0, 0, false);
					
					m_doorObjectsSW [x, y] = doorObject;
				}

				//--------------door render here
				if (prefab.m_tileWalls [x, y] != null && prefab.m_tileWalls [x, y].m_wallSE != null && prefab.m_tileWalls [x, y].m_doorSE != null) {
					

					GLib.Direction orientation = prefab.m_tileWalls [x, y].m_doorSEOrientation;
					GameDBDoor doorEntry = prefab.m_tileWalls [x, y].m_doorSE.Entry;
					
					if (doorEntry.InverseDoorType != null) {
						if( orientation == GLib.Direction.NE || orientation == GLib.Direction.NW ) {
							orientation = GLib.Pathfinder.GetOppositeDirection( orientation );
							doorEntry = doorEntry.InverseDoorType.Entry;
						}
					}
					
					
					// Mirrors the SW case: an SE orientation picks the back texture, any other the
					// front one.
					int textureIndex = orientation == GLib.Direction.SE ? doorEntry.TextureIDBackSE : doorEntry.TextureIDSE;
					GLib.Vector2i doorTexOffset = TileTextureHelper.GetDoorTextureOffsets( textureIndex );


					GameDBColorSet colorSet = MapEditorUIController.GetColorSet (doorEntry);
					
					Color tint = MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabDoor
					             ? GLib.MathUtils.ConvertRGBToHSV( MapEditorController.GetUnityColor( colorSet.Colors [ MapEditorUIController.Instance.m_materialColorDoors[ colorSet ] ] ) ) 
					                           : GLib.MathUtils.ConvertRGBToHSV( prefab.m_tileWalls [x, y].m_doorColorSE );
					
					GameObject doorObject = mapRenderer.m_wallRenderer.CreateDoorObject( 
					                                    x + position.m_x, y + position.m_y, 
					                                    doorTexOffset.m_x, doorTexOffset.m_y, WallRenderer.WINDOW_Z_OFFSET, 
					                                   	1,
					                                    m_floor, mapRenderer.m_lightMap, tint, 0, 0, false);
					
					m_doorObjectsSE [x, y] = doorObject;
				}
			}
		}
	}


	//gets the correct indizes for a prefab's south east wall
	private GLib.Vector2i GetWallIndexSE( PrefabTileWalls tileWalls ) {
		// When a door is present its frame texture ID replaces the wall's texture ID.
		int wallLine = ( tileWalls.m_doorSE != null ) ? tileWalls.m_doorSE.Entry.FrameTextureID : tileWalls.m_wallSE.Entry.TextureID;
		// Two wall lines share each texture row: even IDs start at column 0, odd at 8, and SE adds
		// 4; e.g. ID 5 gives column 12, row 2.
		return new GLib.Vector2i (  8 * (wallLine % 2) + 4, wallLine / 2 );
	}

	//gets the correct indizes for a prefab's south west wall
	private GLib.Vector2i GetWallIndexSW( PrefabTileWalls tileWalls ) {
		int wallLine = ( tileWalls.m_doorSW != null ) ? tileWalls.m_doorSW.Entry.FrameTextureID : tileWalls.m_wallSW.Entry.TextureID;
		// Same layout without the SE offset, so ID 5 gives column 8, row 2.
		return new GLib.Vector2i (  8 * (wallLine % 2), wallLine / 2 );
	}

    //calculates the modifiers for the texture offsets of SW wall
    private GLib.Vector2i GetWallModifiersSW( int x, int y, Prefab prefab )
    {
        int cornerL = 0;
        int cornerR = 0;

        // cornerL is 2 if the tile at x+1 has a SW wall, else 1 if that tile or the one at x+1,
        // y-1 has an SE wall, else 0; these coordinates can lie outside the prefab at its edge.
        if (prefab.GetWallsSafe(x + 1, y).m_wallSW != null)
        {
            cornerL += 2;
        }
        else if (prefab.GetWallsSafe(x + 1, y).m_wallSE != null)
        {
            cornerL += 1;
        }
        else if (prefab.GetWallsSafe(x + 1, y - 1).m_wallSE != null)
        {
            cornerL += 1;
        }


        // cornerR is 2 for a SW wall at x-1, else 1 when this tile itself has an SE wall, else 0.
        if (prefab.GetWallsSafe(x - 1, y).m_wallSW != null)
        {
            cornerR += 2;
        }
        else if (prefab.GetWallsSafe(x, y).m_wallSE != null)
        {
            cornerR += 1;
        }

        return new GLib.Vector2i( cornerL, cornerR );


    }


	//calculates the modifiers for the texture offsets of SE wall
	private GLib.Vector2i GetWallModifiersSE( int x, int y, Prefab prefab )
	{
		
		//load adjacent south west and south east walls here and take care of corners!
		int cornerT = 0;
		int cornerB = 0;
		
		// cornerT is 2 for an SE wall at y-1, else 1 when this tile also has a SW wall, else 0.
		if ( prefab.GetWallsSafe(x, y -1).m_wallSE != null ) {
			cornerT += 2;
		} else if( prefab.GetWallsSafe(x, y).m_wallSW != null ) {
			cornerT += 1;
		}
		
		// cornerB is 2 when the tile at y+1 has either wall, else 1 for a SW wall at x-1, y+1;
		// e.g. an SE wall above and nothing below gives (2, 0).
		if ( prefab.GetWallsSafe(x, y + 1).m_wallSE != null  || prefab.GetWallsSafe(x, y + 1).m_wallSW != null) {
			cornerB += 2;
		} else if( prefab.GetWallsSafe(x - 1, y + 1 ).m_wallSW != null ) {
			cornerB += 1;
		}
		
		return new GLib.Vector2i( cornerT, cornerB );
		
		
	}
}
