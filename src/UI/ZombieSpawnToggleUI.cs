/*
 * Drives one combat slot for a cargo truck carrying zombies: before the truck appears in the world
 * the slot works as a spawn toggle, and afterwards it becomes a skill button. Initialize fills the
 * texts and portraits and looks up the skill data. Update then polls the world engine every frame:
 * it tracks passengers as they appear so survivors can be counted after the truck is destroyed,
 * enables the skill once the spawned truck is no longer alive, and handles hold-to-highlight and
 * replay playback. UpdateCooldown drives the fill images from ZombieManager timers, and
 * DoSkillTransition puts the button into its used state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obbenor.Game.Core;
using Obbenor.Game.Data;
using Obbenor.Game.IOC;
using Obbenor.Game.UI;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.World;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Obbenor.Game.UI
{
	public class ZombieSpawnToggleUI : CombatSlotToggle
	{
		public RectTransform RectTransform;
		public GameObject SpawnButtonContent;
		public Text ZombieCountText;
		public Text ZombieLevelText;
		public Image ZombieImage;
		public Button SkillButton;
		public Image SkillCooldownImage;
		public Image SkillImageLayout;
		public Text SkillLevelText;
		/// <summary>
		/// Overwritten with the ZombieManager's maximum cooldown when the skill becomes available;
		/// it is the divisor for the cooldown fill.
		/// </summary>
		public float SkillCooldownTime = 60f;
		public Image BlackCooldownImage;

		const string ZombieCountDescription = "x{0}";
		private Pawn cargoTruckObject;
		private List<ObjectSpec> passengerList;
		/// <summary>
		/// Passengers that have appeared as world objects; only these are counted as survivors once
		/// the truck is destroyed.
		/// </summary>
		private List<WorldObject> expendedZombieList = new List<WorldObject>();
		private OnToggleDrag dragCallback;

		private bool truckSpawned = false;
		/// <summary>
		/// Set once the skill button has been enabled, which stops Update from checking the truck
		/// state again.
		/// </summary>
		private bool skillButtonActivation = false;
		private bool isCooldown = false;
		private bool isHighlight = false;
		private int currentZombieCount;

		/// <summary>
		/// True while the skill is running; it drives the black overlay fill in UpdateCooldown.
		/// </summary>
		private bool isSkillUsingCooldown = false;

		private static Context context { get { return MainContext.Instance; } }
		private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
		private UISpriteLoader uiSpriteLoader { get { return context.GetInstance<UISpriteLoader>(); } }
		private LockManager lockManager { get { return context.GetInstance<LockManager>(); } }
		private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }
		private HomeSiteManager homeSiteManager { get { return context.GetInstance<HomeSiteManager>(); } }
		private CombatAudioManager combatAudioManager { get { return context.GetInstance<CombatAudioManager>(); } }
		private CombatUIManager combatUIManager { get { return context.GetInstance<CombatUIManager>(); } }
		private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }
		private CombatModel combatModel { get { return context.GetInstance<CombatModel>(); } }
		public string TruckId { get; private set; }
		public string TruckName { get; private set; }
		/// <summary>
		/// isHoldButton turns true after the hold delay; isStartHighlight lets one press trigger
		/// the highlight only once.
		/// </summary>
		private bool isHoldButton = false;
		private bool isStartHighlight = false;
		/// <summary>
		/// Keeps the replay skill transition from running more than once.
		/// </summary>
		private bool isSkillUsedInReplay = false;
		private Action OnSkillActivated { get; set; }
		
		SkillData skillData = null;
		/// <summary>
		/// Must run before Update does useful work, because TruckId is used for every world lookup.
		/// </summary>
		public void Initialize(string truckId, string truckName, string zombieName, int zombieCount, Action<CombatSlotToggle, bool> onClickCallback)
		{
			IsSpawnToggle = true;
			this.TruckId = truckId;
			this.TruckName = truckName;
			this.EntityName = zombieName;
			this.onClickCallback = onClickCallback;

			int level = lockManager.GetEntityLevel(zombieName);
			ZombieCountText.text = string.Format(ZombieCountDescription, zombieCount);
			ZombieLevelText.text = level.ToString();
			LoadPortraitImage(ZombieImage);
			LoadSkillPortraitImage(SkillCooldownImage);

			InitializeZombieSkillUI();
			// The skill button starts disabled; Update enables it only after the spawned truck is
			// no longer alive.
			SkillButton.interactable = false;
			isCooldown = false;
			currentZombieCount = zombieCount;
			SkillCooldownImage.fillAmount = 0;
			SkillLevelText.text = level.ToString();

			var pawnData = staticData.GetFirstDataComponent<PawnData>(zombieName);
			if (pawnData != null)
			{
				// The skill is found through the pawn's Skill name. Without PawnData, skillData
				// stays null, which turns off the cooldown fill and the activation sound.
				skillData = staticData.GetFirstDataComponent<SkillData>(pawnData.Skill);
			}
			BlackCooldownImage.gameObject.SetActive(false);
		}

		private void InitializeZombieSkillUI()
		{
			// The lambda reads TruckId when it runs, not when it is created.
			OnSkillActivated = () =>
			{
				worldEngine.ZombieManager.UseSkillOfCargoTruck(TruckId);
			};
		}

		/// <summary>
		/// Each press starts a fresh hold timer. The pressed animation plays only when the skill is
		/// enabled and not already running.
		/// </summary>
		public void OnPointerDown()
		{
			isStartHighlight = true;
			isHoldButton = false;
			combatUIManager.DeselectToggleButton();
			StartCoroutine(startHoldTimer());
			if (!isSkillUsingCooldown && SkillButton.interactable)
			{
				SkillButton.GetComponent<SkillButtonAnimator>().Pressed();
			}
		}

		/// <summary>
		/// The alarm animation plays only when the press lasted past the hold delay.
		/// </summary>
		public void OnPointerUp()
		{
			if (isHoldButton && !isSkillUsingCooldown && SkillButton.interactable)
			{
				SkillButton.GetComponent<SkillButtonAnimator>().SkillButtonAlarming();
			}
		}

		/// <summary>
		/// Marks the press as a hold once the configured hold time has passed.
		/// </summary>
		IEnumerator startHoldTimer()
		{
			var holdTime = DataUtil.GetButtonHoldTime();
			yield return new WaitForSeconds(holdTime);
			isHoldButton = true;
		}

		/// <summary>
		/// A short tap uses the skill if any zombies remain, and in PvP it records a replay skill
		/// event even when none remain. A long press only clears the highlight. Either way the hold
		/// flag is reset for the next press.
		/// </summary>
		public void OnSkillButtonClick()
		{
			if (!isHoldButton)
			{
				if(currentZombieCount != 0)
				{
					DoSkillTransition();
					OnSkillActivated();
				}

				if (true == combatModel.IsPvp())
				{
					worldEngine.RecordingReplayData.AddSkillActionEvent(TruckId);
				}
			}
			else
			{
				isHighlight = false;
				UpdateHighlightZombie();
			}
			isHoldButton = false;
		}

		public void SkillToggleOff()
		{
			isHighlight = false;
			UpdateHighlightZombie();
		}

		void Update()
		{
			//update spawn count
			if (!IsEnable() && cargoTruckObject == null)
			{
				// The truck is looked up every frame until it exists in the world; after that the
				// cached Pawn is reused.
				cargoTruckObject = (Pawn)worldEngine.GetWorldObjectFromId(TruckId);
				if (!this.ToggleColorScaler.IsTurnedOn && cargoTruckObject != null)
				{
					ToggleColorScaler.ChangeColor(true);
				}
			}
			if (cargoTruckObject != null)
			{
				if (passengerList == null)
				{
					// On the first frame with a truck, its passenger list is copied so passengers
					// can be removed here without touching the truck's own list.
					passengerList = new List<ObjectSpec>(cargoTruckObject.Passengers);
				}
				else
				{
					//loop passengers by backwards direction in case passenger is removed
					for (int i = passengerList.Count - 1; i >= 0; i--)
					{
						// A passenger that now exists in the world moves to the expended list, so
						// each one is added at most once.
						var worldObject = worldEngine.GetWorldObjectFromId(passengerList[i].Id);
						if (worldObject != null)
						{
							expendedZombieList.Add(worldObject);
							passengerList.RemoveAt(i);
						}
					}
				}
				//if truck destroyed, zombie not count
				if (cargoTruckObject.Health <= 0)

				{
					// In replay the skill button is shown but kept disabled once the truck is
					// destroyed.
					if (combatUIManager.IsReplay() == true)
					{
						SkillButton.gameObject.SetActive(true);
						SkillButton.interactable = false;
					}

					// Recounted every frame while the truck's health is 0 or less. If 3 zombies
					// left the truck and 1 has since died, the text reads "x2".
					int newCurrentZombie = 0;

					for (int i = 0; i < expendedZombieList.Count; i++)
					{
						if (expendedZombieList[i].Health > 0)
						{
							newCurrentZombie++;
						}
					}

					ZombieCountText.text = string.Format(ZombieCountDescription, newCurrentZombie);
				}
			}
			//end

			// check the truck state for skill
			if (SkillButton != null &&
				!skillButtonActivation &&
				SkillButton.gameObject.activeSelf &&
				!SkillButton.interactable)
			{
				// The first frame the truck exists, the spawn content is hidden and both skill
				// images are filled. In replay the warm-up animation also starts.
				if (!truckSpawned && worldEngine.GetWorldObjectFromId(TruckId) != null)
				{
					truckSpawned = true;

					SpawnButtonContent.SetActive(false);
					SkillCooldownImage.fillAmount = 1;
					SkillImageLayout.fillAmount = 1;

					if (combatUIManager.IsReplay() == true)
					{
						SkillButton.GetComponent<SkillButtonAnimator>().SkillButtonWarmUp();
					}
				}
				else if (truckSpawned && !worldEngine.GetWorldObjectFromId(TruckId).IsAlive() && !isCooldown)
				{
					// After the truck has spawned and is no longer alive, the skill is enabled
					// once, and its cooldown length is taken from ZombieManager.
					SkillButton.GetComponent<SkillButtonAnimator>().SkillButtonBlinking();
					SkillCooldownTime = worldEngine.ZombieManager.GetSkillMaxCooldown(TruckId);
					SkillButton.interactable = true;
					skillButtonActivation = true;
				}
			}
			// end

			if (isStartHighlight && isHoldButton)
			{
				// The highlight switches on when a press outlasts the hold delay, and only once
				// for that press.
				isHighlight = true;
				UpdateHighlightZombie();
				isStartHighlight = false;
			}

			if ( true == combatUIManager.IsReplay() &&
				null != 	worldEngine.ZombieManager 	&&
				false == isSkillUsedInReplay 	&&
				true == worldEngine.ZombieManager.GetIsSkillUsed(this.TruckId))
			{
				// In replay, when the recorded run reports the skill as used, the button takes the
				// same used state as on a live tap.
				this.DoSkillTransition();
				isSkillUsedInReplay = true;
			}
			
			if (null != worldEngine.ZombieManager && true == worldEngine.ZombieManager.GetIsSkillUsed(TruckId))
			{
				// Every frame the ZombieManager reports the skill as used, the overlay countdown
				// is kept running.
				isSkillUsingCooldown = true;
			}
			
			UpdateCooldown();
		}
		
		/// <summary>
		/// Acts only while the skill is enabled and zombies remain. It sets each passenger's
		/// building highlighter to match isHighlight and skips passengers without a physical object
		/// or highlighter.
		/// </summary>
		private void UpdateHighlightZombie()
		{
			if (SkillButton.interactable && currentZombieCount != 0)
			{
				for (int i = 0; i < cargoTruckObject.Passengers.Count; i++)
			    {
			        string zombieId = cargoTruckObject.Passengers[i].Id;
			        Pawn worldZombie = (Pawn) worldEngine.GetWorldObjectFromId(zombieId);
				
			        PhysicalObject physicalObject = simulationManager.GetPhysicalObjectForWorldObject(worldZombie);
			        if (physicalObject != null)
			        {
				        BuildingHighlighter highlighter = physicalObject.GetHighlighter();
				
				        if (isHighlight && highlighter != null)
				        {
				        	highlighter.SetHighlighted(true);
				        }
				        else if (!isHighlight  && highlighter != null)
				        {
					        highlighter.SetHighlighted(false);
				        }
			        }
			    }
			}
		}

		private void UpdateCooldown()
		{
			if (isCooldown && skillData != null && skillData.InstantSkill == false)
			{
				// Fill is the remaining share of the cooldown. With SkillCooldownTime 60 and a
				// reported cooldown of 45 the fill is 15/60 = 0.25. A reported cooldown of 0 or
				// less gives the full value, which re-enables the button.
				float remainingCd = SkillCooldownTime - worldEngine.ZombieManager.GetSkillCooldown(TruckId);
				if (remainingCd < SkillCooldownTime)
				{
					SkillCooldownImage.fillAmount = remainingCd / SkillCooldownTime;
					SkillImageLayout.fillAmount = remainingCd/SkillCooldownTime;
				}

				if(remainingCd >= SkillCooldownTime)
				{
					SkillButton.GetComponent<SkillButtonAnimator>().SkillButtonBlinking();
					isCooldown = false;
					SkillButton.interactable = true;
					
					SkillCooldownImage.fillAmount = 1;
					SkillImageLayout.fillAmount = 1;
				}
			}

			if (isSkillUsingCooldown == true)
			{
				float maxRemainingTime = worldEngine.ZombieManager.GetSkillMaxRemainingTime(TruckId);
				
				// Overlay fill is elapsed over total run time. A maximum of 10 and 4 remaining
				// give (10 - 4)/10 = 0.6.
				float remainingTime = maxRemainingTime - worldEngine.ZombieManager.GetSkillRemainingTime(TruckId);

				if (remainingTime >= 0)
				{
					BlackCooldownImage.fillAmount = remainingTime / worldEngine.ZombieManager.GetSkillMaxRemainingTime(TruckId);
				}
					
				// The overlay ends when no zombies remain or the run time reaches 0. It then fills
				// completely and disables the button, and the != 1 check stops it ending a second
				// time.
				if (currentZombieCount == 0 || 
				    (worldEngine.ZombieManager.GetSkillRemainingTime(TruckId) <= 0&&
				     BlackCooldownImage.fillAmount != 1))
				{
					BlackCooldownImage.fillAmount = 1;
					isSkillUsingCooldown = false;
					SkillButton.interactable = false;
				}
			}
		}
		
		/// <summary>
		/// Counts passengers that exist and are alive. When the truck is also no longer alive and
		/// none of them survive, the skill is shut off with a full black overlay and the zombie
		/// count set to 0.
		/// </summary>
		public void UpdateSkillAvailable()
		{
			int zombieCount = 0;

			if (cargoTruckObject != null)
			{
				for (int i = 0; i < cargoTruckObject.Passengers.Count; i++)
				{
					string zombieId = cargoTruckObject.Passengers[i].Id;

					var worldObject = worldEngine.GetWorldObjectFromId(zombieId);

					if (worldObject != null && worldObject.IsAlive())
					{
						zombieCount++;
					}
				}


				if (!worldEngine.GetWorldObjectFromId(TruckId).IsAlive() && zombieCount == 0)
				{
					SkillButton.interactable = false;
					isCooldown = false;
					BlackCooldownImage.fillAmount = 1;
					BlackCooldownImage.gameObject.SetActive(true);
					currentZombieCount = 0;
					SkillButton.GetComponent<SkillButtonAnimator>().SkillButtonNormal();
				}
			}
		}
		
		/// <summary>
		/// Resets the animation, shows the overlay, clears any highlight, disables the button and
		/// starts the overlay countdown. The activation sound plays only when skill data was found.
		/// </summary>
		private void DoSkillTransition()
		{
			SkillButton.GetComponent<SkillButtonAnimator>().SkillButtonNormal();
			BlackCooldownImage.gameObject.SetActive(true);
			SkillToggleOff();
			SkillButton.interactable = false;
			isSkillUsingCooldown = true;
			
			if(skillData != null) {
				combatAudioManager.PlaySkillActivation(skillData.ActiveSound);				
			}
		}
		
		/// <summary>
		/// Begin and end callbacks go to the base toggle. Drag callbacks are added with +=, so
		/// registering the same callback twice calls it twice.
		/// </summary>
		public void RegisterDragCallback(
			OnToggleBeginDrag beginDrag,
			OnToggleEndDrag endDrag,
			OnToggleDrag drag
		)
		{
			base.RegisterDragCallback(beginDrag, endDrag);
			dragCallback += drag;
		}

		public override void OnDrag(PointerEventData eventData)
		{
			base.OnDrag(eventData);
			// Drag events are forwarded only while the base toggle reports that a drag is in
			// progress.
			if (!dragging)
			{
				return;
			}

			if (dragCallback != null)
			{
				dragCallback(eventData, this, TruckName);
			}
		}
		
		/// <summary>
		/// Drag listeners receive the pointer data, this toggle and the truck's name.
		/// </summary>
		public delegate void OnToggleDrag(PointerEventData eventData, CombatSlotToggle toggle, string truckName);
	}
}
