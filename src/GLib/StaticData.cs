/*
 * Declares the shared vocabulary of the game: enumerations for states, categories, flags and
 * object types, two interfaces and two plain data structs, split across the global namespace, GLib
 * and Solrelix. None of it runs code. What other code relies on is the numbers behind each member:
 * implicit members count up from the one before, explicit ones keep their number wherever they are
 * written, and the [Flags] enums hold one bit per member so that values can be combined.
 * NavigationInfoProvider and GridObject only fix method signatures. Their inputs and results use
 * types declared here, such as Direction, or the Vector2i type from GLib.
 */
using UnityEngine;
#region Enums 8d914560846a42f998b1d1c57d2533ed
/// <summary>
/// Every member takes its value implicitly, so None is 0 and the default, and the 122 members run 0
/// to 121 in written order. Blank lines only group members and leave no gaps: CoverSelectEmergency
/// is 32 because ArrowIngameTutorialHiring, just before it, is 31. Inserting or removing a member
/// shifts every later value, so any number already stored for one of them would then name a
/// different member.
/// </summary>
public enum TutorialUIElements
{    
    None,
    HighlightGameMode,
    BlockLogisitcsMode,
    CoverSelectDepartment,
    StandardUIGameTimePanel,
    StandardUIGameModePanel,
    ArrowTimeManipulation,
    CoverHMdepartment,
    CoverInsurance,
    CoverAmbulance,
    CoverBudget,
    CoverStatistics,
    CoverNightTime,
    ArrowBookMark,
    ArrowLogisticsMode,
    ArrowHMdepartment,
    ArrowInsurance,
    ArrowAmbulance,
    ArrowBudget,
    ArrowStatictics,
    ArrowNightTime,
    ArrowSchedule,
    ArrowSObjective,
    BenchmarkPanel,
    EventsAndObjectives,
    Schedules,
    CoverMainPanelCategories,
    CoverWallsConfiguration,
    ArrowWallsConfiguration,
    ArrowSwitchDepartment,
    ArrowIngameTutorial,
    ArrowIngameTutorialHiring ,

    CoverSelectEmergency,
    CoverSelectRadiology,
    CoverSelectICU,
    CoverSelectGS,
    CoverSelectDepartmentRest,
    CoverHiringCard,
    CoverHospitalManagementCard,
    CoverStaffCard,
    ArrowSwitchToGS,

    ArrowBuildingMode,
    ArrowFoundationTools,
    ArrowBuildingFoundation,
    ArrowConstructionTools,
    ArrowWalls,
    ArrowPrefabs,
    ArrowMaterial,
    ArrowWindoors,
    ArrowObjects,
    ArrowDecorations,
    ArrowDecals,
    ArrowAmbulanceBuilding,
    ArrowElevator,
    ArrowPrefabsPlace,
    ArrowSavedPrefabs,
    ArrowPrefabsControl,
    CoverRoomPanel,
    BlockRoomPanel,

    CoverCardHMdepartment,
    CoverCardInsurance,
    CoverCardAmbulance,
    CoverCardBudget,
    CoverCardStatistics,

    ArrowSelectDepartment,
    CoverDepValidation,
    CoverDepButtons,
    ArrowAddDoctor,
    CoverAddDoctor,
    CoverHireStaff,
    ArrowHiringAgency,
    ArrowHiringProfesion,
    ArrowHiringSelection,

    CoverHospitalManagementButtons,
    CoverClinicManagement,
    CoverClinicManagementHiring,
    CoverHospitalizationManagement,
    ArrowMandatoryRooms,
    ArrowMandatoryRoomsHospitalization,
    ArrowChief,
    ArrowCertainty,
    ArrowTables,
    ArrowCloseDepartement,
    ArrowCheckers,
    ArrowContract,
    ArrowInsurancePayment,
    ArrowInsuranceIntake,
    ArrowPrestige,
    ArrowPrestigeDepartement,
    CoverClinicStaff,

    CoverBlockClosingDepartmentManagement,
    CoverBlockClosingDepartment,
    CoverBlockClosingAmbulance,
    CoverBlockClosingAmbulanceChallenge,
    CoverBlockClosingInsurance,
    CoverBlockBankMoney,
    CoverBlockRoomControl,
    CoverLevels,
    CoverSkills,
    CoverSpecializations,
    CoverChiefSelect,
    CoverCertainty,
    CoverStaffStatistics,
    CoverRolesPanel,
    BlockSendHomeButtonEmployee,
    BlockChangeDepartment,

    BlockSendHomeButton,
    BlockPlayersControl,
    BlockPatientCardDiagnoses,
    CoverPatientCardDiagnoses,
    CoverPatientControl,
    CoverPatientCardSymptoms,
    CoverPatientCardExaminations,
    CoverPatientCardTreatments,
    CoverPatientCardNeeds,
    CoverPatientsPanel,
    ArrowPortrait,
    ArrowLastSelected,
    ArrowPlayersControl,
    ArrowChangeDepartment,
    ArrowSatisfaction,
    /// <summary>
    /// CoverManagemendModeRooms is last and so the highest value, 121. A member appended after it
    /// takes 122 without moving any other.
    /// </summary>
    CoverManagemendModeRooms
};
/// <summary>
/// Normal is 0, so a UIState field that was never set reads Normal, not Dialog.
/// </summary>
public enum UIState
{
    Normal,
    Dialog
};
/// <summary>
/// Values run 0 to 5 in written order. GAME_WALLS, as 0, is what an unset ViewModes field holds.
/// </summary>
public enum ViewModes
{
    GAME_WALLS,
    GAME_NO_WALLS,
    BUILDING,
    BUILDING_FLOORS,
    LOGISTICS,
    USER_INTERFACE
};
/// <summary>
/// CROSS_SECTION_AUTO is 0 and therefore the default. FULLY_VISIBLE is 2.
/// </summary>
public enum WallVisibility 
{
    CROSS_SECTION_AUTO,
    CROSS_SECTION_ALWAYS,
    FULLY_VISIBLE
}
#endregion
namespace GLib 
{
    #region Enums 8d914560846a42f998b1d1c57d2533ed
    
    /* a compass direction */
    public enum Direction
    {
        /// <summary>
        /// None is 0. The four diagonal directions get 1, 2, 4 and 8 in the order NE, SE, SW, NW,
        /// so each is a single bit, although the enum has no Flags attribute.
        /// </summary>
        None,
        NE,
        SW = 4,
        SE = 2,
        NW = 8,
        /// <summary>
        /// A member without a number counts on from the one written just before it, here NW = 8. So
        /// LyingNE is 9, LyingSW 10, LyingSE 11 and LyingNW 12, regardless of the diagonal values'
        /// own order.
        /// </summary>
        LyingNE,
        LyingSW,
        LyingSE,
        LyingNW,
        /// <summary>
        /// E, N, S and W continue the count at 13, 14, 15 and 16. A member inserted anywhere after
        /// NW would renumber them and the lying values.
        /// </summary>
        E,N,S,W
    }
    
    /// <summary>
    /// Fixes the queries a grid must answer for movement: whether a step is allowed, what a
    /// position costs to enter and how large the grid is. The implementer decides how these are
    /// worked out; this declaration fixes only the signatures.
    /// </summary>
    public interface NavigationInfoProvider
    {
        /// <summary>
        /// Takes four positions, named current, end, start and target, plus an int access level and
        /// a switch for objects. An AccessRights member can be passed after a cast, for example
        /// (int)AccessRights.STAFF, which is 30.
        /// </summary>
        bool IsAccessible(Vector2i currentPosition, Vector2i endPosition, Vector2i startPosition, Vector2i targetPosition, int accessRightsLevel, bool ignoreObjects);

        /// <summary>
        /// Overloads the next method by its second parameter. A literal 0 picks this int version,
        /// because 0 is an exact int match even though it would also convert to Direction.
        /// </summary>
        float GetMovementCost(Vector2i position, int preferredAccessRights);

        /// <summary>
        /// A Direction argument selects this overload. Direction.None is still a Direction, so it
        /// also lands here.
        /// </summary>
        float GetMovementCost(Vector2i position, Direction direction);

        /// <summary>
        /// Takes no position, so the size describes the whole provider and not a single query.
        /// </summary>
        Vector2i GetSize();
    }
    /* Flags of the A* pathfinder 
     */
    [System.Flags]
    public enum PathfinderFlags
    {
        DIAGONALS = 1,        // Find path also using diagonals
        NARROW_DIAGONALS = 2, // Find path also using narrow diagonals (e.g.: using a diagonal movement when blocked by objects)
        /// <summary>
        /// No member is 0, so an empty set is just (PathfinderFlags)0. DIAGONALS | IGNORE_OBJECTS
        /// gives 5, and DIAGONALS | NARROW_DIAGONALS gives 3.
        /// </summary>
        IGNORE_OBJECTS = 4
    };
    /* Gradient (in)interpolation type */
    public enum Interpolation
    {
        /// <summary>
        /// LINEAR is 0 and the default when no interpolation is chosen.
        /// </summary>
        LINEAR,
        SMOOTH_START,
        SMOOTH_STOP,
        SMOOTH_STEP   /* smooth start & stop */
    };
    /* Sound's positioning in 3D space (isometric perspective & 2D ) */
    public enum SoundPositioning
    {
        /// <summary>
        /// Isometric is 0 and the default. UI2D, the only 2D entry, is 3.
        /// </summary>
        Isometric,
        IsometricAmbience,
        IsometricAmbienceNegative,
        UI2D
    };
    /* Sound event's category */
    public enum SoundEventCategory
    {
        /// <summary>
        /// SFX is 0, so an unset category reads SFX.
        /// </summary>
        SFX,
        MUSIC,
        UI,
        DIALOGUE
    };
    /* SoundEvent's states */
    public enum SoundEventState
    {
        /// <summary>
        /// FADING_IN is 0, so a freshly created field reads FADING_IN rather than STOPPED, which is
        /// 3.
        /// </summary>
        FADING_IN,
        PLAYING,
        FADING_OUT,
        STOPPED
    };
    #endregion
};
namespace Solrelix
{
    #region Enums 8d914560846a42f998b1d1c57d2533ed
    /// <summary>
    /// PARKED is 0 and the default. The other nine members follow as 1 to 9 in written order, and
    /// the trailing comma adds no member.
    /// </summary>
    public enum AmbulanceState
    {
        PARKED,
        MOVING_OUT_PARKING,
        MOVING_OUT_TO_ROAD,
        MOVING_OUT_FROM_MAP,
        OUT_ON_A_MISSION,
        COMING_BACK_WITH_PATIENT,
        COMING_BACK_TO_PARK,
        COMING_BACK_FROM_ROAD,
        COMING_BACK_WAITING_FOR_PARAMEDIC,
        COMING_BACK_PARKING,
    }
    public enum AnimatedObjectAnimationMode
    {
        IDLE,           ///< The animation is currently stopped
        FORWARDS,       ///< The animation is currently playing forwards
        BACKWARDS,      ///< The animation is currently playing backwards
        LOOPING_FORWARDS,	///<The animation is currently playing loop forwards
        FINISHED,	///<On animation was finished playing, set to idle on next frame
        FORCED_FRAME,	///<Animation is being played manually, using the UI Slider
    }
    /// <summary>
    /// AtHome is 0, so an unset janitor state reads AtHome rather than a working state.
    /// ReturningCart is last at 11.
    /// </summary>
    public enum BehaviorJanitorState
    {
        AtHome,              
        FiredAtHome,
        GoingHome,
        GoingToWorkplace,    
        Walking,              
        WalkingToCart,                      
        WalkingToCartToNextRoom,                      
        WalkingToNextRoom,                     
        FulfillingNeeds,    
        Cleaning,          
        GoingToReturnCart, 
        ReturningCart       
    }
    /// <summary>
    /// Uninitialized is 0 here and in the template, test and visitor behavior enums, so each of
    /// them defaults to Uninitialized.
    /// </summary>
    public enum BehaviorPedestrianState
    {
        Uninitialized,     /**< just initialized, look for path */
        Idle,              /**< doing nothing, gives spinner animation when asked */
        Walking,           /**< walking from one point to another */
        IdleAtDestination, /**< wait at the destination, then go to the other one */
        WalkingBack        /**< walking back and forth instead of walking in a circle */
    }
    public enum BehaviorTemplateState
    {
        Uninitialized,		/**< just initialized, look for path */
        Idle,				/**< doing nothing, gives spinner animation when asked */
    }
    /// <summary>
    /// Idle is written last here and so is 5, while in the pedestrian, template and visitor enums
    /// Idle is 1. The same name therefore carries different numbers.
    /// </summary>
    public enum BehaviorTestState
    {
        Uninitialized,     /**< just initialized, look for path */
        Walking,           /**< walking from one point to another */
        Using,             /**< using object animation */
        Transported,       /**< transported by connyor belt */
        TransportedBackToBed,/**< transported back to tested bed */
        Idle               /** < doing nothing */
    }
    public enum BehaviorVisitorState		
    {
        Uninitialized,		/**< just initialized, look for path */
        Idle,				/**< doing nothing, gives spinner animation when asked */
        Walking,			/**< walking from one point to another */
        WaitingForPatient,  /** <waiting for a patient to appear */
        TalkingToPatient,	/** <talking to a patient */
        WalkingBack			/**< walking back and forth instead of walking in a circle */
    }
    /// <summary>
    /// Idle is 0 and the default. FiredAtHome is last at 12.
    /// </summary>
    public enum DoctorState
    {
        Idle,
        FinishedProcedure,
        GoingToWorkPlace,
        FulfilingNeeds,
        FilingReports,
        FillingFreeTime,
        OverridenByProcedureScript,
        OverridenReservedForProcedure,
        DoctorsRounds,
        GoingHome,
        AtHome,
        Commuting,
        FiredAtHome
    }
    /// <summary>
    /// The 42 members run 0 to 41 in written order, with Idle at 0, NoHospitalization at 35 and
    /// Dead at 38. The three AlmostDead members come after Dead at 39 to 41, so a member added
    /// before them moves them.
    /// </summary>
    public enum HospitalizationState
    {
        Idle,
        GoingToBed,
        InBed,
        FulfillingNeeds,
        FillingFreeTime,
        FillingFreeTimeLying,
        Eating,
        Sleeping,
        BlockedByAmbiguousResults,
        BlockedByNoTreatment,
        OverridenByNurseCheckUp,
        OverridenByDoctorsRounds,
        OverridenByMedicine,
        Interrupted,
        BeingExamined,
        AfterExaminationCheck,
        BeingTreated,
        AfterTreatmentCheck,
        DeliveredByAmbulance,
        BeingTransportedFromAmbulance,
        BeingTransportedToTreatment,
        BeingTransportedFromTreatment,
        BeingTransportedToExamination,
        BeingTransportedFromExamination,
        BeingTransportedBackToRoom,
        GoingToCollapse,
        Collapsing,
        CollapsingInBed,
        FindNewBed,
        WaitingForBed,
        WaitingForStabilization,
        BeingStabilized,
        WaitingForTransport,
        WaitingToBeReleased,
        WaitingForRoomFix,
        NoHospitalization,
        TransportedAway,
        Leaving,
        Dead,
        AlmostDeadWaitingForTransport,
        AlmostDeadTransportedAway,
        AlmostDeadIdle
    }
    public enum LyingState
    {
        UNCOVERED,
        COVERED,
    }
    /// <summary>
    /// Idle is 0. FiredAtHome is last at 17.
    /// </summary>
    public enum NurseState
    {
        Idle,
        FinishedProcedure,
        FinishedProcedureWaitWithPatient,
        GoingToWorkplace,
        DeliveringFood,
        PatientCheckUp,
        DeliveringMedicine,
        FulfillingNeeds,
        FillingFreeTime,
        OverridenByProcedureScript,
        OverridenGoingToStretcher,
        OverridenMovingStretcher,
        OverridenReturningStretcher,
        OverridenReservedForProcedure,
        GoingHome,
        AtHome,
        Commuting,
        FiredAtHome
    }
    /// <summary>
    /// AI is 0 and the default. The members match PlayerMode by name and number, but the two are
    /// separate types.
    /// </summary>
    public enum PatientControlMode
    {
        AI,
        PlayerControl
    }
    /// <summary>
    /// NONE is 0, so an unset field reads NONE. EVENT_FINISHED is 3.
    /// </summary>
    public enum PatientEventState
    {
        NONE,
        ACTIVE,
        HOSPITAL_FINISHED,
        EVENT_FINISHED
    }
    /// <summary>
    /// Spawned is 0 and the default. Dead is last at 32.
    /// </summary>
    public enum PatientState
    {
        Spawned,
        SpawnedFromDisabledInsurance,
        Idle,
        GoingToReception,
        GoingToReceptionist,
        ExaminedAtReception,
        FindQueueMachine,
        GoToQueueMachine,
        UseQueueMachine,
        Wandering,
        GoingToWaitingRoom,
        WaitingGoingToChair,
        WaitingSitting,
        WaitingStandingIdle,
        WaitingBeingCalled,
        FulfillingNeeds,
        GoingToDoctor,
        BeingExamined,
        GoingToTreatment,
        BeingTreated,
        BlockedByAmbiguousResults,
        BlockedByComplicatedDiagnosis,
        BlockedByNoTreatment,
        Leaving,
        Left,
        OverriddenByHospitalization,
        GoingToStatLab,
        ReservingAmbulance,
        WaitingForAmbulance,
        DeliveredByAmbulance,
        GoingToCollapse,
        Collapsing,
        Dead
    }
    /// <summary>
    /// FREE_BED is 0, so a default argument or field asks for the bed to be freed.
    /// </summary>
    public enum BedReservation
    {
        FREE_BED,
        KEEP_BED_RESERVED
    }
    /// <summary>
    /// Each member has an explicit number, 0 to 6, so reordering the lines would not change any
    /// value. EVENTS here is 5, while PaymentCategory.EVENTS is 4.
    /// </summary>
    public enum ExpenseCategory
    {
        BUILDING = 0,
        HIRING_AGENCY = 1,
        LOAN_INTEREST = 2,
        AMBULANCES = 3,
        PENALTIES = 4,
        EVENTS = 5,
        WAGES = 6
    }
    /// <summary>
    /// IDLE is 0. FADED_OUT, at 3, comes after FADING_OUT in the numbering.
    /// </summary>
    public enum FadeState
    {
        IDLE,
        FADING_IN,
        FADING_OUT,
        FADED_OUT
    }
    /// <summary>
    /// The numbers are explicit and contiguous from 0 to 43. The blank lines add no gaps, and the
    /// trailing comma after 43 adds no member, so a new member would take 44.
    /// </summary>
    public enum GlobalEventType
    {
        GAME_ZOOMED_IN = 0,
        GAME_MODE_SWITCHED_GAME = 1,
        GAME_MODE_SWITCHED_BUILDING = 2,
        GAME_MODE_SWITCHED_LOGISTICS = 3,
        GAME_MODE_TIME_PRESSED = 4,
        GAME_MODE_FOUNDATIONS_BUILT = 5,
        GAME_MODE_ROOM_PLAN_PLACED = 6,
        GAME_MODE_PREFAB_CATEGORY_SELECTED = 7,
        GAME_MODE_PREFAB_PLACED = 8,
        GAME_MODE_WALLS_BUILT = 9,
        GAME_MODE_ROOM_SELECTED = 10,
        GAME_MODE_DEPARTMENT_SWITCHED = 11,
        GAME_MODE_DEPARTMENT_CARD_OPENED = 12,
        GAME_MODE_ADD_DOCTOR_CLICKED = 13,
        GAME_MODE_NIGHT_SHIFT_CLICKED = 14,
        GAME_MODE_HM_DEPARTMENT_CLICKED = 15,
        GAME_MODE_ADD_DEPARTMENT_CLICKED = 16,
        GAME_MODE_INSURANCE_CLICKED = 17,
        GAME_MODE_AMBULANCE_CLICKED = 18,
        GAME_MODE_BUDGET_CLICKED = 19,
        GAME_MODE_STATICTICS_CLICKED = 20,
        GAME_MODE_WALLS_CONFIGURATION_CLICKED = 21,
        GAME_MODE_INGAME_TUTORIAL_CLICKED = 22,
        GAME_MODE_INGAME_TUTORIAL_HIRING_CLICKED = 23,
        GAME_MODE_PROFIT_MADE = 24,
        GAME_MODE_MONEY_RETURNED = 25,
        GAME_MODE_PRESTIGE_HELD = 26,
        GAME_MODE_PRESTIGE_MONEY_MADE = 27,
        GAME_MODE_ON_DAY_START_CHECK = 28,

        CHARACTER_SELECTED_PATIENT = 29,
        CHARACTER_SELECTED_DOCTOR = 30,
        CHARACTER_SELECTED_NURSE = 31,
        CHARACTER_SELECTED_LAB_SPECIALIST = 32,

        PATIENT_DIAGNOSES_DISCOVERED = 33,
        PATIENT_EXAMINATION_SELECTED = 34,
        PATIENT_TREATMENT_SELECTED = 35,
        PATIENT_DIAGNOSIS_SELECTED = 36,
        PATIENT_RESULTS_READY = 37,
        PATIENTS_TREATED = 38,
        HOSPITALIZED_PATIENTS_TREATED=39,
        PATIENT_CHANGED_DEPARTMENT=40,

        FUNCTIONAL_CLINIC_AT_DEPARTMENT=41,
        FUNCTIONAL_HOSPITALIZATION_AT_DEPARTMENT=42,
        TUTORIAL_CLICKED_NEXT=43,

    }
    /// <summary>
    /// Refers to GLib.Vector2i by its full name because this namespace has no using for GLib.
    /// </summary>
    public interface GridObject
    {
        GLib.Vector2i GetGridPosition();
    }
    /// <summary>
    /// The explicit numbers 0 to 5 rise in written order, with ICU highest. NONE, as 0, is the
    /// default.
    /// </summary>
    public enum HospitalizationLevel
    {
        NONE = 0,
        TRAUMA = 1,
        OBSERVATION = 2,
        NORMAL = 3,
        HIGH_PRIORITY = 4,
        ICU = 5,
    }
    /// <summary>
    /// IMMEDIATE is 0 and the default.
    /// </summary>
    public enum InsuranceCheckMode
    {
        IMMEDIATE,
        DAY_START,
        DEPARTMENT_VALIDATION
    }
    public enum LabProcedureState
    {
        SamplingFinished,     /* This is when the procedure should be processed by StatLab InternalAgents */
        SampleBeingDelivered,
        DeliveredToStatLab,
        ReadyForTesting,      /* This is when the tie should be initialised */
        ReservedForTesting,   /* This is used to reserve stat lab equipment */
        BeingTested,
        ResultsReady,
        ProcessingResults,
        Finished,
    }
    /// <summary>
    /// The blank lines only group members. Values stay contiguous, so FiredAtHome is 8,
    /// OverridenReservedForProcedure 9 and StoppedUsingEquipment 22.
    /// </summary>
    public enum LabSpecialistState
    {
        Idle,

        GoingToWorkplace,
        FulfillingNeeds,
        FillingFreeTime,
        OverridenByProcedureScript,
        GoingHome,
        AtHome,
        Commuting,
        FiredAtHome,

        OverridenReservedForProcedure,
        GoingForSample,
        GoingForSampleFromHospitalizedPatient,
        TakingSample,
        ProcessingSampleFromPatient,
        GoingToStoreSampleFromPatient,
        StoringSampleFromPatient,
        SampleFromPatientStored,
        ReturningWithSample,
        StartWritingNotes,
        StopWritingNotes,
        GoingToEquipment,
        UsingEquipment,
        StoppedUsingEquipment
    }
    [System.FlagsAttribute]
    public enum PrefabComponents
    {
        /// <summary>
        /// Each member is its own bit, 1, 2, 4, 8 and 16, so all five together make 31. No member
        /// is 0, so an empty selection is (PrefabComponents)0.
        /// </summary>
        OBJECTS = 1 << 0,
        WALLS = 1 << 1,
        DOORS = 1 << 2,
        FLOORS = 1 << 3,
        ROOMS = 1 << 4,
    }
    [System.FlagsAttribute]
    public enum ProcedureSceneAvailability
    {
        /// <summary>
        /// Nineteen members each take one bit, 1 &lt;&lt; 0 to 1 &lt;&lt; 18. AVAILABLE is itself a
        /// bit, so one value can carry AVAILABLE alongside reasons. STAFF_BUSY | EQUIPMENT_BUSY is
        /// 4 + 64 = 68, and testing for one reason takes a mask such as (value &amp; STAFF_BUSY) !=
        /// 0, because an equality test fails once any other bit is set.
        /// </summary>
        UNKNOWN = 1 << 0,
        AVAILABLE = 1 << 1,
        STAFF_BUSY = 1 << 2,
        STAFF_NOT_QUALIFIED = 1 << 3,
        STAFF_UNAVAILABLE = 1 << 4,
        STAFF_UNAVAILABLE_LAB = 1 << 5,
        EQUIPMENT_BUSY = 1 << 6,
        EQUIPMENT_UNAVAILABLE = 1 << 7,
        NO_ROOM = 1 << 8,
        DOCTOR_CAN_NOT_PRESCRIBE = 1 << 9,
        EMERGENCY_NO_SURGERY = 1 << 10,
        STAFF_UNAVAILABLE_NIGHT = 1 << 11,
        NO_FREE_BED = 1 << 12,
        PATIENT_CAN_NOT_TALK=1<<13,
        ALREADY_HOSPITALIZED=1<<14,
		REQUIRED_HOSPITALIZATION_UNAVAILABLE=1<<15,
		EMERGENCY_NO_HOSPITALIZATION=1<<16,
		ONLY_CLINIC=1<<17,
        /// <summary>
        /// 1 &lt;&lt; 18 is 262144, the highest bit in use. The int underlying type has room up to
        /// 1 &lt;&lt; 30, and 1 &lt;&lt; 31 would be negative.
        /// </summary>
        NOT_AVAILABLE_DEPARTMENT=1<<18,
	}
    public enum Shift
    {
        /// <summary>
        /// DAY is 0, NIGHT 1 and ANY 2, all written on one line.
        /// </summary>
        DAY, NIGHT, ANY
    }
    public enum StretcherComponentState
    {
        /// <summary>
        /// Idle is 0. ReleasingMovingCharacter is last at 11.
        /// </summary>
        Idle,
        MovingCharacterWalkingToStretcher,
        MovingCharacterBringingStretcher,
        MovingToStretcher,
        WaitingOnStretcherToBeCovered,
        WaitingOnStretcher,
        MovingCharacterWalkingToPatient,
        MovingCharacterWalkingWithPatient,
        WaitingOnStretcherToBeUncovered,
        MovingToBed,
        CoveringPatient,
        ReleasingMovingCharacter,
    }
    public enum StretcherUse
    {
        /// <summary>
        /// RETURN_STRETCHER is 0 and the default.
        /// </summary>
        RETURN_STRETCHER,
        WAIT_WITH_PATIENT_RETURN_STRETCHER,
        LEAVE_STRETCHER,
        DESTROY_STRETCHER
    }
    public enum DiagnosisResult
    {
        /// <summary>
        /// NONE is 0, so an unset result reads NONE rather than DIAGNOSED.
        /// </summary>
        NONE,
        DIAGNOSED,
        COMPLICATED,
    }
    public enum DiagnosticApproach
    {
        /// <summary>
        /// WAIT_TO_BE_CERTAIN is 0 and the default.
        /// </summary>
        WAIT_TO_BE_CERTAIN,
        RANDOM,
        AMBIGUOUS,
        FIRST
    }
    /// <summary>
    /// Stored as a byte, so a value takes one byte. DIRT is 0 and BLOOD is 1.
    /// </summary>
    public enum DirtType : byte
    {
        DIRT, 
        BLOOD
    }
    public enum MedicalConditionChange
    {
        /// <summary>
        /// None is 0. DeathTriggered is 3.
        /// </summary>
        None,
        SymptomActivated,
        Collapse,
        DeathTriggered
    }
    [System.FlagsAttribute]
    public enum RoomValidity
    {
        /// <summary>
        /// OK is a bit, 1, not zero, so a default RoomValidity of 0 matches no named member and
        /// does not read as OK. MISSING_EQUIPMENT | MISSING_STAFF gives 6, and OK can sit in the
        /// same value as the failure bits.
        /// </summary>
        OK = 1 << 0,
        MISSING_EQUIPMENT = 1 << 1,
        MISSING_STAFF = 1 << 2,
        INACCESSIBLE = 1 << 3,
        DEPARTMENT_CLOSED = 1 << 4,
        INACCESSIBLE_PATIENTS = 1 << 5
    }
    public enum PaymentCategory
    {
        /// <summary>
        /// The numbers 0 to 5 are explicit. EVENTS here is 4, one less than ExpenseCategory.EVENTS.
        /// </summary>
        INSURANCE_CLINIC = 0,
        INSURANCE_HOSPITALIZED = 1,
        FOOD = 2,
        INSURANCE_OBJECTIVES = 3,
        EVENTS = 4,
        BUILDING_REFUNDS = 5,
    }
    public enum MovementResult			/* result of a movement function call */
    {
        /// <summary>
        /// NONE is 0, so a movement call result that was never assigned reads NONE.
        /// </summary>
        NONE,
        NEXT_SEGMENT,
        DESTINATION,
        BLOCKED
    };
    public enum MovementType
    {
        /// <summary>
        /// WALKING is 0 and the default.
        /// </summary>
        WALKING,
        RUNNING
    }
    public enum LopitalTypes : uint
    {
        #region CharacterTypes
        /// <summary>
        /// Character types start at 1, so 0 names no type. The list runs up to CharacterLast = 11,
        /// the value just after the final character type. Adding a character before CharacterLast
        /// moves it up by one. The block can grow to 63 before it meets Door = 64.
        /// </summary>
        CharacterPatient = 1,
        CharacterDoctor,
        CharacterNurse,
        CharacterJanitor,
        CharacterPedestrian,
        CharacterTestScript,
        CharacterLabSpecialist,
        CharacterParamedic,
        CharacterVisitor,
        CharacterPatientInBed,
        CharacterLast,
        #endregion
        /// <summary>
        /// A second block starts at 64, so Room is 65 and Department 66. The uint base means no
        /// member can be negative.
        /// </summary>
        Door = 64,
        Room,
        Department,
        /// <summary>
        /// Objects start a third block at 72, so CompositeObject is 73 and PrefabInstance 74.
        /// </summary>
        TileObject = 72,
        CompositeObject,
        PrefabInstance,
        /// <summary>
        /// Scripts and other runtime entries start at 96, so EventScript is 97, Ambulance 98 and
        /// LabProcedure 99.
        /// </summary>
        ProcedureScript = 96,
        EventScript,
        Ambulance,
        LabProcedure,
    }
    public enum LyingInteractionPositions
    {
        /// <summary>
        /// Values run 0 to 6 from LEFT to HEAD, all written on one line.
        /// </summary>
        LEFT, LEFT_BOTTOM, RIGHT, RIGHT_BOTTOM, COLLAPSED_LEFT, COLLAPSE_RIGHT, HEAD
    }
    public enum PlacementValidationResult
    {
       /// <summary>
       /// These numbers do not follow the order the members are written in. ALLOWED is 0 and the
       /// other allowed results are 13 to 16. The refusals are 1 to 12, 19 to 23 and 25, with 17, 18
       /// and 24 set apart. A single numeric range can therefore not tell allowed from refused. A
       /// new member needs a number no one uses yet, such as 26.
       /// </summary>
       ALLOWED = 0,
	   ALLOWED_ROOM = 13,
	   ALLOWED_CROPS_ROOM = 14,
	   ALLOWED_NOT_ACCESSIBLE=15,
       ALLOWED_ADDS_FOUNDATIONS = 16,
       NOT_ALLOWED_BLOCKED = 1,
        NOT_ALLOWED_BLOCKED_ALREADY_PLACED = 2,
        NOT_ALLOWED_BLOCKING_NEIGHBOURS = 3,
        NOT_ALLOWED_ATTACHMENT_NO_PARENT = 4,
        NOT_ALLOWED_ATTACHMENT_WRONG_PARENT = 5,
        NOT_ALLOWED_NO_ACCESS = 6,
        NOT_ALLOWED_NO_WALL = 7,
        NOT_ALLOWED_ONLY_INDOORS = 8,
        NOT_ALLOWED_ONLY_OUTDOORS = 9,
        NOT_ALLOWED_LOCKED_AREA=10,
        NOT_ALLOWED_ROOF=11,
        NOT_ALLOWED_TOO_CLOSE = 12,
        NOT_ALLOWED_BLOCKED_ROOM = 19,
        NOT_ALLOWED_AT_DEPARTMENT = 20,
        NOT_ALLOWED_LOCKED_INSURANCE = 21,
        NOT_ALLOWED_LIMIT_REACHED = 22,
        NOT_ALLOWED_IN_MIDAIR = 23,
        MISSING_REQUIREMENT = 17,
        SIZE_REQUIREMENT_NOT_MATCHED = 18,
        CONNECTED = 24,
        NOT_ALLOWED_IS_OUT_OF_BOUNDS = 25
    };
    public enum ParamedicState
    {
        /// <summary>
        /// Idle is 0. The three Overriden stretcher states are 1 to 3.
        /// </summary>
        Idle,
        OverridenGoingToStretcher,
        OverridenMovingStretcher,
        OverridenReturningStretcher
    }
    public enum PlayerMode
    {
        /// <summary>
        /// The values match PatientControlMode, AI = 0 and PlayerControl = 1, but moving a value
        /// between the two enums needs an explicit cast.
        /// </summary>
        AI,
        PlayerControl
    }
    public enum SlideComponentState
    {
        /// <summary>
        /// Idle is 0, and the four members run 0 to 3 in written order, ending with SlidingOut.
        /// </summary>
        Idle,
        SlidingIn,
        IdleIn,
        SlidingOut
    }
    public enum TileObjectValidity
    {
        /// <summary>
        /// Ok is 0 here, so a default TileObjectValidity reads Ok, unlike RoomValidity, where 0 is
        /// not OK.
        /// </summary>
        Ok,
        Blocked,
        MisisngRequirement
    }
    public enum UseComponentMode
    {
        /// <summary>
        /// SINGLE_USE is 0 and the default.
        /// </summary>
        SINGLE_USE,
        UNTIL_INTERRUPTED
    }
    public enum UseComponentState
    {
        /// <summary>
        /// IDLE is 0. FINISHING is 3.
        /// </summary>
        IDLE,
        STARTING,
        USING,
        FINISHING
    }
    public enum WalkState
    {
        /* normal states */
        Idle,
        /// <summary>
        /// Idle is 0, so a default walk state reads Idle.
        /// </summary>
        DestinationSet,         /* we have a new destination but it has not been used to build the path yet */
        LookingForPath,         /* just looking for path, not moving */
        LookingForPathFallback, /* just looking for path, not moving, another try. */
        NoPath,                 /* no path was found */
        StandingUp,             /* we're moving up to change floors, not using the path */
        Walking,                /* we're walking the path */
        SittingDown,            /* we're moving down to change floors, not using the path */
        ChangingFloor,          /* we're standing on the landing tile, looking for a path */
    }
    #endregion
    #region Structs 8d914560846a42f998b1d1c57d2533ed
    /// <summary>
    /// A value type of public fields. A new or default instance has every count at 0 and every bool
    /// false, and assigning or passing one copies all its fields, so changing a copy leaves the
    /// source unchanged.
    /// </summary>
    public struct DepartmentValidity
    {
        /// <summary>
        /// Pairs bools with day and night counts. Nothing in this struct ties a bool to its counts,
        /// so each is set on its own.
        /// </summary>
        public bool m_outpatientRooms;
        public int m_outpatientDoctors;
        public int m_outpatientSpecialists;
        public int m_receptionists;
        public bool m_inpatientRooms;
        public int m_inpatientDoctorsDay;
        public int m_inpatientDoctorsNight;
        public int m_inpatientNursesDay;
        public int m_inpatientNursesNight;
        public int m_inpatientStretcherCount;
        public int m_surgeonsDay;
        public int m_surgeonAssistCountDay;
        public int m_surgeonsNight;
        public int m_surgeonAssistCountNight;
        public int m_surgeryNursesDay;
        public int m_surgeryNursesNight;
        public int m_anesthesiologistsDay;
        public int m_anesthesiologistsNight;
        public bool m_inpatientStaff;
        public bool m_inpatientStaffDay;
        public bool m_inpatientStaffNight;
        public bool m_surgeryStaff;
        public bool m_surgeryStaffNight;
    }
    /// <summary>
    /// Like DepartmentValidity, a value type whose counts all start at 0 and are copied whole on
    /// assignment.
    /// </summary>
    public struct DepartmentWorkspaceStatistics
    {
        public int m_receptionWorkspaceCount;
        public int m_outpatientOfficeCount;
        public int m_onCallWorkspaceCount;
        public int m_nursesStationWorkspaceCount;
        public int m_statlabWorkspaceCount;
        public int m_xrayWorkspaceCount;
        public int m_cleaningCartCount;
    }
    #endregion
    #region Classes 8d914560846a42f998b1d1c57d2533ed
    public enum AccessRights
    {
        /// <summary>
        /// The sums work out to 1, 2, 10, 20 and 30, rising in written order, so the levels can be
        /// compared as ints once cast.
        /// </summary>
        PEDESTRIAN = 1,
        PATIENT = 1 + 1,
        PATIENT_PROCEDURE = 1 + 1 + 8,
        BIOHAZARD = 1 + 1 + 8 + 10,
        STAFF = 1 + 1 + 8 + 10 + 10,
    };
    public enum AddExperienceResult
    {
        /// <summary>
        /// NONE is 0, so an unset result reads NONE, and LEVEL_UP is 1.
        /// </summary>
        NONE,
        LEVEL_UP,
    }
    public enum DoorState
    {
        /// <summary>
        /// Idle is 0 and the default.
        /// </summary>
        Idle,
        Opening,
        Closing
    }
    public enum DressCodeCategories
    {
        /// <summary>
        /// DRESS_CODE_DOCTORS_CLINIC is 0. DRESS_CODE_JANITORS is last at 5.
        /// </summary>
        DRESS_CODE_DOCTORS_CLINIC,
        DRESS_CODE_DOCTORS_ON_CALL,
        DRESS_CODE_SURGERY,
        DRESS_CODE_NURSES,
        DRESS_CODE_TECHNOLOGISTS,
        DRESS_CODE_JANITORS
    }
    public enum DressLevel
    {
        /// <summary>
        /// FULL is 0, so an unset dress level reads FULL. OXYGEN_MASK is last at 7.
        /// </summary>
        FULL,
        HALF,
        HALF_TOP,
        NONE,
        UNDERWEAR,
        FOREARM_BANDAGE,
        DOCTOR_NO_STETHOSCOPE,
        OXYGEN_MASK
    }
    public enum EquipmentListRules
    {
        /// <summary>
        /// ONLY_FREE is 0 and the default rule.
        /// </summary>
        ONLY_FREE,
        ANY,
        IGNORE,
        ONLY_FREE_SAME_FLOOR
    }
    public enum NotificationLevel
    {
        /// <summary>
        /// NOT_SET, at 0, is what an unset field holds, which keeps it apart from an explicit NONE,
        /// at 1.
        /// </summary>
        NOT_SET,
        NONE,
        LOG,
        POPUP
    }
    public enum NotificationPauseState
    {
        /// <summary>
        /// GAME_RUNNING is 0. GAME_PAUSED_BY_POPUP, at 2, is a separate value from GAME_PAUSED, at
        /// 1.
        /// </summary>
        GAME_RUNNING,
        GAME_PAUSED,
        GAME_PAUSED_BY_POPUP,
    }
    #endregion
};
