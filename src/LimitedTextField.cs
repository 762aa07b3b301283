/*
 * Rewrites the attached InputField every frame so that only ASCII letters, digits, spaces and
 * periods remain.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text.RegularExpressions;
using System;
using Debug = UnityEngine.Debug;

public class LimitedTextField : MonoBehaviour
{
    public LimitedTextField()
    {
    }

    public void Update()
    {
        InputField field = gameObject.GetComponent<InputField>();
            
        if (field != null)
        {
            field.text = ToSafeFilename(field.text);
        }
        else
        {
            Debug.LogError("No input field!");
        }
    }

    public static string ToSafeFilename(string text)
    {
        // Every other character becomes an underscore, so "my map!.xml" becomes "my map_.xml".
        return Regex.Replace(text, "[^a-zA-Z0-9 .]", "_");
    }
}
