/*
 * Reports progress on one guide mission, sending its id and two increase values with the session
 * data.
 */
namespace Obbenor.Game.Network
{
    public class UpdateGuideMissionProgress : ServerCommand<UpdateGuideMissionProgress.Payload, CommandResponse>
    {
        private const string CommandUrl = "/guide_mission/update_guide_mission_progress/1";

        public UpdateGuideMissionProgress(int id, int increasedDependency, int increasedCondition)
        {
            commandUrl = CommandUrl;
            payload = new Payload(networkManager, id, increasedDependency, increasedCondition);
        }

        public class Payload : SessionCommandPayload
        {
            public int Id;
            public int DependencyValue;
            public int ConditionValue;

            /// <summary>
            /// The increase arguments are stored under DependencyValue and ConditionValue. For
            /// example, (7, 1, 2) sends Id 7, DependencyValue 1 and ConditionValue 2, with no
            /// summing done here.
            /// </summary>
            public Payload(NetworkManager networkManager, int id, int increasedDependency, int increasedCondition)
                : base(networkManager)
            {
                Id = id;
                DependencyValue = increasedDependency;
                ConditionValue = increasedCondition;
            }
        }
    }
}
