/*
 * Holds player and debug options as named flags, grouped into game, view, debug and sound settings
 * that one SettingsManager instance owns. Each GenericFlag pairs a PlayerPrefs key with a default
 * value. The GameSettings and SoundSettings constructors replace those defaults with stored values
 * when the key exists, and SettingsManager.Save writes the game bool flags and sound float flags
 * back. The per-group arrays are what loading and saving iterate, so a flag left out of its
 * group's array is not touched by that loop. The singleton is built by a static field initializer,
 * so these PlayerPrefs reads happen before Instance first returns.
 */
using System.Collections.Generic;

/// <summary>
/// The private constructor means the only instance is the one exposed through Instance; the four
/// groups are created in order, and each group's constructor does its own loading.
/// </summary>
public class SettingsManager {
    public GameSettings     m_gameSettings;
    public ViewSettings     m_viewSettings;
    public DebugSettings    m_debugSettings;
    public SoundSettings    m_soundSettings;

    private SettingsManager() : base() {
        m_gameSettings = new GameSettings();
        m_viewSettings = new ViewSettings();
        m_debugSettings = new DebugSettings();
        m_soundSettings = new SoundSettings();
    }

    /// <summary>
    /// Created once when the static field is initialized; every caller of Instance shares this
    /// object and its flag values.
    /// </summary>
    private static SettingsManager sm_instance = new SettingsManager();
    public static SettingsManager Instance { get { return sm_instance; } }

    /// <summary>
    /// Writes only the sound volume floats and the game bool flags. Bools are stored as the ints 1
    /// or 0, which GameSettings reads back with "&gt; 0". View and debug flags are not written
    /// here.
    /// </summary>
    public void Save() {
        foreach (GenericFlag<float> flag in m_soundSettings.m_allFloatFlags) {
            UnityEngine.PlayerPrefs.SetFloat(flag.m_name, flag.m_value);
        }
        foreach (GenericFlag<bool> flag in m_gameSettings.m_allBoolFlags) {
            UnityEngine.PlayerPrefs.SetInt(flag.m_name, flag.m_value ? 1 : 0);
        }
    }
}

/// <summary>
/// m_name doubles as the PlayerPrefs key, and m_value is public and mutable. The group arrays hold
/// these same flag objects, so a change made through a named field is seen by Save, and the
/// reverse.
/// </summary>
public class GenericFlag<T> : Flag{
    public string m_name;
    public T m_value;
    public GenericFlag(string name, T value)
    {
        m_name = name;
        m_value = value;
    }
    public string GetName() { return m_name; }
}

/// <summary>
/// Plain fields such as the paths and m_maxDirtLevel keep their initializer values; only the flags
/// in m_allBoolFlags are loaded from PlayerPrefs and saved.
/// </summary>
public class GameSettings {
    public bool                 m_scatteredUpdate = true;
    public int                  m_numberOfCharactersForHire = 4;
    public bool                 m_8DirMovement;
    public string               m_mapsPath = "maps";
    public string               m_scenariosPath = "Scenarios";
    public string               m_prefabsPath = "Prefabs";
    public int                  m_maxDirtLevel = 200;
    public bool                 m_snapObjectOrientationToWall;
    public GenericFlag<bool>    m_autoFoundationWalls = new GenericFlag<bool>("OPTIONS_AUTO_FOUNDATION_WALLS", false);
    public GenericFlag<bool>    m_showPaymentsInGame = new GenericFlag<bool>("OPTIONS_SHOW_PAYMENTS_INGAME", true);
    public GenericFlag<bool>    m_showXPInGame = new GenericFlag<bool>("OPTIONS_SHOW_XP_INGAME", false);
    public GenericFlag<bool>    m_autosaveEnabled = new GenericFlag<bool>("AUTOSAVE_ENABLED", true);
    public GenericFlag<bool>    m_autosaveEveryHour = new GenericFlag<bool>("AUTOSAVE_EVERY_HOUR", false);

    public GenericFlag<bool>[]  m_allBoolFlags;

    /// <summary>
    /// The field initializers run before the constructor body, so the array refers to flag objects
    /// that already hold their defaults.
    /// </summary>
    public GameSettings() {
        m_allBoolFlags = new GenericFlag<bool>[]{
            m_autosaveEnabled, m_autosaveEveryHour, m_autoFoundationWalls, m_showPaymentsInGame, m_showXPInGame
        };
        // A stored int greater than zero becomes true: stored 1 gives true, while 0 or -1 gives
        // false. A missing key keeps the default, for example m_showPaymentsInGame stays true.
        foreach(GenericFlag<bool> flag in m_allBoolFlags) {
            if (UnityEngine.PlayerPrefs.HasKey(flag.m_name)) {
                flag.m_value = UnityEngine.PlayerPrefs.GetInt(flag.m_name) > 0;
            }
        }
    }
}

/// <summary>
/// The constructor only groups some flags into arrays and reads nothing from PlayerPrefs, so every
/// view flag starts at its default. m_wallVisibility and the flags left out of the arrays are not
/// grouped at all.
/// </summary>
public class ViewSettings {    
    public GenericFlag<WallVisibility>  m_wallVisibility = new GenericFlag<WallVisibility>("OPTIONS_WALLS", WallVisibility.CROSS_SECTION_AUTO);
    public GenericFlag<bool>            m_hideObjects = new GenericFlag<bool>("OPTIONS_HIDE_OBJECTS", false);
    public GenericFlag<bool>            m_transparentObjects = new GenericFlag<bool>("OPTIONS_TRANSPARENT_OBJECTS", false);
    public GenericFlag<bool>            m_transparentObjectsHidden = new GenericFlag<bool>("OPTIONS_TRANSPARENT_OBJECTS_HIDDEN", false);
    public GenericFlag<bool>            m_transparentWindows = new GenericFlag<bool>("OPTIONS_TRANSPARENT_WINDOWS", false);
    public GenericFlag<bool>            m_transparentOpenDoors = new GenericFlag<bool>("OPTIONS_TRANSPARENT_OPEN_DOORS", false);
    public GenericFlag<bool>            m_validateObjects = new GenericFlag<bool>("OPTIONS_VALIDATE_OBJECTS", false);
    public GenericFlag<bool>            m_hideCharacters = new GenericFlag<bool>("OPTIONS_HIDE_CHARACTERS", false);
    public GenericFlag<bool>            m_hideRooms = new GenericFlag<bool>("OPTIONS_HIDE_ROOMS", false);
    public GenericFlag<bool>            m_transparentRooms = new GenericFlag<bool>("OPTIONS_TRANSPARENT_ROOMS", false);
    public GenericFlag<bool>            m_compressTextures = new GenericFlag<bool>("OPTIONS_COMPRESS_TEXTURES", false);
    public GenericFlag<bool>            m_lowresTextures = new GenericFlag<bool>("OPTIONS_LOWRES_TEXTURES", false);
    public GenericFlag<bool>            m_highlightRooms = new GenericFlag<bool>("OPTIONS_HIGHLIGHT_ROOMS", false);
    public GenericFlag<bool>            m_showBlood = new GenericFlag<bool>("OPTIONS_SHOW_BLOOD", true);
    public GenericFlag<bool>            m_showSchedule = new GenericFlag<bool>("OPTIONS_SHOW_SCHEDULE", true);
    public GenericFlag<bool>            m_UIScaleAuto = new GenericFlag<bool>("OPTIONS_UI_SCALE_AUTO", true);
    /// <summary>
    /// The scale and the tooltip delay both default to 0.5; m_UIScaleAuto defaults to true.
    /// </summary>
    public GenericFlag<float>           m_UIScale = new GenericFlag<float>("OPTIONS_UI_SCALE", 0.5f);
    public GenericFlag<float>           m_tooltipDelay = new GenericFlag<float>("OPTIONS_UI_TOOLTIP_DELAY", 0.5f);

    public GenericFlag<bool>[]          m_allBoolFlags;
    public GenericFlag<float>[]         m_allFloatFlags;

    public ViewSettings() {
        m_allBoolFlags = new GenericFlag<bool>[]{
            m_showBlood, m_showSchedule, m_UIScaleAuto, m_transparentOpenDoors
        };
        m_allFloatFlags = new GenericFlag<float>[]{
            m_UIScale, m_tooltipDelay
        };
    }
}

/// <summary>
/// Volumes default to 1 and are replaced by stored floats in the constructor. Save writes these
/// four volumes back with the same keys.
/// </summary>
public class SoundSettings {
    public GenericFlag<float> m_volumeSFX = new GenericFlag<float>("OPTIONS_VOLUME_SFX", 1);
    public GenericFlag<float> m_volumeMusic = new GenericFlag<float>("OPTIONS_VOLUME_MUSIC", 1);
    public GenericFlag<float> m_volumeDialogue = new GenericFlag<float>("OPTIONS_VOLUME_DIALOGUE", 1);
    public GenericFlag<float> m_volumeUI = new GenericFlag<float>("OPTIONS_VOLUME_UI", 1);

    public GenericFlag<float>[] m_allFloatFlags;

    public SoundSettings() {
        m_allFloatFlags = new GenericFlag<float>[]{
            m_volumeSFX, m_volumeMusic, m_volumeDialogue, m_volumeUI
        };
        // A key that is missing leaves the default in place, so a fresh install starts with every
        // volume at 1.
        foreach (GenericFlag<float> flag in m_allFloatFlags) {
            if (UnityEngine.PlayerPrefs.HasKey(flag.m_name)) {
                flag.m_value = UnityEngine.PlayerPrefs.GetFloat(flag.m_name);
            }
        }
    }
}

/// <summary>
/// Debug switches. The constructor only builds m_allBoolFlags and reads nothing from PlayerPrefs,
/// and Save does not write these, so they stay at their defaults unless changed while the game
/// runs.
/// </summary>
public class DebugSettings {
    public GenericFlag<bool> m_highlightCharactersUnderProcedures = new GenericFlag<bool>("DEBUG_HIGHLIGHT_PROCEDURES", false);
    public GenericFlag<bool> m_debugHighlightReservedTiles = new GenericFlag<bool>("DEBUG_HIGHLIGHT_RESERVED_TILES", false);
    public GenericFlag<bool> m_printStateChangesInProcedures = new GenericFlag<bool>("DEBUG_PRINT_STATES_PROCEDURES", false);
    public GenericFlag<bool> m_printStateChangesInLabProcedures = new GenericFlag<bool>("DEBUG_PRINT_STATES_LAB_PROCEDURES", false);
    public GenericFlag<bool> m_printStateChangesInBehaviors = new GenericFlag<bool>("DEBUG_PRINT_STATES_BEHAVIORS", false);
    public GenericFlag<bool> m_printComponentMessages = new GenericFlag<bool>("DEBUG_PRINT_COMPONENT_MESSAGES", false);
    public GenericFlag<bool> m_debugPathfinding = new GenericFlag<bool>("DEBUG_PATHFINDING", false);
    public GenericFlag<bool> m_debugProcedures = new GenericFlag<bool>("DEBUG_PROCEDURES", false);
    public GenericFlag<bool> m_debugInspector = new GenericFlag<bool>("DEBUG_INSPECTOR", false);
    public GenericFlag<bool> m_debugDisableSounds = new GenericFlag<bool>("DEBUG_DISABLE_SOUNDS", false);
    public GenericFlag<bool> m_debugSounds = new GenericFlag<bool>("DEBUG_SOUNDS", false);
    public GenericFlag<bool> m_renderWallsAsChunks = new GenericFlag<bool>("RENDER_WALLS_AS_CHUNKS", true);
    public GenericFlag<bool> m_printObjectCounts = new GenericFlag<bool>("PRINT_OBJECT_COUNTS", false);
    public GenericFlag<bool> m_debugObjectUsers = new GenericFlag<bool>("DEBUG_OBJECT_USERS", false);
    public GenericFlag<bool> m_debugObjectAccess = new GenericFlag<bool>("DEBUG_OBJECT_ACCESS", false);
    public GenericFlag<bool> m_debugCharactersReserved = new GenericFlag<bool>("DEBUG_CHARACTERS_RESERVED", false);
    public GenericFlag<bool> m_disableFreeTime = new GenericFlag<bool>("DISABLE_FREE_TIME", false);
    public GenericFlag<bool> m_enableComplicatedDiagnosisPopup = new GenericFlag<bool>("COMPLICATED_DIAGNOSIS_POPUP_ENABLED", false);

    public GenericFlag<bool>[] m_allBoolFlags;

    public DebugSettings() {
        m_allBoolFlags = new GenericFlag<bool>[]{
            m_highlightCharactersUnderProcedures,
            m_debugHighlightReservedTiles,
            m_printStateChangesInProcedures,
            m_printStateChangesInLabProcedures,
            m_printStateChangesInBehaviors,
            m_printComponentMessages,
            m_debugPathfinding,
            m_debugProcedures,
            m_debugInspector,
            m_debugDisableSounds,
            m_debugSounds,
            m_printObjectCounts,
            m_debugObjectUsers,
            m_debugObjectAccess,
            m_debugCharactersReserved,
            m_disableFreeTime,
            m_enableComplicatedDiagnosisPopup
        };
    }
}

/// <summary>
/// Plain data holder for a language code, a localized language name and a contributor list;
/// m_contributors starts as null until something assigns it.
/// </summary>
public class StringTableLanguage
{
    public string                   m_languageCode;
    public string                   m_localizedName;
    public List<string>             m_contributors;
}
