/*
 * Works out which animation sets of the first GameDBAnimatedModel8DirController entry are never
 * referenced, and returns their names. A set counts as used if an examination or treatment
 * procedure names it as its sitting or lying idle, in or out animation. It also counts if any
 * object lists it among its default use, start or end animations. The same holds if it is one of
 * the fixed walk-style names, a walk_ name built from a medical condition's suffix, or in
 * HARDCODED_ANIMS. All matching is exact, case-sensitive string equality on the set's Name.
 */
using UnityEngine;
using Solrelix;
using System.Collections.Generic;

public class AnimationUsageChecker
{
    /// <summary>
    /// Names counted as used regardless of any database entry; FindUnusedAnimations looks up each
    /// set name here with Array.IndexOf.
    /// </summary>
    public static string[] HARDCODED_ANIMS = new string[]
    {
        "sit_idle_hold_phone",
        "sit_read_idle",
        "sit_doc_recommendation_idle",
        "sit_relax_pc_in",
        "sit_relax_pc_idle",
        "sit_relax_pc_out",
        "chest_compressions_in",
        "chest_compressions_idle",
        "chest_compressions_out",
        "collapse_support_in",
        "collapse_support_idle",
        "collapse_support_out",
        "stand_doc_give_receipt",
        "stand_take_from_fridge",
        "stand_concussion_testing",
        "stand_look_idle",
        "stand_xray_control_out",
        "stand_idle",
        "stand_use_in",
        "stand_use_idle",
        "stand_glassware_use_idle",
        "stand_mop",
        "wash_out",
        "hanging",
        "lie_bed_idle",
        "lie_bed_idle_head",
        "lie_bed_idle_head_respirator",
        "lie_bed_idle_head_oxygen",
        "lie_stretcher_idle",
        "lie_stretcher_idle_head",
        "lie_op_table_idle",
        "lie_op_table_oxygen",
        "lie_op_table_head",
        "lie_op_table_head_respirator",
        "lie_collapsed_idle",
        "pass_item_side_right",
        "pass_item_side_left",
        "pass_item_diagonally_right",
        "pass_item_diagonally_left",
        "pass_equipment_side_right",
        "pass_equipment_side_left",
        "pass_equipment_diagonally_right",
        "pass_equipment_diagonally_left",
        "take_item_side_right",
        "take_item_side_left",
        "take_item_diagonally_left",
        "take_item_diagonally_right",
        "surgery_chest_in",
        "surgery_chest_idle",
        "surgery_chest_out",
        "surgery_assistant_chest_in",
        "surgery_assistant_chest_idle",
        "surgery_assistant_chest_out",
        "cover_patient",
        "stand_idle_surgery"
    };

    public AnimationUsageChecker()
	{

	}

    /// <summary>
    /// Returns unused names in the order the sets appear on the controller, or an empty list when
    /// every set is used. The flag used only ever moves from false to true, so a later check can
    /// mark a set used but never undo an earlier match.
    /// </summary>
    public static List<string> FindUnusedAnimations()
    {
        List<string> unused = new List<string>();

        //Animations used by Examinations
        foreach (GameDBAnimationSet animset in Database.Instance.GetEntries<GameDBAnimatedModel8DirController>()[0].AnimationSets)
        {
            bool used = false;

            // Stops scanning examinations at the first match. The treatment scan still runs
            // afterwards but cannot change the result.
            foreach (GameDBExamination exam in Database.Instance.GetEntries<global::GameDBExamination>())
            {
                // A procedure may have no sitting or lying setup; each null setup is skipped.
                if (exam.Procedure.AnimationSetupSitting != null)
                {
                    if (exam.Procedure.AnimationSetupSitting.AnimationNameIdle == animset.Name || exam.Procedure.AnimationSetupSitting.AnimationNameIn == animset.Name
                        || exam.Procedure.AnimationSetupSitting.AnimationNameOut == animset.Name)
                    {
                        used = true;
                        break;
                    }
                }
                if (exam.Procedure.AnimationSetupLying != null)
                {
                    if (exam.Procedure.AnimationSetupLying.AnimationNameIdle == animset.Name || exam.Procedure.AnimationSetupLying.AnimationNameIn == animset.Name
                        || exam.Procedure.AnimationSetupLying.AnimationNameOut == animset.Name)
                    {
                        used = true;
                        break;
                    }
                }
            }

            // Applies the same idle, in and out check to each treatment's sitting and lying
            // setups.
            foreach (GameDBTreatment treatment in Database.Instance.GetEntries<global::GameDBTreatment>())
            {
                if (treatment.Procedure.AnimationSetupSitting != null)
                {
                    if (treatment.Procedure.AnimationSetupSitting.AnimationNameIdle == animset.Name || treatment.Procedure.AnimationSetupSitting.AnimationNameIn == animset.Name
                        || treatment.Procedure.AnimationSetupSitting.AnimationNameOut == animset.Name)
                    {
                        used = true;
                        break;
                    }
                }
                if (treatment.Procedure.AnimationSetupLying != null)
                {
                    if (treatment.Procedure.AnimationSetupLying.AnimationNameIdle == animset.Name || treatment.Procedure.AnimationSetupLying.AnimationNameIn == animset.Name
                        || treatment.Procedure.AnimationSetupLying.AnimationNameOut == animset.Name)
                    {
                        used = true;
                        break;
                    }
                }
            }

            //Animations used by Objects
            foreach (GameDBObject obj in Database.Instance.GetEntries<global::GameDBObject>())
            {
                // Each of the three lists may be null. A match breaks only out of that list's
                // loop, and the check below then ends the object scan.
                if (obj.DefaultUseAnimations != null)
                {
                    foreach (string usageAnimationName in obj.DefaultUseAnimations)
                    {
                        if (usageAnimationName == animset.Name)
                        {
                            used = true;
                            break;
                        }
                    }
                }
                if (obj.DefaultUseStartAnimations != null)
                {
                    foreach (string usageAnimationName in obj.DefaultUseStartAnimations)
                    {
                        if (usageAnimationName == animset.Name)
                        {
                            used = true;
                            break;
                        }
                    }
                }
                if (obj.DefaultUseEndAnimations != null)
                {
                    foreach (string usageAnimationName in obj.DefaultUseEndAnimations)
                    {
                        if (usageAnimationName == animset.Name)
                        {
                            used = true;
                            break;
                        }
                    }
                }
                if (used)
                {
                    break;
                }
            }

            //Walk animations are by convention used
            List<string> walkAnims = new List<string>();
            // Rebuilt for each set from eleven fixed names, then one entry per medical condition
            // with a non-empty WalkAnimSuffix, so a suffix X adds walk_X.
            walkAnims.Add("walk_push_stretcher");
            walkAnims.Add("walk_fast_push_stretcher");
            walkAnims.Add("walk_push_cart");
            walkAnims.Add("walk");
            walkAnims.Add("walk_sick");
            walkAnims.Add("walk_limp");
            walkAnims.Add("walk_hold_phone");
            walkAnims.Add("run");
            walkAnims.Add("sit_in_sick");
            walkAnims.Add("sit_idle_sick");
            walkAnims.Add("sit_exam_bed_in_ac");
            
            foreach(var condition in Database.Instance.GetEntries<GameDBMedicalCondition>())
            {
                if (!string.IsNullOrEmpty(condition.WalkAnimSuffix))
                {
                    walkAnims.Add("walk_" + condition.WalkAnimSuffix);
                }
			}

            if (walkAnims.Contains(animset.Name))
            {
                used = true;
            }

            // IndexOf returns -1 when the name is absent, so any other result marks the set used.
            if (System.Array.IndexOf(HARDCODED_ANIMS, animset.Name) != -1)
            {
                used = true;
            }

            // Only a set that passed none of the checks above is reported.
            if (!used)
            {
                unused.Add(animset.Name);
            }
        }

        return unused;
    }
}
