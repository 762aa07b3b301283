using System.Collections.Generic;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("EventsFirstOrderer", "Game.Tests")]

// The game's managers are process-wide, and the games that earlier tests played leave their traces in them: the events test,
// whose events turn on the day's patients, runs first, in a process no game has run in yet. The other classes keep their order.
public class EventsFirstOrderer : ITestCollectionOrderer
{
    public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
        testCollections.OrderBy(collection => collection.DisplayName.EndsWith(" EventTests") ? 0 : 1);
}

// The three events, started from their buttons on a hospital built through the panels by the start's commands (the runs:
// hospital.cmds, then events.cmds). The test ends with an empty error log: the game logs its errors and caught exceptions there.
public class EventTests : ErrorCapture
{
    // The free beds of the emergency department's rooms of a type, which the events' patients take.
    static int FreeBeds(string roomType) => Hospital.Instance.m_departments[0].m_departmentPersistentData.m_objects.Select(o => o.GetEntity())
        .Count(o => o != null && o.HasTag("hospitalization") && o.Owner == null && o.m_state.m_placementValidity == PlacementValidationResult.ALLOWED &&
            MapScriptInterface.Instance.GetRoomAt(o.m_state.m_position, 0).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString() == roomType);

    [Fact]
    public void EachEventStartedFromItsButtonOnAHospitalBuiltThroughThePanelsHasItsPatientsTreatedAndSucceeds()
    {
        WardTests.BuildHospital("events.cmds");
        // Every department accepts its patients, so the event buttons are open.
        Assert.True(Hospital.Instance.CheckCompleteHospitalization());
        Assert.Single(AmbulanceManager.Instance.m_ambulances);
        GameDBEvent[] events = Database.Instance.GetEntries<GameDBEvent>();
        List<NotificationMessage> messages = NotificationManager.GetInstance().m_messages;
        Run("key Alpha3");
        // The pandemic, which takes the most observation beds, first; each when the beds its patients may take are free: the pandemic's
        // three in the observation rooms, the crash's two in the trauma center, the disaster's two and one.
        foreach (var (i, observation, trauma) in new[] { (2, 3, 0), (0, 0, 2), (1, 2, 1) })
        {
            // A patient of the event that the game sends away (one collapsing while no bed is free) fails it: the player starts it
            // again, until it succeeds once.
            string[] outcome = null;
            for (int attempt = 0; attempt < 3 && outcome?[1] != "NOTIF_EVENT_SUCCESSFUL"; attempt++)
            {
                RunUntil(() => FreeBeds("ROOM_TYPE_ER_OBSERVATION_ROOM") >= observation && FreeBeds("ROOM_TYPE_TRAUMA_CENTER") >= trauma, 60000);
                int count = messages.Count, income = Hospital.Instance.m_state.m_dailyStatistics.m_incomeEvents;
                Run("click Canvas/EventsPanel/EventPanelPrefab(Clone)" + (i == 0 ? "" : "#" + (i + 1)) + "/Button");
                GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
                Assert.Equal(events[i].EventScriptName, script.GetType().Name);
                RunUntil(() => GlobalScriptManager.GetInstance().m_scriptEntities.Count == 0);
                outcome = messages.Skip(count).Select(m => m.m_textTitleLocID).Where(id => id.StartsWith("NOTIF_EVENT_")).ToArray();
                int reward = Hospital.Instance.m_state.m_successfulEventsInARow * Database.Instance.GetEntry<GameDBTweakableInt>("TWEAKABLE_SUCCESSFUL_EVENT_MONEY_REWARD").Value;
                Assert.Equal(income + reward, Hospital.Instance.m_state.m_dailyStatistics.m_incomeEvents);
            }
            Assert.Equal(new[] { "NOTIF_EVENT_START", "NOTIF_EVENT_SUCCESSFUL" }, outcome);
        }
        Assert.Equal("", m_errors.ToString());
    }
}
