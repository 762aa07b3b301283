/*
 * Fills a hospitalized patient's free time with an activity picked from nearby objects.
 * ChooseSomething looks for the closest free "hospitalized_patient" object in the patient's room.
 * A "rest" object leads to sitting down and then playing or resting. Any other object is walked
 * to, reserved and used. PARAM_FOLLOWUP_ITEM records whether an education object should lead to
 * reading on a "rest" seat and then to another "education" object. PARAM_ENTERTAINMENT_TIME holds
 * the length of the timed states, compared against m_timeInState. Entertained sends
 * BOREDOM_REDUCED and swaps the bored modifier for the boredom-reduced one. With no object found,
 * the patient is marked bored, covered, and blocked for 5 before going idle.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
public class ProcedureScriptControlHopitalizedFreeTime : ProcedureScript
{
    public const string STATE_IDLE = "IDLE";
    public const string STATE_GOING_TO_OBJECT = "GOING_TO_OBJECT";
    public const string STATE_USING_OBJECT = "USING_OBJECT";
    public const string STATE_STOPPED_USING_OBJECT = "STOPPED_USING_OBJECT";
    public const string STATE_GOING_TO_READ = "GOING_TO_READ";
    public const string STATE_GOING_TO_SIT = "GOING_TO_SIT";
    public const string STATE_READING = "READING";
    public const string STATE_PLAYING = "PLAYING";
    public const string STATE_RESTING = "RESTING";
    public const string STATE_BLOCKED_CONFUSED = "BLOCKED_CONFUSED";

    /// <summary>
    /// PARAM_FOLLOWUP_ITEM is 2 for an education object, which leads to reading after use, and 1
    /// for a plain object, which ends after use.
    /// </summary>
    public const int PARAM_FOLLOWUP_ITEM = 0;
    /// <summary>
    /// PARAM_ENTERTAINMENT_TIME is the value that m_timeInState must pass in the using, reading,
    /// playing and resting states.
    /// </summary>
    public const int PARAM_ENTERTAINMENT_TIME = 1;

    /// <summary>
    /// IDLE has no handler. Each other state's handler decides when to call SwitchState.
    /// </summary>
    public override void ScriptUpdate (float deltaTime)
    {
        m_stateData.m_timeInState += deltaTime;

        if (m_stateData.m_state == STATE_GOING_TO_OBJECT) {
            UpdateStateGoingToObject();
        } else if (m_stateData.m_state == STATE_USING_OBJECT) {
            UpdateStateUsingObject();
        } else if (m_stateData.m_state == STATE_STOPPED_USING_OBJECT) {
            UpdateStateStoppedUsingObject();
        } else if (m_stateData.m_state == STATE_GOING_TO_SIT) {
            UpdateStateGoingToSit();
        } else if (m_stateData.m_state == STATE_GOING_TO_READ) {
            UpdateStateGoingToRead();
        } else if (m_stateData.m_state == STATE_READING) {
            UpdateStateReading();
        } else if (m_stateData.m_state == STATE_PLAYING) {
            UpdateStatePlaying();
        } else if (m_stateData.m_state == STATE_RESTING) {
            UpdateStateResting();
        } else if (m_stateData.m_state == STATE_BLOCKED_CONFUSED) {
            UpdateStateBlocked();
        }

    }

    public override void Activate() {
        ChooseSomething();
    }

    /// <summary>
    /// Only ChooseSomething starts an activity. It is called once, from Activate.
    /// </summary>
    private void ChooseSomething() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        var item = GetEntertainmentItem(mainCharacter, "hospitalized_patient");

        if (item != null) {
            if (item.HasTag("education")) {
                SetParam(PARAM_FOLLOWUP_ITEM, 2f);
            } else {
                SetParam(PARAM_FOLLOWUP_ITEM, 1f);
            }

            // "rest" objects are sat on through GoSit rather than reserved and used.
            if (item.HasTag("rest")) {
                mainCharacter.GetComponent<WalkComponent>().GoSit(item, MovementType.WALKING);
                SwitchState(STATE_GOING_TO_SIT);
            } else {
                MoveCharacter(mainCharacter, item.GetDefaultUsePosition(), item.GetFloorIndex());
                // The object is reserved when the walk starts and activated once the walk ends.
                mainCharacter.GetComponent<UseComponent>().ReserveObject(item);
                SwitchState(STATE_GOING_TO_OBJECT);
            }
        } else {
            // With nothing to do, any boredom-reduced modifier is removed. The bored bubble and
            // modifier are added only if the patient is not already bored, so they are not
            // stacked.
            if (mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED")) {
                mainCharacter.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");
            }
            if (!mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED")) {
                mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_BORED", 5f);
                mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BORED");
            }
            mainCharacter.GetComponent<HospitalizationComponent>().GetCovered(LyingState.COVERED);
            SwitchState(STATE_BLOCKED_CONFUSED);
        }
    }

    /// <summary>
    /// Searches from the patient's current tile within its current room, with patient access
    /// rights, for the closest free object carrying the tag. Callers handle a null result.
    /// </summary>
    private TileObject GetEntertainmentItem(GLib.Entity mainCharacter, string tag) {
        var currentPos = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
        var room = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());

        var item = MapScriptInterface.Instance.FindClosestFreeObjectWithTag(mainCharacter, this, currentPos, room, tag, AccessRights.PATIENT, false);
        return item;
    }

    private void UpdateStateGoingToObject() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;

        if (!mainCharacter.GetComponent<WalkComponent>().IsBusy()) {
            // ChooseSomething and UpdateStateReading set the follow-up to 1 or 2, and both values
            // take the single-use branch. Lower values use the object until interrupted, for a
            // random time.
            if (GetParam(PARAM_FOLLOWUP_ITEM) >= 1f) {
                mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
                SwitchState(STATE_STOPPED_USING_OBJECT);
            } else {
                // With integer arguments Unity's Random.Range excludes the upper bound, so this is
                // 5 to 9.
                SetParam(PARAM_ENTERTAINMENT_TIME, Random.Range(5, 10));
                mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.UNTIL_INTERRUPTED);
                SwitchState(STATE_USING_OBJECT);
            }
        }
    }

    private void UpdateStateUsingObject() {
        // The use is interrupted once the random time passes. The state then waits for the use to
        // finish.
        if (m_stateData.m_timeInState > GetParam(PARAM_ENTERTAINMENT_TIME)) {
            var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
            mainCharacter.GetComponent<UseComponent>().Interrupt();
            SwitchState(STATE_STOPPED_USING_OBJECT);
        }
    }

    private void UpdateStateStoppedUsingObject() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        // Nothing is decided until the use has actually ended.
        if (!mainCharacter.GetComponent<UseComponent>().IsBusy()) {
            // Example: an education object gives follow-up 2, so after its single use the patient
            // looks for a "rest" seat to read on. With no seat, the script goes idle.
            if (GetParam(PARAM_FOLLOWUP_ITEM) >= 2f) {
                var item = GetEntertainmentItem(mainCharacter, "rest");

                if (item != null) {
                    mainCharacter.GetComponent<WalkComponent>().GoSit(item, MovementType.WALKING);
                    SwitchState(STATE_GOING_TO_READ);
                } else {
                    SwitchState(STATE_IDLE);
                }
            } else {
                SwitchState(STATE_IDLE);
            }
        }
    }

    private void UpdateStateGoingToSit() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        if (!mainCharacter.GetComponent<WalkComponent>().IsBusy()) {

            // This is 10 to 24 seconds. A roll of 0 to 49 out of 0 to 99 picks playing, a 50%
            // chance.
            SetParam(PARAM_ENTERTAINMENT_TIME, Random.Range(10, 25));
            int randr = Random.Range(0, 100);
            if (randr < 50) {
                mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_GAME", 5f);
                mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("sit_idle_hold_phone");

                if (mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_GAMER")) {
                    // Gamers replace the time with 40 to 59.
                    SetParam(PARAM_ENTERTAINMENT_TIME, Random.Range(40, 60));
                }

                SwitchState(STATE_PLAYING);
            } else {
                mainCharacter.GetComponent<SpeechComponent>().SetBubble("BUBBLE_FREETIME", 5f);
                SwitchState(STATE_RESTING);
            }
        }
    }

    private void UpdateStateGoingToRead() {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        if (!mainCharacter.GetComponent<WalkComponent>().IsBusy()) {
            SetParam(PARAM_ENTERTAINMENT_TIME, Random.Range(5, 20));
            // Entertainment is credited on sitting down to read, before the reading time runs.
            // Reading lasts 5 to 19.
            Entertained(100);

            mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation("sit_read_idle");

            SwitchState(STATE_READING);
        }
    }

    private void UpdateStateReading() {
        if (m_stateData.m_timeInState > GetParam(PARAM_ENTERTAINMENT_TIME)) {
            var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
            // The seat is released before the walk to an education object is issued.
            mainCharacter.GetComponent<UseComponent>().Interrupt();
            var item = GetEntertainmentItem(mainCharacter, "education");
            if (item != null) {
                MoveCharacter(mainCharacter, item.GetDefaultUsePosition(), item.GetFloorIndex());
                mainCharacter.GetComponent<UseComponent>().ReserveObject(item);
                // Follow-up 1 makes this next object end after a single use, so reading does not
                // repeat.
                SetParam(PARAM_FOLLOWUP_ITEM, 1f);
                SwitchState(STATE_GOING_TO_OBJECT);
            } else {
                SwitchState(STATE_IDLE);
            }
        }
    }

    private void UpdateStatePlaying() {
        if (m_stateData.m_timeInState > GetParam(PARAM_ENTERTAINMENT_TIME)) {
            var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
            // Playing gives 100, against 50 for resting, and hides the game bubble.
            Entertained(100);

            mainCharacter.GetComponent<SpeechComponent>().HideBubble();

            SwitchState(STATE_IDLE);
        }
    }

    private void UpdateStateResting() {
        if (m_stateData.m_timeInState > GetParam(PARAM_ENTERTAINMENT_TIME)) {
            var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
            Entertained(50);

            mainCharacter.GetComponent<SpeechComponent>().HideBubble();

            SwitchState(STATE_IDLE);
        }
    }

    /// <summary>
    /// Sends BOREDOM_REDUCED with the amount to the Behavior component. It then removes
    /// SAT_MOD_BORED if present and adds SAT_MOD_BOREDOM_REDUCED.
    /// </summary>
    private void Entertained(int value) {
        var mainCharacter = m_stateData.m_procedureScene.MainCharacter;
        mainCharacter.GetComponent<Behavior>().ReceiveMessage(new Message(Messages.BOREDOM_REDUCED, (float)value));
        if (mainCharacter.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_BORED")) {
            mainCharacter.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_BORED");
        }
        mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_BOREDOM_REDUCED");
    }

    private void UpdateStateBlocked() {
        // The blocked patient waits until m_timeInState passes 5, then the script goes idle.
        if (m_stateData.m_timeInState > 5f) {
            SwitchState(STATE_IDLE);
        }
    }

    public override bool IsIdle() {
        return m_stateData.m_state == STATE_IDLE;
    }
}
}
