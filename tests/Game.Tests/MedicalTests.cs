using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;
using static MainSceneTests;

// The lab, hospitalization, collapse and ambulance paths of the shipped data, in a sandbox with "all unlocked".
// Each test ends with an empty error log: the game logs its errors and caught exceptions there.
public class MedicalTests : IDisposable
{
    readonly TextWriter m_stderr = Console.Error;
    readonly StringWriter m_errors = new StringWriter();

    public MedicalTests()
    {
        Console.SetError(m_errors);
    }

    public void Dispose()
    {
        Console.SetError(m_stderr);
    }

    // The title screen's sandbox with its "all unlocked" toggle ticked: every department, its hospitalization and the ambulances are open.
    static void StartUnlockedSandbox()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "MedicalTests", Path.GetRandomFileName());
        Scenes.Start();
        Engine.RunFrames(95);
        try
        {
            Run("click Canvas/Menu/ButtonSandbox", "click Canvas/SandboxScreen/ToggleAllUnlocked", "click Canvas/SandboxScreen/LEVEL_SANDBOX");
            RunUntil(() => Program.Find("Canvas/LoadingText") == null);
        }
        finally
        {
            PlayerProfile.Instance.ResetScenarioConfiguration();
        }
    }

    // A desk with its pc, and the office chair on its use tile (x - 1, as it faces NW).
    static void Office(int x, int y)
    {
        Build("OBJECT_DESK", x, y);
        Build("OBJECT_PC", x, y);
        Build("OBJECT_OFFICE_CHAIR", x - 1, y);
    }

    // What the hiring card does: hire the first candidate of the departments' offers that fits, for a shift, dropped at a tile.
    static Entity Hire(Func<AvailableCharacters, List<Entity>> offer, Func<EmployeeComponent, bool> fits, Shift shift, int x, int y)
    {
        Entity employee = HiringManager.Instance.m_availableCharacters.m_values.SelectMany(offer).First(e => fits(e.GetComponent<EmployeeComponent>()));
        HiringManager.Instance.HiredCharacter = employee;
        HiringManager.Instance.m_shift = shift;
        HiringManager.Instance.Hire(Hospital.Instance.m_activeDepartment.GetEntity(), Hospital.Instance.GetGroundFloor(), new Vector2i(x, y));
        return employee;
    }

    // Day and night staff of a ward: a doctor of the department's first specialization in the on-call room, a nurse in the nurses' station.
    static void HireWardStaff(int onCallX, int nursesX, int y)
    {
        GameDBSkill specialization = Hospital.Instance.m_activeDepartment.GetEntity().GetDepartmentType().FirstDoctorSpecialization.Entry;
        foreach (Shift shift in new[] { Shift.DAY, Shift.NIGHT })
        {
            Hire(a => a.m_availableDoctors, e => e.HasSkill(specialization), shift, onCallX, y);
            Hire(a => a.m_availableNurses, e => true, shift, nursesX, y);
        }
    }

    // The emergency department: its clinic (a receptionist, a doctor) and its observation ward with two beds and a stretcher, an on-call room and a
    // nurses' station.
    static void BuildEmergency()
    {
        MapEditorController.sm_instance.FillFoundations(new Vector2i(8, 12), new Vector2i(30, 28));
        Build("ROOM_TYPE_RECEPTION", 9, 13, 10, 15);
        Build("ROOM_TYPE_WAITING", 12, 13, 14, 15);
        Build("ROOM_TYPE_DOCTORS_OFFICE", 9, 18, 11, 20);
        Office(10, 13);
        Office(10, 18);
        Build("OBJECT_CHAIR", 11, 18);
        Build("OBJECT_CHAIR", 12, 13);
        Build("OBJECT_CHAIR", 14, 13);
        Hire(a => a.m_availableDoctors, e => true, Shift.DAY, 10, 20);
        Hire(a => a.m_availableNurses, e => e.HasSkill("SKILL_NURSE_SPEC_RECEPTIONIST"), Shift.DAY, 10, 15);
        Build("ROOM_TYPE_ER_OBSERVATION_ROOM", 16, 13, 20, 17);
        Build("COMPOSITE_OBJECT_HOSPITAL_BED", 17, 14);
        Build("COMPOSITE_OBJECT_HOSPITAL_BED", 17, 16);
        Build("OBJECT_MEDICAL_CABINET", 20, 13);
        Build("COMPOSITE_OBJECT_STRETCHER", 19, 17);
        Build("ROOM_TYPE_ON_CALL_ROOM", 22, 13, 23, 15);
        Build("ROOM_TYPE_NURSES_STATION", 25, 13, 26, 15);
        Office(23, 13);
        Office(26, 13);
        HireWardStaff(23, 26, 15);
        Assert.True(Hospital.Instance.m_activeDepartment.GetEntity().AcceptsInpatients());
    }

    // What the level and event scripts do to bring a patient in: one with the condition at a spawn point, due now.
    static BehaviorPatient AddPatient(string condition, PatientMobility mobility = PatientMobility.MOBILE)
    {
        Floor floor = Hospital.Instance.GetGroundFloor();
        Entity patient = LopitalEntityFactory.CreateCharacterPatient(floor, MapScriptInterface.Instance.GetRandomSpawnPosition(), Database.Instance.GetEntry<GameDBMedicalCondition>(condition), mobility, -1);
        patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours();
        floor.AddCharacter(patient);
        return patient.GetComponent<BehaviorPatient>();
    }

    static HospitalizationState Hospitalization(BehaviorPatient patient) => patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState;

    static string RoomOf(BehaviorPatient patient) => MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString();

    [Fact]
    public void TheDoctorTakesABloodSampleTheLabSpecialistTestsItAndThePatientIsDiagnosedAndTreated()
    {
        StartUnlockedSandbox();
        BuildEmergency();
        Build("OBJECT_MEDICAL_CABINET", 11, 20);
        Build("ROOM_TYPE_STAT_LAB", 13, 18, 14, 20);
        Office(14, 18);
        Build("OBJECT_MEDICAL_FRIDGE", 14, 20);
        Build("OBJECT_LAB_ANALYZER", 13, 20);
        BehaviorLabSpecialist specialist = Hire(a => a.m_availableLabSpecialists, e => true, Shift.DAY, 13, 19).GetComponent<BehaviorLabSpecialist>();
        BehaviorPatient patient = AddPatient("MC_ANEMIA");
        Run("key Alpha3");
        // The sample goes to the lab, where the specialist runs it through the analyzer.
        RunUntil(() => specialist.m_state.m_labSpecialistState == LabSpecialistState.UsingEquipment);
        Assert.Same(patient.m_entity, specialist.m_state.m_currentLabProcedure.GetEntity().m_state.m_patient.GetEntity());
        RunUntil(() => patient.m_state.m_patientState == PatientState.Left);
        var examinations = patient.GetComponent<ProcedureComponent>().m_state.m_procedureQueue.m_finishedExaminations.Select(e => e.m_examination.Entry.DatabaseID.ToString());
        Assert.Equal(new[] { "EXM_INTERVIEW", "EXM_BLOOD_TEST_SAMPLING", "EXM_BLOOD_TEST_LAB" }, examinations);
        Assert.True(patient.m_state.m_medicalCondition.HasBeenCorrectlyTreated());
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void APatientIsHospitalizedInAnObservationBedTreatedThereAndDischarged()
    {
        StartUnlockedSandbox();
        BuildEmergency();
        BehaviorPatient patient = AddPatient("MC_PNEUMONIA");
        Run("key Alpha3");
        RunUntil(() => Hospitalization(patient) == HospitalizationState.InBed);
        Assert.Equal("ROOM_TYPE_ER_OBSERVATION_ROOM", RoomOf(patient));
        RunUntil(() => patient.m_state.m_patientState == PatientState.Left);
        Assert.True(patient.m_state.m_medicalCondition.HasBeenCorrectlyTreated());
        Assert.True(Hospital.Instance.m_activeDepartment.GetEntity().m_departmentPersistentData.m_todaysStatistics.m_incomeHospitalization > 0);
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void AHospitalizedHeartPatientCollapsesIsResuscitatedMovedToTheIcuAndDies()
    {
        StartUnlockedSandbox();
        Assert.True(Hospital.Instance.m_state.m_hospitalConfiguration.m_deathEnabled);
        BuildEmergency();
        Build("OBJECT_DEFIBRILLATOR", 20, 15);
        // The intensive care unit, its own department, with its beds, defibrillator, stretcher and staff.
        Department emergency = Hospital.Instance.m_activeDepartment.GetEntity();
        Hospital.Instance.SelectDepartment(Hospital.Instance.m_departments.Single(d => d.GetDepartmentType().DatabaseID.ToString() == "DPT_ICU"));
        Build("ROOM_TYPE_INTENSIVE_CARE_UNIT", 16, 19, 20, 23);
        Build("COMPOSITE_OBJECT_HOSPITAL_BED", 17, 20);
        Build("COMPOSITE_OBJECT_HOSPITAL_BED", 17, 22);
        Build("OBJECT_DEFIBRILLATOR", 20, 21);
        Build("COMPOSITE_OBJECT_STRETCHER", 19, 23);
        Build("ROOM_TYPE_ON_CALL_ROOM", 22, 19, 23, 21);
        Build("ROOM_TYPE_NURSES_STATION", 25, 19, 26, 21);
        Office(23, 19);
        Office(26, 19);
        HireWardStaff(23, 26, 21);
        Hospital.Instance.SelectDepartment(emergency);
        BehaviorPatient patient = AddPatient("MC_ARRHYTHMIA");
        Run("key Alpha3");
        RunUntil(() => Hospitalization(patient) == HospitalizationState.CollapsingInBed);
        Assert.Equal("ROOM_TYPE_ER_OBSERVATION_ROOM", RoomOf(patient));
        // The first collapse is survived: staff resuscitate with the defibrillator and carry the patient to the ICU, where they collapse again until one is fatal.
        RunUntil(() => Hospitalization(patient) == HospitalizationState.InBed && RoomOf(patient) == "ROOM_TYPE_INTENSIVE_CARE_UNIT");
        RunUntil(() => Hospitalization(patient) == HospitalizationState.Dead);
        Assert.True(patient.m_state.m_deathTriggered);
        Assert.Equal("", m_errors.ToString());
    }

    [Fact]
    public void TheAmbulanceListedInTheManagementTabBringsAnImmobilePatientCarriedInOnAStretcher()
    {
        StartUnlockedSandbox();
        BuildEmergency();
        Build("ROOM_TYPE_TRAUMA_CENTER", 9, 23, 12, 27);
        Build("COMPOSITE_OBJECT_OPERATING_TABLE", 10, 25);
        Build("OBJECT_MEDICAL_CABINET", 12, 23);
        // The sandbox map's markers open the parking lot; the hospital management's ambulances tab lists the parked ambulance.
        Build("COMPOSITE_OBJECT_AMBULANCE_01", 10, 9);
        Run("click Canvas/MainPanel/ButtonHospitalManagementAmbulances", "click Canvas/GameUI/HospitalManagementPanel/TabButtonAmbulances");
        Engine.RunFrame();
        Assert.NotNull(Program.Find("Canvas/GameUI/HospitalManagementPanel/TabAmbulances/PrefabPanel(Clone)/TextName"));
        Assert.Null(Program.Find("Canvas/GameUI/HospitalManagementPanel/TabAmbulances/PrefabPanel(Clone)#2"));
        Run("click Canvas/GameUI/HospitalManagementPanel/CloseButton");
        // An immobile patient of a level script (whose ambulance trips are short) calls it out.
        BehaviorPatient patient = AddPatient("MC_BROKEN_LEG", PatientMobility.IMOBILE);
        patient.m_state.m_fromLevel = true;
        Run("key Alpha3");
        // It comes back and unloads the patient on a stretcher, which its paramedic carries to a bed of the trauma center.
        RunUntil(() => patient.GetComponent<HospitalizationComponent>().m_state.m_deliveredByAmbulance);
        Assert.NotNull(patient.GetComponent<StretcherComponent>().m_state.m_movingCharacter.GetEntity().GetComponent<BehaviorParamedic>());
        RunUntil(() => Hospitalization(patient) == HospitalizationState.InBed);
        Assert.Equal("ROOM_TYPE_TRAUMA_CENTER", RoomOf(patient));
        RunUntil(() => patient.m_state.m_patientState == PatientState.Left);
        Assert.True(patient.m_state.m_medicalCondition.HasBeenCorrectlyTreated());
        // Back in its place, once any other call of the day is done.
        RunUntil(() => AmbulanceManager.Instance.m_ambulances.Single().m_state.m_state == AmbulanceState.PARKED);
        Assert.Equal("", m_errors.ToString());
    }
}
