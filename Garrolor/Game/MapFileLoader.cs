/*
 * An async operation that yields TileMapData for a game's map, built from a semicolon-separated
 * file. The file is read from a local cache directory when a copy named by the hash is there, and
 * downloaded from the URL otherwise. The constructor only creates the LoadMap coroutine; Execute
 * runs it once Start has been called. LoadMap picks one path: an empty URL or hash gives a null
 * result; a cache miss downloads, replaces the cached file and parses the downloaded bytes; a
 * cache hit parses the file on disk. Parsing fills the result and reports Success, and a failed
 * download reports Fail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Garrolor.Utils;
using PrineFen.Foundation;
using PrineFen.Foundation.Unity;
using UnityEngine;
using UnityEngine.Networking;

namespace Garrolor.Game
{
    public sealed class MapFileLoader: UnityAsyncOperation, IRemoteResourceLoader<TileMapData> 
    {
        #region Constants
        private const string _fileNameFormat = "{0}/{1}.txt";
        private const string _dirNameFormat = "{0}/{1}";
        private const string _dirName = "TileMap";
        private const char _csvSeparator = ';';
        #endregion
    
        #region Fields
        private IEnumerator _waitObject;
        private UnityWebRequest _loader;
        private TileMapData _result;
        /// <summary>
        /// Computed once by the static constructor and shared by every loader, including the static
        /// IsInCache.
        /// </summary>
        private static readonly string _directoryPath;
        #endregion

        #region Properties
        /// <summary>
        /// Reports download progress while a request exists. Before any download, or on the cache
        /// and empty-input paths, it reports 1.
        /// </summary>
        float IAsyncOperation.Progress
        {
            get
            {
                if (_loader != null)
                    return _loader.downloadProgress;
                return 1f;
            }
        }

        TileMapData IAsyncOperation<TileMapData>.Result
        {
            get { return _result; }
        }
        #endregion
    
        #region Constructors

        private MapFileLoader(string url,string hash, GameInfo gameInfo):base("MapFileLoader")
        {
            _url = url;
            _hash = hash;
            _waitObject = LoadMap(gameInfo);
        }

        /// <summary>
        /// Uses the temporary cache path when the device data path is null or empty.
        /// </summary>
        static MapFileLoader()
        {
            var dataDir = DeviceInfoProvider.ApplicationDataPath;
            dataDir = (string.IsNullOrEmpty(dataDir) ? Application.temporaryCachePath : dataDir);
            _directoryPath = string.Format(_dirNameFormat, dataDir, _dirName);
        }
        

        #endregion
    
        #region  Methods

        /// <summary>
        /// An empty or null hash counts as cached. LoadMap catches that case first, so it never
        /// takes the download path for it.
        /// </summary>
        public static bool IsInCache(string hash)
        {
            var path = GetFileName(hash);
            return string.IsNullOrEmpty(hash) || File.Exists(path);
        }
        
        public static IRemoteResourceLoader<TileMapData> DownloadOrGetFromCache(string url, string hash, GameInfo gameInfo)
        {
            if (gameInfo == null)
                throw new ArgumentNullException("gameInfo");
            return new MapFileLoader(url, hash, gameInfo);
        }

        public int PartsCount { get { return 1; } }
        private string _url;
        public string Url { get { return _url; } }
        private string _hash;
        public string Hash { get { return _hash; } }
        
        public void Start(MonoBehaviour owner)
        {
            base.Start(owner);
        }

        protected override IEnumerator Execute()
        {
            yield return _waitObject;
        }

        private static string GetFileName(string hash)
        {
            return string.Format(_fileNameFormat, _directoryPath, hash);
        }

        private IEnumerator LoadMap(GameInfo gameInfo)
        {
            if (string.IsNullOrEmpty(_url) || string.IsNullOrEmpty(_hash))
            {
                _result = null;
                Success();
            }
            else if (!IsInCache(_hash))
            {
                yield return DownloadFile();
                // Only a response without error and with a code below 400 replaces the cache.
                // RemoveOldFiles runs first and deletes every file in the directory, so it holds
                // at most the latest map.
                if (!_loader.isError && _loader.responseCode < 400)
                {
                    RemoveOldFiles();
                    SaveToCache();
                }
                // Parses the downloaded bytes whether or not the cache write succeeded.
                yield return DeserializeFromMemory(gameInfo);
            }
            else
                yield return DeserializeFromCache(gameInfo);
        }

        private IEnumerator DeserializeFromCache(GameInfo gameInfo)
        {
            if (string.IsNullOrEmpty(_url) || string.IsNullOrEmpty(_hash))
            {
                _result = null;
                Success();
            }
            else
            {
                if (!IsInCache(_hash))
                    throw new InvalidOperationException("First download file");

                // The reader stays open until the nested Deserialize coroutine finishes, because
                // the using block ends only when this iterator resumes.
                using (var csvReader = new CsvFileReader(GetFileName(_hash), _csvSeparator))
                    yield return Deserialize(csvReader, gameInfo);
            }
        }

        private IEnumerator DeserializeFromMemory(GameInfo gameInfo)
        {
            
            // Each failure branch reports Fail and yields nothing, so no result is set on these
            // paths.
            if (_loader == null)
                Fail("Nothing to save");
            else if (_loader.isError)
                Fail(_loader.error);
            else
                using (var memStream = new MemoryStream(_loader.downloadHandler.data))
                    using (var csvReader = new CsvFileReader(memStream, _csvSeparator))
                        yield return Deserialize(csvReader, gameInfo);
        }

        private IEnumerator DownloadFile()
        {
            _loader = UnityWebRequest.Get(_url);
            yield return _loader.Send();
        }

        /// <summary>
        /// Each row with three fields is x;y;code. For example, the row 12;7;0 becomes a tile at
        /// (12,7) whose type is the TileTypeId with value 1. Int32.Parse throws on a non-numeric
        /// field.
        /// </summary>
        private IEnumerator Deserialize(CsvFileReader reader, GameInfo gameInfo)
        {
            var tileMap = gameInfo.Map;
            var rect = tileMap.MaxRect;
            var csvRow = new CsvRow();
            Int32 tileId = 1;
            _result = new TileMapData();

            while (reader.ReadRow(csvRow))
            {
                // Rows with any other field count are skipped, but they still advance tileId
                // below.
                if (csvRow.Count == 3)
                {
                    var x = Int32.Parse(csvRow[0]);
                    var y = Int32.Parse(csvRow[1]);
                    var typeCode = Int32.Parse(csvRow[2]);

                    var tilePosition = new TileId(x, y);
                    var tileType = (TileTypeId) (typeCode + 1);

                    if (rect.Contains(tilePosition))
                    {
                        _result.AddTile(new TileInfoData
                        {
                            Id = tileId, Version = 0, Type = tileType == TileTypeId.Boundary ? TileTypeId.Undefined : tileType, Position = tilePosition
                        });
                    }
                }

                // tileId counts every row read, starting at 1, so a tile's Id matches its row
                // number even when rows are skipped. Yielding when tileId reaches each multiple of
                // 1000 spreads parsing over frames.
                tileId++;
                if (tileId%1000== 0)
                {
                    yield return null;
                }
            }
            Success();
        }

        /// <summary>
        /// Any exception is swallowed. If no file gets written, IsInCache stays false and the next
        /// load downloads the map again.
        /// </summary>
        private void SaveToCache()
        {
            try
            {
                var fileName = GetFileName(_hash);
                if (!Directory.Exists(_directoryPath))
                    Directory.CreateDirectory(_directoryPath);
                File.WriteAllBytes(fileName, _loader.downloadHandler.data);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Deletes every file in the cache directory, not only older maps. Errors are swallowed, so
        /// a file that cannot be deleted is left in place.
        /// </summary>
        private void RemoveOldFiles()
        {
            try
            {
                if (Directory.Exists(_directoryPath))
                {
                    var files = Directory.GetFiles(_directoryPath);
                    foreach (var path in files)
                        File.Delete(path);
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }
        #endregion
    }
}
