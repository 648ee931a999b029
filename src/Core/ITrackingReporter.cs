/*
 * Tracking hooks: summing a unit's damage, and pushing a user's people-management status with
 * refugee data.
 */
using Obbenor.Game.Data;
using Obbenor.Game.World;

namespace Obbenor.Game.Core
{
    public interface ITrackingReporter
    {
        void SumDamageValue(WorldObject unit, float damage);
        void PushForPeopleManagementStatus(UserDataModel userDataModel, string status, RefugeeData refugeeData);
    }
}
