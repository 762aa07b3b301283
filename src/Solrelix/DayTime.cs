/*
 * Runs the in-game clock: the current hour as a fraction from 0 to 24, a day counter, a new-day
 * flag and each day's rain window. All of these live in a persistent data object, which
 * SetPersistentData can swap in when restoring. MultiUpdate advances the clock each tick, wraps it
 * at midnight and tells the hospital when opening hours start or end. The query methods compare
 * the hour against schedules from the database. InitInstance must run before Instance is used, and
 * Reset needs the database loaded.
 */
namespace Solrelix
{

using System;
using GLib;
using UnityEngine;


public class DayTime : GLib.Entity
{
    // ------------------------------------------------------

    private static DayTime sm_instance;

    // ------------------------------------------------------

    private DayTimePersistentData m_persistentData;

    // ------------------------------------------------------

    private DayTime()
    {
        m_persistentData = new DayTimePersistentData();
    }

    // ------------------------------------------------------

    public static void InitInstance()
    {
        sm_instance = new DayTime();
    }

    // ------------------------------------------------------

    public static DayTime Instance
    {
        get { return sm_instance; }
    }

    // ------------------------------------------------------

    public void SetPersistentData (DayTimePersistentData persistentData)
    {
        m_persistentData = persistentData;
    }

    // ------------------------------------------------------

    public void Reset()
    {
        // Starts day 1 at the patients' opening time and rolls a fresh rain window.
        m_persistentData.m_day = 1;
        m_persistentData.m_currentTimeHours = Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").StartTime;
        ResetNewDay();
    }

    // ------------------------------------------------------

    public override object GetPersistentData()
    {
        return m_persistentData;
    }

    // ------------------------------------------------------

    public TimeHMS GetDayTimeHMS()
    {
        // Splits the fractional hour into whole parts; 13.75 hours gives 13 hours, 45 minutes and
        // 0 seconds.
        float hours = (int)m_persistentData.m_currentTimeHours;
        float minutes = (float)((m_persistentData.m_currentTimeHours - (int) hours) * 60.0);
        float seconds = (float)((minutes - (int) minutes) * 60.0);

        return new TimeHMS((int)hours, (int)minutes, (int)seconds);
    }
    // ------------------------------------------------------

    public float GetDayTimeHours()
    {
        return (float)m_persistentData.m_currentTimeHours;
    }

    // ------------------------------------------------------

    public int GetMinutes()
    {
        return (int)((m_persistentData.m_currentTimeHours - Mathf.Floor((float)m_persistentData.m_currentTimeHours)) * 60.0);
    }

	// ------------------------------------------------------

	public int GetDay()
	{
		return m_persistentData.m_day;
	}

    // ------------------------------------------------------

    public bool IsNewDay()
    {
        return m_persistentData.m_isNewDay;
    }

	// ------------------------------------------------------
	
	public Shift GetShift()
	{
		// Both bounds are strict, so the exact staff start and end hours count as NIGHT.
		if (m_persistentData.m_currentTimeHours > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").StartTime &&
		    m_persistentData.m_currentTimeHours < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").EndTime)
		{
			return Shift.DAY;
		}
		else
		{
			return Shift.NIGHT;
		}
	}

    // ------------------------------------------------------

    public bool IsOpenForPatients()
    {
        return m_persistentData.m_currentTimeHours > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").StartTime &&
               m_persistentData.m_currentTimeHours < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").EndTime;
    }

    // ------------------------------------------------------

    public bool IsOpenForStaff()
    {
        return m_persistentData.m_currentTimeHours > Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").StartTime &&
               m_persistentData.m_currentTimeHours < Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_STAFF").EndTime;
    }

    public bool IsScheduledActionTime(string databaseAction, bool onlyStart = false)
    {
        // With onlyStart the end time is ignored, and the action counts as due at any hour after
        // the start, up to midnight.
        if (onlyStart)
        {
            return m_persistentData.m_currentTimeHours > Database.Instance.GetEntry<GameDBSchedule>(databaseAction).StartTime;
        }
        return m_persistentData.m_currentTimeHours > Database.Instance.GetEntry<GameDBSchedule>(databaseAction).StartTime &&
               m_persistentData.m_currentTimeHours < Database.Instance.GetEntry<GameDBSchedule>(databaseAction).EndTime;
    }

    public bool IsScheduleActive(GameDBSchedule schedule)
    {
        // A window whose start is before its end is active strictly between the two. A start after
        // the end spans midnight, so 22 to 6 is active from 22 onward and up to 6, with both ends
        // included. Equal start and end is never active.
        if (schedule.StartTime < schedule.EndTime)
        {
            if (m_persistentData.m_currentTimeHours > schedule.StartTime &&
                m_persistentData.m_currentTimeHours < schedule.EndTime)
            {
                return true;
            }
        }
        else if (schedule.StartTime > schedule.EndTime)
        {
            if (!(m_persistentData.m_currentTimeHours > schedule.EndTime) ||
                !(m_persistentData.m_currentTimeHours < schedule.StartTime))
           {
               return true;
           }
        }
        return false;
    }

    // ------------------------------------------------------

    public void ResetNewDay()
    {
        // Clears the new-day flag and picks a rain start between 9 and 16. The integer
        // Random.Range excludes 100, so 74 of its 100 values exceed 25 and give 2 to 3 hours of
        // rain. The rest give a zero duration and no rain that day.
        m_persistentData.m_isNewDay = false;

        m_persistentData.m_rainStartHour = UnityEngine.Random.Range(9.0f, 16.0f);
        m_persistentData.m_rainDuration = UnityEngine.Random.Range(0, 100) > 25 ? UnityEngine.Random.Range(2.0f, 3.0f) : 0.0f;
    }

    public bool IsRaining()
    {
        return m_persistentData.m_currentTimeHours > m_persistentData.m_rainStartHour &&
               m_persistentData.m_currentTimeHours < m_persistentData.m_rainStartHour + m_persistentData.m_rainDuration;
    }

    public float GetRainOpacity()
    {
        // Ramps up over the first hour of rain and down over the last, capped at 1. A start of 10
        // with 2.5 hours gives 0.25 at 10:15 and 1 at 11, and outside the window the value is
        // negative.
        float startRaining = (float)m_persistentData.m_currentTimeHours - m_persistentData.m_rainStartHour;
        float stopRaining = m_persistentData.m_rainStartHour + m_persistentData.m_rainDuration - (float)m_persistentData.m_currentTimeHours;

        return Mathf.Min(1.0f, Mathf.Min(startRaining, stopRaining));
    }

    // ------------------------------------------------------

    public void MultiUpdate(int updateCount, float deltaTime)
    {
        // Opening states are read before time advances, so a change during this tick can be
        // detected afterwards.
        bool opened = IsOpenForPatients();
        bool staffOpened = IsOpenForStaff();
        double currentTimeHours = m_persistentData.m_currentTimeHours;

        // One real second of play moves the clock by 24 in-game seconds, so a full day takes an
        // hour of real time.
        double time = updateCount * deltaTime * TIME_MULTIPLIER * SECONDS_TO_HOURS;
        // A pending fast-forward ends as soon as the day shift is reached, and the time mode goes
        // back to normal.
        if (m_fastForwardTime > 0.0)
        {
            if (GetShift() == Shift.DAY)
            {
                GameTimeController.Instance.CurrentTimeMode = GameTimeController.TimeMode.NORMAL;
                m_fastForwardTime = 0.0;
            }
        }

        m_persistentData.m_currentTimeHours += time;

        // Passing 24 wraps the clock back by a day, raises the new-day flag and counts the day;
        // the flag stays set until ResetNewDay clears it.
        if (m_persistentData.m_currentTimeHours > TIME_MULTIPLIER)
        {
            m_persistentData.m_currentTimeHours -= TIME_MULTIPLIER;
            m_persistentData.m_isNewDay = true;
            ++m_persistentData.m_day;
        }

        if (opened && !IsOpenForPatients())
        {
            Hospital.Instance.OnHospitalCloseForPatients();
        }
        if (staffOpened && !IsOpenForStaff())
        {
            Hospital.Instance.OnHospitalCloseForDayShift();
        }
        if (!opened && IsOpenForPatients())
        {
            Hospital.Instance.OnHospitalOpenForPatients();
        }

        // Compares whole hours before and after the step. If a step skips more than one hour only
        // the last is reported, and the midnight wrap reports hour 0.
        if ((int)currentTimeHours != (int)m_persistentData.m_currentTimeHours)
        {
            OnNewHour((int)m_persistentData.m_currentTimeHours);
        }
    }

    // ------------------------------------------------------

    private void OnNewHour(int hour)
    {
        // While autosave is enabled, saves at 8 and 20, or every hour when that setting is on.
        if (SettingsManager.Instance.m_gameSettings.m_autosaveEnabled.m_value)
        {
            if (hour == 8 || hour == 20 ||
                SettingsManager.Instance.m_gameSettings.m_autosaveEveryHour.m_value)
            {
                InGameMenuController.AutoSave();
            }
        }

        if (hour == 7)
        {
            UISoundManager.sm_instance.SwitchToDayMusic();
        }
        if (hour == 20)
        {
            UISoundManager.sm_instance.SwitchToNightMusic();
        }
    }
    // ------------------------------------------------------
    /// <summary>
    /// Forwards the game time.
    /// </summary>

    public void SkipUntilMorning()
    {
        // Fast-forwards until MultiUpdate sees the day shift, which then restores normal speed.
        SetFastForwardTime(1.0f);
    }
    // ------------------------------------------------------

    public float IngameTimeHoursToRealTimeSeconds(float timeHours)
    {
        // One in-game hour is 3600 / 24 = 150 real seconds; the next method is its inverse.
        return (float)(timeHours * 3600.0f / TIME_MULTIPLIER);
    }

    // ------------------------------------------------------

    public float RealTimeSecondsToIngameTimeHours(float timeSeconds)
    {
        return (timeSeconds * (float)TIME_MULTIPLIER) / 3600.0f;
    }

    // ------------------------------------------------------

    public void SetFastForwardTime(float fastForwardTime)
    {
        m_fastForwardTime = fastForwardTime;

        GameTimeController.Instance.CurrentTimeMode = GameTimeController.TimeMode.LOCKED;
    }

    // ------------------------------------------------------

    public void ResetFastForwardTime()
    {
        // -1 marks no fast-forward, since MultiUpdate only acts on positive values.
        m_fastForwardTime = -1.0;

        GameTimeController.Instance.CurrentTimeMode = GameTimeController.TimeMode.NORMAL;
    }

    // ------------------------------------------------------

    private const double TIME_MULTIPLIER = 24.0;

    // ------------------------------------------------------

    private const double SECONDS_TO_HOURS = 1.0 / 3600.0;

    // ------------------------------------------------------

    public double m_fastForwardTime;
}

}
