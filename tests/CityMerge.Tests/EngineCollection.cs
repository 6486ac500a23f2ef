using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests
{
    /// <summary>Tests that drive the engine stand-in share its static state, so they run one at a time.</summary>
    [CollectionDefinition("engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    public static class Fresh
    {
        /// <summary>A clean engine and a new empty data folder for the test that calls it.</summary>
        public static string Engine()
        {
            string data = Path.Combine(Path.GetTempPath(), "citymerge-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            System.Environment.SetEnvironmentVariable("CITYMERGE_DATA", data);
            EngineDriver.Reset();
            return data;
        }
    }
}
