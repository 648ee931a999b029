/*
 * Pairs a Unity object with a path and type describing it; JSON skips the object, and just before
 * serialization the path and type are refreshed from the object through the static PathFetcher
 * hook when both are set.
 */
using System;
using Newtonsoft.Json;
using Object = UnityEngine.Object;

namespace Obbenor.Game.Assets
{
	[Serializable]
	public class AssetLink
	{
		public delegate Object AssetFetcherDelegate(string assetPath, Type assetType);
		public delegate string AssetPathFetcherDelegate(Object asset);
		
		public static AssetPathFetcherDelegate PathFetcher;
		public static AssetFetcherDelegate AssetFetcher;
		
		[JsonIgnore]
		public Object Asset;
		
		[UnityEngine.HideInInspector]
		public string AssetPath;
		[UnityEngine.HideInInspector]
		public Type AssetType;
		
		public AssetLink()
		{
		}
		
		public bool IsNull()
		{
			// Counts as null only when it has neither an object nor a path.
			return Asset == null && String.IsNullOrEmpty(AssetPath);
		}
		
	    [System.Runtime.Serialization.OnSerializing]
		internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
		{
			if (Asset != null && PathFetcher != null)
			{
				AssetPath = PathFetcher(Asset);
				AssetType = Asset.GetType();
			}
		}
	}
}
