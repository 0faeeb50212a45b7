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

        public AudioClip GetAudioClip(AudioClipId id)
        {
            if (_clips != null)
            {
                for (int i = 0; i < _clips.Length; i++)
                {
                    if (_clips[i].Id == id)
                    {
                        return _clips[i].Clip;
                    }
                }
            }

            return null;
        }

        public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
        {
        }
    }
}
