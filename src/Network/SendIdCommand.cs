/*
 * Checks whether a Facebook or Game Center user id is already mapped to a player. The constructor
 * turns the service type into its short code and sends it with the id. HandleResponse then passes
 * the server's result code to the callback as a Result.
 */
using System;
using UnityEngine;

namespace Obbenor.Game.Network
{
    public class SendIdCommand: ServerCommand<SendIdCommand.Payload, CommandResponse>
    {
        public enum Result
        {
            Success = 0,                       // 会員の作成完了
            FoundOldPlayer,                    // IDをもとに既存プレイヤーのものと判定された
            CreateUser                         // IDをもとにUser created, ユーザー作成
        }

        /// <summary>
        /// The enum order must match serviceIds: Facebook (0) maps to "fb" and GameCenter (1) to
        /// "gc". Adding a member without a matching array entry throws IndexOutOfRangeException.
        /// </summary>
        public enum ServiceIdType
        {
            Facebook,
            GameCenter
        }

        private const string CommandUrl = "/user/check_mapping/1";
        private static string[] serviceIds = { "fb", "gc" };
        Action<Result> responseCallback;

        public SendIdCommand(string userId, ServiceIdType serviceType, Action<Result> responseCallback)
        {
            commandUrl = CommandUrl;
            this.responseCallback = responseCallback;
            payload = new Payload(networkManager, serviceIds[(int)serviceType], userId);
        }

        protected override void HandleResponse(CommandResponse response)
        {
            // Nothing is reported when the response is null. The int code is cast directly, so a
            // code outside 0 to 2 reaches the callback as an unnamed Result value.
            if (responseCallback != null && response != null)
                responseCallback((Result)response.Result);
        }


        public static string GetServideId(ServiceIdType serviceType)
        {
            return serviceIds[(int)serviceType];
        }

        public class Payload: SessionCommandPayload
        {
            public string Type;
            public string MappingId;

            public Payload(NetworkManager networkManager, string type, string mappingId): base(networkManager)
            {
                Type = type;
                MappingId = mappingId;
            }
        }
    }
}
