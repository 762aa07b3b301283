/*
 * Plays one randomly chosen clip of a sound event on an AudioSource taken from a sound source
 * component, and must then be driven by Update with the frame time. Update counts down the clip's
 * remaining time and lowers the fade while fading out. It stops the event when the fade reaches
 * zero or a non-looping clip has run out; otherwise it reapplies the volume, so changes to the
 * source's multipliers take effect each frame. FadeOut only marks the state, and the fading
 * happens in the following Update calls.
 */
using UnityEngine;

namespace GLib
{
    /// <summary>
    /// One playing instance of a GameDBSoundEvent on a sound source's AudioSource. Gain is the
    /// event volume times the category volume times the source's positional gain, times the fade.
    /// </summary>
    public class SoundEvent
    {
        public GameDBSoundEvent m_soundEvent;
        public SoundEventCategory m_soundEventCategory;
        public SoundBus m_soundBus;
        public float m_priority;
        public float m_pitch = 1;
        public float m_volume = 1;
        public float m_categoryVolume = 1;

        public AudioSource m_audioSource;
        public SoundEventState m_state = SoundEventState.STOPPED;

        private SoundSourceComponent m_soundSource;
        private bool m_oneshot;
        private bool m_loop;
        private AudioClip m_clip;
        /// <summary>
        /// Playback time left in seconds, scaled by pitch; a looping event ignores it.
        /// </summary>
        private float m_timeLeft;
        private float m_fade = 1;
        private float m_fadeOutTime;

        /// <summary>
        /// Picks one of the event's clips at random. A oneshot plays over whatever the source plays;
        /// otherwise the clip replaces the source's current clip. A missing clip leaves it stopped.
        /// </summary>
        public void PlayOn(SoundSourceComponent soundSource, SoundEventCategory soundEventCategory, bool oneshot, bool loop)
        {
            m_soundSource = soundSource;
            m_soundEventCategory = soundEventCategory;
            m_oneshot = oneshot;
            m_loop = loop;

            string[] clips = m_soundEvent.AudioClips;
            AudioClip clip = clips == null || clips.Length == 0 ? null : StreamingAssetManager.GetInstance().GetAudioClip(clips[Random.Range(0, clips.Length)]);
            if (clip == null) return;
            m_clip = clip;

            m_audioSource = soundSource.GetSoundSourceForOneshotSounds();
            m_audioSource.pitch = m_pitch;
            // Higher pitch plays faster: a 3 s clip at pitch 2 lasts 1.5 s. The 0.01 floor keeps a
            // zero or negative pitch from dividing by zero or giving a negative time.
            m_timeLeft = clip.length / Mathf.Max(m_pitch, 0.01f);
            m_state = SoundEventState.PLAYING;
            UpdateVolume();
            if (oneshot)
            {
                // PlayOneShot applies event and category volume as its scale, so UpdateVolume
                // leaves them out of the source volume for oneshots and they are not applied
                // twice.
                m_audioSource.PlayOneShot(clip, m_volume * m_categoryVolume);
            }
            else
            {
                m_audioSource.clip = clip;
                m_audioSource.loop = loop;
                m_audioSource.Play();
            }
        }

        public bool IsPlaying()
        {
            return m_state != SoundEventState.STOPPED;
        }

        public void Update(float deltaTime)
        {
            if (m_state == SoundEventState.STOPPED) return;

            if (m_state == SoundEventState.FADING_OUT)
            {
                // With a 0.5 s fade and 0.1 s frames, the fade drops by 0.2 per call and the event
                // stops after five calls; a fade time of 0 or less stops it at once.
                m_fade = m_fadeOutTime > 0 ? m_fade - deltaTime / m_fadeOutTime : 0;
            }

            m_timeLeft -= deltaTime;
            if (m_fade <= 0 || (!m_loop && m_timeLeft <= 0))
            {
                Stop();
                return;
            }

            UpdateVolume();
        }

        public void FadeOut(float time)
        {
            if (m_state == SoundEventState.STOPPED) return;
            m_state = SoundEventState.FADING_OUT;
            m_fadeOutTime = time;
        }

        public void SetVolume(float volumeDB)
        {
            m_volume = SoundUtils.DecibelsToGain(volumeDB);
        }

        private void UpdateVolume()
        {
            float gain = m_soundSource.m_volumeMultiplier * m_soundSource.m_gameStateVolumeMultiplier * Mathf.Clamp01(m_fade);
            m_audioSource.volume = m_oneshot ? gain : gain * m_volume * m_categoryVolume;
        }

        private void Stop()
        {
            m_state = SoundEventState.STOPPED;
            m_fade = 0;
            // A non-oneshot stops the source only while it still holds this event's clip, so a
            // clip that replaced it keeps playing; a oneshot stops the source only after a
            // fade-out was requested.
            if (m_oneshot ? m_fadeOutTime > 0 : m_audioSource.clip == m_clip) m_audioSource.Stop();
        }
    }
}
