/*
 * A defense-team structure built from a name, an id and a tag list, without the usual world-object
 * static data. A non-empty id registers it with the world engine as a named object. Only
 * assignment data is read: when present, it sets the category and the slot count for that id;
 * otherwise both are left unchanged.
 */
using System.Collections.Generic;
using Obbenor.Game.Data;
using Obbenor.Game.Core;

namespace Obbenor.Game.World
{
    public class DummyStructure : Structure
    {
        public DummyStructure(WorldEngine worldEngine, Vec2 position, string structureName, string id, StructureTag[] tags) 
            : base(worldEngine, position, structureName, GameTeam.Defense, id, null)
        {
            Tags = new List<StructureTag>(tags);

            if(!string.IsNullOrEmpty(id)) {
                worldEngine.RegisterNamedWorldObject(id, this);
            }
        }

        IOC.Context context => worldEngine.Context;
        IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
        AssignmentManager assignmentManager => context.GetInstance<AssignmentManager>(true);

        /// <summary>
        /// Left empty, so no world-object static data is loaded for this structure.
        /// </summary>
        protected override void InitializeWorldObjectFromStaticData(string entityName, UserSpawnAttributes spawnAttributes) {}

        protected override void InitializeStructureFromStaticData(string structureName, string id, UserSpawnAttributes spawnAttributes) {
          AssignmentData assignmentData = staticData.GetFirstDataComponent<AssignmentData>(structureName, false);
          if (assignmentData != null) {
            Category = assignmentData.AssignmentCategory;
            SlotCount = assignmentManager.GetTotalSlotCount(worldEngine.SiteUserData, id);
          }
        }
    }
}
