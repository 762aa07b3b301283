/*
 * Sends custom analytics events through Unity Analytics from one shared instance, reached through
 * Instance. Each send is gated on IsEnabled. A send result other than Ok is only logged as a
 * warning and never thrown. ReportException reduces an exception to its type, its first frame from
 * the GLib or Solrelix namespaces, and a short stack of at most two such frames. It counts
 * successful reports so that at most three are sent per instance.
 */
using UnityEngine;
using System;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class AnalyticsManager
{
    /// <summary>
    /// Created once when the class is initialised. Instance returns this object, so the exception
    /// counter below is shared by every caller that goes through Instance.
    /// </summary>
    private static readonly AnalyticsManager sm_instance = new AnalyticsManager();

    private const int MAX_REPORTED_EXCEPTIONS_PER_SESSION = 3;

    /// <summary>
    /// Counts only reports whose send returned Ok, so failed sends do not use up the per-session
    /// cap.
    /// </summary>
    private int m_reportedExceptionCount = 0;

    private bool m_enabled = true;

    public AnalyticsManager()
    {
    }

    public static AnalyticsManager Instance
    {
        get
        {
            return sm_instance;
        }
    }

    public bool IsEnabled()
    {
        return m_enabled;
    }

    /// <summary>
    /// Each overload wraps its parameters in a new dictionary and sends them as one event. When
    /// disabled, nothing is built or sent.
    /// </summary>
    public void CreateEvent(string eventName, string parameterName, string parameterValue)
    {
        if (IsEnabled())
        {
            AnalyticsResult eventResult = Analytics.CustomEvent(eventName, new Dictionary<string, object>
            {
                { parameterName, parameterValue }
            });
            if (eventResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event " + eventName + " - " + eventResult);
            }
        }
    }

    /// <summary>
    /// If both parameter names are equal, the dictionary initializer throws ArgumentException
    /// before any event is sent.
    /// </summary>
    public void CreateEvent(string eventName, string parameterName1, string parameterValue1, string parameterName2, string parameterValue2)
    {
        if (IsEnabled())
        {
            AnalyticsResult eventResult = Analytics.CustomEvent(eventName, new Dictionary<string, object>
            {
                { parameterName1, parameterValue1 },
                { parameterName2, parameterValue2 }
            });
            if (eventResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event " + eventName + " - " + eventResult);
            }
        }
    }

    /// <summary>
    /// Same as the string overload, but the value is stored boxed as an int, so the event carries a
    /// number rather than text.
    /// </summary>
    public void CreateEvent(string eventName, string parameterName, int parameterValue)
    {
        if (IsEnabled())
        {
            AnalyticsResult eventResult = Analytics.CustomEvent(eventName, new Dictionary<string, object>
            {
                { parameterName, parameterValue }
            });
            if (eventResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event " + eventName + " - " + eventResult);
            }
        }
    }

    /// <summary>
    /// The cap is checked before any parsing, so once three reports have succeeded, later
    /// exceptions cost nothing. The trace is split on "\r\n" before "\r" and "\n", so Windows line
    /// ends leave no empty lines.
    /// </summary>
    public void ReportException(Exception e)
    {
        //The unity analytics data storage is limited, so do not report every exception generated
        if (IsEnabled() && m_reportedExceptionCount < MAX_REPORTED_EXCEPTIONS_PER_SESSION)
        {
            //Split up callstack into lines
            string[] lines = e.StackTrace.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            //Take the first function name of our own code and at most two of them for the short stack. Split lines over spaces
            string functionName = string.Empty;
            // Example: frames "at Solrelix.Floor.Update ()" then "at GLib.Foo.Bar ()" give function
            // "Solrelix.Floor.Update" and short stack "Solrelix.Floor.Update GLib.Foo.Bar ".
            string shortStack = string.Empty;
            // Caps the short stack at two frames, while functionName keeps only the first match.
            int tokensWrittenToShortStack = 0;
            for (int line = 0; line < lines.Length; ++line)
            {
                // Only frames from the GLib or Solrelix namespaces count, so engine and system
                // frames are skipped.
                if (lines[line].Contains("GLib") || lines[line].Contains("Solrelix"))
                {
                    string[] splittedLine = lines[line].Split(' ');
                    for (int i = 0; i < splittedLine.Length; ++i)
                    {
                        if (splittedLine[i].Contains("GLib") || splittedLine[i].Contains("Solrelix"))
                        {
                            if (functionName == string.Empty)
                            {
                                functionName = splittedLine[i];
                            }
                            if (tokensWrittenToShortStack < 2)
                            {
                                shortStack += splittedLine[i] + " ";
                                tokensWrittenToShortStack++;
                            }
                            // Stops at the first matching token, so one frame contributes at most
                            // one token even if several tokens name either namespace.
                            break;
                        }
                    }
                }
            }

            // Sent even when no frame matched; function and short stack are then empty strings.
            AnalyticsResult eventResult = Analytics.CustomEvent("core.Exception", new Dictionary<string, object>
            {
                { "core.ExceptionType", e.GetType().ToString() },
                { "core.Function", functionName },
                { "core.ShortStack", shortStack }
            });
            Debug.LogWarning("Reported exception in function: " + functionName);
            Debug.LogWarning("Reported exception in stack: " + shortStack);
            if (eventResult != AnalyticsResult.Ok)
            {
                Debug.LogWarning("Failed to create analytics event core.Exception - " + eventResult);
            }
            else
            {
                m_reportedExceptionCount++;
            }
        }
    }
}
