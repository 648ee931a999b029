/*
 * Static data holding a single slow percentage, 0 by default.
 */
using UnityEngine;
using Obbenor.Game.Data;

namespace Obbenor.Game.Data
{
	public class SlowEnemiesNearbyData : StaticDataComponent
	{
        public float SlowPercentage = 0f;
	}
}
