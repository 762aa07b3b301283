/*
 * Shows one skill as an icon, a localized name and a progress gauge. Levels 1 to 5 map linearly to
 * 0 to 100 percent; for example, level 3 gives 100 * 2 / 4 = 50.
 */
using UnityEngine;
using Solrelix;
using UnityEngine.UI;

public class SkillLevelSegmentController : MonoBehaviour {

	//-------------------------------------------------------------------------
	public GameObject m_icon;
	public GameObject m_nameText;
	public GameObject m_levelProgressGauge;

	public void UpdateData(Skill skill)
	{
		int percentage = (int)(100.0f * ((skill.m_level)-1.0f) / 4.0f);
		m_icon.GetComponent<Image>().sprite = IconManager.Instance.GetIcon(skill.m_gameDBSkill.Entry.IconIndex+1);
		m_nameText.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(skill.m_gameDBSkill.Entry);
		m_levelProgressGauge.GetComponentInChildren<GaugeController>().SetValues(percentage, 100, percentage + "%");
	}
}
