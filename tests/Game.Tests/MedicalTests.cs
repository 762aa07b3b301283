using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using Xunit;
using static MainSceneTests;

// The lab, hospitalization, collapse, ambulance and event paths of the shipped data, in a sandbox with "all unlocked".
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
    internal static BehaviorPatient AddPatient(string condition, PatientMobility mobility = PatientMobility.MOBILE)
    {
        Floor floor = Hospital.Instance.GetGroundFloor();
        Entity patient = LopitalEntityFactory.CreateCharacterPatient(floor, MapScriptInterface.Instance.GetRandomSpawnPosition(), Database.Instance.GetEntry<GameDBMedicalCondition>(condition), mobility, -1);
        patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours();
        floor.AddCharacter(patient);
        return patient.GetComponent<BehaviorPatient>();
    }

    static HospitalizationState Hospitalization(BehaviorPatient patient) => patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState;

    static string RoomOf(BehaviorPatient patient) => MapScriptInterface.Instance.GetRoomAt(patient.GetComponent<WalkComponent>()).m_roomPersistentData.m_roomType.Entry.DatabaseID.ToString();

    static Department SelectDepartment(string id)
    {
        Department department = Hospital.Instance.m_departments.Single(d => d.GetDepartmentType().DatabaseID.ToString() == id);
        Hospital.Instance.SelectDepartment(department);
        return department;
    }

    // Every department accepting its patients, as the events ask: each clinic with its rooms and doctor, each ward with a bed and its day staff,
    // radiology with its lab and lab specialist.
    static void BuildCompleteHospital()
    {
        MapEditorController.sm_instance.FillFoundations(new Vector2i(0, 12), new Vector2i(31, 31));
        string[] departments = { "DPT_EMERGENCY", "DPT_GENERAL_SURGERY_DEPARTMENT", "DPT_INTERNAL_MEDICINE_DEPARTMENT", "DPT_ORTHOPAEDICS_AND_TRAUMATOLOGY", "DPT_ICU" };
        string[] wards = { "ROOM_TYPE_ER_OBSERVATION_ROOM", "ROOM_TYPE_INPATIENT_WARD", "ROOM_TYPE_INPATIENT_WARD", "ROOM_TYPE_TRAUMA_CENTER", "ROOM_TYPE_INTENSIVE_CARE_UNIT" };
        for (int i = 0; i < departments.Length; i++)
        {
            int x = i < 4 ? 1 : 21, y = i < 4 ? 13 + 4 * i : 25;
            Department department = SelectDepartment(departments[i]);
            if (!department.GetDepartmentType().NoClinic)
            {
                Build("ROOM_TYPE_RECEPTION", x, y, x + 1, y + 2);
                Build("ROOM_TYPE_WAITING", x + 3, y, x + 5, y + 2);
                Build("ROOM_TYPE_DOCTORS_OFFICE", x + 7, y, x + 8, y + 2);
                Office(x + 1, y);
                Office(x + 8, y);
                Build("OBJECT_CHAIR", x + 3, y);
                Build("OBJECT_CHAIR", x + 5, y);
                Build("OBJECT_CHAIR", x + 8, y + 2);
                Hire(a => a.m_availableDoctors, e => true, Shift.DAY, x + 7, y + 2);
                x += 10;
            }
            Build(wards[i], x, y, x + 2, y + 2);
            Build(wards[i] == "ROOM_TYPE_TRAUMA_CENTER" ? "COMPOSITE_OBJECT_OPERATING_TABLE" : "COMPOSITE_OBJECT_HOSPITAL_BED", x + 1, y + 2);
            Build("ROOM_TYPE_ON_CALL_ROOM", x + 4, y, x + 5, y + 2);
            Build("ROOM_TYPE_NURSES_STATION", x + 7, y, x + 8, y + 2);
            Office(x + 5, y);
            Office(x + 8, y);
            GameDBSkill specialization = department.GetDepartmentType().FirstDoctorSpecialization.Entry;
            Hire(a => a.m_availableDoctors, e => e.HasSkill(specialization), Shift.DAY, x + 4, y + 2);
            Hire(a => a.m_availableNurses, e => true, Shift.DAY, x + 7, y + 2);
        }
        SelectDepartment("DPT_RADIOLOGY");
        Build("ROOM_TYPE_WAITING", 21, 13, 23, 15);
        Build("OBJECT_CHAIR", 21, 13);
        Build("OBJECT_CHAIR", 23, 13);
        Build("ROOM_TYPE_STAT_LAB", 25, 13, 26, 15);
        Office(26, 13);
        Hire(a => a.m_availableLabSpecialists, e => true, Shift.DAY, 25, 15);
        SelectDepartment("DPT_EMERGENCY");
    }

    [Fact]
    public void EachEventStartedFromItsButtonAnnouncesItselfBringsItsPatientsAndEnds()
    {
        StartUnlockedSandbox();
        GameDBEvent[] events = Database.Instance.GetEntries<GameDBEvent>();
        Assert.Equal(new[] { "EventScriptCrash", "EventScriptNaturalDisaster", "EventScriptPandemic" }, events.Select(e => e.EventScriptName));
        List<NotificationMessage> messages = NotificationManager.GetInstance().m_messages;
        // The buttons stay locked until every department accepts its patients.
        Run("click Canvas/EventsPanel/EventPanelPrefab(Clone)/Button");
        Assert.Empty(GlobalScriptManager.GetInstance().m_scriptEntities);
        BuildCompleteHospital();
        Engine.RunFrame();
        Assert.True(Hospital.Instance.CheckCompleteHospitalization());
        Run("key Alpha3");
        for (int i = 0; i < events.Length; i++)
        {
            GameDBEventVariation variation = events[i].Variations.Single();
            Run("click Canvas/EventsPanel/EventPanelPrefab(Clone)#" + (i + 1) + "/Button");
            GlobalScript script = GlobalScriptManager.GetInstance().m_scriptEntities.Single();
            Assert.Equal(events[i].EventScriptName, script.GetType().Name);
            Assert.Equal(("NOTIF_EVENT_START", StringTable.GetInstance().GetLocalizedText(variation.DescriptionLocID)), (messages.Last().m_textTitleLocID, messages.Last().m_textParameter));
            Assert.Equal(variation.PatientCount + variation.PatientCountDisaster, script.m_stateData.m_characters.Count);
            int count = messages.Count;
            RunUntil(() => GlobalScriptManager.GetInstance().m_scriptEntities.Count == 0);
            Assert.Contains(messages.Skip(count), m => m.m_textTitleLocID == "NOTIF_EVENT_SUCCESSFUL" || m.m_textTitleLocID == "NOTIF_EVENT_FAILED");
        }
        Assert.Equal("", m_errors.ToString());
    }
}
