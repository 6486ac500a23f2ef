/*
 * Time for the analytics session: the current Unix time in seconds.
 */
namespace BrataRen.Framework.Services.Analytics.Lib
{
    using System;

    public static class Util
    {
        public static long GetTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
