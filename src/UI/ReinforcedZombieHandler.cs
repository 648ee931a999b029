/*
 * Animator state behaviour that asks ReinforceZombieUIManager to refresh its UI from the model
 * when its state is entered and again when it is left; it does nothing if the shared context
 * returns no manager.
 */
using UnityEngine;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI
{
	public class ReinforcedZombieHandler : StateMachineBehaviour
	{
		private static Context context { get { return MainContext.Instance; } }
		private ReinforceZombieUIManager reinforceZombieUIManager { get { return context.GetInstance<ReinforceZombieUIManager>(); } }

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(this.reinforceZombieUIManager != null)
			{
				this.reinforceZombieUIManager.UpdateUIOfModel();
			}
		}

		public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(this.reinforceZombieUIManager != null)
			{
				this.reinforceZombieUIManager.UpdateUIOfModel();
			}
		}
	}
}
