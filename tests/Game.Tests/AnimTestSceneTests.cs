/// <summary>
/// Reaches the animation test scene the way a player does, through the title screen's button, and
/// checks what the scene builds from the game database. Each test first calls OpenFromTitleScreen.
/// The checks then cover the model count and the animation-name labels against the FEMALE_DEFAULT
/// and MALE_DEFAULT sets, the colouring of unused animations, the wheel zoom and Escape.
/// </summary>
public class AnimTestSceneTests
{
    // Opens the scene with the title screen's anim-test button and runs frames until the grid is laid out.
    static void OpenFromTitleScreen()
    {
        Scenes.Start();
        SceneManager.LoadScene("title_screen");
        Engine.RunFrame();
        Program.Run("click Canvas/ButtonAnimTest", TextWriter.Null);
        Assert.Equal("anim_test_scene", SceneManager.GetActiveScene().name);
        // The loop stops at the first frame with any AnimTest object, so the count below holds
        // only if the whole grid appears in that frame. After 300 empty frames it gives up and the
        // asserts fail.
        for (int i = 0; i < 300 && Models() == 0; i++)
        {
            Engine.RunFrame();
        }
    }

    static int Models() => Engine.RootObjects.Count(o => o.name == "AnimTest");

    static GameObject Label(string animation) => Engine.RootObjects.FirstOrDefault(o => o.name == "textAnimatedModels/Animations/" + animation);

    static GameDBAnimationSet[] Sets(string controller) => Database.Instance.GetEntry<GameDBAnimatedModel8DirController>(controller).AnimationSets;

    [Fact]
    public void BuildsOneModelPerShippedAnimationSetAndDirection()
    {
        OpenFromTitleScreen();
        GameDBAnimationSet[] sets = Sets("FEMALE_DEFAULT").Concat(Sets("MALE_DEFAULT")).ToArray();
        Assert.Contains(sets, s => !string.IsNullOrEmpty(s.AnimLyingNE));
        // The expected count is two models per set plus eight more. For example, 12 sets across
        // both controllers give 32 objects.
        Assert.Equal(8 + 2 * sets.Length, Models());
        foreach (GameDBAnimationSet set in sets)
        {
            // The ?? falls back to the lying name only when AnimNE is null. The assert above makes
            // sure at least one set has a lying animation.
            Assert.NotNull(Label(set.AnimNE ?? set.AnimLyingNE));
            Assert.NotNull(Label(set.AnimSW ?? set.AnimLyingSW));
        }
    }

    [Fact]
    public void UnusedAnimationCheckNamesAnAnimationTheDataHasAndNoCodePlays()
    {
        OpenFromTitleScreen();
        GameDBAnimatedModel8DirController controller = Database.Instance.GetEntries<GameDBAnimatedModel8DirController>()[0];
        Assert.Contains("stand_stretch", AnimationUsageChecker.FindUnusedAnimations());
        Assert.DoesNotContain("stand_idle", AnimationUsageChecker.FindUnusedAnimations());
        Assert.Equal(Color.red, Label(controller.GetAnimationSet("stand_stretch").AnimNE).GetComponent<TextMesh>().color);
        Assert.Equal(Color.black, Label(controller.GetAnimationSet("stand_idle").AnimNE).GetComponent<TextMesh>().color);
    }

    [Fact]
    public void WheelZoomsAndEscReturnsToTitleScreen()
    {
        OpenFromTitleScreen();
        float size = Camera.main.orthographicSize;
        // A negative scroll must zoom out, which means a larger orthographic size.
        Input.SimulateScroll(-1);
        Engine.RunFrame();
        Assert.True(Camera.main.orthographicSize > size);
        Program.Run("key Escape", TextWriter.Null);
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Assert.NotNull(Program.Find("Canvas/ButtonAnimTest"));
    }
}
