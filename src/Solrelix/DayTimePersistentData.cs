/*
 * Holds the saved clock state and a small hours, minutes and seconds value for display. A new
 * clock state starts at the patients' opening time, so the database must be loaded before one is
 * created.
 */
using UnityEngine;
using Solrelix;
using GLib;

namespace Solrelix
{
	public class TimeHMS
	{
		public TimeHMS(int hours, int minutes, int seconds)
		{
			m_hours = hours;
			m_minutes = minutes;
			m_seconds = seconds;
		}

		public override string ToString()
		{
			// Minutes and seconds are padded to two digits, as in 9:05:00.
			return string.Format("{0}:{1:D2}:{2:D2}", m_hours, m_minutes, m_seconds);
		}

		public string ToStringHHMM()
		{
			return string.Format("{0}:{1:D2}", m_hours, m_minutes);
		}

		public int m_hours;
		public int m_minutes;
		public int m_seconds;
	}

	public class DayTimePersistentData
	{
		public double m_currentTimeHours = Database.Instance.GetEntry<GameDBSchedule>("SCHEDULE_OPENING_HOURS_PATIENTS").StartTime;

		public int m_day;
		public bool m_isNewDay;

		public float m_rainStartHour;
		public float m_rainDuration;
	}
}
