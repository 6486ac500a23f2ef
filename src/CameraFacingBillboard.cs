/*
 * Every frame, turns its object to face the same way as the main camera, optionally reversed, with
 * up taken from the chosen axis rotated by the camera.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
	private Camera referenceCamera;
	public bool reverseFace;
	public enum Axis { up, down, left, right, forward, back };
	public Axis axis = Axis.up;

	public Vector3 GetAxis (Axis refAxis)
	{
		switch (refAxis) {
		case Axis.down:
			return Vector3.down;
		case Axis.forward:
			return Vector3.forward;
		case Axis.back:
			return Vector3.back;
		case Axis.left:
			return Vector3.left;
		case Axis.right:
			return Vector3.right;
		}

		return Vector3.up;
	}

	void Awake ()
	{
		// Camera.main is read once here; if no camera is tagged MainCamera it is null and Update
		// would throw.
		if (!referenceCamera)
			referenceCamera = Camera.main;
	}

	void Update ()
	{
		Vector3 targetPos = transform.position + referenceCamera.transform.rotation * (reverseFace ? Vector3.forward : Vector3.back);
		Vector3 targetOrientation = referenceCamera.transform.rotation * GetAxis (axis);
		transform.LookAt (targetPos, targetOrientation);
	}
}
