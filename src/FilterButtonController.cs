/*
 * A building-mode filter button. On click it highlights its own background in the parent's
 * ButtonGroupPanelController, if there is one. It then applies m_filter as an object type filter
 * or as a prefab subcategory.
 */
using UnityEngine;

public class FilterButtonController : MonoBehaviour 
{
	public string m_filter;
	public BuildingModeItemType m_filterType;
	public GameObject m_background;

	private void Start() {
		GetComponent<IconButtonController>().SetOnClickedDelegate(delegate() {
			ButtonGroupPanelController buttonGroup = gameObject.transform.parent.gameObject.GetComponent<ButtonGroupPanelController>();
			if(buttonGroup != null) {
				if(m_background != null) {
					buttonGroup.SetSelectedObject(m_background);
				}
			}

			// Both cases reset the room to validate first. Any other filter type only changes the
			// highlight.
			switch(m_filterType) {
			    case BuildingModeItemType.OBJECT:{
			        MapEditorUIController.Instance.ResetRoomToValidate();
			        string[] itemTypeFilterList = { m_filter };
			        MapEditorUIController.Instance.SetObjectFilter(itemTypeFilterList);
			    }
			        break;
			    case BuildingModeItemType.PREFAB:{
			        MapEditorUIController.Instance.ResetRoomToValidate();
			        BuildingPanelController.Instance.SwitchMainCategory(BuildingModeCategories.PREFAB_CATEGORY, m_filter);
			    }
			        break;
			}
		});
	}
}
