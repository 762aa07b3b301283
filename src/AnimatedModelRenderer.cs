/*
 * Builds a flat character mesh from an animation model's sorted slice geometries. Each slice
 * becomes one textured quad of four vertices and six indices in a MeshData buffer sized for
 * MAX_SLICES quads. InitInstance must run before CreateRendererObject or CreateGeometry, since
 * both read the three materials that Init loads through the static instance. The two
 * component-based CreateGeometry overloads take the current model instance and scale from an
 * AnimModelComponent and pass them to the full overload. That overload fills the vertices, texture
 * and lightmap coordinates and indices, uploads the mesh, and then sets the texture, the lightmap,
 * five recolour slots and a tint on the renderer's material.
 */
using UnityEngine;
using System;

public class AnimatedModelRenderer
{
    /// <summary>
    /// Set by InitInstance; the static methods and CreateGeometry read the materials through it, so
    /// they fail until it exists.
    /// </summary>
    public static AnimatedModelRenderer sm_instance;
    /// <summary>
    /// Character material; CreateGeometry also attaches it when a non-portrait object has no
    /// MeshRenderer.
    /// </summary>
    private Material m_material;
    private Material m_materialPortrait;
    private Material m_materialObjects;

    private const float zOrder = 0.0f;
    /// <summary>
    /// Quad budget per mesh: CreateGeometry writes indices for all MAX_SLICES quads, six each, so
    /// 32 slices means 192 index entries and 128 vertices.
    /// </summary>
    private const int MAX_SLICES = 32;

    public AnimatedModelRenderer()
    {

    }

    /// <summary>
    /// Creates the singleton and loads its materials; call this once before any static use.
    /// </summary>
    public static void InitInstance()
    {
        sm_instance = new AnimatedModelRenderer();
        sm_instance.Init();
    }

    public static AnimatedModelRenderer Instance
    {
        get
        {
            return sm_instance;
        }
    }

    public void Init()
    {
        m_material = Resources.Load("Materials/character_animated", typeof(Material)) as Material;
        m_materialPortrait = Resources.Load("Materials/character_portrait", typeof(Material)) as Material;
        m_materialObjects = Resources.Load("Materials/objects", typeof(Material)) as Material;

        // InitInstance assigns sm_instance before calling Init, so this only matters when Init
        // runs on another instance while no singleton exists yet.
        if (sm_instance == null)
        {
            sm_instance = this;
        }
    }

    /// <summary>
    /// PORTRAIT gets the portrait material, CHARACTER the animated one, and any other type the
    /// objects material; OBJECT is also passed separately as a flag, and the mesh is sized for
    /// MAX_SLICES quads.
    /// </summary>
    public static RendererObject CreateRendererObject(AnimatedModelType type, string name, Texture texture, GameObject parent, Texture2D lightMap2D)
    {
        RendererObject m_object = new RendererObject(name, type == AnimatedModelType.PORTRAIT ? sm_instance.m_materialPortrait :
            type == AnimatedModelType.CHARACTER ? sm_instance.m_material : sm_instance.m_materialObjects, texture, MAX_SLICES, false, type == AnimatedModelType.OBJECT, parent, lightMap2D);

        return m_object;
    }

    /// <summary>
    /// Takes the component's stored hair, skin and clothes colours and its dirty flag, then clears
    /// that flag once the geometry and material are updated.
    /// </summary>
    public void CreateGeometry(bool portrait, Solrelix.AnimModelComponent animModelComponent, RendererObject rendererObject, float scale, Vector3 colorTint, float opacity, bool mirrored, Texture2D lightMapTexture,
        Vector2 lightMapCoords, AnimatedModelRendererFilter filter)
    {
        GLib.AnimModelInstance instance = animModelComponent.GetCurrentAnimModelInstance();
        CreateGeometry(portrait, instance, rendererObject, scale, animModelComponent.GetScale(), animModelComponent.m_state.m_colorHair, animModelComponent.m_state.m_colorSkin, animModelComponent.m_state.m_clothes.m_colorClothesCoat,
            animModelComponent.m_state.m_clothes.m_colorClothesTop, animModelComponent.m_state.m_clothes.m_colorClothesPants, colorTint, opacity, mirrored, lightMapTexture, lightMapCoords, filter, animModelComponent.m_colorsDirty);
        animModelComponent.m_colorsDirty = false;
    }

    /// <summary>
    /// Applies one colour to all five recolour slots and passes false for the forced colour update.
    /// </summary>
    public void CreateGeometry(bool portrait, Solrelix.AnimModelComponent animModelComponent, RendererObject rendererObject, float scale, Vector3 color, Vector3 colorTint, float opacity, bool mirrored, Texture2D lightMapTexture,
        Vector2 lightMapCoords, AnimatedModelRendererFilter filter)
    {
        GLib.AnimModelInstance instance = animModelComponent.GetCurrentAnimModelInstance();
        CreateGeometry(portrait, instance, rendererObject, scale, animModelComponent.GetScale(), color, color, color,
            color, color, colorTint, opacity, mirrored, lightMapTexture, lightMapCoords, filter, false);
    }

    /// <summary>
    /// Colours arrive as HSV and are converted to RGB for the material; scale is multiplied by
    /// modelScale first, so a scale of 2 with a model scale of 0.5 gives unscaled slice
    /// coordinates.
    /// </summary>
    public void CreateGeometry(bool portrait, GLib.AnimModelInstance animModelInstance, RendererObject rendererObject, float scale, float modelScale, Vector3 colorHairHSV, Vector3 colorSkinHSV,
        Vector3 colorClothesCoatHSV, Vector3 colorClothesTopHSV, Vector3 colorClothesPantsHSV, Vector3 colorTint, float opacity, bool mirrored, Texture2D lightMapTexture,
        Vector2 lightMapCoordsObject, AnimatedModelRendererFilter filter, bool forceColorUpdate)
    {
        MeshData meshData = rendererObject.m_meshData;

        // A mesh with fewer than MAX_SLICES quads cannot take the index writes below, so the
        // caller's object is grown to MAX_SLICES first.
        if (rendererObject.m_meshData.m_capacity < MAX_SLICES)
        {
            Debug.LogWarning("Added mesh for " + rendererObject.m_gameObject.name);
            rendererObject.Reserve(MAX_SLICES);
            meshData = rendererObject.m_meshData;
        }

        // Counts only the slices that pass the filter and serves as the write cursor: slice n
        // fills vertices 4n to 4n+3 and indices 6n to 6n+5.
        int numSlices = 0;

        scale *= modelScale;

        // Build geometry
        foreach (GLib.AnimModelSliceGeometry sliceGeometry in animModelInstance.m_sortedSliceGeometries)
        {
            // A slice with m_scaleX below -0.5 is flipped relative to the model, so its winding is
            // inverted once more; such a slice inside a mirrored model ends up with normal
            // winding.
            bool localMirrored = mirrored;
            if (sliceGeometry.m_scaleX < -0.5f)
            {
                localMirrored = !mirrored;
            }

            // Filters test the slice's parent bone against a fixed list: NO_LEGS and
            // NO_LEGS_HEAD_TO_CAMERA drop matching slices, while LEGS_ONLY and
            // LEGS_ONLY_HEAD_TO_CAMERA keep only matching ones. The head-to-camera lists leave out
            // the bottom bone and add the left hand and forearm.
            if (filter == AnimatedModelRendererFilter.NO_LEGS)
            {
                string[] excludelist = new string[]{"bottom", "left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot"};
                if (Array.IndexOf(excludelist, sliceGeometry.m_slice.m_parentBoneID) > -1)
                {
                    continue;
                }
            }
            else if (filter == AnimatedModelRendererFilter.LEGS_ONLY)
            {
                string[] excludelist = new string[]{"bottom", "left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot"};
                if (Array.IndexOf(excludelist, sliceGeometry.m_slice.m_parentBoneID) == -1)
                {
                    continue;
                }
            }
            else if (filter == AnimatedModelRendererFilter.LEGS_ONLY_HEAD_TO_CAMERA)
            {
                string[] excludelist = new string[]{"left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot", "left_hand", "left_forearm"};
                if (Array.IndexOf(excludelist, sliceGeometry.m_slice.m_parentBoneID) == -1)
                {
                    continue;
                }
            }
            else if (filter == AnimatedModelRendererFilter.NO_LEGS_HEAD_TO_CAMERA)
            {
                string[] excludelist = new string[]{"left_leg", "right_leg", "left_calf", "right_calf", "left_foot", "right_foot", "left_hand", "left_forearm"};
                if (Array.IndexOf(excludelist, sliceGeometry.m_slice.m_parentBoneID) > -1)
                {
                    continue;
                }
            }

            // Corners are ordered top-left, top-right, bottom-left, bottom-right; the right-hand u
            // and lower v come from the bottom-right texture corner.
            meshData.m_texCoords[numSlices * 4] = new Vector3(sliceGeometry.m_texCoordsTopLeft.m_x, sliceGeometry.m_texCoordsTopLeft.m_y, 0.0f);
            meshData.m_texCoords[numSlices * 4 + 1] = new Vector3(sliceGeometry.m_texCoordsBottomRight.m_x,
                sliceGeometry.m_texCoordsTopLeft.m_y, 0.0f);
            meshData.m_texCoords[numSlices * 4 + 2] = new Vector3(sliceGeometry.m_texCoordsTopLeft.m_x,
                sliceGeometry.m_texCoordsBottomRight.m_y, 0.0f);
            meshData.m_texCoords[numSlices * 4 + 3] = new Vector3(sliceGeometry.m_texCoordsBottomRight.m_x,
                sliceGeometry.m_texCoordsBottomRight.m_y, 0.0f);

            // All vertices get the same lightmap coordinate, so the whole model samples a single
            // lightmap point.
            for (int i = 0; i < 4; i++)
            {
                meshData.m_texCoordsLightmap[numSlices * 4 + i] = lightMapCoordsObject;
            }

            // Vertex colours are optional; when the array is present and long enough, each vertex
            // carries the raw hair HSV value (not RGB) with alpha fixed at 0.5.
            if (meshData.m_vertexColors != null && meshData.m_vertexColors.Length >= numSlices*4 + 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    meshData.m_vertexColors[numSlices * 4 + i] = new Color(colorHairHSV.x, colorHairHSV.y, colorHairHSV.z, 0.5f);
                }
            }

            // Mirroring negates x around the model origin and follows the model-wide flag, while
            // the winding below follows the per-slice flag.
            if (!mirrored)
            {
                meshData.m_vertices[numSlices * 4] = new Vector3(sliceGeometry.m_topLeft.m_x, sliceGeometry.m_topLeft.m_y, 0.0f) * scale;
                meshData.m_vertices[numSlices * 4 + 1] = new Vector3(sliceGeometry.m_topRight.m_x, sliceGeometry.m_topRight.m_y, 0.0f) * scale;
                meshData.m_vertices[numSlices * 4 + 2] = new Vector3(sliceGeometry.m_bottomLeft.m_x, sliceGeometry.m_bottomLeft.m_y, 0.0f) * scale;
                meshData.m_vertices[numSlices * 4 + 3] = new Vector3(sliceGeometry.m_bottomRight.m_x, sliceGeometry.m_bottomRight.m_y, 0.0f) * scale;
            }
            else
            {
                meshData.m_vertices[numSlices * 4] = new Vector3(-sliceGeometry.m_topLeft.m_x, sliceGeometry.m_topLeft.m_y, 0.0f) * scale;
                meshData.m_vertices[numSlices * 4 + 1] = new Vector3(-sliceGeometry.m_topRight.m_x, sliceGeometry.m_topRight.m_y, 0.0f) * scale;
                meshData.m_vertices[numSlices * 4 + 2] = new Vector3(-sliceGeometry.m_bottomLeft.m_x, sliceGeometry.m_bottomLeft.m_y, 0.0f) * scale;
                meshData.m_vertices[numSlices * 4 + 3] = new Vector3(-sliceGeometry.m_bottomRight.m_x, sliceGeometry.m_bottomRight.m_y, 0.0f) * scale;
            }

            // Two triangles, (0,1,2) and (2,1,3); the mirrored branch swaps corners 1 and 2 so the
            // front face is kept after x is negated. For example, slice 3 gives 12,14,13,13,14,15.
            if (!localMirrored)
            {
                meshData.m_indices[numSlices * 6] = numSlices * 4;
                meshData.m_indices[numSlices * 6 + 1] = numSlices * 4 + 1;
                meshData.m_indices[numSlices * 6 + 2] = numSlices * 4 + 2;
                meshData.m_indices[numSlices * 6 + 3] = numSlices * 4 + 2;
                meshData.m_indices[numSlices * 6 + 4] = numSlices * 4 + 1;
                meshData.m_indices[numSlices * 6 + 5] = numSlices * 4 + 3;
            }
            else
            {
                meshData.m_indices[numSlices * 6] = numSlices * 4;
                meshData.m_indices[numSlices * 6 + 1] = numSlices * 4 + 2;
                meshData.m_indices[numSlices * 6 + 2] = numSlices * 4 + 1;
                meshData.m_indices[numSlices * 6 + 3] = numSlices * 4 + 1;
                meshData.m_indices[numSlices * 6 + 4] = numSlices * 4 + 2;
                meshData.m_indices[numSlices * 6 + 5] = numSlices * 4 + 3;
            }

            numSlices++;
        }

        // Indices of unused quads are zeroed, which collapses them into degenerate triangles at
        // vertex 0 that draw nothing, so leftover vertices from an earlier, larger frame stay
        // hidden.
        for (int i = numSlices; i < MAX_SLICES; i++)
        {
            meshData.m_indices[i * 6] = 0;
            meshData.m_indices[i * 6 + 1] = 0;
            meshData.m_indices[i * 6 + 2] = 0;
            meshData.m_indices[i * 6 + 3] = 0;
            meshData.m_indices[i * 6 + 4] = 0;
            meshData.m_indices[i * 6 + 5] = 0;
        } 

        // The mesh is uploaded first; a renderer component is added afterwards if the object does
        // not have one.
        rendererObject.UpdateMesh();

        // Only the portrait or character material is chosen here, so an object-type renderer that
        // lacks a MeshRenderer gets the character material.
        if (rendererObject.m_gameObject.GetComponent<MeshRenderer>() == null)
        {
            rendererObject.m_gameObject.AddComponent<MeshRenderer>().material = portrait ? sm_instance.m_materialPortrait : sm_instance.m_material;
        }

        // Looks under AnimatedModels/Textures first, then under Textures; if both lookups miss,
        // the material's main texture is set to null.
        Texture texture = StreamingAssetManager.GetInstance().GetTexture("AnimatedModels/Textures/" + animModelInstance.m_animModel.m_textureFilename);
        if (texture == null)
        {
            texture = StreamingAssetManager.GetInstance().GetTexture("Textures/" + animModelInstance.m_animModel.m_textureFilename);
        }

        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.mainTexture = texture;
        rendererObject.m_gameObject.GetComponent<Renderer>().material.SetTexture("_LightMapTex", lightMapTexture);


        // Set color of animated model
        Vector3 colorClothesPants = GLib.MathUtils.ConvertHSVToRGB(colorClothesPantsHSV);
        // The HSV inputs become RGB here because the material colour slots expect RGB.
        Vector3 colorClothesTop = GLib.MathUtils.ConvertHSVToRGB(colorClothesTopHSV);
        Vector3 colorClothesCoat = GLib.MathUtils.ConvertHSVToRGB(colorClothesCoatHSV);
        Vector3 colorSkin = GLib.MathUtils.ConvertHSVToRGB(colorSkinHSV);
        Vector3 colorHair = GLib.MathUtils.ConvertHSVToRGB(colorHairHSV);

        // The five slots take the colours in the order pants, top, coat, skin, hair, as _ColorA
        // through _ColorE, each fully opaque.
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorA", new Color(colorClothesPants.x, colorClothesPants.y, colorClothesPants.z, 1.0f));
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorB", new Color(colorClothesTop.x, colorClothesTop.y, colorClothesTop.z, 1.0f));
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorC", new Color(colorClothesCoat.x, colorClothesCoat.y, colorClothesCoat.z, 1.0f));
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorD", new Color(colorSkin.x, colorSkin.y, colorSkin.z, 1.0f));
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorE", new Color(colorHair.x, colorHair.y, colorHair.z, 1.0f));

        rendererObject.m_colorsDirty = false;

        // Opacity travels in the tint's alpha channel, so one colour value carries both the tint
        // and the transparency.
        rendererObject.m_gameObject.GetComponent<MeshRenderer>().material.SetColor("_ColorTint", new Color(colorTint.x, colorTint.y, colorTint.z, opacity));
    }

}
