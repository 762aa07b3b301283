/*
 * Holds references to a room button's preview icon and lock icon.
 */
using UnityEngine;
using UnityEngine.UI; 
using Solrelix;
using GLib;

public class PrefabRoomButtonController : MonoBehaviour
{
    public GameObject m_iconMainPreview;
    public GameObject m_iconLock;

    // Use this for initialization
    void Start()
    {
    }
}
