/*
 * Draws the room overlays of an isometric floor view: a tinted tile mesh, a room-type icon and a
 * validation label for each room, plus one mesh covering every indoor or locked tile that belongs
 * to no room. Init has to run before RenderRooms, which uses the marker and font material that
 * Init creates. RenderRooms runs per frame. It lazily builds a RoomData entry per room, rebuilds
 * meshes and labels only for rooms that are dirty, hovered or affected by a department change, and
 * destroys entries whose room has left the floor. CreateRoomHighlightGeometry writes one quad per
 * tile, coloured through GetRoomColor and GetColorForAccessRights.
 */
using System;
using System.Collections.Generic;
using Solrelix;
using UnityEngine;
using Room = Solrelix.Room;

public class RoomRenderer
{
    /// <summary>
    /// Z offsets keep the layers apart: labels at 50, icons at 120 and tile markers at 150. Icons
    /// and room tiles also add a hundredth of their isometric depth.
    /// </summary>
    private static readonly int LABELS_ZOFFSET = 50;
    private static readonly int ICON_ZOFFSET = 120;
    private static readonly int ROOM_MARKERS_ZOFFSET = 150;

    private readonly GameObject m_roomFolderSceneObject;
    private readonly GameObject m_roomNameFolderSceneObject;
    /// <summary>
    /// Holds one RoomData per room on the floor. An entry is added the first time its room is
    /// rendered, and is destroyed and removed once the room is gone from floor.m_rooms.
    /// </summary>
    private readonly Dictionary<Room, RoomData> m_roomData;

    /// <summary>
    /// A single mesh for the tiles that have no room. It is rebuilt on every visible RenderRooms
    /// call but shown only in the LOGISTICS view mode.
    /// </summary>
    private RendererObject m_noRoomMarker;

    private double m_pulseTime;
    private Material m_skewedFontMaterial;
    private Material m_floorMaterial;

    /// <summary>
    /// Room meshes and icons go under the first object, and validation labels go under the second.
    /// </summary>
    public RoomRenderer(GameObject roomFolderSceneObject, GameObject roomNameFolderSceneObject)
    {
        m_roomFolderSceneObject = roomFolderSceneObject;
        m_roomNameFolderSceneObject = roomNameFolderSceneObject;

        m_roomData = new Dictionary<Room, RoomData>();
    }

    public void Init()
    {
        // RenderRooms dereferences this marker, so calling RenderRooms before Init fails.
        m_noRoomMarker = new RendererObject("RoomMarker", "Materials/floor_rooms", MapRenderer.TILE_TEXTURE, 1, false, true, m_roomFolderSceneObject);
        // CreateRoomData copies this material onto each label, so it must be loaded before the
        // first room is created.
        m_skewedFontMaterial = Resources.Load("Materials/skewed_font") as Material;
        m_floorMaterial = Resources.Load("Materials/floor") as Material;
    }

    public void Destroy()
    {
        // Only the per-room objects are released here. The dictionary is emptied so that the next
        // RenderRooms call recreates them.
        foreach (var roomData in m_roomData.Values)
        {
            roomData.Destroy();
        }

        m_roomData.Clear();
    }

    public void RenderRooms(Floor floor, FloorRenderData floorRenderData, LightMap2DUnity lightMap, float zoomScale)
    {
        m_pulseTime += Time.deltaTime;

        // Rooms are handed to the light map before the visibility check, so lighting still gets
        // them when the overlays are hidden.
        foreach (var room in floor.m_rooms)
        {
            lightMap.AddRoom(room);
        }

        // Outside normal floor rendering, and in both game view modes, the whole room folder is
        // hidden. Returning here also skips the dirty-flag clearing and stale-entry removal below,
        // which wait for the next visible frame.
        if (floorRenderData.m_floorRenderMode != FloorRenderMode.NORMAL || ViewModeController.Instance.m_currentMode == ViewModes.GAME_NO_WALLS || ViewModeController.Instance.m_currentMode == ViewModes.GAME_WALLS)
        {
            m_roomFolderSceneObject.SetActive(false);
            return;
        }

        m_roomFolderSceneObject.SetActive(true);
        // Children are placed in floor-local coordinates, so this offset moves every marker of the
        // floor together.
        m_roomFolderSceneObject.transform.localPosition = GLib.IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);

        foreach (Room room in floor.m_rooms)
        {
            if (!m_roomData.ContainsKey(room))
            {
                CreateRoomData(room);
            }

            var roomData = m_roomData[room];

            // With the hide-rooms setting on, only highlighted rooms stay visible. showIcons is
            // false only when that setting is on and this room is the hovered object.
            bool hideNonHighlightedRooms = SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value && !MapEditorUIController.Instance.IsRoomHighlighted(room);
            bool showIcons = room != MapEditorUIController.Instance.m_hoverOverObject || !SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value;

            if (roomData.m_roomMarker != null)
            {
                roomData.m_roomMarker.m_gameObject.SetActive(!hideNonHighlightedRooms);
            }
            if (roomData.m_validationText != null)
            {
                roomData.m_validationText.SetActive(!hideNonHighlightedRooms);
            }

            roomData.m_roomIcon.m_gameObject.SetActive(!hideNonHighlightedRooms);

            roomData.m_roomIconEmployees.m_gameObject.SetActive(!hideNonHighlightedRooms && showIcons);
            roomData.m_roomIconEquipment.m_gameObject.SetActive(!hideNonHighlightedRooms && showIcons);
            // Portrait icons are only switched off here. Nothing in this loop switches them back
            // on.
            if (hideNonHighlightedRooms || !showIcons)
            {
                foreach (var portraitIconData in roomData.m_portraits)
                {
                    portraitIconData.m_rendererObject.m_gameObject.SetActive(false);
                }
            }

            // Hidden rooms skip the rebuild and keep their dirty flag, so they are rebuilt once
            // they become visible again.
            if (hideNonHighlightedRooms)
            {
                continue;
            }

            // Forcing the flag rebuilds the hovered room on every frame it stays hovered, and
            // rebuilds every room when department rooms are marked dirty.
            if(MapEditorUIController.Instance.m_hoverOverObject == room || MapEditorUIController.Instance.m_departmentRoomsDirty)
            {
                room.SetDirty(true);
            }

            // The reserved-tile debug setting makes every visible room rebuild each frame.
            if (room.IsDirty() || SettingsManager.Instance.m_debugSettings.m_debugHighlightReservedTiles.m_value)
            {
                if (room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment && (!SettingsManager.Instance.m_viewSettings.m_hideRooms.m_value || room != MapEditorUIController.Instance.m_hoverOverObject))
                {
                    CreateRoomHighlightGeometry(room, true, floor, roomData.m_roomMarker, zoomScale);
                }
                else
                {
                    CreateRoomHighlightGeometry(room, false, floor, roomData.m_roomMarker, zoomScale);
                }

                // The label is refreshed together with the mesh, so its text changes only when the
                // room is rebuilt.
                CreateRoomValidationText(room, roomData);
            }

            RendererObject iconRendererObject = m_roomData[room].m_roomIcon;
            // Icon size follows the shorter side of the room's biggest area segment, capped at 5.
            // For example, a 3x7 segment gives 3 and an 8x9 segment gives 5.
            int sizeX = Math.Min(5, Math.Min(room.GetBiggestAreaSegment().GetSize().m_x, room.GetBiggestAreaSegment().GetSize().m_y));
            float scaleBoost = 1.0f 
                             * (MapEditorUIController.Instance.m_hoverOverObject == room ? 1.1f : 1.0f);
            // Scale is half the size, enlarged by 10% on hover. A compensation of 1.0 makes the
            // quad twice as wide as it is tall, so a hovered room of size 3 gets scale 1.65 and a
            // 3.3 by 1.65 quad.
            UpdateIconObject(iconRendererObject, room.m_roomPersistentData.m_roomType.Entry.TextureID, sizeX * scaleBoost / 2.0f, 1.0f);

            Vector3 floorpos = GLib.IsometricUtils.WorldToIsometric(new Vector3(room.GetCenter().m_x, room.GetCenter().m_y, 0));
            // Adding a hundredth of the isometric depth orders the icons by position while keeping
            // them close to ICON_ZOFFSET.
            iconRendererObject.m_gameObject.transform.localPosition = new Vector3(floorpos.x, floorpos.y, ICON_ZOFFSET + floorpos.z * 0.01f);

            m_roomData[room] = roomData;

            // The flag is cleared only after the geometry and label have been rebuilt.
            room.SetDirty(false);
        }
        // Outside LOGISTICS mode the marker is hidden, but its geometry is still rebuilt below on
        // every visible call, which scans the whole floor.
        m_noRoomMarker.m_gameObject.SetActive(ViewModeController.Instance.m_currentMode == ViewModes.LOGISTICS);
        CreateRoomHighlightGeometry(null, false, floor, m_noRoomMarker, zoomScale);

        // Dead keys are collected first because removing from a Dictionary while enumerating its
        // Keys throws InvalidOperationException.
        var deadRooms = new List<Room>();
        foreach (var room in m_roomData.Keys)
        {
            if (!floor.m_rooms.Contains(room))
            {
                m_roomData[room].Destroy();
                deadRooms.Add(room);
            }
        }

        foreach (var deadRoom in deadRooms)
        {
            m_roomData.Remove(deadRoom);
        }
    }

    /// <summary>
    /// Restyles the existing label and sets it to the room's validation text. It records the
    /// rendered bounds in m_textSize and places the label a quarter tile past the room's top corner
    /// on both axes, at LABELS_ZOFFSET.
    /// </summary>
    private void CreateRoomValidationText(Room room, RoomData roomData)
    {
        roomData.m_validationText.GetComponent<TextMesh>().alignment = TextAlignment.Left;
        roomData.m_validationText.GetComponent<TextMesh>().characterSize = 0.175f;
        roomData.m_validationText.GetComponent<TextMesh>().fontStyle = FontStyle.Bold;

        UIManager.UpdateMeshFont(roomData.m_validationText);

        roomData.m_validationText.GetComponent<TextMesh>().text = room.GetValidationText();
        // The bounds are read after the text is assigned so that they match the new string.
        roomData.m_textSize = roomData.m_validationText.GetComponent<Renderer>().bounds.size;

        GLib.Vector2f labelPos = room.GetTop().add(new GLib.Vector2f(0.25f, 0.25f));
        roomData.m_textPosition = new Vector3(labelPos.m_x, labelPos.m_y, LABELS_ZOFFSET);

        // The label's z is converted by WorldToIsometric together with x and y.
        roomData.m_validationText.transform.localPosition = GLib.IsometricUtils.WorldToIsometric(roomData.m_textPosition);
    }

    /// <summary>
    /// Builds the tile marker, the three icon objects and the label for one room and stores them
    /// under that room. RenderRooms calls it once per room.
    /// </summary>
    private void CreateRoomData(Room room)
    {
        RoomData roomData = new RoomData();

        RendererObject roomMarker = new RendererObject("RoomMarker", "Materials/floor_rooms", MapRenderer.TILE_TEXTURE, 1, false, true, m_roomFolderSceneObject);
        roomData.m_roomMarker = roomMarker;

        RendererObject iconObject = new RendererObject("FloorSelectionMarkerIcon", "Materials/floor_rooms", MapRenderer.TILE_TEXTURE, 1, m_roomFolderSceneObject);
        roomData.m_roomIcon = iconObject;

        RendererObject roomIconEmployees = new RendererObject("EmployeeStatuesIcon", "Materials/skewed_font", MapRenderer.TILE_TEXTURE, 1, m_roomFolderSceneObject);
        roomData.m_roomIconEmployees = roomIconEmployees;

        RendererObject roomIconEquipment = new RendererObject("EquipmentStatusIcon", "Materials/skewed_font", MapRenderer.TILE_TEXTURE, 1, m_roomFolderSceneObject);
        roomData.m_roomIconEquipment = roomIconEquipment;

        roomData.m_validationText = GameObjectManager.CreateGameObject("FloorSelectionMarkerText", m_roomNameFolderSceneObject);
        roomData.m_validationText.AddComponent<TextMesh>();

        // The font texture is taken from the TextMesh's default material before the swap and then
        // reapplied, so the skewed-font material draws this font's glyphs.
        Texture fontTexture = roomData.m_validationText.GetComponent<Renderer>().material.mainTexture;
        roomData.m_validationText.GetComponent<Renderer>().material = m_skewedFontMaterial;
        roomData.m_validationText.GetComponent<Renderer>().material.mainTexture = fontTexture;
        roomData.m_validationText.GetComponent<Renderer>().material.SetFloat("_Value", 2.0f);

        m_roomData[room] = roomData;
    }

    /// <summary>
    /// Fills the mesh's first quad with a rectangle centred on the origin, 1.25*scale wide and
    /// scale tall, mapped to the full texture with (0,1) at the top-left vertex.
    /// </summary>
    private static void UpdatePortraitMesh(RendererObject iconRendererObject, float scale = 1.0f)
    {
        iconRendererObject.m_meshData.m_vertices[0] = (-Vector3.right * 1.25f * 0.5f + Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_vertices[1] = (Vector3.right * 1.25f * 0.5f + Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_vertices[2] = (-Vector3.right * 1.25f * 0.5f - Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_vertices[3] = (Vector3.right * 1.25f * 0.5f - Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_texCoords[0] = Vector2.up;
        iconRendererObject.m_meshData.m_texCoords[1] = Vector2.one;
        iconRendererObject.m_meshData.m_texCoords[2] = Vector2.zero;
        iconRendererObject.m_meshData.m_texCoords[3] = Vector2.right;
        // Two triangles, 0-1-2 and 2-1-3, share the 1-2 diagonal. The mesh must hold at least four
        // vertices and six indices.
        iconRendererObject.m_meshData.m_indices[0] = 0;
        iconRendererObject.m_meshData.m_indices[1] = 1;
        iconRendererObject.m_meshData.m_indices[2] = 2;
        iconRendererObject.m_meshData.m_indices[3] = 2;
        iconRendererObject.m_meshData.m_indices[4] = 1;
        iconRendererObject.m_meshData.m_indices[5] = 3;
        iconRendererObject.UpdateMesh();
    }

    /// <summary>
    /// Works like UpdatePortraitMesh but uses one tile of the shared atlas. The quad is
    /// 2*rectangleCompensation*scale wide and scale tall, so the default of 1.25 gives a 2.5:1
    /// rectangle.
    /// </summary>
    private static void UpdateIconObject(RendererObject iconRendererObject, int textureIndex, float scale = 1.0f, float rectangleCompensation = 1.25f)
    {
        Vector2[] textureCoordinates = TileTextureHelper.GetTileTextureCooridnates(textureIndex);
        iconRendererObject.m_meshData.m_vertices[0] = (-Vector3.right * rectangleCompensation + Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_vertices[1] = (Vector3.right * rectangleCompensation + Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_vertices[2] = (-Vector3.right * rectangleCompensation - Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_vertices[3] = (Vector3.right * rectangleCompensation - Vector3.up * 0.5f) * scale;
        iconRendererObject.m_meshData.m_texCoords[0] = textureCoordinates[0];
        iconRendererObject.m_meshData.m_texCoords[1] = textureCoordinates[1];
        iconRendererObject.m_meshData.m_texCoords[2] = textureCoordinates[2];
        iconRendererObject.m_meshData.m_texCoords[3] = textureCoordinates[3];
        iconRendererObject.m_meshData.m_indices[0] = 0;
        iconRendererObject.m_meshData.m_indices[1] = 1;
        iconRendererObject.m_meshData.m_indices[2] = 2;
        iconRendererObject.m_meshData.m_indices[3] = 2;
        iconRendererObject.m_meshData.m_indices[4] = 1;
        iconRendererObject.m_meshData.m_indices[5] = 3;
        iconRendererObject.UpdateMesh();
    }

    /// <summary>
    /// Given a room, writes one quad per tile of that room. Given null, writes one quad per floor
    /// tile that has no room and is indoors or locked. The mesh grows to fit, leftover quads are
    /// collapsed, and the object is moved to the depth of the last tile written.
    /// </summary>
    public void CreateRoomHighlightGeometry(Room room, bool highlightColors, Floor floor, RendererObject rendererObject, float zoomScale)
    {
        // The null branch counts tiles with the same test the fill loop uses, so the count equals
        // the number of quads written. For a room, the count relies on GetTileCount matching the
        // positions that IsPositionInRoom accepts between the bottom and top corners.
        int tilesNeededForRoom = room?.GetTileCount() ?? 0;
        if (room == null)
        {
            for (int x = 0; x < floor.m_size.m_x; x++)
            {
                for (int y = 0; y < floor.m_size.m_y; y++)
                {
                    if (floor.m_roomTiles[x, y] == null)
                    {
                        if (!floor.IsOutdoors(new GLib.Vector2i(x,y)) || floor.IsLocked(new GLib.Vector2i(x,y)))
                        {
                            tilesNeededForRoom++;
                        }
                    }
                }
            }
        }
        
        // Capacity only grows. A smaller count reuses the existing buffers.
        if (rendererObject.m_meshData.m_capacity < tilesNeededForRoom)
        {
            rendererObject.Reserve(tilesNeededForRoom);
        }
        
        Vector3[] verts = rendererObject.m_meshData.m_vertices;
        Vector2[] texCoords = rendererObject.m_meshData.m_texCoords;
        int[] indices = rendererObject.m_meshData.m_indices;
        Color[] colors = rendererObject.m_meshData.m_vertexColors;

        int currentTile = 0;

        float zValue = 0;

        if (room == null)
        {
            for (int x = 0; x < floor.m_size.m_x; x++)
            {
                for (int y = 0; y < floor.m_size.m_y; y++)
                {
                    if (floor.m_roomTiles[x, y] == null)
                    {
                        if (!floor.IsOutdoors(new GLib.Vector2i(x,y)) || floor.IsLocked(new GLib.Vector2i(x,y)))
                        {
                            Vector2[] textureCoordinates2 = TileTextureHelper.GetTileTextureCooridnates(floor.m_tileRoomTextures[x, y]);

                            // The marker offset is converted together with the tile, and the
                            // resulting depth becomes the object's z. The quad itself stays at z
                            // 0.
                            Vector3 floorPos = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, ROOM_MARKERS_ZOFFSET));
                            zValue = floorPos.z;
                            floorPos.z = 0;

                            // Each tile is a quad two units wide and one tall, scaled by zoomScale
                            // and moved to the tile's isometric position. Tile t uses vertices 4t
                            // to 4t+3 and indices 6t to 6t+5.
                            verts[currentTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * zoomScale + floorPos;
                            verts[currentTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * zoomScale + floorPos;
                            verts[currentTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * zoomScale + floorPos;
                            verts[currentTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * zoomScale + floorPos;
                            texCoords[currentTile * 4] = textureCoordinates2[0];
                            texCoords[currentTile * 4 + 1] = textureCoordinates2[1];
                            texCoords[currentTile * 4 + 2] = textureCoordinates2[2];
                            texCoords[currentTile * 4 + 3] = textureCoordinates2[3];

                            // Locked tiles take the other-department colour, and all other tiles
                            // take the colour for their logistics access rights.
                            var color = floor.IsLocked(new GLib.Vector2i(x, y))
                                ? UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT
                                : GetColorForAccessRights(floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[x, y], false);
                            colors[currentTile * 4] = color;
                            colors[currentTile * 4 + 1] = color;
                            colors[currentTile * 4 + 2] = color;
                            colors[currentTile * 4 + 3] = color;
                            indices[currentTile * 6] = currentTile * 4;
                            indices[currentTile * 6 + 1] = currentTile * 4 + 1;
                            indices[currentTile * 6 + 2] = currentTile * 4 + 2;
                            indices[currentTile * 6 + 3] = currentTile * 4 + 2;
                            indices[currentTile * 6 + 4] = currentTile * 4 + 1;
                            indices[currentTile * 6 + 5] = currentTile * 4 + 3;

                            currentTile++;
                        }
                    }
                }
            }

            // Quads past the ones written still hold old vertex data, so their indices are zeroed
            // into degenerate triangles that draw nothing.
            for (int n = currentTile; n < rendererObject.m_meshData.m_capacity; ++n)
            {
                for (int m = 0; m < 6; ++m)
                {
                    indices[n * 6 + m] = 0;
                }
            }
        }
        else
        {
            for (int x = room.m_roomPersistentData.m_positionBottom.m_x; x <= room.m_roomPersistentData.m_positionTop.m_x;
                x++)
            {
                for (int y = room.m_roomPersistentData.m_positionBottom.m_y;
                    y <= room.m_roomPersistentData.m_positionTop.m_y;
                    y++)
                {
                    if (room.IsPositionInRoom(new GLib.Vector2i(x, y)))
                    {
                        Vector2[] textureCoordinates2 = TileTextureHelper.GetTileTextureCooridnates(floor.m_tileRoomTextures[x, y]);

                        Vector3 floorPos = GLib.IsometricUtils.WorldToIsometric(new Vector3(x, y, 0));
                        // Room tiles use the fixed offset plus a hundredth of the tile's depth.
                        // zValue ends at the last tile visited and stays 0 if no tile matched.
                        zValue = ROOM_MARKERS_ZOFFSET + floorPos.z * 0.01f;
                        floorPos.z = 0;

                        // Shrinking each quad to 97.5% leaves a thin gap between neighbouring
                        // tiles.
                        verts[currentTile * 4] = (-Vector3.right + Vector3.up * 0.5f) * 0.975f * zoomScale + floorPos;
                        verts[currentTile * 4 + 1] = (Vector3.right + Vector3.up * 0.5f) * 0.975f * zoomScale + floorPos;
                        verts[currentTile * 4 + 2] = (-Vector3.right - Vector3.up * 0.5f) * 0.975f * zoomScale + floorPos;
                        verts[currentTile * 4 + 3] = (Vector3.right - Vector3.up * 0.5f) * 0.975f * zoomScale + floorPos;
                        texCoords[currentTile * 4] = textureCoordinates2[0];
                        texCoords[currentTile * 4 + 1] = textureCoordinates2[1];
                        texCoords[currentTile * 4 + 2] = textureCoordinates2[2];
                        texCoords[currentTile * 4 + 3] = textureCoordinates2[3];
                        // Rooms of the active, open department are coloured per tile. All other
                        // rooms use the other-department colour, or its transparent variant when
                        // transparent rooms are on.
                        var color = room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment && !room.m_roomPersistentData.m_department.GetEntity().m_departmentPersistentData.m_closed 
                            ? GetRoomColor(room, floor, new GLib.Vector2i(x, y)) 
                            : SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value 
                                ? UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT_TRANSPARENT 
                                : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;
                        colors[currentTile * 4] = color;
                        colors[currentTile * 4 + 1] = color;
                        colors[currentTile * 4 + 2] = color;
                        colors[currentTile * 4 + 3] = color;
                        indices[currentTile * 6] = currentTile * 4;
                        indices[currentTile * 6 + 1] = currentTile * 4 + 1;
                        indices[currentTile * 6 + 2] = currentTile * 4 + 2;
                        indices[currentTile * 6 + 3] = currentTile * 4 + 2;
                        indices[currentTile * 6 + 4] = currentTile * 4 + 1;
                        indices[currentTile * 6 + 5] = currentTile * 4 + 3;

                        currentTile++;
                    }
                }
            }
            for (int n = currentTile; n < rendererObject.m_meshData.m_capacity; ++n)
            {
                for (int m = 0; m < 6; ++m)
                {
                    indices[n * 6 + m] = 0;
                }
            }
        }
        rendererObject.UpdateMesh();
        // The tile atlas texture is reassigned on every rebuild.
        rendererObject.m_gameObject.GetComponent<Renderer>().material.mainTexture = StreamingAssetManager.GetInstance().GetTexture(MapRenderer.TILE_TEXTURE);
        rendererObject.m_gameObject.transform.localPosition = new Vector3(0, 0, zValue);
    }

    /// <summary>
    /// With transparent rooms on, every value yields fully transparent white. Otherwise PEDESTRIAN
    /// and PATIENT depend on forRoom, the other three listed values map to fixed colours, and any
    /// unlisted value throws.
    /// </summary>
    private Color GetColorForAccessRights(AccessRights accessRights, bool forRoom)
    {
        if (SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value)
        {
            return new Color(1, 1, 1, 0);
        }

        switch (accessRights)
        {
            case AccessRights.PEDESTRIAN:
                if (forRoom)
                {
                    return UISettings.Instance.LOGISTICS_COLOR_ALL;
                }

                return UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;
            case AccessRights.PATIENT:
                if (forRoom)
                {
                    return UISettings.Instance.LOGISTICS_COLOR_ALL;
                }

                return UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;
            case AccessRights.PATIENT_PROCEDURE:
                return UISettings.Instance.LOGISTICS_COLOR_STAFF;
            case AccessRights.BIOHAZARD:
                return UISettings.Instance.LOGISTICS_COLOR_QUARANTINE;
            case AccessRights.STAFF:
                return UISettings.Instance.LOGISTICS_COLOR_CLOSED;
        }

        throw new ArgumentOutOfRangeException(nameof(accessRights), accessRights, null);
    }

    /// <summary>
    /// Takes whichever compares greater in the enum's order: the room type's access rights or the
    /// logistics layer's value at this tile. The tile layer can therefore raise the room's level
    /// but never lower it.
    /// </summary>
    private Color GetRoomColor(Room room, Floor floor, GLib.Vector2i position)
    {
        if (SettingsManager.Instance.m_viewSettings.m_transparentRooms.m_value)
        {
            return new Color(1, 1, 1, 0);
        }

        AccessRights accessRights = room.m_roomPersistentData.m_roomType.Entry.AccessRights;
        if (floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y] > accessRights)
        {
            accessRights = floor.m_mapPersistentData.m_mapLogisticsLayer.m_accessRights[position.m_x, position.m_y];
        }

        // Rooms outside the active department ignore access rights and take the other-department
        // colour.
        Color result = room.m_roomPersistentData.m_department == Hospital.Instance.m_activeDepartment
            ? GetColorForAccessRights(accessRights, true)
            : UISettings.Instance.LOGISTICS_COLOR_OTHER_DEPARTMENT;
        return result;
    }
}
