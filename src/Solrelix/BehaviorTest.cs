/*
 * Runs a staff-access character that finds the nearest object on its floor, reserves it, walks to
 * its use tile and then uses it in repeated single-use rounds. Update adds time and dispatches on
 * the stored state, and SwitchState restarts that timer. The two object pointers live in
 * persistent data, so a loaded character keeps its targets. OnDelete clears the objects' User when
 * the character goes away. A Transported state waits for the slide component to be idle, slides
 * between the two stored objects and then returns to Using.
 */
using UnityEngine;

using GLib;

namespace Solrelix
{
    public class BehaviorTestPersistentData
    {
        public BehaviorTestState m_state;
        public float m_timeInState;

        /// <summary>
        /// Target object: reserved in Idle, used in Using, and the start of a slide in Transported.
        /// </summary>
        public EntityIDPointer<TileObject> m_object001;
        /// <summary>
        /// End point of a slide; in this class it is only read in Transported and OnDelete.
        /// </summary>
        public EntityIDPointer<TileObject> m_object002;
    }

    public class BehaviorTest : Behavior
    {
        public BehaviorTestPersistentData m_state;

        //-----------------------------------------------------------------------------

        public BehaviorTest(Entity entity)
            : base(entity)
        {
            m_state = new BehaviorTestPersistentData();

            m_state.m_state = BehaviorTestState.Uninitialized;
        }

        //-----------------------------------------------------------------------------

        public BehaviorTest(GLib.Entity character, BehaviorTestPersistentData state)
            : base(character)
        {
            m_state = state;
            // Loading always replaces the identity with a random male doctor identity and then
            // resets the model to match it.
            GetComponent<CharacterPersonalInfoComponent>().m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo("OCCUPATION_DOCTOR", "GENDER_MALE");
            this.GetComponent<AnimModelComponent>().Reset();
        }

        //-----------------------------------------------------------------------------

        public override void AddToHospital()
        {
        }

        //-----------------------------------------------------------------------------

        public void SwitchState(BehaviorTestState state)
        {
            m_state.m_state = state;
            m_state.m_timeInState = 0.0f;
        }

        //-----------------------------------------------------------------------------

        public override object GetPersistentData()
        {
            return m_state;
        }

        //-----------------------------------------------------------------------------

        public override void Update(float deltaTime)
        {
            m_state.m_timeInState += deltaTime;

            switch (m_state.m_state)
            {
                case BehaviorTestState.Uninitialized:
                    Init();
                    break;
                case BehaviorTestState.Idle:
                    UpdateStateIdle();
                    break;
                case BehaviorTestState.Walking:
                    UpdateStateWalking();
                    break;
                case BehaviorTestState.Using:
                    UpdateStateUsing();
                    break;
                case BehaviorTestState.Transported:
                    UpdateStateTransported();
                    break;
                default:
                    break;
            }
        }

        //-----------------------------------------------------------------------------

        private void Init()
        {
            // Starts the looping idle animation before the first object search.
            this.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);
            SwitchState(BehaviorTestState.Idle);
        }

        private void UpdateStateIdle()
        {
            TileObject closestObject = MapScriptInterface.Instance.DEBUG_FindClosestObject(this.GetComponent<WalkComponent>().GetCurrentTile(), this.GetComponent<WalkComponent>().GetFloorIndex());
            // If no object is found, the state stays Idle and the search repeats on the next
            // frame.
            if (closestObject == null)
            {
                return;
            }

            this.GetComponent<WalkComponent>().SetDestination(
                closestObject.GetDefaultUseTile(),
                closestObject.GetFloorIndex(),
                MovementType.WALKING);

            // The target is stored before the reservation so it survives a save and OnDelete can
            // release it.
            m_state.m_object001 = closestObject;
            this.GetComponent<UseComponent>().ReserveObject(closestObject);

            SwitchState(BehaviorTestState.Walking);
        }

        private void UpdateStateWalking()
        {
            // Use starts only when the character has arrived and a target is stored.
            if (!this.GetComponent<WalkComponent>().IsBusy() && m_state.m_object001 != null)
            {
                this.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(BehaviorTestState.Using);
            }
        }

        private void UpdateStateUsing()
        {
            // Each time a single use ends, the same object is reserved and used again, so this
            // state repeats for as long as m_object001 is set.
            if (!this.GetComponent<UseComponent>().IsBusy() && m_state.m_object001 != null)
            {
                this.GetComponent<UseComponent>().ReserveObject(m_state.m_object001.GetEntity());
                this.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
            }
        }

        private void UpdateStateTransported()
        {
            // Waits for any current slide to finish and for at least 5 seconds in this state.
            if (this.GetComponent<SlideComponent>().IsIdle() && m_state.m_timeInState > 5.0f)
            {
                float walkSpeed = EXHAUSTED_WALK_SPEED;
                float slideTimeMax = 2.0f;
                // Left of x 33 the slide uses speed 1.8 with up to 4 seconds; otherwise it keeps
                // the default speed and 2 seconds.
                if( this.GetComponent<WalkComponent>().m_state.m_currentPosition.m_x < 33.0f )
                {
                    walkSpeed = 1.8f;
                    slideTimeMax = 4.0f;
                }
                this.GetComponent<SlideComponent>().SlideIn(m_state.m_object001.GetEntity(), m_state.m_object002.GetEntity(),
                    walkSpeed,
                    slideTimeMax);
                // Once the slide starts, control returns to Using, which reserves m_object001
                // again when the use component is free.
                SwitchState(BehaviorTestState.Using);
            }
        }

        //-----------------------------------------------------------------------------

        public override void ReceiveMessage(Message message)
        {
        }

        public override bool IsFree()
        {
            return true;
        }

        public override bool IsHidden()
        {
            return false;
        }

        public override AccessRights GetAccessRights()
        {
            return AccessRights.STAFF;
        }

        public override Department GetDepartment()
        {
            return MapScriptInterface.Instance.GetActiveDepartment();
        }

        public void OnDelete()
        {
            // The null checks let deletion run even when no target was ever chosen.
            if (m_state.m_object001 != null)
            {
                m_state.m_object001.GetEntity().User = null;
            }

            if (m_state.m_object002 != null)
            {
                m_state.m_object002.GetEntity().User = null;
            }
        }

        private static readonly string[] overridenAnimations = new string[] { "walk" };
    }
}
