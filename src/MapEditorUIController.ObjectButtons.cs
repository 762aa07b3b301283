/*
 * Builds the paged button grids of the map editor's object and prefab pickers, and routes each
 * frame's mouse input to the handler for the editor's current selection mode. UpdateObjectButtons
 * destroys the old buttons. It then walks room-required entries, filtered catalog entries and
 * database prefabs with one running index, so each entry gets a global position, and only
 * positions inside the current page window get a button. IsRequired ranks an entry as required,
 * optional or other from the room type's equipment rules, and GetColorSet picks the palette that
 * tints each icon. UpdatePrefabButtons uses the same paging for database prefabs or for saved user
 * and dev prefabs, and both builders write m_pageCount, the page label and the panel height.
 * UpdateMouse handles rotation, clicks over the UI, character picking and dispatch by mouse mode.
 */
using GLib;
using Solrelix;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class MapEditorUIController : MonoBehaviour
{
    /// <summary>
    /// Updates all the object buttons.
    /// </summary>
    public void UpdateObjectButtons()
    {
        // True when no filter array is set, when it is empty, or when its first tag is anything
        // other than "ui_decals". The value is passed unchanged as the last argument of every
        // CreateObjectButton call below.
        bool isDecals = m_objectFilters == null || m_objectFilters.Length == 0 || m_objectFilters[0] != "ui_decals";

        // Every existing button is destroyed and the list cleared before rebuilding. Each call
        // therefore starts from an empty grid, and no button from another page or filter survives.
        foreach (GameObject obj in m_objectButtons)
        {
            GameObjectManager.DestroyGameObject(obj);
        }
        m_objectButtons.Clear();

        // buttonNum is the global position of each listed entry across all passes. It advances
        // whether or not the entry lands on the current page, and at the end it is the total used
        // for the page count and m_totalObjectCount.
        int buttonNum = 0;
        // Page window, end exclusive: with 20 objects per page and m_page = 2, buttons are made
        // for positions 40 to 59. Each one goes to slot buttonNum - startIndex, here 0 to 19.
        int startIndex = m_page * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
        int endIndex = (m_page + 1) * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;

        // Sorting for priorities
        ObjectFiltering[] priorityOrder = m_roomToValidateObjects.GetEntity() != null
            ? new[] { ObjectFiltering.REQURED, ObjectFiltering.OPTIONAL, ObjectFiltering.OTHER }
            : new[] { ObjectFiltering.OTHER };

        // The current selection's ID is looked up both as a plain object and as a composite
        // object. Both results are null-checked later, where each one flags room-required objects
        // that the selection itself depends on.
        GameDBObject currentObject = string.IsNullOrEmpty(MapEditorController.sm_instance.m_currentObjectDatabaseID) ? null : Database.Instance.GetEntry<GameDBObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);
        GameDBCompositeObject currentCompositeObject = string.IsNullOrEmpty(MapEditorController.sm_instance.m_currentObjectDatabaseID) ? null : Database.Instance.GetEntry<GameDBCompositeObject>(MapEditorController.sm_instance.m_currentObjectDatabaseID);

        // Each priority is a full pass over every list below. With a room set, the grid shows all
        // required entries first, then optional ones, then the rest, and an entry is placed only
        // in the pass that matches its IsRequired result. Without a room there is a single OTHER
        // pass and no rank test.
        foreach (ObjectFiltering priority in priorityOrder)
        {
            // Room-required lists are walked first and do not consult m_objectFilters, so these
            // entries show whatever filter is active.
            if (m_roomToValidateObjects.GetEntity() != null)
            {
                foreach (GameDBCompositeObject compObject in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredCompositeObjectsCached)
                {
                    // Badge state for one entry. missingCount is the room's missing count for the
                    // first matching tag. missingOptionalCount is true if the first matching
                    // optional tag still has a positive count. missingRequirement is true if any
                    // validated object lacks a tag this entry carries.
                    int missingCount = 0;
                    bool missingOptionalCount = false;
                    bool missingRequirement = false;

                    if (m_roomToValidateObjects.GetEntity() != null
                        && m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
                    {
                        // Only the first key in m_keys order that the entry carries is used. For
                        // example, with missing tags {A: 2, B: 1} and an entry tagged with both,
                        // missingCount is 2 if A comes first in m_keys.
                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
                        {
                            if (compObject.HasTag(reqTag))
                            {
                                missingCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[reqTag];
                                break;
                            }
                        }

                        // The optional-tag map is read inside the same null check as m_missingTags
                        // and has no separate check of its own.
                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
                        {
                            if (compObject.HasTag(reqTag))
                            {
                                missingOptionalCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[reqTag] > 0;
                                break;
                            }
                        }

                        if (m_objectsToValidateObjects != null)
                        {
                            // The inner break leaves only the tag loop, so the scan goes on to the
                            // next validated object. Once set, missingRequirement stays true for
                            // this entry.
                            foreach (EntityIDPointer<TileObject> to in m_objectsToValidateObjects)
                            {
                                foreach (string reqTag in to.GetEntity().GetMissingRequirements())
                                {
                                    if (compObject.HasTag(reqTag))
                                    {
                                        missingRequirement = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The badge values are computed for every required composite in every pass. A
                    // position is consumed only when this entry's rank equals the current pass's
                    // priority, so each entry is counted exactly once over the three passes.
                    if (IsRequired(compObject, m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == priority)
                    {
                        // Entries before or after the current page still advance buttonNum, which
                        // keeps later pages aligned.
                        if (buttonNum >= startIndex && buttonNum < endIndex)
                        {
                            GameDBColorSet usedColorSet = GetColorSet(compObject);

                            // The fourth and sixth arguments mark the kind of entry: false and
                            // true for composites here, false and false for plain objects, true
                            // and false for prefabs. The fifth is true when this entry's ID equals
                            // the editor's current object ID. The tint is the colour at the index
                            // m_materialColorObjects stores for this entry's palette.
                            CreateObjectButton(buttonNum - startIndex,
                                               compObject.IconIndex,
                                               compObject.DatabaseID.ToString(),
                                               false,
                                               compObject.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID,
                                               true,
                                               missingCount,
                                               missingOptionalCount,
                                               missingRequirement,
                                               MapEditorController.GetUnityColor(usedColorSet.Colors[m_materialColorObjects[usedColorSet]]),
                                               isDecals);
                        }
                        buttonNum++;
                    }
                }
                // Plain objects the room type requires. Objects that are part of a composite
                // object are skipped here and in the catalog pass, so they appear only through
                // their composite.
                foreach (GameDBObject obj in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredObjectsCached)
                {
                    if (obj.PartOfCompositeObject) continue;
                    int missingCount = 0;
                    bool missingOptionalCount = false;
                    bool missingRequirement = false;

                    if (m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
                    {
                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
                        {
                            if (obj.HasTag(reqTag))
                            {
                                missingCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[reqTag];
                                break;
                            }
                        }

                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
                        {
                            if (obj.HasTag(reqTag))
                            {
                                missingOptionalCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[reqTag] > 0;
                                break;
                            }
                        }

                        if (m_objectsToValidateObjects != null)
                        {
                            foreach (EntityIDPointer<TileObject> to in m_objectsToValidateObjects)
                            {
                                foreach (string reqTag in to.GetEntity().GetMissingRequirements())
                                {
                                    if (obj.HasTag(reqTag))
                                    {
                                        missingRequirement = true;
                                        break;
                                    }
                                }
                            }
                        }
                        // The current selection also flags room-required objects. A
                        // required-in-room tag, or a required connected slot, whose room tag is
                        // empty or carried by this room type marks this entry when the entry has
                        // the matching tag. These checks sit inside the m_missingTags null check,
                        // like the tag scans above.
                        if (currentObject != null)
                        {
                            if (currentObject.RequiredObjectsInRoom != null)
                            {
                                foreach (GameDBRequiredObject required in currentObject.RequiredObjectsInRoom)
                                {
                                    // An empty RoomTag makes the rule apply in any room type.
                                    if (string.IsNullOrEmpty(required.RoomTag) || m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(required.RoomTag))
                                    {
                                        if (obj.HasTag(required.Tag))
                                        {
                                            missingRequirement = true;
                                        }
                                    }
                                }
                            }
                            if (currentObject.ConnectedSlots != null)
                            {
                                foreach (GameDBConnectedSlot required in currentObject.ConnectedSlots)
                                {
                                    if (string.IsNullOrEmpty(required.RoomTag) || m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(required.RoomTag))
                                    {
                                        // Only slots marked Required count, and the entry matches
                                        // if it carries any one of the slot's allowed tags.
                                        if (required.Required && obj.HasAnyTag(required.AllowedTags))
                                        {
                                            missingRequirement = true;
                                        }
                                    }
                                }
                            }
                        }
                        // For a selected composite, the same two checks run over the object entry
                        // of each of its parts, so any part's needs can mark this entry.
                        if (currentCompositeObject != null)
                        {
                            foreach (GameDBCompositeObjectPart part in currentCompositeObject.CompositeObjectParts)
                            {
                                if (part.ObjectRef.Entry.RequiredObjectsInRoom != null)
                                {
                                    foreach (GameDBRequiredObject required in part.ObjectRef.Entry.RequiredObjectsInRoom)
                                    {
                                        if (string.IsNullOrEmpty(required.RoomTag) || m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(required.RoomTag))
                                        {
                                            if (obj.HasTag(required.Tag))
                                            {
                                                missingRequirement = true;
                                            }
                                        }
                                    }
                                }
                                if (part.ObjectRef.Entry.ConnectedSlots != null)
                                {
                                    foreach (GameDBConnectedSlot required in part.ObjectRef.Entry.ConnectedSlots)
                                    {
                                        if (string.IsNullOrEmpty(required.RoomTag) || m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.HasTag(required.RoomTag))
                                        {
                                            if (required.Required && obj.HasAnyTag(required.AllowedTags))
                                            {
                                                missingRequirement = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (IsRequired(obj, m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == priority)
                    {
                        if (buttonNum >= startIndex && buttonNum < endIndex)
                        {
                            GameDBColorSet usedColorSet = GetColorSet(obj);

                            CreateObjectButton(buttonNum - startIndex,
                                               obj.IconIndex,
                                               obj.DatabaseID.ToString(),
                                               false,
                                               obj.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID,
                                               false,
                                               missingCount,
                                               missingOptionalCount,
                                               missingRequirement,
                                               MapEditorController.GetUnityColor(usedColorSet.Colors[m_materialColorObjects[usedColorSet]]),
                                               isDecals);
                        }
                        buttonNum++;
                    }
                }
                // Required prefab objects get no missingRequirement check. Their buttons pass
                // false for that flag and for the selection flag, and the tint comes from
                // m_currentColorSetObjects instead of a per-prefab palette.
                foreach (GameDBPrefabObject prefab in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredPrefabObjectsCached)
                {
                    int missingCount = 0;
                    bool missingOptionalCount = false;
                    if (m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
                    {
                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
                        {
                            if (prefab.HasTag(reqTag))
                            {
                                missingCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[reqTag];
                                break;
                            }
                        }

                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
                        {
                            if (prefab.HasTag(reqTag))
                            {
                                missingCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[reqTag];
                                missingOptionalCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[reqTag] > 0;
                                break;
                            }
                        }
                    }

                    if (IsRequired(prefab, m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == priority)
                    {
                        if (buttonNum >= startIndex && buttonNum < endIndex)
                        {
                            GameDBColorSet usedColorSet = m_currentColorSetObjects;
                            CreateObjectButton(buttonNum - startIndex,
                                               prefab.IconIndex,
                                               prefab.DatabaseID.ToString(),
                                               true,
                                               false,
                                               false,
                                               missingCount,
                                               missingOptionalCount,
                                               false,
                                               MapEditorController.GetUnityColor(usedColorSet.Colors[m_materialColorObjects[usedColorSet]]),
                                               isDecals);
                        }
                        buttonNum++;
                    }
                }
            }

            // Filtered catalog of composite objects, in m_compositeObjectsSorted order. A null
            // filter array shows everything; otherwise the entry needs at least one of the filter
            // tags.
            foreach (GameDBCompositeObject compObject in m_compositeObjectsSorted)
            {
                if (m_objectFilters == null || compObject.HasAnyTag(m_objectFilters))
                {
                    // Entries already listed in the room-required block above are skipped, so no
                    // composite appears twice.
                    if (m_roomToValidateObjects.GetEntity() != null && m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredCompositeObjectsCached.Contains(compObject))
                    {
                        continue;
                    }

                    int missingCount = 0;
                    bool missingOptionalCount = false;
                    if (m_roomToValidateObjects.GetEntity() != null
                        && m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
                    {
                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
                        {
                            if (compObject.HasTag(reqTag))
                            {
                                missingCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[reqTag];
                                break;
                            }
                        }

                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
                        {
                            if (compObject.HasTag(reqTag))
                            {
                                missingOptionalCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[reqTag] > 0;
                                break;
                            }
                        }
                    }

                    // With no room, every filtered entry is placed in the single pass. With a
                    // room, the entry must match this pass's priority.
                    if (m_roomToValidateObjects.GetEntity() == null || (m_roomToValidateObjects.GetEntity() != null && IsRequired(compObject, m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == priority))
                    {
                        if (buttonNum >= startIndex && buttonNum < endIndex)
                        {
                            GameDBColorSet usedColorSet = GetColorSet(compObject);
                            // An out-of-range palette index is logged and replaced with 0. A
                            // stored index of 7 for a four-colour set therefore tints with the
                            // first colour and does not throw.
                            int material = m_materialColorObjects[usedColorSet];
                            if (material >= usedColorSet.Colors.Length)
                            {
                                Debug.LogWarning("Palette out of range " + material);
                                material = 0;
                            }

                            CreateObjectButton(buttonNum - startIndex,
                                               compObject.IconIndex,
                                               compObject.DatabaseID.ToString(),
                                               false,
                                               compObject.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID,
                                               true,
                                               missingCount,
                                               missingOptionalCount,
                                               false,
                                               MapEditorController.GetUnityColor(usedColorSet.Colors[material]),
                                               isDecals);
                        }
                        buttonNum++;
                    }
                }
            }

            // Filtered catalog of plain objects, in m_objectsSorted order. Composite parts and
            // room-required objects are skipped, and the badge values are computed as in the
            // required pass without the selection-based checks.
            foreach (GameDBObject objectType in m_objectsSorted)
            {
                if (objectType.PartOfCompositeObject) continue;
                if (m_objectFilters == null || objectType.HasAnyTag(m_objectFilters))
                {
                    if (m_roomToValidateObjects.GetEntity() != null && m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredObjectsCached.Contains(objectType))
                    {
                        continue;
                    }

                    int missingCount = 0;
                    bool missingOptionalCount = false;
                    bool missingRequirement = false;

                    if (m_roomToValidateObjects.GetEntity() != null
                        && m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags != null)
                    {
                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags.m_keys)
                        {
                            if (objectType.HasTag(reqTag))
                            {
                                missingCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingTags[reqTag];
                                break;
                            }
                        }

                        foreach (string reqTag in m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags.m_keys)
                        {
                            if (objectType.HasTag(reqTag))
                            {
                                missingOptionalCount = m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_missingOptionalTags[reqTag] > 0;
                                break;
                            }
                        }

                        if (m_objectsToValidateObjects != null)
                        {
                            foreach (EntityIDPointer<TileObject> to in m_objectsToValidateObjects)
                            {
                                foreach (string reqTag in to.GetEntity().GetMissingRequirements())
                                {
                                    if (objectType.HasTag(reqTag))
                                    {
                                        missingRequirement = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Same placement rule as the composite catalog: always placed without a room,
                    // rank-matched with one.
                    if (m_roomToValidateObjects.GetEntity() == null || (m_roomToValidateObjects.GetEntity() != null && IsRequired(objectType, m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) == priority))
                    {
                        if (buttonNum >= startIndex && buttonNum < endIndex)
                        {
                            GameDBColorSet usedColorSet = GetColorSet(objectType);
                            // The same palette range guard as for composites applies here.
                            int material = m_materialColorObjects[usedColorSet];
                            if (material >= usedColorSet.Colors.Length)
                            {
                                Debug.LogWarning("Palette out of range " + material);
                                material = 0;
                            }

                            CreateObjectButton(buttonNum - startIndex,
                                               objectType.IconIndex,
                                               objectType.DatabaseID.ToString(),
                                               false,
                                               objectType.DatabaseID.ToString() == MapEditorController.sm_instance.m_currentObjectDatabaseID,
                                               false,
                                               missingCount,
                                               missingOptionalCount,
                                               missingRequirement,
                                               MapEditorController.GetUnityColor(usedColorSet.Colors[material]),
                                               isDecals);
                        }
                        buttonNum++;
                    }
                }
            }
        }
        // Database prefabs come last and sit outside the priority loop. They are added once, after
        // every pass, with zero or false badge values. With a room set, prefabs the room requires
        // are skipped because the priority passes already placed each of them once.
        foreach (GameDBPrefabObject prefab in Database.Instance.GetEntries<GameDBPrefabObject>())
        {
            if (m_objectFilters == null || prefab.HasAnyTag(m_objectFilters))
            {
                if (m_roomToValidateObjects.GetEntity() != null && m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredPrefabObjectsCached.Contains(prefab))
                {
                    continue;
                }
                if (buttonNum >= startIndex && buttonNum < endIndex)
                {
                    CreateObjectButton(buttonNum - startIndex,
                                       prefab.IconIndex,
                                       prefab.DatabaseID.ToString(),
                                       true,
                                       false,
                                       false,
                                       0,
                                       false,
                                       false,
                                       MapEditorController.GetUnityColor(m_currentColorSetObjects.Colors[m_materialColorObjects[m_currentColorSetObjects]]),
                                       isDecals);
                }
                buttonNum++;
            }
        }

        // The page count rounds up. 45 entries at 20 per page gives 44 / 20 + 1 = 3. With 0
        // entries it gives -1 / 20 + 1 = 1, because integer division truncates toward zero.
        m_pageCount = (buttonNum - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE + 1;
        // Rows round up the same way: 45 entries at 5 per row gives (45 + 4) / 5 = 9.
        int numRows = (buttonNum + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
        SetPageButtonsActive(m_pageCount > 1);

        // The check covers both the pointer and the entity it points to, so a pointer with no
        // entity gives an empty name.
        string roomName = m_roomToValidateObjects != null && m_roomToValidateObjects.GetEntity() != null ? StringTable.GetInstance().GetLocalizedText(m_roomToValidateObjects.GetEntity().m_roomPersistentData.m_roomType.Entry) : string.Empty;
        if (m_pageCount > 1)
        {
            // The label is the room name followed by the one-based page and the page count, e.g.
            // "name 3/3". With a single page it shows only the name, which is empty when there is
            // no room.
            m_textPage.GetComponent<Text>().text = roomName + " " + (m_page + 1) + "/" + m_pageCount;
            // When there are several pages, the panel is sized for a full page whatever this page
            // holds. For example, 20 per page at 5 per row gives 4 rows.
            numRows = UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
        }
        else
        {
            m_textPage.GetComponent<Text>().text = roomName;
        }

        // Height is rows times the row spacing plus the bottom border. The width is read back and
        // kept.
        m_objectPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_objectPanel.GetComponent<RectTransform>().sizeDelta.x, (numRows * UISettings.Instance.BUILDING_MODE_SPACING_Y_OBJECTS) + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM_OBJECTS);

        // x is set to 0 and y to minus half the new height, so the position follows each resize.
        m_objectPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_objectPanel.GetComponent<RectTransform>().sizeDelta.y / 2);

        // Holds the count of every entry over all passes, not just the buttons on this page.
        m_totalObjectCount = buttonNum;

    }

    /// <summary>
    /// Gets the color set for the given object.
    /// </summary>
    /// <param name="objectType">The object to get the color set for.</param>
    /// <returns>The color set.</returns>
    public static GameDBColorSet GetColorSet(GameDBObject objectType)
    {
        // Objects without their own palette reference use the database's default building-objects
        // colour set.
        GameDBColorSet usedColorSet = objectType.ColorSetRef == null ?
                                      Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT") :
                                      objectType.ColorSetRef.Entry;

        return usedColorSet;
    }

    /// <summary>
    /// Gets the color set for the given object.
    /// </summary>
    /// <param name="compositeObjectType">The object to get the color set for.</param>
    /// <returns>The color set.</returns>
    public static GameDBColorSet GetColorSet(GameDBCompositeObject compositeObjectType)
    {
        // A composite takes the palette of its first part's object, so CompositeObjectParts is
        // indexed at 0 and needs at least one part. If that part has no palette, the default
        // building-objects set is used.
        GameDBColorSet usedColorSet = compositeObjectType.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef == null ?
                                      Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT") :
                                      compositeObjectType.CompositeObjectParts[0].ObjectRef.Entry.ColorSetRef.Entry;

        return usedColorSet;
    }

    /// <summary>
    /// Gets the color set for the given door.
    /// </summary>
    /// <param name="doorType">The door to get the color set for.</param>
    /// <returns>The color set.</returns>
    public static GameDBColorSet GetColorSet(GameDBDoor doorType)
    {
        // Doors without their own palette fall back to the database's door colour set.
        GameDBColorSet usedColorSet = doorType.ColorSetRef == null ?
                                      Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS") :
                                      doorType.ColorSetRef.Entry;
        return usedColorSet;
    }

    /// <summary>
    /// Gets the color set for the given prefab.
    /// </summary>
    /// <param name="prefabType">The prefab to get the color set for.</param>
    /// <returns>The color set.</returns>
    public static GameDBColorSet GetColorSet(GameDBPrefabObject prefabType)
    {
        // Prefabs without their own palette fall back to the same door colour set that the door
        // overload uses.
        GameDBColorSet usedColorSet = prefabType.ColorSetRef == null ?
                                      Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_DOORS") :
                                      prefabType.ColorSetRef.Entry;
        return usedColorSet;
    }

    /// <summary>
    /// Rebuilds the prefab grid in one of two modes. With a non-empty first filter tag, it pages
    /// through matching database prefabs using the prefab page size and marks locked rooms.
    /// Otherwise it loads saved user or dev prefabs for the category and pages through their names,
    /// with an extra COPY button first when a copied prefab exists.
    /// </summary>
    public void UpdatePrefabButtons(BuildingModeCategories category)
    {
        foreach (GameObject obj in m_prefabButtons)
        {
            DestroyImmediate(obj);
        }
        m_prefabButtons.Clear();

        int buttonNum = 0;
        // count tallies every prefab matching the filters and becomes m_totalPrefabCount. In the
        // saved-prefab branch that value is later overwritten with the number of saved names.
        int count = 0;
        foreach (GameDBPrefabObject prefabType in Database.Instance.GetEntries<GameDBPrefabObject>())
        {
            if (m_objectFilters == null || prefabType.HasAnyTag(m_objectFilters))
            {
                count++;
            }
        }
        m_totalPrefabCount = count;

        // The active department is read once and used for every button's insurance check below.
        Department department = Hospital.Instance.GetActiveDepartment();

        // This branch runs only when filters are set, non-empty and have a non-empty first tag.
        // Otherwise saved prefabs are listed.
        if (m_objectFilters != null && m_objectFilters.Length > 0 && !string.IsNullOrEmpty(m_objectFilters[0]))
        {
            int startIndex = m_page * UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE;
            int endIndex = (m_page + 1) * UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE;

            foreach (GameDBPrefabObject prefabType in Database.Instance.GetEntries<GameDBPrefabObject>())
            {
                if (m_objectFilters == null || prefabType.HasAnyTag(m_objectFilters))
                {
                    if (buttonNum >= startIndex && buttonNum < endIndex)
                    {
                        GameObject prefabButton = CreatePrefabButton(buttonNum - startIndex, prefabType);

                        bool isLocked = false;
                        // Only prefabs with an icon file get a preview sprite and a lock state;
                        // the others keep the button as CreatePrefabButton made it.
                        if (!string.IsNullOrEmpty(prefabType.IconFile))
                        {
                            // No lock check runs when the first filter is "ui_prefab_rooms".
                            // Otherwise, the dev prefab stored under this entry's NW key is looked
                            // up, and only its first room is checked.
                            if (m_objectFilters[0] != "ui_prefab_rooms")
                            {
                                Prefab prefab;
                                PrefabManager.sm_instance.m_devPrefabs.TryGetValue(prefabType.PrefabNW, out prefab);
                                if (prefab != null && prefab.m_persistentData.m_rooms.Count > 0)
                                {
                                    // The prefab counts as locked if its first room's type is
                                    // insurance-locked, or if the department's AllowsRoom returns
                                    // NOT_ALLOWED_LOCKED_INSURANCE. The department's locked and
                                    // hospitalization-locked flags are passed to AllowsRoom
                                    // negated.
                                    if (InsuranceManager.Instance.IsRoomLocked(prefab.m_persistentData.m_rooms[0].m_roomType.Entry))
                                        isLocked = true;

                                    PlacementValidationResult validation = department.m_departmentPersistentData.m_departmentType.Entry.AllowsRoom(
                                                                                    prefab.m_persistentData.m_rooms[0].m_roomType.Entry,
                                                                                    !department.m_departmentPersistentData.m_locked,
                                                                                    !department.m_departmentPersistentData.m_hospitalizationLocked);
                                    if (validation == PlacementValidationResult.NOT_ALLOWED_LOCKED_INSURANCE)
                                        isLocked = true;
                                }
                            }

                            prefabButton.GetComponent<PrefabRoomButtonController>().m_iconMainPreview.GetComponent<Image>().sprite = StreamingAssetManager.GetInstance().m_sprites[prefabType.IconFile];

                            // Locked prefabs show the lock icon and a black-tinted preview;
                            // unlocked ones show no lock and a white tint.
                            prefabButton.GetComponent<PrefabRoomButtonController>().m_iconLock.SetActive(isLocked);
                            prefabButton.GetComponent<PrefabRoomButtonController>().m_iconMainPreview.GetComponent<Image>().color = isLocked ? Color.black : Color.white;
                        }
                        m_prefabButtons.Add(prefabButton);
                    }
                    buttonNum++;
                }
            }
            // Same round-up paging as the object grid, but with the prefab page and row sizes. The
            // panel height here uses a fixed 130 per row plus 30 rather than the UISettings
            // spacing.
            int pageCount = (buttonNum - 1) / UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE + 1;
            m_pageCount = pageCount;
            int numRows = (buttonNum + UISettings.Instance.BULIDING_MODE_PREFABS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_PREFABS_PER_ROW;
            if (pageCount > 1)
            {
                // The page label is written only when there are several pages; with one page the
                // label keeps whatever text it had before.
                m_textPage.GetComponent<Text>().text = (m_page + 1) + "/" + pageCount;
                numRows = UISettings.Instance.BULIDING_MODE_PREFABS_PER_PAGE / UISettings.Instance.BULIDING_MODE_PREFABS_PER_ROW;
            }
            m_prefabPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_prefabPanel.GetComponent<RectTransform>().sizeDelta.x, (numRows * 130) + 30);
            m_prefabPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_prefabPanel.GetComponent<RectTransform>().sizeDelta.y / 2);

            SetPageButtonsActive(pageCount > 1);
        }
        else
        {
            int startIndex = m_page * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;
            int endIndex = (m_page + 1) * UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE;

            foreach (GameObject obj in m_prefabButtons)
            {
                DestroyImmediate(obj);
            }
            m_prefabButtons.Clear();

            // Saved prefabs for the chosen category are reloaded on each call. Dev prefabs also
            // get their per-direction variants filled in.
            if (category == BuildingModeCategories.SAVED_USER_PREFABS)
                PrefabManager.sm_instance.LoadUserPrefabs();

            if (category == BuildingModeCategories.SAVED_DEV_PREFABS)
            {
                PrefabManager.sm_instance.LoadDevPrefabs();
                PrefabManager.sm_instance.FillInPrefabsForDirections();
            }

			// When a copied prefab exists for the NW direction, a "COPY" button takes position 0
			// and shifts every saved name one position later.
			if (PrefabManager.sm_instance.GetUserPrefabCopy(Direction.NW) != null) 
			{
				if (buttonNum >= startIndex && buttonNum < endIndex)
				{
					m_prefabButtons.Add(CreateUserPrefabButton(buttonNum - startIndex, "COPY", category));
				}
				buttonNum++;
			}

            // Dev names are listed for the dev category and user names for every other category,
            // in dictionary key order.
            Dictionary<string, Prefab>.KeyCollection keys = category == BuildingModeCategories.SAVED_DEV_PREFABS ? PrefabManager.sm_instance.m_devPrefabs.Keys : PrefabManager.sm_instance.m_userPrefabs.Keys;
			foreach(string name in keys)
			{
				if (buttonNum >= startIndex && buttonNum < endIndex)
				{
					m_prefabButtons.Add(CreateUserPrefabButton(buttonNum - startIndex, name, category));
				}
				buttonNum++;
			}
			// Round-up paging with the object page and row sizes; the count includes the COPY
			// button when there is one.
			int pageCount = (buttonNum - 1)/UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE + 1;
            m_pageCount = pageCount;
            int numRows = (buttonNum + UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW - 1) / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
            if (pageCount > 1)
            {
                m_textPage.GetComponent<Text>().text = (m_page + 1) + "/" + pageCount;
                numRows = UISettings.Instance.BULIDING_MODE_OBJECTS_PER_PAGE / UISettings.Instance.BULIDING_MODE_OBJECTS_PER_ROW;
            }
            m_prefabPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(m_prefabPanel.GetComponent<RectTransform>().sizeDelta.x, (numRows * UISettings.Instance.BUILDING_MODE_SPACING_Y_OBJECTS) + UISettings.Instance.BUILDING_MODE_BORDER_Y_BOTTOM_OBJECTS);

            m_prefabPanel.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -m_prefabPanel.GetComponent<RectTransform>().sizeDelta.y / 2);
            // m_totalPrefabCount counts saved names only, so it is one less than buttonNum when
            // the COPY button is present.
            m_totalPrefabCount = keys.Count;
            SetPageButtonsActive(pageCount > 1);
        }
    }

    /// <summary>
    /// Checks if the given object is required, optional or other for the given room.
    /// </summary>
    /// <param name="objectType">The object to check.</param>
    /// <param name="roomType">The room to check for.</param>
    /// <returns>Is required, optional or other.</returns>
    public ObjectFiltering IsRequired(GameDBObject objectType, GameDBRoomType roomType)
    {
        // The first equipment rule whose tag the object carries decides the result. A MinCount of
        // 0 gives OPTIONAL and any other value REQURED; no match or no rule list gives OTHER. For
        // rules [A min 2, B min 0], an object tagged only B is OPTIONAL, and one tagged A and B is
        // REQURED because A comes first.
        if (roomType.RequiredEquipment != null)
        {
            foreach (GameDBRoomEquipmentRequirement equipment in roomType.RequiredEquipment)
            {
                if (objectType.HasTag(equipment.Tag))
                    return equipment.MinCount != 0 ? ObjectFiltering.REQURED : ObjectFiltering.OPTIONAL;
            }
        }
        return ObjectFiltering.OTHER;
    }

    /// <summary>
    /// Checks if the given object is required, optional or other for the given room.
    /// </summary>
    /// <param name="objectType">The object to check.</param>
    /// <param name="roomType">The room to check for.</param>
    /// <returns>Is required, optional or other.</returns>
    public ObjectFiltering IsRequired(GameDBCompositeObject objectType, GameDBRoomType roomType)
    {
        // Same first-match rule as the plain-object overload, tested against the composite
        // object's own tags.
        if (roomType.RequiredEquipment != null)
        {
            foreach (GameDBRoomEquipmentRequirement equipment in roomType.RequiredEquipment)
            {
                if (objectType.HasTag(equipment.Tag))
                    return equipment.MinCount != 0 ? ObjectFiltering.REQURED : ObjectFiltering.OPTIONAL;
            }
        }

        return ObjectFiltering.OTHER;
    }

    /// <summary>
    /// Checks if the given object is required, optional or other for the given room.
    /// </summary>
    /// <param name="objectType">The object to check.</param>
    /// <param name="roomType">The room to check for.</param>
    /// <returns>Is required, optional or other.</returns>
    public ObjectFiltering IsRequired(GameDBPrefabObject objectType, GameDBRoomType roomType)
    {

        // Same first-match rule, tested against the prefab object's tags.
        if (roomType.RequiredEquipment != null)
        {
            foreach (GameDBRoomEquipmentRequirement equipment in roomType.RequiredEquipment)
            {
                if (objectType.HasTag(equipment.Tag))
                    return equipment.MinCount != 0 ? ObjectFiltering.REQURED : ObjectFiltering.OPTIONAL;
            }
        }
		return ObjectFiltering.OTHER;
    }

    /// <summary>
    /// Runs a ray cast for character and opens their info window when hit.
    /// </summary>
    /// <param name="mouseCoords">The coordinates of the mouse.</param>
    /// <returns>The entity that was hit.</returns>
    Entity RayCastCharacter(Vector2 mouseCoords)
    {
        // A ray with zero direction and zero distance tests only the point itself. A hit counts
        // only while no mouse selection mode is active, and the entity is looked up from the
        // collider's GameObject.
        RaycastHit2D hit = Physics2D.Raycast(mouseCoords, Vector2.zero, 0f);
        if (hit.collider != null && m_mouseMode == MouseSelectionMode.None)
        {
            Entity entity = GameObjectManager.Instance.GetEntity(hit.collider.gameObject);
            return entity;
        }
        return null;
    }

    /// <summary>
    /// Updates the mouse input.
    /// </summary>
    void UpdateMouse()
    {
        // The mouse position is converted to world space with the main camera, and z is dropped
        // for the 2D raycast.
        Vector2 mouseCoords = new Vector2(Camera.main.ScreenToWorldPoint(Input.mousePosition).x, Camera.main.ScreenToWorldPoint(Input.mousePosition).y);

        // Middle click or R rotates 90 degrees clockwise, but only in the five moving or placing
        // states. This runs before the UI check, so it works with the pointer over the UI too.
        if (Input.GetMouseButtonDown(2) || Input.GetKeyDown(KeyCode.R))
        {
            if (MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingCompositeObject ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.MovingObject ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingObject ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefab ||
                MapEditorController.sm_instance.m_mapEditorState == MapEditorState.PlacingPrefabObject)
            {
                MapEditorController.sm_instance.Rotate90ClockWise();
            }
        }

        // Over the UI, world input is ignored. Releasing the left button during a drag resets the
        // editor state to None and ends the drag.
        if (IsMouseInUI())
        {
            if (!Input.GetMouseButton(0) && m_dragging)
            {
                if (MapEditorController.sm_instance != null)
                {
                    MapEditorController.sm_instance.m_mapEditorState = MapEditorState.None;
                }
                m_dragging = false;
            }
            // UI
            return;
        } else if (Input.GetMouseButtonDown(0))
        {
            // A left click on a character that is neither a pedestrian nor a paramedic opens the
            // character panel, selects it and resets the rotation counter. It then returns, so no
            // mouse-mode handler runs this frame.
            Entity entity = RayCastCharacter(mouseCoords);
            if (entity != null && m_characterPanel != null && entity.GetComponent<BehaviorPedestrian>() == null && entity.GetComponent<BehaviorParamedic>() == null)
            {
                m_characterPanel.GetComponent<CharacterPanelController>().Character = entity;
                m_selectedObject = entity;
                MapEditorController.sm_instance.m_objectRotationCounter = 0;
                UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_OPEN", 1f);
                m_characterPanel.SetActive(true);

                // With the pathfinding debug setting on, the selected character's route and
                // destination are drawn.
                if (SettingsManager.Instance.m_debugSettings.m_debugPathfinding.m_value && m_selectedObject.GetComponent<WalkComponent>() != null)
                {
                    RouteVisualizer.GetInstance().VisualizeRoute(m_selectedObject.GetComponent<WalkComponent>().m_route, m_selectedObject.GetComponent<WalkComponent>().m_state.m_destination);
                }
                return;
            }
        }

        // Mode handlers run only when there is a current floor and an editor instance.
        if (Hospital.Instance.GetCurrentFloor() != null && MapEditorController.sm_instance != null)
        {
            // The two diagonal crosshairs are shown in every mode except None and Edge, and hidden
            // otherwise.
            bool crosshairVisible = m_mouseMode != MouseSelectionMode.None && m_mouseMode != MouseSelectionMode.Edge;

            if (crosshairVisible)
            {
                UpdateCrosshair();
            }

            m_crosshairSelectionObjectSENW.m_gameObject.SetActive(crosshairVisible);
            m_crosshairSelectionObjectSWNE.m_gameObject.SetActive(crosshairVisible);

            // One handler runs per frame, chosen by the mouse mode. Composite mode also needs a
            // non-null current object ID.
            if (m_mouseMode == MouseSelectionMode.Rectangle)
            {
                UpdateDragging();
            }
            else if (m_mouseMode == MouseSelectionMode.Edge)
            {
                UpdateMouseEdge();
            }
            else if (m_mouseMode == MouseSelectionMode.SingleTile || m_mouseMode == MouseSelectionMode.SingleTileArrow)
            {
                UpdateMouseSingleTile();
            }
            else if (m_mouseMode == MouseSelectionMode.Composite && MapEditorController.sm_instance.m_currentObjectDatabaseID != null)
            {
                UpdateMouseComposite();
            }
            else if (m_mouseMode == MouseSelectionMode.LongEdge)
            {
                UpdateLongEdgeDragging();
            }
            else if (m_mouseMode == MouseSelectionMode.None)
            {
                UpdateMouseIdle(mouseCoords);
            }
        }

        // While the debug inspector is active in the hierarchy, it is given the selection again
        // every frame.
        if (m_selectedObject != null)
        {
            if (m_debugInspectorController.activeInHierarchy)
            {
                m_debugInspectorController.GetComponent<DebugInspectorController>().SetEntity(m_selectedObject);
            }
        }
    }
}
