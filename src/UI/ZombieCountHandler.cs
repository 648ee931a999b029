/*
 * Mirrors combat events onto a count label and an Animator. Start subscribes four handlers to
 * CombatUIManager only when the text is active in the hierarchy, and OnDestroy removes them. Every
 * handler that drives the animator returns early when the animator is missing or not yet
 * initialized.
 */
using Obbenor.Game.IOC;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Unity;
using Obbenor.Game;

namespace Obbenor.Game.UI
{
    public class ZombieCountHandler : MonoBehaviour
    {
        public Animator animator;
        public Text text;
        
        private Context context
        {
            get
            {
                return MainContext.Instance;
            }
        }
        
        private CombatUIManager combatUIManager
        {
            get
            {
                return context.GetInstance<CombatUIManager>(true);
            }
        }

        private void Start()
        {
            // When the text is inactive at Start, nothing is subscribed, and that includes the
            // animator-only events.
            if(text.IsActive())
            {
                combatUIManager.ZombieCountChanged += OnValueChanged;
                combatUIManager.OnWarTruckFull += OnWarTruckFull;
                combatUIManager.OnOutOfPower += OnOutOfPower;
                combatUIManager.OnEnoughPower += OnEnoughPower;
            }
        }
        
        public void OnValueChanged(int zombieCount)
        {
            // The label is updated before the animator guard, so the count shows even without an
            // animator.
            text.text = zombieCount.ToString();

            if(animator == null || !animator.isInitialized)
                return;
            
            animator.SetTrigger("Harvest");

            // A count of zero clears the "Full" flag, just as OnCatapultUsed does.
            if(zombieCount == 0)
                OnCatapultUsed();
        }

        public void OnWarTruckFull()
        {
            if(animator == null || !animator.isInitialized)
                return;

            animator.SetBool("Full", true);
        }

        public void OnCatapultUsed()
        {
            if(animator == null || !animator.isInitialized)
                return;

            animator.SetBool("Full", false);
        }

        public void OnOutOfPower()
        {
            if(animator == null || !animator.isInitialized)
                return;

            animator.SetBool("OutOfPower", true);
        }

        public void OnEnoughPower()
        {
            if(animator == null || !animator.isInitialized)
                return;

            animator.SetBool("OutOfPower", false);
        }

        /// <summary>
        /// Removes the handlers added in Start, so the manager stops calling into this destroyed
        /// component.
        /// </summary>
        private void OnDestroy()
        {
            if(combatUIManager != null && combatUIManager.ZombieCountChanged != null)
            {
                combatUIManager.ZombieCountChanged -= OnValueChanged;
                combatUIManager.OnWarTruckFull -= OnWarTruckFull;
                combatUIManager.OnOutOfPower -= OnOutOfPower;
                combatUIManager.OnEnoughPower -= OnEnoughPower;
            }
        }
    }
}
