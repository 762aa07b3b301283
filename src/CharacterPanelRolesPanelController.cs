/*
 * Shows an employee's roles as checkbox items in one static segment and toggles roles on click.
 * UpdateData walks every GameDBEmployeeRole in database order, taking only roles the employee has
 * an occupation for. It rebuilds the layout and listeners only when the employee or role count
 * changes, and refreshes icons and hover scale on every call. Init does nothing.
 */
using Ionicon;
using UnityEngine;
using UnityEngine.UI;

using Solrelix;

// Display all roles.
public class CharacterPanelRolesPanelController : MonoBehaviour {
	
	// -----------------------------------------------------------------------

	// Variables (Set in Editor) -------------------------------------------
	
	public GameObject m_rolesSegmentStatic;
	
	// Variables (Internal) ------------------------------------------------
	private GLib.EntityIDPointer<GLib.Entity> m_employee;
	/// <summary>
	/// Starting at -1 means the first UpdateData call always builds the layout.
	/// </summary>
	private int m_roleCount = -1;
	
	// -----------------------------------------------------------------------

	// Methods -------------------------------------------------------------
	
	public void Init() {
		
	}

	/// <summary>
	/// Both passes advance segIndex only for roles passing HasOccupationForRole, so a role gets the
	/// same segment index in the listener pass and the display pass.
	/// </summary>
	public void UpdateData(GLib.Entity employee) {
		EmployeeComponent employeeComponent = employee.GetComponent<EmployeeComponent>();
		var roleCount = employeeComponent.GetRoleCount();
        int segIndex = 0;
		if (roleCount != m_roleCount ||
			m_employee != employee)
		{
			// create layout
			m_rolesSegmentStatic.GetComponent<SegmentController>().SetLayout(roleCount, 2);
			
			// implement roles list
			foreach (var employeeRolePointerCopy in Database.Instance.GetEntries<GameDBEmployeeRole>()) {
				if (employeeComponent.HasOccupationForRole(employeeRolePointerCopy)) {
					// Listeners go only to roles that are not always checked and whose skill needs
					// are met, either with no skills required or with any required skill present.
					// Every occupation role still takes a segment slot.
					if (employeeRolePointerCopy.AlwaysChecked == false) {
                        if (employeeRolePointerCopy.RequiredSkills == null || employeeComponent.HasAnySkill(employeeRolePointerCopy.RequiredSkills))
                        {
                            var button = m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Button>(segIndex);
                            button.onClick.AddListener(delegate
                            {
                                if (employeeRolePointerCopy.AlwaysChecked == false)
                                {
                                    // Skills are re-checked at click time against the currently
                                    // tracked employee. The workspace test uses the component
                                    // captured when the listener was added.
                                    if (employeeRolePointerCopy.RequiredSkills == null || m_employee.GetEntity().GetComponent<EmployeeComponent>().HasAnySkill(employeeRolePointerCopy.RequiredSkills))
                                    {
                                        if (employeeComponent.HasWorkspaceForRole(employeeRolePointerCopy))
                                        {
                                            // toggle role
                                            m_employee.GetEntity().GetComponent<EmployeeComponent>()
                                                .SetAllowedRole(employeeRolePointerCopy.FlagBit,
                                                    !m_employee.GetEntity().GetComponent<EmployeeComponent>()
                                                        .HasRole(employeeRolePointerCopy));
                                            // After a role toggle, the employee's department is
                                            // validated.
                                            m_employee.GetEntity().GetComponent<Behavior>().GetDepartment().Validate();
                                        }
                                    }
                                }
                            });
                        }
					}
					segIndex++;
				}
			}
		}

		// update data
		segIndex = 0;
		foreach (var employeeRolePointerCopy in Database.Instance.GetEntries<GameDBEmployeeRole>()) {
			if (employeeComponent.HasOccupationForRole(employeeRolePointerCopy)) {
				// The operator && binds tighter than ||, so a role is locked when a required skill
				// is missing or when there is no workspace for it. Always-checked roles show
				// Checkmark_Round. Locked roles show Checkmark_Round or Close_Round depending on
				// HasRole. Other roles show a filled or outlined circled checkmark.
				if (employeeRolePointerCopy.AlwaysChecked == true) {
					// always checked role (special case)
					m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segIndex, (int) Default_Ionicon.Checkmark_Round, SegmentItemInteractivity.CHECKBOX, StringTable.GetInstance().GetLocalizedText(employeeRolePointerCopy), Color.white);
				} else if (employeeRolePointerCopy.RequiredSkills != null && employeeComponent.HasAnySkill(employeeRolePointerCopy.RequiredSkills) == false
					|| !employeeComponent.HasWorkspaceForRole(employeeRolePointerCopy)) {
					// locked role, does not have required skillset
					m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segIndex, employeeComponent.HasRole(employeeRolePointerCopy) ? (int) Default_Ionicon.Checkmark_Round : (int) Default_Ionicon.Close_Round, SegmentItemInteractivity.CHECKBOX, StringTable.GetInstance().GetLocalizedText(employeeRolePointerCopy), Color.white);
				} else {
					// collect role check state
					m_rolesSegmentStatic.GetComponent<SegmentController>().SetItem(segIndex, employeeComponent.HasRole(employeeRolePointerCopy) ? (int) Default_Ionicon.Checkmark_Circled : (int) Default_Ionicon.Checkmark_Circled_Outline, SegmentItemInteractivity.CHECKBOX, StringTable.GetInstance().GetLocalizedText(employeeRolePointerCopy), Color.white);
				}
				
				// tooltip scale
				var hoverTooltip = m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<HoverTooltipDelay>(segIndex);
				// A hovered role icon is scaled up to 110 %, and any other icon is reset to 100 %.
				if (hoverTooltip.IsMouseOver()) {
					m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Image>(segIndex).gameObject.transform.localScale = new Vector3(1.1f, 1.1f, 1f);
				} else {
					m_rolesSegmentStatic.GetComponent<SegmentController>().GetItemComponent<Image>(segIndex).gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				}
				segIndex++;
			}
		}
		// The employee and count are saved after both passes, so the next call compares against
		// this call's values.
		m_employee = employee;
		m_roleCount = roleCount;
	}
	
	// -----------------------------------------------------------------------
}
