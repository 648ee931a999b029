/*
 * Tracks wandering zombies on the home site, spawns them, and turns a tap on one into a currency
 * reward. The saved zombie list is spawned once, on the first frame where the world's spawn
 * manager exists. Zombies that arrive through the user site manager are spawned on the fly from
 * then on. Every spawn callback adds the pawn to a shared list. That list resolves taps to pawns
 * and is the only record of which objects count as site zombies.
 */
using System.Collections.Generic;

using UnityEngine;
using Obbenor.Game.UI;
using Obbenor.Game.Data;
using Obbenor.Game.World;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Subscribes to zombie arrivals in Start and unsubscribes in OnDestroy, so the handler lives
    /// only as long as this component.
    /// </summary>
    public class HomeSiteZombieManager : IOC.UnitySingleton
    {
        /// <summary>
        /// Minimum distance outside the town used for every spawn position.
        /// </summary>
        private const float MinSpawnDistFromTown = 3f;

        /// <summary>
        /// Prefab for the floating reward text and the collecting effect shown when a zombie is
        /// killed.
        /// </summary>
        public GameObject RewardMessagePrefab;

        /// <summary>
        /// Filled only by OnZombieSpawned and emptied one entry at a time by KillZombie.
        /// </summary>
        List<WorldObject> zombieObjects;
        /// <summary>
        /// Set on the first Update where the spawn manager exists. It also gates OnZombieArrived,
        /// so the saved zombies spawn before any new ones.
        /// </summary>
        bool initialZombiesSpawned = false;

        #region Wiring

        /// <summary>
        /// Wiring properties resolve their services from the main context on every access.
        /// </summary>
        static IOC.Context context
        {
            get
            {
                return IOC.MainContext.Instance;
            }
        }

        IStaticDataModel staticData
        {
            get
            {
                return context.GetInstance<IStaticDataModel>();
            }
        }

        UserSiteManager userSiteManager
        {
            get
            {
                return context.GetInstance<UserSiteManager>();
            }
        }
        SimulationManager simulationManager
        {
            get
            {
                return context.GetInstance<SimulationManager>();
            }
        }

        World.WorldEngine worldEngine
        {
            get
            {
                return context.GetInstance<World.WorldEngine>();
            }
        }

        ILoggerHandler logger
        {
            get
            {
                return context.GetInstance<ILoggerHandler>();
            }
        }

        UserDataModel userDataModel
        {
            get
            {
                return context.GetInstance<UserDataManager>().GetLocalUserData();
            }
        }

        BootstrapManager bootstrapManager
        {
            get
            {
                return context.GetInstance<BootstrapManager>();
            }
        }

        HomeSiteAudioManager homeSiteAudioManager
        {
            get
            {
                return context.GetInstance<HomeSiteAudioManager>();
            }
        }

        HomeSiteUiManager homeSiteUiManager
        {
            get
            {
                return context.GetInstance<HomeSiteUiManager>();
            }
        }

        HomeSiteManager homeSiteManager
        {
            get
            {
                return context.GetInstance<HomeSiteManager>();
            }
        }
        #endregion
        /// <summary>
        /// The list is created here, so the lookup methods below expect Start to have run.
        /// </summary>
        public void Start()
        {
            userSiteManager.OnZombieArrived += OnZombieArrived;

            zombieObjects = new List<WorldObject>();
        }

        /// <summary>
        /// Defers the initial spawn until the world's spawn manager exists.
        /// </summary>
        public void Update()
        {
            if (!initialZombiesSpawned && worldEngine.SpawnManager != null)
            {
                initialZombiesSpawned = true;
                SpawnInitialZombies();
            }
        }

        /// <summary>
        /// Matches by comparing each tracked zombie's physical game object with the given object.
        /// </summary>
        public bool IsHomeSiteZombie(GameObject homeSiteObject)
        {
            for (int i = 0; i < zombieObjects.Count; i++)
            {
                if (simulationManager.GetPhysicalObjectForWorldObject(zombieObjects[i]).gameObject == homeSiteObject)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by reference against the tracked world objects.
        /// </summary>
        public bool IsHomeSiteZombie(WorldObject worldObject)
        {
            for (int i = 0; i < zombieObjects.Count; i++)
            {
                if (zombieObjects[i] == worldObject)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the tapped zombie, zeroes its health and stops tracking it, then claims its reward
        /// from the user site. A positive reward plays an effect and sound, shows the amount, and
        /// flies an icon to the resource bar. Tracking events are sent whatever the amount.
        /// </summary>
        public void KillZombie(GameObject zombiePhysicalPawn)
        {
            WorldObject zombiePawn = null;
            PhysicalObject physicalObject = null;
            // The loop does not stop at a match, so if several entries map to the same object the
            // last one wins.
            for (int i = 0; i < zombieObjects.Count; i++)
            {
                if (simulationManager.GetPhysicalObjectForWorldObject(zombieObjects[i]).gameObject == zombiePhysicalPawn)
                {
                    zombiePawn = zombieObjects[i];
                    physicalObject = simulationManager.GetPhysicalObjectForWorldObject(zombieObjects[i]);
                }
            }

            // An object that is not tracked only logs an error; nothing is killed or rewarded.
            if (zombiePawn == null || physicalObject == null)
            {
                logger.LogError("Zombie pawn or physical object not found");
                return;
            }
            zombiePawn.Health = 0;
            zombieObjects.Remove(zombiePawn);
            // The reward is looked up by the zombie's name.
            CurrencyAmount reward = this.userSiteManager.KillSiteZombie(zombiePawn.Name);

            // Effect, sound, popup and collecting animation are skipped for a zero reward.
            if (reward.Amount > 0)
            {
                Effects effect = Effects.None;
                if (reward.Currency == Currency.Diamond)
                {
                    effect = Effects.RewardDiamond;
                }
                else if (reward.Currency == Currency.Gas)
                {
                    effect = Effects.RewardGas;
                }
                else if (reward.Currency == Currency.Supply)
                {
                    effect = Effects.RewardSupplyBox;
                }

                physicalObject.PlayEffect(effect);
                this.homeSiteAudioManager.PlayCollectingSound(reward.Currency);
                // The popup spawns at the tapped pawn's position, using the prefab's own rotation.
                GameObject rewardMessage = MonoBehaviour.Instantiate(RewardMessagePrefab, zombiePhysicalPawn.transform.position, RewardMessagePrefab.transform.rotation);
                PopupTextUI popupText = rewardMessage.GetComponent<PopupTextUI>();
                // The "n0" format prints the amount with group separators and no decimals, such as
                // 1234 as "1,234" under an English culture.
                popupText.Initialize(reward.Amount.ToString("n0"));

                // Passes a particle count of one for both count arguments, with angles 0 and 90,
                // before the effect starts.
                int numParticle = 1;
                float randomAngle1 = 90f;
                float randomAngle2 = 0f;
                CollectingEffectManager collectingEffect = rewardMessage.GetComponent<CollectingEffectManager>();
                collectingEffect.ResetProperty(numParticle, numParticle, randomAngle2, randomAngle1);
                collectingEffect.SetUICamera(homeSiteManager.UICamera);
                collectingEffect.SetToResourceIcon(reward.Currency);
                // The effect travels to the resource bar for this currency, and the callback runs
                // when it arrives.
                collectingEffect.StartEffect(
                    this.homeSiteUiManager.GetResourceBarUI(reward.Currency),
                    (collectingTime) =>
                    {
                        // The displayed resource amount rises only when the effect arrives, using
                        // the collecting time it reports.
                        this.homeSiteAudioManager.PlayIncreaseResourcesSound(reward.Currency);
                        this.homeSiteUiManager.ChangeResourceAmount(reward.Currency, reward.Amount, collectingTime);
                    }
                );
            }

            this.homeSiteAudioManager.PlaySoundEffect(AudioDataType.Tap_Zombie, SceneAudioManager.SoundGroups.Default);

            // Both analytics pushes use the source "Town" and run even when the amount is zero.
            TrackingEventListener.Instance.PushForResourceStatus(this.userDataModel, reward.Currency, reward.Amount, "Town", true);

            GoogleAnalyticsManager.Instance.PushForResourceStatus(this.userDataModel, reward.Currency, reward.Amount, "Town", true);
        }

        /// <summary>
        /// Each saved entry carries a zombie type and a count. That many pawns of the type are
        /// spawned at random spots outside the town on the Defense team.
        /// </summary>
        void SpawnInitialZombies()
        {
            //spawn initial zombies
            for (int i = 0; i < userDataModel.ZombiesOnSite.Count; i++)
            {
                // The inner loop repeats the spawn Count times for the entry.
                for (int j = 0; j < userDataModel.ZombiesOnSite[i].Count; j++)
                {
                    worldEngine.SpawnManager.SpawnPawn(
                        userDataModel.ZombiesOnSite[i].ZombieType,
                        null,
                        worldEngine.GetRandomPositionOutsideTown(MinSpawnDistFromTown),
                        WorldObject.GameTeam.Defense,
                        OnZombieSpawned,
                        string.Empty
                    );
                }
            }
        }

        /// <summary>
        /// Arrivals before the initial spawn are not spawned by this handler.
        /// </summary>
        void OnZombieArrived(string zombieType)
        {
            if (initialZombiesSpawned)
            {
                worldEngine.SpawnManager.SpawnPawn(
                        zombieType,
                        null,
                        worldEngine.GetRandomPositionOutsideTown(MinSpawnDistFromTown),
                        WorldObject.GameTeam.Defense,
                        OnZombieSpawned,
                        string.Empty
                    );
            }
        }

        /// <summary>
        /// Spawn callback shared by the initial spawns and the arrival spawns.
        /// </summary>
        void OnZombieSpawned(WorldObject spawnedZombie)
        {
            zombieObjects.Add(spawnedZombie);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Removes the handler added in Start, so the user site manager no longer calls into a
            // destroyed component.
            userSiteManager.OnZombieArrived -= OnZombieArrived;
        }
    }
}
