/*
 * Spawns crates onto free, unlocked cells of one world's grid, both on a timer and on demand.
 * Initialize must run first, because it fetches the services, config and spawn table that Execute
 * and the spawn methods read. Each Execute frame moves timeCounter toward the spawn interval. When
 * the counter passes it, SpawnWeightedCrate picks the building contents by weight and a crate id
 * from purchases and a mystery roll. SpawnCrate then picks a random free cell, and SpawnCrateAt
 * creates, places and animates the entity. Max-crate and countdown values go to gameDataContext
 * only while this world is the active one.
 */
using System.Collections.Generic;
using Entitas;
using Game.Scripts.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers {
	public class CrateSpawnController : IInitializeSystem, IExecuteSystem {
		DataProvider dataProvider;
		GameConfig gameConfig;
		private BuildingSpawning buildingSpawning;
		/// <summary>
		/// Static, so setting it pauses timed spawning for every instance at once.
		/// </summary>
		public static bool Pause = false;
		private readonly World _world;
		private readonly GameDataContext gameDataContext;
		private FasterCratesController _fasterCratesController;
		private IDataStore database;

		public CrateSpawnController(World world, GameDataContext gameDataContext, FasterCratesController fasterCratesController) {
			this._world = world;
			this.gameDataContext = gameDataContext;
			_fasterCratesController = fasterCratesController;

		}

		/// <summary>
		/// Must run before Execute or any spawn call, since the services, config and spawn table
		/// used there are only assigned here.
		/// </summary>
		public void Initialize() {
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			database = ServiceLocator.Instance.GetService<IDataStore>();
			gameConfig = this._world.WorldConfig;
			buildingSpawning = dataProvider.GetSingleData<BuildingSpawning>("Data/buildingSpawning");
			gameDataContext.SetSpawnCrateTime(0, false);
		}

		/// <summary>
		/// Ignores the crate cap and uses the base residential id, which ArrangeCrateId swaps for
		/// the sunset variant in the second world.
		/// </summary>
		public void SpawnTutorialCrateAt(CityIntVector2 gridPos) {
			SpawnCrateAt(gridPos, GetWeightedCrate(), true, DataProvider.CRATE_NORMAL_RESIDENTIAL_ID);
		}

		float timeCounter;
		public void Execute() {
			bool showCrateTap = database.GetBool("TapUICrate", false);
			// While the tap flag is off or spawning is paused, the hand hint is hidden and the
			// timer does not advance.
			if (!showCrateTap || Pause) {
				gameDataContext.SetValue("showTapHand", false, WorldType.First);
				return;
			}
			//To Show hand
			gameDataContext.SetValue("showTapHand", true, WorldType.First);

			int cratesCount = _world.GetCrateCount(_world.Type);
			// At the cap or with no free cell, the counter is frozen rather than reset, so
			// spawning resumes with the time already built up.
			if (cratesCount >= gameConfig.maxCrates || !HasFreeSpawnPoint(new CityIntVector2(1, 1))) {
				if (_world.Type == World.ActiveWorld) {
					gameDataContext.SetHasHitMaxCrates(true);
				}
				return;
			}

			bool hasPurchasedDropIncrease = dataProvider.HasPurchasedDropIncrease();
			// A purchased drop increase halves the interval, so 60 s becomes 30 s.
			float crateSpawnTime = hasPurchasedDropIncrease ? gameConfig.crateSpawnTime / 2 : gameConfig.crateSpawnTime;

			bool fasterCratesActive = false;
			// Faster crates count only in the second world; while they have time left, the
			// interval halves again, so 30 s becomes 15 s.
			if (_world.Type == WorldType.Second) {
				fasterCratesActive = _fasterCratesController.remainingTime > 0;
				crateSpawnTime = fasterCratesActive ? crateSpawnTime / 2 : crateSpawnTime;
			}
			// The check runs before this frame's delta is added, and the counter resets even if no
			// crate could be placed.
			if (timeCounter > crateSpawnTime) {
				timeCounter = 0;
				SpawnWeightedCrate();
			}
			timeCounter += Time.deltaTime;

			if (_world.Type == World.ActiveWorld) {
				gameDataContext.SetHasHitMaxCrates(false);
				gameDataContext.SetSpawnCrateTimeNormalised(timeCounter, crateSpawnTime);
				// The countdown is rounded up: with a 15 s interval and 3.2 s counted, 11.8 shows
				// as 12.
				gameDataContext.SetSpawnCrateTime(Mathf.CeilToInt(crateSpawnTime - timeCounter), fasterCratesActive);
			}
		}

		/// <summary>
		/// Adding to the counter brings the next spawn closer; nothing is added while the maxCrates
		/// value is true.
		/// </summary>
		public void SubtractTimeFromSpawnTime(float time) {
			if (gameDataContext.GetValue<bool>("maxCrates")) {
				return;
			}
			this.timeCounter += time;
		}

		/// <summary>
		/// A successful mystery roll combined with the more-mystery purchase gives the second
		/// mystery box id. Otherwise better-crate tiers are checked in the order two, three, four,
		/// and the first one owned sets the id. Failing both, the plain mystery or normal id is
		/// used, and the crate cap is respected.
		/// </summary>
		public bool SpawnWeightedCrate() {
			BuildingVO randomCargo = GetWeightedCrate();
			string crateId;

			bool rolledForMysteryBox = dataProvider.RollForMysteryBox(DataProvider.MYSTERY_BOX_SPAWN_ID, _world.Type);

			if (rolledForMysteryBox && dataProvider.HasPurchasedMoreMystery()) {
				crateId = DataProvider.MYSTERY_BOX_SPAWN_ID2;
			}
			else if (dataProvider.HasPurchasedTierTwoBetterCratesIncrease() && !rolledForMysteryBox) {
				crateId = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID2;
			}
			else if (dataProvider.HasPurchasedTierThreeBetterCratesIncrease() && !rolledForMysteryBox) {
				crateId = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID3;
			}
			else if (dataProvider.HasPurchasedTierFourBetterCratesIncrease() && !rolledForMysteryBox) {
				crateId = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID4;
			}
			else {
				crateId = rolledForMysteryBox ? DataProvider.MYSTERY_BOX_SPAWN_ID : DataProvider.CRATE_NORMAL_RESIDENTIAL_ID;
			}

			return SpawnCrate(randomCargo, false, crateId);
		}

		public bool SpawnCrate(BuildingVO buildingData, bool ignoreCrateCount, string crateId, bool wasPurchased = false) {
			CityIntVector2 gridPosition = GetFreeSpawnPoint(buildingData.dimensions);
			return SpawnCrateAt(gridPosition, buildingData, ignoreCrateCount, crateId, wasPurchased);
		}

		/// <summary>
		/// Returns false with no side effects when the cell is off the grid, or when the cap is
		/// reached and ignoreCrateCount is false.
		/// </summary>
		public bool SpawnCrateAt(CityIntVector2 gridPosition, BuildingVO buildingData, bool ignoreCrateCount, string crateId, bool wasPurchased = false) {
			int cratesCount = _world.GetCrateCount(_world.Type);
			WGridController gridController = _world.GridController;

			if (gridController.IsValidX(gridPosition.x) && gridController.IsValidY(gridPosition.y))
			{
				if ((cratesCount < gameConfig.maxCrates) || ignoreCrateCount)
				{
					crateId = ArrangeCrateId(crateId);
					var crateData = dataProvider.GetCrateDataById(crateId);
					Entity entity = crateData.CreateEntity(buildingData, wasPurchased);

					Vector3 position = gridController.GetCellPosition(gridPosition.x, gridPosition.y);
					// The view starts 10 units above its cell so the bounce tween below drops it
					// into place.
					position.y += 10;
					entity.view.view.transform.position = position;

					gridController.LerpEntityToPosition(entity, gridPosition.x, gridPosition.y, true, null, LeanTweenType.easeOutBounce, 1);

					entity.view.SetViewLayerOrder(20);

					GameObject crateFx = ServiceLocator.Instance.GetService<BrataRen.Framework.Pooling.PoolProvider>().RequestGameObject("crateOpenFX");
					crateFx.transform.position = entity.view.view.transform.position;
					
					if (_world.Type == World.ActiveWorld) {
						CityMerge.Audio.AudioController.Inst.PlayEffect("crateAppeared");
					}
					
					// Uncapped spawns are not added to the stored crate_count.
					if (!ignoreCrateCount) {
						cratesCount++;
						dataProvider.OverrideData<int>("crate_count", cratesCount);
					}


					// When this crate filled the last empty cell, the full flag for its world is
					// set.
					if (gridController.GetNumEmptyCells() == 0) {
						if (_world.Type == WorldType.Second) {
							gameDataContext.UpdateSunsetIsFull(true);
						}
						else if (_world.Type == WorldType.First) {
							gameDataContext.UpdateGreenlandIsFull(true);
						}
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only the base normal residential id is swapped, and only in the second world; other ids
		/// pass through unchanged.
		/// </summary>
		private string ArrangeCrateId(string crateId) {

			if (crateId == DataProvider.CRATE_NORMAL_RESIDENTIAL_ID &&
				_world.Type == WorldType.Second) {
				crateId = DataProvider.CRATE_NORMAL_RESIDENTIAL_SUNSET_ID;
			}

			return crateId;
		}

		/// <summary>
		/// Chooses a table entry by cumulative weight. With weights 3 and 1 the total is 4; a roll
		/// of 3.5 skips the first entry (3 is not above 3.5) and picks the second (4). An owned
		/// tier two, three or four replaces the entry's level with 1, 2 or 3, checked in that
		/// order. An empty table throws.
		/// </summary>
		private BuildingVO GetWeightedCrate() {
			float numWeight = 0;
			for (int i = 0; i < this.buildingSpawning.buildings.Length; i++) {
				numWeight += buildingSpawning.buildings[i].weight;
			}
			float weight = Random.Range(0, numWeight);
			numWeight = 0;
			for (int i = 0; i < this.buildingSpawning.buildings.Length; i++) {
				numWeight += buildingSpawning.buildings[i].weight;
				if (numWeight > weight && dataProvider.HasPurchasedTierTwoBetterCratesIncrease()) {
					var buildingTierTwo = dataProvider.GetBuildingDataByTypeAndLevel(this.buildingSpawning.buildings[i].type, _world.Type, 1);
					buildingTierTwo.worldType = _world.Type;
					return buildingTierTwo;
				}
				if (numWeight > weight && dataProvider.HasPurchasedTierThreeBetterCratesIncrease()) {
					var buildingTierThree = dataProvider.GetBuildingDataByTypeAndLevel(this.buildingSpawning.buildings[i].type, _world.Type, 2);
					buildingTierThree.worldType = _world.Type;
					return buildingTierThree;
				}
				if (numWeight > weight && dataProvider.HasPurchasedTierFourBetterCratesIncrease()) {
					var buildingTierFour = dataProvider.GetBuildingDataByTypeAndLevel(this.buildingSpawning.buildings[i].type, _world.Type, 3);
					buildingTierFour.worldType = _world.Type;
					return buildingTierFour;
				}
				if (numWeight > weight) {
					var building = dataProvider.GetBuildingDataByTypeAndLevel(this.buildingSpawning.buildings[i].type, _world.Type, this.buildingSpawning.buildings[i].level);
					building.worldType = _world.Type;
					return building;
				}
			}
			throw new System.InvalidProgramException("Something went wrong with the weight calculations");
		}

		/// <summary>
		/// Validates the randomly chosen cell with the grid's IsValidPosition for the given
		/// dimensions.
		/// </summary>
		public bool HasFreeSpawnPoint(CityIntVector2 dimensions) {
			CityIntVector2 gridPosition = GetFreeSpawnPoint(dimensions);
			return _world.GridController.IsValidPosition(gridPosition.x, gridPosition.y, dimensions);
		}

		//Checks whether one can make more buildings, irresepective of current position
		public bool CanSpawnBuilding(BuildingVO building, bool ignoreCrateCount) {
			// Repeats SpawnCrateAt's grid and cap checks without creating anything.
			CityIntVector2 gridPosition = GetFreeSpawnPoint(building.dimensions);
			int cratesCount = _world.GetCrateCount(_world.Type);
			if (_world.GridController.IsValidX(gridPosition.x) && _world.GridController.IsValidY(gridPosition.y)) {
				if (cratesCount < gameConfig.maxCrates || ignoreCrateCount) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collects every unlocked cell that has no entity and returns one at random, or (-1, -1)
		/// when none is free; each call may pick a different cell.
		/// </summary>
		public CityIntVector2 GetFreeSpawnPoint(CityIntVector2 buildingDimension) {
			WGridController grid = _world.GridController;
			List<Cell> cells = grid.Cells;
			List<Cell> emptyCells = new List<Cell>();

			foreach (var cell in cells) {
				bool isEmpty = grid.GetEntity(cell.coordinate.x, cell.coordinate.y) == null;
				if (isEmpty && cell.isUnlocked) {
					emptyCells.Add(cell);
				}
			}
			if (emptyCells.Count > 0) {
				int randIndex = Random.Range(0, emptyCells.Count);
				return emptyCells[randIndex].coordinate;
			}
			return new CityIntVector2(-1, -1);
		}
	}
}
