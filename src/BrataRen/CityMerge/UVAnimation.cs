/*
 * Scrolls a RawImage's texture vertically by moving its UV rect's y offset every frame and
 * wrapping it back to zero once past one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge
{
    public class UVAnimation : MonoBehaviour
    {
        private RawImage image;
        public float animationSpeed;


        private void Awake()
        {
            image = GetComponent<RawImage>();
        }

        // Update is called once per frame
        void Update()
        {
            Rect offset = image.uvRect;
            offset.y += Time.deltaTime * animationSpeed;
            // Resetting to 0 drops the overshoot, so 1.03 becomes 0.
            if (offset.y > 1f)
                offset.y = 0;
            image.uvRect = offset;
        }
    }
}
