/*
 * Runs the patient's side of being called forward from a waiting-room queue. Activate enters
 * ANNOYING_DELAY and sets every "queue_next" object in the patient's waiting room to animation
 * frame 2. ScriptUpdate adds each frame's time to m_timeInState. Once that passes 5, the patient
 * shows "BUBBLE_NEXT", its current use is interrupted, the objects go back to frame 1 and the
 * state becomes WAITING. Past 3 in WAITING, the bubble is hidden and the script settles in IDLE,
 * which IsIdle reports.
 */
using GLib;
using UnityEngine;

namespace Solrelix
{
public class ProcedureScriptControlCallPatient : ProcedureScript
{
    /// <summary>
    /// IDLE has no branch in ScriptUpdate, so once reached nothing more happens.
    /// </summary>
    public const string STATE_IDLE = "IDLE";
    public const string STATE_ANNOYING_DELAY = "ANNOYING_DELAY";
    public const string STATE_WAITING = "WAITING";

    public override void Activate() {
        SwitchState(STATE_ANNOYING_DELAY);

        // The tiles are looked up in the waiting room recorded on the patient's BehaviorPatient
        // state, using patient-procedure access rights.
        var tiles = MapScriptInterface.Instance.FindAllObjectWithTags(m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_waitingRoom.GetEntity(),
                                                                      new string[]{"queue_next"},
                                                                      AccessRights.PATIENT_PROCEDURE,
                                                                      false);

        foreach (var tile in tiles) {
            // Frame 2 marks the tiles while the call is pending; the delay branch puts them back
            // to frame 1.
            tile.GetComponent<AnimatedObjectComponent>().ForceFrame(2);
        }

        // The sound plays once, from the first tile only, and is skipped when no tile was found.
        if (tiles.Count > 0) {
            tiles[0].PlayStartUseSound();
        }
    }

    public override void ScriptUpdate (float deltaTime)
    {
        m_stateData.m_timeInState += deltaTime;

        if (m_stateData.m_state == STATE_ANNOYING_DELAY) {
            if (m_stateData.m_timeInState > 5f) {
                // The -1 duration bubble stays up through WAITING, which hides it with HideBubble.
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().SetBubble("BUBBLE_NEXT", -1f);

                var room = m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<BehaviorPatient>().m_state.m_waitingRoom.GetEntity();

                // The waiting room is fetched again and null-checked here before the tiles are
                // searched.
                if (room != null) {
                    var tiles = MapScriptInterface.Instance.FindAllObjectWithTags(room,
                                                                                  new string[]{"queue_next"},
                                                                                  AccessRights.PATIENT_PROCEDURE,
                                                                                  false);

                    m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<UseComponent>().Interrupt();

                    foreach (var tile in tiles) {
                        tile.GetComponent<AnimatedObjectComponent>().ForceFrame(1);
                    }

                } else {
                    // With no waiting room the error is logged, but the switch to WAITING below
                    // still happens, so the bubble is still hidden later.
                    m_stateData.m_procedureScene.m_patient.GetEntity().LogError("Getting called in no room!");
                }

                SwitchState(STATE_WAITING);
            }

        } else if (m_stateData.m_state == STATE_WAITING) {      
            // wait for a moment before hiding bubble again  
            if (m_stateData.m_timeInState > 3f) {
                m_stateData.m_procedureScene.m_patient.GetEntity().GetComponent<SpeechComponent>().HideBubble();
                SwitchState(STATE_IDLE);
            }
        }
    }

    public override bool IsIdle() {
        return m_stateData.m_state == STATE_IDLE;
    }
}
}
