/*
 * Posts GramAnalytics payloads as JSON over HTTP from a coroutine. The public methods serialize
 * the event to UTF-8 bytes and hand a request coroutine to the SceneAdapter. That coroutine polls
 * the request until it is done or times out, then calls one of the two callbacks.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

using System.Collections.Generic;
using Newtonsoft.Json;

using BrataRen.Framework.Services.Analytics;

namespace BrataRen.Framework.Services.Analytics
{
public static class HTTPAdapter
{
	private const int TIMEOUT = 5;
	
	public static void SendEvent(SceneAdapter adapter, GAConfig config, Event anEvent, Action onSuccess, Action onFailure) {
		adapter.AttachCoroutine(SendEvent(config, anEvent, onSuccess, onFailure));
	}

	/// <summary>
	/// This is not an iterator itself: serialization runs at the moment the public overload is
	/// called, and only Request is deferred.
	/// </summary>
	static IEnumerator SendEvent(GAConfig config, Event anEvent, Action onSuccess, Action onFailure) {
		string JsonEvent = JsonConvert.SerializeObject(anEvent);
		UTF8Encoding encoding = new UTF8Encoding();
		byte[] postData = encoding.GetBytes(JsonEvent);
		return Request(config.AnalyticsEndpoint, postData, onSuccess, onFailure);
	}

	public static void SendAttribution(SceneAdapter adapter, GAConfig config, Event attributionEvent, Action onSuccess, Action onFailure) {
		adapter.AttachCoroutine(SendAttribution(config, attributionEvent, onSuccess, onFailure));
	}

	static IEnumerator SendAttribution(GAConfig config, Event attributionEvent, Action onSuccess, Action onFailure) {
		string json = JsonConvert.SerializeObject(attributionEvent);
		UTF8Encoding encoding = new UTF8Encoding();
		byte[] postData = encoding.GetBytes(json);
		return Request(config.AttributionEndPoint, postData, onSuccess, onFailure);
	}

	static IEnumerator Request(string url, byte[] postData, Action onSuccess, Action onFailure) {
		WWW www = new WWW(url, postData);
		float timer = 0;

		// Counts unscaled time, so a time scale of zero does not stall the 5-second limit. On
		// timeout the loop exits with the request still pending, and the outcome goes through the
		// same check below.
		while (!www.isDone && timer < TIMEOUT) {
			timer += Time.unscaledDeltaTime;
			yield return null;
		}

		// Success needs both no error and a body of exactly ok.
		if (www.error == null && www.text == "ok") {
			onSuccess();
		} else {
			Debug.LogWarning("[GA, HTTP] There was an error sending event, event will be buffered in local storage. Details: " + www.error + " Code: " + GetStatusCode(www));
			onFailure();
		}
		www.Dispose();
	}

	/// <summary>
	/// Parses the status line; for example, HTTP/1.1 404 Not Found gives 404. Returns 0 when there
	/// are no headers or the line does not match.
	/// </summary>
	private static int GetStatusCode(WWW www) {
		int result = 0;
		if (www.responseHeaders.Count > 0) {
			string statusline = www.responseHeaders["STATUS"];
			Regex pattern = new Regex(@"^HTTP/\d+\.\d+ (\d{3})");
			Match m = pattern.Match(statusline);
			if (m.Success) { result = int.Parse(m.Groups[1].ToString()); }
		}
		return result;
	}
}
}
