using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MainSceneTests;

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
}
