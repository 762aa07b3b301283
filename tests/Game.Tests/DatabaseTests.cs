// Each test reads the base data itself (a base read replaces all that was loaded), so the order of tests does not matter.
public class DatabaseTests : IDisposable
{
    /// <summary>
    /// The general-medicine skill that the add-on files rewrite. The broken-addon test expects its
    /// shipped icon index, 500, to come back after a failed read.
    /// </summary>
    const string Skill = "SKILL_DOC_QUALIF_GENERAL_MEDICINE";
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty temporary
    /// directory, and Dispose deletes it with every file in it.
    /// </summary>
    readonly string m_addon = Directory.CreateTempSubdirectory().FullName;

    public DatabaseTests() => ReadBase();

    public void Dispose()
    {
        Directory.Delete(m_addon, true);
        // Reloads the shipped data so that the add-on entries this test merged do not stay in the
        // process-wide Database for later tests.
        ReadBase();
    }

    /// <summary>
    /// Passes false for the shipped data; the add-on reads below pass true and merge onto what is
    /// loaded.
    /// </summary>
    public static void ReadBase() => Database.Instance.ReadFiles(Application.streamingAssetsPath + "/Database/", false);

    static T Get<T>(string id) where T : DatabaseEntry => Database.Instance.GetEntry<T>(id);

    string WriteAddon(string file, string entries)
    {
        // Only the root element is opened here, so each caller's entries text must close it; the
        // unclosed broken case relies on this. The full path is returned so that the error message
        // prefix can be matched.
        File.WriteAllText(Path.Combine(m_addon, file), "<Database>" + entries);
        return Path.Combine(m_addon, file);
    }

    [Fact]
    public void ShippedDataLoadsWithoutErrorAndResolvesItsReferences()
    {
        TextWriter stderr = Console.Error;
        StringWriter errors = new StringWriter();
        Console.SetError(errors);
        try { ReadBase(); } finally { Console.SetError(stderr); }
        Assert.Equal("", errors.ToString());
        Assert.True(Database.Instance.Loaded);
        GameDBExamination interview = Get<GameDBExamination>("EXM_INTERVIEW");
        Assert.Same(interview, Get<GameDBMedicalCondition>("MC_TENSION_HEADACHE").Examinations[0].Entry);
        Assert.Equal(5, interview.ReferencedByMedicalConditionCount);
    }

    [Fact]
    public void AddonReplacesAnEntryInPlaceAndAddsAnother()
    {
        WriteAddon("skills.xml", $"<GameDBSkill ID=\"{Skill}\"><IconIndex>7</IconIndex></GameDBSkill><GameDBSkill ID=\"SKILL_ADDON\"/></Database>");
        // Taken before the add-on read. The replaced skill keeps its slot at index 0 and the new
        // one lands at index count, so the length grows by exactly one.
        int count = Database.Instance.GetEntries<GameDBSkill>().Length;
        Database.Instance.ReadFiles(m_addon, true);
        GameDBSkill[] skills = Database.Instance.GetEntries<GameDBSkill>();
        Assert.Equal(count + 1, skills.Length);
        Assert.Equal((Skill, 7), (skills[0].DatabaseID.ToString(), skills[0].IconIndex));
        Assert.Same(Get<GameDBSkill>("SKILL_ADDON"), skills[count]);
        // The examination's qualification reference must be the same object as the updated entry,
        // which shows that the entry was replaced in place and not swapped for a new object.
        Assert.Same(skills[0], Get<GameDBExamination>("EXM_INTERVIEW").Procedure.RequiredDoctorQualifications[0].Entry);
    }

    [Fact]
    public void BrokenAddonNamesTheFileAndLeavesTheDataAsItWas()
    {
        WriteAddon("a.xml", $"<GameDBSkill ID=\"{Skill}\"><IconIndex>7</IconIndex></GameDBSkill></Database>");
        // Two failures: an entry type that does not exist, and an element that is never closed.
        // b.xml is rewritten on each pass.
        foreach (string broken in new[] { "<GameDBNoSuchType ID=\"X\"/></Database>", "<GameDBSkill ID=\"X\">" })
        {
            string file = WriteAddon("b.xml", broken);
            Exception e = Assert.ThrowsAny<Exception>(() => Database.Instance.ReadFiles(m_addon, true));
            Assert.StartsWith(file + ": ", e.Message);
            Assert.True(Database.Instance.Loaded);
            // a.xml would set the icon index to 7, yet it stays 500: a failing read applies
            // nothing from the add-on directory.
            Assert.Equal(500, Get<GameDBSkill>(Skill).IconIndex);
        }
    }

    [Fact]
    public void GetEntryOfAnUnknownIdOrTypeGivesNull()
    {
        Assert.Null(Get<GameDBSkill>("SKILL_NO_SUCH"));
        Assert.Null(Get<GameDBIngameTutorial>("TUTORIAL_NO_SUCH"));
    }
}
