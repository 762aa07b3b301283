/*
 * Wraps a database perk with a hidden flag, which starts from the perk's HiddenByDefault when
 * built from an entry.
 */
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Perk
    {
        public GameDBPointer<GameDBPerk> m_perk;
        public bool m_hidden;

        public Perk() { }

        public Perk(GameDBPerk gameDBPerk)
        {
            m_perk = (GameDBPointer<GameDBPerk>)gameDBPerk;
            m_hidden = gameDBPerk.HiddenByDefault;
        }
    }
}
