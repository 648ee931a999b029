/*
 * Animator state behaviour that calls ZLabUIManager.UpdateZombieTransform when its state is
 * entered, on every update and when it is left, so the zombie transform is refreshed throughout
 * the animation; it does nothing if no manager is registered.
 */
using UnityEngine;
using Obbenor.Game.IOC;

namespace Obbenor.Game.UI
{
	public class ZLabUpgradeUIHandler : StateMachineBehaviour
	{
		private static Context context { get { return MainContext.Instance; } }
		private ZLabUIManager zLabUIManager { get { return context.GetInstance<ZLabUIManager>(); } }

		public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(this.zLabUIManager != null)
			{
				this.zLabUIManager.UpdateZombieTransform();
			}
		}

		public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(this.zLabUIManager != null)
			{
				this.zLabUIManager.UpdateZombieTransform();
			}
		}

		public override void OnStateExit (Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if(this.zLabUIManager != null)
			{
				this.zLabUIManager.UpdateZombieTransform();
			}
		}
	}
}
