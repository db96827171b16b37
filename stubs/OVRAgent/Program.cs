// Stand-in for the agent program OVRAgent.exe, which owns the Rift on Windows and answers OVRAgentChannel over UDP.
// No Rift can be had here: it describes a DK1-like HMD with one sensor, no gamepad and no latency tester, and a head
// that turns steadily about the vertical axis. It answers each packet with one packet in OVRAgentCommon's wire format.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Flags = OVRAgentDevice.Flags;
using SensorFlags = OVRAgentDevice.SensorFlags;

public static class OVRAgentStandIn
{
	static readonly int		portMin		= 20962;	// OVRAgent.channelPortMin
	static readonly int		portMax		= 20964;	// OVRAgent.channelPortMax
	static readonly int		idleExitMS	= 3000;		// exits this long after the last packet
	static readonly float	turnRate	= 0.5f;		// radians a second about the vertical axis

	static int Main()
	{
		// binds the first free port
		Socket	socket = null;
		for( int port = portMin; socket == null && port <= portMax; port++ )
		{
			socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			try
			{
				socket.Bind(new IPEndPoint(IPAddress.Loopback, port));
			}
			catch(SocketException)
			{
				socket.Close();
				socket = null;
			}
		}
		if( socket == null )
		{
			return 1;
		}
		socket.ReceiveTimeout = idleExitMS;

		var		reader = new OVRAgentCommon.BinaryReader();
		var		writer = new OVRAgentCommon.BinaryWriter();
		var		packet = new byte[65515];
		var		clock = Stopwatch.StartNew();	// time since the start or the last reset
		UInt32	token = (UInt32)Environment.ProcessId | 1;
		UInt32	sequence = 0;
		UInt32	clientToken = 0;
		UInt32[] seen = new UInt32[3];			// the client's last command sequences
		float	predictionTime = 0;
		bool	yawCorrection = false;
		EndPoint	client = new IPEndPoint(IPAddress.Any, 0);

		while( true )
		{
			int	length;
			try
			{
				length = socket.ReceiveFrom(packet, ref client);
			}
			catch(SocketException e)
			{
				if( e.SocketErrorCode == SocketError.TimedOut )
				{
					return 0;
				}
				continue;
			}
			if( !reader.ReadFrom(packet, length) )
			{
				continue;
			}

			// what the client asks (the writer's first token and sequence are the client's own)
			if( reader.sToken != clientToken )
			{
				clientToken = reader.sToken;
				seen = new UInt32[3];
			}
			reader.Read32();	// seqProcessLatencyInputs: no latency tester
			int	sensors = reader.Read8();
			for( int i = 0; i < sensors; i++ )
			{
				UInt32	seqPredictionTime = reader.Read32();
				UInt32	seqYawCorrection = reader.Read32();
				UInt32	seqReset = reader.Read32();
				reader.Read32();	// seqEnableMagYawCorrection: no magnetometer calibration
				float	time = reader.ReadF();
				bool	yaw = reader.Read8() != 0;
				reader.Read8();
				if( i != 0 )
				{
					continue;	// one sensor
				}
				if( seqPredictionTime != seen[0] ) predictionTime = time;
				if( seqYawCorrection != seen[1] ) yawCorrection = yaw;
				if( seqReset != seen[2] ) clock.Restart();
				seen = new UInt32[] { seqPredictionTime, seqYawCorrection, seqReset };
			}

			// the HMD, in the order that OVRAgentChannel._ProcessRecv reads it
			writer.Clear();
			writer.Write32(1280 | (800 << 16));				// screen resolution
			writer.WriteF(0.14976f); writer.WriteF(0.0936f);	// screen size
			writer.WriteF(0.041f);							// eye to screen
			writer.WriteF(0.064f);							// interpupillary
			writer.WriteF(0.0635f);							// lens separation
			writer.WriteF(1.675f);							// player eye height
			writer.WriteF(-0.032f); writer.WriteF(0.032f);	// eye offsets
			writer.WriteF(0.0468f);							// screen vertical centre
			writer.WriteF(1.0f); writer.WriteF(0.22f); writer.WriteF(0.24f); writer.WriteF(0.0f);	// distortion
			writer.Write8(0); writer.Write8(0); writer.Write8(0);	// latency screen colour
			writer.Write32((UInt32)(Flags.IsHMDSensorAttached | Flags.IsHMDAttached | Flags.IsHMDPresent |
				Flags.GetScreenResolution | Flags.GetScreenSize | Flags.GetEyeToScreenDistance | Flags.GetInterpupillaryDistance |
				Flags.GetLensSeparationDistance | Flags.GetPlayerEyeHeight | Flags.GetEyeOffset | Flags.GetScreenVCenter |
				Flags.GetDistortionCoefficients));
			writer.Write8(1);	// sensor count
			writer.Write8(1);	// sensors sent
			writer.Write8(0);	// gamepad axes
			writer.Write8(0);
			writer.Write32(0);	// gamepad buttons

			// the sensor
			float	angle = turnRate * (float)clock.Elapsed.TotalSeconds;
			_WriteTurn(writer, angle);
			_WriteTurn(writer, angle + turnRate * predictionTime);
			writer.WriteF(predictionTime);
			writer.WriteF(0); writer.WriteF(9.81f); writer.WriteF(0);		// acceleration: gravity
			writer.WriteF(0); writer.WriteF(turnRate); writer.WriteF(0);	// angular velocity
			writer.WriteF(0.2f); writer.WriteF(-0.4f); writer.WriteF(0.1f);	// magnetometer
			writer.Write32((UInt32)(SensorFlags.IsSensorPresent | (yawCorrection ? SensorFlags.IsYawCorrectionEnabled : SensorFlags.None) |
				SensorFlags.GetSensorOrientation | SensorFlags.GetSensorPredictedOrientation | SensorFlags.GetSensorPredictionTime |
				SensorFlags.GetAcceleration | SensorFlags.GetAngularVelocity | SensorFlags.GetMagnetometer));

			OVRAgentCommon.AddSequence(ref sequence);
			length = writer.WriteTo(packet, token, clientToken, sequence, reader.sSequence);
			socket.SendTo(packet, length, SocketFlags.None, client);
		}
	}

	// the orientation w, x, y, z of a turn about the vertical axis
	static void _WriteTurn(OVRAgentCommon.BinaryWriter writer, float angle)
	{
		writer.WriteF((float)Math.Cos(angle / 2));
		writer.WriteF(0);
		writer.WriteF((float)Math.Sin(angle / 2));
		writer.WriteF(0);
	}
}
