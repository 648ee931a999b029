// Stand-in for UnityEngine.WWW: real HTTP GET (no body) and POST (a body) through HttpClient, and
// local files for file: and jar: URLs. The request runs on a background task; its result is
// handed to the frame loop, so isDone, error and the data change between frames, and a coroutine
// that yields the WWW resumes once it is done. Asset bundles are plain: LoadFromCacheOrDownload
// fetches nothing and gives a bundle of placeholders: at once to a resumed coroutine, otherwise on
// the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
    public class WWW : CustomYieldInstruction, IDisposable {
        static readonly HttpClient client = new HttpClient();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        volatile bool done;
        byte[] data = new byte[0];
        string errorText;
        Dictionary<string, string> headersReceived = new Dictionary<string, string>();
        AssetBundle bundle;

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) {
            Task.Run(() => Fetch(url, postData, headers ?? new Dictionary<string, string>()));
        }
        // Asked for by a resumed coroutine (a loader going through its queue), the bundle is done at
        // once; asked for elsewhere, on the next frame, so no call gets it back before it returns.
        WWW(AssetBundle bundle) {
            Action finish = () => Finish(new byte[0], null, new Dictionary<string, string>(), bundle);
            if(StandInPlayerLoop.ResumingCoroutines)
                finish();
            else
                StandInPlayerLoop.RunOnMainThread(finish);
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(new AssetBundle()); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(new AssetBundle()); }

        public bool isDone { get { return done; } }
        public override bool keepWaiting { get { return !done; } }
        // Null while the request runs and when it succeeded.
        public string error { get { return done ? errorText : null; } }
        public byte[] bytes { get { return done ? data : new byte[0]; } }
        public int bytesDownloaded { get { return bytes.Length; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public Dictionary<string, string> responseHeaders { get { return done ? headersReceived : new Dictionary<string, string>(); } }
        public AssetBundle assetBundle { get { return done ? bundle : null; } }

        // A PNG takes its own size; other data gives the small image Unity shows for what it
        // can't read. The pixels themselves are not kept.
        public Texture2D texture {
            get {
                Texture2D t = new Texture2D(8, 8, TextureFormat.DXT1, false);
                LoadImageIntoTexture(t);
                return t;
            }
        }
        public void LoadImageIntoTexture(Texture2D tex) {
            byte[] b = bytes;
            bool png = b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G';
            tex.width = png ? BigEndian(b, 16) : 8;
            tex.height = png ? BigEndian(b, 20) : 8;
        }
        static int BigEndian(byte[] b, int at) { return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3]; }

        public void Dispose() { cancel.Cancel(); }

        async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers) {
            byte[] result = new byte[0];
            string failure = null;
            var received = new Dictionary<string, string>();
            try {
                string file = LocalPath(address);
                if(file != null) {
                    if(File.Exists(file))
                        result = await File.ReadAllBytesAsync(file, cancel.Token);
                    else
                        failure = "Couldn't open file " + file;
                }
                else {
                    var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
                    if(postData != null)
                        request.Content = new ByteArrayContent(postData);
                    foreach(KeyValuePair<string, string> header in headers)
                        if(!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null) {
                            request.Content.Headers.Remove(header.Key);
                            request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                    using(HttpResponseMessage response = await client.SendAsync(request, cancel.Token)) {
                        result = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                        foreach(var header in response.Headers.Concat(response.Content.Headers))
                            received[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
                        if(!response.IsSuccessStatusCode)
                            failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch(Exception e) {
                failure = e is OperationCanceledException ? "Aborted" : e.Message;
            }
            StandInPlayerLoop.RunOnMainThread(() => Finish(result, failure, received, null));
        }

        void Finish(byte[] result, string failure, Dictionary<string, string> received, AssetBundle assetBundle) {
            data = result;
            errorText = failure;
            headersReceived = received;
            bundle = assetBundle;
            done = true;
        }

        // file: URLs name a local file; a jar: URL into the Android package's assets names a file
        // in the streaming assets folder, where Unity puts those.
        static string LocalPath(string address) {
            const string packageAssets = "!/assets/";
            if(address.StartsWith("jar:", StringComparison.OrdinalIgnoreCase)) {
                int at = address.IndexOf(packageAssets, StringComparison.Ordinal);
                return at < 0 ? address : Application.streamingAssetsPath + "/" + address.Substring(at + packageAssets.Length);
            }
            if(address.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) {
                string path = address.Substring("file:".Length);
                return path.StartsWith("//") ? path.Substring(2) : path;
            }
            return null;
        }
    }
}
