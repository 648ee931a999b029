namespace Obbenor.Game.Core
{
    using Obbenor.Game.Data;
    using Network;

    /// <summary>
    /// Item in the store.
    /// </summary>
    public class StoreItem
    {
        /// <summary>
        /// Building, CargoTruck, Shield, Person, HardCurrency.
        /// </summary>
        public enum StoreItemType
        {
            /// <summary>
            /// These values are stored as whole numbers, so putting a new member in the middle
            /// shifts the number of every member after it.
            /// </summary>
            Building,
            CargoTruck,
            Person,
            Shield,
            Resources,
            HardCurrency,
            Event,
            RefugeePack
        };

        /// <summary>
        /// Item type. This needs to be set right after item is created.
        /// </summary>
        public StoreItemType ItemType;

        /// <summary>
        /// Gets the entity name of the item.
        /// </summary>
        public string EntityName { get; private set; }

        /// <summary>
        /// Gets the cost of the item.
        /// </summary>
        public CurrencyAmount Cost { get; private set; }

        /// <summary>
        /// Gets the category of the item.
        /// </summary>
        public StoreData.StoreCategory Category { get; private set; }

        public PaidEventData.EventType EventType;

        /// <summary>
        /// Gets or sets a value indicating whether the item visible only in editor mode or not.
        /// </summary>
        public bool EditorModeOnly;

        public string Requirement;

        public bool RequirementMetAndNotBuilt;

        /// <summary>
        /// The price of the item in asset currency.
        /// </summary>
        public float ItemRealPrice;

        public int UIOrder;

        /// <summary>
        /// How many existing buildings with the same name as achieved in local user data. This doesn't apply to resources, shield, HC item.
        /// </summary>
        public int ExisitingCount;

        /// <summary>
        /// Gets or sets the amount that existing count should not reach or be over this. This means if max count is 3, the existing count can only
        /// go up to 2 and user can purchase 3 items at most.
        /// This doesn't apply to resources, shield, or HC item.
        /// </summary>
        public int MaxCount;

        public StoreItem( StoreData storeData, CostData costData )
        {
            this.EntityName = storeData.EntityName;
            this.EditorModeOnly = storeData.EditorModeOnly;
            this.Category = storeData.Category;
            this.Cost = new CurrencyAmount(costData);
        }

        public StoreItem( StoreData storeData, CurrencyAmount cost )
        {
            this.EntityName = storeData.EntityName;
            this.EditorModeOnly = storeData.EditorModeOnly;
            this.Category = storeData.Category;
            this.Cost = cost;
        }

        public StoreItem( StoreData storeData, string name, CurrencyAmount cost )
        {
            this.EntityName = name;
            this.EditorModeOnly = storeData.EditorModeOnly;
            this.Category = storeData.Category;
            this.Cost = cost;
        }

        /// <summary>
        /// Copies the other item's cost reference rather than making a new amount, so both items
        /// share one Cost object.
        /// </summary>
        public StoreItem( string name, StoreItem otherItem)
        {
            this.EntityName = name;
            this.EditorModeOnly = otherItem.EditorModeOnly;
            this.Category = otherItem.Category;
            this.Cost = otherItem.Cost;
        }

        /// <summary>
        /// Cost stays null with this constructor, and EditorModeOnly is always false even if
        /// storeData says otherwise.
        /// </summary>
        public StoreItem( StoreData storeData )
        {
            this.EntityName = storeData.EntityName;
            this.EditorModeOnly = false;
            this.Category = storeData.Category;
        }
    }
}
