/*
 * Loads one asset bundle through the server API as a coroutine-driven async operation and exposes
 * the loaded bundle as Result. The constructor builds the bundle's URL on the image server and
 * checks Unity's cache for the bundle's hash, which decides PartsCount. Start hands control to the
 * base operation, which runs Execute, and Progress mirrors the server request once Execute has
 * created it.
 */
using System;
using UnityEngine;
using System.Collections;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;

namespace Garrolor.Game
{
   public sealed class AssetBundlesLoader : UnityAsyncOperation, IAsyncOperation<AssetBundle>, IRemoteResourceLoader<AssetBundle>
   {
      public AssetBundlesLoader (IServerApi serverApi, IAssetBundleInfo bundleInfo) : base("AssetBundleLoader" + bundleInfo.Name)
      {
         _serverApi = serverApi;
         _bundleInfo = bundleInfo;

         string serverUrl = _serverApi.GetServerUrl(ServerId.GameImages);
         var bundleUrl = ServerApiHelper.GetAssetBundlePath(serverUrl, _bundleInfo.Name);

         // Hash128.Parse reads the hash from the bundle info. A bundle already cached at this URL
         // and version leaves _partsCount at its default of 0, and an uncached one reports 4.
         var hash = Hash128.Parse(_bundleInfo.Hash);
         if (!Caching.IsVersionCached(bundleUrl, hash))
         {
            _partsCount = 4;
         }
      }

      float IAsyncOperation.Progress
      {
         get
         {
            // _request is assigned only inside Execute, so before the operation starts this
            // reports 0.
            if (_request != null)
            {
               return _request.Progress;
            }

            return 0.0f;
         }
      }

      public int PartsCount
      {
         get { return _partsCount; }
      }

      public string Url
      {
         get { return _bundleInfo.Name; }
      }

      public string Hash
      {
         get { return _bundleInfo.Hash; }
      }

      public new void Start(MonoBehaviour owner)
      {
         base.Start(owner);
      }

      public AssetBundle Result
      {
         get { return _result; }
      }
		 
      protected override IEnumerator Execute()
      {
         _request = _serverApi.LoadAssetBundle (_bundleInfo);
         yield return _request.WaitHandle;

         if (_request.IsCompletedSuccessfully)
         {
            _result = _request.Result;
            Success();
         }
         else
         {
            Fail(_request.StatusText);
         }
      }

      private const string _assetBundleName = "unity.asset";
      private const string _dataFailName = "unityData.txt";

      private IServerApi _serverApi;
      private IAssetBundleInfo _bundleInfo;
      private int _partsCount;
      private AssetBundle _result;
      private IServerRequest<AssetBundle> _request;
   }
}
