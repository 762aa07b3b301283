/*
 * Keeps two process-wide lists of character pointers, both held in one persistent-data object.
 * Bookmarks are capped at 12 and the recent-history list at 8. The single instance is created
 * eagerly and reached through Instance. GetPersistentData and SetPersistentData swap the whole
 * data object for saving and loading. Both getters hand out the live lists, so additions made
 * through them are not held to the caps.
 */
using System.Collections.Generic;

namespace Solrelix
{
    public class BookmarkedCharacterManagerPersistentData
    {
        public List<GLib.EntityIDPointer<GLib.Entity>> m_bookmarkedCharacters;
        public List<GLib.EntityIDPointer<GLib.Entity>> m_characterHistory;
    }

    public class BookmarkedCharacterManager : GLib.Entity
    {
        public const int MAX_BOOKMARKED_CHARACTERS = 12;
        public const int MAX_HISTORY_CHARACTERS = 8;

        private static readonly BookmarkedCharacterManager sm_instance = new BookmarkedCharacterManager();

        private BookmarkedCharacterManagerPersistentData m_persistentData;

        //---------------------------------------------------------

        private BookmarkedCharacterManager()
        {
            Reset();
        }

        //---------------------------------------------------------

        public static BookmarkedCharacterManager Instance
        {
            get
            {
                return sm_instance;
            }
        }

        //---------------------------------------------------------

        public override object GetPersistentData()
        {
            return m_persistentData;
        }

        public void SetPersistentData(BookmarkedCharacterManagerPersistentData persistentData)
        {
            m_persistentData = persistentData;
        }

        //---------------------------------------------------------

        public List<GLib.EntityIDPointer<GLib.Entity>> GetBookmarkedCharacters()
        {
            return m_persistentData.m_bookmarkedCharacters;
        }

        public List<GLib.EntityIDPointer <GLib.Entity>> GetCharacterHistory()
        {
            return m_persistentData.m_characterHistory;
        }

        public bool AddBookmarkedCharacter(GLib.Entity character)
        {
            // Adds only below the cap and only if not already present; a full list or a duplicate
            // returns false and changes nothing. With 12 bookmarks, a 13th add fails.
            if (m_persistentData.m_bookmarkedCharacters.Count < MAX_BOOKMARKED_CHARACTERS
                && !m_persistentData.m_bookmarkedCharacters.Contains(character))
            {
                m_persistentData.m_bookmarkedCharacters.Add(character);
                return true;
            }
            return false;
        }

        public void RemoveCharacter(GLib.Entity character)
        {
            // Removes the character from both lists; List.Remove ignores an entry that is not
            // present.
            m_persistentData.m_bookmarkedCharacters.Remove(character);
            m_persistentData.m_characterHistory.Remove(character);
        }

        public void Reset()
        {
            // Replaces the whole data object, so lists handed out earlier by the getters are no
            // longer the manager's lists.
            m_persistentData = new BookmarkedCharacterManagerPersistentData
            {
                m_bookmarkedCharacters = new List<GLib.EntityIDPointer<GLib.Entity>>(MAX_BOOKMARKED_CHARACTERS),
                m_characterHistory = new List<GLib.EntityIDPointer<GLib.Entity>>(MAX_BOOKMARKED_CHARACTERS)
            };
        }

        //-------------------------------------------------------

        public void AddCharacterToHistory(GLib.Entity character)
        {
            // A character already in history keeps its place and is not moved to the end.
            if (m_persistentData.m_characterHistory.Contains(character))
            {
                return;
            }
            // Oldest-first eviction: at 8 entries, index 0 is dropped before adding, so the list
            // stays at 8.
            if (m_persistentData.m_characterHistory.Count >= MAX_HISTORY_CHARACTERS)
            {
                m_persistentData.m_characterHistory.RemoveAt(0);
            }
            m_persistentData.m_characterHistory.Add(character);
        }
    }
}
