/*
 * Action data with required seats, a recruitment cost and a shoot-truck flag.
 */
namespace Obbenor.Game.Data
{
    public class AttackZombieData : UserActionComponent {

        public int RequiredSeats;
        public int RecruitmentCost;
		public bool FromShootTruck = false;
	}
}
