/*
 * Shows one department's prestige: a heading, an icon, caller-supplied text, a star gauge from
 * today's reputation, and up to four modifier lines. The modifier lines cover patients, staff,
 * treated rate and dead, and are built into m_textTemp. The panel height is the sum of the
 * heading, main and list preferred heights plus 56.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using GLib;
using Solrelix;
using Updater = UnityEngine.Events.UnityAction;

public class TooltipPrestigeDepartment : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_icon;
    public GameObject m_textTemp;
    public GameObject m_overallGaugeStars;
    
    /// <summary>
    /// When forceDepartment is null, the hospital's active department is used, and that result is
    /// then dereferenced.
    /// </summary>
    public void UpdateData(string headingText, int iconIndex, string textID, TextAnchor textAlignment, Department forceDepartment = null)
    {
        m_textHeading.GetComponent<Text>().text = headingText;
        UIManager.UpdateFont(m_textHeading);
        m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(iconIndex);
        m_textMain.GetComponent<Text>().text = textID;

        var department = forceDepartment != null ? forceDepartment : Hospital.Instance.GetActiveDepartment();
        var departmentType = department.GetDepartmentType();

        var reputationPercent = department.m_departmentPersistentData.m_todaysStatistics.m_reputation * 100.0f;
        // For example, a reputation of 0.42 gives 42 out of 100 on the gauge.
        m_overallGaugeStars.GetComponentInChildren<GaugeIconsController>().SetValues((int)(reputationPercent), 100);

        StringBuilder sb = new StringBuilder();
        // A line appears only when today's modifier is nonzero and the department type weights
        // that factor above zero. The lines keep the fixed order patients, staff, treated, dead,
        // each ending in a newline. When no line qualifies, m_textTemp is set to an empty string.
        if (department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierPatients != 0 && departmentType.PrestigeModifierPatients > 0.0f)
        {
            sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_PATIENTS"));
            sb.Append(" ");
            sb.Append(DailyStatistics.ValueToPluses(department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierPatients));
            sb.Append("\n");
        }
        if (department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierStaff != 0 && departmentType.PrestigeModifierStaff > 0.0f)
        {
            sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_STAFF"));
            sb.Append(" ");
            sb.Append(DailyStatistics.ValueToPluses(department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierStaff));
            sb.Append("\n");
            
        }
        if (department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierTreatedRate != 0 && departmentType.PrestigeModifierTreated > 0.0f)
        {
            sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_TREATED"));
            sb.Append(" ");
            sb.Append(DailyStatistics.ValueToPluses(department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierTreatedRate));
            sb.Append("\n");
            
        }
        if (department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierDead != 0 && departmentType.PrestigeModifierDead > 0.0f)
        {
            sb.Append(StringTable.GetInstance().GetLocalizedText("PRESTIGE_DEAD"));
            sb.Append(" ");
            sb.Append(DailyStatistics.ValueToPluses(department.m_departmentPersistentData.m_todaysStatistics.m_reputationModifierDead));
            sb.Append("\n");
        }

        m_textTemp.GetComponent<Text>().text = sb.ToString();
        var rect = gameObject.GetComponent<RectTransform>();
        var rect2 = m_textMain.GetComponent<RectTransform>();
        // The main text rect is resized to its preferredHeight before the panel is sized. For
        // example, heading 30, main 40 and list 60 give a panel height of 186.
        rect2.sizeDelta = new Vector2(rect2.sizeDelta.x, rect2.GetComponent<Text>().preferredHeight);
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, m_textHeading.GetComponent<Text>().preferredHeight + m_textMain.GetComponent<Text>().preferredHeight + m_textTemp.GetComponent<Text>().preferredHeight + 56.0f);

        SetPositionToMouse();
        KeepActive();
        gameObject.GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
