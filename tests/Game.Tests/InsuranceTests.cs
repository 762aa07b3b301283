using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class InsuranceTests
{
    static void StartSandbox()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "InsuranceTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        Run("click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/LEVEL_SANDBOX");
        RunUntil(() => Program.Find("Canvas/LoadingText") == null);
    }

    static void Run(params string[] lines)
    {
        var output = new StringWriter();
        foreach (string line in lines)
        {
            Program.Run(line, output);
        }
        Assert.Equal("", output.ToString());
    }

    static void RunUntil(Func<bool> done, int frames = 20000)
    {
        for (int i = 0; i < frames && !done(); i++)
        {
            Engine.RunFrame();
        }
        Assert.True(done());
    }

    // What the room tool (a dragged selection) and the object tool (a clicked tile) run on release.
    static void Build(string id, int x, int y, int endX = 0, int endY = 0)
    {
        MapEditorController.sm_instance.m_currentObjectDatabaseID = id;
        MapEditorUIController.Instance.m_selectionStart = MapEditorUIController.Instance.m_objectPlacementPosition = new Vector2i(x, y);
        MapEditorUIController.Instance.m_selectionEnd = new Vector2i(endX, endY);
        if (endX > 0)
            MapEditorController.sm_instance.UpdateRoom();
        else
            MapEditorController.sm_instance.UpdateObject();
    }

    // The emergency clinic of MainSceneTests: its rooms on a foundation, their equipment and a day doctor in the office.
    static Entity BuildClinic()
    {
        MapEditorController.sm_instance.FillFoundations(new Vector2i(4, 4), new Vector2i(14, 14));
        Build("ROOM_TYPE_RECEPTION", 5, 5, 6, 7);
        Build("ROOM_TYPE_WAITING", 8, 5, 10, 7);
        Build("ROOM_TYPE_DOCTORS_OFFICE", 5, 10, 7, 12);
        foreach (int y in new[] { 5, 10 })
        {
            Build("OBJECT_DESK", 6, y);
            Build("OBJECT_PC", 6, y);
            Build("OBJECT_OFFICE_CHAIR", 5, y);
        }
        Build("OBJECT_CHAIR", 7, 10);
        Build("OBJECT_CHAIR", 8, 5);
        Build("OBJECT_CHAIR", 10, 5);
        Entity doctor = HiringManager.Instance.HiredCharacter = HiringManager.Instance.m_availableCharacters.m_values[0].m_availableDoctors[0];
        HiringManager.Instance.m_shift = Shift.DAY;
        HiringManager.Instance.Hire(Hospital.Instance.m_activeDepartment.GetEntity(), Hospital.Instance.GetGroundFloor(), new Vector2i(6, 12));
        return doctor;
    }

    const string Panel = "Canvas/GameUI/HospitalManagementPanel/TabInsurance/PrefabInsuranceCompanyPanel(Clone)#2/";

    static string Shown(string path) => Program.Find(path).GetComponent<Text>().text;

    [Fact]
    public void ASecondContractIsSignedInTheInsuranceTabItsObjectiveIsMetAndItsRewardPaid()
    {
        StartSandbox();
        BuildClinic();
        Run("click Canvas/MainPanel/ButtonHospitalManagementInsurance", "click Canvas/GameUI/HospitalManagementPanel/TabButtonInsurance");
        InsuranceCompany company = InsuranceManager.Instance.GetInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_PRIVATE"));
        Assert.False(company.IsContracted());
        Assert.Equal("Treated patients: 1", Shown(Panel + "TextObjective"));
        Assert.Equal("Money grant: $5000", Shown(Panel + "TextReward"));
        Run("click " + Panel + "ButtonAddRemove");
        Assert.True(company.IsContracted());
        // Its patient comes today; the first patient treated meets the objective.
        Run("key Alpha3");
        RunUntil(() => company.m_activeObjective == 1);
        Assert.Equal(5000, Hospital.Instance.m_state.m_dailyStatistics.m_incomeObjectives);
        NotificationMessage message = NotificationManager.GetInstance().m_messages.Last(m => m.m_textTitleLocID == "NOTIF_OBJECTIVE_PASSED");
        Assert.Contains("Money grant: $5000", message.m_textParameter);
        Run("frames 1");
        Assert.Equal("Treated patients: 5", Shown(Panel + "TextObjective"));
    }

    // The pointer rests on a UI object for a second: past the tooltip delay.
    static void Hover(string path) => Hover(Program.Find(path));

    static void Hover(GameObject target)
    {
        EventSystem.SimulatePointerEnter(target);
        Run("frames 30");
    }

    [Fact]
    public void HoveringAStaffMemberAPatientAnObjectAndARoomShowsTheirTooltips()
    {
        StartSandbox();
        Entity doctor = BuildClinic();
        Run("key Alpha3");
        RunUntil(() => Hospital.Instance.GetPatientsOfADoctor(doctor).m_releasedPatients.Count > 0);
        Entity patient = Hospital.Instance.GetPatientsOfADoctor(doctor).m_releasedPatients[0];
        // The doctor's workspace card over the map, then the doctor's card and its list of patients.
        Run("click Canvas/MainPanel/ButtonTime0x", "click Canvas/GameModePanel/ButtonLogistics");
        string name = doctor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        LogisticsWorkspacePanelController card = Program.Find("Canvas/WorkspacePanels").GetComponentsInChildren<LogisticsWorkspacePanelController>()
            .Single(c => c.m_name.GetComponent<Text>().text == name);
        Hover(card.gameObject);
        Assert.Equal(name, Shown("Canvas/TooltipStaff/TextStaffName"));
        Assert.Equal("Doctor level " + doctor.GetComponent<EmployeeComponent>().m_state.m_level, Shown("Canvas/TooltipStaff/TextOccupation"));
        EventSystem.SimulateClick(card.m_button);
        Hover("Canvas/GameUI/CharacterPanel/EmployeePanel/AllPatientsSegmentStatic/CharacterPortraitSegmentStarsLarge(Clone)0");
        Assert.Equal(patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName(), Shown("Canvas/TooltipPatient/TextPatientName"));
        Assert.Equal("Tension headache", Shown("Canvas/TooltipPatient/TextDiagnosis"));
        var screen = new StringWriter();
        Program.Screen(screen);
        Assert.DoesNotContain("!LOC!", screen.ToString());
        // A room of the logistics panel's list and an object of the building panel's.
        Hover("Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#3");
        Assert.Equal("Doctors office", Shown("Canvas/TooltipRooms/TextRoomName"));
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        Hover("Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#6");
        Assert.Equal("Desk", Shown("Canvas/TooltipObject/ObjectName"));
    }

    // The ids the code passes to the string table as literals, or composes from a level table or an enum's names.
    [Fact]
    public void EveryTextIdTheCodeNamesIsInTheStringTable()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "InsuranceTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        var literal = new Regex(@"\b(?:GetLocalizedText|ShowTextBox|SetText|SetTextLocID)\s*\(\s*""([A-Za-z0-9_]+)""\s*[,)]");
        var ids = Directory.GetFiles(Path.Combine(Source(), "..", "..", "src"), "*.cs", SearchOption.AllDirectories)
            .SelectMany(file => literal.Matches(File.ReadAllText(file)).Select(m => m.Groups[1].Value))
            .Concat(EmployeeComponent.sm_levelLocalizationIDsDoctor).Concat(EmployeeComponent.sm_levelLocalizationIDsNurse)
            .Concat(EmployeeComponent.sm_levelLocalizationIDsLabSpecialist).Concat(EmployeeComponent.sm_levelLocalizationIDsJanitor)
            .Concat(Symptom.sm_hazardLocalizationIDs)
            .Concat(Enum.GetNames(typeof(DoctorState)).Select(s => "DOCTOR_STATE_" + s))
            .Concat(Enum.GetNames(typeof(NurseState)).Select(s => "NURSE_STATE_" + s))
            .Concat(Enum.GetNames(typeof(BehaviorJanitorState)).Select(s => "JANITOR_STATE_" + s))
            .Concat(Enum.GetNames(typeof(LabSpecialistState)).Select(s => "TECHNOLOGIST_STATE_" + s))
            .Concat(Enum.GetNames(typeof(HospitalizationState)).Select(s => "HOSPITALIZED_" + s))
            .Concat(Enum.GetNames(typeof(PatientState))).Concat(Enum.GetNames(typeof(HospitalManagementPanelController.HospitalManagementTabs)))
            .Concat(Enum.GetNames(typeof(InsuranceCompanyConditionType))).Concat(Enum.GetNames(typeof(InsuranceCompanyReward)))
            .Concat(Enum.GetNames(typeof(NotificationLevel))).Concat(Enum.GetNames(typeof(PopupButtonAction)))
            .Concat(Enum.GetNames(typeof(DressCodeCategories))).Concat(Enum.GetNames(typeof(PlacementValidationResult)))
            .Distinct().ToList();
        Assert.Contains("TUTORIAL_TEXT_WELCOME", ids);
        Assert.Equal(new string[0], ids.Where(id => StringTable.GetInstance().GetLocalizedText(id).StartsWith("!LOC!")));
    }

    static string Source([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
}
