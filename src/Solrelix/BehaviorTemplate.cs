/*
 * A minimal behavior state machine that starts Uninitialized, moves to Idle on its first Update
 * and then does nothing further. It keeps its state and a per-state timer in a separate
 * persistent-data object, which GetPersistentData returns. Every transition goes through
 * SwitchState so the timer restarts.
 */
using UnityEngine;

namespace Solrelix
{
    public class BehaviorTemplatePersistentData
    {
        public BehaviorTemplateState m_state;
        public float m_timeInState;
    }

    public class BehaviorTemplate : Behavior
    {
        public BehaviorTemplatePersistentData m_state;

        //-----------------------------------------------------------------------------

        public BehaviorTemplate(GLib.Entity entity)
            : base(entity)
        {
            m_state = new BehaviorTemplatePersistentData();

            // The first Update call leaves this state through Init.
            m_state.m_state = BehaviorTemplateState.Uninitialized;
        }

        //-----------------------------------------------------------------------------

        public override void AddToHospital()
        {
        }

        //-----------------------------------------------------------------------------

        public void SwitchState(BehaviorTemplateState state)
        {
            m_state.m_state = state;
            // Zeroing the timer on every switch keeps m_timeInState relative to the current state.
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
            // Accumulated every frame, even in Idle, so it always measures time since the last
            // switch.
            m_state.m_timeInState += deltaTime;

            switch (m_state.m_state)
            {
                case BehaviorTemplateState.Uninitialized:
                    Init();
                    break;
                case BehaviorTemplateState.Idle:
                    UpdateStateIdle();
                    break;
                // Any other state value is ignored and leaves the behavior unchanged.
                default:
                    break;
            }
        }

        //-----------------------------------------------------------------------------

        private void Init()
        {
            SwitchState(BehaviorTemplateState.Idle);
        }

        private void UpdateStateIdle()
        {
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
    }
}
