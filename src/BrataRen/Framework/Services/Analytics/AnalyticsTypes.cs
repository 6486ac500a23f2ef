/*
 * The small shared pieces of the analytics service: the environment and modes read from the
 * "AnalyticsService" context, the kinds of GA event, the service interface, the event categories
 * and the app version GA reports (the one kept by VersionManager).
 */
namespace BrataRen.Framework.Services.Analytics
{
    using System;
    using System.Collections.Generic;

    /// <summary>Production posts to the GA production endpoint and Adjust production; Sandbox to the sandbox ones.</summary>
    public enum Environment { Sandbox, Production }

    /// <summary>SYNC selects BufferSync (one request in flight), ASYNC selects BufferAsync.</summary>
    public enum BufferType { SYNC, ASYNC }

    /// <summary>DEBUG turns on GA's verbose logging.</summary>
    public enum Mode { DEBUG, PROD }

    public enum EventType { EVENT, REVENUE, SERVER_REVENUE, INSTALL, LOGIN }

    public interface IAnalytics
    {
        bool IsReady();
        void TrackEvent(string eventName, Dictionary<string, string> eventData = null);
        void TrackRevenue(int amount, Dictionary<string, string> parameters = null);
        object CreateServerRevenueEvent(string i_implementation, int i_amount, Dictionary<string, string> i_parameters = null);
        void AddConfigFromContext(string key, Func<string> data);
    }

    public static class AnalyticsEvents
    {
        public const string UI = "ui";
    }

    public static class AppSettings
    {
        public static string version { get { return BrataRen.CityMerge.VersionManager.APP_VERSION; } }
    }
}
