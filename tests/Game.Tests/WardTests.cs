using System;
using System.IO;
using System.Linq;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static MainSceneTests;

// The emergency department's ward and lab, built and staffed through the panels by the start's commands (the run:
// hospital.cmds). Each test ends with an empty error log: the game logs its errors and caught exceptions there.
public class WardTests : IDisposable
{
    readonly TextWriter m_stderr = Console.Error;
    readonly StringWriter m_errors = new StringWriter();

    public WardTests()
    {
        Console.SetError(m_errors);
    }

    public void Dispose()
    {
        Console.SetError(m_stderr);
    }

    internal static string HospitalCommands => Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "hospital.cmds");

    // Runs hospital.cmds from a new program: a sandbox game with "All unlocked" ticked, and the emergency department built and
    // staffed through the panels. Where the file asks for a doctor card that shows the department's first specialization,
    // the card is the first of the hiring panel's cards that shows it, as a player reads them.
    internal static void BuildHospital()
    {
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "WardTests", Path.GetRandomFileName());
        Scenes.Start();
        bool specialist = false;
        try
        {
            foreach (string line in File.ReadLines(HospitalCommands))
            {
                if (line.StartsWith("#"))
                {
                    specialist |= line.Contains("\"Doc spec acute medicine\"");
                }
                else if (specialist && line.EndsWith("/ButtonHire"))
                {
                    Run("click " + SpecialistCard() + "/ButtonHire");
                    specialist = false;
                }
                else if (line != "screen")
                {
                    Run(line);
                }
            }
        }
        finally
        {
            PlayerProfile.Instance.ResetScenarioConfiguration();
        }
    }

    static string SpecialistCard()
    {
        string specialization = StringTable.GetInstance().GetLocalizedText(Emergency.GetDepartmentType().FirstDoctorSpecialization.Entry);
        return new[] { "", "#2", "#3", "#4" }.Select(n => "Canvas/GameUI/HiringPanel/PersonalInfoPanelPrefab(Clone)" + n)
            .First(card => Program.Find(card + "/Specialization01Text").GetComponent<Text>().text.StartsWith(specialization));
    }

    static Department Emergency => Hospital.Instance.m_activeDepartment.GetEntity();

    static string TextOf(string path) => Program.Find(path).GetComponent<Text>().text;

    [Fact]
    public void WardStaffHiredThroughTheHiringPanelCountInTheOnCallRoomAndNursesStation()
    {
        BuildHospital();
        Engine.RunFrame();
        string day = "Canvas/LogisticsPanel/StaffHospitalizationPanel/SegmentItemIconTextText(Clone)";
        Assert.Equal(("Doctors", "1/1"), (TextOf(day + "/TextName"), TextOf(day + "/TextValue")));
        Assert.Equal(("Nurses", "1/1"), (TextOf(day + "#2/TextName"), TextOf(day + "#2/TextValue")));
        Assert.True(Emergency.AcceptsInpatients());
        Assert.Equal("", m_errors.ToString());
    }
}
