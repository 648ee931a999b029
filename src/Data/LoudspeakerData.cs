namespace Obbenor.Game.Data
{
	/// <summary>
	/// Loudspeaker waves start at InitialRadius, grow by IncreasedRadius up to RadiusMax, and
	/// repeat every IntervalTime.
	/// </summary>
	public class LoudspeakerData : StaticDataComponent
	{
		public float TriggerArea = 0f;     // radius (meter)
		public float RadiusMax = 0f;       // radius (meter)
		public float Walkspeed = 0f;	   // speed

		public float IncreasedRadius = 0f; // increased radius (meter)
		public float IntervalTime = 0f;	   // Interval time (sec) (how long until next wave is triggered)
		public float InitialRadius = 0f;   // If a wave is triggered, starting to expand at start time
	}
}
