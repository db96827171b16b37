using UnityEngine;

// OVR Utils
public static class OVRUtils
{
	// true when the agent program that OVRAgent launches is there
	public static bool UseAgent()
	{
		return System.IO.File.Exists(System.IO.Path.Combine(Application.streamingAssetsPath, "OVRAgent.exe"));
	}
}
