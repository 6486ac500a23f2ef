// Part of the Unity stand-in only (no such class in the real engine): what the host and tests use to run frames.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>Registers scenes, steps frames, sends application messages, sets input and the screen, resets state.</summary>
    public static class EngineDriver
    {
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 1920;

        /// <summary>Real seconds a frame waits for web requests started since the previous frame (0: no wait).</summary>
        public static float NetworkWaitSeconds { get; set; } = 10f;

        public static bool QuitRequested { get; private set; }

        /// <summary>Every error logged so far (Debug.LogError, LogException and exceptions caught in messages, coroutines, tweens).</summary>
        public static IReadOnlyList<string> Errors { get { lock (Debug.errors) return Debug.errors.ToArray(); } }

        /// <summary>The exceptions that escaped game code (thrown out of messages, coroutines, tweens) or went to LogException.</summary>
        public static IReadOnlyList<Exception> Exceptions { get { lock (Debug.errors) return Debug.exceptions.ToArray(); } }

        public static void RegisterScene(int buildIndex, Action build) { Engine.scenes[buildIndex] = build; }

        /// <summary>Builds the scene now (SceneManager.LoadScene waits for the next frame).</summary>
        public static void LoadScene(int buildIndex) { Engine.LoadSceneNow(buildIndex); }

        /// <summary>One frame: clock, pending scene load, Start, Update, coroutines, tweens, LateUpdate, destroys, input edges end.</summary>
        public static void Step(float deltaTime) { Engine.Step(deltaTime); }

        /// <summary>Steps frames of deltaTime until seconds have passed or Application.Quit was called.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            for (double t = 0; t < seconds - 1e-6 && !QuitRequested; t += deltaTime) Step(deltaTime);
        }

        /// <summary>OnApplicationPause to every active behaviour; PlayerPrefs are written on pause, as on a phone.</summary>
        public static void SendPause(bool paused)
        {
            Engine.Broadcast("OnApplicationPause", paused);
            if (paused) PlayerPrefs.Save();
        }

        public static void SendFocus(bool focused) { Engine.Broadcast("OnApplicationFocus", focused); }

        public static void SendQuit()
        {
            QuitRequested = true;
            Engine.Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        public static Vector3 MousePosition { get { return Input.mousePosition; } set { Input.mousePosition = value; } }

        /// <summary>Presses a mouse button: GetMouseButtonDown is true during the next frame.</summary>
        public static void MouseDown(int button)
        {
            Input.down[button] = true;
        }

        public static void MouseUp(int button)
        {
            Input.up[button] = true;
        }

        /// <summary>GetKeyDown(key) is true during the next frame.</summary>
        public static void KeyDown(KeyCode key) { Input.keysDown.Add(key); }

        /// <summary>Destroys every object and clears the clock, input, scenes, tweens, caches, layers and logs; PlayerPrefs reload from disk on next use.</summary>
        public static void Reset()
        {
            Engine.Reset();
            LeanTween.Reset();
            Resources.Reset();
            PlayerPrefs.Forget();
            LayerMask.Reset();
            Time.Reset();
            Input.Reset();
            EventSystem.current = null;
            QuitRequested = false;
            ScreenWidth = 1080;
            ScreenHeight = 1920;
            lock (Debug.errors)
            {
                Debug.errors.Clear();
                Debug.exceptions.Clear();
            }
        }
    }
}
