/*
 * Makes the receipt verifier for a platform ("ios" or "android"); any other platform has none. The verifier posts
 * one JSON object, the receipt fields plus "platform" and "data" (the Base64 revenue event), to API_URL and reads
 * back {"verified": bool, "type": string, "message": string}. A network error or an unreadable answer counts as
 * not verified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BrataRen.Framework.CoroutineController;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.Framework.Services.Verification
{
	public static class VerifierFactory
	{
		public static IVerifier create(string platform, ICoroutineController controller)
		{
			return (platform == "ios" || platform == "android") ? new ReceiptVerifier(platform, controller) : null;
		}
	}

	class Receipt : IReceipt
	{
		public Dictionary<string, string> fields;
	}

	class ReceiptVerifier : IVerifier
	{
		// Placeholder host of the receipt verification server.
		const string API_URL = "https://verification.example/verify";

		class Answer
		{
			public bool verified;
			public string type;
			public string message;
		}

		readonly string platform;
		readonly ICoroutineController controller;

		public ReceiptVerifier(string platform, ICoroutineController controller)
		{
			this.platform = platform;
			this.controller = controller;
		}

		public IReceipt createReceiptFromDictionary(Dictionary<string, string> fields)
		{
			return new Receipt { fields = new Dictionary<string, string>(fields) };
		}

		public string GetApiUrl()
		{
			return API_URL;
		}

		public void Verify(IReceipt receipt, Action<bool, VerificationError> onVerified, string base64Data)
		{
			var body = new Dictionary<string, string>(((Receipt)receipt).fields) { { "platform", platform }, { "data", base64Data } };
			controller.StartCoroutine(Post(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body)), onVerified));
		}

		IEnumerator Post(byte[] body, Action<bool, VerificationError> onVerified)
		{
			var www = new WWW(API_URL, body);
			yield return www;
			if (!string.IsNullOrEmpty(www.error))
			{
				onVerified(false, new VerificationError("network", www.error));
				yield break;
			}
			Answer answer = null;
			try { answer = JsonConvert.DeserializeObject<Answer>(www.text); } catch (JsonException) { }
			if (answer == null)
				onVerified(false, new VerificationError("invalid_response", www.text));
			else
				onVerified(answer.verified, answer.verified ? null : new VerificationError(answer.type, answer.message));
		}
	}
}
