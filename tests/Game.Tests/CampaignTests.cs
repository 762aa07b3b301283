// The campaign levels and the challenge, each started from the title's campaign screen with a fresh profile (a level
// that an earlier one unlocks is unlocked in the profile, as finishing that level would) and played through its texts.
public class CampaignTests : ErrorCapture
{
    /// <summary>
    /// This runs after each test. It deletes the temporary directory that StartLevel made and
    /// points persistentDataPath back at the PersistentData folder under dataPath.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        Directory.Delete(Application.persistentDataPath, true);
        Application.persistentDataPath = Path.Combine(Application.dataPath, "PersistentData");
    }

    static void StartLevel(string level, params string[] unlocked)
    {
        // A new temporary directory per start means anything the game writes under
        // persistentDataPath begins empty in each test.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        foreach (string id in unlocked)
        {
            // The key is the level id plus "_Unlocked"; for example, LEVEL_CAMPAIGN_01 gives
            // LEVEL_CAMPAIGN_01_Unlocked. Levels started without ids must already be open in a
            // fresh profile.
            PlayerPrefs.SetInt(id + "_Unlocked", 1);
        }
        Scenes.Start();
        // A fixed 95 frames pass before the menu clicks rather than polling for the buttons.
        Engine.RunFrames(95);
        MainSceneTests.Run("click Canvas/Menu/ButtonCampaign", "click Canvas/CampaignScreen/" + level);
        // The scene is checked only once the loading text object is gone.
        MainSceneTests.RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        Assert.Equal("main_scene_default", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// This is null whenever the text box object is absent, so Assert.Null(TextBox) means the box
    /// has closed.
    /// </summary>
    static string TextBox => Program.Find("Canvas/TutorialTextBox")?.GetComponent<Text>().text;

    static string Localized(string id) => StringTable.GetInstance().GetLocalizedText(id);

    // The text box types the text out; its next button moves the level on.
    static void Next(string shown, string parameter = null)
    {
        // With a parameter, the overload of GetLocalizedText that takes one is used. For example,
        // Next("CHALLENGE_LEVEL_INTRO", "50") expects the intro with 50 filled in.
        string text = parameter == null ? Localized(shown) : StringTable.GetInstance().GetLocalizedText(shown, parameter);
        // Because the box types its text out, the whole text matches only once typing ends, so the
        // click never lands mid-typing. The 300 is the limit handed to RunUntil.
        MainSceneTests.RunUntil(() => TextBox == text, 300);
        MainSceneTests.Run("click Canvas/TutorialTextBox/TutorialTextBoxNextButton");
    }

    // Plays at 10x speed until the text box shows the text, skipping each night with the main panel's button.
    static void PlayUntil(string shown)
    {
        MainSceneTests.RunUntil(() =>
        {
            // This is checked at every RunUntil step, so each night the button is clicked again
            // for as long as it is on screen.
            if (DayTime.Instance.GetShift() == Shift.NIGHT && Program.Find("Canvas/TimePanel/StepOneHourButton") != null)
            {
                MainSceneTests.Run("click Canvas/TimePanel/StepOneHourButton");
            }
            // The limit of 40000 is far larger than in Next because whole game days pass before
            // the awaited text shows.
            return TextBox == Localized(shown);
        }, 40000);
    }

    void AssertNoErrors()
    {
        // This fails on any captured error whose text mentions an exception.
        Assert.DoesNotContain("Exception", m_errors.ToString());
        var screen = new StringWriter();
        Program.Screen(screen);
        // This fails if any text dumped by Program.Screen contains the !LOC! marker.
        Assert.DoesNotContain("!LOC!", screen.ToString());
    }

    [Fact]
    public void CampaignTwoIsWonByRepayingTheLoansThenOpensCampaignOne()
    {
        StartLevel("LEVEL_CAMPAIGN_02");
        // The loan starts at 40000, and two ButtonDecreaseLoan clicks below bring it to 0.
        Assert.Equal(40000, Hospital.Instance.m_state.m_budget.m_loan);
        foreach (string text in new[] { "CAMPAIGN_01_WELCOME", "CAMPAIGN_01_HELP", "CAMPAIGN_02_WELCOME", "CAMPAIGN_02_ROGUE_MANAGER",
                                        "CAMPAIGN_02_BANK_LOANS", "CAMPAIGN_02_BANK_LAST_LOAN", "CAMPAIGN_02_INSURANCE_BOOST", "CAMPAIGN_02_TASK" })
        {
            Next(text);
        }
        // After the last of the eight texts, the box has closed.
        Assert.Null(TextBox);
        AssertNoErrors();
        MainSceneTests.Run("click Canvas/MainPanel/ButtonHospitalManagementBudget", "click Canvas/GameUI/HospitalManagementPanel/TabButtonBudget",
            "click Canvas/GameUI/HospitalManagementPanel/TabBudget/ButtonDecreaseLoan", "click Canvas/GameUI/HospitalManagementPanel/TabBudget/ButtonDecreaseLoan",
            "click Canvas/GameUI/HospitalManagementPanel/CloseButton");
        Assert.Equal(0, Hospital.Instance.m_state.m_budget.m_loan);
        // The in-time text follows only once the loan reaches 0.
        Next("CAMPAIGN_02_TASK_DONE_IN_TIME");
        Next("CAMPAIGN_01_NEW_HOSPITAL");
        // The two extra frames let the switch back to the title screen complete.
        Engine.RunFrames(2);
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_4")));
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_GOOD_CREDIT")));
        Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_02")));
        // No unlocked ids were given at the start, so LEVEL_CAMPAIGN_01 being playable here shows
        // that finishing level 2 unlocked it.
        MainSceneTests.Run("click Canvas/Menu/ButtonCampaign", "click Canvas/CampaignScreen/LEVEL_CAMPAIGN_01");
        MainSceneTests.RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        Next("CAMPAIGN_01_INTRODUCTION");
        AssertNoErrors();
    }

    [Fact]
    public void CampaignOneTreatsPatientsAndMakesProfitDayAfterDayToItsLastText()
    {
        // Level 1 passes its own id because a fresh profile keeps it locked.
        StartLevel("LEVEL_CAMPAIGN_01", "LEVEL_CAMPAIGN_01");
        Next("CAMPAIGN_01_INTRODUCTION");
        Next("CAMPAIGN_01_TASK");
        AssertNoErrors();
        MainSceneTests.Run("key Alpha3");
        // Each PlayUntil waits for a text to show, and the Next after it expects that same text
        // and clicks it away.
        PlayUntil("CAMPAIGN_01_TREATED_FIRST_PATIENTS");
        Next("CAMPAIGN_01_TREATED_FIRST_PATIENTS");
        PlayUntil("CAMPAIGN_01_PROFIT_ONE_DONE");
        Next("CAMPAIGN_01_PROFIT_ONE_DONE");
        PlayUntil("CAMPAIGN_01_TREATED_SECOND_PATIENTS");
        Next("CAMPAIGN_01_TREATED_SECOND_PATIENTS");
        PlayUntil("CAMPAIGN_01_PROFIT_TWO_DONE");
        Next("CAMPAIGN_01_PROFIT_TWO_DONE");
        PlayUntil("CAMPAIGN_01_TREATED_PATIENTS_DONE");
        Next("CAMPAIGN_01_TREATED_PATIENTS_DONE");
        Next("CAMPAIGN_02_NEW_HOSPITAL");
        Engine.RunFrames(2);
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_5")));
        // Finishing level 1 must unlock level 3.
        Assert.True(PlayerProfile.Instance.IsCampaignLevelUnlocked(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_CAMPAIGN_03")));
        AssertNoErrors();
    }

    [Fact]
    public void CampaignThreeOpensEveryDepartmentAndEndsWhenPrestigeAndIncomeHoldThreeDays()
    {
        StartLevel("LEVEL_CAMPAIGN_03", "LEVEL_CAMPAIGN_03");
        foreach (string text in new[] { "CAMPAIGN_03_WELCOME", "CAMPAIGN_03_STATE_SUPPORT", "CAMPAIGN_03_MONEY_OBJECTIVE", "CAMPAIGN_03_PRESTIGE_OBJECTIVE",
                                        "CAMPAIGN_03_HOSPITALIZATION_OBJECTIVE", "CAMPAIGN_02_EVENTS", "CAMPAIGN_03_TASK" })
        {
            Next(text);
        }
        Assert.Null(TextBox);
        // Every department starts unlocked in this level.
        Assert.All(Hospital.Instance.m_departments, department => Assert.False(department.m_departmentPersistentData.m_locked));
        // The level sets three objectives, and reaching two of them ends it.
        Assert.Equal(3, GlobalScriptManager.GetInstance().GetTotalObjectiveCount());
        AssertNoErrors();
        MainSceneTests.Run("key Alpha3");
        // The state's insurer pays well enough for the clinic to make $15000 a day; 3.5 stars and that income, each kept
        // three days, are two of the three objectives, and they end the level.
        PlayUntil("CAMPAIGN_03_TWO_OBJECTIVES_DONE");
        // Both counts are days in a row, so 15000 income or 3.5 prestige must each have held for
        // at least three consecutive days.
        Assert.True(Hospital.Instance.GetIcomeDaysInARow(15000) >= 3 && Hospital.Instance.GetPrestigeDaysInARow(3.5f) >= 3);
        Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(PlayerProfile.Instance.m_currentLevel));
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_6")));
        Next("CAMPAIGN_03_TWO_OBJECTIVES_DONE");
        Assert.Null(TextBox);
        AssertNoErrors();
    }

    [Fact]
    public void TheChallengeIsLostOnADayWhenTooFewPatientsAreTreated()
    {
        StartLevel("LEVEL_CHALLENGE");
        // The challenge intro takes "50" as its parameter and sets a single objective.
        Next("CHALLENGE_LEVEL_INTRO", "50");
        Assert.Equal(1, GlobalScriptManager.GetInstance().GetTotalObjectiveCount());
        // The clinic's doctor is dismissed from the employees table, so nobody is treated that day.
        MainSceneTests.Run("click Canvas/MainPanel/ButtonEmployeeTable", "click Canvas/GameUI/EmployeesTable/TableItemButtonPortrait(Clone)");
        // Clicking the portrait opens the character panel on the department's only doctor.
        // Single() also fails unless there is exactly one doctor.
        Assert.Same(Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_doctors.Single().GetEntity(), CharacterPanelController.DEBUG_Instance.Character);
        MainSceneTests.Run("click Canvas/GameUI/CharacterPanel/ButtonDismiss", "key Alpha3");
        PlayUntil("CHALLENGE_LEVEL_OUTRO_FAIL");
        // The dismissal stays in effect through the failed day.
        Assert.Empty(Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_doctors);
        Next("CHALLENGE_LEVEL_OUTRO_FAIL");
        // After the failure text is clicked, no objectives remain.
        Assert.Equal(0, GlobalScriptManager.GetInstance().GetTotalObjectiveCount());
        // A lost challenge neither finishes the level nor gives its achievement.
        Assert.False(PlayerProfile.Instance.IsCampaignLevelFinished(PlayerProfile.Instance.m_currentLevel));
        Assert.False(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_CHALLENGE")));
        AssertNoErrors();
    }
}
