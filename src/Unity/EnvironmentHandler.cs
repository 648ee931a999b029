/*
 * Gives each scene one handler that, on Start, registers itself with the manager for the current
 * simulation mode and holds the scene objects that manager works with. In Home mode it also sets
 * up the highlighters on both wall constructions before asking the home site manager to refresh
 * them. In Combat mode, after registering, it asks the combat UI manager to show the cargo truck
 * indicators. ShowCargoTruckIndicators sizes the west and south indicators from wall health minus
 * truck damage, and HideCargoTruckIndicators turns them off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// All of our scenes essentially get a copy of this script allowing them to respond to initialization independantly.
	/// </summary>
	public class EnvironmentHandler : MonoBehaviour
	{
		///////////////////////////////////////////////////////////////////////////////////////
		// Inspector Propertes
		///////////////////////////////////////////////////////////////////////////////////////
		#region Inspector Properties

		public List<Transform> CargoTruckSpawnpoints = new List<Transform>();
		public GameObject WorldGrid;
		public GameObject InputListener;
		/// <summary>
		/// Holds the west and south scalers that ShowCargoTruckIndicators activates and resizes and
		/// HideCargoTruckIndicators deactivates; it must be assigned before either is called.
		/// </summary>
		public CargoTruckAttackIndicator CargoTruckIndicator;
		public GameObject OutsideHighlight;
		public GameObject InsideHighlight;
		/// <summary>
		/// Both wall constructions are optional, but when set, each must carry a
		/// BuildingHighlighter component, because Start calls GetComponent on it without a null
		/// check.
		/// </summary>
		public WallConstruction WestWallConstruction;
		public WallConstruction SouthWallConstruction;
		public Transform[] InsideEntrances;
		public Transform[] OutsideEntrances;
        #endregion Inspector Properties


        ///////////////////////////////////////////////////////////////////////////////////////
        // Class Variables & Accessors
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Vars & Accessors

        private static Obbenor.Game.IOC.Context context {
            // Resolved through MainContext.Instance on every access, and each manager property
            // below calls GetInstance again each time, so nothing is cached between calls.
            get { return Obbenor.Game.IOC.MainContext.Instance; }
        }

        private SimulationManager simulationManager {
            get { return context.GetInstance<SimulationManager>(true); }
        }

        private HomeSiteManager homeSiteManager {
            get { return context.GetInstance<HomeSiteManager>(true); }
        }

        private VisitSiteManager visitSiteManager {
            get { return context.GetInstance<VisitSiteManager>(true); }
        }

        private CombatUIManager combatUIManager {
            get { return context.GetInstance<CombatUIManager>(true); }
        }

        private Obbenor.Game.Tutorial.TutorialManager tutorialManager {
            get { return context.GetInstance<Obbenor.Game.Tutorial.TutorialManager>(true); }
        }

        private Obbenor.Game.World.WorldEngine worldEngine {
            get { return context.GetInstance<Obbenor.Game.World.WorldEngine>(true); }
        }

        private Obbenor.Game.Core.AssignmentBonusManager assignmentBonusManager {
            get { return context.GetInstance<Obbenor.Game.Core.AssignmentBonusManager>(true); }
        }

        #endregion Vars & Accessors

        ///////////////////////////////////////////////////////////////////////////////////////
        // Unity Life Cycle
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Unity

		protected void Start ()
		{
            // Only one branch runs; in any mode other than Home, Visit or Combat, the handler
            // registers with no manager.
            if (simulationManager.Mode == SimulationManager.SimMode.Home) {
                homeSiteManager.EnvironmentHandler = this;
                if (WestWallConstruction != null) {
                    WestWallConstruction.GetComponent<BuildingHighlighter>().Initialize(WestWallConstruction.gameObject);
                }
                if (SouthWallConstruction != null) {
                    SouthWallConstruction.GetComponent<BuildingHighlighter>().Initialize(SouthWallConstruction.gameObject);
                }
                // Runs after both highlighters have been initialized, so the refresh sees wall
                // objects that are already set up.
                homeSiteManager.UpdateWallConstructionObjects();
            }
            else if (simulationManager.Mode == SimulationManager.SimMode.Visit) {
                visitSiteManager.EnvironmentHandler = this;
            }
            else if (simulationManager.Mode == SimulationManager.SimMode.Combat) {
                combatUIManager.EnvironmentHandler = this;

                // This runs after the handler has been assigned to
                // combatUIManager.EnvironmentHandler.
                combatUIManager.ShowCargoTruckIndicators();
            }
		}

		#endregion Unity

        ///////////////////////////////////////////////////////////////////////////////////////
        // Public Interface
        ///////////////////////////////////////////////////////////////////////////////////////
        #region Public Interface

        public void ShowCargoTruckIndicators(Obbenor.Game.Data.IStaticDataModel staticData, string cargoTruckName, string cargoTruckId, float cargoTruckFollowThroughDistance) {
            // With no truck name or id, damage stays at float.MaxValue, so health minus damage
            // below is a huge negative value passed to the lookup.
            float cargoTruckDamage = float.MaxValue;
            if (!String.IsNullOrEmpty(cargoTruckName) && !String.IsNullOrEmpty(cargoTruckId)) {
                var truckData = staticData.GetFirstDataComponent<Obbenor.Game.Data.PawnData>(cargoTruckName);
                var weaponData = staticData.GetFirstDataComponent<Obbenor.Game.Data.WeaponData>(truckData.DefaultWeapon);
                // Damage is the truck's default weapon damage plus the assignment bonus for this
                // truck id; for example, a weapon damage of 120 with a bonus of 30 gives 150.
                cargoTruckDamage = weaponData.Damage + assignmentBonusManager.GetCargoTruckWallDamageIncrease(worldEngine.AttackerUserData, cargoTruckId);
            }

            // Determine the size of the indicators we need
            CargoTruckIndicator.gameObject.SetActive(true);
            CargoTruckIndicator.WestIndicatorScaler.gameObject.SetActive(true);
            var westWallName = worldEngine.SiteUserData.WestWallEnd.ObjectName;
            var westWallData = staticData.GetFirstDataComponent<Obbenor.Game.Data.StructureData>(westWallName);
            float westWallHealth = westWallData.Health;
            // The lookup key is the wall's remaining health after one hit; for example, a west
            // wall with health 500 hit for 150 looks up 350.
            Obbenor.Game.Data.CargoVersusWallData dataItem = Obbenor.Game.Util.DataUtil.GetCargoVsWallDataForValue(westWallHealth - cargoTruckDamage);
            // The indicator length is the follow-through distance minus the looked-up far
            // distance; for example, 20 minus 6 gives a size of 6 less than the full
            // follow-through.
            CargoTruckIndicator.WestIndicatorScaler.SetSize(cargoTruckFollowThroughDistance - dataItem.FarDistanceFromSpawnPoint);

            CargoTruckIndicator.SouthIndicatorScaler.gameObject.SetActive(true);
            var southWallName = worldEngine.SiteUserData.SouthWallEnd.ObjectName;
            var wallData = staticData.GetFirstDataComponent<Obbenor.Game.Data.StructureData>(southWallName);
            float wallHealth = wallData.Health;
            // The same lookup as for the west wall, reusing dataItem, keyed on the south wall's
            // health minus the same truck damage.
            dataItem = Obbenor.Game.Util.DataUtil.GetCargoVsWallDataForValue(wallHealth - cargoTruckDamage);
            CargoTruckIndicator.SouthIndicatorScaler.SetSize(cargoTruckFollowThroughDistance - dataItem.FarDistanceFromSpawnPoint);
        }

        /// <summary>
        /// The parent and both scalers are deactivated separately, matching the three objects that
        /// ShowCargoTruckIndicators activates.
        /// </summary>
        public void HideCargoTruckIndicators() {
            CargoTruckIndicator.gameObject.SetActive(false);
            CargoTruckIndicator.WestIndicatorScaler.gameObject.SetActive(false);
            CargoTruckIndicator.SouthIndicatorScaler.gameObject.SetActive(false);
        }
        #endregion Public Interface
    }
}
