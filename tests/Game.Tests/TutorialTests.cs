// The first tutorial's three levels, each started from the title's campaign screen on its own scenario (a clinic with a patient
// under the player's control; 1b's with a medical cabinet, a lab and its specialist) and played through the start's commands.
// Each test ends with an output free of exceptions and of missing texts.
public class TutorialTests : ErrorCapture
{
    const string Next = "click Canvas/TutorialTextBox/TutorialTextBoxNextButton";
    const string Card = "Canvas/GameUI/CharacterPanel/PatientPanel/";

    public TutorialTests()
    {
        Console.SetOut(m_errors);
    }

    // A fresh profile, the campaign screen's button of the level, and frames until its map is loaded.
    internal static void StartLevel(string level)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "TutorialTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        Run("click Canvas/Menu/ButtonCampaign", "click Canvas/CampaignScreen/" + level);
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
    }

    // Runs until the tutorial's text box shows the text in full.
    static void Shows(string text, int frames = 100)
    {
        string expected = StringTable.GetInstance().GetLocalizedText(text);
        RunUntil(() => Program.Find("Canvas/TutorialTextBox")?.GetComponent<Text>().text == expected, frames);
    }

    // The Next button of each text in turn.
    static void NextShows(params string[] texts)
    {
        foreach (string text in texts)
        {
            Run(Next);
            Shows(text);
        }
    }

    static BehaviorPatient PlayerControlled() => Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>())
        .Single(p => p != null && p.m_state.m_controlMode == PatientControlMode.PlayerControl);

    // A click on the patient's figure on the map opens their card.
    static void ClickFigure(BehaviorPatient patient)
    {
        BoxCollider2D figure = Engine.RootObjects.SelectMany(r => r.GetComponentsInChildren<BoxCollider2D>())
            .First(c => GameObjectManager.Instance.GetEntity(c.gameObject) == patient.m_entity);
        Vector3 point = Camera.main.WorldToScreenPoint(figure.transform.TransformPoint(figure.offset));
        Run($"mouse {point.x} {point.y}", $"mouse {point.x} {point.y} down", $"mouse {point.x} {point.y} up");
    }

    void AssertCleanOutput()
    {
        var screen = new StringWriter();
        Program.Screen(screen);
        Assert.DoesNotContain("!LOC!", screen.ToString() + m_errors);
        Assert.DoesNotContain("Exception", m_errors.ToString());
    }

    [Fact]
    public void Tutorial1TeachesThePatientCardTheExaminationDiagnosisAndTreatmentThenOpensTutorial1a()
    {
        StartLevel("LEVEL_TUTORIAL_01");
        Shows("TUTORIAL_DIAGNOSING_INTRODUCTION");
        NextShows("TUTORIAL_TEXT_WELCOME", "TUTORIAL_TEXT_ZOOM_IN");
        Run("click Canvas/MainPanel/ZoomInButton");
        Shows("TUTORIAL_TEXT_WALL_CONFIGURATION");
        Run("click Canvas/DebugTools/ButtonTransparentWalls0");
        Shows("TUTORIAL_TEXT_SELECT_PATIENT");
        BehaviorPatient patient = PlayerControlled();
        ClickFigure(patient);
        Shows("TUTORIAL_TEXT_PATIENT_CARD");
        NextShows("TUTORIAL_TEXT_LAST_SELECTED", "TUTORIAL_TEXT_PORTRAIT", "TUTORIAL_TEXT_PATIENTS_CONTROL", "TUTORIAL_TEXT_NEEDS_PANEL",
            "TUTORIAL_TEXT_DIAGNOSES", "TUTORIAL_TEXT_SYMPTOMS", "TUTORIAL_TEXT_EXAMINATIONS");
        // The game runs again: the doctor interviews the patient, which leaves one possible diagnosis.
        Shows("TUTORIAL_TEXT_PATIENT_DIAGNOSED", 3000);
        Run("click " + Card + "DiagnosisPossibleStaticSegment/PossibleDiagnosesSegmentStatic/SegmentItemPercentLarge(Clone)0");
        Shows("TUTORIAL_TEXT_TREATMENTS");
        Assert.Equal("MC_TENSION_HEADACHE", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        Run("click " + Card + "AvailableTreatmentsStaticSegment/SegmentItemLarge(Clone)0");
        Shows("TUTORIAL_TEXT_GOOD_JOB");
        NextShows("TUTORIAL_TEXT_CONTINUE", "TUTORIAL_TEXT_OPEN_CARD");
        Assert.Equal("LEVEL_TUTORIAL_01a", PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
        AssertCleanOutput();
    }

    [Fact]
    public void Tutorial1aShowsAComplicatedCaseTheClinicCannotExamineThenOpensTutorial1b()
    {
        StartLevel("LEVEL_TUTORIAL_01a");
        Shows("TUTORIAL_TEXT_OPEN_CARD");
        BehaviorPatient patient = PlayerControlled();
        ClickFigure(patient);
        Shows("TUTORIAL_TEXT_COMPLICATED_CASE");
        // The anemia patient's blood test needs a medical cabinet the clinic lacks: choosing it plans nothing.
        Run("click " + Card + "AvailableExaminationsStaticSegment/SegmentItemLarge(Clone)0");
        Assert.Empty(patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations);
        NextShows("TUTORIAL_TEXT_MISSING_STUFF", "TUTORIAL_TEXT_TOOLTIP");
        // The pointer rests on the examination: its tooltip tells why it can't be chosen.
        Run("hover " + Card + "AvailableExaminationsStaticSegment/SegmentItemLarge(Clone)0", "frames 30");
        var screen = new StringWriter();
        Program.Run("screen", screen);
        Assert.Contains("Canvas/TooltipExamination/TextHeading: Blood test sampling" + Environment.NewLine, screen.ToString());
        Assert.Contains("Canvas/TooltipExamination/TextMain: Blood test sampling  Not available - Equipment unavailable", screen.ToString());
        NextShows("TUTORIAL_TEXT_FIX_MISSING_STUFF", "TUTORIAL_TEXT_FIXED");
        Assert.Equal("LEVEL_TUTORIAL_01b", PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
        AssertCleanOutput();
    }

    [Fact]
    public void Tutorial1bRunsTheBloodTestAndTheTreatedPatientsObjectiveThenFinishesTutorial1()
    {
        StartLevel("LEVEL_TUTORIAL_01b");
        Shows("TUTORIAL_TEXT_FIXED");
        // The time controls stay hidden until the tutorial teaches them.
        Assert.False(Program.Find("Canvas/MainPanel").GetComponent<MainPanelController>().m_buttonTime10x.activeInHierarchy);
        BehaviorPatient patient = PlayerControlled();
        ClickFigure(patient);
        Assert.Equal(StringTable.GetInstance().GetLocalizedText("EXM_BLOOD_TEST_SAMPLING"), Program.Find(Card + "AvailableExaminationsStaticSegment/SegmentItemLarge(Clone)0/Text").GetComponent<Text>().text);
        Run("click " + Card + "AvailableExaminationsStaticSegment/SegmentItemLarge(Clone)0");
        Shows("TUTORIAL_TEXT_BOOKMARK");
        Assert.Equal("EXM_BLOOD_TEST_SAMPLING", patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_plannedExaminations.Single().Entry.DatabaseID.ToString());
        NextShows("TUTORIAL_TEXT_BOOKMARKED", "TUTORIAL_TEXT_CARD_OPTIONS", "TUTORIAL_TEXT_TIME_MANIPULATION");
        Run("click Canvas/TimePanel/ButtonTime10x");
        Shows("TUTORIAL_TEXT_WAITING_FOR_RESULTS");
        Shows("TUTORIAL_TEXT_STAT_LAB_RESULTS", 3000);
        // The bookmarked patient's lab result comes as a popup, which the player closes with its Ok.
        const string popup = "Canvas/NotificationPanel/PopupPanel";
        NextShows("TUTORIAL_TEXT_POP_UP");
        Assert.Equal("Favorite patient lab uncovered", Program.Find(popup + "/TextMessageTitle").GetComponent<Text>().text);
        NextShows("TUTORIAL_TEXT_POP_UP_CLOSE");
        Run("click " + popup + "/ButtonC");
        Assert.Null(Program.Find(popup));
        NextShows("TUTORIAL_TEXT_LOG", "TUTORIAL_TEXT_FINAL_DIAGNOSE", "TUTORIAL_TEXT_PRIORITIES", "TUTORIAL_TEXT_OBJECTIVES");
        // The campaign insurance's objective: a treated patient today.
        Assert.Equal("Treated patients per day: 1", Program.Find("Canvas/ObjectivesPanel/ObjectivePanelPrefab(Clone)/Text").GetComponent<Text>().text);
        // Back at the doctor's, the player diagnoses their patient, prescribes and, once treated, sends them home: the day's treated patient.
        Run(Next);
        RunUntil(() => patient.m_state.m_waitingForPlayer);
        Run("click " + Card + "DiagnosisPossibleStaticSegment/PossibleDiagnosesSegmentStatic/SegmentItemPercentLarge(Clone)0",
            "click " + Card + "AvailableTreatmentsStaticSegment/SegmentItemLarge(Clone)0");
        RunUntil(() => patient.HasBeenTreated() && patient.m_state.m_waitingForPlayer);
        Run("click " + Card + "ButtonSendToAnotherHospital");
        Shows("TUTORIAL_TEXT_TUTORIAL_1_FINISHED", 20000);
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_1")));
        Run(Next, "frames 2");
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Run("click Canvas/Menu/ButtonCampaign");
        Assert.True(Program.Find("Canvas/CampaignScreen/LEVEL_TUTORIAL_01/Star").activeInHierarchy);
        AssertCleanOutput();
    }
}
