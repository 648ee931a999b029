/*
 * Runs a toggleable war truck sub-ability built from its data. Execute acts only for
 * AutoCollecting: it switches the controller's automatic move toward zombies and sets the truck's
 * speed multiplier. Turning it off restores a multiplier of 1. Other types do nothing.
 */
using Obbenor.Game.AI;
using Obbenor.Game.Data;

namespace Obbenor.Game.World
{
    public class WarTruckSubAbility
    {
        private WorldEngine worldEngine;

        public WarTruckSubAbility(WorldEngine worldEngine, WarTruckSubAbilityData data)
        {
            this.worldEngine = worldEngine;
            AbilityType = data.AbilityType;

            // This multiplier is applied only while the sub-ability is on. Per
            // WarTruck.GetMoveSpeed, it also applies only when the truck is not being moved by
            // input.
            MovementSpeedMultiplier = data.TruckMovementSpeedRate;
        }

        private Obbenor.Game.IOC.Context context => worldEngine.Context;
        private Util.ILoggerHandler logger => context.GetInstance<Util.ILoggerHandler>(true);

        public float MovementSpeedMultiplier { get; private set; }
        public SubAbilityType AbilityType { get; private set; }

        public void Execute(bool toggleOn)
        {
            switch (AbilityType)
            {
                case SubAbilityType.AutoCollecting:
                    DoMakeWarTruckAutoCollect(toggleOn);
                    break;
            }

        }

        private void DoMakeWarTruckAutoCollect(bool toggleOn)
        {
            WarTruck warTruck = worldEngine.World.GetWarTruck();
            warTruck.WarTruckController.MoveToZombieAutomatically(toggleOn);
            if (toggleOn)
            {
                warTruck.SetTruckSpeedBonus(MovementSpeedMultiplier);
            }
            else
            {
                float normal = 1f;
                warTruck.SetTruckSpeedBonus(normal);
            }
        }
    }
}
