namespace Obbenor.Game.IOC
{
    /// <summary>
    /// Marks a type bound in a context as shared: the context makes one instance of it and returns
    /// that instance on every GetInstance.
    /// </summary>
    public interface ISingleton
    {
    }
}
