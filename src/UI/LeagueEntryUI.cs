/*
 * Holds references to a required-trophy text and to sub-league texts; it has no behavior of its
 * own.
 */
using UnityEngine.UI;
using UnityEngine;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Util;

namespace Obbenor.Game.UI {
	public class LeagueEntryUI : MonoBehaviour {
		public Text RequireTrophyText;
		public Text[] SubLeagueTexts;
	}
}
