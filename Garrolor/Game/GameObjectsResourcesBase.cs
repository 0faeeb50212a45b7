/*
 * Abstract MonoBehaviour whose subclasses add their prefabs to a shared id-to-GameObject map
 * through RegisterResourcesToMap.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Garrolor.Game
{
   public abstract class GameObjectsResourcesBase : MonoBehaviour
   {
      public abstract void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources);
   }
}
