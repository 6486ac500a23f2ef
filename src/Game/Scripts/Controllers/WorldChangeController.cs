/*
 * Reacts to world switches: the constructor subscribes to the static world change event, and each
 * change stops both background tracks, slides the camera and plays the music for the new active
 * world, then updates the camera size and tells the game data context which world is active.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using UnityEngine;

namespace Game.Scripts.Controllers
{
    public class WorldChangeController
    {
        private readonly GameDataContext _gameDataContext;
        private readonly Camera _mainCamera;
        private readonly CameraSizeController _cameraSizeController;

        

        public WorldChangeController(GameDataContext gameDataContext, Camera mainCamera, CameraSizeController cameraSizeController)
        {
            _gameDataContext = gameDataContext;
            _mainCamera = mainCamera;
            _cameraSizeController = cameraSizeController;

            World.WorldChangeEventHandler += OnWorldChanged;
        }

        private void OnWorldChanged(WorldType oldtype)
        {
            AudioController.Inst.StopBackgroundMusic("backgroundMusic");
            AudioController.Inst.StopBackgroundMusic("MusicSunsetLand"); 

            // The first world moves the camera to x 9.48 over one second; any other world moves it
            // to x 37.
            switch (World.ActiveWorld)
            {
                case WorldType.First:
                      _mainCamera.gameObject.LeanMoveX(9.48f, 1f);
                      AudioController.Inst.PlayBackgroundMusic("backgroundMusic");
                    break;
                
                default:
                    _mainCamera.gameObject.LeanMoveX(37f, 1f);
                    AudioController.Inst.PlayBackgroundMusic("MusicSunsetLand");
                    break;
            }
            
            // Runs right away, while the camera move is still animating.
            _cameraSizeController.UpdateSizeAndPosition();
            _gameDataContext.SetWorld(World.ActiveWorld);
        }
    }
}
