/*
 * Drives a paramedic character as a small state machine whose entire state lives in one
 * XML-serializable data object, so a save can restore it exactly. Update advances the state timer
 * and dispatches on the current state; the going-to-stretcher and moving-stretcher states are
 * entered through ReceiveMessage and do no per-frame work here. ReturnStretcher starts a return
 * trip by attaching both stretcher halves and setting a walk destination.
 * UpdateStateReturningStretcher then waits for the walk to end, releases and places the halves,
 * and goes back to Idle. While pushing, look-ahead and door-opening distances grow from 1 to 3 and
 * walk animations get stretcher variants.
 */
using UnityEngine;
using GLib;
using System.Xml.Serialization;

namespace Solrelix
{
    //========================================

    [XmlRootAttribute]
    public class BehaviorParamedicPersistentData
    {
        /// <summary>
        /// Current state; Update dispatches on it, and IsFree and IsPushingStretcher read it.
        /// </summary>
        public ParamedicState   m_paramedicState;

        /// <summary>
        /// Seconds spent in the current state: Update adds each frame's delta, and SwitchState
        /// resets it to zero.
        /// </summary>
        public float            m_timeInState = 0.0f;
        /// <summary>
        /// Only read by IsHidden; nothing in this class sets it.
        /// </summary>
        public bool             m_hidden = false;

        /// <summary>
        /// The two halves of the stretcher being returned, set by ReturnStretcher and cleared to
        /// null once the return completes.
        /// </summary>
        public EntityIDPointer<TileObject> m_stretcherPatientSide;
        public EntityIDPointer<TileObject> m_stretcherParamedicSide;
        /// <summary>
        /// Stored by ReturnStretcher; on arrival the paramedic faces this direction rotated 90
        /// degrees clockwise.
        /// </summary>
        public Direction        m_stretcherOrientation;
        /// <summary>
        /// Must be null for IsFree to return true; ReturnStretcher clears it.
        /// </summary>
        public EntityIDPointer<Entity> m_currentPatient;
    }

    //========================================

    public class BehaviorParamedic : Behavior
    {
        /// <summary>
        /// GetPersistentData returns this reference itself, so the saved object and the live state
        /// are the same instance.
        /// </summary>
        public BehaviorParamedicPersistentData m_state;

        public BehaviorParamedic(Entity character)
            : base(character)
        {
            m_state = new BehaviorParamedicPersistentData();
        }

        /// <summary>
        /// Restores a loaded character by adopting the deserialized state object directly.
        /// </summary>
        public BehaviorParamedic(Entity character, BehaviorParamedicPersistentData state) 
            : base(character)
        {
            m_state = state;
        }

        //========================================
        
        public override void AddToHospital()
        {
            EmployeeComponent comp = GetComponent<EmployeeComponent>();
            // On joining the hospital the paramedic is assigned the map's default department.
            comp.m_state.m_department = MapScriptInterface.Instance.GetDefaultDepartment();
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Use this instead of assigning m_paramedicState directly so the state timer restarts at
        /// zero.
        /// </summary>
        public void SwitchState(ParamedicState state)
        {
            m_state.m_paramedicState = state;
            m_state.m_timeInState = 0.0f;

            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
                m_entity.Log("Character " + m_entity.Name + " switched to " + m_state.m_paramedicState);
        }

        public override void Update(float deltaTime)
        {
	        // The timer runs in every state, including those with no per-frame logic.
	        m_state.m_timeInState += deltaTime;

	        switch (m_state.m_paramedicState)
	        {
	        case ParamedicState.Idle:
                UpdateStateIdle();
                break;
            // The overridden stretcher states are entered through ReceiveMessage and do nothing
            // each frame.
            case ParamedicState.OverridenGoingToStretcher:
                break;
            case ParamedicState.OverridenMovingStretcher:
                break;
            case ParamedicState.OverridenReturningStretcher:
                UpdateStateReturningStretcher();
                break;
	        }
        }

        bool IsAtWorkplace(EmployeeComponent employeeComponent)
        {
            return false;
        }

        void UpdateStateIdle()
        {
        }

        void UpdateStateReturningStretcher()
        {
            // Nothing happens until the WalkComponent reports it is no longer busy, so this check
            // repeats every frame of the walk.
            if (!GetComponent<WalkComponent>().IsBusy())
            {
                GetComponent<AnimModelComponent>().m_state.m_direction = MapEditorController.RotateDirection90CW(m_state.m_stretcherOrientation);
                GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

                // Both halves get the same Update(1, 0) call as in ReturnStretcher before being
                // detached.
                m_state.m_stretcherParamedicSide.GetEntity().Update(1, 0);
                m_state.m_stretcherPatientSide.GetEntity().Update(1, 0);
                // Clearing User on both halves means a later ReturnStretcher sees them as unowned
                // and attaches them again.
                m_state.m_stretcherParamedicSide.GetEntity().SetAttachedToCharacter(false);
                m_state.m_stretcherParamedicSide.GetEntity().User = null;
                m_state.m_stretcherPatientSide.GetEntity().SetAttachedToCharacter(false);
                m_state.m_stretcherPatientSide.GetEntity().User = null;
                m_state.m_stretcherParamedicSide.GetEntity().StopSounds();

                // Each half is committed to its move position, converted to integer tile
                // coordinates.
                MapScriptInterface.Instance.MoveObject(m_state.m_stretcherParamedicSide.GetEntity(), m_state.m_stretcherParamedicSide.GetEntity().m_state.m_movePosition.ToVector2i());
                MapScriptInterface.Instance.MoveObject(m_state.m_stretcherPatientSide.GetEntity(), m_state.m_stretcherPatientSide.GetEntity().m_state.m_movePosition.ToVector2i());

                // Composite objects at the paramedic-side position are removed only when the walk
                // ended on floor 0; on any other floor a warning is logged and they are left in
                // place.
                if (GetComponent<WalkComponent>().GetFloorIndex() == 0)
                    Hospital.Instance.GetGroundFloor().RemoveCompositeObjects(m_state.m_stretcherParamedicSide.GetEntity().m_state.m_position, true, false);
                else
                    m_entity.LogWarning("Paramedic didn't return to ground floor!");

                // The pointers are dropped only after every use above, so all reads of the halves
                // must come before this point.
                m_state.m_stretcherParamedicSide = null;
                m_state.m_stretcherPatientSide = null;

                SwitchState(ParamedicState.Idle);
            }
        }

        public void GoToWorkplace()
        {
        }

        bool CheckNeeds(AccessRights accessRights)
        {
            return false;
        }

        /// <summary>
        /// Calling SwitchState first resets the timer before the trip begins. The halves are
        /// attached only when the paramedic-side half is not already used by this entity; the cast
        /// to object forces a reference comparison rather than any overloaded equality.
        /// </summary>
        public void ReturnStretcher(Vector2f position, Direction orientation, int floorIndex, TileObject stretcherPatientSide, TileObject stretcherParamedicSide)
        {
            SwitchState(ParamedicState.OverridenReturningStretcher);

            m_state.m_stretcherParamedicSide = stretcherParamedicSide;
            m_state.m_stretcherPatientSide = stretcherPatientSide;
            m_state.m_stretcherOrientation = orientation;
            GetComponent<WalkComponent>().SetDestination(position, floorIndex, MovementType.WALKING);
            GetComponent<AnimModelComponent>().SetDirection(stretcherParamedicSide.GetDefaultStretcherOrientation());
            if ((object)stretcherParamedicSide.User != m_entity)
            {
                stretcherParamedicSide.SetAttachedToCharacter(true);
                stretcherParamedicSide.User = m_entity;
                stretcherPatientSide.SetAttachedToCharacter(true);
                stretcherPatientSide.User = m_entity;
            }
            // Both halves are updated whether or not they were just attached.
            stretcherParamedicSide.Update(1, 0.0f);
            stretcherPatientSide.Update(1, 0.0f);
            m_state.m_currentPatient = null;
        }

        /// <summary>
        /// State is assigned directly rather than through SwitchState, so m_timeInState keeps
        /// running and no state change is logged. Unrecognised messages are only logged.
        /// </summary>
        public override void ReceiveMessage(Message message)
        {
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInBehaviors.m_value)
                m_entity.Log("Received message " + message.m_messageID);

            if (message.m_messageID == Messages.OVERRIDE_BY_GOING_TO_STRETCHER)
                m_state.m_paramedicState = ParamedicState.OverridenGoingToStretcher;
            else if (message.m_messageID == Messages.OVERRIDE_BY_MOVING_STRETCHER)
                m_state.m_paramedicState = ParamedicState.OverridenMovingStretcher;
            else if (message.m_messageID == Messages.CANCEL_OVERRIDE_BY_MOVING_STRETCHER)
                m_state.m_paramedicState = ParamedicState.Idle;
        }

        /// <summary>
        /// Free only when Idle, with no current patient, and not fired.
        /// </summary>
        public override bool IsFree()
        {
            return m_state.m_paramedicState == ParamedicState.Idle && m_state.m_currentPatient == null && !GetComponent<EmployeeComponent>().IsFired();
        }
        
        public override bool IsHidden()
        {
            return m_state.m_hidden;
        }

        public override bool IsBookmarked()
        {
            return false;
        }

        public override void SwitchBookmarked()
        {
        }

        static readonly string[] overridenAnimations = new string[] { "walk", "run" };
        /// <summary>
        /// Going to the stretcher does not count as pushing; only the moving and returning states
        /// do.
        /// </summary>
        bool IsPushingStretcher()
        {
            return m_state.m_paramedicState == ParamedicState.OverridenMovingStretcher || m_state.m_paramedicState == ParamedicState.OverridenReturningStretcher;
        }
        /// <summary>
        /// Pushing looks 3 tiles ahead instead of 1.
        /// </summary>
        public override int GetLookAheadDistance()
        {
            if (IsPushingStretcher())
                return 3;
            else
                return 1;
        }

        public override float GetSpeedModifier()
        {
            return 1.0f;
        }

        /// <summary>
        /// For example, "walk" becomes "walk_push_stretcher" and "run" becomes
        /// "walk_fast_push_stretcher" while pushing; every other ID, or any ID when not pushing,
        /// passes through unchanged.
        /// </summary>
        public override string GetSpecificAnimation(string animationID)
        {
            if (IsPushingStretcher() && animationID == "walk")
                return animationID + "_push_stretcher";
            else if (IsPushingStretcher() && animationID == "run")
                return "walk_fast_push_stretcher";
            else
                return animationID;
        }

        /// <summary>
        /// Doors open from 3 tiles away while pushing, otherwise from 1.
        /// </summary>
        public override int GetDoorOpeningDistance()
        {
            if (IsPushingStretcher())
                return 3;
            else
                return 1;
        }
    }
}
