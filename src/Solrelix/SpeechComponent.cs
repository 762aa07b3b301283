/*
 * Tracks which speech bubble an entity shows: either a database bubble entry, whose texture ID
 * takes precedence, or a raw texture index, plus an icon index and an optional countdown. Update
 * counts the display time down and clears the bubble once it drops below zero. A negative time,
 * the default, keeps the bubble until HideBubble. The getters and IsActive read this state for
 * display, and PlayDialogue separately plays a gender-specific dialogue sound through sibling
 * components.
 */
using GLib;
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix {
	[XmlRoot]
	public class SpeechComponentPersistentData {
		[XmlElement]
		public GameDBPointer<GameDBSpeechBubble> m_speechBubble;
		[XmlElement]
		public int m_bubbleTextureIndex = -1;
		[XmlElement]
		public int m_bubbleIconIndex = -1;
		[XmlElement]
		public float m_displayTime = -1;
	}
	
	public class SpeechComponent : GLib.Component {

        // -1 is infinity
        private SpeechComponentPersistentData m_state;

		public SpeechComponent(Entity parent) : base(parent) {
            m_state = new SpeechComponentPersistentData();
		}

		public SpeechComponent(Entity parent, SpeechComponentPersistentData state) : base(parent) {
			m_state = state;
		}

		public override object GetPersistentData() {
			return m_state;
		}

		public override void Update(float deltaTime) {
			// Negative times never count down. Example: 0.5 with frames of 0.3 becomes 0.2, then
			// -0.1, which clears the bubble; a time of 0 clears it on the next update.
			if (m_state.m_displayTime >= 0) {
				m_state.m_displayTime -= deltaTime;

				if (m_state.m_displayTime < 0) {
					m_state.m_speechBubble = null as GameDBSpeechBubble;
					m_state.m_bubbleTextureIndex = -1;
				}
			}
		}

		public void SetBubble(string databaseID, float displayTime = -1) {
			m_state.m_speechBubble = Database.Instance.GetEntry<GameDBSpeechBubble>(databaseID);
			m_state.m_bubbleIconIndex = -1;
			m_state.m_displayTime = displayTime;
		}

		/// <summary>
		/// Leaves any database bubble in place, and GetBubbleTextureIndex prefers that bubble's
		/// texture over this index.
		/// </summary>
		public void SetBubble(int iconIndex, float displayTime = -1) {
            m_state.m_bubbleTextureIndex = iconIndex;
			m_state.m_bubbleIconIndex = -1;
			m_state.m_displayTime = displayTime;
		}
		public void SetBubble(string databaseID, int iconIndex, float displayTime = -1) {
			m_state.m_speechBubble = Database.Instance.GetEntry<GameDBSpeechBubble>(databaseID);
			m_state.m_bubbleIconIndex = iconIndex;
			m_state.m_displayTime = displayTime;
		}

		public void HideBubble() {
			m_state.m_bubbleTextureIndex = -1;
			m_state.m_speechBubble = null as GameDBSpeechBubble;
		}

		/// <summary>
		/// A database bubble's texture ID wins; otherwise the raw index is returned, and it is -1
		/// when nothing is set.
		/// </summary>
		public int GetBubbleTextureIndex() {
			if (m_state.m_speechBubble != null) {
				return m_state.m_speechBubble.Entry.TextureID;
			}
			return m_state.m_bubbleTextureIndex;
		}

		public int GetBubbleIconIndex() {
            return m_state.m_bubbleIconIndex;
        }

		public bool IsActive() {
			// -1 is the "no texture" marker, so a bubble counts as shown if either source is set.
			return m_state.m_speechBubble != null || m_state.m_bubbleTextureIndex != -1;
		}

		public void PlayDialogue(string dialougueID)
		{
			m_entity.GetComponent<SoundSourceComponent>().PlaySoundEvent(
                m_entity.GetComponent<CharacterPersonalInfoComponent>().GetGenderSpecificSoundEvent(dialougueID),
                SoundEventCategory.DIALOGUE, 1.0f, 0.0f, true, false);
		}
	}
}
