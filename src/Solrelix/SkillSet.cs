/*
 * Holds a character's skills and their levels, raises them from experience points and builds
 * random starting skill sets per role. A SkillSet keeps a list of qualifications plus two optional
 * specialization slots. GetSkill searches them in that order, and the level getters, HasSkill and
 * the "any applicable" helpers all go through it. Skill.AddPoints turns points into level growth
 * scaled by a tweakable rate, the current level and learner perks, capped at 5. The factory
 * methods put the main qualification first and fill specializations by level.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
using GLib;
using System;

namespace Solrelix
{
    [XmlRoot]
    public class Skill
    {
        /// <summary>
        /// Database reference; its Entry is compared by reference against GameDBSkill objects in
        /// every lookup.
        /// </summary>
        public GameDBPointer<GameDBSkill> m_gameDBSkill;
        /// <summary>
        /// Fractional level; AddPoints keeps it at or below 5.
        /// </summary>
        public float m_level;

        /// <summary>
        /// Parameterless constructor for XML deserialization, which fills the public fields
        /// afterwards.
        /// </summary>
        public Skill()
        { }

        public Skill(GameDBSkill gameDBSkill, float level)
        {
            m_gameDBSkill = (GameDBPointer<GameDBSkill>)gameDBSkill;
            m_level = level;
        }

        /// <summary>
        /// Growth per point falls as the level rises because the base rate is divided by m_level.
        /// Example with a tweakable of 50, level 2, 100 points and no extra or perk: 0.5 / 2 =
        /// 0.25, times 100 / 100 gives +0.25 to reach 2.25. PERK_FAST_LEARNER makes it +0.325 and
        /// PERK_SLOW_LEARNER +0.175.
        /// </summary>
        public AddExperienceResult AddPoints(int points, Entity character)
        {
            float skillImprovement = Database.Instance.GetEntry<GameDBTweakableFloat>("SKILL_IMPROVEMENT_RATE_PERCENT").Value / 100.0f * 1.0f / m_level;
            // A positive ExtraLevelingPercent, for example 20, multiplies the rate by 1.2; zero or
            // a negative value leaves it unchanged.
            if (m_gameDBSkill.Entry.ExtraLevelingPercent > 0)
            {
                skillImprovement *= 0.01f * (100.0f + m_gameDBSkill.Entry.ExtraLevelingPercent);
            }

            // TRICKY - SKILL_IMPROVEMENT_RATE_PERCENT is in percent, hence the 100.0f conversion factor
            if (character.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_FAST_LEARNER"))
            { m_level += skillImprovement * ((points * 1.3f) / 100.0f); }
            else if (character.GetComponent<PerkComponent>().m_perkSet.HasPerk("PERK_SLOW_LEARNER"))
            { m_level += skillImprovement * ((points * 0.7f) / 100.0f); }
            else
            { m_level += skillImprovement * (points / 100.0f); }

            // The popup appears only when the in-game XP setting is on; with it on, zero or
            // negative points log a warning instead.
            if (SettingsManager.Instance.m_gameSettings.m_showXPInGame.m_value)
            {
                if (points > 0)
                { NotificationManager.GetInstance().AddFloatingIngameNotification(character, "XP +" + points, new Color(1.0f, 1.0f, 0.25f)); }
                else
                { character.LogWarning("Zero added skill xp"); }
            }

            // Applied after the increase, so a large award stops exactly at 5.
            m_level = Mathf.Min(5.0f, m_level);

            // Always NONE; callers get no level-up signal from this method.
            return AddExperienceResult.NONE;
        }

        /// <summary>
        /// Constant 100, the same divisor AddPoints applies to points.
        /// </summary>
        public int GetPointsNeededForNextLevel()
        {
            return 100;
        }

        /// <summary>
        /// Returns every skill whose parent is the general medicine qualification, in database
        /// order; AddFirstSpecialization takes the first of them.
        /// </summary>
        public static List<GameDBSkill> DEPRECATEDGetFirstSpecializations()
        {
            List<GameDBSkill> returnList = new List<GameDBSkill>();

            GameDBSkill qualification = Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_QUALIF_GENERAL_MEDICINE");

            IReadOnlyList<GameDBSkill> skills = Database.Instance.GetEntries<GameDBSkill>();
            foreach (GameDBSkill skill in skills)
            {
                if (skill.ParentSkill != null && skill.ParentSkill.Entry == qualification)
                {
                    returnList.Add(skill);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Same parent match as above but against the given skill, giving its child
        /// specializations; empty if it has none.
        /// </summary>
        public static List<GameDBSkill> DEPRECATEDGetSecondSpecializations(GameDBSkill firstSpecialization)
        {
            List<GameDBSkill> returnList = new List<GameDBSkill>();

            IReadOnlyList<GameDBSkill> skills = Database.Instance.GetEntries<GameDBSkill>();
            foreach (GameDBSkill skill in skills)
            {
                if (skill.ParentSkill != null && skill.ParentSkill.Entry == firstSpecialization)
                {
                    returnList.Add(skill);
                }
            }

            return returnList;
        }
    }

    [XmlRoot]
    public class SkillSet
    {
        public List<Skill> m_qualifications; // first qualification is always main (like General Medicine for doctor, Patient Care for nurse)
        /// <summary>
        /// Optional slots; null means not assigned, and GetSkill checks them after the
        /// qualifications.
        /// </summary>
        public Skill m_specialization1;
        public Skill m_specialization2;

        public SkillSet()
        {
            m_qualifications = new List<Skill>();
        }

        /// <summary>
        /// Removes qualifications whose database entry is deleted, so later lookups skip them.
        /// Matches are gathered first and removed afterwards, because removing from a List inside
        /// its own foreach throws InvalidOperationException. Specialization slots are not checked.
        /// </summary>
        public void FixCompatibility()
        {
            List<Skill> toRemove = new List<Skill>();
            foreach (Skill skill in m_qualifications)
            {
                if (skill.m_gameDBSkill.IsDeleted)
                {
                    toRemove.Add(skill);
                }
            }

            foreach (Skill skillToRemove in toRemove)
            {
                m_qualifications.Remove(skillToRemove);
            }
        }

        /// <summary>
        /// Logs a warning when the ID is not in the database but still runs the lookup with the
        /// null result.
        /// </summary>
        public bool HasSkill(string skillDatabaseID)
        {
            GameDBSkill gameDBSkill = Database.Instance.GetEntry<GameDBSkill>(skillDatabaseID);
            if (gameDBSkill == null) { Debug.LogWarning("Looking for value of a skill missing in game DB"); }

            return (GetSkill(gameDBSkill) != null);
        }

        public bool HasSkill(GameDBSkill gameDBSkill)
        {
            if (gameDBSkill == null) { Debug.LogWarning("Looking for value of a null skill"); }

            return (GetSkill(gameDBSkill) != null);
        }

        /// <summary>
        /// GetSkill returns null when the skill is absent, so the caller must check HasSkill first
        /// or reading .m_level throws NullReferenceException.
        /// </summary>
        public float GetSkillLevel(string skillDatabaseID)
        {
            GameDBSkill gameDBSkill = Database.Instance.GetEntry<GameDBSkill>(skillDatabaseID);
            if (gameDBSkill == null) { Debug.LogWarning("Looking for value of a skill missing in game DB"); }

            return GetSkill(gameDBSkill).m_level;
        }

        public float GetSkillLevel(GameDBSkill gameDBSkill)
        {
            if (gameDBSkill == null) { Debug.LogWarning("Looking for value of a null skill"); }

            return GetSkill(gameDBSkill).m_level;
        }

        /// <summary>
        /// Adds up qualification levels only, leaving specializations out; 0 for an empty list.
        /// </summary>
        public float GetSummedQualificationLevel()
        {
            float sum = 0;
            foreach (Skill qualification in m_qualifications)
            {
                sum += qualification.m_level;
            }
            return sum;
        }

        /// <summary>
        /// First match wins: qualifications, then specialization 1, then specialization 2; null
        /// when none holds this skill.
        /// </summary>
        public Skill GetSkill(GameDBSkill gameDBSkill)
        {
            Skill skill = SkillSet.GetSkill(m_qualifications, gameDBSkill);
            if (skill != null) { return skill; }

            if (m_specialization1 != null && m_specialization1.m_gameDBSkill.Entry == gameDBSkill)
            {
                return m_specialization1;
            }

            if (m_specialization2 != null && m_specialization2.m_gameDBSkill.Entry == gameDBSkill)
            {
                return m_specialization2;
            }

            return null;
        }

        public static Skill GetSkill(List<Skill> skills, GameDBSkill gameDBSkill)
        {
            foreach (Skill skill in skills)
            {
                if (skill.m_gameDBSkill.Entry == gameDBSkill)
                {
                    return skill;
                }
            }

            return null;
        }

        /// <summary>
        /// Needs at least one qualification, or the index throws; every factory below adds the main
        /// qualification first.
        /// </summary>
        public float GetFirstQualificationLevel()
        {
            return m_qualifications[0].m_level;
        }

        /// <summary>
        /// Uses the first child of general medicine at level 1.0; throws when no such child exists.
        /// </summary>
        public void AddFirstSpecialization()
        {
            List<GameDBSkill> list = Skill.DEPRECATEDGetFirstSpecializations();
            m_specialization1 = new Skill(list[0], 1.0f);
        }

        /// <summary>
        /// Picks one of the department's second specializations at random, with a float level in
        /// [1, maxLevel], since float Range includes both ends.
        /// </summary>
        public void AddSecondSpecialization(GameDBDepartment department, float maxLevel)
        {
            DatabaseEntryRef<GameDBSkill>[] specs = department.SecondDoctorSpecializations;
            m_specialization2 = new Skill(specs[UnityEngine.Random.Range(0, specs.Length)].Entry, UnityEngine.Random.Range(1.0f, maxLevel));
        }

        /// <summary>
        /// Example at the default level 3: both qualifications roll in [2, 3], specialization 1 in
        /// [2.25, 2.75], and no second specialization is added. At level 1, Max keeps the lower
        /// bound at 1, so qualifications are exactly 1 and no specialization is added. Level 4 or
        /// higher also adds a second specialization capped at 3.
        /// </summary>
        public static SkillSet CreateDoctorSkillSet(GameDBDepartment department, int level = 3)
        {
            SkillSet skillSet = new SkillSet();
            skillSet.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_QUALIF_GENERAL_MEDICINE"), UnityEngine.Random.Range(Math.Max(1.0f, level - 1), level)));
            skillSet.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>("SKILL_DOC_QUALIF_DIAGNOSIS"), UnityEngine.Random.Range(Math.Max(1.0f, level - 1), level)));
            if (level >= 2)
            {
                skillSet.m_specialization1 = new Skill(department.FirstDoctorSpecialization.Entry, UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
            }

            if (level >= 4)
            {
                skillSet.AddSecondSpecialization(department, 3.0f);
            }

            return skillSet;
        }

        /// <summary>
        /// Patient care qualification in [max(1, level − 1), level + 1], e.g. [2, 4] at level 3;
        /// from level 2 one of three nurse specializations is picked at random.
        /// </summary>
        public static SkillSet DEBUG_CreateNurseSkillSet(int level = 3)
        {
            SkillSet skillSet = new SkillSet();
            skillSet.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_QUALIF_PATIENT_CARE"), UnityEngine.Random.Range(Math.Max(1.0f, level - 1), level + 1)));

            if (level >= 2)
            {
                GameDBSkill[] specializations = new GameDBSkill[] {
                Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_RECEPTIONIST"),
                Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_MEDICAL_SURGERY"),
                Database.Instance.GetEntry<GameDBSkill>("SKILL_NURSE_SPEC_CLINICAL_SPECIALIST")
            };
                skillSet.m_specialization1 = new Skill(specializations[UnityEngine.Random.Range(0, specializations.Length)], UnityEngine.Random.Range(level - 0.75f, level - 0.25f));
            }

            return skillSet;
        }

        /// <summary>
        /// Both qualifications roll in [level, level + 1] with a floor of 1, e.g. [1, 2] at the
        /// default level.
        /// </summary>
        public static SkillSet DEBUG_CreateJanitorSkillSet(int level = 1)
        {
            SkillSet skillSet = new SkillSet();
            skillSet.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>("SKILL_JANITOR_QUALIF_EFFICIENCY"), UnityEngine.Random.Range(Math.Max(1.0f, level), level + 1)));
            skillSet.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>("SKILL_JANITOR_QUALIF_DEXTERITY"), UnityEngine.Random.Range(Math.Max(1.0f, level), level + 1)));
            return skillSet;
        }

        /// <summary>
        /// The science qualification always rolls in [2, 5], whatever the level.
        /// </summary>
        public static SkillSet DEBUG_CreateLabSpecialistSkillSet(GameDBDepartment department, int level = 2)
        {
            SkillSet skillSet = new SkillSet();
            skillSet.m_qualifications.Add(new Skill(Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_QUALIF_SCIENCE_EDUCATION"), UnityEngine.Random.Range(2.0f, 5.0f)));
            if (level >= 2)
            {
                // A department with its own lab qualification uses it at a random level in [1,
                // level + 1]. Otherwise one of four fixed specializations is chosen at exactly
                // level − 1, e.g. 1 at the default level 2.
                if (department.LabQualification != null)
                {
                    skillSet.m_specialization1 = new Skill(department.LabQualification.Entry, UnityEngine.Random.Range(1.0f, level + 1));
                }
                else
                {
                    GameDBSkill[] specializations = new GameDBSkill[] {
                        Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_BIOCHEMISTRY"),
                        Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_USG"),
                        Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_CARDIOLOGY"),
                        Database.Instance.GetEntry<GameDBSkill>("SKILL_LAB_SPECIALIST_SPEC_NEUROLOGY")
                    };
                    skillSet.m_specialization1 = new Skill(specializations[UnityEngine.Random.Range(0, specializations.Length)], level - 1);
                }
            }

            return skillSet;
        }

        /// <summary>
        /// Returns the level of the first required skill this set holds, in array order, or 0 when
        /// it holds none; HasSkill guards the GetSkillLevel call.
        /// </summary>
        public float GetAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills)
        {
            foreach (DatabaseEntryRef<GameDBSkill> requiredSkill in requiredSkills)
            {
                if (HasSkill(requiredSkill.Entry))
                {
                    return GetSkillLevel(requiredSkill.Entry);
                }
            }

            return 0.0f;
        }

        /// <summary>
        /// Only the first held skill in array order receives points, because the loop breaks after
        /// it; nothing happens when none is held.
        /// </summary>
        public void AddPointsToAnyApplicableSkillLevel(DatabaseEntryRef<GameDBSkill>[] requiredSkills, int value, Entity character)
        {
            foreach (DatabaseEntryRef<GameDBSkill> requiredSkill in requiredSkills)
            {
                Skill skillToImprove = GetSkill(requiredSkill.Entry);
                if (skillToImprove != null)
                {
                    skillToImprove.AddPoints(value, character);
                    break;
                }
            }
        }
    }
}
