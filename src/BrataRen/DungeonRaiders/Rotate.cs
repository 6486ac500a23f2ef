/*
 * Spins its object about its local z axis at RotationSpeed degrees per second of scaled time.
 */
using UnityEngine;

namespace BrataRen.DungeonRaiders {
	public class Rotate : MonoBehaviour {
		[SerializeField]
		private float RotationSpeed;

		public Rotate () {}

		void Update () {
			transform.Rotate (Vector3.forward * RotationSpeed * Time.deltaTime);
		}

	}
}
