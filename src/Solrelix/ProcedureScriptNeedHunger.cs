/*
 * Feeds a character at the object in equipment slot 0: Activate reserves it and walks there, and
 * the character uses it once. When that use ends, a HUNGER_REDUCED message is sent and the script
 * returns to IDLE. While a vending-tagged object has been in use for over 5 seconds, the character
 * faces away from it and a patient who should pay is charged once. PARAM_ALREADY_PAID keeps that
 * charge to one per run, and the hunger relief depends on the character's behavior type.
 */
using UnityEngine;

namespace Solrelix
{
	public class ProcedureScriptNeedHunger : ProcedureScript
	{
		public const string STATE_IDLE						= "IDLE";
		public const string STATE_GOING_TO_OBJECT			= "GOING_TO_OBJECT";
		public const string STATE_USING_OBJECT				= "USING_OBJECT";

		private const int PARAM_ALREADY_PAID				= 0;
		
		// -------------------------------------------------------------------
		public ProcedureScriptNeedHunger ()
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
		}
		
		// -------------------------------------------------------------------
		public override void Activate ()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			mainCharacter.GetComponent<UseComponent>().ReserveObject( GetEquipment( 0 ) );
			
			mainCharacter.GetComponent<WalkComponent>().SetDestination( GetEquipment( 0 ).GetDefaultUsePosition(), GetEquipment( 0 ).GetFloorIndex(), MovementType.WALKING );
			
			SwitchState( STATE_GOING_TO_OBJECT );
			
			SpeakCharacter(mainCharacter, null, "BUBBLE_FOOD", 4.0f);
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateGoingToObject()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			if( !mainCharacter.GetComponent<WalkComponent>().IsBusy() )
			{
				SwitchState( STATE_USING_OBJECT );
				mainCharacter.GetComponent<UseComponent>().Activate(UseComponentMode.SINGLE_USE);
			}
		}
		
		// -------------------------------------------------------------------
		private void UpdateStateUsingObject()
		{
			GLib.Entity mainCharacter = m_stateData.m_procedureScene.MainCharacter;

			// This runs on every tick after 5 seconds, so the direction is set repeatedly while
			// only the payment is guarded.
			if( GetEquipment(0).HasTag( "vending" ) && m_stateData.m_timeInState > 5.0f )
			{
				mainCharacter.GetComponent<AnimModelComponent>().SetDirection( m_stateData.m_procedureScene.m_equipment[0].GetEntity().GetOppositeUseOrientation() );
				
				BehaviorPatient behaviorPatient		= mainCharacter.GetComponent<BehaviorPatient>();
				
				// A value below 1 means no charge yet, and it is set to 1 before paying. Example:
				// a use lasting 8 seconds enters here on every tick from 5 to 8 seconds, but only
				// the first of those ticks charges 5.
				if( behaviorPatient != null && GetParam( PARAM_ALREADY_PAID ) < 1.0f && behaviorPatient.ShouldPatientPay() )
				{
					// A patient pays for the procedure the time this procedure is used //
					SetParam( PARAM_ALREADY_PAID, 1.0f );
					behaviorPatient.m_state.m_moneySpent += 5;
					// The 5 is added to the patient's m_moneySpent and paid to the patient's
					// department under FOOD; the floating notification appears only when the game
					// setting is on.
					behaviorPatient.m_state.m_department.GetEntity().Pay( 5, PaymentCategory.FOOD, mainCharacter );

					if( SettingsManager.Instance.m_gameSettings.m_showPaymentsInGame.m_value )
					{
						NotificationManager.GetInstance().AddFloatingIngameNotification( mainCharacter, "$" + 5, new Color( 0.5f, 1.0f, 0.5f ) );
					}
				}
			}

			if( !mainCharacter.GetComponent<UseComponent>().IsBusy() )
			{
				// A hidden Spartan perk is revealed on the perk set here, without a bookmark
				// check.
				if( mainCharacter.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk( "PERK_SPARTAN" ) )
				{
					mainCharacter.GetComponent<PerkComponent>().m_perkSet.RevealPerk( "PERK_SPARTAN" );
				}

				// Relief by type, checked in order: a janitor gets 100, any other non-patient 70
				// and a patient 30.
				if( mainCharacter.GetComponent<BehaviorJanitor>() != null )
				{
					mainCharacter.GetComponent<Behavior>().ReceiveMessage( new Message( Messages.HUNGER_REDUCED, 100.0f ) );
				}
				else if( mainCharacter.GetComponent<BehaviorPatient>() == null  )
				{
					mainCharacter.GetComponent<Behavior>().ReceiveMessage( new Message( Messages.HUNGER_REDUCED, 70.0f ) );
				}
				else
				{
					mainCharacter.GetComponent<Behavior>().ReceiveMessage( new Message( Messages.HUNGER_REDUCED, 30.0f ) );
				}
				
				SwitchState( STATE_IDLE );
			}
		}

		// -------------------------------------------------------------------
		public override bool IsIdle()
		{
			return m_stateData.m_state == STATE_IDLE;
		}
	}
}
