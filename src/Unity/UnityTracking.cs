/*
 * Forwards tracking events to the tracking listener, and damage values to Google Analytics as
 * well. Any exception is caught and logged, so a reporting failure never reaches the caller.
 */
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using System;

namespace Obbenor.Game.Unity
{
    public class UnityTracking : ITrackingReporter
    {
        private static Context context => MainContext.Instance;

        private ILoggerHandler logger => context.GetInstance<ILoggerHandler>(true);

        public void SumDamageValue(WorldObject unit, float damage)
        {
            try
            {
                // If this first reporter throws, the Google Analytics call is skipped for that
                // damage value.
                TrackingEventListener.Instance.SumDamageValue(unit, damage);
                GoogleAnalyticsManager.Instance.SumDamageValue(unit, damage);
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }

        public void PushForPeopleManagementStatus(UserDataModel userDataModel, string status, RefugeeData refugeeData)
        {
            try
            {
                TrackingEventListener.Instance.PushForPeopleManagementStatus(userDataModel, status, refugeeData);
            }
            catch (Exception e)
            {
                logger.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
    }
}
