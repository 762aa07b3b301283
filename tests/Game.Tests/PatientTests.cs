// The patients table, the patient's panel and the player's orders, in MainSceneTests' clinic on the day its insurance
// patients first arrive.
public class PatientTests
{
    const string Panel = "Canvas/GameUI/CharacterPanel/PatientPanel/";

    static string Text(string path)
    {
        return Program.Find(path).GetComponent<UnityEngine.UI.Text>().text;
    }

    // Starts a sandbox game with MainSceneTests' clinic and runs at 10x speed until its first patient is listed.
    static BehaviorPatient StartClinicDay()
    {
        StartSandbox();
        BuildClinic();
        Run("key Alpha3");
        RunUntil(() => DayTime.Instance.GetShift() == Shift.NIGHT);
        Run("click Canvas/TimePanel/StepOneHourButton");
        RunUntil(() => Listed().Any());
        return Listed()[0];
    }

    // The patients the table's "all" category lists: the active department's patients that are not hidden.
    static BehaviorPatient[] Listed()
    {
        return Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_patients
            .Select(p => p.GetEntity().GetComponent<BehaviorPatient>()).Where(p => !p.IsHidden()).ToArray();
    }

    // Opens the patients table on all the department's patients and clicks the row of the patient.
    static void OpenFromTable(BehaviorPatient patient)
    {
        Run("click Canvas/MainPanel/ButtonPatientsTable", "click Canvas/GameUI/PatientsTable/ButtonAll");
        int row = Array.IndexOf(Listed(), patient) + 1;
        Run("click Canvas/GameUI/PatientsTable/TableItemButtonPortrait(Clone)" + (row > 1 ? "#" + row : ""));
        Assert.Same(patient.m_entity, CharacterPanelController.DEBUG_Instance.Character);
    }

    [Fact]
    public void TheTableListsTwoPatientsOneOpensFromItAndOneFromTheMap()
    {
        BehaviorPatient first = StartClinicDay();
        OpenFromTable(first);
        // Under the player's control the first patient keeps the doctor until given orders, so the next one waits.
        Run("click Canvas/GameUI/CharacterPanel/ButtonFavoritePatient");
        RunUntil(() => Listed().Length == 2 && Listed()[1].m_state.m_patientState == PatientState.WaitingSitting);
        Assert.Equal(Listed()[1].GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName(),
            Text("Canvas/GameUI/PatientsTable/TableItemButtonPortrait(Clone)#2/Text"));
        // A click on the second patient's figure in the waiting room opens it, once the map is dragged up with the middle
        // button (the waiting room is at the screen's bottom edge, under the bottom bar).
        Run("mouse 960 300", "mouse 960 300 down 2", "mouse 960 500", "mouse 960 500 up 2");
        BehaviorPatient second = Listed()[1];
        BoxCollider2D figure = Engine.RootObjects.SelectMany(r => r.GetComponentsInChildren<BoxCollider2D>())
            .First(c => GameObjectManager.Instance.GetEntity(c.gameObject) == second.m_entity);
        Vector3 point = Camera.main.WorldToScreenPoint(figure.transform.TransformPoint(figure.offset));
        Run($"mouse {point.x} {point.y}", $"mouse {point.x} {point.y} down", $"mouse {point.x} {point.y} up");
        Assert.Same(second.m_entity, CharacterPanelController.DEBUG_Instance.Character);
    }

    // The patient panel's table of bookmarked patients keeps its list whatever category is picked, and its row opens that patient.
    [Fact]
    public void TheBookmarkedTablesRowOpensItsPatientWhateverTheCategory()
    {
        BehaviorPatient patient = StartClinicDay();
        OpenFromTable(patient);
        Run("click Canvas/GameUI/CharacterPanel/ButtonFavoritePatient", "click " + Panel + "ButtonOpenBookmarkedPatientsTable",
            "click " + Panel + "BookarkedPatientsTable/ButtonHospitalized");
        TextWriter console = Console.Error;
        StringWriter errors = new StringWriter();
        Console.SetError(errors);
        try
        {
            Run("click " + Panel + "BookarkedPatientsTable/TableItemButtonPortrait(Clone)");
        }
        finally
        {
            Console.SetError(console);
        }
        Assert.Equal("", errors.ToString());
        Assert.Same(patient.m_entity, CharacterPanelController.DEBUG_Instance.Character);
    }

    [Fact]
    public void ThePlayerTakesControlReordersTheExaminationForcesTheDiagnosisTreatsAndSendsThePatientHome()
    {
        BehaviorPatient patient = StartClinicDay();
        ProcedureQueue queue = patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue;
        OpenFromTable(patient);
        Run("click Canvas/GameUI/CharacterPanel/ButtonFavoritePatient");
        Assert.Equal(PatientControlMode.PlayerControl, patient.m_state.m_controlMode);
        // The interview planned on arrival is cancelled, then scheduled again from the recommended examinations.
        GameDBExamination interview = Database.Instance.GetEntry<GameDBExamination>("EXM_INTERVIEW");
        Assert.Equal(interview, queue.m_plannedExaminations.Single().Entry);
        Run("click " + Panel + "ActiveExaminationsStaticSegment/SegmentItemLarge(Clone)0");
        Assert.Empty(queue.m_plannedExaminations);
        Run("click " + Panel + "AvailableExaminationsStaticSegment/SegmentItemLarge(Clone)0");
        Assert.Equal(interview, queue.m_plannedExaminations.Single().Entry);
        // After it the patient waits in the office for the player: the diagnoses table's row forces the diagnosis.
        RunUntil(() => patient.m_state.m_waitingForPlayer && queue.m_finishedExaminations.Count == 1);
        Assert.Equal("100%", Text(Panel + "DiagnosisPossibleStaticSegment/PossibleDiagnosesSegmentStatic/SegmentItemPercentLarge(Clone)0/TextPercentage"));
        Assert.True(patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition == null);
        Run("click " + Panel + "DiagnosesListButton", "click " + Panel + "DiagnosesTable/TableItemButtonText(Clone)");
        Assert.Equal("MC_TENSION_HEADACHE", patient.m_state.m_medicalCondition.m_diagnosedMedicalCondition.Entry.DatabaseID.ToString());
        // The prescription is given, and the treated patient waits for the player again until sent home, paying as they go.
        Assert.Equal(StringTable.GetInstance().GetLocalizedText("TRT_PRESCRIPTION_REST"), Text(Panel + "AvailableTreatmentsStaticSegment/SegmentItemLarge(Clone)0/Text"));
        Run("click " + Panel + "AvailableTreatmentsStaticSegment/SegmentItemLarge(Clone)0");
        RunUntil(() => patient.m_state.m_patientState == PatientState.BeingTreated);
        RunUntil(() => patient.m_state.m_patientState == PatientState.GoingToDoctor && patient.m_state.m_waitingForPlayer);
        Assert.True(patient.HasBeenCorrectlyTreated());
        Run("click " + Panel + "ButtonSendToAnotherHospital");
        RunUntil(() => patient.m_state.m_patientState == PatientState.Leaving, 3);
        var statistics = Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_todaysStatistics;
        Assert.Equal(1, statistics.m_treatedPatients);
        Assert.True(statistics.m_incomeClinic > 0);
    }
}
