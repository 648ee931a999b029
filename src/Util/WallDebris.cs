/*
 * Component exposing four GameObject lists that Unity serializes for the Inspector. It adds no
 * behaviour of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Obbenor.Game.Util
{
    public class WallDebris : MonoBehaviour
    {
        public List<GameObject> BrokenWallBetweenIntactWalls;
        public List<GameObject> BrokenWallBetweenBrokenWalls;
        public List<GameObject> BrokenWallHoleLeftIntactWallRight;
        public List<GameObject> BrokenWallHoleRightIntactWallLeft;
    }
}
