// Building through the building panel and the mouse, through the start's own commands (the run: building.cmds).
public class BuildingTests
{
    /// <summary>
    /// Ground is looked up again on each access, so it follows the hospital after a restart. Map is
    /// always the ground floor's data, even when another floor is shown, which the new-floor test
    /// relies on.
    /// </summary>
    static Floor Ground => Hospital.Instance.GetGroundFloor();
    static MapPersistentData Map => Ground.m_mapPersistentData;
    /// <summary>
    /// Balance is read fresh each time, so tests copy it into a local before an action and compare
    /// afterwards.
    /// </summary>
    static int Balance => Hospital.Instance.m_state.m_budget.m_currentBalance;
    /// <summary>
    /// The tile's centre object comes back null when nothing stands there, which is how moves and
    /// deletions are checked.
    /// </summary>
    static TileObject ObjectAt(int x, int y) => Ground.m_tileObjects[x, y].m_centerObject;
    static int Cost(string id) => Database.Instance.GetEntry<GameDBObject>(id).Cost;

    // The screen point of a map tile with the camera of a new sandbox game; a fraction reaches towards a tile's edge.
    internal static string At(double x, double y) => "mouse " + Math.Round(960 + 60.3 * (y - x)) + " " + Math.Round(178 + 30.2 * (x + y - 20));

    /// <summary>
    /// The pointer moves to the start before pressing, so the press lands there rather than
    /// wherever the last command left the mouse.
    /// </summary>
    internal static void Drag(double x1, double y1, double x2, double y2)
    {
        Run(At(x1, y1), At(x1, y1) + " down", At(x2, y2), At(x2, y2) + " up");
    }

    /// <summary>
    /// Pressing and releasing on the same point without moving in between makes a click rather than
    /// a drag.
    /// </summary>
    internal static void Tap(double x, double y)
    {
        Run(At(x, y), At(x, y) + " down", At(x, y) + " up");
    }

    // The foundations (4, 12)-(9, 19), laid with the building panel's foundations tool.
    static void LayFoundations()
    {
        // The building panel must be open before its foundations button can be clicked.
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonFoundations");
        Drag(4, 12, 9, 19);
    }

    /// <summary>
    /// This only chooses from the object list the panel currently shows, so callers first open it
    /// with ButtonObjects and ButtonObjectsAll.
    /// </summary>
    internal static void PlaceObject(int button, int x, int y)
    {
        Run("click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#" + button);
        Tap(x, y);
    }

    [Fact]
    public void FoundationsAFloorWallsDoorsAWindowRoomsAndAccessRightsAreBuiltWithTheMouse()
    {
        StartSandbox();
        LayFoundations();
        // The foundations tool is still selected, so this second drag adds a second area; the
        // assert on (19, 9) checks its far corner.
        Drag(12, 4, 19, 9);
        Run("click Canvas/BuildingPanel/ButtonFloors", "click Canvas/BuildingPanel/TilePanel/TileButtonPrefab(Clone)#2");
        Drag(5, 13, 8, 15);
        Run("click Canvas/BuildingPanel/ButtonWalls");
        // At y 15.4 the line runs along the edge between rows 15 and 16, so the asserts find these
        // walls as the SW walls of row 16 for x 5 to 9.
        Drag(4, 15.4, 9, 15.4);
        Run("click Canvas/BuildingPanel/ButtonWallsRectangle");
        Drag(13, 5, 17, 8);
        // The balance is taken after the walls, so only the doors and the window are charged
        // against it.
        int balance = Balance;
        Run("click Canvas/BuildingPanel/ButtonDoors", "click Canvas/BuildingPanel/DoorPanel/DoorButtonPrefab(Clone)");
        Tap(6, 15.4);
        Tap(13, 6.6);
        // The second door button gives the window, which the asserts expect to be the one door
        // that is not passable.
        Run("click Canvas/BuildingPanel/DoorPanel/DoorButtonPrefab(Clone)#2");
        Tap(15, 8.4);
        // Two default doors and one window were placed, for example 1000 - 2×100 - 50 = 750 with
        // costs of 100 and 50.
        Assert.Equal(balance - 2 * Database.Instance.GetEntry<GameDBDoor>("DOOR_TYPE_DEFAULT").Cost - Database.Instance.GetEntry<GameDBDoor>("DOOR_TYPE_WINDOW").Cost, Balance);
        // The first clinic room button gives the reception and #2 gives the waiting room, in the
        // order the rooms assert expects.
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)");
        Drag(5, 17, 6, 18);
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#2");
        Drag(14, 6, 16, 8);
        // The asserts below expect this tool to leave PATIENT_PROCEDURE at (8, 19), and the next
        // tool to leave STAFF at (19, 5).
        Run("click Canvas/LogisticsPanel/ButtonMarkStaffOnlyRight");
        Drag(7, 17, 8, 19);
        Run("click Canvas/LogisticsPanel/ButtonMarkClosedRight");
        Drag(18, 4, 19, 5);

        Assert.Equal(FoundationsLayer.FOUNDATIONS, Map.m_foundationsLayer.m_foundations[4, 12]);
        Assert.Equal(FoundationsLayer.FOUNDATIONS, Map.m_foundationsLayer.m_foundations[19, 9]);
        Assert.Equal("FLOOR_TYPE_TILES", Map.m_tiles[8, 15].FloorType.DatabaseID.ToString());
        Assert.All(Enumerable.Range(5, 5), x => Assert.NotNull(Map.m_tileWalls[x, 16].m_wallSW));
        Assert.NotNull(Map.m_tileWalls[17, 5].m_wallSW);
        Assert.NotNull(Map.m_tileWalls[18, 8].m_wallSE);
        Assert.True(Map.m_tileWalls[6, 16].m_doorSW.m_state.m_gameDBDoor.Entry.Passable);
        // A door tapped at y 6.6 sits on the edge towards row 7, so it is stored as the SE door of
        // (13, 7); the window at y 8.4 is the SW door of (15, 9).
        Assert.True(Map.m_tileWalls[13, 7].m_doorSE.m_state.m_gameDBDoor.Entry.Passable);
        Assert.False(Map.m_tileWalls[15, 9].m_doorSW.m_state.m_gameDBDoor.Entry.Passable);
        // Assert.Equal compares the sequences in order, so the rooms must be listed in the order
        // they were drawn.
        Assert.Equal(new[] { "ROOM_TYPE_RECEPTION", "ROOM_TYPE_WAITING" }, Ground.m_rooms.Select(r => r.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString()));
        Assert.Equal(AccessRights.PATIENT_PROCEDURE, Map.m_mapLogisticsLayer.m_accessRights[8, 19]);
        Assert.Equal(AccessRights.STAFF, Map.m_mapLogisticsLayer.m_accessRights[19, 5]);
    }

    [Fact]
    public void ARoomWithACornerTakenByAnotherRoomKeepsItsBiggestAreaOnItsOwnTiles()
    {
        StartSandbox();
        LayFoundations();
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)");
        Drag(5, 13, 8, 16);
        // A doctor's office on (4, 12)-(5, 13) takes the reception's corner tile (5, 13).
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#3");
        Drag(4, 12, 5, 13);
        Room reception = Ground.m_rooms.Single(r => r.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString() == "ROOM_TYPE_RECEPTION");
        Assert.False(reception.IsPositionInRoom(new Vector2i(5, 13)));
        // The reception was dragged over (5, 13)-(8, 16); without the lost corner the expected
        // area covers rows 14 to 16, and its end sits one past the last tile in each axis: (9,
        // 17).
        Assert.Equal((new Vector2i(5, 14), new Vector2i(9, 17)), (reception.GetBiggestAreaSegment().m_start, reception.GetBiggestAreaSegment().m_end));
    }

    [Fact]
    public void ObjectsArePlacedRefusedWhereTheyDoNotFitMovedRotatedRecolouredAndDeletedForARefund()
    {
        StartSandbox();
        LayFoundations();
        Run("click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        // The object from button 9 is the desk, which is moved later; the one from button 13 is
        // the janitor cart.
        PlaceObject(9, 5, 13);
        PlaceObject(6, 7, 14);
        PlaceObject(13, 8, 13);
        Assert.Equal("OBJECT_JANITOR_CART", ObjectAt(8, 13).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
        // A second cart on the first one's tile is refused, and says why.
        int balance = Balance;
        // The cart tool is still selected, so this tap tries a second cart on an occupied tile,
        // and the balance must not change.
        Tap(8, 13);
        Assert.Equal(balance, Balance);
        Assert.Equal("Janitor cart Not allowed blocked", Program.Find("Canvas/BuildingPanel/TextStatusBar").GetComponent<Text>().text);
        // With no tool chosen a click picks an object up and the next puts it down: moved, turned twice, recoloured.
        Run("click Canvas/BuildingPanel/ButtonObjects");
        Tap(5, 13);
        Tap(6, 14);
        Assert.Null(ObjectAt(5, 13));
        Assert.Equal("OBJECT_DESK", ObjectAt(6, 14).m_state.m_gameDBObject.Entry.DatabaseID.ToString());
        Tap(7, 14);
        // Two presses of R while the object is held turn it twice before it is put back on the
        // same tile, giving SE.
        Run("key R", "key R");
        Tap(7, 14);
        Assert.Equal(Direction.SE, ObjectAt(7, 14).m_state.m_orientation);
        Tap(8, 13);
        // The colour button #3 matches Colors[2] in the asserted colour set.
        Run("click Canvas/BuildingPanel/ObjectColorsPanel/WallButtonPrefab(Clone)#3");
        Tap(8, 13);
        Assert.Equal(MapEditorController.GetUnityColor(Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_BUILDING_OBJECTS_DEFAULT").Colors[2]), ObjectAt(8, 13).m_state.m_materialColor);
        balance = Balance;
        Run("click Canvas/BuildingPanel/ButtonDeleteObjects");
        Tap(8, 13);
        Assert.Null(ObjectAt(8, 13));
        // The refund is half the cost in integer division, so an odd cost such as 75 refunds 37.
        Assert.Equal(balance + Cost("OBJECT_JANITOR_CART") / 2, Balance);
    }

    [Fact]
    public void BulldozingClearsAnAreaForARefundOfItsObjectsAndTheFoundationsToolClearsFoundations()
    {
        StartSandbox();
        LayFoundations();
        Run("click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        PlaceObject(9, 5, 13);
        int balance = Balance;
        Run("click Canvas/BuildingPanel/ButtonFoundations", "click Canvas/BuildingPanel/ButtonsBulldoze0");
        // This bulldozer drag covers only the desk's tile at (5, 13), and the refund again counts
        // half its cost.
        Drag(5, 13, 6, 14);
        Assert.Null(ObjectAt(5, 13));
        Assert.Equal(balance + Cost("OBJECT_DESK") / 2, Balance);
        Run("click Canvas/BuildingPanel/ButtonsBulldozeFoundations");
        // Clearing the whole area returns a middle tile such as (6, 15) to OUTDOORS.
        Drag(4, 12, 9, 19);
        Assert.Equal(FoundationsLayer.OUTDOORS, Map.m_foundationsLayer.m_foundations[6, 15]);
    }

    [Fact]
    public void ANewFloorIsConfirmedInItsDialogWithoutTheWallsWhenTheirBoxIsUnticked()
    {
        StartSandbox();
        LayFoundations();
        Run("click Canvas/BuildingPanel/ButtonWallsRectangle");
        Drag(5, 13, 7, 15);
        // The walls checkbox is clicked once, so the new floor is confirmed with that box
        // unticked.
        Run("click Canvas/BuildingPanel/ButtonCreateNewFloor", "click Canvas/PanelConfirmAddFloor/CopyWallsCheckbox",
            "click Canvas/PanelConfirmAddFloor/ConfirmButton");
        Assert.Null(Program.Find("Canvas/PanelConfirmAddFloor"));
        // The ground floor, the new floor (now shown) and the roof.
        Assert.Equal(3, Hospital.Instance.m_floors.Count);
        // Index 1 is the new floor, which is now shown, so GetCurrentFloor returns it; Map still
        // reads the ground floor with its wall.
        Assert.Equal(1, Hospital.Instance.m_currentFloorIndex);
        Assert.NotNull(Map.m_tileWalls[7, 13].m_wallSW);
        Assert.Null(Hospital.Instance.GetCurrentFloor().m_mapPersistentData.m_tileWalls[7, 13].m_wallSW);
    }

    [Fact]
    public void APrefabIsCreatedPlacedTwiceSavedUnderItsNameListedAgainAfterARestartAndDeleted()
    {
        StartSandbox();
        LayFoundations();
        Run("click Canvas/BuildingPanel/ButtonWallsRectangle");
        Drag(4, 13, 5, 14);
        Run("click Canvas/BuildingPanel/ButtonPrefabCreate");
        // The prefab is captured from the same area as the wall rectangle, so it holds the SE wall
        // at (4, 13) that the copies must repeat.
        Drag(4, 13, 5, 14);
        // Placed with its corner on the tile clicked: (7, 16), then (4, 17).
        Tap(7, 16);
        Tap(4, 17);
        Assert.All(new[] { Map.m_tileWalls[4, 13], Map.m_tileWalls[7, 16], Map.m_tileWalls[4, 17] }, w => Assert.NotNull(w.m_wallSE));
        // The save dialog's field is set to "corner", which becomes corner.xml in the Prefabs
        // folder under the persistent data path.
        Run("click Canvas/BuildingPanel/ButtonPrefabSave", "set Canvas/SaveMapPanel(Clone)/LimitedTextField corner",
            "click Canvas/SaveMapPanel(Clone)/ButtonOk");
        string file = Path.Combine(Application.persistentDataPath, "Prefabs", "corner.xml");
        Assert.True(File.Exists(file));

        // The game is started again from the menu, so the prefab list below is rebuilt from the
        // saved file.
        Scenes.Start();
        Engine.RunFrames(95);
        Run("click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/LEVEL_SANDBOX");
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonPrefabsSavedUser");
        Assert.Equal("corner.xml", Program.Find("Canvas/BuildingPanel/PrefabPanel/ObjectButtonPrefab(Clone)/Text").GetComponent<Text>().text);
        // The prefab must be selected before ButtonPrefabDelete, which then removes both the file
        // and its button.
        Run("click Canvas/BuildingPanel/PrefabPanel/ObjectButtonPrefab(Clone)", "click Canvas/BuildingPanel/ButtonPrefabDelete");
        Assert.False(File.Exists(file));
        Assert.DoesNotContain("corner.xml", Program.Find("Canvas/BuildingPanel/PrefabPanel").GetComponentsInChildren<Text>().Select(t => t.text));
    }

    [Fact]
    public void WithFreeBuildingAndAllUnlockedTheAmbulanceOfItsCategoryIsPlacedAtNoCost()
    {
        // Persistent data points at a new random temp directory, so files written in this run land
        // there.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BuildingTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        try
        {
            Run("click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/ToggleFreeBuilding", "click Canvas/SandboxScreen/ToggleAllUnlocked",
                "click Canvas/SandboxScreen/LEVEL_SANDBOX");
            RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        }
        finally
        {
            // Being in the finally block, the reset runs even when starting the game throws.
            PlayerProfile.Instance.ResetScenarioConfiguration();
        }
        int balance = Balance;
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonAmbulances", "click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)");
        Tap(20, 24);
        // Single fails unless exactly one composite object exists, so the tap placed one ambulance
        // and nothing else; the unchanged balance shows it cost nothing.
        Assert.Equal("COMPOSITE_OBJECT_AMBULANCE_01", Ground.m_compositeObjects.Single().m_compositeObjectPersistentData.m_compositeObject.Entry.DatabaseID.ToString());
        Assert.Equal(balance, Balance);
    }
}
