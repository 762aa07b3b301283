using System;
using System.IO;
using System.Linq;
using Solrelix;
using Xunit;
using static MainSceneTests;

// The outside ambulance that takes away the patients the player sends to another hospital, on the hospital of the
// collapse tests (hospital.cmds, then icu.cmds). The test ends with an empty error log: the game logs its errors and
// caught exceptions there.
public class AmbulanceTests : IDisposable
{
    readonly TextWriter m_stderr = Console.Error;
    readonly StringWriter m_errors = new StringWriter();

    public AmbulanceTests()
    {
        Console.SetError(m_errors);
    }

    public void Dispose()
    {
        Console.SetError(m_stderr);
    }

    static HospitalizationState Hospitalization(BehaviorPatient patient) => patient.GetComponent<HospitalizationComponent>().m_state.m_hospitalizationState;

    // Two observation patients sent to another hospital from their panels at 10x speed: the outside ambulance drives in for
    // the first, and again, at full speed now, for the second; each time its paramedic brings a stretcher to it.
    [Fact]
    public void TwoPatientsSentToAnotherHospitalAreFetchedOneAfterTheOtherByTheOutsideAmbulance()
    {
        WardTests.BuildHospital("icu.cmds");
        BehaviorPatient[] patients = { MedicalTests.AddPatient("MC_PNEUMONIA"), MedicalTests.AddPatient("MC_PNEUMONIA") };
        Run("key Alpha3");
        RunUntil(() => patients.All(p => Hospitalization(p) == HospitalizationState.InBed));
        // The emergency department, chosen in the hiring panel's department list (its first), then its patients table (the
        // department's patients not hidden), each patient's row and panel.
        Run("click Canvas/GameModePanel/ButtonLogistics", "click Canvas/LogisticsPanel/OpenHiringPanelButton", "click Canvas/GameUI/HiringPanel/ButtonSelectDepartment",
            "click Canvas/GameUI/HiringPanel/PanelSelectDepartment/PrefabButton(Clone)", "click Canvas/GameUI/HiringPanel/ButtonClose", "click Canvas/GameModePanel/ButtonGame");
        Assert.Same(patients[0].m_state.m_department.GetEntity(), Hospital.Instance.GetActiveDepartment());
        foreach (BehaviorPatient patient in patients)
        {
            Run("click Canvas/MainPanel/ButtonPatientsTable", "click Canvas/GameUI/PatientsTable/ButtonAll");
            int row = Array.IndexOf(Hospital.Instance.GetActiveDepartment().m_departmentPersistentData.m_patients
                .Select(p => p.GetEntity().GetComponent<BehaviorPatient>()).Where(p => !p.IsHidden()).ToArray(), patient) + 1;
            Run("click Canvas/GameUI/PatientsTable/TableItemButtonPortrait(Clone)" + (row > 1 ? "#" + row : ""));
            Assert.Same(patient.m_entity, CharacterPanelController.DEBUG_Instance.Character);
            Run("click Canvas/GameUI/CharacterPanel/PatientPanel/ButtonSendToAnotherHospital");
        }
        foreach (BehaviorPatient patient in patients)
        {
            RunUntil(() => patient.m_state.m_patientState == PatientState.Left);
            Assert.True(patient.m_state.m_untreated);
        }
        Ambulance outside = AmbulanceManager.Instance.m_ambulances.Single(a => a.m_state.m_external);
        RunUntil(() => outside.m_state.m_state == AmbulanceState.PARKED);
        Assert.Equal("", m_errors.ToString());
    }
}
