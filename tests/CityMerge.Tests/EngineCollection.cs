using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CityMerge.Servers;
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

        /// <summary>The stand-in servers on a free local port, with the code's hosts mapped to them.</summary>
        public static void Servers()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            StubServers.Start(port);
            StubServers.CollectorOn = true;
            string server = "http://127.0.0.1:" + port;
            System.Environment.SetEnvironmentVariable("UNITY_HOST_MAP",
                "analytics.example=" + server + ",ab.abtest.example=" + server + ",verification.example=" + server);
        }
    }
}
