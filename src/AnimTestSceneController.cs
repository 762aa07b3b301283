/*
 * Runs a test scene that lays out animated character models in a grid on one floor, showing the
 * animation sets of the FEMALE_DEFAULT and MALE_DEFAULT controllers, with labels of unused sets in
 * red. Start only asks the streaming asset manager to load. Update waits until it reports ready,
 * then calls LateInit once; LateInit builds the floor, the map renderer and the model renderer,
 * then creates every test through InitAnimTests and CreateAnimModelTest. Afterwards each frame
 * updates the floor, draws the map, advances and rebuilds each test model that IsInView finds on
 * screen, and handles zoom and Escape.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using GLib;
using Solrelix;
using System.Collections.Generic;

public class AnimTestSceneController : MonoBehaviour
{
	private Floor m_floor;
	private MapRenderer m_mapRenderer;
    /// <summary>
    /// Set once LateInit has run. It guards both the one-time setup and the per-frame floor update,
    /// since m_floor and m_mapRenderer are null before that.
    /// </summary>
    private bool m_initialized = false;
    /// <summary>
    /// Created empty in Start, so the draw loop in Update walks an empty list rather than null
    /// until LateInit fills it.
    /// </summary>
    private List<AnimModelTest> m_animModelTests;
    
    // Use this for initialization
    void Start()
	{
		m_animModelTests = new List<AnimModelTest>();

        StreamingAssetManager.GetInstance().m_loadRequested = true;
    }
	
	// Update is called once per frame
	void Update()
	{       
        // Paired with the Print call at the end of Update, so everything this frame does runs
        // between the two calls.
        AllocStats.GetInstance().Clear();

        if (!m_initialized  && StreamingAssetManager.GetInstance().IsReady())
        {
            LateInit();
            m_initialized = true;
        }

        if (m_initialized)
        {
            m_floor.Update(GameTimeController.Instance.TimeMultiplier, Time.deltaTime);
            m_mapRenderer.RenderMap();
        }

        // Zoom level 
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        // Zooming in stops once the orthographic size is 3 or less; zooming out has no bound here.
        if ((scroll > 0.0f) && (Camera.main.orthographicSize > 3.0f))
        {
            CameraController.sm_instance.ZoomIn();
        }
        else if (scroll < 0.0f)
        {
            CameraController.sm_instance.ZoomOut();
        }

        foreach (AnimModelTest animModel in m_animModelTests)
        {
            // Models outside the view are skipped entirely, so their animation controllers do not
            // advance while off screen.
            if (IsInView(animModel))
            {
                // The controller must advance before its pose is read, so the instance and
                // geometry below show this frame's pose.
                animModel.m_animModelInstanceData.m_animationController.update(Time.deltaTime);
                animModel.m_animModelInstanceData.m_animModelInstance.update(
                    animModel.m_animModelInstanceData.m_animationController.getCurrentPose());

                AnimatedModelRenderer.Instance.CreateGeometry(
                        false,
                        animModel.m_animModelInstanceData.m_animModelInstance,
                        animModel.m_animModelRendererObject,
                        1f,
                        animModel.m_scale,
                        animModel.m_colorHairHSV,
                        animModel.m_colorSkinHSV,
                        animModel.m_colorClothesCoat,
                        animModel.m_colorClothesTop,
                        animModel.m_colorClothesPants,
                        Vector3.one,
                        1f,  //dirtLevel
                        animModel.m_mirrored,
                        null, // no extraTexture
                        Vector2.zero, // no extraTextureOffset
                        AnimatedModelRendererFilter.ALL,
                        true);

                // Only tests created with outline set have this object. It gets the same geometry
                // as the main object, then its texture is swapped to the outline atlas, again on
                // every frame it is in view.
                if (animModel.m_animModelRendererObjectOutline != null)
                {
                    AnimatedModelRenderer.Instance.CreateGeometry(
                        false,
                        animModel.m_animModelInstanceData.m_animModelInstance,
                        animModel.m_animModelRendererObjectOutline,
                        1f,
                        animModel.m_scale,
                        animModel.m_colorHairHSV,
                        animModel.m_colorSkinHSV,
                        animModel.m_colorClothesCoat,
                        animModel.m_colorClothesTop,
                        animModel.m_colorClothesPants,
                        Vector3.one,
                        1f,  //dirtLevel                   
                        animModel.m_mirrored,
                        null, // no extraTexture
                        Vector2.zero, // no extraTextureOffset
                        AnimatedModelRendererFilter.ALL,
                        true);

                    animModel.m_animModelRendererObjectOutline.m_gameObject.GetComponent<Renderer>().material.mainTexture = StreamingAssetManager.GetInstance().GetTexture("AnimatedModels/Textures/male_sw_texture_atlas_outlines.png");
                }
            }
        }

        AllocStats.GetInstance().Print();

        if (Input.GetKeyUp(KeyCode.Escape))
        {
            SceneManager.LoadScene("title_screen");
        }
	}

    /// <summary>
    /// Tests a box around the model's base point against the viewport, where on-screen points lie
    /// between 0 and 1 on both axes. The box reaches one unit left and right, two up and one down,
    /// so a tall model still counts when only its upper part is on screen. Example: corners at
    /// viewport x from -0.2 to 0.05 give botRight.x 0.05 &gt; 0, so the model is kept.
    /// </summary>
    static private bool IsInView(AnimModelTest test)
    {
        Vector3 translatedPosition = GLib.IsometricUtils.WorldToIsometric(
            new Vector2(test.m_position.m_x, test.m_position.m_y)
            );

        Vector2 topLeft = Camera.main.WorldToViewportPoint(translatedPosition + Vector3.left * 1 + Vector3.up * 2);
        Vector2 botRight = Camera.main.WorldToViewportPoint(translatedPosition + Vector3.right * 1 + Vector3.down * 1);

        if (botRight.x > 0 &&
            topLeft.y > 0 &&
            topLeft.x < 1 &&
            botRight.y < 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    void LateInit()
	{
		// A floor built with size (32, 160) and index 0, registered with the hospital before the
		// map renderer is built over it.
		m_floor = new Floor(new GLib.Vector2i(32, 160), 0);
		Hospital.Instance.AddFloor(m_floor);
		m_mapRenderer = new MapRenderer(m_floor, null);
		m_mapRenderer.Init();

        // Runs before InitAnimTests, which creates renderer objects through AnimatedModelRenderer.
        AnimatedModelRenderer.InitInstance();

        m_floor.ComputeTileTextures();

        // The names returned here decide which labels InitAnimTests colours red.
        List<string> unusedanimations = AnimationUsageChecker.FindUnusedAnimations();
        InitAnimTests(unusedanimations);
    }

    /// <summary>
    /// Builds one test: it loads the model and animation, starts the animation, creates the
    /// renderer object and a text label at the grid position, and sets colours. The animation
    /// filename must start with "AnimatedModels/Animations/", since that many characters are cut
    /// off to make the label text. Every caller in InitAnimTests passes such a path.
    /// </summary>
    AnimModelTest CreateAnimModelTest(string animModelFilename, string animationFilename, Vector2i position, float scale, bool mirrored, bool outline, bool unused)
    {
        AnimModelTest animModelTest = new AnimModelTest();
        AnimModel animModelTemp = new AnimModel(animModelFilename, null);
        GLib.Animation animationTemp = new GLib.Animation(animationFilename);
        AnimModelInstanceData animModelInstanceData = new AnimModelInstanceData(animModelTemp, null, mirrored);
        // The key is "test" plus the filename, and the same key must be passed to playAnimation;
        // both calls use Direction.NW.
        animModelInstanceData.m_animationController.addAnimation("test" + animationFilename, animationTemp, Direction.NW);
        animModelInstanceData.m_animationController.playAnimation("test" + animationFilename, true, Direction.NW);
        animModelTest.m_animModelInstanceData = animModelInstanceData;

        animModelTest.m_animModelRendererObject = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.CHARACTER, "AnimTest", null, null, null);
        animModelTest.m_animModelRendererObject.m_gameObject.transform.position = IsometricUtils.WorldToIsometric(
            new Vector3(position.m_x, position.m_y, 0.0f)
            );

        GameObject textObj = new GameObject("text" + animationFilename);
        textObj.AddComponent<MeshRenderer>();
        textObj.AddComponent<TextMesh>();
        textObj.GetComponent<TextMesh>().characterSize = 0.075f;
        textObj.GetComponent<TextMesh>().text = animationFilename.Substring("AnimatedModels/Animations/".Length);
        textObj.GetComponent<TextMesh>().alignment = TextAlignment.Center;
        textObj.GetComponent<TextMesh>().color = unused ? Color.red : Color.black;
        // Offset half a tile in world y from the model, so the label does not sit on the model's
        // base point.
        textObj.transform.position = IsometricUtils.WorldToIsometric(
            new Vector3(position.m_x, position.m_y - 0.5f, 0.0f)
            );

        animModelTest.m_scale = scale;
        animModelTest.m_mirrored = mirrored;
        animModelTest.m_position = position;

        // Each named slice gets an offset of (1, 0) on the instance before any frame draws it.
        string[] hidden = { "body", "left_arm", "right_arm", "hips", "hips_pants", "left_leg", "right_leg", "left_calf", "right_calf", "left_calf_pants", "right_calf_pants", "right_leg_cover" };
        foreach (string hide in hidden)
        {
            animModelTest.m_animModelInstanceData.m_animModelInstance.setSliceOffset(hide, new Vector2f(1, 0));
        }

        // Skin hue is drawn from 0 to 0.05 and hair hue from 0.05 to 0.15 for each test, so models
        // differ. Clothes use hue and saturation 0 with value 0.75, a plain grey.
        animModelTest.m_colorSkinHSV = new Vector3(UnityEngine.Random.Range(0.0f, 0.05f), 0.25f, 0.70f);
        animModelTest.m_colorHairHSV = new Vector3(UnityEngine.Random.Range(0.05f, 0.15f), 0.4f, 0.5f);
        animModelTest.m_colorClothesCoat = new Vector3(0, 0, 0.75f);
        animModelTest.m_colorClothesTop = new Vector3(0, 0, 0.75f);
        animModelTest.m_colorClothesPants = new Vector3(0, 0, 0.75f);

        if (outline)
        {
            // Placed at z 0.01 instead of 0, so it does not share the exact depth of the main
            // renderer object.
            animModelTest.m_animModelRendererObjectOutline = AnimatedModelRenderer.CreateRendererObject(AnimatedModelType.CHARACTER, "AnimTestOutline", null, null, null);
            animModelTest.m_animModelRendererObjectOutline.m_gameObject.transform.position = IsometricUtils.WorldToIsometric(
                new Vector3(position.m_x, position.m_y, 0.01f)
                );
		}

		return animModelTest;
    }

    void InitAnimTests(List<string> unusedanimation)
    {       
        // Eight fixed walk tests along y 0, at x 2 to 16 in steps of 2, mixing models and mirrored
        // flags; only the first has an outline.
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/anim_walk/m_sw_walk.xml", new Vector2i(2, 0), 7.0f, false, true, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/anim_walk/m_sw_walk.xml", new Vector2i(4, 0), 7.0f, true, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_e_model.xml", "AnimatedModels/Animations/anim_walk/m_e_walk.xml", new Vector2i(6, 0), 7.0f, false, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_e_model.xml", "AnimatedModels/Animations/anim_walk/m_e_walk.xml", new Vector2i(8, 0), 7.0f, true, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_ne_model.xml", "AnimatedModels/Animations/anim_walk/m_ne_walk.xml", new Vector2i(10, 0), 7.0f, true, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_ne_model.xml", "AnimatedModels/Animations/anim_walk/m_ne_walk.xml", new Vector2i(12, 0), 7.0f, false, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_sw_model.xml", "AnimatedModels/Animations/anim_walk/f_sw_walk.xml", new Vector2i(14, 0), 7.0f, false, false, false));
        m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_ne_model.xml", "AnimatedModels/Animations/anim_walk/f_ne_walk.xml", new Vector2i(16, 0), 7.0f, true, false, false));

        // Each set takes one column: its NE-facing test at y and its SW test at y plus 3. When x
        // passes 32, it wraps to 2 and y moves on by 6, which gives sixteen columns per row.
        // Example: x runs 2, 4, ..., 32, then 34 wraps to 2, with y going from 3 to 9.
        int currentX = 2;
        int currentY = 3;
        foreach (GameDBAnimationSet animset in Database.Instance.GetEntry<GameDBAnimatedModel8DirController>("FEMALE_DEFAULT").AnimationSets)
        {
            bool unused = unusedanimation.Contains(animset.Name);

            // Standing sets use the NE and SW models. Sets without AnimNE but with AnimLyingNE use
            // the bed model for the NE view. Sets with neither add no test but still take a
            // column.
            if (!string.IsNullOrEmpty(animset.AnimNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_ne_model.xml", "AnimatedModels/Animations/" + animset.AnimNE, new Vector2i(currentX, currentY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_sw_model.xml", "AnimatedModels/Animations/" + animset.AnimSW, new Vector2i(currentX, currentY + 3), 7.0f, false, false, unused));
            }
            else if (!string.IsNullOrEmpty(animset.AnimLyingNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_bed_model.xml", "AnimatedModels/Animations/" + animset.AnimLyingNE, new Vector2i(currentX, currentY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/female_sw_model.xml", "AnimatedModels/Animations/" + animset.AnimLyingSW, new Vector2i(currentX, currentY + 3), 7.0f, false, false, unused));
            }
            currentX += 2;
            if (currentX > 32)
            {
                currentX = 2;
                currentY += 6;
            }
        }

        // The male sets start at x 2, six rows of tiles beyond the current y, and follow the same
        // layout.
        currentX = 2;
        currentY += 6;
        foreach (GameDBAnimationSet animset in Database.Instance.GetEntry<GameDBAnimatedModel8DirController>("MALE_DEFAULT").AnimationSets)
        {
            bool unused = unusedanimation.Contains(animset.Name);

            if (!string.IsNullOrEmpty(animset.AnimNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_ne_model.xml", "AnimatedModels/Animations/" + animset.AnimNE, new Vector2i(currentX, currentY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/" + animset.AnimSW, new Vector2i(currentX, currentY + 3), 7.0f, false, false, unused));
            }
            else if (!string.IsNullOrEmpty(animset.AnimLyingNE))
            {
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_bed_model.xml", "AnimatedModels/Animations/" + animset.AnimLyingNE, new Vector2i(currentX, currentY), 7.0f, false, false, unused));
                m_animModelTests.Add(CreateAnimModelTest("AnimatedModels/AnimModels/male_sw_model.xml", "AnimatedModels/Animations/" + animset.AnimLyingSW, new Vector2i(currentX, currentY + 3), 7.0f, false, false, unused));
            }
            currentX += 2;
            if (currentX > 32)
            {
                currentX = 2;
                currentY += 6;
            }
        }
    }

}
