/*
 * Tests the title screen in process, driving the menu with click and find commands and checking
 * scenes, labels and saved prefs. The constructor gives each test a fresh temporary persistent
 * data folder, and Dispose deletes it. Tests that must see a restart or the program's end instead
 * run the player as a separate dotnet process. That process gets its commands on standard input,
 * and its screen dumps are read back. Tests that add an addon write it under the streaming assets
 * and delete it in a finally block.
 */
using System.Diagnostics;

// Each test starts the title screen with a fresh persistent data folder.
public class TitleScreenTests : IDisposable
{
    public TitleScreenTests()
    {
        // The folder is switched before the scenes start, so this test's settings and saves go to
        // the temporary folder.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Scenes.Start();
        SceneManager.LoadScene("title_screen");
        // One frame lets the title screen build its canvas before a test looks for its objects.
        Engine.RunFrames(1);
    }

    public void Dispose()
    {
        Directory.Delete(Application.persistentDataPath, true);
        // Later tests and the player process use this folder under the game's data path again.
        Application.persistentDataPath = Path.Combine(Application.dataPath, "PersistentData");
    }

    static void Click(string path)
    {
        StringWriter output = new StringWriter();
        Program.Run("click " + path, output);
        // Any text the runner writes for the click fails the test, so a click it reports on cannot
        // pass silently.
        Assert.Equal("", output.ToString());
    }

    static string Shown(string path) => Program.Find(path).GetComponent<Text>().text;

    static string Scene => SceneManager.GetActiveScene().name;

    static string Localized(string id) => StringTable.GetInstance().GetLocalizedText(id);

    // Runs the player as a process of its own, the commands on its standard input.
    static (string, int) RunPlayer(string commands)
    {
        // The player.dll beside the test assembly is started through dotnet with standard input
        // and output redirected.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "player.dll")) { RedirectStandardInput = true, RedirectStandardOutput = true };
        using Process player = Process.Start(start);
        player.StandardInput.Write(commands);
        // Closing standard input marks the end of the commands.
        player.StandardInput.Close();
        // The output is read to its end before waiting, so a full output pipe cannot leave both
        // processes waiting on each other.
        string output = player.StandardOutput.ReadToEnd();
        player.WaitForExit();
        return (output, player.ExitCode);
    }

    [Fact]
    public void MenuOpensEachScreenAndBack()
    {
        // Each triple is a menu button, the screen it opens and that screen's close button; the
        // load screen closes with Cancel.
        foreach (var (button, screen, back) in new[] { ("ButtonSandbox", "SandboxScreen", "ButtonBack"), ("ButtonCampaign", "CampaignScreen", "ButtonBack"),
            ("ButtonLoad", "LoadScreen", "ButtonCancel"), ("ButtonOptions", "OptionsScreen", "ButtonBack"), ("ButtonCredits", "CreditsScreen", "ButtonBack") })
        {
            Click("Canvas/Menu/" + button);
            Assert.NotNull(Program.Find("Canvas/" + screen));
            Click("Canvas/" + screen + "/" + back);
            Assert.Null(Program.Find("Canvas/" + screen));
        }
    }

    [Fact]
    public void LanguageScreenListsTheLanguagesAndTheChoiceChangesTextsAndOutlivesARestart()
    {
        string addon = Path.Combine(Application.streamingAssetsPath, "Addons", "TestLanguage");
        string prefs = Path.Combine(Application.dataPath, "PersistentData");
        Directory.CreateDirectory(Path.Combine(addon, "Database"));
        // The addon's string table adds a language with code xx that holds only the two texture
        // labels.
        File.WriteAllText(Path.Combine(addon, "Database", "strings.xml"), "<Database><GameDBStringTable ID=\"STRINGS_XX\"><LanguageCode>xx</LanguageCode>"
            + "<LanguageNameLocalized>Testish</LanguageNameLocalized><LocalizedStrings><GameDBLocalizedString><LocID>TEXTURES_HI_RES</LocID><Text>Testish hi-res</Text>"
            + "</GameDBLocalizedString><GameDBLocalizedString><LocID>TEXTURES_LO_RES</LocID><Text>Testish lo-res</Text></GameDBLocalizedString></LocalizedStrings></GameDBStringTable></Database>");
        string first, second;
        try
        {
            // Creating then deleting empties the player's prefs folder whether or not it existed,
            // so the first run starts with the default language. The first run passes the splash
            // in 95 frames, dumps the screen, picks the second language and dumps again. The
            // second run is a restart that dumps once.
            Directory.CreateDirectory(prefs).Delete(true);
            (first, _) = RunPlayer("frames 95\nscreen\nclick Canvas/Languages/ButtonLanguage(Clone)#2\nscreen\n");
            (second, _) = RunPlayer("frames 95\nscreen\n");
        }
        finally
        {
            // The addon and the prefs folder are removed even when a run fails, so later tests see
            // neither.
            Directory.Delete(addon, true);
            Directory.Delete(prefs, true);
        }
        Assert.Contains("Canvas/Languages/ButtonLanguage(Clone)/Text: English\n", first);
        Assert.Contains("Canvas/Languages/ButtonLanguage(Clone)#2/Text: Testish\n", first);
        // The three texture labels come, in order, from the first run before the choice, after it,
        // and from the restart.
        string[] labels = (first + second).Split('\n').Where(line => line.StartsWith("Canvas/ButtonTextures/Text: ")).ToArray();
        Assert.Equal(3, labels.Length);
        // The first label is the default English text; the second is a Testish string, and the
        // restart shows the same one, so the choice was saved.
        Assert.EndsWith("resolution textures", labels[0]);
        Assert.Contains(": Testish", labels[1]);
        Assert.Equal(labels[1], labels[2]);
    }

    [Fact]
    public void TexturesButtonFlipsItsLabel()
    {
        string before = Shown("Canvas/ButtonTextures/Text");
        Click("Canvas/ButtonTextures");
        string after = Shown("Canvas/ButtonTextures/Text");
        // Sorting both pairs lets the test pass whichever of the two labels showed at the start.
        Assert.Equal(new[] { Localized("TEXTURES_HI_RES"), Localized("TEXTURES_LO_RES") }.OrderBy(s => s), new[] { before, after }.OrderBy(s => s));
        // The marker the game shows for a text without its string must not appear.
        Assert.DoesNotContain("!LOC!", before + after);
        Click("Canvas/ButtonTextures");
        Assert.Equal(before, Shown("Canvas/ButtonTextures/Text"));
    }

    [Fact]
    public void OptionsChangeAndPersistThroughPlayerPrefs()
    {
        // The autosave flag is read first, so the expected button text and saved value follow from
        // it.
        bool autosave = SettingsManager.Instance.m_gameSettings.m_autosaveEnabled.m_value;
        Click("Canvas/Menu/ButtonOptions");
        Assert.Equal("Music volume", Shown("Canvas/OptionsScreen/Options/SliderRow(Clone)#4/Name"));
        // The slider takes the value at the pointer's place across it, in steps of 0.05.
        MainSceneTests.Run("set Canvas/OptionsScreen/Options/SliderRow(Clone)#4/Button 0.3");
        Assert.Equal("Autosave", Shown("Canvas/OptionsScreen/Options/BoolFlagRow(Clone)#5/Name"));
        Click("Canvas/OptionsScreen/Options/BoolFlagRow(Clone)#5/Button");
        Assert.Equal(autosave ? "[  ]" : "[X]", Shown("Canvas/OptionsScreen/Options/BoolFlagRow(Clone)#5/Button/Text"));
        // Prefs lines are key, tab, a type letter and the value: the slider saves the float 0.3,
        // and autosave on at the start saves as "AUTOSAVE_ENABLED\ti0".
        string prefs = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"));
        Assert.Contains("OPTIONS_VOLUME_MUSIC\tf0.3", prefs);
        Assert.Contains("AUTOSAVE_ENABLED\ti" + (autosave ? 0 : 1), prefs);
    }

    [Fact]
    public void SandboxTogglesSetTheSandboxConfiguration()
    {
        Solrelix.HospitalConfiguration configuration = PlayerProfile.Instance.m_sandboxHospitalConfiguration;
        // The flags are kept to work out the expected toggles and to restore them at the end.
        var (death, unlockAll, freeBuilding) = (configuration.m_deathEnabled, configuration.m_unlockAll, configuration.m_freeBuilding);
        Click("Canvas/Menu/ButtonSandbox");
        Click("Canvas/SandboxScreen/ToggleDeath");
        Click("Canvas/SandboxScreen/ToggleFreeBuilding");
        // Only death and free building flip; unlock all is untouched.
        Assert.Equal((!death, unlockAll, !freeBuilding), (configuration.m_deathEnabled, configuration.m_unlockAll, configuration.m_freeBuilding));
        // A Checked child exists when death is now on; free building's Unchecked child exists when
        // it is now off, that is, when it was on before.
        Assert.Equal(!death, Program.Find("Canvas/SandboxScreen/ToggleDeath/Checked") != null);
        Assert.Equal(freeBuilding, Program.Find("Canvas/SandboxScreen/ToggleFreeBuilding/Unchecked") != null);
        Click("Canvas/SandboxScreen/LEVEL_SANDBOX");
        Assert.Equal("main_scene_default", Scene);
        // Starting the level keeps the very same configuration object.
        Assert.Same(configuration, PlayerProfile.Instance.m_sandboxHospitalConfiguration);
        // The configuration lives as long as the process: the later tests start with it as a new start of the program has it.
        (configuration.m_deathEnabled, configuration.m_freeBuilding) = (death, freeBuilding);
    }

    [Fact]
    public void LockedCampaignLevelDoesNotStartAnUnlockedOneDoes()
    {
        Click("Canvas/Menu/ButtonCampaign");
        // On the fresh profile the first campaign level's button leaves the title loaded, while
        // the second starts the main scene and becomes the current level.
        Click("Canvas/CampaignScreen/LEVEL_CAMPAIGN_01");
        Assert.Equal("title_screen", Scene);
        Click("Canvas/CampaignScreen/LEVEL_CAMPAIGN_02");
        Assert.Equal("main_scene_default", Scene);
        Assert.Equal("LEVEL_CAMPAIGN_02", PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
    }

    [Fact]
    public void LoadScreenListsTheSavesAndStartsTheChosenOne()
    {
        string maps = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "maps")).FullName;
        // Empty files are enough: only the .zip gets a row, and choosing it records its file name
        // as the current save.
        File.WriteAllText(Path.Combine(maps, "my_hospital.zip"), "");
        File.WriteAllText(Path.Combine(maps, "notes.txt"), "");
        Click("Canvas/Menu/ButtonLoad");
        Assert.Equal("my_hospital.zip", Shown("Canvas/LoadScreen/Scroll/Files/FileRow(Clone)/Name"));
        Assert.Null(Program.Find("Canvas/LoadScreen/Scroll/Files/FileRow(Clone)#2"));
        Click("Canvas/LoadScreen/Scroll/Files/FileRow(Clone)");
        Click("Canvas/LoadScreen/ButtonOk");
        Assert.Equal("main_scene_default", Scene);
        Assert.Equal("my_hospital.zip", PlayerProfile.Instance.m_currentSave);
    }

    [Fact]
    public void TheLoadScreenOpenedAgainListsEachSaveOnce()
    {
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "maps")).FullName, "my_hospital.zip"), "");
        Click("Canvas/Menu/ButtonLoad");
        Click("Canvas/LoadScreen/ButtonCancel");
        // Opening the screen a second time must not add its rows again.
        Click("Canvas/Menu/ButtonLoad");
        Assert.Equal("my_hospital.zip", Shown("Canvas/LoadScreen/Scroll/Files/FileRow(Clone)/Name"));
        Assert.Null(Program.Find("Canvas/LoadScreen/Scroll/Files/FileRow(Clone)#2"));
    }

    [Fact]
    public void CreditsShowTheShippedCreditsScrollingFromTheTop()
    {
        Click("Canvas/Menu/ButtonCredits");
        Assert.Equal(Localized("CREDITS"), Shown("Canvas/CreditsScreen/Credits/Text"));
        Assert.DoesNotContain("!LOC!", Shown("Canvas/CreditsScreen/Credits/Text"));
        // The credits' scrollbar starts between 0.99 and 1, its top end.
        Assert.InRange(Program.Find("Canvas/CreditsScreen/Credits").GetComponent<Scrollbar>().value, 0.99f, 1f);
    }

    [Fact]
    public void BugAndTranslationButtonsOpenTheirAddresses()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Opened addresses are logged to standard output, which is caught here and restored in
        // finally.
        Console.SetOut(output);
        try
        {
            Click("Canvas/ButtonBugs");
            Click("Canvas/ButtonTranslations");
        }
        finally
        {
            Console.SetOut(console);
        }
        Assert.Contains("OpenURL: https://forum.example/f21-bug-reports\n", output.ToString());
        Assert.Contains("OpenURL: https://forum.example/f17-translations\n", output.ToString());
    }

    [Fact]
    public void QuitEndsTheProgramAfterASecond()
    {
        // After 95 frames on the title the quit is clicked. Only one dump may name the title
        // scene, so the program must end between the two dumps, 20 and 40 frames after the click,
        // and exit with a code other than 0.
        var (output, exitCode) = RunPlayer("frames 95\nclick Canvas/Menu/ButtonQuit\nframes 20\nscreen\nframes 20\nscreen\n");
        Assert.Single(output.Split('\n'), line => line == "scene: title_screen");
        Assert.NotEqual(0, exitCode);
    }

    [Fact]
    public void TitleMusicIsRequestedAndPlaysOnceTheDatabaseIsLoaded()
    {
        UISoundManager sound = UISoundManager.sm_instance;
        // Right after the title loads, music is only requested; within five frames the first clip
        // of the title music sound event plays.
        Assert.Equal(UISoundManager.MenuMusicState.TITLE_SCREEN_MUSIC_REQUESTED, sound.m_titleScreenMusicState);
        Engine.RunFrames(5);
        Assert.Equal(UISoundManager.MenuMusicState.TITLE_SCREEN_MUSIC_PLAYING, sound.m_titleScreenMusicState);
        AudioSource music = sound.m_musicSoundSourceTitleScreen.m_audioSourceForOneshotSounds;
        Assert.Same(StreamingAssetManager.GetInstance().GetAudioClip(Database.Instance.GetEntry<GameDBSoundEvent>("MUS_TITLE_SCREEN").AudioClips[0]), music.clip);
    }

    [Fact]
    public void BrokenAddonShowsInTheErrorText()
    {
        string addon = Path.Combine(Application.streamingAssetsPath, "Addons", "BrokenTestAddon");
        Directory.CreateDirectory(Path.Combine(addon, "Database"));
        // The addon holds an entry of an unknown type.
        File.WriteAllText(Path.Combine(addon, "Database", "broken.xml"), "<Database><GameDBNoSuchThing ID=\"X\"/></Database>");
        try
        {
            // The title scene is loaded again after the addon exists, so this load meets it.
            SceneManager.LoadScene("title_screen");
            Engine.RunFrames(1);
        }
        finally
        {
            Directory.Delete(addon, true);
        }
        // The error text names the file and the unknown type, while the texture label keeps its
        // string, so the base strings still load beside the broken addon.
        Assert.Contains("broken.xml: Unknown Database Entry type: GameDBNoSuchThing", Shown("Canvas/ErrorText"));
        Assert.DoesNotContain("!LOC!", Shown("Canvas/ButtonTextures/Text"));
    }
}
