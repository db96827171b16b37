// Stand-in for the Oculus SDK's OVRLensCorrection: the lens-correction material of an eye, for each orientation,
// with and without chromatic aberration, a shader of its own for each of the four. It carries "_HmdWarpParam",
// the HMD's distortion coefficients as OVRAgentDevice reports them.
using System.Collections.Generic;
using UnityEngine;

public class OVRLensCorrection : MonoBehaviour
{
	private readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();

	public Material GetMaterial(bool portrait)
	{
		return _GetMaterial(portrait ? "OVR/LensCorrection Portrait" : "OVR/LensCorrection");
	}

	public Material GetMaterial_CA(bool portrait)
	{
		return _GetMaterial(portrait ? "OVR/LensCorrection CA Portrait" : "OVR/LensCorrection CA");
	}

	private Material _GetMaterial(string shaderName)
	{
		Material	material;
		if( !_materials.TryGetValue(shaderName, out material) )
		{
			_materials[shaderName] = material = new Material(Shader.Find(shaderName));
		}
		float	k0 = 0, k1 = 0, k2 = 0, k3 = 0;
		OVRAgentDevice.OVR_GetDistortionCoefficients(ref k0, ref k1, ref k2, ref k3);
		material.SetVector("_HmdWarpParam", new Vector4(k0, k1, k2, k3));
		return	material;
	}
}
