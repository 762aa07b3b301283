/*
 * Builds a tooltip for one treatment showing its localized name, a description, the skills a
 * surgery needs, any reasons it cannot be performed, its discomfort level and its icon. UpdateData
 * assembles the main text from the treatment and the availability flags. It then sizes the tooltip
 * to that text and shows it at the mouse, on top of its siblings. GetDiscomfortLocalizationID
 * turns the treatment's discomfort level into a string table key.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TooltipTreatment : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_discomfortLabel;
    public GameObject m_discomfortText;
    public GameObject m_treatmentIcon;
    
    public void UpdateData(GameDBTreatment treatment, Solrelix.ProcedureSceneAvailability availability)
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(treatment);
        UIManager.UpdateFont(m_textHeading);

        // Stays empty for treatments that are not surgeries. For surgeries it starts with a blank
        // line, then a heading, one "- " line per required doctor qualification and then one per
        // nurse qualification.
        var surgeryNeeds = new StringBuilder();

        if (treatment.TreatmentType == TreatmentType.SURGERY)
        {
            surgeryNeeds.Append("\n\n");
            surgeryNeeds.Append(StringTable.GetInstance().GetLocalizedText("SURGERY_REQUIRED_SKILLS"));
            surgeryNeeds.Append("\n");
            foreach (var skill in treatment.Procedure.RequiredDoctorQualifications)
            {
                surgeryNeeds.Append("- ");
                surgeryNeeds.Append(StringTable.GetInstance().GetLocalizedText(skill.Entry));
                surgeryNeeds.Append("\n");
            }
            foreach (var skill in treatment.Procedure.RequiredNurseQualifications)
            {
                surgeryNeeds.Append("- ");
                surgeryNeeds.Append(StringTable.GetInstance().GetLocalizedText(skill.Entry));
                surgeryNeeds.Append("\n");
            }
        }

        // Only a value exactly equal to AVAILABLE takes this branch. Any other value, including
        // combinations that contain it, goes to the not-available text.
        if (availability == Solrelix.ProcedureSceneAvailability.AVAILABLE)
        {
            m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(treatment.AbbreviationLocID) + surgeryNeeds;
        }
        else
        {
            var sb = new StringBuilder();
            var enumElements = Enum.GetValues(typeof(Solrelix.ProcedureSceneAvailability));
            // The availability is read as bit flags. Each enum value whose bits overlap it gets
            // its own line, localized by the value's name, with AVAILABLE and UNKNOWN left out.
            foreach (Solrelix.ProcedureSceneAvailability element in enumElements)
            {
                if ((availability & element) > 0 && element != Solrelix.ProcedureSceneAvailability.AVAILABLE && element != Solrelix.ProcedureSceneAvailability.UNKNOWN)
                {
                    sb.Append("- ");
                    sb.Append(StringTable.GetInstance().GetLocalizedText(element.ToString()));
                    sb.Append("\n");
                }
            }

            // The order is description, blank line, the surgery block plus two line breaks when
            // there is one, the not-available heading, and then the reason lines.
            m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(treatment.AbbreviationLocID) + "\n\n" +
                (string.IsNullOrEmpty(surgeryNeeds.ToString()) ? string.Empty : surgeryNeeds + "\n\n") +
                StringTable.GetInstance().GetLocalizedText("TOOLTIP_NOT_AVAILABLE") + "\n" +
                sb;
        }

        m_discomfortLabel.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_DEPARTMENT_NEED_DISCOMFORT") + ":";
        m_discomfortText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(GetDiscomfortLocalizationID(treatment));

        // The icon index is shifted up by one before the lookup.
        m_treatmentIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(treatment.IconIndex + 1);

        // Main text with a preferred height under 30 gets a fixed layout: the tooltip is 120 high
        // and the main text is 25. Otherwise the main text box takes its preferred height and the
        // tooltip adds 100 to it, so 80 becomes 180.
        if (m_textMain.GetComponent<Text>().preferredHeight < 30)
        {
            RectTransform rectTransform1 = gameObject.GetComponent<RectTransform>();
            rectTransform1.sizeDelta = new Vector2(rectTransform1.sizeDelta.x, (120));
            RectTransform rectTransform2 = m_textMain.GetComponent<RectTransform>();
            rectTransform2.sizeDelta = new Vector2(rectTransform2.sizeDelta.x, 25);
        }
        else
        {
            RectTransform rectTransform1 = m_textMain.GetComponent<RectTransform>();
            rectTransform1.sizeDelta = new Vector2(rectTransform1.sizeDelta.x, m_textMain.GetComponent<Text>().preferredHeight);

            RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, (m_textMain.GetComponent<Text>().preferredHeight + 100));
        }

        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }

    /// <summary>
    /// Maps None, Low, Medium, High and Positive to their keys. Any other discomfort value throws
    /// ArgumentOutOfRangeException, so the initial value is overwritten on every path that returns.
    /// </summary>
    public string GetDiscomfortLocalizationID(GameDBTreatment treatment)
    {
        string discomfortLocataliazationID = "DESC_NONE";
        switch (treatment.DiscomfortLevel)
        {
            case SymptomHazard.None:
                discomfortLocataliazationID = "DESC_NONE";
                break;
            case SymptomHazard.Low:
                discomfortLocataliazationID = "HAZARD_LOW";
                break;
            case SymptomHazard.Medium:
                discomfortLocataliazationID = "HAZARD_MEDIUM";
                break;
            case SymptomHazard.High:
                discomfortLocataliazationID = "HAZARD_HIGH";
                break;
            case SymptomHazard.Positive:
                discomfortLocataliazationID = "HAZARD_POSITIVE";
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        return discomfortLocataliazationID;
    }

}
