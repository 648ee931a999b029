namespace Obbenor.Game.Data
{
    public class DisplayNameData : StaticDataComponent
    {
        // This field has to match the EntityObjectName from the EntityData.
        // This data should be the same if this object has Level data also.
        public string EntityObjectName;
        /// <summary>
        /// Must match the object's level data when there is any.
        /// </summary>
        public int Level;
        public string AbbreviationName;
        public string DisplayNameWithLine;
    }
}
