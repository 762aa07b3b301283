/*
 * Holds one placeable object type read from XML: texture IDs per facing, placement rules, use and
 * attachment offsets, animations, lighting, sounds and tags. OnPostLoad runs base loading first.
 * It then fills the NE, SE and SW use offsets that are left at zero by rotating the NW pair, and
 * stores in m_animated whether any facing has two or more frames. HasTag, HasAnyTag and
 * AcceptsAttachment match tag strings exactly. AcceptsAttachment checks this type's slot tags
 * against another type's Tags. GetScale and HasLight turn raw fields into usable values.
 */
using System;
using System.Xml.Serialization;
using GLib;

/// <summary>
/// Object type definition read from XML; deserialization and OnPostLoad fill its properties.
/// </summary>
[XmlRoot]
public class GameDBObject : DatabaseEntry
{
	/// <summary>
	/// Not serialized; only OnPostLoad sets it, so it reads false until that has run.
	/// </summary>
	[XmlIgnore]
	public bool m_animated;

	/// <summary>
	/// The back texture IDs start at -1, so entries that omit those elements keep -1 instead of 0;
	/// the front IDs read 0 when absent.
	/// </summary>
	public GameDBObject()
	{
		TextureIDBackNW = -1;
		TextureIDBackNE = -1;
		TextureIDBackSE = -1;
		TextureIDBackSW = -1;
	}

	[XmlElement]
	public string AbbreviationLocID { get; set; }

	[XmlElement]
	public string Texture { get; set; }

	[XmlElement]
	public TextureAtlasLayout TextureAtlasLayout { get; set; }

	[XmlElement]
	public SpriteShape SpriteShape { get; set; }

	[XmlElement]
	public int TextureIDNW { get; set; }

	[XmlElement]
	public int TextureIDNE { get; set; }

	[XmlElement]
	public int TextureIDSE { get; set; }

	[XmlElement]
	public int TextureIDSW { get; set; }

	[XmlElement]
	public int TextureIDBackNW { get; set; }

	[XmlElement]
	public int TextureIDBackNE { get; set; }

	[XmlElement]
	public int TextureIDBackSE { get; set; }

	[XmlElement]
	public int TextureIDBackSW { get; set; }

	[XmlElement]
	public int IconIndex { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAnimatedModel8DirController> GameDBAnimatedModel8DirControllerRef { get; set; }

	[XmlElement]
	public ObjectPlacement Placement { get; set; }

	[XmlElement]
	public bool PlacedToEdge { get; set; }

	[XmlElement]
	public bool AttachedToWall { get; set; }

	[XmlElement]
	public bool AttachedToCeiling { get; set; }

	[XmlElement]
	public bool NonBlocking { get; set; }

	[XmlElement]
	public bool NotInteractable { get; set; }

	[XmlElement]
	public float HeightOffset { get; set; }

	/// <summary>
	/// Null when the entry has no slot, and then AcceptsAttachment refuses every object.
	/// </summary>
	[XmlElement]
	public GameDBAttachmentSlot AttachmentSlot { get; set; }

	[XmlArray("ConnectedSlots")]
	[XmlArrayItem("ConnectedSlot")]
	public GameDBConnectedSlot[] ConnectedSlots { get; set; }

	[XmlArray("RequiredObjectsInRoom")]
	[XmlArrayItem("RequiredObject")]
	public GameDBRequiredObject[] RequiredObjectsInRoom { get; set; }

	[XmlElement]
	public bool AttachedToObject { get; set; }

	[XmlElement]
	public bool PartOfCompositeObject { get; set; }

	[XmlElement]
	public bool AllowsObjectsOnWallsAbove { get; set; }

	[XmlElement]
	public bool BlockedAboveOtherObjects { get; set; }

	[XmlArray("AccessPositions")]
	[XmlArrayItem("AccessPosition")]
	public Vector2i[] AccessPositions { get; set; }

	[XmlElement]
	public bool AccessPositionsHaveToBeFree { get; set; }

	[XmlElement]
	public string UseDirection { get; set; }

	/// <summary>
	/// The NW pair is the source that OnPostLoad rotates to fill any other use-offset pair left at
	/// (0, 0).
	/// </summary>
	[XmlElement]
	public float UseOffsetXNW { get; set; }

	[XmlElement]
	public float UseOffsetYNW { get; set; }

	[XmlElement]
	public float UseOffsetXNE { get; set; }

	[XmlElement]
	public float UseOffsetYNE { get; set; }

	[XmlElement]
	public float UseOffsetXSE { get; set; }

	[XmlElement]
	public float UseOffsetYSE { get; set; }

	[XmlElement]
	public float UseOffsetXSW { get; set; }

	[XmlElement]
	public float UseOffsetYSW { get; set; }

	[XmlElement]
	public string AttachedCharacterDirection { get; set; }

	/// <summary>
	/// These per-facing pairs are not derived from NW, so each facing must be set in the data.
	/// </summary>
	[XmlElement]
	public float AttachedCharacterOffsetXNW { get; set; }

	[XmlElement]
	public float AttachedCharacterOffsetYNW { get; set; }

	[XmlElement]
	public float AttachedCharacterOffsetXNE { get; set; }

	[XmlElement]
	public float AttachedCharacterOffsetYNE { get; set; }

	[XmlElement]
	public float AttachedCharacterOffsetXSE { get; set; }

	[XmlElement]
	public float AttachedCharacterOffsetYSE { get; set; }

	[XmlElement]
	public float AttachedCharacterOffsetXSW { get; set; }

	[XmlElement]
	public float AttachedCharacterOffsetYSW { get; set; }

	[XmlElement]
	public Direction AttachedToCharacterDirection { get; set; }

	[XmlElement]
	public float AttachedToCharacterOffsetX { get; set; }

	[XmlElement]
	public float AttachedToCharacterOffsetY { get; set; }

	[XmlArray("UseAnimationsStart")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseStartAnimations { get; set; }

	[XmlArray("UseAnimations")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseAnimations { get; set; }

	[XmlArray("UseAnimationsEnd")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseEndAnimations { get; set; }

	[XmlElement]
	public AnimationSetup AnimationSetupSitting { get; set; }

	[XmlElement]
	public string CallbackMessageName { get; set; }

	/// <summary>
	/// Null when the element is absent; HasTag and HasAnyTag then answer false.
	/// </summary>
	[XmlArray("Tags")]
	[XmlArrayItem("Tag")]
	public string[] Tags { get; set; }

	/// <summary>
	/// OnPostLoad sets m_animated when any of these four counts is 2 or more, e.g. NW 1, NE 4 gives
	/// true.
	/// </summary>
	[XmlElement]
	public int AnimationFramesNW { get; set; }

	[XmlElement]
	public int AnimationFramesNE { get; set; }

	[XmlElement]
	public int AnimationFramesSE { get; set; }

	[XmlElement]
	public int AnimationFramesSW { get; set; }

	[XmlElement]
	public bool AnimationOnlyForceFrame { get; set; }

	[XmlElement]
	public bool RequiresMaintenance { get; set; }

	[XmlElement]
	public int Durability { get; set; }

	/// <summary>
	/// HasLight checks only these three channels; LightRange and the light flags do not affect it.
	/// </summary>
	[XmlElement]
	public int LightLevelRed { get; set; }

	[XmlElement]
	public int LightLevelGreen { get; set; }

	[XmlElement]
	public int LightLevelBlue { get; set; }

	[XmlElement]
	public int LightRange { get; set; }

	[XmlElement]
	public bool LightIsDirectional { get; set; }

	[XmlElement]
	public bool LightAutomatic { get; set; }

	[XmlElement]
	public int Cost { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseStartRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseLoopRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseEndRef { get; set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; set; }

	[XmlElement]
	public bool IsWall { get; set; }

	[XmlElement]
	public bool NeverChunked { get; set; }

	[XmlElement]
	public bool Sliding { get; set; }

	/// <summary>
	/// Read through GetScale, which replaces 0 or a negative value, including an absent element,
	/// with 1.
	/// </summary>
	[XmlElement]
	public float Scale { get; set; }

	[XmlElement]
	public int MinWallDistance { get; set; }

	[XmlElement]
	public int LensflareID { get; set; }

	[XmlElement]
	public float LensflareHeightOffset { get; set; }

	[XmlElement]
	public float OffsetZNW { get; set; }

	[XmlElement]
	public float OffsetZNE { get; set; }

	[XmlElement]
	public float OffsetZSE { get; set; }

	[XmlElement]
	public float OffsetZSW { get; set; }

	/// <summary>
	/// Exact, case-sensitive match through Array.IndexOf with default string equality; a null Tags
	/// matches nothing.
	/// </summary>
	public bool HasTag(string tag)
	{
		if (Tags == null)
		{
			return false;
		}
		return Array.IndexOf(Tags, tag) > -1;
	}

	/// <summary>
	/// Returns false at once when Tags is null, before the argument is read; otherwise true on the
	/// first argument tag found, and false for an empty argument.
	/// </summary>
	public bool HasAnyTag(string[] tags)
	{
		if (Tags == null)
		{
			return false;
		}
		foreach (string tag in tags)
		{
			if (Array.IndexOf(Tags, tag) > -1)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when any channel is above zero, e.g. red 0, green 0, blue 5 gives true; negative levels
	/// count as no light.
	/// </summary>
	public bool HasLight()
	{
		return LightLevelBlue > 0 || LightLevelGreen > 0 || LightLevelRed > 0;
	}

	protected override void OnPostLoad()
	{
		base.OnPostLoad();
		// Each of NE, SE and SW is filled only when both of its components are 0 and NW is not (0,
		// 0), so explicit values are kept. NE is NW turned a quarter: NW (1, 2) gives NE (-2, 1).
		if (UseOffsetXNE == 0f && UseOffsetYNE == 0f && (UseOffsetXNW != 0f || UseOffsetYNW != 0f))
		{
			UseOffsetXNE = 0f - UseOffsetYNW;
			UseOffsetYNE = UseOffsetXNW;
		}
		// SE is NW negated: NW (1, 2) gives SE (-1, -2).
		if (UseOffsetXSE == 0f && UseOffsetYSE == 0f && (UseOffsetXNW != 0f || UseOffsetYNW != 0f))
		{
			UseOffsetXSE = 0f - UseOffsetXNW;
			UseOffsetYSE = 0f - UseOffsetYNW;
		}
		// SW is NW turned the other way: NW (1, 2) gives SW (2, -1). A facing meant to stay
		// exactly (0, 0) while NW is not gets overwritten here.
		if (UseOffsetXSW == 0f && UseOffsetYSW == 0f && (UseOffsetXNW != 0f || UseOffsetYNW != 0f))
		{
			UseOffsetXSW = UseOffsetYNW;
			UseOffsetYSW = 0f - UseOffsetXNW;
		}
		m_animated = AnimationFramesNE >= 2 || AnimationFramesNW >= 2 || AnimationFramesSE >= 2 || AnimationFramesSW >= 2;
	}

	/// <summary>
	/// Accepts when objectType carries any of the slot's allowed tags, checked through
	/// objectType.HasTag, so an objectType with null Tags is refused.
	/// </summary>
	public bool AcceptsAttachment(GameDBObject objectType)
	{
		if (AttachmentSlot == null)
		{
			return false;
		}
		string[] allowedTags = AttachmentSlot.AllowedTags;
		foreach (string tag in allowedTags)
		{
			if (objectType.HasTag(tag))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Examples: Scale 0 gives 1, -0.5 gives 1, 0.75 gives 0.75.
	/// </summary>
	public float GetScale()
	{
		if (Scale <= 0f)
		{
			return 1f;
		}
		return Scale;
	}
}
