// The scenes: what the editor's scene files would hold - the controllers of each scene, and for each
// editor-set field that the running code reads, an object with just the components the code looks up.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    // Registers every scene's builder and loads the first scene, as the host does at start.
    // A game still running from an earlier start in this process (tests restart the program) is first ended as exiting
    // to the title screen ends it, so the game's process-wide managers start clean.
    public static void Start()
    {
        if (MapEditorController.sm_instance != null && Solrelix.Hospital.Instance.m_floors.Count > 0)
        {
            InGameMenuController.Instance.Destroy();
        }
        Engine.Reset();
        Engine.RegisterScene("splash", BuildSplash);
        Engine.RegisterScene("title_screen", BuildTitleScreen);
        Engine.RegisterScene("main_scene_default", BuildMainScene);
        Engine.RegisterScene("anim_test_scene", BuildAnimTestScene);
        SceneManager.LoadScene("splash");
    }

    // A new object, under a parent when one is given.
    public static GameObject Object(string name, GameObject parent = null, params Type[] components)
    {
        GameObject gameObject = new GameObject(name);
        if (parent != null)
        {
            gameObject.transform.SetParent(parent.transform, false);
        }
        foreach (Type type in components)
        {
            gameObject.AddComponent(type);
        }
        return gameObject;
    }

    static void BuildSplash()
    {
        GameObject canvas = Object("Canvas");
        GameObject logo = Object("Logo", canvas, typeof(RectTransform), typeof(Image));
        Object("SplashScreen").AddComponent<SplashScreenController>().m_logo = logo;
    }
}
