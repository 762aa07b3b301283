/*
 * Handles notification messages in a log and a popup queue, plus short-lived floating text.
 * AddMessage looks up a notification in the game database and checks the player's notification
 * level. Depending on that level it only logs the message in m_messages, or also queues it in
 * m_popups, which stops game time and plays a sound. m_lastShownMessageIndex is the scroll
 * position in the log, kept in range by the scroll and clear methods. Floating text uses a fixed
 * pool of IngameNotification slots that rise and age in Update and become free again after five
 * seconds. When every slot is busy, a new floating notification is dropped.
 */
using GLib;
using Solrelix;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solrelix
{
    /// <summary>
    /// One reusable floating-text slot; m_idle marks it free for FindFreeIngameNotificationSlot.
    /// </summary>
    public class IngameNotification
    {
        public string m_text;
        public float m_age;
        public bool m_idle;
        public Vector3 m_worldPosition;
        public int m_floorIndex;
        public bool m_fromBuilding;
        public Color m_color;

        /// <summary>
        /// Slots start idle, so the whole pool is available after construction or Reset.
        /// </summary>
        public IngameNotification()
        {
            m_idle = true;
        }

        /// <summary>
        /// Reuses the slot: the age restarts at zero, and clearing m_idle takes the slot out of the
        /// free pool.
        /// </summary>
        public void SetNotification(string text, Vector3 worldPosition, int floorIndex, Color color, bool fromBuilding)
        {
            m_text = text;
            m_worldPosition = worldPosition;
            m_floorIndex = floorIndex;
            m_color = color;
            m_fromBuilding = fromBuilding;
            m_age = 0;
            m_idle = false;
        }

        /// <summary>
        /// Each step adds deltaTime to the age and lifts the text 0.4 units per second, so 0.1 s of
        /// updates raises it by 0.04. Once the age exceeds 5 seconds, the slot turns idle.
        /// </summary>
        public void Update(int updateCount, float deltaTime)
        {
            m_age += updateCount * deltaTime;
            m_worldPosition.y += updateCount * deltaTime * 0.4f;
            if (m_age > 5.0f)
                m_idle = true;
        }
    }

    /// <summary>
    /// Holds no fields, so the object GetPersistentData returns carries no message or popup state.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlRoot]
    public class NotificationManagerPersistentData
    {
        public NotificationManagerPersistentData() { }
    }

    /// <summary>
    /// Manage Patient triggers(red light messages) and motivations(orange light messages). Both are shown on the UI as Notification Messages triggered by an Entity.
    /// </summary>
    public class NotificationManager : Entity
    {
        #region Singleton
        /// <summary>
        /// Stays null until InitInstance runs; GetInstance returns whichever instance was created
        /// last.
        /// </summary>
        private static NotificationManager sm_instance;

        public List<NotificationMessage> m_messages; //logs get added here      
        /// <summary>
        /// Index in m_messages of the newest log entry the UI shows. AddMessage, ClearMessage and
        /// FixScrollRange set it to -1 when the log is empty.
        /// </summary>
        public int m_lastShownMessageIndex;
        /// <summary>
        /// Queue of popups waiting to be shown; index 0 is the top one and is removed first.
        /// </summary>
        public List<NotificationMessage> m_popups;

        /// <summary>
        /// Size of the floating-text pool; at most this many floating notifications are visible at
        /// once.
        /// </summary>
        public const int NOTIFICATION_COUNT = 20;
        public IngameNotification[] m_ingameNotifications;

        NotificationManagerPersistentData m_persistentData;

        /// <summary>
        /// Records whether the current pause came from a popup or was already in place when a popup
        /// arrived.
        /// </summary>
        public NotificationPauseState m_pauseState;

        private NotificationManager()
        {
            m_persistentData = new NotificationManagerPersistentData();
            m_messages = new List<NotificationMessage>();
            m_popups = new List<NotificationMessage>();
            m_ingameNotifications = new IngameNotification[NOTIFICATION_COUNT];
            for (int i = 0; i < NOTIFICATION_COUNT; ++i)
                m_ingameNotifications[i] = new IngameNotification();
        }

        /// <summary>
        /// Replaces any previous instance, so references still held to the old one no longer see
        /// new messages.
        /// </summary>
        public static void InitInstance()
        {
            sm_instance = new NotificationManager();
        }

        public static NotificationManager GetInstance()
        {
            return sm_instance;
        }
        #endregion

        public override object GetPersistentData()
        {
            return m_persistentData;
        }

        public void SetPersistentData(NotificationManagerPersistentData persistentData)
        {
            m_persistentData = persistentData;
        }

        /// <summary>
        /// Also replaces every pool slot with a fresh idle one, dropping any visible floating text.
        /// The pause state and the persistent data are left unchanged.
        /// </summary>
        public void Reset()
        {
            m_messages.Clear();
            m_popups.Clear();
            for (int i = 0; i < NOTIFICATION_COUNT; ++i)
                m_ingameNotifications[i] = new IngameNotification();
            m_lastShownMessageIndex = 0;
        }

        /// <summary>
        /// A two-argument call resolves here rather than to the overload below, because C# prefers
        /// the candidate that needs no optional parameters filled in. It logs with an empty
        /// parameter and then repeats the index update.
        /// </summary>
        public void AddMessage(Entity character, string titleLocID)
        {
            AddMessage(character, titleLocID, string.Empty);
            m_lastShownMessageIndex = m_messages.Count - 1;
        }

        public void AddMessage(Entity character, string titleLocID, string textParameter = "", int iconOverride = 0)
        {
            // An ID missing from the database logs an error and returns before anything changes,
            // including the scroll index.
            GameDBNotification notification = Database.Instance.GetEntry<GameDBNotification>(titleLocID);
            if (notification == null)
            {
                Debug.LogError("Missing notification in game DB: " + titleLocID);
                return;
            }

            // Notifications set to NONE in the player profile are not recorded at all. The log
            // index is still updated below.
            if (PlayerProfile.Instance.GetNotificationLevel(notification.DatabaseID.ToString()) > NotificationLevel.NONE)
            {
                NotificationMessage message = new NotificationMessage()
                {
                    m_character = character,
                    m_textTitleLocID = titleLocID,
                    m_textLocID = notification.TextLocID,
                    m_textParameter = textParameter,
                    m_actionButtonA = notification.PopupButtonActionA,
                    m_actionButtonB = notification.PopupButtonActionB,
                    m_actionButtonC = notification.PopupButtonActionC
                };

                // A positive override argument wins, then a positive database icon index;
                // otherwise m_iconOverride stays 0.
                if (iconOverride > 0)
                {
                    message.m_iconOverride = iconOverride;
                }
                else if (notification.IconIndex > 0)
                {
                    message.m_iconOverride = notification.IconIndex;
                }

                // The LOG level only adds the message to the log. Any other level above NONE also
                // queues a popup and stops time.
                if (PlayerProfile.Instance.GetNotificationLevel(notification.DatabaseID.ToString()) == NotificationLevel.LOG)
                {
                    m_messages.Add(message);
                }
                else
                {
                    m_popups.Add(message);
                    m_messages.Add(message);
                    DayTime.Instance.ResetFastForwardTime();
                    // If time was already stopped by something other than a popup, the state
                    // becomes GAME_PAUSED, so that earlier pause is remembered. In every other
                    // case, including a second popup while one is already pausing, it becomes
                    // GAME_PAUSED_BY_POPUP. For example, a popup arriving at multiplier 2 gives
                    // GAME_PAUSED_BY_POPUP.
                    if (GameTimeController.Instance.TimeMultiplier == 0 && m_pauseState != NotificationPauseState.GAME_PAUSED_BY_POPUP)
                    {
                        m_pauseState = NotificationPauseState.GAME_PAUSED;
                    }
                    else
                    {
                        m_pauseState = NotificationPauseState.GAME_PAUSED_BY_POPUP;
                    }
                    GameTimeController.Instance.TimeMultiplier = 0;
                }

                // A sound event set in the database is played by its ID; otherwise the generic
                // popup sound plays.
                if (notification.SoundEventRef != null)
                {
                    UISoundManager.sm_instance.PlaySoundEvent(notification.SoundEventRef.Entry.DatabaseID.ToString());
                }
                else
                {
                    UISoundManager.sm_instance.PlayPopup();
                }
            }
            // Jumps the log view to the newest entry, or to -1 when the log is empty.
            m_lastShownMessageIndex = m_messages.Count - 1;
        }

        public void RemoveTopPopup()
        {
            // Removes the front popup; on an empty queue, List.RemoveAt throws
            // ArgumentOutOfRangeException.
            m_popups.RemoveAt(0);
        }

        /// <summary>
        /// Brings a logged message to the front of the popup queue, first removing any copy already
        /// queued so it appears only once. An out-of-range index throws from the list indexer.
        /// </summary>
        public void ShowLogMessageAsPopup(int index)
        {
            NotificationMessage message = m_messages[index];
            if (m_popups.Contains(m_messages[index]))
            {
                m_popups.Remove(m_messages[index]);
            }
            m_popups.Insert(0, message);            
        }

        public void AddFloatingIngameNotification(Entity character, string text, Color color)
        {
            // When every pool slot is busy, the notification is dropped without any message.
            IngameNotification notification = FindFreeIngameNotificationSlot();
            if (notification != null)
            {
                // The walker's current position is converted to isometric space at depth -1 and
                // raised 2.5 units on y. The floor comes from the walk component.
                Vector2f pos = character.GetComponent<WalkComponent>().m_state.m_currentPosition;
                notification.SetNotification(text, IsometricUtils.WorldToIsometric(new Vector3(pos.m_x, pos.m_y, -1)) + new Vector3(0f, 2.5f, 0), character.GetComponent<WalkComponent>().GetFloorIndex(), color, false);
            }
        }

        public void AddFloatingIngameNotification(Vector2i position, string text, Color color)
        {
            IngameNotification notification = FindFreeIngameNotificationSlot();
            if (notification != null)
            {
                // Building notifications start 1 unit higher, use the floor currently being
                // viewed, and are flagged fromBuilding, which Update uses to keep them moving
                // whatever updateCount is.
                notification.SetNotification(text, IsometricUtils.WorldToIsometric(new Vector3(position.m_x, position.m_y, -1)) + new Vector3(0f, 1f, 0), Hospital.Instance.m_currentFloorIndex, color, true);
            }
        }

        /// <summary>
        /// Scans the array in order and returns the first idle slot, or null.
        /// </summary>
        IngameNotification FindFreeIngameNotificationSlot()
        {
            foreach (IngameNotification notification in m_ingameNotifications)
            {
                if (notification.m_idle)
                {
                    return notification;
                }
            }
            return null;
        }

        public void ClearMessage(int index)
        {
            // An index at or past the end is ignored, but the scroll index is still clamped to the
            // last entry and becomes -1 if the log is now empty.
            if (m_messages.Count > index)
                m_messages.RemoveAt(index);
            if (m_lastShownMessageIndex > m_messages.Count-1)
            {
                m_lastShownMessageIndex = m_messages.Count-1;
            }
        }

        public void ClearAllMessages()
        {
            m_messages.Clear();
            // Unlike ClearMessage, this leaves the index at 0 rather than -1 for an empty log.
            m_lastShownMessageIndex = 0;
        }

        public override void Update (int updateCount, float deltaTime)
        {
            // Each slot advances exactly one step of deltaTime, however many updates are batched.
            // Character text advances only when updateCount is positive, while building text also
            // moves when it is 0.
            foreach (IngameNotification notification in m_ingameNotifications)
            {
                if (notification.m_fromBuilding)
                    notification.Update(1, deltaTime);
                else if (updateCount > 0)
                    notification.Update(1, deltaTime);
            }
        }

        /// <summary>
        /// Moves one entry newer, capped at the last entry; FixScrollRange then enforces the
        /// minimum.
        /// </summary>
        public void ScrollDown()
        {
            m_lastShownMessageIndex ++;
            if (m_lastShownMessageIndex > m_messages.Count - 1)
                m_lastShownMessageIndex = m_messages.Count - 1;

            FixScrollRange();
        }

        /// <summary>
        /// Moves one entry older, floored at 0, before FixScrollRange can raise it again.
        /// </summary>
        public void ScrollUp()
        {
            m_lastShownMessageIndex --;
            if (m_lastShownMessageIndex < 0)
                m_lastShownMessageIndex = 0;

            FixScrollRange();
        }

        /// <summary>
        /// Needed because the UI will disappear if the last shown message is not added as a child
        /// </summary>
        public void FixScrollRange()
        {
            // With fewer than 8 messages the view is pinned to the newest entry, so scrolling does
            // nothing. With 8 or more, the index is kept at 7 or above; for example, with 12
            // messages a ScrollUp from 7 gives 6, which is raised back to 7.
            if (m_messages.Count < 8)
                m_lastShownMessageIndex = m_messages.Count - 1;
            else
                m_lastShownMessageIndex = Math.Max(m_lastShownMessageIndex, 7);
        }
    }
}
