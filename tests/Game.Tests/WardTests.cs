// The emergency department's ward and lab, built and staffed through the panels by the start's commands (the run:
// hospital.cmds). Each test ends with an empty error log: the game logs its errors and caught exceptions there.
public class WardTests : ErrorCapture
{
    // Runs hospital.cmds, then the other files of the start's commands, from a new program: a sandbox game with "All unlocked"
    // ticked, and the emergency department built and staffed through the panels. The day's patients and the hiring panel's
    // cards are drawn from the game's random generator: a fixed seed plays the same day. Where a comment asks for a doctor card
    // that shows a specialization (a card showing "..."), the next hire takes the first of the hiring panel's cards that shows
    // it, as a player reads them (CollapseTests.Card: while none does, the panel's reroll button deals new cards).
    internal static void BuildHospital(params string[] files)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "WardTests", Path.GetRandomFileName());
        Scenes.Start();
        UnityEngine.Random.InitState(1);
        string specialization = null;
        try
        {
            foreach (string line in new[] { "hospital.cmds" }.Concat(files).SelectMany(f => File.ReadLines(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", f))))
            {
                if (line.StartsWith("#"))
                {
                    specialization = line.Contains(" card showing \"") ? line.Split('"')[1] : specialization;
                }
                else if (specialization != null && line.EndsWith("/ButtonHire"))
                {
                    Run("click " + CollapseTests.Card(specialization) + "/ButtonHire");
                    specialization = null;
                }
                else if (line != "screen")
                {
                    Run(line);
                }
            }
        }
        finally
        {
            PlayerProfile.Instance.ResetScenarioConfiguration();
        }
    }

    static Department Emergency => Hospital.Instance.m_activeDepartment.GetEntity();

    static string TextOf(string path) => Program.Find(path).GetComponent<Text>().text;

    [Fact]
    public void WardStaffHiredThroughTheHiringPanelCountInTheOnCallRoomAndNursesStation()
    {
        BuildHospital();
        Run("click Canvas/GameModePanel/ButtonLogistics");
        string day = "Canvas/LogisticsPanel/StaffHospitalizationPanel/SegmentItemIconTextText(Clone)";
        Assert.Equal(("Doctors", "1/1"), (TextOf(day + "/TextName"), TextOf(day + "/TextValue")));
        Assert.Equal(("Nurses", "1/1"), (TextOf(day + "#2/TextName"), TextOf(day + "#2/TextValue")));
        Assert.True(Emergency.AcceptsInpatients());
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void AnAnemiaPatientsBloodSampleIsTestedInTheLabAndThePatientIsTreated()
    {
        BuildHospital();
        BehaviorLabSpecialist specialist = Emergency.m_departmentPersistentData.m_labSpecialists.Single().GetEntity().GetComponent<BehaviorLabSpecialist>();
        BehaviorPatient patient = MedicalTests.AddPatient("MC_ANEMIA");
        Run("key Alpha3");
        // The doctor takes the sample in the office; the lab specialist runs it through the analyzer.
        // (Patients the insurers send may have their samples tested first.)
        RunUntil(() => specialist.m_state.m_labSpecialistState == LabSpecialistState.UsingEquipment &&
            specialist.m_state.m_currentLabProcedure.GetEntity().m_state.m_patient.GetEntity() == patient.m_entity);
        RunUntil(() => patient.m_state.m_patientState == PatientState.Left);
        var examinations = patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_finishedExaminations.Select(e => e.m_examination.Entry.DatabaseID.ToString());
        Assert.Equal(new[] { "EXM_INTERVIEW", "EXM_BLOOD_TEST_SAMPLING", "EXM_BLOOD_TEST_LAB" }, examinations);
        Assert.True(patient.m_state.m_medicalCondition.HasBeenCorrectlyTreated());
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void APneumoniaPatientIsTreatedInAnObservationBedAndLeaves()
    {
        BuildHospital();
        BehaviorPatient patient = MedicalTests.AddPatient("MC_PNEUMONIA");
        HospitalizationComponent hospitalization = patient.GetComponent<HospitalizationComponent>();
        Run("key Alpha3");
        RunUntil(() => hospitalization.m_state.m_hospitalizationState == HospitalizationState.InBed);
        Room room = MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>());
        Assert.Equal("ROOM_TYPE_ER_OBSERVATION_ROOM", room.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
        RunUntil(() => patient.m_state.m_patientState == PatientState.Left);
        Assert.True(patient.m_state.m_medicalCondition.HasBeenCorrectlyTreated());
        Assert.True(Emergency.m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization > 0);
        Assert.Equal("", m_errors.ToString());
    }

    // The screen point of the map's tile (x, y) with the camera of a new sandbox game.
    static string At(int x, int y) => "mouse " + Math.Round(960 + 60.3 * (y - x)) + " " + Math.Round(178 + 30.2 * (x + y - 20));

    static void Tap(int x, int y)
    {
        Run(At(x, y), At(x, y) + " down", At(x, y) + " up");
    }

    static void Drag(int x1, int y1, int x2, int y2)
    {
        Run(At(x1, y1), At(x1, y1) + " down", At(x2, y2), At(x2, y2) + " up");
    }

    // The first lines of hospital.cmds: a new sandbox game with "All unlocked" ticked and the foundation (9,9)-(24,24),
    // dragged from its right corner to its left (its top corner is under the building panel).
    static void StartWithFoundation()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "WardTests", Path.GetRandomFileName());
        Scenes.Start();
        Run("frames 95", "click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/ToggleAllUnlocked", "click Canvas/SandboxScreen/LEVEL_SANDBOX", "frames 300");
        PlayerProfile.Instance.ResetScenarioConfiguration();
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonFoundations");
        Drag(9, 24, 24, 9);
    }

    static Room RoomAt(int x, int y) => MapScriptInterface.Instance.GetRoomAt(new Vector2i(x, y), 0);

    // The emergency clinic's optional rooms, from their room buttons: a toilet and a cleaning closet one tile wide (a room's
    // longer side is held to its type's MinWidth, the shorter to its MinHeight), and a common room, each with its object.
    [Fact]
    public void TheToiletsCleaningClosetAndCommonRoomAreBuiltFromTheirRoomButtons()
    {
        StartWithFoundation();
        string rooms = "Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)";
        Run("click Canvas/GameModePanel/ButtonLogistics");
        Assert.Equal(("Toilets", "Common room", "Cleaning closet"), (TextOf(rooms + "#5/TextName"), TextOf(rooms + "#6/TextName"), TextOf(rooms + "#7/TextName")));
        Run("click " + rooms + "#5");
        Drag(23, 10, 23, 11);
        Run("click " + rooms + "#7");
        Drag(23, 13, 23, 14);
        Run("click " + rooms + "#6");
        Drag(23, 19, 24, 20);
        // A toilet, a janitor cart and a chair via Building > Objects > All.
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        Run("click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#24");
        Tap(23, 10);
        Run("click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#13");
        Tap(23, 13);
        Run("click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#6");
        Tap(23, 19);
        Engine.RunFrame();
        Room[] built = { RoomAt(23, 11), RoomAt(23, 14), RoomAt(24, 20) };
        Assert.Equal(new[] { "ROOM_TYPE_WC", "ROOM_TYPE_CLEANING_CLOSET", "ROOM_TYPE_COMMON_ROOM" }, built.Select(room => room?.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString()));
        Assert.All(built, room => Assert.Equal(RoomValidity.OK, room.m_roomPersistentData.m_valid));
        Assert.Equal("", m_errors.ToString());
    }

    // A bed runs along y, its foot at y - 1 of its head facing NW (as placed), and its stretcher spot is at (x + 1, y - 2) of its
    // head, both turned with the bed: in a three-wide room a bed spans the room's width, its head on the far row facing NW and on
    // the near row turned twice with R (SE); nothing may stand on another bed's stretcher spot.
    [Fact]
    public void InAThreeWideObservationRoomBedsStandOnBothLongSidesAndAreUsable()
    {
        StartWithFoundation();
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/RoomPanelHospitalization/SegmentItemIconTextText(Clone)");
        Drag(17, 14, 21, 16);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        Run("click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#2");
        Floor floor = Hospital.Instance.GetGroundFloor();
        int balance = Hospital.Instance.m_state.m_budget.m_currentBalance;
        // The room is (17,14)-(21,16). Facing NW on the near or the middle row the stretcher spot would be outside: refused, nothing spent.
        Tap(17, 14);
        Tap(17, 15);
        Assert.Null(floor.m_tileObjects[17, 14].m_centerObject);
        Assert.Null(floor.m_tileObjects[17, 15].m_centerObject);
        Assert.Equal(balance, Hospital.Instance.m_state.m_budget.m_currentBalance);
        // Turned twice (SE), two beds on the near row, their stretcher spots at (x - 1, 16); turned back (NW), one on the far row
        // between them, its stretcher spot at (20,14).
        Run("key R", "key R");
        Tap(18, 14);
        Tap(21, 14);
        Run("key R", "key R");
        Tap(19, 16);
        TileObject[] beds = { floor.m_tileObjects[18, 14].m_centerObject, floor.m_tileObjects[21, 14].m_centerObject, floor.m_tileObjects[19, 16].m_centerObject };
        Assert.All(beds, bed => Assert.True(bed.HasTag("hospitalization")));
        Assert.Equal(new[] { Direction.SE, Direction.SE, Direction.NW }, beds.Select(bed => bed.Orientation));
        // No part of a placed bed is flagged unusable (the map draws such an object as not accessible).
        Assert.All(beds, bed => Assert.False(bed.m_state.m_compositeParent.GetEntity().HasUnusablePart()));
        Assert.Equal("", m_errors.ToString());
    }
}
