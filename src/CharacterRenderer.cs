/*
 * Creates and updates the Unity scene objects that draw characters on one floor. These are a body
 * renderer and a legs renderer per entity, a speech bubble and icon quad parented to the body, and
 * portrait bubbles placed over the equipment of lab procedures. RenderCharacters is the per-frame
 * entry point. It first prunes objects whose character has left the floor or whose procedure has
 * left the manager list. It then renders each floor character, then the hired character pinned to
 * the mouse tile, and finally refreshes procedure bubbles in NORMAL mode. Per-entity objects are
 * created lazily and cached in the dictionaries below, so an entity reuses the same objects across
 * frames until it is pruned or Destroy runs. Geometry is rebuilt only for entities that report
 * dirty, or when forced, and the dirty flag is cleared once that rebuild finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using Solrelix;
using System;
using GLib;

public class CharacterRenderer
{
    /// <summary>
    /// Passed as the model scale to every CreateGeometry call, for the body and for the legs alike.
    /// </summary>
    public const float CHARACTER_SCALE = 2f;
    /// <summary>
    /// Body renderer per entity, created by GetObjectForCharacter with a BoxCollider2D and
    /// registered with GameObjectManager. Its key set is what ClearAbandonedCharacters uses to
    /// decide which entities to prune.
    /// </summary>
    private readonly Dictionary<Entity, RendererObject> m_characterRendererObjects;
    /// <summary>
    /// Legs-only renderer per entity. It is created for every rendered character, but its
    /// GameObject is active only while the character is lying.
    /// </summary>
    private readonly Dictionary<Entity, RendererObject> m_characterBackRendererObjects;
    /// <summary>
    /// Speech bubble quad per entity, created as a child of that entity's body object.
    /// </summary>
    private readonly Dictionary<Entity, RendererObject> m_characterSpeechBubbles;
    private readonly Dictionary<Entity, RendererObject> m_characterSpeechBubbleIcons;
    /// <summary>
    /// Portrait bubbles keyed by procedure. An entry is removed when ShouldShowBubble turns false
    /// in NORMAL mode, or when the procedure leaves LabProcedureManager's list.
    /// </summary>
    private readonly Dictionary<LabProcedure, PortraitBubble> m_labProcedureBubbles;
    private readonly Dictionary<LabProcedure, PortraitBubble> m_bedBubbles;
    /// <summary>
    /// Counts characters whose geometry was rebuilt in the current RenderCharacters pass. It is
    /// reset at the start of each pass and incremented only for dirty or forced characters that
    /// pass the camera test, so clean characters on screen are not counted.
    /// </summary>
    public int m_renderedCharacters;

    /// <summary>
    /// Parent for body, legs and procedure bubble objects. The hired character's body is detached
    /// from it while it previews.
    /// </summary>
    private readonly GameObject m_sceneCharactersFolder;
        
    public CharacterRenderer(GameObject sceneCharactersFolder)
    {
        m_characterRendererObjects = new Dictionary<Entity, RendererObject>();
        m_characterBackRendererObjects = new Dictionary<Entity, RendererObject>();
        m_characterSpeechBubbles = new Dictionary<Entity, RendererObject>();
        m_characterSpeechBubbleIcons = new Dictionary<Entity, RendererObject>();
        m_labProcedureBubbles = new Dictionary<LabProcedure, PortraitBubble>();
        m_bedBubbles = new Dictionary<LabProcedure, PortraitBubble>();
        m_sceneCharactersFolder = sceneCharactersFolder;
    }

    /// <summary>
    /// Destroys the body, legs, procedure bubble, bed bubble and debug highlight objects, skipping
    /// null renderer entries, and empties those dictionaries.
    /// </summary>
    public void Destroy()
    {
        foreach (RendererObject renderer in m_characterRendererObjects.Values)
        {
            if (renderer != null)
            {
                renderer.Destroy();
            }
        }
        m_characterRendererObjects.Clear();

        foreach (RendererObject renderer in m_characterBackRendererObjects.Values)
        {
            if (renderer != null)
            {
                renderer.Destroy();
            }
        }
        m_characterBackRendererObjects.Clear();

        foreach (PortraitBubble portraitBubble in m_labProcedureBubbles.Values)
        {
            if (portraitBubble.m_bubble != null)
            {
                portraitBubble.m_bubble.Destroy();
            }
            if (portraitBubble.m_portrait != null)
            {
                portraitBubble.m_portrait.Destroy();
            }
        }
        m_labProcedureBubbles.Clear();
        foreach (PortraitBubble bedBubble in m_bedBubbles.Values)
        {
            if (bedBubble.m_bubble != null)
            {
                bedBubble.m_bubble.Destroy();
            }
            if (bedBubble.m_portrait != null)
            {
                bedBubble.m_portrait.Destroy();
            }
        }
        m_bedBubbles.Clear();
        // DestroyImmediate removes the line objects at once rather than at the end of the frame.
        foreach (GameObject g in m_DEBUG_connectionHighlights.Values)
        {
            UnityEngine.Object.DestroyImmediate(g);
        }
        m_DEBUG_connectionHighlights.Clear();
    }

    /// <summary>
    /// Per-frame entry point for one floor. The order matters: pruning runs before rendering, so
    /// objects of characters that left the floor are gone before the floor's current characters are
    /// processed.
    /// </summary>
    public void RenderCharacters(FloorRenderData floorRenderData, Floor floor, LightMap2DUnity lightMap)
    {
        ClearAbandonedCharacters(floor);

        m_renderedCharacters = 0;

        foreach (Entity character in floor.GetCharacters())
        {
            RenderCharacter(character, floorRenderData, floor, lightMap);
        }

        // The hired character is shown only on the floor the hospital is currently on. It is moved
        // to the mouse tile, faced SW and has its animation advanced by this frame's delta here,
        // because the forced render below skips the normal hidden check.
        if (HiringManager.Instance.HiredCharacter != null && floor == Hospital.Instance.GetCurrentFloor())
        {
            HiringManager.Instance.HiredCharacter.GetComponent<WalkComponent>().ForceWorldPosition(
                MapEditorUIController.Instance.m_mouseTilePosition.m_x,
                MapEditorUIController.Instance.m_mouseTilePosition.m_y);
            HiringManager.Instance.HiredCharacter.GetComponent<AnimModelComponent>().SetDirection(Direction.SW);
            HiringManager.Instance.HiredCharacter.GetComponent<AnimModelComponent>().Update(Time.deltaTime);

            // force=true bypasses the hidden, dirty and camera checks and turns on the tile
            // validation tint. The yOffset lifts the preview by one FLOOR_HEIGHT per floor index;
            // for example, floor index 2 gives 2 * FLOOR_HEIGHT on the y axis.
            RenderCharacter(
                HiringManager.Instance.HiredCharacter,
                floorRenderData,
                floor,
                lightMap,
                true,
                floor.m_floorIndex * IsometricUtils.FLOOR_HEIGHT);
        }

        // Outside NORMAL mode, existing procedure bubbles are neither created nor removed here;
        // only the pruning in ClearAbandonedCharacters touches them.
        if (floorRenderData.m_floorRenderMode == FloorRenderMode.NORMAL)
        {
            foreach (LabProcedure labProcedure in LabProcedureManager.Instance.m_labProcedures)
            {
                // A procedure that should show its bubble on this floor gets one created or
                // repositioned. Otherwise any bubble it has is torn down and its entry removed, so
                // it is rebuilt from scratch when it reappears.
                if (labProcedure.ShouldShowBubble(floorRenderData.m_floorIndex))
                {
                    CreateLabProcedurePortraitBubble(labProcedure);
                }
                else if (m_labProcedureBubbles.ContainsKey(labProcedure))
                {
                    if (m_labProcedureBubbles[labProcedure].m_bubble != null)
                    {
                        m_labProcedureBubbles[labProcedure].m_bubble.Destroy();
                    }
                    if (m_labProcedureBubbles[labProcedure].m_portrait != null)
                    {
                        m_labProcedureBubbles[labProcedure].m_portrait.Destroy();
                    }
                    m_labProcedureBubbles.Remove(labProcedure);
                }
            }
        }
    }

    /// <summary>
    /// Updates the body, legs and speech bubble of one character when it is dirty or forced, then
    /// updates the debug reservation line on every call. The force and yOffset parameters are used
    /// only for the hired-character preview.
    /// </summary>
    private void RenderCharacter(
        Entity character,
        FloorRenderData floorRenderData,
        Floor floor,
        LightMap2DUnity lightMap,
        bool force = false,
        float yOffset = 0f)
    {
        // In the editor, hidden characters are drawn at this opacity instead of being deactivated,
        // so they stay faintly visible while debugging.
        const float fadeDelta = 0.1f;

        bool hidden = false;
        // Forced renders never look up Behavior, so a forced character is never treated as hidden.
        if (!force)
        {
            var behavior = character.GetComponent<Behavior>();
            hidden = behavior.IsHidden();
        }

        // Floor-mode visibility decides whether the objects are active. The camera test further
        // down decides whether the geometry is rebuilt.
        var isInView = IsInViewForFloor(character, floorRenderData, floor);
        if (character.IsDirty() || force)
        {
            var walkComponent = character.GetComponent<WalkComponent>();

            var characterRendererObject = GetObjectForCharacter(character, lightMap);
            // Outside the editor a hidden character is deactivated; in the editor it stays active.
            // For example, hidden=true and isInView=true gives inactive in a player build and
            // active in the editor.
            characterRendererObject.m_gameObject.SetActive(
                    (!hidden || Application.isEditor) && isInView);

            var backRendererObject = GetLegsObjectForCharacter(character, lightMap);
            backRendererObject.m_gameObject.SetActive(
                    (!hidden || Application.isEditor) && isInView && walkComponent.m_state.m_lying);

            // Returning here skips SetDirty(false), so a hidden or out-of-floor-view character
            // stays dirty and is rebuilt as soon as it becomes visible again.
            if ((hidden && !Application.isEditor) || !isInView)
            {
                return;
            }

            // Opacity is later clamped with Math.Max(minOpacity, fadeOpacity). Hidden characters
            // reach that point only in the editor, where they get exactly 0.1.
            var minOpacity = Application.isEditor ? fadeDelta : 0f;

            // Every rebuild re-parents the body, so a character that stops being the hired one
            // returns to the scene folder on its next dirty frame.
            if (character == HiringManager.Instance.HiredCharacter)
            {
                characterRendererObject.m_gameObject.transform.SetParent(null);
            }
            else
            {
                characterRendererObject.m_gameObject.transform.SetParent(m_sceneCharactersFolder.transform);
            }
            // Creates the bubble objects on first use, parented to the body object, and shows or
            // hides them based on SpeechComponent.
            UpdateSpeechBubble(character, lightMap);

            var animModelComponent = character.GetComponent<AnimModelComponent>();

            var useComponent = character.GetComponent<UseComponent>();

            // The camera test uses the body's transform from the previous rebuild, because the new
            // position is assigned further down.
            if (IsInView(characterRendererObject.m_gameObject, character) || force)
            {
                m_renderedCharacters++;

                // Hidden characters drawn in the editor keep their current animation frame instead
                // of advancing.
                if (!hidden)
                {
                    animModelComponent.UpdateAnim();
                }

                var boneChanged = false;
                var validationError = false;

                // A colour multiplier: white by default, brightened to 1.25 per channel while the
                // map editor's hover object is this character.
                var highlight = new Vector3(1, 1, 1);
                if (MapEditorUIController.Instance != null
                        && MapEditorUIController.Instance.m_hoverOverObject == character)
                {
                    highlight = new Vector3(1.25f, 1.25f, 1.25f);
                }

                // Debug option: nurses running a procedure-script override, and patients whose
                // ProcedureComponent is busy, are drawn with the cyan procedure tint.
                if (SettingsManager.Instance.m_debugSettings.m_highlightCharactersUnderProcedures.m_value)
                {
                    var nurse = character.GetComponent<BehaviorNurse>();
                    var patient = character.GetComponent<BehaviorPatient>();

                    if (nurse != null && nurse.m_state.m_nurseState == NurseState.OverridenByProcedureScript)
                    {
                        boneChanged = true;
                    }
                    else if (patient != null && character.GetComponent<ProcedureComponent>().IsBusy())
                    {
                        boneChanged = true;
                    }
                }

                // Validation applies only to the forced hired preview. Its tile is flagged if it
                // has a blocking object, is outdoors, or belongs to a room whose equipment check
                // fails. Tiles with a negative coordinate skip the check.
                if (force)
                {
                    var tile = character.GetComponent<WalkComponent>().GetCurrentTile();
                    if (tile.m_x >= 0 && tile.m_y >= 0)
                    {
                        if (floor.IsAnyBlockingObjectAt(tile) ||
                                floor.IsOutdoors(tile) ||
                                (floor.m_roomTiles[tile.m_x, tile.m_y] != null && !floor.m_roomTiles[tile.m_x, tile.m_y].GetEquipmentOk()))
                        {
                            validationError = true;
                        }
                    }
                }

                // Normalises the position against the floor size to get lightmap texture
                // coordinates. For example, a position of (16, 8) on a 64x32 floor gives (0.25,
                // 0.25).
                var characterTexturePos = new Vector2(
                    walkComponent.m_state.m_currentPosition.m_x / floor.Size.m_x,
                    walkComponent.m_state.m_currentPosition.m_y / floor.Size.m_y);

                // LyingSE and LyingSW select the head-to-camera variants of the filters.
                var shouldMirror = animModelComponent.m_state.m_direction == Direction.LyingSE || animModelComponent.m_state.m_direction == Direction.LyingSW;

                // Tint precedence is procedure highlight first, then validation error, then the
                // hover highlight. Only the filter and tint differ between the three calls; a
                // lying character is drawn without legs, because its legs object draws them
                // separately.
                if (boneChanged)
                {
                    AnimatedModelRenderer.Instance.CreateGeometry(
                            false,
                            animModelComponent,
                            characterRendererObject,
                            CHARACTER_SCALE,
                            sm_procedureHighlightColor,
                            hidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity),
                            animModelComponent.IsMirrored(),
                            lightMap.m_texture,
                            characterTexturePos,
                            (walkComponent.m_state.m_lying) ? (shouldMirror ? AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA : AnimatedModelRendererFilter.NO_LEGS) : AnimatedModelRendererFilter.ALL);
                }
                else if (validationError)
                {
                    AnimatedModelRenderer.Instance.CreateGeometry(
                            false,
                            animModelComponent,
                            characterRendererObject,
                            CHARACTER_SCALE,
                            sm_validationHighlightColor,
                            hidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity),
                            animModelComponent.IsMirrored(),
                            lightMap.m_texture,
                            characterTexturePos,
                            (walkComponent.m_state.m_lying) ? (shouldMirror ? AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA : AnimatedModelRendererFilter.NO_LEGS) : AnimatedModelRendererFilter.ALL);
                }
                else
                {
                    AnimatedModelRenderer.Instance.CreateGeometry(
                            false,
                            animModelComponent,
                            characterRendererObject,
                            CHARACTER_SCALE,
                            highlight,
                            hidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity),
                            animModelComponent.IsMirrored(),
                            lightMap.m_texture,
                            characterTexturePos,
                            (walkComponent.m_state.m_lying) ? (shouldMirror ? AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA : AnimatedModelRendererFilter.NO_LEGS) : AnimatedModelRendererFilter.ALL);
                }
            }

            // Sitting, sitting down and lying characters are placed relative to their object or
            // their own z instead of the plain walking position. The hired preview's yOffset is
            // not applied on this path.
            if (walkComponent.m_state.m_objectSittingOn != null ||
                    (walkComponent.m_state.m_objectToSitOn != null && walkComponent.m_state.m_walkState == WalkState.SittingDown) ||
                    walkComponent.m_state.m_lying)
            {
                // While lying, the legs object is drawn with a LEGS_ONLY filter and both objects
                // are shifted on z by separate amounts, which lets the legs sort apart from the
                // upper body.
                if (walkComponent.m_state.m_lying)
                {
                    var characterLegsTexturePos = new Vector2(
                            walkComponent.m_state.m_currentPosition.m_x / floor.Size.m_x,
                            walkComponent.m_state.m_currentPosition.m_y / floor.Size.m_y);

                    var highlightLegs = new Vector3(1, 1, 1);
                    if (MapEditorUIController.Instance != null && MapEditorUIController.Instance.m_hoverOverObject == character)
                    {
                        highlightLegs = new Vector3(1.25f, 1.25f, 1.25f);
                    }
                    var shouldMirror = animModelComponent.m_state.m_direction == Direction.LyingSE || animModelComponent.m_state.m_direction == Direction.LyingSW;
                    AnimatedModelRenderer.Instance.CreateGeometry(
                        false,
                        animModelComponent,
                        backRendererObject,
                        CHARACTER_SCALE,
                        highlightLegs,
                        hidden ? minOpacity : Math.Max(minOpacity, animModelComponent.m_state.m_fadeOpacity),
                        animModelComponent.IsMirrored(),
                        lightMap.m_texture,
                        characterLegsTexturePos,
                        shouldMirror ? AnimatedModelRendererFilter.LEGS_ONLY_HEAD_TO_CAMERA : AnimatedModelRendererFilter.LEGS_ONLY);

                    if (walkComponent.m_state.m_objectSittingOn != null)
                    {
                        backRendererObject.m_gameObject.transform.localPosition = GetAttachedPositionFixedZ(walkComponent);
                    }
                    else
                    {
                        backRendererObject.m_gameObject.transform.localPosition = IsometricUtils.WorldToIsometric(walkComponent.m_state.m_worldPosition);
                    }

                    // Legs z offset. With no object it is 0.5 when mirrored and -0.01 otherwise;
                    // on an attached or sliding object it is 0.25 when mirrored and -0.25
                    // otherwise. Sliding objects subtract a further 0.3, so a non-mirrored
                    // character on a sliding bed gets -0.25 - 0.3 = -0.55.
                    var legsZOffset = (walkComponent.m_state.m_objectSittingOn != null &&
                            (walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_attachedToCharacter || walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding)) ?
                            (shouldMirror ? 0.25f : -0.25f) :
                            (shouldMirror ? 0.5f : -0.01f);

                    if (walkComponent.m_state.m_objectSittingOn != null && walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding)
                    {
                        legsZOffset -= 0.3f;
                    }

                    backRendererObject.m_gameObject.transform.localPosition += new Vector3(
                        0f,
                        0f,
                        legsZOffset);

                    // Despite its name, this value is added to the body's z. With no object it is
                    // 0; on an attached or sliding object it is -0.25 when mirrored and 0.25
                    // otherwise; on other objects it is 0 when mirrored and 0.5 otherwise. Sliding
                    // objects subtract 0.3, so non-mirrored on a sliding object gives -0.05.
                    var yOffsetLyingSitting = walkComponent.m_state.m_objectSittingOn == null ?
                            0f : (
                                (walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_attachedToCharacter || walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding) ?
                                (shouldMirror ? -0.25f : 0.25f) :
                                (shouldMirror ? 0.0f : 0.5f));

                    if (walkComponent.m_state.m_objectSittingOn != null && walkComponent.m_state.m_objectSittingOn.GetEntity().m_state.m_gameDBObject.Entry.Sliding)
                    {
                        yOffsetLyingSitting -= 0.3f;
                    }

                    if (walkComponent.m_state.m_objectSittingOn != null)
                    {
                        characterRendererObject.m_gameObject.transform.localPosition = GetAttachedPositionFixedZ(walkComponent);
                    }
                    else
                    {
                        characterRendererObject.m_gameObject.transform.localPosition = IsometricUtils.WorldToIsometric(walkComponent.m_state.m_worldPosition);
                    }
                    characterRendererObject.m_gameObject.transform.localPosition += new Vector3(
                        0f,
                        0f,
                        yOffsetLyingSitting);
                }
                else
                {
                    // Seated or sitting-down characters take their z from the object's position.
                    characterRendererObject.m_gameObject.transform.localPosition = GetAttachedPositionFixedZ(walkComponent);
                }
            }
            else
            {
                // While starting, using or finishing an object, the character keeps its own x and
                // y, but its z is placed just before the used object's tile: 0.26 below the
                // object's z when facing NW or NE, and 0.24 below otherwise.
                if (useComponent != null && (useComponent.m_state.m_useComponentState == UseComponentState.USING
                        || useComponent.m_state.m_useComponentState == UseComponentState.STARTING
                        || useComponent.m_state.m_useComponentState == UseComponentState.FINISHING))
                {
                    var tilePos = useComponent.m_state.m_object.GetEntity().m_state.m_position;
                    var o = IsometricUtils.WorldToIsometric(new Vector3(tilePos.m_x, tilePos.m_y, 0));
                    var worldPosition = IsometricUtils.WorldToIsometric(walkComponent.m_state.m_worldPosition);

                    worldPosition.z = (animModelComponent.m_state.m_direction == Direction.NW || animModelComponent.m_state.m_direction == Direction.NE) ?
                                    (o.z - 0.26f) : (o.z - 0.24f);
                    characterRendererObject.m_gameObject.transform.localPosition = worldPosition;
                }
                else
                {
                    // Plain walking position. yOffset is non-zero only for the hired-character
                    // preview.
                    characterRendererObject.m_gameObject.transform.localPosition =
                        IsometricUtils.WorldToIsometric(walkComponent.m_state.m_worldPosition) +
                        new Vector3(0f, yOffset, 0f);
                }
            }
            // Cleared only after a full rebuild. The early return above leaves the flag set.
            character.SetDirty(false);
        }

        // Runs every call, dirty or not, so the debug lines follow moving characters. Turning the
        // setting off deactivates the lines but keeps them.
        if (SettingsManager.Instance.m_debugSettings.m_debugCharactersReserved.m_value)
        {
            if ((character.GetComponent<BehaviorNurse>() != null && character.GetComponent<BehaviorNurse>().CurrentPatient != null) ||
                    (character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<BehaviorDoctor>().CurrentPatient != null) ||
                    (character.GetComponent<BehaviorLabSpecialist>() != null && character.GetComponent<BehaviorLabSpecialist>().CurrentPatient != null))
                DEBUG_HighlightUser(character);
            else
            {
                DEBUG_UnhighlightUser(character);
            }
        }
        else
        {
            DEBUG_UnhighlightUser(character);
        }
    }

    /// <summary>
    /// Returns the iso position for a character on, or sitting down onto, an object. During
    /// SittingDown it reads the target object; otherwise it reads the object being sat on, so the
    /// reference for the current state must be set. The object's movePosition is used when it is
    /// non-zero; otherwise its tile position is used.
    /// </summary>
    private Vector3 GetAttachedPositionFixedZ(WalkComponent walkComponent)
    {
        var objectSitting = walkComponent.m_state.m_walkState == WalkState.SittingDown ? walkComponent.m_state.m_objectToSitOn.GetEntity() : walkComponent.m_state.m_objectSittingOn.GetEntity();
        var movePos = objectSitting.m_state.m_movePosition.lengthSquared() > 0f ? objectSitting.m_state.m_movePosition : new Vector2f(objectSitting.m_state.m_position.m_x, objectSitting.m_state.m_position.m_y);
        var o = IsometricUtils.WorldToIsometric(new Vector3(movePos.m_x, movePos.m_y, 0));
        var worldPosition = IsometricUtils.WorldToIsometric(walkComponent.m_state.m_worldPosition);

        // Lying keeps the character's own z, lowered by 0.47 on objects flagged AttachedToObject
        // and by 0.37 otherwise. Sitting replaces z with the object's z minus 0.24, which puts it
        // just in front of the object.
        if (walkComponent.m_state.m_lying)
        {
            if (objectSitting.m_state.m_gameDBObject.Entry.AttachedToObject)
            {
                worldPosition.z -= 0.47f;
            }
            else
            {
                worldPosition.z -= 0.37f;
            }
        }
        else
        {
            worldPosition.z = (o.z - 0.25f) + 0.01f;
        }

        return worldPosition;
    }

    /// <summary>
    /// Creates the body object on first request and caches it. Later calls, including those from
    /// UpdateSpeechBubble, return the cached instance.
    /// </summary>
    private RendererObject GetObjectForCharacter(Entity character, LightMap2DUnity lightMap)
    {
        if (!m_characterRendererObjects.ContainsKey(character))
        {
            // Create characterRendererObject
            var characterObject = AnimatedModelRenderer.CreateRendererObject(
                AnimatedModelType.CHARACTER,
                character.Name,
                null,
                m_sceneCharactersFolder,
                lightMap.m_texture);

            // The collider's centre is at y=0.95 and its height is 1.9, so the box spans from the
            // object's pivot up to 1.9 units, and 0.8 units across.
            var col = (BoxCollider2D)characterObject.m_gameObject.AddComponent(typeof(BoxCollider2D));
            col.offset = new Vector2(0, 0.95f);
            col.size = new Vector2(0.8f, 1.9f);

            m_characterRendererObjects[character] = characterObject;

            // Registration ties this GameObject back to its entity. The legs object is not
            // registered and has no collider.
            GameObjectManager.Instance.RegisterObject(characterObject.m_gameObject, character);
            return characterObject;
        }
        else
        {
            return m_characterRendererObjects[character];
        }
    }

    /// <summary>
    /// Same lazy creation as the body object, but without a collider or GameObjectManager
    /// registration.
    /// </summary>
    private RendererObject GetLegsObjectForCharacter(Entity character, LightMap2DUnity lightMap)
    {
        if (!m_characterBackRendererObjects.ContainsKey(character))
        {
            var characterObject = AnimatedModelRenderer.CreateRendererObject(
                AnimatedModelType.CHARACTER,
                character.Name,
                null,
                m_sceneCharactersFolder,
                lightMap.m_texture);

            m_characterBackRendererObjects[character] = characterObject;

            return characterObject;
        }
        else
        {
            return m_characterBackRendererObjects[character];
        }
    }

    /// <summary>
    /// Builds a box around the object from one unit left and two units up to one unit right and one
    /// unit down, then converts both corners to viewport space. Viewport y grows upward, so charMin
    /// is the top-left corner and charMax the bottom-right. The test passes when that box overlaps
    /// the 0..1 viewport on both axes, even partly.
    /// </summary>
    static private bool IsInView(GameObject characterObject, Entity character)
    {
        Vector2 charMin = Camera.main.WorldToViewportPoint(characterObject.transform.position + Vector3.left + 2 * Vector3.up);
        Vector2 charMax = Camera.main.WorldToViewportPoint(characterObject.transform.position + Vector3.right + 1 * Vector3.down);

        if ((charMax.x > 0) && (charMin.y > 0) && (charMin.x < 1) && (charMax.y < 1))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Decides activation by floor render mode only; the camera test is separate.
    /// </summary>
    static private bool IsInViewForFloor(Entity character, FloorRenderData floorRenderData, Floor floor)
    {
        switch (floorRenderData.m_floorRenderMode)
        {
            case FloorRenderMode.BELOW:
                // In BELOW mode only characters standing on outdoor tiles pass this check.
                // Above-hidden floors hide everyone, and other modes show everyone.
                return floor.IsOutdoors(character.GetComponent<WalkComponent>().GetCurrentTile());
            case FloorRenderMode.ABOVE_HIDDEN:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Removes per-entity objects for characters not in floor.m_characters, and removes procedure
    /// bubbles whose procedure has left LabProcedureManager's list.
    /// </summary>
    private void ClearAbandonedCharacters(Floor floor)
    {
        floor.GetCharacters();
        // Clear characterRendererObjects
        var emptyObjects = new List<Entity>();
        foreach (var characterObject in m_characterRendererObjects.Keys)
        {
            if (!floor.m_characters.Contains(characterObject))
            {
                emptyObjects.Add(characterObject);
            }
        }
        foreach (var emptyCharacter in emptyObjects)
        {
            m_characterRendererObjects[emptyCharacter].Destroy();
            m_characterRendererObjects.Remove(emptyCharacter);

            // The legs and speech objects are removed only as part of removing an entity's body
            // entry.
            if (m_characterBackRendererObjects.ContainsKey(emptyCharacter))
            {
                m_characterBackRendererObjects[emptyCharacter].Destroy();
                m_characterBackRendererObjects.Remove(emptyCharacter);
            }

            if (m_characterSpeechBubbles.ContainsKey(emptyCharacter))
            {
                m_characterSpeechBubbles[emptyCharacter].Destroy();
                m_characterSpeechBubbles.Remove(emptyCharacter);
            }

            if (m_characterSpeechBubbleIcons.ContainsKey(emptyCharacter))
            {
                m_characterSpeechBubbleIcons[emptyCharacter].Destroy();
                m_characterSpeechBubbleIcons.Remove(emptyCharacter);
            }
        }

        var emptyLPs = new List<LabProcedure>();
        foreach (var labProc in m_labProcedureBubbles.Keys)
        {
            if (!LabProcedureManager.Instance.m_labProcedures.Contains(labProc))
            {
                emptyLPs.Add(labProc);
            }
        }
        foreach (var labProcedure in emptyLPs)
        {
            if (m_labProcedureBubbles[labProcedure].m_bubble != null)
            {
                m_labProcedureBubbles[labProcedure].m_bubble.Destroy();
            }
            if (m_labProcedureBubbles[labProcedure].m_portrait != null)
            {
                m_labProcedureBubbles[labProcedure].m_portrait.Destroy();
            }
            m_labProcedureBubbles.Remove(labProcedure);
        }
    }

    /// <summary>
    /// Positions the bubble at the head bone raised by 0.45, with x flipped when mirrored. The
    /// objects are children of the body, so this is a local offset. Without a SpeechComponent both
    /// IDs stay -1 and both objects are deactivated.
    /// </summary>
    private void UpdateSpeechBubble(Entity character, LightMap2DUnity lightMap)
    {
        int speechBubbleID = -1;
        int speechIconID = -1;
        var animModelComponent = character.GetComponent<AnimModelComponent>();
        var start = animModelComponent.GetBonePosition("head");

        if (animModelComponent.IsMirrored())
        {
            start = new Vector2f(-start.m_x, start.m_y + 0.45f);
        }
        else
        {
            start = new Vector2f(start.m_x, start.m_y + 0.45f);
        }

        if (character.GetComponent<SpeechComponent>() != null)
        {
            speechBubbleID = character.GetComponent<SpeechComponent>().GetBubbleTextureIndex();
            speechIconID = character.GetComponent<SpeechComponent>().GetBubbleIconIndex();
        }

        RendererObject speechBubbleObject;
        if (!m_characterSpeechBubbles.ContainsKey(character))
        {
            // Created once per character. Both objects are children of the body, so they move with
            // it and are deactivated with it.
            speechBubbleObject = new RendererObject(
                character.Name + "bubble",
                "Materials/walls",
                "Textures/speech_bubbles.png",
                1,
                GetObjectForCharacter(character, lightMap).m_gameObject);
            m_characterSpeechBubbles[character] = speechBubbleObject;
        }
        else
        {
            speechBubbleObject = m_characterSpeechBubbles[character];
        }

        RendererObject speechBubbleIconObject;
        if (!m_characterSpeechBubbleIcons.ContainsKey(character))
        {
            speechBubbleIconObject = new RendererObject(
                character.Name + "bubble",
                "Materials/walls",
                "Textures/ui/icons.png",
                1,
                GetObjectForCharacter(character, lightMap).m_gameObject);
            m_characterSpeechBubbleIcons[character] = speechBubbleIconObject;
        }
        else
        {
            speechBubbleIconObject = m_characterSpeechBubbleIcons[character];
        }

        if (speechBubbleID >= 0)
        {
            // An invalid head bone position falls back to (0, 2) above the pivot.
            if (!start.isValid())
            {
                start = new Vector2f(0f, 2f);
            }

            // The world position is zero because the parent is the body; the overload doubles the
            // offset. For example, a head at (0.1, 1.5), not mirrored, gives a start of (0.1,
            // 1.95) and a local shift of (0.2, 3.9), drawn at z -5.
            UpdateSpeechBubble(Vector2f.ZERO_VECTOR, speechBubbleID, speechIconID, start, -5f, speechBubbleObject, speechBubbleIconObject);
            speechBubbleObject.m_gameObject.SetActive(true);
            // The bubble shows whenever there is a bubble texture, and the icon only when an icon
            // index is also set.
            speechBubbleIconObject.m_gameObject.SetActive(speechIconID > -1);
        }
        else
        {
            speechBubbleObject.m_gameObject.SetActive(false);
            speechBubbleIconObject.m_gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rewrites the first 4 vertices and 6 indices of each object's existing mesh as one quad:
    /// corners top-left, top-right, bottom-left, bottom-right, forming triangles (0,1,2) and
    /// (2,1,3). The half-size is scale, so the default 0.333 gives a quad about 0.67 units wide.
    /// Offsets are doubled before being added to the iso position.
    /// </summary>
    private void UpdateSpeechBubble(Vector2f worldPosition, int textureID, int iconID, Vector2f offset, float zOffset, RendererObject rendererObject, RendererObject rendererIconObject, float scale = 0.333f)
    {
        Vector2[] texCoords = TileTextureHelper.GetObjectTextureCooridnates16x16(textureID);
        Vector3 characterScreenPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset));
        characterScreenPosition.x += offset.m_x * 2f;
        characterScreenPosition.y += offset.m_y * 2f;

        rendererObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up) * scale;
        rendererObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up) * scale;
        rendererObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up) * scale;
        rendererObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up) * scale;

        rendererObject.m_meshData.m_texCoords[0] = texCoords[0];
        rendererObject.m_meshData.m_texCoords[1] = texCoords[1];
        rendererObject.m_meshData.m_texCoords[2] = texCoords[2];
        rendererObject.m_meshData.m_texCoords[3] = texCoords[3];

        rendererObject.m_meshData.m_indices[0] = 0;
        rendererObject.m_meshData.m_indices[1] = 1;
        rendererObject.m_meshData.m_indices[2] = 2;
        rendererObject.m_meshData.m_indices[3] = 2;
        rendererObject.m_meshData.m_indices[4] = 1;
        rendererObject.m_meshData.m_indices[5] = 3;

        rendererObject.m_gameObject.transform.localPosition = characterScreenPosition;
        rendererObject.UpdateMesh();

        // The icon quad is 0.66 times the bubble's size, 0.05 nearer on z and 0.07 higher. It is
        // skipped when no icon object is passed, as for procedure bubbles, or when iconID is
        // negative.
        if (rendererIconObject != null && iconID > -1)
        {
            Vector2[] iconTexCoords = TileTextureHelper.GetIconTextureCooridnates32x80(iconID);
            Vector3 iconCharacterScreenPosition = IsometricUtils.WorldToIsometric(new Vector3(worldPosition.m_x, worldPosition.m_y, zOffset - 0.05f));
            iconCharacterScreenPosition.x += offset.m_x * 2f;
            iconCharacterScreenPosition.y += offset.m_y * 2f + 0.07f;

            rendererIconObject.m_meshData.m_vertices[0] = (-Vector3.right + Vector3.up) * scale * 0.66f;
            rendererIconObject.m_meshData.m_vertices[1] = (Vector3.right + Vector3.up) * scale * 0.66f;
            rendererIconObject.m_meshData.m_vertices[2] = (-Vector3.right - Vector3.up) * scale * 0.66f;
            rendererIconObject.m_meshData.m_vertices[3] = (Vector3.right - Vector3.up) * scale * 0.66f;

            rendererIconObject.m_meshData.m_texCoords[0] = iconTexCoords[0];
            rendererIconObject.m_meshData.m_texCoords[1] = iconTexCoords[1];
            rendererIconObject.m_meshData.m_texCoords[2] = iconTexCoords[2];
            rendererIconObject.m_meshData.m_texCoords[3] = iconTexCoords[3];

            rendererIconObject.m_meshData.m_indices[0] = 0;
            rendererIconObject.m_meshData.m_indices[1] = 1;
            rendererIconObject.m_meshData.m_indices[2] = 2;
            rendererIconObject.m_meshData.m_indices[3] = 2;
            rendererIconObject.m_meshData.m_indices[4] = 1;
            rendererIconObject.m_meshData.m_indices[5] = 3;

            // Tints the icon's material dark gray through the shader's _TintColor property.
            rendererIconObject.m_gameObject.GetComponent<Renderer>().material.SetColor("_TintColor", UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY);
            rendererIconObject.m_gameObject.transform.localPosition = iconCharacterScreenPosition;
            rendererIconObject.UpdateMesh();
        }
    }

    /// <summary>
    /// Debug lines keyed by entity. They are created on demand and only deactivated afterwards;
    /// Destroy is the only place they are removed.
    /// </summary>
    private readonly Dictionary<Entity, GameObject> m_DEBUG_connectionHighlights = new Dictionary<Entity, GameObject>();
    /// <summary>
    /// Draws a line from the character to its current patient. The colour is fixed at creation:
    /// cyan for doctors, magenta for nurses and yellow otherwise.
    /// </summary>
    private void DEBUG_HighlightUser(Entity character)
    {
        if (!m_DEBUG_connectionHighlights.ContainsKey(character))
        {
            var g = new GameObject("DEBUG_TileObjectUserHighlight");
            g.AddComponent<LineRenderer>();
            var renderer = g.GetComponent<LineRenderer>();
            renderer.material = new Material(Shader.Find("Particles/Alpha Blended Premultiply"));
            var c = (character.GetComponent<BehaviorDoctor>() != null) ? Color.cyan : ((character.GetComponent<BehaviorNurse>() != null) ? Color.magenta : Color.yellow);
            renderer.startColor = c;
            renderer.endColor = c;
            renderer.startWidth = 0.05f;
            renderer.endWidth = 0.05f;

            m_DEBUG_connectionHighlights[character] = g;
        }

        var lineRendererObject = m_DEBUG_connectionHighlights[character];
        lineRendererObject.transform.position = IsometricUtils.WorldToIsometric(character.GetComponent<WalkComponent>().m_state.m_currentPosition);
        // Stays at the origin when no behavior has a patient.
        var targetPosition = Vector2f.ZERO_VECTOR;

        // When several behaviors have a patient, the later checks overwrite the target, so lab
        // specialist wins over nurse, and nurse over doctor.
        if (character.GetComponent<BehaviorDoctor>() != null && character.GetComponent<BehaviorDoctor>().CurrentPatient != null)
        {
            lineRendererObject.SetActive(!(character.GetComponent<BehaviorDoctor>().CurrentPatient == null));
            targetPosition = character.GetComponent<BehaviorDoctor>().CurrentPatient.GetComponent<WalkComponent>().m_state.m_currentPosition;
        }
        if (character.GetComponent<BehaviorNurse>() != null && character.GetComponent<BehaviorNurse>().CurrentPatient != null)
        {
            lineRendererObject.SetActive(!(character.GetComponent<BehaviorNurse>().CurrentPatient == null));
            targetPosition = character.GetComponent<BehaviorNurse>().CurrentPatient.GetComponent<WalkComponent>().m_state.m_currentPosition;
        }
        if (character.GetComponent<BehaviorLabSpecialist>() != null && character.GetComponent<BehaviorLabSpecialist>().CurrentPatient != null)
        {
            lineRendererObject.SetActive(!(character.GetComponent<BehaviorLabSpecialist>().CurrentPatient == null));
            targetPosition = character.GetComponent<BehaviorLabSpecialist>().CurrentPatient.GetComponent<WalkComponent>().m_state.m_currentPosition;
        }

        var lineRenderer = lineRendererObject.GetComponent<LineRenderer>();
        lineRenderer.SetPosition(0, IsometricUtils.WorldToIsometric(character.GetComponent<WalkComponent>().m_state.m_currentPosition));
        lineRenderer.SetPosition(1, IsometricUtils.WorldToIsometric(targetPosition));
    }

    /// <summary>
    /// Only deactivates the line; the object is kept for reuse.
    /// </summary>
    private void DEBUG_UnhighlightUser(Entity character)
    {
        if (m_DEBUG_connectionHighlights.ContainsKey(character))
        {
            m_DEBUG_connectionHighlights[character].SetActive(false);
        }

    }

    /// <summary>
    /// RGB tints passed as the highlight vector: cyan for characters under a procedure, light red
    /// for a hired preview on an invalid tile.
    /// </summary>
    private static readonly Vector3 sm_procedureHighlightColor = new Vector3(0.0f, 1.0f, 1.0f);
    private static readonly Vector3 sm_validationHighlightColor = new Vector3(1.0f, 0.5f, 0.5f);

    /// <summary>
    /// Places a bubble with the patient's portrait over the procedure's equipment. It returns
    /// without changes when the patient has no portrait slot or texture. The bubble is created once
    /// under the scene folder and repositioned on every call; the portrait quad is created once as
    /// the bubble's child.
    /// </summary>
    public void CreateLabProcedurePortraitBubble(LabProcedure labProcedure)
    {
        var patient = labProcedure.m_state.m_patient.GetEntity();

        if (PortraitManager.Instance.GetSlot(patient) == null)
        {
            return;
        }

        var portrait = PortraitManager.Instance.GetSlot(patient).m_portraitTexture;

        if (portrait == null)
        {
            return;
        }

        // Half-extent for the portrait quad. With the 1.25 vertical factor it yields a 0.5 by
        // 0.625 quad.
        var scale = 0.25f;

        var usedEquipment = labProcedure.m_state.m_usedEquipment.GetEntity();
        PortraitBubble portraitBubble;
        if (!m_labProcedureBubbles.ContainsKey(labProcedure))
        {
            portraitBubble = new PortraitBubble();
            m_labProcedureBubbles[labProcedure] = portraitBubble;
        }
        else
        {
            portraitBubble = m_labProcedureBubbles[labProcedure];
        }

        if (portraitBubble.m_bubble == null)
        {
            portraitBubble.m_bubble = new RendererObject(
                patient.Name + "bubble",
                "Materials/bubbles",
                "Textures/speech_bubbles.png",
                1,
                m_sceneCharactersFolder);
        }

        var uvOffset = new Vector2f(usedEquipment.m_state.m_position);
        var offset = new Vector2f(0f, 0.9f);
        const float zOffset = -0.5f;
        // The bubble is placed from the equipment's tile with texture index 254, no icon object,
        // scale 0.65, a doubled y offset of 1.8 and z -0.5.
        UpdateSpeechBubble(uvOffset, 254, -1, offset, zOffset, portraitBubble.m_bubble, null, 0.65f);

        if (portraitBubble.m_portrait == null)
        {
            portraitBubble.m_portrait = new RendererObject(
                patient.Name + "portrait",
                "Materials/bubbles",
                "Textures/speech_bubbles.png",
                1,
                portraitBubble.m_bubble.m_gameObject);

            var vertices = portraitBubble.m_portrait.m_meshData.m_vertices;
            var texCoords = portraitBubble.m_portrait.m_meshData.m_texCoords;
            var texCoordsLightmap = portraitBubble.m_portrait.m_meshData.m_texCoordsLightmap;
            var indices = portraitBubble.m_portrait.m_meshData.m_indices;

            // Texture coordinates cover the whole portrait texture, in the same corner order as
            // the vertices.
            texCoords[0] = Vector2.up;
            texCoords[1] = Vector2.one;
            texCoords[2] = Vector2.zero;
            texCoords[3] = Vector2.right;

            vertices[0] = (-Vector3.right + Vector3.up * 1.25f) * scale;
            vertices[1] = (Vector3.right + Vector3.up * 1.25f) * scale;
            vertices[2] = (-Vector3.right - Vector3.up * 1.25f) * scale;
            vertices[3] = (Vector3.right - Vector3.up * 1.25f) * scale;

            // All four lightmap coordinates come from the equipment position divided by 64. They
            // are set only here, at creation, from the position at that time.
            for (var i = 0; i < 4; i++)
            {
                texCoordsLightmap[i] = new Vector2(uvOffset.m_x / 64.0f, uvOffset.m_y / 64.0f);
            }

            indices[0] = 0;
            indices[1] = 1;
            indices[2] = 2;
            indices[3] = 2;
            indices[4] = 1;
            indices[5] = 3;

            portraitBubble.m_portrait.UpdateMesh();

            // The material's _MainTex is swapped to the portrait texture. The local position is
            // relative to the bubble object.
            portraitBubble.m_portrait.m_gameObject.GetComponent<Renderer>().material.SetTexture("_MainTex", portrait);
            portraitBubble.m_portrait.m_gameObject.transform.localPosition = new Vector3(0, 0.175f, -0.25f);
        }
    }
}
