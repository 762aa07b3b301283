/*
 * Drives a visitor tied to one hospitalized patient. After a set hour the visitor walks to the
 * left side of the patient's bed and talks if the patient is in it. Otherwise it waits up to one
 * in-game hour, then walks back to a random spawn point. Update adds frame time and dispatches on
 * the stored state; SwitchState zeroes that time, so the 30-second talk and the one-hour wait
 * count from entering their states. m_visited allows one visit per day, OnDayStart clears it
 * through SetupVisit, and Finish ends the visit early.
 */
using UnityEngine;

namespace Solrelix
{
    public class BehaviorVisitorPersistentData
    {
        public BehaviorVisitorState m_state;
        public float m_timeInState;

        /// <summary>
        /// In-game hour after which the visit may begin; SetupVisit sets it to 14.
        /// </summary>
        public float m_visitTimeHours;
        /// <summary>
        /// Set once a round trip or Finish completes; while it is true, Idle starts no new visit.
        /// </summary>
        public bool m_visited;
        public bool m_done;

        /// <summary>
        /// Stored as an ID pointer so it persists across saves; Finish sets it to null.
        /// </summary>
        public GLib.EntityIDPointer<GLib.Entity> m_patient;
    }

    public class BehaviorVisitor : Behavior
    {
        public BehaviorVisitorPersistentData m_state;

        //-----------------------------------------------------------------------------

        public BehaviorVisitor(GLib.Entity entity, GLib.Entity patient)
            : base(entity)
        {
            m_state = new BehaviorVisitorPersistentData();

            m_state.m_state = BehaviorVisitorState.Uninitialized;
            m_state.m_patient = patient;

            // The first visit is armed at creation, so no day start is needed before it can
            // happen.
            SetupVisit();
        }

        //-----------------------------------------------------------------------------

        public BehaviorVisitor(GLib.Entity character, BehaviorVisitorPersistentData stateData)
            : base(character)
        {
            // Loaded data is used as-is, including m_visited and the visit hour.
            m_state = stateData;
        }

        //-----------------------------------------------------------------------------

        public override void AddToHospital()
        {
        }

        //-----------------------------------------------------------------------------

        public void SwitchState(BehaviorVisitorState state)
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
                case BehaviorVisitorState.Uninitialized:
                    Init();
                    break;
                case BehaviorVisitorState.Idle:
                    UpdateStateIdle();
                    break;
                case BehaviorVisitorState.Walking:
                    UpdateStateWalking();
                    break;
                case BehaviorVisitorState.WaitingForPatient:
                    UpdateStateWaitingForPatient();
                    break;
                case BehaviorVisitorState.TalkingToPatient:
                    UpdateStateTalkingToPatient();
                    break;
                case BehaviorVisitorState.WalkingBack:
                    UpdateStateWalkingBack();
                    break;
                default:
                    break;
            }
        }

        //-----------------------------------------------------------------------------

        private void Init()
        {
            SwitchState(BehaviorVisitorState.Idle);
        }

        private void UpdateStateIdle()
        {
            // Needs all three: not yet visited, past the visit hour, and the patient in its own
            // bed. At 13.9 hours nothing happens; at 14.1 with the patient in bed the walk starts.
            if (!m_state.m_visited && DayTime.Instance.GetDayTimeHours() > m_state.m_visitTimeHours
                && m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsInOwnBed())
            {
                // The target is the patient's left lying interaction position, on the patient's
                // floor.
                this.GetComponent<WalkComponent>().SetDestination(
                    m_state.m_patient.GetEntity().GetComponent<BehaviorPatient>().GetLyingInteractionPosition(LyingInteractionPositions.LEFT),
                    m_state.m_patient.GetEntity().GetComponent<WalkComponent>().GetFloorIndex(),
                    MovementType.WALKING);

                SwitchState(BehaviorVisitorState.Walking);
            }
        }

        private void UpdateStateWalking()
        {
            if (!this.GetComponent<WalkComponent>().IsBusy())
            {
                this.GetComponent<AnimModelComponent>().PlayAnimation("stand_idle", true);

                // The patient may have left the bed during the walk, so the bed is checked again
                // on arrival.
                if (!m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsInOwnBed())
                {
                    SwitchState(BehaviorVisitorState.WaitingForPatient);
                }
                else
                {
                    StartTalking();
                }
            }
        }

        private void UpdateStateWaitingForPatient()
        {
            if (m_state.m_patient.GetEntity().GetComponent<HospitalizationComponent>().IsInOwnBed())
            {
                StartTalking();
            }
            else if (DayTime.Instance.RealTimeSecondsToIngameTimeHours(m_state.m_timeInState) > 1.0f)
            {
                // Shows an unhappy bubble for 5 seconds, then heads for a random spawn position on
                // floor 0.
                this.GetComponent<SpeechComponent>().SetBubble("BUBBLE_UNHAPPY", 5.0f);

                this.GetComponent<WalkComponent>().SetDestination(
                    MapScriptInterface.Instance.GetRandomSpawnPosition(),
                    0,
                    MovementType.WALKING);

                SwitchState(BehaviorVisitorState.WalkingBack);
            }
        }

        private void UpdateStateTalkingToPatient()
        {
            // The talk lasts a fixed 30 seconds of summed deltaTime, not game hours.
            if (m_state.m_timeInState > 30.0f)
            {
                this.GetComponent<WalkComponent>().SetDestination(
                    MapScriptInterface.Instance.GetRandomSpawnPosition(),
                    0,
                    MovementType.WALKING);

                SwitchState(BehaviorVisitorState.WalkingBack);
            }
        }

        private void UpdateStateWalkingBack()
        {
            // the visitor has arrived back at spawn
            if (!this.GetComponent<WalkComponent>().IsBusy())
            {
                // Returning to Idle with m_visited set blocks another trip until OnDayStart calls
                // SetupVisit.
                SwitchState(BehaviorVisitorState.Idle);
                m_state.m_visited = true;
            }
        }

        private void StartTalking()
        {
            this.GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5.0f);
            // Both visitor and patient show the happy bubble, each for 5 seconds.
            m_state.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_HAPPY", 5.0f);

            SwitchState(BehaviorVisitorState.TalkingToPatient);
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
            return m_state.m_state == BehaviorVisitorState.Uninitialized
                || m_state.m_state == BehaviorVisitorState.Idle;
        }

        public override AccessRights GetAccessRights()
        {
            return AccessRights.PATIENT_PROCEDURE;
        }

        public override void OnDayStart()
        {
            // Only a visitor that still has a patient is armed for a new visit on the new day.
            if (m_state.m_patient == null)
            {
            }
            else
            {
                SetupVisit();
            }
        }

        public void SetupVisit()
        {
            m_state.m_visited = false;
            // The start hour is fixed, so every day's visit becomes possible at hour 14.
            m_state.m_visitTimeHours = 14.0f;
        }

        public void Finish()
        {
            // Idle checks m_visited before touching the patient, so setting it here also keeps
            // Idle from reading the cleared patient.
            m_state.m_visited = true;
            m_state.m_patient = null;

            // Without a patient to reach or wait for, the visitor heads back to spawn.
            if (m_state.m_state == BehaviorVisitorState.Walking
                || m_state.m_state == BehaviorVisitorState.WaitingForPatient)
            {
                // A visitor already talking is not redirected; it still leaves after its 30
                // seconds.
                this.GetComponent<WalkComponent>().SetDestination(
                    MapScriptInterface.Instance.GetRandomSpawnPosition(),
                    0,
                    MovementType.WALKING);

                SwitchState(BehaviorVisitorState.WalkingBack);
            }
        }
    }
}
