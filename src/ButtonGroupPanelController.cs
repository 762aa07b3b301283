/*
 * Marks one button in a group as selected by activating only its background object and
 * deactivating the rest. The chosen position is kept in m_selectedIndex.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonGroupPanelController : MonoBehaviour {
    public List<GameObject> m_buttonBackgrounds;
    /// <summary>
    /// UnselectAll leaves this value unchanged. An out-of-range index given to SetSelectedIndex
    /// deactivates every background but is still stored.
    /// </summary>
    public int m_selectedIndex = 0;

    public void UnselectAll() {
        for(int i = 0; i < m_buttonBackgrounds.Count; i++) {
            m_buttonBackgrounds[i].SetActive(false);
        }
    }

    public void SetSelectedIndex(int index) {
        for (int i = 0; i < m_buttonBackgrounds.Count; i++) {
            if (i == index) {
                m_buttonBackgrounds[i].SetActive(true);
            }
            else {
                m_buttonBackgrounds[i].SetActive(false);
            }
        }
        m_selectedIndex = index;
    }

    public void SetSelectedObject(GameObject backgroundObject) {
        for (int i = 0; i < m_buttonBackgrounds.Count; i++) {
            // An object that is not in the list deactivates every background and leaves
            // m_selectedIndex unchanged.
            bool active = m_buttonBackgrounds[i] == backgroundObject;
            m_buttonBackgrounds[i].SetActive(active);
            if (active) {
                m_selectedIndex = i;
            }
        }
    }
}
