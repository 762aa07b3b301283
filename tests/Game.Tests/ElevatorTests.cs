// A second floor and an elevator built through the building panel on a new sandbox game. On an upper floor the map is drawn
// 4 tiles higher: its tile (x, y) is under the pointer where floor 0's tile (x + 4, y + 4) is.
public class ElevatorTests : ErrorCapture
{
    [Fact]
    public void AnElevatorIsBuiltOnANewFloorAndOnFloor0AtTheSameTile()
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
        Assert.Equal(3, Hospital.Instance.m_floors.Count);
        // A walker changing floors looks for the elevators of each floor by their tag (Floor.UpdateElevatorAccessibility).
        foreach (int floor in new[] { 0, 1 })
        {
            TileObject elevator = Hospital.Instance.m_floors[floor].GetClosestElevator(new Vector2i(20, 20));
            Assert.Equal(("OBJECT_ELEVATOR", new Vector2i(12, 12)), (elevator.m_state.m_gameDBObject.Entry.DatabaseID.ToString(), elevator.m_state.m_position));
        }
        Assert.Equal("", m_errors.ToString());
    }
}
