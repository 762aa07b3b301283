/*
 * Builds and keeps the Unity meshes that draw placed objects on one floor of tiles. Most objects
 * become a quad GameObject stored in a per-tile slot array. Static objects that qualify are merged
 * into one mesh per isometric diagonal. The class also draws animated models, placement previews,
 * moving objects with their lens flares, and highlight quads for attachment slots and connected
 * tiles. Init must run before any render call, because it allocates every container and material
 * the other methods read. Each pass rebuilds only tiles whose dirty flag is set unless it is
 * forced, and materials keyed by texture path are shared by every quad drawn from the same atlas.
 */
using System;
using System.Collections.Generic;
using GLib;
using Solrelix;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Every GameObject this renderer creates is parented under one "Objects" folder, so hiding or
/// moving that folder affects all object visuals on the floor at once.
/// </summary>
public class ObjectRenderer
    {
        /// <summary>
        /// Filled by SetupMaterials and keyed by texture file path. CreateSingleObject looks
        /// materials up by the entry's Texture, and Init looks up the small atlas directly, so
        /// those paths must have been registered here before any quad is built.
        /// </summary>
        private Dictionary<string, Material> m_objectMaterials;

        /// <summary>
        /// Preview quads get this z plus one thousandth of their computed isometric depth. Previews
        /// therefore share one depth band while keeping their relative order among themselves. The
        /// field is public static, so any caller can move the band.
        /// </summary>
        public static float PREVIEW_FIXED_Z = -0.5f;

        //Constants
        private const float NORTH_OBJECT_OFFSET = -0.01f;
        /// <summary>
        /// The center depth of -0.25 is used for floor-standing objects, attachments, moving
        /// objects and the chunk meshes. The edge offsets below place side objects relative to it.
        /// </summary>
        private const float CENTER_OBJECT_OFFSET = -0.25f;
        /// <summary>
        /// Edge objects on the SE and SW sides use this depth, and those on NW and NE use
        /// NORTH_OBJECT_OFFSET. Edge objects flagged AttachedToCeiling use CEILING_OBJECT_OFFSET on
        /// any side, which sits just past the center depth.
        /// </summary>
        private const float SOUTH_OBJECT_OFFSET = -0.49f;
        private const float CEILING_OBJECT_OFFSET = -0.26f;
        /// <summary>
        /// Used for the right half of an open recess when the back layout is not chosen. It is also
        /// added to the center depth of previews whose entry is AttachedToObject.
        /// </summary>
        private const float FRONT_OFFSET = -0.1f;
        private const float ATTACHED_BACK_OBJECT_OFFSET = -0.09f; // adjusts for rendering recessed objects (windows) in X shape
        /// <summary>
        /// Paired with the ObjectCut half quads: an open recess splits into a left and a right
        /// half, and these depths decide which half sits nearer the viewer.
        /// </summary>
        private const float ATTACHED_FRONT_OBJECT_OFFSET = -0.49f;
        /// <summary>
        /// Applied as the "_Opacity" shader float whenever the transparent-objects view setting is
        /// on; otherwise 1 is used. It is set on shared materials, chunk materials and animated
        /// renderers.
        /// </summary>
        private const float LOGISTICS_OBJECTS_OPACITY = 0.15f;

        //Game Objects
        private GameObject[,,] m_objectObjects;//Managed game objects that hold the visual mesh objects.
        /// <summary>
        /// Keyed by (x, y, side), where z holds the same slot index used as the third dimension of
        /// m_objectObjects. An entry lives until ClearAbandonedAnimatedObjects finds that slot
        /// empty.
        /// </summary>
        private Dictionary<Vector3i, RendererObject> m_animatedRendererObjects; // animated objects with complex timing, uses the new animated system

        /// <summary>
        /// Reused scratch list: keys are collected here first, because a dictionary cannot be
        /// modified while it is being enumerated.
        /// </summary>
        private List<Vector3i> m_animatedObjectPositionsToDelete;

        /// <summary>
        /// One merged mesh per isometric diagonal, indexed by x + y. Index 0 is never allocated,
        /// because Init, Destroy and the render loop all start at 1.
        /// </summary>
        private RendererObject[] m_centerObjectChunks;
        /// <summary>
        /// Parallel to m_centerObjectChunks. UpdateObjectChunks rewrites it on every call, and
        /// RenderCenterObjectChunks rebuilds only the rows set here.
        /// </summary>
        private bool[] m_centerObjectChunksDirty;

        /// <summary>
        /// Eleven counters indexed like the slots of m_objectObjects. They are reset at the start
        /// of each RenderObjects pass and printed only on forced passes with the debug setting on.
        /// </summary>
        private int[] m_debugObjectCount;
        
        /// <summary>
        /// Every preview GameObject is destroyed and recreated on each RenderPreviewObjects call,
        /// so this list holds only the current frame's previews.
        /// </summary>
        private List<GameObject> m_previewObjects;

        /// <summary>
        /// Created in the constructor and parented to the scene object. Hide and RenderObjects
        /// toggle it to show or hide all object visuals.
        /// </summary>
        private readonly GameObject m_sceneObjectsFolder;
        
        /// <summary>
        /// One debug line renderer per tile object, created on first use. Entries are only
        /// deactivated afterwards, and are destroyed only in Destroy.
        /// </summary>
        private readonly Dictionary<TileObject, GameObject> m_DEBUG_connectionHighlights = new Dictionary<TileObject, GameObject>();

        /// <summary>
        /// Keyed by the parent center object that owns the attachment slot, so a parent gets at
        /// most one highlight quad.
        /// </summary>
        private Dictionary<TileObject, RendererObject> m_attachmentHighlights;
        /// <summary>
        /// One optional highlight per tile. Entries are deactivated rather than destroyed when a
        /// tile stops qualifying, and DestroyConnectedHighlights nulls them.
        /// </summary>
        private RendererObject[,] m_connectedHighlights; // can be used by both connections and attachments at once

        /// <summary>
        /// Read by RenderConnectedHighlights as the phase of the bobbing motion. Nothing in this
        /// class advances it.
        /// </summary>
        public double m_time;
        
        /// <summary>
        /// Keyed by moving tile object. This dictionary holds the left-half quad and
        /// m_movingObjectsBack holds the right-half quad, both added together in
        /// RenderObjectAttachedToCharacter.
        /// </summary>
        private Dictionary<TileObject, GameObject> m_movingObjectsFront;
        private Dictionary<TileObject, GameObject> m_movingObjectsBack;
        /// <summary>
        /// Created lazily by UpdateLensflare for moving objects whose entry has a LensflareID.
        /// ClearAbandonedMovingObjectsAndLensflares removes them with their object.
        /// </summary>
        private Dictionary<TileObject, RendererObject>  m_lensFlares;

        /// <summary>
        /// The object type chosen for placement. RenderAttachmentHighlights and
        /// RenderConnectedHighlights each consume their own dirty flag, so one pass clearing its
        /// flag does not hide work from the other.
        /// </summary>
        private GameDBObject m_objectToHighlight;
        private bool m_objectToHighlightDirty;
        private bool m_objectToHighlightConnectionsDirty;

        /// <summary>
        /// Phase of the lens-flare flicker read by UpdateLensflare. This class never changes it.
        /// </summary>
        public float m_flareTime;
        
        /// <summary>
        /// Only creates and parents the folder. All containers stay null until Init, so no render
        /// or destroy call may precede Init.
        /// </summary>
        public ObjectRenderer(GameObject sceneObject)
        {
            m_sceneObjectsFolder = new GameObject("Objects");
            m_sceneObjectsFolder.transform.SetParent(sceneObject.transform);
        }

        /// <summary>
        /// Allocates per-floor state sized from floor.Size. Calling it again replaces the
        /// containers without destroying the objects held in the old ones.
        /// </summary>
        public void Init(Floor floor, LightMap2DUnity lightMap)
        {
            m_previewObjects = new List<GameObject>();

            m_objectMaterials = new Dictionary<string, Material>();
            // Must run before the chunk loop below, because that loop indexes m_objectMaterials
            // with the small atlas path and would throw if it were missing.
            SetupMaterials(lightMap);


            // The third dimension has eleven slots. RenderObjects uses 0 for floor objects, 1, 2,
            // 4 and 8 for the NE, SE, SW and NW edges, 9 for attachments and 10 for the stacked
            // back quad.
            m_objectObjects = new GameObject[floor.Size.m_x,floor.Size.m_y, 11];
            // Tile (x, y) lies on diagonal x + y, and the largest is (X-1)+(Y-1). An array of X+Y
            // entries covers every diagonal; on a 4x3 floor the diagonals run 0 to 5 in an array
            // of 7.
            m_centerObjectChunks = new RendererObject[floor.Size.m_x + floor.Size.m_y];
            m_centerObjectChunksDirty = new bool[floor.Size.m_x + floor.Size.m_y];

            m_animatedRendererObjects = new Dictionary<Vector3i, RendererObject>();
            m_animatedObjectPositionsToDelete = new List<Vector3i>();
            m_attachmentHighlights = new Dictionary<TileObject, RendererObject>();
            m_connectedHighlights = new RendererObject[floor.m_size.m_x, floor.m_size.m_y];

            // Starts at 1, so no chunk exists for diagonal 0, the single tile (0,0). Every other
            // loop over the chunks uses the same lower bound.
            for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; ++i)
            {
                m_centerObjectChunks[i] = new RendererObject("CenterObjectChunk" + i, "Materials/objects", "Textures/objects_small_atlas.png", 8, false, true, m_sceneObjectsFolder);
                // Swaps the template material for the shared small-atlas material, so chunks
                // receive the lightmap texture bound in SetupMaterials.
                m_centerObjectChunks[i].m_gameObject.GetComponent<Renderer>().material =
                    m_objectMaterials["Textures/objects_small_atlas.png"];
            }
            
            m_debugObjectCount = new int[11];

            m_movingObjectsFront = new Dictionary<TileObject, GameObject>();
            m_movingObjectsBack = new Dictionary<TileObject, GameObject>();
            m_lensFlares = new Dictionary<TileObject, RendererObject>();
        }

        /// <summary>
        /// Creates one material per TEXTURE_OBJECTS asset, cloned from the Materials/objects
        /// template so that each can carry its own main texture. All of them share the lightmap
        /// texture. A second asset with the same File replaces the earlier material in the
        /// dictionary.
        /// </summary>
        public void SetupMaterials(LightMap2DUnity lightMap)
        {
            foreach (GameDBAsset asset in Database.Instance.GetEntries<GameDBAsset>())
            {
                if (asset.Type == AssetType.TEXTURE_OBJECTS)
                {
                    Material material = new Material(Resources.Load("Materials/objects", typeof(Material)) as Material);
                    material.SetTexture("_LightMapTex", lightMap.m_texture);
                    material.mainTexture = StreamingAssetManager.GetInstance().GetTexture(asset.File);
                    m_objectMaterials[asset.File] = material;
                }
            }
            // The animated atlas is not among the database assets handled above, so its material
            // is built and registered separately under its path.
            var m = new Material(Resources.Load("Materials/objects", typeof(Material)) as Material);
            m.SetTexture("_LightMapTex", lightMap.m_texture);
            m.mainTexture = StreamingAssetManager.GetInstance().GetTexture("Textures/objects_animated_atlas.png");
            m_objectMaterials["Textures/objects_animated_atlas.png"] = m;
        }
        
        public void Destroy(Floor floor)
        {
            // Walks every per-tile slot and destroys whatever GameObject is still stored there.
            // Moving objects, flares, animated models, previews, chunks and highlights follow
            // below.
            for (int y = 0; y < floor.Size.m_x; y++)
            {
                for (int x = 0; x < floor.Size.m_y; x++)
                {
                    for (int i = 0; i < 11; i++)
                    {
                        if (m_objectObjects[y, x, i] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[y, x, i]);
                        }
                    }
                }
            }

            foreach (GameObject obj in m_movingObjectsFront.Values)
            {
                // Moving-object halves are destroyed immediately with DestroyImmediate, rather
                // than through GameObjectManager as the tile slots are.
                UnityEngine.Object.DestroyImmediate(obj);
            }
            foreach (GameObject obj in m_movingObjectsBack.Values)
            {
                UnityEngine.Object.DestroyImmediate(obj);
            }
            foreach (RendererObject obj in m_lensFlares.Values)
            {
                obj.Destroy();
            }
            m_lensFlares.Clear();

            foreach (RendererObject obj in m_animatedRendererObjects.Values)
            {
                obj.Destroy();
            }
            m_animatedRendererObjects.Clear();

            foreach (GameObject obj in m_previewObjects)
            {
                GameObjectManager.DestroyGameObject(obj);
            }
            
            // Uses the same lower bound of 1 as Init, because index 0 holds no chunk and calling
            // Destroy on it would fail.
            for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; ++i)
            {
                m_centerObjectChunks[i].Destroy();
            }

            m_previewObjects.Clear();
            
            foreach (GameObject obj in m_DEBUG_connectionHighlights.Values)
            {
                UnityEngine.Object.DestroyImmediate(obj);
            }
            m_DEBUG_connectionHighlights.Clear();

            // Both highlight helpers also clear or null their containers, so a later Init and
            // render start from empty highlight state.
            DestroyAttachmentHighlights();
            DestroyConnectedHighlights(floor);
        }

        /// <summary>
        /// Destroys every attachment-slot quad and empties the dictionary.
        /// RenderAttachmentHighlights then recreates quads lazily on its next dirty pass.
        /// </summary>
        private void DestroyAttachmentHighlights()
        {
            foreach (RendererObject r in m_attachmentHighlights.Values)
            {
                r.Destroy();
            }
            m_attachmentHighlights.Clear();
        }

        /// <summary>
        /// Visits every tile, destroys any highlight's GameObject and nulls the slot.
        /// RenderConnectedHighlights tests slots for null, so nulling them is what lets it recreate
        /// quads.
        /// </summary>
        private void DestroyConnectedHighlights(Floor floor)
        {
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    if (m_connectedHighlights[x, y] != null)
                    {
                        GameObjectManager.DestroyGameObject(m_connectedHighlights[x, y].m_gameObject);
                        m_connectedHighlights[x, y] = null;
                    }
                }
            }
        }

        /// <summary>
        /// The flags are OR-assigned, so a pending dirty state survives repeated calls. Setting A
        /// makes both flags true, and setting A again before a render leaves them true rather than
        /// clearing them.
        /// </summary>
        public void SetObjectToHighlight(GameDBObject gameDBObject)
        {
            m_objectToHighlightDirty |= m_objectToHighlight != gameDBObject;
            m_objectToHighlightConnectionsDirty |= m_objectToHighlight != gameDBObject;
            m_objectToHighlight = gameDBObject;
        }

        /// <summary>
        /// Forces both highlight passes to run again even when the highlighted object has not
        /// changed.
        /// </summary>
        public void DirtyObjectToHighlight()
        {
            // for dirty reseting the highlight after placing
            m_objectToHighlightDirty = true;
            m_objectToHighlightConnectionsDirty = true;
        }

        /// <summary>
        /// Only deactivates the folder. RenderObjects sets its active state from the view settings
        /// on its next call, which can turn it back on.
        /// </summary>
        public void Hide()
        {
            m_sceneObjectsFolder.SetActive(false);
        }

        /// <summary>
        /// Removes visuals for objects that are no longer in floor.m_movingObjects. Keys come from
        /// the back dictionary and are then used to index the front dictionary, which relies on
        /// RenderObjectAttachedToCharacter adding both together.
        /// </summary>
        public void ClearAbandonedMovingObjectsAndLensflares(Floor floor)
        {
            List<TileObject> keysToRemove = new List<TileObject>();
            foreach (TileObject tileObject in m_movingObjectsBack.Keys)
            {
                if (!floor.m_movingObjects.Contains(tileObject))
                {
                    keysToRemove.Add(tileObject);
                }
            }
            // Removal runs in a second loop, because the dictionaries cannot be modified while
            // their keys are being enumerated.
            foreach (TileObject tileObject in keysToRemove)
            {
                GameObjectManager.DestroyGameObject(m_movingObjectsFront[tileObject]);
                GameObjectManager.DestroyGameObject(m_movingObjectsBack[tileObject]);

                m_movingObjectsFront.Remove(tileObject);
                m_movingObjectsBack.Remove(tileObject);

                if (m_lensFlares.ContainsKey(tileObject))
                {
                    GameObjectManager.DestroyGameObject(m_lensFlares[tileObject].m_gameObject);
                    m_lensFlares.Remove(tileObject);
                }
            }
        }

        /// <summary>
        /// Fills m_centerObjectChunksDirty from tile dirty flags. It must run before RenderObjects
        /// in the same frame, because RenderObjects clears those tile flags once it has rebuilt a
        /// tile.
        /// </summary>
        public void UpdateObjectChunks(Floor floor, bool forced)
        {
            if (forced)
            {
                // A forced pass marks every diagonal, including index 0, which the render loop
                // skips.
                for (int i = 0; i < floor.Size.m_x + floor.Size.m_y; i++)
                {
                    m_centerObjectChunksDirty[i] = true;
                }
            }
            else
            {
                // Flags are cleared first, so a row rebuilt on an earlier pass is not rebuilt
                // again unless one of its tiles is dirty now.
                Array.Clear(m_centerObjectChunksDirty, 0, m_centerObjectChunksDirty.Length);
                // Both loops start at 1, so tiles in row 0 or column 0 never mark their diagonal
                // outside a forced pass.
                for (int x = 1; x < floor.Size.m_x; x++)
                {
                    for (int y = 1; y < floor.Size.m_y; y++)
                    {
                        if (floor.m_tileObjects[x, y].IsDirty() && CanBeChunked(x, y, floor))
                        {
                            // A dirty chunkable tile marks its diagonal; tile (3,2) marks diagonal
                            // 5.
                            m_centerObjectChunksDirty[x + y] = true;
                        } 
                    }
                }
            }
        }
        
        /// <summary>
        /// For each dirty diagonal, the method grows the mesh buffers, blanks the old triangles,
        /// appends one quad per qualifying object and then uploads and places the mesh.
        /// </summary>
        public void RenderCenterObjectChunks(bool forced, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
        {
            UpdateObjectChunks(floor, forced);

            for (int i = 1; i < floor.Size.m_x + floor.Size.m_y; ++i)
            {
                if (m_centerObjectChunksDirty[i])
                {
                    ReserveChunk(i, floor);
                    ClearChunk(i);
                    // Counts quads written so far. AppendSingleObject returns 1 when it writes a
                    // quad and 0 when BELOW mode skips an indoor tile, so quads stay packed from
                    // index 0.
                    var currentQuad = 0;
                    var chunkCount = IsometricChunkHelper.GetChunkCount(i, floor);

                    for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
                    {
                        // Walks the tiles of diagonal i. When chunkCount is i+1, x = i -
                        // chunkIndex and y = i - x, so for i = 3 the tiles are (3,0), (2,1),
                        // (1,2), (0,3), each with x+y = 3.
                        var x = i - chunkIndex;
                        var y = (chunkCount - x) - 1;
                        // Coordinates past the floor's edge are skipped. Near the far corners,
                        // part of a diagonal falls outside the grid.
                        if (x >= floor.Size.m_x) continue;
                        if (y >= floor.Size.m_y) continue;
                        // The tile test only needs one of its two objects to be chunkable. The
                        // center object is checked again on its own below, because the tile may
                        // qualify through its attachment.
                        if (!CanBeChunked(x, y, floor)) continue;
                        // chunk center
                        if (floor.m_tileObjects[x, y].m_centerObject != null && CanBeChunked(floor.m_tileObjects[x, y].m_centerObject))
                        {
                            // Objects flagged m_hiddenInBuild are drawn only in developer builds,
                            // the same rule RenderObjects applies to center objects.
                            if (!floor.m_tileObjects[x, y].m_centerObject.m_hiddenInBuild ||
                                DebugControllerEngine.DEVELOPER_BUILD)
                            {
                                currentQuad += AppendSingleObject(m_centerObjectChunks[i],  currentQuad, floor.m_tileObjects[x, y].m_centerObject, zoomScale, floor, lightMap, floorRenderData.m_floorRenderMode);
                            }
                        }
                            
                        // chunk attachment
                        if (floor.m_tileObjects[x, y].m_attachmentObject != null && floor.m_tileObjects[x, y].m_attachmentObject.m_state.m_gameDBObject.Entry.TextureAtlasLayout == TextureAtlasLayout.LAYOUT_16_X_64)
                        {
                            // Only attachments using LAYOUT_16_X_64 are appended here.
                            // RenderObjects also sends them through RenderSingleObject, where a
                            // chunkable object creates no GameObject.
                            currentQuad += AppendSingleObject(m_centerObjectChunks[i],  currentQuad, floor.m_tileObjects[x, y].m_attachmentObject, zoomScale, floor, lightMap, floorRenderData.m_floorRenderMode);
                        }
                    }

                    // With the walls-as-chunks debug setting off, the chunk is hidden but its
                    // buffers have already been rewritten above.
                    if (!SettingsManager.Instance.m_debugSettings.m_renderWallsAsChunks.m_value)
                    {
                        m_centerObjectChunks[i].m_gameObject.SetActive(false);
                    }
                    else
                    {
                        // A diagonal with no quads is deactivated, so an empty mesh is never
                        // shown.
                        m_centerObjectChunks[i].m_gameObject.SetActive(currentQuad > 0);
                        m_centerObjectChunks[i].UpdateMesh();
                        var chunkPosWorld = IsometricUtils.WorldToIsometric(new Vector3(i, i , 0f));
                        // The vertices themselves have z = 0, written so by AppendSingleObject, so
                        // the whole diagonal takes its depth from this transform. The depth comes
                        // from the diagonal index, shifted by the center offset and a further
                        // 0.001.
                        m_centerObjectChunks[i].m_gameObject.transform.localPosition = new Vector3(0, 0, chunkPosWorld.z * 0.5f - 0.5f - CENTER_OBJECT_OFFSET - 0.001f);
                        m_centerObjectChunks[i].m_gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", StreamingAssetManager.GetInstance().GetTexture("Textures/objects_small_atlas.png"));
                        // The chunk reads its own material instance, so opacity is set here as
                        // well as on the shared materials in RenderObjects.
                        m_centerObjectChunks[i].m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value ? LOGISTICS_OBJECTS_OPACITY : 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Counts every non-null center and attachment object on the row's chunkable tiles,
        /// including ones that will not be appended. The reserve can therefore exceed the quads
        /// written but never falls short of them.
        /// </summary>
        private void ReserveChunk(int row, Floor floor)
        {
            var chunkCount = IsometricChunkHelper.GetChunkCount(row, floor);
            var chunkObjectCount = 0;

            for (int chunkIndex = 0; chunkIndex < chunkCount; chunkIndex++)
            {
                var x = row - chunkIndex;
                var y = (chunkCount - x) - 1;
                if (x >= floor.Size.m_x) continue;
                if (y >= floor.Size.m_y) continue;
                if (!CanBeChunked(x, y, floor)) continue;
                if (floor.m_tileObjects[x, y].m_centerObject != null)
                {
                    chunkObjectCount++;
                }

                if (floor.m_tileObjects[x, y].m_attachmentObject != null)
                {
                    chunkObjectCount++;
                }
            }

            var capacity = m_centerObjectChunks[row].m_meshData.m_capacity;
            // Four vertices per quad, so three objects need 12. Reserve is called only when
            // capacity is smaller, so capacity grows here but is never shrunk.
            var required = chunkObjectCount * 4;
            if (capacity < required)
            {
                m_centerObjectChunks[row].Reserve(required);
            }
        }

        /**
         * Turns all triangles to fully transparent
         */
        private void ClearChunk(int row)
        {
            // Zeroing all six indices of a quad collapses its triangles onto vertex 0, so quads
            // from a previous rebuild that are not rewritten draw nothing. Vertex data is left as
            // it was.
            for (int quad = 0; quad < m_centerObjectChunks[row].m_meshData.m_capacity; quad++)
            {
                for (int i = 0; i < 6; i++)
                {
                    m_centerObjectChunks[row].m_meshData.m_indices[quad * 6 + i] = 0;
                }
            }
        }

        /// <summary>
        /// Rebuilds the per-tile GameObjects of every dirty tile, or of all tiles when forced. It
        /// also re-adds lights and redraws moving objects, then applies opacity to the shared
        /// materials.
        /// </summary>
        public void RenderObjects(bool force, float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderData floorRenderData)
        {
            // The folder is shifted by the floor index, so object positions computed below are
            // local to their floor.
            m_sceneObjectsFolder.transform.localPosition = IsometricUtils.GetFloorOffset(floorRenderData.m_floorIndex);
            // Objects show only when they are not hidden, and then unless they are transparent
            // while transparent objects are set to hidden.
            m_sceneObjectsFolder.SetActive(
                !SettingsManager.Instance.m_viewSettings.m_hideObjects.m_value
                && (!SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value
                || !SettingsManager.Instance.m_viewSettings.m_transparentObjectsHidden.m_value)
            );
            // Animated renderers whose slot has emptied are removed before drawing, so a deleted
            // animated object disappears in this pass.
            ClearAbandonedAnimatedObjects(floor);
            // In BELOW mode, RenderSingleObject returns early for tiles that are not outdoors,
            // leaving their slots empty.
            bool onlyOutdoors = floorRenderData.m_floorRenderMode == FloorRenderMode.BELOW;

            for (int i = 0; i < 11; i++)
            {
                m_debugObjectCount[i] = 0;
            }
            
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    // Each slot is destroyed and nulled before it is re-rendered. The
                    // "Overwriting" warnings in the render helpers therefore fire only when two
                    // objects target one slot in the same pass.
                    if (floor.m_tileObjects[x, y].IsDirty() || force)
                    {
                        // DIR_FLOOR_0
                        if (m_objectObjects[x, y, 0] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[x, y, 0]);
                            m_objectObjects[x, y, 0] = null;
                        }
                        // DIR_STACKED_10
                        if (m_objectObjects[x, y, 10] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[x, y, 10]);
                            m_objectObjects[x, y, 10] = null;
                        }
                        // Slot 10 was cleared above because layered objects and open recesses
                        // store their second quad there, keyed by the tile of the center object.
                        if (floor.m_tileObjects[x, y].m_centerObject != null)
                        {
                            if (!floor.m_tileObjects[x, y].m_centerObject.m_hiddenInBuild || DebugControllerEngine.DEVELOPER_BUILD)
                            {
                                // render as object, as animated object or just leave empty
                                RenderSingleObject(floor.m_tileObjects[x, y].m_centerObject, CENTER_OBJECT_OFFSET,
                                    zoomScale, floor, lightMap, onlyOutdoors);
                                // The count increases even when the object is chunkable and no
                                // GameObject was made, so it counts objects, not GameObjects.
                                m_debugObjectCount[0]++;
                            }
                        }

                        // DIR_ATTACHMENT_9
                        if (m_objectObjects[x, y, 9] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[x, y, 9]);
                            m_objectObjects[x, y, 9] = null;
                        }

                        if (floor.m_tileObjects[x, y].m_attachmentObject != null && floor.m_tileObjects[x, y].m_attachmentObject.m_state.m_gameDBObject.Entry.TextureAtlasLayout != TextureAtlasLayout.LAYOUT_16_X_64)
                        {
                            // NW and SW attachments sit at -0.251 and NE and SE ones at -0.249,
                            // which breaks depth ties with the object they are attached to.
                            var attachmentOffset = floor.m_tileObjects[x, y].m_attachmentObject.Orientation == Direction.NW ||
                                                   floor.m_tileObjects[x, y].m_attachmentObject.Orientation == Direction.SW
                                ? -0.001f
                                : 0.001f; // if it is some glass it should be little bit behind the backside of recessed object
                            RenderSingleObject(floor.m_tileObjects[x, y].m_attachmentObject, CENTER_OBJECT_OFFSET+attachmentOffset,
                                zoomScale, floor, lightMap, onlyOutdoors);
                            m_debugObjectCount[9]+=1;
                        }
                        else if (floor.m_tileObjects[x, y].m_attachmentObject != null)
                        {
                            // LAYOUT_16_X_64 attachments go through the same call at -0.251. When
                            // chunkable they produce no GameObject here, because the chunk pass
                            // draws them.
                            RenderSingleObject(floor.m_tileObjects[x, y].m_attachmentObject,
                                CENTER_OBJECT_OFFSET - 0.001f, zoomScale, floor, lightMap, onlyOutdoors);
                            m_debugObjectCount[9]+=1;
                        }

                        

                        // NW side
                        if (m_objectObjects[x, y, 8] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[x, y, 8]);
                            m_objectObjects[x, y, 8] = null;
                        }
                        if (floor.m_tileObjects[x, y].m_ObjectNW != null)
                        {
                            // Ceiling-mounted edge objects use the ceiling depth. Other NW and NE
                            // edge objects use the north depth of -0.01.
                            RenderSingleObject(floor.m_tileObjects[x, y].m_ObjectNW,
                                floor.m_tileObjects[x, y].m_ObjectNW.m_state.m_gameDBObject.Entry.AttachedToCeiling ? CEILING_OBJECT_OFFSET: NORTH_OBJECT_OFFSET , zoomScale, floor, lightMap, onlyOutdoors);
                            m_debugObjectCount[8]++;
                        }
                        
                        // NE side
                        if (m_objectObjects[x, y, 1] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[x, y, 1]);
                            m_objectObjects[x, y, 1] = null;
                        }
                        if (floor.m_tileObjects[x, y].m_ObjectNE != null)
                        {
                            RenderSingleObject(floor.m_tileObjects[x, y].m_ObjectNE,
                                floor.m_tileObjects[x, y].m_ObjectNE.m_state.m_gameDBObject.Entry.AttachedToCeiling ?CEILING_OBJECT_OFFSET : NORTH_OBJECT_OFFSET, zoomScale, floor, lightMap, onlyOutdoors);
                            m_debugObjectCount[1]++;
                        }

                        // SE side
                        if (m_objectObjects[x, y, 2] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[x, y, 2]);
                            m_objectObjects[x, y, 2] = null;
                        }
                        if (floor.m_tileObjects[x, y].m_ObjectSE != null)
                        {
                            RenderSingleObject(floor.m_tileObjects[x, y].m_ObjectSE, floor.m_tileObjects[x, y].m_ObjectSE.m_state.m_gameDBObject.Entry.AttachedToCeiling ?CEILING_OBJECT_OFFSET :  SOUTH_OBJECT_OFFSET, zoomScale, floor, lightMap, onlyOutdoors);
                            m_debugObjectCount[2]++;
                        }

                        // SW side
                        if (m_objectObjects[x, y, 4] != null)
                        {
                            GameObjectManager.DestroyGameObject(m_objectObjects[x, y, 4]);
                            m_objectObjects[x, y, 4] = null;
                        }
                        if (floor.m_tileObjects[x, y].m_ObjectSW != null)
                        {
                            RenderSingleObject(floor.m_tileObjects[x, y].m_ObjectSW, floor.m_tileObjects[x, y].m_ObjectSW.m_state.m_gameDBObject.Entry.AttachedToCeiling ?CEILING_OBJECT_OFFSET :  SOUTH_OBJECT_OFFSET, zoomScale, floor, lightMap, onlyOutdoors);
                            m_debugObjectCount[4]++;
                        }
                        
                        // The tile's dirty flag is cleared only after all of its slots have been
                        // rebuilt. UpdateObjectChunks must therefore read the flag earlier in the
                        // frame.
                        floor.m_tileObjects[x, y].SetDirty(false);
                    }
                    // Lights are re-added on every pass for each tile with m_hasLight, whether or
                    // not the tile was dirty.
                    if (floor.m_tileObjects[x, y].m_hasLight)
                    {
                        foreach (TileObject tileObject in floor.m_tileObjects[x,y].GetAllObjects())
                        {
                            if (tileObject.HasLight())
                            {
                                GameDBObject gameDBObject = tileObject.m_state.m_gameDBObject.Entry;
                                // The light uses the tile's grid position, the object's
                                // orientation and the entry's three color levels, range and
                                // directional flag.
                                lightMap.AddLight(new Light2D(new Vector2i(x, y), tileObject.Orientation,
                                    new int[] { gameDBObject.LightLevelRed, gameDBObject.LightLevelGreen, gameDBObject.LightLevelBlue },
                                    gameDBObject.LightRange, gameDBObject.LightIsDirectional));
                            }
                        }
                    }
                }
            }
            
            // Moving objects are redrawn when they are dirty or when they carry a lens flare,
            // because UpdateLensflare is reached only from CreateSingleObject during a redraw.
            foreach (TileObject tileObject in floor.m_movingObjects)
            {
                if (tileObject.IsDirty() || tileObject.m_state.m_gameDBObject.Entry.LensflareID > 0)
                {
                    RenderSingleObject(tileObject, CENTER_OBJECT_OFFSET, zoomScale, floor, lightMap, onlyOutdoors);
                    tileObject.SetDirty(false);
                }
            }

            // Opacity is written to every shared material on each pass, so toggling the
            // transparency setting takes effect without a forced rebuild.
            foreach (Material material in m_objectMaterials.Values)
            {
                material.SetFloat("_Opacity", SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value ? LOGISTICS_OBJECTS_OPACITY : 1f);
            }

            // Printed only on forced passes, because ordinary passes count only the dirty tiles.
            if (force && SettingsManager.Instance.m_debugSettings.m_printObjectCounts.m_value)
            {
                string debug = "Object counts: ";
                // Slots 0 to 8 are printed under their Direction name when non-zero; the
                // attachment and back slots are appended after them.
                for (int i = 0; i < 9; i++)
                {
                    if (m_debugObjectCount[i] > 0)
                    {
                        debug=debug + (Direction)i + ":"+m_debugObjectCount[i]+",  ";
                    }
                }
                debug = debug + "Attached:" + m_debugObjectCount[9]+",  ";
                debug = debug + "Back:" + m_debugObjectCount[10];
                Debug.LogWarning(debug);
            }
        }

        // handles animated objects that were removed before
        private void ClearAbandonedAnimatedObjects(Floor floor)
        {
            m_animatedObjectPositionsToDelete.Clear();
            foreach (Vector3i position in m_animatedRendererObjects.Keys)
            {
                // The key's z is the slot index, so a null object means nothing occupies that side
                // any more and the renderer is orphaned.
                var tileObject = floor.m_tileObjects[position.m_x, position.m_y].GetObjectForSide(position.m_z);
                if (tileObject == null)
                {
                    m_animatedObjectPositionsToDelete.Add(position);
                }
            }
            // Destroyed in a second loop, because the dictionary cannot change while its keys are
            // being enumerated.
            foreach (Vector3i position in m_animatedObjectPositionsToDelete)
            {
                m_animatedRendererObjects[position].Destroy();
                m_animatedRendererObjects.Remove(position);
            }
        }

        /// <summary>
        /// Destroys all previous previews and builds one or two quads per entry in
        /// floor.m_previewObjects. The result depends only on the current preview list.
        /// </summary>
        public void RenderPreviewObjects(Floor floor)
        {
            foreach (GameObject obj in m_previewObjects)
            {
                GameObjectManager.DestroyGameObject(obj);
            }
            m_previewObjects.Clear();

            foreach (TileObjectPreview preview in floor.m_previewObjects)
            {
                // Texture ids default to 0 when the orientation is not one of the four diagonals.
                int textureId = 0;
                int textureIdBack = 0;
                switch (preview.m_orientation)
                {
                    case Direction.NW: textureId = preview.m_object.Entry.TextureIDNW; textureIdBack = preview.m_object.Entry.TextureIDBackNW; break;
                    case Direction.NE: textureId = preview.m_object.Entry.TextureIDNE; textureIdBack = preview.m_object.Entry.TextureIDBackNE; break;
                    case Direction.SE: textureId = preview.m_object.Entry.TextureIDSE; textureIdBack = preview.m_object.Entry.TextureIDBackSE; break;
                    case Direction.SW: textureId = preview.m_object.Entry.TextureIDSW; textureIdBack = preview.m_object.Entry.TextureIDBackSW; break;
                }

                // Attachment previews placed freely get 0.5 extra height when their offsetY is 0
                // or less and they do not come from a prefab or composite. HeightOffset 0.2 with
                // offsetY 0 yields 0.7.
                var attachedToWallOffset = preview.m_offsetY <= 0 && !preview.m_fromPrefab && !preview.m_fromCompositeObject &&
                                           preview.m_object.Entry.AttachedToObject
                    ? 0.5f
                    : 0f;
                var previewAttachmentOffset = preview.m_object.Entry.AttachedToObject ? FRONT_OFFSET : 0f;
                // The tile object passed is null, so the color comes from the preview's material
                // color and validity. The preview flag is set only for previews not from prefabs,
                // which moves them to the fixed preview depth band.
                m_previewObjects.Add(CreateSingleObject(null, preview.m_object.Entry, new Vector2f(preview.m_position.m_x, preview.m_position.m_y),
                    textureId, preview.m_object.Entry.HeightOffset + preview.m_offsetY + attachedToWallOffset,
                    CENTER_OBJECT_OFFSET + previewAttachmentOffset, preview.m_parentOffset, 1f, false, floor, null, preview.m_materialColor,
                    ObjectCut.Full, preview.m_valid, !preview.m_fromPrefab));
                // A back texture id of -1 means the entry has no back layer, so only the front
                // quad is created.
                if (textureIdBack != -1)
                {
                    m_previewObjects.Add(CreateSingleObject(null, preview.m_object.Entry, new Vector2f(preview.m_position.m_x, preview.m_position.m_y),
                        textureIdBack, preview.m_object.Entry.HeightOffset + preview.m_offsetY + attachedToWallOffset, CENTER_OBJECT_OFFSET+previewAttachmentOffset,
                        preview.m_parentOffset, 1f, false, floor, null, preview.m_materialColor, ObjectCut.Full, preview.m_valid, !preview.m_fromPrefab));
                }
            }
        }

        /// <summary>
        /// Chooses how one object is drawn: as an animated model, a split open recess, a layered
        /// front and back pair, or a single quad.
        /// </summary>
        private void RenderSingleObject(TileObject tileObject, float zOffset, float zoomScale, Floor floor ,LightMap2DUnity lightMap, bool onlyOutdoors = false)
        {
            // Indoor objects are skipped entirely in BELOW mode, and their slot stays empty.
            if (onlyOutdoors && !floor.IsOutdoors(tileObject.m_state.m_position))
            {
                return;
            }
            
            //Use a GameDBObject to create a tile correctly oriented at the correct position.        
            
            var objectData = new ObjectData()
            {
                m_tileObject = tileObject,
                m_zOffset = zOffset,
                m_zoomScale = zoomScale,
                m_attachedOffset = Vector2f.ZERO_VECTOR,
                m_orientation = tileObject.Orientation,
                m_highlighted = tileObject == MapEditorUIController.Instance.m_hoverOverObject ||
                                tileObject.m_state.m_compositeParent != null &&
                                tileObject.m_state.m_compositeParent.GetEntity() ==
                                MapEditorUIController.Instance.m_hoverOverObject ||
                                tileObject.m_state.m_prefabParent != null &&
                                tileObject.m_state.m_prefabParent.GetEntity() ==
                                MapEditorUIController.Instance.m_hoverOverObject
            };
            // The objectData built above is highlighted when the hovered entity is this object or
            // its composite or prefab parent. Objects with an animated model controller bypass the
            // quad path entirely and use the combined zoom and object scale.
            if (tileObject.m_state.m_gameDBObject.Entry.GameDBAnimatedModel8DirControllerRef != null)
            {
                RenderAnimatedObject(tileObject, zOffset + tileObject.GetDirectionalZOffset(), objectData.m_zoomScale * objectData.GetScale(), floor, lightMap);
                return;
            }

            // switch doesnt mean the floor, but the side of walls where the object stands taken from tile.Orientation
            if (!tileObject.m_state.m_gameDBObject.Entry.PlacedToEdge)
            {
                // Objects not placed on an edge go into floor slot 0. Edge objects use their
                // orientation's integer value as the slot.
                objectData.m_tileSide = TileSideHelper.DIR_FLOOR_0;
            }
            else
            {
                objectData.m_tileSide = (int) tileObject.Orientation;
            }

            // Free objects take their move position and orientation while moving, take the move
            // position only when sliding, and otherwise take the tile position. Objects attached
            // to a character with a user take the move position and orientation.
            if (!tileObject.IsAttachedToCharacter() || tileObject.m_state.m_user == null)
            {
                if (tileObject.m_state.m_moving)
                {
                    objectData.m_worldPosition = objectData.m_tileObject.m_state.m_movePosition;
                    objectData.m_orientation = objectData.m_tileObject.m_state.m_moveOrientation;
                }
                else if(tileObject.m_state.m_gameDBObject.Entry.Sliding)
                {
                    objectData.m_worldPosition = new Vector2f(tileObject.m_state.m_movePosition.m_x, tileObject.m_state.m_movePosition.m_y);
                } else 
                {
                    objectData.m_worldPosition = new Vector2f((float) tileObject.m_state.m_position.m_x, (float) tileObject.m_state.m_position.m_y);
                }
            }
            else if (tileObject.IsAttachedToCharacter() || tileObject.m_state.m_moving)
            {
                objectData.m_worldPosition = objectData.m_tileObject.m_state.m_movePosition;
                objectData.m_orientation = objectData.m_tileObject.m_state.m_moveOrientation;
            }
            // Attachments use slot 9. They take the parent's slot height, plus the parent's slot
            // depth rotated by the parent's orientation, so m_attachmentParent must be set for
            // these entries.
            if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
            {
                objectData.m_tileSide = TileSideHelper.DIR_ATTACHMENT_9;
                
                objectData.m_attachmentOffsetY += tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot.HeightOffset;
                objectData.m_attachedOffset = TileObject.TransformOffsetForDirection(new Vector2f(tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot.DepthOffset, 0), tileObject.m_state.m_attachmentParent.GetEntity().Orientation);
            }

            // Selects the front and back texture ids for the draw orientation, which for moving
            // objects is the move orientation chosen above.
            switch (objectData.m_orientation)
            {
                case Direction.NW:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNW;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNW;
                    break;
                case Direction.NE:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNE;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNE;
                    break;
                case Direction.SE:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSE;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSE;
                    break;
                case Direction.SW:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSW;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSW;
                    break;
            }

            // While the animation is running, the current frame replaces both front and back
            // texture ids.
            if (objectData.m_tileObject.m_state.m_gameDBObject.Entry.m_animated
                && !objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().IsIdle())
            {
                objectData.m_textureID = objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().GetCurrentFrame();
                objectData.m_textureIDBack = objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().GetCurrentFrame();
            }

            // Character-attached, sliding and moving objects are drawn as two half quads, so a
            // character can appear between the halves.
            var isOpenRecess = tileObject.IsAttachedToCharacter() || tileObject.m_state.m_gameDBObject.Entry.Sliding ||
                               tileObject.m_state.m_moving;

            if (isOpenRecess)
            {
                RenderObjectAttachedToCharacter(objectData, floor, lightMap);
            }
            else if (objectData.m_textureIDBack != -1 && !objectData.m_tileObject.m_state.m_gameDBObject.Entry.AttachedToObject &&
                     !objectData.m_tileObject.m_state.m_gameDBObject.Entry.PlacedToEdge)
            {
                RenderLayeredObject(objectData, floor, lightMap);
            }
            else
            {
                RenderSimpleObject(objectData, floor, lightMap);
            }
        }

        /// <summary>
        /// A tile qualifies when either its center or its attachment object can be chunked. Callers
        /// still test each object on its own.
        /// </summary>
        private bool CanBeChunked(int x, int y, Floor floor)
        {
            return CanBeChunked(floor.m_tileObjects[x, y].m_centerObject) ||
                   CanBeChunked(floor.m_tileObjects[x, y].m_attachmentObject);
        }

        /// <summary>
        /// Only plain static objects qualify: drawn from the small atlas, with no animated model,
        /// no edge placement, no character attachment, no NE animation frames, not sliding and not
        /// flagged NeverChunked. Null returns false.
        /// </summary>
        private bool CanBeChunked(TileObject tileObject)
        {
            if (tileObject == null) return false;
            var entry = tileObject.m_state.m_gameDBObject.Entry;
            if (entry.GameDBAnimatedModel8DirControllerRef != null || tileObject.IsAttachedToCharacter() ||
                entry.PlacedToEdge) return false;
            if (entry.AttachedToCharacterDirection != Direction.None) return false;
            if (entry.Texture != "Textures/objects_small_atlas.png") return false;
            if (entry.AnimationFramesNE > 0) return false;
            if (entry.NeverChunked) return false;
            if (tileObject.m_state.m_gameDBObject.Entry.Sliding) return false;

            return true;
        }

        /// <summary>
        /// The front quad goes into the object's slot only when it has a front texture and cannot
        /// be chunked. The back quad is always written to slot 10, at a fixed depth of -0.23.
        /// </summary>
        private void RenderLayeredObject(ObjectData objectData, Floor floor, LightMap2DUnity lightMap)
        {
            if (objectData.m_textureID != -1 && !CanBeChunked(objectData.m_tileObject))
            {
                // The caller has already emptied this slot for the current pass, so a warning here
                // means two objects on the tile resolved to the same slot.
                if (m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y,
                    objectData.m_tileSide] != null)
                {
                    Debug.LogWarning("Overwriting object!");
                }
                m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y,
                        objectData.m_tileSide] =
                    CreateSingleObject(objectData.m_tileObject, objectData.m_tileObject.m_state.m_gameDBObject.Entry,
                        objectData.m_worldPosition, objectData.m_textureID,
                        objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY,
                        CENTER_OBJECT_OFFSET, objectData.m_attachedOffset, objectData.m_zoomScale*objectData.GetScale(),
                        objectData.m_highlighted, floor, lightMap, objectData.m_tileObject.m_state.m_materialColor, ObjectCut.Full,
                        objectData.m_tileObject.IsBroken() ? PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE : PlacementValidationResult.ALLOWED);
            }

            if (m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, TileSideHelper.DIR_STACKED_10] != null)
            {
                Debug.LogWarning("Overwriting BACK_OBJECT_SIDE object!");
            }
            m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y, TileSideHelper.DIR_STACKED_10] =
                CreateSingleObject(objectData.m_tileObject, objectData.m_tileObject.m_state.m_gameDBObject.Entry,
                    objectData.m_worldPosition, objectData.m_textureIDBack,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY,
                    -0.23f, objectData.m_attachedOffset, objectData.m_zoomScale*objectData.GetScale(),
                    objectData.m_highlighted,
                    floor, lightMap, objectData.m_tileObject.m_state.m_materialColor, ObjectCut.Full,
                    objectData.m_tileObject.IsBroken() ? PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE : PlacementValidationResult.ALLOWED);
            
            // Counts back quads, which the debug print reports as "Back".
            m_debugObjectCount[10]+=1;
        }

        /// <summary>
        /// Splits the sprite into left and right halves at different depths. useBackTexture only
        /// picks the depth pair; both halves use the same texture id, falling back to the back id
        /// when the front is -1.
        /// </summary>
        private void RenderObjectAttachedToCharacter(ObjectData objectData, Floor floor, LightMap2DUnity lightMap)
        {
            var inFront = objectData.m_orientation == Direction.NE || objectData.m_orientation == Direction.SW;
            var facingCharacter = objectData.m_tileObject.m_state.m_gameDBObject.Entry.AttachedToCharacterDirection == Direction.NE || objectData.m_tileObject.m_state.m_gameDBObject.Entry.AttachedToCharacterDirection == Direction.SW;
            // The flags are compared, not combined. Orientation NE (in front) with attached
            // direction SW (facing) gives equal values, so the back depths are used.
            var useBackTexture = inFront == facingCharacter;
            var textureId = objectData.m_textureID != -1 ? objectData.m_textureID : objectData.m_textureIDBack;
            GameObject leftObjectGO = null, rightObjectGO = null;
            if (useBackTexture)
            {
                // The back layout puts the left half at -0.09 and the right half at -0.49. The
                // other layout uses -0.49 and -0.1.
                leftObjectGO = CreateSingleObject(objectData.m_tileObject,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry, objectData.m_worldPosition, textureId,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY, ATTACHED_BACK_OBJECT_OFFSET,
                    objectData.m_attachedOffset, objectData.m_zoomScale*objectData.GetScale(), objectData.m_highlighted, floor, lightMap, objectData.m_tileObject.m_state.m_materialColor,
                    ObjectCut.LeftHalf, objectData.m_tileObject.IsBroken() ? PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE : PlacementValidationResult.ALLOWED);
                rightObjectGO = CreateSingleObject(objectData.m_tileObject,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry, objectData.m_worldPosition, textureId,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY, ATTACHED_FRONT_OBJECT_OFFSET,
                    objectData.m_attachedOffset, objectData.m_zoomScale*objectData.GetScale(), objectData.m_highlighted,floor, lightMap, 
                    objectData.m_tileObject.m_state.m_materialColor, ObjectCut.RightHalf, objectData.m_tileObject.IsBroken() ? PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE : PlacementValidationResult.ALLOWED);
            }
            else
            {
                leftObjectGO = CreateSingleObject(objectData.m_tileObject,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry, objectData.m_worldPosition, textureId,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY, ATTACHED_FRONT_OBJECT_OFFSET,
                    objectData.m_attachedOffset, objectData.m_zoomScale*objectData.GetScale(), objectData.m_highlighted,floor, lightMap, 
                    objectData.m_tileObject.m_state.m_materialColor, ObjectCut.LeftHalf, objectData.m_tileObject.IsBroken() ? PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE : PlacementValidationResult.ALLOWED);
                rightObjectGO = CreateSingleObject(objectData.m_tileObject,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry, objectData.m_worldPosition, textureId,
                    objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY, FRONT_OFFSET,
                    objectData.m_attachedOffset, objectData.m_zoomScale*objectData.GetScale(), objectData.m_highlighted,floor, lightMap, objectData.m_tileObject.m_state.m_materialColor,
                    ObjectCut.RightHalf, objectData.m_tileObject.IsBroken() ? PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE : PlacementValidationResult.ALLOWED);
            }

            // Moving objects are not stored in tile slots. Their halves replace any earlier pair
            // in the two dictionaries, and the old GameObjects are destroyed first.
            if (objectData.m_tileObject.m_state.m_moving)
            {
                if (m_movingObjectsFront.ContainsKey(objectData.m_tileObject))
                {
                    GameObjectManager.DestroyGameObject(m_movingObjectsFront[objectData.m_tileObject]);
                    m_movingObjectsFront.Remove(objectData.m_tileObject);
                }
                m_movingObjectsFront.Add(objectData.m_tileObject, leftObjectGO);
                
                if (m_movingObjectsBack.ContainsKey(objectData.m_tileObject))
                {
                    GameObjectManager.DestroyGameObject(m_movingObjectsBack[objectData.m_tileObject]);
                    m_movingObjectsBack.Remove(objectData.m_tileObject);
                }
                m_movingObjectsBack.Add(objectData.m_tileObject, rightObjectGO);

                // Halves of a hidden composite are still created and stored but deactivated, so
                // they can be cleaned up like any other pair.
                if (objectData.m_tileObject.m_state.m_compositeParent != null && objectData.m_tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_hidden)
                {
                    rightObjectGO.SetActive(false);
                    leftObjectGO.SetActive(false);
                }
                
            }
            else
            {
                // Static open recesses store the left half in the object's slot and the right half
                // in slot 10.
                m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y,
                    objectData.m_tileSide] = leftObjectGO;

                m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y,
                    TileSideHelper.DIR_STACKED_10] = rightObjectGO;
            }
        }
        
        /// <summary>
        /// Draws one quad in the object's slot. Chunkable objects create nothing here, because the
        /// chunk pass draws them.
        /// </summary>
        private void RenderSimpleObject(ObjectData objectData, Floor floor, LightMap2DUnity lightMap)
        {
            if (m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y,
                    objectData.m_tileSide] != null)
            {
                Debug.LogWarning("Overwriting object!");
            }
            
            if (!CanBeChunked(objectData.m_tileObject))
            {
                // Color.black is passed, but CreateSingleObject uses the tile object's own
                // material color whenever a tile object is given.
                m_objectObjects[objectData.m_tileObject.m_state.m_position.m_x, objectData.m_tileObject.m_state.m_position.m_y,
                    objectData.m_tileSide] =
                    CreateSingleObject(objectData.m_tileObject, objectData.m_tileObject.m_state.m_gameDBObject.Entry,
                        objectData.m_worldPosition, objectData.m_textureID,
                        objectData.m_tileObject.m_state.m_gameDBObject.Entry.HeightOffset + objectData.m_attachmentOffsetY,
                        objectData.m_zOffset, objectData.m_attachedOffset, objectData.m_zoomScale*objectData.GetScale(), objectData.m_highlighted, floor, lightMap, Color.black,
                    ObjectCut.Full,
                    objectData.m_tileObject.IsBroken() ? PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE : PlacementValidationResult.ALLOWED);
            }
        }

        /// <summary>
        /// Packs a slot address into one int, so (3, 7, 9) becomes 3007009. Codes stay distinct
        /// only while y and tileSide are below 1000.
        /// </summary>
        private int GetTileObjectLocationCode(int x, int y, int tileSide)
        {
            return x * 1000000 + y * 1000 + tileSide;
        }

        /// <summary>
        /// Reuses one animated renderer per (x, y, slot) key, creating it on first use. It then
        /// repositions the renderer, advances its animation and regenerates its geometry.
        /// </summary>
        private void RenderAnimatedObject(TileObject tileObject, float zOffset, float zoomScale, Floor floor, LightMap2DUnity lightMap)
        {
            // Slot selection follows RenderSingleObject: edge objects use their orientation,
            // others slot 0, and attachments slot 9.
            var side = (int)tileObject.Orientation;
            if (!tileObject.m_state.m_gameDBObject.Entry.PlacedToEdge)
            {
                side = TileSideHelper.DIR_FLOOR_0;
            }

            if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
            {
                side = TileSideHelper.DIR_ATTACHMENT_9;
            }
            Vector3i objectPosition = new Vector3i(tileObject.m_state.m_position.m_x, tileObject.m_state.m_position.m_y, side);
            if (!m_animatedRendererObjects.ContainsKey(objectPosition))
            {
                var renderObject = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.OBJECT, string.Empty, null, m_sceneObjectsFolder, lightMap.m_texture);
                m_animatedRendererObjects[objectPosition] = renderObject;
            }

            var animatedRendererObject = m_animatedRendererObjects[objectPosition];
            
            Vector2i pos = tileObject.m_state.m_position;
            var worldPos = IsometricUtils.WorldToIsometric(new Vector3(pos.m_x, pos.m_y, zOffset));
            animatedRendererObject.m_gameObject.transform.localPosition = worldPos;
            // Projects two corners of a box around the model into viewport space. The animation
            // advances only when that box overlaps the 0 to 1 viewport range.
            var playerPosition = (Vector2) Camera.main.WorldToViewportPoint(animatedRendererObject.m_gameObject.transform.position + 2 * Vector3.left + 3 * Vector3.up);
            var playerMax = (Vector2) Camera.main.WorldToViewportPoint(animatedRendererObject.m_gameObject.transform.position + 2 * Vector3.right + 1 * Vector3.down);
            if (playerMax.x > 0 && playerPosition.y > 0 && playerPosition.x < 1 && playerMax.y < 1)
            {
                tileObject.GetComponent<AnimModelComponent>().UpdateAnim();
            }
            
            
            // The HSV form of the material color is passed as both color parameters of the
            // geometry call.
            var hsv = MathUtils.ConvertRGBToHSV(tileObject.m_state.m_materialColor);
            var material = new Vector3(hsv.r, hsv.g, hsv.b);

            // Tile center normalized to the floor size for the lightmap lookup; tile (3,1) on a
            // 10x4 floor gives (0.35, 0.375).
            var textureMaterial = new Vector2( (0.5f+tileObject.m_state.m_position.m_x) / floor.Size.m_x,
                (0.5f+tileObject.m_state.m_position.m_y) / floor.Size.m_y);

            AnimatedModelRenderer.Instance.CreateGeometry(false, tileObject.GetComponent<AnimModelComponent>(), animatedRendererObject, zoomScale,
                material, material, 1, tileObject.GetComponent<AnimModelComponent>().IsMirrored(), lightMap.m_texture, 
                textureMaterial, AnimatedModelRendererFilter.ALL);
            
            animatedRendererObject.m_gameObject.GetComponent<Renderer>().material.SetFloat("_Opacity", SettingsManager.Instance.m_viewSettings.m_transparentObjects.m_value ? LOGISTICS_OBJECTS_OPACITY : 1f);
        }

        /// <summary>
        /// Creates one quad GameObject for an object, or for a preview when tileObject is null. It
        /// returns the GameObject for the caller to store, and may refresh the object's lens flare.
        /// </summary>
        public GameObject CreateSingleObject(TileObject tileObject, GameDBObject objectType, Vector2f worldPosition, int textureID, float yOffset, float zOffset,
            Vector2f parentOffset, float zoomScale, bool highlighted,
            Floor floor, LightMap2DUnity lightMap, Color materialColor, ObjectCut objectCut = ObjectCut.Full, PlacementValidationResult valid = PlacementValidationResult.ALLOWED,
            bool preview = false)
        {
            var vertices = new Vector3[4];
            var uvcoords = new Vector2[4];
            var texpos = new Vector2[4];
            var triangles = new int[6];
            var colors = new Color[4];

            // The 0.945 factor scales every object quad, and zoom scales it further.
            float size = 0.945f*zoomScale;

            // The name carries the database id, plus the cut and orientation when present, for
            // identification in the scene hierarchy.
            var tileGO = GameObjectManager.CreateGameObject("Single_" + objectType.DatabaseID + (objectCut != ObjectCut.Full ? objectCut.ToString() : string.Empty) + "_" + (tileObject != null ? tileObject.Orientation.ToString() : string.Empty), m_sceneObjectsFolder);
            
            // Cross-section mode from the setting applies to every object; the next test adds the
            // fully-visible case for tall sprites.
            var crossSection = SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS;
            // A tall 2x4 sprite switches to its cross-section form when something is behind it,
            // even with walls set fully visible, so it does not hide what stands behind it.
            if (objectType.SpriteShape == SpriteShape.SHAPE_2_X_4
                && SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.FULLY_VISIBLE
                && Floor.IsAnythingBehind(worldPosition, floor, 5, true))
            {
                crossSection = true;
            }
            var textureCoords = GetTextureCoords(objectType, textureID, crossSection);

            Vector3 textureWorldPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
            Vector3 parentOffsetIso = IsometricUtils.WorldToIsometric(new Vector3(parentOffset.m_x, parentOffset.m_y, 0));
            // Previews keep only a thousandth of their own depth on top of the fixed band, so they
            // share a depth range.
            if (preview)
            {
                textureWorldPosition.z = PREVIEW_FIXED_Z + textureWorldPosition.z*0.001f;
            }
            textureWorldPosition.x += parentOffsetIso.x;
            textureWorldPosition.y += yOffset + parentOffsetIso.y;
            if (tileObject != null)
            {
                // Directional z offsets apply only to real tile objects; previews have none.
                textureWorldPosition.z += tileObject.GetDirectionalZOffset();
            }

            // Bounds hold the height above, the depth below and the half width. SHAPE_1_X_1 at
            // zoom 1 gives 1.4175 up, 0.4725 down and 0.945 to each side.
            var bounds = GetObjectBounds(objectType, crossSection);
            var height = bounds.x * size;
            var bottomHeight = bounds.y * size;
            var width = bounds.z * size;

            // Vertex order is top-left, top-right, bottom-left, bottom-right, matching the
            // triangle list built below.
            if (objectCut == ObjectCut.Full)
            {
                vertices[0] = (-Vector3.right*width + Vector3.up*height) ;
                vertices[1] = (Vector3.right*width + Vector3.up*height) ;
                vertices[2] = (-Vector3.right*width - Vector3.up*bottomHeight) ;
                vertices[3] = (Vector3.right*width - Vector3.up*bottomHeight) ;

                uvcoords[0] = textureCoords[0];
                uvcoords[1] = textureCoords[1];
                uvcoords[2] = textureCoords[2];
                uvcoords[3] = textureCoords[3];
            }else if (objectCut == ObjectCut.LeftHalf)
            {
                // The left half ends at x = 0, and its right UVs take the horizontal midpoint of
                // the full sprite's coordinates.
                vertices[0] = (-Vector3.right*width + Vector3.up*height) ;
                vertices[1] = Vector3.up*height ;
                vertices[2] = (-Vector3.right*width - Vector3.up*bottomHeight) ;
                vertices[3] = -Vector3.up*bottomHeight ;

                uvcoords[0] = textureCoords[0];
                uvcoords[1] = new Vector2((textureCoords[0].x + textureCoords[1].x)*0.5f, textureCoords[1].y);
                uvcoords[2] = textureCoords[2];
                uvcoords[3] = new Vector2((textureCoords[2].x + textureCoords[3].x)*0.5f, textureCoords[3].y);
            }
            if (objectCut == ObjectCut.RightHalf)
            {
                // The right half starts at x = 0, with its left UVs at the same midpoint, so the
                // two halves meet without a seam.
                vertices[0] = Vector3.up*height ;
                vertices[1] = (Vector3.right*width + Vector3.up*height) ;
                vertices[2] = -Vector3.up*bottomHeight ;
                vertices[3] = (Vector3.right*width - Vector3.up*bottomHeight) ;

                uvcoords[0] = new Vector2((textureCoords[0].x + textureCoords[1].x)*0.5f, textureCoords[1].y);
                uvcoords[1] = textureCoords[1];
                uvcoords[2] = new Vector2((textureCoords[2].x + textureCoords[3].x)*0.5f, textureCoords[2].y);
                uvcoords[3] = textureCoords[3];
            }

            Color realColor;
            // This first color is kept only for previews. Real tile objects recompute it below
            // with user, owner and composite validity.
            realColor = GetColorForObject(valid, highlighted, null, null, tileObject != null && tileObject.m_state.m_error>0, tileObject==null ?  materialColor : tileObject.m_state.m_materialColor);
            
            if (tileObject != null)
            {
                // Missing owners fall back first to the workspace owner for the current shift,
                // then to the composite parent's first owner. A missing user falls back to the
                // parent's first user.
                var user = tileObject.User;
                var owner = tileObject.Owner;
                if (owner == null)
                {
                    owner = tileObject.GetWorkspaceOwner(DayTime.Instance.GetShift());
                }
                if (user == null && tileObject.m_state.m_compositeParent != null)
                {
                    user = tileObject.m_state.m_compositeParent.GetEntity().GetFirstUser();
                }
                if (owner == null && tileObject.m_state.m_compositeParent != null)
                {
                    owner = tileObject.m_state.m_compositeParent.GetEntity().GetFirstOwner();
                }

                var placementValidity = tileObject.m_state.m_placementValidity;
                // An unusable part marks the whole composite as not accessible, and otherwise a
                // missing requirement marks it as missing one. The composite's position is used
                // for lighting, so all its parts share one lightmap sample.
                if (tileObject.m_state.m_compositeParent != null)
                {
                    //set placementValid flag to whole object
                    if (tileObject.m_state.m_compositeParent.GetEntity().HasUnusablePart())
                    {
                        placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                    }else if (tileObject.m_state.m_compositeParent.GetEntity().HasMissingRequirementPart())
                    {
                        placementValidity = PlacementValidationResult.MISSING_REQUIREMENT;
                    }
                    var position = new Vector2f(tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_position);

                    realColor = GetColorForObject(placementValidity, highlighted, user, owner, tileObject.m_state.m_error>0, tileObject.m_state.m_materialColor);

                    // Tagged objects become 0.45 alpha while the transparent-windows setting is
                    // on, which overrides the alpha the validity color set.
                    if (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value && tileObject.HasTag("automatic_transparency"))
                    {
                        realColor.a = 0.45f;
                    }
                    
                    // Composite origin (2,3) on a 10x10 floor samples the lightmap at (0.25, 0.35)
                    // for all four vertices.
                    var materialPosition = new Vector2( (0.5f+position.m_x) / floor.Size.m_x,
                        (0.5f+position.m_y) / floor.Size.m_y);
                    for (int i = 0; i < 4; i++)
                    {
                        texpos[i] = materialPosition;
                        colors[i] = realColor;
                    }
                }
                else
                {
                    realColor = GetColorForObject(placementValidity, highlighted, user, owner, tileObject.m_state.m_error>0, tileObject.m_state.m_materialColor);

                    if (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value && tileObject.HasTag("automatic_transparency"))
                    {
                        realColor.a = 0.45f;
                    }
                    
                    var materialPosition = new Vector2( (0.5f+worldPosition.m_x) / floor.Size.m_x,
                        (0.5f+worldPosition.m_y) / floor.Size.m_y);
                    for (int i = 0; i < 4; i++)
                    {
                        texpos[i] = materialPosition;
                        colors[i] = realColor;
                    }
                }
            }else
            {
                var materialPosition = new Vector2( (0.5f+worldPosition.m_x) / floor.Size.m_x,
                    (0.5f+worldPosition.m_y) / floor.Size.m_y);
                for (int i = 0; i < 4; i++)
                {
                    texpos[i] = materialPosition;
                    colors[i] = realColor;
                }
            }

            // With debug users on, the line is colored by the user, else by the owner, and is
            // hidden for unused objects. With the setting off it is hidden; null tile objects are
            // ignored.
            if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value)
            {
                if (tileObject != null && tileObject.User != null)
                {
                    DEBUG_HighlightUser(tileObject, tileObject.User, realColor);
                }
                else if (tileObject != null && tileObject.Owner != null)
                {
                    DEBUG_HighlightUser(tileObject, tileObject.Owner, tileObject.Owner is ProcedureScript ? UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE :  UISettings.Instance.COLOR_OBJECT_OWNER_CHARACTER);
                }
                else if (tileObject != null)
                {
                    DEBUG_UnhighlightUser(tileObject);
                }
            }
            else
            {
                DEBUG_UnhighlightUser(tileObject);
            }

            // Two triangles, (0,1,2) and (2,1,3), cover the quad using the vertex order above.
            triangles[0] = 0;
            triangles[1] = 1;
            triangles[2] = 2;
            triangles[3] = 2;
            triangles[4] = 1;
            triangles[5] = 3;

            // A new mesh is built per call; uv2 carries the lightmap grid position and the colors
            // carry the tint.
            Mesh mesh = new Mesh();
            mesh.vertices = vertices;
            mesh.triangles = triangles;
            mesh.uv = uvcoords; //Texture position
            mesh.uv2 = texpos; // Position on tile grid
            mesh.colors = colors; // Colors of object
              
            
            tileGO.AddComponent<MeshFilter>().mesh = mesh;
            tileGO.AddComponent<MeshRenderer>();
            // The material is shared by texture path, so opacity changes on it affect every quad
            // drawn from that atlas.
            tileGO.GetComponent<Renderer>().material = m_objectMaterials[objectType.Texture];

            tileGO.transform.localPosition = textureWorldPosition;

            // The flare needs this object's entry in m_movingObjectsBack, which is stored only
            // after this method returns. A moving object's flare therefore first appears on the
            // following pass.
            if (tileObject != null && tileObject.m_state.m_moving && objectType.LensflareID > 0)
            {
                UpdateLensflare(tileObject);
            }

            return tileGO;
        }

        /// <summary>
        /// Chooses the atlas lookup by layout. The 8x3 layout has a cross-section variant,
        /// LAYOUT_8_X_8 yields null, and unknown layouts throw.
        /// </summary>
        private Vector2[] GetTextureCoords(GameDBObject objectType, int textureID, bool crossSection)
        {
            Vector2[] textureCoords;
            switch (objectType.TextureAtlasLayout)
            {
                case TextureAtlasLayout.LAYOUT_8_X_3_PLUS_CROSSECTION:
                    if (crossSection)
                    {
                        textureCoords = TileTextureHelper.GetObjectTextureCooridnates8x3CrossSection(textureID);
                    }
                    else
                    {
                        textureCoords = TileTextureHelper.GetObjectTextureCooridnates8x3(textureID);
                    }
                    break;
                case TextureAtlasLayout.LAYOUT_8_X_8:
                    textureCoords = null;
                    break;
                case TextureAtlasLayout.LAYOUT_16_X_8:
                    textureCoords = TileTextureHelper.GetObjectTextureCooridnates16x8(textureID);
                    break;
                case TextureAtlasLayout.LAYOUT_16_X_9:
                    textureCoords = TileTextureHelper.GetObjectTextureCooridnates16x9(textureID);
                    break;
                case TextureAtlasLayout.LAYOUT_16_X_16:
                    textureCoords = TileTextureHelper.GetObjectTextureCooridnates16x16(textureID);
                    break;
                case TextureAtlasLayout.LAYOUT_16_X_32:
                    textureCoords = TileTextureHelper.GetObjectTextureCooridnates16x32(textureID);
                    break;
                case TextureAtlasLayout.LAYOUT_16_X_64:
                    textureCoords = TileTextureHelper.GetObjectTextureCooridnates16x64(textureID);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return textureCoords;
        }

        /// <summary>
        /// Writes one chunk quad for a static object at its tile position and returns the number of
        /// quads written, 0 or 1. Callers add the result to their quad counter.
        /// </summary>
        private int AppendSingleObject(RendererObject rendererObject, int currentQuad, TileObject tileObject,
            float zoomScale, Floor floor, LightMap2DUnity lightMap, FloorRenderMode renderMode)
        {
            // Returning 0 lets the caller keep the next quad index unchanged when BELOW mode skips
            // an indoor tile.
            if (renderMode == FloorRenderMode.BELOW && !floor.IsOutdoors(tileObject.m_state.m_position))
            {
                return 0;
            }

            var objectData = new ObjectData()
            {
                m_tileObject = tileObject,
                m_zOffset = CENTER_OBJECT_OFFSET,
                m_zoomScale = zoomScale,
                m_attachedOffset = Vector2f.ZERO_VECTOR,
                m_orientation = tileObject.Orientation,
                m_highlighted = tileObject == MapEditorUIController.Instance.m_hoverOverObject ||
                                tileObject.m_state.m_compositeParent != null &&
                                tileObject.m_state.m_compositeParent.GetEntity() ==
                                MapEditorUIController.Instance.m_hoverOverObject ||
                                tileObject.m_state.m_prefabParent != null &&
                                tileObject.m_state.m_prefabParent.GetEntity() ==
                                MapEditorUIController.Instance.m_hoverOverObject
            };
            
            // Attachments take the parent's slot height and rotated depth offset, as in
            // RenderSingleObject. The slot index is set but the chunk path does not use it.
            if (tileObject.m_state.m_gameDBObject.Entry.AttachedToObject)
            {
                objectData.m_tileSide = TileSideHelper.DIR_ATTACHMENT_9;
                
                objectData.m_attachmentOffsetY += tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot.HeightOffset;
                objectData.m_attachedOffset = TileObject.TransformOffsetForDirection(new Vector2f(tileObject.m_state.m_attachmentParent.GetEntity().m_state.m_gameDBObject.Entry.AttachmentSlot.DepthOffset, 0), tileObject.m_state.m_attachmentParent.GetEntity().Orientation);
            }

            switch (objectData.m_orientation)
            {
                case Direction.NW:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNW;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNW;
                    break;
                case Direction.NE:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDNE;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackNE;
                    break;
                case Direction.SE:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSE;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSE;
                    break;
                case Direction.SW:
                    objectData.m_textureID = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDSW;
                    objectData.m_textureIDBack = objectData.m_tileObject.m_state.m_gameDBObject.Entry.TextureIDBackSW;
                    break;
            }

            
            objectData.m_worldPosition = new Vector2f((float) tileObject.m_state.m_position.m_x, (float) tileObject.m_state.m_position.m_y);
            
            // Reads the AnimatedObjectComponent without checking the entry's m_animated flag. Only
            // the front texture id takes the current frame.
            if (!objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().IsIdle())
            {
                objectData.m_textureID = objectData.m_tileObject.GetComponent<AnimatedObjectComponent>().GetCurrentFrame();
            }

            AppendSingleObject(rendererObject,  currentQuad, tileObject, tileObject.m_state.m_gameDBObject.Entry, objectData.m_worldPosition, 
                objectData.m_textureID, objectData.m_attachmentOffsetY,
                    objectData.m_zOffset ,objectData.m_attachedOffset, zoomScale, 
                objectData.m_highlighted, floor, lightMap);
            
            // When both user and owner exist, the owner call runs second on the same per-object
            // line and sets its final endpoint.
            if (SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value)
            {
                if (tileObject.User != null)
                {
                    DEBUG_HighlightUser(tileObject, tileObject.User, tileObject.User is ProcedureScript ? UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE :
                        UISettings.Instance.COLOR_OBJECT_OWNER_CHARACTER);
                }
                if (tileObject.Owner != null)
                {
                    DEBUG_HighlightUser(tileObject, tileObject.Owner, tileObject.Owner is ProcedureScript ? UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE :
                        UISettings.Instance.COLOR_OBJECT_USER_CHARACTER);
                }else
                {
                    DEBUG_UnhighlightUser(tileObject);
                }
            }
            else
            {
                DEBUG_UnhighlightUser(tileObject);
            }
            return 1;
        }

        /// <summary>
        /// Writes vertices, UVs, lightmap coordinates, colors and six indices for the quad at
        /// currentQuad. Quad 2 fills vertices 8 to 11 and indices 12 to 17.
        /// </summary>
        public void AppendSingleObject(RendererObject rendererObject, int currentQuad, TileObject tileObject,
            GameDBObject objectType, Vector2f worldPosition, int textureID, float yOffset, float zOffset,
            Vector2f parentOffset, float zoomScale, bool highlighted,
            Floor floor, LightMap2DUnity lightMap)
        {
            var index = currentQuad*4;
            var indiceIndex = currentQuad * 6;

            float size = 0.945f*zoomScale;

            // Same cross-section rule as CreateSingleObject, so chunked and single tall sprites
            // switch form together.
            var crossSection = SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.CROSS_SECTION_ALWAYS;
            if (objectType.SpriteShape == SpriteShape.SHAPE_2_X_4
                && SettingsManager.Instance.m_viewSettings.m_wallVisibility.m_value == WallVisibility.FULLY_VISIBLE
                && Floor.IsAnythingBehind(worldPosition, floor, 5, true))
            {
                crossSection = true;
            }
            var textureCoords = GetTextureCoords(objectType, textureID, crossSection);

            Vector3 textureWorldPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
            Vector3 parentOffsetIso = IsometricUtils.WorldToIsometric(new Vector3(parentOffset.m_x, parentOffset.m_y, 0));
            textureWorldPosition.x += parentOffsetIso.x;
            textureWorldPosition.y += yOffset + parentOffsetIso.y;
            // Depth is zeroed because the chunk's transform gives the whole diagonal its z.
            textureWorldPosition.z = 0;

            var bounds = GetObjectBounds(objectType, crossSection);
            var height = bounds.x;
            var bottomHeight = bounds.y;
            var width = bounds.z;
            
            // Positions are baked into the vertices, because all quads of a diagonal share one
            // transform. The bounds are scaled by size after the offsets are applied.
            rendererObject.m_meshData.m_vertices[index] = textureWorldPosition + ((-Vector3.right*width + Vector3.up*height)) * size;
            rendererObject.m_meshData.m_vertices[index+1] = textureWorldPosition + ((Vector3.right*width + Vector3.up*height)) * size;
            rendererObject.m_meshData.m_vertices[index+2] = textureWorldPosition + ((-Vector3.right*width - Vector3.up*bottomHeight)) * size;
            rendererObject.m_meshData.m_vertices[index+3] = textureWorldPosition + ((Vector3.right*width - Vector3.up*bottomHeight)) * size;

            var user = tileObject.User;
            var owner = tileObject.Owner;
            // Unlike CreateSingleObject, there is no workspace-owner fallback here; only the
            // composite parent fills a missing user or owner.
            if (user == null && tileObject.m_state.m_compositeParent != null)
            {
                user = tileObject.m_state.m_compositeParent.GetEntity().GetFirstUser();
            }
            if (owner == null && tileObject.m_state.m_compositeParent != null)
            {
                owner = tileObject.m_state.m_compositeParent.GetEntity().GetFirstOwner();
            }

            var placementValidity = tileObject.m_state.m_placementValidity;
            if (tileObject.m_state.m_compositeParent != null)
            {
                //set placementValid flag to whole object
                if (placementValidity != PlacementValidationResult.MISSING_REQUIREMENT && tileObject.m_state.m_compositeParent.GetEntity().HasUnusablePart())
                {
                    placementValidity = PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE;
                }
                var position = new Vector2f(tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_position);
                for (int i = 0; i < 4; i++)
                {
                    // Lightmap coordinates are the composite position divided by floor size; (4,2)
                    // on an 8x8 floor gives (0.5, 0.25).
                    rendererObject.m_meshData.m_texCoordsLightmap[index + i] = new Vector2(position.m_x / floor.Size.m_x, position.m_y / floor.Size.m_y);
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    rendererObject.m_meshData.m_texCoordsLightmap[index + i] = new Vector2(worldPosition.m_x / floor.Size.m_x, worldPosition.m_y / floor.Size.m_y);
                }
            }

            var realColor = GetColorForObject(placementValidity, highlighted, user, owner, tileObject.m_state.m_error > 0, tileObject.m_state.m_materialColor);

            if (SettingsManager.Instance.m_viewSettings.m_transparentWindows.m_value && tileObject.HasTag("automatic_transparency"))
            {
                realColor.a = 0.45f;
            }

            // All four corners get the same tint, and the UVs follow the same corner order as the
            // vertices.
            for (int i = 0; i < 4; i++)
            {
                rendererObject.m_meshData.m_texCoords[index + i] = textureCoords[i];
                rendererObject.m_meshData.m_vertexColors[index + i] = realColor;
            }

            // Indices point at this quad's four vertices, which overwrites the zeroed entries
            // ClearChunk left for this slot.
            rendererObject.m_meshData.m_indices[indiceIndex] = index;
            rendererObject.m_meshData.m_indices[indiceIndex+1] = index+1;
            rendererObject.m_meshData.m_indices[indiceIndex+2] = index+2;
            rendererObject.m_meshData.m_indices[indiceIndex+3] = index+2;
            rendererObject.m_meshData.m_indices[indiceIndex+4] = index+1;
            rendererObject.m_meshData.m_indices[indiceIndex+5] = index+3;
            
            
        }

        /// <summary>
        /// Returns the height above the anchor, the depth below it and the half width, packed into
        /// x, y and z. Unknown sprite shapes throw.
        /// </summary>
        private Vector3 GetObjectBounds(GameDBObject objectType, bool crossSection)
        {
            float height;
            float bottomHeight = 0.5f;
            float width = 1;
            switch (objectType.SpriteShape)
            {
                case SpriteShape.SHAPE_1_X_1:
                    height = 1.5f;
                    break;
                case SpriteShape.SHAPE_1_X_2:
                    height = 3.5f;
                    break;
                case SpriteShape.SHAPE_1_X_4:
                    // SHAPE_1_X_4 scales all three values by 31/32, giving a half width of
                    // 0.96875.
                    float scale = 31 / 32f;
                    height = 6.6666665f*scale;
                    bottomHeight = 0.44444445f*scale;
                    width = scale;
                    break;
                case SpriteShape.SHAPE_2_X_4:
                    // A 2x4 sprite in cross-section is cut to a height of 1 instead of 7, so a
                    // tall object shrinks to its base when it would hide something.
                    if (crossSection)
                    {
                        height = 1;
                        bottomHeight = 1;
                    }
                    else
                    {
                        height = 7;
                        bottomHeight = 1;
                    }
                    width = 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            return new Vector3(height, bottomHeight, width);
        }

        /// <summary>
        /// Sets the "_TintColor" of the renderer's material; in Unity, reading Renderer.material
        /// gives that renderer its own material instance. Values not listed leave the tint
        /// unchanged.
        /// </summary>
        public static void SetColorForObject(GameObject gameObject, PlacementValidationResult validationResult)
        {
            switch (validationResult)
            {
                case PlacementValidationResult.ALLOWED:
                    gameObject.GetComponent<Renderer>().material.SetColor(
                        "_TintColor", new Color(1, 1, 1, 1));
                    break;
                case PlacementValidationResult.NOT_ALLOWED_BLOCKED:
                case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_NO_PARENT:
                case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT:
                case PlacementValidationResult.NOT_ALLOWED_NO_ACCESS:
                case PlacementValidationResult.NOT_ALLOWED_NO_WALL:
                case PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS:
                case PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS:
                case PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA:
                case PlacementValidationResult.NOT_ALLOWED_TOO_CLOSE:
                case PlacementValidationResult.NOT_ALLOWED_AT_DEPARTMENT:
                case PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE:
                case PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED:
                case PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR:
                    gameObject.GetComponent<Renderer>().material.SetColor(
                        "_TintColor", UISettings.Instance.COLOR_OBJECT_BLOCKED_WHEN_PLACING);
                    break;
                case PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED:
                    gameObject.GetComponent<Renderer>().material.SetColor(
                        "_TintColor", UISettings.Instance.COLOR_OBJECT_BLOCKED_PLACED);
                    break;
                case PlacementValidationResult.MISSING_REQUIREMENT:
                    gameObject.GetComponent<Renderer>().material.SetColor(
                        "_TintColor", UISettings.Instance.COLOR_OBJECT_NOT_ACCESSIBLE);
                    break;
                case PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS:
                    gameObject.GetComponent<Renderer>().material.SetColor(
                        "_TintColor", UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT);
                    break;
                case PlacementValidationResult.CONNECTED:
                    gameObject.GetComponent<Renderer>().material.SetColor(
                        "_TintColor", UISettings.Instance.COLOR_OBJECT_CONNECTED);
                    break;
            }
        }

        /// <summary>
        /// Priority order: highlight first, then in building mode or debug-users mode error red,
        /// user and owner. Then, if validation is off, the object's own color; otherwise the
        /// validity color. The highlight and own-color cases return HSV components in the r, g and
        /// b channels.
        /// </summary>
        public static Color GetColorForObject(PlacementValidationResult validationResult, bool highlighted, Entity user, Entity owner, bool error, Color objectColor)
        {
            Color color;
            if (highlighted)
            {
                // Highlighted objects ignore validity and ownership and keep their own hue at 0.75
                // alpha.
                var oldColor = new Color(objectColor.r, objectColor.g, objectColor.b, 1);
                var hsv = MathUtils.ConvertRGBToHSV(oldColor);
                color = new Color(hsv.r, hsv.g, hsv.b, 0.75f);
                return color;
            }

            if (ViewModeController.Instance.m_currentMode == ViewModes.BUILDING ||
                SettingsManager.Instance.m_debugSettings.m_debugObjectUsers.m_value)
            {
                if (error)
                {
                    return new Color(1, 0, 0, 1);
                }

                //user overrides owner for highlighting
                if (user != null)
                {
                    // An entity with a WalkComponent counts as a character; any other user is
                    // given the procedure color.
                    if (user.GetComponent<WalkComponent>() != null)
                    {
                        return UISettings.Instance.COLOR_OBJECT_USER_CHARACTER;
                    }
                    // ProcedureScript
                    return UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE;
                }
                if (owner != null)
                {
                    if (owner.GetComponent<WalkComponent>() != null)
                    {
                        return UISettings.Instance.COLOR_OBJECT_OWNER_CHARACTER;
                    }
                    // ProcedureScript
                    return UISettings.Instance.COLOR_OBJECT_USER_PROCEDURE;
                }
            }

            // With validation display off, every non-highlighted object shows its own color at 0.5
            // alpha, whatever its validity.
            if (!SettingsManager.Instance.m_viewSettings.m_validateObjects.m_value)
            {
                var hsv = MathUtils.ConvertRGBToHSV(objectColor);
                return new Color(hsv.r, hsv.g, hsv.b, 0.5f);
            }
            
            switch (validationResult)
            {
                case PlacementValidationResult.ALLOWED:
                    var hsv = MathUtils.ConvertRGBToHSV(objectColor);
                    return new Color(hsv.r, hsv.g, hsv.b, 0.5f);
                case PlacementValidationResult.NOT_ALLOWED_BLOCKED:
                case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_NO_PARENT:
                case PlacementValidationResult.NOT_ALLOWED_ATTACHMENT_WRONG_PARENT:
                case PlacementValidationResult.NOT_ALLOWED_NO_ACCESS:
                case PlacementValidationResult.NOT_ALLOWED_NO_WALL:
                case PlacementValidationResult.NOT_ALLOWED_ONLY_INDOORS:
                case PlacementValidationResult.NOT_ALLOWED_ONLY_OUTDOORS:
                case PlacementValidationResult.NOT_ALLOWED_LOCKED_AREA:
                case PlacementValidationResult.NOT_ALLOWED_TOO_CLOSE:
                case PlacementValidationResult.NOT_ALLOWED_AT_DEPARTMENT:
                case PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE:
                case PlacementValidationResult.NOT_ALLOWED_LIMIT_REACHED:
                case PlacementValidationResult.NOT_ALLOWED_IN_MIDAIR:
                    return UISettings.Instance.COLOR_OBJECT_BLOCKED_WHEN_PLACING;
                case PlacementValidationResult.NOT_ALLOWED_BLOCKED_ALREADY_PLACED:
                    return UISettings.Instance.COLOR_OBJECT_BLOCKED_PLACED;
                case PlacementValidationResult.NOT_ALLOWED_BLOCKING_NEIGHBOURS:
                case PlacementValidationResult.ALLOWED_NOT_ACCESSIBLE:
                    return UISettings.Instance.COLOR_OBJECT_NOT_ACCESSIBLE;
                case PlacementValidationResult.MISSING_REQUIREMENT:
                    return UISettings.Instance.COLOR_OBJECT_MISSING_REQUIREMENT;
                case PlacementValidationResult.CONNECTED:
                    return UISettings.Instance.COLOR_OBJECT_CONNECTED;
                default:
                    // Validity values not listed fall back to the object's own color, the same
                    // result ALLOWED gives.
                    hsv = MathUtils.ConvertRGBToHSV(objectColor);
                    return new Color(hsv.r, hsv.g, hsv.b, 0.5f);
            }
        }

        /// <summary>
        /// Keeps one line renderer per object, created once with the first color given; later calls
        /// only move it. The line is shown only when the user is a character or a procedure script.
        /// </summary>
        private void DEBUG_HighlightUser(TileObject tileObject, Entity user, Color color)
        {
            if (!m_DEBUG_connectionHighlights.ContainsKey(tileObject))
            {
                var obj = new GameObject("DEBUG_TileObjectUserHighlight");
                obj.AddComponent<LineRenderer>();
                var lr = obj.GetComponent<LineRenderer>();
                // Shader.Find returns null if that shader is not included in the build.
                lr.material = new Material(Shader.Find("Particles/Alpha Blended Premultiply"));
                lr.startColor = color;
                lr.endColor = color;
                lr.startWidth = 0.05f;
                lr.endWidth = 0.05f;
                m_DEBUG_connectionHighlights[tileObject] = obj;
            }

            var line = m_DEBUG_connectionHighlights[tileObject];
            
            line.SetActive(user.GetComponent<WalkComponent>() != null || user is ProcedureScript);
            if (user.GetComponent<WalkComponent>() != null)
            {
                line.transform.position = IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition());
                var lr = line.GetComponent<LineRenderer>();
                lr.SetPosition(0, IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition()));
                lr.SetPosition(1, IsometricUtils.WorldToIsometric(user.GetComponent<WalkComponent>().m_state.m_worldPosition));
            }else if (user is ProcedureScript)
            {
                // For a procedure, the line runs to the patient. If the patient entity is null,
                // the line keeps its previous endpoints.
                var patient = ((ProcedureScript)user).m_stateData.m_procedureScene.m_patient.GetEntity();
                if (patient != null)
                {
                    line.transform.position = IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition());
                    var lr = line.GetComponent<LineRenderer>();
                    lr.SetPosition(0, IsometricUtils.WorldToIsometric(tileObject.GetDefaultUsePosition()));
                    lr.SetPosition(1, IsometricUtils.WorldToIsometric(patient.GetComponent<WalkComponent>().m_state.m_worldPosition));
                }
            }
        }

        private void DEBUG_UnhighlightUser(TileObject tileObject)
        {
            if (tileObject != null && m_DEBUG_connectionHighlights.ContainsKey(tileObject))
            {
                m_DEBUG_connectionHighlights[tileObject].SetActive(false);
            }
        }
        
        /// <summary>
        /// Destroys all slot highlights when there is no attachable object, then returns unless a
        /// highlight object exists and is dirty. Otherwise it shows a quad over each center object
        /// that accepts it and has a free attachment slot.
        /// </summary>
        public void RenderAttachmentHighlights(Floor floor)
        {
            if (m_objectToHighlight == null || !m_objectToHighlight.AttachedToObject)
            {
                if (m_attachmentHighlights.Count > 0)
                {
                    DestroyAttachmentHighlights();
                }
            }

            if (m_objectToHighlight == null || !m_objectToHighlightDirty)
            {
                return;
            }
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    TileObject parent = floor.m_tileObjects[x, y].m_centerObject;
                    
                    // A tile qualifies only when its attachment slot is empty and its center
                    // object accepts the highlighted type; tiles that stop qualifying get their
                    // quad hidden.
                    if (floor.m_tileObjects[x,y].m_attachmentObject == null && parent != null && parent.m_state.m_gameDBObject.Entry.AcceptsAttachment(m_objectToHighlight))
                    {
                        RendererObject highlight = null;
                        
                        if (!m_attachmentHighlights.ContainsKey(parent))
                        {
                            m_attachmentHighlights[parent] = new RendererObject("Attachment slot highlight", "Materials/floor_selection",
                                "Textures/tiles_4096_atlas.png", 1, false, true, m_sceneObjectsFolder);

                            highlight = m_attachmentHighlights[parent];

                            Vector2f offset = TileObject.TransformOffsetForDirection(
                                new Vector2f(parent.m_state.m_gameDBObject.Entry.AttachmentSlot.DepthOffset, 0), parent.Orientation);
                            // The slot lies at the parent's position plus its depth offset rotated
                            // by orientation. Its height plus 0.1 is added in isometric y.
                            Vector2f pos = new Vector2f(parent.m_state.m_position).add(offset);
                            Vector2f offset2 = new Vector2f(0,
                                parent.m_state.m_gameDBObject.Entry.AttachmentSlot.HeightOffset+0.1f);
                            
                            var textures = TileTextureHelper.GetTileTextureCooridnates(484);

                            var positionWorld = IsometricUtils.WorldToIsometric(new Vector3(pos.m_x, pos.m_y, -0.5f));
                            positionWorld.x += offset2.m_x*1f;
                            positionWorld.y += offset2.m_y*1f;
                            
                            // The quad spans 0.8 on each side horizontally and 0.4 vertically, 1.6
                            // by 0.8 in all.
                            highlight.m_meshData.m_vertices[0] = (-2f*Vector3.right + Vector3.up) * 0.4f;
                            highlight.m_meshData.m_vertices[1] = (2f*Vector3.right + Vector3.up) * 0.4f;
                            highlight.m_meshData.m_vertices[2] = (-2f*Vector3.right - Vector3.up) * 0.4f;
                            highlight.m_meshData.m_vertices[3] = (2f*Vector3.right - Vector3.up) * 0.4f;

                            for (int i = 0; i < 4; i++)
                            {
                                highlight.m_meshData.m_texCoords[i] = textures[i];
                                highlight.m_meshData.m_vertexColors[i] = UISettings.Instance.COLOR_CONNECTED_ARROWS;
                            }

                            highlight.m_meshData.m_indices[0] = 0;
                            highlight.m_meshData.m_indices[1] = 1;
                            highlight.m_meshData.m_indices[2] = 2;
                            highlight.m_meshData.m_indices[3] = 2;
                            highlight.m_meshData.m_indices[4] = 1;
                            highlight.m_meshData.m_indices[5] = 3;

                            highlight.m_gameObject.transform.localPosition = positionWorld;
                            highlight.UpdateMesh();
                            highlight.m_gameObject.SetActive(true);
                        }
                        else
                        {
                            // Existing quads are only reactivated. Their position was fixed when
                            // they were created.
                            highlight = m_attachmentHighlights[parent];
                            highlight.m_gameObject.SetActive(true);
                        }
                    }else if (parent != null && m_attachmentHighlights.ContainsKey(parent))
                    {
                        m_attachmentHighlights[parent].m_gameObject.SetActive(false);
                    }
                }
            }

            // Only this pass clears this flag; the connection flag is left for
            // RenderConnectedHighlights.
            m_objectToHighlightDirty = false;
        }

        /// <summary>
        /// Runs on every call. It shows a bobbing quad on each tile whose m_accessConnections value
        /// is 3 while a highlight object is set, and hides the rest.
        /// </summary>
        public void RenderConnectedHighlights(Floor floor)
        {
            // Clearing the highlight object destroys all quads once. Later calls with no object
            // still loop, but only hide quads that are already null, so nothing is shown.
            if (m_objectToHighlight == null && m_objectToHighlightConnectionsDirty)
            {
                DestroyConnectedHighlights(floor);
                m_objectToHighlightConnectionsDirty = false;
                return;
            }
            for (int x = 0; x < floor.Size.m_x; x++)
            {
                for (int y = 0; y < floor.Size.m_y; y++)
                {
                    if (floor.m_accessConnections[x, y] == 3 && m_objectToHighlight != null)
                    {
                        RendererObject highlight = null;

                        if (m_connectedHighlights[x, y] == null)
                        {
                            m_connectedHighlights[x, y] = new RendererObject("Connected slot highlight", "Materials/floor_selection",
                                "Textures/tiles_4096_atlas.png", 1, false, true, m_sceneObjectsFolder);

                            highlight = m_connectedHighlights[x, y];
                            
                            var textures = TileTextureHelper.GetTileTextureCooridnates(484);

                            highlight.m_meshData.m_vertices[0] = (-2f*Vector3.right + Vector3.up) * 0.4f;
                            highlight.m_meshData.m_vertices[1] = (2f*Vector3.right + Vector3.up) * 0.4f;
                            highlight.m_meshData.m_vertices[2] = (-2f*Vector3.right - Vector3.up) * 0.4f;
                            highlight.m_meshData.m_vertices[3] = (2f*Vector3.right - Vector3.up) * 0.4f;

                            for (int i = 0; i < 4; i++)
                            {
                                highlight.m_meshData.m_texCoords[i] = textures[i];
                                highlight.m_meshData.m_vertexColors[i] =  UISettings.Instance.COLOR_CONNECTED_ARROWS;
                            }

                            highlight.m_meshData.m_indices[0] = 0;
                            highlight.m_meshData.m_indices[1] = 1;
                            highlight.m_meshData.m_indices[2] = 2;
                            highlight.m_meshData.m_indices[3] = 2;
                            highlight.m_meshData.m_indices[4] = 1;
                            highlight.m_meshData.m_indices[5] = 3;
                            
                            highlight.UpdateMesh();
                            highlight.m_gameObject.SetActive(true);
                        }
                        else
                        {
                            highlight = m_connectedHighlights[x, y];
                            highlight.m_gameObject.SetActive(true);
                        }

                        var pos = new Vector2f(x,y);
                        var positionWorld = IsometricUtils.WorldToIsometric(new Vector3(pos.m_x, pos.m_y, -0.5f));
                        // The bob adds (1 + sin(5 * m_time)) * 0.25 in isometric y, a range of 0
                        // to 0.5; at m_time 0 the lift is 0.25.
                        positionWorld.y += (1f + (float)Math.Sin(m_time*5))*0.25f;

                        highlight.m_gameObject.transform.localPosition = positionWorld;
                    }else if (m_connectedHighlights[x, y] != null)
                    {
                        m_connectedHighlights[x, y].m_gameObject.SetActive(false);
                    }                   
                }
            }
            // Cleared so the destroy branch above runs only once per change of the highlight
            // object.
            m_objectToHighlightConnectionsDirty = false;
        }

        /// <summary>
        /// Positions this object's flare and flickers it. The flare is created on first use and
        /// hidden while time is paused, past the road x plus 0.5, or while its composite is hidden.
        /// </summary>
        private void UpdateLensflare(TileObject tileObject)
        {
            int flareTextureId = tileObject.m_state.m_gameDBObject.Entry.LensflareID;
            var worldPosition = tileObject.m_state.m_movePosition;
            // Objects with no back half stored yet get no flare on this call.
            if (!m_movingObjectsBack.ContainsKey(tileObject))
            {
                return;
            }
            RendererObject flareObject;
            if (!m_lensFlares.ContainsKey(tileObject))
            {
                tileObject.LogWarning("Creating lens flare ");
                flareObject = new RendererObject(tileObject.Name + "flare", "Materials/walls", "Textures/speech_bubbles.png", 1,
                    m_sceneObjectsFolder);
                m_lensFlares[tileObject] = flareObject;
            }else
            {
                flareObject = m_lensFlares[tileObject];
            }
            if (GameTimeController.Instance.TimeMultiplier == 0 || GameTimeController.Instance.TimeMultiplierUI == 0 ||
                worldPosition.m_x > AmbulanceManager.Instance.m_currentRoadX+0.5f ||
                tileObject.m_state.m_compositeParent != null && tileObject.m_state.m_compositeParent.GetEntity().m_compositeObjectPersistentData.m_hidden)
            {
                flareObject.m_gameObject.SetActive(false);
                return;
            }
            // The center offset is added to isometric x here, not used as depth; the flare sits at
            // z -5 with scale 1.5.
            UpdateLensflare(worldPosition, flareTextureId, new Vector2f(CENTER_OBJECT_OFFSET, tileObject.m_state.m_gameDBObject.Entry.LensflareHeightOffset), -5,
                flareObject, 1.5f);
            // The seed is the flare id times 3.1415, which shifts the phase per id so flares with
            // different ids flicker out of step; id 2 gives about 6.283.
            float seed = Convert.ToSingle(flareTextureId) * 3.1415f;
            // The product of sin(t + s) and sin(2(t + s)) exceeds 0.5 only in short windows, so
            // the flare is visible only briefly in each cycle.
            var transparency = Mathf.Sin(m_flareTime + seed) * Mathf.Sin(2 * (m_flareTime + seed));
            flareObject.m_gameObject.SetActive(transparency > 0.5f);
        }

        /// <summary>
        /// Rewrites a single quad 2 * scale wide and tall from the 16x16 atlas cell for the texture
        /// id, then uploads the mesh. No vertex colors are set here.
        /// </summary>
        private void UpdateLensflare(Vector2f worldPosition, int textureID, Vector2f offset, float zOffset, RendererObject rendererObject, float scale = 0.333f)
        {
            var textureCoords = TileTextureHelper.GetObjectTextureCooridnates16x16(textureID);

            Vector3 textureWorldPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
            textureWorldPosition.x += offset.m_x * 1f;
            textureWorldPosition.y += offset.m_y * 1f;
            
            rendererObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up) * scale;
            rendererObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up) * scale;
            rendererObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up) * scale;
            rendererObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up) * scale;

            rendererObject.m_meshData.m_texCoords[0] = textureCoords[0];
            rendererObject.m_meshData.m_texCoords[1] = textureCoords[1];
            rendererObject.m_meshData.m_texCoords[2] = textureCoords[2];
            rendererObject.m_meshData.m_texCoords[3] = textureCoords[3];

            rendererObject.m_meshData.m_indices[0] = 0;
            rendererObject.m_meshData.m_indices[1] = 1;
            rendererObject.m_meshData.m_indices[2] = 2;
            rendererObject.m_meshData.m_indices[3] = 2;
            rendererObject.m_meshData.m_indices[4] = 1;
            rendererObject.m_meshData.m_indices[5] = 3;

            rendererObject.m_gameObject.transform.localPosition = textureWorldPosition;

            rendererObject.UpdateMesh();
        }
    }
