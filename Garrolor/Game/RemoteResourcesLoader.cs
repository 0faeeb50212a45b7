/*
 * Downloads a set of asset bundles from the server and hands each finished bundle to
 * IGameResources. Initialize runs only once; it builds one AssetBundlesLoader per bundle info and
 * sums their part counts. CreateLoadingOperation needs Initialize first. It builds an async queue
 * on the given owner with one item per loader, then starts a coroutine that waits on the queue.
 * Each item starts its loader when the queue reaches it and, on completion, stores the bundle or
 * logs the loader's status text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrolor.Foundation;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;

namespace Garrolor.Game
{

    internal class RemoteResourcesLoader
    {
        private readonly IUnityAppServices _appTools;
        private readonly IGameResources _gameResources;
        private readonly IServerApi _serverApi;
        private IAssetBundleInfo[] _bundlesInfo;
        /// <summary>
        /// Total of every loader's PartsCount; 0 until Initialize runs.
        /// </summary>
        private int _downloadPartsCount;
        private bool _isInitialized;
        private List<IRemoteResourceLoader<AssetBundle>> _loadBundleOperationList;

        public RemoteResourcesLoader(IUnityAppServices appTools, IGameResources gameResources,
            IServerApi serverApi, IAssetBundleInfo[] bundlesInfo)
        {
            _appTools = appTools;
            _serverApi = serverApi;
            _gameResources = gameResources;
            _bundlesInfo = bundlesInfo;
        }

        public int DownloadPartsCount
        {
            get { return _downloadPartsCount; }
        }

        public void Initialize()
        {
            if (_isInitialized)
                return;

            _isInitialized = true;

            _downloadPartsCount = 0;

            InitAssetBundlesLoader();
        }

        /// <summary>
        /// If shared or game resources are already initialized when this runs, no items are added
        /// and the returned queue has nothing to download.
        /// </summary>
        public IAsyncQueue CreateLoadingOperation(MonoBehaviour owner)
        {
            if (!_isInitialized)
                throw new Exception("Object is not initialized. Call Initialize method");

            if (owner == null)
                throw new ArgumentNullException("owner");

            IAsyncQueue loadOp = owner.CreateAsyncQueue();

            for (var i = 0; i < _loadBundleOperationList.Count; ++i)
                CreateAssetBundlesLoadProcess(owner, loadOp, _loadBundleOperationList[i]);

            owner.StartCoroutine(StartQueueOperation(loadOp));

            return loadOp;
        }

        private void InitAssetBundlesLoader()
        {
            _loadBundleOperationList = new List<IRemoteResourceLoader<AssetBundle>>(_bundlesInfo.Length);

            for (var i = 0; i < _bundlesInfo.Length; ++i)
            {
                var assetBundleLoader = new AssetBundlesLoader(_serverApi, _bundlesInfo[i]);
                _downloadPartsCount += assetBundleLoader.PartsCount;
                _loadBundleOperationList.Add(assetBundleLoader);
            }
        }

        private void CreateAssetBundlesLoadProcess(MonoBehaviour owner, IAsyncQueue queue,
            IRemoteResourceLoader<AssetBundle> loadOp)
        {
            // This check runs when the queue is built, not when the item starts.
            if (_gameResources.IsSharedResourcesInited || _gameResources.IsGameResourcesInited)
                return;

            // The factory runs only when the queue reaches this item, so the log line and the
            // download start happen then.
            IAsyncQueueItem queueItem = queue.CreateItem(loadOp.Name, () =>
            {
                _appTools.Console.Log("Start downloading asset bundles from {0} with hash={1}", loadOp.Url, loadOp.Hash);
                loadOp.Start(owner);
                return loadOp;
            });

            queueItem.OperationCompleted += (sender, args) =>
            {
                if (loadOp.IsCompletedSuccessfully)
                {
                    _appTools.Console.Log("Asset bundles downloaded successfully");
                    _gameResources.SetAssetBundle(loadOp.Result);
                }
                else
                {
                    _appTools.Console.LogError(loadOp.StatusText);
                }
            };
        }

        /// <summary>
        /// Only waits on the queue's handle, keeping a coroutine on the owner alive until the queue
        /// completes.
        /// </summary>
        private IEnumerator StartQueueOperation(IAsyncQueue op)
        {
            yield return op.WaitHandle;
        }
    }
}
