/*
 * Checks simulation rules against the base database, which the constructor reads before each test.
 * One test has the entity factory build every procedure and global script named by a concrete
 * subclass or by the shipped database XML. The other tests build small floors, desks and clock
 * states directly.
 */
using System.Text.RegularExpressions;

public class SimulationTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so the base database is read again before every
    /// one.
    /// </summary>
    public SimulationTests() => DatabaseTests.ReadBase();

    // Script classes of the game and the script names in the shipped data.
    static string[] Named(Type script, string tags) => script.Assembly.GetTypes().Where(t => t.IsSubclassOf(script) && !t.IsAbstract).Select(t => t.Name)
        .Concat(Directory.GetFiles(Application.streamingAssetsPath + "/Database", "*.xml")
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), $"<({tags})>(\\w+)<").Select(m => m.Groups[2].Value))).Distinct().ToArray();

    static void Created(string name, Entity script)
    {
        // The factory must return the class with exactly the requested name; the script is then
        // removed from the manager of its kind and destroyed, so the scripts made in the loops do
        // not stay registered.
        Assert.Equal(name, script.GetType().Name);
        ProcedureManager.GetInstance().RemoveScript(script as ProcedureScript);
        GlobalScriptManager.GetInstance().RemoveScript(script as GlobalScript);
        script.Destroy();
    }

    [Fact]
    public void EveryScriptTheDataOrTheCodeNamesIsCreatedByName()
    {
        // Named joins the subclass names with each word found between an opening tag of the
        // alternation and the next '<', so "LevelScript|EventScriptName" collects level and event
        // script names; Distinct keeps a name once when code and data both have it.
        string[] procedures = Named(typeof(ProcedureScript), "ProcedureScript"), globals = Named(typeof(GlobalScript), "LevelScript|EventScriptName");
        // The counts are fixed, so adding or removing a script class or a named script in the data
        // changes this tuple.
        Assert.Equal((44, 15), (procedures.Length, globals.Length));
        foreach (string name in procedures)
        {
            Created(name, LopitalEntityFactory.InstantiateProcedureScript(name));
            Created(name, LopitalEntityFactory.InstantiateProcedureScript(new GameDBProcedure { ProcedureScript = name }));
        }
        foreach (string name in globals)
        {
            Created(name, LopitalEntityFactory.InstantiateGlobalScript(name));
            Created(name, LopitalEntityFactory.InstantiateGlobalScript(new GameDBEvent { EventScriptName = name, Variations = new GameDBEventVariation[1] }));
        }
    }

    [Fact]
    public void OnlyBusyOrUnknownAvailabilityLeavesAProcedureAvailable()
    {
        ProcedureSceneAvailability[] available = { ProcedureSceneAvailability.UNKNOWN, ProcedureSceneAvailability.AVAILABLE, ProcedureSceneAvailability.STAFF_BUSY, ProcedureSceneAvailability.EQUIPMENT_BUSY };
        foreach (ProcedureSceneAvailability availability in Enum.GetValues<ProcedureSceneAvailability>())
        {
            // Every enum value is checked, so a new value must be listed above or report
            // unavailable.
            Assert.Equal(available.Contains(availability), ProcedureScene.IsProcedureAvailable(availability));
        }
    }

    [Fact]
    public void WorkspaceOwnerFollowsTheShiftOfTheClock()
    {
        Floor floor = new Floor(new Vector2i(12, 12), 0);
        TileObject desk = new TileObject(new Vector2i(5, 5), null, Database.Instance.GetEntries<GameDBObject>()[0], Direction.SE, Color.white, floor);
        Entity day = new Entity("day", 1), night = new Entity("night", 1);
        desk.m_state.m_workspaceOwnerDay = day;
        desk.m_state.m_workspaceOwnerNight = night;
        DayTime.InitInstance();
        // Hours 7 and 19 fall in the night shift and 12 in the day shift, so night, day, night
        // owners are expected.
        foreach (var (hour, owner) in new[] { (7.0, night), (12.0, day), (19.0, night) })
        {
            DayTime.Instance.SetPersistentData(new DayTimePersistentData { m_currentTimeHours = hour });
            Assert.Same(owner, desk.GetWorkspaceOwner(DayTime.Instance.GetShift()));
        }
    }

    [Fact]
    public void TilesWalledInStayFoundationsUntilADoorLetsTheFillIn()
    {
        Floor floor = new Floor(new Vector2i(12, 12), 0);
        GameDBWall wall = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
        // For k from 4 to 6, walls on four sides make a closed ring around the tiles near (5, 5).
        for (int k = 4; k < 7; k++)
        {
            floor.SetWallSE(new Vector2i(4, k), wall, Color.white);
            floor.SetWallSE(new Vector2i(7, k), wall, Color.white);
            floor.SetWallSW(new Vector2i(k, 4), wall, Color.white);
            floor.SetWallSW(new Vector2i(k, 7), wall, Color.white);
        }
        floor.ValidateAccessibility();
        Assert.NotEqual(Hospital.FLOOR_FOUNDATIONS, floor.m_accessibility[2, 2]);
        Assert.Equal(Hospital.FLOOR_FOUNDATIONS, floor.m_accessibility[5, 5]);
        TileWalls walls = floor.m_mapPersistentData.m_tileWalls[7, 5];
        // The door goes into the ring's SE wall at (7, 5) after the first check, so the second
        // validation reaches (5, 5) and fills it.
        walls.m_doorSE = new Door(Database.Instance.GetEntry<GameDBDoor>("DOOR_TYPE_DEFAULT"), new Vector2i(7, 5), Direction.SE, 0, walls);
        floor.ValidateAccessibility();
        Assert.NotEqual(Hospital.FLOOR_FOUNDATIONS, floor.m_accessibility[5, 5]);
    }
}
