// What the medical paths' tests share (WardTests, CollapseTests).
public static class MedicalTests
{
    // What the level and event scripts do to bring a patient in: one with the condition at a spawn point, due now.
    internal static BehaviorPatient AddPatient(string condition, PatientMobility mobility = PatientMobility.MOBILE)
    {
        Floor floor = Hospital.Instance.GetGroundFloor();
        Entity patient = LopitalEntityFactory.CreateCharacterPatient(floor, MapScriptInterface.Instance.GetRandomSpawnPosition(), Database.Instance.GetEntry<GameDBMedicalCondition>(condition), mobility, -1);
        patient.GetComponent<BehaviorPatient>().m_state.m_fVisitTime = DayTime.Instance.GetDayTimeHours();
        floor.AddCharacter(patient);
        return patient.GetComponent<BehaviorPatient>();
    }
}
