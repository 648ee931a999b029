using System.Collections.Generic;

namespace Obbenor.Game.Data
{
    /// <summary>
    /// The static data components, looked up by type and by entity name.
    /// </summary>
    public interface IStaticDataModel
    {
        void LoadData();
        List<T> GetAllDataComponents<T>() where T : StaticDataComponent;
        List<T> GetDataComponents<T>(string entityName) where T : StaticDataComponent;
        T GetFirstDataComponent<T>(string entityName, bool errorOnFail = false) where T : StaticDataComponent;
    }
}
