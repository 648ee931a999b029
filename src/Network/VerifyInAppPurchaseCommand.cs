/*
 * Sends an in-app purchase receipt to the server for verification, with the store fixed to "IOS",
 * and runs a callback only when the server reports success.
 */
using System;

namespace Obbenor.Game.Network
{
    public class VerifyInAppPurchaseCommand : ServerCommand<VerifyInAppPurchaseCommand.Payload, CommandResponse>
    {
        public enum Result
        {
            Fail = -1,
            Success = 0,
        }
        const string CommandUrl = "/paid_products/iap/verify/1";
        Action onResponseCallback;

        public VerifyInAppPurchaseCommand(string itemName, string receipt, Action callback)
        {
            // The item name is logged when the command object is built.
            logger.Log("Sending verify command for " + itemName);
            commandUrl = CommandUrl;
            onResponseCallback = callback;
            payload = new Payload(networkManager, "IOS", itemName, receipt);
        }

        protected override void HandleResponse(CommandResponse response)
        {
            if (onResponseCallback == null)
                return;

            // Failure codes produce no callback, so the caller gets no signal when a receipt is
            // rejected.
            if (response.Result == (int)Result.Success)
            {
                onResponseCallback();
            }
        }

        public class Payload: SessionCommandPayload
        {
            public string Store;
            public string EntityName;
            public string Receipt;

            public Payload(NetworkManager networkManager, string store, string entityName, string receipt): base(networkManager)
            {
                Store = store;
                EntityName = entityName;
                Receipt = receipt;
            }
        }
    }
}
