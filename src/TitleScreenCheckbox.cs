/*
 * Holds a title screen checkbox's checked and unchecked icons.
 */
using UnityEngine;

public class TitleScreenCheckbox : MonoBehaviour {

    public GameObject m_iconChecked;
    public GameObject m_iconUnchecked;
}
