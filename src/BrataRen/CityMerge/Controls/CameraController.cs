/*
 * Orbits the camera around an optional target. Each LateUpdate computes a point offset left and up
 * from the target, rotates it about the target's vertical axis by YAxisRot, and eases position and
 * rotation toward that point. Rotation input arrives through IActionReceiver: triggers set the
 * pressed flags and advance YAxisRot, and action ends clear them. UpdateInput runs only inside
 * OnActionTrigger, so the angle advances only on frames where a trigger is delivered.
 */
using BrataRen.CityMerge.Controls;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrataRen.CityMerge.Controls
{
    public class CameraController : MonoBehaviour, IActionReceiver
    {
        Transform Target;

        private float YAxisRot;

        private bool RotateLeftPressed;
        private bool RotateRightPressed;

        public Vector3 cameraStartPos;
        public Vector3 cameraStartForward;

        public float ZAxisDistOrig = 8;
        public float YAxisDistOrig = 8;

        private float ZAxisDist = 8;
        private float YAxisDist = 8;

        private void Awake()
        {
            // Working distances start from the inspector-set originals.
            ZAxisDist = ZAxisDistOrig;
            YAxisDist = YAxisDistOrig;
        }

        // Use this for initialization
        void Start()
        {
            cameraStartPos = transform.position;
            cameraStartForward = transform.forward;

            UpdateCameraPosition();
        }

        void UpdateInput()
        {
            if (RotateLeftPressed && !RotateRightPressed)
            {
                // Turns at 50 degrees per second, and only while exactly one direction is held.
                YAxisRot += 50 * Time.deltaTime;
            }

            if (RotateRightPressed && !RotateLeftPressed)
            {
                YAxisRot -= 50 * Time.deltaTime;
            }

            // Wraps the angle into [0, 360).
            YAxisRot = Mathf.Repeat(YAxisRot, 360);
        }

        public bool OnActionTrigger(string actionID, EventSystem current)
        {
            switch (actionID)
            {
                case "RotateCameraCounterClockwise":
                    RotateRightPressed = true;
                    break;
                case "RotateCameraClockwise":
                    RotateLeftPressed = true;
                    break;
            }

            UpdateInput();

            return true;
        }

        public bool OnActionEnd(string actionID, EventSystem current)
        {
            switch (actionID)
            {
                case "RotateCameraCounterClockwise":
                    RotateRightPressed = false;
                    break;
                case "RotateCameraClockwise":
                    RotateLeftPressed = false;
                    break;
            }

            return true;
        }

        private void LateUpdate()
        {
            UpdateCameraPosition();
        }

        public Transform TargetObject
        {
            set { Target = value; }
        }

        void UpdateCameraPosition()
        {
            if (Target == null)
            {
                // With no target the camera stays where it is.
                return;
            }

            Vector3 wantedPosition = Target.transform.position;
            GetTargetPositionForCamera(ref wantedPosition);

            // Each frame moves a fraction of about 3 × deltaTime of the remaining gap, easing in
            // rather than snapping.
            transform.position = Vector3.Lerp(transform.position, wantedPosition, Time.deltaTime * 3);
            Quaternion wantedRotation = Quaternion.LookRotation(Target.transform.position - wantedPosition);
            Quaternion currentRotation = transform.localRotation;
            transform.localRotation = Quaternion.Lerp(currentRotation, wantedRotation, Time.deltaTime * 3);
        }

        void GetTargetPositionForCamera(ref Vector3 pos)
        {
            // Example: target at the origin with default distances gives (-8, 8, 0). At YAxisRot
            // 90 the rotation turns this into (0, 8, 8).
            pos += Vector3.left * ZAxisDist;
            pos += Vector3.up * YAxisDist;
            pos = RotateAroundPoint(pos, Target.position, Quaternion.Euler(0, YAxisRot, 0));
        }

        Vector3 RotateAroundPoint(Vector3 point, Vector3 pivot, Quaternion angle)
        {
            return angle * (point - pivot) + pivot;
        }
    }
}
