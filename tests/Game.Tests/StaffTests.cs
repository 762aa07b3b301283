// Staff through the game's own UI, with the camera of a new sandbox game: a doctor dropped at the tile (11, 17) stands
// at the screen's (1321, 419) and a nurse at (10, 12) at (1081, 238); their click boxes rise from there.
public class StaffTests
{
    static Department Emergency => Hospital.Instance.m_activeDepartment.GetEntity();

    // Runs the lines with the console's error output caught, and gives what the game logged there (exceptions of Update and handlers).
    static string Errors(params string[] lines)
    {
        TextWriter error = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try
        {
            Run(lines);
        }
        finally
        {
            Console.SetError(error);
        }
        return log.ToString();
    }

    // A sandbox game with a foundation, a day doctor at (11, 17) and a day nurse at (10, 12), hired as the hiring card does; paused.
    static (Entity doctor, Entity nurse) StartWithStaff()
    {
        StartSandbox();
        MapEditorController.sm_instance.FillFoundations(new Vector2i(9, 9), new Vector2i(20, 20));
        Entity doctor = HireDayDoctor(11, 17);
        Entity nurse = HiringManager.Instance.HiredCharacter = HiringManager.Instance.m_availableCharacters.m_values[0].m_availableNurses[0];
        HiringManager.Instance.Hire(Emergency, Hospital.Instance.GetGroundFloor(), new Vector2i(10, 12));
        Run("key Space", "frames 2");
        return (doctor, nurse);
    }

    [Fact]
    public void TheHiringPanelDropsAHiredDoctorAndNurseOnTheirTilesAndClosesWithItsButton()
    {
        StartSandbox();
        MapEditorController.sm_instance.FillFoundations(new Vector2i(9, 9), new Vector2i(20, 20));
        // The pointer is 4 tiles further on each axis than the tile a hire is dropped on: (15, 21) and (14, 16).
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire", "mouse 1322 661", "mouse 1322 661 down", "mouse 1322 661 up",
            "click Canvas/GameUI/HiringPanel/ButtonNurses",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire", "mouse 1081 480", "mouse 1081 480 down", "mouse 1081 480 up");
        Assert.Equal(new Vector2i(11, 17), Emergency.m_departmentPersistentData.m_doctors.Single().GetEntity().GetComponent<WalkComponent>().GetCurrentTile());
        Assert.Equal(new Vector2i(10, 12), Emergency.m_departmentPersistentData.m_nurses.Single().GetEntity().GetComponent<WalkComponent>().GetCurrentTile());
        Run("click Canvas/GameUI/HiringPanel/ButtonClose");
        Assert.Null(Program.Find("Canvas/GameUI/HiringPanel"));
    }

    [Fact]
    public void TheCharacterPanelOpensOnAMapClickRenamesMovesToADepartmentSwitchesShiftFiresAndFollows()
    {
        (Entity doctor, Entity nurse) = StartWithStaff();
        string errors = Errors("mouse 1321 450", "mouse 1321 450 down", "mouse 1321 450 up",
            "click Canvas/GameUI/CharacterPanel/NameCharacterButton", "set Canvas/GameUI/CharacterPanel/NameCharacterPanel/TextName Gregory",
            "set Canvas/GameUI/CharacterPanel/NameCharacterPanel/TextLastName House", "click Canvas/GameUI/CharacterPanel/NameCharacterPanel/ButtonConfirm");
        Assert.Equal("Gregory House ", doctor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName());
        Assert.Equal("Gregory House ", Program.Find("Canvas/GameUI/CharacterPanel/CharacterTab(Clone)0/Text").GetComponent<Text>().text);
        // The nurse, by a click on the map: to the second department, to the night shift, then fired.
        errors += Errors("mouse 1081 270", "mouse 1081 270 down", "mouse 1081 270 up",
            "click Canvas/GameUI/CharacterPanel/ButtonAssignToDepartment", "click Canvas/GameUI/CharacterPanel/AssignToDepartmentPanel/PrefabButton(Clone)#2",
            "click Canvas/GameUI/CharacterPanel/ButtonSwtichShift");
        Department second = Hospital.Instance.m_departments[1];
        Assert.Same(second, nurse.GetComponent<EmployeeComponent>().m_state.m_department.GetEntity());
        Assert.Equal(Shift.NIGHT, nurse.GetComponent<EmployeeComponent>().m_state.m_shift);
        // Back on the doctor's tab, the camera follows them while the fired nurse leaves.
        errors += Errors("click Canvas/GameUI/CharacterPanel/ButtonDismiss", "click Canvas/GameUI/CharacterPanel/CharacterTab(Clone)0",
            "click Canvas/GameUI/CharacterPanel/ButtonFollow", "key Alpha3");
        RunUntil(() => !Hospital.Instance.m_characters.Contains(nurse));
        Assert.Empty(second.m_departmentPersistentData.m_nurses);
        errors += Errors("key Space", "frames 1");
        Vector3 followed = IsometricUtils.WorldToIsometric(doctor.GetComponent<WalkComponent>().m_state.m_currentPosition);
        Assert.Equal(new Vector2(followed.x, followed.y), (Vector2)Camera.main.transform.position);
        Assert.DoesNotContain("Exception", errors);
    }

    [Fact]
    public void TheEmployeesTableListsTheStaffAndARowOpensTheirCharacterPanel()
    {
        (Entity doctor, Entity nurse) = StartWithStaff();
        string errors = Errors("click Canvas/MainPanel/ButtonEmployeeTable", "frames 2");
        string name = nurse.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        Assert.Equal(name, Program.Find("Canvas/GameUI/EmployeesTable/TableItemButtonPortrait(Clone)#2/Text").GetComponent<Text>().text);
        errors += Errors("click Canvas/GameUI/EmployeesTable/TableItemButtonPortrait(Clone)#2", "frames 2");
        Assert.Same(nurse, CharacterPanelController.DEBUG_Instance.Character);
        Assert.Equal(name.Trim(), Program.Find("Canvas/GameUI/CharacterPanel/NameText").GetComponent<Text>().text);
        Assert.DoesNotContain("Exception", errors);
    }
}
