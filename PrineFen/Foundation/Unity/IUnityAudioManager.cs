/*
 * Extends IAudioManager with Unity types: separate music and sound sources, a settable listener
 * parent, and play calls taking a GameObject, an AudioSource or an AudioClip.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityAudioManager : IAudioManager
    {
        AudioSource MusicSource { get; }
        AudioSource SoundSource { get; }
        GameObject ListenerParentGo { get; set; }

        void PlaySound(GameObject go, bool resetIfAlreadyPlaying = false);
        void PlaySound(AudioSource source, bool resetIfAlreadyPlaying = false);

        void PlayMusic(AudioClip clip);
        void PlayMusic(AudioSource source);

        // Special methods

        IUnityAudioSource Play(AudioClip clip, bool forceNewInstance = true);
    }
}
