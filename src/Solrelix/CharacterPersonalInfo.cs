/*
 * Builds and describes a character's identity: occupation, gender, race, insurance company, name,
 * age category, body type, clothing style and age. Most of these are stored as database pointers,
 * and the names and age as plain fields. CreateRandomPersonalInfo fixes the occupation first, then
 * the gender (weighted by the occupation's preferred gender), then race, insurance company and
 * names. It then calls the three private randomizers, which each filter a database list using the
 * occupation's compatible or incompatible entries and pick uniformly from what remains. The order
 * matters because later picks read the occupation and gender chosen earlier. The remaining
 * instance methods turn the stored fields into display text through the string table.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix
{
    /// <summary>
    /// CreateRandomPersonalInfo never assigns m_voice or m_namedByPlayer, so a randomly created
    /// instance keeps their default values.
    /// </summary>
    [XmlRoot]
    public class CharacterPersonalInfo
	{
        public GameDBPointer<GameDBOccupation> m_occupation;
		public GameDBPointer<GameDBGender> m_gender;
		public GameDBPointer<GameDBRace> m_race;
		public GameDBPointer<GameDBInsuranceCompany> m_insuranceCompany;
        public GameDBPointer<GameDBAgeCategory> m_ageCategory;
        public GameDBPointer<GameDBBodyType> m_bodyType;
        public GameDBPointer<GameDBClothingStyle> m_clothingStyle;
        public GameDBPointer<GameDBVoice> m_voice;
        public string m_firstName;
		public string m_lastName;
		public int m_age;
		public bool m_namedByPlayer;

		public CharacterPersonalInfo()
		{
		}

        /// <summary>
        /// Returns the occupations whose CanBeGenerated flag is set, in database order. The random
        /// creator picks from this list uniformly when no occupation is named.
        /// </summary>
        public static List<GameDBOccupation> GetGeneratedOccupations()
        {
            List<GameDBOccupation> occupations = new List<GameDBOccupation>();

            foreach (GameDBOccupation occupation in Database.Instance.GetEntries<GameDBOccupation>())
            {
                if (occupation.CanBeGenerated)
                {
                    occupations.Add(occupation);
                }
            }

            return occupations;
        }

        /// <summary>
        /// occupation and gender are database IDs. Passing null for either rolls that value
        /// randomly instead of looking it up.
        /// </summary>
        public static CharacterPersonalInfo CreateRandomPersonalInfo(string occupation, string gender)
        {
            CharacterPersonalInfo randPersonalInfo = new CharacterPersonalInfo();

            if (occupation == null)
            {
                List<GameDBOccupation> occupations = GetGeneratedOccupations();
                // The int overload of Random.Range excludes its upper bound, so the index runs
                // 0..Count-1. If no occupation can be generated, the index is 0 and indexing the
                // empty list throws.
                randPersonalInfo.m_occupation = (GameDBPointer<GameDBOccupation>)occupations[Random.Range(0, occupations.Count)];
            }
            else
            {
                randPersonalInfo.m_occupation = (GameDBPointer<GameDBOccupation>)Database.Instance.GetEntry<GameDBOccupation>(occupation);
            }

            if (gender == null)
            {
                GameDBGender[] genders = Database.Instance.GetEntries<GameDBGender>();

                GLib.WeightedRandomizer<GameDBGender> weightedRandomizer = new GLib.WeightedRandomizer<GameDBGender>();

                // Weights are relative. With a preferred probability of 70 and two genders, the
                // preferred gender gets weight 70 and the other gets 30.
                if (randPersonalInfo.m_occupation.Entry.PreferredGender != null)
                {
                    foreach (GameDBGender thisGender in genders)
                    {
                        // The object casts force a reference comparison, so this matches the exact
                        // database entry instance.
                        if ((object)thisGender == (object)randPersonalInfo.m_occupation.Entry.PreferredGender.Entry)
                        {
                            weightedRandomizer.AddObject(thisGender, randPersonalInfo.m_occupation.Entry.PreferredGenderProbability);
                        }
                        else
                        {
                            // assumes the other item is the only item, cause it assumes this will be the standard case
                            weightedRandomizer.AddObject(thisGender, (100 - randPersonalInfo.m_occupation.Entry.PreferredGenderProbability));
                        }
                    }
                    randPersonalInfo.m_gender = (GameDBPointer<GameDBGender>)weightedRandomizer.GetRandomValue();
                }
                else
                {
                    // With no preferred gender on the occupation, every gender is equally likely.
                    randPersonalInfo.m_gender = (GameDBPointer<GameDBGender>)genders[Random.Range(0, genders.Length)];
                }
            }
            else
            {
                randPersonalInfo.m_gender = (GameDBPointer<GameDBGender>)Database.Instance.GetEntry<GameDBGender>(gender);
            }

            GameDBRace[] races = Database.Instance.GetEntries<GameDBRace>();
			// Race ignores occupation and gender and is a uniform pick over all races.
			randPersonalInfo.m_race = (GameDBPointer<GameDBRace>)races[Random.Range(0, races.Length)];

            // Insurance company randomizer
            // Get contracted insurance companies only i.e. standard + all contracted
            var insuranceCompanies = Database.Instance.GetEntries<GameDBInsuranceCompany>();
            // Keeps database order, so index 0 is the first contracted company, which the branches
            // below treat as the standard one.
            List<GameDBInsuranceCompany> contractedInsuranceCompanies = new List<GameDBInsuranceCompany>();
            for (int i = 0; i < insuranceCompanies.Length; i++)
            {
                // Looks up the runtime state for each database entry to read its contracted flag.
                InsuranceCompany insuranceCompany = InsuranceManager.Instance.GetInsuranceCompany(insuranceCompanies[i]);
                if (insuranceCompany.m_isContracted)
                {
                    contractedInsuranceCompanies.Add(insuranceCompanies[i]);
                }
            }

            if (contractedInsuranceCompanies.Count > 1)
            {
                // standard insurance has 9% chance to be randomized still, others random
                if (Random.Range(0, 100) > 90)
                {
                    randPersonalInfo.m_insuranceCompany = (GameDBPointer<GameDBInsuranceCompany>)contractedInsuranceCompanies[0]; // standard
                }
                else
                {
                    // Range(1, Count) skips index 0. With three contracted companies, the
                    // remaining 91% is split evenly between indices 1 and 2, about 45.5% each.
                    randPersonalInfo.m_insuranceCompany = (GameDBPointer<GameDBInsuranceCompany>)contractedInsuranceCompanies[Random.Range(1, contractedInsuranceCompanies.Count)];
                }
            }
            else if (contractedInsuranceCompanies.Count == 1)
            {
                // only standard
                randPersonalInfo.m_insuranceCompany = (GameDBPointer<GameDBInsuranceCompany>)contractedInsuranceCompanies[0];
            }
            else
            {
                // roll back to standard as fallback
                randPersonalInfo.m_insuranceCompany = (GameDBPointer<GameDBInsuranceCompany>)insuranceCompanies[0];
            }


            // The name pools are sized by tweakable database values, so adding names means raising
            // these counts as well.
            int firstNameCount = Database.Instance.GetEntry<GameDBTweakableInt>("FIRST_NAME_COUNT").Value;
            int surnameCount = Database.Instance.GetEntry<GameDBTweakableInt>("SURNAME_COUNT").Value;

            // Adding 1 makes the index 1-based: with FIRST_NAME_COUNT at 20, the index runs 1..20.
            int firstNameIndex = Random.Range(0, firstNameCount) + 1;
            int surnameIndex = Random.Range(0, surnameCount) + 1;

            // D2 pads to at least two digits, so index 7 becomes "_07" and index 100 becomes
            // "_100". The key embeds the gender's NameLocID, which is why gender has to be decided
            // before this point.
            string randFirstNameKey = "NAME_FIRST_" + randPersonalInfo.m_gender.Entry.NameLocID + "_" + firstNameIndex.ToString("D2");
            string randSurnameKey = "NAME_SURNAME_" + randPersonalInfo.m_gender.Entry.NameLocID + "_" + surnameIndex.ToString("D2");

            randPersonalInfo.m_firstName = StringTable.GetInstance().GetLocalizedText(randFirstNameKey);
            randPersonalInfo.m_lastName = StringTable.GetInstance().GetLocalizedText(randSurnameKey);

            // All three randomizers read the occupation, and clothing also reads the gender, so
            // both must already be set.
            randPersonalInfo.m_ageCategory = (GameDBPointer<GameDBAgeCategory>)RandomizeAgeCategory(randPersonalInfo.m_occupation.Entry);
            randPersonalInfo.m_bodyType = (GameDBPointer<GameDBBodyType>)RandomizeBodyType(randPersonalInfo.m_occupation.Entry);
            randPersonalInfo.m_clothingStyle = (GameDBPointer<GameDBClothingStyle>)RandomizeClothingStyle(randPersonalInfo.m_occupation.Entry, randPersonalInfo.m_gender.Entry);

            // The age comes from the chosen category's MinAge and MaxAge, so this has to run after
            // the category is picked.
            randPersonalInfo.m_age = Random.Range(randPersonalInfo.m_ageCategory.Entry.MinAge, randPersonalInfo.m_ageCategory.Entry.MaxAge);
			return randPersonalInfo;
		}

        /// <summary>
        /// Starts from every age category and removes the occupation's incompatible ones. Remove
        /// deletes the first match and does nothing if the entry is absent. At least one category
        /// must remain, or indexing the empty list throws.
        /// </summary>
        private static GameDBAgeCategory RandomizeAgeCategory(GameDBOccupation occupation)
        {
            List<GameDBAgeCategory> possibleAges = new List<GameDBAgeCategory>();
            possibleAges.AddRange(Database.Instance.GetEntries<GameDBAgeCategory>());

            if (occupation.IncompatibleAgeCategories != null)
            {
                foreach (GameDBAgeCategory incompatibleAge in occupation.IncompatibleAgeCategories)
                {
                    possibleAges.Remove(incompatibleAge);
                }
            }

            return possibleAges[Random.Range(0, possibleAges.Count)];
        }

        private static GameDBBodyType RandomizeBodyType(GameDBOccupation occupation)
        {
            // Random.Range(0,100) below 50 holds for 50 of its 100 values. In that half of calls
            // the first database body type is returned without checking the occupation's
            // incompatible list.
            if (Random.Range(0, 100) < 50)
            {
                return Database.Instance.GetEntries<GameDBBodyType>()[0];
            }

            List<GameDBBodyType> possibleBodyTypes = new List<GameDBBodyType>();
            possibleBodyTypes.AddRange(Database.Instance.GetEntries<GameDBBodyType>());

            if (occupation.IncompatibleBodyTypes != null)
            {
                foreach (GameDBBodyType incompatibleBodytype in occupation.IncompatibleBodyTypes)
                {
                    possibleBodyTypes.Remove(incompatibleBodytype);
                }
            }

            return possibleBodyTypes[Random.Range(0, possibleBodyTypes.Count)];
        }

        /// <summary>
        /// When the occupation lists compatible styles, only those are considered and filtered by
        /// gender. Otherwise all styles for the gender are used, minus the occupation's
        /// incompatible ones.
        /// </summary>
        private static GameDBClothingStyle RandomizeClothingStyle(GameDBOccupation occupation, GameDBGender gender)
        {
            if (occupation.CompatibleClothingStyles != null && occupation.CompatibleClothingStyles.Length > 0)
            {
                List<GameDBClothingStyle> possibleCompatibleStyles = new List<GameDBClothingStyle>();

                foreach (GameDBClothingStyle style in occupation.CompatibleClothingStyles)
                {
                    foreach (GameDBGender styleGender in style.CompatibleGenders)
                    {
                        // Reference equality on the gender entry. The break stops a style from
                        // being added twice if it lists the same gender more than once.
                        if ((object)styleGender == (object)gender)
                        {
                            possibleCompatibleStyles.Add(style);
                            break;
                        }
                    }
                }

                // The occupation's incompatible list is not consulted in this branch. If no
                // compatible style fits the gender, the list is empty and indexing throws.
                return possibleCompatibleStyles[Random.Range(0, possibleCompatibleStyles.Count)];
            }
            else
            {
                List<GameDBClothingStyle> possibleStyles = new List<GameDBClothingStyle>();

                foreach (GameDBClothingStyle style in Database.Instance.GetEntries<GameDBClothingStyle>())
                {
                    foreach (GameDBGender styleGender in style.CompatibleGenders)
                    {
                        if ((object)styleGender == (object)gender)
                        {
                            possibleStyles.Add(style);
                            break;
                        }
                    }
                }

                // Incompatible styles are removed after the gender filter, so a style must pass
                // both checks to be picked.
                if (occupation.IncompatibleClothingStyles != null)
                {
                    foreach (GameDBClothingStyle incompatibleStyle in occupation.IncompatibleClothingStyles)
                    {
                        possibleStyles.Remove(incompatibleStyle);
                    }
                }

                return possibleStyles[Random.Range(0, possibleStyles.Count)];
            }
        }

        public string GetFullName()
		{
			return m_firstName + " " + m_lastName + " ";
		}

		public string GetGendrage()
		{
			// Produces the localized gender text followed by the age, for example "<gender text>,
			// 34".
			return StringTable.GetInstance().GetLocalizedText(m_gender.Entry) + ", " + m_age;
		}

		public override string ToString()
		{
			// Name, age and localized occupation joined by commas. This text has no trailing
			// space, unlike GetFullName.
			return m_firstName + " " + m_lastName + ", " + m_age + ", " + StringTable.GetInstance().GetLocalizedText(m_occupation.Entry);
		}
    }
}
