/*
 * Gives a play session an index and a start time, both kept in the shared store. A new Session
 * continues the previous index and start time when the stored end time is less than 300 (5 * 60)
 * Util.GetTime units ago. Otherwise it takes the next index and a fresh start time. Example: a
 * session that ended at 1000 and is resumed at 1200 keeps its index, while a resume at 1400 gets
 * index + 1.
 */
namespace BrataRen.Framework.Services.Analytics
{
    using BrataRen.Framework.Services.Analytics.Lib;
    using BrataRen.Framework.Services.Analytics.Lib.File;
    
    public class Session
    {
        private const long IS_NEW_SESSION_AFTER_SECS = 5 * 60;
        private const string SESSION_INDEX_KEY = "lastSessionIndex";
        private const string SESSION_START_KEY = "lastSessionStartTime";
        private const string SESSION_END_KEY = "lastSessionEndTime";

        private readonly DictionaryFile _persistence;

        private readonly long _sessionIndex;
        
        private readonly long _sessionStart;

        public Session(DictionaryFile analyticsStore)
        {
            _persistence = analyticsStore;

            _sessionStart = _persistence.GetLong(SESSION_START_KEY, 0);

            // On first run, the stored end time and start time both default to 0, so a new session
            // with index 1 starts.
            if (IsAdjacentSession() && _sessionStart > 0)
	        {
                _sessionIndex = _persistence.GetLong(SESSION_INDEX_KEY, 0);
	        }
	        else
	        {
                _sessionIndex = _persistence.GetLong(SESSION_INDEX_KEY, 0) + 1;
                _sessionStart = Util.GetTime();
                _persistence.SetLong(SESSION_START_KEY, _sessionStart);
	        }

            // Only this write flushes. Because Write saves the whole dictionary, it also persists
            // the start time stored without flushing.
            _persistence.SetLong(SESSION_INDEX_KEY, _sessionIndex, true);
        }

        public void EndSession()
        {
            /* Identifies session ending marks the exit (pause or quit) of the app. */
            _persistence.SetLong(SESSION_END_KEY, Util.GetTime(), true);
        }

        public long GetIndex()
        {
            return _sessionIndex;
        }

        /// <summary>
        /// Time is measured from the stored start time, so a continued session includes time from
        /// before the pause.
        /// </summary>
        public long GetSessionTime()
        {
            return Util.GetTime() - _sessionStart;
        }

        private bool IsAdjacentSession()
        {
            var lastSessionEndTime = _persistence.GetLong(SESSION_END_KEY, 0);
            return Util.GetTime() - lastSessionEndTime < IS_NEW_SESSION_AFTER_SECS;
        }
    }
}
