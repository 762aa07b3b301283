/// <summary>
/// Checks the splash scene: after 16 frames its logo is about half opaque, it stays until 90 frames
/// (three seconds at 30 per second) have passed, and the title screen then loads.
/// </summary>
public class SplashTests
{
    [Fact]
    public void LogoFadesInThenTitleScreenLoadsAfterThreeSeconds()
    {
        Scenes.Start();
        Image logo = Program.Find("Canvas/Logo").GetComponent<Image>();
        Engine.RunFrames(16);
        Assert.InRange(logo.color.a, 0.4f, 0.6f);
        Engine.RunFrames(30 * 3 - 16 - 1);
        Assert.Equal("splash", SceneManager.GetActiveScene().name);
        Engine.RunFrames(3);
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
    }
}
