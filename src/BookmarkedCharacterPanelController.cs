/*
 * Shows a pool of 12 portrait buttons for bookmarked characters, created in Awake and refreshed
 * every frame in Update. Button i stands for the i-th entry of the manager's bookmark list, both
 * when its texture is set and when it is clicked. Clicking switches to the character's floor,
 * moves the camera to its tile and opens the character panel on that entity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Solrelix;
using GLib;
using Random = System.Random;

public class BookmarkedCharacterPanelController : MonoBehaviour
{
    public GameObject m_prefabPortraitButton;
    public GameObject m_characterPanel;

    private List<GameObject> m_portraitButtons;

    public void Awake(){
        m_portraitButtons = new List<GameObject>();

        // The pool size of 12 must match the bound of the hiding loop in Update.
        for (int i = 0; i < 12; i++) {
            GameObject obj = Instantiate (m_prefabPortraitButton);
            obj.transform.SetParent (gameObject.transform);
            // Buttons run leftward 30 units apart starting at -20, e.g. button 2 sits at x = -80.
            obj.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-20 - 30 * i, 0);

            // A per-iteration copy, so each listener captures its own index instead of the shared
            // loop variable, which would be 12 in every handler.
            int buttonIndex = i;
            obj.GetComponent<Button> ().onClick.AddListener (() => {
                Entity entity = BookmarkedCharacterManager.Instance.GetBookmarkedCharacters()[buttonIndex].GetEntity();
                Hospital.Instance.m_currentFloorIndex = entity.GetComponent<WalkComponent>().GetFloorIndex();
                MapEditorController.sm_instance.OnFloorChanged();
                CameraController.sm_instance.ForceTo(entity.GetComponent<WalkComponent>().GetCurrentTile(),entity.GetComponent<WalkComponent>().GetFloorIndex());
                m_characterPanel.GetComponent<CharacterPanelController>().Character = entity;
                m_characterPanel.SetActive(true);
            });
            // Stays hidden until Update gives it a bookmark.
            obj.SetActive (false);
            m_portraitButtons.Add (obj);
        }
    }

    public void Update(){
        int bookmarkCount = 0;

        foreach (EntityIDPointer<Entity> bookmarked in BookmarkedCharacterManager.Instance.GetBookmarkedCharacters()) {
            // The portrait texture is reassigned every frame from the entity's portrait slot.
            m_portraitButtons [bookmarkCount].GetComponent<RawImage> ().texture = PortraitManager.Instance.GetSlot (bookmarked.GetEntity ()).GetTexture ();
            m_portraitButtons [bookmarkCount].SetActive (true);
            bookmarkCount++;
        }

        // Buttons past the bookmark count are hidden, e.g. with 3 bookmarks, buttons 3 to 11.
        for (int i = bookmarkCount; i < 12; i++) {
            m_portraitButtons [i].SetActive (false);
        }
    }
}
