/*
 * Runs coroutines for plain classes (the receipt verifier's web request) on the scene attachment's hidden behaviour.
 */
using System.Collections;
using BrataRen.Framework.SceneAttach;
using UnityEngine;

namespace BrataRen.Framework.CoroutineController
{
	public interface ICoroutineController
	{
		Coroutine StartCoroutine(IEnumerator routine);
	}

	public class CoroutineContollerImpl : ICoroutineController
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return SceneAttachment.AttachCoroutine(routine);
		}
	}
}
