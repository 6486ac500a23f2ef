/*
 * Animates UI views in and out with LeanTween, reading the transition type and start and end
 * values from each view's TransitionParameters. TransitionInView and TransitionOutView store the
 * caller's callback and target view on the view's own parameter object. PerformTransition then
 * starts the matching tween and invokes that callback when the tween finishes.
 */
using UnityEngine;
using System;

namespace BrataRen.Framework.UI
{
	public class TransitionController {

		public enum TransitionType
		{
			SlideIn,
			SlideOut,
			FadeIn,
			FadeOut,
			ScaleUp,
			ScaleDown
		}

		/// <summary>
		/// Length in seconds of every tween started here.
		/// </summary>
		private float duration = 0.2f;
		private float bgDuration = 0.15f;

		public TransitionController() {
			
		}

		public void Init() {}

		public void TransitionInView(UIView view, Action<UIView> onComplete) {
			var transitionParameters = view.GetTransitionInParameters();
			// This assignment replaces any onComplete already stored on the view's parameters,
			// including delegates that RegisterView added with +=.
			transitionParameters.onComplete = onComplete;
			transitionParameters.targetView = view;
			PerformTransition(view, transitionParameters);
		}

		public void TransitionOutView(UIView view, Action<UIView> onComplete) {
			var transitionParameters = view.GetTransitionOutParameters();
			transitionParameters.onComplete = onComplete;
			transitionParameters.targetView = view;
			PerformTransition(view, transitionParameters);
		}



		private void PerformTransition(UIView view, TransitionParameters tParams) {
			bool scaleDown = false;

			var viewObject = view.gameObject;
			RectTransform viewObjRect= null;

			LTDescr desc = null;

			switch (tParams.transitionType) {
			case TransitionController.TransitionType.SlideIn:

				// The view snaps to startVal first, so a slide always runs from startVal to endVal
				// in anchored coordinates, using only x and y.
				viewObject.GetComponent<RectTransform>().anchoredPosition = (Vector2)tParams.startVal;

				desc = LeanTween.value (viewObject.gameObject, 
					viewObject.GetComponent<RectTransform> ().anchoredPosition,
					(Vector2)tParams.endVal,
					duration).
				setOnUpdate ((Vector2 val) =>
						{
							viewObject.GetComponent<RectTransform> ().anchoredPosition=val;
						}
					);

				break;
			case TransitionController.TransitionType.SlideOut:

				viewObject.GetComponent<RectTransform>().anchoredPosition = (Vector2)tParams.startVal;

				desc = LeanTween.value (viewObject.gameObject, 
					viewObject.GetComponent<RectTransform> ().anchoredPosition,
					(Vector2)tParams.endVal,
					duration).
				setOnUpdate ((Vector2 val) =>
					{
						viewObject.GetComponent<RectTransform> ().anchoredPosition=val;
					}
				);

				break;
			case TransitionController.TransitionType.FadeIn:
				// Fades need a CanvasGroup on the view and tween alpha from its current value, not
				// from startVal.
				desc = LeanTween.alphaCanvas (viewObject.GetComponent<CanvasGroup>(), 1f, duration).setEase (LeanTweenType.easeOutSine);
				break;
			case TransitionController.TransitionType.FadeOut:
				desc = LeanTween.alphaCanvas (viewObject.GetComponent<CanvasGroup>(), 0f, duration).setEase (LeanTweenType.easeOutSine);
				break;
			case TransitionController.TransitionType.ScaleUp:
				// Scale transitions ignore startVal and endVal and always run between zero and
				// one.
				viewObject.transform.localScale = Vector3.zero;
				desc = LeanTween.scale (viewObject, Vector3.one, duration).setEase (LeanTweenType.easeOutBack);
				break;
			case TransitionController.TransitionType.ScaleDown:
				viewObject.transform.localScale = Vector3.one;
				desc = LeanTween.scale (viewObject, Vector3.zero, duration).setEase (LeanTweenType.easeInBack);
				break;
			default:
				break;       
			}


			// A type with no case leaves desc null, so no tween runs and onComplete is never
			// called.
			if (desc != null)
				desc.setOnComplete (() => {
					OnTweenComplete(tParams);
				});
		}

		public void OnTweenComplete(TransitionParameters tParams) {
			if (tParams.onComplete != null)
				tParams.onComplete.Invoke (tParams.targetView);
		}
	}


}
