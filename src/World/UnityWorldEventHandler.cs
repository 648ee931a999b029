/*
 * Turns world simulation events into presentation work: simulation manager updates, builder tools,
 * animations, effects, sound and home-site advertisement state. Dependencies are looked up from
 * the main context on every property access rather than stored. Most handlers catch and log any
 * exception, so a failure here does not propagate into the code that raised the event.
 * OnIcecreamTruckArrivedAtPoint and OnAbandon do no such catching.
 */
using Obbenor.Game.AI;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using System;
using UnityEngine;

namespace Obbenor.Game.World
{
    public class UnityWorldEventHandler : IWorldEventHandler, ISingleton
    {
        private const string StartWaitingTrigger = "Wait";

        private static Context context => MainContext.Instance;

        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);

        private SimulationManager simManager => context.GetInstance<SimulationManager>(true);

        private HomePrefabModel homePrefabModel => context.GetInstance<HomePrefabModel>(true);

        private HomeSiteManager homeSiteManager => context.GetInstance<HomeSiteManager>(true);

        private HomeSiteAudioManager homeSiteAudioManager => context.GetInstance<HomeSiteAudioManager>(true);

        private AudioManager audioManager => context.GetInstance<AudioManager>(true);

        private WorldEngine worldEngine => context.GetInstance<WorldEngine>(true);

        private LocalizationManager localizationManager => context.GetInstance<LocalizationManager>(true);

        /// <summary>
        /// Resolved through the home site manager each time it is used.
        /// </summary>
        private HomeSiteAdvertisementHandler homeSiteAdvertisementHandler => homeSiteManager.HomeSiteAdvertisementHandler;

        public void OnNewWorldObject(WorldObject newWorldObject)
        {
            try
            {
                simManager.OnNewWorldObject(newWorldObject);
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// keepPhysicalObject is passed through unchanged, so the simulation manager decides what
        /// happens to the physical object.
        /// </summary>
        public void OnWorldObjectRemoved(WorldObject removedWorldObject, bool keepPhysicalObject)
        {
            try
            {
                simManager.OnWorldObjectRemoved(removedWorldObject, keepPhysicalObject);
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public void OnAddStructureFailed(string invalidObjectId)
        {
            try
            {
                // A failed add is reported to the simulation manager as an attempted creation,
                // with the invalid object's id.
                simManager.OnCreateStructureAttempted(invalidObjectId);
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public void SetBuilderTool(Pawn pawn, BuilderBehaviour.ToolType tool)
        {
            try
            {
                PhysicalObject physicalObject = simManager.GetPhysicalObjectForWorldObject(pawn);
                // A pawn without a physical object is skipped silently.
                if (physicalObject != null)
                {
                    physicalObject.SetBuilderTool(tool);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public void OnRefugeeEnterQuarantineStation()
        {
            try
            {
                // Plays the arrival sound in the default sound group and needs no world object.
                homeSiteAudioManager.PlaySoundEffect(AudioDataType.Refugee_Arrived, SceneAudioManager.SoundGroups.Default);
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public void OnAcceptRefugee(string stationId)
        {
            try
            {
                // An unknown station id ends the handler with no effect.
                WorldObject worldObject = worldEngine.GetWorldObjectFromId(stationId);
                if (worldObject == null)
                {
                    return;
                }
                PhysicalObject physicalObject = simManager.GetPhysicalObjectForWorldObject(worldObject);
                physicalObject.PlayEffect(Effects.QuarantineStationWelcome);
            }
            catch(Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public void OnIcecreamTruckArrivedAtPoint(string truckId, bool enterSiteAction, bool goingToInsideExit)
        {
            // There are three cases. Leaving toward the inside exit sets ExistingSite, plays the
            // tune keyed by truck id and fades the music. Entering marks arrival. Leaving toward
            // any other point changes nothing.
            if (!enterSiteAction && goingToInsideExit)
            {
                homeSiteAdvertisementHandler.ExistingSite = true;
                audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.IceCreamTruckTune, truckId, false, false);
                homeSiteAdvertisementHandler.FadeIceCreamTruckMusic();
            }
            else if (enterSiteAction)
            {
                homeSiteAdvertisementHandler.EnteringSite = false;
                homeSiteAdvertisementHandler.ArrivedInSite = true;
            }
        }

        public void OnStartWaiting(Pawn pawn)
        {
            try
            {
                PhysicalObject physicalObject = simManager.GetPhysicalObjectForWorldObject(pawn);
                if (physicalObject != null)
                {
                    // Fires the Wait animation trigger on the pawn's physical object, if it has
                    // one.
                    physicalObject.PlayAnimation(StartWaitingTrigger, 0);
                }
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public void OnAbandon(Structure structure, Pawn occupant)
        {
            // Abandonment reaches the guide mission controller only in home mode. The check uses
            // the simulation manager's mode, not the world engine's.
            if (simManager.Mode == SimulationManager.SimMode.Home)
            {
                homeSiteManager.GuideMissionCotroller.OnRefugeeAbadoned(structure, occupant);
            }
        }
    }
}
