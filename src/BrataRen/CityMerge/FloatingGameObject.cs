/*
 * Shows a floating reward: the text and coin rise by moveAmount over moveTime while fading out,
 * and then the object deactivates itself. SetCurrencyType picks the coin or bucks icon by world.
 */
using UnityEngine;
using BrataRen.Framework.SceneAttach;
using TMPro;

namespace BrataRen.CityMerge {
	public class FloatingGameObject : MonoBehaviour {

		public float moveAmount;
		public float moveTime;
		public TextMeshPro TMpro;
		public SpriteRenderer coin;
        public GameObject coinObj;
        public GameObject bucksObj;
 
		public FloatingGameObject (){}

		public void SetText(string text, Color color){
			// A string argument ignores the 0.00 format, so the text appears exactly as passed.
			string parsedString = string.Format("{0:0.00}", text);
			if (TMpro != null) {
				TMpro.text = parsedString;
				TMpro.color = color;
			}
		}

		public void Animate(){
			// Resetting colour and alpha first lets a reused object start fully visible.
			if (coin != null) 
				coin.color = Color.white;
			
			if (TMpro != null) 
				TMpro.alpha = 1;

			// Stops any tweens on this object that are still running from a previous Animate.
			LeanTween.cancel (this.gameObject);

			LeanTween.moveLocalY (this.gameObject, transform.localPosition.y + moveAmount, moveTime).setEase (LeanTweenType.easeOutQuad).setOnComplete 
			(
				()=>{
					gameObject.SetActive(false);
				}
			);

			if (TMpro != null) 
				LeanTween.value (TMpro.gameObject, TMpro.alpha, 0, moveTime).setEase (LeanTweenType.easeInCubic).setOnUpdate 
				(
					(float val)=>{
						TMpro.alpha = val;
					}
				);

			if(coin != null)
				LeanTween.color (coin.gameObject, new Color (1,1,1,0), moveTime).setEase (LeanTweenType.easeInCubic);
		}

        public void SetCurrencyType(WorldArea.WorldType type)
        {
            // Does nothing unless both icons are assigned; a world other than First or Second
            // hides both.
            if(bucksObj != null && coinObj != null)
            {
                if(type == WorldArea.WorldType.First)
                {
                    bucksObj.SetActive(false);
                    coinObj.SetActive(true);
                }
               else if(type == WorldArea.WorldType.Second)
                {
                    coinObj.SetActive(false);
                    bucksObj.SetActive(true);
                } else
                {
                    bucksObj.SetActive(false);
                    coinObj.SetActive(false);
                }
            }
        }
	}
}
