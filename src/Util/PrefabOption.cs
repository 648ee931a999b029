/*
 * Applies a per-prefab setting through the abstract PrefabOption.ApplyOption hook; the one shown
 * turns the prefab's Animator on or off according to the world's simulation mode.
 */
using UnityEngine;
using Obbenor.Game.IOC;
using Obbenor.Game.World;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.Util
{
	public class HomeCombatRootAnimatorToggleOption : PrefabOption
	{
		private static Context context { get { return MainContext.Instance; } }
		private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }

		public bool enabledAtHome;
		public bool enabledInCombat;

		public override void ApplyOption()
		{
			var animator = GetComponent<Animator>();

			// Prefabs without an Animator are left unchanged.
			if (animator == null)
			{
				return;
			}

			// Combat uses enabledInCombat, Home and Visit share enabledAtHome, and any other mode
			// leaves the Animator as it is.
			if (worldEngine.Mode == WorldEngine.SimMode.Combat)
			{
				animator.enabled = enabledInCombat;
			}
			else if (worldEngine.Mode == WorldEngine.SimMode.Home || worldEngine.Mode == WorldEngine.SimMode.Visit)
			{
				animator.enabled = enabledAtHome;
			}
		}
	}

	public abstract class PrefabOption : MonoBehaviour 
	{
		public abstract void ApplyOption();
	}
}
