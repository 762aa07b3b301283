/*
 * Fills a list with one button per enabled medical condition, sorted by localized name, once the
 * streaming assets report ready. Clicking a button puts the map editor into patient placement with
 * that condition's database ID and single-tile mouse selection.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CreateDiagnosisListController : MonoBehaviour
{
    public GameObject m_prefabButton;
    public List<GameObject> m_buttons;
    private bool m_initialized = false;

    // Update is called once per frame
    public void Update()
    {
        // Polled each frame because the database and strings are only read once assets are ready;
        // m_initialized keeps the list from being built a second time.
        if (StreamingAssetManager.GetInstance().IsReady() && !m_initialized)
        {
            m_buttons = new List<GameObject>();

            // Height reserves 21 units per condition plus one extra row, counting disabled
            // conditions too; for example 10 conditions give (10 + 1) * 21 = 231.
            GetComponent<RectTransform>().sizeDelta = new Vector2(GetComponent<RectTransform>().sizeDelta.x, (Database.Instance.GetEntries<GameDBMedicalCondition>().Length + 1) * 21);

            List<GameDBMedicalCondition> sortedList = new List<GameDBMedicalCondition>();
            sortedList.AddRange(Database.Instance.GetEntries<GameDBMedicalCondition>());
            sortedList.Sort(delegate(GameDBMedicalCondition diagnosis1, GameDBMedicalCondition diagnosis2)
            {
                // Ordinal comparison orders names by character codes rather than culture rules.
                return string.Compare(StringTable.GetInstance().GetLocalizedText(diagnosis1), StringTable.GetInstance().GetLocalizedText(diagnosis2), System.StringComparison.Ordinal);
            });

            foreach (GameDBMedicalCondition condition in sortedList)
            {
                if (!condition.Disabled)
                {
                    AddPanel(condition);
                }
            }

            m_initialized = true;
        }
    }

    private void AddPanel(GameDBMedicalCondition medicalCondition)
    {
        GameObject button = Instantiate(m_prefabButton);
        button.transform.SetParent(gameObject.transform);
        // Each row goes 21 units below the previous, based on buttons already added: first at -21,
        // second at -42.
        button.transform.localPosition = new Vector3(110, -(m_buttons.Count + 1) * 21, 0);
        button.GetComponent<Button>().onClick.AddListener(() =>
        {
            MapEditorController.sm_instance.m_mapEditorState = MapEditorState.PlacingCharacter;
            MapEditorController.sm_instance.m_currentEntityType = (uint)Database.CharacterTypeEnum.Patient;
            MapEditorController.sm_instance.m_currentObjectDatabaseID = medicalCondition.DatabaseID.ToString();
            MapEditorUIController.Instance.m_mouseMode = MapEditorUIController.MouseSelectionMode.SingleTile;
        });
        button.GetComponentInChildren<Text>().text = StringTable.GetInstance().GetLocalizedText(medicalCondition);
        button.GetComponent<RectTransform>().localScale = Vector3.one;
        m_buttons.Add(button);
    }
}
