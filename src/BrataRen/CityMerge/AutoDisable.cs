/*
 * Deactivates or destroys its object once lifeTime seconds have passed since it was last enabled,
 * counting either scaled or real time.
 */
using UnityEngine;

namespace BrataRen.CityMerge {
	public class AutoDisable : MonoBehaviour {

		public float lifeTime;
		public bool ignoreTimeScale;
		public bool destroy;
		WaitForSeconds delayDisable;
		WaitForSecondsRealtime delayDisableRealtime;
		float timeCounter;

		void Awake(){
			delayDisable = new WaitForSeconds (lifeTime);
			delayDisableRealtime = new WaitForSecondsRealtime (lifeTime);
		}

		void OnEnable(){
			// Resetting here gives each reactivation its full lifetime.
			timeCounter = 0;
		}

		void Update () {
			if (timeCounter < lifeTime) {
				timeCounter += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
				return;
			}

			if (destroy) {
				GameObject.Destroy (this.gameObject);
				return;
			}

			gameObject.SetActive (false);
		}

	}
}
