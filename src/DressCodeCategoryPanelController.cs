/*
 * Drives one dress-code row, made of color buttons built from the COLOR_SET_DRESS_CODES database
 * entry, a text label and a swatch image. Clicking a button converts that color to HSV and stores
 * it in the active department's dress code map under this panel's category. The click then
 * recolors the default clothes of the staff group that matches the category. Update repaints the
 * swatch every frame from that map, converting the stored HSV back to RGB, so the swatch follows
 * whichever department is active. Buttons do nothing until Start has attached their handlers.
 */
using UnityEngine;
using Solrelix;
using GLib;
using System.Collections.Generic;
using UnityEngine.UI;

public class DressCodeCategoryPanelController : MonoBehaviour
{
	/// <summary>
	/// Chooses both the dress code entry this panel reads and writes and the staff group that a
	/// click recolors.
	/// </summary>
	public DressCodeCategories m_dressCodeCategory;
    public EntityIDPointer<Department> m_department;

    private bool m_initialized = false;
    /// <summary>
    /// Must hold at least as many buttons as the color set has colors, because Start indexes it
    /// once per color; any buttons past that count get no handler and no color.
    /// </summary>
    public List<GameObject> m_colorButtons;
    public GameObject m_text;
    public GameObject m_image;

    public void Start()
    {
        if (m_initialized == false)
        {
            m_initialized = true;
        }

        // Pairs the n-th database color with the n-th button.
        int index = 0;
        GameDBColorSet db = Database.Instance.GetEntry<GameDBColorSet>("COLOR_SET_DRESS_CODES");
        foreach (GameDBColor color in db.Colors)
        {
            // The handler captures a new GameDBColor holding copied R, G and B values, so each
            // button keeps its own color apart from the database's object.
            GameDBColor colorCopy = new GameDBColor() { R = color.R, G = color.G, B = color.B };
            m_colorButtons[index].GetComponent<IconButtonController>().SetOnClickedDelegate(delegate () {
                // The department is looked up when the button is clicked, not in Start, so the
                // click applies to whichever department is active at that moment.
                Department activeDepartment = Hospital.Instance.GetActiveDepartment();
                Color tempColor = MapEditorController.GetUnityColor(colorCopy);
                // Dress codes are stored as HSV packed into the R, G and B fields of a
                // GameDBColor; UpdateColor depends on this and converts them back with
                // ConvertHSVToRGB.
                Color hsvColor = MathUtils.ConvertRGBToHSV(tempColor);
                activeDepartment.m_departmentPersistentData.m_dressCodes.Put(m_dressCodeCategory, new GameDBColor() { R = hsvColor.r, G = hsvColor.g, B = hsvColor.b });
                // Clinic doctors are those whose home room type is anything other than the on-call
                // room, and the on-call branch below takes exactly the rest, so each doctor in
                // m_doctors belongs to only one of the two categories.
                if (m_dressCodeCategory == DressCodeCategories.DRESS_CODE_DOCTORS_CLINIC)
                {
                    //update doctors
                    foreach (EntityIDPointer < Entity> doctorPointer in activeDepartment.m_departmentPersistentData.m_doctors)
                    {
                        Entity doctor = doctorPointer.GetEntity();
                        if (doctor.GetComponent<EmployeeComponent>().GetHomeRoomType() !=  Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
                        {
                            // Only the default coat and pants colors change here. The clothes
                            // actually worn are reverted to those defaults only while the employee
                            // is at the workplace; the nurse and technologist branches follow the
                            // same rule.
                            doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                            doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                            if (doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()))
                            {
                                doctor.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                            }
                        }
                    }
                }
                if (m_dressCodeCategory == DressCodeCategories.DRESS_CODE_DOCTORS_ON_CALL)
                {
                    //update on call doctors
                    foreach (EntityIDPointer<Entity> doctorPointer in activeDepartment.m_departmentPersistentData.m_doctors)
                    {
                        Entity doctor = doctorPointer.GetEntity();
                        if (doctor.GetComponent<EmployeeComponent>().GetHomeRoomType() == Database.Instance.GetEntry<GameDBRoomType>("ROOM_TYPE_ON_CALL_ROOM"))
                        {
                            doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                            doctor.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                            if (doctor.GetComponent<BehaviorDoctor>().IsAtWorkplace(doctor.GetComponent<EmployeeComponent>()))
                            {
                                doctor.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                            }
                        }
                    }
                }
                if (m_dressCodeCategory == DressCodeCategories.DRESS_CODE_NURSES)
                {
                    // update nurses
                    foreach (EntityIDPointer<Entity> nursePointer in activeDepartment.m_departmentPersistentData.m_nurses)
                    {
                        Entity nurse = nursePointer.GetEntity();
                        nurse.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                        nurse.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                        if (nurse.GetComponent<BehaviorNurse>().IsAtWorkplace(nurse.GetComponent<EmployeeComponent>()))
                        {
                            nurse.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                        }
                    }
                }
                if (m_dressCodeCategory == DressCodeCategories.DRESS_CODE_TECHNOLOGISTS)
                {
                    // update technicians
                    foreach (EntityIDPointer<Entity> technicianPointer in activeDepartment.m_departmentPersistentData.m_labSpecialists)
                    {
                        Entity technologist = technicianPointer.GetEntity();
                        technologist.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                        technologist.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                        if (technologist.GetComponent<BehaviorLabSpecialist>().IsAtWorkplace(technologist.GetComponent<EmployeeComponent>()))
                        {
                            technologist.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                        }
                    }
                }
                // Unlike the other groups, civilian employees are reverted to their default
                // clothes whether or not they are at a workplace.
                if (m_dressCodeCategory == DressCodeCategories.DRESS_CODE_JANITORS)
                {
                    // update civilian employees
                    foreach (EntityIDPointer<Entity> civilianEmployeePointer in activeDepartment.m_departmentPersistentData.m_civilianEmployees)
                    {
                        Entity civilianEmployee = civilianEmployeePointer.GetEntity();

                        civilianEmployee.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesCoat = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                        civilianEmployee.GetComponent<AnimModelComponent>().m_state.m_defaultClothes.m_colorClothesPants = new Vector3(hsvColor.r, hsvColor.g, hsvColor.b);
                        civilianEmployee.GetComponent<AnimModelComponent>().RevertToDefaultClothes();
                    }
                }
                // Refreshes the swatch right away instead of waiting for the next Update.
                UpdateColor(activeDepartment);
            });
            // The button shows the database color directly in RGB, while the stored dress code is
            // that color's HSV form.
            Color buttonColor = MapEditorController.GetUnityColor(color);
            m_colorButtons[index].GetComponent<Image>().color = buttonColor;
            index++;
        }

        // The label's string table key is the enum member's name.
        m_text.GetComponent<Text>().text = StringTable.GetInstance().GetLocalizedText(m_dressCodeCategory.ToString());
    }

    public void Update()
    {
         Department activeDepartment = Hospital.Instance.GetActiveDepartment();
         UpdateColor(activeDepartment);
         // Keeps m_department pointing at the active department; the click handler and UpdateColor
         // query Hospital directly rather than reading this field.
         m_department = Hospital.Instance.GetActiveDepartment();
    }

    private void UpdateColor(Department activeDepartment)
    {
        // Reads the HSV triple stored for this category and converts it to RGB for the swatch.
        GameDBColor dressCode = activeDepartment.m_departmentPersistentData.m_dressCodes[m_dressCodeCategory];
        m_image.GetComponent<Image>().color = (MathUtils.ConvertHSVToRGB(new Color(dressCode.R, dressCode.G, dressCode.B)));
    }
}
