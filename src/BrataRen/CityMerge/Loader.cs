/*
 * Splash-screen behaviour: Start only launches a coroutine, which waits one second, hides the
 * loading root, requests the scene at build index 1 and then initializes the version manager.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using BrataRen.Framework;
using UnityEngine.Events;
using BrataRen.CityMerge.Controllers;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using UnityEngine.EventSystems;
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.Logger;
using BrataRen.CityMerge.WorldArea;
using Game.Scripts.Controllers.GAchievement;
using Game.Scripts.Controllers;

namespace BrataRen.CityMerge
{
    public class Loader : MonoBehaviour
    {
        public GameObject loadingSceneRoot;
        public Scene targetScene;
        public static bool isSRDebuggerInited = false;
        public VersionManager version = new VersionManager();

        void Start()
        {
            StartCoroutine(Wait());
        }

        private void SetupVersionNumber()
        {
            version.Init();
        }

        IEnumerator Wait()
        {
            yield return new WaitForSeconds(1f);
            
            loadingSceneRoot.SetActive(false);
            // SceneManager.LoadScene finishes on the next frame, so SetupVersionNumber still runs
            // in this frame while the splash scene is loaded.
            SceneManager.LoadScene(1);
            SetupVersionNumber();
        }
    }
}
