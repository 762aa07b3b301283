/*
 * Declares the shared enums, three single-method interfaces and one delegate type used across the
 * program; nothing here runs. Unless a member is given a value, each enum numbers its members from
 * 0 in declared order. Inserting or reordering members therefore changes the integer behind every
 * later name. The first member is what an unassigned field of that enum type holds.
 */
using GLib;
using Solrelix;

public enum AnimatedModelRendererFilter {
    ALL,
    LEGS_ONLY,
    LEGS_ONLY_HEAD_TO_CAMERA,
    NO_LEGS,
    NO_LEGS_HEAD_TO_CAMERA,
}

public enum AnimatedModelType {
    CHARACTER,
    PORTRAIT,
    OBJECT,
}

public enum AnimationSetConfiguration {
    FOUR_DIR,
    FOUR_DIR_MIRRORED,
    FOUR_DIR_LYING,
    EIGHT_DIR_MIRRORED,
    CUSTOM,
}

public enum AssetType {
    TEXTURE,
    TEXTURE_OBJECTS,
    SFX,
    ANIM_MODEL,
}

/// <summary>
/// NONE comes first, so it is 0 and also the default value of a BedPositions field.
/// </summary>
public enum BedPositions {
    NONE,
    FEET_RIGHT,
    FEET_LEFT,
    FEET_RIGHT_UP,
    FEET_LEFT_UP,
    BODY_RIGHT,
    BODY_LEFT,
    HEAD_RIGHT,
    HEAD_LEFT,
}

public enum BuildingModeCategories {
    FOUNDATIONS,
    FOUNDATIONS_DELETE_WALLS,
    FLOORS,
    FLOORS_OUTDOORS,
    WALLS,
    WALLS_RECTANGLE,
    DOORS_WINDOWS,
    PILLARS,
    ELEVATORS,
    AMBULANCES,
    DECALS,
    OBJECTS,
    SAVED_USER_PREFABS,
    SAVED_DEV_PREFABS,
    PREFAB_CATEGORY,
    LOCKING_AREA,
    UNLOCKING_AREA,
}

/// <summary>
/// NONE is last, with value 7, so the default value of this enum is OBJECT, not NONE.
/// </summary>
public enum BuildingModeItemType {
    OBJECT,
    FLOOR,
    WALL,
    DOOR,
    PREFAB,
    COMPOSITEOBJECT,
    ROOM,
    NONE,
}

/// <summary>
/// Signature for a factory that makes one DatabaseEntry from XML read through the given XmlReader;
/// where the reader stands on entry and on return is left to the caller and the factory.
/// </summary>
public delegate DatabaseEntry DatabaseEntryFactoryDelegate(System.Xml.XmlReader reader);

public enum DialogType {
    None,
    New,
    Load,
    LoadScenario,
    Save,
    SaveScenario,
    SavePrefab,
    PauseMenu,
}

public enum DisplayedCharacterType {
    DOCTOR,
    NURSE,
    LAB_SPECIALIST,
    JANITOR,
    PARAMEDIC,
    DOCTORS_NURSES,
    DOCTOR_CLINIC,
    DOCTOR_HOSPITALIZATION,
    PATIENT,
    ALL_EMPLOYEES,
}

public enum DisplayedSpecializationLevel {
    DOCTOR_FIRST,
    DOCTOR_SECOND,
    NURSE,
    LAB_SPECIALIST,
}

public enum ExaminationType {
    EXAMINATION,
    OBSERVATION,
    INTERVIEW,
}

/// <summary>
/// Implementers expose a name through GetName; the interface carries nothing else.
/// </summary>
public interface Flag {
    string GetName();
}

public enum FloorRenderMode {
    BELOW,
    NORMAL,
    ABOVE_HIDDEN,
}

public enum FullscreenImageEffectMode {
    NORMAL,
    GRAYSCALE,
    RED_GREEN_COLORBLIND_TEST,
}

public enum GameModeUILevel {
    DEBUG,
    NORMAL,
    HIDDEN,
}

public enum InsuranceCompanyConditionType {
    TREATED_PATIENTS,
    TREATED_IMMOBILE_PATIENTS,
    TREATED_PATIENTS_PER_DAY,
    TREATMENT_SUCCESS_RATE,
    TREATED_PATIENTS_PER_DAY_AT_DEPARTMENT,
    WORKING_ROOMS,
    WORKING_CLINIC_AT_DEPARTMENT,
    WORKING_HOSPITALIZATION_AT_DEPARTMENT,
    PRESTIGE,
    PRESTIGE_AT_DEPARTMENT,
    NUMBER_OF_AMBULANCES,
    BALANCE,
    BANK_BALANCE,
    PROFITABLE_DAYS,
    PROFIT_PER_DAY_AT_DEPARTMENT,
}

public enum InsuranceCompanyReward {
    NONE,
    UNLOCK_ROOM,
    UNLOCK_DEPARTMENT,
    UNLOCK_DEPARTMENT_HOSPITALIZATION,
    MONEY_GRANT,
    MORE_MOBILE_PATIENTS,
    MORE_IMMOBILE_PATIENTS,
    UNLOCK_AMBULANCES,
    UNLOCK_EVENT,
    GET_GREAT_INTERNS,
    FINISH_DEMO,
}

/// <summary>
/// None is 0 and the default; EnableLoadScreen, Load and DisableLoadScreen follow as 1, 2 and 3.
/// </summary>
public enum LoadingState {
    None,
    EnableLoadScreen,
    Load,
    DisableLoadScreen,
}

public enum LogisticsUIControllerMode {
    ACTIVE_DEPARTMENT,
    ALL_DEPARTMENT_WORKSPACES,
}

public enum MapEditorState {
    None,
    PlacingFoundations,
    PlacingFloor,
    PlacingWall,
    PlacingWallRectangle,
    PlacingDoor,
    PlacingRoom,
    PlacingObject,
    PlacingObjectToWall,
    PlacingCharacter,
    CreatingPrefab,
    PlacingPrefab,
    PlacingPrefabObject,
    PlacingPrefabDoor,
    AssigningWorkspace,
    SettingAccessRights,
    Bulldozing,
    BulldozingFoundations,
    DeletingObjects,
    MovingObject,
    MovingCompositeObject,
    LockingArea,
    UnlockingArea,
}

public enum ObjectCut {
    Full,
    LeftHalf,
    RightHalf,
}

public enum ObjectPlacement {
    UNLIMITED,
    INDOORS,
    OUTDOORS,
    ROOF,
}

/// <summary>
/// ANY is the last member with value 3, so a default PatientMobility is MOBILE rather than ANY.
/// </summary>
public enum PatientMobility {
    MOBILE,
    IMOBILE,
    INTUBATED,
    ANY,
}

public enum PatientsTableCategory {
    DEPARTMENT,
    UNTREATED,
    BOOKMARKED,
    HOSPITALIZED,
    CLINIC,
}

public enum PopupButtonAction {
    POPUP_HIDDEN_BUTTON,
    POPUP_CUSTOM_DELEGATE,
    POPUP_OK,
    POPUP_TRY,
    POPUP_CONTINUE,
    POPUP_GOTO,
    POPUP_SEND_HOME,
    POPUP_OPEN_INSURANCE,
}

public enum ProcedureAnimationState {
    SITTING,
    LYING,
    STANDING,
}

public enum ReceiptType {
    PILLS,
    IV_BAG,
    BLOOD_BAG,
    OXYGEN_MASK,
}

/// <summary>
/// INTERACTIVE is 0 and NONE is 3; UIManager.CheckHover looks up its Image with item component type
/// 0 for NONE and type 1 for every other member.
/// </summary>
public enum SegmentItemInteractivity {
    INTERACTIVE,
    DISABLED,
    CHECKBOX,
    NONE,
}

public enum SegmentItemType {
    AUTOMATICALLY_RESIZED,
    AUTOMATICALLY_RESIZED_PERCENTAGE,
    AUTOMATICALLY_RESIZED_PATIENT_PORTRAIT,
    SKILL,
    PORTRAIT_DOCTOR,
    PORTRAIT_NURSE,
    PORTRAIT_DOCTOR_SELECTABLE,
    PORTRAIT_NURSE_SELECTABLE,
    PORTRAIT_PATIENT,
    CHARACTER_LEVEL_DOCTOR,
    CHARACTER_LEVEL_NURSE,
    CHARACTER_LEVEL_LAB_SPECIALIST,
    CHARACTER_LEVEL_JANITOR,
}

public enum SegmentPanelType {
    NO_SEPARATOR,
    LEFT_SEPARATOR,
}

public enum SegmentResizing {
    AUTO_SIZE,
    FIXED,
}

/// <summary>
/// SMALL is set to 1, MEDIUM takes the next value 2 and BIG is set to 4, so no member is 0 and
/// default(SegmentSize) is an unnamed value, as is a cast from 3.
/// </summary>
public enum SegmentSize {
    SMALL = 1,
    MEDIUM,
    BIG = 4,
}

/// <summary>
/// Receives the selected department index and returns a bool whose meaning is set by the code that
/// calls it.
/// </summary>
public interface SelectDepartmentListener {
    bool OnDepartmentSelected(int index);
}

public enum SelectionValidationHighlighting {
    VALID,
    INVALID,
    WARNING,
    ONLY_INDOORS_VALID,
    ONLY_OUTDOORS_VALID,
    NOT_LOCKED,
}

public enum SpriteShape {
    SHAPE_1_X_1,
    SHAPE_1_X_2,
    SHAPE_1_X_4,
    SHAPE_2_X_4,
}

public enum StaffSelectionRules {
    REQUIRED_ROOM,
    DEFAULT_ROOMS,
    REQUIRED_ROOM_IGNORE_DOCTOR,
    REQUIRED_ROOM_OR_DEFAULT_ROOM,
    IGNORE,
}

public enum StatisticsPanelControllerMode {
    BALANCE,
    PROFIT,
}

public enum StatisticsRange {
    DAY,
    WEEK,
    MONTH,
}

/// <summary>
/// Unknown comes first and is 0, so a default SymptomHazard is Unknown rather than None; None is 1,
/// Low to High run 2 to 4, and Positive is 5.
/// </summary>
public enum SymptomHazard {
    Unknown,
    None,
    Low,
    Medium,
    High,
    Positive,
}

public enum TableItemType {
    ICON_TEXT_SMALL,
    ICON_TEXT_MEDIUM,
    BUTTON_TEXT,
    TEXT,
    ICON,
    STARS,
    ICON_LIST,
    BUTTON_PORTRAIT,
    LEVEL_DOCTOR,
}

/// <summary>
/// Receives the index of the selected table row; no result is returned.
/// </summary>
public interface TableSelectionListener {
    void OnRowSelected( int index );
}

public enum TextureAtlasLayout {
    LAYOUT_8_X_3_PLUS_CROSSECTION,
    LAYOUT_8_X_8,
    LAYOUT_16_X_8,
    LAYOUT_16_X_9,
    LAYOUT_16_X_16,
    LAYOUT_16_X_32,
    LAYOUT_16_X_64,
}

public enum TreatmentType {
    NONE,
    RECEIPT,
    PRESCRIPTION,
    HOSPITALIZATION,
    SURGERY,
    PROCEDURE,
}
