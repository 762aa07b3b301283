/*
 * Builds the game's character entities by attaching a fixed set of components for each role, and
 * rebuilds saved entities, scripts and singleton state from save records. Each staff factory
 * creates the entity with a numeric type code, adds the employee and personal info components,
 * rolls a level, and derives skills, age and age category from that level. It then attaches the
 * shared character components, a role behavior and perks before naming the entity. Patient
 * factories add hospitalization, stretcher and slide components and either randomize or set a
 * medical condition. LoadEntity picks what to build from the saved data's type and restores
 * components from their saved records in order. MakeCompatible then fills in any components or
 * needs that a loaded entity lacks.
 */
using GLib;
using System;
using UnityEngine;

namespace Solrelix
{
/// <summary>
/// Every member is static, so callers use the class without an instance; the only shared state is
/// the test counter.
/// </summary>
public class LopitalEntityFactory
{
	/// <summary>
	/// Only CreateCharacterTest uses this counter, to number test entities. It starts at 1 and is
	/// post-incremented, so the first test entity is named "Test 1" and the next "Test 2". Nothing
	/// here resets it.
	/// </summary>
	private static int sm_patientCount = 1;

    /// <summary>
    /// Common component set for newly built characters: grid, walking on the given floor from the
    /// given tile, use, animated model, procedure, speech, mood, prop and an isometric sound
    /// source. Every caller then adds a behavior and a PerkComponent itself.
    /// </summary>
    private static void AddDefaultCharacterComponents( Entity entity, Floor floor, Vector2i position )
    {
        entity.AddComponent( new GridComponent( entity ) );
        entity.AddComponent( new WalkComponent( entity, floor, position ) );
        entity.AddComponent( new UseComponent( entity ) );
        entity.AddComponent( new AnimModelComponent( entity ) );
        entity.AddComponent( new ProcedureComponent( entity ) );
        entity.AddComponent( new SpeechComponent( entity ) );
        entity.AddComponent( new MoodComponent( entity ) );
        entity.AddComponent( new PropComponent( entity ) );
        entity.AddComponent( new GLib.SoundSourceComponent( entity, SoundPositioning.Isometric ) );
    }

    /// <summary>
    /// Same set as AddDefaultCharacterComponents but without AnimModelComponent. It serves a
    /// returning patient, whose animated model is transferred from the archived entity instead of
    /// being created anew.
    /// </summary>
    private static void AddRespawnedCharacterComponents( Entity entity, Floor floor, Vector2i position )
    {
        entity.AddComponent( new GridComponent( entity ) );
        entity.AddComponent( new WalkComponent( entity, floor, position ) );
        entity.AddComponent( new UseComponent( entity ) );
        entity.AddComponent( new ProcedureComponent( entity ) );
        entity.AddComponent( new SpeechComponent( entity ) );
        entity.AddComponent( new MoodComponent( entity ) );
        entity.AddComponent( new PropComponent( entity ) );
        entity.AddComponent( new GLib.SoundSourceComponent( entity, SoundPositioning.Isometric ) );
    }

    /// <summary>
    /// Builds a nurse with type code 3, the code CreateCharacterByEntityType maps back to a nurse.
    /// The level is Random.Range(1, 4), so 1 to 3 because the integer upper bound is exclusive.
    /// Levels 1 and 2 give a young nurse and level 3 a mid-aged one.
    /// </summary>
    public static Entity CreateCharacterNurse( Floor floor, Vector2i position )
    {
        Entity entity = new Entity( string.Empty, 3U );

        entity.AddComponent( new EmployeeComponent( entity ) );
        entity.AddComponent( new CharacterPersonalInfoComponent( entity, "OCCUPATION_NURSE", null ) );
        EmployeeComponent employeeComponent = entity.GetComponent< EmployeeComponent >();
        employeeComponent.m_state.m_level = UnityEngine.Random.Range( 1, 4 );
        // The skill set is derived from the level just rolled, so the level has to be set first.
        employeeComponent.m_state.m_skillSet = SkillSet.DEBUG_CreateNurseSkillSet( employeeComponent.m_state.m_level );
        if( employeeComponent.m_state.m_level <= 2 )
        {
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_ageCategory = Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_YOUNG" );
        }
        else
        {
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_ageCategory = Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_MID" );
        }
        // Age grows with level as 15 + level * 5 plus 0 to 4: level 1 gives 20 to 24 and level 3
        // gives 30 to 34.
        entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_age =
            15 + entity.GetComponent< EmployeeComponent >().m_state.m_level * 5 + UnityEngine.Random.Range( 0, 5 );

        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorNurse( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        employeeComponent.CacheRoleCount();

        // Staff pass false to ChooseVoice; only patient characters pass true.
        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        // The display name is the role prefix plus the full name from the personal info component,
        // so it is set only after that component exists.
        entity.Name = "Nurse " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a lab specialist with type code 3, the same code a nurse gets, so
    /// CreateCharacterByEntityType turns code 3 into a nurse. The age category is always mid.
    /// </summary>
    public static Entity CreateCharacterLabSpecialist( GameDBDepartment department, Floor floor, Vector2i position )
    {
        Entity entity = new Entity( string.Empty, 3U );

        entity.AddComponent( new EmployeeComponent( entity ) );
        entity.AddComponent( new CharacterPersonalInfoComponent( entity, "OCCUPATION_LAB_SPECIALIST", null ) );
        entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_ageCategory = Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_MID" );
        entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_age =
            30 + entity.GetComponent< EmployeeComponent >().m_state.m_level * 5 + UnityEngine.Random.Range( 0, 5 );

        AddDefaultCharacterComponents( entity, floor, position );

        EmployeeComponent employeeComponent = entity.GetComponent< EmployeeComponent >();
        // The level rolls 1 to 3, and a department with a lab qualification lifts it to at least
        // 2. A roll of 1 becomes 2, while 2 and 3 stay. The skill set is then derived from the
        // department and this final level.
        employeeComponent.m_state.m_level = UnityEngine.Random.Range( 1, 4 );
        if( department.LabQualification != null )
        {
            employeeComponent.m_state.m_level = Math.Max( 2, employeeComponent.m_state.m_level );
        }
        employeeComponent.m_state.m_skillSet = SkillSet.DEBUG_CreateLabSpecialistSkillSet( department, employeeComponent.m_state.m_level );
        entity.AddComponent( new BehaviorLabSpecialist( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        employeeComponent.CacheRoleCount();

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Technologist " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a doctor with type code 2. The level is Random.Range(minLevel, 6), so minLevel to 5
    /// for a minLevel below 6; CreateCharacterByEntityType uses the default of 1. Skills come from
    /// the department and that level.
    /// </summary>
    public static Entity CreateCharacterDoctor( GameDBDepartment department, Floor floor, Vector2i position, int minLevel = 1 )
    {
        Entity entity = new Entity( string.Empty, 2U );

        entity.AddComponent( new EmployeeComponent( entity ) );
        entity.AddComponent( new CharacterPersonalInfoComponent( entity, "OCCUPATION_DOCTOR", null ) );
        EmployeeComponent employeeComponent = entity.GetComponent< EmployeeComponent >();
        // Doctor usually should have higher skills than Nurse and LabSpecialist since they manage treatment.
        employeeComponent.m_state.m_level = UnityEngine.Random.Range( minLevel, 6 );
        employeeComponent.m_state.m_skillSet = SkillSet.CreateDoctorSkillSet( department, employeeComponent.m_state.m_level );
        // Levels 1 and 2 give a young doctor aged 18 + level * 5 plus 0 up to level * 2 - 1. Level
        // 1 gives 23 or 24, and level 2 gives 28 to 31.
        if( employeeComponent.m_state.m_level <= 2 )
        {
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_age =
                18 + employeeComponent.m_state.m_level * 5 + UnityEngine.Random.Range( 0, employeeComponent.m_state.m_level * 2 );
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_ageCategory = Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_YOUNG" );
        }
        else
        {
            // Doctor could be older and with more experience.
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_age =
                15 + employeeComponent.m_state.m_level * 10 + UnityEngine.Random.Range( 0, employeeComponent.m_state.m_level * 2 );
            // Above level 2 the age is 15 + level * 10 plus 0 up to level * 2 - 1, and the
            // category follows it: up to 56 mid, up to 67 older, above that senior. Level 3 gives
            // 45 to 50, all mid. Level 4 gives 55 to 62, mid only at 55 or 56. Level 5 gives 65 to
            // 74, older up to 67 and senior from 68.
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_ageCategory =
                entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_age <= 56 ? Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_MID" )
                : ( entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_age <= 67
                    ? Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_OLDER" )
                    : Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_SENIOR" ) );
        }

        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorDoctor( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        employeeComponent.CacheRoleCount();

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Doctor " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a janitor with the same steps as the nurse, using a janitor skill set and its own age
    /// rule.
    /// </summary>
    public static Entity CreateCharacterJanitor( Floor floor, Vector2i position )
    {
        // Type code 4 is the janitor code that CreateCharacterByEntityType checks.
        Entity entity = new Entity( string.Empty, 4U );

        entity.AddComponent( new EmployeeComponent( entity ) );
        entity.AddComponent( new CharacterPersonalInfoComponent( entity, "OCCUPATION_JANITOR", null ) );
        // The role count is cached at the end, as in the other staff methods.
        EmployeeComponent employeeComponent = entity.GetComponent< EmployeeComponent >();
        employeeComponent.m_state.m_level = UnityEngine.Random.Range( 1, 4 );
        employeeComponent.m_state.m_skillSet = SkillSet.DEBUG_CreateJanitorSkillSet( employeeComponent.m_state.m_level );
        // Age is level * 18 plus 0 to 9. Level 1 gives 18 to 27 and is young; levels 2 and 3 give
        // 36 to 45 and 54 to 63 and are mid.
        entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_age =
            entity.GetComponent< EmployeeComponent >().m_state.m_level * 18 + UnityEngine.Random.Range( 0, 10 );
        if( employeeComponent.m_state.m_level == 1 )
        {
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_ageCategory = Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_YOUNG" );
        }
        else
        {
            entity.GetComponent< CharacterPersonalInfoComponent >().m_personalInfo.m_ageCategory = Database.Instance.GetEntry< GameDBAgeCategory >( "AGE_MID" );
        }

        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorJanitor( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        employeeComponent.CacheRoleCount();

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Janitor " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a paramedic with type code 8 at a fixed level 1 with an empty SkillSet and no age
    /// roll. CreateCharacterByEntityType has no branch for code 8.
    /// </summary>
    public static Entity CreateCharacterParamedic( Floor floor, Vector2i position )
    {
        Entity entity = new Entity( string.Empty, 8U );

        entity.AddComponent( new EmployeeComponent( entity ) );
        entity.AddComponent( new CharacterPersonalInfoComponent( entity, "OCCUPATION_PARAMEDIC", null ) );
        EmployeeComponent employeeComponent = entity.GetComponent< EmployeeComponent >();
        employeeComponent.m_state.m_level = 1;
        employeeComponent.m_state.m_skillSet = new SkillSet();

        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorParamedic( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(false);
        entity.Name = "Paramedic " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a patient with a random medical condition limited by the allowed mobility. Unlike the
    /// overload below, it neither picks an insurer for immobile patients nor registers the patient
    /// with its insurer. DebugAddPatients therefore does that registration itself.
    /// </summary>
    public static Entity CreateCharacterPatient( Floor floor, Vector2i position, PatientMobility allowedMobility )
    {
        // Type code 1 marks patients; the archive, returning-patient and test factories use it as
        // well.
        Entity entity = new Entity( string.Empty, 1U );

        entity.AddComponent( new CharacterPersonalInfoComponent( entity ) );
        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorPatient( entity, position ) );
        entity.AddComponent( new HospitalizationComponent( entity ) );
        entity.AddComponent( new StretcherComponent( entity ) );
        entity.AddComponent( new SlideComponent( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        // The condition is randomized before the state switch, so an immobile patient already has
        // its condition when it starts reserving an ambulance.
        entity.GetComponent< BehaviorPatient >().RandomizeMedicalCondition( allowedMobility );

        // Immobile patients start by reserving an ambulance; mobile ones keep whatever state
        // BehaviorPatient starts in.
        if( allowedMobility == PatientMobility.IMOBILE )
        {
            entity.GetComponent<BehaviorPatient>().SwitchState(PatientState.ReservingAmbulance);
        }

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(true);
        entity.Name = "Patient " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a patient with a given condition. randomSeed defaults to -1 and is passed unchanged
    /// to SetMedicalCondition, together with false as its second argument.
    /// </summary>
    public static Entity CreateCharacterPatient( Floor floor, Vector2i position, GameDBMedicalCondition medicalCondition, PatientMobility allowedMobility, int randomSeed = -1 )
    {
        Entity entity = new Entity( string.Empty, 1U );

        entity.AddComponent( new CharacterPersonalInfoComponent( entity ) );
        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorPatient( entity, position ) );
        entity.AddComponent( new HospitalizationComponent( entity ) );
        entity.AddComponent( new StretcherComponent( entity ) );
        entity.AddComponent( new SlideComponent( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        // If patient should be immobile, it should first get in ambulance, which will bring it inside.
        if( allowedMobility == PatientMobility.IMOBILE )
        {
            entity.GetComponent<BehaviorPatient>().SwitchState(PatientState.ReservingAmbulance);
            // Immobile patients get an insurer drawn from the companies InsuranceManager returns
            // for them. Mobile patients keep whatever company the personal info component already
            // holds.
            entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany = InsuranceManager.Instance.GetRandomImmobileCompany().m_gameDBInsuranceCompany.Entry;
        }

        // Insurance purchase
        InsuranceCompany patientsInsurance = InsuranceManager.Instance.GetInsuranceCompany( entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry );
        // The lookup runs after the immobile override, so the patient is counted by the insurer it
        // ends up with.
        patientsInsurance.AddSpawnedPatient( entity );

        entity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(true);
        // The condition is set last, after the BehaviorPatient component exists and the voice has
        // been chosen.
        entity.GetComponent<BehaviorPatient>().SetMedicalCondition( medicalCondition, false, randomSeed );

        entity.Name = "Patient " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Makes a slim record of a patient: a new type 1 entity that takes over its personal info,
    /// perks and animated model. It adds an ArchivedPatientComponent holding the condition's entry
    /// name and the current day. The patient must still have a BehaviorPatient with a medical
    /// condition when this runs.
    /// </summary>
    public static Entity CreateArchivedPatient( Entity patient )
    {
        Entity archivedPatient = new Entity( string.Empty, 1U );
        archivedPatient.TransferComponent( patient.GetComponent< CharacterPersonalInfoComponent >() );
        archivedPatient.TransferComponent( patient.GetComponent< PerkComponent >() );
        archivedPatient.TransferComponent( patient.GetComponent< AnimModelComponent >() );
        archivedPatient.AddComponent( new ArchivedPatientComponent( patient.GetComponent< BehaviorPatient >().m_state.m_medicalCondition.m_gameDBMedicalCondition.Entry,
                DayTime.Instance.GetDay() ) );
        archivedPatient.Name = "Patient " + archivedPatient.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return archivedPatient;
    }

    /// <summary>
    /// Rebuilds a patient from an archived entity. Personal info, perks and animated model are
    /// transferred back, the other components are made fresh, and a new condition is rolled.
    /// </summary>
    public static Entity CreateReturningPatient( Entity archivedPatient, Floor floor, Vector2i position )
    {
        Entity entity = new Entity( string.Empty, 1U );

        entity.TransferComponent( archivedPatient.GetComponent< CharacterPersonalInfoComponent >() );
        AddRespawnedCharacterComponents( entity, floor, position );
        entity.TransferComponent( archivedPatient.GetComponent< PerkComponent >() );
        entity.TransferComponent( archivedPatient.GetComponent< AnimModelComponent >() );

        entity.AddComponent( new BehaviorPatient( entity, position ) );
        entity.AddComponent( new HospitalizationComponent( entity ) );
        entity.AddComponent( new StretcherComponent( entity ) );
        entity.AddComponent( new SlideComponent( entity ) );

        // Returning patients are always rolled as mobile, whatever condition they had before.
        entity.GetComponent< BehaviorPatient >().RandomizeMedicalCondition( PatientMobility.MOBILE );

        entity.Name = "Patient " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a visitor with type code 9 whose BehaviorVisitor is tied to the given patient entity.
    /// </summary>
    public static Entity CreateVisitorForPatient( Entity patient, Floor floor, Vector2i position )
    {
        Entity entity = new Entity( string.Empty, 9U );

        entity.AddComponent( new CharacterPersonalInfoComponent( entity ) );
        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorVisitor( entity, patient ) );
        entity.AddComponent( new PerkComponent( entity ) );

        entity.Name = "Visitior " + entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.GetFullName();

        return entity;
    }

    /// <summary>
    /// Builds a pedestrian with type code 5, named when it is constructed. Unlike the other
    /// character factories, it does not set a name from the personal info afterwards.
    /// </summary>
    public static Entity CreateCharacterPedestrian( Floor floor, Vector2i position )
    {
        Entity entity = new Entity( "Pedestrian ", 5U );

        entity.AddComponent( new CharacterPersonalInfoComponent( entity ) );
        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new BehaviorPedestrian( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        return entity;
    }

    /// <summary>
    /// Test character with the patient code 1, named from sm_patientCount. Like a patient it gets
    /// stretcher and slide components, but with a BehaviorTest. CreateCharacterByEntityType reaches
    /// it through code 6, though the entity itself carries code 1.
    /// </summary>
    public static Entity CreateCharacterTest( Floor floor, Vector2i position )
    {
        Entity entity = new Entity( "Test " + sm_patientCount++, 1U );

        entity.AddComponent( new CharacterPersonalInfoComponent( entity ) );
        AddDefaultCharacterComponents( entity, floor, position );
        entity.AddComponent( new StretcherComponent( entity ) );
        entity.AddComponent( new SlideComponent( entity ) );
        entity.AddComponent( new BehaviorTest( entity ) );
        entity.AddComponent( new PerkComponent( entity ) );

        return entity;
    }

    /// <summary>
    /// Minimal character for animation checks: personal info with no occupation and the given
    /// gender, plus model, grid, walking, BehaviorAnimTest and perks. It has no use, procedure,
    /// speech, mood, prop or sound components.
    /// </summary>
    public static Entity CreateCharacterAnimTest( Floor floor, Vector2i position, string gender )
    {
        Entity entity = new Entity( "Anim Test", 1U );

        entity.AddComponent( new CharacterPersonalInfoComponent( entity, null, gender ) );
        entity.AddComponent( new AnimModelComponent( entity ) );
        entity.AddComponent( new GridComponent( entity ) );
        entity.AddComponent( new WalkComponent( entity, floor, position ) );
        entity.AddComponent( new BehaviorAnimTest( entity, position ) );
        entity.AddComponent( new PerkComponent( entity ) );

        return entity;
    }

    /// <summary>
    /// Maps a type code to a factory: 2 doctor, 1 patient, 3 nurse, 4 janitor, 6 test character.
    /// Any other code returns null, including 5, 8 and 9 from the pedestrian, paramedic and visitor
    /// factories. department is used only for doctors.
    /// </summary>
    public static Entity CreateCharacterByEntityType( GameDBDepartment department, Floor floor, Vector2i position, uint entityType, string databaseID )
    {
        if( entityType == 2U )
        {
            return CreateCharacterDoctor( department, floor, position );
        }
        if( entityType == 1U )
        {
            // A non-empty databaseID names a medical condition entry and selects the overload that
            // sets it; otherwise the condition is random. Both paths create mobile patients.
            if( !string.IsNullOrEmpty( databaseID ) )
            {
                GameDBMedicalCondition gameDBMedicalCondition = Database.Instance.GetEntry< GameDBMedicalCondition >( databaseID );
                return CreateCharacterPatient( floor, position, gameDBMedicalCondition, PatientMobility.MOBILE );
            }
            
            return CreateCharacterPatient( floor, position, PatientMobility.MOBILE );
        }
        if( entityType == 3U )
        {
            return CreateCharacterNurse( floor, position );
        }
        if( entityType == 4U )
        {
            return CreateCharacterJanitor( floor, position );
        }
        if( entityType == 6U )
        {
            return CreateCharacterTest( floor, position );
        }

        return null;
    }

    /// <summary>
    /// Spawns count patients at random spawn positions on the ground floor; a count of zero or less
    /// spawns nothing. Immobile patients need at least one inpatient department and at least one
    /// ambulance. Without them the method only logs a warning and spawns none.
    /// </summary>
    public static void DebugAddPatients( int count, PatientMobility mobility )
    {
        if( mobility == PatientMobility.IMOBILE &&
                ( !Hospital.Instance.HasAnyInpatientDepartment() ||
                  AmbulanceManager.Instance.GetAmbulanceCount() == 0 ) )
        {
            Debug.LogWarning( "Hospital can't accept immobile patients!" );
            return;
        }
        
        for( int i = 0; i < count; i++ )
        {    
            Vector2i position = MapScriptInterface.Instance.GetRandomSpawnPosition();
			
            Entity entity = CreateCharacterPatient( Hospital.Instance.GetGroundFloor(), position, mobility );
			// Visit times are staggered from the current hour by (i + 0..2) * 0.016 hours. For
			// example, the fourth patient (i = 3) with a roll of 1 gets the current hour plus
			// 0.064.
			entity.GetComponent< BehaviorPatient >().m_state.m_fVisitTime = ( DayTime.Instance.GetDayTimeHours() + ( i + UnityEngine.Random.Range( 0, 3 ) ) * 0.016f );
			
            // The patient is added to the ground floor, and its WalkComponent floor is set to that
            // same floor.
            Hospital.Instance.GetGroundFloor().AddCharacter( entity );
            entity.GetComponent< WalkComponent >().Floor = Hospital.Instance.GetGroundFloor();

            // Insurance purchase
            InsuranceCompany patientsInsurance = InsuranceManager.Instance.GetInsuranceCompany( entity.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_insuranceCompany.Entry );
            // This registration is needed because the three-argument CreateCharacterPatient does
            // not register the patient with its insurer. The lookup uses the company stored in the
            // patient's personal info.
            patientsInsurance.AddSpawnedPatient( entity );
        }
    }

    /// <summary>
    /// Builds the class name by prefixing the procedure entry's script name with the Solrelix
    /// namespace, and always registers the result with ProcedureManager.
    /// </summary>
    public static ProcedureScript InstantiateProcedureScript( GameDBProcedure procedure )
    {
        // The script class must be in the Solrelix namespace and have a constructor with no
        // parameters. If Type.GetType finds nothing or the cast fails, the script is null.
        ProcedureScript procedureScript = Activator.CreateInstance( Type.GetType( "Solrelix." + procedure.ProcedureScript ) ) as ProcedureScript;
        ProcedureManager.GetInstance().AddScript( procedureScript );
        return procedureScript;
    }

    /// <summary>
    /// Restores or creates a procedure script by class name. New scripts are always registered.
    /// Restored ones first get their saved state and a validated procedure scene, and are added to
    /// the manager only when not idle.
    /// </summary>
    public static ProcedureScript InstantiateProcedureScript( string scriptName, ProcedureScriptPersistentData persistentData = null )
    {
        ProcedureScript procedureScript = Activator.CreateInstance( Type.GetType( "Solrelix." + scriptName ) ) as ProcedureScript;

        // If we are going to serialize these objects, we should first always instantiate objects and immediately
        // give them serialized data. Otherwise, there could be a problem with some event data.
        if( persistentData != null )
        {
            // The saved state replaces the fresh script's state before IsIdle is asked, so
            // idleness is judged on the saved data.
            procedureScript.m_stateData = persistentData;
            procedureScript.m_stateData.m_procedureScene.Validate();

            if( !procedureScript.IsIdle() )
            {
                ProcedureManager.GetInstance().AddScript( procedureScript );
            }
        }
        else
        {
            ProcedureManager.GetInstance().AddScript( procedureScript );
        }

        return procedureScript;
    }

    /// <summary>
    /// Uses the same rule as the procedure script overload for global scripts looked up by class
    /// name: restored idle scripts are returned without being added to GlobalScriptManager. No
    /// scene validation happens here.
    /// </summary>
    public static GlobalScript InstantiateGlobalScript( string scriptName, GlobalScriptPersistentData persistentData = null )
    {
        GlobalScript globalScript = Activator.CreateInstance( Type.GetType( "Solrelix." + scriptName ) ) as GlobalScript;

        if( persistentData != null )
        {
            globalScript.m_stateData = persistentData;
            if( !globalScript.IsIdle() )
            {
                GlobalScriptManager.GetInstance().AddScript( globalScript );
            }
        }
        else
        {
            GlobalScriptManager.GetInstance().AddScript( globalScript );
        }

        return globalScript;
    }
    
    /// <summary>
    /// Event variant: the class name comes from the event entry, and registration follows the same
    /// idle rule.
    /// </summary>
    public static GlobalScript InstantiateGlobalScript( GameDBEvent gameDBEvent, GlobalScriptPersistentData persistentData = null )
    {
        // The script class name comes from the event entry and must be a GlobalScript in the
        // Solrelix namespace.
        GlobalScript globalScript = Activator.CreateInstance( Type.GetType( "Solrelix." + gameDBEvent.EventScriptName ) ) as GlobalScript;

        if( persistentData != null )
        {
            globalScript.m_stateData = persistentData;
            if( !globalScript.IsIdle() )
            {
                GlobalScriptManager.GetInstance().AddScript( globalScript );
            }
        }
        else
        {
            GlobalScriptManager.GetInstance().AddScript( globalScript );
        }

        // These run after the registration branch for both new and restored scripts. The event
        // reference always becomes the entry passed in, and the variation index is rolled again as
        // 0 to Variations.Length - 1, for example 0, 1 or 2 for three variations.
        globalScript.m_stateData.m_event = gameDBEvent;
        globalScript.m_stateData.m_variationIndex = UnityEngine.Random.Range( 0, gameDBEvent.Variations.Length );

        return globalScript;
    }

	/// <summary>
	/// Rebuilds one saved record on the given floor, choosing what to create by the type of its
	/// persistent data. World objects, rooms, departments, doors and ambulances become new
	/// entities. Procedure, lab procedure and global script data become scripts registered with
	/// their managers. Singleton data is applied to the existing instances and leaves the result
	/// null. A record with no persistent data becomes a plain Entity.
	/// </summary>
	public static Entity LoadEntity( EntitySave entitySave, Floor floor )
	{
		// First create entity.
		Entity loadedEntity = null;	

		if( entitySave.m_persistentData != null )
		{
			// These are regular entities.
			if( entitySave.m_persistentData is TileObjectPersistentData )
			{
				// Only tile objects take the floor in their constructor. Rooms, doors and tile
				// objects also get their floor index overwritten later in MakeCompatible.
				loadedEntity = new TileObject( entitySave.m_persistentData as TileObjectPersistentData, floor );
			}
			else if( entitySave.m_persistentData is CompositeObjectPersistentData )
			{
				loadedEntity = new CompositeObject( entitySave.m_persistentData as CompositeObjectPersistentData );
			}
			else if( entitySave.m_persistentData is PrefabInstancePersistentData )
			{
				loadedEntity = new PrefabInstance( entitySave.m_persistentData as PrefabInstancePersistentData );
			}
			else if( entitySave.m_persistentData is RoomPersistentData )
			{
				loadedEntity = new Room( entitySave.m_persistentData as RoomPersistentData );
			}
			else if( entitySave.m_persistentData is DepartmentPersistentData )
			{
				loadedEntity = new Department( entitySave.m_persistentData as DepartmentPersistentData );
			}
			// These are scripts.
			else if( entitySave.m_persistentData is ProcedureScriptPersistentData )
			{
				ProcedureScriptPersistentData procedureScriptPersistentData = entitySave.m_persistentData as ProcedureScriptPersistentData;
				// Goes through InstantiateProcedureScript, so the saved state is attached and the
				// script is registered only if it is not idle.
				loadedEntity = InstantiateProcedureScript( procedureScriptPersistentData.m_scriptName, procedureScriptPersistentData );
			}
			else if( entitySave.m_persistentData is LabProcedurePersistentData )
			{
				LabProcedurePersistentData labProcedurePersistentData = entitySave.m_persistentData as LabProcedurePersistentData;
				loadedEntity = new LabProcedure( labProcedurePersistentData );
				// Lab procedures are registered with LabProcedureManager on load, with no idle
				// check.
				LabProcedureManager.Instance.AddLabProcedure( loadedEntity as LabProcedure );
			}
			else if( entitySave.m_persistentData is GlobalScriptPersistentData )
			{
				GlobalScriptPersistentData globalScriptPersistentData = entitySave.m_persistentData as GlobalScriptPersistentData;
				loadedEntity = InstantiateGlobalScript( globalScriptPersistentData.m_scriptName, globalScriptPersistentData );
			}
            else if( entitySave.m_persistentData is AmbulancePersistentData )
            {
                loadedEntity = new Ambulance( entitySave.m_persistentData as AmbulancePersistentData );
            }
			// These are singletons.
			else if( entitySave.m_persistentData is DayTimePersistentData )
			{
				// In each singleton branch the state goes to the existing instance and
				// loadedEntity stays null. Nothing is registered and no component records are read
				// for these.
				DayTime.Instance.SetPersistentData( entitySave.m_persistentData as DayTimePersistentData );
			}
			else if( entitySave.m_persistentData is HospitalPersistentData )
			{
				Hospital.Instance.SetPersistentData( entitySave.m_persistentData as HospitalPersistentData );
			}
            else if( entitySave.m_persistentData is InsuranceManagerPersistentData )
            {
                InsuranceManager.Instance.SetPersistentData( entitySave.m_persistentData as InsuranceManagerPersistentData );
            }
			else if( entitySave.m_persistentData is NotificationManagerPersistentData )
			{
				NotificationManager.GetInstance().SetPersistentData( entitySave.m_persistentData as NotificationManagerPersistentData );
			}
			else if( entitySave.m_persistentData is BookmarkedCharacterManagerPersistentData )
			{
				BookmarkedCharacterManager.Instance.SetPersistentData( entitySave.m_persistentData as BookmarkedCharacterManagerPersistentData );
			}
			else if( entitySave.m_persistentData is DoorPersistentData )
			{
				loadedEntity = new Door( entitySave.m_persistentData as DoorPersistentData );
			}
            else if( entitySave.m_persistentData is TutorialControllerPersistentData )
            {
                TutorialController.Instance.SetPersistentData( entitySave.m_persistentData as TutorialControllerPersistentData );
            }
		}
		else
		{
			// A record without persistent data becomes a bare entity whose content comes entirely
			// from its component records.
			loadedEntity = new Entity();
		}

		// Skipped for singleton records and for persistent data of an unlisted type; both return
		// null.
		if( loadedEntity != null )
		{
			// Set entity field values.
			loadedEntity.Register( entitySave.m_name, entitySave.m_entityID );

			// Add components data.
			foreach( object entityComponentData in entitySave.m_entityComponentData )
			{
				// Components are rebuilt in saved order, each from its own record, and walking
				// uses the same floor passed in. Records of an unlisted type are skipped without
				// error.
				if( entityComponentData is GridComponentPersistentData )
				{
					loadedEntity.AddComponent( new GridComponent( loadedEntity, entityComponentData as GridComponentPersistentData ) );
				}
				else if( entityComponentData is WalkComponentPersistentData )
				{
					loadedEntity.AddComponent( new WalkComponent( loadedEntity, floor, entityComponentData as WalkComponentPersistentData ) ) ;
				}
				else if( entityComponentData is AnimModelComponentPersistentData )
				{
					loadedEntity.AddComponent( new AnimModelComponent( loadedEntity, entityComponentData as AnimModelComponentPersistentData ) );
				}
				else if( entityComponentData is UseComponentPersistentData )
				{
					loadedEntity.AddComponent( new UseComponent( loadedEntity, entityComponentData as UseComponentPersistentData ) );
				}
                else if( entityComponentData is BehaviorPatientStateData )
                {
                    loadedEntity.AddComponent( new BehaviorPatient( loadedEntity, entityComponentData as BehaviorPatientStateData ) );
                }
                else if( entityComponentData is BehaviorDoctorPrototypeData )
                {
                    loadedEntity.AddComponent( new BehaviorDoctor( loadedEntity, entityComponentData as BehaviorDoctorPrototypeData ) );
                }
                else if( entityComponentData is BehaviorNursePrototypeData )
                {
                    loadedEntity.AddComponent( new BehaviorNurse( loadedEntity, entityComponentData as BehaviorNursePrototypeData ) );
                }
                else if( entityComponentData is BehaviorJanitorStateData )
                {
                    loadedEntity.AddComponent( new BehaviorJanitor( loadedEntity, entityComponentData as BehaviorJanitorStateData ) );
                }
                else if( entityComponentData is BehaviorPedestrianPersistentData )
                {
                    loadedEntity.AddComponent( new BehaviorPedestrian( loadedEntity, entityComponentData as BehaviorPedestrianPersistentData ) );
                }
                else if( entityComponentData is BehaviorLabSpecialistData )
                {
                    loadedEntity.AddComponent( new BehaviorLabSpecialist( loadedEntity, entityComponentData as BehaviorLabSpecialistData ) );
                }
                else if( entityComponentData is BehaviorParamedicPersistentData )
                {
                    loadedEntity.AddComponent( new BehaviorParamedic( loadedEntity, entityComponentData as BehaviorParamedicPersistentData ) );
                }
                else if( entityComponentData is BehaviorTestPersistentData )
                {
                    loadedEntity.AddComponent( new BehaviorTest( loadedEntity, entityComponentData as BehaviorTestPersistentData ) );
                }
                else if( entityComponentData is BehaviorVisitorPersistentData )
                {
                    loadedEntity.AddComponent( new BehaviorVisitor( loadedEntity, entityComponentData as BehaviorVisitorPersistentData ) );
                }
                else if( entityComponentData is CharacterPersonalInfo )
                {
                    loadedEntity.AddComponent( new CharacterPersonalInfoComponent( loadedEntity, entityComponentData as CharacterPersonalInfo ) );
                }
                else if( entityComponentData is ProcedureComponentPersistentData )
                {
                    loadedEntity.AddComponent( new ProcedureComponent( loadedEntity, entityComponentData as ProcedureComponentPersistentData ) );
                }
                else if( entityComponentData is SpeechComponentPersistentData )
                {
                    loadedEntity.AddComponent( new SpeechComponent( loadedEntity, entityComponentData as SpeechComponentPersistentData ) );
                }
                else if( entityComponentData is Mood )
                {
                    loadedEntity.AddComponent( new MoodComponent( loadedEntity, entityComponentData as Mood ) );
                }
                else if( entityComponentData is EmployeeComponentPersistentData )
                {
                    loadedEntity.AddComponent( new EmployeeComponent( loadedEntity, entityComponentData as EmployeeComponentPersistentData ) );
                }
                else if( entityComponentData is AnimatedObjectComponentPersistentData )
                {
                    loadedEntity.AddComponent( new AnimatedObjectComponent( loadedEntity, entityComponentData as AnimatedObjectComponentPersistentData ) );
                }
                else if( entityComponentData is PerkSet )
                {
                    loadedEntity.AddComponent( new PerkComponent( loadedEntity, entityComponentData as PerkSet ) );
                }
                else if( entityComponentData is PropComponentPersistentData )
                {
                    loadedEntity.AddComponent( new PropComponent( loadedEntity, entityComponentData as PropComponentPersistentData ) );
                }
                else if( entityComponentData is ArchivedPatientComponentPersistentData )
                {
                    loadedEntity.AddComponent( new ArchivedPatientComponent( loadedEntity, entityComponentData as ArchivedPatientComponentPersistentData ) );
                }
                else if( entityComponentData is HospitalizationComponentPersistentData )
                {
                    loadedEntity.AddComponent( new HospitalizationComponent( loadedEntity, entityComponentData as HospitalizationComponentPersistentData ) );
                }
                else if( entityComponentData is StretcherComponentPersistentData )
                {
                    loadedEntity.AddComponent( new StretcherComponent( loadedEntity, entityComponentData as StretcherComponentPersistentData ) );
                }
                else if( entityComponentData is SlideComponentPersistentData )
                {
                    loadedEntity.AddComponent( new SlideComponent( loadedEntity, entityComponentData as SlideComponentPersistentData ) );
                }
            }

			// Make legacy code compatible.
			MakeCompatible( loadedEntity, floor );
		}

		return loadedEntity;
	}

	/// <summary>
	/// Brings a loaded entity to the shape the factories produce: it rewrites floor indices, adds
	/// missing components, replaces outdated needs, fills empty patient perks and picks a voice.
	/// Characters with a Behavior must carry CharacterPersonalInfoComponent. Patients and employees
	/// must carry MoodComponent, and patients a PerkComponent by the time these are read, since
	/// none of these reads is null-checked.
	/// </summary>
	private static void MakeCompatible( Entity loadedEntity, Floor floor )
	{
		// Rooms, tile objects and doors take the index of the floor they are loaded onto,
		// replacing the saved index.
		if( loadedEntity is Room )
		{
			( loadedEntity as Room ).m_roomPersistentData.m_floorIndex = floor.m_floorIndex;
		}
		if( loadedEntity is TileObject )
		{
			TileObject tileObject = loadedEntity as TileObject;
			tileObject.m_state.m_floorIndex = floor.m_floorIndex;
			// Tile objects without an animated object component get a fresh one.
			if( loadedEntity.GetComponent< AnimatedObjectComponent >() == null )
			{
				loadedEntity.AddComponent( new AnimatedObjectComponent( loadedEntity ) );
			}
		}
		if( loadedEntity is Door )
		{
			( loadedEntity as Door ).m_state.m_floorIndex = floor.m_floorIndex;
		}
		// Entities with a Behavior component get perks, props and an isometric sound source if
		// they lack them. This runs before the patient checks below, which read the PerkComponent.
		if( loadedEntity.GetComponent< Behavior >() != null && loadedEntity.GetComponent< PerkComponent >() == null )
		{
			loadedEntity.AddComponent( new PerkComponent( loadedEntity ) );
		}
		if( loadedEntity.GetComponent< Behavior >() != null && loadedEntity.GetComponent< PropComponent >() == null )
		{
			loadedEntity.AddComponent( new PropComponent( loadedEntity ) );
		}
		if( loadedEntity.GetComponent< Behavior >() != null && loadedEntity.GetComponent< GLib.SoundSourceComponent >() == null )
		{
			loadedEntity.AddComponent( new GLib.SoundSourceComponent( loadedEntity, SoundPositioning.Isometric ) );
		}
        // Any further employee fixes are left to the employee component's own FixCompatibility.
        if( loadedEntity.GetComponent< EmployeeComponent >() != null )
        {
            loadedEntity.GetComponent< EmployeeComponent >().FixCompatibility();
        }

        // A patient with fewer than five needs gets the full patient needs set. This replaces the
        // whole list, so a record holding four needs loses all four values.
        if( loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<MoodComponent>().m_state.m_needs.Count < 5 )
        {
            loadedEntity.GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreatePatientNeeds();
        }

        // This runs before the reveal below, so a patient given the demo perk set also has those
        // perks revealed.
        if( loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<PerkComponent>().m_perkSet.m_perks.Count == 0 )
        {
            loadedEntity.GetComponent<PerkComponent>().m_perkSet = PerkSet.DEMO_CreatePatientPerkSet();
        }
        if( loadedEntity.GetComponent<BehaviorPatient>() != null )
        {
            // Every patient's perks are revealed on load, with false passed to RevealAllPerks.
            loadedEntity.GetComponent<PerkComponent>().RevealAllPerks(false);
        }
        if( loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<HospitalizationComponent>() == null )
        {
            loadedEntity.AddComponent( new HospitalizationComponent( loadedEntity ) );
        }

        // A patient whose needs lack the patient hunger need also gets a fresh patient needs set,
        // replacing all current needs.
        if( loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<MoodComponent>().GetNeed( "NEED_HUNGER_PATIENT" ) == null )
        {
            loadedEntity.GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreatePatientNeeds();
        }
        // Employees whose needs lack the staff hunger need get the employee needs set, again
        // replacing every current need.
        if( loadedEntity.GetComponent<EmployeeComponent>() != null && loadedEntity.GetComponent<MoodComponent>().GetNeed( "NEED_HUNGER_STAFF" ) == null )
        {
            loadedEntity.GetComponent<MoodComponent>().m_state.m_needs = NeedsFactory.CreateEmployeeNeeds();
        }
        // Stretcher and slide components are added to patients if missing, matching the patient
        // factories.
        if( loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<StretcherComponent>() == null )
        {
            loadedEntity.AddComponent( new StretcherComponent( loadedEntity ) );
        }
        if( loadedEntity.GetComponent<BehaviorPatient>() != null && loadedEntity.GetComponent<SlideComponent>() == null )
        {
            loadedEntity.AddComponent( new SlideComponent( loadedEntity ) );
        }
        // If it is a character, choose voice.
        if( loadedEntity.GetComponent<Behavior>() != null )
        {
            // A voice is chosen again for every loaded character with a Behavior, passing true for
            // patients and false otherwise, as the factories do.
            loadedEntity.GetComponent<CharacterPersonalInfoComponent>().ChooseVoice(loadedEntity.GetComponent<BehaviorPatient>() != null);
        }
	}
}
}
