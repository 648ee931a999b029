/*
 * Supplies the Unity-side dependency context as a lazily created singleton. Its binding table maps
 * each requested type to the type to create: most classes map to themselves, and a few interfaces
 * map to Unity implementations. RunBootstrap first asks the main context to bootstrap. Then, only
 * once per instance, it hands this context to the world engine and starts the bootstrap manager
 * with the task manager. Clear drops the cached instance, so the next read of Instance builds a
 * new one.
 */
using Obbenor.Game.Assets;
using Obbenor.Game.Core;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System;
using System.Collections.Generic;

namespace Obbenor.Game.IOC
{
	public class UnityContext : SubContext
	{
		/// <summary>
		/// Stays true after the first creation until Clear resets it. While it is true and instance
		/// is null, Instance logs an error and returns null instead of building again.
		/// </summary>
		private static bool creatingContext = false;
		private static Context instance;

		/// <summary>
		/// The flag belongs to each instance, so a context created after Clear runs its own
		/// bootstrap again.
		/// </summary>
		private bool hasBootstrapRun; // Used to ensure bootstrap is only run once

		public UnityContext()
		{
		}

		public static Context Instance
		{
			get
			{
				if (instance == null)
				{
					if (creatingContext) // Used to detect unwanted recursion caused by knock-on calls to Instance while creating instance
					{
						Context.DefaultLogger.LogError("UnityContext referenced during context creation");
						return null;
					}

					// The flag is raised before the constructor runs because instance is assigned
					// only after the constructor returns. A nested read of Instance during
					// construction would otherwise see null and start another construction,
					// recursing without end.
					creatingContext = true;
					instance = new UnityContext();
				}

				return instance;
			}
			private set { instance = value; }
		}

		protected override void InitializeBindings()
		{
			// The table is rebuilt from scratch on each call. Dictionary.Add throws on a duplicate
			// key, so each requested type may appear only once.
			typeBindings = new Dictionary<Type, Type>();

			typeBindings.Add(typeof(IWorldEventHandler), typeof(UnityWorldEventHandler));
			typeBindings.Add(typeof(ICombatEventHandler), typeof(UnityCombatEventHandler));

			// Concrete classes bound to themselves, so a request for one of them creates that same
			// class.
			typeBindings.Add(typeof(CombatModel), typeof(CombatModel));
			typeBindings.Add(typeof(MissionManager), typeof(MissionManager));
			typeBindings.Add(typeof(BootstrapManager), typeof(BootstrapManager));
			typeBindings.Add(typeof(Network.NetworkManager), typeof(Network.NetworkManager));
			typeBindings.Add(typeof(CampaignManager), typeof(CampaignManager));
			typeBindings.Add(typeof(PvpManager), typeof(PvpManager));
			typeBindings.Add(typeof(AudioManager), typeof(AudioManager));
			typeBindings.Add(typeof(AchievementManager), typeof(AchievementManager));
			typeBindings.Add(typeof(SceneNavigationManager), typeof(SceneNavigationManager));
			typeBindings.Add(typeof(ApoRandom), typeof(ApoRandom));
			typeBindings.Add(typeof(AssetLoader), typeof(AssetLoader));
			typeBindings.Add(typeof(TaskManager), typeof(TaskManager));
			typeBindings.Add(typeof(PurchaseManager), typeof(PurchaseManager));
			typeBindings.Add(typeof(LocalizationManager), typeof(LocalizationManager));
			typeBindings.Add(typeof(AdvertisementManager), typeof(AdvertisementManager));

			typeBindings.Add(typeof(WorldEngine), typeof(WorldEngine));

			// Interface singleton requests
			typeBindings.Add(typeof(ITimeSource), typeof(UnityTimeSource));
			typeBindings.Add(typeof(ITrackingReporter), typeof(UnityTracking));
			typeBindings.Add(typeof(IMaintenanceHandler), typeof(UnityMaintenanceHandler));
      typeBindings.Add(typeof(LeagueManager), typeof(LeagueManager));
      typeBindings.Add(typeof(GuideMissionManager), typeof(GuideMissionManager));
    }

	public override T GetInstanceFromOtherContext<T>()
		{
			return base.GetInstanceFromOtherContext<T>();
		}

		public override void RunBootstrap()
		{
			// The main context's bootstrap is requested on every call, before the once-only guard,
			// so repeated calls still reach it.
			MainContext.Instance.RunBootstrap();

			if (hasBootstrapRun)
			{
				return;
			}

			hasBootstrapRun = true;

			GetInstance<WorldEngine>(true).SetContext(this); // This needs to be initialized with the context after creation
			BootstrapManager bootstrapManager = GetInstance<BootstrapManager>(true);

			// The task manager is taken from this same context and handed to the bootstrap manager
			// when the bootstrap starts.
			bootstrapManager.StartBootstrap(GetInstance<TaskManager>(true));
		}

		public override void Clear()
		{
			// Only the static state is reset. The old object keeps its own hasBootstrapRun, and
			// the next instance starts with bootstrap not yet run.
			instance = null;
			creatingContext = false;
		}
	}
}
