/*
 * Smooths frame time with a 10% moving average: an average of 0.02 followed by a 0.03 frame gives
 * 0.021, about 47.6 fps.
 */
using UnityEngine;

namespace BrataRen.CityMerge.FPS {
	public class FramePerSecond {

		private float deltaTime = 0.0f;
		public static float fps { get; private set; }

		public FramePerSecond (){ }

		public void Update()
		{
			deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

			float msec = deltaTime * 1000.0f;
			fps = 1.0f / deltaTime;
		}
	}
}
