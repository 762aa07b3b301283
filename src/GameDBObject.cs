using System;
using System.Xml.Serialization;
using GLib;

/// <summary>
/// Object type definition read from XML; properties have private setters so only deserialization
/// and OnPostLoad fill them.
/// </summary>
[XmlRoot]
public class GameDBObject : DatabaseEntry
{
	/// <summary>
	/// Not read from XML; OnPostLoad derives it from the per-direction frame counts.
	/// </summary>
	[XmlIgnore]
	public bool m_animated;

	/// <summary>
	/// The back-texture IDs default to -1 so an entry that omits them keeps -1 rather than 0, which
	/// is a usable index.
	/// </summary>
	public GameDBObject()
	{
		TextureIDBackNW = -1;
		TextureIDBackNE = -1;
		TextureIDBackSE = -1;
		TextureIDBackSW = -1;
	}

	[XmlElement]
	public string AbbreviationLocID { get; private set; }

	[XmlElement]
	public string Texture { get; private set; }

	[XmlElement]
	public TextureAtlasLayout TextureAtlasLayout { get; private set; }

	[XmlElement]
	public SpriteShape SpriteShape { get; private set; }

	[XmlElement]
	public int TextureIDNW { get; private set; }

	[XmlElement]
	public int TextureIDNE { get; private set; }

	[XmlElement]
	public int TextureIDSE { get; private set; }

	[XmlElement]
	public int TextureIDSW { get; private set; }

	[XmlElement]
	public int TextureIDBackNW { get; private set; }

	[XmlElement]
	public int TextureIDBackNE { get; private set; }

	[XmlElement]
	public int TextureIDBackSE { get; private set; }

	[XmlElement]
	public int TextureIDBackSW { get; private set; }

	[XmlElement]
	public int IconIndex { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBAnimatedModel8DirController> GameDBAnimatedModel8DirControllerRef { get; private set; }

	[XmlElement]
	public ObjectPlacement Placement { get; private set; }

	[XmlElement]
	public bool PlacedToEdge { get; private set; }

	[XmlElement]
	public bool AttachedToWall { get; private set; }

	[XmlElement]
	public bool AttachedToCeiling { get; private set; }

	[XmlElement]
	public bool NonBlocking { get; private set; }

	[XmlElement]
	public bool NotInteractable { get; private set; }

	[XmlElement]
	public float HeightOffset { get; private set; }

	[XmlElement]
	public GameDBAttachmentSlot AttachmentSlot { get; private set; }

	[XmlArray("ConnectedSlots")]
	[XmlArrayItem("ConnectedSlot")]
	public GameDBConnectedSlot[] ConnectedSlots { get; private set; }

	[XmlArray("RequiredObjectsInRoom")]
	[XmlArrayItem("RequiredObject")]
	public GameDBRequiredObject[] RequiredObjectsInRoom { get; private set; }

	[XmlElement]
	public bool AttachedToObject { get; private set; }

	[XmlElement]
	public bool PartOfCompositeObject { get; private set; }

	[XmlElement]
	public bool AllowsObjectsOnWallsAbove { get; private set; }

	[XmlElement]
	public bool BlockedAboveOtherObjects { get; private set; }

	[XmlArray("AccessPositions")]
	[XmlArrayItem("AccessPosition")]
	public Vector2i[] AccessPositions { get; private set; }

	[XmlElement]
	public bool AccessPositionsHaveToBeFree { get; private set; }

	[XmlElement]
	public string UseDirection { get; private set; }

	[XmlElement]
	public float UseOffsetXNW { get; private set; }

	[XmlElement]
	public float UseOffsetYNW { get; private set; }

	[XmlElement]
	public float UseOffsetXNE { get; private set; }

	[XmlElement]
	public float UseOffsetYNE { get; private set; }

	[XmlElement]
	public float UseOffsetXSE { get; private set; }

	[XmlElement]
	public float UseOffsetYSE { get; private set; }

	[XmlElement]
	public float UseOffsetXSW { get; private set; }

	[XmlElement]
	public float UseOffsetYSW { get; private set; }

	[XmlElement]
	public string AttachedCharacterDirection { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetXNW { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetYNW { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetXNE { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetYNE { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetXSE { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetYSE { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetXSW { get; private set; }

	[XmlElement]
	public float AttachedCharacterOffsetYSW { get; private set; }

	[XmlElement]
	public Direction AttachedToCharacterDirection { get; private set; }

	[XmlElement]
	public float AttachedToCharacterOffsetX { get; private set; }

	[XmlElement]
	public float AttachedToCharacterOffsetY { get; private set; }

	[XmlArray("UseAnimationsStart")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseStartAnimations { get; private set; }

	[XmlArray("UseAnimations")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseAnimations { get; private set; }

	[XmlArray("UseAnimationsEnd")]
	[XmlArrayItem("Animation")]
	public string[] DefaultUseEndAnimations { get; private set; }

	[XmlElement]
	public AnimationSetup AnimationSetupSitting { get; private set; }

	[XmlElement]
	public string CallbackMessageName { get; private set; }

	[XmlArray("Tags")]
	[XmlArrayItem("Tag")]
	public string[] Tags { get; private set; }

	[XmlElement]
	public int AnimationFramesNW { get; private set; }

	[XmlElement]
	public int AnimationFramesNE { get; private set; }

	[XmlElement]
	public int AnimationFramesSE { get; private set; }

	[XmlElement]
	public int AnimationFramesSW { get; private set; }

	[XmlElement]
	public bool AnimationOnlyForceFrame { get; private set; }

	[XmlElement]
	public bool RequiresMaintenance { get; private set; }

	[XmlElement]
	public int Durability { get; private set; }

	[XmlElement]
	public int LightLevelRed { get; private set; }

	[XmlElement]
	public int LightLevelGreen { get; private set; }

	[XmlElement]
	public int LightLevelBlue { get; private set; }

	[XmlElement]
	public int LightRange { get; private set; }

	[XmlElement]
	public bool LightIsDirectional { get; private set; }

	[XmlElement]
	public bool LightAutomatic { get; private set; }

	[XmlElement]
	public int Cost { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseStartRef { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseLoopRef { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBSoundEvent> SoundEventUseEndRef { get; private set; }

	[XmlElement]
	public DatabaseEntryRef<GameDBColorSet> ColorSetRef { get; private set; }

	[XmlElement]
	public bool IsWall { get; private set; }

	[XmlElement]
	public bool NeverChunked { get; private set; }

	[XmlElement]
	public bool Sliding { get; private set; }

	[XmlElement]
	public float Scale { get; private set; }

	[XmlElement]
	public int MinWallDistance { get; private set; }

	[XmlElement]
	public int LensflareID { get; private set; }

	[XmlElement]
	public float LensflareHeightOffset { get; private set; }

	[XmlElement]
	public float OffsetZNW { get; private set; }

	[XmlElement]
	public float OffsetZNE { get; private set; }

	[XmlElement]
	public float OffsetZSE { get; private set; }

	[XmlElement]
	public float OffsetZSW { get; private set; }

	/// <summary>
	/// Returns false when the entry has no Tags element; matching is exact and case-sensitive.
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
	/// Returns false when this object has no tags; a null tags argument throws once Tags is
	/// non-null.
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
	/// Any positive channel counts; LightRange is not checked here.
	/// </summary>
	public bool HasLight()
	{
		return LightLevelBlue > 0 || LightLevelGreen > 0 || LightLevelRed > 0;
	}

	/// <summary>
	/// Runs after deserialization, so derived values see every loaded field.
	/// </summary>
	protected override void OnPostLoad()
	{
		base.OnPostLoad();
		// Missing use offsets are rotated from NW by 90-degree steps. NW (2, 1) gives NE (-1, 2),
		// SE (-2, -1) and SW (1, -2).
		if (UseOffsetXNE == 0f && UseOffsetYNE == 0f && (UseOffsetXNW != 0f || UseOffsetYNW != 0f))
		{
			// A direction counts as missing only when both of its components are exactly zero, so
			// an explicit (0, 0) offset is overwritten too.
			UseOffsetXNE = 0f - UseOffsetYNW;
			UseOffsetYNE = UseOffsetXNW;
		}
		if (UseOffsetXSE == 0f && UseOffsetYSE == 0f && (UseOffsetXNW != 0f || UseOffsetYNW != 0f))
		{
			UseOffsetXSE = 0f - UseOffsetXNW;
			UseOffsetYSE = 0f - UseOffsetYNW;
		}
		if (UseOffsetXSW == 0f && UseOffsetYSW == 0f && (UseOffsetXNW != 0f || UseOffsetYNW != 0f))
		{
			UseOffsetXSW = UseOffsetYNW;
			UseOffsetYSW = 0f - UseOffsetXNW;
		}
		// Two or more frames in any single direction marks the object animated; one frame is
		// treated as static.
		m_animated = AnimationFramesNE >= 2 || AnimationFramesNW >= 2 || AnimationFramesSE >= 2 || AnimationFramesSW >= 2;
	}

	/// <summary>
	/// True when the candidate carries at least one tag allowed by this object's slot; false when
	/// this object has no slot.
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
	/// Zero, the value of an omitted Scale element, and negative values fall back to 1.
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
