using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Single shared instance; LoadLanguages fills the language list and SwitchLanguage must run before
/// any lookup.
/// </summary>
public class StringTable
{
    private static StringTable sm_instance = null;
    private string m_languageCode = null;
    private Dictionary<string, string> m_stringTable = null;

    public Dictionary<string, StringTableLanguage> m_languages = new Dictionary<string, StringTableLanguage>();

    private StringTable()
    {
    }

    public static StringTable GetInstance()
    {
        // Not locked, so this assumes all first calls come from one thread.
        if (sm_instance == null)
        {
            sm_instance = new StringTable();
        }

        return sm_instance;
    }

    public void LoadLanguages()
    {
        foreach (GameDBStringTable entry in Database.Instance.GetEntries<GameDBStringTable>())
        {
            if (!m_languages.ContainsKey(entry.LanguageCode))
            {
                m_languages[entry.LanguageCode] = new StringTableLanguage();
                m_languages[entry.LanguageCode].m_contributors = new List<string>();
                m_languages[entry.LanguageCode].m_languageCode = entry.LanguageCode;
            }
            StringTableLanguage lang = m_languages[entry.LanguageCode];
            // Every entry for a language overwrites the name, so the last entry read decides it;
            // contributors instead accumulate across entries without duplicates.
            lang.m_localizedName = entry.LanguageNameLocalized;

            if (entry.ContributorNames != null)
            {
                foreach (string contributor in entry.ContributorNames)
                {
                    if (!lang.m_contributors.Contains(contributor))
                    {
                        lang.m_contributors.Add(contributor);
                    }
                }
            }
        }
    }

    public void SwitchLanguage(string languageCode)
    {
        m_languageCode = languageCode;
        // A fresh table replaces the old one, so keys from the previous language never leak
        // through; if no entry matches the code, every lookup returns the "!LOC!" marker.
        m_stringTable = new Dictionary<string, string>();

        {
            foreach (GameDBStringTable entry in Database.Instance.GetEntries<GameDBStringTable>())
            {
                if (entry.LanguageCode == languageCode)
                {
                    foreach (GameDBLocalizedString localizedText in entry.LocalizedStrings) 
                    {
                        // A later entry with the same LocID overwrites an earlier one, so the last
                        // one in database order wins.
                        m_stringTable[localizedText.LocID] = localizedText.Text;
                    }
                }
            }
        }
    }

    public string GetCurrentLanguage()
    {
        return m_languageCode;
    }

    /// <summary>
    /// Returns the localized string for the specified stringID
    /// </summary>
    /// <param name="stringID">String identifier</param>
    /// <returns>Localized string</returns>
    public string GetLocalizedText(string stringID)
    {
        // Throws if SwitchLanguage has not been called yet, because the table is still null.
        if (m_stringTable.ContainsKey(stringID))
            return m_stringTable[stringID].Replace("\\n", "\n");
        return "!LOC! " + stringID;
    }

    /// <summary>
    /// Returns the localized string of a DatabaseItem
    /// </summary>
    /// <param name="databaseItem">Database entry whose ID is used as the key</param>
    /// <returns>Localized string</returns>
    public string GetLocalizedText(DatabaseEntry databaseItem)
    {
        if (databaseItem == null)
            return "NULL!!!";

        // compute database entry key
        string keyID = "" + databaseItem.DatabaseID;

        if (m_stringTable.ContainsKey(keyID))
            return m_stringTable[keyID].Replace("\\n", "\n");
        return "!LOC! " + keyID;
    }

    /// <summary>
    /// Returns the localized string for the specified stringID, including a parameter
    /// </summary>
    /// <param name="stringID">String identifier</param>
    /// <param name="parameter">Parameter, inserted in place for {1}</param>
    /// <returns>Localized string</returns>
    public string GetLocalizedText(string stringID, string parameter)
    {
        if (m_stringTable.ContainsKey(stringID))
            return m_stringTable[stringID].Replace("\\n", "\n").Replace("{1}", parameter);
        return "!LOC! " + stringID;
    }

    /// <summary>
    /// Returns the localized string for the specified stringID, including two parameters
    /// </summary>
    /// <param name="stringID">String identifier</param>
    /// <param name="parameter1">First parameter, inserted in place for {1}</param>
    /// <param name="parameter2">Second parameter, inserted in place for {2}</param>
    /// <returns>Localized string</returns>
    public string GetLocalizedText(string stringID, string parameter1, string parameter2)
    {
        if (m_stringTable.ContainsKey(stringID))
            return m_stringTable[stringID].Replace("\\n", "\n").Replace("{1}", parameter1).Replace("\\n", "\n").Replace("{2}", parameter2);
        return "!LOC! " + stringID;
    }
}
