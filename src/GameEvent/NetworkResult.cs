namespace Obbenor.Game.GameEvent
{
    /// <summary>
    /// Result codes of server responses, compared with a response's int Result: 0 is success for
    /// every command; sign-in answers 0 for an existing player and 1 for a newly created one (as
    /// SignInPlayerCommand.Result.Success and Created).
    /// </summary>
    public static class NetworkResult
    {
        public const int SUCCESSFUL = 0;
        public const int SIGN_IN_SUCCESSFUL = 0;
        public const int SIGN_IN_FIRST_SUCCESSFUL = 1;
    }
}
