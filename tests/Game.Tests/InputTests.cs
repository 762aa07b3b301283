// What a player does with the mouse reaches the game: through the start's own commands, with the camera of a new sandbox game
// (the map's tile (9, 9) is at the screen's (960, 117) and (20, 20) at (960, 781)).
public class InputTests
{
    /// <summary>
    /// These are read fresh on each use, so each one reflects the game's current state.
    /// </summary>
    static Floor Ground => Hospital.Instance.GetGroundFloor();
    /// <summary>
    /// The balance is read before and after an action to show that the action cost money.
    /// </summary>
    static int Balance => Hospital.Instance.m_state.m_budget.m_currentBalance;

    // Lays the foundation (9, 9)-(20, 20) as a player does: the building panel's foundations button, then a drag on the map.
    static void LayFoundations()
    {
        // The pointer moves to each screen point before the press and the release, so the game
        // sees where the drag starts and ends.
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonFoundations",
            "mouse 960 117", "mouse 960 117 down", "mouse 960 781", "mouse 960 781 up");
    }

    [Fact]
    public void AfterAPanelClickAMouseDragOnTheMapLaysFoundationsAndPaysForThem()
    {
        StartSandbox();
        int balance = Balance;
        LayFoundations();
        // Tile (15, 15) lies inside the dragged area (9, 9)-(20, 20).
        Assert.Equal(FoundationsLayer.FOUNDATIONS, Ground.m_mapPersistentData.m_foundationsLayer.m_foundations[15, 15]);
        Assert.True(Balance < balance);
        // The wheel zooms the map out and in again.
        float size = Camera.main.orthographicSize;
        // Scrolling down, -1, makes the orthographic size larger, which zooms out. Exact equality
        // after scrolling up shows that one step out and one step in cancel exactly.
        Run("scroll -1");
        Assert.True(Camera.main.orthographicSize > size);
        Run("scroll 1");
        Assert.Equal(size, Camera.main.orthographicSize);
    }

    [Fact]
    public void OnANewUpperFloorTheArrowKeysPanTheViewToThatFloorsFarCorner()
    {
        StartSandbox();
        LayFoundations();
        // Confirming the new floor switches the view to it, so the current floor index becomes 1.
        Run("click Canvas/BuildingPanel/ButtonCreateNewFloor", "click Canvas/PanelConfirmAddFloor/ConfirmButton");
        Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
        // Twenty presses take the view as far as it pans in that direction.
        for (int i = 0; i < 20; i++)
            Run("key UpArrow");
        Vector2f view = CameraController.sm_instance.GetWorldPosition(true);
        // Rounding to whole tiles keeps the check independent of where inside a tile the pan
        // stops.
        Assert.Equal((31f, 31f), ((float)Math.Round(view.m_x), (float)Math.Round(view.m_y)));
    }

    [Fact]
    public void AnObjectButtonOfTheBuildingPanelPlacesItsObjectWithAClick()
    {
        StartSandbox();
        LayFoundations();
        int balance = Balance;
        // The sixth button of the All objects list. A click at screen (900, 208) lands on tile
        // (11, 10), which the next check tests for an object.
        Run("click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll",
            "click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#6", "mouse 900 208", "mouse 900 208 down", "mouse 900 208 up");
        Assert.True(Ground.IsAnyObjectAt(new Vector2i(11, 10)));
        Assert.True(Balance < balance);
    }

    [Fact]
    public void ARoomPlacedOnTheMapIsDrawnWithItsTextAndTheMapGoesOnRendering()
    {
        StartSandbox();
        LayFoundations();
        TextWriter error = Console.Error;
        var log = new StringWriter();
        // Error output is captured only while the room is placed, and the finally block gives it
        // back even when a command throws.
        Console.SetError(log);
        try
        {
            Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)",
                "mouse 900 208", "mouse 900 208 down", "mouse 1081 238", "mouse 1081 238 up", "frames 5");
        }
        finally
        {
            Console.SetError(error);
        }
        Assert.NotEmpty(Ground.m_rooms);
        Assert.DoesNotContain("Exception", log.ToString());
        // Looks at every text mesh in the scene, inactive ones included. At least one must hold
        // text.
        Assert.Contains(Engine.RootObjects.SelectMany(r => r.GetComponentsInChildren<TextMesh>(true)), t => t.text != "");
    }
}
