/*
 * Tracks an entity's needs, a satisfaction score and a comfort score, and turns need growth and
 * medical discomfort into satisfaction modifiers. Each processed Update raises every need by its
 * per-second rate, scaled by perk and hospital modifiers. A need crossing 50 upward removes that
 * need's satisfied modifier, and crossing 80 adds its critical one. Adding or removing a modifier
 * recomputes the cached total, and adding one can show a speech bubble. Symptom, examination and
 * treatment entries feed GetTotalDiscomfort, whose band decides which comfort modifier applies,
 * and m_state holding all of this is what gets persisted.
 */
using System;
using System.Collections.Generic;
using GLib;
using UnityEngine;

namespace Solrelix
{
    public class MoodComponent : GLib.Component
    {
        /// <summary>
        /// Holds the needs, the satisfaction modifiers and the three discomfort collections;
        /// GetPersistentData returns this object, so it is the component's saved form.
        /// </summary>
        public Mood m_state;

        /// <summary>
        /// Cached value of 50 plus every satisfaction modifier's value; within this class only
        /// UpdateTotalSatisfaction writes it, so that method must run after the modifier list
        /// changes.
        /// </summary>
        public int m_totalSatisfaction;

        /// <summary>
        /// Toggled on every Update call; with scattered updates on, only calls that leave it true
        /// do any work, so each entity processes on alternating frames.
        /// </summary>
        public bool m_oddFrame = false;

        public MoodComponent(GLib.Entity parent) :
            base(parent)
        {
            m_state = new Mood();

            // Patients get the patient need set; any other entity type gets the employee set.
            if (EntityIDHumanReadable.GetType(parent.GetEntityID()) == (uint)LopitalTypes.CharacterPatient)
            {
                m_state.m_needs = NeedsFactory.CreatePatientNeeds();
            }
            else
            {
                m_state.m_needs = NeedsFactory.CreateEmployeeNeeds();
            }
            
            // Random.Range(0, 100) returns 0 to 99, so values 51 to 99 (49 of 100) start the phase
            // true, splitting entities between the two frame phases.
            m_oddFrame = UnityEngine.Random.Range(0, 100) > 50 ? true : false;
            UpdateTotalSatisfaction();
        }

        public MoodComponent(GLib.Entity parent, Mood state) :
            base(parent)
        {
            // Used with a loaded Mood; the cached total is rebuilt from its saved modifiers
            // because m_totalSatisfaction is not part of m_state.
            m_state = state;
            m_oddFrame = UnityEngine.Random.Range(0, 100) > 50 ? true : false;
            UpdateTotalSatisfaction();
        }

        public override object GetPersistentData()
        {
            return m_state;
        }

        public override void Update(float deltaTimeGame)
        {
            // Flipping before the check means a call that sets it to false returns early when
            // scattered updates are on.
            m_oddFrame = !m_oddFrame;
            if (m_oddFrame == false && SettingsManager.Instance.m_gameSettings.m_scatteredUpdate)
            {
                return;
            }

            // With scattered updates, each processed call covers two frames, e.g. two frames of 0.5
            // game seconds give 1.0 here.
            float deltaTimeGameTemp = SettingsManager.Instance.m_gameSettings.m_scatteredUpdate ? deltaTimeGame * 2 : deltaTimeGame;

            // Starts at 1; Spartan halves every need's rate, and a hospitalized sleeping patient
            // gets 0.1, which replaces the Spartan value because it is applied later.
            float discomfortActivityModifier = 1;
            GameDBNeed needRest = Database.Instance.GetEntry<GameDBNeed>("NEED_REST");
            GameDBNeed needHungerPatient = Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_PATIENT");
            GameDBNeed needHungerStaff = Database.Instance.GetEntry<GameDBNeed>("NEED_HUNGER_STAFF");
            GameDBNeed needBoredom = Database.Instance.GetEntry<GameDBNeed>("NEED_BOREDOM");


            // The entity is expected to have a PerkComponent, since its m_perkSet is read directly
            // here and in the next three lines.
            bool restResistance = this.m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_RESTZISTANCE");
            bool freshParent = this.m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FRESH_PARENT");
            bool fastMetabolism = this.m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_METABOLISM");

            if (this.m_entity.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SPARTAN"))
            {
                discomfortActivityModifier = 0.5f;
            }

            if (m_entity.GetComponent<BehaviorPatient>() != null && m_entity.GetComponent<HospitalizationComponent>().IsHospitalizedSleeping())
            {
                discomfortActivityModifier = 0.1f;
            }

            float baseDiscomfortActivityModifier = discomfortActivityModifier;

            // Prochazi vsechny potreby entity a vychystava nove hodnoty.
            foreach (Need need in m_state.m_needs)
            {
                // Uschova si aktualni hodnotu, potrebuje ji pro porovnani s novou a zaroven se modifikovat
                float currentValue = need.m_currentValue;

                // The modifier is reset to the base value for each need, so a value set for rest
                // or hunger applies only to that need.
                discomfortActivityModifier = baseDiscomfortActivityModifier;
                // Rest resistance sets rest to 0.5 whatever the base is, e.g. a sleeping patient's
                // 0.1 becomes 0.5 for rest only.
                if (restResistance && need.m_gameDBNeed.Entry == needRest)
                {
                    discomfortActivityModifier = 0.5f;
                }

                // fresh parent
                if (need.m_gameDBNeed.Entry == needRest)
                {
                    // Fresh parent replaces the value with 1.5 before the free-employee halving,
                    // so a free fresh-parent employee gets 0.75.
                    if (freshParent)
                    {
                        discomfortActivityModifier = 1.5f;
                    }

                    // free employees will have rest slower than usually
                    if (m_entity.GetComponent<EmployeeComponent>() != null && m_entity.GetComponent<Behavior>().IsFree())
                    {
                        // Multiplies whatever value is current, e.g. rest resistance alone on a
                        // free employee gives 0.5 * 0.5 = 0.25.
                        discomfortActivityModifier *= 0.5f;
                    }
                }

                // restzistance + fresh parent
                if (restResistance && freshParent && need.m_gameDBNeed.Entry == needRest)
                {
                    // Having both perks forces 1, overriding the earlier rest values and the
                    // free-employee halving.
                    discomfortActivityModifier = 1f;
                }

                // Fast metabolism sets 1.2 on both hunger needs, replacing the base value, so
                // Spartan no longer halves hunger for such an entity.
                if (fastMetabolism)
                {
                    if (need.m_gameDBNeed.Entry == needHungerPatient || need.m_gameDBNeed.Entry == needHungerStaff)
                    {
                        discomfortActivityModifier = 1.2f;
                    }
                }

                // Pokud je hospitalizovany a potreba je nuda, tak se vrati nula a smycka pojede na dalsi potrebu
                if (m_entity.GetComponent<HospitalizationComponent>() != null && m_entity.GetComponent<HospitalizationComponent>().IsHospitalized())
                {
                    // Boredom is held at 0 while hospitalized, and the threshold checks below are
                    // skipped for it.
                    if (need.m_gameDBNeed.Entry == needBoredom)
                    {
                        need.m_currentValue = 0;
                        continue;
                    }
                }

                // Jinak projde klasicky vypocet
                float currentNeedActiveModifier = need.m_gameDBNeed.Entry.ChangePerSecondPercent * deltaTimeGameTemp * discomfortActivityModifier;
                // Example: a rate of 2 percent per second, 1.0 game seconds and a modifier of 0.5
                // add 1. The value is then capped at 100 but has no lower bound here.
                need.m_currentValue += currentNeedActiveModifier;

                // Aby neprekrocila 100%
                if (need.m_currentValue > 100f)
                {
                    need.m_currentValue = 100;
                }

                // A nastaveni modifikatoru

                if (currentValue < 50 && need.m_currentValue >= 50)
                {
                    // Both threshold checks compare the value from before this frame with the new
                    // one, so each fires only on the frame its threshold is crossed upward; a
                    // value already above it fires nothing again.
                    if (need.m_gameDBNeed.Entry.SatisfactionModifierSatisfied != null)
                    {
                        RemoveSatisfactionModifier(need.m_gameDBNeed.Entry.SatisfactionModifierSatisfied.Entry.DatabaseID.ToString());
                    }
                }

                // Prekrocila hranici kriticnosti
                if (currentValue < 80 && need.m_currentValue >= 80)
                {
                    // A jump from 40 to 90 in one step fires both this and the 50 check, removing
                    // the satisfied modifier and adding the critical one.
                    if (need.m_gameDBNeed.Entry.SatisfactionModifierCritical != null)
                    {
                        AddSatisfactionModifier(need.m_gameDBNeed.Entry.SatisfactionModifierCritical.Entry.DatabaseID.ToString());
                    }
                }
            }
        }


        /// <summary>
        /// Resets all entity's needs.
        /// </summary>
        public void Reset(float forcedValue = -1)
        {
            foreach (Need need in m_state.m_needs)
            {
                // Any non-negative forcedValue, including 0, is used as given; the default -1
                // picks a random start between 0 and 25.
                need.m_currentValue = forcedValue >= 0  ? forcedValue : UnityEngine.Random.Range(0f, 25f);
            }
            UpdateTotalSatisfaction();
        }

        public void KeepReset()
        {
            // Resets only the bladder and patient hunger needs through Need.Reset; GetNeed returns
            // null when a need is absent, so both are expected to exist.
            m_entity.GetComponent<MoodComponent>().GetNeed("NEED_BLADDER").Reset();
            m_entity.GetComponent<MoodComponent>().GetNeed("NEED_HUNGER_PATIENT").Reset();
            UpdateTotalSatisfaction();
        }

        /// <summary>
        /// Returns entity's desired need based on its name.
        /// </summary>
        public Need GetNeed(string databaseID)
        {
            foreach (Need need in m_state.m_needs)
            {
                // Compares the string form of each need's database ID and returns the first match,
                // or null when none matches.
                if (need.m_gameDBNeed.Entry.DatabaseID.ToString() == databaseID)
                {
                    return need;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns entity's most critical need.
        /// Usable in Behavior components.
        /// Must have Entry.
        /// </summary>
        public Need GetMostCriticalNeed()
        {
            float maxCriticalValue = -1;
            Need mostCriticalNeed = null;

            foreach (Need need in m_state.m_needs)
            {
                // Only needs above 5 that have a Procedure qualify; the strict greater-than keeps
                // the earlier need on ties, and null is returned when none qualifies.
                if (need.m_currentValue > maxCriticalValue && need.m_currentValue > 5 && need.m_gameDBNeed.Entry.Procedure!=null)
                {
                    maxCriticalValue = need.m_currentValue;
                    mostCriticalNeed = need;
                }
            }

            if (mostCriticalNeed != null)
            {
                UnityEngine.Debug.Log("Need " + mostCriticalNeed.m_gameDBNeed.Entry.DatabaseID + ": " + mostCriticalNeed.m_currentValue);
            }

            return mostCriticalNeed;
        }

        public List<Need> GetNeedsSortedFromMostCritical()
        {
            List<Need> needs = new List<Need>();
            foreach (Need need in m_state.m_needs)
            {
                // Same filter as GetMostCriticalNeed: a value above 5 and a Procedure.
                if (need.m_currentValue > 5 && need.m_gameDBNeed.Entry.Procedure != null)
                {
                    needs.Add(need);
                }
            }

            // Descending by current value, e.g. 90, 40, 12; List.Sort is not stable, so needs with
            // equal values may come out in any order.
            needs.Sort((need1,need2) => need1.m_currentValue > need2.m_currentValue ? -1 : need1.m_currentValue == need2.m_currentValue ? 0 : 1);
            return needs;
        }
        
        public void AddSatisfactionModifier(string satisfactionModifierDatabaseID)
        {
            // Satisfaction bands are 20 wide, e.g. 45 is band 2. The total is recomputed before
            // the new band is read.
            int oldlevel = GetTotalSatisfaction()/20;

            // An unknown ID only logs a warning; the total is still recomputed and compared below.
            GameDBSatisfactionModifier satmodifier = Database.Instance.GetEntry<GameDBSatisfactionModifier>(satisfactionModifierDatabaseID);
            if (satmodifier == null)
            {
                m_entity.LogWarning("Modifier doesn't exist: " + satisfactionModifierDatabaseID);
            }
            else
            {
                // There is no duplicate check, so adding the same modifier twice counts its value
                // twice in the total.
                m_state.m_satisfactionModifiers.Add(satmodifier);
            }

            UpdateTotalSatisfaction();
            int newlevel = GetTotalSatisfaction()/20;

            // Integer division truncates toward zero, so totals from -19 to 19 are all band 0. A
            // bubble shows only when the band changed, the speech component is idle and the new
            // band is below 5 (total under 100); e.g. 45 plus a +20 modifier moves band 2 to band
            // 3 and calls SetBubble(17, 5). The entity is expected to have a SpeechComponent.
            if (oldlevel != newlevel && m_entity.GetComponent<SpeechComponent>().IsActive()==false && newlevel<5)
            {
                m_entity.GetComponent<SpeechComponent>().SetBubble(20-newlevel, 5);
            }
        }

        public void RemoveSatisfactionModifier(string satisfactionModifierDatabaseID)
        {
            GameDBSatisfactionModifier satmodifier = Database.Instance.GetEntry<GameDBSatisfactionModifier>(satisfactionModifierDatabaseID);

            if (satmodifier == null)
            {
                m_entity.LogWarning("Modifier doesn't exist: "+ satisfactionModifierDatabaseID);
            }
            else
            {
                m_state.m_satisfactionModifiers.Remove(satmodifier);
            }

            // Recomputed even when the ID was unknown and nothing was removed.
            UpdateTotalSatisfaction();
        }

        public bool HasSatisfactionModifier(string satisfactionModifierDatabaseID)
        {
            GameDBSatisfactionModifier satmodifier = Database.Instance.GetEntry<GameDBSatisfactionModifier>(satisfactionModifierDatabaseID);
            return m_state.m_satisfactionModifiers.Contains(satmodifier);
        }

        public int GetTotalSatisfaction()
        {
            return m_totalSatisfaction;
        }

        public void UpdateTotalSatisfaction()
        {
            // No clamp is applied, e.g. modifiers of +10 and -25 give 50 + 10 - 25 = 35, and large
            // negative modifiers can push the total below zero.
            m_totalSatisfaction = 50;
            foreach (GameDBPointer<GameDBSatisfactionModifier> satisfactionModifier in m_state.m_satisfactionModifiers)
            {
                m_totalSatisfaction += satisfactionModifier.Entry.Value;
            }
        }

        public string GetSingleModifierSatisfaction(GameDBPointer<GameDBSatisfactionModifier> satisfactionModifier)
        {
            // Values 1 to 10 give one plus, above 10 two pluses, -1 to -10 one minus, below -10
            // two minuses, and 0 an empty string.
            if (satisfactionModifier.Entry.Value > 0 && satisfactionModifier.Entry.Value <= 10)
            {
                return " +";
            }
            if (satisfactionModifier.Entry.Value > 10)
            {
                return " + +";
            }
            if (satisfactionModifier.Entry.Value < 0 && satisfactionModifier.Entry.Value >= -10)
            {
                return " -";
            }
            if (satisfactionModifier.Entry.Value < -10)
            {
                return " - -";
            }
            return string.Empty;
        }

        public void ResetSatisfaction()
        {
            // Only the list is cleared; m_totalSatisfaction keeps its old value until
            // UpdateTotalSatisfaction runs again.
            m_state.m_satisfactionModifiers.Clear();
        }

        // DISCOMFORT
        public void UpdateSymptomDiscomfortModifiers()
        {
            // reset
            m_state.m_discomfortModifiersSymptoms.Clear();

            // get medical condition
            MedicalCondition patientMedCon = m_entity.GetComponent<BehaviorPatient>().m_state.m_medicalCondition;

            // add symptoms
            foreach (Symptom symptom in patientMedCon.m_symptoms)
            {
                // Needs a BehaviorPatient for the medical condition above. Only active symptoms at
                // or above Low in SymptomHazard's order are stored, keyed by the symptom with its
                // hidden flag as the value.
                if (symptom.m_active)
                {
                    if (symptom.m_symptom.Entry.DiscomfortLevel >= SymptomHazard.Low)
                    {
                        m_state.m_discomfortModifiersSymptoms.Put(symptom.m_symptom, symptom.m_hidden);
                    }
                }
            }

            // check level and propagate to satisfaction too
            CheckDiscomfortSatisfactionModifiers();
        }

        public void AddDiscomfortModifier(GameDBExamination examination)
        {
            // Entries below Low are not stored, but the comfort check below still runs.
            if (examination.DiscomfortLevel >= SymptomHazard.Low)
            {
                m_state.m_discomfortModifiersExaminations.Add(examination);
            }

            // check level and propagate to satisfaction too
            CheckDiscomfortSatisfactionModifiers();
        }

        public void AddDiscomfortModifier(GameDBTreatment treatment)
        {
            // Same rule as the examination overload, applied to the treatment collection.
            if (treatment.DiscomfortLevel >= SymptomHazard.Low)
            {
                m_state.m_discomfortModifiersTreatments.Add(treatment);
            }

            // check level and propagate to satisfaction too
            CheckDiscomfortSatisfactionModifiers();
        }

        public void RemoveDiscomfortModifier(GameDBExamination examination)
        {
            if (examination.DiscomfortLevel >= SymptomHazard.Unknown)
            {
                m_state.m_discomfortModifiersExaminations.Remove(examination);
            }

            // check level and propagate to satisfaction too
            CheckDiscomfortSatisfactionModifiers();
        }

        public void CheckDiscomfortSatisfactionModifiers()
        {
            // GetTotalDiscomfort counts down from 100, so a high number means little discomfort:
            // above 80 earns the comfortable modifier, below 40 the discomfortable one, and 40 to
            // 80 clears both. Each add or remove recomputes satisfaction.
            int totalDiscomfort = GetTotalDiscomfort();

            // When switching directly between the two bands, the opposite modifier is removed.
            if (totalDiscomfort > 80)
            {
                if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_DISCOMFORTABLE"))
                {
                    m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_DISCOMFORTABLE");
                }
                if (! m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_COMFORTABLE"))
                {
                    m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_COMFORTABLE");
                }
            }
            else if (totalDiscomfort < 40)
            {
                if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_COMFORTABLE"))
                {
                    m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_COMFORTABLE");
                }
                if (!m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_DISCOMFORTABLE"))
                {
                    m_entity.GetComponent<MoodComponent>().AddSatisfactionModifier("SAT_MOD_DISCOMFORTABLE");
                }
            }
            else
            {
                // Example: a High symptom and a Medium examination give 100 - 20 - 10 = 70, which
                // lands here and removes either comfort modifier.
                if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_COMFORTABLE"))
                {
                    m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_COMFORTABLE");
                }
                if (m_entity.GetComponent<MoodComponent>().HasSatisfactionModifier("SAT_MOD_DISCOMFORTABLE"))
                {
                    m_entity.GetComponent<MoodComponent>().RemoveSatisfactionModifier("SAT_MOD_DISCOMFORTABLE");
                }
            }
        }

        public int GetTotalDiscomfort()
        {
            // Starts at 100 and subtracts 5, 10 or 20 for each Low, Medium or High entry across
            // all three collections; Unknown and None count nothing.
            int totalDiscomfort = 100;
            // symptoms
            foreach (GameDBPointer<GameDBSymptom> symptom in m_state.m_discomfortModifiersSymptoms.m_keys)
            {
                switch (symptom.Entry.DiscomfortLevel)
                {
                    case SymptomHazard.Unknown:
                        break;
                    case SymptomHazard.None:
                        break;
                    case SymptomHazard.Low:
                        totalDiscomfort -= 5;
                        break;
                    case SymptomHazard.Medium:
                        totalDiscomfort -= 10;
                        break;
                    case SymptomHazard.High:
                        totalDiscomfort -= 20;
                        break;
                    default:
                        // For symptoms and examinations, any level outside the listed cases,
                        // Positive included, throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
            // examinations
            foreach (GameDBPointer<GameDBExamination> examination in m_state.m_discomfortModifiersExaminations)
            {
                switch (examination.Entry.DiscomfortLevel)
                {
                    case SymptomHazard.Unknown:
                        break;
                    case SymptomHazard.None:
                        break;
                    case SymptomHazard.Low:
                        totalDiscomfort -= 5;
                        break;
                    case SymptomHazard.Medium:
                        totalDiscomfort -= 10;
                        break;
                    case SymptomHazard.High:
                        totalDiscomfort -= 20;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            // treatments
            foreach (GameDBPointer<GameDBTreatment> treatment in m_state.m_discomfortModifiersTreatments)
            {
                switch (treatment.Entry.DiscomfortLevel)
                {
                    case SymptomHazard.Unknown:
                        break;
                    case SymptomHazard.None:
                        break;
                    case SymptomHazard.Low:
                        totalDiscomfort -= 5;
                        break;
                    case SymptomHazard.Medium:
                        totalDiscomfort -= 10;
                        break;
                    case SymptomHazard.High:
                        totalDiscomfort -= 20;
                        break;
                    case SymptomHazard.Positive:
                        // Only treatments can be Positive, adding 20, so the total can exceed 100;
                        // the result is clamped only at 0 below.
                        totalDiscomfort += 20;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            return totalDiscomfort < 0 ? 0 : totalDiscomfort;
        }

        public string GetDiscomfortLevelSymptom(GameDBPointer<GameDBSymptom> symptom)
        {
            // Low and Medium share the single minus marker; High gets two.
            switch (symptom.Entry.DiscomfortLevel)
            {
                case SymptomHazard.Unknown:
                    return "FIXME";
                case SymptomHazard.None:
                    return String.Empty;
                case SymptomHazard.Low:
                    return " -";
                case SymptomHazard.Medium:
                    return " -";
                case SymptomHazard.High:
                    return " - -";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public string GetDiscomfortLevelExamination(GameDBPointer<GameDBExamination> examination)
        {
            // Same markers as the symptom version except that Unknown gives an empty string.
            switch (examination.Entry.DiscomfortLevel)
            {
                case SymptomHazard.Unknown:
                    return String.Empty;
                case SymptomHazard.None:
                    return String.Empty;
                case SymptomHazard.Low:
                    return " -";
                case SymptomHazard.Medium:
                    return " -";
                case SymptomHazard.High:
                    return " - -";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public string GetDiscomfortLevelTreatment(GameDBPointer<GameDBTreatment> treatment)
        {
            // The only marker method that accepts Positive, shown as two pluses.
            switch (treatment.Entry.DiscomfortLevel)
            {
                case SymptomHazard.Unknown:
                    return String.Empty;
                case SymptomHazard.None:
                    return String.Empty;
                case SymptomHazard.Low:
                    return " -";
                case SymptomHazard.Medium:
                    return " -";
                case SymptomHazard.High:
                    return " - -";
                case SymptomHazard.Positive:
                    return " + +";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void ResetDiscomfort()
        {
            // Clears the collections without calling CheckDiscomfortSatisfactionModifiers, so any
            // comfort modifier already applied stays until the next check.
            m_state.m_discomfortModifiersSymptoms.Clear();
            m_state.m_discomfortModifiersExaminations.Clear();
            m_state.m_discomfortModifiersTreatments.Clear();
        }
    }
}
