// A second floor and an elevator built through the panels on a new sandbox game, and a doctor who rides it. On an upper floor
// the map is drawn 4 tiles higher: its tile (x, y) is under the pointer where floor 0's tile (x + 4, y + 4) is.
public class ElevatorTests : ErrorCapture
{
    // "All unlocked" stays ticked in the player's profile for the next game unless reset.
    public override void Dispose()
    {
        PlayerProfile.Instance.ResetScenarioConfiguration();
        base.Dispose();
    }

    [Fact]
    public void ADoctorRidesTheElevatorBuiltOnBothFloorsUpToTheCommonRoom()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElevatorTests", Path.GetRandomFileName());
        Scenes.Start();
        Run("frames 95", "click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/ToggleAllUnlocked",
            "click Canvas/SandboxScreen/LEVEL_SANDBOX", "frames 300",
            // foundation (9,9)-(24,24), then a floor on it (its tiles and walls copied); the view moves to it
            "click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonFoundations",
            "mouse 1864 571", "mouse 1864 571 down", "mouse 56 571", "mouse 56 571 up", "frames 3",
            "click Canvas/BuildingPanel/ButtonCreateNewFloor", "click Canvas/PanelConfirmAddFloor/ConfirmButton",
            // back on floor 0, Building > Elevators: the elevator at (12,12) stands on every floor
            "click Canvas/MainPanel/FloorDownButton",
            "click Canvas/BuildingPanel/ButtonElevators", "click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)",
            "frames 2", "mouse 960 299", "mouse 960 299 down", "mouse 960 299 up", "frames 2");
        foreach (int floor in new[] { 0, 1 })
        {
            TileObject elevator = Hospital.Instance.m_floors[floor].GetClosestElevator(new Vector2i(20, 20));
            Assert.Equal(("OBJECT_ELEVATOR", new Vector2i(12, 12)), (elevator.m_state.m_gameDBObject.Entry.DatabaseID.ToString(), elevator.m_state.m_position));
        }
        // a doctor hired at (18,12) on floor 0, with no workspace there; then a common room (14,14)-(16,16) with a chair
        // (Objects > All #6) at (15,15) on floor 1
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton", "frames 2",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire", "frames 2",
            "mouse 598 722", "mouse 598 722 down", "mouse 598 722 up", "frames 2", "click Canvas/GameUI/HiringPanel/ButtonClose",
            "click Canvas/MainPanel/FloorUpButton", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#6",
            "mouse 960 661", "mouse 960 661 down", "mouse 960 782", "mouse 960 782 up", "frames 3",
            "click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll",
            "click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#6", "frames 2", "mouse 960 722", "mouse 960 722 down", "mouse 960 722 up",
            "frames 2", "click Canvas/GameModePanel/ButtonGame", "key Alpha3");
        WalkComponent doctor = Hospital.Instance.m_floors[0].m_characters.Single().GetComponent<WalkComponent>();
        RunUntil(() => doctor.m_state.m_walkState == WalkState.ChangingFloor, 3000);
        Assert.Equal((0, new Vector2i(12, 12)), (doctor.Floor.m_floorIndex, doctor.GetCurrentTile()));
        RunUntil(() => doctor.Floor.m_floorIndex == 1 && Hospital.Instance.m_floors[1].m_roomTiles[doctor.GetCurrentTile().m_x, doctor.GetCurrentTile().m_y] != null, 3000);
        Assert.Equal("", m_errors.ToString());
    }
}
