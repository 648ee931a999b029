namespace Obbenor.Game.Core
{
    /// <summary>
    /// Why a payment did not go through, passed to the payment's fail callback.
    /// </summary>
    public enum PaymentErrorType
    {
        RequireDataSetting,
        FailCheckProcess,
        InsufficientResourcesAndUserCanceled,
        CostOverMaxStorage
    }
}
