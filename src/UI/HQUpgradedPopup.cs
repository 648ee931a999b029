/*
 * Lists what a newly reached HQ building unlocks. DisplayUI stores the building name and shows it
 * with its level. It then scans every upgradable component in static data for those whose required
 * structures include that name. Matches are merged into UnlockEntity records: repeats of an entity
 * are counted, and only one record is kept per base entity. New entries are sorted first, and one
 * UnlockContentUI cell is spawned per record into a scroll list that is widened to fit them.
 * OnClose plays a tap sound and destroys the popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Obbenor.Game.Data;
using Obbenor.Game.Unity;
using Obbenor.Game.Util;
using Obbenor.Game.Core;
using Obbenor.Game.IOC;
using UnityEngine.UI;
using UnityEngine;

namespace Obbenor.Game.UI {
	public class HQUpgradedPopup : MonoBehaviour {
		private static Context context => MainContext.Instance;
		private IStaticDataModel staticData => context.GetInstance<IStaticDataModel>(true);
		private LockManager lockManager => context.GetInstance<LockManager>(true);
		private UserDataModel userData => context.GetInstance<UserDataManager>(true).GetLocalUserData();
		private AudioManager audioManager => context.GetInstance<AudioManager>(true);
		private UserSiteManager userSiteManager => context.GetInstance<UserSiteManager>(true);

		public GameObject UnlockContentPrefab;
		public GridLayoutGroup GridLayoutGroup;
		public RectTransform ScrollListTransform;

		public Text HQNameText;

		/// <summary>
		/// The HQ building being shown. DisplayUI sets it before the scan, which compares every
		/// required structure name against it.
		/// </summary>
		private string buildingName;

		public void DisplayUI(string newHQBuildingName) {
			if (string.IsNullOrEmpty(newHQBuildingName)) {
				Dismiss();
			}

			buildingName = newHQBuildingName;

			HQNameText.text = DataUtil.GetDisplayNameIncludingLevel(buildingName, HQNameText.fontSize, HQNameText.fontSize, false);

			UpdateUnlockEntityOfBuilding();
		}

		public void OnClose() {
			audioManager.PlayOneShot(CustomAudioSource.Type.Effect, AudioDataType.Tap_Icon, 1.0f);
			Dismiss();
		}

		private void Dismiss() {
			Destroy(gameObject);
		}

		private void UpdateUnlockEntityOfBuilding() {
			List<UpgradableComponent> allActionComponents = staticData.GetAllDataComponents<UpgradableComponent>();
			// Upcasts each UpgradableComponent so the generic scan can take it; the list holds the
			// same objects.
			List<UserActionComponent> allUserActionComponen = allActionComponents.ConvertAll<UserActionComponent>(upgradableComponent => upgradableComponent);

			UpdateUnlockEntity(allUserActionComponen);
		}

		private void UpdateUnlockEntity(List<UserActionComponent> allActionComponent) {
			List<BuildingUpgradingContent.UnlockEntity> unlockEntities = new List<BuildingUpgradingContent.UnlockEntity>();

			int allActionCount = allActionComponent.Count;
			for (int actionIndex = 0; actionIndex < allActionCount; actionIndex++) {
				UserActionComponent actionComponent = allActionComponent[actionIndex];

				// An action may list several required structures, and only those equal to
				// buildingName go on.
				int structureCount = actionComponent.RequiredStructureNames.Count;
				for (int structureIndex = 0; structureIndex < structureCount; structureIndex++) {
					string structureName = actionComponent.RequiredStructureNames[structureIndex];
					if (structureName != buildingName) {
						continue;
					}

					//Different upgraded building with required structure
					BuildingUpgradingContent.UnlockEntity duplicatedEntity = unlockEntities.Find(item => item.EntityName == actionComponent.EntityName);
					if (duplicatedEntity != null) {
						duplicatedEntity.Count++;
						continue;
					}

					StructureData structureData = staticData.GetFirstDataComponent<StructureData>(actionComponent.EntityName);
					CargoTruckData cargoTruckData = staticData.GetFirstDataComponent<CargoTruckData>(actionComponent.EntityName);
					string baseEntityName = lockManager.GetBaseEntityName(actionComponent.EntityName);

					//Unlocked new Building, Binding level unlock structure only
					bool isNotBindingLevelUnlock = (structureData == null && cargoTruckData == null);
					bool isAssembleBuilding = actionComponent.EntityName == baseEntityName;

					if (isNotBindingLevelUnlock || isAssembleBuilding) {
						BuildingUpgradingContent.UnlockEntity unlockEntity = new BuildingUpgradingContent.UnlockEntity(actionComponent.EntityName, baseEntityName);

						if (structureData != null || cargoTruckData != null) {
							// A building or truck is new when the user does not have one yet. A
							// match found at a required-structure index above zero is never marked
							// new.
							unlockEntity.IsNew = !userSiteManager.IsExistBuilding(userData, actionComponent.EntityName);
							if (unlockEntity.IsNew && structureIndex > 0) {
								unlockEntity.IsNew = false;
							}
						} else {
							// A level unlock counts as new only while the entity's level is 1.
							unlockEntity.IsNew = lockManager.GetEntityLevel(actionComponent.EntityName) == 1;
							unlockEntity.IsLevelUnlock = true;
						}

						//Did not add on list, when entity added by other target building
						bool addedOtherEntity = unlockEntities.Find(item => item.BaseEntityName == unlockEntity.BaseEntityName) != null;
						if (!addedOtherEntity) {
							unlockEntities.Add(unlockEntity);
						}
					}
				}
			}

			if (unlockEntities.Count > 0) {
				Vector2 sizeDelta = ScrollListTransform.sizeDelta;
				// The width is cell width plus spacing for each entity, minus the list's x offset.
				// For example, a cell of 100, spacing of 10, 4 entities and an anchored x of 20
				// give 420.
				sizeDelta.x = (GridLayoutGroup.cellSize.x + GridLayoutGroup.spacing.x) * unlockEntities.Count - ScrollListTransform.anchoredPosition.x;

				ScrollListTransform.sizeDelta = sizeDelta;

				//Sort New Building First
				unlockEntities.Sort((entity1, entity2) => {
					if (entity1.IsNew == entity2.IsNew) {
						return 0;
					} else {
						return entity1.IsNew ? -1 : 1;
					}
				});

				allActionCount = unlockEntities.Count;
				for (int actionIndex = 0; actionIndex < allActionCount; actionIndex++) {
					GameObject unlockContent = Instantiate(UnlockContentPrefab);
					// SetParent keeps the world transform by default, so the next two lines reset
					// scale and position relative to the list.
					unlockContent.transform.SetParent(ScrollListTransform);
					unlockContent.transform.localScale = Vector3.one;
					unlockContent.transform.localPosition = Vector3.zero;

					UnlockContentUI contentUI = unlockContent.GetComponent<UnlockContentUI>();
					contentUI.DisplayUI(unlockEntities[actionIndex].EntityName, unlockEntities[actionIndex].Count, unlockEntities[actionIndex].IsNew, unlockEntities[actionIndex].IsLevelUnlock);
				}
			}
		}
	}
}
