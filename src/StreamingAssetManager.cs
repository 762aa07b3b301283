/*
 * Keeps one persistent manager that loads game assets from the streaming assets folder and from
 * Resources into dictionaries keyed by path. A load starts when m_loadRequested is set: Update
 * starts LoadAsync, which reads the database and collects paths into the to-load sets. It then
 * loads animations, animated models, prefabs, textures and audio in that order, and builds the
 * prefab sprites. Each stage fills sets that later stages read, so the order matters. IsReady
 * turns true only at the end, and ReloadTextures repeats just the texture stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using GLib;
using UnityEngine;
using Animation = GLib.Animation;
using Object = UnityEngine.Object;

/// <summary>
/// Assets are keyed by their path relative to the streaming assets folder, such as
/// Textures/prefabs/door.png, while sprites are keyed by the icon file name alone.
/// </summary>
public class StreamingAssetManager : MonoBehaviour
{
    /* --- ATTRIBUTES --- */
    private static StreamingAssetManager sm_instance;

    // Loaded assets to memory
    public Dictionary<string, Texture> m_textures;
    /// <summary>
    /// Keyed by a prefab's icon file name, not by its texture path; only CreatePrefabSprites fills
    /// it.
    /// </summary>
    public Dictionary<string, Sprite> m_sprites;
    public Dictionary<string, AnimModel> m_animModelsIngame;
    public Dictionary<string, Animation> m_animations;
    public Dictionary<string, AudioClip> m_audioClips;
    /// <summary>
    /// Holds the coroutine most recently started by Update or ReloadTextures; each start overwrites
    /// it.
    /// </summary>
    public Coroutine loaderCouroutine;

    // Asset file paths to load
    public HashSet<string> m_texturesToLoad;
    /// <summary>
    /// These HashSets drop duplicates, so a path that several database entries name is queued only
    /// once.
    /// </summary>
    public HashSet<string> m_audioClipsToLoad;
    /// <summary>
    /// The model and animation sets are emptied when their stage finishes; the texture and audio
    /// sets are kept and feed GetLoadingProgress.
    /// </summary>
    public HashSet<string> m_animatedModelsToLoad;
    public HashSet<string> m_animationsToLoad;

    // Prefabs
    public Object m_tooltipDefaultPrefab;
    public Object m_tooltipHeadingIconTextPrefab;
    public Object m_segmentItemSmallPrefab;
    public Object m_segmentItemMediumPrefab;
    public Object m_segmentItemMediumPercentagePrefab;
    public Object m_segmentItemLargePrefab;
    public Object m_segmentItemLargePercentagePrefab;
    public Object m_segmentItemSkillPrefab;
    public Object m_segmentItemPortraitDoctorPrefab;
    public Object m_segmentItemPortraitNursePrefab;
    public Object m_segmentItemObjectButtonNoText;
    /// <summary>
    /// This field and m_segmentPanelHeadingPrefab are typed GameObject and filled with an as cast,
    /// which gives null if the loaded object is not a GameObject.
    /// </summary>
    public GameObject m_segmentItemSmallIconTextTextPrefab;
    public Object m_segmentItemPortraitStarsLargePrefab;
    public Object m_segmentItemPortraitStarsMediumPrefab;
    public GameObject m_segmentPanelHeadingPrefab;
    public Object m_segmentPanelWithSeparatorPrefab;
    public Object m_segmentPanelNoSeparatorPrefab;
    public Object m_prefabCharacterLevelPanelDoctor;
    public Object m_prefabCharacterLevelPanelNurse;
    public Object m_prefabCharacterLevelPanelLabSpecialist;
    public Object m_prefabCharacterLevelPanelJanitor;
    public Object m_tableRowSeparator;
    public Object m_tableItemText;
    public Object m_tableItemIcon;
    public Object m_tableItemIconText;
    public Object m_tableItemIconTextMedium;
    public Object m_tableItemButtonText;
    public Object m_tableItemButtonPortrait;
    public Object m_tableItemStars;
    public Object m_tableItemLevelDoctor;
    public Object m_tableItemEmpty;
    public Object m_iconSimpleSmall;
    public Object m_textSmallWhite;

    // Morph targets
    public AnimModelPose m_morphBig;
    public AnimModelPose m_morphSkinny;

    // Status
    public bool m_loadRequested;
    public bool m_verbose;
    /// <summary>
    /// True once LoadAsync or ReloadTexturesCoroutine completes; ReloadTextures sets it false
    /// before it starts.
    /// </summary>
    private bool m_ready;
    /// <summary>
    /// False while LoadAudio runs, so audio readiness can be checked apart from IsReady.
    /// </summary>
    public bool m_audioReady;

    /* --- METHODS --- */
    public static StreamingAssetManager GetInstance()
    {
        // Returns null until some manager's Start has run.
        return sm_instance;
    }

    // Use this for initialization
    public void Start()
    {
        // Singleton instance handling
        if (sm_instance == null)
        {
            // The first manager whose Start runs becomes the instance.
            sm_instance = this;
        }
        else if (sm_instance != this)
        {
            // A second manager destroys its own object; Destroy takes effect at the end of the
            // frame, so the lines below still run on it.
            Destroy(gameObject);
        }

        // The manager survives scene loads, so a load can be requested and the scene then
        // switched.
        DontDestroyOnLoad(gameObject);

        // The collections are created here, so the loaders and getters must not run before Start.
        m_textures = new Dictionary<string, Texture>();
        m_sprites = new Dictionary<string, Sprite>();
        m_animModelsIngame = new Dictionary<string, AnimModel>();
        m_animations = new Dictionary<string, Animation>();
        m_audioClips = new Dictionary<string, AudioClip>();
        m_texturesToLoad = new HashSet<string>();
        m_audioClipsToLoad = new HashSet<string>();
        m_animatedModelsToLoad = new HashSet<string>();
        m_animationsToLoad = new HashSet<string>();
    }

    public void Update()
    {
        // The flag is cleared in the same frame, so one request starts one LoadAsync.
        if (m_loadRequested)
        {
            loaderCouroutine = StartCoroutine(LoadAsync());

            m_loadRequested = false;
        }
    }

    private void FillPrefabTexturesToLoad()
    {
        // Only prefabs with an icon file are queued. If the file is missing on disk, it is logged
        // and skipped, so GetLoadingProgress never counts it.
        foreach (var prefab in Database.Instance.GetEntries<GameDBPrefabObject>())
        {
            if (!string.IsNullOrEmpty(prefab.IconFile))
            {
                // For an icon door.png this gives Textures/prefabs/door.png, the same key that
                // CreatePrefabSprites looks up later.
                var texturePath = "Textures/prefabs/" + prefab.IconFile;
                var filePath = Path.Combine(Application.streamingAssetsPath, texturePath);
                if (!File.Exists(filePath))
                {
                    Debug.LogError("Texture " + texturePath + " doesn't exist!");
                    continue;
                }
                m_texturesToLoad.Add(texturePath);
            }
        }
    }

    /// <summary>
    /// Throws away every loaded texture and loads them again, e.g. after the low/high resolution
    /// switch. IsReady is false until the textures are loaded again and dependents are rebuilt.
    /// </summary>
    public void ReloadTextures()
    {
        m_ready = false;
        loaderCouroutine = StartCoroutine(ReloadTexturesCoroutine());
    }
    
    private IEnumerator ReloadTexturesCoroutine()
    {
        // Rebuilds the model texture paths from the loaded models; paths already in the set are
        // not duplicated.
        FillAnimModelTexturesToLoad();
        foreach (var texture in m_textures.Values)
        {
            // Destroying frees the texture memory. Clearing the dictionary afterwards makes
            // LoadTextures treat every path as unloaded and read it again under the current
            // low-res and compression settings.
            Destroy(texture);
        }
        m_textures.Clear();

        yield return LoadTextures();
        // These dependents rebuild from the new textures, so they must run only after LoadTextures
        // finishes.
        MapEditorController.sm_instance.UpdateAfterTextureReload();
        MapEditorUIController.Instance.Reload();
        IconManager.Instance.LateInit();
        SelectDepartmentIconPanelController.Instance.CreateButtons();
        m_ready = true;
    }

    public IEnumerator LoadAsync()
    {
        
        // Loading begins on the frame after Update starts the coroutine.
        yield return WaitOneFrame();
        // Assets tree/file structure is loaded first since it's considered critical for loading other things
        yield return LoadCoreData();
        // Animations and models come before textures because LoadAnimatedModels adds the model and
        // prefab icon texture paths that LoadTextures reads.
        yield return LoadAnimations();
        yield return LoadAnimatedModels();
        yield return LoadPrefabs();
        yield return LoadTextures();
        yield return LoadAudio();
        // Runs after LoadTextures because the sprites are cut from textures that are already
        // loaded.
        CreatePrefabSprites();
        m_ready = true;
        
    }

    private IEnumerator WaitOneFrame()
    {
        yield return null;
    }

    private IEnumerator LoadCoreData()
    {
        // Database files, statistics and achievements are read only if the database was not loaded
        // before.
        if (!Database.Instance.Loaded)
        {
            Database.Instance.ReadFiles(Application.streamingAssetsPath + "/Database/", false);
            PlayerStatistics.Instance.Load();
            AchievementManager.Instance.Load();
        }

        // A language is taken from the profile only when none is active; localized database data
        // is refreshed in either case.
        if (StringTable.GetInstance().GetCurrentLanguage() == null)
        {
            StringTable.GetInstance().SwitchLanguage(PlayerProfile.Instance.GetCurrentLanguage());
        }
        Database.Instance.UpdateLocalizedData();
        PlayerProfile.Instance.FillNotificationLevels();

        foreach (var asset in Database.Instance.GetEntries<GameDBAsset>())
        {
            // Any asset type other than the three listed throws ArgumentOutOfRangeException, which
            // ends the coroutine and leaves IsReady false.
            switch (asset.Type)
            {
                case AssetType.TEXTURE:
                case AssetType.TEXTURE_OBJECTS:
                    m_texturesToLoad.Add(asset.File);
                    break;
                case AssetType.ANIM_MODEL:
                    m_animatedModelsToLoad.Add(asset.File);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        // Every clip named by any sound event is queued; a clip used by several events is queued
        // once.
        foreach (var soundEvent in Database.Instance.GetEntries<GameDBSoundEvent>())
        {
            foreach (var audioClip in soundEvent.AudioClips)
            {
                m_audioClipsToLoad.Add(audioClip);
            }
        }

        // Queues the models and animations named by the 8-direction controllers.
        FillAnimModelsToLoad();
        
        m_morphBig = new AnimModelPose("AnimatedModels/AnimModels/Morphs/morph_big.xml");
        m_morphSkinny = new AnimModelPose("AnimatedModels/AnimModels/Morphs/morph_skinny.xml");
                
        yield return null;
    }

    public IEnumerator LoadTextures()
    {
        // Paths already in m_textures are skipped, so a later call loads only textures queued
        // since.
        foreach (var texturePath in m_texturesToLoad)
        {
            if (!m_textures.ContainsKey(texturePath))
            {
                var finalPath = "file://" + Path.Combine(Application.streamingAssetsPath, texturePath);
                var localFile = new WWW(finalPath);

                // Yielding the WWW object suspends the coroutine until the request finishes.
                while (!localFile.isDone)
                {
                    yield return localFile;
                }

                // LoadImageIntoTexture resizes the texture to the image's own size; the texture is
                // created with mipmaps.
                var texture = new Texture2D(16, 16, TextureFormat.ARGB32, true);
                localFile.LoadImageIntoTexture(texture);
                texture.filterMode = FilterMode.Bilinear;
                texture.wrapMode = TextureWrapMode.Clamp;
                // Low-res mode halves atlases except tile atlases: a 2048 by 2048 atlas becomes
                // 1024 by 1024.
                if (texturePath.Contains("atlas") && !texturePath.Contains("tiles") && SettingsManager.Instance.m_viewSettings.m_lowresTextures.m_value)
                {
                    TextureScale.Bilinear(texture, texture.width / 2, texture.height / 2);
                }

                // The width is checked after any halving, so a 4096-wide atlas halved to 2048 is
                // not compressed; the false argument selects the lower-quality compression.
                if (texture.width >= 4096 && SettingsManager.Instance.m_viewSettings.m_compressTextures.m_value)
                {
                    texture.Compress(false);
                }

                m_textures[texturePath] = texture;
                if (m_verbose)
                {
                    Debug.Log("LoadTexture DONE " + texturePath);
                }

                // Yields once more per texture, so each load ends on its own frame.
                yield return localFile;
            }
        }
    }

    public IEnumerator LoadAudio()
    {
        // Cleared while the loop runs so callers can tell that audio is still loading.
        m_audioReady = false;
        foreach (var audioClipPath in m_audioClipsToLoad)
        {
            if (!m_audioClips.ContainsKey(audioClipPath))
            {
                var finalPath = "file://" + Path.Combine(Application.streamingAssetsPath, audioClipPath);
                var localFile = new WWW(finalPath);
                while (!localFile.isDone)
                {
                    yield return localFile;
                }

                // Loads each clip fully into memory as a 2D sound.
                var audioClip = localFile.GetAudioClip(stream: false, threeD: false);
                m_audioClips[audioClipPath] = audioClip;
                if (m_verbose)
                {
                    Debug.Log("LoadAudio DONE " + audioClipPath);
                }
            }
        }

        m_audioReady = true;
    }

    public void CreatePrefabSprites()
    {
        foreach (var prefab in Database.Instance.GetEntries<GameDBPrefabObject>())
        {
            if (!string.IsNullOrEmpty(prefab.IconFile))
            {
                var texturePath = "Textures/prefabs/" + prefab.IconFile;
                if (m_textures.ContainsKey(texturePath))
                {
                    // Each sprite takes the 104 by 104 pixel region at the texture's lower left
                    // corner.
                    m_sprites[prefab.IconFile] = CreateSprite(texturePath, new Rect(0, 0, 104, 104));
                }
                else
                {
                    // A texture skipped by FillPrefabTexturesToLoad ends here with a warning and
                    // no sprite.
                    Debug.LogWarning("Missing prefab icon texture: " + prefab.IconFile);
                }
            }
        }
    }

    public IEnumerator LoadAnimatedModels()
    {
        // Each AnimModel is built synchronously in its constructor; the coroutine yields only
        // once, at the end.
        foreach (var animatedModel in m_animatedModelsToLoad)
        {
            if (!m_animModelsIngame.ContainsKey(animatedModel))
            {
                m_animModelsIngame[animatedModel] =
                    new AnimModel("AnimatedModels/AnimModels/" + animatedModel, null);
            }
        }

        // Clearing the set means a later LoadAsync builds only models queued since.
        m_animatedModelsToLoad.Clear();
        
        // These read the texture names of the built models, so they must follow model creation.
        FillAnimModelTexturesToLoad();
        FillPrefabTexturesToLoad();

        yield return null;
    }

    public IEnumerator LoadAnimations()
    {
        // Animations load synchronously from AnimatedModels/Animations/, and existing keys are
        // skipped.
        foreach (var animation in m_animationsToLoad)
        {
            if (!m_animations.ContainsKey(animation))
            {
                m_animations[animation] =
                    new Animation("AnimatedModels/Animations/" + animation);
            }
        }
        m_animationsToLoad.Clear();

        yield return null;
    }

    IEnumerator LoadPrefabs()
    {
        // Resources.Load returns null for a missing prefab, and the result is stored as is.
        m_segmentItemSmallPrefab = Resources.Load("Prefabs/UI/SegmentItemSmall");
        m_segmentItemMediumPrefab = Resources.Load("Prefabs/UI/SegmentItemMedium");
        m_segmentItemMediumPercentagePrefab = Resources.Load("Prefabs/UI/SegmentItemPercentMedium");
        m_segmentItemLargePrefab = Resources.Load("Prefabs/UI/SegmentItemLarge");
        m_segmentItemLargePercentagePrefab = Resources.Load("Prefabs/UI/SegmentItemPercentLarge");
        m_segmentItemSkillPrefab = Resources.Load("Prefabs/UI/CharacterSkillSegmentPanel");
        m_segmentItemPortraitDoctorPrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegment");
        m_segmentItemPortraitNursePrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegmentNurse");
        m_segmentItemPortraitStarsLargePrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegmentStarsLarge");
        m_segmentItemPortraitStarsMediumPrefab = Resources.Load("Prefabs/UI/CharacterPortraitSegmentStarsMedium");
        m_segmentItemObjectButtonNoText = Resources.Load("Prefabs/UI/ObjectButtonNoText");
        m_segmentItemSmallIconTextTextPrefab = Resources.Load("Prefabs/UI/SegmentItemIconTextText") as GameObject;
        m_segmentPanelHeadingPrefab = Resources.Load("Prefabs/UI/SegmentPanelHeading") as GameObject;
        m_segmentPanelWithSeparatorPrefab = Resources.Load("Prefabs/UI/SegmentPanelWithSeparator");
        m_segmentPanelNoSeparatorPrefab = Resources.Load("Prefabs/UI/SegmentPanelNoSeparator");
        m_prefabCharacterLevelPanelDoctor = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelDoctor");
        m_prefabCharacterLevelPanelNurse = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelNurse");
        m_prefabCharacterLevelPanelLabSpecialist = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelLabSpecialist");
        m_prefabCharacterLevelPanelJanitor = Resources.Load("Prefabs/UI/CharacterLevelSegmentPanelJanitor");
        m_tableRowSeparator = Resources.Load("Prefabs/UI/TableRowSeparator");
        m_tableItemText = Resources.Load("Prefabs/UI/TableItemText");
        m_tableItemIcon = Resources.Load("Prefabs/UI/TableItemIcon");
        m_tableItemIconText = Resources.Load("Prefabs/UI/TableItemIconText");
        m_tableItemIconTextMedium = Resources.Load("Prefabs/UI/TableItemIconTextMedium");
        m_tableItemButtonText = Resources.Load("Prefabs/UI/TableItemButtonText");
        m_tableItemButtonPortrait = Resources.Load("Prefabs/UI/TableItemButtonPortrait");
        m_tableItemStars = Resources.Load("Prefabs/UI/TableItemStars");
        m_tableItemLevelDoctor = Resources.Load("Prefabs/UI/TableItemLevelDoctor");

        m_tableItemEmpty = Resources.Load("Prefabs/UI/TableItemEmpty");
        m_iconSimpleSmall = Resources.Load("Prefabs/UI/IconSimpleSmall");
        m_textSmallWhite = Resources.Load("Prefabs/UI/TextSmallWhite");

        yield return null;
    }

    private void FillAnimModelsToLoad()
    {
        foreach (var animModel8DirController in Database.Instance.GetEntries<GameDBAnimatedModel8DirController>())
        {
            // Straight directions and lying poses are optional and skipped when null; the four
            // diagonal models are added without a check.
            if (animModel8DirController.ModelS != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelS);
            }
            if (animModel8DirController.ModelW != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelW);
            }
            if (animModel8DirController.ModelN != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelN);
            }
            if (animModel8DirController.ModelE != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelE);
            }
            m_animatedModelsToLoad.Add(animModel8DirController.ModelSW);
            m_animatedModelsToLoad.Add(animModel8DirController.ModelNW);
            m_animatedModelsToLoad.Add(animModel8DirController.ModelNE);
            m_animatedModelsToLoad.Add(animModel8DirController.ModelSE);

            if (animModel8DirController.ModelLyingSW != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelLyingSW);
            }
            if (animModel8DirController.ModelLyingNW != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelLyingNW);
            }
            if (animModel8DirController.ModelLyingNE != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelLyingNE);
            }
            if (animModel8DirController.ModelLyingSE != null)
            {
                m_animatedModelsToLoad.Add(animModel8DirController.ModelLyingSE);
            }

            // Each non-null animation of every set is queued, for up to twelve directions and
            // poses.
            foreach (GameDBAnimationSet animSet in animModel8DirController.AnimationSets)
            {
                if (animSet.AnimS != null)
                {
                    m_animationsToLoad.Add(animSet.AnimS);
                }
                if (animSet.AnimW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimW);
                }
                if (animSet.AnimN != null)
                {
                    m_animationsToLoad.Add(animSet.AnimN);
                }
                if (animSet.AnimE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimE);
                }

                if (animSet.AnimSW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimSW);
                }
                if (animSet.AnimNW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimNW);
                }
                if (animSet.AnimNE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimNE);
                }
                if (animSet.AnimSE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimSE);
                }

                if (animSet.AnimLyingSW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingSW);
                }
                if (animSet.AnimLyingNW != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingNW);
                }
                if (animSet.AnimLyingNE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingNE);
                }
                if (animSet.AnimLyingSE != null)
                {
                    m_animationsToLoad.Add(animSet.AnimLyingSE);
                }
            }
        }
    }

    private void FillAnimModelTexturesToLoad()
    {
        foreach (var animModel in m_animModelsIngame.Values)
        {
            // Looks first under AnimatedModels/Textures and then under Textures. For example,
            // body.png is queued as AnimatedModels/Textures/body.png if that file exists,
            // otherwise as Textures/body.png.
            var animModelTexturesPath = "AnimatedModels/Textures/" + animModel.m_textureFilename;
            var texturesPath = "Textures/" + animModel.m_textureFilename;
            var animModelTexturesFullPath = Path.Combine(Application.streamingAssetsPath, animModelTexturesPath);
            var texturesFullPath = Path.Combine(Application.streamingAssetsPath, texturesPath);
            if (File.Exists(animModelTexturesFullPath))
            {
                m_texturesToLoad.Add(animModelTexturesPath);
            }
            else if (File.Exists(texturesFullPath))
            {
                m_texturesToLoad.Add(texturesPath);
            }
            else
            {
                // A texture found in neither place is logged and not queued.
                Debug.LogError("Texture " + animModel.m_textureFilename + " doesn't exist in either texture location!");
            }
        }
    }

    public bool IsReady()
    {
        return m_ready;
    }

    public Texture GetTexture(string texturePath)
    {
        // A missing path returns null; a null path throws ArgumentNullException from the
        // dictionary, as in the other getters.
        if (!m_textures.ContainsKey(texturePath))
        {
            return null;
        }
        return m_textures[texturePath];
    }

    public AnimModel GetAnimModel(string animModelPath)
    {
        if (!m_animModelsIngame.ContainsKey(animModelPath))
        {
            return null;
        }
        return m_animModelsIngame[animModelPath];
    }

    public Animation GetAnimation(string animationPath)
    {
        if (!m_animations.ContainsKey(animationPath))
        {
            return null;
        }
        return m_animations[animationPath];
    }

    public AudioClip GetAudioClip(string audioClipPath)
    {
        if (!m_audioClips.ContainsKey(audioClipPath))
        {
            return null;
        }
        return m_audioClips[audioClipPath];
    }

    public Sprite CreateSprite(string texturePath, Rect rect)
    {
        if (m_textures.ContainsKey(texturePath))
        {
            // The as cast gives null for a texture that is not a Texture2D.
            var texture = m_textures[texturePath] as Texture2D;

            // Pivot (0,0) is the sprite's lower left corner; at 32 pixels per unit, a 104-pixel
            // icon spans 3.25 units.
            var sprite = Sprite.Create(texture, rect, new Vector2(0, 0), 32);
            return sprite;
        }
        else
        {
            Debug.LogError("Creating sprite from a texure which is not loaded: " + texturePath);
            return null;
        }
    }

    public Vector2i GetLoadingProgress()
    {
        // Counts only textures and audio, so 30 of 40 textures and 5 of 10 clips gives (35, 50).
        // The total can grow during a load, because LoadAnimatedModels adds texture paths.
        var numLoaded = m_textures.Count + m_audioClips.Count;
        var total = m_texturesToLoad.Count + m_audioClipsToLoad.Count;

        return new Vector2i(numLoaded, total);
    }
}
