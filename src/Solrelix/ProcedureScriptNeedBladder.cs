/*
 * Runs a character's bladder need as a state machine advanced by ScriptUpdate. Activate reserves
 * the object in equipment slot 0 and walks there, and the character uses it once. The script then
 * looks for a free washing-tagged object in the current room, washes there and moves on to a free
 * dryer before returning to IDLE. The chosen sink is kept in equipment slot SINK, so the washing
 * states can reserve it again and set its animation frame. For a germaphobe, the PARAM_CYCLES
 * counter loops the wash back through GOING_TO_SINK, and failing to find a sink or dryer adds a
 * satisfaction modifier and ends in IDLE.
 */
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptNeedBladder : ProcedureScript
	{
		/// <summary>
		/// State names kept in m_stateData.m_state; ScriptUpdate compares against them on each
		/// tick, and IsIdle reports true only for STATE_IDLE.
		/// </summary>
		public const string STATE_IDLE						= "IDLE";
		public const string STATE_GOING_TO_OBJECT			= "GOING_TO_OBJECT";
		public const string STATE_USING_OBJECT				= "USING_OBJECT";
		public const string STATE_GOING_TO_SINK				= "GOING_TO_SINK";
		public const string STATE_USING_SINK				= "USING_SINK";
		public const string STATE_USING_SINK_GERMAPHOBE		= "USING_SINK_GERMAPHOBE";
		public const string STATE_GOING_TO_DRYER			= "GOING_TO_DRYER";
		public const string STATE_USING_DRYER				= "USING_DRYER";
	
		/// <summary>
		/// Indices for GetParam/SetParam: the germaphobe flag is 1.0 when set, and the cycle
		/// counter holds how many extra germaphobe washes remain.
		/// </summary>
		private const int 	PARAM_GERMAPHOBE				= 0;
		private const int 	PARAM_CYCLES					= 1;
		
		/// <summary>
		/// Equipment slot that holds the chosen sink; slot 0 is the object reserved in Activate.
		/// </summary>
		private const int 	SINK							= 1;
		
		// -------------------------------------------------------------------
		public ProcedureScriptNeedBladder ()
		{
		}
		
		// -------------------------------------------------------------------
		public override void ScriptUpdate (float deltaTime)
		{
			// Time accumulates in every state, IDLE included; the sink states read it to put the
			// sink back to frame 0 once it passes 1 second.
			m_stateData.m_timeInState += deltaTime;
			
			// IDLE has no branch, so once a path has ended in IDLE each further tick only adds
			// time.
			if( m_stateData.m_state == STATE_GOING_TO_OBJECT )
			{
				UpdateStateGoingToObject();
			}
			else if( m_stateData.m_state == STATE_USING_OBJECT )
			{
				UpdateStateUsingObject();
			}
			else if( m_stateData.m_state == STATE_GOING_TO_SINK )
			{
				UpdateStateGoingToSink();
			}
			else if( m_stateData.m_state == STATE_USING_SINK )
			{
				UpdateStateUsingSink();
			}
			else if( m_stateData.m_state == STATE_USING_SINK_GERMAPHOBE )
			{
				UpdateStateUsingSinkGermaphobe();
			}
			else if( m_stateData.m_state == STATE_GOING_TO_DRYER )
			{
				UpdateStateGoingToDryer();
			}
			else if( m_stateData.m_state == STATE_USING_DRYER )
			{
				UpdateStateUsingDryer();
			}
		}
		
		// -------------------------------------------------------------------
		public override void Activate ()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			// The object is reserved before the walk starts, so it stays held while the character
			// travels to it.
			mainCharacter.GetComponent<UseComponent>().ReserveObject( GetEquipment( 0 ) );

			SwitchState( STATE_GOING_TO_OBJECT );

			MoveCharacter( mainCharacter, GetEquipment( 0 ).GetDefaultUsePosition(), GetEquipment( 0 ).GetFloorIndex() );

			SpeakCharacter(mainCharacter, null, "BUBBLE_WC", 4.0f);
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateGoingToObject()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() )
			{
				SwitchState( STATE_USING_OBJECT );
				// Use starts only after walking is done; UpdateStateUsingObject then polls
				// UseComponent until this single use finishes.
				mainCharacter.GetComponent<UseComponent>().Activate( UseComponentMode.SINGLE_USE );
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateUsingObject()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			if( !m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().IsBusy() )
			{
				// Bladder is reduced by 100 as soon as the use ends, before any hand washing, so
				// the need is met even when no sink is found afterwards.
				mainCharacter.GetComponent<Behavior>().ReceiveMessage( new Message( Messages.BLADDER_REDUCED, 100.0f ) );

				// A hidden Spartan perk is revealed on any completed use; MainCharacterBookmarked
				// decides between the PerkComponent call with true and a direct reveal on the perk
				// set.
				if( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_SPARTAN" ) )
				{
					if( MainCharacterBookmarked() )
					{
						mainCharacter.GetComponent<PerkComponent>().RevealPerk( "PERK_SPARTAN", true );
					}
					else
					{
						mainCharacter.GetComponent<PerkComponent>().m_perkSet.RevealPerk( "PERK_SPARTAN" );
					}
				}

				//Washing hands//
				BehaviorPatient behaviorPatient								= mainCharacter.GetComponent<BehaviorPatient>();
				
				TileObject closestSink;

				GLib.Vector2i patientTilePos = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
				Room patientRoom = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());

				//Patients can only wash their hands in their department//
				if( behaviorPatient != null && patientRoom != null )
				{
					closestSink = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, patientTilePos, 
                     	patientRoom, "washing", AccessRights.PATIENT, false, null, false);
				}				
				else if (patientRoom != null)
				{
					//All staff-members can wash their hands in any department//
					closestSink = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, patientTilePos, 
                    	patientRoom, "washing", AccessRights.STAFF, false, null, false);
				}
				else
				{
					//Can't wash hands when the patient is outside a room//
					closestSink = null;
				}

				// Besides the search's own free check, the sink must have no current User;
				// otherwise washing is skipped, the character gets SAT_MOD_COULDNT_WASH_HANDS and
				// the procedure ends.
				if( closestSink != null && closestSink.User == null )
				{
					// Stored in slot SINK so that later states reach it through GetEquipment(SINK)
					// and the germaphobe loop can reserve the same sink again.
					m_stateData.m_procedureScene.m_equipment[SINK] = (GLib.EntityIDPointer<TileObject>) closestSink;

					mainCharacter.GetComponent<UseComponent>().ReserveObject( closestSink );
					
					MoveCharacter( m_stateData.m_procedureScene.MainCharacter, closestSink.GetDefaultUsePosition(), closestSink.GetFloorIndex() );
					
					// A visible or hidden germaphobe perk sets the flag and 3 cycles, and a hidden
					// one is revealed first. Trace: cycles 3, 2 and 1 give three germaphobe
					// washes, then at 0 GOING_TO_SINK picks the normal wash, so the sink is used
					// four times before the dryer.
					if( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk( "PERK_GERMAPHOBE" ) )
					{
						if( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_GERMAPHOBE" ) )
						{
							if( MainCharacterBookmarked() )
							{
								mainCharacter.GetComponent<PerkComponent>().RevealPerk( "PERK_GERMAPHOBE", true );
							}
							else
							{
								mainCharacter.GetComponent<PerkComponent>().m_perkSet.RevealPerk( "PERK_GERMAPHOBE" );
							}
						}

						SetParam( PARAM_GERMAPHOBE, 1.0f);
						SetParam( PARAM_CYCLES, 3.0f );
					}
					
					// Switched after MoveCharacter, so the next tick waits for the walk to the
					// sink to finish.
					SwitchState( STATE_GOING_TO_SINK );
				}
				else
				{
					mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier( "SAT_MOD_COULDNT_WASH_HANDS" );
					
					SwitchState( STATE_IDLE );
				}
			}
		}

		// -------------------------------------------------------------------
		private void UpdateStateGoingToSink()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() )
			{
				// If slot SINK is empty on arrival, the object reserved in UseComponent is used
				// instead; with nothing reserved the procedure gives up in IDLE without washing.
				if( m_stateData.m_procedureScene.m_equipment[SINK] == null )
				{
					if( mainCharacter.GetComponent<UseComponent>().m_state.m_reservedObject != null )
					{
						mainCharacter.LogWarning( "Trying to use null sink in bladder script, fixed!" );
						m_stateData.m_procedureScene.m_equipment[SINK] = mainCharacter.GetComponent<UseComponent>().m_state.m_reservedObject.GetEntity();
					}
					else
					{
						mainCharacter.LogWarning( "Trying to use null sink in bladder script, cancelled!" );
						SwitchState( STATE_IDLE );
						return;
					}
				}
				
				// Each arrival starts one single use and sets the sink to frame 1; both using
				// states return it to frame 0 after 1 second.
				mainCharacter.GetComponent<UseComponent>().Activate( UseComponentMode.SINGLE_USE );
				GetEquipment( SINK ).GetComponent<AnimatedObjectComponent>().ForceFrame( 1 );
				
				// Both conditions must hold; once PARAM_CYCLES reaches 0 the normal wash runs, and
				// that one leads on to the dryer.
				if( GetParam( PARAM_GERMAPHOBE ) > 0 && GetParam( PARAM_CYCLES ) > 0 )
				{
					SwitchState( STATE_USING_SINK_GERMAPHOBE );
				}
				else
				{
					SwitchState( STATE_USING_SINK );
				}
			}
		}

		// -------------------------------------------------------------------
		private void UpdateStateUsingSinkGermaphobe()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			// This frame reset repeats on every tick after 1 second, and the null check guards an
			// empty sink slot.
			if( m_stateData.m_timeInState > 1.0f )
			{
				if( GetEquipment( SINK ) != null )
				{
					GetEquipment( SINK ).GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
				}
			}
		
			if( !mainCharacter.GetComponent<UseComponent>().IsBusy() )
			{
				// Each finished germaphobe wash lowers the counter by 1 and reserves the same sink
				// again; no new destination is set, so GOING_TO_SINK starts the next use as soon
				// as walking is not busy.
				SetParam( PARAM_CYCLES, GetParam( PARAM_CYCLES ) - 1 );

				mainCharacter.GetComponent<UseComponent>().ReserveObject( GetEquipment( SINK ) );

				SwitchState( STATE_GOING_TO_SINK );
			}
		}

		// -------------------------------------------------------------------
		private void UpdateStateUsingSink()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			if( m_stateData.m_timeInState > 1.0f )
			{
				if( GetEquipment( SINK ) != null )
				{
					GetEquipment( SINK ).GetComponent<AnimatedObjectComponent>().ForceFrame( 0 );
				}
			}

			if( !mainCharacter.GetComponent<UseComponent>().IsBusy() )
			{
				BehaviorPatient behaviorPatient								= mainCharacter.GetComponent<BehaviorPatient>();
				TileObject closestDryer;

				GLib.Vector2i patientTilePos = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
				Room patientRoom = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
				
				// Unlike the sink search, the dryer search runs even when patientRoom is null.
				if (behaviorPatient != null)
				{
					//Patients can only use dryers in their room//
					closestDryer = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, patientTilePos, 
                     	patientRoom, "dryer", AccessRights.PATIENT, false, null, false);
				}
				else
				{
					//Everyone else can use dryers in all rooms//
					closestDryer = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, patientTilePos, 
                     	patientRoom, "dryer", AccessRights.STAFF, false, null, false);
				}
				
				// The dryer must also have no current User; it is only reserved through
				// UseComponent and is not stored in an equipment slot.
				if( closestDryer != null && closestDryer.User == null )
				{
					mainCharacter.GetComponent<UseComponent>().ReserveObject( closestDryer );
				
					MoveCharacter( mainCharacter, closestDryer.GetDefaultUsePosition(), closestDryer.GetFloorIndex() );

					SwitchState( STATE_GOING_TO_DRYER );
				}
				else
				{
					// Without a free dryer the wash still counts, but the character gets
					// SAT_MOD_COULDNT_DRY_HANDS and the procedure ends.
					mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier( "SAT_MOD_COULDNT_DRY_HANDS" );

					SwitchState( STATE_IDLE );
				}
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateGoingToDryer()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() )
			{
				SwitchState( STATE_USING_DRYER );
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
			}
		}

		// -------------------------------------------------------------------
		private bool MainCharacterBookmarked()
		{
			// Checks the doctor, nurse, lab specialist, janitor and patient behaviors in that
			// order and returns true at the first one that is present and bookmarked; it returns
			// false when none is.
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if( mainCharacter.GetComponent<BehaviorDoctor>() != null && mainCharacter.GetComponent<BehaviorDoctor>().m_state.m_bookmarked )
			{
				return true;
			}
		
			if( mainCharacter.GetComponent<BehaviorNurse>() != null && mainCharacter.GetComponent<BehaviorNurse>().m_state.m_bookmarked )
			{
				return true;
			}

			if( mainCharacter.GetComponent<BehaviorLabSpecialist>() != null && mainCharacter.GetComponent<BehaviorLabSpecialist>().m_state.m_bookmarked )
			{
				return true;
			}

			if( mainCharacter.GetComponent<BehaviorJanitor>() != null && mainCharacter.GetComponent<BehaviorJanitor>().m_state.m_bookmarked )
			{
				return true;
			}

			if( mainCharacter.GetComponent<BehaviorPatient>() != null && mainCharacter.GetComponent<BehaviorPatient>().m_state.m_bookmarked )
			{
				return true;
			}

			return false;
		}

		// -------------------------------------------------------------------
		private void UpdateStateUsingDryer()
		{
			// Last step of the full path: once the dryer use ends, the procedure goes to IDLE.
			if( !m_stateData.m_procedureScene.MainCharacter.GetComponent<UseComponent>().IsBusy() )
			{
				SwitchState( STATE_IDLE );
			}
		}

		// -------------------------------------------------------------------
		public override bool IsIdle ()
		{
			// Callers can poll this to learn that any path has ended, including the early give-up
			// paths.
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
