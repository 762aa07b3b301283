/// <summary>
/// Checks that the screen dump shows localized words. Screen runs the program's screen command and
/// splits its output into lines of the form path: text, which the test matches whole: in the
/// sandbox's in-game menu, under the hovered speed and zoom buttons, and on the title screen.
/// </summary>
public class LabelTests
{
    static string[] Screen()
    {
        var output = new StringWriter();
        Program.Run("screen", output);
        return output.ToString().Split(Environment.NewLine);
    }

    // The in-game menu's buttons and the title menu's (after Exit to main menu) show their words, and the speed and zoom
    // buttons their tooltips.
    [Fact]
    public void TheMenusShowTheirWordsAndTheSpeedAndZoomButtonsTheirTooltips()
    {
        StartSandbox();
        Run("click Canvas/MainPanel/MenuButton");
        string[] menu = Screen();
        Assert.Contains("Canvas/MainPanel/Menu/SaveButton: Save game", menu);
        Assert.Contains("Canvas/MainPanel/Menu/ExitToMenuButton: Exit to main menu", menu);
        Run("click Canvas/MainPanel/Menu/ButtonBack");
        foreach (var (button, tooltip) in new[] { ("TimePanel/ButtonTime4x", "Fast speed"), ("MainPanel/ZoomInButton", "Zoom in") })
        {
            Run("hover Canvas/" + button, "frames 30");
            Assert.Contains("Canvas/TooltipText: " + tooltip, Screen());
        }
        Assert.DoesNotContain(Screen(), line => line.Contains("!LOC!"));
        Run("click Canvas/MainPanel/MenuButton", "click Canvas/MainPanel/Menu/ExitToMenuButton");
        // Exiting loads the title scene over later frames, so it runs frames until that scene is
        // active, then two more before reading.
        RunUntil(() => SceneManager.GetActiveScene().name == "title_screen");
        Run("frames 2");
        string[] title = Screen();
        Assert.Contains("Canvas/Menu/ButtonSandbox/Text: Sandbox", title);
        Assert.Contains("Canvas/Menu/ButtonQuit/Text: Quit", title);
    }
}
