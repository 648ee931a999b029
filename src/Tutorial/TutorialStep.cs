/*
 * Runs one step of a scripted tutorial. TutorialManager calls Initialize to hide the step, then
 * BeginStep to show its characters and localized speech and to apply the step's inspector settings
 * for camera, input, combat, buildings and cutscenes. While the step object is active, Update
 * reports time-out and cutscene-end triggers to the manager, keeps the tap area over a named scene
 * object and keeps the listed objects hidden. Taps reach the manager either through a full-screen
 * touch-to-continue button or through a cover button that checks the tap and passes it to the UI
 * underneath. Complete runs the base flag update, then clears the text, unlocks the camera and
 * re-shows the hidden objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System;
using Obbenor.Game.UI;
using Obbenor.Game.Data;
using Obbenor.Game.World;
using Obbenor.Game.Core;
using Obbenor.Game.Util;
using Obbenor.Game.IOC;
using Obbenor.Game.Unity;
using Obbenor.Game.Network;
using IO = System.IO;

namespace Obbenor.Game.Tutorial
{
	public class TutorialStep : TutorialView
	{
		public const String FlareTutorialPveStageName = "Small_Creek";

		/// <summary>
		/// Placeholder in the localized speech text that BeginStep replaces with the local user's
		/// name.
		/// </summary>
		private const String PlayerNameReplacementToken = "_PLAYER_NAME_";

		/// <summary>
		/// Each service property below goes through the shared context on every access; nothing is
		/// cached here.
		/// </summary>
		private static Context context { get { return MainContext.Instance; } }
		private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
		private CombatModel combatModel { get { return context.GetInstance<CombatModel>(); } }
		private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
		private UserDataModel userDataModel { get { return userDataManager.GetLocalUserData (); } }
		private SceneNavigationManager sceneNavigationManager { get { return context.GetInstance<SceneNavigationManager>(); } }
		private HomeSiteUiManager homeSiteUiManager { get { return context.GetInstance<HomeSiteUiManager>(); } }
		private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(); } }
		private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
		private CombatUIManager combatUiManager { get { return context.GetInstance<CombatUIManager>(); } }
		private AudioManager audioManager { get { return context.GetInstance<AudioManager>(); } }
		private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }
		private LocalizationManager localizationManager { get { return context.GetInstance<LocalizationManager>(); } }
		
		[HeaderAttribute("What to show")]
		public List<GameObject> PeopleAndSpeechBubbles;
		public Text SpeechTextObject;
		public String SpeechText;

		[HeaderAttribute("How to complete")]
		public List<TutorialProgression> NextSteps;
		public List<String> ExcludingFlags;

		[HeaderAttribute("Input area")]
		public bool IsTouchToContinue;
		public GameObject InputArea;
		public bool InputAlwaysHitsCenter = false;
		/// <summary>
		/// Name of the scene object that the input area is moved onto. Only objects without a
		/// StaticDataComponent match, and the first match is kept in targetObject.
		/// </summary>
		public String MoveInputAreaToMatchNamedObject;
		public Vector3 WorldSpaceInputAreaOffset;
		public bool TargetIsButton;
		public bool AllowDragAndZoom;

		[HeaderAttribute("Camera")]
		public bool FocusCamera;
		public Vector3 FocusPosition;
		public float FocusSpeed = 5f;
		public bool ChangeZoomLevel;
		public float TargetZoomLevel;
		public float ZoomSpeed = 0.2f;

		[HeaderAttribute("Other")]
		public float StepTimerSeconds = 0;
		public bool ShowReplay = false;
		public List<StructureUserData> SpawnStructures = null;
		public bool ShowNameChangePopup;
		public bool DisallowEditMode;
		public bool LockCameraPosition;
		public bool SetBuildingMoveTrigger;
		public Vec2 BuildingMoveTriggerPosition;
		public bool ToggleWarTruckAttracting;
		public List<String> GameObjectsToDisable;
		public bool DisableCombatButtons;
		public bool DeselectBuildings;
		public bool ToggleCombatPaused;

		[HeaderAttribute("Cutscene")]
		public String CutsceneEditorPrefabPath;
		public String MovieToPlay;
		private TutorialManager tutorialManager;
		/// <summary>
		/// Game time taken in BeginStep, the reference point for StepTimerSeconds.
		/// </summary>
		private TimeSpan stepStartGameTime;

		/// <summary>
		/// X scale saved when AlignInputArea parks the input area off-screen; -1 means nothing was
		/// saved, so no scale is restored.
		/// </summary>
		private float originalScale = -1f;
		/// <summary>
		/// Objects this step hid; Complete re-activates them and clears the list.
		/// </summary>
		private List<GameObject> disabledGameObjects = new List<GameObject>();
		/// <summary>
		/// Added to InputArea only when TargetIsButton is set and InputArea has no Button yet; it
		/// catches taps so OnCoverButtonPressed can check them first.
		/// </summary>
		private Button coverButton;
		private GameObject targetObject;
		/// <summary>
		/// True while PlayMovie is fetching or playing; Update treats the cutscene as finished as
		/// soon as this is false.
		/// </summary>
		private bool isLoadingMovie;

		public void Initialize(TutorialManager manager)
		{
			this.tutorialManager = manager;
			// Steps start hidden and are shown only by BeginStep.
			this.gameObject.SetActive(false);
		}

		public void BeginStep()
		{
			bool expectedTrue = true;
			// The manager object is activated first because the coroutines started on it below
			// need an active object.
			if (!tutorialManager.gameObject.activeSelf)
			{
				tutorialManager.gameObject.SetActive(true);
			}
			tutorialManager.UpdateActiveVisualObjects(PeopleAndSpeechBubbles);
			if (SpeechTextObject != null)
			{
				String translatedText = localizationManager.GetString(SpeechText);
				translatedText = translatedText.Replace (PlayerNameReplacementToken, userDataModel.Name);
				SpeechTextObject.text = translatedText;
			}
			if (InputArea != null && !String.IsNullOrEmpty(MoveInputAreaToMatchNamedObject))
			{
				AlignInputArea ();
			}
			// Taken before the step is shown so the first Update measures from this moment.
			stepStartGameTime = worldEngine.GetElapsedGameTime();
			// The Button check stops a repeated BeginStep from adding a second button and
			// listener.
			if (this.IsTouchToContinue && this.gameObject.GetComponent<Button>() == null)
			{
				var button = this.gameObject.AddComponent<Button>();
				button.onClick.AddListener(() => OnStepScreenPressed());
			}
			if (this.TargetIsButton)
			{
				// Making every child image a raycast target keeps taps from passing through the
				// overlay to the game underneath. InputArea must be set whenever TargetIsButton
				// is, because it receives the cover button.
				var imageChildren = this.GetComponentsInChildren<Image>();
				for (int i = 0; i < imageChildren.Length; i++)
				{
					imageChildren[i].raycastTarget = true;
				}
				if (this.InputArea.GetComponent<Button>() == null)
				{
					this.coverButton = this.InputArea.AddComponent<Button>();
					this.coverButton.onClick.AddListener(() => OnCoverButtonPressed());
				}
			}
			// This must come before the PlayMovie coroutine below, which runs on this object. The
			// camera and button coroutines run on the manager instead, so they keep going after
			// Complete deactivates the step.
			this.gameObject.SetActive(true);
			if (this.FocusCamera)
			{
				this.tutorialManager.StartCoroutine(this.FocusCameraOnTarget());
			}
			if (ChangeZoomLevel)
			{
				var camera = Camera.main.GetComponent<WorldCamera>();
				camera.ZoomToLevel(this.TargetZoomLevel, this.ZoomSpeed);
			}
			if (ShowReplay)
			{
				this.StartReplay();
			}
			if (ShowNameChangePopup)
			{
				homeSiteUiManager.OnTryToChangeName(true);
			}
			if (LockCameraPosition)
			{
				var camera = Camera.main.GetComponent<WorldCamera>();
				camera.EnableCameraMovement = false;
			}
			if (SetBuildingMoveTrigger)
			{
				homeSiteManager.GetDragHandler().SetTutorialTriggerPoint((int)BuildingMoveTriggerPosition.x, (int)BuildingMoveTriggerPosition.y);
			}
			if (ToggleWarTruckAttracting)
			{
				// XOR with true inverts the current flag, so every step that sets
				// ToggleWarTruckAttracting switches attracting on or off.
				worldEngine.World.GetWarTruck().AttractingZombies ^= expectedTrue;
			}
			bool shouldPlayMovie = !string.IsNullOrEmpty(this.MovieToPlay);
			bool shouldUseCutsceneEditorPrefab = !string.IsNullOrEmpty(this.CutsceneEditorPrefabPath);
			// A cutscene needs both the editor prefab path and the movie file. With only one of
			// them set, the error is logged, no coroutine starts, isLoadingMovie stays false, and
			// Update reports CutsceneFinished on the next active frame.
			if (shouldPlayMovie || shouldUseCutsceneEditorPrefab)
			{
				if (!shouldPlayMovie || !shouldUseCutsceneEditorPrefab)
				{
					this.logger.LogError("To play a cutscene, please set both the editor prefab path and the mobile file name");
				}
				else
				{
					// StartCoroutine runs PlayMovie up to its first yield at once, so
					// isLoadingMovie is already true when Update first checks it.
					this.StartCoroutine(this.PlayMovie());
				}
			}
			if (this.DeselectBuildings)
			{
				homeSiteManager.DeselectStructure(true);
			}
			// Unless combat buttons are meant to stay disabled, the usable ones are turned on
			// again two frames later.
			if (this.combatUiManager != null && !this.DisableCombatButtons)
			{
				this.tutorialManager.StartCoroutine(this.EnableUsableButtonsAfterDelay());
			}
			// This runs here and again on every Update frame, so named objects that become active
			// later are hidden as well.
			this.DisableGameObjects();
			if (this.ToggleCombatPaused)
			{
				this.simulationManager.TogglePause();
			}
		}

		protected void Update()
		{
			if (this.gameObject.activeSelf)
			{
				if (StepTimerSeconds > 0)
				{
					// Example: with StepTimerSeconds 3, TimeElapsed is reported on every active
					// frame once more than 3 s of game time have passed since BeginStep, until the
					// step is deactivated.
					double secondsElapsed = (worldEngine.GetElapsedGameTime() - stepStartGameTime).TotalSeconds;
					if (secondsElapsed > StepTimerSeconds)
					{
						tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.TimeElapsed);
					}
				}
				// The area is aligned again every frame so that it follows its target as the
				// camera or UI moves.
				if (this.InputArea != null && !String.IsNullOrEmpty(MoveInputAreaToMatchNamedObject))
				{
					AlignInputArea ();
				}
				this.DisableGameObjects();
				// When either cutscene field is set, CutsceneFinished is reported on every active
				// frame in which no movie is loading or playing.
				if (!String.IsNullOrEmpty(MovieToPlay) || !String.IsNullOrEmpty(CutsceneEditorPrefabPath))
				{
					bool cutsceneFinished = true;
					cutsceneFinished = !isLoadingMovie;
					if (cutsceneFinished)
					{
						tutorialManager.OnTrigger (TutorialManager.TutorialTrigger.CutsceneFinished);
					}
				}
			}
		}

		public override void Complete()
		{
			base.Complete();
			// Only the text, the camera lock and the hidden objects are undone here. Changes to
			// the war truck, pause, zoom and building trigger remain.
			if (this.SpeechTextObject != null)
			{
				this.SpeechTextObject.text = String.Empty;
			}
			if (this.LockCameraPosition)
			{
				var camera = Camera.main.GetComponent<WorldCamera>();
				camera.EnableCameraMovement = true;
			}
			for (int i = 0; i < this.disabledGameObjects.Count; i++)
			{
				// Null check because a hidden object may have been destroyed in the meantime.
				if (this.disabledGameObjects[i] != null)
				{
					this.disabledGameObjects[i].SetActive(true);
				}
			}
			disabledGameObjects.Clear();
		}

	
		/// <summary>
		/// Places InputArea over the target on screen. It measures how many pixels one local unit
		/// spans by putting the area at local zero and then at local up, and turns the screen
		/// offset to the target into local units. This relies on the area's local axes following
		/// the screen axes. Example: the area at (500,400) and at (500,402) gives 2 pixels per
		/// unit; a target at (560,480) lies 100 pixels away along (0.6,0.8), so the local position
		/// becomes (30,40).
		/// </summary>
		private void AlignInputArea()
		{
			// The scene-wide search runs only until a target is found, and that match is kept from
			// then on.
			if (targetObject == null)
			{
				var sceneObjects = new List<GameObject>(GameObject.FindObjectsOfType<GameObject>());
				targetObject = sceneObjects.Find((GameObject sceneObject) => {
					return (sceneObject.name == MoveInputAreaToMatchNamedObject) && (sceneObject.GetComponent<StaticDataComponent>() == null);
				});
			}
			if (targetObject == null)
			{
				return;
			}
			InputArea.transform.localPosition = Vector3.zero;
			var inputScreenPos = UiUtil.GetScreenPositionOfRectTransform((RectTransform)InputArea.transform, null);
			InputArea.transform.localPosition = Vector3.up;
			var inputUpYScreenPos = UiUtil.GetScreenPositionOfRectTransform((RectTransform)InputArea.transform, null);
			var targetScreenPos = Camera.main.WorldToScreenPoint(targetObject.transform.position + this.WorldSpaceInputAreaOffset);
			// When the target is off-screen from the main camera but is a UI element, it is
			// measured through its canvas. That uses the canvas camera for Screen Space - Camera
			// canvases and null, meaning plain screen coordinates, otherwise.
			if ((targetScreenPos.x < 0 || targetScreenPos.x > Screen.width || targetScreenPos.y < 0 || targetScreenPos.y > Screen.height) && targetObject.transform is RectTransform)
			{
				var targetCanvas = targetObject.transform.GetComponentInParent<Canvas>();
				Camera uiCamera = null;
				if (targetCanvas != null && targetCanvas.renderMode == RenderMode.ScreenSpaceCamera)
				{
					uiCamera = targetCanvas.worldCamera;
				}
				targetScreenPos = UiUtil.GetScreenPositionOfRectTransform((RectTransform)targetObject.transform, uiCamera);
			}
			float unitDistInScreen = (inputUpYScreenPos - inputScreenPos).magnitude;
			// Zero pixels per unit would divide by zero. In that case the area is parked far to
			// the left at double size, and its old x scale is saved so the next successful
			// alignment can restore it.
			if (unitDistInScreen != 0)
			{
				float unitScale = (targetScreenPos - inputScreenPos).magnitude / (inputUpYScreenPos - inputScreenPos).magnitude;
				InputArea.transform.localPosition = (targetScreenPos - inputScreenPos).normalized * unitScale;
				if (originalScale != -1)
				{
					InputArea.transform.localScale = new Vector3(originalScale, originalScale, 0);
				}
			}
			else
			{
				InputArea.transform.localPosition = new Vector3(-1300f, 0f, 0f);
				originalScale = InputArea.transform.localScale.x;
				InputArea.transform.localScale = new Vector3(2f, 2f, 0f);
			}
		}

		/// <summary>
		/// The cover is hidden only after the manager accepts the tap's timing and position, so
		/// that a UI raycast at the accepted position reaches the real control underneath.
		/// </summary>
		private void OnCoverButtonPressed()
		{
			if (!tutorialManager.IsReadyForNextSingleInput())
			{
				return;
			}
			Vector3 screenPos = InputAuxiliary.GetSingleInputScreenPos();
			Vector3 validScreenPos;
			if (!tutorialManager.IsInputValid(screenPos, out validScreenPos))
			{
				return;
			}
			this.coverButton.gameObject.SetActive(false);
			ButtonInScroll buttonScroll = null;
			Selectable selectable = null;
			EventTrigger triggerInParent = null;
			var eventData = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
			eventData.position = validScreenPos;
			List<UnityEngine.EventSystems.RaycastResult> results = new List<UnityEngine.EventSystems.RaycastResult>();
			UnityEngine.EventSystems.EventSystem.current.RaycastAll(eventData, results);
			// Raycast results come front-most first. The scan stops at the first hit that has a
			// ButtonInScroll, Selectable or EventTrigger on itself, a child or a parent.
			for (int i = 0; i < results.Count; i++)
			{
				if (buttonScroll == null)
				{
					buttonScroll = results[i].gameObject.GetComponentInChildren<ButtonInScroll>();
				}
				if (buttonScroll == null)
				{
					buttonScroll = results[i].gameObject.GetComponentInParent<ButtonInScroll>();
				}
				if (selectable == null)
				{
					selectable = results[i].gameObject.GetComponentInChildren<Selectable>();
				}
				if (selectable == null)
				{
					selectable = results[i].gameObject.GetComponentInParent<Selectable>();
				}
				if (triggerInParent == null)
				{
					triggerInParent = results[i].gameObject.GetComponentInParent<EventTrigger>();
				}
				if (buttonScroll != null || selectable != null || triggerInParent != null)
				{
					break;
				}
			}
			// If no control is found, or the manager turns down the input, the cover is shown
			// again so the next tap is checked too; on success it stays hidden.
			if (buttonScroll == null && selectable == null && triggerInParent == null)
			{
				logger.LogWarning("Tutorial area does not contain button");
				this.coverButton.gameObject.SetActive(true);
				return;
			}
			if (!tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.LegalSingleInput))
			{
				logger.LogWarning("Too soon");
				this.coverButton.gameObject.SetActive(true);
				return;
			}
			// Only one control is activated, in this order: ButtonInScroll, then Selectable
			// through a submit event (a Button responds with its click), then EventTrigger.
			if (buttonScroll != null)
			{
				buttonScroll.onClick.Invoke();
			}
			else if (selectable != null)
			{
				UnityEngine.EventSystems.ExecuteEvents.Execute<UnityEngine.EventSystems.ISubmitHandler>(selectable.gameObject, eventData, UnityEngine.EventSystems.ExecuteEvents.submitHandler);
			}
			else
			{
				triggerInParent.OnPointerClick(eventData);
			}
		}

		/// <summary>
		/// Pans the main camera until the ground point at the screen centre is within 1 unit of
		/// FocusPosition (squared distance 1), comparing on the y = 0 plane. FocusPosition.y is set
		/// to 0 for good. Each frame passes a step of direction × deltaTime × FocusSpeed, for
		/// example 5 × 1/60 ≈ 0.083 at 60 fps.
		/// </summary>
		private IEnumerator FocusCameraOnTarget()
		{
			var centerScreenPosition = new Vector3(0.5f * Screen.width, 0.5f * Screen.height, 0f);
			var screenCenterWorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(centerScreenPosition);
			screenCenterWorldPosition.y = 0f;
			this.FocusPosition.y = 0f;
			var worldCamera = Camera.main.GetComponent<WorldCamera>();
			while ((this.FocusPosition - screenCenterWorldPosition).sqrMagnitude > 1f)
			{
				screenCenterWorldPosition = InputAuxiliary.GetWorldPosFromScreenPos(centerScreenPosition);
				screenCenterWorldPosition.y = 0f;
				var direction = (this.FocusPosition - screenCenterWorldPosition).normalized;
				worldCamera.UpdatePassiveDragging(direction * Time.deltaTime * this.FocusSpeed, true);
				yield return null;
			}
		}

		/// <summary>
		/// Sets up combatModel for a local replay with an empty input list. A fresh attacker faces
		/// the data CopyUserData returns for the local user, plus SpawnStructures, which must not
		/// be null for AddRange. All five win conditions must be met. The model is filled in
		/// completely before the Mission scene load starts.
		/// </summary>
		private void StartReplay()
		{
			combatModel.AttackerData = DataUtil.GetNewPlayerData();
			combatModel.DefenderData = this.userDataManager.CopyUserData(this.userDataModel);
			combatModel.StartTime = GlobalManager.Instance.GetTime();
			combatModel.DefenderData.Buildings.AddRange(this.SpawnStructures);
			combatModel.StartCombat = true;
			combatModel.LocalCombat = true;
			combatModel.IsReplay = true;
			combatModel.SkipScore = true;
			combatModel.ReplayInputs = new List<CombatInputEvent>();
			var objective = new ObjectiveData();
			objective.WinConditions.Add(Objective.EndCondition.CriticalBuildingDestroyed);
			objective.WinConditions.Add(Objective.EndCondition.HalfOfAllEnemiesKilled);
			objective.WinConditions.Add(Objective.EndCondition.AllEnemiesKilled);
			objective.WinConditions.Add(Objective.EndCondition.HalfOfAllBuildingsDestroyed);
			objective.WinConditions.Add(Objective.EndCondition.AllBuildingsDestroyed);
			objective.NeedAllConditionsToWin = true;
			objective.LoseConditions.Add(Objective.EndCondition.AllZombiesKilled);
			objective.TimeLimit = 0f;
			combatModel.Objective = objective;
			sceneNavigationManager.LoadScene(Scene.Mission);
		}

		/// <summary>
		/// Handles touch-to-continue: the tap is ignored until the manager is ready for input, then
		/// the tap sound plays and LegalSingleInput is reported.
		/// </summary>
		private void OnStepScreenPressed()
		{
			if (!tutorialManager.IsReadyForNextSingleInput())
			{
				return;
			}
			audioManager.Play(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, "TutorialAudio");
			tutorialManager.OnTrigger(TutorialManager.TutorialTrigger.LegalSingleInput);
		}

		/// <summary>
		/// GameObject.Find returns only active objects, so an object that is already hidden is not
		/// found or listed again until something re-activates it.
		/// </summary>
		private void DisableGameObjects()
		{
			if (GameObjectsToDisable.Count > 0)
			{
				for (int i = 0; i < GameObjectsToDisable.Count; i++)
				{
					GameObject objectToDisable = GameObject.Find(GameObjectsToDisable [i]);
					if (objectToDisable != null)
					{
						objectToDisable.SetActive(false);
						this.disabledGameObjects.Add(objectToDisable);
					}
				}
			}
			if (DisableCombatButtons)
			{
				this.combatUiManager.DisableAllButtons();
			}
		}

		private IEnumerator EnableUsableButtonsAfterDelay()
		{
			//wait a couple of frames before enabling combat buttons
			//those components only start off once in Start() which happens at the end of the frame where this component is enabled
			yield return null;
			yield return null;
			this.combatUiManager.EnableUsableButtons();
		}

		/// <summary>
		/// Reads MovieToPlay from the app's assets through a jar:file URL and writes the bytes to
		/// persistentDataPath so the handheld player can open it as a file. Full-screen playback
		/// pauses Unity, so the copy is deleted on the frame after the call returns.
		/// </summary>
		private IEnumerator PlayMovie()
		{
			this.isLoadingMovie = true;
			var moviePath = "jar:file://" + Application.dataPath + "!/assets/" + MovieToPlay;
			WWW www = new WWW(moviePath);
			bool loadedMovie = false;
			while (!www.isDone)
			{
				yield return null;
				if (!String.IsNullOrEmpty(www.error))
				{
					logger.LogError("Couldn't load movie: " + www.error);
					// On error the loop exits early and the loading flag is cleared, so the
					// cutscene trigger still fires.
					this.isLoadingMovie = false;
					yield break;
				}
				loadedMovie = true;
			}
			if (loadedMovie)
			{
				var newMoviePath = Application.persistentDataPath + IO.Path.DirectorySeparatorChar + MovieToPlay;
				IO.File.WriteAllBytes(newMoviePath, www.bytes);	
				Handheld.PlayFullScreenMovie(newMoviePath, Color.black, FullScreenMovieControlMode.Hidden);
				yield return null;
				IO.File.Delete(newMoviePath);
			}
			this.isLoadingMovie = false;
		}

	}
}
