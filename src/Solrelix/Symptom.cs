/*
 * Records one symptom of a patient: which database symptom it is, whether it is active, hidden or
 * spawned, timing values for spawning, collapse and death, and timers for the UI. The constructor
 * copies visibility from the database entry and picks a random collapse time. The getters map the
 * entry's hazard and mobility to display colors, icon numbers and localization IDs. All four
 * switches throw ArgumentOutOfRangeException for an enum value they do not list.
 */
namespace Solrelix
{
    using GLib;
    using System;
    using System.Xml.Serialization;
    using UnityEngine;

    [Serializable, XmlRoot]
    public class Symptom
    {
        /// <summary>
        /// Hazard localization IDs in array form; the getters below use their own string literals
        /// rather than this array.
        /// </summary>
        public static string[] sm_hazardLocalizationIDs = {
            "HAZARD_UNKNOWN",
            "HAZARD_NONE",
            "HAZARD_LOW",
            "HAZARD_MEDIUM",
            "HAZARD_HIGH"
        };

        /// <summary>
        /// Stays null after the serializer's parameterless constructor until loaded. Every getter
        /// reads its Entry, so it must be set before they are called.
        /// </summary>
        public GameDBPointer<GameDBSymptom> m_symptom = null;
        public bool m_active = false;
        public bool m_hidden;
        public bool m_spawned;
        public float m_spawnTimeDays = 0;
        public bool m_patientKnowsAndComplains = false;
        public float m_deathTriggerTimeHours = 0.0f;
        public float m_collapseTriggerTimeHours = 0.0f;
        public bool m_checkup;
        public bool m_fromCollapse = false; //!< Shows that the symptom became active due to being exam triggered from a collapse.
        public bool m_fromSurgery = false; //!< Shows that the symptom became active due to being exam triggered from an operation.
        public bool m_killedPatient = false; //!< If this symptom was responsible for killing the patient.
        public float m_displayedTime;       //!< The real world time in seconds of displaying the symptom. This is used for fading the symptom color if it becomes inactive
        public float m_suppressedTime;      //!< The real world time in seconds of supporessing the symptom (cutting it). This is shown on the UI by a strikethrough.

        public Symptom() { }

        public Symptom(
            GameDBSymptom symptom,
            bool patientKnowsAndComplains,
            float spawnTimeDays)
        {
            m_symptom = symptom;
            m_active = true;
            // Database symptoms not marked Visible start hidden.
            m_hidden = !symptom.Visible;
            m_spawned = false;
            m_checkup = false;
            m_spawnTimeDays = spawnTimeDays;
            m_patientKnowsAndComplains = patientKnowsAndComplains;

            // A positive end of the collapse window picks a time between the start and end hours,
            // so a 2 to 6 window yields a value from 2 to 6. When the end is 0 or below, -1 is
            // stored.
            if (symptom.RiskOfCollapseEndHours > 0.0f)
            {
                m_collapseTriggerTimeHours = UnityEngine.Random.Range(symptom.RiskOfCollapseStartHours, symptom.RiskOfCollapseEndHours);
            }
            else
            {
                m_collapseTriggerTimeHours = -1;
            }
        }

        /// <summary>
        /// Gets the display color of the symptom.
        /// </summary>
        /// <returns>The color.</returns>
        public UnityEngine.Color GetColor()
        {
            // Dark gray is the fallback. Active or patient-killing symptoms that came from a
            // collapse, a surgery or the death use the collapse color; other active ones use their
            // hazard color.
            Color ret = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
            if (m_active || m_killedPatient)
            {
                if (m_fromCollapse || m_fromSurgery || m_killedPatient)
                {
                    ret = UISettings.Instance.SYMPTOM_COLOR_HAZARD_COLLAPSE;
                }
                else
                {
                    return GetSymptomColor(m_symptom.Entry);
                }
            }
            else
            {
                // Inactive symptoms fade from the hazard color to dark gray over half an in-game
                // hour converted to real seconds, driven by m_suppressedTime. With a 10 s fade,
                // for example, 5 s gives a blend of 0.5, and past 10 s the clamp leaves plain
                // gray.
                float fadeTime = DayTime.Instance.IngameTimeHoursToRealTimeSeconds(0.5f);
                float blend = Math.Max(0.0f, 1.0f - m_suppressedTime / fadeTime);
                return blend * GetSymptomColor(m_symptom.Entry) + (1.0f - blend) * UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
            }
            return ret;
        }

        /// <summary>
        /// Unknown and None keep dark gray; Low, Medium and High map to their own hazard colors.
        /// </summary>
        public static UnityEngine.Color GetSymptomColor(GameDBSymptom symptom)
        {
            Color ret = UISettings.Instance.SYMPTOM_COLOR_DARK_GRAY;
            switch (symptom.Hazard)
            {
                case SymptomHazard.Unknown:
                    break;
                case SymptomHazard.None:
                    break;
                case SymptomHazard.Low:
                    ret = UISettings.Instance.SYMPTOM_COLOR_HAZARD_LOW;
                    break;
                case SymptomHazard.Medium:
                    ret = UISettings.Instance.SYMPTOM_COLOR_HAZARD_MEDIUM;
                    break;
                case SymptomHazard.High:
                    ret = UISettings.Instance.SYMPTOM_COLOR_HAZARD_HIGH;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return ret;
        }

        /// <summary>
        /// Returns 165 unless the symptom killed the patient (170) or is active with a Low (167),
        /// Medium (169) or High (170) hazard. Inactive symptoms are never mapped by hazard.
        /// </summary>
        public int GetHazardIcon()
        {
            int ret = 165;
            if (m_killedPatient)
            {
                ret = 170;
            }
            else if (m_active)
            {
                switch (m_symptom.Entry.Hazard)
                {
                    case SymptomHazard.Unknown:
                        break;
                    case SymptomHazard.None:
                        break;
                    case SymptomHazard.Low:
                        ret = 167;
                        break;
                    case SymptomHazard.Medium:
                        ret = 169;
                        break;
                    case SymptomHazard.High:
                        ret = 170;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            return ret;
        }

        /// <summary>
        /// Inactive symptoms and the Unknown and None hazards all give HAZARD_UNKNOWN, so this
        /// method never produces HAZARD_NONE.
        /// </summary>
        public string GetHazardLocalizationID()
        {
            string ret = "HAZARD_UNKNOWN";
            if (m_active)
            {
                switch (m_symptom.Entry.Hazard)
                {
                    case SymptomHazard.Unknown:
                        break;
                    case SymptomHazard.None:
                        break;
                    case SymptomHazard.Low:
                        ret = "HAZARD_LOW";
                        break;
                    case SymptomHazard.Medium:
                        ret = "HAZARD_MEDIUM";
                        break;
                    case SymptomHazard.High:
                        ret = "HAZARD_HIGH";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();

                }
            }
            return ret;
        }

        /// <summary>
        /// ANY keeps the default SYMPTOM_MOBILE, so ANY and MOBILE give the same ID. Unlike the
        /// hazard getters, this ignores m_active.
        /// </summary>
        public string GetMobilityLocalizationID()
        {
            string ret = "SYMPTOM_MOBILE";
            switch (m_symptom.Entry.PatientMobility)
            {
            case PatientMobility.ANY:
                break;
            case PatientMobility.IMOBILE:
                    ret = "SYMPTOM_IMOBILE";
                    break;
            case PatientMobility.MOBILE:
                    ret = "SYMPTOM_MOBILE";
                    break;
            case PatientMobility.INTUBATED:
                    ret = "SYMPTOM_INTUBATED";
                    break;
            default:
                throw new ArgumentOutOfRangeException();

            }
            return ret;
        }
    }
}
