/*
 * Plays scene 0 from a fresh engine and checks the splash: its loader root stays up through 0.9 s
 * and is gone 0.3 s later, once the main scene's camera exists and the data folder's version.log
 * holds the version.
 */
using System.IO;
using BrataRen.CityMerge;
using CityMerge.Host;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests
{
    [Collection("engine")]
    public class StartTests
    {
        [Fact]
        public void SplashHidesItsRootLoadsTheMainSceneAndLogsTheVersion()
        {
            string data = Fresh.Engine();
            Scenes.Register();
            EngineDriver.LoadScene(0);
            var root = Object.FindObjectOfType<Loader>().loadingSceneRoot;

            EngineDriver.Run(0.9f, Scenes.FrameDelta);
            Assert.True(root.activeSelf);

            EngineDriver.Run(0.3f, Scenes.FrameDelta);
            // Unity's overloaded == reports a destroyed object as null, so a root torn down with
            // its scene also passes.
            Assert.True(root == null || !root.activeSelf);
            Assert.NotNull(GameObject.FindGameObjectWithTag("MainCamera"));
            Assert.Contains("1.9.2", File.ReadAllText(Path.Combine(data, "version.log")));
        }
    }
}
