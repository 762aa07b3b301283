/*
 * Keeps the set of unlocked achievements in memory. Load fills it from PlayerPrefs, and
 * UnlockCustomAchievement adds to it and writes each new unlock back to PlayerPrefs at once.
 * CheckStatBasedAchievements compares player statistics against each achievement's threshold and
 * unlocks through that same path. IsAchievementUnlocked answers from the set only, so it reflects
 * saved unlocks only after Load has run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Unlocked achievements, kept in PlayerPrefs as int 1 under the achievement's database ID, the
/// same way PlayerStatistics keeps its values.
/// </summary>
public class AchievementManager
{
    public const string ACHIEVEMENT_BUILDER = "ACHIEVEMENT_BUILDER";
    public const string ACHIEVEMENT_CRUSHER = "ACHIEVEMENT_CRUSHER";
    public const string ACHIEVEMENT_SHALL_NOT_PASS = "ACHIEVEMENT_SHALL_NOT_PASS";

    private static AchievementManager sm_instance = new AchievementManager();

    private readonly HashSet<string> m_unlockedAchievements = new HashSet<string>();

    public static AchievementManager Instance
    {
        get { return sm_instance; }
    }

    public void Load()
    {
        // Cleared first so a repeated Load reflects only what PlayerPrefs holds now.
        m_unlockedAchievements.Clear();

        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            string ID = achievement.DatabaseID.ToString();
            // Any nonzero value counts as unlocked, so the 0 that DEBUG_Reset writes reads as
            // locked here.
            if (PlayerPrefs.GetInt(ID, 0) != 0)
            {
                m_unlockedAchievements.Add(ID);
            }
        }
    }

    /// <summary>
    /// An ID the database lacks gives a null achievement, which unlocks nothing.
    /// </summary>
    public void UnlockCustomAchievement(GameDBAchievement achievement)
    {
        // The early return keeps an achievement already in the set from writing and saving
        // PlayerPrefs again.
        if (achievement == null || IsAchievementUnlocked(achievement))
        {
            return;
        }

        string ID = achievement.DatabaseID.ToString();
        m_unlockedAchievements.Add(ID);
        PlayerPrefs.SetInt(ID, 1);
        PlayerPrefs.Save();
    }

    public bool IsAchievementUnlocked(GameDBAchievement achievement)
    {
        return m_unlockedAchievements.Contains(achievement.DatabaseID.ToString());
    }

    public void CheckStatBasedAchievements()
    {
        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            // The threshold is inclusive: a statistic at 10 with a StatisticValue of 10 unlocks.
            if (achievement.StatisticRef != null && achievement.StatisticRef.IsValid
                && PlayerStatistics.Instance.GetStatisticValue(achievement.StatisticRef.Entry) >= achievement.StatisticValue)
            {
                UnlockCustomAchievement(achievement);
            }
        }
    }

    public void DEBUG_Reset()
    {
        m_unlockedAchievements.Clear();

        foreach (GameDBAchievement achievement in Database.Instance.GetEntries<GameDBAchievement>())
        {
            PlayerPrefs.SetInt(achievement.DatabaseID.ToString(), 0);
        }
    }
}
