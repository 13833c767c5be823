/*
 * Plays background music and sound effects through three Unity AudioSources on one GameObject that
 * survives scene loads: a music source, a shared effects source for overlapping one-shot clips,
 * and a "sole" effects source that plays one clip at a time. Start must run before any playback,
 * and Update must be called every frame so that looping music keeps playing. Clips load
 * asynchronously through UFResource, from paths resolved by ResPathManager.GetResPath, and effect
 * clips are cached by name after their first load. Switching music fades the current track out
 * with iTween and then fades the new one in. Clear destroys the sources, and a later Start builds
 * them again.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using JallaTor.Common;
using JallaTor.Application;
using UnityFramework.Resource;

namespace JallaTor
{
    public class AudioMgr
    {
        /// <summary>
        /// Seconds for the fade-in that starts each new music track and each resume after
        /// DisableBGM(false); m_bgmFadeoutTime is the fade-out of the old track before a switch.
        /// </summary>
        static float m_bgmFadeinTime = 3;
        static float m_bgmFadeoutTime = 1;
        //bgm
        static AudioSource m_bgm = null;
        /// <summary>
        /// Shared source for overlapping effects played with PlayOneShot; m_soleSE plays one clip
        /// at a time and stops its previous clip first.
        /// </summary>
        static AudioSource m_se = null;
        static AudioSource m_soleSE = null;
        static itweenCompleteScript m_tweenScript = null;
        /// <summary>
        /// True while m_bgm holds a clip set by FadeinPlayBGM; Update restarts playback only while
        /// this is set, and StopBGM clears it.
        /// </summary>
        static bool m_bSetBGMClip = false;
        static bool m_bBGMLoop = true;
        static float m_seVolume = 1.0f;
        static float m_bgmVolume = 1.0f;

        /// <summary>
        /// Effect clips keyed by audio name, shared by PlaySE and PlaySoleSE; no entry is removed,
        /// not even by Clear, so each clip stays referenced for the rest of the session.
        /// </summary>
        static Dictionary<string, AudioClip> m_seCacheDic = new Dictionary<string, AudioClip>();

        /// <summary>
        /// Holds the single pending completion callback for both effect sources, and a new one
        /// cancels the old: PlaySE("a", cb1) followed by PlaySE("b", cb2) before a ends means cb1
        /// never runs.
        /// </summary>
        static Coroutine m_seCoroutine;

        public static void PlayBGM(string audioName)
        {
            PlayBGM(audioName, true);
        }

        public static void PlayBGM(string audioName, bool isLoop)
        {
            if (string.IsNullOrEmpty(audioName)) return;

            m_bBGMLoop = isLoop;

            // Loading is asynchronous and m_bBGMLoop is read only when the clip starts, so a
            // second PlayBGM before the first clip arrives also changes the first clip's loop
            // setting.
            UFResource.ReqAudio(ResPathManager.GetResPath(ResPathManager.AudioPath, audioName + ".bundle"), OnReqBGM);
        }

        private static void OnReqBGM(AudioClip sound)
        {
            // Nothing plays before Start or after Clear, and a null clip from a failed load leaves
            // the current track unchanged.
            if (m_bgm == null) return;

            if (sound != null)
            {
                UFResource.AddResourceObjRef(sound);

                if (m_bgm.clip != null)
                {
                    m_tweenScript = m_bgm.gameObject.GetComponent<itweenCompleteScript>();
                    if (m_tweenScript == null) m_tweenScript = m_bgm.gameObject.AddComponent<itweenCompleteScript>();

                    // A track is already set, so it fades to zero over m_bgmFadeoutTime and the
                    // switch happens in the completion handler below.
                    iTween.AudioTo(m_bgm.gameObject, iTween.Hash("audiosource", m_bgm, "volume", 0, "time", m_bgmFadeoutTime, "oncomplete", "oncomplete"));
                    m_tweenScript.onTweenCompleted = (go) =>
                        {
                            // StopBGM during the fade-out clears the clip, which cancels the
                            // switch here.
                            if (m_bgm.clip == null) return;

                            FadeinPlayBGM(sound, m_bgmFadeinTime, m_bgmVolume);

                            m_tweenScript.onTweenCompleted = null;
                        };
                }
                else
                {
                    FadeinPlayBGM(sound, m_bgmFadeinTime, m_bgmVolume);
                }
            }
        }

        public static void StopBGM()
        {
            if (m_bgm)
            {
                m_bgm.Stop();
                // Clearing the clip stops Update from restarting it and makes a pending fade-out
                // switch in OnReqBGM skip the new track.
                m_bgm.clip = null;
                m_bSetBGMClip = false;
            }
        }

        public static void StopSE()
        {
            if (m_se)
            {
                m_se.Stop();
            }
        }

        public static void StopSoleSE()
        {
            if (m_soleSE) m_soleSE.Stop();
        }

        public static AudioSource GetSEAudioSource()
        {
            return m_se;
        }

        public static AudioSource GetSoleSEAudioSource()
        {
            return m_soleSE;
        }

        public static void PlaySE(string audioName)
        {
            if (string.IsNullOrEmpty(audioName)) return;

            PlaySE(audioName, 1.0f);
        }
        public static void PlaySE(string audioName, System.Action callback)
        {
            if (string.IsNullOrEmpty(audioName)) return;

            PlaySE(audioName, 1.0f, callback);
        }

        public static void PlaySE(string audioName, float volumeScale)
        {
            if (string.IsNullOrEmpty(audioName)) return;

            PlaySE(audioName, volumeScale, null);
        }
        /// <summary>
        /// audioName must be non-null here, because this overload has no null or empty check before
        /// the dictionary lookup, unlike the shorter overloads.
        /// </summary>
        public static void PlaySE(string audioName, float volumeScale, System.Action callback)
        {
            if (m_seCacheDic.ContainsKey(audioName))
            {
                InternalPlaySE(m_seCacheDic[audioName], volumeScale, callback);
                return;
            }

            // Two calls for the same uncached name both request the clip; the ContainsKey check
            // keeps the second arrival from adding a duplicate key.
            UFResource.ReqAudio(ResPathManager.GetResPath(ResPathManager.AudioPath, audioName + ".bundle"), (sound) =>
            {
                UFResource.AddResourceObjRef(sound);
                InternalPlaySE(sound, volumeScale, callback);

                if (sound != null && !m_seCacheDic.ContainsKey(audioName))
                {
                    m_seCacheDic.Add(audioName, sound);
                }

            });
        }

        public static void PlaySoleSE(string audioName)
        {
            if (string.IsNullOrEmpty(audioName)) return;

            // The volume defaults to the effect volume because InternalPlaySoleSE writes it
            // straight into m_soleSE.volume.
            PlaySoleSE(audioName, m_seVolume, null);
        }

        public static void PlaySoleSE(string audioName, System.Action callback)
        {
            if (string.IsNullOrEmpty(audioName)) return;

            PlaySoleSE(audioName, m_seVolume, callback);
        }


        public static void PlaySoleSE(string audioName, float volumeScale, System.Action callback)
        {
            if (m_seCacheDic.ContainsKey(audioName))
            {
                InternalPlaySoleSE(m_seCacheDic[audioName], volumeScale, callback);
                return;
            }

            UFResource.ReqAudio(ResPathManager.GetResPath(ResPathManager.AudioPath, audioName + ".bundle"), (sound) =>
            {
                UFResource.AddResourceObjRef(sound);

                InternalPlaySoleSE(sound, volumeScale, callback);

                if (sound != null && !m_seCacheDic.ContainsKey(audioName))
                {
                    m_seCacheDic.Add(audioName, sound);
                }
            });

        }

        private static void InternalPlaySE(AudioClip sound, float volumeScale, System.Action callback)
        {
            if (m_se == null) return;

            // A source disabled with DisableSE(true) drops the effect and never schedules its
            // callback.
            if (!m_se.enabled) return;

            if (sound != null)
            {
                // PlayOneShot scales the source volume, so SetSEVolume(0.5) with volumeScale 0.8
                // plays at 0.4; the callback fires after the clip's length in seconds.
                m_se.PlayOneShot(sound, volumeScale);
                if (callback != null)
                {
                    if (m_seCoroutine != null)
                    {
                        App.Instance.StopCoroutine(m_seCoroutine);
                        m_seCoroutine = null;
                    }
                    m_seCoroutine = App.Instance.StartCoroutine(CoroutinePlaySeCallback(sound.length, callback));
                }
            }
        }

        /// <summary>
        /// WaitForSeconds counts scaled time, so a changed Time.timeScale shifts when the callback
        /// fires relative to the audio.
        /// </summary>
        static System.Collections.IEnumerator CoroutinePlaySeCallback(float length, System.Action callback)
        {
            yield return new WaitForSeconds(length);
            callback();
        }

        private static void InternalPlaySoleSE(AudioClip sound, float volumeScale, System.Action callback)
        {
            if (m_soleSE == null) return;

            if (!m_soleSE.enabled) return;

            if (sound != null)
            {
                // Stopping first makes a new sole effect cut off the previous one. Its volume
                // replaces the source volume, so SetSEVolume(0.5) followed by PlaySoleSE(name,
                // 0.8f, null) plays at 0.8.
                m_soleSE.Stop();
                m_soleSE.clip = sound;
                m_soleSE.volume = volumeScale;
                m_soleSE.Play();
                if (callback != null)
                {
                    if (m_seCoroutine != null)
                    {
                        App.Instance.StopCoroutine(m_seCoroutine);
                        m_seCoroutine = null;
                    }
                    m_seCoroutine = App.Instance.StartCoroutine(CoroutinePlaySeCallback(sound.length, callback));
                }
            }
        }

        public static void SetBMGVolume(float volume)
        {
            m_bgmVolume = volume;
            if (m_bgm) m_bgm.volume = volume;
        }
        public static void SetSEVolume(float volume)
        {
            m_seVolume = volume;
            if (m_se) m_se.volume = volume;
            if (m_soleSE) m_soleSE.volume = volume;
        }


        /// <summary>
        /// flag true pauses and disables the music source, and false re-enables it; Start must have
        /// run first.
        /// </summary>
        public static void DisableBGM(bool flag)
        {
            // Returns early when the source is already in the requested state, that is, when
            // enabled equals !flag.
            if (m_bgm.enabled == !flag) return;

            if (!flag)
            {
                m_bgm.enabled = !flag;
                //only bgm's volume fade
                if (!m_bgm.isPlaying)
                {
                    // Resuming fades back to the volume the source had when paused, because the
                    // argument is read before FadeinPlayBGM sets the volume to 0; with a null clip
                    // nothing happens.
                    FadeinPlayBGM(m_bgm.clip, m_bgmFadeinTime, m_bgm.volume);
                }
            }
            else
            {
                m_bgm.Pause();
                m_bgm.enabled = !flag;
            }
        }
        /// <summary>
        /// Enables or disables both effect sources together, reading the current state only from
        /// m_se; Start must have run first.
        /// </summary>
        public static void DisableSE(bool flag)
        {
            if (m_se.enabled == !flag) return;
            m_se.enabled = !flag;
            m_soleSE.enabled = !flag;

        }


        /// <summary>
        /// Stores the clip even when the source is disabled, so DisableBGM(false) can start it
        /// later.
        /// </summary>
        private static void FadeinPlayBGM(AudioClip clip, float length, float volume)
        {
            if (clip == null) return;

            m_bgm.clip = clip;
            m_bSetBGMClip = true;
            if (m_bgm.enabled)
            {
                m_bgm.loop = m_bBGMLoop;

                //loop
                if (m_bBGMLoop) m_bgm.Play();
                else m_bgm.PlayOneShot(clip);

                // The track starts silent and tweens up to the target; with volume 0 no tween runs
                // and the track stays silent.
                m_bgm.volume = 0;
                if (volume > 0) iTween.AudioTo(m_bgm.gameObject, iTween.Hash("audiosource", m_bgm, "volume", volume, "time", length));
            }
        }


        /// <summary>
        /// Sources are created only while their fields are null. Calling again after Clear rebuilds
        /// them, but calling again without Clear adds another Audio object that holds only a
        /// listener and a tween script.
        /// </summary>
        public static void Start()
        {
            GameObject go = new GameObject("Audio");
            UnityEngine.Object.DontDestroyOnLoad(go);
            m_tweenScript = go.AddComponent<itweenCompleteScript>();
            AudioListener listen = go.AddComponent<AudioListener>();

            if (m_bgm == null)
            {
                m_bgm = go.AddComponent<AudioSource>();

                m_bgm.loop = true;
                m_bgm.clip = null;
                m_bSetBGMClip = false;
                m_bgm.playOnAwake = false;
            }

            if (m_se == null)
            {
                m_se = go.AddComponent<AudioSource>();
                m_se.loop = false;
                m_se.clip = null;
                m_se.playOnAwake = false;
            }

            if (m_soleSE == null)
            {
                m_soleSE = go.AddComponent<AudioSource>();
                m_soleSE.loop = false;
                m_soleSE.clip = null;
                m_soleSE.playOnAwake = false;
            }


        }


        /// <summary>
        /// Restarts a looping track that has stopped while its clip is still set and the source is
        /// enabled.
        /// </summary>
        public static void Update()
        {
            //music to loop

            if (m_bgm && m_bgm.enabled)
            {
                if (m_bSetBGMClip && !m_bgm.isPlaying && m_bBGMLoop)
                {
                    m_bgm.Play();
                }

            }

        }

        public static void Clear()
        {
            if (m_bgm != null)
            {
                // Start puts all three sources on this GameObject, so destroying it removes them
                // all; the clip cache and m_tweenScript are left as they are.
                UnityEngine.Object.Destroy(m_bgm.gameObject);
            }
            m_bgm = null;

            m_se = null;
            m_soleSE = null;
        }
    }
}
