/*
 * A button that makes the hospital's active department the map's department of the database type
 * m_departmentID, then refreshes the prefab building buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class DepartmentSwitcher : MonoBehaviour
{
	public string m_departmentID;

	private void Start() {
		GetComponent<Button>().onClick.AddListener(delegate()
		{
		    Solrelix.Department department = Solrelix.MapScriptInterface.Instance.GetDepartmentOfType(Database.Instance.GetEntry<GameDBDepartment>(m_departmentID));
		    // Does nothing when the map has no department of that type.
		    if (department != null) {
		        Solrelix.Hospital.Instance.m_activeDepartment = department;
		        MapEditorUIController.Instance.UpdatePrefabButtons(BuildingModeCategories.PREFAB_CATEGORY);
		    }
		});
	}
}
