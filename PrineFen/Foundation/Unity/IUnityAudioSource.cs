/*
 * Ties an IAudioSource to the AudioClip it plays and lets it be awaited through IAsyncWaitHandle.
 */
using UnityEngine;

namespace PrineFen.Foundation.Unity
{
    public interface IUnityAudioSource : IAudioSource, IAsyncWaitHandle
    {
        AudioClip Clip { get; }
    }
}
