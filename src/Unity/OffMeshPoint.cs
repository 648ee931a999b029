using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// A graph node whose neighbours are listed by hand.
    /// </summary>
    public class OffMeshPoint : MonoBehaviour
    {
        public List<OffMeshPoint> adjacentPoints;
    }
}
