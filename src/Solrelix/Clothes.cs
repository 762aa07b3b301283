/*
 * Holds one outfit: the clothing style it came from, a top, bottom and shoes from that style, and
 * three colors stored as Vector3 values in hue, saturation and value order. The style constructor
 * takes the first allowed item for each slot and rolls colors within the style's two color range
 * settings. The copy constructor duplicates another outfit. The empty constructor leaves every
 * field at its default.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace Solrelix
{
    [XmlRoot]
    public class Clothes
    {
        public GameDBPointer<GameDBClothingStyle> m_gameDBClothingStyle;
        public GameDBPointer<GameDBClothes> m_top;
        public GameDBPointer<GameDBClothes> m_bottom;
        public GameDBPointer<GameDBClothes> m_shoes;
        public Vector3 m_colorClothesCoat;
        public Vector3 m_colorClothesTop;
        public Vector3 m_colorClothesPants;

        public Clothes() { }

        public Clothes(GameDBClothingStyle gameDBClothingStyle)
        {
            m_gameDBClothingStyle = (GameDBPointer<GameDBClothingStyle>)gameDBClothingStyle;
            // Each slot takes entry 0 of its allowed list, so every list needs at least one item,
            // and outfits of one style differ only in their colors.
            m_top = (GameDBPointer<GameDBClothes>)m_gameDBClothingStyle.Entry.AllowedTops[0].Entry;
            m_bottom = (GameDBPointer<GameDBClothes>)m_gameDBClothingStyle.Entry.AllowedBottoms[0].Entry;
            m_shoes = (GameDBPointer<GameDBClothes>)m_gameDBClothingStyle.Entry.AllowedShoes[0].Entry;

            // The coat color uses range B. The float overload of Random.Range includes both ends,
            // so a HueMin of 0.2 and HueMax of 0.4 give a hue anywhere in [0.2, 0.4].
            m_colorClothesCoat = new Vector3(Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.HueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.HueMax),
                                             Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.SaturationMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.SaturationMax),
                                             Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.ValueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsB.Entry.ValueMax));

            // A SingleColor top reuses the coat color instead of rolling one from range A.
            if (m_top.Entry.SingleColor)
            {
                m_colorClothesTop = m_colorClothesCoat;
            }
            else
            {
                m_colorClothesTop = new Vector3(Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMax),
                                                Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMax),
                                                Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMax));

            }

            if(m_bottom.Entry.SingleColor)
            {
                m_colorClothesPants = m_colorClothesCoat;
            }
            else
            {
                // The pants are rolled separately from the top, so even though both use range A
                // their colors usually differ.
                m_colorClothesPants = new Vector3(Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.HueMax),
                                                  Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.SaturationMax),
                                                  Random.Range(m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMin, m_gameDBClothingStyle.Entry.ColorRangeSettingsA.Entry.ValueMax));
            }
        }

        /// <summary>
        /// Slot pointers are rebuilt from their entries. Vector3 is a struct, so the colors are
        /// copied by value and later edits to either outfit's colors stay separate.
        /// </summary>
        public Clothes(Clothes clothes)
        {
            m_gameDBClothingStyle = clothes.m_gameDBClothingStyle;
            m_top = (GameDBPointer<GameDBClothes>)clothes.m_top.Entry;
            m_bottom = (GameDBPointer<GameDBClothes>)clothes.m_bottom.Entry;
            m_shoes = (GameDBPointer<GameDBClothes>)clothes.m_shoes.Entry;

            m_colorClothesCoat = clothes.m_colorClothesCoat;
            m_colorClothesPants = clothes.m_colorClothesPants;
            m_colorClothesTop = clothes.m_colorClothesTop;
        }
    }
}
