/*
 * Pops up a row of portrait buttons for the staff of one department and reports the picked
 * character through a delegate. Staff are filtered by character type and, when a room is set, by
 * the skill that room requires. OnEnable builds the buttons and registers the popup as blocking
 * map input, and OnDisable unregisters it, so every path that closes the popup with
 * SetActive(false) also ends the blocking. Update adds a trailing button that opens a full
 * employees table; a row picked there comes back through OnRowSelected, which maps it to the same
 * kind of index the portrait buttons send.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using GLib;
using Solrelix;

public class SelectCharacterFloatingController : MonoBehaviour, TableSelectionListener {


	public DisplayedCharacterType m_characterType;
	public EntityIDPointer<Room> m_room;
	public GameObject m_prefabPortraitButton;
	public GameObject m_prefabIconButton;
	private List<GameObject> m_selectCharacterButtons;
	/// <summary>
	/// Parallel to m_selectCharacterButtons: entry k is the character shown on button k, which
	/// Update uses to fill the hover tooltip.
	/// </summary>
	private List<EntityIDPointer<Entity>> m_charactersPointers;
	public EntityIDPointer<Department> m_department;

	private GameObject m_openCharacterListButton;

	public const int OFFSET_LEFT = 16;
	public const int OFFSET_TOP = 22;
	public const int HEIGHT = 120;

	public delegate void SelectCharacterDelegate( int value );
	private SelectCharacterDelegate m_delegateOnClicked;

	public GameObject m_table;

	/// <summary>
	/// Offsets added to the popup's anchored position in CreateButtons.
	/// </summary>
	public int positionX = 64;
	public int positionY = -256;


	// Use this for initialization
	public void Awake () {
		m_selectCharacterButtons = new List<GameObject>();
		m_charactersPointers = new List<EntityIDPointer<Entity>>();
	}

	public void OnEnable(){
		CreateButtons();
		MapEditorUIController.Instance.m_panelsBlockingInput.Add(this.gameObject);
	}
	public void OnDisable(){
		MapEditorUIController.Instance.m_panelsBlockingInput.Remove (this.gameObject);
	}

	public void Update()
	{
		if( m_selectCharacterButtons.Count > 0 )
		{

			if( m_openCharacterListButton == null )
			{
				// Created lazily once the first portrait exists and kept across rebuilds, since
				// CreateButtons destroys only the portrait buttons.
				m_openCharacterListButton 
					= Instantiate(m_prefabIconButton, new Vector3(0,0,0), Quaternion.identity) as GameObject;
				m_openCharacterListButton.transform.SetParent(this.gameObject.transform, false);
				m_openCharacterListButton.GetComponent<RectTransform> ().pivot = new Vector2(0f, 0f);
				m_openCharacterListButton.GetComponent<RectTransform>().position = new Vector3(0,0,0);
				m_openCharacterListButton.GetComponent<RectTransform>().sizeDelta = new Vector2(60,60);
				m_openCharacterListButton.GetComponentInChildren<Image>().sprite = IconManager.Instance.GetIcon( IconManager.ICON_THREE_DOTS_VERTICAL );
				if( m_openCharacterListButton.GetComponent<Button>() != null  )
				{
					m_openCharacterListButton.GetComponent<Button>().onClick.AddListener(OnButtonCharacterListClicked);
				}
				
			}
			// Placed one slot after the last portrait: with 3 portraits x is 8 + 64 * 3 = 200.
			m_openCharacterListButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(8 + 64 * m_selectCharacterButtons.Count, -OFFSET_TOP);

			int index = 0;
			foreach( GameObject button in m_selectCharacterButtons )
			{
				// Every hovered button pushes its character into the shared staff tooltip; the
				// index walks the two parallel lists together.
				if( button.GetComponent < HoverTooltipDelay > ().ShouldShowToolTip () ) 
				{
					TooltipManager.Instance.GetTooltipComponent<TooltipStaff>().UpdateData( m_charactersPointers[index].GetEntity() );
				}
				index++;
			}
		}

		Vector2 relPos = Input.mousePosition; 
		// Any left click outside the popup's rectangle closes it, which also runs OnDisable.
		if( Input.GetMouseButtonDown( 0 ) && !RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(),relPos ) )
		{
			this.gameObject.SetActive (false);
		}
		
	}

	public void SetOnClickedDelegate( SelectCharacterDelegate selectCharacterDelegate )
	{ 
		m_delegateOnClicked = selectCharacterDelegate;
	}

	private void OnButtonCharacterListClicked()
	{
		// Hands the choice over to the employees table. The table is made to report back to this
		// controller, shows the explicit department when one is set, and is filtered to the same
		// character type before the popup hides itself.
		m_table.SetActive (true);

		m_table.GetComponent<TableController>().SetTableSelectionListener (this );

		if (m_department != (Department)null) 
		{
			m_table.GetComponent<EmployeesTable>().m_currentDepartment = m_department.GetEntity();
		}
		m_table.GetComponent<EmployeesTable>().SwitchFilter( m_characterType );

		this.gameObject.SetActive (false);
	}

	public void CreateButtons()
	{
		Department dep;

		// The explicit department wins; otherwise the hospital's active department is used.
		if( m_department != (Department)null )
		{
			dep = m_department.GetEntity();
		}
		else
		{
			dep = Hospital.Instance.m_activeDepartment.GetEntity ();
		}
		
		// numChars only sizes the popup. It counts every member of the selected staff lists before
		// any skill filter, while the clinic and hospitalization doctor modes add to it inside
		// their loop, and only for doctors that pass.
		int numChars = 0;
		
		if( m_characterType == DisplayedCharacterType.DOCTOR 
		   || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES
		   || m_characterType == DisplayedCharacterType.DOCTORS_NURSES
		   )
		{
			numChars += dep.m_departmentPersistentData.m_doctors.Count;
		}
		
		if( m_characterType == DisplayedCharacterType.NURSE 
		   || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES
		   || m_characterType == DisplayedCharacterType.DOCTORS_NURSES
		   )
		{
			numChars += dep.m_departmentPersistentData.m_nurses.Count;
		}
		
		if( m_characterType == DisplayedCharacterType.LAB_SPECIALIST || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
		{
			numChars += dep.m_departmentPersistentData.m_labSpecialists.Count;
		}
		
		if( m_characterType == DisplayedCharacterType.JANITOR || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
		{
			numChars += dep.m_departmentPersistentData.m_civilianEmployees.Count;
		}
		
		foreach (GameObject button in m_selectCharacterButtons) {
			
			DestroyImmediate(button);
			
		}
		
		// Both lists are cleared together so that button k and pointer k keep referring to the
		// same character.
		m_selectCharacterButtons.Clear ();
		m_charactersPointers.Clear ();

		// totalNumChars is the slot of the next shown button across all categories, so doctors
		// fill the first slots, then nurses, lab specialists and civilian employees.
		int totalNumChars = 0;

		if( m_characterType == DisplayedCharacterType.DOCTOR 
		   || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES
		   || m_characterType == DisplayedCharacterType.DOCTORS_NURSES
		   )
		{ 
			for (int i = 0; i < dep.m_departmentPersistentData.m_doctors.Count; i++) 
			{
				Entity character = dep.m_departmentPersistentData.m_doctors[i].GetEntity();

				// skip selection filter
				if( m_room != (Room)null && 
				   m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && 
					!character.GetComponent<EmployeeComponent>().HasSkill( m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry ) )
					continue;

				// A character reaches here only if no room is set, the room type requires no
				// skill, or the character has that skill; the same test repeats for each category
				// below. The click will report i, the position in the doctors list, while
				// totalNumChars only decides where the button is drawn.
				CreateCharacterSelectionButton( i, totalNumChars, character);
				
				
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<RawImage>().texture 
					= PortraitManager.Instance.GetSlot( character ).GetTexture();
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<Text>().text 
				= character.GetComponent <CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
				
				// Buttons are created inactive and shown only after the portrait texture and full
				// name are filled in.
				m_selectCharacterButtons[totalNumChars].SetActive(true);
				totalNumChars++;
			}
		}
		if( m_characterType == DisplayedCharacterType.DOCTOR_CLINIC || m_characterType == DisplayedCharacterType.DOCTOR_HOSPITALIZATION  )
		{ 
			for (int i = 0; i < dep.m_departmentPersistentData.m_doctors.Count; i++) 
			{
				Entity character = dep.m_departmentPersistentData.m_doctors[i].GetEntity();

				bool acceptOutpatients = m_characterType == DisplayedCharacterType.DOCTOR_CLINIC;

				GameDBRoomType roomType = character.GetComponent<EmployeeComponent>().GetHomeRoomType();
				// Clinic mode keeps doctors whose home room type accepts outpatients, and
				// hospitalization mode keeps those whose home room type does not; a doctor with no
				// home room type appears in neither.
				if( roomType == null || roomType.AcceptsOutpatients != acceptOutpatients ) 
					continue;

				CreateCharacterSelectionButton( i, totalNumChars, character);
				
				
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<RawImage>().texture 
				= PortraitManager.Instance.GetSlot( character ).GetTexture();
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<Text>().text 
				= character.GetComponent <CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
				
				m_selectCharacterButtons[totalNumChars].SetActive(true);
				// These modes are not counted in the first pass, so the width count grows here,
				// once per shown doctor.
				numChars++;
				totalNumChars++;
			}
		}
		
		if( m_characterType == DisplayedCharacterType.NURSE 
		   || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES
		   || m_characterType == DisplayedCharacterType.DOCTORS_NURSES
		   )
		{
			for (int i = 0; i < dep.m_departmentPersistentData.m_nurses.Count; i++) 
			{
				Entity character = dep.m_departmentPersistentData.m_nurses[i].GetEntity();

				// skip selection filter
				if( m_room != (Room)null && 
					m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && 
					!character.GetComponent<EmployeeComponent>().HasSkill( m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry ) )
					continue;

				CreateCharacterSelectionButton( i, totalNumChars, character);
				
				
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<RawImage>().texture 
					= PortraitManager.Instance.GetSlot( character ).GetTexture();
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<Text>().text 
					= character.GetComponent <CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
				
				m_selectCharacterButtons[totalNumChars].SetActive(true);
				totalNumChars++;
			}
		}
		
		if( m_characterType == DisplayedCharacterType.LAB_SPECIALIST 
		   || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES )
		{
			for (int i = 0; i < dep.m_departmentPersistentData.m_labSpecialists.Count; i++) 
			{
				Entity character = dep.m_departmentPersistentData.m_labSpecialists[i].GetEntity();

				// skip selection filter
				if( m_room != (Room)null && 
					m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && 
					!character.GetComponent<EmployeeComponent>().HasSkill( m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry ) )
					continue;

				CreateCharacterSelectionButton( i, totalNumChars, character);
				
				
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<RawImage>().texture 
					= PortraitManager.Instance.GetSlot( character ).GetTexture();
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<Text>().text 
					= character.GetComponent <CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
				
				m_selectCharacterButtons[totalNumChars].SetActive(true);
				totalNumChars++;
				
			}
		}
		
		if( m_characterType == DisplayedCharacterType.JANITOR 
		   || m_characterType == DisplayedCharacterType.ALL_EMPLOYEES)
		{
			for (int i = 0; i < dep.m_departmentPersistentData.m_civilianEmployees.Count; i++) 
			{
				Entity character = dep.m_departmentPersistentData.m_civilianEmployees[i].GetEntity();

				// skip selection filter
				if( m_room != (Room)null && 
					m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill != null && 
					!character.GetComponent<EmployeeComponent>().HasSkill( m_room.GetEntity().m_roomPersistentData.m_roomType.Entry.RequiredSkill.Entry ) )
					continue;

				CreateCharacterSelectionButton( i, totalNumChars, character);
				
				
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<RawImage>().texture
					= PortraitManager.Instance.GetSlot( character ).GetTexture();
				m_selectCharacterButtons[totalNumChars].GetComponentInChildren<Text>().text 
				= character.GetComponent <CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();
				
				m_selectCharacterButtons[totalNumChars].SetActive(true);
				totalNumChars++;
			}
		}

		

		// Each counted character gets one 64-unit slot, plus one slot for the table button. With 3
		// doctors and 2 nurses in DOCTORS_NURSES the width is 6 * 64 = 384, and with the default
		// positionX the centre sits at 192 + 64 = 256.
		this.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2((numChars + 1) * 64, 120);
		this.gameObject.GetComponent<RectTransform>().anchoredPosition = 
			new Vector2(this.gameObject.GetComponent<RectTransform>().sizeDelta.x * 0.5f + positionX, positionY );

	}

	private void CreateCharacterSelectionButton( int index, int positionIndex, Entity character )
	{
		
		GameObject characterButton = Instantiate(m_prefabPortraitButton, new Vector3(0,0,0), Quaternion.identity) as GameObject;
		characterButton.transform.SetParent(this.gameObject.transform, false);
		characterButton.GetComponent<RectTransform> ().pivot = new Vector2 (0f, 0f);
		characterButton.GetComponent<RectTransform>().position = new Vector3(0,0,0);
		
		// With OFFSET_LEFT 16 and 64 units per slot, positionIndex 2 lands at x 144, and every
		// button sits at y -22.
		characterButton.GetComponent<RectTransform>().anchoredPosition = new Vector2(OFFSET_LEFT + 64 * (positionIndex), -OFFSET_TOP);
		// The closure captures index, so each button reports the index of its own character in
		// that category's staff list.
		characterButton.GetComponent<Button>().onClick.AddListener(delegate() {	OnSelectCharacter(index); });
		characterButton.SetActive(false);
		
		// A character with an assigned work desk gets no extra icon. Everyone else, including
		// characters without an EmployeeComponent, gets icon 8 with the workspace tooltip key.
		if( character.GetComponent<EmployeeComponent>() != null && 
			character.GetComponent<EmployeeComponent>().m_state.m_workDesk != (TileObject)null )
		{
			characterButton.GetComponentInChildren<PortraitPanelController>().HideExtraInfoIcon();
		}
		else
		{
			characterButton.GetComponentInChildren<PortraitPanelController>().SetExtraInfoIcon( 8, "TOOLTIP_CHARACTER_HAS_WORKSPACE" );
		}
		
		m_selectCharacterButtons.Add(characterButton);
		m_charactersPointers.Add (character);

		characterButton.AddComponent<HoverTooltipDelay>();
	}


	/// <summary>
	/// Translates a table row into the index OnSelectCharacter expects. For clinic and
	/// hospitalization doctors, the row is treated as counting only doctors that pass the same
	/// home-room filter as CreateButtons, so the loop repeats that filter to find the doctors-list
	/// index. For example, with doctors A (clinic), B (no home room) and C (clinic) in
	/// DOCTOR_CLINIC mode, row 1 is C and index 2 is reported. If no doctor matches the row,
	/// nothing is reported.
	/// </summary>
	public void OnRowSelected( int index )
	{
		Department dep;
		
		if( m_department != (Department)null )
		{
			dep = m_department.GetEntity();
		}
		else
		{
			dep = Hospital.Instance.m_activeDepartment.GetEntity ();
		}

		if( m_characterType == DisplayedCharacterType.DOCTOR_CLINIC || m_characterType == DisplayedCharacterType.DOCTOR_HOSPITALIZATION )
		{ 
			int actualIndex = 0;

			for (int i = 0; i < dep.m_departmentPersistentData.m_doctors.Count; i++) 
			{
				Entity character = dep.m_departmentPersistentData.m_doctors[i].GetEntity();
				
				bool acceptOutpatients = m_characterType == DisplayedCharacterType.DOCTOR_CLINIC;
				
				GameDBRoomType roomType = character.GetComponent<EmployeeComponent>().GetHomeRoomType();
				if( roomType == null || roomType.AcceptsOutpatients != acceptOutpatients ) 
					continue;

				if( actualIndex == index )
				{
					OnSelectCharacter( i );
				}
				actualIndex++;
			}
		}
		else
		{
			// Other types pass the row index through unchanged.
			OnSelectCharacter( index );
		}

	}

	private void OnSelectCharacter( int index )
	{
		// With no delegate set, the click only closes the popup.
		if( m_delegateOnClicked != null )
		{
			m_delegateOnClicked(index);
		}
		this.gameObject.SetActive (false);
	}
}
