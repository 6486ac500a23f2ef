/*
 * Fills the analytics context with the environment, buffering mode, application ID and Adjust
 * tokens, and opens an empty notification context.
 */
using System.Collections.Generic;
using BrataRen.Framework.Context;
using BrataRen.Framework.Notification;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.CityMerge
{
	public static class ContextInitializer
	{
		public static void Initialize()
		{
			// Must run before the services are built, because CityMergeServices reads the
			// application ID back from this context by key; the custom event token map starts out
			// empty.
			ContextBuilder.Create()
				.BeginContext(AnalyticsServiceConstants.CONTEXT_NAME)
					.PutData(AnalyticsServiceConstants.ENVIRONMENT, Environment.Production, false)
					.PutData(AnalyticsServiceConstants.BUFFER_TYPE, BufferType.ASYNC, false)
					.PutData(AnalyticsServiceConstants.APPLICATION_ID, "YOUR_APPLICATION_ID", false)
					.PutData(AnalyticsServiceConstants.ADJUST_APP_TOKEN, "YOUR_ADJUST_APP_TOKEN", false)
					.PutData(AnalyticsServiceConstants.ADJUST_ATTRIBUTION_EVENT_TOKEN, "...", false)
					.PutData(AnalyticsServiceConstants.ADJUST_REVENUE_EVENT_TOKEN, "...", false)
					.PutData(AnalyticsServiceConstants.ADJUST_CUSTOM_EVENT_TOKEN_MAP, new Dictionary<string, string>(), false)
				.EndContext()
				.BeginContext(NotificationServiceConstants.CONTEXT_NAME)
				.EndContext();
		}
	}
}
