/*
 * Holds integer player statistics keyed by statistic DatabaseID string in one shared instance and
 * mirrors them to Unity PlayerPrefs under that same key. Load rebuilds the table from the
 * database's statistic entries; IncrementStatistic updates a value, reports it to the platform and
 * achievement managers and saves; Save writes every value and flushes PlayerPrefs.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerStatistics
{
    private Dictionary<string, int> m_statistics;

    private PlayerStatistics()
    {
        m_statistics = new Dictionary<string, int>();
    }

    public static PlayerStatistics Instance
    {
        get { return sm_instance; }
    }

    private static PlayerStatistics sm_instance = new PlayerStatistics();

    public void Save()
    {
        foreach (KeyValuePair<string, int> pair in m_statistics)
        {
            PlayerPrefs.SetInt(pair.Key, pair.Value);
        }

        PlayerPrefs.Save();
    }

    public void Load()
    {
        m_statistics.Clear();

        foreach (GameDBStatistic statistic in Database.Instance.GetEntries<GameDBStatistic>())
        {
            string ID = statistic.DatabaseID.ToString();

            if (PlayerPrefs.HasKey(ID))
            {
                m_statistics[ID] = PlayerPrefs.GetInt(ID);
            }
            else
            {
                // Statistics never stored start at 0, so after Load every database statistic has
                // an entry.
                m_statistics[ID] = 0;
            }
        }
    }

    public void DEBUG_Reset()
    {
        m_statistics.Clear();

        foreach (GameDBStatistic statistic in Database.Instance.GetEntries<GameDBStatistic>())
        {
            string ID = statistic.DatabaseID.ToString();

            PlayerPrefs.SetInt(ID, 0);
            m_statistics[ID] = 0;
        }
    }

    public void IncrementStatistic(string statisticID, int value = 1)
    {
        GameDBStatistic statistic = Database.Instance.GetEntry<GameDBStatistic>(statisticID);

        // IDs with no database entry are ignored, with no update or save.
        if (statistic != null)
        {
            if (!m_statistics.ContainsKey(statisticID))
            {
                m_statistics[statisticID] = value;
            }
            else
            {
                m_statistics[statisticID] += value;
            }
            // Passes the new total, not the increment: a stored 4 plus the default 1 sends 5.
            PlatformManager.Instance.SetStat(statistic, m_statistics[statisticID]);
            AchievementManager.Instance.CheckStatBasedAchievements();
            Save();
        }
    }

    public int GetStatisticValue(GameDBStatistic statistic)
    {
        // Throws KeyNotFoundException for a statistic neither loaded nor incremented yet.
        return m_statistics[statistic.DatabaseID.ToString()];
    }
}
