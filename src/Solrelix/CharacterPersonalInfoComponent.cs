/*
 * Holds a character's personal info, which is either generated at random or supplied, and returns
 * it as persistent data. ChooseVoice picks a random voice whose tags match the gender and the
 * patient or staff role. GetGenderSpecificSoundEvent builds sound event names from the gender and
 * voice suffixes, so a voice must be set before it is called.
 */
using System.Collections.Generic;
using UnityEngine;

using GLib;

namespace Solrelix
{
	public class CharacterPersonalInfoComponent : GLib.Component
	{
		public CharacterPersonalInfo m_personalInfo;

		public CharacterPersonalInfoComponent(Entity parent) : base(parent)
		{
			// Null occupation and gender are passed on to the random generator.
			m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo(null, null);
		}

		public CharacterPersonalInfoComponent(Entity parent, string occupation, string gender) : base(parent)
		{
			m_personalInfo = CharacterPersonalInfo.CreateRandomPersonalInfo(occupation, gender);
		}

		public CharacterPersonalInfoComponent(Entity parent, CharacterPersonalInfo personalInfo) : base(parent)
		{
			m_personalInfo = personalInfo;
		}

		public void ChooseVoice(bool patient)
		{
			List<GameDBVoice> voiceCandidates = new List<GameDBVoice>();

			foreach (GameDBVoice voice in Database.Instance.GetEntries<GameDBVoice>())
			{
				// Any gender other than the female entry is matched against voices tagged male.
				if (m_personalInfo.m_gender == Database.Instance.GetEntry<GameDBGender>("GENDER_FEMALE"))
				{
					if (voice.HasTag("female") && ((patient && voice.HasTag("patient")) || (!patient && voice.HasTag("staff"))))
						voiceCandidates.Add(voice);
				}
				else
				{
					if (voice.HasTag("male") && ((patient && voice.HasTag("patient")) || (!patient && voice.HasTag("staff"))))
						voiceCandidates.Add(voice);
				}
			}

			// Unity's integer Random.Range excludes its upper bound, so the index stays inside the
			// candidate list.
			m_personalInfo.m_voice = voiceCandidates[Random.Range(0, voiceCandidates.Count)];
		}

		public override object GetPersistentData()
		{
			return m_personalInfo;
		}

		public override void Update(float deltaTime)
		{
		}

		public string GetGenderSpecificSoundEvent(string soundEvent)
		{
			// The result is the base event name followed by the gender suffix and then the voice
			// suffix.
			return soundEvent + m_personalInfo.m_gender.Entry.SoundEventSuffix + m_personalInfo.m_voice.Entry.SoundEventSuffix;
		}

		public void SetName(string firstName, string lastName)
		{
			// The flag is set only when either name actually changes, and it is never reset to
			// false here.
			if (!firstName.Equals(m_personalInfo.m_firstName) || !lastName.Equals(m_personalInfo.m_lastName))
				m_personalInfo.m_namedByPlayer = true;

			m_personalInfo.m_firstName = firstName;
			m_personalInfo.m_lastName = lastName;
		}
	}
}
