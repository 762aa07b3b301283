/*
 * Fills a card that offers a new department, and creates that department when the card's add
 * button is pressed. Init sets the department icon and localized name, up to two specialization
 * icons, and rows of diagnosis, examination and treatment icons. All of these come from a
 * GameDBDepartment and entries looked up in Database. Start wires the add button. The button
 * creates the department in Hospital, refreshes the management panel and the department icon
 * buttons, and then raises a global event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Solrelix;

public class HospitalManagementNewDepartmentController : MonoBehaviour {
    public GameObject m_icon;
    public GameObject m_name;
    public GameObject m_specialization1;
    public GameObject m_specialization2;
    public List<GameObject> m_diagnosis;
    public List<GameObject> m_examinations;
    public List<GameObject> m_treatments;

    public GameObject m_buttonAdd;

    private GameDBDepartment m_gameDBDepartment;

    public void Start()
    {
        m_buttonAdd.GetComponent<IconButtonController>().SetOnClickedDelegate(delegate { 
            // The department is created before the refreshes so that the rebuilt lists include it.
            // The event is raised last.
            Hospital.Instance.CreateDepartment(m_gameDBDepartment);
            HospitalManagementPanelController.Instance.UpdateDepartments();
            SelectDepartmentIconPanelController.Instance.CreateButtons();
            GlobalEventManager.Instance.OnGlobalEvent(new GlobalEvent() { m_eventType = GlobalEventType.GAME_MODE_ADD_DEPARTMENT_CLICKED });
        });
    }
    
    public void Init(GameDBDepartment gameDBDepartment) {

        m_gameDBDepartment = gameDBDepartment;

        // The card icon is the department's IconID shifted by 3.
        m_icon.GetComponent<IconButtonController>().SetIcon(m_gameDBDepartment.IconID + 3);

        m_name.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_gameDBDepartment);
        UIManager.UpdateFont(m_name);

        // The colour is always white here. It is applied to every icon the card fills.
        Color color = Color.white;
        GameDBSkill configDepartmentFirst;
        GameDBSkill configDepartmentSecond = null;
        // The first icon comes from the first doctor specialization, or from the lab qualification
        // when there is none. Each is turned into a GameDBSkill through its DatabaseID string.
        if (m_gameDBDepartment.FirstDoctorSpecialization != null)
        {
            configDepartmentFirst = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.FirstDoctorSpecialization.Entry.DatabaseID.ToString());
        }
        else
        {
            configDepartmentFirst = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.LabQualification.Entry.DatabaseID.ToString());
        }

        // The second icon prefers the surgery specialization, then the second doctor
        // specialization. When neither applies, the slot is hidden.
        if (m_gameDBDepartment.SurgerySpecialization != null)
        {
            configDepartmentSecond = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.SurgerySpecialization.Entry.DatabaseID.ToString());
        }
        else if (m_gameDBDepartment.SecondDoctorSpecializations != null && m_gameDBDepartment.SecondDoctorSpecializations.Length > 1)
        {
            // Index 1 is read, so the check requires a length above 1.
            configDepartmentSecond = Database.Instance.GetEntry<GameDBSkill>(m_gameDBDepartment.SecondDoctorSpecializations[1].Entry.DatabaseID.ToString());
        }
        else
        {
            m_specialization2.SetActive(false);
        }

        // A skill that was not found shows the ICON_NONE_WHITE icon.
        m_specialization1.GetComponent<Image>().sprite = configDepartmentFirst == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) : IconManager.Instance.GetIcon(configDepartmentFirst.IconIndex);
        m_specialization2.GetComponent<Image>().sprite = configDepartmentSecond == null ? IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE) : IconManager.Instance.GetIcon(configDepartmentSecond.IconIndex);

        m_specialization1.GetComponent<Image>().color = color;
        m_specialization2.GetComponent<Image>().color = color;

        var diagnosis = m_gameDBDepartment.Diagnoses;
        // The i-th panel shows diagnosis[i], so Diagnoses needs at least as many entries as there
        // are panels in m_diagnosis.
        if (diagnosis.Count != 0)
        {
            int i = 0;
            foreach (var panel in m_diagnosis)
            {
                panel.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(Database.Instance.GetEntry<GameDBMedicalCondition>(diagnosis[i].DatabaseID.ToString()).IconIndex);
                panel.GetComponent<Image>().color = color;
                ++i;
            }
        }
        else
        {
            // With no diagnoses, only the first panel stays visible and it shows the
            // ICON_NONE_WHITE icon.
            foreach (var panel in m_diagnosis)
            {
                panel.SetActive(false);
            }
            m_diagnosis[0].SetActive(true);
            m_diagnosis[0].GetComponent<Image>().sprite = IconManager.Instance.GetIcon(IconManager.ICON_NONE_WHITE);
        }
        
        // Examination icons come from the first diagnosis only. A panel is set only when its icon
        // differs from the one read just before. For example, icons 5, 5, 7 set panel 0 to 5,
        // leave panel 1 as it was, and set panel 2 to 7.
        if (diagnosis.Count != 0)
        {
            int i = 0;
            int prevExamIconIndex = 0;
            foreach (var panel in m_examinations)
            {
                var examIconIndex = Database.Instance.GetEntry<GameDBMedicalCondition>(diagnosis[0].DatabaseID.ToString()).Examinations[i].Entry.IconIndex;
                if (examIconIndex != prevExamIconIndex)
                {
                    prevExamIconIndex = examIconIndex;
                    panel.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(examIconIndex);
                    panel.GetComponent<Image>().color = color;
                }
                ++i;
            }
        }
        else
        {
            // With no diagnoses, the examination panels show PatientRoundsExaminations from index
            // 0, one entry per panel.
            int i = 0;
            foreach (var panel in m_examinations)
            {
                var examIconIndex = Database.Instance.GetEntry<GameDBExamination>(m_gameDBDepartment.PatientRoundsExaminations[i].Entry.DatabaseID.ToString()).IconIndex;
                panel.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(examIconIndex);
                panel.GetComponent<Image>().color = color;
                ++i;
            }
        }


        if (diagnosis.Count != 0)
        {
            int i = 0;
            int prevTreatIconIndex = 0;
            foreach (var panel in m_treatments)
            {
                // Same rule as for the examinations: an icon equal to the one read just before
                // leaves its panel unchanged.
                var treatIconIndex = Database.Instance.GetEntry<GameDBMedicalCondition>(diagnosis[0].DatabaseID.ToString()).Treatments[i].Entry.IconIndex;
                if (treatIconIndex != prevTreatIconIndex)
                {
                    prevTreatIconIndex = treatIconIndex;
                    panel.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(treatIconIndex);
                    panel.GetComponent<Image>().color = color;
                }
                ++i;
            }
        }
        else
        {
            // Treatment panels read PatientRoundsExaminations starting at index 2. For example,
            // two panels show entries 2 and 3.
            int i = 2;
            foreach (var panel in m_treatments)
            {
                var examIconIndex = Database.Instance.GetEntry<GameDBExamination>(m_gameDBDepartment.PatientRoundsExaminations[i].Entry.DatabaseID.ToString()).IconIndex;
                panel.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(examIconIndex);
                panel.GetComponent<Image>().color = color;
                ++i;
            }
        }
    }
}
