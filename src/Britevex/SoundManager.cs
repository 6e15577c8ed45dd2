/*
 * Plays clips loaded from the "Sound/" resource folder. Each clip name gets one AudioSource, added
 * to this GameObject on first use and kept in audioSourceMap. The per-name and *All methods stop,
 * pause or resume those sources. Volume is global through AudioListener.volume and can be slid
 * over time with DOTween.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

namespace Britevex
{
    public class SoundManager : MonoBehaviour
    {
        private Dictionary<string, AudioSource> audioSourceMap = new Dictionary<string, AudioSource>();

        private AudioClip LoadSound(string path)
        {
            return G.ResourceManager.Load<AudioClip>(path);
        }

        public void Play(string name, bool loop = false)
        {
            AudioClip clip = LoadSound("Sound/" + name);
            if (clip != null)
            {
                AudioSource audio;
                // The source for a name is reused on every later play, so the name is the key for
                // all the control methods.
                if (!audioSourceMap.TryGetValue(name, out audio))
                {
                    audio = gameObject.AddComponent<AudioSource>();
                    audioSourceMap.Add(name, audio);
                }

                // Looping sets the source's clip; a one-shot instead plays over it on the same
                // source, so Stop(name) also cuts one-shots.
                if (loop)
                {
                    audio.clip = clip;
                    audio.loop = true;
                    audio.Play();
                }
                else
                    audio.PlayOneShot(clip);
            }
            else
                Debug.LogErrorFormat("sound path is invalid. path=Sound/{0}", name);
        }

        public bool IsPlaying(string name)
        {
            if (audioSourceMap.ContainsKey(name))
                return audioSourceMap[name].isPlaying;
            else
                return false;
        }

        public void Stop(string name)
        {
            if (audioSourceMap.ContainsKey(name))
                audioSourceMap[name].Stop();
        }

        public void StopAll()
        {
            foreach (var item in audioSourceMap)
            {
                // The null check skips AudioSource components that have been destroyed.
                if (item.Value != null)
                    item.Value.Stop();
            }
        }

        public void Pause(string name)
        {
            if (audioSourceMap.ContainsKey(name))
                audioSourceMap[name].Pause();
        }

        public void PauseAll()
        {
            foreach (var item in audioSourceMap)
            {
                if (item.Value != null)
                    item.Value.Pause();
            }
        }

        public void UnPause(string name)
        {
            if (audioSourceMap.ContainsKey(name))
                audioSourceMap[name].UnPause();
        }

        public void UnPauseAll()
        {
            foreach (var item in audioSourceMap)
            {
                if (item.Value != null)
                    item.Value.UnPause();
            }
        }

        public void SetVolume(float toVolume, float slideDuration = 0f)
        {
            // A zero duration sets the volume at once with no tween.
            if (slideDuration == 0f)
            {
                AudioListener.volume = toVolume;
                return;
            }
            
            // Killing the tweens that target this transform lets a new slide replace one already
            // running; the sequence targets the same transform for that reason.
            transform.DOKill();
            DOTween.Sequence().SetTarget(transform).Append(DOTween.To(() => AudioListener.volume, v => AudioListener.volume = v, toVolume, slideDuration));
        }
    }
}
