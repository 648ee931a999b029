namespace Obbenor.Game.Data
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// listr of <see cref="NewsItemData"/> to display on a news scroll
    /// </summary>
    public class CurrentNewsData : StaticDataComponent
    {
        public List<NewsItemData> NewsItems;
    }
}
