/*
 * Holds one logged notification: the entity it refers to, localization IDs, an optional text
 * parameter, an icon override and three popup button actions.
 */
using GLib;
using System;
using System.Xml.Serialization;

namespace Solrelix
{
    [Serializable]
    [XmlRoot]
    public class NotificationMessage
    {
        public EntityIDPointer<Entity> m_character;
        public string m_textTitleLocID;
        public string m_textLocID;
        public string m_textParameter;
        public int m_iconOverride;
        public PopupButtonAction m_actionButtonA;
        public PopupButtonAction m_actionButtonB;
        public PopupButtonAction m_actionButtonC;
        public bool m_pauseGame;

        public NotificationMessage()
        {
        }

        public string GetLocalizedMessage()
        {
            // A null or empty parameter looks the text up without one; otherwise the parameter is
            // passed to the string table lookup.
            if (string.IsNullOrEmpty(m_textParameter))
            {
                string ret = StringTable.GetInstance().GetLocalizedText(m_textLocID);
                return ret;
            }
            else
            {
                string ret = StringTable.GetInstance().GetLocalizedText(m_textLocID, m_textParameter);
                return ret;
            }          
        }
    }
}
