/*
 * Keeps the main, drag and UI cameras at the zoom size and position stored for the active world.
 * The constructor applies the stored values at once. UpdateSizeAndPosition later tweens from the
 * last applied values to the ones stored for the now-active world over the configured zoom-out
 * time. The cameras are found by tag, so all three tagged objects must exist when this controller
 * is built.
 */
using Entitas;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.CityMerge.Controllers
{
    public class CameraSizeController : IInitializeSystem
    {
        private DataProvider dataProvider;
        private Camera mainCamera;
        private Camera dragCamera;
        private Camera uiCamera;
        /// <summary>
        /// These change only when a tween completes, and each new tween starts from them.
        /// </summary>
        private float currCameraSize;
        private float currXPos;
        private float currYPos;
        public Camera MainCamera { get { return mainCamera; } private set { mainCamera = value; } }

        public CameraSizeController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            currCameraSize = dataProvider.GetCameraSize(World.ActiveWorld);
            currXPos = dataProvider.GetCameraXPosition(World.ActiveWorld);
            currYPos = dataProvider.GetCameraYPosition(World.ActiveWorld);
            mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            dragCamera = GameObject.FindGameObjectWithTag("DragCamera").GetComponent<Camera>();
            uiCamera = GameObject.FindGameObjectWithTag("UICamera").GetComponent<Camera>();
            mainCamera.orthographicSize = currCameraSize;
            dragCamera.orthographicSize = currCameraSize;
            uiCamera.orthographicSize = currCameraSize;
            // Only the main camera is moved; z is kept as is.
            mainCamera.transform.position = new Vector3(currXPos, currYPos, mainCamera.transform.position.z);
        }

        public void Initialize()
        {
        }

        public void UpdateSizeAndPosition()
        {
            float cameraSize = dataProvider.GetCameraSize(World.ActiveWorld);
            // Passing true runs the completion callbacks of any running tweens on the main camera,
            // so the current values are settled before the new tweens start from them.
            LeanTween.cancel(mainCamera.gameObject, true);
            LeanTween.value(mainCamera.gameObject, currCameraSize, cameraSize,
                dataProvider.GetSingleData<GameConfig>("Data/gameConfig").cameraZoomOutTime).setOnUpdate(
                delegate (float value)
                {
                    mainCamera.orthographicSize = value;
                    dragCamera.orthographicSize = value;
                    uiCamera.orthographicSize = value;
                }).setOnComplete(
                delegate
                {
                    currCameraSize = cameraSize;
                }
            );

            float cameraXPos = dataProvider.GetCameraXPosition(World.ActiveWorld);
            float cameraYPos = dataProvider.GetCameraYPosition(World.ActiveWorld);
            // Only Y is interpolated. X is set straight to the target on each update, and currXPos
            // is never updated after the constructor.
            LeanTween.value(mainCamera.gameObject, currYPos, cameraYPos, dataProvider.GetSingleData<GameConfig>("Data/gameConfig").cameraZoomOutTime).setOnUpdate(
                delegate (float value)
                {
                    mainCamera.transform.position = new Vector3(cameraXPos, value, mainCamera.transform.position.z);
                }).setOnComplete(
                delegate
                {
                    currYPos = cameraYPos;
                }
            );
        }
    }
}
