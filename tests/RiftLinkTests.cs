using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// the Rift link as the start builds it: OVRAgent in Example's scene, the agent stand-in launched by OVRAgent itself
public class RiftLinkTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards; Quit destroys every
	/// root object and sends OnDestroy to each component, so the static scene is empty again.
	/// </summary>
	public void Dispose() { Host.Quit(); }

	/// <summary>
	/// Tests that read device values call this first, so that OVR_Initialize finds the OVRAgent
	/// that BuildScene added.
	/// </summary>
	static void Connect()
	{
		Example.BuildScene();
		Assert.True(OVRAgentDevice.OVR_Initialize());
	}

	/// <summary>
	/// Checks the condition about once a millisecond and returns its last evaluation, so a
	/// condition that turns true right at the deadline still passes; the condition may run once
	/// more after the loop ends.
	/// </summary>
	static bool Within(int milliseconds, Func<bool> condition)
	{
		var clock = Stopwatch.StartNew();
		while( !condition() && clock.ElapsedMilliseconds < milliseconds ) Thread.Sleep(1);
		return condition();
	}

	// the head's orientation and its predicted one, turns about the vertical axis: w, y of each
	static (float, float, float, float) Head()
	{
		float w = 0, x = 0, y = 0, z = 0, pw = 0, py = 0;
		// Both reads sit under the lock on recvDeviceInfo, so no other holder of that lock runs
		// between them.
		lock( OVRAgentDevice.recvDeviceInfo )
		{
			Assert.True(OVRAgentDevice.OVR_GetSensorOrientation(0, ref w, ref x, ref y, ref z));
			Assert.Equal((0f, 0f), (x, z));
			Assert.True(OVRAgentDevice.OVR_GetSensorPredictedOrientation(0, ref pw, ref x, ref py, ref z));
			Assert.Equal((0f, 0f), (x, z));
		}
		return (w, y, pw, py);
	}

	// the turn from the orientation to the predicted one, in radians
	static double PredictedTurn()
	{
		var (w, y, pw, py) = Head();
		// Gives the angle of the relative rotation: for w = cos(a/2), y = sin(a/2) and pw =
		// cos(b/2), py = sin(b/2), the atan2 yields (b - a)/2, which is doubled to b - a; with a
		// prediction time of 0.25 s and a turn rate of 0.5 rad/s, that is 0.125.
		return 2 * Math.Atan2(py * w - pw * y, pw * w + py * y);
	}

	[Fact]
	public void AddingOVRAgentLaunchesTheAgentAndConnects()
	{
		foreach( var agent in Process.GetProcessesByName("OVRAgent.exe") ) { agent.Kill(); agent.WaitForExit(); }
		Connect();
		Assert.NotEmpty(Process.GetProcessesByName("OVRAgent.exe"));
		Assert.NotEqual(0u, OVRAgentDevice.recvDeviceInfo.sToken);
		var first = OVRAgent.instance;
		// Find's "A/B" form looks only at the direct children of the object named OVRAgent.
		Assert.NotNull(GameObject.Find("OVRAgent/OVRAgentCapture"));
		Assert.NotNull(GameObject.Find("OVRAgent/OVRAgentRenderer"));
		Assert.Same(GameObject.Find("OVRCameraController/CameraLeft").camera, first.cameraLeft);
		Assert.Same(GameObject.Find("OVRCameraController/CameraRight").GetComponent<OVRLensCorrection>(), first.lensCorrectionRight);
		// The test expects a second OVRAgent to remove its own object and to leave instance on the
		// first one.
		new GameObject("Second").AddComponent<OVRAgent>();
		Assert.Null(GameObject.Find("Second"));
		Assert.Same(first, OVRAgent.instance);
	}

	[Fact]
	public void OVRInitializeMakesAnAgentWhenTheSceneHasNone()
	{
		// Dispose left no scene, so this call itself has to produce the object named OVRAgent.
		Assert.True(OVRAgentDevice.OVR_Initialize());
		Assert.Same(GameObject.Find("OVRAgent").GetComponent<OVRAgent>(), OVRAgent.instance);
		Assert.NotEqual(0u, OVRAgentDevice.recvDeviceInfo.sToken);
	}

	[Fact]
	public void WithoutTheAgentProgramNothingIsLaunchedAndTheSceneRuns()
	{
		// With the file renamed, OVRUtils.UseAgent finds no agent program; the finally block puts
		// it back even when an assertion fails, so later tests can still launch the agent.
		var agentPath = Path.Combine(Application.streamingAssetsPath, "OVRAgent.exe");
		File.Move(agentPath, agentPath + ".off");
		try
		{
			Example.BuildScene();
			Host.Frame();
			Assert.Null(GameObject.Find("OVRAgent/OVRAgentRenderer"));
			// The stars are spawned during the frame's Start calls, so the sky appears without any
			// link.
			Assert.NotNull(GameObject.Find("Ori/Betelgeuse"));
		}
		finally
		{
			File.Move(agentPath + ".off", agentPath);
		}
	}

	[Fact]
	public void TheHmdDescriptionIsWhatTheAgentSent()
	{
		Connect();
		int h = 0, v = 0;
		float a = 0, b = 0, c = 0, d = 0;
		Assert.True(OVRAgentDevice.OVR_GetScreenResolution(ref h, ref v));
		Assert.Equal((1280, 800), (h, v));
		Assert.True(OVRAgentDevice.OVR_GetScreenSize(ref a, ref b));
		Assert.Equal((0.14976f, 0.0936f), (a, b));
		Assert.True(OVRAgentDevice.OVR_GetEyeToScreenDistance(ref a) && OVRAgentDevice.OVR_GetInterpupillaryDistance(ref b) && OVRAgentDevice.OVR_GetLensSeparationDistance(ref c) && OVRAgentDevice.OVR_GetPlayerEyeHeight(ref d));
		Assert.Equal((0.041f, 0.064f, 0.0635f, 1.675f), (a, b, c, d));
		Assert.True(OVRAgentDevice.OVR_GetEyeOffset(ref a, ref b) && OVRAgentDevice.OVR_GetScreenVCenter(ref c));
		Assert.Equal((-0.032f, 0.032f, 0.0468f), (a, b, c));
		Assert.True(OVRAgentDevice.OVR_GetDistortionCoefficients(ref a, ref b, ref c, ref d));
		Assert.Equal((1f, 0.22f, 0.24f, 0f), (a, b, c, d));
		Assert.False(OVRAgentDevice.OVR_RenderPortraitMode());
		Assert.True(OVRAgentDevice.OVR_IsHMDPresent());
		Assert.Equal(1, OVRAgentDevice.OVR_GetSensorCount());
		var messages = new OVRDevice.MessageList();
		Assert.True(OVRAgentDevice.OVR_Update(ref messages));
		Assert.Equal((1, 1, 0), (messages.isHMDSensorAttached, messages.isHMDAttached, messages.isLatencyTesterAttached));
	}

	[Fact]
	public void HeadTrackingIsWhatTheAgentSent()
	{
		Connect();
		float x = 0, y = 0, z = 0, time = 0;
		float turn = Head().Item2;
		// At 0.5 rad/s, y = sin(angle/2) changes by 0.005 in roughly 20 ms near zero, well inside
		// the one-second window.
		Assert.True(Within(1000, () => Math.Abs(Head().Item2 - turn) > 0.005));	// the head turns
		Assert.True(OVRAgentDevice.OVR_GetSensorPredictionTime(0, ref time));
		Assert.Equal(0.5f * time, PredictedTurn(), 3);
		Assert.True(OVRAgentDevice.OVR_GetAcceleration(0, ref x, ref y, ref z));
		Assert.Equal((0f, 9.81f, 0f), (x, y, z));
		Assert.True(OVRAgentDevice.OVR_GetAngularVelocity(0, ref x, ref y, ref z));
		Assert.Equal((0f, 0.5f, 0f), (x, y, z));
		Assert.True(OVRAgentDevice.OVR_GetMagnetometer(0, ref x, ref y, ref z));
		Assert.Equal((0.2f, -0.4f, 0.1f), (x, y, z));
		Assert.True(OVRAgentDevice.OVR_IsSensorPresent(0));
		Assert.False(OVRAgentDevice.OVR_IsSensorPresent(1));
		Assert.False(OVRAgentDevice.OVR_GetSensorOrientation(OVRAgentDevice.SensorIDMax, ref time, ref x, ref y, ref z));
	}

	[Fact]
	public void CommandsReachTheAgentAndComeBack()
	{
		Connect();
		float time = 0;
		OVRAgentDevice.OVR_SetSensorPredictionTime(0, 0.25f);
		OVRAgentDevice.OVR_EnableYawCorrection(0, true);
		Assert.True(Within(1000, () => OVRAgentDevice.OVR_GetSensorPredictionTime(0, ref time) && time == 0.25f && OVRAgentDevice.OVR_IsYawCorrectionEnabled(0)));
		Assert.Equal(0.5f * 0.25f, PredictedTurn(), 3);
		OVRAgentDevice.OVR_SetSensorPredictionTime(0, 0);
		OVRAgentDevice.OVR_EnableYawCorrection(0, false);
		Assert.True(Within(1000, () => OVRAgentDevice.OVR_GetSensorPredictionTime(0, ref time) && time == 0 && !OVRAgentDevice.OVR_IsYawCorrectionEnabled(0)));
		// the head is away from the identity; sent at once, the reset comes back before it could turn there
		Assert.True(Within(13000, () => Math.Abs(Head().Item2) > 0.1));
		OVRAgentDevice.OVR_ResetSensorOrientation(0);
		Assert.True(Within(50, () => Math.Abs(Head().Item2) < 0.02));
	}

	[Fact]
	public void LatencyTesterAndGamepadComeFromWhatAPacketCarried()
	{
		// the stand-in has neither device: this test answers a channel itself
		using var agent = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		// Port 0 lets the system choose a free port; setting portMin and portMax to it leaves the
		// channel only this socket to talk to.
		agent.Bind(new IPEndPoint(IPAddress.Loopback, 0));
		int port = ((IPEndPoint)agent.LocalEndPoint).Port;
		var channel = new OVRAgentChannel { portMin = port, portMax = port, common = new OVRAgentCommon() };
		channel.Invoke();
		try
		{
			var packet = new byte[65536];
			var reader = new OVRAgentCommon.BinaryReader();
			EndPoint client = new IPEndPoint(IPAddress.Any, 0);
			Func<UInt32> receive = () => { Assert.True(reader.ReadFrom(packet, agent.ReceiveFrom(packet, ref client))); return reader.Read32(); };
			UInt32 sequence = 0;
			Action reply = () =>
			{
				var writer = new OVRAgentCommon.BinaryWriter();
				writer.Write32(0);
				for( int i = 0; i < 13; i++ ) writer.WriteF(0);
				writer.Write8(10); writer.Write8(20); writer.Write8(30);
				writer.Write32((UInt32)(OVRAgentDevice.Flags.DisplayLatencyScreenColor | OVRAgentDevice.Flags.GamepadController_Update));
				writer.Write8(0); writer.Write8(0); writer.Write8(2); writer.Write8(0);
				writer.WriteF(0.5f); writer.WriteF(-1f);
				writer.Write32(1 << 3);
				agent.SendTo(packet, writer.WriteTo(packet, 7, reader.sToken, ++sequence, reader.sSequence), SocketFlags.None, client);
			};
			// answered, the channel goes quiet: connected, it sends on its timer (100 ms)
			UInt32 latencyInputs = 0;
			agent.ReceiveTimeout = 30;
			try
			{
				// Answers every packet until 30 ms pass with none; latencyInputs then holds the
				// last sequence received.
				for( int i = 0; i < 1000; i++ ) { latencyInputs = receive(); reply(); }
			}
			catch(SocketException)
			{
			}
			agent.ReceiveTimeout = 2000;
			var clock = Stopwatch.StartNew();
			OVRAgentDevice.OVR_ProcessLatencyInputs();
			// The command has to arrive within 25 ms, well under the channel's 100 ms timer, with
			// the sequence raised by exactly one.
			Assert.Equal(latencyInputs + 1, receive());
			Assert.True(clock.ElapsedMilliseconds < 25, "sent at once, not on the timer");
			byte r = 0, g = 0, b = 0;
			Assert.True(OVRAgentDevice.OVR_DisplayLatencyScreenColor(ref r, ref g, ref b));
			Assert.Equal((10, 20, 30), (r, g, b));
			Assert.True(OVRAgentDevice.OVR_GamepadController_Update());
			Assert.Equal((0.5f, -1f), (OVRAgentDevice.OVR_GamepadController_GetAxis(0), OVRAgentDevice.OVR_GamepadController_GetAxis(1)));
			Assert.True(OVRAgentDevice.OVR_GamepadController_GetButton(3));
			Assert.False(OVRAgentDevice.OVR_GamepadController_GetButton(2));
			// A second update with no new packet is expected to clear button 3, so a button press
			// counts once.
			OVRAgentDevice.OVR_GamepadController_Update();
			Assert.False(OVRAgentDevice.OVR_GamepadController_GetButton(3));
		}
		finally
		{
			// Setting isFinalizing under sharedMutex asks the channel's thread to stop, and Join
			// then waits for it to finish.
			lock( channel.common.sharedMutex ) channel.common.isFinalizing = true;
			channel.Join();
		}
	}

	[Theory]
	[InlineData(true, false)]
	[InlineData(false, true)]
	public void EachEyePlaneDrawsTheCaptureThroughItsLensCorrection(bool chromatic, bool portrait)
	{
		Connect();
		var controller = (OVRCameraController)Object.FindObjectOfType(typeof(OVRCameraController));
		controller.Chromatic = chromatic;
		controller.PortraitMode = portrait;
		Host.Frame();
		var capture = (OVRAgentCapture)Object.FindObjectOfType(typeof(OVRAgentCapture));
		// The left eye reads the left half of the capture (offset 0) and the right eye the right
		// half (offset 0.5), each 0.5 wide.
		var planes = new[] { ("Left", 0f), ("Right", 0.5f) }.Select(eye =>
		{
			var camera = GameObject.Find("OVRCameraController/Camera" + eye.Item1);
			var lens = camera.GetComponent<OVRLensCorrection>();
			var plane = GameObject.Find("OVRAgentRenderer/RenderTexture" + eye.Item1).renderer;
			var material = plane.material;
			Assert.True(plane.enabled);
			var lensMaterial = chromatic ? lens.GetMaterial_CA(portrait) : lens.GetMaterial(portrait);
			Assert.NotSame(lensMaterial, material);
			Assert.Same(lensMaterial.shader, material.shader);
			Assert.Equal(new Vector4(1, 0.22f, 0.24f, 0), material.GetVector("_HmdWarpParam"));
			Assert.Same(capture.texture, material.mainTexture);
			Assert.Equal((new Vector2(eye.Item2, 0), new Vector2(0.5f, 1)), (material.mainTextureOffset, material.mainTextureScale));
			Assert.Equal(0, camera.camera.cullingMask & (1 << 31));
			return plane;
		}).ToArray();
		Assert.NotSame(planes[0].material, planes[1].material);
		// With lens correction off, both planes are expected to be disabled after the next frame.
		controller.LensCorrection = false;
		Host.Frame();
		Assert.All(planes, p => Assert.False(p.enabled));
	}

	[Fact]
	public void DestroyingOVRAgentStopsTheLink()
	{
		Connect();
		Object.Destroy(GameObject.Find("OVRAgent"));
		// The stub's Destroy sends OnDestroy right away, so the tokens can be checked without
		// running a frame.
		Assert.Equal((0u, 0u), (OVRAgentDevice.recvDeviceInfo.sToken, OVRAgentDevice.sendDeviceInfo.cToken));
		Assert.Null(Object.FindObjectOfType(typeof(OVRAgent)));
	}
}
