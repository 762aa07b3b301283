/*
 * Moves an ambient pedestrian through a repeating loop: wait at spawn, walk to a destination, wait
 * there, walk back, then start again. Update adds frame time to m_timeInState and dispatches on
 * the stored state. Every transition goes through SwitchState, which zeroes that timer, so each
 * wait counts from entering the current state. GetPersistentData returns the data object as-is,
 * and the second constructor takes it back to resume a saved pedestrian. The pedestrian is hidden
 * whenever it is not walking.
 */
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// State that survives saving; the two random times are drawn once per pedestrian and are not
    /// redrawn when the loop repeats.
    /// </summary>
    public class BehaviorPedestrianPersistentData
    {
        public BehaviorPedestrianState m_state;
        public float m_timeInState;

        /// <summary>
        /// Earliest in-game hour, drawn between 6 and 10, after which the pedestrian may leave a
        /// waiting state.
        /// </summary>
        public float m_timeOfAppearance;
        /// <summary>
        /// Minimum seconds, summed from deltaTime, spent in Idle or IdleAtDestination before moving
        /// on.
        /// </summary>
        public float m_respawnTimeSeconds;
    }

    public class BehaviorPedestrian : Behavior
    {
        public BehaviorPedestrianPersistentData m_state;

        //-----------------------------------------------------------------------------

        public BehaviorPedestrian(GLib.Entity entity)
            : base(entity)
        {
            m_state = new BehaviorPedestrianPersistentData();

            m_state.m_state = BehaviorPedestrianState.Uninitialized;

            // Float Random.Range includes both ends, so hours fall in 6 to 10 and waits in 10 to
            // 30 seconds.
            this.m_state.m_timeOfAppearance = Random.Range(6.0f, 10.0f);
            this.m_state.m_respawnTimeSeconds = Random.Range(10.0f, 30.0f);
        }

        //-----------------------------------------------------------------------------

        public BehaviorPedestrian(GLib.Entity character, BehaviorPedestrianPersistentData stateData)
            : base(character)
        {
            // Restores a saved pedestrian by using the passed data object directly; no new times
            // are drawn.
            m_state = stateData;
        }

        //-----------------------------------------------------------------------------

        public override void AddToHospital()
        {
        }

        //-----------------------------------------------------------------------------

        public void SwitchState(BehaviorPedestrianState state)
        {
            // Resetting the timer here is what makes each state's wait start from zero; writing
            // m_state.m_state directly would skip that.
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
            // Time is added before dispatch, so a state handler sees elapsed time that includes
            // this frame.
            m_state.m_timeInState += deltaTime;

            switch (m_state.m_state)
            {
                case BehaviorPedestrianState.Uninitialized:
                    Init();
                    break;
                case BehaviorPedestrianState.Idle:
                    UpdateStateIdle();
                    break;
                case BehaviorPedestrianState.Walking:
                    UpdateStateWalking();
                    break;
                case BehaviorPedestrianState.IdleAtDestination:
                    UpdateStateIdleAtDestination();
                    break;
                case BehaviorPedestrianState.WalkingBack:
                    UpdateStateWalkingBack();
                    break;
                default:
                    break;
            }
        }

        //-----------------------------------------------------------------------------

        private void Init()
        {
            SwitchState(BehaviorPedestrianState.Idle);
        }

        private void Reset()
        {
            // Gives the entity a fresh random identity and resets its model, so after each trip
            // the same entity shows up as a different person.
            GetComponent<CharacterPersonalInfoComponent>().m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo(null, null);
            this.GetComponent<AnimModelComponent>().Reset();
        }

        private void UpdateStateIdle()
        {
            // All three conditions must hold. With a 20 s wait and a 7.5 h appearance time, the
            // pedestrian leaves only after 20 s in Idle while the clock reads between 7.5 and 22
            // hours. Past hour 22 it stays put until the clock qualifies again.
            if (this.m_state.m_timeInState > this.m_state.m_respawnTimeSeconds
                && DayTime.Instance.GetDayTimeHours() > this.m_state.m_timeOfAppearance
                && DayTime.Instance.GetDayTimeHours() < 22.0f)
            {
                this.GetComponent<WalkComponent>().SetDestination(
                    MapScriptInterface.Instance.DEBUG_GetPedestiranDestinationPosition(),
                    0,
                    MovementType.WALKING);
                SwitchState(BehaviorPedestrianState.Walking);
            }
        }

        private void UpdateStateWalking()
        {
            // The walk component reporting not busy counts as arrival; the identity swap happens
            // only at that point.
            if (!this.GetComponent<WalkComponent>().IsBusy())
            {
                this.Reset();
                SwitchState(BehaviorPedestrianState.IdleAtDestination);
            }
        }

        private void UpdateStateIdleAtDestination()
        {
            // Uses the same timing gate and drawn values as Idle before heading back to the spawn
            // position.
            if (this.m_state.m_timeInState > this.m_state.m_respawnTimeSeconds
                && DayTime.Instance.GetDayTimeHours() > this.m_state.m_timeOfAppearance
                && DayTime.Instance.GetDayTimeHours() < 22.0f)
            {
                this.GetComponent<WalkComponent>().SetDestination(
                    MapScriptInterface.Instance.DEBUG_GetPedestiranSpawnPosition(),
                    0,
                    MovementType.WALKING);
                SwitchState(BehaviorPedestrianState.WalkingBack);
            }
        }

        private void UpdateStateWalkingBack()
        {
            if (!this.GetComponent<WalkComponent>().IsBusy())
            {
                this.Reset();
                SwitchState(BehaviorPedestrianState.Idle);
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
            // Visible only while moving between the two ends, so a pedestrian waiting at either
            // end is hidden.
            return m_state.m_state != BehaviorPedestrianState.Walking && m_state.m_state != BehaviorPedestrianState.WalkingBack;
        }

        public override AccessRights GetAccessRights()
        {
            return AccessRights.PEDESTRIAN;
        }
    }
}
