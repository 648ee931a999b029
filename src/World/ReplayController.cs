/*
 * Replays a recorded list of combat input events against the world engine, one simulation step at
 * a time. ProcessInputs consumes events from the front of the list while their Step equals the
 * current step. HandleCombatInput turns each event into the matching world engine or zombie
 * manager call, and actions without a case there are ignored.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.World;

namespace Obbenor.Game.World
{
  public class ReplayController
  {
    private WorldEngine worldEngine;
    private List<CombatInputEvent> replayInputs;

    /// <summary>
    /// Index of the next event not yet replayed; it only moves forward.
    /// </summary>
    private int inputIndex;

    private Context context
    {
      get
      {
        return this.worldEngine.Context;
      }
    }

    private ILoggerHandler logger
    {
      get
      {
        return this.context.GetInstance<ILoggerHandler>(true);
      }
    }

    public ReplayController(WorldEngine worldEngine, List<CombatInputEvent> replayInputs)
    {
      this.worldEngine = worldEngine;
      this.replayInputs = replayInputs;
      this.inputIndex = 0;
    }

    /// <summary>
    /// The list must be ordered by Step, and this must be called for each step in increasing order.
    /// An event whose step is never passed here blocks every later event, and a step with no events
    /// does nothing.
    /// </summary>
    public void ProcessInputs(int step)
    {
      while (this.inputIndex < this.replayInputs.Count && this.replayInputs[this.inputIndex].Step == step)
      {
        HandleCombatInput(this.replayInputs[this.inputIndex]);
        this.inputIndex++;
      }
    }

    private void HandleCombatInput(CombatInputEvent inputEvent)
    {
      // The event's Z coordinate becomes the y component of the position.
      Vec2 position = new Vec2(inputEvent.EventPositionX, inputEvent.EventPositionZ);
      switch (inputEvent.EventAction)
      {
        case CombatInputEvent.InputAction.CargoTruckRush:
        {
          this.worldEngine.ZombieManager.ExecuteSpawnZombieTruck(inputEvent.Argument, position);
          break;
        }
        case CombatInputEvent.InputAction.MovingWarTruck:
        {
          this.worldEngine.MoveWarTruckToLocation(position);
          break;
        }
        case CombatInputEvent.InputAction.WarTruckAction:
        {
          this.worldEngine.DoWarTruckAbility(inputEvent.Argument, position);
          break;
        }
        case CombatInputEvent.InputAction.EndCombat:
        {
          // The state is already Finished while EndCombat runs.
          this.worldEngine.GameState = WorldEngine.EngineState.Finished;
          this.worldEngine.EndCombat();
          break;
        }
        case CombatInputEvent.InputAction.WarTruckSubAction:
        {
          this.worldEngine.DoWarTruckSubAbility(inputEvent.Argument, inputEvent.ActionState);
          break;
        }
        case CombatInputEvent.InputAction.SkillAction:
        {
          this.worldEngine.ZombieManager.UseSkillOfCargoTruck(inputEvent.Argument);
          break;
        }
      }
    }
  }
}
