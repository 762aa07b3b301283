/*
 * Debug view that dumps an entity's serialized save XML into a text field. SetEntity replaces the
 * previous component buttons with one button per component of the given entity; clicking one shows
 * that component's data, and an entity with no components shows the whole entity instead.
 */
using UnityEngine;
using System.Collections.Generic;
using Solrelix;

public class DebugInspectorController : MonoBehaviour
{
    private List<GameObject> m_componentButtons;

    public GameObject m_text;
    public GameObject m_prefabButton;
    private GLib.Entity m_entity;

    // Use this for initialization
    void Start()
    {
        // SetEntity iterates this list, so it must not be called before Start has run.
        m_componentButtons = new List<GameObject>();
    }

    public void SetEntity(GLib.Entity entity)
    {
        foreach (GameObject button in m_componentButtons)
        {
            DestroyImmediate(button);
        }
        m_componentButtons.Clear();

        if (entity.GetComponents().Count == 0) {
            ShowEntityData(entity);
        }        
        else {
            foreach (GLib.Component component in entity.GetComponents())
            {
                // autoSwitch is true only when a different entity is selected, so reselecting the
                // same entity keeps the text currently shown.
                AddButton(component, (m_entity != entity));
            }
        }

        m_entity = entity;
    }

    private void AddButton(GLib.Component component, bool autoSwitch)
    {
        GameObject button = Instantiate(m_prefabButton);
        button.transform.SetParent(gameObject.transform);
        button.transform.localPosition = new Vector3(-240, 400 - ((m_componentButtons.Count + 15) * 21), 0);
        button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => { ShowComponentData(component); });
        // Behavior components are shown automatically on a switch; if there are several, the last
        // one added stays on screen.
        if ((component is Solrelix.Behavior) && (autoSwitch)) {
            ShowComponentData(component);
        }
        button.GetComponentInChildren<UnityEngine.UI.Text>().text = component.GetType().ToString();
        m_componentButtons.Add(button);
    }

    private void ShowComponentData(GLib.Component component)
    {
        EntitySave save = new EntitySave(component.m_entity, component);
        string xmlString = GameSave.SerializeEntityToString(save);
        // Starts each Component element on its own line with an uppercased tag to make the dump
        // easier to read.
        xmlString = xmlString.Replace("<Component ", "\n<COMPONENT ");

        m_text.GetComponent<UnityEngine.UI.Text>().text = xmlString;
    }


    private void ShowEntityData(GLib.Entity entity)
    {
        EntitySave save = new EntitySave(entity);
        string xmlString = GameSave.SerializeEntityToString(save);
        xmlString = xmlString.Replace("<Component ", "\n<COMPONENT ");

        m_text.GetComponent<UnityEngine.UI.Text>().text = xmlString;
    }

}
