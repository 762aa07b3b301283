/*
 * Shows up to four pieces of equipment that need maintenance as icon buttons in a fixed 2 by 2
 * grid under a given panel. It also feeds a gauge comparing how many of them are shown with how
 * many objects require maintenance at all. Init stores the panel and gauge and builds the buttons,
 * so it has to run before UpdateObjectButtons. UpdateObjectButtons rewrites the icons on each call
 * and hides the slots it does not use. This is a plain class rather than a component, so whatever
 * owns it creates it and makes both calls.
 */
using UnityEngine;
using System.Collections.Generic;
using Solrelix;
using GLib;
using UnityEngine.UI;

public class EquipmentPanelController
{
    const int SHOWN_OBJECTS_X = 2;
    const int SHOWN_OBJECTS_Y = 2;

    //Equipment info display elements
    public GameObject m_objectPanel;
    public GameObject m_objectMaintenanceGauge;
    /// <summary>
    /// Holds SHOWN_OBJECTS_X times SHOWN_OBJECTS_Y buttons in row-major order, so slot i sits at
    /// column i % 2 and row i / 2.
    /// </summary>
    GameObject[] m_objectButtons;

    public void Init(GameObject objectPanel, GameObject objectMaintenanceGauge)
    {
        //equipment info display elements
        m_objectPanel = objectPanel;
        m_objectMaintenanceGauge = objectMaintenanceGauge;
        m_objectButtons = new GameObject[SHOWN_OBJECTS_X * SHOWN_OBJECTS_Y];
        for (int i = 0; i < SHOWN_OBJECTS_X * SHOWN_OBJECTS_Y; ++i)
        {
            CreateObjectButton(i);
        }
    }

    void CreateObjectButton(int index)
    {
        //object buttons
        int x = index % SHOWN_OBJECTS_X;         // Horz Index: 0 to (n-1)
        // For example, index 3 gives x = 3 % 2 = 1 and y = 3 / 2 = 1, the bottom-right slot.
        int y = index / SHOWN_OBJECTS_X;         // Vertical Index: 0 to (n-1)

        GameObject objectButton = GameObject.Instantiate((GameObject)StreamingAssetManager.GetInstance().m_segmentItemObjectButtonNoText, new Vector3(0.0f, 0.0f, 0.0f), Quaternion.identity);
        Vector2 buttonSize = objectButton.GetComponent<RectTransform>().sizeDelta;
        // Parented with worldPositionStays set to false so the button is placed in the panel's
        // local space; its anchored position is set just below.
        objectButton.transform.SetParent(m_objectPanel.transform, false);
        ((Transform)objectButton.GetComponent<RectTransform>()).position = new Vector3(0.0f, 0.0f, 0.0f);
        // Columns start half a button width in from the left and step right by the medium spacing.
        // Rows start below the top border offsets and step down by the same spacing for each y.
        objectButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(buttonSize.x / 2 + UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM * x,
                                                                                         UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_CUSTOM_CONTENT - UISettings.Instance.SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM - UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM / 2 - UISettings.Instance.SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM * y);
        m_objectButtons[index] = objectButton;
    }

    public void UpdateObjectButtons(List<EntityIDPointer<TileObject>> objectList)
    {
        int numberOfButtonsToShow = 0;
        int numberOfObjectsRequiringMaintenance = 0;

        foreach (var objectPointer in objectList)
        {
            if (objectPointer.GetEntity() != null)
            {
                if (objectPointer.GetEntity().NeedsMaintenance()) // Always check broken first!
                {
                    // Only the first four objects that need maintenance get a button; any further
                    // ones are not shown, though they still count below if their entry requires
                    // maintenance.
                    if (numberOfButtonsToShow < SHOWN_OBJECTS_X * SHOWN_OBJECTS_Y)
                    {
                        GameObject iconObject = m_objectButtons[numberOfButtonsToShow].transform.Find("Icon").gameObject;
                        iconObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(objectPointer.GetEntity().m_state.m_gameDBObject.Entry.IconIndex);
                        // A broken object gets the broken tint ahead of the plain maintenance
                        // tint.
                        if (objectPointer.GetEntity().IsBroken())
                        {
                            iconObject.GetComponentInChildren<Image>().color = UISettings.Instance.COLOR_BROKEN;
                        }
                        else if (objectPointer.GetEntity().NeedsMaintenance())
                        {
                            iconObject.GetComponentInChildren<Image>().color = UISettings.Instance.COLOR_MAINTENANCE;
                        }
                        m_objectButtons[numberOfButtonsToShow].SetActive(true);
                        ++numberOfButtonsToShow;
                    }
                }
                // This counts every non-null object whose database entry requires maintenance,
                // whether or not it needs maintenance now and whether or not it got a button.
                if (objectPointer.GetEntity().m_state.m_gameDBObject.Entry.RequiresMaintenance)
                {
                    ++numberOfObjectsRequiringMaintenance;
                }
            }
        }

        // The gauge receives (shown, total requiring maintenance); for example, six objects
        // needing maintenance among ten that require it give (4, 10), because the shown count is
        // capped at four.
        m_objectMaintenanceGauge.GetComponentInChildren<GaugeController>().SetValues(numberOfButtonsToShow, numberOfObjectsRequiringMaintenance);
        // Disable remaining buttons
        for (int i = numberOfButtonsToShow; i < SHOWN_OBJECTS_X * SHOWN_OBJECTS_Y; ++i)
        {
            // Hides the slots not filled on this call, including any left over from an earlier
            // call with more entries; an empty or all-null list hides all four.
            m_objectButtons[i].SetActive(false);
        }
    }
}
