using System.IO.Compression;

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
}
