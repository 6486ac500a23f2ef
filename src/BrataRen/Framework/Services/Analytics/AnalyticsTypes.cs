/*
 * The small shared pieces of the analytics service: the environment and modes read from the
 * "AnalyticsService" context, the kinds of GA event, the service interface, the event categories
 * and the app version GA reports (the one kept by VersionManager).
 */
namespace BrataRen.Framework.Services.Analytics
{
    /// <summary>Production selects Adjust production and GA's PROD mode; Sandbox selects Adjust's sandbox and DEBUG mode.</summary>
    public enum Environment { Sandbox, Production }

    /// <summary>SYNC selects BufferSync (one request in flight), ASYNC selects BufferAsync.</summary>
    public enum BufferType { SYNC, ASYNC }

    /// <summary>DEBUG turns on GA's verbose logging.</summary>
    public enum Mode { DEBUG, PROD }

    public enum EventType { EVENT, REVENUE, SERVER_REVENUE, INSTALL, LOGIN }

    public interface IAnalytics
    {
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
