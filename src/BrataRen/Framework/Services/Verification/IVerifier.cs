/*
 * Server-side receipt verification: a verifier builds a receipt from its fields and posts it, with the revenue
 * event as Base64, to the verification server. The callback gets whether the server accepted it and, when it did
 * not, an error that says why.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Verification
{
	public interface IReceipt
	{
	}

	public interface IVerifier
	{
		IReceipt createReceiptFromDictionary(Dictionary<string, string> fields);
		string GetApiUrl();
		void Verify(IReceipt receipt, Action<bool, VerificationError> onVerified, string base64Data);
	}

	public class VerificationError
	{
		public readonly string type;
		public readonly string message;

		public VerificationError(string type, string message)
		{
			this.type = type;
			this.message = message;
		}
	}
}
