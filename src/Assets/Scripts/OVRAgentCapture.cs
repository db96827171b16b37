using UnityEngine;

// OVR Agent Capture
// grabs each frame what the eye cameras drew, for OVRAgentRenderer's planes
public class OVRAgentCapture : MonoBehaviour
{
	public OVRAgent		agent;
	public Texture2D	texture;

	public void Initialize()
	{
		// after the eye cameras, before OVRAgentRenderer's camera (depth Int32.MaxValue; a float's step there is 256)
		var		camera = gameObject.AddComponent<Camera>();
		camera.depth = (float)System.Int32.MaxValue - 256f;
		camera.clearFlags = CameraClearFlags.Nothing;
		camera.cullingMask = 0;
		texture = new Texture2D(Screen.width, Screen.height);
	}

	private void OnPostRender()
	{
		texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		texture.Apply();
	}
}
