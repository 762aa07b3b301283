/*
 * Singleton that survives scene loads and plays UI sounds and menu and game music. Update creates
 * the three sound sources once the streaming asset manager exists and the database is loaded,
 * queues the first clip of four sound events, and starts the audio load coroutine. The title music
 * starts once it has been requested and the audio is ready. The other music changes are driven by
 * m_titleScreenMusicState together with m_timeInState: the Stop and Switch methods start a fade
 * and reset the timer, and Update starts the next track once the fade time has passed. The play
 * methods allow each event ID at most once per frame.
 */
using GLib;
using Solrelix;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
public class UISoundManager : MonoBehaviour {
    public enum MenuMusicState
    {
        NONE,
        TITLE_SCREEN_MUSIC_REQUESTED,
        TITLE_SCREEN_MUSIC_PLAYING,
        TITLE_SCREEN_MUSIC_FADEDOUT,
        INGAME_MUSIC_PLAYING,
        INGAME_MUSIC_FADEOUT,
        NIGHT_MUSIC_PLAYING,
        NIGHT_MUSIC_FADEOUT,
    }
    public static UISoundManager sm_instance;
    public GLib.SoundSourceComponent m_UISoundSource;
    public GLib.SoundSourceComponent m_musicSoundSourceTitleScreen;
    public SoundSourceComponent m_musicSoundSourceIngame;
    private bool m_initialized = false;
    public MenuMusicState m_titleScreenMusicState;
    Coroutine m_musicLoadCoroutine;
    /// <summary>
    /// Seconds for the title music fade-out, and also the wait before in-game music begins.
    /// </summary>
    const float TITLE_MUSIC_FADEOUT = 4.0f;
    /// <summary>
    /// Seconds for fades between day and night music and for stopping in-game music, and also the
    /// wait before the next track starts.
    /// </summary>
    const float MUSIC_DY_NIGHT_TRANSITION = 10.0f;

    float m_timeInState = 0.0f;
    /// <summary>
    /// Event IDs already played since the start of the current Update, used to drop repeats within
    /// one frame.
    /// </summary>
    public Dictionary<string, bool> m_eventsTriggeredThisFrame;
    public void Awake()
    {
        // The first instance becomes sm_instance, and any later instance destroys its own
        // GameObject.
        if (sm_instance == null)
            sm_instance = this;
        else if (sm_instance != this)
            UnityEngine.GameObject.Destroy(gameObject);
        m_eventsTriggeredThisFrame = new Dictionary<string, bool>();
        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
    }
    public void Update()
    {
        // Cleared at the start of each frame. If two buttons request SFX_MEDICAL_BEEP in the same
        // frame, it plays once.
        m_eventsTriggeredThisFrame.Clear();
        m_timeInState+=Time.deltaTime;
        // The m_initialized flag makes this setup run on only one frame.
        if(!m_initialized && StreamingAssetManager.GetInstance() && Database.Instance.Loaded)
        {
            m_initialized = true;
            m_UISoundSource = new SoundSourceComponent(null, GLib.SoundPositioning.UI2D);
            m_musicSoundSourceTitleScreen = new SoundSourceComponent(null, GLib.SoundPositioning.UI2D);
            m_musicSoundSourceTitleScreen.m_persistent = true;
            m_musicSoundSourceIngame = new SoundSourceComponent(null, GLib.SoundPositioning.UI2D);
            m_musicSoundSourceIngame.m_persistent = true;
            GameDBSoundEvent mainSceneTitleMusic = Database.Instance.GetEntry<GameDBSoundEvent>("MUS_TITLE_SCREEN");
            // Only AudioClips[0] of each event is queued for loading.
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(mainSceneTitleMusic.AudioClips[0]);
            GameDBSoundEvent beepEvent = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_MEDICAL_BEEP");
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(beepEvent.AudioClips[0]);
            GameDBSoundEvent uiBeepEvent = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_UI_BEEP");
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(uiBeepEvent.AudioClips[0]);
            GameDBSoundEvent flatlineEvent = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_MEDICAL_FLATLINE");
            StreamingAssetManager.GetInstance().m_audioClipsToLoad.Add(flatlineEvent.AudioClips[0]);
            m_musicLoadCoroutine = StartCoroutine(StreamingAssetManager.GetInstance().LoadAudio());
        }
        // REQUESTED stays waiting until the loader sets m_audioReady.
        if(m_titleScreenMusicState == MenuMusicState.TITLE_SCREEN_MUSIC_REQUESTED && StreamingAssetManager.GetInstance().m_audioReady)
        {
            m_titleScreenMusicState = MenuMusicState.TITLE_SCREEN_MUSIC_PLAYING;
            PlayMusic();
        }
        // The sources stay null until setup, so each one is checked before it is ticked.
        if (m_UISoundSource != null)
            m_UISoundSource.SoundEngineUpdate(Time.deltaTime);
        if (m_musicSoundSourceTitleScreen != null)
            m_musicSoundSourceTitleScreen.SoundEngineUpdate(Time.deltaTime);
        if (m_musicSoundSourceIngame != null)
            m_musicSoundSourceIngame.SoundEngineUpdate(Time.deltaTime);
        // Starts after StopTitleMusic has moved to FADEDOUT and more than 4 s have passed. It then
        // picks day or night gameplay music from the current shift.
        if (m_musicSoundSourceIngame != null && m_timeInState > TITLE_MUSIC_FADEOUT && m_titleScreenMusicState == MenuMusicState.TITLE_SCREEN_MUSIC_FADEDOUT)
        {
            if (Solrelix.DayTime.Instance.GetShift() == Solrelix.Shift.DAY)
            {
                m_musicSoundSourceIngame.PlaySoundEvent("MUS_GAMEPLAY", GLib.SoundEventCategory.MUSIC, 1.0f, 0.0f, false, false);
            }
            else
            {
                m_musicSoundSourceIngame.PlaySoundEvent("MUS_GAMEPLAY_NIGHT", GLib.SoundEventCategory.MUSIC, 1.0f, 0.0f, false, false);
            }
            m_titleScreenMusicState = MenuMusicState.INGAME_MUSIC_PLAYING;
            m_timeInState = 0.0f;
        }
        // Finishes a day-to-night change that SwitchToNightMusic started once the 10-second fade
        // is over.
        if (m_musicSoundSourceIngame != null && m_timeInState > MUSIC_DY_NIGHT_TRANSITION && m_titleScreenMusicState == MenuMusicState.INGAME_MUSIC_FADEOUT)
        {
            m_musicSoundSourceIngame.PlaySoundEvent("MUS_GAMEPLAY_NIGHT", GLib.SoundEventCategory.MUSIC, 1.0f, 0.0f, false, false);
            m_titleScreenMusicState = MenuMusicState.NIGHT_MUSIC_PLAYING;
            m_timeInState = 0.0f;
        }
        // The reverse case: finishes the night-to-day change started by SwitchToDayMusic.
        if (m_musicSoundSourceIngame != null && m_timeInState > MUSIC_DY_NIGHT_TRANSITION && m_titleScreenMusicState == MenuMusicState.NIGHT_MUSIC_FADEOUT)
        {
            m_musicSoundSourceIngame.PlaySoundEvent("MUS_GAMEPLAY", GLib.SoundEventCategory.MUSIC, 1.0f, 0.0f, false, false);
            m_titleScreenMusicState = MenuMusicState.INGAME_MUSIC_PLAYING;
            m_timeInState = 0.0f;
        }
    }
    public void Beep(float pitch = 1.0f)
    {
        if (!m_eventsTriggeredThisFrame.ContainsKey("SFX_UI_BEEP"))
        {
            // Repeats of the same ID later in the same frame are skipped by the check above.
            m_UISoundSource.PlaySoundEvent("SFX_UI_BEEP", GLib.SoundEventCategory.UI, pitch, 0.0f, true, false);
            m_eventsTriggeredThisFrame["SFX_UI_BEEP"] = true;
        }
    }
    public void PlayPopup(float pitch = 1.0f)
    {
        if (!m_eventsTriggeredThisFrame.ContainsKey("SFX_UI_POPUP"))
        {
            m_UISoundSource.PlaySoundEvent("SFX_UI_POPUP", GLib.SoundEventCategory.UI, pitch, 0.0f, true, false);
            m_eventsTriggeredThisFrame["SFX_UI_POPUP"] = true;
        }
    }
    /// <summary>
    /// Any database sound event ID is played on the UI source in the UI category, with the same
    /// once-per-frame limit.
    /// </summary>
    public void PlaySoundEvent(string soundEventDatabaseID, float pitch = 1.0f)
    {
        if (!m_eventsTriggeredThisFrame.ContainsKey(soundEventDatabaseID))
        {
            m_UISoundSource.PlaySoundEvent(soundEventDatabaseID, GLib.SoundEventCategory.UI, pitch, 0.0f, true, false);
            m_eventsTriggeredThisFrame[soundEventDatabaseID] = true;
        }
    }
    public void PlayMusic()
    {
        m_musicSoundSourceTitleScreen.PlaySoundEvent("MUS_TITLE_SCREEN", GLib.SoundEventCategory.MUSIC, 1.0f, 0.0f, false, true);
    }

    /// <summary>
    /// In the in-game states, this only starts a day or night change when the track does not match
    /// the current shift. From title music it starts the 4 s fade. In every case the timer is
    /// reset, which also restarts any fade wait already in progress.
    /// </summary>
    public void StopTitleMusic()
    {
        if(m_titleScreenMusicState == MenuMusicState.INGAME_MUSIC_PLAYING)
        {
            if(DayTime.Instance.GetShift() == Shift.NIGHT)
            {
                SwitchToNightMusic();
            }
        }
        else if(m_titleScreenMusicState == MenuMusicState.NIGHT_MUSIC_PLAYING)
        {
            if(DayTime.Instance.GetShift() == Shift.DAY)
            {
                SwitchToDayMusic();
            }
        }
        else if (m_titleScreenMusicState == MenuMusicState.TITLE_SCREEN_MUSIC_PLAYING)
        {
            m_titleScreenMusicState = MenuMusicState.TITLE_SCREEN_MUSIC_FADEDOUT;
            m_musicSoundSourceTitleScreen.FadeOutAll(TITLE_MUSIC_FADEOUT);
        }
        m_timeInState = 0.0f;
    }
    public void SwitchToNightMusic()
    {
        // Update starts the night track once MUSIC_DY_NIGHT_TRANSITION has elapsed in this state.
        m_titleScreenMusicState = MenuMusicState.INGAME_MUSIC_FADEOUT;
        m_musicSoundSourceIngame.FadeOutAll(MUSIC_DY_NIGHT_TRANSITION);
        m_timeInState = 0.0f;
    }
    public void SwitchToDayMusic()
    {
        m_titleScreenMusicState = MenuMusicState.NIGHT_MUSIC_FADEOUT;
        m_musicSoundSourceIngame.FadeOutAll(MUSIC_DY_NIGHT_TRANSITION);
        m_timeInState = 0.0f;
    }
    public void StopIngameMusic()
    {
        // No Update branch handles NONE, so no music follows this fade.
        m_titleScreenMusicState = MenuMusicState.NONE;
        m_musicSoundSourceIngame.FadeOutAll(MUSIC_DY_NIGHT_TRANSITION);
        m_timeInState = 0.0f;
    }
}
