/*
 * Moves two tile objects, the ones stored as under head and under legs, along a straight line over
 * a set time, and keeps the owning entity fixed to them. SlideIn or SlideOut records the duration,
 * starts the move sound and enters a sliding state. SlideIn also records the targets and the
 * offset. Update then adds deltaTime to m_timeInState each frame and, while sliding, places both
 * objects at an interpolated offset from their base positions. Once the time is exceeded the sound
 * stops and the component rests in IdleIn or Idle. All of this sits in the persistent data object,
 * so a restored component resumes from the saved phase and time.
 */
using System;
using GLib;
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix {
    [XmlRoot]
    public class SlideComponentPersistentData {
        /// <summary>
        /// Idle and IdleIn are resting phases; only SlidingIn and SlidingOut move anything.
        /// </summary>
        public SlideComponentState m_slideState;

        public EntityIDPointer<TileObject> m_objectUnderHead;
        public EntityIDPointer<TileObject> m_objectUnderLegs;

        /// <summary>
        /// Full duration of the current slide, in the same units as the deltaTime passed to Update.
        /// </summary>
        public float m_slideTime;
        /// <summary>
        /// Distance reached at the end of SlidingIn; SlideOut does not set it and reuses the last
        /// SlideIn value.
        /// </summary>
        public float m_slideOffset;

        public float m_timeInState;
    }

    public class SlideComponent : GLib.Component {
        public SlideComponentPersistentData m_state;

        public SlideComponent(Entity parent) : base(parent) {
            m_state = new SlideComponentPersistentData();
            SwitchState(SlideComponentState.Idle);
        }

        /// <summary>
        /// Does not call SwitchState, so the saved phase and m_timeInState carry over unchanged.
        /// </summary>
        public SlideComponent(Entity parent, SlideComponentPersistentData state) : base(parent) {
            m_state = state;
        }

        public void SwitchState(SlideComponentState state) {
            if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value) {
                m_entity.Log("SlideComponent switched to " + state);
            }

            m_state.m_slideState = state;
            // Reset so each new phase measures its time from zero; both completion checks and
            // UpdatePositions rely on this.
            m_state.m_timeInState = 0;
        }

        public override object GetPersistentData() {
            return m_state;
        }

        public override void Update(float deltaTime) {
            m_state.m_timeInState += deltaTime;

            // Resting phases still accumulate m_timeInState but move nothing.
            if (m_state.m_slideState == SlideComponentState.Idle) {
                return;
            }

            if (m_state.m_slideState == SlideComponentState.IdleIn) {
                return;
            }

            switch (m_state.m_slideState) {
                case SlideComponentState.SlidingIn:
                    UpdateStateSlidingIn();
                    break;
                case SlideComponentState.SlidingOut:
                    UpdateStateSlidingOut();
                    break;
                default:
                    // Any phase other than the four handled here throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateStateSlidingIn() {
            // Positions are updated before the time check, so on the finishing frame the objects
            // are placed at the clamped end point before the phase changes.
            UpdatePositions();

            if (m_state.m_timeInState > m_state.m_slideTime) {
                m_entity.GetComponent<SoundSourceComponent>().Stop();
                SwitchState(SlideComponentState.IdleIn);
            }
        }

        public void UpdateStateSlidingOut() {
            UpdatePositions();

            if (m_state.m_timeInState > m_state.m_slideTime) {
                m_entity.GetComponent<SoundSourceComponent>().Stop();
                SwitchState(SlideComponentState.Idle);
            }
        }

        private void UpdatePositions() {
            // Clamping keeps the last frame from overshooting. Example: offset 2, slideTime 4,
            // timeInState 1 gives 0.5 while sliding in and 1.5 while sliding out; any time past 4
            // gives 2 or 0.
            var time = Math.Min(m_state.m_slideTime, m_state.m_timeInState);
            var offset = m_state.m_slideState == SlideComponentState.SlidingIn
                ? m_state.m_slideOffset * time / m_state.m_slideTime
                : m_state.m_slideOffset * (1.0f - time / m_state.m_slideTime);

            var tileObjectHead = m_state.m_objectUnderHead.GetEntity();
            var tileObjectLegs = m_state.m_objectUnderLegs.GetEntity();
            // Unit step (0, 1) turned to the head object's orientation; both objects use this same
            // direction, so they move in parallel.
            var vector = TileObject.TransformOffsetForDirection(new Vector2f(0.0f, 1.0f), tileObjectHead.Orientation);
            // m_position stays the fixed base, and only m_movePosition is offset from it each
            // frame.
            tileObjectHead.m_state.m_movePosition = new Vector2f(tileObjectHead.m_state.m_position).add(vector.multiplyBy(offset));
            tileObjectLegs.m_state.m_movePosition = new Vector2f(tileObjectLegs.m_state.m_position).add(vector.multiplyBy(offset));

            tileObjectHead.m_state.m_moveOrientation = tileObjectHead.Orientation;
            tileObjectLegs.m_state.m_moveOrientation = tileObjectLegs.Orientation;

            tileObjectHead.SetDirty(true);
            tileObjectLegs.SetDirty(true);
            // Called after both objects have their new move positions, so the entity follows where
            // they are this frame.
            m_entity.GetComponent<WalkComponent>().FixPositionToMovingObject();
        }

        /// <summary>
        /// Either resting phase counts as idle, whether the objects ended slid in or slid out.
        /// </summary>
        public bool IsIdle() {
            return m_state.m_slideState == SlideComponentState.Idle || m_state.m_slideState == SlideComponentState.IdleIn;
        }

        public void SlideIn(TileObject tileObjectHead, TileObject tileObjectLegs, float offset, float time) {
            m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_MRI_BED_MOVE", SoundEventCategory.SFX, 1.0f, 1.0f, false, true);
            m_state.m_objectUnderHead = tileObjectHead;
            m_state.m_objectUnderLegs = tileObjectLegs;
            m_state.m_slideOffset = offset;
            m_state.m_slideTime = time;
            SwitchState(SlideComponentState.SlidingIn);
        }

        /// <summary>
        /// Reuses the objects and offset stored by the previous SlideIn, so it needs one to have
        /// run first.
        /// </summary>
        public void SlideOut(float time) {
            m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent("SFX_ENV_MRI_BED_MOVE", SoundEventCategory.SFX, 1.0f, 1.0f, false, true);
            m_state.m_slideTime = time;
            SwitchState(SlideComponentState.SlidingOut);
        }
    }
}
