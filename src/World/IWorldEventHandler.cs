using Obbenor.Game.AI;

namespace Obbenor.Game.World
{
    /// <summary>
    /// Receives the world's changes outside combat presentation: objects added and removed,
    /// builder tools, refugees and the ice cream truck.
    /// </summary>
    public interface IWorldEventHandler
    {
        void OnNewWorldObject(WorldObject newWorldObject);
        void OnWorldObjectRemoved(WorldObject removedWorldObject, bool keepPhysicalObject = false);
        void OnAddStructureFailed(string invalidObjectId);
        void SetBuilderTool(Pawn pawn, BuilderBehaviour.ToolType tool);
        void OnRefugeeEnterQuarantineStation();
        void OnAcceptRefugee(string stationId);
        void OnIcecreamTruckArrivedAtPoint(string truckId, bool enterSiteAction, bool goingToInsideExit);
        void OnStartWaiting(Pawn pawn);
        void OnAbandon(Structure structure, Pawn occupant);
    }
}
