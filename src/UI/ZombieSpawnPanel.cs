/*
 * Exposes a panel RectTransform and an array of ZombieSpawnToggleUI slots as serialized Unity
 * fields.
 */
using UnityEngine;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.Util;
using Obbenor.Game.Unity;

namespace Obbenor.Game.UI
{
	public class ZombieSpawnPanel : MonoBehaviour
	{
		public RectTransform PanelTransform;
		public ZombieSpawnToggleUI[] ZombieList;
	}
}
