/*
 * Runs a character's use of one tile object as a small state machine (IDLE, STARTING, USING,
 * FINISHING). ReserveObject claims an object by setting its User, and Activate must come after it:
 * Activate turns the reservation into the active object, faces and positions the character, and
 * enters STARTING or USING. Update adds the frame time to the timers and calls the handler for the
 * current state, which steps through the object's use animations and leaves through FINISHING or
 * straight through Deactivate. Interrupt and InterruptCurrentOnly end the sequence early. All
 * progress lives in m_state, the object GetPersistentData returns.
 */
using System;
using System.Linq;
using GLib;

namespace Solrelix
{
    public class UseComponent : GLib.Component
    {
        /// <summary>
        /// Holds the reserved object, the active object, the mode, the state and both timers.
        /// GetPersistentData returns this same instance, so every change made here is what gets
        /// saved.
        /// </summary>
        public UseComponentPersistentData m_state;

        /// <summary>
        /// A new component starts IDLE with no reserved or active object.
        /// </summary>
        public UseComponent(GLib.Entity parent) : base(parent)
        {
            m_state = new UseComponentPersistentData();
            m_state.m_useComponentState = UseComponentState.IDLE;
        }

        /// <summary>
        /// The given state is used as is, with no reset, so a component restored in USING goes on
        /// from the saved animation index and timers.
        /// </summary>
        public UseComponent(GLib.Entity parent, UseComponentPersistentData state) : base(parent)
        {
            m_state = state;
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        /// <summary>
        /// Every state change zeroes both timers and the animation index. The per-state handlers
        /// rely on this to measure time from the moment of the switch against the length of the
        /// clip just started.
        /// </summary>
        private void SwitchState(UseComponentState state)
        {
            m_state.m_useComponentState = state;
            m_state.m_useTime = 0.0f;

            m_state.m_currentAnimationIndex = 0;
            m_state.m_currentAnimationTime = 0.0f;
        }

        /// <summary>
        /// Both timers grow every frame, even in IDLE, which has no handler. The next SwitchState
        /// clears them.
        /// </summary>
        public override void Update(float deltaTime)
        {
            m_state.m_useTime += deltaTime;
            m_state.m_currentAnimationTime += deltaTime;

            if (m_state.m_useComponentState == UseComponentState.STARTING)
            {
                UpdateStateStarting();
            }
            else if (m_state.m_useComponentState == UseComponentState.USING)
            {
                UpdateStateUsing();
            }
            else if (m_state.m_useComponentState == UseComponentState.FINISHING)
            {
                UpdateStateFinishing();
            }
        }

        /// <summary>
        /// Waits until the start clip has reached its reported duration less 0.033 s. For a 1.0 s
        /// clip it switches once m_useTime passes 0.967. It then plays the first use clip looping
        /// and enters USING. If DefaultUseAnimations is null or empty the condition never holds,
        /// and the component stays in STARTING until it is interrupted or deactivated.
        /// </summary>
        private void UpdateStateStarting()
        {
            if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations != null &&
                m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations.Length > 0 &&
                m_state.m_useTime > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f)
            {
                string animationID = m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0];
                Behavior behavior = m_entity.GetComponent<Behavior>();
                if (behavior != null)
                {
                    animationID = behavior.GetSpecificAnimation(animationID);
                }

                m_entity.GetComponent<AnimModelComponent>().PlayAnimation(animationID, true);

                // SwitchState resets m_currentAnimationIndex to 0, which matches the clip just
                // played.
                SwitchState(UseComponentState.USING);
            }
        }

        /// <summary>
        /// Uses m_currentAnimationTime rather than m_useTime because the clip timer restarts at
        /// each step of the sequence. With three use clips the index goes 0, 1, 2. Once index 2
        /// (Length - 1) finishes, the end-of-sequence branch runs. A null array goes straight to
        /// that branch.
        /// </summary>
        private void UpdateStateUsing()
        {
            if (m_state.m_currentAnimationTime > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f)
            {
                if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations != null && m_state.m_currentAnimationIndex < m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations.Length - 1)
                {
                    // just advance animation index
                    m_state.m_currentAnimationIndex++;
                    m_state.m_currentAnimationTime = 0.0f;

                    PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[m_state.m_currentAnimationIndex]);
                }
                else
                {
                    // SINGLE_USE ends after one pass through the sequence; any other mode loops
                    // until interrupted.
                    if (m_state.m_mode == UseComponentMode.SINGLE_USE)
                    {
                        // The callback message is only delivered when the character has a Behavior
                        // component. Otherwise it is silently skipped.
                        if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.CallbackMessageName != null)
                        {
                            Behavior behavior = m_entity.GetComponent<Behavior>();
                            if (behavior != null)
                            {
                                behavior.ReceiveMessage(new Message(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.CallbackMessageName));
                            }
                        }

                        // play the backwards animation of the object
                        if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.m_animated == true && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame == false)
                        {
                            // Plays the object's own animation backwards at 0.5, mirroring the
                            // FORWARDS call made by Activate.
                            m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.BACKWARDS);
                        }

                        m_state.m_object.GetEntity().PlayEndUseSound();

                        // transition to finishing state, play the end animation
                        if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations != null && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations.Length > 0)
                        {
                            // The end clip is non-looping so that UpdateStateFinishing can time it
                            // against its duration. m_object stays set until Deactivate runs.
                            PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0], false);

                            SwitchState(UseComponentState.FINISHING);
                        }
                        else
                        {
                            // just deactivate
                            Deactivate();
                        }
                    }
                    else
                    {
                        // restart the use animation
                        m_state.m_currentAnimationIndex = 0;
                        // Resetting the clip timer here stops the next frame from seeing the old
                        // elapsed time and skipping the restarted clip.
                        m_state.m_currentAnimationTime = 0.0f;

                        // The loop restarts only when use animations exist; without them it falls
                        // back to stand_idle and warns on every pass.
                        if (m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations != null && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations.Length > 0)
                        {
                            PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[m_state.m_currentAnimationIndex]);
                        }
                        else
                        {
                            // replace with idle
                            PlayAnimation("stand_idle");
                            // This warning repeats each time the idle fallback clip ends, because
                            // the loop passes back through here.
                            m_entity.LogWarning("Using object " + m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DatabaseID + " with no use animation set");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In FINISHING, m_useTime counts from the switch, so this fires once the non-looping end
        /// clip has almost played out. Deactivate then releases the object and returns to IDLE.
        /// </summary>
        private void UpdateStateFinishing()
        {
            if (m_state.m_useTime > m_entity.GetComponent<AnimModelComponent>().GetCurrentAnimationDuration() - 0.033f)
            {
                // say we're finished and deactivate
                Deactivate();
            }
        }

        /// <summary>
        /// Both warnings are advisory. The object's User and m_reservedObject are overwritten
        /// regardless, so a later ReserveObject replaces an earlier one.
        /// </summary>
        public void ReserveObject(TileObject tileObject)
        {
            if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value == true)
            {
                m_entity.Log("Reserving" + tileObject);
            }

            if (tileObject.User != null && tileObject.User != m_entity)
            {
                m_entity.LogWarning("Object " + tileObject + " already reserved!");
            }

            if (m_state.m_reservedObject != null)
            {
                m_entity.LogWarning("Overwriting reserved object!");
            }

            tileObject.User = m_entity;
            m_state.m_reservedObject = tileObject;
        }

        /// <summary>
        /// Does nothing but warn unless ReserveObject was called first. SINGLE_USE ends after one
        /// pass through the use clips. Any other mode loops until interrupted.
        /// </summary>
        public void Activate(UseComponentMode mode = UseComponentMode.SINGLE_USE)
        {
            if (m_state.m_reservedObject != null)
            {
                if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value == true)
                {
                    m_entity.Log("Activating " + m_state.m_reservedObject.GetEntity());
                }

                // An object still active from an earlier Activate has its User cleared and is
                // dropped without going through FINISHING.
                if (m_state.m_object != null)
                {
                    m_entity.LogWarning("Activate had to deactivate previous object " + m_state.m_object);
                    m_state.m_object.GetEntity().User = null;
                    m_state.m_object = null;
                }

                // The reservation is consumed here. m_reservedObject is null again until the next
                // ReserveObject.
                m_state.m_object = m_state.m_reservedObject;
                m_state.m_reservedObject = null;
                m_state.m_mode = mode;

                // restart endless animation from beginning
                m_state.m_currentAnimationIndex = 0;
                m_state.m_currentAnimationTime = 0.0f;

                // The character faces the object's use orientation before any clip starts.
                m_entity.GetComponent<AnimModelComponent>().SetDirection(m_state.m_object.GetEntity().GetUseOrientation());

                Vector2f defaultUsePosition = m_state.m_object.GetEntity().GetDefaultUsePosition();
                // A seated character, one whose WalkComponent has an object it sits on, keeps its
                // current position. Anyone else is snapped to the object's default use position.
                if (m_entity.GetComponent<WalkComponent>().IsSitting() == false)
                {
                    m_entity.GetComponent<WalkComponent>().ForceWorldPosition(defaultUsePosition.m_x, defaultUsePosition.m_y);
                }

                // play use sound now
                m_state.m_object.GetEntity().PlayStartUseSound();

                // Local alias for the database entry. The branches below read its animation arrays
                // and animation flags.
                GameDBObject gameDBObject = m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry;
                // With start animations the object plays FORWARDS during STARTING; otherwise use
                // begins at once. A missing or empty DefaultUseAnimations falls back to stand_idle.
                if (gameDBObject.DefaultUseStartAnimations != null &&
                    gameDBObject.DefaultUseStartAnimations.Length > 0)
                {
                    // The start clip is non-looping because UpdateStateStarting measures it
                    // against its duration before moving on.
                    PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseStartAnimations[0], false);

                    if (gameDBObject.m_animated == true && gameDBObject.AnimationOnlyForceFrame == false)
                    {
                        m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.FORWARDS);
                    }

                    // SwitchState comes after PlayAnimation so the timers count from the start of
                    // the clip just played.
                    SwitchState(UseComponentState.STARTING);
                }
                else
                {
                    if (gameDBObject.DefaultUseAnimations != null && gameDBObject.DefaultUseAnimations.Length > 0)
                    {
                        PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseAnimations[0]);
                    }
                    else
                    {
                        PlayAnimation("stand_idle");
                        m_entity.LogWarning("Using object " + gameDBObject.DatabaseID + " with no use animation set");
                    }

                    if (gameDBObject.m_animated == true && gameDBObject.AnimationOnlyForceFrame == false)
                    {
                        m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.FORWARDS);
                    }

                    // Without start clips, use begins at index 0 right away. SwitchState also
                    // resets the index to 0, matching the clip chosen above.
                    SwitchState(UseComponentState.USING);
                }
            }
            else
            {
                m_entity.LogWarning("No use object reserved when activating a use component!");
            }
        }

        /// <summary>
        /// Passes the generic clip ID through the character's Behavior, when it has one, so that it
        /// can supply its own variant. Clips loop unless told otherwise.
        /// </summary>
        private void PlayAnimation(string animationID, bool looping = true)
        {
            Behavior behavior = m_entity.GetComponent<Behavior>();
            if (behavior != null)
            {
                animationID = behavior.GetSpecificAnimation(animationID);
            }

            m_entity.GetComponent<AnimModelComponent>().PlayAnimation(animationID, looping);
        }

        /// <summary>
        /// Releases the active object by clearing its User and always ends in IDLE, even when there
        /// was nothing to release. A pending reservation in m_reservedObject is left untouched.
        /// </summary>
        public void Deactivate()
        {
            if (m_state.m_object != null)
            {
                if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value == true)
                {
                    m_entity.Log("Freeing " + m_state.m_object.GetEntity().GetEntityID());
                }

                m_state.m_object.GetEntity().User = null;
                m_state.m_object = null;
            }
            else
            {
                m_entity.LogWarning("Deactivating an unused object!");
            }

            SwitchState(UseComponentState.IDLE);
        }

        /// <summary>
        /// Ends the active use but leaves any reservation in place. Unlike Interrupt, it does not
        /// play the object's own animation backwards. When already IDLE it changes nothing.
        /// </summary>
        public void InterruptCurrentOnly()
        {
            if (m_state.m_useComponentState != UseComponentState.IDLE)
            {
                if (m_state.m_object != null)
                {
                    m_state.m_object.GetEntity().PlayEndUseSound();
                }

                // The end clip is sent straight to AnimModelComponent, so here it is not mapped
                // through Behavior.GetSpecificAnimation.
                if (m_state.m_object != null && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations != null &&
                    m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations.Length > 0)
                {
                    // play end animation, later switch to idle (in finishing state)
                    m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0], false);
                    SwitchState(UseComponentState.FINISHING);
                }
                else
                {
                    // just deactivate
                    Deactivate();
                }
            }

            if (m_state.m_object == null)
            {
                m_entity.LogWarning("Interrupting a currently unused object!");
            }
        }

        /// <summary>
        /// Cancels everything. The pending reservation is released first, then any running use is
        /// wound down through the end clip or an immediate Deactivate.
        /// </summary>
        public void Interrupt()
        {
            if (SettingsManager.Instance.m_debugSettings.m_printComponentMessages.m_value == true)
            {
                m_entity.Log("Interrupted");
            }

            if (m_state.m_reservedObject != null)
            {
                m_state.m_reservedObject.GetEntity().User = null;
                m_state.m_reservedObject = null;
            }
            else
            {
                if (m_state.m_object == null)
                {
                    m_entity.LogWarning("Interrupting an unreserved & unused object!");
                }
            }

            // In IDLE there is no active use to unwind, so only the reservation release above
            // applies.
            if (m_state.m_useComponentState != UseComponentState.IDLE)
            {
                // play backwards animation
                if (m_state.m_object != null && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.m_animated == true && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.AnimationOnlyForceFrame == false)
                {
                    m_state.m_object.GetEntity().GetComponent<AnimatedObjectComponent>().StartAnimation(0.5f, AnimatedObjectAnimationMode.BACKWARDS);
                }

                if (m_state.m_object != null && m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations != null &&
                    m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations.Length > 0)
                {
                    // play end animation, later switch to idle (in finishing state)
                    m_entity.GetComponent<AnimModelComponent>().PlayAnimation(m_state.m_object.GetEntity().m_state.m_gameDBObject.Entry.DefaultUseEndAnimations[0], false);
                    SwitchState(UseComponentState.FINISHING);
                }
                else
                {
                    // just deactivate
                    Deactivate();
                }
            }
        }

        /// <summary>
        /// In UNTIL_INTERRUPTED mode only STARTING and FINISHING count as busy, so a character
        /// looping a use can take new orders. In SINGLE_USE mode every state except IDLE is busy,
        /// USING included.
        /// </summary>
        public bool IsBusy()
        {
            if (m_state.m_mode == UseComponentMode.UNTIL_INTERRUPTED)
            {
                // some endless states are never busy
                return m_state.m_useComponentState != UseComponentState.IDLE && m_state.m_useComponentState != UseComponentState.USING;
            }
            else
            {
                return m_state.m_useComponentState != UseComponentState.IDLE;
            }
        }

        /// <summary>
        /// True in every non-IDLE state, including FINISHING while the end clip plays.
        /// </summary>
        public bool IsUsing()
        {
            return m_state.m_useComponentState != UseComponentState.IDLE;
        }

        /// <summary>
        /// Compares only against the active object by reference. An object that is merely reserved
        /// returns false.
        /// </summary>
        public bool IsUsing(TileObject tileObject)
        {
            if (m_state.m_object != null && m_state.m_object == tileObject)
            {
                return true;
            }

            return false;
        }
    }
}
