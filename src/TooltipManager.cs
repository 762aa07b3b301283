/*
 * Keeps one tooltip panel per tooltip component type and hands the panels out to callers. Awake
 * sets the static Instance and creates the lookup, and Update waits until the
 * StreamingAssetManager reports ready, then registers each inspector-assigned panel once and
 * parents it to the canvas. Until that happens, both getters return null, so early callers get no
 * tooltip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TooltipManager : MonoBehaviour
{
    /// <summary>
    /// Panel objects assigned in the inspector; Update registers each one under the tooltip
    /// component type it is paired with there.
    /// </summary>
    public GameObject m_tooltipText;
    public GameObject m_tooltipHeadingIconText;
    public GameObject m_tooltipHeadingIconSmallText;
    public GameObject m_tooltiDiagnosis;
    public GameObject m_tooltipSymptom;
    public GameObject m_tooltipTreatment;
    public GameObject m_tooltipExamination;
    public GameObject m_tooltipPatient;
    public GameObject m_tooltipStaff;
    public GameObject m_tooltipRooms;
    public GameObject m_tooltipObject;
    public GameObject m_tooltipWall;
    public GameObject m_tooltipDoor;
    public GameObject m_tooltipFloor;
    public GameObject m_tooltipPrefabObject;
    public GameObject m_tooltipCompositeObject;
    public GameObject m_tooltipPerks;
    public GameObject m_tooltipTextList;
    public GameObject m_tooltiAvailabilityCheck;
    public GameObject m_tooltipDepartmentStatus;
    public GameObject m_tooltipPrestige;
    public GameObject m_tooltipPrestigeDepartment;
    public GameObject m_tooltipExaminationLegend;
    public GameObject m_tooltipTreatmentLegend;
    public GameObject m_tooltipSymptomLegend;

    /// <summary>
    /// Lookup from tooltip component type to its panel; it is filled only through AddTooltipObject.
    /// </summary>
    private Dictionary<Type, GameObject> m_tooltips;
    /// <summary>
    /// Set after the one-time registration so that later Update calls do nothing.
    /// </summary>
    private bool m_initialized;

    public static TooltipManager Instance { get; private set; }

    private void Awake()
    {
        m_tooltips = new Dictionary<Type, GameObject>();
        // A newer manager replaces an existing one; Destroy on the old Instance removes only that
        // component, not its GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(Instance);
            Instance = this;
        }
    }

    public void Update()
    {
        // Registration is deferred until streaming assets report ready, and then all panels are
        // registered within a single frame.
        if (!m_initialized && StreamingAssetManager.GetInstance().IsReady())
        {
            AddTooltipObject(typeof(TooltipText), m_tooltipText);
            AddTooltipObject(typeof(TooltipHeadingIconTextController), m_tooltipHeadingIconText);
            AddTooltipObject(typeof(TooltipHeadingIconSmallTextController), m_tooltipHeadingIconSmallText);
            AddTooltipObject(typeof(TooltipDiagnosis), m_tooltiDiagnosis);
            AddTooltipObject(typeof(TooltipSymptom), m_tooltipSymptom);
            AddTooltipObject(typeof(TooltipTreatment), m_tooltipTreatment);
            AddTooltipObject(typeof(TooltipExamination), m_tooltipExamination);
            AddTooltipObject(typeof(TooltipPatient), m_tooltipPatient);
            AddTooltipObject(typeof(TooltipStaff), m_tooltipStaff);
            AddTooltipObject(typeof(TooltipRoom), m_tooltipRooms);
            AddTooltipObject(typeof(TooltipObject), m_tooltipObject);
            AddTooltipObject(typeof(TooltipWall), m_tooltipWall);
            AddTooltipObject(typeof(TooltipDoor), m_tooltipDoor);
            AddTooltipObject(typeof(TooltipFloor), m_tooltipFloor);
            AddTooltipObject(typeof(TooltipPrefabObject), m_tooltipPrefabObject);
            AddTooltipObject(typeof(TooltipCompositeObject), m_tooltipCompositeObject);
            AddTooltipObject(typeof(TooltipPerks), m_tooltipPerks);
            AddTooltipObject(typeof(TooltipTextList), m_tooltipTextList);
            AddTooltipObject(typeof(TooltipAvailabilityCheck), m_tooltiAvailabilityCheck);
            AddTooltipObject(typeof(TooltipDepartmentStatus), m_tooltipDepartmentStatus);
            AddTooltipObject(typeof(TooltipPrestige), m_tooltipPrestige);
            AddTooltipObject(typeof(TooltipPrestigeDepartment), m_tooltipPrestigeDepartment);
            AddTooltipObject(typeof(TooltipExaminationLegend), m_tooltipExaminationLegend);
            AddTooltipObject(typeof(TooltipTreatmentLegend), m_tooltipTreatmentLegend);
            AddTooltipObject(typeof(TooltipSymptomLegend), m_tooltipSymptomLegend);
            m_initialized = true;
        }
    }

    /// <summary>
    /// Returns the panel registered for T, or null while T is not registered.
    /// </summary>
    public GameObject GetTooltip<T>() where T : Component
    {
        Type type = typeof(T);
        if (m_tooltips.ContainsKey(type))
        {
            return m_tooltips[type];
        }
        return null;
    }

    /// <summary>
    /// Looks up the panel by T and returns its T component; it returns null when T is not
    /// registered.
    /// </summary>
    public T GetTooltipComponent<T>() where T : Component
    {
        Type type = typeof(T);
        if (m_tooltips.ContainsKey(type))
        {
            return m_tooltips[type].GetComponent<T>();
        }
        return null;
    }

    /// <summary>
    /// Overwrites any panel already stored for the type. Activating the panel lets a TooltipBase
    /// panel's Update run, and because its counter starts at zero, the panel hides itself on that
    /// first Update until KeepActive is called.
    /// </summary>
    public void AddTooltipObject(Type type, GameObject tooltipObject)
    {
        m_tooltips[type] = tooltipObject;
        tooltipObject.SetActive(true);
        UIFactory.SetParentToCanvas(tooltipObject, gameObject);
    }
}
