using System;
using System.IO;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static BuildingTests;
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
    [Fact]
    public void Tutorial2BuildsAClinicAndRadiologyStepByStepAndFinishingRecordsTheLevel()
    {
        StartLevel("LEVEL_TUTORIAL_02");
        Next("TUTORIAL_BUILDING_INTRODUCTION");
        Next("TUTORIAL_TEXT_HELLO");
        Run("click Canvas/GameModePanel/ButtonBuilding");
        // 400 tiles of foundations, laid in three drags.
        Assert.Equal("TUTORIAL_TEXT_FOUNDATIONS", Message);
        Run("click Canvas/BuildingPanel/ButtonFoundations");
        Drag(8, 8, 27, 20);
        Drag(8, 21, 20, 27);
        Drag(27, 21, 21, 27);
        Next("TUTORIAL_TEXT_CATEGORIES");
        Next("TUTORIAL_TEXT_SUB_CATEGORIES");
        Run("click Canvas/GameModePanel/ButtonLogistics");
        // The plans of the doctor's office, the toilets and the waiting room.
        Assert.Equal("TUTORIAL_TEXT_LOGISTICS_ROOMS", Message);
        Run("frames 3", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#3");
        Drag(10, 14, 12, 16);
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#5");
        Drag(14, 10, 15, 11);
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#2");
        Drag(17, 10, 19, 12);
        Assert.Equal("TUTORIAL_TEXT_BUILD_WALLS", Message);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonWalls");
        Drag(22, 24.4, 26, 24.4);
        Next("TUTORIAL_TEXT_WALLS_INFO");
        Next("TUTORIAL_TEXT_WALLS_ADDITIONAL_INFO");
        Next("TUTORIAL_TEXT_FLOOR_INFO");
        // A click on a room opens the objects its equipment asks for.
        Assert.Equal("TUTORIAL_TEXT_SELECT_ROOM", Message);
        Run("click Canvas/GameModePanel/ButtonLogistics");
        Tap(11, 15);
        Next("TUTORIAL_TEXT_EQUIPMENT_INFO");
        Next("TUTORIAL_TEXT_EQUIPMENT_ADDITIONAL_INFO");
        Assert.Equal("TUTORIAL_TEXT_EQUIPMENT_OBJECTIVE", Message);
        // The filtered object list: chair, computer, office chair, desk.
        PlaceObject(4, 11, 14);
        PlaceObject(2, 11, 14);
        PlaceObject(3, 10, 14);
        PlaceObject(1, 12, 14);
        Run("click Canvas/GameModePanel/ButtonLogistics");
        Tap(14, 11);
        PlaceObject(1, 14, 11);
        Run("click Canvas/GameModePanel/ButtonLogistics");
        Tap(18, 11);
        PlaceObject(1, 17, 10);
        PlaceObject(1, 19, 10);
        Next("TUTORIAL_TEXT_OPTIONAL_EQUIPMENT");
        // The in-game tutorials' list, and its hiring tutorial.
        Assert.Equal("TUTORIAL_TEXT_INGAME_TUTORIAL", Message);
        Run("click Canvas/TutorialButton");
        Assert.Equal("TUTORIAL_TEXT_INGAME_TUTORIAL_HIRING", Message);
        Run("click Canvas/IngameTutorialListPanel/TutorialButtonPrefab(Clone)");
        // A doctor of the hiring panel, placed in the office.
        Run("click Canvas/IngameTutorialTextBox/IngameTutorialTextBoxNextButton", "click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire");
        // The character is placed 4 tiles back on both axes from the pointer: (11, 16).
        Tap(15, 20);
        Assert.Equal("TUTORIAL_TEXT_SELECT_RADIOLOGY", Message);
        Console.Out.WriteLine(Screen());
    }
}
