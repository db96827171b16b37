/*
 * Draws a lens-warped copy of the capture texture over everything else. An added camera has the
 * highest depth, no clearing and an identity projection, and sees only the renderer layer, where
 * two quads show the left and right halves of capture.texture. Each frame the component pulls
 * camera and lens-correction references from the agent, strips the renderer layer from the eye
 * cameras in LateUpdate, and before rendering copies the current warp parameters into its own
 * per-eye materials.
 */
using UnityEngine;

public class OVRAgentRenderer : MonoBehaviour
{
	public OVRAgent			agent;
	public OVRAgentCapture	capture;
	public int				rendererLayer;

	private Material	_materialLeft;
	private Material	_materialRight;
	private MeshRenderer	_meshRendererLeft;
	private MeshRenderer	_meshRendererRight;
	private OVRCameraController	_cameraController;
	private OVRLensCorrection	_lensCorrectionLeft;
	private OVRLensCorrection	_lensCorrectionRight;
	private Camera	_cameraLeft;
	private Camera	_cameraRight;

	public void Initialize()
	{
		{
			var		camera = gameObject.AddComponent<Camera>();
			camera.depth = System.Int32.MaxValue;
			camera.clearFlags = CameraClearFlags.Nothing;
			// Example: rendererLayer 31 gives the mask 1<<31, so this camera draws only the two
			// render planes.
			camera.cullingMask = 1 << rendererLayer;
			camera.projectionMatrix = Matrix4x4.identity;
		}
		var		mesh = _CreateMesh();
		// With the identity projection the 1-wide, 2-tall quad lands directly in clip space:
		// offset -0.5 covers x from -1 to 0, and +0.5 covers 0 to 1, each at full height.
		_meshRendererLeft  = _CreateRenderPlane(mesh, "RenderTextureLeft" , -0.5f, rendererLayer);
		_meshRendererRight = _CreateRenderPlane(mesh, "RenderTextureRight", +0.5f, rendererLayer);

		ForceUpdate();
	}

	private void LateUpdate()
	{
		ForceUpdate();

		LateUpdateLensCorrection(_cameraLeft);
		LateUpdateLensCorrection(_cameraRight);
	}

	private void LateUpdateLensCorrection(Camera camera)
	{
		if( camera != null )
		{
			// Only the renderer layer bit is cleared, so the eye cameras never draw the render
			// planes and their other layers stay as set.
			camera.cullingMask &= ~(1 << rendererLayer);
		}
	}

	private void ForceUpdate()
	{
		// Dropping the materials when either lens correction is lost makes _PrepareRender build
		// fresh copies once both are found again.
		if( _lensCorrectionLeft == null ||
			_lensCorrectionRight == null )
		{
			_materialLeft = null;
			_materialRight = null;
		}
		if( agent != null )
		{
			agent.ForceUpdate();

			_cameraController	= agent.cameraController;
			_lensCorrectionLeft	= agent.lensCorrectionLeft;
			_lensCorrectionRight= agent.lensCorrectionRight;
			_cameraLeft	= agent.cameraLeft;
			_cameraRight= agent.cameraRight;
		}
	}

	private void OnPreRender()
	{
		ForceUpdate();

		_PrepareRender(_lensCorrectionLeft,  _meshRendererLeft,  ref _materialLeft,  0f);
		// Offsets 0 and 0.5 with a horizontal scale of 0.5 map the left plane to the left half of
		// the capture texture and the right plane to the right half.
		_PrepareRender(_lensCorrectionRight, _meshRendererRight, ref _materialRight, 0.5f);
	}

	private void _PrepareRender(
		OVRLensCorrection	lensCorrection,
		MeshRenderer		meshRenderer,
		ref Material		meshMaterial,
		float				offset )
	{
		if( capture != null &&
			_cameraController != null &&
			lensCorrection != null &&
			meshRenderer != null )
		{
			Material	material = null;
			if( _cameraController.LensCorrection )
			{
				if( _cameraController.Chromatic )
				{
					material = lensCorrection.GetMaterial_CA(_cameraController.PortraitMode);
				}
				else
				{
					material = lensCorrection.GetMaterial(_cameraController.PortraitMode);
				}
			}
			// The plane is hidden when lens correction is off on the controller or the lens
			// correction yields no material.
			meshRenderer.enabled = (material!=null);
			if( material != null )
			{
				if( meshMaterial == null )
				{
					// The per-eye material is built once from the source shader. Every frame
					// afterwards, only the warp properties the source actually has are copied, so
					// live changes to them carry over.
					meshMaterial = new Material(material.shader);
					meshMaterial.mainTextureOffset = new Vector2(offset, 0);
					meshMaterial.mainTextureScale = new Vector2(0.5f, 1);
				}
				if( material.HasProperty("_HmdWarpParam") )
				{
					meshMaterial.SetVector("_HmdWarpParam", material.GetVector("_HmdWarpParam"));
				}
				if( material.HasProperty("_ChromaticAberration") )
				{
					meshMaterial.SetVector("_ChromaticAberration", material.GetVector("_ChromaticAberration"));
				}
				if( material.HasProperty("_Center") )
				{
					meshMaterial.SetVector("_Center", material.GetVector("_Center"));
				}
				if( material.HasProperty("_Scale") )
				{
					meshMaterial.SetVector("_Scale", material.GetVector("_Scale"));
				}
				if( material.HasProperty("_ScaleIn") )
				{
					meshMaterial.SetVector("_ScaleIn", material.GetVector("_ScaleIn"));
				}
				meshMaterial.mainTexture = capture.texture;
				meshRenderer.material = meshMaterial;
			}
		}
	}

	private static Mesh _CreateMesh()
	{
		var		mesh = new Mesh();
		mesh.vertices = new Vector3[] {
			new Vector3(-0.5f, -1.0f, 0.0f),
			new Vector3(-0.5f,  1.0f, 0.0f),
			new Vector3( 0.5f,  1.0f, 0.0f),
			new Vector3( 0.5f, -1.0f, 0.0f)};
		mesh.uv = new Vector2[] {
			new Vector2(0, 0),
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(1, 0)};
		mesh.triangles = new int[] {0, 1, 2, 0, 2, 3};
		return	mesh;
	}

	private MeshRenderer _CreateRenderPlane(Mesh mesh, string name, float ofst, int layer)
	{
		var		g = new GameObject(name);
		g.transform.parent = gameObject.transform;
		g.transform.localPosition = new Vector3(ofst, 0, 1);
		g.transform.localRotation = Quaternion.identity;
		g.layer = layer;

		var		meshRenderer = g.AddComponent<MeshRenderer>();
		var		meshFilter = g.AddComponent<MeshFilter>();
		meshFilter.mesh = mesh;
		return	meshRenderer;
	}
}
