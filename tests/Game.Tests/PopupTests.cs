public class PopupTests
{
    // A notification opened from the log as a popup closes with its Ok button (button C), and again with Return.
    [Fact]
    public void ANotificationOpenedFromTheLogClosesWithItsButtonAndWithReturn()
    {
        StartSandbox();
        Assert.Equal("NOTIF_OPEN_FOR_PATIENTS", NotificationManager.GetInstance().m_messages.Last().m_textTitleLocID);
        const string popup = "Canvas/NotificationPanel/PopupPanel";
        Run("click Canvas/NotificationPanel/Panel/PrefabNotificationPanel(Clone)/MainButton", "frames 1");
        Assert.Equal("Ok", Program.Find(popup + "/ButtonC").GetComponent<Text>().text);
        Assert.Null(Program.Find(popup + "/ButtonA"));
        Run("click " + popup + "/ButtonC");
        Assert.Null(Program.Find(popup));
        Run("click Canvas/NotificationPanel/Panel/PrefabNotificationPanel(Clone)/MainButton");
        Assert.NotNull(Program.Find(popup));
        Run("key Return");
        Assert.Null(Program.Find(popup));
        Assert.Empty(NotificationManager.GetInstance().m_popups);
    }

    // The map's middle takes the mouse: with the camera of a new sandbox game the screen's centre (960, 540) is the tile
    // (16, 16), and (960, 600) and (960, 782) are (17, 17) and (20, 20). Foundations dragged from the centre, a reception
    // dragged from it and a desk clicked on it are built.
    [Fact]
    public void FoundationsARoomAndAnObjectAreBuiltAtTheScreensCentre()
    {
        StartSandbox();
        Floor ground = Hospital.Instance.GetGroundFloor();
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonFoundations",
            "mouse 960 540", "mouse 960 540 down", "mouse 960 782", "mouse 960 782 up");
        Assert.Equal(FoundationsLayer.FOUNDATIONS, ground.m_mapPersistentData.m_foundationsLayer.m_foundations[16, 16]);
        Assert.Equal(FoundationsLayer.FOUNDATIONS, ground.m_mapPersistentData.m_foundationsLayer.m_foundations[20, 20]);
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)",
            "mouse 960 540", "mouse 960 540 down", "mouse 960 600", "mouse 960 600 up");
        Assert.Equal("ROOM_TYPE_RECEPTION", ground.m_rooms.Single().m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString());
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll",
            "click Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#9", "mouse 960 540", "mouse 960 540 down", "mouse 960 540 up");
        Assert.Equal("OBJECT_DESK", ground.m_tileObjects[16, 16].m_centerObject.m_state.m_gameDBObject.Entry.DatabaseID.ToString());
    }
}
