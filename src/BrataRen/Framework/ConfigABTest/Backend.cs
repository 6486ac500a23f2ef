/*
 * Runs a Unity WWW request inside a coroutine attached through SceneAttachment and exposes the
 * result as an RSG promise. The promise is rejected when there is no connectivity, on timeout or
 * when WWW reports an error, and resolved with the response text otherwise. _timer is an instance
 * field: each Request and Ping reset it, and every running Connect loop advances it.
 */
namespace BrataRen.Framework.ConfigABTest {
	using RSG;
	using System;
	using UnityEngine;
	using BrataRen.Framework.SceneAttach;
	using System.Collections;

	/// <summary>
	/// Manages connection with BACKEND.
	/// </summary>
	public class Backend {
		/// <summary>
		/// Five seconds measured with unscaled time, so setting Time.timeScale to 0 does not stop
		/// the timeout.
		/// </summary>
		const float CONNECTION_TIMEOUT = 5f;
		float _timer;
		Action<float> _progress;

		/// <summary>
		/// Initializes a new instance of the <see cref="Backend"/> class.
		/// </summary>
		/// <param name="progress">Delegate function with Float param to return request progress.</param>
		public Backend(Action<float> progress = null) {
			_progress = progress;
		}

		/// <summary>
		/// Manages web request call with Backend protocol
		/// </summary>
		/// <returns>Promise.</returns>
		/// <param name="url">URL.</param>
		/// <param name="postData">Post data.</param>
		protected IPromise<string> Request(string url, byte[] postData = null) {
			_timer = 0;
			return new Promise<string>((resolve, reject) => {
				SceneAttachment.AttachCoroutine(Connect(url, resolve, reject, postData));
			});
		}

		/// <summary>
		/// Ping server. then return. for Verify reachability.
		/// </summary>
		/// <returns>Promise.</returns>
		protected IPromise<string> Ping() {
			_timer = 0;
			return new Promise<string>((resolve, reject) => {
				// A ping is a GET to the A/B test endpoint stored in ConfigABTestUtil. Its
				// response text is resolved like any other request.
				SceneAttachment.AttachCoroutine(Connect(ConfigABTestUtil.abtestEP, resolve, reject));
			});
		}

		/// <summary>
		/// Handles Web Request and make connection with server.
		/// </summary>
		/// <returns>The connection.</returns>
		/// <param name="url">URL.</param>
		/// <param name="resolve">Resolve.</param>
		/// <param name="reject">Reject.</param>
		/// <param name="postData">Post data.</param>
		IEnumerator Connect(string url, Action<string> resolve, Action<Exception> reject, byte[] postData = null) {
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				reject(new Exception("No Connection."));
				yield break;
			}

            // No post data means a GET request; post data makes WWW send a POST.
            WWW www = postData == null ? new WWW(url) : new WWW(url, postData);
			while (!www.isDone) {
				_timer += UnityEngine.Time.unscaledDeltaTime;
				if (_timer > CONNECTION_TIMEOUT) {
					// Disposing aborts the transfer before the promise is rejected.
					www.Dispose();
					reject(new Exception("Connection time out."));
					yield break;
				}
				if (_progress != null) {
					_progress(www.progress);
				}
				yield return null;
			}
			yield return www;
			// A null or empty error means success. A final progress of 1 is reported only after
			// resolve, and only on success.
			if (string.IsNullOrEmpty(www.error)) {
				resolve(www.text);
				if (_progress != null) {
					_progress(1);
				}
			} else {
				reject(new Exception(www.error));
			}
			www.Dispose();
		}
	}
}
