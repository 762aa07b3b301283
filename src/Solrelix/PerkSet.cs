/*
 * Keeps the perks of one character and builds random perk sets for great doctors, employees and
 * patients. Lookups, reveals and counts scan m_perks in list order and match a perk by the string
 * form of its database ID, so the first matching entry wins. The three factory methods create a
 * fresh set, fill it from fixed database IDs and return it. The employee and patient builders roll
 * separate percentage chances in a fixed order and stop adding perks once a random cap is reached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using GLib;

namespace Solrelix
{
    public class PerkSet
    {
        /// <summary>
        /// Chance thresholds in percent. They are compared against UnityEngine.Random.Range(0,
        /// 100), which returns 0 to 99, so a value of 30 passes for 30 of the 100 possible results,
        /// a 30% chance.
        /// </summary>
        private const int UBIQUITOUS_PERK_PERCENT = 30;
        private const int COMMON_PERK_PERCENT = 18;
        private const int UNCOMMON_PERK_PERCENT = 12;

        /// <summary>
        /// Perks in the order they were added; every query below walks this list from front to
        /// back.
        /// </summary>
        public List<Perk> m_perks;
        /// <summary>
        /// Set to true only by CreateGreatDoctorPerkSet; the other builders leave it false.
        /// </summary>
        public bool m_great;

        /// <summary>
        /// m_perks is created here so an empty set can be queried and filled right away.
        /// </summary>
        public PerkSet()
        {
            m_perks = new List<Perk>();
        }

        /// <summary>
        /// Compares perk.m_perk.Entry.DatabaseID.ToString() with the given ID, so callers pass a
        /// database ID string such as "PERK_FAST_LEARNER", as Skill.AddPoints does. Returns false
        /// for an empty set.
        /// </summary>
        public bool HasPerk(string perkDatabaseID)
        {
            foreach (Perk perk in m_perks)
            {
                if (perk.m_perk.Entry.DatabaseID.ToString() == perkDatabaseID)
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// True only when a perk with this ID exists and is still hidden; a revealed perk with the
        /// same ID gives false.
        /// </summary>
        public bool HasHiddenPerk(string perkDatabaseID)
        {
            foreach (Perk perk in m_perks)
            {
                if (perk.m_perk.Entry.DatabaseID.ToString() == perkDatabaseID && perk.m_hidden)
                { return true; }
            }
            return false;
        }

        /// <summary>
        /// Counts hidden entries; zero for an empty set or once every perk is revealed.
        /// </summary>
        public int GetHiddenPerkCount()
        {
            int count = 0;
            foreach (Perk perk in m_perks)
            {
                if (perk.m_hidden)
                { ++count; }
            }
            return count;
        }

        /// <summary>
        /// Clears m_hidden on the first perk with this ID and returns true even if that perk was
        /// already revealed; false means the set holds no perk with that ID.
        /// </summary>
        public bool RevealPerk(string perkDatabaseID)
        {
            foreach (Perk perk in m_perks)
            {
                if (perk.m_perk.Entry.DatabaseID.ToString() == perkDatabaseID)
                {
                    perk.m_hidden = false;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reveals the earliest hidden perk in list order and returns it, or null when none is
        /// hidden, so repeated calls uncover perks one at a time until null comes back.
        /// </summary>
        public Perk RevealFirstHiddenPerk()
        {
            foreach (Perk perk in m_perks)
            {
                if (perk.m_hidden)
                {
                    perk.m_hidden = false;
                    return perk;
                }
            }
            return null;
        }

        /// <summary>
        /// Draws three distinct perks from six fixed candidates and marks them all visible.
        /// </summary>
        public static PerkSet CreateGreatDoctorPerkSet()
        {
            PerkSet set = new PerkSet();

            List<GameDBPerk> all = new List<GameDBPerk>();
            all.Add(Database.Instance.GetEntry<GameDBPerk>("PERK_COMFORTING"));
            all.Add(Database.Instance.GetEntry<GameDBPerk>("PERK_DIAGNOSTIC_GENIUS"));
            all.Add(Database.Instance.GetEntry<GameDBPerk>("PERK_GOOD_BOSS"));
            all.Add(Database.Instance.GetEntry<GameDBPerk>("PERK_FAST"));
            all.Add(Database.Instance.GetEntry<GameDBPerk>("PERK_SPARTAN"));
            all.Add(Database.Instance.GetEntry<GameDBPerk>("PERK_FAST_LEARNER"));

            // Samples without replacement: the index range shrinks as candidates are removed, 0–5,
            // then 0–4, then 0–3, so the same perk can't be drawn twice. The loop needs at least
            // three candidates in the list.
            for (int i = 0; i < 3; ++i)
            {
                int index = UnityEngine.Random.Range(0, all.Count);
                Perk perk = new Perk(all[index]);
                // Set explicitly so every perk of a great doctor is visible from the start.
                perk.m_hidden = false;
                set.m_perks.Add(perk);

                all.RemoveAt(index);
            }

            set.m_great = true;

            return set;
        }

        /// <summary>
        /// Rolls each candidate perk in a fixed order with its own chance and role or age
        /// condition, adding at most maxCount perks. Once the cap is hit, later perks are skipped,
        /// so entries early in the sequence are more likely than their chance alone suggests. Each
        /// perk ID appears in just one block, so the set never holds duplicates.
        /// </summary>
        public static PerkSet DEMO_CreateEmployeePerkSet(Entity character)
        {
            PerkSet set = new PerkSet();

            int currentCount = 0;
            // Integer Range excludes the upper bound, so the cap is 2, 3 or 4 perks.
            int maxCount = UnityEngine.Random.Range(2, 5);

            int randomNumber = 0;

            // This check comes after the cap roll, so a paramedic still uses up one random number
            // before getting an empty set.
            if (character.GetComponent<BehaviorParamedic>() != null) { return set; } // paramedics don't get perks

            // The chance and cap are checked before the role test. A roll that passes for a
            // character of another role adds nothing and does not count toward the cap.
            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount)
            {
                if (character.GetComponent<BehaviorDoctor>() != null || character.GetComponent<BehaviorLabSpecialist>() != null)
                {
                    set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_COMFORTING")));
                    ++currentCount;
                }
            }

            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorDoctor>() != null)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_DIAGNOSTIC_GENIUS")));
                ++currentCount;
            }

            // Example: an employee at level 5 or higher never gets PERK_LOYAL; below that it is a
            // 12% roll while under the cap.
            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<EmployeeComponent>().m_state.m_level < 5) // TWEAK - max loyal level to get the perk
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_LOYAL")));
                ++currentCount;
            }

            // Janitor-only perk; several later blocks do the opposite and exclude janitors.
            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorJanitor>() != null)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_CHEMIST")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_GERMAPHOBE")));
                ++currentCount;
            }

            // The Random.Range call is the first operand of &&, so a number is drawn even when the
            // cap or role test then fails.
            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorJanitor>() == null)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_HARD_WORKER")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_DEPRESSED")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_HEDONIST")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_RESTZISTANCE")));
                ++currentCount;
            }

            // Age limit of under 40 from the character's personal info; older characters always
            // skip this perk.
            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<CharacterPersonalInfoComponent>().m_personalInfo.m_age < 40) // TWEAK - max age to get the perk
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_FRESH_PARENT")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorDoctor>() != null)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_PRACTICAL_DIAGNOSES")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorJanitor>() == null)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_PEOPLE_PERSON")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_ALCOHOLISM")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UBIQUITOUS_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorJanitor>() == null)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_GOOD_BOSS")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UBIQUITOUS_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_LONG_COMMUTE")));
                ++currentCount;
            }

            // Paired perks: one roll decides whether either perk is added, then a 50/50 split
            // picks which. With the 18% common chance each side ends up at about 9%, and both can
            // never appear together.
            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorJanitor>() == null)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_PLEASANT"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_UNPLEASANT"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount && character.GetComponent<BehaviorJanitor>() == null)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_CLEAN_FEET"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_DIRTY_FEET"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_SLOW"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_FAST"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_SCHOLAR"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_GAMER"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_FAST_METABOLISM"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_SPARTAN"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_FAST_LEARNER"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_SLOW_LEARNER"))); }
                ++currentCount;
            }

            // Last pair, at the 30% chance; it is reached only if the earlier blocks left room
            // under the cap.
            if (UnityEngine.Random.Range(0, 100) < UBIQUITOUS_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_EARLY_BIRD"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_NIGHT_OWL"))); }
                ++currentCount;
            }

            return set;
        }

        /// <summary>
        /// Same roll-in-order scheme as the employee builder, with patient perks, no role checks
        /// and a smaller cap.
        /// </summary>
        public static PerkSet DEMO_CreatePatientPerkSet()
        {
            PerkSet set = new PerkSet();

            int currentCount = 0;
            // The exclusive upper bound gives a cap of 1 or 2 perks.
            int maxCount = UnityEngine.Random.Range(1, 3);

            int randomNumber = 0;

            // Uses a 0–999 range for a finer chance: values 0–4 pass, 5 in 1000 or 0.5%.
            if (UnityEngine.Random.Range(0, 1000) < 5 && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_PIRATE")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_GERMAPHOBE")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UNCOMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_MEDICAL_EDUCATION")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_FOREIGNER")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UBIQUITOUS_PERK_PERCENT && currentCount < maxCount) 
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_FAST_METABOLISM")));
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UBIQUITOUS_PERK_PERCENT && currentCount < maxCount)
            {
                set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_GAMER")));
                ++currentCount;
            }

            // Paired choice as in the employee builder, but at the 30% chance, so each feet perk
            // is about 15%.
            if (UnityEngine.Random.Range(0, 100) < UBIQUITOUS_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_CLEAN_FEET"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_DIRTY_FEET"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_COOPERATIVE"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_AGGRESSIVE"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < COMMON_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_INSPIRATOR"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_DEMOTIVATOR"))); }
                ++currentCount;
            }

            if (UnityEngine.Random.Range(0, 100) < UBIQUITOUS_PERK_PERCENT && currentCount < maxCount)
            {
                randomNumber = UnityEngine.Random.Range(0, 100);
                if (randomNumber < 50) { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_SHAMELESS"))); }
                else { set.m_perks.Add(new Perk(Database.Instance.GetEntry<GameDBPerk>("PERK_SHY"))); }
                ++currentCount;
            }

            return set;
        }
    }
}
