using UnityEngine;
using UnityEngine.UI;

using Obbenor.Game.IOC;
using Obbenor.Game.Core;
using Obbenor.Game.Data;

namespace Obbenor.Game.UI
{
	/// <summary>
	/// 인력 관리 버튼 제어 클래스
	/// </summary>
	public class PeopleManagementButton : MonoBehaviour
	{
		/// <summary> 전체 배치 상태량에 따른 인력 이미지 표현 </summary>
		public UISpriteList PeopleStateIcon;

		/// <summary> 배치 수치 오버레이 오브젝트 </summary>
		public GameObject AssignedRateObject;

		/// <summary> 배치 수치 출력 </summary>
		public Text AssignedRateText;

		/// <summary> 전체 배치 수치가 50 이하일 때 표기될 이펙트 </summary>
		public GameObject BadStateEfx;

		/// <summary> 전체 배치 수치가 100일 때 표기될 이펙트 </summary>
		public GameObject PerfectStateEfx;

		/// <summary> 상태량 체크를 위한 임계점 표현 </summary>
		private enum PeopleStateEnum
		{
			/// <summary>
			/// The numeric values are passed straight to PeopleStateIcon.ChangeImage, so their
			/// order must match the sprite order in that list.
			/// </summary>
			Perfect = 0,
			Normal = 1,
			Bad = 2,
		}

		//UI 표현을 위한 상수 그리고 배치 수치값 기초 정의
		private const string AssignedRateFormat = "{0:#,##0.#}%";
		/// <summary>
		/// Rates are compared as floats against these ints; 100 or above counts as perfect, so an
		/// overfilled workforce still shows the perfect state.
		/// </summary>
		private int perfectState = 100;
		/// <summary>
		/// The bad check is inclusive: exactly 50 percent already shows the bad icon and effect.
		/// </summary>
		private int badState = 50;

		#region Context, Data

		/// <summary>
		/// Every manager is looked up through the context on each access, so nothing is cached
		/// across scene or context changes.
		/// </summary>
		private static Context context
		{
			get
			{
				return MainContext.Instance;
			}
		}

		private UserDataModel userData
		{
			get
			{
				return context.GetInstance<UserDataManager>().GetLocalUserData();
			}
		}

		private AssignmentManager assignmentManager
		{
			get
			{
				return context.GetInstance<AssignmentManager>();
			}
		}

		private UserRefugeeManager userRefugeeManager
		{
			get
			{
				return context.GetInstance<UserRefugeeManager>();
			}
		}

		private TimerManager timerManager
		{
			get
			{
				return context.GetInstance<TimerManager>();
			}
		}

		#endregion

		#region UnityCallback

		private void Start()
		{
			// 유저 데이터 조정에 대한 이벤트 확보
			assignmentManager.OnAssignment += OnAssigned;
			assignmentManager.OnAutoAssign += OnAssigned;

			userRefugeeManager.OnAccept += OnPopulationChanged;
			userRefugeeManager.OnBanish += OnPopulationChanged;

			timerManager.OnTimerCompleted += OnTimerEvent;
			timerManager.OnTimerInstantCompleted += OnTimerEvent;

			// Only the icon is refreshed at start; the rate overlay is left as laid out in the
			// scene until DisplayAssignedRateUI is called.
			DisplayButtonImage();
		}

		/// <summary>
		/// Each handler added in Start is removed here, so a destroyed button is not called back by
		/// the longer-lived managers.
		/// </summary>
		private void OnDestroy()
		{
			assignmentManager.OnAssignment -= OnAssigned;
			assignmentManager.OnAutoAssign -= OnAssigned;

			userRefugeeManager.OnAccept -= OnPopulationChanged;
			userRefugeeManager.OnBanish -= OnPopulationChanged;

			timerManager.OnTimerCompleted -= OnTimerEvent;
			timerManager.OnTimerInstantCompleted -= OnTimerEvent;
		}

		#endregion

		/// <summary>
		/// 도입, 추방에 대한 이벤트 반응
		/// </summary>
		/// <param name="refugeeName"> 난민 이름 </param>
		private void OnPopulationChanged(string refugeeName)
		{
			// The one-argument events carry no list, so an empty one is passed to share the
			// two-argument handler.
			OnPopulationChanged(refugeeName, new System.Collections.Generic.List<string>() );
		}

		/// <summary>
		/// 도입, 추방에 대한 이벤트 반응
		/// </summary>
		/// <param name="refugeeName"> 대상 난민 이름 </param>
		/// <param name="acceptedRefugees"> 추방등을 위한 대상 </param>
		private void OnPopulationChanged(string refugeeName, System.Collections.Generic.List<string> acceptedRefugees)
		{
			UpdateButtonState();
		}

		/// <summary>
		/// 배치된 난민에 대한 이벤트 반응
		/// </summary>
		/// <param name="userDataModel"> 유저 데이터 </param>
		/// <param name="refugeeName"> 배치할 난민 </param>
		/// <param name="unassignRefugeeName"> 철거할 난민 </param>
		/// <param name="assignmentUserData"> 배치 유닛 데이터 </param>
		private void OnAssigned(UserDataModel userDataModel, string refugeeName, string unassignRefugeeName, AssignmentUserData assignmentUserData)
		{
			UpdateButtonState();
		}

		/// <summary>
		/// 타이머에 대한 이벤트 반응
		/// </summary>
		/// <param name="timerEvent"> 타이머 정보 </param>
		private void OnTimerEvent(TimerEvent timerEvent)
		{
			// Only building and cargo truck upgrade timers are refreshed here, as only they are
			// taken to change the slot count.
			if(timerEvent.Type == TimerEvent.EventType.BuildingUpgrade || timerEvent.Type == TimerEvent.EventType.CargoTruckUpgrade)
			{
				UpdateButtonState();
			}
		}

		/// <summary>
		/// UI를 위한 상태량 확보
		/// </summary>
		private void UpdateButtonState()
		{
			DisplayButtonImage();

			// The text is refreshed only while the overlay is shown, so a hidden overlay stays
			// hidden after assignment events.
			if (AssignedRateObject.activeSelf)
			{
				DisplayAssignedRateUI();
			}
		}

		/// <summary>
		/// 상태에 따른 이미지 변경
		/// </summary>
		public void DisplayButtonImage()
		{
			// Both effects are cleared first so that at most one stays active after the branch
			// below.
			BadStateEfx.SetActive(false);
			PerfectStateEfx.SetActive(false);

			float state = GetAssignedRate();
			if (state <= badState)
			{
				PeopleStateIcon.ChangeImage((int)PeopleStateEnum.Bad);
				BadStateEfx.SetActive(true);
			}
			else if (state < perfectState)
			{
				PeopleStateIcon.ChangeImage((int)PeopleStateEnum.Normal);
			}
			else // state >= perfectState
			{
				PeopleStateIcon.ChangeImage((int)PeopleStateEnum.Perfect);
				PerfectStateEfx.SetActive(true);
			}
		}

		/// <summary>
		/// 배치 수치 UI 출력
		/// </summary>
		public void DisplayAssignedRateUI()
		{
			AssignedRateObject.SetActive(true);
			RefreshAssignedRate();
		}

		/// <summary>
		/// 배치 수치 갱신
		/// </summary>
		public void RefreshAssignedRate()
		{
			float assginedRate = GetAssignedRate();
			// The format keeps at most one decimal with thousands grouping, e.g. 66.666 becomes
			// "66.7%".
			AssignedRateText.text = string.Format(AssignedRateFormat, assginedRate);
		}

		/// <summary>
		/// 배치 수치 UI 비활성화
		/// </summary>
		public void CloseAssignedRateUI()
		{
			AssignedRateObject.SetActive(false);
		}

		/// <summary>
		/// 유저 데이터를 통해 배치 수치 확보
		/// </summary>
		private float GetAssignedRate()
		{
			var totalSlotCount = assignmentManager.GetTotalSlotCount(userData);
			var totalAssingnedCount = assignmentManager.GetAssignedPoepleCount(userData);

			// 총 배치량 * 100% 
			var assginedRate = (((float)totalAssingnedCount / totalSlotCount) * 100f);

			return assginedRate;
		}
	}
}
