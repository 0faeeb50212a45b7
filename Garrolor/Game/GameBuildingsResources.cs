/*
 * Holds the inspector-assigned model and preview sprite for every level of each tile building
 * type, and registers the models into the shared resource map. Each per-type array is indexed by
 * level minus one, so index 0 is level 1. RegisterResourcesToMap walks every array and keys each
 * model by the id that IGameResources returns for that building type and level, while
 * GetBuildingPreviewImage reads the sprite from the same slot.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Assertions;


namespace Garrolor.Game
{
   public class GameBuildingsResources : GameObjectsResourcesBase
   {
      /// <summary>
      /// Each array's length is the number of levels this building type has a model and preview
      /// for.
      /// </summary>
      [SerializeField] private GameBuildingResourceData[] _altar;
      [SerializeField] private GameBuildingResourceData[] _barracks;
      [SerializeField] private GameBuildingResourceData[] _blacksmith;
      [SerializeField] private GameBuildingResourceData[] _farm;
      [SerializeField] private GameBuildingResourceData[] _garrison;
      [SerializeField] private GameBuildingResourceData[] _market;
      [SerializeField] private GameBuildingResourceData[] _mine;
      [SerializeField] private GameBuildingResourceData[] _neutralCamp;
      [SerializeField] private GameBuildingResourceData[] _palace;
      [SerializeField] private GameBuildingResourceData[] _sawmill;
      [SerializeField] private GameBuildingResourceData[] _storage;
      [SerializeField] private GameBuildingResourceData[] _watchtower;
      [SerializeField] private GameBuildingResourceData[] _embassy;
      [SerializeField] private GameBuildingResourceData[] _neutralPalace;

      /// <summary>
      /// Level is 1-based: level 1 reads index 0, and a level of 0 or above the array's length
      /// throws IndexOutOfRangeException. NeutralCamp, like any type without a case here, falls to
      /// the default branch.
      /// </summary>
      public Sprite GetBuildingPreviewImage(TileBuildingId buildingId, int level)
      {
         Sprite image;
        
         switch (buildingId)
         {
            case TileBuildingId.Barracks:
               image = _barracks[level - 1].PreviewImage;
               break;
            case TileBuildingId.Blacksmith:
               image = _blacksmith[level - 1].PreviewImage;
               break;
            case TileBuildingId.Farm:
               image = _farm[level - 1].PreviewImage;
               break;
            case TileBuildingId.Market:
               image = _market[level - 1].PreviewImage;
               break;
            case TileBuildingId.Mine:
               image = _mine[level - 1].PreviewImage;
               break;
            case TileBuildingId.Palace:
               image = _palace[level - 1].PreviewImage;
               break;
            case TileBuildingId.NeutralPalace:
               image = _neutralPalace[level - 1].PreviewImage;
               break;
            case TileBuildingId.Garrison:
               image = _garrison[level - 1].PreviewImage;
               break;
            case TileBuildingId.Altar:
               image = _altar[level - 1].PreviewImage;
               break;
            case TileBuildingId.Sawmill:
               image = _sawmill[level - 1].PreviewImage;
               break;
            case TileBuildingId.Storage:
               image = _storage[level - 1].PreviewImage;
               break;
            case TileBuildingId.Watchtower:
               image = _watchtower[level - 1].PreviewImage;
               break;
            case TileBuildingId.Embassy:
               image = _embassy[level - 1].PreviewImage;
               break;
            // The assertion is built to fail every time it runs, flagging an unhandled building
            // type, and null is returned after it.
            default:
               Assert.AreEqual(false, true);
               image = null;
               break;
         }

         return image;
      }

      public static string FileName
      {
         get { return "Buildings"; }
      }

      /// <summary>
      /// Keys are written with the indexer, so if two entries produced the same id, the later call
      /// here would overwrite the earlier one instead of throwing.
      /// </summary>
      public override void RegisterResourcesToMap(Dictionary<int, GameObject> resourceMap, IGameResources gameResources)
      {
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Altar, ref _altar);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Barracks, ref _barracks);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Blacksmith, ref _blacksmith);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Embassy, ref _embassy);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Farm, ref _farm);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Garrison, ref _garrison);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Market, ref _market);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Mine, ref _mine);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.NeutralCamp, ref _neutralCamp);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Palace, ref _palace);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Sawmill, ref _sawmill);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Storage, ref _storage);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.Watchtower, ref _watchtower);
         RegisterBuilding (resourceMap, gameResources, TileBuildingId.NeutralPalace, ref _neutralPalace);
      }

      /// <summary>
      /// Registers one model per array element. For a farm array of 3 entries, the ids for levels
      /// 1, 2 and 3 are requested with the third argument fixed at 0, and they are mapped to
      /// elements 0, 1 and 2. An empty array registers nothing.
      /// </summary>
      private void RegisterBuilding(Dictionary<int, GameObject> resourceMap, IGameResources gameResources, TileBuildingId type, ref GameBuildingResourceData[] buildingData)
      {
         for (int i = 0; i < buildingData.Length; ++i)
         {
            resourceMap[gameResources.GetTileBuildingTypeId(type, i + 1, 0)] = buildingData[i].Model;
         }
      }

      /// <summary>
      /// Serializable so Unity can show and store the array elements in the inspector. Model is
      /// what gets registered, and PreviewImage is what GetBuildingPreviewImage returns.
      /// </summary>
      [System.Serializable]
      private struct GameBuildingResourceData
      {
         public GameObject Model;
         public Sprite PreviewImage;
      }
   }
}
