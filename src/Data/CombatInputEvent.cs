/*
 * One recorded player input during combat, tagged with its simulation step and action kind, with a
 * 2D position kept as two plain floats so it serializes without the Vec2 type.
 */
using Obbenor.Game.World;

namespace Obbenor.Game.Data
{
    public class CombatInputEvent
    {
        public enum InputAction
        {
            CargoTruckRush,
            MovingWarTruck,
            WarTruckAction,
            EndCombat,
            WarTruckSubAction,
            SkillAction
        }

        public int Step;
        public InputAction EventAction;
        public string Argument;
        public bool ActionState;
        public float EventPositionX;
        public float EventPositionZ;

        /// <summary>
        /// The Vec2's y component is stored as EventPositionZ, placing the 2D position on the
        /// ground plane; Argument defaults to an empty string.
        /// </summary>
        public CombatInputEvent(int step, InputAction action, Vec2 position, string argument = "", bool actionState = false)
        {
            this.Step = step;
            this.EventAction = action;
            this.Argument = argument;
            this.EventPositionX = position.x;
            this.EventPositionZ = position.y;
            this.ActionState = actionState;
        }

        /// <summary>
        /// Rebuilds the Vec2 from the stored X and Z, reversing the constructor's mapping.
        /// </summary>
        public Vec2 GetEventPosition()
        {
            return new Vec2(this.EventPositionX, this.EventPositionZ);
        }
    }
}
