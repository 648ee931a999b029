/*
 * Colors a timer slider's bar according to the kind of timer event.
 */
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;

namespace Obbenor.Game.UI {
    public class TimerEventSliderColor : MonoBehaviour {
        public Image SliderBar;
        public Color BuildingUpgradeColors;
        public Color ResearchUpgradeColors;
        public Color WarTruckUpgradeColors;
        public Color CargoTruckReinforceColors;
        public Color MissionProgressColors;

        public TimerEventSliderColor() : base() {
        }

        /// <summary>
        /// Only SliderBar's color is set. Changing a color field afterwards has no effect until
        /// this is called again.
        /// </summary>
        public void ChangeColor(TimerEvent.EventType type) {
            // ZombieUpgrade uses the research color and AbilityUpgrade uses the war-truck color.
            // CargoTruckReinforce and Mission have their own colors, and every other type falls
            // back to BuildingUpgradeColors.
            if (type == TimerEvent.EventType.ZombieUpgrade) {
                SliderBar.color = ResearchUpgradeColors;
            } else if (type == TimerEvent.EventType.AbilityUpgrade) {
                SliderBar.color = WarTruckUpgradeColors;
            } else if (type == TimerEvent.EventType.CargoTruckReinforce) {
                SliderBar.color = CargoTruckReinforceColors;
            } else if (type == TimerEvent.EventType.Mission) {
                SliderBar.color = MissionProgressColors;
            } else {
                SliderBar.color = BuildingUpgradeColors;
            }
        }
    }
}
