// Stand-in for UnityEngine.WWW (Unity engine, not rebuilt): the legacy download object; real HTTP or file reads, with Unity's versioned asset bundle cache.
using System;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly CancellationTokenSource cancel = new CancellationTokenSource();
        private byte[] data = Array.Empty<byte>();
        private AssetBundle bundle;
        private int cacheVersion = -1;

        public WWW(string url) : this(url, null, -1) { }

        private WWW(string url, byte[] postData, int version)
        {
            this.url = url;
            cacheVersion = version;
            if (version >= 0 && Caching.TryRead(url, version, out byte[] cached)) { Engine.Loop.Post(() => Finish(new Engine.FetchResult { data = cached })); return; }
            Engine.Fetch.Start(postData == null ? "GET" : "POST", url, postData, null, 0, cancel.Token, p => progress = p, Finish);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, null, version);

        public string url { get; }
        public bool isDone { get; private set; }
        public float progress { get; private set; }
        public string error { get; private set; }
        public byte[] bytes => data;
        public string text => Encoding.UTF8.GetString(data);
        public override bool keepWaiting => !isDone;

        /// <summary>The bundle the downloaded bytes describe (made once, as Unity does).</summary>
        public AssetBundle assetBundle => bundle ??= error == null && isDone ? AssetBundle.FromBytes(data, url) : null;

        private void Finish(Engine.FetchResult r)
        {
            data = r.data ?? Array.Empty<byte>();
            error = r.error == null ? null : r.status >= 400 ? r.status + " " + r.error.Substring(r.error.IndexOf(' ', 9) + 1) : r.error;
            if (error == null && cacheVersion >= 0) Caching.Store(url, cacheVersion, data);
            progress = 1f;
            isDone = true;
        }

        public void Dispose() => cancel.Cancel();
    }
}
