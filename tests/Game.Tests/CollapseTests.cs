// Collapses, the intensive care unit and the ambulance, on a hospital built and staffed through the panels by the start's
// commands (the runs: hospital.cmds, then icu.cmds). Each test ends with an empty error log: the game logs its errors and
// caught exceptions there.
public class CollapseTests : ErrorCapture
{
    readonly StringWriter m_log = new StringWriter();

    public CollapseTests()
    {
        Console.SetOut(m_log);
    }

    // hospital.cmds, then icu.cmds: the emergency department, its trauma center, the intensive care unit and an ambulance.
    static void BuildHospital() => WardTests.BuildHospital("icu.cmds");

    // The first card that shows the specialization; while none does, the panel's reroll button (paid) deals new cards.
    internal static string Card(string specialization)
    {
        for (int i = 0; ; i++)
        {
            string card = new[] { "", "#2", "#3", "#4" }.Select(n => "Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)" + n)
                .FirstOrDefault(c => Program.Find(c)?.transform.Find("Specialization01Text").GetComponent<Text>().text.StartsWith(specialization) == true);
            if (card != null || i == 10)
            {
                return card;
            }
            Run("click Canvas/GameUI/HiringPanel/ButtonReroll", "frames 3");
        }
    }

    static HospitalizationState Hospitalization(BehaviorPatient patient) => patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState;

    static string RoomOf(BehaviorPatient patient) => MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>())?.m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString();

    [Fact]
    public void AWardCollapseIsRescuedWithTheDefibrillatorThePatientMovesToTheIcuAndDiesThere()
    {
        BuildHospital();
        TileObject stretcher = Hospital.Instance.GetGroundFloor().m_tileObjects[16, 8].m_centerObject;
        Assert.True(Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled);
        Department icu = Hospital.Instance.m_departments.Single(d => d.GetDepartmentType().DatabaseID.ToString() == "DPT_ICU");
        Assert.True(icu.AcceptsInpatients());
        BehaviorPatient patient = MedicalTests.AddPatient("MC_ARRHYTHMIA");
        Run("key Alpha3");
        RunUntil(() => Hospitalization(patient) == HospitalizationState.CollapsingInBed);
        Assert.Equal("ROOM_TYPE_ER_OBSERVATION_ROOM", RoomOf(patient));
        // The first collapse is survived: the ward's staff shock the patient with the defibrillator beside the bed, and the
        // patient is carried to the ICU; there the collapses come back until one is fatal.
        RunUntil(() => Hospitalization(patient) == HospitalizationState.InBed && RoomOf(patient) == "ROOM_TYPE_INTENSIVE_CARE_UNIT");
        // The ICU's stretcher that carried the patient is set down again on its tile, turned as it stood.
        RunUntil(() => !stretcher.IsAttachedToCharacter());
        Assert.Equal((16, 8, Direction.SW), (stretcher.m_state.m_position.m_x, stretcher.m_state.m_position.m_y, stretcher.Orientation));
        Assert.Equal(1, patient.m_state.m_criticalCollapseCount);
        Assert.Same(icu, patient.m_state.m_department.GetEntity());
        RunUntil(() => Hospitalization(patient) == HospitalizationState.Dead);
        Assert.Contains(NotificationManager.GetInstance().m_messages, m => m.m_textTitleLocID == "NOTIF_PATIENT_DIED" && m.m_character.GetEntity() == patient.m_entity);
        // The day's other patients (the insurers send some with arrhythmia) may die in the ICU's other beds too.
        Assert.InRange(icu.m_departmentPersistentData.m_todaysStatistics.m_deadPatients, 1, 3);
        // Every helper found a way to the places beside the bed.
        Assert.DoesNotContain("NO PATH", m_log.ToString());
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void TheAmbulanceBuiltFromTheBuildingPanelIsListedAndFetchesAnImmobilePatientForTheTraumaCenter()
    {
        BuildHospital();
        Run("click Canvas/MainPanel/ButtonHospitalManagementAmbulances", "click Canvas/GameUI/HospitalManagementPanel/TabButtonAmbulances", "frames 1");
        Assert.NotNull(Program.Find("Canvas/GameUI/HospitalManagementPanel/TabAmbulances/PrefabPanel(Clone)/TextName"));
        Assert.Null(Program.Find("Canvas/GameUI/HospitalManagementPanel/TabAmbulances/PrefabPanel(Clone)#2"));
        Run("click Canvas/GameUI/HospitalManagementPanel/CloseButton");
        // An immobile patient calls the ambulance out; it comes back within its mission time and its paramedic carries the patient
        // in on its stretcher, to a bed of the trauma center.
        BehaviorPatient patient = MedicalTests.AddPatient("MC_BROKEN_LEG", PatientMobility.IMOBILE);
        Run("key Alpha3");
        RunUntil(() => AmbulanceManager.Instance.m_ambulances.Single().m_state.m_state != AmbulanceState.PARKED);
        RunUntil(() => patient.GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance);
        Assert.NotNull(patient.GetComponent<StretcherComponent>().m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorParamedic>());
        RunUntil(() => Hospitalization(patient) == HospitalizationState.InBed);
        Assert.Equal("ROOM_TYPE_TRAUMA_CENTER", RoomOf(patient));
        Assert.Equal("", m_errors.ToString());
    }
}
