/*
 * Keeps the player's campaign progress, per-notification message levels, sandbox hospital settings
 * and language in one shared instance, mirrored to Unity PlayerPrefs. Load builds the maps from
 * the database entries and stored prefs, the getters and setters work on those maps, and Save
 * writes them back under keys built from each entry's DatabaseID. Load should run before Save or
 * the lookups, since those read the map entry for every campaign level and notification the
 * database lists. Unlocking, finishing and the bulk notification changes call Save at once;
 * SetNotificationLevel leaves the write for a later Save.
 */
using System;
using Solrelix;
using UnityEngine;

public class PlayerProfile
{
    public FakeMap<string, bool> m_campaignLevelsUnlocked;
    public FakeMap<string, bool> m_campaignLevelsFinished;
    /// <summary>
    /// Keyed by notification DatabaseID string; the same string is the PlayerPrefs key the level
    /// name is stored under.
    /// </summary>
    public FakeMap<string, NotificationLevel> m_notificationLevels;
    public GameDBCampaignLevel m_currentLevel;
    public string m_currentSave;
    public HospitalConfiguration m_sandboxHospitalConfiguration;
    /// <summary>
    /// Stays "en" until Load reads the stored "Language" pref.
    /// </summary>
    public string m_currentLanguage = "en";

    public PlayerProfile()
    {
        m_campaignLevelsUnlocked = new FakeMap<string, bool>();
        m_campaignLevelsFinished = new FakeMap<string, bool>();
        m_notificationLevels = new FakeMap<string, NotificationLevel>();

        ResetScenarioConfiguration();
    }

    public static PlayerProfile Instance
    {
        get { return sm_instance; }
    }
    /// <summary>
    /// Created when the class is first used, so the maps exist but stay empty until Load runs.
    /// </summary>
    private static PlayerProfile sm_instance = new PlayerProfile();

    public void ResetScenarioConfiguration()
    {
        m_sandboxHospitalConfiguration = new HospitalConfiguration()
        {
            m_deathEnabled = true,
            m_freeBuilding = false,
            m_unlockAll = false
        };
    }

    public void FillNotificationLevels()
    {
        // add missing keys, if script additions were made
        foreach (GameDBNotification notification in Database.Instance.GetEntries<GameDBNotification>())
        {
            // Only missing IDs get the default, so levels already loaded or set are left alone.
            if (!m_notificationLevels.ContainsKey(notification.DatabaseID.ToString()))
            {
                m_notificationLevels.Put(notification.DatabaseID.ToString(), notification.DefaultMessageLevel);
            }
        }
    }

    public void Load()
    {
        foreach (GameDBCampaignLevel campaignLevel in Database.Instance.GetEntries<GameDBCampaignLevel>())
        {
            // Levels unlocked by default ignore the stored flag; others read "<ID>_Unlocked", and
            // Unity returns 0 for an absent key, so a level never saved counts as locked.
            if (campaignLevel.UnlockedByDefault)
                m_campaignLevelsUnlocked.Put(campaignLevel.DatabaseID.ToString(), true);
            else
                m_campaignLevelsUnlocked.Put(campaignLevel.DatabaseID.ToString(), PlayerPrefs.GetInt(campaignLevel.DatabaseID + "_Unlocked") > 0);

            m_campaignLevelsFinished.Put(campaignLevel.DatabaseID.ToString(), PlayerPrefs.GetInt(campaignLevel.DatabaseID + "_Finished") > 0);
        }

        // Defaults go in first so a notification without a stored pref still has an entry; stored
        // values then overwrite them.
        FillNotificationLevels();

        foreach (GameDBNotification notification in Database.Instance.GetEntries<GameDBNotification>())
        {
            // The pref holds the enum member name written by Save; Enum.Parse throws if it no
            // longer matches a NotificationLevel member.
            if (PlayerPrefs.HasKey(notification.DatabaseID.ToString()))
                m_notificationLevels.Put(notification.DatabaseID.ToString(), (NotificationLevel)Enum.Parse(typeof(NotificationLevel), PlayerPrefs.GetString(notification.DatabaseID.ToString())));
        }

        if (PlayerPrefs.HasKey("Language"))
            m_currentLanguage = PlayerPrefs.GetString("Language");
        else
            SetCurrentLanguage("en");
    }

    public bool IsCampaignLevelUnlocked(GameDBCampaignLevel gameDBCampaignLevel)
    {
        return m_campaignLevelsUnlocked[gameDBCampaignLevel.DatabaseID.ToString()];
    }

    public void UnlockCampaignLevel(GameDBCampaignLevel gameDBCampaignLevel)
    {
        m_campaignLevelsUnlocked.Put(gameDBCampaignLevel.DatabaseID.ToString(), true);
        Save();
    }

    public bool IsCampaignLevelFinished(GameDBCampaignLevel gameDBCampaignLevel)
    {
        return m_campaignLevelsFinished[gameDBCampaignLevel.DatabaseID.ToString()];
    }

    public void FinishCampaignLevel(GameDBCampaignLevel gameDBCampaignLevel)
    {
        m_campaignLevelsFinished.Put(gameDBCampaignLevel.DatabaseID.ToString(), true);
        Save();
    }

    public NotificationLevel GetNotificationLevel(string category)
    {
        return m_notificationLevels[category];
    }

    public void SetNotificationLevel(string category, NotificationLevel level)
    {
        // Does not call Save, so the change is persisted only when a later Save runs.
        m_notificationLevels.Put(category, level);
    }

    public void SetAllNotificationsToLog()
    {
        // iterate over keys, set all to log
        foreach (string category in m_notificationLevels.m_keys)
        {
            m_notificationLevels.Put(category, NotificationLevel.LOG);
        }

        Save();
    }

    public void RestoreAllNotificationsToDefaults()
    {
        foreach (GameDBNotification notification in Database.Instance.GetEntries<GameDBNotification>())
        {
            m_notificationLevels.Put(notification.DatabaseID.ToString(), notification.DefaultMessageLevel);
        }

        Save();
    }

    public void Save()
    {
        foreach (GameDBCampaignLevel campaignLevel in Database.Instance.GetEntries<GameDBCampaignLevel>())
        {
            // Flags are stored as ints under "<ID>_Unlocked" and "<ID>_Finished"; for ID 12 an
            // unlocked level writes "12_Unlocked" = 1.
            SetBool(campaignLevel.DatabaseID + "_Unlocked", m_campaignLevelsUnlocked[campaignLevel.DatabaseID.ToString()]);
            SetBool(campaignLevel.DatabaseID + "_Finished", m_campaignLevelsFinished[campaignLevel.DatabaseID.ToString()]);
        }

        foreach (GameDBNotification notification in Database.Instance.GetEntries<GameDBNotification>())
        {
            // Stores the enum name, such as "LOG", under the bare notification ID, matching the
            // parse in Load.
            PlayerPrefs.SetString(notification.DatabaseID.ToString(), m_notificationLevels[notification.DatabaseID.ToString()].ToString());
        }
    }

    public string GetCurrentLanguage()
    {
        return m_currentLanguage;
    }

    public void SetCurrentLanguage(string language)
    {
        m_currentLanguage = language;
        PlayerPrefs.SetString("Language", language);
    }

    public bool GetBool(string ID)
    {
        return PlayerPrefs.GetInt(ID) > 0;
    }

    public void SetBool(string ID, bool value)
    {
        PlayerPrefs.SetInt(ID, value ? 1 : 0);
    }
}
