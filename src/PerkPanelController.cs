/*
 * Builds a fixed row of perk icon slots once, then shows a perk set in them. Init must run before
 * FillPerks, because it creates the slot objects that FillPerks writes into. Init also tints the
 * hidden-perk icon. FillPerks puts each non-hidden perk into the next free slot, switches off the
 * slots left over, and writes the hidden-perk count as text such as "3x".
 */
using UnityEngine;
using UnityEngine.UI;

public class PerkPanelController : MonoBehaviour {
	public GameObject m_hiddenPerkText;
	public GameObject m_hiddenPerkIcon;
	public TextAlignment m_buttonAlignment;
	private GameObject[] m_perkPanels;

	private const int SLOTS   = 10;
	private const int ICON_SIZE = 30;

	
	public void Init() {
		m_perkPanels = new GameObject[SLOTS];

		for(int i=0; i<SLOTS; i++){
			GameObject perkObj = UIFactory.CreateIconWithTooltip(this.gameObject, ICON_SIZE);
			perkObj.transform.SetParent(this.gameObject.transform, false);
			perkObj.GetComponent<RectTransform>().pivot = new Vector2(0.0f,0.0f);
			perkObj.GetComponent<RectTransform>().position = new Vector3(0.0f,0.0f,0.0f);
			perkObj.GetComponent<RectTransform>().localScale = Vector3.one;
			// Slot i sits at x = -2 - 30*i, so slot 0 is at -2, slot 1 at -32 and slot 3 at -92.
			// With the pivot at the bottom-left, the row grows to the left.
			perkObj.GetComponent<RectTransform>().anchoredPosition = new Vector2(-2-ICON_SIZE*i, -30);
			perkObj.SetActive(true);
			m_perkPanels[i] = perkObj;
		}

		Image panelImage =  m_hiddenPerkIcon.GetComponent<Image>();
		if(panelImage != null) {
			panelImage.color = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
		}
	}

	public void FillPerks(Solrelix.PerkSet perkSet) {
		// iterator counts the slots filled so far, separately from i. A hidden perk uses no slot:
		// if perk 0 is hidden, perks 1 and 2 land in slots 0 and 1. The set must hold no more than
		// SLOTS non-hidden perks.
		int iterator = 0;
		for (int i = 0; i < perkSet.m_perks.Count; ++i) {
			if (!perkSet.m_perks[i].m_hidden) {
				Image spriteImage 	 = m_perkPanels[iterator].GetComponentInChildren<Image>();
				if(spriteImage != null) {
					spriteImage.sprite = IconManager.Instance.GetIcon(perkSet.m_perks[i].m_perk.Entry.IconIndex);
					spriteImage.color  = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
				}
				m_perkPanels[iterator].SetActive(true);
				
				// The tooltip text is refreshed only while the hover delay on this slot says the
				// tooltip should show.
				if(m_perkPanels [iterator].GetComponentInChildren<HoverTooltipDelay> ().ShouldShowToolTip()) {
					TooltipManager.Instance.GetTooltipComponent<TooltipPerks> ().UpdateData (
						StringTable.GetInstance ().GetLocalizedText (perkSet.m_perks[i].m_perk.Entry),
						StringTable.GetInstance ().GetLocalizedText (perkSet.m_perks[i].m_perk.Entry.AbbreviationLocID.ToString()),
						perkSet.m_perks[i].m_perk.Entry.IconIndex,
						TextAnchor.UpperLeft
					);
				}
				iterator++;
			}
		}

		// Switching off every slot from iterator onward hides slots that an earlier, larger set
		// had filled.
		for(int i = iterator; i < 10; ++i){
			m_perkPanels [i].SetActive (false);
		}

		if(m_hiddenPerkText != null){
			int count = perkSet.GetHiddenPerkCount ();
			m_hiddenPerkText.GetComponent<Text> ().text = count + "x";
		}
	}
}
