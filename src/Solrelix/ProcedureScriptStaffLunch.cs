/*
 * Drives a staff lunch break as a state machine: the character reserves and uses equipment slot 0,
 * then looks for a free coffee machine and a free eating spot in the room it stands in. If there
 * is a coffee machine, the character detours there first, keeping it in slot COFFEE, and then
 * looks for a seat. With a seat it sits and eats for the LUNCH_TIME parameter; with no seat it
 * eats standing. Every path ends in EATING_FINISHED, which waits for the animation to go idle and
 * gives hunger relief, plus a coffee bonus when slot COFFEE holds an entity, before switching to
 * IDLE.
 */
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptStaffLunch : ProcedureScript
	{
		/// <summary>
		/// The stored strings of the two coffee states differ from their constant names, so compare
		/// states through the constants, not through literal text.
		/// </summary>
		public const string STATE_IDLE						= "IDLE";
		public const string STATE_GOING_TO_OBJECT			= "GOING_TO_OBJECT";
		public const string STATE_GOING_TO_COFFE_MAKER		= "GOING_TO_OWEN";
		public const string STATE_USING_COFFEE_MAKER		= "USING_OWEN";
		public const string STATE_GOING_TO_CHAIR			= "GOING_TO_CHAIR";
		public const string STATE_EATING					= "EATING";
		public const string STATE_EATING_FINISHED			= "EATING_FINISHED";
		public const string STATE_USING_OBJECT				= "USING_OBJECT";
		
		/// <summary>
		/// COFFEE is an equipment slot; LUNCH_TIME is a parameter index that holds a time in
		/// seconds.
		/// </summary>
		private const int COFFEE							= 1;
		private const int LUNCH_TIME						= 2;
		
		// -------------------------------------------------------------------
		public ProcedureScriptStaffLunch ()
		{
		}

		// -------------------------------------------------------------------
		public override void ScriptUpdate (float deltaTime)
		{
			m_stateData.m_timeInState += deltaTime;
				
			if( m_stateData.m_state == STATE_GOING_TO_OBJECT )
			{
				UpdateStateGoingToObject();
			}
			else if( m_stateData.m_state == STATE_USING_OBJECT )
			{
				UpdateStateUsingObject();
			}
			else if( m_stateData.m_state == STATE_GOING_TO_COFFE_MAKER )
			{
				UpdateStateGoingToCoffeeMaker();
			}
			else if( m_stateData.m_state == STATE_USING_COFFEE_MAKER )
			{
				UpdateStateUsingCoffeeMaker();
			}
			else if( m_stateData.m_state == STATE_GOING_TO_CHAIR )
			{
				UpdateStateGoingToChair();
			}
			else if( m_stateData.m_state == STATE_EATING )
			{
				UpdateStateEating();
			}
			else if( m_stateData.m_state == STATE_EATING_FINISHED )
			{
				UpdateStateEatingFinished();
			}
		}
		
		// -------------------------------------------------------------------
		public override void Activate ()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			mainCharacter.GetComponent<UseComponent>().ReserveObject( GetEquipment( 0 ) );	
			mainCharacter.GetComponent<WalkComponent>().SetDestination( GetEquipment( 0 ).GetDefaultUsePosition(), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );

			if( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasPerk( "PERK_HEDONIST" ) )
			{
				// Hedonists eat for 20 seconds and others for 10; UpdateStateEating compares
				// m_timeInState against this value.
				SetParam( LUNCH_TIME, 20.0f );
			}
			else
			{
				SetParam( LUNCH_TIME, 10.0f );
			}

			SpeakCharacter(mainCharacter, null, "BUBBLE_FOOD", 4.0f);
			SwitchState( STATE_GOING_TO_OBJECT );
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateGoingToObject()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() )
			{
				// Use is activated before the state switch; UpdateStateUsingObject then waits for
				// it to finish.
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState( STATE_USING_OBJECT );
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateUsingObject()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if( !mainCharacter.GetComponent<UseComponent>().IsBusy() )
			{
				TileObject coffeeMachine;
				
				GLib.Vector2i characterTilePos = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
				Room characterRoom = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
				
				// Both searches start from the tile and room where slot 0 was used, with STAFF
				// access rights.
				coffeeMachine = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, characterTilePos, 
				 	                                characterRoom, "coffee_machine", AccessRights.STAFF, false, null, false);
				
				TileObject eatingStation;
				GLib.Vector2i characterTilePos2 = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
				eatingStation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, characterTilePos2, 
				                                characterRoom, "eating", AccessRights.STAFF, false, null, false);
				
				// Coffee takes precedence, so the eating station found above is used only when
				// there is no coffee machine; after coffee a fresh search is run from the
				// machine's position.
				if( coffeeMachine != null )
				{
					m_stateData.m_procedureScene.m_equipment[COFFEE] = coffeeMachine;
					mainCharacter.GetComponent<UseComponent>().ReserveObject( coffeeMachine );
					mainCharacter.GetComponent<WalkComponent>().SetDestination( coffeeMachine.GetDefaultUsePosition(), coffeeMachine.GetFloorIndex(), MovementType.WALKING );
					SwitchState( STATE_GOING_TO_COFFE_MAKER );
				}
				else if( eatingStation != null )
				{
					// On this path the eating station is reserved, like the one taken after
					// coffee.
					mainCharacter.GetComponent<UseComponent>().ReserveObject( eatingStation );
					mainCharacter.GetComponent<WalkComponent>().GoSit( eatingStation, MovementType.WALKING );
					SwitchState( STATE_GOING_TO_CHAIR );
				}
				else
				{
						// Eat in standing position //
					mainCharacter.GetComponent<AnimModelComponent>().SetDirection( GetEquipment( 0 ).GetOppositeUseOrientation() );	
					// The standing path skips the LUNCH_TIME wait and goes straight to
					// EATING_FINISHED, which waits for this animation to finish.
					mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation( "stand_take_from_fridge", false );
					mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier( "SAT_MOD_HAD_LUNCH_STANDING" );
					SwitchState( STATE_EATING_FINISHED );
				}
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateGoingToCoffeeMaker()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() )
			{
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
				SwitchState( STATE_USING_COFFEE_MAKER );
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateUsingCoffeeMaker()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if( !mainCharacter.GetComponent<UseComponent>().IsBusy() )
			{
				TileObject eatingStation;
				
				GLib.Vector2i characterTilePos = mainCharacter.GetComponent<WalkComponent>().GetCurrentTile();
				Room characterRoom = MapScriptInterface.Instance.GetRoomAt(mainCharacter.GetComponent<WalkComponent>());
				
				// The seat is searched again from the tile by the coffee machine, so closeness is
				// measured from there.
				eatingStation = MapScriptInterface.Instance.FindClosestFreeObjectWithTag( mainCharacter, this, characterTilePos, 
				                                                                         characterRoom, "eating", AccessRights.STAFF, false, null, false);
				
				if( eatingStation != null )
				{
					mainCharacter.GetComponent<UseComponent>().ReserveObject( eatingStation );
					mainCharacter.GetComponent<WalkComponent>().GoSit( eatingStation, MovementType.WALKING );
					SwitchState( STATE_GOING_TO_CHAIR );
				}
				else
				{
						// Eat in standing position //
					mainCharacter.GetComponent<AnimModelComponent>().SetDirection( m_stateData.m_procedureScene.m_equipment[COFFEE].GetEntity().GetOppositeUseOrientation() );
					// Here the character faces away from the coffee machine in slot COFFEE rather
					// than from slot 0.
					mainCharacter.GetComponent<AnimModelComponent>().PlayAnimation( "stand_take_from_fridge", false );
					mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier( "SAT_MOD_HAD_LUNCH_STANDING" );
					SwitchState( STATE_EATING_FINISHED );
				}
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateGoingToChair()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() )
			{
				// The intro clip is queued, then the eating idle clip; the EATING timer counts
				// from the state switch below.
				mainCharacter.GetComponent<AnimModelComponent>().QueueAnimation( "sit_sit_and_eat_in", false, true );
				mainCharacter.GetComponent<AnimModelComponent>().QueueAnimation( "sit_sit_and_eat_idle", true, false );
				
				SwitchState( STATE_EATING );
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateEating()
		{
			// Example: a hedonist with LUNCH_TIME 20 finishes on the first tick after more than 20
			// seconds in EATING.
			if( m_stateData.m_timeInState > GetParam( LUNCH_TIME ) )
			{
				GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

				if( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_HEDONIST" ) )
				{
					// A hidden hedonist perk is revealed, passing the behavior's bookmark flag.
					mainCharacter.GetComponent<PerkComponent>().RevealPerk( "PERK_HEDONIST", mainCharacter.GetComponent<Behavior>().IsBookmarked() );
				}

				// EATING_FINISHED waits until AnimModelComponent is idle, so the rewards come
				// after this clip plays.
				mainCharacter.GetComponent<AnimModelComponent>().QueueAnimation( "sit_sit_and_eat_out", false, true );
				mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier( "SAT_MOD_HAD_LUNCH" );
				
				SwitchState( STATE_EATING_FINISHED );
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateEatingFinished()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;
			
			if( mainCharacter.GetComponent<AnimModelComponent>().IsIdle() )
			{
				// In this script slot COFFEE is assigned only on the coffee path, where it gives
				// the coffee modifier and a rest reduction of 50.
				if( m_stateData.m_procedureScene.m_equipment[COFFEE].GetEntity()!= null )
				{
					mainCharacter.GetComponent<MoodComponent>().AddSatisfactionModifier( "SAT_HAD_COFFEE" );
					mainCharacter.GetComponent<Behavior>().ReceiveMessage( new Message( Messages.REST_REDUCED, 50.0f ) );
				}
				
				// Hunger is reduced by 100 on every path, seated or standing, with or without
				// coffee.
				mainCharacter.GetComponent<Behavior>().ReceiveMessage( new Message( Messages.HUNGER_REDUCED, 100.0f ) );

				SwitchState( STATE_IDLE );
			}
		}	
		
		// -------------------------------------------------------------------
		public override bool IsIdle ()
		{
			// Reports true only after EATING_FINISHED has completed.
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
