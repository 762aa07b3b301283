public class MainSceneTests : ErrorCapture
{
    // Starts the program, plays the sandbox level from the title screen and runs until the game's loading text is gone.
    internal static void StartSandbox()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "MainSceneTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        Run("click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/LEVEL_SANDBOX");
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
    }

    internal static void Run(params string[] lines)
    {
        var output = new StringWriter();
        foreach (string line in lines)
        {
            Program.Run(line, output);
        }
        Assert.Equal("", output.ToString());
    }

    internal static void RunUntil(Func<bool> done, int frames = 20000)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Engine.RunFrame();
        }
        Assert.True(done());
    }

    internal static string Maps => Path.Combine(Application.persistentDataPath, "maps");

    [Fact]
    public void SandboxLoadsTheEmptyScenarioThenPaysWagesAutosavesAndRunsIntoTheNextDay()
    {
        StartSandbox();
        Assert.Equal("main_scene_default", SceneManager.GetActiveScene().name);
        Assert.Equal(new Vector2i(32, 32), Hospital.Instance.GetGroundFloor().Size);
        Assert.Equal(Shift.DAY, DayTime.Instance.GetShift());
        // What the building panel's foundations tool and the hiring card do: lay a foundation and hire a day doctor on it.
        MapEditorController.sm_instance.FillFoundations(new Vector2i(4, 4), new Vector2i(14, 14));
        Entity doctor = HireDayDoctor(8, 8);
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        SettingsManager.Instance.m_gameSettings.m_autosaveEnabled.m_value = true;
        Run("key Alpha3");
        Assert.Equal(10, GameTimeController.Instance.TimeMultiplier);
        RunUntil(() => DayTime.Instance.GetDayTimeHours() >= 20);
        Assert.Equal(balance - doctor.GetComponent<EmployeeComponent>().m_state.m_salary, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.True(File.Exists(Path.Combine(Maps, "autosave_D00_H20.zip")));
        Run("click Canvas/TimePanel/StepOneHourButton");
        RunUntil(() => DayTime.Instance.GetDayTimeHours() > 7 && DayTime.Instance.GetDayTimeHours() < 8);
        Assert.Equal(1, DayTime.Instance.GetDay());
        Assert.Equal(6, Hospital.Instance.m_characters.Count);
        Assert.Contains(StringTable.GetInstance().GetLocalizedText("STATISTICS_PERIOD_DAY") + " 1", Program.Find("Canvas/MainPanel/TimeText").GetComponent<Text>().text);
        RunUntil(() => DayTime.Instance.GetDayTimeHours() >= 8);
        Assert.True(File.Exists(Path.Combine(Maps, "autosave_D01_H08.zip")));
    }

    // What the hiring card does: hire a day doctor of the first department's offer and drop them at a tile.
    internal static Entity HireDayDoctor(int x, int y)
    {
        Entity doctor = HiringManager.Instance.HiredCharacter = HiringManager.Instance.m_availableCharacters.m_values[0].m_availableDoctors[0];
        HiringManager.Instance.m_shift = Shift.DAY;
        HiringManager.Instance.Hire(Hospital.Instance.m_activeDepartment.GetEntity(), Hospital.Instance.GetGroundFloor(), new Vector2i(x, y));
        return doctor;
    }

    // What the room tool (a dragged selection) and the object tool (a clicked tile) run on release.
    internal static void Build(string id, int x, int y, int endX = 0, int endY = 0)
    {
        MapEditorController.sm_instance.m_currentObjectDatabaseID = id;
        MapEditorUIController.Instance.m_selectionStart = MapEditorUIController.Instance.m_objectPlacementPosition = new Vector2i(x, y);
        MapEditorUIController.Instance.m_selectionEnd = new Vector2i(endX, endY);
        if (endX > 0)
            MapEditorController.sm_instance.UpdateRoom();
        else
            MapEditorController.sm_instance.UpdateObject();
    }

    // The emergency clinic's rooms on a foundation, their equipment (a pc on each desk, the office chair on its use tile: x - 1, as it faces NW)
    // and a day doctor dropped into the doctor's office.
    internal static Entity BuildClinic()
    {
        MapEditorController.sm_instance.FillFoundations(new Vector2i(4, 4), new Vector2i(14, 14));
        Build("ROOM_TYPE_RECEPTION", 5, 5, 6, 7);
        Build("ROOM_TYPE_WAITING", 8, 5, 10, 7);
        Build("ROOM_TYPE_DOCTORS_OFFICE", 5, 10, 7, 12);
        foreach (int y in new[] { 5, 10 })
        {
            Build("OBJECT_DESK", 6, y);
            Build("OBJECT_PC", 6, y);
            Build("OBJECT_OFFICE_CHAIR", 5, y);
        }
        Build("OBJECT_CHAIR", 7, 10);
        Build("OBJECT_CHAIR", 8, 5);
        Build("OBJECT_CHAIR", 10, 5);
        return HireDayDoctor(6, 12);
    }

    [Fact]
    public void ASmallClinicGetsTheNextDaysInsurancePatientsWhoAreExaminedTreatedPayAndLeave()
    {
        StartSandbox();
        BuildClinic();
        Assert.True(Hospital.Instance.m_activeDepartment.GetEntity().AcceptsOutpatients());
        Run("key Alpha3");
        RunUntil(() => DayTime.Instance.GetShift() == Shift.NIGHT);
        Run("click Canvas/TimePanel/StepOneHourButton");
        RunUntil(() => DayTime.Instance.GetDay() == 1);
        var patients = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>()).Where(p => p?.m_state.m_patientState == PatientState.Spawned).ToList();
        Assert.NotEmpty(patients);
        RunUntil(() => patients.Any(p => p.m_state.m_patientState == PatientState.WaitingSitting));
        // The doctor calls them in, examines, diagnoses and prescribes; the insurance pays the clinic and they go home.
        BehaviorPatient patient = patients.First(p => p.m_state.m_patientState == PatientState.WaitingSitting);
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        RunUntil(() => patient.m_state.m_patientState == PatientState.Left);
        Assert.True(patient.m_state.m_medicalCondition.HasBeenCorrectlyTreated());
        Assert.True(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_incomeClinic > 0);
        Assert.True(Hospital.Instance.m_state.m_budget.m_currentBalance > balance);
    }

    // A character sent elsewhere on the way to a chair gives the chair up, so that another can sit on it.
    [Fact]
    public void ADoctorSentElsewhereOnTheWayToAChairLeavesItFree()
    {
        StartSandbox();
        Entity doctor = BuildClinic();
        TileObject chair = Hospital.Instance.GetGroundFloor().m_tileObjects[8, 5].m_centerObject;
        doctor.GetComponent<WalkComponent>().GoSit(chair);
        Assert.Same(doctor, chair.User);
        doctor.GetComponent<WalkComponent>().SetDestination(new Vector2i(12, 12), 0);
        Assert.Null(chair.User);
    }

    [Fact]
    public void PauseStopsTheClockAndASingleStepAdvancesItOnce()
    {
        StartSandbox();
        Run("key Space");
        double hours = DayTime.Instance.GetDayTimeHours();
        Run("frames 30");
        Assert.Equal(hours, DayTime.Instance.GetDayTimeHours());
        // What the debug panel's step button sets (the panel is hidden outside developer builds).
        GameTimeController.Instance.TimeMultiplier = -1;
        Run("frames 30");
        Assert.True(DayTime.Instance.GetDayTimeHours() > hours);
        Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
        Run("click Canvas/TimePanel/ButtonTime4x");
        Assert.Equal(4, GameTimeController.Instance.TimeMultiplier);
        Run("key Alpha1");
        Assert.Equal(1, GameTimeController.Instance.TimeMultiplier);
        Run("click Canvas/TimePanel/ButtonTime0x", "frames 1");
        Assert.Equal(0, GameTimeController.Instance.TimeMultiplier);
    }

    [Fact]
    public void OkInTheLoadDialogWithNoSavePickedClosesItAndGivesTheInputBack()
    {
        StartSandbox();
        Run("click Canvas/MainPanel/MenuButton", "click Canvas/MainPanel/Menu/LoadButton", "click Canvas/SaveMapPanel(Clone)/ButtonOk", "frames 3");
        Assert.Null(Program.Find("Canvas/SaveMapPanel(Clone)"));
        Assert.Equal(UIState.Normal, UIStateManager.GetInstance().GetState());
        Run("key Return", "frames 1");
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void TheMenuSavesLoadsMakesANewMapAndExitsToTheTitleScreen()
    {
        StartSandbox();
        MapEditorController.sm_instance.FillFoundations(new Vector2i(4, 4), new Vector2i(14, 14));
        uint doctorID = HireDayDoctor(8, 8).GetEntityID();
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        Run("key Space", "click Canvas/MainPanel/MenuButton", "click Canvas/MainPanel/Menu/SaveButton",
            "set Canvas/SaveMapPanel(Clone)/LimitedTextField first save", "click Canvas/SaveMapPanel(Clone)/ButtonOk");
        Assert.True(File.Exists(Path.Combine(Maps, "first save.zip")));
        double saved = DayTime.Instance.GetDayTimeHours();
        int characters = Hospital.Instance.m_characters.Count, floors = Hospital.Instance.m_floors.Count;
        Run("key Space", "frames 300");
        Assert.NotEqual(saved, DayTime.Instance.GetDayTimeHours());
        Run("click Canvas/MainPanel/Menu/LoadButton", "click Canvas/SaveMapPanel(Clone)/Files/List/FileLabelPrefab(Clone)",
            "click Canvas/SaveMapPanel(Clone)/ButtonOk", "frames 3");
        Assert.Equal(saved, DayTime.Instance.GetDayTimeHours());
        Assert.Equal(0, DayTime.Instance.GetDay());
        Assert.Equal(balance, Hospital.Instance.m_state.m_budget.m_currentBalance);
        Assert.Equal(floors, Hospital.Instance.m_floors.Count);
        Assert.Equal(characters, Hospital.Instance.m_characters.Count);
        Assert.Equal(6, Hospital.Instance.m_departments.Count);
        // The loaded doctor keeps its ID; one hired after the load gets another.
        Entity loaded = EntityManager.GetInstance().GetEntity(doctorID);
        Assert.Contains(loaded, Hospital.Instance.m_characters);
        Assert.NotEqual(doctorID, HireDayDoctor(10, 8).GetEntityID());
        Assert.Same(loaded, EntityManager.GetInstance().GetEntity(doctorID));
        // A floor holds at most 96 x 96 tiles: the new map dialog offers no more, and a map of that size starts with no error.
        Run("click Canvas/MainPanel/Menu/NewMapButton");
        foreach (Dropdown size in Program.Find("Canvas/NewMapPanel(Clone)").GetComponentsInChildren<Dropdown>())
        {
            Assert.Equal(96, size.options.Max(option => int.Parse(option.text)));
        }
        Run("set Canvas/NewMapPanel(Clone)/DropdownWidth 3", "set Canvas/NewMapPanel(Clone)/DropdownHeight 3", "click Canvas/NewMapPanel(Clone)/ButtonOk", "frames 30");
        Assert.Equal(new Vector2i(96, 96), Hospital.Instance.GetGroundFloor().Size);
        Assert.Equal("", m_errors.ToString());
        Run("click Canvas/MainPanel/Menu/ExitToMenuButton", "frames 2");
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        // A double-click on the saved game's row loads it (the scene is built once the click's frame is done).
        Run("click Canvas/Menu/ButtonLoad", "click Canvas/LoadScreen/Scroll/Files/FileRow(Clone)");
        Assert.Equal("first save.zip", Program.Find("Canvas/LoadScreen/LimitedTextField/Text").GetComponent<Text>().text);
        Run("click Canvas/LoadScreen/Scroll/Files/FileRow(Clone)");
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        Assert.Equal(saved, DayTime.Instance.GetDayTimeHours());
        Assert.Equal(new Vector2i(32, 32), Hospital.Instance.GetGroundFloor().Size);
    }
}
