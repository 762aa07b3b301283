/*
 * Shows one achievement's icon, heading and description, rewriting them every frame once the
 * database is loaded and streaming assets are ready. A cover object is visible while the
 * achievement is locked. A locked hidden achievement shows a fixed icon index and generic
 * localized placeholder text instead of its own details.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Solrelix;
using GLib;
using Random = System.Random;

public class AchievementPanelController : MonoBehaviour
{
    public GameDBPointer<GameDBAchievement> m_achievement;
    public GameObject m_icon;
    public GameObject m_heading;
    public GameObject m_description;
    public GameObject m_cover;

    public void Update ()
    {
        // Both the achievement entry and the localized strings come from these sources, so until
        // both are ready the panel keeps whatever it last showed.
        if (!(Database.Instance.Loaded && StreamingAssetManager.GetInstance().IsReady()))
            return;

        m_cover.SetActive(!AchievementManager.Instance.IsAchievementUnlocked(m_achievement.Entry));

        if (m_achievement.Entry.Hidden && !AchievementManager.Instance.IsAchievementUnlocked(m_achievement.Entry))
        {
            // Hidden achievement, locked
            m_icon.GetComponent<IconController> ().SetIcon(209);
            m_heading.GetComponent<Text> ().text = StringTable.GetInstance ().GetLocalizedText("ACHIEVEMENT_HIDDEN");
            m_description.GetComponent<Text> ().text = StringTable.GetInstance ().GetLocalizedText("ACHIEVEMENT_HIDDEN_DESCRIPTION");
        }
        else
        {
            m_icon.GetComponent<IconController> ().SetIcon(m_achievement.Entry.IconIndex);
            m_heading.GetComponent<Text> ().text = StringTable.GetInstance().GetLocalizedText((DatabaseEntry)m_achievement.Entry);
            // The description key is the entry's database ID with "_DESCRIPTION" appended, e.g. ID
            // "ACH_A" gives "ACH_A_DESCRIPTION".
            m_description.GetComponent<Text> ().text = StringTable.GetInstance().GetLocalizedText(m_achievement.Entry.DatabaseID + "_DESCRIPTION");
        }
    }
}
