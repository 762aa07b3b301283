/*
 * Drives insurance contracts, hover tooltips and string-table coverage through the UI of a sandbox
 * game with a clinic built. The texts on panels are read back by UI path through Shown. Workspace
 * cards are found by scanning the screen listing for a staff member's name, and each hover waits
 * past the tooltip delay before its tooltip is read. The last test scans the source tree for text
 * ids passed as literals, adds the ids built from level tables and enum names, and requires each
 * of them to resolve in the string table.
 */
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

public class InsuranceTests
{
    /// <summary>
    /// The second company panel of the insurance tab. The first test expects it to show the private
    /// company's objective and reward.
    /// </summary>
    const string Panel = "Canvas/GameUI/HospitalManagementPanel/TabInsurance/PrefabInsuranceCompanyPanel(Clone)#2/";

    /// <summary>
    /// Returns the string the UI object at the path displays, as the player sees it after
    /// formatting.
    /// </summary>
    static string Shown(string path) => Program.Find(path).GetComponent<Text>().text;

    [Fact]
    public void ASecondContractIsSignedInTheInsuranceTabItsObjectiveIsMetAndItsRewardPaid()
    {
        StartSandbox();
        BuildClinic();
        Run("click Canvas/MainPanel/ButtonHospitalManagementInsurance", "click Canvas/GameUI/HospitalManagementPanel/TabButtonInsurance");
        InsuranceCompany company = InsuranceManager.Instance.GetInsuranceCompany(Database.Instance.GetEntry<GameDBInsuranceCompany>("IN_COM_PRIVATE"));
        // The company starts without a contract, so one click on add/remove signs it.
        Assert.False(company.IsContracted());
        Assert.Equal("Treated patients: 1", Shown(Panel + "TextObjective"));
        Assert.Equal("Money grant: $5000", Shown(Panel + "TextReward"));
        Run("click " + Panel + "ButtonAddRemove");
        Assert.True(company.IsContracted());
        // Its patient comes today; the first patient treated meets the objective.
        Run("key Alpha3");
        // The active objective moves from 0 to 1 once the first one is met. That is when the $5000
        // grant shows up in the day's objective income.
        RunUntil(() => company.m_activeObjective == 1);
        Assert.Equal(5000, Hospital.Instance.m_state.m_dailyStatistics.m_incomeObjectives);
        NotificationMessage message = NotificationManager.GetInstance().m_messages.Last(m => m.m_textTitleLocID == "NOTIF_OBJECTIVE_PASSED");
        Assert.Contains("Money grant: $5000", message.m_textParameter);
        // One frame lets the panel refresh to the next objective, which asks for 5 treated
        // patients.
        Run("frames 1");
        Assert.Equal("Treated patients: 5", Shown(Panel + "TextObjective"));
    }

    // The pointer rests on a UI object for a second, through the start's hover command: past the tooltip delay.
    static void Hover(string path) => Run("hover " + path, "frames 30");

    // The path of a staff member's workspace card over the map, found by the name on it as `screen` prints it (a hovered card
    // moves to the last of the cards, drawn above them, so its path changes).
    static string Card(string name)
    {
        var screen = new StringWriter();
        Program.Screen(screen);
        // The screen listing has a line such as "Canvas/WorkspacePanels/X/Name: N". Single fails
        // when no card or more than one card carries the name.
        string line = screen.ToString().Split(Environment.NewLine).Single(l => l.StartsWith("Canvas/WorkspacePanels/") && l.EndsWith("/Name: " + name));
        // Cuts the line before its last "/Name: ", so "Canvas/WorkspacePanels/X/Name: N" gives
        // "Canvas/WorkspacePanels/X".
        return line.Substring(0, line.LastIndexOf("/Name: "));
    }

    [Fact]
    public void HoveringAStaffMemberAPatientAnObjectAndARoomShowsTheirTooltips()
    {
        StartSandbox();
        Entity doctor = BuildClinic();
        Run("key Alpha3");
        // Waits until the doctor has released at least one patient, so the patient list has a
        // first entry to hover.
        RunUntil(() => Hospital.Instance.GetPatientsOfADoctor(doctor).m_releasedPatients.Count > 0);
        Entity patient = Hospital.Instance.GetPatientsOfADoctor(doctor).m_releasedPatients[0];
        // The doctor's workspace card over the map, then the doctor's card and its list of patients.
        Run("click Canvas/TimePanel/ButtonTime0x", "click Canvas/GameModePanel/ButtonLogistics");
        string name = doctor.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
        Hover(Card(name));
        Assert.Equal(name, Shown("Canvas/TooltipStaff/TextStaffName"));
        Assert.Equal("Doctor level " + doctor.GetComponent<EmployeeComponent>().m_state.m_level, Shown("Canvas/TooltipStaff/TextOccupation"));
        // The card's path is looked up again because hovering moved the card to the end of the
        // list.
        Run("click " + Card(name) + "/Button");
        Hover("Canvas/GameUI/CharacterPanel/EmployeePanel/AllPatientsSegmentStatic/CharacterPortraitSegmentStarsLarge(Clone)0");
        Assert.Equal(patient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName(), Shown("Canvas/TooltipPatient/TextPatientName"));
        Assert.Equal("Tension headache", Shown("Canvas/TooltipPatient/TextDiagnosis"));
        var screen = new StringWriter();
        Program.Screen(screen);
        // "!LOC!" marks text whose id the string table lacks, the same marker the last test checks
        // for, so nothing on screen may contain it.
        Assert.DoesNotContain("!LOC!", screen.ToString());
        // A room of the logistics panel's list and an object of the building panel's.
        Hover("Canvas/LogisticsPanel/RoomPanelClinic/SegmentItemIconTextText(Clone)#3");
        Assert.Equal("Doctors office", Shown("Canvas/TooltipRooms/TextRoomName"));
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        Hover("Canvas/BuildingPanel/ObjectPanel/ObjectButtonPrefab(Clone)#9");
        Assert.Equal("Desk", Shown("Canvas/TooltipObject/ObjectName"));
    }

    // The ids the code passes to the string table as literals, or composes from a level table or an enum's names.
    [Fact]
    public void EveryTextIdTheCodeNamesIsInTheStringTable()
    {
        // Each run gets a new directory under the system temp path for the game's persistent data.
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "InsuranceTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        // Matches only a quoted first argument of letters, digits and underscores followed by a
        // comma or a closing parenthesis. GetLocalizedText("ABC_1", x) yields ABC_1; a variable or
        // an interpolated string yields nothing.
        var literal = new Regex(@"\b(?:GetLocalizedText|ShowTextBox|SetText|SetTextLocID)\s*\(\s*""([A-Za-z0-9_]+)""\s*[,)]");
        // Goes from this file's directory two levels up, then into src. Some enum names are used
        // as ids as they are, others get a prefix. Distinct lists each id only once.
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
        // Proves that the scan found anything at all. An empty list would make the check below
        // pass trivially.
        Assert.Contains("TUTORIAL_TEXT_WELCOME", ids);
        // Comparing with an empty array puts every missing id into the failure message.
        Assert.Equal(new string[0], ids.Where(id => StringTable.GetInstance().GetLocalizedText(id).StartsWith("!LOC!")));
    }

    /// <summary>
    /// The caller file path is this source file's path where it was built, so the scan needs the
    /// source tree at that place.
    /// </summary>
    static string Source([CallerFilePath] string path = "") => Path.GetDirectoryName(path);
}
