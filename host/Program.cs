/*
 * The start: does the engine's part of starting the game and nothing more. It registers the
 * scenes, loads the splash scene, steps frames for the seconds given on the command line, then
 * sends the application to the background (OnApplicationPause(true)), as a phone does.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace CityMerge.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
            Scenes.Register();
            EngineDriver.LoadScene(0);
            EngineDriver.Run(seconds, Scenes.FrameDelta);
            EngineDriver.SendPause(true);
            Console.WriteLine("Ran " + seconds + " s; data folder " + Application.persistentDataPath + "; " + EngineDriver.Exceptions.Count + " exception(s)");
            return EngineDriver.Exceptions.Count == 0 ? 0 : 1;
        }
    }
}
