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
        Run("click Canvas/GameUI/HiringPanel/ButtonClose");
        Assert.Equal("TUTORIAL_TEXT_SELECT_RADIOLOGY", Message);
        // The emergency clinic's patients check in at a reception: one with its desk, computer and office chair, and a nurse.
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)");
        Drag(17, 14, 18, 16);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        PlaceObject(9, 18, 14);
        PlaceObject(7, 18, 14);
        PlaceObject(20, 17, 14);
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton", "click Canvas/GameUI/HiringPanel/ButtonNurses",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire");
        // (17, 15)
        Tap(21, 19);
        Run("click Canvas/GameUI/HiringPanel/ButtonClose", "click Canvas/GameModePanel/ButtonGame");
        Run("click Canvas/DepartmentSelectionPanel/MainPanel/PrefabButton(Clone)#7", "click Canvas/GameModePanel/ButtonLogistics");
        Assert.Equal("DPT_RADIOLOGY", Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().DatabaseID.ToString());
        Assert.Equal("TUTORIAL_TEXT_BUILD_RADIOLOGY", Message);
        // Radiology's waiting room and lab, their chairs, desk, computer and office chair, and a lab specialist.
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)");
        Drag(21, 10, 23, 12);
        Run("click Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#2");
        Drag(21, 14, 22, 16);
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        PlaceObject(6, 21, 10);
        PlaceObject(6, 23, 10);
        PlaceObject(9, 22, 14);
        PlaceObject(7, 22, 14);
        PlaceObject(20, 21, 14);
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton", "click Canvas/GameUI/HiringPanel/ButtonLabSpecialists",
            "click Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)/ButtonHire");
        // (21, 16)
        Tap(25, 20);
        Run("click Canvas/GameUI/HiringPanel/ButtonClose");
        Assert.Equal("TUTORIAL_TEXT_TREAT_PATIENTS", Message);
        Run("click Canvas/GameModePanel/ButtonGame", "key Alpha3");
        RunUntil(() => Message != "TUTORIAL_TEXT_TREAT_PATIENTS", 3000);
        Assert.Equal("TUTORIAL_TEXT_PREFABS_CATEGORY", Message);
        // The room prefabs, and a small room placed from them.
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonPrefabPlace");
        Assert.Equal("TUTORIAL_TEXT_PREFAB_CATEGORY_SELECTED", Message);
        Run("click Canvas/BuildingPanel/PrefabPanel/PrefabButtonPrefab(Clone)");
        Tap(10, 20);
        Next("TUTORIAL_TEXT_PREFAB_PLACED");
        // The last text records the level finished and its achievement; its next button returns to the title, where tutorial 3 opens.
        Assert.Equal("TUTORIAL_TEXT_TUTORIAL_2_FINISHED", Message);
        Assert.True(PlayerProfile.Instance.IsCampaignLevelFinished(Database.Instance.GetEntry<GameDBCampaignLevel>("LEVEL_TUTORIAL_02")));
        Assert.True(AchievementManager.Instance.IsAchievementUnlocked(Database.Instance.GetEntry<GameDBAchievement>("ACHIEVEMENT_LEVEL_2")));
        Next("TUTORIAL_TEXT_TUTORIAL_2_FINISHED");
        Engine.RunFrame();
        Assert.Equal("title_screen", SceneManager.GetActiveScene().name);
        Engine.RunFrames(10);
        Run("click Canvas/Menu/ButtonCampaign", "click Canvas/CampaignScreen/LEVEL_TUTORIAL_03");
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        Assert.Equal("LEVEL_TUTORIAL_03", PlayerProfile.Instance.m_currentLevel.DatabaseID.ToString());
        Assert.Equal("TUTORIAL_MANAGEMENT_INTRODUCTION", Message);
        Assert.Equal("", m_errors.ToString());
    }
}
