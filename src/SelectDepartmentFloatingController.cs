/*
 * Pops up a row of icon buttons, one per hospital department in list order, plus a trailing button
 * that opens a department table. OnEnable rebuilds the department buttons from
 * Hospital.Instance.m_departments. Update lazily creates the trailing button, routes hover
 * tooltips and closes the popup on any click outside it. A department click is passed to the
 * listener as its index, and the listener's boolean answer decides whether the popup closes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Solrelix;

public class SelectDepartmentFloatingController : MonoBehaviour {

	public GameObject m_prefabButton;
	private List<GameObject> m_selectDepartmentButtons;

	/// <summary>
	/// Created once in Update and never destroyed by CreateButtons, which rebuilds only the
	/// department buttons.
	/// </summary>
	private GameObject m_openDepartmentTableButton;
	public GameObject m_departmentTable;

	public const int HEIGHT = 62;
	public const int OFFSET_VERTICAL = 19;
	public const int SPACING = 36;
	public const int LEFT_BORDER = 10;

	private SelectDepartmentListener m_listener;

	public int positionX = 40;
	public int positionY = -80;

	// Use this for initialization
	public void Awake () {
		m_selectDepartmentButtons = new List<GameObject>();
	}

	public void OnEnable()
	{
		CreateButtons();
	}

	public void Update()
	{
		if( m_selectDepartmentButtons.Count > 0 )
		{

			if( m_openDepartmentTableButton == null )
			{
				m_openDepartmentTableButton 
					= Instantiate(m_prefabButton, new Vector3(0,0,0), Quaternion.identity) as GameObject;
				m_openDepartmentTableButton.transform.SetParent(this.gameObject.transform, false);
				m_openDepartmentTableButton.GetComponent<RectTransform> ().pivot = new Vector2(0f, 0f);
				m_openDepartmentTableButton.GetComponent<RectTransform>().position = new Vector3(0,0,0);
				m_openDepartmentTableButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon( IconManager.ICON_THREE_DOTS_VERTICAL );
				m_openDepartmentTableButton.GetComponent<Button>().onClick.AddListener(OnButtonDepartmentListClicked);
				m_openDepartmentTableButton.AddComponent<HoverTooltipDelay>();		
			}
			// Sits one SPACING step after the last department: with 4 departments x is 10 + 36 * 4
			// = 154.
			m_openDepartmentTableButton.GetComponent<RectTransform>().anchoredPosition = new Vector2( LEFT_BORDER + SPACING * m_selectDepartmentButtons.Count, - OFFSET_VERTICAL );

			if( m_openDepartmentTableButton.GetComponent<HoverTooltipDelay>().ShouldShowToolTip () ) 
			{
				TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText( "TOOLTIP_DEPARTMENT_OPEN_OVERVIEW" );
			}

			// Indexes the buttons by department position, so it relies on the department count
			// matching the buttons CreateButtons built when the popup was last enabled.
			for( int i = 0; i < Hospital.Instance.m_departments.Count; i++ )
			{
				if( m_selectDepartmentButtons[i].GetComponent<HoverTooltipDelay>().ShouldShowToolTip () ) 
				{
					TooltipManager.Instance.GetTooltipComponent<TooltipText>().SetText( Hospital.Instance.m_departments[i].m_departmentPersistentData.m_departmentType.Entry.DatabaseID.ToString() );
				}
			}
		}

		Vector2 relPos = Input.mousePosition; 
		if( Input.GetMouseButtonDown( 0 ) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(),relPos ) )
		{
			this.gameObject.SetActive (false);
		}
		
	}

	public void SetListener( SelectDepartmentListener listener )
	{ 
		m_listener = listener;
	}

	private void OnButtonDepartmentListClicked()
	{
		// Only opens the table; unlike a department click, it leaves the popup open.
		m_departmentTable.SetActive (true);
	}

	public void CreateButtons()
	{

		// The width leaves room for every department plus the table button. With 4 departments it
		// is 5 * 36 + 19 = 199, and the anchored x becomes 40 + 99.5 = 139.5 with the default
		// positionX.
		Vector2 size = new Vector2( ( Hospital.Instance.m_departments.Count + 1 ) * SPACING + OFFSET_VERTICAL, HEIGHT );
		this.gameObject.GetComponent<RectTransform>().sizeDelta = size;
		this.gameObject.GetComponent<RectTransform>().anchoredPosition = 
			new Vector2( positionX + size.x / 2, positionY );

		foreach( GameObject button in m_selectDepartmentButtons )
		{
			DestroyImmediate( button );
		}
		
		m_selectDepartmentButtons.Clear ();

		for( int index = 0; index < Hospital.Instance.m_departments.Count; index++ ) {
			
			CreateDepartmentSelectionButton( index);

			// A department that accepts neither outpatients nor inpatients uses the icon 3 IDs
			// after its type's IconID.
			m_selectDepartmentButtons[index].GetComponentInChildren<Image>().sprite = 
				IconManager.Instance.GetIcon( Hospital.Instance.m_departments[index].GetDepartmentType().IconID + 
				            		( 
				              Hospital.Instance.m_departments[index].AcceptsOutpatients() || Hospital.Instance.m_departments[index].AcceptsInpatients() ? 0 : 3) ); 
			m_selectDepartmentButtons[index].SetActive(true);	
			m_selectDepartmentButtons[index].AddComponent<HoverTooltipDelay>();
		}

	}
	
	private void CreateDepartmentSelectionButton( int index )
	{
		
		GameObject departmentButton = Instantiate(m_prefabButton, new Vector3(0,0,0), Quaternion.identity) as GameObject;
		departmentButton.transform.SetParent(this.gameObject.transform, false);
		departmentButton.GetComponent<RectTransform> ().pivot = new Vector2 (0f, 0f);
		departmentButton.GetComponent<RectTransform>().position = new Vector3(0,0,0);		
		departmentButton.GetComponent<RectTransform>().anchoredPosition = new Vector2( LEFT_BORDER + SPACING * index, - OFFSET_VERTICAL );
		// The closure captures index, which is also the department's position in
		// Hospital.Instance.m_departments.
		departmentButton.GetComponent<Button>().onClick.AddListener(delegate() {	OnSelectDepartment(index); });
		departmentButton.SetActive(false);
		
		
		m_selectDepartmentButtons.Add(departmentButton);
	}

	private void OnSelectDepartment(int index)
	{
		// The listener returns whether the selection was accepted, and only then does the popup
		// close. With no listener, every click closes it.
		if( m_listener != null )
		{
			if( m_listener.OnDepartmentSelected(index ) )
			{
				this.gameObject.SetActive (false);
			}
				
		}
		else
		{
			this.gameObject.SetActive (false);
		}
	}

}
