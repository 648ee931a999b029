namespace Obbenor.Game.Unity
{
    /// <summary>
    /// A step the loading scene runs in turn: started once, then polled until it reports finished.
    /// </summary>
    public interface ILoadingEvent
    {
        void StartEvent();
        bool IsEventFinish();
    }
}
