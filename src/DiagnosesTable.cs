/*
 * Shows the possible diagnoses of the patient's medical condition in a six-column table, one row
 * per diagnosis: name, probability, department, payment, and icon lists for examinations and
 * treatments. Start sets up the TableController and fills it once before registering itself as
 * selection listener. After that, Unity's per-frame Update refills every visible row from the live
 * list, so the table follows changes to the diagnoses without any notification. Row clicks are
 * only passed on through the delegate.
 */
using System;
using GLib;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists a patient's possible diagnoses in the order of m_possibleDiagnoses. Nothing is drawn while
/// m_patient is null. A row's first column is a button: a click hands its index to
/// m_delegateOnRowSelected, which the patient panel points at its own possible-diagnosis click.
/// </summary>
public class DiagnosesTable : MonoBehaviour, TableSelectionListener
{
    public Entity m_patient = null;
    public DiagnosisPanelController.DiagnosisPanelControllerDelegate m_delegateOnRowSelected;

    public void Start()
    {
        gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText("TABLE_DIAGNOSES_HEADING");
        gameObject.AddComponent<TableController>();

        // Parallel arrays matching columns 0 to 5 in FillData.
        gameObject.GetComponent<TableController>().Init(0, new[] { "TABLE_DIAGNOSES_DIAGNOSIS", "TABLE_DIAGNOSES_PROBABILITY", "TABLE_DIAGNOSES_DEPARTMENT", "TABLE_DIAGNOSES_PAYMENT", "TABLE_DIAGNOSES_EXAMINATIONS", "TABLE_DIAGNOSES_TREATMENTS" }, new[] { 120, 80, 100, 70, 100, 100 }, new[] { TableItemType.BUTTON_TEXT, TableItemType.TEXT, TableItemType.ICON_TEXT_SMALL, TableItemType.TEXT, TableItemType.ICON_LIST, TableItemType.ICON_LIST }, 15);
        // Fills the rows right after Init rather than waiting for the next frame's Update.
        Update();
        gameObject.GetComponent<TableController>().SetTableSelectionListener(this);
    }

    public void Update()
    {
        if (m_patient != null)
        {
            var tableComponent = gameObject.GetComponent<TableController>();
            // The count is read from the live list on every call, so added or removed diagnoses
            // change the table on the next frame.
            var rows = m_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_possibleDiagnoses.Count;

            // Only as many rows are created as fit: with 20 diagnoses and a MaxRowCount of 8, 8
            // rows are built, and rows are torn down and rebuilt only when that number changes,
            // not every frame.
            var maxRows = Math.Min(rows, tableComponent.MaxRowCount);
            if (maxRows != tableComponent.RowCount)
            {
                tableComponent.Destroy();
                tableComponent.RowCount = maxRows;
                tableComponent.CreateRows();
            }

            // DataCount gets the full count, 20 in that example, so the controller knows how many
            // entries there are beyond the visible rows.
            tableComponent.DataCount = rows;

            FillData();
        }
    }

    private void FillData()
    {
        var tableComponent = GetComponent<TableController>();
        var possibleDiagnoses = m_patient.GetComponent<BehaviorPatient>().m_state.m_medicalCondition.m_possibleDiagnoses;

        for (var i = 0; i < possibleDiagnoses.Count; i++)
        {
            var displayedRowIndex = tableComponent.GetRowIndexForDataRow(i);
            // -1 means this diagnosis has no visible row at the current position, so it is
            // skipped; in the example, 12 of the 20 entries are skipped.
            if (displayedRowIndex == -1)
            {
                continue;
            }

            var diagnosis = possibleDiagnoses[i].m_diagnosis.Entry;

            tableComponent.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis);
            tableComponent.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.IconIndex);
            tableComponent.GetItem(displayedRowIndex, 0).m_gameObject.GetComponentInChildren<Image>().color = Symptom.GetSymptomColor(diagnosis.GetMainSymptom());

            // Rounded to the nearest whole percent, as in DiagnosisPanelController.
            tableComponent.GetItem(displayedRowIndex, 1).m_gameObject.GetComponentInChildren<Text>().text = (int)(possibleDiagnoses[i].m_probabilityWeighted + 0.5f) + "%";

            tableComponent.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis.DepartmentRef.Entry);
            tableComponent.GetItem(displayedRowIndex, 2).m_gameObject.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.DepartmentRef.Entry.IconID + 2);

            tableComponent.GetItem(displayedRowIndex, 3).m_gameObject.GetComponentInChildren<Text>().text = "$" + diagnosis.InsurancePayment;

            // A null examinations or treatments array counts as zero entries, which FillIconList
            // shows as the none icon; the lambda is only called for indices below the count, so it
            // never indexes a null array.
            FillIconList(tableComponent.GetItem(displayedRowIndex, 4) as TableItemIconList, diagnosis.Examinations == null ? 0 : diagnosis.Examinations.Length, e => diagnosis.Examinations[e].Entry.IconIndex);
            FillIconList(tableComponent.GetItem(displayedRowIndex, 5) as TableItemIconList, diagnosis.Treatments == null ? 0 : diagnosis.Treatments.Length, t => diagnosis.Treatments[t].Entry.IconIndex);
        }
    }

    /// <summary>
    /// Unused slots of the 15 are hidden with -1; an empty list shows the "none" icon in slot 0, as
    /// in SymptomsTable.
    /// </summary>
    private void FillIconList(TableItemIconList tableItem, int count, Func<int, int> iconIndex)
    {
        for (var i = 0; i < 15; i++)
        {
            // Example with count 3: slots 0 to 2 get the entries' icons in dark gray and slots 3
            // to 14 are hidden; with count 0 only slot 0 shows an icon.
            if (i < count)
            {
                tableItem.SetIcon(i, iconIndex(i), UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY);
            }
            else
            {
                tableItem.SetIcon(i, i == 0 && count == 0 ? 212 : -1, i == 0 && count == 0 ? UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY : Color.black);
            }
        }
    }

    public void OnRowSelected(int index)
    {
        // A click while no delegate is set is ignored; otherwise the index is passed on unchanged.
        if (m_delegateOnRowSelected != null)
        {
            m_delegateOnRowSelected(index);
        }
    }
}
