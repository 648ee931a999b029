/*
 * Holds the user data model given to a new user, plus named checkpoints that each carry their own
 * user data.
 */
namespace Obbenor.Game.Data
{
    using Obbenor.Game.Data;
    using System.Collections.Generic;

    public class NewUserStartingData : StaticDataComponent
    {
        public UserDataModel StartingData;
        public List<CheckpointUserData> CheckpointData;
    }

    [System.Serializable]
    public class CheckpointUserData
    {
        public string CheckpointName;
        public UserDataModel UserData;
    }
}
