/*
 * Fills a diagnosis tooltip with the localized name, department name and icon, a supplied
 * probability string, the insurance payment scaled by a coverage percentage, and the main
 * symptom's first treatment. It then grows the body text box and the panel to fit before placing
 * the panel at the mouse.
 */
using UnityEngine;
using UnityEngine.UI;

public class TooltipDiagnosis : TooltipBase
{
    public GameObject m_textHeading;
    public GameObject m_textMain;
    public GameObject m_textDepartementName;
    public GameObject m_textProbability;
    public GameObject m_textCost;
    public GameObject m_costSign;
    public GameObject m_texTreatementName;
    public GameObject m_diagnosisIcon;
    public GameObject m_departementsIcon;
    public GameObject m_insuranceIcon;
    public GameObject m_treatementIcon;
    

    public void UpdateData(GameDBMedicalCondition diagnosis, string textProbability, int insuranceIconIndex, int insuranceCoverPercentage)
    {
        m_textHeading.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis);
        UIManager.UpdateFont(m_textHeading);
        // Department, diagnosis and insurance icons are looked up with offsets of +1, +1 and +3 on
        // their stored indices, while the treatment icon index is used directly.
        m_departementsIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.DepartmentRef.Entry.IconID+1);
        m_textDepartementName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis.DepartmentRef.Entry);
        m_textProbability.GetComponent<Text>().text = textProbability;
        // The payment is scaled in float and truncated by the int cast: 350 at 75 percent gives
        // 262.5, shown as 262.
        m_textCost.GetComponent<Text>().text = ((int)(diagnosis.InsurancePayment * insuranceCoverPercentage / 100f)).ToString();
        m_costSign.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText("TOOLTIP_HOSPITAL_INSURANCE_PAYMENT");
        // The treatment name and icon both come from the first entry of the main symptom's
        // Treatments.
        m_texTreatementName.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis.GetMainSymptom().Treatments[0].Entry);
        m_textMain.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(diagnosis.AbbreviationLocID);
        m_diagnosisIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.IconIndex+1);
        m_insuranceIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(insuranceIconIndex + 3);
        m_treatementIcon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(diagnosis.GetMainSymptom().Treatments[0].Entry.IconIndex);
        // Short bodies (under 30) get a fixed 25-high box and a 210-high panel, which equals 25
        // plus the 185 used below; longer ones size the box to the text, so 60 gives a 245-high
        // panel.
        if (m_textMain.GetComponent<Text>().preferredHeight < 30)
        {
            m_textMain.GetComponent<RectTransform>().sizeDelta = new Vector2(
                m_textMain.GetComponent<RectTransform>().sizeDelta.x,
                25
            );
            RectTransform tooltipRectTransform = gameObject.GetComponent<RectTransform>();
            tooltipRectTransform.sizeDelta = new Vector2(
                tooltipRectTransform.sizeDelta.x,
                210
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
                m_textMain.GetComponent<Text>().preferredHeight + 185
            );
        }

        // Size is set first because SetPositionToMouse clamps using the panel's height.
        SetPositionToMouse();

        KeepActive();
        GetComponent<RectTransform>().SetSiblingIndex(transform.parent.childCount - 1);
    }
}
