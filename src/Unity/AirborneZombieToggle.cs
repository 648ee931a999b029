/*
 * Holds references to a helmet object and a tank object as serialized fields.
 */
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.Serialization;

namespace Obbenor.Game.Unity
{
	public class AirborneZombieToggle : MonoBehaviour
	{
		public GameObject HelmetObject;
		public GameObject TankObject;
	}

}
