/*
 * Holds all refugee records, the pawn entity names for male and female refugees, and overrides
 * that link a refugee id to its own entity name.
 */
namespace Obbenor.Game.Data
{
    using Obbenor.Game.Core;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    #region Public class

    public class RefugeeDataListComponent : StaticDataComponent
    {
        public List<RefugeeData> RefugeeDataList;

        public string MalePawnEntityName;
        public string FemalePawnEntityName;
        public List<CustomRefugeeEntity> customRefugeeEntities;
    }

    [Serializable]
    public class CustomRefugeeEntity {
        public string RefugeeId;
        public string EntityName;
    }
    #endregion
}
