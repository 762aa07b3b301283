/*
 * Builds a vertical list with one panel per database achievement and wires the back button to
 * close the parent panel. Update polls until the database reports loaded, then LateInit builds the
 * list. LateInit sets the initialized flag at its end, so the list is built only once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Solrelix;
using GLib;
using Random = System.Random;

public class AchievementsController : MonoBehaviour
{
    public List<GameObject> m_achievementsPanels;
    public GameObject m_achievementPanelPrefab;
    public GameObject m_parentPanel;
    public GameObject m_buttonBack;

    private bool m_intitialized = false;

    public void Start()
    {        
        // Replaces any list assigned in the inspector, so the list holds only panels created by
        // LateInit.
        m_achievementsPanels = new List<GameObject>();

        m_buttonBack.GetComponent<Button> ().onClick.AddListener ( () => {
            UISoundManager.sm_instance.PlaySoundEvent("SFX_UI_WINDOW_CLOSED", 1.0f);
            m_parentPanel.SetActive (false);
        });
    }

    public void Update()
    {
        // Wait until database is loaded
        if (!m_intitialized && Database.Instance.Loaded)
        {
            LateInit ();
        }
    }

    private void LateInit()
    {
        int count = 0;
        // count is both the row index used for positioning and, after the loop, the number of rows
        // used to size the content.
        foreach (GameDBAchievement ach in Database.Instance.GetEntries<GameDBAchievement>())
        {
            GameObject panel = Instantiate (m_achievementPanelPrefab);
            panel.GetComponent<AchievementPanelController> ().m_achievement = ach;
            panel.transform.SetParent (gameObject.transform);
            // Rows are 45 units apart going down, e.g. the third panel (count 2) sits at y = -90.
            panel.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (0, -count * 45);
            panel.transform.localScale = Vector3.one;
            m_achievementsPanels.Add (panel);
            count++;
        }

        // Adjust height to fit all entries
        GetComponent<RectTransform> ().sizeDelta = new Vector2 (GetComponent<RectTransform>().sizeDelta.x, count * 45);
        // Content height is count * 45 (10 achievements give 450), and a normalized position of 1
        // scrolls the list to its top.
        m_parentPanel.GetComponentInChildren<ScrollRect> ().verticalNormalizedPosition = 1.0f;

        // Set initialized
        m_intitialized = true;
    }


}
