/*
 * Defines the command for recovering a mission's scout. It holds the endpoint and a session
 * payload type that has a mission entity field.
 */
using System;
using UnityEngine;
using Obbenor.Game.UI;

namespace Obbenor.Game.Network
{
    public class RecoverMissionScoutCommand : ServerCommand<RecoverMissionScoutCommand.Payload, CommandResponse>
    {
        private const string CommandUrl = "/g4d/v1.0/mission/recover";
		
		public RecoverMissionScoutCommand(String missionEntity)
        {
            commandUrl = CommandUrl;
        }

        public class Payload : SessionCommandPayload
        {
			public String MissionEntity;
			
		    public Payload(NetworkManager networkManager) : base(networkManager) { }
		}

	}
}
