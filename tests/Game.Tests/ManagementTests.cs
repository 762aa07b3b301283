/// <summary>
/// Drives the sandbox's management screens through the program's click, key and frames commands,
/// then checks the game state and the widgets' texts behind them. Each test starts its own sandbox
/// with StartSandbox, and some first lay out MainSceneTests' clinic or hire its day doctor. The
/// Text and Localized helpers read a widget's text and the string table, so expected words follow
/// the loaded language. Paths name objects under the Canvas, and a trailing #n picks the nth of
/// siblings sharing a name. A frames step lets a panel opened by a click build before it is read.
/// </summary>
public class ManagementTests
{
    /// <summary>
    /// Reads the Text component of the object at a Canvas path. A path that finds nothing makes
    /// this throw a NullReferenceException rather than return an empty string.
    /// </summary>
    static string Text(string path) => Program.Find(path).GetComponent<Text>().text;

    static string Localized(string id) => StringTable.GetInstance().GetLocalizedText(id);

    [Fact]
    public void ADepartmentIsClosedThroughItsConfirmPanelAndOpenedAgainAndItsDressCodeAndTechTreePanelsShowTheirContent()
    {
        StartSandbox();
        Department department = Hospital.Instance.GetActiveDepartment();
        const string panel = "Canvas/LogisticsPanel/";
        // Cancel in the confirm panel must leave the department open; only Confirm closes it, and
        // the panel then goes away.
        Run("click Canvas/GameModePanel/ButtonLogistics", "click " + panel + "CloseDepartmentButton", "click " + panel + "ConfirmCloseDepartmentPanel/CancelButton");
        Assert.False(department.IsClosed());
        Run("click " + panel + "CloseDepartmentButton", "click " + panel + "ConfirmCloseDepartmentPanel/ConfirmButton");
        Assert.True(department.IsClosed());
        Assert.Null(Program.Find(panel + "ConfirmCloseDepartmentPanel"));
        // On a closed department the same button reopens it at once, with no confirm panel shown.
        Run("click " + panel + "CloseDepartmentButton");
        Assert.False(department.IsClosed());
        Assert.Null(Program.Find(panel + "ConfirmCloseDepartmentPanel"));

        // The nurses get the colour set's second colour (0.6, 0.7, 0.8), kept as HSV and shown back as RGB.
        Run("click " + panel + "DressCodeButton", "click " + panel + "DressCodePanel/Nurses/ColorButtons1", "frames 1");
        Assert.Equal(StringTable.GetInstance().GetLocalizedText(department.GetDepartmentType()), Text(panel + "DressCodePanel/TextDepartmentName"));
        // The dress code panel is expected to hold six category panels, Nurses among them.
        Assert.Equal(6, Program.Find(panel + "DressCodePanel").GetComponentsInChildren<DressCodeCategoryPanelController>().Length);
        Color shown = Program.Find(panel + "DressCodePanel/Nurses/Image").GetComponent<Image>().color;
        // Each channel is rounded to two places before comparing, so the small float error of the
        // HSV round trip cannot fail the test; e.g. 0.6000001 becomes 0.6.
        Assert.Equal(new[] { 0.6, 0.7, 0.8 }, new[] { shown.r, shown.g, shown.b }.Select(c => Math.Round(c, 2)));
        Run("click " + panel + "DressCodePanel/CloseButton");
        Assert.Null(Program.Find(panel + "DressCodePanel"));

        Run("click " + panel + "TechTreeButton", "frames 1");
        Assert.Equal(Localized("ROOM_TYPE_DOCTORS_OFFICE"), Text(panel + "TechTreePanel/ROOM_TYPE_DOCTORS_OFFICE/Text"));
        Run("click " + panel + "TechTreePanel/CloseButton");
        Assert.Null(Program.Find(panel + "TechTreePanel"));
    }

    [Fact]
    public void TheAchievementsPanelListsTheAchievementsWithTheOneASignedContractUnlocks()
    {
        StartSandbox();
        // The ButtonAddRemove of the first insurance company listed on the insurance tab; clicking
        // it signs that company's contract.
        const string insurance = "Canvas/GameUI/HospitalManagementPanel/TabInsurance/PrefabInsuranceCompanyPanel(Clone)/ButtonAddRemove";
        Run("click Canvas/MainPanel/ButtonHospitalManagementInsurance", "click Canvas/GameUI/HospitalManagementPanel/TabButtonInsurance", "click " + insurance);
        Run("click Canvas/MainPanel/MenuButton", "click Canvas/MainPanel/Menu/AchievementsButton", "frames 1");
        var rows = Program.Find("Canvas/AchievementsPanel/Scroll/List").GetComponentsInChildren<AchievementPanelController>();
        Assert.Equal(Database.Instance.GetEntries<GameDBAchievement>().Length, rows.Length);
        // Rows whose cover is hidden are the unlocked ones, and exactly one must be: the insurance
        // achievement, matched by its localized heading.
        Assert.Equal(new[] { Localized("ACHIEVEMENT_SIGN_INSURANCE") }, rows.Where(r => !r.m_cover.activeSelf).Select(r => r.m_heading.GetComponent<Text>().text));
        Run("click Canvas/AchievementsPanel/ButtonBack");
        Assert.Null(Program.Find("Canvas/AchievementsPanel"));
    }

    [Fact]
    public void TheStatisticsGraphsFollowTwoDaysOfProfitAndPatients()
    {
        StartSandbox();
        BuildClinic();
        Run("key Alpha3");
        // Each pass waits for the night shift, steps one hour past it and runs until the next day
        // starts. The lambda reads day during its own RunUntil call, so it waits for day 1 and
        // then for day 2.
        for (int day = 1; day <= 2; day++)
        {
            RunUntil(() => DayTime.Instance.GetShift() == Shift.NIGHT);
            Run("click Canvas/TimePanel/StepOneHourButton");
            RunUntil(() => DayTime.Instance.GetDay() == day);
        }
        Run("click Canvas/MainPanel/ButtonHospitalManagementStatistics", "click Canvas/GameUI/HospitalManagementPanel/TabButtonStatistics", "frames 1");
        var days = Hospital.Instance.m_state.m_statisticsHistory;
        Assert.Equal(2, days.Count);
        Assert.All(days, day => Assert.True(day.m_treatedPatients > 0));
        const string tab = "Canvas/GameUI/HospitalManagementPanel/TabStatistics/";
        // Gets the points of the UILineRenderer at a path under the statistics tab; the day graphs
        // hold one point per day.
        Func<string, Vector2[]> line = name => Program.Find(tab + name).GetComponent<UILineRenderer>().Points;
        // Profit: the day that earned more is drawn higher, both between the axis's bottom and top lines, which its labels name.
        Vector2[] profit = line("ProfitGraph");
        // Days sit at x 0 and 1, and y is scaled into 0..1, so the graph compares the days only by
        // relative height.
        Assert.Equal(new[] { 0f, 1f }, profit.Select(p => p.x));
        Assert.Equal(days[1].m_profit > days[0].m_profit, profit[1].y > profit[0].y);
        Assert.All(profit, p => Assert.InRange(p.y, 0f, 1f));
        Assert.Equal(6, line("ProfitGraphAxis").Length);
        // The axis labels must enclose both days' profits: the bottom label at or below the lower
        // one, the top label at or above the higher one.
        Assert.True(int.Parse(Text(tab + "ProfitGraphAxis/TextMin")) <= Math.Min(days[0].m_profit, days[1].m_profit));
        Assert.True(int.Parse(Text(tab + "ProfitGraphAxis/TextMax")) >= Math.Max(days[0].m_profit, days[1].m_profit));
        // Patients: each day's count, and its treated ones, over the busiest day's.
        float most = days.Max(day => day.m_treatedPatients + day.m_untreatedPatients);
        Assert.Equal(days.Select((day, i) => new Vector2(i, (day.m_treatedPatients + day.m_untreatedPatients) / most)), line("PatientGraph"));
        Assert.Equal(days.Select((day, i) => new Vector2(i, day.m_treatedPatients / most)), line("PatientGraphTreated"));
        // The staff ring counts the one doctor.
        Assert.Equal("1", Text(tab + "StaffGraph/TextTotalCount"));
    }

    [Fact]
    public void ADepartmentIsAddedFromTheDepartmentBarAndListedInTheDepartmentTable()
    {
        StartSandbox();
        int count = Hospital.Instance.m_departments.Count;
        // The bar's add button comes first, its department buttons after it; the add panel's first entry is greyed out.
        Run("click Canvas/DepartmentSelectionPanel/PrefabButton(Clone)", "click Canvas/DepartmentSelectionPanel/NewDepartmentPanel/MainPanel/PrefabButton(Clone)");
        Assert.Equal(count, Hospital.Instance.m_departments.Count);
        // The seventh entry of the add panel is expected to be radiology; adding it makes it the
        // active department and closes the panel.
        Run("click Canvas/DepartmentSelectionPanel/NewDepartmentPanel/MainPanel/PrefabButton(Clone)#7");
        Assert.Equal(count + 1, Hospital.Instance.m_departments.Count);
        Assert.Equal("DPT_RADIOLOGY", Hospital.Instance.GetActiveDepartment().GetDepartmentType().DatabaseID.ToString());
        Assert.Null(Program.Find("Canvas/DepartmentSelectionPanel/NewDepartmentPanel"));

        // The department view's hire button opens the hiring panel, whose department choice opens the table.
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/DepartmentHeading/ButtonHire",
            "click Canvas/GameUI/HiringPanel/ButtonSelectDepartment", "frames 1", $"click Canvas/GameUI/HiringPanel/PanelSelectDepartment/PrefabButton(Clone)#{count + 2}", "frames 1");
        // The table's rows must name every department in the hospital's list order, the new one
        // included. The first row has no suffix and the next ones run from #2 upward; with count 6
        // they end at #7, and the hiring panel's clicked button was #8.
        Assert.Equal(Hospital.Instance.m_departments.Select(d => StringTable.GetInstance().GetLocalizedText(d.GetDepartmentType())),
            Enumerable.Range(1, count + 1).Select(i => Text($"Canvas/GameUI/DepartmentTable/TableItemIconTextMedium(Clone){(i > 1 ? "#" + i : "")}/Text")));
        Run("click Canvas/GameUI/DepartmentTable/Heading/ClosePanelButton");
        Assert.Null(Program.Find("Canvas/GameUI/DepartmentTable"));
    }

    [Fact]
    public void ABookmarkedDoctorsPortraitOpensTheirCharacterPanel()
    {
        StartSandbox();
        MapEditorController.sm_instance.FillFoundations(new Vector2i(4, 4), new Vector2i(14, 14));
        Entity doctor = HireDayDoctor(8, 8);
        // The first portrait in the employees table belongs to the one hired doctor; each frames
        // step lets the opened panel build.
        Run("click Canvas/MainPanel/ButtonEmployeeTable", "frames 1", "click Canvas/GameUI/EmployeesTable/TableItemButtonPortrait(Clone)", "frames 1");
        Run("click Canvas/GameUI/CharacterPanel/ButtonFavoriteEmployee", "click Canvas/GameUI/CharacterPanel/ButtonClose", "frames 1");
        Assert.Null(Program.Find("Canvas/GameUI/CharacterPanel"));
        // With the panel closed, the bookmark bar's portrait added by the favourite button must
        // reopen it on the same doctor.
        Run("click Canvas/Bookmarks/PrefabPortraitButton(Clone)", "frames 1");
        Assert.Same(doctor, Program.Find("Canvas/GameUI/CharacterPanel").GetComponent<CharacterPanelController>().Character);
    }

    [Fact]
    public void TheBuildingPanelsFilterTabChoosesTheObjectsAndItsDepartmentSwitcherTheDepartment()
    {
        StartSandbox();
        Run("click Canvas/GameModePanel/ButtonBuilding", "click Canvas/BuildingPanel/ButtonObjects", "click Canvas/BuildingPanel/ButtonObjectsAll");
        // The All button sets the object filters to null, meaning no filter.
        Assert.Null(MapEditorUIController.Instance.m_objectFilters);
        Run("click Canvas/BuildingPanel/PanelObjectFilters/FilterButton");
        Assert.Equal(new[] { "ui_equipment" }, MapEditorUIController.Instance.m_objectFilters);
        // Picking a department's prefab also makes that department the active one.
        Run("click Canvas/BuildingPanel/ButtonPrefabPlace", "click Canvas/BuildingPanel/PanelPrefabs/DPT_ICU");
        Assert.Equal("DPT_ICU", Hospital.Instance.GetActiveDepartment().GetDepartmentType().DatabaseID.ToString());
    }
}
