/*
 * Settings object for the GramAnalytics client, filled through public fields or through chainable
 * setters that return the same instance. Device, OS and timezone are captured when the object is
 * constructed, and the endpoints are derived from Env on each read.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using BrataRen.Framework.Services.Analytics;

public class GAConfig
{
	private const string					SDK_VERSION				 	= "0.5.4-p1";
	private const string					ANALYTICS_URL_PROD 			= "https://analytics.example/";
	private const   string					ANALYTICS_URL_SANDBOX 	  	= "https://analytics-sandbox.example/";

	public const    Mode					DEBUG 				  		= Mode.DEBUG;
	public const    Mode					PROD 				  		= Mode.PROD;
	
	public Mode								Mode;
	public string							UserUniqueId;
	public string							IDFA;
	public string							ApplicationId;
	public string							ApplicationVersion;
	public string							Device										= SystemInfo.deviceModel;
	public string							OS											= SystemInfo.operatingSystem;
	/// <summary>
	/// The UTC offset at construction time as a TimeSpan string, for example 03:00:00 for three
	/// hours ahead or -05:00:00 for five behind. It does not follow later clock or zone changes.
	/// </summary>
	public string							Timezone									= TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).ToString();
	public BrataRen.Framework.Services.Analytics.Environment			Env				= BrataRen.Framework.Services.Analytics.Environment.Production;
	public BufferType																		bufferType;

	public Dictionary<string, Func<string>>	PayloadAdditions							= new Dictionary<string, Func<string>> ();

	public GAConfig (bool setEnvAutomatically = true)
	{
		if (setEnvAutomatically) {
			SetEnvironmentAutomatically();
		}
	}

	public string							SDKVersion {
		get {
			return SDK_VERSION;
		}
	}

	public string							AnalyticsEndpoint {
		get {
			// Any Env other than Production selects the sandbox URL; Mode has no effect on the
			// choice.
			return Env == BrataRen.Framework.Services.Analytics.Environment.Production ? ANALYTICS_URL_PROD : ANALYTICS_URL_SANDBOX;
		}
	}

	public string							AttributionEndPoint {
		get {
			// Appends the id-mapping path to whichever base URL AnalyticsEndpoint returns.
			return AnalyticsEndpoint + "id-mapping";
		}
	}

	public GAConfig SetApplicationId(string appId)
	{
		this.ApplicationId = appId;
		return this;
	}

	public GAConfig SetMode(Mode mode)
	{
		this.Mode = mode;
		return this;
	}

	public GAConfig SetUserId(string userId)
	{
		this.UserUniqueId = userId;
		return this;
	}

	public GAConfig SetIDFA(string idfa)
	{
		this.IDFA = idfa;
		return this;
	}

	public GAConfig SetApplicationVersion(string applicationVersion)
	{
		this.ApplicationVersion = applicationVersion;
		return this;
	}

	public GAConfig AddToPayload(string key, Func<string> valueMethod)
	{
		// Dictionary.Add throws ArgumentException on a duplicate key.
		PayloadAdditions.Add(key, valueMethod);
		return this;
	}

	public GAConfig SetEnvironment(BrataRen.Framework.Services.Analytics.Environment value)
	{ 
		this.Env = value;
		return this;
	}

	public GAConfig SetBuffertype(BufferType i_bufferType)
	{
		this.bufferType = i_bufferType;
		return this;
	}

		/// <summary>
		/// Sets Production unconditionally, so the constructor flag only decides whether Env is
		/// assigned the value it already defaults to.
		/// </summary>
		public void SetEnvironmentAutomatically(){
				this.Env = BrataRen.Framework.Services.Analytics.Environment.Production;
		} 

}
