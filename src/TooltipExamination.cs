/*
 * Fills an examination tooltip with its localized name, description, discomfort level and icon.
 * When the examination isn't available, it appends a localized list of every reason flag set in
 * the availability value. The body is measured after that list is added, so reasons enlarge the
 * panel, which is then positioned at the mouse and kept alive.
 */
using System;
using System.Text;
using Solrelix;
using UnityEngine;
using UnityEngine.UI;

public class TooltipExamination : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_discomfortLabel;
    public GameObject m_discomfortText;
    public GameObject m_examinationIcon;

    public void UpdateData(GameDBExamination examination, ProcedureSceneAvailability availability)
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(examination);
        UIManager.UpdateFont(m_textHeading);
        m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(examination.AbbreviationLocID);
        m_discomfortLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_NEED_DISCOMFORT") + ":";
        m_discomfortText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(GetDiscomfortLocalizationID(examination));
        // The reason list is built only for values other than AVAILABLE; otherwise the body keeps
        // just the description.
        if (availability != ProcedureSceneAvailability.AVAILABLE)
        {
            StringBuilder reason = new StringBuilder();

            Array values = Enum.GetValues(typeof (ProcedureSceneAvailability));
            // Every enum value is tested against the availability with a bitwise AND, so each set
            // flag produces a line, and AVAILABLE and UNKNOWN are never listed; each flag's name
            // serves directly as its string table key.
            foreach (ProcedureSceneAvailability checkedAvailability in values)
            {
                if ((availability & checkedAvailability) > 0 && checkedAvailability != ProcedureSceneAvailability.AVAILABLE && checkedAvailability != ProcedureSceneAvailability.UNKNOWN)
                {
                    reason.Append("- ");
                    reason.Append(StringTable.GetInstance().GetLocalizedText(checkedAvailability.ToString()));
                    reason.Append("\n");
                }
            }

            // Replaces the body set above with the description, a blank line, the not-available
            // heading and then the reason lines, e.g. two set flags give two "- " lines.
            m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(examination.AbbreviationLocID) + "\n\n" + StringTable.GetInstance().GetLocalizedText("TOOLTIP_NOT_AVAILABLE") + "\n" + reason;
        }
        m_examinationIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(examination.IconIndex+1);
        // Under 30 the panel is fixed at 120 with a 25-high box; otherwise the box takes the text
        // height and the panel that height plus 100, so 80 gives 180.
        if (m_textMain.GetComponent<Text>().preferredHeight<30)
        {
            RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
            tooltipRectTransform.sizeDelta = new Vector2(
                tooltipRectTransform.sizeDelta.x,
                120
            );
            m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(
                m_textMain.GetComponent<RectTransform>().sizeDelta.x,
                25
            );
        }
        else
        {
            m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(
                m_textMain.GetComponent<RectTransform>().sizeDelta.x,
                m_textMain.GetComponent<Text>().preferredHeight
            );
            RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
            tooltipRectTransform.sizeDelta = new Vector2(
                tooltipRectTransform.sizeDelta.x,
                m_textMain.GetComponent<Text>().preferredHeight + 100
            );
        }

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }

    /// <summary>
    /// Maps the examination's discomfort level to a string table key; any value outside None, Low,
    /// Medium and High throws ArgumentOutOfRangeException, so the initial DESC_NONE is never
    /// returned for an unknown level.
    /// </summary>
    public string GetDiscomfortLocalizationID(GameDBExamination examination)
    {
        string localizationId = "DESC_NONE";
        switch (examination.DiscomfortLevel)
        {
            case SymptomHazard.None:
                localizationId = "DESC_NONE";
                break;

            case SymptomHazard.Low:
                localizationId = "HAZARD_LOW";
                break;

            case SymptomHazard.Medium:
                localizationId = "HAZARD_MEDIUM";
                break;

            case SymptomHazard.High:
                localizationId = "HAZARD_HIGH";
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
        return localizationId;
    }
}
