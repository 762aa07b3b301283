/*
 * Renders one character's face to a texture offscreen. The constructor creates a render texture, a
 * camera that targets it, and portrait geometry built from the character's gender, facial
 * features, colours and perks. A shared counter shifts each new slot 2 units further left. Update
 * must then run on two frames: the first only advances the state, and the second copies the render
 * into a Texture2D and frees the camera, render texture and geometry. GetTexture returns the
 * render texture until that copy and the Texture2D after it, while Destroy frees whatever remains.
 */
using UnityEngine;
using Solrelix;
using GLib;

public class PortraitSlot
{
	public static readonly float PORTRAIT_POSITON = -200.0f;
	public static readonly float PORTRAIT_SPACING = 2.0f;

	public EntityIDPointer<Entity> m_character;
	public AnimModelInstance m_animModelInstance;

	public static int sm_portraitCounter = 0;

	private enum PortraitSlotState
	{
		INITIALIZED = 0,
		RENDERING = 1,
		RENDERED = 2
	}
	RenderTexture m_portraitRenderTexture;
	public Texture2D m_portraitTexture;
	public Vector3 m_position;
	RendererObject m_rendererObject;
	public GameObject m_portraitCamera;
	public Vector2i m_size;
	public bool m_hidden = false;
	PortraitSlotState m_state;

	public PortraitSlot(GameObject cameraPrefab, GameObject parent, Vector2i size, Entity character)
	{
		m_size = size;
		m_state = PortraitSlotState.INITIALIZED;
		m_character = character;
		// Slot n sits at x = -200 - 2n, and the camera shares that x at z -20. For example, the
		// third slot (counter 2) sits at x -204.
		m_position = new Vector3(PORTRAIT_POSITON - (sm_portraitCounter * PORTRAIT_SPACING), 0, 0);
		m_portraitRenderTexture = new RenderTexture(m_size.m_x, m_size.m_y, 16, RenderTextureFormat.ARGB32);
		m_portraitRenderTexture.name = "PortraitRenderTexture" + character.Name;
		m_portraitCamera = GameObject.Instantiate(cameraPrefab);
		m_portraitCamera.transform.SetParent(parent.transform);
		m_portraitCamera.transform.position = new Vector3(PORTRAIT_POSITON - (PORTRAIT_SPACING * sm_portraitCounter), 0, -20);
		m_portraitCamera.GetComponent<Camera>().targetTexture = m_portraitRenderTexture;
		m_portraitCamera.name = "PortraitCamera" + character.Name;

		// Any gender ID other than GENDER_MALE gets the female model.
		m_animModelInstance = new AnimModelInstance(StreamingAssetManager.GetInstance().GetAnimModel(character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_gender.Entry.DatabaseID.ToString() == "GENDER_MALE" ? "male_portrait_model.xml" : "female_portrait_model.xml"), null);
		Texture texture = StreamingAssetManager.GetInstance().GetTexture("AnimatedModels/Textures/" + m_animModelInstance.m_animModel.m_textureFilename);
		AnimModelComponent component = character.GetComponent<AnimModelComponent>();

		m_rendererObject = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.PORTRAIT, "PortraitGeometry" + character.Name, texture, parent, null);
		m_rendererObject.m_gameObject.transform.position = m_position;
		m_rendererObject.m_gameObject.transform.SetParent(parent.transform);

		//Animation and offsets
		m_animModelInstance.resetSliceOffsets();

		// Slice offsets are reset first, and then each facial feature writes its own; features
		// with no entry are skipped inside SetOffsets.
		SetOffsets(component.m_state.m_face.m_hair.Entry, m_animModelInstance);
		SetOffsets(component.m_state.m_face.m_beard.Entry, m_animModelInstance);
		SetOffsets(component.m_state.m_face.m_wrinkles.Entry, m_animModelInstance);

		//Pirate has no eyes, thus there is no point in rendering them, especially if they are transparent..
		if (character.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PIRATE"))
		{
			// Glasses offsets are skipped on this path as well.
			m_animModelInstance.setSliceOffset("eyes", new Vector2f(5.0f, 0.0f));
		}
		else
		{
			SetOffsets(component.m_state.m_face.m_eyes.Entry, m_animModelInstance);
			SetOffsets(component.m_state.m_face.m_glasses.Entry, m_animModelInstance);
		}
		
		m_animModelInstance.update(null);



		AnimatedModelRenderer.Instance.CreateGeometry(true, m_animModelInstance, m_rendererObject, 1.0f, 30.0f, character.GetComponent<AnimModelComponent>().m_state.m_colorHair, character.GetComponent<AnimModelComponent>().m_state.m_colorSkin, character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesCoat, character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesTop, character.GetComponent<AnimModelComponent>().m_state.m_clothes.m_colorClothesPants, Vector3.one, 1.0f, false, null, Vector2.zero, AnimatedModelRendererFilter.ALL, true);

		// The counter only grows here, so a freed slot does not give its position back.
		sm_portraitCounter++;
	}

	static void SetOffsets(GameDBFacialFeature feature, AnimModelInstance animModelInstance)
	{
		if (feature != null)
		{
			foreach (GameDBTextureOffset offset in feature.TextureOffsets)
			{
				// Each texture offset sets the named slice's x offset to its TextureID, with y
				// kept at 0.
				animModelInstance.setSliceOffset(offset.SliceID, new GLib.Vector2f((float)offset.TextureID, 0.0f));
			}
		}
	}

	public Texture GetTexture()
	{
		Texture texture;
		
		// The render texture exists only until readback, so its presence separates the two phases.
		if(m_portraitRenderTexture != null)
		{
			texture = m_portraitRenderTexture;
		}
		else
		{
			texture = m_portraitTexture;
		}

		return texture;
	}

	public void Destroy()
	{
		// The null checks let this run either before or after Update has released its objects.
		if(m_portraitCamera != null)
		{
			GameObject.DestroyImmediate(m_portraitCamera);
		}
		if(m_portraitTexture != null)
		{
			GameObject.DestroyImmediate(m_portraitTexture);
		}
		if(m_portraitRenderTexture != null)
		{
			GameObject.DestroyImmediate(m_portraitRenderTexture);
		}
		if(m_rendererObject != null)
		{
			m_rendererObject.Destroy();
			m_rendererObject = null;
		}
	}

	public void Update()
	{
		switch (m_state)
		{
			case PortraitSlotState.INITIALIZED:
				// The first tick does no readback, which leaves one frame for the camera to draw
				// into its target.
				m_state = PortraitSlotState.RENDERING;
				break;
			case PortraitSlotState.RENDERING:
				// A mipmapped ARGB32 copy of the same size; it is the only resource kept after
				// this step.
				m_portraitTexture = new Texture2D(m_size.m_x, m_size.m_y, TextureFormat.ARGB32, true);
				// ReadPixels looks at the active RenderTexture.
				RenderTexture.active = m_portraitRenderTexture;
				m_portraitTexture.ReadPixels(new Rect(0, 0, m_size.m_x, m_size.m_y), 0, 0);
				m_portraitTexture.Apply();

				// Clears the active target and then releases everything except the Texture2D. In
				// the RENDERED state, later ticks do nothing.
				RenderTexture.active = null;
				GameObject.DestroyImmediate(m_portraitCamera);
				m_portraitCamera = null;
				GameObject.DestroyImmediate(m_portraitRenderTexture);
				m_portraitRenderTexture = null;
				m_rendererObject.Destroy();
				m_rendererObject = null;
				m_state = PortraitSlotState.RENDERED;
				break;
		}
	}
}
