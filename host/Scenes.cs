/*
 * The two scenes of the game, built as the engine would load them from the project: scene 0 is
 * the splash with the Loader, scene 1 the main scene's root objects.
 */
using UnityEngine;
using BrataRen.CityMerge;

namespace CityMerge.Host
{
    public static class Scenes
    {
        public const float FrameDelta = 1f / 30f;

        public static void Register()
        {
            EngineDriver.RegisterScene(0, BuildSplash);
            EngineDriver.RegisterScene(1, BuildMain);
        }

        static void BuildSplash()
        {
            new GameObject("Loader").AddComponent<Loader>();
        }

        static void BuildMain()
        {
            AddCamera("Main Camera", "MainCamera");
            AddCamera("Drag Camera", "DragCamera");
            AddCamera("UI Camera", "UICamera");
        }

        static Camera AddCamera(string name, string tag)
        {
            var gameObject = new GameObject(name);
            gameObject.tag = tag;
            return gameObject.AddComponent<Camera>();
        }
    }
}
