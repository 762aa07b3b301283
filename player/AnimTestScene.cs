// The anim_test_scene scene: the animation grid's controller, the camera it zooms and the game time its floor reads.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildAnimTestScene()
    {
        RegisterResources();

        GameObject camera = Object("Main Camera", null, typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 0, -10);
        camera.GetComponent<Camera>().orthographicSize = 16;
        CameraController cameraController = camera.AddComponent<CameraController>();

        // The camera stops following a character on a key pan or a drag; the panel itself stays hidden here.
        GameObject characterPanel = Object("CharacterPanel");
        characterPanel.SetActive(false);
        characterPanel.AddComponent<CharacterPanelController>().m_buttonFollow = Object("ButtonFollow", characterPanel, typeof(Button));
        cameraController.m_characterPanel = characterPanel;

        Object("GameTime", null, typeof(GameTimeController));
        Object("AnimTestScene", null, typeof(AnimTestSceneController));
    }
}
