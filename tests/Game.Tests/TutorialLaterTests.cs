// Tutorials 2, 3 and 4, each started from the title's campaign screen with a fresh profile and played through its steps.
// Each test ends with an empty error log and no text without its string.
public class TutorialLaterTests : ErrorCapture
{
    // The title screen of a fresh profile, the level's button on the campaign screen, and the level loaded.
    static void StartLevel(string level)
    {
        TutorialTests.StartLevel(level);
        Assert.Equal("main_scene_default", SceneManager.GetActiveScene().name);
    }

    static string Message => TutorialController.Instance.m_state.m_currentMessageLocID;

    static string Screen()
    {
        var output = new StringWriter();
        Program.Run("screen", output);
        return output.ToString();
    }

    // The text box's next button, after the text it is on.
    static void Next(string message)
    {
        Assert.Equal(message, Message);
        Assert.DoesNotContain("!LOC!", Screen());
        Run("click Canvas/TutorialTextBox/TutorialTextBoxNextButton");
    }

    // The screen point of a map tile with the camera as it is now (zoomed or moved), on the floor shown.
    static string Point(double x, double y)
    {
        Vector3 iso = IsometricUtils.WorldToIsometric(new Vector3((float)x, (float)y, 0));
        iso.y += Hospital.Instance.m_currentFloorIndex * IsometricUtils.FLOOR_HEIGHT;
        Vector3 point = Camera.main.WorldToScreenPoint(new Vector3(iso.x, iso.y, Camera.main.transform.position.z));
        return "mouse " + Math.Round(point.x) + " " + Math.Round(point.y);
    }

    static void DragNow(double x1, double y1, double x2, double y2)
    {
        Run(Point(x1, y1), Point(x1, y1) + " down", Point(x2, y2), Point(x2, y2) + " up");
    }

    static void TapNow(double x, double y)
    {
        Run(Point(x, y), Point(x, y) + " down", Point(x, y) + " up");
    }

    static void PlaceObjectNow(int button, int x, int y)
    {
        Run("click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#" + button);
        TapNow(x, y);
    }

    // The level's last text: the level finished and its achievement recorded, then its next button returns to the title,
    // where the next level opens from the campaign screen.
    static void Finish(string level, string achievement, string message, string next)
    {
        Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>(level)));
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>(achievement)));
        Next(message);
        Engine.RunFrame();
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Engine.RunFrames(10);
        Run("click Canvas/Menu/ButtonCampaign", "click Canvas/CampaignScreen/" + next);
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
    }

    [Fact]
    public void Tutorial4ShowsTheWardsOfItsHospitalTextByTextAndReturnsToTheTitle()
    {
        StartLevel("LEVEL_TUTORIAL_04");
        foreach (string message in new[] { "WELCOME_HOSPITALIZATION", "HOSPITAL_OVERVIEW", "HOSPITAL_OBSERVATION_SENT", "HOSPITAL_TRAUMA_CENTER_OVERVIEW",
            "HOSPITAL_TRAUMA_CENTER_INFO", "DEPARTMENT_HOSPITALIZATION", "NORMAL_HOSPITALIZATION", "HIGH_HOSPITALIZATION", "ICU_HOSPITALIZATION", "DOCTORS_ROUNDS",
            "NURSES_CHECKUPS", "NURSES_MEDICINE_LUNCH", "DEATH", "HOSPITALIZATION_END" })
        {
            Next("TUTORIAL_TEXT_" + message);
        }
        Engine.RunFrame();
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void Tutorial2BuildsAClinicAndRadiologyStepByStepAndFinishingRecordsTheLevel()
    {
        StartLevel("LEVEL_TUTORIAL_02");
        Next("TUTORIAL_BUILDING_INTRODUCTION");
        Next("TUTORIAL_TEXT_HELLO");
        // Zoomed out twice, the map the tutorial builds on lies between the building panel at the top and the bar at the bottom.
        Run("click Canvas/MainPanel/ZoomOutButton", "click Canvas/MainPanel/ZoomOutButton", "click Canvas/GameModePanel/ButtonBuilding");
        // 400 tiles of foundations, laid in three drags.
        Assert.Equal("TUTORIAL_TEXT_FOUNDATIONS", Message);
        Run("click Canvas/BuildingPanel/ButtonFoundations");
        DragNow(8, 8, 27, 20);
        DragNow(8, 21, 20, 27);
        DragNow(27, 21, 21, 27);
        Next("TUTORIAL_TEXT_CATEGORIES");
        Next("TUTORIAL_TEXT_SUB_CATEGORIES");
        Run("click Canvas/GameModePanel/ButtonLogistics");
        // The plans of the doctor's office, the toilets and the waiting room.
        Assert.Equal("TUTORIAL_TEXT_LOGISTICS_ROOMS", Message);
        Run("frames 3", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#3");
        DragNow(10, 14, 12, 16);
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#5");
        DragNow(14, 10, 15, 11);
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#2");
        DragNow(17, 10, 19, 12);
        Assert.Equal("TUTORIAL_TEXT_BUILD_WALLS", Message);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonWalls");
        DragNow(22, 24.4, 26, 24.4);
        Next("TUTORIAL_TEXT_WALLS_INFO");
        Next("TUTORIAL_TEXT_WALLS_ADDITIONAL_INFO");
        Next("TUTORIAL_TEXT_FLOOR_INFO");
        // A click on a room opens the objects its equipment asks for.
        Assert.Equal("TUTORIAL_TEXT_SELECT_ROOM", Message);
        Run("click Canvas/GameModePanel/ButtonLogistics");
        TapNow(11, 15);
        Next("TUTORIAL_TEXT_EQUIPMENT_INFO");
        Next("TUTORIAL_TEXT_EQUIPMENT_ADDITIONAL_INFO");
        Assert.Equal("TUTORIAL_TEXT_EQUIPMENT_OBJECTIVE", Message);
        // The filtered object list: chair, computer, office chair, desk.
        PlaceObjectNow(4, 11, 14);
        PlaceObjectNow(2, 11, 14);
        PlaceObjectNow(3, 10, 14);
        PlaceObjectNow(1, 12, 14);
        Run("click Canvas/GameModePanel/ButtonLogistics");
        TapNow(14, 11);
        PlaceObjectNow(1, 14, 11);
        Run("click Canvas/GameModePanel/ButtonLogistics");
        TapNow(18, 11);
        PlaceObjectNow(1, 17, 10);
        PlaceObjectNow(1, 19, 10);
        Next("TUTORIAL_TEXT_OPTIONAL_EQUIPMENT");
        // The in-game tutorials' list, and its hiring tutorial.
        Assert.Equal("TUTORIAL_TEXT_INGAME_TUTORIAL", Message);
        Run("click Canvas/TutorialButton");
        Assert.Equal("TUTORIAL_TEXT_INGAME_TUTORIAL_HIRING", Message);
        Run("click Canvas/IngameTutorialListPanel/TutorialButtonPrefab(Clone)");
        // A doctor of the hiring panel, placed in the office.
        Run("click Canvas/IngameTutorialTextBox/IngameTutorialTextBoxNextButton", "click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire");
        // The character is placed 4 tiles back on both axes from the pointer: (11, 16).
        TapNow(15, 20);
        Run("click Canvas/GameUI/HiringPanel/ButtonClose");
        Assert.Equal("TUTORIAL_TEXT_SELECT_RADIOLOGY", Message);
        // The emergency clinic's patients check in at a reception: one with its desk, computer and office chair, and a nurse.
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)");
        DragNow(17, 14, 18, 16);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        PlaceObjectNow(9, 18, 14);
        PlaceObjectNow(7, 18, 14);
        PlaceObjectNow(21, 17, 14);
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton", "click Canvas/GameUI/HiringPanel/ButtonNurses",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire");
        // (17, 15)
        TapNow(21, 19);
        Run("click Canvas/GameUI/HiringPanel/ButtonClose", "click Canvas/GameModePanel/ButtonGame");
        Run("click Canvas/DepartmentSelectionPanel/PrefabButton(Clone)#7", "click Canvas/GameModePanel/ButtonLogistics");
        Assert.Equal("DPT_RADIOLOGY", Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().DatabaseID.ToString());
        Assert.Equal("TUTORIAL_TEXT_BUILD_RADIOLOGY", Message);
        // Radiology's waiting room and lab, their chairs, desk, computer and office chair, and a lab specialist.
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)");
        DragNow(21, 10, 23, 12);
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#2");
        DragNow(21, 14, 22, 16);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        PlaceObjectNow(6, 21, 10);
        PlaceObjectNow(6, 23, 10);
        PlaceObjectNow(9, 22, 14);
        PlaceObjectNow(7, 22, 14);
        PlaceObjectNow(21, 21, 14);
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton", "click Canvas/GameUI/HiringPanel/ButtonLabSpecialists",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire");
        // (21, 16)
        TapNow(25, 20);
        Run("click Canvas/GameUI/HiringPanel/ButtonClose");
        Assert.Equal("TUTORIAL_TEXT_TREAT_PATIENTS", Message);
        Run("click Canvas/GameModePanel/ButtonGame", "key Alpha3");
        RunUntil(() => Message != "TUTORIAL_TEXT_TREAT_PATIENTS", 3000);
        Assert.Equal("TUTORIAL_TEXT_PREFABS_CATEGORY", Message);
        // The room prefabs, and a small room placed from them.
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonPrefabPlace");
        Assert.Equal("TUTORIAL_TEXT_PREFAB_CATEGORY_SELECTED", Message);
        Run("click Canvas/BuildingPanel/PrefabPanel/PrefabButtonPrefab(Clone)");
        TapNow(10, 20);
        Next("TUTORIAL_TEXT_PREFAB_PLACED");
        // The last text records the level finished and its achievement; its next button returns to the title, where tutorial 3 opens.
        Assert.Equal("TUTORIAL_TEXT_TUTORIAL_2_FINISHED", Message);
        Finish("LEVEL_TUTORIAL_02", "ACHIEVEMENT_LEVEL_2", "TUTORIAL_TEXT_TUTORIAL_2_FINISHED", "LEVEL_TUTORIAL_03");
        Assert.Equal("LEVEL_TUTORIAL_03", PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
        Assert.Equal("TUTORIAL_MANAGEMENT_INTRODUCTION", Message);
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void Tutorial3WalksThroughTheManagementPanelsBuildsASurgeryWardAndMovesItsAmbulancePatientToTheIcuToTheEnd()
    {
        StartLevel("LEVEL_TUTORIAL_03");
        Next("TUTORIAL_MANAGEMENT_INTRODUCTION");
        Next("TUTORIAL_TEXT_WELCOME_MANAGEMENT");
        Assert.Equal("TUTORIAL_TEXT_DEPARTMENT_CARD_OPEN", Message);
        Run("click Canvas/GameModePanel/ButtonLogistics");
        Next("TUTORIAL_TEXT_DEPARTMENT_CARD_INFO");
        Next("TUTORIAL_TEXT_CHIEF_INFO");
        Next("TUTORIAL_TEXT_CERTAINTY");
        Assert.Equal("TUTORIAL_TEXT_HIRING", Message);
        Run("click Canvas/LogisticsPanel/DepartmentHeading/ButtonHire");
        foreach (string message in new[] { "HIRING_SELECTED", "HIRING_OPTIONS", "HIRING_AGENCY", "HIRE_EMPLOYEE_INFO", "WORKSPACES" })
        {
            Next("TUTORIAL_TEXT_" + message);
        }
        // An employee's card, opened from the employees table.
        Assert.Equal("TUTORIAL_TEXT_EMPLOYEE_CARD", Message);
        Run("click Canvas/GameUI/HiringPanel/ButtonClose", "click Canvas/MainPanel/ButtonEmployeeTable", "frames 1", "click Canvas/GameUI/EmployeesTable/TableItemButtonPortrait(Clone)",
            "frames 1", "click Canvas/GameUI/EmployeesTable/Heading/ClosePanelButton");
        foreach (string message in new[] { "LEVELS", "SKILLS", "SPECIALIZATIONS", "SECOND_SPECIALIZATION", "ROLES" })
        {
            Next("TUTORIAL_TEXT_EMPLOYEE_CARD_" + message);
        }
        Assert.Equal("TUTORIAL_TEXT_NIGHT_SHIFT", Message);
        Run("click Canvas/GameUI/CharacterPanel/ButtonClose", "click Canvas/LogisticsPanel/ButtonNightShift");
        // The hospital management's tabs, each opened as its text asks.
        Assert.Equal("TUTORIAL_TEXT_DEPARTMENTS", Message);
        Run("click Canvas/MainPanel/ButtonHospitalManagementDepartments");
        Next("TUTORIAL_TEXT_DEPARTMENTS_OPENED");
        foreach (var (message, tab) in new[] { ("INSURANCE_COMPANY", "Insurance"), ("AMBULANCE", "Ambulances"), ("BUDGET", "Budget"), ("STATISTICS", "Statistics") })
        {
            Assert.Equal("TUTORIAL_TEXT_" + message, Message);
            Run("click Canvas/GameUI/HospitalManagementPanel/TabButton" + tab);
            Next("TUTORIAL_TEXT_" + message + "_OPENED");
        }
        Next("TUTORIAL_TEXT_DEPARTMENT_HOSPITALIZATION_INFO");
        // General surgery's ward: an inpatient ward with a bed, an on-call room and a nurses' station with their desks, a doctor and a nurse.
        Assert.Equal("TUTORIAL_TEXT_BUILD_DEPARTMENT_HOSPITALIZATION", Message);
        Run("click Canvas/GameUI/HospitalManagementPanel/CloseButton", "click Canvas/DepartmentSelectionPanel/PrefabButton(Clone)#3", "click Canvas/GameModePanel/ButtonLogistics");
        Assert.Equal("DPT_GENERAL_SURGERY_DEPARTMENT", Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().DatabaseID.ToString());
        // The view is put on floor 1; the map's rooms are on the ground floor.
        Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
        Run("click Canvas/MainPanel/FloorDownButton", "click Canvas/MainPanel/ZoomOutButton", "click Canvas/MainPanel/ZoomOutButton", "frames 3",
            "click Canvas/LogisticsPanel/RoomPanelHospitalization/SegmentItemIconTextText(Clone)", "frames 3");
        DragNow(22, 15, 24, 17);
        Run("click Canvas/LogisticsPanel/RoomPanelHospitalization/SegmentItemIconTextText(Clone)#2");
        DragNow(26, 14, 27, 16);
        Run("click Canvas/LogisticsPanel/RoomPanelHospitalization/SegmentItemIconTextText(Clone)#3");
        DragNow(26, 18, 27, 20);
        // Objects > All: hospital bed #2, desk #9, computer #7, office chair #21.
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        PlaceObjectNow(2, 23, 17);
        foreach (int y in new[] { 14, 18 })
        {
            PlaceObjectNow(9, 27, y);
            PlaceObjectNow(7, 27, y);
            PlaceObjectNow(21, 26, y);
        }
        // A doctor whose card shows the department's specialization, and a nurse; hires are placed 4 tiles back on both axes from the pointer:
        // (26, 16) and (26, 20).
        GameDBDepartment surgery = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType();
        int card = HiringManager.Instance.m_availableCharacters[surgery].m_availableDoctors.FindIndex(d => d.GetComponent<EmployeeComponent>().HasSkill(surgery.FirstDoctorSpecialization.Entry)) + 1;
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton", "click Canvas/GameUI/HiringPanel/ButtonDoctors",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)" + (card > 1 ? "#" + card : "") + "/ButtonHire");
        TapNow(30, 20);
        Run("click Canvas/GameUI/HiringPanel/ButtonNurses", "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire");
        TapNow(30, 24);
        Run("click Canvas/GameUI/HiringPanel/ButtonClose");
        Assert.True(Hospital.Instance.m_activeDepartment.GetEntity().AcceptsInpatients());
        // The working ward brings the level's patient, whom the map's ambulance fetches and carries to the trauma center.
        RunUntil(() => Message == "TUTORIAL_TEXT_AMBULANCE_PATIENT", 100);
        Run("key Alpha3");
        BehaviorPatient patient = Hospital.Instance.m_characters.Select(c => c.GetComponent<BehaviorPatient>()).Single(p => p != null && p.m_state.m_fromLevel);
        RunUntil(() => patient.GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance, 3000);
        // Six seconds after the ambulance's stretcher sets off to the ward, the player clicks the patient's figure and takes control.
        RunUntil(() => Message == "TUTORIAL_TEXT_AMBULANCE_PATIENT_SELECT", 4000);
        BoxCollider2D figure = Engine.RootObjects.SelectMany(r => r.GetComponentsInChildren<BoxCollider2D>()).First(c => GameObjectManager.Instance.GetEntity(c.gameObject) == patient.m_entity);
        Vector3 point = Camera.main.WorldToScreenPoint(figure.transform.TransformPoint(figure.offset));
        Run($"mouse {point.x} {point.y}", $"mouse {point.x} {point.y} down", $"mouse {point.x} {point.y} up", "click Canvas/GameUI/CharacterPanel/ButtonFavoritePatient");
        Assert.Equal(PatientControlMode.PlayerControl, patient.m_state.m_controlMode);
        foreach (string message in new[] { "HOSPITAL_OVERVIEW", "HOSPITAL_OBSERVATION", "HOSPITAL_OBSERVATION_INFO", "HOSPITAL_TRAUMA_CENTER_OVERVIEW", "HOSPITAL_TRAUMA_CENTER_INFO" })
        {
            Next("TUTORIAL_TEXT_" + message);
        }
        Assert.Equal("TUTORIAL_TEXT_HOSPITAL_TRAUMA_CENTER_TASK", Message);
        // Once in bed, the player picks the diagnosis on the patient's card.
        RunUntil(() => patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState == HospitalizationState.InBed, 3000);
        Run("click Canvas/GameUI/CharacterPanel/PatientPanel/DiagnosisPossibleStaticSegment/PossibleDiagnosesSegmentStatic/SegmentItemPercentLarge(Clone)0");
        foreach (string message in new[] { "DEPARTMENT_HOSPITALIZATION", "NORMAL_HOSPITALIZATION", "HIGH_HOSPITALIZATION", "ICU_HOSPITALIZATION" })
        {
            Next("TUTORIAL_TEXT_" + message);
        }
        Assert.Equal("TUTORIAL_TEXT_CHANGE_DEPARTMENT", Message);
        // The intensive care unit, the fifth department.
        Run("click Canvas/GameUI/CharacterPanel/ButtonSelectDepartmentSmall", "click Canvas/GameUI/CharacterPanel/AssignToDepartmentPanel/PrefabButton(Clone)#5");
        Assert.Equal("DPT_ICU", patient.GetDepartment().GetDepartmentType().DatabaseID.ToString());
        Assert.Equal("TUTORIAL_TEXT_CHANGE_DEPARTMENT_WAIT", Message);
        RunUntil(() => Message != "TUTORIAL_TEXT_CHANGE_DEPARTMENT_WAIT", 4000);
        foreach (string message in new[] { "DOCTORS_ROUNDS", "NURSES_CHECKUPS", "NURSES_MEDICINE_LUNCH", "DEATH" })
        {
            Next("TUTORIAL_TEXT_" + message);
        }
        // The patient is stable: the tutorial brings more ambulance patients, and when they are stable too it records the level finished and
        // its achievement; the last text's next button returns to the title, where tutorial 4 opens.
        Assert.Equal("TUTORIAL_TEXT_TREAT_AMBULACE_PATIENTS", Message);
        RunUntil(() => Message != "TUTORIAL_TEXT_TREAT_AMBULACE_PATIENTS", 6000);
        Assert.Equal("TUTORIAL_TEXT_HOSPITALIZATION_END", Message);
        Finish("LEVEL_TUTORIAL_03", "ACHIEVEMENT_LEVEL_3", "TUTORIAL_TEXT_HOSPITALIZATION_END", "LEVEL_TUTORIAL_04");
        Assert.Equal("TUTORIAL_TEXT_WELCOME_HOSPITALIZATION", Message);
        Assert.Equal("", m_errors.ToString());
    }
}
