/*
 * Pairs a trigger with the step the tutorial moves to.
 */
using System;

namespace Obbenor.Game.Tutorial
{
	[Serializable]
	public class TutorialProgression
	{
		public TutorialManager.TutorialTrigger Trigger;
		/// <summary>
		/// A null next step makes the sequence complete on this trigger.
		/// </summary>
		public TutorialStep NextStep;
	}
}
