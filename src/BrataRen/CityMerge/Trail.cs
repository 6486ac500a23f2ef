/*
 * Moves a particle trail from a start point to an end point over a set duration, bending it
 * sideways along a half-sine arc. It then plays an end explosion and deactivates itself after a
 * delay. Move must be called first: it stores the endpoints, resets progress and unfreezes Update.
 * Update then advances the normalized progress each frame until it passes 1.
 */
using UnityEngine;

namespace BrataRen.CityMerge
{
    
    public class Trail : MonoBehaviour
    {

        [SerializeField]
        private float destroyDelay;

        [Header("Trail particles")]
        [SerializeField]
        private ParticleSystem trailHead;
        [SerializeField]
        private ParticleSystem trailTail;


        [Header("End explosion particles")]
        [SerializeField]
        private GameObject explosionParent;
        [SerializeField]
        private ParticleSystem explostionRing;
        
        private Vector3 startPos;
        private Vector3 endPos;
        private float duration;

        private const float maxAmplitude = 2.0f;    // max deviation from original positons in each direction
        /// <summary>
        /// Normalized progress along the path, 0 at the start and past 1 when done; starting at 1
        /// while frozen keeps Update idle until Move runs.
        /// </summary>
        float timeCounter = 1.0f;
        bool freezeTrail = true;

        float direction
        {
            get
            {
                float deltaStart = startPos.x - endPos.x;
                return Mathf.Sign(deltaStart);
            }
        }
                
        /// <summary>
        /// Reduces to min(|2 - (start.x - end.x)|, 2); e.g. start.x 5 and end.x 4 give |2 - 1| = 1.
        /// </summary>
        float deltaX
        {
            get
            {
                float deltaStart = startPos.x - endPos.x;
                return Mathf.Clamp(Mathf.Abs(direction*maxAmplitude - direction*deltaStart), 0.0f, maxAmplitude);
               
            }
        }

        /// <summary>
        /// A vertical gap is capped at 1 before scaling, so this ranges 0 to maxAmplitude; e.g. a
        /// gap of 0.5 gives 1.
        /// </summary>
        float deltaY 
        {
            get
            {
                return Mathf.Clamp01( Mathf.Abs(startPos.y - endPos.y))* maxAmplitude;
            }

        }

        /// <summary>
        /// Signed sideways peak of the arc; e.g. with deltaY 1 and deltaX 1 and direction 1 the
        /// peak is 1 - 0.5 = 0.5.
        /// </summary>
        float amplitude 
        {
            get 
            {
                return direction*(deltaY - deltaX/2.0f);
            }
        }

        public void Move(Vector3 startPos, Vector3 endPos, float duration)
        {
            this.startPos = startPos;
            this.endPos = endPos;
            this.duration = duration;

            gameObject.transform.position = startPos;
            timeCounter = 0.0f;
            trailHead.Play();
            trailTail.Play();
            freezeTrail = false;
        }

        void Update()
        {
            if (freezeTrail)
                return;
                
            if (timeCounter > 1.0f)
            {
                freezeTrail = true;
                explosionParent.SetActive(true);
                explostionRing.Play();
                StartCoroutine(DelayCleanup());
            }
                           
            // The angle runs from 0 to pi as progress runs from 0 to 1, so the sideways offset is
            // 0 at both ends and peaks halfway.
            var angle = Mathf.Lerp(0.0f, Mathf.PI*Mathf.Rad2Deg, timeCounter)*Mathf.Deg2Rad;
            float deltaX = amplitude * Mathf.Sin(angle);

            // Both Lerps clamp progress to 1, so the frame that triggers the explosion still
            // places the trail exactly at endPos.
            gameObject.transform.position = Vector3.Lerp(startPos, endPos, timeCounter) + new Vector3(deltaX, 0.0f, 0.0f);
            timeCounter += Time.deltaTime/duration;            
        }
        
        System.Collections.IEnumerator DelayCleanup()
        {
            yield return new WaitForSeconds(destroyDelay);
            explosionParent.SetActive(false);
            gameObject.SetActive(false);
        }

        
    }
}
