using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garrolor.Game
{
    /// The sounds and music of the game, loaded with the shared resources and handed to the AudioService.
    public class AudioResources : GameObjectsResourcesBase
    {
        [Serializable]
        private struct AudioClipData
        {
            public AudioClipId Id;
            public AudioClip Clip;
        }

        #pragma warning disable 0649

        [SerializeField]
        [Header("Clips")]
        private AudioClipData[] _clips;

        #pragma warning restore 0649

        public static string FileName { get { return "Audio"; } }

        private readonly Dictionary<AudioClipId, AudioClip> _missingClips = new Dictionary<AudioClipId, AudioClip>();

        // A clip the resources lack is missing art: a blank clip of its name stands for it.
        public AudioClip GetAudioClip(AudioClipId id)
        {
            // The first entry with this id and a non-null clip wins. Entries without a clip are
            // skipped.
            if (_clips != null)
            {
                for (int i = 0; i < _clips.Length; i++)
                {
                    if (_clips[i].Id == id && _clips[i].Clip != null)
                    {
                        return _clips[i].Clip;
                    }
                }
            }

            AudioClip clip;
            // The load result, even a null one, is cached, so each id reaches Resources.Load once.
            // For example, ButtonClick loads "Audio/ButtonClick".
            if (!_missingClips.TryGetValue(id, out clip))
            {
                clip = UnityEngine.Resources.Load<AudioClip>("Audio/" + id);
                _missingClips.Add(id, clip);
            }
            return clip;
        }

        /// <summary>
        /// Nothing is registered here; clips are looked up by id through GetAudioClip.
        /// </summary>
        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
        }
    }
}
