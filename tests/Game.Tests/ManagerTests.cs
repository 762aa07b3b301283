using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Each test keeps its PlayerPrefs and saves in a fresh persistent data folder.
public class ManagerTests : IDisposable
{
    public ManagerTests()
    {
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        if (!Database.Instance.Loaded)
        {
            Database.Instance.ReadFiles(Application.streamingAssetsPath + "/Database/", false);
        }
    }

    public void Dispose()
    {
        Directory.Delete(Application.persistentDataPath, true);
        Application.persistentDataPath = Path.Combine(Application.dataPath, "PersistentData");
    }

    // The shipped achievements name no statistic, so the test gives one a threshold for its run.
    [Fact]
    public void StatisticReachingAnAchievementsValueUnlocksItAndLoadKeepsItUnlocked()
    {
        GameDBAchievement builder = Database.Instance.GetEntry<GameDBAchievement>(AchievementManager.ACHIEVEMENT_BUILDER);
        builder.StatisticRef = new DatabaseEntryRef<GameDBStatistic>(Database.Instance.GetEntry<GameDBStatistic>("STAT_BUILD_OBJ"));
        builder.StatisticValue = 2;
        try
        {
            PlayerStatistics.Instance.Load();
            AchievementManager.Instance.Load();
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ");
            Assert.False(AchievementManager.Instance.IsAchievementUnlocked(builder));
            PlayerStatistics.Instance.IncrementStatistic("STAT_BUILD_OBJ");
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(builder));
            AchievementManager.Instance.Load();
            Assert.True(AchievementManager.Instance.IsAchievementUnlocked(builder));
        }
        finally
        {
            builder.StatisticRef = null;
            builder.StatisticValue = 0;
        }
    }

    // A save zip holding the shipped empty scenario and an entry "../escaped.txt", loaded from the title screen's load screen.
    // DotNetZip alone would write that entry into the maps folder; the guard skips it.
    [Fact]
    public void SaveZipEntryPointingOutsideTheMapsFolderIsNotExtracted()
    {
        string maps = Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "maps")).FullName;
        using (ZipArchive zip = ZipFile.Open(Path.Combine(maps, "evil.zip"), ZipArchiveMode.Create))
        {
            zip.CreateEntryFromFile(Path.Combine(Application.streamingAssetsPath, "Scenarios", "beta_sc_empty.xml"), "evil.xml");
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("../escaped.txt").Open()))
            {
                writer.Write("outside");
            }
        }
        Scenes.Start();
        SceneManager.LoadScene("title_screen");
        Engine.RunFrame();
        Program.Run("click Canvas/Menu/ButtonLoad", TextWriter.Null);
        Program.Run("click Canvas/LoadScreen/Scroll/Files/FileRow(Clone)", TextWriter.Null);
        Program.Run("click Canvas/LoadScreen/ButtonOk", TextWriter.Null);
        for (int i = 0; i < 300 && PlayerProfile.Instance.m_currentSave != null; i++)
        {
            Engine.RunFrame();
        }
        Assert.Null(PlayerProfile.Instance.m_currentSave);
        Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "escaped.txt", SearchOption.AllDirectories));
    }

    // A doctor hired, the game saved and loaded through the menu, then a second doctor hired the way the hiring card does it:
    // the loaded doctor keeps its ID, the new one gets another, and no entity is registered twice.
    [Fact]
    public void ACharacterHiredAfterLoadingASaveGetsAnIDOfItsOwn()
    {
        Scenes.Start();
        Engine.RunFrames(95);
        foreach (string line in new[] { "click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/LEVEL_SANDBOX" })
            Program.Run(line, TextWriter.Null);
        for (int i = 0; i < 20000 && Program.Find("Canvas/LoadingText") != null; i++)
            Engine.RunFrame();
        MapEditorController.sm_instance.FillFoundations(new Vector2i(4, 4), new Vector2i(14, 14));
        Func<int, Entity> hire = x =>
        {
            Entity character = HiringManager.Instance.HiredCharacter = HiringManager.Instance.m_availableCharacters.m_values[0].m_availableDoctors[0];
            HiringManager.Instance.m_shift = Shift.DAY;
            HiringManager.Instance.Hire(Hospital.Instance.m_activeDepartment.GetEntity(), Hospital.Instance.GetGroundFloor(), new Vector2i(x, 8));
            return character;
        };
        uint savedID = hire(8).GetEntityID();
        foreach (string line in new[] { "key Space", "click Canvas/MainPanel/MenuButton", "click Canvas/MainPanel/Menu/SaveButton" })
            Program.Run(line, TextWriter.Null);
        Program.Find("Canvas/SaveMapPanel(Clone)/LimitedTextField").GetComponent<InputField>().text = "first";
        TextWriter error = Console.Error;
        StringWriter errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            foreach (string line in new[] { "click Canvas/SaveMapPanel(Clone)/ButtonOk", "click Canvas/MainPanel/Menu/LoadButton",
                "click Canvas/SaveMapPanel(Clone)/Files/List/FileLabelPrefab(Clone)", "click Canvas/SaveMapPanel(Clone)/ButtonOk", "frames 3" })
                Program.Run(line, TextWriter.Null);
            Entity loaded = Hospital.Instance.m_characters.Single();
            Entity hired = hire(10);
            Assert.Equal(savedID, loaded.GetEntityID());
            Assert.NotEqual(loaded.GetEntityID(), hired.GetEntityID());
            Assert.Same(loaded, EntityManager.GetInstance().GetEntity(loaded.GetEntityID()));
            Assert.Same(hired, EntityManager.GetInstance().GetEntity(hired.GetEntityID()));
        }
        finally
        {
            Console.SetError(error);
        }
        Assert.DoesNotContain("Duplicate entity", errors.ToString());
    }
}
