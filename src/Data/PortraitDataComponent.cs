/*
 * Links a constant name to a portrait asset.
 */
namespace Obbenor.Game.Data
{
	public class PortraitDataComponent : StaticDataComponent
	{
		public string ConstantName;
		public Obbenor.Game.Assets.AssetLink PortraitAsset;
	}

}
