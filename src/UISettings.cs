using UnityEngine;

/*
This class is a singleton and contains all constants for the UI. 
*/
public class UISettings : MonoBehaviour
{
    /// <summary>
    /// The shared instance of this class.
    /// </summary>
    private static UISettings   sm_instance = null;

	/// <summary>
	/// The top boundary for the building mode UI.
	/// </summary>
	public int    BUILDING_MODE_BORDER_Y_TOP;

    /// <summary>
    /// The color for the logistics to all departments.
    /// </summary>
    public Color    LOGISTICS_COLOR_ALL;

    /// <summary>
    /// The color for the logistics to staff areas.
    /// </summary>
    public Color    LOGISTICS_COLOR_STAFF;

    /// <summary>
    /// The color for the logistics to quarentine areas.
    /// </summary>
    public Color    LOGISTICS_COLOR_QUARANTINE;

    /// <summary>
    /// The color for the logistics to closed rooms.
    /// </summary>
    public Color    LOGISTICS_COLOR_CLOSED;

    /// <summary>
    /// The color for the logistics to other departments icons when toggling off this department.
    /// </summary>
    public Color    LOGISTICS_COLOR_OTHER_DEPARTMENT;

    /// <summary>
    /// The color for the logistics to other departments icons when toggling off this department.
    /// </summary>
    public Color    LOGISTICS_COLOR_OTHER_DEPARTMENT_TRANSPARENT;

    /// <summary>
    /// The color for lightly gray labels such as information.
    /// </summary>
    public Color    SYMPTOM_COLOR_LIGHT_GRAY;

    /// <summary>
    /// The color for darkly gray labels such as ignorable symptoms.
    /// </summary>
    public Color    SYMPTOM_COLOR_DARK_GRAY;

    /// <summary>
    /// The color for symptoms with smaller hazards.
    /// </summary>
    public Color    SYMPTOM_COLOR_HAZARD_LOW;

    /// <summary>
    /// The color for symptoms with medium hazards.
    /// </summary>
    public Color    SYMPTOM_COLOR_HAZARD_MEDIUM;

    /// <summary>
    /// The color for symptoms with serious hazards.
    /// </summary>
    public Color    SYMPTOM_COLOR_HAZARD_HIGH;

    /// <summary>
    /// The color for symptoms with lethal hazards.
    /// </summary>
    public Color    SYMPTOM_COLOR_HAZARD_COLLAPSE;

    /// <summary>
    /// The color for succesfull results.
    /// </summary>
	public Color    EXAMINATION_COLOR_SUCCESSFUL;

    /// <summary>
    /// The color for results in progress.
    /// </summary>
	public Color    EXAMINATION_COLOR_PROGRESS;

    /// <summary>
    /// The color for succesfull treatments.
    /// </summary>
	public Color    TREATMENT_COLOR_SUCCESSFUL;

    /// <summary>
    /// The color for the tutorial UI with information.
    /// </summary>
    public Color    TUTORIAL_COLOR_INFO;

    /// <summary>
    /// The color for the tutorial UI with objectives.
    /// </summary>
    public Color    TUTORIAL_COLOR_OBJECTIVE;

    /// <summary>
    /// The colors for the UI for game modes.
    /// </summary>
    public Color    GAME_MODE_BUILDING;

    public Color    GAME_MODE_MANAGEMENT_NIGHT;

    public Color    GAME_MODE_MANAGEMENT_DAY;

    /// <summary>
    /// The theme colors.
    /// </summary>
    public Color    THEME_COLOR_MAIN;

    public Color    THEME_COLOR_PANEL_HEADING;

    public Color    THEME_COLOR_SEGMENT_HEADING;

    public Color    THEME_COLOR_GAUGE_BACK;

    public Color    THEME_COLOR_GAUGE_FRONT;

    public Color    THEME_COLOR_BUILDING_MODE_SELECTION;

    // Colors

    public Color    COLOR_ACTIVE                                  = new Color(1.1f, 1.1f, 1.1f);

    /// <summary>
    /// The default, disabled, maintenance and broken colours have no alpha given, so they are fully
    /// opaque.
    /// </summary>
    public Color    COLOR_DEFAULT                                 = new Color(0.9f, 0.9f, 0.9f);

    public Color    COLOR_DISABLED                                = new Color(0.6f, 0.6f, 0.6f);

    public Color    COLOR_MAINTENANCE                             = new Color(0.7f, 0.7f, 0.5f);

    public Color    COLOR_BROKEN                                  = new Color(0.8f, 0.2f, 0.0f);

    /// <summary>
    /// The user, owner and procedure highlights share the same green.
    /// </summary>
    public Color    COLOR_OBJECT_USER_CHARACTER                   = new Color(0.4f, 0.9f, 0.5f, 1.0f);

    public Color    COLOR_OBJECT_OWNER_CHARACTER                  = new Color(0.4f, 0.9f, 0.5f, 1.0f);

    public Color    COLOR_OBJECT_USER_PROCEDURE                   = new Color(0.4f, 0.9f, 0.5f, 1.0f);

    /// <summary>
    /// A missing requirement and a connection share the same blue tint.
    /// </summary>
    public Color    COLOR_OBJECT_MISSING_REQUIREMENT              = new Color(0.6f, 0.7f, 1.0f, 1.0f);

    public Color    COLOR_OBJECT_CONNECTED                        = new Color(0.6f, 0.7f, 1.0f, 1.0f);

    /// <summary>
    /// An object blocked while being placed is tinted red; an object blocked after placement is
    /// tinted yellow.
    /// </summary>
    public Color    COLOR_OBJECT_BLOCKED_WHEN_PLACING             = new Color(1.0f, 0.5f, 0.5f, 1.0f);

    public Color    COLOR_OBJECT_BLOCKED_PLACED                   = new Color(1.0f, 0.9f, 0.5f, 1.0f);

    public Color    COLOR_OBJECT_NOT_ACCESSIBLE                   = new Color(1.0f, 0.75f, 0.25f, 1.0f);

    public Color    COLOR_CONNECTED_ARROWS                        = new Color(0.4f, 0.5f, 1.0f);

    /// <summary>
    /// The building-mode required and optional tints are drawn at 0.3 alpha so the area beneath
    /// stays visible.
    /// </summary>
    public Color    COLOR_BUILDING_MODE_REQUIRED                  = new Color(1.0f, 0.6f, 0.1f, 0.3f);

    public Color    COLOR_BUILDING_MODE_OPTIONAL                  = new Color(1.0f, 0.9f, 0.2f, 0.3f);

    /// <summary>
    /// The red, yellow and green budget colours mark budget states on a scale from bad to good.
    /// </summary>
    public Color    COLOR_BUDGET_RED                              = new Color(1.0f, 0.5f, 0.5f, 1.0f);

    public Color    COLOR_BUDGET_YELLOW                           = new Color(1.0f, 0.9f, 0.4f);

    public Color    COLOR_BUDGET_GREEN                            = new Color(0.6f, 1.0f, 0.6f);

    // Collapsible Panel Layout

    public int      COLLAPSIBLE_PANEL_TOP_BORDER                  = 60;

    public int      COLLAPSIBLE_PANEL_BOTTOM_BORDER               = 16;

    public int      COLLAPSIBLE_PANEL_VERTICAL_SPACING            = 8;

    // Segmented Panel Layout

    public int      SEGMENTED_PANEL_LEFT_BORDER                   = 5;

    /// <summary>
    /// Segments sit 100 pixels apart horizontally, and each is 120 pixels high.
    /// </summary>
    public int      SEGMENTED_PANEL_HORIZONAL_SPACING             = 100;

    public int      SEGMENTED_PANEL_SEGMENT_HEIGHT                = 120;

    /// <summary>
    /// The small, medium and large spacing steps double each time: 25, 50 and 100.
    /// </summary>
    public int      SEGMENT_ITEM_VERTICAL_SPACING_SMALL           = 25;

    public int      SEGMENT_ITEM_VERTICAL_SPACING_MEDIUM          = 50;

    public int      SEGMENT_ITEM_VERTICAL_SPACING_LARGE           = 100;

    /// <summary>
    /// The top border grows by 5 with each size step: 5, 10 and 15.
    /// </summary>
    public int      SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL     = 5;

    public int      SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM    = 10;

    public int      SEGMENT_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE     = 15;

    /// <summary>
    /// The static items use a 5-pixel top border at every size.
    /// </summary>
    public int      SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_SMALL     = 5;

    public int      SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_MEDIUM    = 5;

    public int      SEGMENT_STATIC_ITEM_TOP_BORDER_PREFAB_ITEM_LARGE     = 5;

    public int      SEGMENT_ITEM_TOP_BORDER_CUSTOM_CONTENT        = 15;

    // Hostpital Manamgement Layout

    public int      HOSPITAL_MANAGEMENT_DEPARTMENT_SPACING        = 100;

    public int      HOSPITAL_MANAGEMENT_DEPARTMENT_BORDER         = 50;

    public int      HOSPITAL_MANAGEMENT_INSURANCE_SPACING         = 100;

    public int      HOSPITAL_MANAGEMENT_INSURANCE_BORDER          = 50;

    public int      HOSPITAL_MANAGEMENT_BUDGET_SPACING            = 60;

    public int      HOSPITAL_MANAGEMENT_BUDGET_BORDER             = 100;

    // Table Layout

    public int      TABLE_FIRST_ROW_X                             = 30;

    public int      TABLE_FIRST_ROW_Y                             = 70;

    public int      TABLE_ROW_HEIGHT                              = 40;

    /// <summary>
    /// The number of objects per row in building mode.
    /// </summary>
    public int      BULIDING_MODE_OBJECTS_PER_ROW                 = 4;

    /// <summary>
    /// The number of objects visible for object category.
    /// </summary>
    public int      BULIDING_MODE_OBJECTS_PER_PAGE                = 32;

    /// <summary>
    /// The number of prefabs per row in building mode.
    /// </summary>
    public int      BULIDING_MODE_PREFABS_PER_ROW                 = 2;

    /// <summary>
    /// The number of prefabs visible for object category.
    /// </summary>
    public int      BULIDING_MODE_PREFABS_PER_PAGE                = 8;

    /// <summary>
    /// The left boundary for the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_BORDER_X                        = 31;

    /// <summary>
    /// The bottom boundary for the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_BORDER_Y_BOTTOM                 = 8;

    /// <summary>
    /// Object tiles use a larger bottom border than the general building-mode border of 8.
    /// </summary>
    public int      BUILDING_MODE_BORDER_Y_BOTTOM_OBJECTS         = 24;

    /// <summary>
    /// The spacing between tiles in the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_SPACING_X                       = 60;

    /// <summary>
    /// The spacing between tiles in the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_SPACING_X_PALETTE               = 45;

    /// <summary>
    /// The spacing between tiles in the building mode palette UI.
    /// </summary>
    public int      BUILDING_MODE_SPACING_Y_PALETTE               = 55;

    /// <summary>
    /// The spacing between the floor tiles in the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_SPACING_Y_FLOORS                = 64;
    
    /// <summary>
    /// The spacing between the wall tiles in the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_SPACING_Y_WALLS                 = 80;

    /// <summary>
    /// The spacing between the door tiles in the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_SPACING_Y_DOORS                 = 80;

    /// <summary>
    /// The spacing between the object tiles in the building mode UI.
    /// </summary>
    public int      BUILDING_MODE_SPACING_Y_OBJECTS               = 64;

    /// <summary>
    /// The height of the building mode category panel when no categories are selected.
    /// </summary>
    public int      BUILDING_MODE_CATEGORY_PANEL_HEIGHT_NONE      = 8;

    /// <summary>
    /// The height of the building mode category panel when one category is selected.
    /// </summary>
    public int      BUILDING_MODE_CATEGORY_PANEL_HEIGHT_SINGLE    = 56;

    /// <summary>
    /// The height of the building mode category panel when one category and its sub categories are selected.
    /// </summary>
    public int      BUILDING_MODE_CATEGORY_PANEL_HEIGHT_DOUBLE    = 112;

    /// <summary>
    /// The foundations category panel is taller than the double height of 112.
    /// </summary>
    public int      BUILDING_MODE_CATEGORY_PANEL_HEIGHT_FOUNDATIONS    = 136;

    /// <summary>
    /// The spacing between the rooms icons in logistics mode.
    /// </summary>
    public int LOGISTICS_MODE_SPACING_Y_ROOMS = 64;

    /// <summary>
    /// The scale for the icons pulsing effect.
    /// </summary>
    public int ICON_PULSE_SCALE = 10;

    /// <summary>
    /// The frequency for the icons pulsing effect.
    /// </summary>
    public float ICON_PULSE_FREQUENCY = 6.0f;

    /// <summary>
    /// The scale for the icons pulsing effect on new icons.
    /// </summary>
    public int ICON_PULSE_SCALE_NEW = 20;

    /// <summary>
    /// The duration for the icons pulsing effect on new icons.
    /// </summary>
    public float ICON_PULSE_TIME_NEW = 0.3f;

    /// <summary>
    /// Gets the shared instance of this class.
    /// </summary>
    /// <value>The shared instance.</value>
    public static UISettings Instance
    {
        // Null until the first UISettings has run Awake.
        get { return sm_instance; }
    }

    /// <summary>
    /// Integrate with Unity.
    /// </summary>
    public void Awake()
    {
        if (sm_instance == null)
        {
            sm_instance = this;
        } 
        else if (sm_instance != this)
        {
            // A later duplicate destroys its whole game object, so the first instance stays in
            // use.
            Destroy(gameObject);
        }
    }
}
