/*
 * Handles a bored patient: Activate picks one of three outcomes once, and ScriptUpdate then waits
 * on walking, use or elapsed time before sending a BOREDOM_REDUCED message and switching to IDLE.
 * After a random roll it tries a free distraction-tagged object nearby and stores it in equipment
 * slot 0. Failing that, or without the roll, the character holds a phone if sitting or idles
 * standing, with a bored bubble either way. The relief sent depends on the outcome: 70 for a
 * distraction object, 40 for the phone or the standing wait.
 */
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptNeedBoredom : ProcedureScript
	{
		public const string STATE_IDLE						= "IDLE";
		public const string STATE_GOING_TO_OBJECT			= "GOING_TO_OBJECT";
		public const string STATE_ON_PHONE					= "ON_PHONE";
		public const string STATE_STANDING_YAWNING			= "STANDING_YAWNING";
		public const string STATE_USING_OBJECT				= "USING_OBJECT";
		
		// -------------------------------------------------------------------
		public ProcedureScriptNeedBoredom ()
		{
		}
		
		// -------------------------------------------------------------------
		public override void Activate ()
		{
			GLib.Entity mainCharacter	= m_stateData.m_procedureScene.MainCharacter;

			// Range(0, 100) yields integers 0 to 99, so rand > 75 holds for 76 to 99, which is 24
			// of 100 values, about a 24% chance to look for a distraction.
			int rand					= UnityEngine.Random.Range(0, 100);

		    if( rand > 75 )
			{
				TileObject distractionObject = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, mainCharacter.GetComponent<WalkComponent>().GetCurrentTile(), 
                 	MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>()), "distraction", AccessRights.PATIENT, false, null, false);
				
				// When no object is found the code falls through to the sitting or standing branch
				// below, the same as a low roll.
				if( distractionObject != null )
				{
					m_stateData.m_procedureScene.m_equipment[0] = distractionObject;
					mainCharacter.GetComponent<UseComponent>().ReserveObject( GetEquipment( 0 ) );
					// The walk is set directly on WalkComponent with walking movement.
					mainCharacter.GetComponent<WalkComponent>().SetDestination( GetEquipment( 0 ).GetDefaultUsePosition(), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );

					SwitchState( STATE_GOING_TO_OBJECT );
					return;
				}
			}

			// A sitting character is on the phone for more than 15 seconds; a standing one waits
			// more than 10.
			if( mainCharacter.GetComponent<WalkComponent>().IsSitting() )
			{
				mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation( "sit_idle_hold_phone", true );
				mainCharacter.GetComponent<SpeechComponent>().SetBubble( "BUBBLE_BORED", 5.0f );
				
				SwitchState( STATE_ON_PHONE );
			}
			else
			{
				mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle", true );
				mainCharacter.GetComponent<SpeechComponent>().SetBubble( "BUBBLE_BORED", 5.0f );
				
				SwitchState( STATE_STANDING_YAWNING );
			}
		}

		// -------------------------------------------------------------------
		public override void ScriptUpdate (float deltaTime)
		{
			m_stateData.m_timeInState				+= deltaTime;

			GLib.Entity mainCharacter				= m_stateData.m_procedureScene.MainCharacter;
		
			if (m_stateData.m_state == STATE_GOING_TO_OBJECT)
			{
				// Walking and any use must both be finished before the single use starts.
				if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() && !mainCharacter.GetComponent<UseComponent>().IsBusy() )
				{
					SwitchState( STATE_USING_OBJECT );
					
					m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				}
			}	
			else if( m_stateData.m_state == STATE_USING_OBJECT)
			{
				if( !mainCharacter.GetComponent<UseComponent>().IsBusy() )
				{
					mainCharacter.GetComponent<BehaviorPatient>().ReceiveMessage( new Message( Messages.BOREDOM_REDUCED, 70.0f ) );
					SwitchState( STATE_IDLE );
				}
			}
			else if( m_stateData.m_state == STATE_ON_PHONE)
			{
				if( m_stateData.m_timeInState > 15.0f )
				{
					m_stateData.m_procedureScene.MainCharacter.GetComponent<AnimModelComponent>().PlayAnimation( "sit_idle", true );
					// When the phone ends, the seat the character is on is recorded as the
					// patient's chair.
					mainCharacter.GetComponent<BehaviorPatient>().m_state.m_chair = mainCharacter.GetComponent<WalkComponent>().m_state.m_objectSittingOn;
					mainCharacter.GetComponent<BehaviorPatient>().ReceiveMessage( new Message( Messages.BOREDOM_REDUCED, 40.0f ) );
					SwitchState( STATE_IDLE );
				}
			}
			else if( m_stateData.m_state == STATE_STANDING_YAWNING )
			{
				if( m_stateData.m_timeInState > 10.0f )
				{
					m_stateData.m_procedureScene.MainCharacter.GetComponent<AnimModelComponent>().PlayAnimation( "stand_idle", true );
					mainCharacter.GetComponent<BehaviorPatient>().ReceiveMessage( new Message( Messages.BOREDOM_REDUCED, 40.0f ) );
					SwitchState( STATE_IDLE );
				}
			}
		}

		// -------------------------------------------------------------------
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
