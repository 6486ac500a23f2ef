/*
 * Lets plain classes run coroutines and hear application pauses: a hidden behaviour, made on
 * first use and kept across scene loads, runs the coroutines and forwards OnApplicationPause to
 * the listeners. Listeners may be added or removed from any thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.SceneAttach
{
	public static class SceneAttachment
	{
		private static SceneAttachmentBehaviour host;
		private static readonly List<Action<bool>> pauseListeners = new List<Action<bool>>();

		private static SceneAttachmentBehaviour EnsureHost()
		{
			if (host == null)
			{
				var gameObject = new GameObject("_scene_attachment");
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
				host = gameObject.AddComponent<SceneAttachmentBehaviour>();
			}
			return host;
		}

		public static Coroutine AttachCoroutine(IEnumerator routine)
		{
			return EnsureHost().StartCoroutine(routine);
		}

		public static void KillCoroutine(Coroutine coroutine)
		{
			if (coroutine != null && host != null)
			{
				host.StopCoroutine(coroutine);
			}
		}

		public static void AddPauseListener(Action<bool> onPause)
		{
			lock (pauseListeners)
			{
				pauseListeners.Add(onPause);
			}
			EnsureHost();
		}

		public static void RemovePauseListener(Action<bool> onPause)
		{
			lock (pauseListeners)
			{
				pauseListeners.Remove(onPause);
			}
		}

		internal static void NotifyPause(bool paused)
		{
			Action<bool>[] listeners;
			lock (pauseListeners)
			{
				listeners = pauseListeners.ToArray();
			}
			foreach (var listener in listeners)
			{
				listener(paused);
			}
		}
	}

	public class SceneAttachmentBehaviour : MonoBehaviour
	{
		void OnApplicationPause(bool paused)
		{
			SceneAttachment.NotifyPause(paused);
		}
	}
}
