using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.UI;
using Obbenor.Game.Data;

namespace Obbenor.Game.Unity
{
    /// <summary>
    /// Manage the collisons that may happen when trying to move an obstacle to overlap with other obstacles.
    /// And all the accept, cancel move actions from the popup
    /// </summary>
	public class ReplaceObstaclePreview : MonoBehaviour
	{
		public Button AcceptButton;
		public Button CancelButton;
		public UIColorScaler AcceptButtonColorScaler;

		private Structure structureOfObstacle;
		private Vec2 formerGridXY;
		
      	private const string obstacleMoveCostData = "ObstacleMoveData";

		private static Context context { get { return MainContext.Instance; } }
        
		//get all the instances we need for this script.
		private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(); } }
        private HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<HomeSiteUiManager>(); } }
        private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
        private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private UserDataModel userData { get { return context.GetInstance<UserDataManager>().GetLocalUserData(); } }
        private UserSiteManager userSiteManager { get { return context.GetInstance<UserSiteManager>(); } }

		//initialize the reference structure. it will maintain the former position, structure name of the obstacle
		public void SetTargetObstacle(GameObject obstacle, Vector3 originPos, Structure structureOfObstacle, Vec2 formerPosition)
		{
		  	this.structureOfObstacle = structureOfObstacle;
			this.formerGridXY = formerPosition;
		}
		
		// when accept button is pressed, anr it's not nulll, we pop up confirm, cancel button. 
		public void Accept()
		{
			audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f);
			if (structureOfObstacle == null) { return; }
			
			// Each entry in AmountByHqLevel is one HQ level, starting at level 1 for index 0. For
			// example, HQ level 3 reads index 2.
			var costData = staticData.GetFirstDataComponent<CostByHqLevelData>(obstacleMoveCostData);

			var CurrencyAmount = new CurrencyAmount(costData.CostType, costData.AmountByHqLevel[userSiteManager.GetHqLevel()-1]);
        
			var paymentContent = new PaymentContent(userData, CurrencyAmount);

			// If the popup runs its callback, the obstacle goes back to its former position.
			homeSiteUiManager.ReplaceSiteObstaclePopup.Show(userData, structureOfObstacle, paymentContent, () => {
				Cancel();
			});
			this.gameObject.SetActive(false);
		}

		public void Cancel(bool isReDragging = false)
		{
			audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1f);
			var grid = worldEngine.World.NavGrid;
			// The structure has to be removed from the nav grid before its position changes, then
			// added back, so the grid is updated at the new position.
			grid.RemoveStructure(structureOfObstacle);
			structureOfObstacle.Position = formerGridXY;
			grid.AddStructure(structureOfObstacle);
			int gridX, gridY;
			grid.GetMinGridCoords(structureOfObstacle, out gridX, out gridY);
			userSiteManager.MoveBuilding(structureOfObstacle.Id, gridX, gridY);
			// When re-dragging, the selection and drag state are kept so the drag can go on.
			if (!isReDragging)
			{
				homeSiteManager.GetDragHandler().draggingObstacles = false;	
				homeSiteManager.DeselectStructure();
			}

			this.gameObject.SetActive(false);
		}

	}
}
