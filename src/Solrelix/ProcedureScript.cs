/*
 * Provides the shared base for scripted procedures that run as entities and keep all of their
 * runtime state in one persistent data object. That object holds the float parameters, the current
 * state name, the time spent in that state, and the procedure scene, which names the room,
 * patient, doctors, nurses, other employees and equipment. Subclasses use the helpers here to look
 * up scene members, move them, message them, make them speak, and place them around a bed.
 * SetOwnerOfEquipment claims the room and the equipment, and ResetOwnerOfEquipment releases only
 * what this script holds. Subclasses supply IsIdle and can override the update, activation,
 * readiness and message hooks, whose defaults do nothing or report ready.
 */
using System;
using GLib;

namespace Solrelix
{
    /// <summary>
    /// Subclasses must implement IsIdle. Anything a subclass needs to survive through
    /// GetPersistentData belongs in m_stateData, because GetPersistentData hands out that object as
    /// its result.
    /// </summary>
    public abstract class ProcedureScript : Entity
    {
        /// <summary>
        /// Every helper reads from or writes to this object: parameters, state name, time in state,
        /// and the procedure scene.
        /// </summary>
        public ProcedureScriptPersistentData m_stateData;

        /// <summary>
        /// DEFAULT_DISTANCE is the distance from the bed that AsssignPosition always passes. The
        /// chest offset is the default, and the head offset replaces it for the *_UP and HEAD_* bed
        /// positions.
        /// </summary>
        public const float DEFAULT_DISTANCE = 0.51f;
        public const float SURGERY_OFFSET_CHEST = -0.25f;
        public const float SURGERY_OFFSET_HEAD = 0.25f;

        public const float STABILIZATION_DISTANCE = 0.6f;
        public const float STABILIZATION_OFFSET_CHEST = -0.35f;

        public const int PARAM_PROCEDURE_CONSTANT = 20;
        public const int PARAM_SURGERY_MAIN_SURGEON_CONSTANT = 10;
        public const int PARAM_SURGERY_ASSISTANT_DOCTOR_CONSTANT = 8;
        public const int PARAM_SURGERY_SURGERY_NURSE_CONSTANT = 8;

        public const int PARAM_SURGERY_SKILL_POINTS = 30;

        /// <summary>
        /// These values serve two roles. They index the scene's equipment array when picking a bed
        /// tile, and they are also passed as access indexes. AsssignPosition and AsssignOrientation
        /// additionally use the literal access index 2 for the right-hand feet positions.
        /// </summary>
        public const int BED_HEAD = 0;
        public const int BED_LEGS = 1;

        public abstract bool IsIdle();

        /// <summary>
        /// The script name is taken from the runtime type, so a subclass named X stores "X" rather
        /// than "ProcedureScript".
        /// </summary>
        public ProcedureScript() : base("ProcedureScript", 96u)
        {
            m_stateData = new ProcedureScriptPersistentData();
            m_stateData.m_scriptName = GetType().Name;
        }

        /// <summary>
        /// Returns the live state object itself, so changes made through it affect this script.
        /// </summary>
        public override object GetPersistentData()
        {
            return m_stateData;
        }

        /// <summary>
        /// The default does nothing. Subclasses put their per-frame procedure logic here.
        /// </summary>
        public virtual void ScriptUpdate(float deltaTime)
        {

        }

        public virtual void Activate()
        {
            
        }

        /// <summary>
        /// Unlike the equipment and staff getters, this method does no range check, so an index
        /// outside m_params fails inside the indexer.
        /// </summary>
        public float GetParam(int index)
        {
            return m_stateData.m_params[index];
        }

        /// <summary>
        /// The result is the time constant scaled by the employee's efficiency multiplier and
        /// divided by skill. For example, a constant of 10, a multiplier of 1.2 and a skill of 2
        /// give 6. The character must have an EmployeeComponent. Because the division is in float,
        /// a skill of 0 produces an infinite or NaN value rather than an exception.
        /// </summary>
        public float GetActionTime(Entity character, int characterTimeConstant, float characterSkill)
        {
            return (characterTimeConstant * 
                character.GetComponent<EmployeeComponent>().GetEfficiencyTimeMultiplier()) / characterSkill;
        }

        public void SetParam(int index, float value)
        {
            m_stateData.m_params[index] = value;
        }

        /// <summary>
        /// Only the upper bound is checked. An index at or past the array length logs an error and
        /// returns null, so callers must be ready for null. A negative index still throws from the
        /// array.
        /// </summary>
        public TileObject GetEquipment(int index)
        {
            if (m_stateData.m_procedureScene.m_equipment.Length <= index)
            {
                LogError("Equipment out of range: " + index);
                return null;
            }

            return m_stateData.m_procedureScene.m_equipment[index].GetEntity();
        }

        /// <summary>
        /// This uses the same upper-bound-only check as GetEquipment, applied to the doctors list.
        /// An out-of-range index logs an error and returns null.
        /// </summary>
        public Entity GetDoctor(int index)
        {
            if (m_stateData.m_procedureScene.m_doctors.Count <= index)
            {
                LogError("Doctor out of range: " + index);
                return null;
            }

            return m_stateData.m_procedureScene.m_doctors[index].GetEntity();
        }

        /// <summary>
        /// This is the same pattern as GetDoctor, applied to the nurses list.
        /// </summary>
        public Entity GetNurse(int index)
        {
            if (m_stateData.m_procedureScene.m_nurses.Count <= index)
            {
                LogError("Nurse out of range: " + index);
                return null;
            }

            return m_stateData.m_procedureScene.m_nurses[index].GetEntity();
        }

        /// <summary>
        /// This marks this script as the room's current procedure owner and claims each resolved
        /// equipment tile that has no owner yet. A tile already owned by someone else is left
        /// untouched, which is why ResetOwnerOfEquipment releases only the tiles this script holds.
        /// </summary>
        public void SetOwnerOfEquipment()
        {
            if (m_stateData.m_procedureScene.m_room != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_currentProcedureOwner = this;
            }

            foreach (var equipment in m_stateData.m_procedureScene.m_equipment)
            {
                TileObject tileObject = equipment.GetEntity();
                if (tileObject != null && tileObject.Owner == null)
                {
                    tileObject.Owner = this;
                }
            }
        }

        /// <summary>
        /// This records the patient entity as the last procedure patient of every non-null doctor.
        /// Doctors are assumed to carry BehaviorDoctor. Indistinct employees are updated only when
        /// they have that component. If the scene has no patient pointer, the method does nothing.
        /// </summary>
        public void SetPatientToStaff()
        {
            if(m_stateData.m_procedureScene.m_patient != null)
            {
                foreach (EntityIDPointer<Entity> doc in m_stateData.m_procedureScene.m_doctors)
                {
                    if(doc != null)
                    {
                        doc.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_lastProcedurePatient = m_stateData.m_procedureScene.m_patient.GetEntity();
                    }
                }

                foreach (EntityIDPointer<Entity> employee in m_stateData.m_procedureScene.m_indistinctEmployees)
                {
                    if(employee != null && employee.GetEntity().GetComponent<BehaviorDoctor>() != null)
                    {
                        employee.GetEntity().GetComponent<BehaviorDoctor>().m_state.m_lastProcedurePatient = m_stateData.m_procedureScene.m_patient.GetEntity();
                    }
                }
                    
            }
        }

        /// <summary>
        /// This is the counterpart of SetOwnerOfEquipment. It always clears the room's owner, but
        /// it releases a tile only when this script is its owner, so a claim held by another owner
        /// stays in place.
        /// </summary>
        public void ResetOwnerOfEquipment()
        {
            if (m_stateData.m_procedureScene.m_room != null)
            {
                m_stateData.m_procedureScene.m_room.GetEntity().m_roomPersistentData.m_currentProcedureOwner = null;
            }

            foreach (var equipment in m_stateData.m_procedureScene.m_equipment)
            {
                TileObject tileObject = equipment.GetEntity();
                if (tileObject != null && tileObject.Owner == this)
                {
                    tileObject.Owner = null;
                }
            }

        }

        /// <summary>
        /// The default reports ready at once. Subclasses override this to delay the start until
        /// their conditions hold.
        /// </summary>
        public virtual bool IsReady()
        {
            return true;
        }

        /// <summary>
        /// Resetting m_timeInState makes it measure the time since the last switch, and this
        /// happens even when the new state equals the current one. The log line appears only when
        /// the debug setting for procedure state changes is on.
        /// </summary>
        protected void SwitchState(string state)
        {
            if (SettingsManager.Instance.m_debugSettings.m_printStateChangesInProcedures.m_value)
            {
                Log("Procedure " + GetType() + ": new state " + state);
            }

            m_stateData.m_timeInState = 0.0F;
            m_stateData.m_state = state;
        }

        /// <summary>
        /// All four MoveCharacter overloads make the character walk. The pointer overloads resolve
        /// the entity first, and the Vector2f and Vector2i forms pass their destination through
        /// unchanged.
        /// </summary>
        public void MoveCharacter(EntityIDPointer<Entity> entityIDPointer, Vector2f destination, int floorIndex)
        {
            entityIDPointer.GetEntity().GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        public void MoveCharacter(Entity entity, Vector2f destination, int floorIndex)
        {
            entity.GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        public void MoveCharacter(EntityIDPointer<Entity> entityIDPointer, Vector2i destination, int floorIndex)
        {
            entityIDPointer.GetEntity().GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        public void MoveCharacter(Entity entity, Vector2i destination, int floorIndex)
        {
            entity.GetComponent<WalkComponent>().SetDestination(destination, floorIndex, MovementType.WALKING);
        }

        /// <summary>
        /// The message is delivered by calling the target's Behavior.ReceiveMessage directly, so it
        /// is handled before this call returns.
        /// </summary>
        public void SendMessage(EntityIDPointer<Entity> entityIDPointer, Message message)
        {
            entityIDPointer.GetEntity().GetComponent<Behavior>().ReceiveMessage(message);
        }

        public void SendMessage(Entity entity, Message message)
        {
            entity.GetComponent<Behavior>().ReceiveMessage(message);
        }

        /// <summary>
        /// A null dialogueID skips the dialogue playback, but the text bubble is still shown. The
        /// default bubbleTime of -1 is passed through unchanged to SetBubble.
        /// </summary>
        public void SpeakCharacter(Entity entity, string dialogueID, string message, float bubbleTime = -1)
        {
            if (dialogueID != null)
            {
                entity.GetComponent<SpeechComponent>().PlayDialogue(dialogueID);
            }

            entity.GetComponent<SpeechComponent>().SetBubble(message, bubbleTime);
        }

        /// <summary>
        /// This icon variant shows the icon with the "BUBBLE_EMPTY" text key instead of a message.
        /// </summary>
        public void SpeakCharacter(Entity entity, string dialogueID, int bubbleIcon, float bubbleTime = -1)
        {
            if (dialogueID != null)
            {
                entity.GetComponent<SpeechComponent>().PlayDialogue(dialogueID);
            }
            entity.GetComponent<SpeechComponent>().SetBubble("BUBBLE_EMPTY", bubbleIcon, bubbleTime);
        }

        public void SilenceCharacter(Entity entity)
        {
            entity.GetComponent<SpeechComponent>().HideBubble();
        }

        /// <summary>
        /// This maps a bed position to a bed tile, an access index and a chest offset. FEET_*
        /// positions use the equipment at BED_LEGS, while BODY_* and HEAD_* use the equipment at
        /// BED_HEAD. Left positions use access 0; right positions use 2 on the feet tile and 1 on
        /// the head tile. For example, HEAD_RIGHT becomes GetEquipment(0).GetAccessPosition(1,
        /// 0.51, 0.25). NONE logs an error and falls back to the legs tile with access 1.
        /// </summary>
        public Vector2f AsssignPosition(BedPositions bedPosition)
        {
            int accessIndex;
            float surgeryOffsetChest = SURGERY_OFFSET_CHEST;
            TileObject bedTile = null;

            switch (bedPosition)
            {
                case BedPositions.NONE:
                    LogError("Operation position is set to none, sendind employee to legs - fix in xml!");
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = BED_LEGS;
                    break;
                case BedPositions.FEET_LEFT:
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = BED_HEAD;
                    break;
                case BedPositions.FEET_RIGHT:
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = 2;
                    break;
                case BedPositions.FEET_LEFT_UP:
                    bedTile = GetEquipment(BED_LEGS);
                    surgeryOffsetChest = SURGERY_OFFSET_HEAD;
                    accessIndex = BED_HEAD;
                    break;
                case BedPositions.FEET_RIGHT_UP:
                    bedTile = GetEquipment(BED_LEGS);
                    surgeryOffsetChest = SURGERY_OFFSET_HEAD;
                    accessIndex = 2;
                    break;
                case BedPositions.BODY_LEFT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_HEAD;
                    break;
                case BedPositions.BODY_RIGHT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_LEGS;
                    break;
                case BedPositions.HEAD_LEFT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_HEAD;
                    surgeryOffsetChest = SURGERY_OFFSET_HEAD;
                    break;
                case BedPositions.HEAD_RIGHT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_LEGS;
                    surgeryOffsetChest = SURGERY_OFFSET_HEAD;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return bedTile.GetAccessPosition(accessIndex, DEFAULT_DISTANCE, surgeryOffsetChest);
        }

        /// <summary>
        /// This uses the same position-to-tile and access-index mapping as AsssignPosition, without
        /// the offset, so a character faces the direction matching where that method places it. Any
        /// change to one mapping has to be mirrored in the other. The orientation comes from the
        /// access tile, not from the offset position.
        /// </summary>
        public Direction AsssignOrientation(BedPositions bedPosition)
        {
            int accessIndex;

            TileObject bedTile = null;

            switch (bedPosition)
            {
                case BedPositions.NONE:
                    LogError("Operation position is set to none, setting default orentation - fix in xml!");    
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = BED_LEGS;
                    break;
                case BedPositions.FEET_LEFT:
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = BED_HEAD;
                    break;
                case BedPositions.FEET_RIGHT:
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = 2;
                    break;
                case BedPositions.FEET_LEFT_UP:
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = BED_HEAD;
                    break;
                case BedPositions.FEET_RIGHT_UP:
                    bedTile = GetEquipment(BED_LEGS);
                    accessIndex = 2;
                    break;
                case BedPositions.BODY_LEFT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_HEAD;
                    break;
                case BedPositions.BODY_RIGHT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_LEGS;
                    break;
                case BedPositions.HEAD_LEFT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_HEAD;
                    break;
                case BedPositions.HEAD_RIGHT:
                    bedTile = GetEquipment(BED_HEAD);
                    accessIndex = BED_LEGS;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return bedTile.GetAccessOrientation(bedTile.GetAccessTile(accessIndex));
        }

        /// <summary>
        /// Patient perks change the employee's mood, and employee perks change the patient's mood.
        /// Each matched perk is revealed if it is hidden, then the opposing modifier is removed and
        /// its own modifier is added. Because the checks run in order, a patient with both perks
        /// ends with SAT_MOD_DEMOTIVATOR, and an employee with both ends up giving the patient
        /// SAT_MOD_MEAN_STAFF.
        /// </summary>
        public void CheckPerkModifiers(Entity patient, Entity employee)
        {
            if (patient.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_INSPIRATOR"))
            {
                if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_INSPIRATOR"))
                {
                    // Reveal
                    patient.GetComponent<PerkComponent>().RevealPerk("PERK_INSPIRATOR", patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                // Revert demotivate if set
                if (employee.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_DEMOTIVATOR"))
                {
                    employee.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_DEMOTIVATOR");
                }

                // Motivate Employee
                employee.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_INSTIPRATOR");
            }

            if (patient.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_DEMOTIVATOR"))
            {
                if (patient.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_DEMOTIVATOR"))
                {
                    // Reveal
                    patient.GetComponent<PerkComponent>().RevealPerk("PERK_DEMOTIVATOR", patient.GetComponent<BehaviorPatient>().IsBookmarked());
                }

                // Revert motivate if set
                if (employee.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_INSTIPRATOR"))
                {
                    employee.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_INSTIPRATOR");
                }

                // Demotivate Employee
                employee.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DEMOTIVATOR");
            }

            // For employee perks, the bookmark flag passed to RevealPerk comes from the employee's
            // Behavior component, whereas patient perks use BehaviorPatient.
            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_PLEASANT"))
            {
                // Reveal
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_PLEASANT"))
                {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_PLEASANT", employee.GetComponent<Behavior>().IsBookmarked());
                }

                // Revert unlikeable if set
                if (patient.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_MEAN_STAFF"))
                {
                    patient.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_MEAN_STAFF");
                }

                // Modify patient
                patient.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_NICE_STAFF");
            }

            if (employee.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_UNPLEASANT"))
            {
                // Reveal
                if (employee.GetComponent<PerkComponent>().m_perkSet.HasHiddenPerk("PERK_UNPLEASANT"))
                {
                    employee.GetComponent<PerkComponent>().RevealPerk("PERK_UNPLEASANT", employee.GetComponent<Behavior>().IsBookmarked());
                }

                // Revert Nice if set
                if (patient.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_NICE_STAFF"))
                {
                    patient.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_NICE_STAFF");
                }

                // Modify Patient
                patient.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_MEAN_STAFF");
            }
        }

        /// <summary>
        /// The default ignores every message. Subclasses override this to react to messages from
        /// the characters in the scene.
        /// </summary>
        public virtual void ReceiveMessage(Message message)
        {
        }

    }
}
