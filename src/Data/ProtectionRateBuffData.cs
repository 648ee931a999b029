namespace Obbenor.Game.Data
{
	public class ProtectionRateBuffData : BuffEffectData
	{
		/// <summary>
		/// The buff key that activates this effect.
		/// </summary>
		public const string BuffName = "antiLootingActive";

		/// <summary>
		/// The extra percentage that items are protected from looting, given this buff effect is active.
		/// </summary>
		public float ProtectionEffectRatePct;
	}
}
