/*
 * Reacts to better-crate purchases from the shop panel by upgrading every world passed in. The
 * constructor subscribes to the panel's purchase event. For any type other than TierTwo, the
 * residential ids up to the purchased level are unlocked, existing crate contents are raised, and
 * lower-level buildings are replaced by new entities on the same cells.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using UnityEngine;
using World = BrataRen.CityMerge.WorldArea.World;

public class CurrencyShopPanelHelper {

	private readonly World[] _worlds;

	public CurrencyShopPanelHelper(CurrencyShopPanelController currencyShopPanelController, World[] worlds) {
		this._worlds = worlds;
		currencyShopPanelController.OnBetterCratesPurchaseHandler += OnBetterCratePurchased;
	}

	/// <summary>
	/// TierTwo purchases change nothing here.
	/// </summary>
	public void OnBetterCratePurchased(BetterCrateType type) {
		if (type != BetterCrateType.TierTwo) {
			OnTierThreeCratePurchased(type);
		}
	}
	private void OnTierThreeCratePurchased(BetterCrateType type) {
		DataProvider dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

		foreach (var world in _worlds) {

			// (int)type + 1 ids are unlocked: if (int)type is 2, residential_0 to residential_2,
			// with the sunset_ prefix in the second world.
			for (int i = 0; i < (int)type + 1; i++) {
				string crateId = string.Format("residential_{0}", i);
				if (world.Type == WorldType.Second) {
					crateId = "sunset_" + crateId;
				}
				dataProvider.AddUnlockedBuilding(crateId, world.Type);
			}
			var crates = world.GetAllCrateEntities();
			foreach (var crate in crates) {
				// Mystery boxes, and crates already at or above the level, keep their contents;
				// the others get the same building type's data at that level.
				if (crate.hasMysteryBox || crate.crate.buildingData.level >= (int)type) {
					continue;
				}
				crate.crate.buildingData = dataProvider.GetBuildingDataByTypeAndLevel(crate.crate.buildingData.buildingType, world.Type, (int)type);
			}

			var buildings = world.GetAllBuildingEntities();
			foreach (var entity in buildings) {
				if (entity.hasBuilding && entity.building.level < (int)type) {
					// The old entity leaves the world manager before the replacement is
					// positioned, and its grid position is read before it is destroyed.
					var upgradedEntity = dataProvider.GetBuildingByTypeAndLevel(entity.building.buildingType, world.Type, (int)type);
					world.WorldManager.RemoveEntity(entity);
					world.GridController.PositionEntity(upgradedEntity, entity.grid.gridPosition.x, entity.grid.gridPosition.y, true);
					world.WorldManager.DestroyEntity(entity);
				}
			}
		}
	}

	/// <summary>
	/// Evens out level-0 residential items, for the plain and sunset ids separately. An odd sum of
	/// buildings and crates destroys the first building, so 2 buildings and 1 crate leave 1 of
	/// each. With no buildings, an odd crate count loses its first crate.
	/// </summary>
	private static void OnTierTwoCratePurchased() {
		List<Entity> tierOneBuildingEntityList = new List<Entity>();
		List<Entity> tierOneCrateList = new List<Entity>();
		List<Entity> tierOneBuildingEntityListSunset = new List<Entity>();
		List<Entity> tierOneCrateListSunset = new List<Entity>();

		foreach (var entity in Pools.sharedInstance.game.GetGroup(GameMatcher.Building).GetEntities()) {
			if (entity.building.id == "residential_0") {
				tierOneBuildingEntityList.Add(entity);
			}
			if (entity.building.id == "sunset_residential_0") {
				tierOneBuildingEntityListSunset.Add(entity);
			}
		}
		foreach (var entity in Pools.sharedInstance.game.GetGroup(GameMatcher.Crate).GetEntities()) {
			if (entity.crate.crateId == "crate_normal_residential") {
				tierOneCrateList.Add(entity);
			}

			if (entity.crate.crateId == "crate_normal_residential_sunset") {
				tierOneCrateListSunset.Add(entity);
			}
		}
		if (tierOneBuildingEntityList.Count > 0) {
			int sum = tierOneBuildingEntityList.Count + tierOneCrateList.Count;
			Debug.Log("buildingList : " + tierOneBuildingEntityList.Count);
			Debug.Log("crateList : " + tierOneCrateList.Count);
			if ((sum % 2 == 1) && Pools.sharedInstance.game.HasEntity(tierOneBuildingEntityList[0])) {
				Object.Destroy(tierOneBuildingEntityList[0].view.view);
				Pools.sharedInstance.game.DestroyEntity(tierOneBuildingEntityList[0]);
			}
		}
		else if ((tierOneCrateList.Count > 0) && tierOneCrateList.Count % 2 == 1 && Pools.sharedInstance.game.HasEntity(tierOneCrateList[0])) {
			Object.Destroy(tierOneCrateList[0].view.view);
			Pools.sharedInstance.game.DestroyEntity(tierOneCrateList[0]);
		}

		if (tierOneBuildingEntityListSunset.Count > 0) {
			int sum = tierOneBuildingEntityListSunset.Count + tierOneCrateListSunset.Count;
			Debug.Log("buildingListSunset : " + tierOneBuildingEntityListSunset.Count);
			Debug.Log("crateListSunset : " + tierOneCrateListSunset.Count);
			if ((sum % 2 == 1) && Pools.sharedInstance.game.HasEntity(tierOneBuildingEntityListSunset[0])) {
				Object.Destroy(tierOneBuildingEntityListSunset[0].view.view);
				Pools.sharedInstance.game.DestroyEntity(tierOneBuildingEntityListSunset[0]);
			}
		}
		else if ((tierOneCrateListSunset.Count > 0) && tierOneCrateListSunset.Count % 2 == 1 && Pools.sharedInstance.game.HasEntity(tierOneCrateListSunset[0])) {
			Object.Destroy(tierOneCrateListSunset[0].view.view);
			Pools.sharedInstance.game.DestroyEntity(tierOneCrateListSunset[0]);
		}
	}
}
