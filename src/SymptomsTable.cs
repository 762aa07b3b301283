/*
 * Lists the uncovered symptoms of one patient in a six-column table: name, hazard, possible
 * examinations and treatments, discomfort and collapse symptom. Start creates the TableController
 * with zero rows and registers for selection. When m_patient is set, Update sizes the table from
 * the patient's uncovered-symptom count and refills every visible row. The helper methods turn
 * symptom flags and levels into localization keys and icon indices for the cells, and row clicks
 * do nothing.
 */
using System;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class SymptomsTable : MonoBehaviour, TableSelectionListener
{
    /// <summary>
    /// Patient whose symptoms are shown; while null, Update does nothing and the table keeps its
    /// current rows.
    /// </summary>
    public Entity m_patient = null;

    public void Start()
    {
        gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_SYMPTOMS_HEADING");
        gameObject.AddComponent<TableController>();

        // Starts with zero rows. The arrays line up by column index with the cells FillData
        // writes, and columns 2 and 3 are icon lists.
        gameObject.GetComponent<TableController>().Init(0, new[] { "TABLE_SYMPTOMS_SYMPTOMS", "TABLE_SYMPTOMS_HAZARD", "TABLE_SYMPTOMS_EXAMINATION", "TABLE_SYMPTOMS_TREATMENT", "TABLE_SYMPTOMS_DISCOMFORT", "TABLE_SYMPTOMS_COLLAPSE" }, new[] { 120, 90, 80, 80, 90, 100 }, new[] { TableItemType.ICON_TEXT_MEDIUM, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON_LIST, TableItemType.ICON_LIST, TableItemType.ICON_TEXT_SMALL, TableItemType.ICON }, 15);
        Update();
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    public void Update()
    {
        if (m_patient != null)
        {
            var tableComponent = gameObject.GetComponent<TableController>();
            // This count must equal the number of symptoms FillData keeps (not hidden and
            // spawned), or data rows and filled rows stop lining up.
            var rows = m_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.GetNumberOfUncoveredSymptoms();

            // Visible rows are capped at MaxRowCount and rebuilt only when that capped count
            // changes; DataCount keeps the full total.
            var maxRows = Math.Min(rows, gameObject.GetComponent<TableController>().MaxRowCount);
            if (maxRows != tableComponent.RowCount)
            {
                tableComponent.Destroy();
                tableComponent.RowCount = maxRows;
                tableComponent.CreateRows();
            }

            tableComponent.DataCount = rows;

            FillData();
        }
    }

    private void FillData()
    {
        var tableComponent = GetComponent<TableController>();
        var patient = m_patient;
        var medicalCondition = patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;
        var symptoms = medicalCondition.m_symptoms;
        
        var actualRowsFilled = 0;

        foreach (var symptom in symptoms)
        {
            // Hidden or unspawned symptoms take no data index.
            if (symptom.m_hidden || !symptom.m_spawned)
                continue;

            var displayedRowIndex = tableComponent.GetRowIndexForDataRow(actualRowsFilled);

            // Symptoms scrolled out of view still advance the data index.
            if (displayedRowIndex == -1)
            {
                actualRowsFilled++;
                continue;
            }

            var dbSymp = symptom.m_symptom.Entry;
            
            tableComponent.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(dbSymp);
            tableComponent.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(dbSymp.IconIndex);
            tableComponent.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Image>().color = symptom.GetColor();

            tableComponent.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(GetNameForHazard(symptom));
            tableComponent.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(GetIconForHazard(symptom));

            var tableItemExam = tableComponent.GetItem(displayedRowIndex, 2) as TableItemIconList;
            // Each examination's icon goes into slots from 0 upward in dark grey. The remaining
            // slots up to index 14 get icon -1 in black, overwriting anything an earlier symptom
            // left in this row; e.g. 3 examinations fill slots 0 to 2 and reset 3 to 14.
            if (dbSymp.Examinations != null && dbSymp.Examinations.Length > 0)
            {
                for (var i = 0; i < dbSymp.Examinations.Length; i++)
                {
                    var color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    tableItemExam.SetIcon(i, dbSymp.Examinations[i].Entry.IconIndex, color);
                }
                for (var i = dbSymp.Examinations.Length; i < 15; i++)
                {
                    tableItemExam.SetIcon(i, -1, Color.black);
                }
            }
            else
            {
                // With no examinations, slot 0 gets icon 212 and slots 1 to 14 are reset the same
                // way.
                var color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                tableItemExam.SetIcon(0, 212, color);
                for (var i = 1; i < 15; i++)
                {
                    tableItemExam.SetIcon(i, -1, Color.black);
                }
            }

            var tableItemTreat = tableComponent.GetItem(displayedRowIndex, 3) as TableItemIconList;
            // Treatment icons follow the same slot rules as the examination column.
            if (dbSymp.Treatments != null && dbSymp.Treatments.Length > 0)
            {
                for (var i = 0; i < dbSymp.Treatments.Length; i++)
                {
                    var color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                    tableItemTreat.SetIcon(i, dbSymp.Treatments[i].Entry.IconIndex, color);
                }
                for (var i = dbSymp.Treatments.Length; i < 15; i++)
                {
                    tableItemTreat.SetIcon(i, -1, Color.black);
                }
            }
            else
            {
                var color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
                tableItemTreat.SetIcon(0, 212, color);
                for (var i = 1; i < 15; i++)
                {
                    tableItemTreat.SetIcon(i, -1, Color.black);
                }
            }

            tableComponent.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(GetDiscomfortLocalizationID(dbSymp));
            tableComponent.GetItem(displayedRowIndex, 4).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(GetDiscomfortIcon(dbSymp));

            // With no collapse symptom the none icon shows. Otherwise the sprite set here is
            // replaced just below by the collapse symptom's discomfort icon, looked up again by
            // its database ID.
            tableComponent.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<Image>().sprite = dbSymp.CollapseSymptomRef == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE) : IconManager.Instance.GetIcon(Database.Instance.GetEntry<GameDBSymptom>(dbSymp.CollapseSymptomRef.Entry.DatabaseID).IconIndex);
            if (dbSymp.CollapseSymptomRef != null)
            {
                tableComponent.GetItem(displayedRowIndex, 5).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(GetDiscomfortIcon(Database.Instance.GetEntry<GameDBSymptom>(dbSymp.CollapseSymptomRef.Entry.DatabaseID)));
            }

            actualRowsFilled++;
        }
    }

    /// <summary>
    /// Registered as the selection listener in Start, but a row click has no effect.
    /// </summary>
    public void OnRowSelected(int index)
    {
    }

    // helper function to get string for hazard level
    public string GetNameForHazard(Symptom symptom)
    {
        // Active symptoms report their own hazard key; inactive ones read as killed-patient if
        // they killed the patient, else suppressed.
        string tmp;
        if (symptom.m_active)
        {
            tmp = symptom.GetHazardLocalizationID();
        }
        else
        {
            tmp = !symptom.m_killedPatient ? "HAZARD_SUPPRESSED" : "HAZARD_KILLED_PATIENT";
        }
        return tmp;
    }

    // helper function to get icons for hazard level
    public int GetIconForHazard(Symptom symptom)
    {
        // Later checks override earlier ones, so killed wins, then inactive, then the low-hazard
        // override, then the symptom's own icon. For example, an inactive low-hazard symptom that
        // killed nobody returns 165.
        var tmp = symptom.GetHazardIcon();

        if (symptom.m_symptom.Entry.Hazard == SymptomHazard.Low)
            tmp = 166;

        if (symptom.m_killedPatient)
        {
            tmp = 170;
        }
        else if (!symptom.m_active)
        {
            tmp = 165;
        }
        
        return tmp;
    }

    /// <summary>
    /// Maps the discomfort level to an icon index; any level other than the four listed throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public int GetDiscomfortIcon(GameDBSymptom symptom)
    {
        int ret;
        switch (symptom.DiscomfortLevel)
        {
            case SymptomHazard.None:
                ret = 213;
                break;
            case SymptomHazard.Low:
                ret = 166;
                break;
            case SymptomHazard.Medium:
                ret = 169;
                break;
            case SymptomHazard.High:
                ret = 170;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return ret;
    }

    /// <summary>
    /// Localization key for the discomfort level, with the same four cases and the same exception
    /// for other values. None uses DESC_NONE, while the others reuse the hazard keys.
    /// </summary>
    public string GetDiscomfortLocalizationID(GameDBSymptom symptom)
    {
        string ret;
        switch (symptom.DiscomfortLevel)
        {
            case SymptomHazard.None:
                ret = "DESC_NONE";
                break;
            case SymptomHazard.Low:
                ret = "HAZARD_LOW";
                break;
            case SymptomHazard.Medium:
                ret = "HAZARD_MEDIUM";
                break;
            case SymptomHazard.High:
                ret = "HAZARD_HIGH";
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return ret;
    }
}
