/*
 * The GA scene entry point: a behaviour on GA's own GameObject, kept across scene loads, that runs
 * GA's coroutines (the HTTP requests) and hands the application's pause and quit messages to the
 * listeners GAnalytics registers.
 */
namespace BrataRen.Framework.Services.Analytics
{
    using System;
    using System.Collections;
    using UnityEngine;

    public class SceneAdapter : MonoBehaviour
    {
        private Mode m_mode;
        private Action<bool> m_onPause;
        private Action m_onQuit;

        public SceneAdapter Configurate(Mode mode)
        {
            m_mode = mode;
            DontDestroyOnLoad(gameObject);
            return this;
        }

        public void AddListeners(Action<bool> onPause, Action onQuit)
        {
            m_onPause = onPause;
            m_onQuit = onQuit;
        }

        public void RemoveListeners()
        {
            m_onPause = null;
            m_onQuit = null;
        }

        public void AttachCoroutine(IEnumerator routine)
        {
            StartCoroutine(routine);
        }

        void OnApplicationPause(bool pauseState)
        {
            if (m_mode == Mode.DEBUG)
                Debug.Log("[GA] Application pause: " + pauseState);
            if (m_onPause != null)
                m_onPause(pauseState);
        }

        void OnApplicationQuit()
        {
            if (m_onQuit != null)
                m_onQuit();
        }
    }
}
