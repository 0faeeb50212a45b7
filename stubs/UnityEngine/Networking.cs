// Part of the plain stand-in for the Unity engine (not Unity's code).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    // A real HTTP request through HttpClient; Send() gives an operation that is done when the answer is in.
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly Func<HttpRequestMessage> _message;
        private Task<byte[]> _task;

        private UnityWebRequest(string url, Func<HttpRequestMessage> message, DownloadHandler handler)
        {
            this.url = url;
            _message = message;
            downloadHandler = handler;
        }

        public static UnityWebRequest Get(string url)
        {
            return new UnityWebRequest(url, () => new HttpRequestMessage(HttpMethod.Get, url), new DownloadHandler());
        }

        public static UnityWebRequest Post(string url, Dictionary<string, string> formFields)
        {
            return new UnityWebRequest(url, () => new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new FormUrlEncodedContent(formFields ?? new Dictionary<string, string>())
            }, new DownloadHandler());
        }

        /// <summary>
        /// hash and crc are ignored in this stub; Unity uses the hash to pick a cached version of
        /// the bundle and checks the downloaded bundle against the crc.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string url, Hash128 hash, uint crc)
        {
            return new UnityWebRequest(url, () => new HttpRequestMessage(HttpMethod.Get, url), new DownloadHandlerAssetBundle(url));
        }

        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        public string error { get; private set; }
        public bool isError => error != null;
        public long responseCode { get; private set; }
        public bool isDone { get { return _task != null && _task.IsCompleted; } }
        /// <summary>
        /// Only 0 before the answer is in and 1 after in this stub; Unity reports the fraction
        /// downloaded so far.
        /// </summary>
        public float downloadProgress { get { return isDone ? 1f : 0f; } }
        public ulong downloadedBytes { get { return (ulong)(downloadHandler.data != null ? downloadHandler.data.Length : 0); } }

        public UnityWebRequestAsyncOperation Send()
        {
            _task = Run();
            return new UnityWebRequestAsyncOperation(this);
        }

        private async Task<byte[]> Run()
        {
            try
            {
                using (HttpResponseMessage response = await _client.SendAsync(_message()).ConfigureAwait(false))
                {
                    byte[] data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    downloadHandler.data = data;
                    responseCode = (long)response.StatusCode;
                    if ((int)response.StatusCode >= 400)
                    {
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                    return data;
                }
            }
            catch (Exception e)
            {
                error = e.GetBaseException().Message;
                return null;
            }
        }

        /// <summary>
        /// Frees nothing in this stub; Unity's Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest _request;

        public UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            _request = request;
        }

        public override bool isDone { get { return _request.isDone; } }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data != null ? System.Text.Encoding.UTF8.GetString(data) : string.Empty; } }
    }

    // Asset bundles can't be here: a downloaded bundle is a blank one with the name of the last part of its URL.
    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        private readonly string _url;
        private AssetBundle _bundle;

        public DownloadHandlerAssetBundle(string url)
        {
            _url = url;
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (_bundle == null && data != null)
                {
                    _bundle = new AssetBundle { name = _url.Substring(_url.LastIndexOf('/') + 1) };
                }
                return _bundle;
            }
        }
    }
}

namespace UnityEngine
{
    // A downloaded bundle can't be read here: its assets are placeholders named as asked (as Resources.Load gives).
    public class AssetBundle : Object
    {
        private readonly Dictionary<(string, Type), Object> _assets = new Dictionary<(string, Type), Object>();

        public AssetBundleRequest LoadAssetAsync<T>(string name)
        {
            if (!_assets.TryGetValue((name, typeof(T)), out Object asset) || !asset)
            {
                asset = Placeholders.CreateAsset(name, typeof(T));
                _assets[(name, typeof(T))] = asset;
            }
            return new AssetBundleRequest(asset);
        }

        // With unloadAllLoadedObjects, the assets loaded from the bundle are destroyed too.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in _assets.Values)
                {
                    DestroyImmediate(asset);
                }
            }
            _assets.Clear();
            DestroyImmediate(this);
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset)
        {
            this.asset = asset;
            // The request is done as soon as it is made in this stub; in Unity, loading from a
            // bundle finishes on a later frame.
            Complete();
        }

        public Object asset { get; private set; }
    }

    public struct Hash128
    {
        private string _text;

        public static Hash128 Parse(string hashString)
        {
            return new Hash128 { _text = hashString };
        }

        public override string ToString()
        {
            return _text ?? string.Empty;
        }
    }

    // Nothing is cached here.
    public static class Caching
    {
        public static bool IsVersionCached(string url, Hash128 hash)
        {
            return false;
        }
    }

    public enum DeviceType
    {
        Handheld = 1,
        Desktop = 3
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string deviceModel { get { return Environment.MachineName; } }

        // Stable for this machine and user.
        public static string deviceUniqueIdentifier
        {
            get
            {
                byte[] id = System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName);
                return Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(id)).ToLowerInvariant();
            }
        }
    }
}
