/*
 * Loads Unity assets out of per-platform asset bundles stored under the streaming assets folder.
 * Initialize starts a coroutine that fetches the platform's bundle manifest, whose hashes later
 * version each bundle download. Load either replays a cached object to the callback at the end of
 * the frame or queues a request; a single LoadTask coroutine drains the queue one request at a
 * time, waiting for the manifest, downloading the bundle, loading the asset named after the file,
 * optionally caching it and calling back. All coroutines run through TaskManager, and services are
 * looked up from MainContext on each use.
 */
using System.Collections;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Object = UnityEngine.Object;

namespace Obbenor.Game.Assets
{
	public class AssetLoader : ISingleton
	{
		public delegate void AssetLoadedCallback(Object loadedAsset);
		
		public static string AssetBundleExtension = ".assetbundle";
		
		public static string RuntimeLoadBaseDir;
		const string ResourcesDirPattern = "Resources/";
		
		private Queue<AssetLoadRequest> loadRequests = new Queue<AssetLoadRequest>();
		/// <summary>
		/// True while a LoadTask coroutine is draining loadRequests, so Load never starts a second
		/// one.
		/// </summary>
		private bool loadTaskRunning;
		
		private UnityEngine.AssetBundleManifest manifest;
		/// <summary>
		/// True while LoadManifestTask runs; LoadTask waits on it before failing a request for lack
		/// of a manifest.
		/// </summary>
		private bool manifestLoading;
		
		/// <summary>
		/// Keyed by the AssetLink object itself and filled only by requests made with cacheAsset
		/// true.
		/// </summary>
		private Dictionary<AssetLink, Object> assetCache = new Dictionary<AssetLink, Object>();
		
		private static Context context
		{
			get { return MainContext.Instance; }
		}
		
		private ILoggerHandler logger
		{
			get { return context.GetInstance<ILoggerHandler>(true); }
		}
		
		private TaskManager taskManager
		{
			get { return context.GetInstance<TaskManager>(true); }
		}
		
		private class AssetLoadRequest
		{
			public AssetLink AssetData;
			public AssetLoadedCallback Callback;
			public bool CacheAsset;
		}
		
		public static string GetPlatformString(UnityEngine.RuntimePlatform platform)
		{
			switch (platform)
			{
				case UnityEngine.RuntimePlatform.Android:
					return "Android";

				case UnityEngine.RuntimePlatform.IPhonePlayer:
					return "iOS";
				case UnityEngine.RuntimePlatform.OSXPlayer:
				case UnityEngine.RuntimePlatform.WindowsPlayer:
					return "Standalone";

				default:
					context.GetInstance<ILoggerHandler>(true).LogError("Platform string requested for unsupported platform " + platform.ToString());
					return string.Empty;
			}
		}
		
		public static string GetAssetBundleDirectoryForPlatform(string baseDir, UnityEngine.RuntimePlatform platform)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(baseDir.WithEndSlash());
			sb.Append(GetPlatformString(platform).WithEndSlash());
			return sb.ToString();
		}

		/// <summary>
		/// Unlike GetAssetBundlePathForAsset this keeps the path's case; the result is the key
		/// passed to the manifest's hash lookup.
		/// </summary>
		public static string GetAssetBundleNameForAsset(string assetPath)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(assetPath.WithoutStartSlash());
			sb.Append(AssetBundleExtension);
			return sb.ToString();
		}

		public static string GetAssetBundlePathForAsset(string baseDir, string assetPath)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append(GetAssetBundleDirectoryForPlatform(baseDir, UnityEngine.Application.platform));
			// Lowercased, so an asset path "Units/Tank" gives the platform directory followed by
			// units/tank.assetbundle.
			sb.Append(assetPath.WithoutStartSlash().ToLower());
			sb.Append(AssetBundleExtension);
			return sb.ToString();
		}

		public static bool IsInResourcesDir(string path)
		{
			return path.Contains(ResourcesDirPattern);
		}
		
		public void Initialize()
		{
			RuntimeLoadBaseDir = UnityEngine.Application.streamingAssetsPath;

			// Deletes Unity's stored bundle downloads, so this session's LoadFromCacheOrDownload
			// calls cannot reuse copies from earlier runs.
			UnityEngine.Caching.ClearCache();

			taskManager.StartCoroutine(LoadManifestTask());

			// The bootstrap step is reported before the manifest coroutine finishes; loads that
			// start early wait for it in LoadTask.
			context.GetInstance<BootstrapManager>(true).NotifyBootstrapStepComplete();
		}

		public IEnumerator LoadManifestTask()
		{
			manifestLoading = true;
			string platformName = GetPlatformString(UnityEngine.Application.platform);
			// The manifest bundle is named after the platform and sits inside that platform's
			// directory, e.g. the Android directory followed by Android.
			string assetBundleManifestPath = GetAssetBundleDirectoryForPlatform(RuntimeLoadBaseDir, UnityEngine.Application.platform).WithEndSlash() + platformName;
			
			using (UnityEngine.WWW www = UnityEngine.WWW.LoadFromCacheOrDownload(assetBundleManifestPath, 0))
			{
				while (!www.isDone && www.error == null)
				{
					yield return null;
				}

				if (www.error != null || www.assetBundle == null)
				{
					logger.LogError("Could not load asset bundle manifest from path " + assetBundleManifestPath);
					if (www.error != null)
						logger.LogError("Error: " + www.error);
				}
				else
				{
					manifest = www.assetBundle.LoadAsset("AssetBundleManifest", typeof(UnityEngine.AssetBundleManifest)) as UnityEngine.AssetBundleManifest;
					if (manifest != null)
					{
						logger.Log("Asset bundle manifest loaded");
					}
					else
					{
						logger.LogError("Could not load manifest from asset bundle");
					}
					
					// Unload(false) releases the bundle but keeps the manifest object loaded from
					// it.
					www.assetBundle.Unload(false);
				}
			}
			// Cleared on success and failure alike, so waiting LoadTask loops stop; with no
			// manifest their requests are logged and dropped.
			manifestLoading = false;
		}
		
		/// <summary>
		/// A cache hit calls back at end of frame; a link with no path returns without ever calling
		/// back; otherwise the request is queued, and a duplicate link is queued as a separate
		/// request.
		/// </summary>
		public void Load(AssetLink assetLink, AssetLoadedCallback loadedCallback, bool cacheAsset = true)
		{
			if (assetCache.ContainsKey(assetLink))
			{
				taskManager.StartCoroutine(ReturnAtEndOfFrame(loadedCallback, assetCache[assetLink]));
			}
			else
			{
				if (string.IsNullOrEmpty(assetLink.AssetPath))
				{
					return;
				}

				loadRequests.Enqueue(new AssetLoadRequest() { AssetData = assetLink, Callback = loadedCallback, CacheAsset = cacheAsset});
				if (!loadTaskRunning)
				{
					loadTaskRunning = true;
					taskManager.StartCoroutine(LoadTask());
				}
			}
		}

		public void ClearCache()
		{
			assetCache.Clear();
		}

		private IEnumerator ReturnAtEndOfFrame(AssetLoadedCallback loadedCallback, Object loadedObject)
		{
			yield return new UnityEngine.WaitForEndOfFrame();
				
			try
			{
				loadedCallback(loadedObject);
			}
			catch (System.Exception exception)
			{
				logger.LogError("Exception in asset loaded callback: " + exception.Message + "\n" + exception.StackTrace);
			}
		}
		
		private IEnumerator LoadTask()
		{
			while (loadRequests.Count > 0)
			{
				AssetLoadRequest request = loadRequests.Dequeue();
				
				string assetBundlePath = GetAssetBundlePathForAsset(RuntimeLoadBaseDir, request.AssetData.AssetPath);
				
				// The asset is looked up in its bundle by file name without extension, e.g.
				// "Units/Tank.prefab" loads "Tank".
				string assetName = System.IO.Path.GetFileNameWithoutExtension(request.AssetData.AssetPath);
				if (string.IsNullOrEmpty(assetName))
				{
					logger.LogError("Failed to load asset from path " + assetBundlePath + ". Empty asset name!");
					continue;
				}

				while (manifest == null && manifestLoading)
				{
					yield return null;
				}
				if (manifest == null)
				{
					logger.LogError("Failed to load asset from path " + assetBundlePath + ". No asset bundle manifest!");
					continue;
				}
				
				// The manifest hash serves as the version, so Unity reuses a cached download only
				// while the bundle's hash is unchanged.
				using (UnityEngine.WWW www = UnityEngine.WWW.LoadFromCacheOrDownload(assetBundlePath, manifest.GetAssetBundleHash(GetAssetBundleNameForAsset(request.AssetData.AssetPath)), 0))
				{
					while (!www.isDone && www.error == null)
					{
						yield return null;
					}

					if (www.error != null || www.assetBundle == null)
					{
						logger.LogError("Failed to load asset from path " + assetBundlePath);
						if (www.error != null)
							logger.LogError("Error: " + www.error);
						continue;
					}

					Object loadedAsset = www.assetBundle.LoadAsset(assetName, request.AssetData.AssetType != null ? request.AssetData.AssetType : typeof(UnityEngine.Object));
					if (loadedAsset != null)
					{
						if (request.CacheAsset)
						{
							// The same link can be queued twice before its first load finishes
							// (two buildings of one type); the later load replaces the entry.
							assetCache[request.AssetData] = loadedAsset;
							// The link gets its Asset set only when caching, which lets
							// AssetLink's serialization hook refresh its path from it.
							request.AssetData.Asset = loadedAsset;
						}

						// Callback exceptions are logged rather than thrown so the remaining
						// queued requests still load.
						try
						{
							request.Callback(loadedAsset);
						}
						catch (System.Exception exception)
						{
							logger.LogError("Exception in asset loaded callback: " + exception.Message + "\n" + exception.StackTrace);
						}

					}
					else
					{
						logger.LogError("Failed to load asset " + request.AssetData.AssetPath);
					}

					// Unloading with false keeps the loaded asset alive for the cache and the
					// callback after its bundle is released.
					www.assetBundle.Unload(false);
				}
			}
			
			// Requests queued while this coroutine yielded were already picked up by the loop's
			// count check before it ends.
			loadTaskRunning = false;
		}
	}
}
