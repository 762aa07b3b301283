using System;
using System.IO;
using Solrelix;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static MainSceneTests;

// Tutorials 2, 3 and 4, each started from the title's campaign screen with a fresh profile and played through its steps.
// Each test ends with an empty error log and no text without its string.
public class TutorialLaterTests : IDisposable
{
    readonly TextWriter m_stderr = Console.Error;
    readonly StringWriter m_errors = new StringWriter();

    public TutorialLaterTests()
    {
        Console.SetError(m_errors);
    }

    public void Dispose()
    {
        Console.SetError(m_stderr);
    }

    // The title screen of a fresh profile, the level's button on the campaign screen, and the level loaded.
    static void StartLevel(string level)
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "TutorialLaterTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        Run("click Canvas/Menu/ButtonCampaign", "click Canvas/CampaignScreen/" + level);
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        Assert.Equal("main_scene_default", SceneManager.GetActiveScene().name);
    }

    static string Message => TutorialController.Instance.m_state.m_currentMessageLocID;

    static string Screen()
    {
        var output = new StringWriter();
        Program.Run("screen", output);
        return output.ToString();
    }

    // The text box's next button, after the text it is on.
    static void Next(string message)
    {
        Assert.Equal(message, Message);
        Assert.DoesNotContain("!LOC!", Screen());
        Run("click Canvas/TutorialTextBox/TutorialTextBoxNextButton");
    }

    [Fact]
    public void Tutorial4ShowsTheWardsOfItsHospitalTextByTextAndReturnsToTheTitle()
    {
        StartLevel("LEVEL_TUTORIAL_04");
        foreach (string message in new[] { "WELCOME_HOSPITALIZATION", "HOSPITAL_OVERVIEW", "HOSPITAL_OBSERVATION_SENT", "HOSPITAL_TRAUMA_CENTER_OVERVIEW",
            "HOSPITAL_TRAUMA_CENTER_INFO", "DEPARTMENT_HOSPITALIZATION", "NORMAL_HOSPITALIZATION", "HIGH_HOSPITALIZATION", "ICU_HOSPITALIZATION", "DOCTORS_ROUNDS",
            "NURSES_CHECKUPS", "NURSES_MEDICINE_LUNCH", "DEATH", "HOSPITALIZATION_END" })
        {
            Next("TUTORIAL_TEXT_" + message);
        }
        Engine.RunFrame();
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Assert.Equal("", m_errors.ToString());
    }
}
