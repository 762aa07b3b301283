/// <summary>
/// Exercises engine parts on their own, without a game: the pathfinder on a hand-built 8 by 8
/// floor, skeletal animation from the shipped model and walk files, and the sound engine's bus
/// limit and fade-out. The pathfinder test loads the database only when nothing is loaded yet,
/// because it needs one wall entry. The sound test starts the scenes and waits for audio to be
/// ready before it uses the title screen's UI sound source.
/// </summary>
public class GLibTests
{
    static void Data()
    {
        // Skips the read when data is already loaded, since the pathfinder test only needs the
        // concrete wall entry to exist.
        if (!Database.Instance.Loaded)
        {
            Database.Instance.ReadFiles(Application.streamingAssetsPath + "/Database/", false);
        }
    }

    // The search as WalkComponent runs it: a PathfinderJob over the floor, here on the calling thread.
    static PathfinderResult Find(Floor floor, Vector2i goal)
    {
        int access = (int)AccessRights.PATIENT;
        // Patient access rights are passed for both access arguments. The route starts at tile (1,
        // 1).
        PathfinderJob job = new PathfinderJob(new Vector2i(1, 1), goal, floor, 1000, 0, access, access, 1);
        // m_result is read right after Start returns, so the search must have finished by then.
        job.Start(ThreadedJob.THREAD_CATEGORY_PATHFINDING, false);
        return job.m_result;
    }

    [Fact]
    public void PathfinderGoesAroundAWallAndFindsNoRouteToAWalledInGoal()
    {
        Data();
        Floor floor = new Floor(new Vector2i(8, 8), 0);
        GameDBWall wall = Database.Instance.GetEntry<GameDBWall>("WALL_TYPE_CONCRETE_TILES");
        // Walls on the SE edge of tiles (4, 0) to (4, 5) leave only rows 6 and 7 of the floor
        // open. That is why the route is expected to pass a node with y of 6 or more.
        for (int y = 0; y < 6; y++)
        {
            floor.SetWallSE(new Vector2i(4, y), wall, Color.white);
        }
        // The navigation data is rebuilt once the first walls are in place and before the first
        // search.
        floor.UpdateStaticNavigationData();
        Vector2i goal = new Vector2i(6, 1);
        PathfinderResult result = Find(floor, goal);
        Assert.Equal(PathfinderResult.PathfinderState.FOUND_ROUTE, result.m_state);
        Assert.Equal((new Vector2i(1, 1), goal), (result.m_route.Nodes[0].Position, result.m_route.Nodes.Last().Position));
        Assert.Contains(result.m_route.Nodes, n => n.Position.m_y >= 6);
        // These four walls on edges of the goal tile (6, 1) and its neighbours close it in, so the
        // same search from (1, 1) must now report NO_ROUTE.
        floor.SetWallSE(new Vector2i(6, 1), wall, Color.white);
        floor.SetWallSE(new Vector2i(7, 1), wall, Color.white);
        floor.SetWallSW(new Vector2i(6, 1), wall, Color.white);
        floor.SetWallSW(new Vector2i(6, 2), wall, Color.white);
        Assert.Equal(PathfinderResult.PathfinderState.NO_ROUTE, Find(floor, goal).m_state);
    }

    // sw_walk.xml: left_leg 0.4, -0.4, 0.4 and right_leg the opposite at 0, 0.5 and 1 s.
    [Fact]
    public void ShippedWalkPosesTheLegsAtItsMiddleKeyFrame()
    {
        AnimModelInstance model = new AnimModelInstance(new AnimModel("AnimatedModels/AnimModels/human.xml", null));
        AnimationController controller = new AnimationController(model);
        controller.addAnimation("GLibTests_walk", new GLib.Animation("AnimatedModels/Animations/sw_walk.xml"), Direction.SW);
        controller.playAnimation("GLibTests_walk", true, Direction.SW);
        AnimModelSkeleton skeleton = model.m_animModel.m_skeleton;
        int left = skeleton.getBone("left_leg").m_index, right = skeleton.getBone("right_leg").m_index;
        // Each pass advances 0.25 s. After the first step, at 0.25 s, the left leg is halfway
        // between 0.4 and -0.4, which gives 0. After the second, at 0.5 s, it reaches the middle
        // key frame's -0.4. The right leg mirrors it each time.
        foreach (float rotation in new[] { 0f, -0.4f })
        {
            controller.update(0.25f);
            model.update(controller.getCurrentPose());
            // Compared to 4 decimal places, because interpolation leaves float rounding.
            Assert.Equal(rotation, model.m_animModelSkeletonInstance.getBoneState(left).m_rotation, 4);
            Assert.Equal(-rotation, model.m_animModelSkeletonInstance.getBoneState(right).m_rotation, 4);
        }
    }

    // The title screen's UI sound source, on the shipped bus (one bus for every event).
    [Fact]
    public void SoundEventPlaysWithinItsBusLimitAndStopsAfterFadingOut()
    {
        Scenes.Start();
        SceneManager.LoadScene("title_screen");
        Engine.RunFrame();
        // Waits at most 100 frames for audio to be ready. The loop ends after 100 frames even if
        // audio never becomes ready.
        for (int i = 0; i < 100 && !StreamingAssetManager.GetInstance().m_audioReady; i++)
        {
            Engine.RunFrame();
        }
        SoundEngine.Instance.Reset();
        SoundSourceComponent source = UISoundManager.sm_instance.m_UISoundSource;
        GameDBSoundEvent beep = Database.Instance.GetEntry<GameDBSoundEvent>("SFX_UI_BEEP");
        // The first instance; the fade checks below follow it.
        SoundEvent loop = source.PlaySoundEvent(beep, SoundEventCategory.UI, 1, 0, false, true);
        Assert.True(loop.IsPlaying());
        float volume = loop.m_audioSource.volume;
        int played = 1;
        // Plays more beeps until the source returns null, and the cap of 100 stops the loop if
        // none is refused. Because every event shares one bus, the count, which includes the first
        // instance, must equal that bus's playback limit.
        while (played < 100 && source.PlaySoundEvent(beep, SoundEventCategory.UI) != null)
        {
            played++;
        }
        Assert.Equal(SoundEngine.Instance.GetSoundBus(beep).m_gameDBSoundBus.PlaybackLimit, played);
        loop.FadeOut(0.5f);
        Engine.RunFrames(10);
        Assert.True(loop.IsPlaying());
        // A third of the starting volume matches a linear fade with two thirds of its half second
        // gone after these 10 frames.
        Assert.Equal(volume / 3, loop.m_audioSource.volume, 2);
        Assert.NotNull(source.PlaySoundEvent(beep, SoundEventCategory.UI));
        // Six more frames, 16 since FadeOut, take it past the half-second fade, so the first
        // instance has stopped.
        Engine.RunFrames(6);
        Assert.False(loop.IsPlaying());
    }
}
