// Stand-in for the Oculus SDK's OVRCameraController: only the members that the OVRAgent add-on calls. Its eye
// objects "CameraLeft" and "CameraRight", each a Camera and an OVRLensCorrection, are its children.
using UnityEngine;

public class OVRCameraController : MonoBehaviour
{
	public bool LensCorrection = true;
	public bool Chromatic = true;
	public bool PortraitMode = false;

	void Awake()
	{
		_CreateEye("CameraLeft", 0);
		_CreateEye("CameraRight", 1);
	}

	private void _CreateEye(string name, float depth)
	{
		var		g = new GameObject(name);
		g.transform.parent = transform;
		g.AddComponent<Camera>().depth = depth;
		g.AddComponent<OVRLensCorrection>();
	}
}
