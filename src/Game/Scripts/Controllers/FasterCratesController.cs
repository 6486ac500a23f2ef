/*
 * Counts down the faster-crates boost in whole seconds; CrateSpawnController reads remainingTime
 * to halve the second world's spawn interval.
 */
using Entitas;
using BrataRen.CityMerge.Data;
using UnityEngine;

namespace Game.Scripts.Controllers {
	public class FasterCratesController : IInitializeSystem, IExecuteSystem {

		private readonly GameDataContext gameDataContext;
		private readonly DataProvider _dataProvider;

		public float remainingTime;
		float timeCounter;
		bool active;
		float waitTime = 1;

		public FasterCratesController(GameDataContext gameDataContext, DataProvider dataProvider) {
			this._dataProvider = dataProvider;
			this.gameDataContext = gameDataContext;
		}

		public void Initialize() {
			remainingTime = _dataProvider.GetFasterCrateRemainigTime();
			Debug.Log(" başladı : " + remainingTime);

		}

		public void Execute() {
			if (remainingTime <= 0) {
				return;
			}

			if (!active) {
				active = true;
				gameDataContext.UpdateCrateTimerActive(true);
				gameDataContext.UpdateCrateTimerRemaining(remainingTime);
			}

			// One second comes off each time more than waitTime has built up, and the time is
			// saved only when it reaches zero.
			if (timeCounter > waitTime) {
				remainingTime -= 1;
				timeCounter = 0;
				gameDataContext.UpdateCrateTimerRemaining(remainingTime);
				if (remainingTime <= 0) {
					active = false;
					gameDataContext.UpdateCrateTimerActive(false);
					_dataProvider.SaveFasterCrateRemainingTime(remainingTime);
				}
			}
			timeCounter += Time.deltaTime;
		}
	}
}
