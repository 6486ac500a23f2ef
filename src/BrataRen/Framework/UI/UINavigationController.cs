/*
 * Keeps a stack of shown views on top of a registry of all views and a map from view IDs to
 * IUIController. PushView activates a view, notifies its controller and transitions it in. PopView
 * and CloseView notify the controller, start the out transition and drop the view from the stack;
 * the completion callback then deactivates it. Views register themselves from UIView.Awake, so a
 * view can only be pushed by ID after that has run. Views whose tween is running are kept in
 * inTransition until their callback fires.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace BrataRen.Framework.UI
{
	public class UINavigationController : MonoBehaviour
	{
	
		protected TransitionController transitionController;
		/// <summary>
		/// Stack of shown views, with the last element as the top. It is created in Awake, so stack
		/// calls made before Awake fail.
		/// </summary>
		protected List<UIView> navigationViews;

		/// <summary>
		/// Every registered view, shown or hidden, looked up by viewId.
		/// </summary>
		protected List<UIView> allViews = new List<UIView>();
		protected Dictionary<string, IUIController> uiControllers = new Dictionary<string,IUIController> ();

		private UIEventSystem uiEventSystem;

		/// <summary>
		/// Views whose tween has not finished; IsInTransition reports whether any remain.
		/// </summary>
		private List<UIView> inTransition = new List<UIView>();

		protected UIView top {
			get { 
				return navigationViews.Count > 0 ? navigationViews [navigationViews.Count - 1] : null;
			}
		}

		public bool IsShowingPanel()
		{
			return top != null;
		}
		public UIEventSystem EventSystem {
			get {
				if (uiEventSystem == null) {
					uiEventSystem = FindObjectOfType<UIEventSystem> ();
				}
				return uiEventSystem;
			}
		}

		protected virtual void Awake ()
		{
			navigationViews = new List<UIView> ();
			transitionController = new TransitionController ();
		}

		protected virtual void Start ()
		{
		}

		protected virtual bool IsInTransition() {
			return inTransition.Count > 0;
		}

		/// <summary>
		/// Returns the first controller of type T in dictionary enumeration order, or default(T)
		/// when none matches.
		/// </summary>
		public T GetController<T>() where T: IUIController {
			foreach (var pair in uiControllers) {
				if (pair.Value is T) {
					return (T)pair.Value;
				}
			}

			return default(T);
		}

		protected IUIController GetController(string viewId) {
			foreach (var pair in uiControllers) {
				if (pair.Key == viewId) {
					return pair.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// A second controller for the same viewId is logged and ignored, so the first registration
		/// wins.
		/// </summary>
		public virtual void RegisterController(IUIController controller, string viewId) {
			if (!uiControllers.ContainsKey (viewId)) {
				Debug.LogFormat ("Registering controller to view: {0}", viewId);
				uiControllers.Add (viewId, controller);
			} else {
				Debug.LogFormat ("There is already a controller attached to {0}, handle stuff from there, sorry", viewId);
			}
		}

		public virtual void RegisterView(UIView view)
		{
			// Registering the same view object twice has no effect.
			if (IsViewRegistered (view))
				return;
			Debug.LogFormat ("Registering view with ID: {0}", view.viewId);
			allViews.Add(view);
			// Views that are not alwaysShow start hidden until pushed.
			if(!view.alwaysShow)
				view.gameObject.SetActive (false);
			view.GetTransitionInParameters ().onComplete += (UIView v) => {
				view.gameObject.SetActive (true);
			};

			view.GetTransitionOutParameters ().onComplete += (UIView v) => {
				view.gameObject.SetActive (false);
			};
		}

		public T GetRegisteredView<T>(string viewId) where T: UIView {
			var view = allViews.Find(o => o.viewId.Equals(viewId));
			return (T)view;
		}

		public virtual bool IsViewRegistered(UIView view) {
			return allViews.Find(o => o == view) != null;
		}

		protected virtual bool IsViewRegistered(string viewId) {
			return allViews.Find(o => o.viewId.Equals(viewId)) != null;
		}

		protected virtual UIView GetRegisteredViewById(string viewId) {
			return allViews.Find(o => o.viewId.Equals(viewId));
		}

		public virtual void PushView(string viewId, bool transitionOutTop = false)
		{

			// Unknown IDs are ignored without a log.
			if (!IsViewRegistered (viewId))
				return;

			PushView(GetRegisteredViewById(viewId), transitionOutTop);
		}

		public virtual void PushView(UIView screen, bool transitionOutTop = false)
		{
			// With transitionOutTop the previous top animates out but stays on the stack, so a
			// later pop brings it back.
			if (top != null && transitionOutTop) {
				AddViewInTransition(top);
				transitionController.TransitionOutView (top, OnTransitionOutComplete);
			}

			// The controller hears OnViewAppear before the view is activated and pushed.
			var c = GetController(screen.viewId);
			if (c != null) {
				c.OnViewAppear ();
			}

			screen.gameObject.SetActive (true);
			navigationViews.Add(screen);



			// top is now the screen just added.
			AddViewInTransition(top);
			transitionController.TransitionInView (top, OnTransitionInComplete);

		}


		public virtual void PopView()
		{
			if (navigationViews.Count > 0)
			{
				// An alwaysShow top cannot be popped; the stack is left unchanged.
				if (top.alwaysShow) return;

				var c = GetController(top.viewId);
				if (c != null) {
					c.OnViewDisappear ();
				}
				AddViewInTransition(top);
				transitionController.TransitionOutView (top, OnTransitionOutComplete);
				// The view leaves the stack while its out tween is still running, and the view
				// below transitions back in. For a stack [A, B], B animates out, A animates in and
				// the stack becomes [A].
				navigationViews.RemoveAt(navigationViews.Count - 1);

				if (navigationViews.Count > 0) {
					AddViewInTransition(top);
					transitionController.TransitionInView (top, OnTransitionInComplete);
				}
			}
		}

		private void AddViewInTransition(UIView view) {
			if (inTransition.Contains (view))
				return;
			inTransition.Add (view);
		}

		public virtual void CloseView(string viewId)
		{
			
			// Unlike PopView, this can close a view anywhere in the stack and does not re-show the
			// view beneath it.
			var view = GetViewInStack(viewId);

			if (view == null || view.alwaysShow)
				return;


			var c = GetController(view.viewId);
			if (c != null) {
				c.OnViewDisappear ();
			}
			AddViewInTransition(view);
			transitionController.TransitionOutView (view, OnTransitionOutComplete);
			navigationViews.Remove(view);



		}

		public virtual void CloseCurrentView() {
			if (navigationViews.Count > 0) {
				var view = navigationViews [navigationViews.Count - 1];
				CloseView (view.viewId);
			}
		}

		protected void RemoveViewFromStack(string viewId)
		{
			if (!IsViewInStack (viewId))
				return;

			
			navigationViews.Remove(GetViewInStack(viewId));
		}

		protected UIView GetViewInStack(string viewId)
		{
			return navigationViews.Find (o => o.viewId == viewId);
		}

		protected bool IsViewInStack(string viewId)
		{
			return GetViewInStack (viewId) != null;
		}

		protected virtual void OnTransitionInComplete(UIView view) {
			inTransition.Remove (view);
			Debug.Log ("On transition in complete");
		}

		protected virtual void OnTransitionOutComplete(UIView view) {
			// Deactivating only here, after the tween, keeps the out animation visible.
			view.gameObject.SetActive (false);
			inTransition.Remove (view);
			Debug.Log ("On transition out complete");
		}


	}

}
