using UnityEngine;
using Obbenor.Game.Core;
using Obbenor.Game.World;
using Obbenor.Game.IOC;
using Obbenor.Game.Data;
using Obbenor.Game.Util;

namespace Obbenor.Game.Unity
{
	/// <summary>
	/// This class separately shows the vegetation growth gradually to show the stored level of the resource 
	/// </summary>
    public class ShowStoredSalvagePlant : MonoBehaviour, IUpdatablePhysicalObject
	{
	    public GameObject[] SalvageSteps;

        private ResourceStorageData resStoreData; 
        private ResourceGenerationData resGenData;
        private Structure structure; // the building that is generating resource

        private static Context context { get { return MainContext.Instance; } }
		
        private IStaticDataModel staticData { get { return context.GetInstance<IStaticDataModel>(); } }
        private SimulationManager simulationManager { get { return context.GetInstance<SimulationManager>(); } }
        private CurrencyManager currencyManager { get { return context.GetInstance<CurrencyManager>(); } }
		private UserDataManager userDataManager { get { return context.GetInstance<UserDataManager>(); } }
		private ILoggerHandler logger { get { return context.GetInstance<ILoggerHandler>(); } }
        private CombatModel combatModel { get { return context.GetInstance<CombatModel>(); } }
        private AssignmentBonusManager assignmentBonusManager { get { return context.GetInstance<AssignmentBonusManager>(); } }
        private TimerManager timerManager { get { return context.GetInstance<TimerManager>(); } }
        private WorldEngine worldEngine { get { return context.GetInstance<WorldEngine>(); } }

        //get resource storage reference of the building - resource type and resource data component 
        public void InitializeUpdatable(WorldObject worldObject)
        {
            structure = worldObject as Structure;
            // Storage data takes priority. Generation data is looked up only when the structure
            // has no storage data.
            resStoreData = staticData.GetFirstDataComponent<ResourceStorageData>(structure.Name);
            if(resStoreData == null)
            {
                resGenData = staticData.GetFirstDataComponent<ResourceGenerationData>(structure.Name);
            }
        }

        //call to update the method
        public void UpdateFromPhysicalObject(float deltaSeconds, bool isCombat)
        {
			var userData = worldEngine.SiteUserData;
			if (userData == null) { return; }
			// The display is frozen while the building upgrades.
			if (timerManager.IsBuildingUpgrading(userData, structure.Id)) { return; }
			
			ShowStoredState(userData, structure);
        }
		
        // gradually increses the number of vegetation step according to the stored number of resource
        private void ShowStoredState(UserDataModel userData, Structure structureObject)
        {
	        float total = 0f, bonus = 0f, current=0f, ratio = 0f;
	        if (resStoreData != null) {
                // We are concerning about the primary resource type of the structure, ex) salvage plant(gas factory)

		        if (resStoreData.GasStorage > 0)
		        {
			        total = resStoreData.GasStorage;
		        }
		        else if (resStoreData.SupplyStorage > 0)
		        {
			        total = resStoreData.SupplyStorage;
		        }

		        bonus = structureObject.ContainedResources.Count > 0 ? assignmentBonusManager.GetResourceStorageIncreaseAmount(userData, structureObject.Id, structureObject.ContainedResources[0].Currency) : 0;
		        current = structureObject.ContainedResources.Count > 0 ? structureObject.GetRemainedResource(structureObject.ContainedResources[0].Currency) : 0;
			}
			else if(resGenData != null)
			{
				total = resGenData.HoldsMax;
				if (simulationManager.Mode == SimulationManager.SimMode.Home)
				{
					// In home mode the amount ready to collect is used, not the contained
					// resources.
					current = simulationManager.GetCollectableCurrencyForBuilding(structureObject.Id).Amount;
				}
				else // salvage(supply, gas) generator simple showing in combat mode
				{
					current = structureObject.ContainedResources.Count > 0 ? structureObject.GetRemainedResource(structureObject.ContainedResources[0].Currency) : 0;
				}
			}

			// If total + bonus is 0, the division gives NaN or infinity, and Clamp01 decides what
			// comes out.
			ratio = Mathf.Clamp01(current / (total + bonus));

	        // define the percentage of the collection, and show the vegetation gradually with ratio, considering the number of salvage steps
            if (resStoreData != null)
	        {
		        for(int i = 0; i < SalvageSteps.Length; i++)
		        {
			        // Storage splits the range into Length + 1 bands, and the first band shows
			        // nothing. For example, with 3 steps step 0 covers the range above 0.25 up to
			        // 0.5.
			        float MinLevel = (i+1) / (float)(SalvageSteps.Length+1);
			        float MaxLevel = (i+2) / (float)(SalvageSteps.Length+1);
			        SalvageSteps[i].SetActive (ratio > MinLevel && ratio <= MaxLevel);
	        	}
    		}
		    else if(resGenData != null)
		    {
                for(int i = 0; i < SalvageSteps.Length; i++)
                {
                    // Generators split into Length bands, so ratio 0.3 with 3 steps shows step 0
                    // (above 0 up to about 0.33).
                    float MinLevel = i / (float)SalvageSteps.Length;
                    float MaxLevel = (i+1) / (float)SalvageSteps.Length;
                    SalvageSteps[i].SetActive (ratio > MinLevel && ratio <= MaxLevel && !Mathf.Approximately(ratio, 0f));
                }
            }
	    }
    }
}
