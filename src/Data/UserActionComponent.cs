/*
 * Base for user actions such as removal and upgrade. It holds a required time in seconds and the
 * names of the structures the action needs.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Obbenor.Game.Core;

namespace Obbenor.Game.Data
{
    public class UserActionComponent : StaticDataComponent
    {
        public int RequiredTimeSeconds;
        public List<string> RequiredStructureNames;

        public UserActionComponent()
        {
            // Created here so an action with no requirements has an empty list, not null.
            this.RequiredStructureNames = new List<string>();
        }
    }
}
