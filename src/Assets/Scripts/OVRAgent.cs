/*
 * Keeps one persistent agent object. When OVRUtils.UseAgent() allows it, initialization starts an
 * executable from the streaming assets folder, creates child capture and renderer components wired
 * back to this agent, finds the left and right lens-correction cameras, and starts a channel that
 * shares an OVRAgentCommon object. Teardown sets isFinalizing on that shared object under its
 * mutex and then waits in Join for the channel to finish.
 */
using UnityEngine;

// OVR Agent
public class OVRAgent : MonoBehaviour
{
	public int			rendererLayer		= 31;
	public int			channelPortMin		= 20962;
	public int			channelPortMax		= 20964;
	public OVRCameraController	cameraController;

	[HideInInspector]
	public	OVRLensCorrection	lensCorrectionLeft;
	[HideInInspector]
	public	OVRLensCorrection	lensCorrectionRight;
	[HideInInspector]
	public	Camera				cameraLeft;
	[HideInInspector]
	public	Camera				cameraRight;

	private static OVRAgent		_instance;

	private OVRAgentCommon		_common;
	private OVRAgentCapture		_capture;
	private OVRAgentRenderer	_renderer;
	private OVRAgentChannel		_channel;
	private bool				_initialized;

	public static OVRAgent instance
	{
		get
		{
			if( _instance == null )
			{
				_instance = (OVRAgent) FindObjectOfType(typeof(OVRAgent));
				if( _instance == null )
				{
					var		g = new GameObject("OVRAgent");
					// AddComponent runs Awake on the new component, which registers it as
					// _instance; the _Initialize call below then returns at once if that Awake
					// already finished initializing.
					var		b = g.AddComponent<OVRAgent>();
					if( _instance == null )
					{
						_instance = b;
					}
				}
				if( _instance != null )
				{
					_instance._Initialize();
				}
			}
			return	_instance;
		}
	}

	/// <summary>
	/// The first agent to wake becomes the singleton. Any later one destroys its whole GameObject;
	/// its OnDestroy finalizes nothing and leaves _instance alone, since it never initialized.
	/// </summary>
	void Awake()
	{
		if( _instance == null )
		{
			_instance = this;
		}
		else if( _instance != this )
		{
			Destroy(gameObject);
			return;
		}
		// main initialize
		_Initialize();
	}

	/// <summary>
	/// The renderer calls this every frame. The children named CameraLeft and CameraRight are
	/// searched only while either lens correction is still missing, so once both are found only the
	/// null checks run.
	/// </summary>
	public void ForceUpdate()
	{
		if( cameraController == null )
		{
			cameraController = (OVRCameraController) FindObjectOfType( typeof(OVRCameraController) );
		}
		if( lensCorrectionLeft == null || lensCorrectionRight == null )
		{
			if( cameraController != null )
			{
				var		goLensCorrectionLeft	= OVRAgentCommon.FindGameObjectInChildren(cameraController.transform, "CameraLeft");
				var		goLensCorrectionRight	= OVRAgentCommon.FindGameObjectInChildren(cameraController.transform, "CameraRight");
				if( goLensCorrectionLeft != null )
				{
					lensCorrectionLeft	= goLensCorrectionLeft.GetComponent<OVRLensCorrection>();
					cameraLeft			= goLensCorrectionLeft.camera;
				}
				if( goLensCorrectionRight != null )
				{
					lensCorrectionRight	= goLensCorrectionRight.GetComponent<OVRLensCorrection>();
					cameraRight			= goLensCorrectionRight.camera;
				}
			}
		}
	}

	void OnDestroy()
	{
		// main finalize
		_Finalize();
		// Only the registered agent clears the static, so destroying a duplicate does not orphan
		// the live one.
		if( _instance  == this )
		{
			_instance  = null;
		}
	}

	// OVR device active
	public	void OnOVRDeviceInitialize()
	{
	}

	// main initialize
	private void _Initialize()
	{
		if( _initialized )
		{
			return;
		}

		// This is set before the UseAgent check, so it applies even when no agent runs; in that
		// case _initialized stays false and a later instance access retries initialization.
		Application.runInBackground = true;

		if( !OVRUtils.UseAgent() )
		{
			return;
		}

		var	agentLocalPath = "OVRAgent.exe";
		if( agentLocalPath != null )
		{
			var	agentPath = System.IO.Path.Combine(
							Application.streamingAssetsPath,
							agentLocalPath);
			System.Diagnostics.Process.Start(agentPath);
		}

		_initialized = true;
		DontDestroyOnLoad(gameObject);

		{
			var		goCapture = new GameObject("OVRAgentCapture");
			goCapture.transform.parent = gameObject.transform;
			goCapture.transform.localPosition = Vector3.zero;
			goCapture.transform.localRotation = Quaternion.identity;

			_capture = goCapture.AddComponent<OVRAgentCapture>();
			_capture.agent = this;
		}
		{
			var		goRenderer = new GameObject("OVRAgentRenderer");
			goRenderer.transform.parent = gameObject.transform;
			goRenderer.transform.localPosition = Vector3.zero;
			goRenderer.transform.localRotation = Quaternion.identity;

			_renderer = goRenderer.AddComponent<OVRAgentRenderer>();
			_renderer.agent = this;
			// The renderer holds the capture reference, so the capture must be created first.
			_renderer.capture = _capture;
			_renderer.rendererLayer = rendererLayer;
		}
		_capture.Initialize();
		_renderer.Initialize();
		ForceUpdate();

		// initialize data sharing / storing class
		_common = new OVRAgentCommon();

		// create thread - will receive packet from other process
		_channel	= new OVRAgentChannel();
		_channel.portMin	= channelPortMin;
		_channel.portMax	= channelPortMax;
		_channel.common		= _common;
		_channel.Invoke();
	}

	// main finalize
	private void _Finalize()
	{
		if( !_initialized )
		{
			return;
		}
		_initialized = false;

		// thread termination
		{
			// The flag is written under the shared mutex so the channel sees it consistently
			// before Join blocks here.
			var		mutex = _common.sharedMutex;
			lock(mutex)
			{
				_common.isFinalizing = true;
			}
		}

		// thread close
		_channel.Join();
		_channel = null;
		_common = null;
	}
}
