/*
 * Runs a background UDP client thread that exchanges datagrams with a peer on the loopback
 * address, trying ports from portMin to portMax in turn until one answers. Each loop iteration
 * packs OVRAgentDevice.sendDeviceInfo into a packet with OVRAgentCommon.BinaryWriter and sends it,
 * either on request or on a timer. It then drains incoming datagrams, validates each with
 * BinaryReader and copies its fields into OVRAgentDevice.recvDeviceInfo. Both device records are
 * shared with other threads and guarded by locking the objects themselves, and the loop ends only
 * when common.isFinalizing is set under common.sharedMutex. A packet is a 24-byte header
 * (signature, two tokens, two sequences, counts) followed by separate int, float and byte arrays.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using UnityEngine;
using Debug = UnityEngine.Debug;

//-------------------------------------------------------------------------------------
// OVRAgentChannel

// The OVRAgentChannel class.
public class OVRAgentChannel
{
	// Port number specified for OVRAgentChannel
	public int portMin = 0;
	/// <summary>
	/// Inclusive range of loopback ports; after each failed or timed-out attempt the port advances
	/// by one and wraps from portMax back to portMin, e.g. 7000, 7001, 7002, 7000 for a range of
	/// 7000 to 7002.
	/// </summary>
	public int portMax = 0;

	// common parameters
	public OVRAgentCommon common = null;

	// private parameters
	Thread _thread = null;
	/// <summary>
	/// Non-blocking UDP socket, recreated for every connection attempt; null between attempts.
	/// </summary>
	Socket _socket = null;
	State  _state  = State.None;
	/// <summary>
	/// Milliseconds since the last accepted packet; the connection is dropped once this reaches the
	/// current keep-alive limit.
	/// </summary>
	int    _keepAlive   = 0;
	int    _connectPort = 0;
	/// <summary>
	/// Milliseconds left until the next timed send; it may go negative before it is refilled.
	/// </summary>
	int    _sendInterval = 0;
	byte[] _sendPacket = new byte[packetMax];
	byte[] _recvPacket = new byte[packetMax];
	OVRAgentCommon.BinaryReader _binaryReader = new OVRAgentCommon.BinaryReader();
	OVRAgentCommon.BinaryWriter _binaryWriter = new OVRAgentCommon.BinaryWriter();

	// constant values
	static readonly int packetMax = 65515; // (65535 - 8 - 12)
	/// <summary>
	/// Keep-alive limits in milliseconds: a port that gives no valid reply within 200 ms is
	/// abandoned, while an established peer gets 1000 ms.
	/// </summary>
	static readonly int keepAliveConnecting = 200;
	static readonly int keepAliveConnected  = 1000;
	/// <summary>
	/// Send periods in milliseconds while connecting and while connected.
	/// </summary>
	static readonly int sendIntervalConnecting = 10;
	static readonly int sendIntervalConnected  = 100;
	static readonly int threadLoopSleepTime    = 1;


	//---------------------------------------------------------------------------------
	// public members
	//---------------------------------------------------------------------------------
	
	// Invokes
	public void Invoke()
	{
		// Waits for any previous thread first, so calling this while a thread is running blocks
		// until that thread has seen isFinalizing.
		Join();

		_thread = new Thread(new ThreadStart(_ThreadRoutine));
		_thread.Start();
	}

	// Waits complete processing of the thread.
	public void Join()
	{
		// Blocks until the loop observes common.isFinalizing, so that flag must be set before
		// calling this or the call never returns.
		if( _thread != null )
		{
			_thread.Join();
			_thread = null;
		}
	}


	//---------------------------------------------------------------------------------
	// private members
	//---------------------------------------------------------------------------------
	
	// Called thread routine.
	void _ThreadRoutine()
	{
		_ThreadLoop();
		
		// Runs once the loop exits, so the shared device records and the socket are reset whenever
		// the thread stops.
		_CloseConnection();
	}
	
	// Closes connection
	void _CloseConnection()
	{
		// cleanup the variable of the recvDeviceInfo
		lock (OVRAgentDevice.recvDeviceInfo)
		{
			// Clearing both records zeroes the tokens and sequences, so the next attempt generates
			// a fresh cToken and accepts the first server token it sees. The two locks are taken
			// one at a time, not nested.
			OVRAgentDevice.recvDeviceInfo.Reset();
		}
		
		// cleanup the variable of the sendDeviceInfo
		lock (OVRAgentDevice.sendDeviceInfo)
		{
			OVRAgentDevice.sendDeviceInfo.Reset();
		}

		// Closes socket
		if( _socket != null )
		{
			try
			{
				_socket.Close();
			}
			catch(Exception)
			{
			}
			_socket = null;
		}

		// Close errors are ignored, and these fields are reset either way so the next loop
		// iteration creates a new socket.
		_state        = State.None;
		_keepAlive    = 0;
		_sendInterval = 0;
	}

	// Processes sending.
	int _ProcessSend(byte[] data)
	{
		// Update the _binaryWriter
		_binaryWriter.Clear();
		// Only sendDeviceInfo is locked here. The client sequence is bumped on every packet built,
		// and that new value is what the peer must echo back before sendRequest in the loop
		// becomes false again.
		lock (OVRAgentDevice.sendDeviceInfo)
		{
			var sendDevice = OVRAgentDevice.sendDeviceInfo;

			OVRAgentCommon.AddSequence(ref sendDevice.cSequence);
			_binaryWriter.Write32(sendDevice.seqProcessLatencyInputs);
			// The sensor count byte goes first, so the peer knows how many per-sensor groups
			// follow. Ints, floats and bytes are stored in separate streams, so only the order
			// within each type matters.
			_binaryWriter.Write8((byte)OVRAgentDevice.SensorIDMax);

			for (int i = 0; i < OVRAgentDevice.SensorIDMax; i++)
			{
				_binaryWriter.Write32(sendDevice.sensorInfos[i].seqSetSensorPredictionTime);
				_binaryWriter.Write32(sendDevice.sensorInfos[i].seqEnableYawCorrection);
				_binaryWriter.Write32(sendDevice.sensorInfos[i].seqResetSensorOrientation);
				_binaryWriter.Write32(sendDevice.sensorInfos[i].seqEnableMagYawCorrection);
				_binaryWriter.WriteF(sendDevice.sensorInfos[i].sensorPredictionTime);
				_binaryWriter.Write8(sendDevice.sensorInfos[i].enableYawCorrection);
				_binaryWriter.Write8(sendDevice.sensorInfos[i].enableMagYawCorrection);
			}

			// Copy the _binaryWriter to data
			return _binaryWriter.WriteTo(data, sendDevice.cToken, sendDevice.sToken, sendDevice.cSequence, sendDevice.sSequence);
		}
	}

	// Processes receiving.
	bool _ProcessRecv(byte[] data, int dataLen)
	{
		// Update the _binaryReader
		if( _binaryReader.ReadFrom(data, dataLen) == false )
		{
			// A malformed packet (bad signature, too short, oversized counts) returns false, and
			// the caller then closes the connection.
			return false;
		}
		
		// Update the recvDeviceInfo
		lock (OVRAgentDevice.recvDeviceInfo)
		{
			// Lock order is recvDeviceInfo then sendDeviceInfo, the same as in _ThreadLoop; keep
			// it that way, or the two paths could deadlock.
			lock (OVRAgentDevice.sendDeviceInfo)
			{
				var sendDevice = OVRAgentDevice.sendDeviceInfo;
				var recvDevice = OVRAgentDevice.recvDeviceInfo;

				// Checks ID
				if( recvDevice.sToken != 0 && recvDevice.sToken != _binaryReader.sToken )
				{
					return false;
				}
				if( sendDevice.cToken  != 0 && sendDevice.cToken  != _binaryReader.cToken  )
				{
					return false;
				}
				// Rejects repeated or older server sequences, so a duplicate datagram counts as
				// invalid and closes the connection.
				if( OVRAgentCommon.CheckSequence(recvDevice.sSequence, _binaryReader.sSequence) == false )
				{
					return false;
				}
				
				// Updates the recvDeviceInfo
				recvDevice.sToken    = _binaryReader.sToken;
				recvDevice.cToken    = _binaryReader.cToken;
				recvDevice.sSequence = _binaryReader.sSequence;
				recvDevice.cSequence = _binaryReader.cSequence;

				// The server token and sequence are copied into the send record so the next
				// outgoing packet echoes them back to the peer.
				sendDevice.sToken      = recvDevice.sToken;
				sendDevice.sSequence   = recvDevice.sSequence;

				// Read the _binaryReader
				recvDevice.screenResolution = _binaryReader.Read32();
				_binaryReader.Read(ref recvDevice.screenSize);
				_binaryReader.Read(ref recvDevice.eyeToScreenDistance);
				_binaryReader.Read(ref recvDevice.interpupillaryDistance);
				_binaryReader.Read(ref recvDevice.lensSeparationDistance);
				_binaryReader.Read(ref recvDevice.playerEyeHeight);
				_binaryReader.Read(ref recvDevice.eyeOffset);
				_binaryReader.Read(ref recvDevice.screenVCenter);
				_binaryReader.Read(ref recvDevice.distortionCoefficients);
				_binaryReader.Read(ref recvDevice.displayLatencyScreenColor);
				recvDevice.flags = (OVRAgentDevice.Flags)_binaryReader.Read32();
				recvDevice.sensorCount = _binaryReader.Read8();
				// The sensor count is capped to the local array size. Surplus sensor floats come
				// last in the float stream, so leaving them unread shifts nothing.
				int sensorReadCount = _binaryReader.Read8();
				if( OVRAgentDevice.SensorIDMax < sensorReadCount )
				{
					sensorReadCount = OVRAgentDevice.SensorIDMax;
				}
				int gamepadAxisCount = _binaryReader.Read8();
				// This byte is read and discarded only to keep the byte cursor aligned.
				_binaryReader.Read8();
				int gamepadReadCount = gamepadAxisCount;
				if( OVRAgentDevice.GamepadAxisMax < gamepadReadCount )
				{
					gamepadReadCount = OVRAgentDevice.GamepadAxisMax;
				}
				for(int i = 0; i < gamepadReadCount; i++)
				{
					recvDevice.gamepadAxis[i] = _binaryReader.ReadF();
				}
				// Surplus gamepad axes must be consumed, because the sensor floats that follow are
				// read from the same float cursor.
				for(int i = gamepadReadCount; i < gamepadAxisCount; i++)
				{
					_binaryReader.ReadF();
				}
				// Button bits are ORed in, so a bit seen in any packet stays set until the record
				// is reset.
				recvDevice.gamepadButtons |= _binaryReader.Read32();
				for (int i = 0; i < sensorReadCount; i++)
				{
					_binaryReader.Read(ref recvDevice.sensorInfos[i].sensorOrientation);
					_binaryReader.Read(ref recvDevice.sensorInfos[i].sensorPredictedOrientation);
					_binaryReader.Read(ref recvDevice.sensorInfos[i].sensorPredictionTime);
					_binaryReader.Read(ref recvDevice.sensorInfos[i].acceleration);
					_binaryReader.Read(ref recvDevice.sensorInfos[i].angularVelocity);
					_binaryReader.Read(ref recvDevice.sensorInfos[i].magnetometer);
					recvDevice.sensorInfos[i].sensorFlags = (OVRAgentDevice.SensorFlags)_binaryReader.Read32();
				}
				_binaryReader.CheckAvailable();
			}
		}
		
		// Returns the true
		return true;
	}

	// Processes main loop. 
	void _ThreadLoop()
	{
		// Wall-clock milliseconds (100 ns ticks divided by 10000), used only for the deltas below.
		long time = DateTime.Now.Ticks/10000;
		_connectPort = portMin;

		while( true )
		{
			// Checks if termination has been requested. 
			lock (common.sharedMutex)
			{
				// The lock uses the Mutex object as a Monitor target; its WaitOne and ReleaseMutex
				// are not involved.
				if( common.isFinalizing )
				{
					break;
				}
			}

			// Creates socket
			if( _socket == null )
			{
				try
				{
					_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					_socket.Blocking = false;
					// Connect on a UDP socket only fixes the default remote endpoint; no handshake
					// happens. Whether a peer exists is learned only from replies, so the state
					// starts as Connecting.
					_socket.Connect(IPAddress.Loopback, _connectPort);
					_state        = State.Connecting;
					_keepAlive    = 0;
					_sendInterval = 0;
				}
				catch(SocketException)
				{
					_socket = null;
				}
			}
			if( _socket == null )
			{
				Thread.Sleep(100);
				// Resetting the time stamp keeps the 100 ms back-off from being counted as elapsed
				// time in the next delta.
				time = DateTime.Now.Ticks/10000;
				continue;
			}
			
			// Processes tokens, sequences
			bool sendRequest = false;
			lock (OVRAgentDevice.recvDeviceInfo)
			{
				lock (OVRAgentDevice.sendDeviceInfo)
				{
					if( OVRAgentDevice.sendDeviceInfo.cToken == 0 )
					{
						// The client token is the current millisecond count truncated to 32 bits,
						// with 0 replaced by 1, because 0 means unset.
						OVRAgentDevice.sendDeviceInfo.cToken = (UInt32)(DateTime.Now.Ticks/10000);
						if( OVRAgentDevice.sendDeviceInfo.cToken == 0 )
						{
							OVRAgentDevice.sendDeviceInfo.cToken = 1;
						}
					}
					// Requests an immediate send while the peer has not yet echoed our latest
					// client sequence, or when forceSend was raised. The flag is cleared under the
					// same lock, so each raise triggers one send.
					sendRequest = OVRAgentDevice.sendDeviceInfo.cSequence != OVRAgentDevice.recvDeviceInfo.cSequence || OVRAgentDevice.sendDeviceInfo.forceSend;
					OVRAgentDevice.sendDeviceInfo.forceSend = false;
				}
			}

			// Computes elapsed time
			long elapsedTime = DateTime.Now.Ticks/10000;
			// The delta is clamped to 0 to 2000 ms, so a clock step backwards or a long stall
			// cannot produce negative or huge timer changes.
			int  deltaTime   = Mathf.Clamp((int)(elapsedTime - time), 0, 2000);
			time = elapsedTime;

			// Computes socket parameters
			int keepAliveLimit = _state != State.Connected ? keepAliveConnecting   : keepAliveConnected;
			int sendIntervalMS = _state != State.Connected ? sendIntervalConnecting : sendIntervalConnected;

			// Processes send
			int sendLength = 0;
			// Timed sends subtract the delta and fire at or below 0. Example: a 100 ms period with
			// 5 ms left and a 12 ms delta gives -7, so it sends and refills to 93.
			if( sendRequest || ((_sendInterval -= deltaTime) <= 0) )
			{
				sendLength = _ProcessSend(_sendPacket);
				if( sendRequest )
				{
					// A requested send restarts the full period; a timed send adds the period to
					// the remainder so the cadence holds. If the remainder stays at or below 0
					// after a long stall, it becomes 1, so the next loop sends again.
					_sendInterval = sendIntervalMS;
				}
				else
				{
					_sendInterval += sendIntervalMS;
					if( _sendInterval <= 0 )
					{
						_sendInterval = 1;
					}
				}
			}
			
			// Processes sending
			bool closeRequest = false;
			if( sendLength > 0 )
			{
				try
				{
					_socket.Send(_sendPacket, sendLength, SocketFlags.None);
				}
				catch(SocketException e)
				{
					// Refused and would-block errors are ignored, leaving the keep-alive timeout
					// to end a silent port. Only reset, or a non-socket exception, closes at once.
					// Other socket error codes fall through without closing.
					if( e.ErrorCode == (int)SocketError.ConnectionRefused )
					{
						// ignore this error
					}
					else if( e.ErrorCode == (int)SocketError.WouldBlock )
					{
						// ignore this error
					}
					else if( e.ErrorCode == (int)SocketError.ConnectionReset )
					{
						closeRequest = true;
					}
				}
				catch(Exception)
				{
					closeRequest = true;
				}
			}
			
			// Processes receiving
			if( closeRequest == false )
			{
				bool updated = false;
				// Drains every queued datagram; the loop stops once Receive yields nothing, which
				// on this non-blocking socket shows up as a would-block error.
				while( true )
				{
					int receiveLength= 0;
					try
					{
						receiveLength = _socket.Receive(_recvPacket);
					}
					catch(SocketException e)
					{
						receiveLength = 0;
						if( e.ErrorCode == (int)SocketError.ConnectionRefused )
						{
							// ignore this error
						}
						else if( e.ErrorCode == (int)SocketError.WouldBlock )
						{
							// ignore this error
						} 
						else if( e.ErrorCode == (int)SocketError.ConnectionReset )
						{
							closeRequest = true;
						}												
					}
					catch(Exception)
					{
						receiveLength = 0;
						closeRequest = true;
					}
					if( receiveLength > 0 )
					{
						if( _ProcessRecv(_recvPacket, receiveLength) )
						{
							updated = true;
							// The first valid reply promotes Connecting to Connected, which
							// switches to the longer keep-alive and slower send period.
							if( _state == State.Connecting )
							{
								_state = State.Connected;
							}
							_keepAlive = 0;
						}
						else
						{
							// Any datagram that fails validation drops the connection, and the
							// thread moves to the next port.
							receiveLength = 0;
							closeRequest = true;
						}
					}
					else
					{
						break;
					}
				}
				// Time without valid data counts toward the keep-alive only when nothing was
				// accepted in this pass.
				if( closeRequest == false && updated == false )
				{
					_keepAlive += deltaTime;
					if( _keepAlive >= keepAliveLimit )
					{
						closeRequest = true;
					}
				}
			}
			
			// Closes or continues 
			if( closeRequest )
			{
				_CloseConnection();
				if( (++_connectPort) > portMax )
				{
					_connectPort = portMin;
				}
				// Closing waits 10 ms and lets the next iteration create a socket on the advanced
				// port.
				Thread.Sleep(10);
			}
			else
			{
				Thread.Sleep(threadLoopSleepTime);
			}
		}
	}

	//---------------------------------------------------------------------------------
	// Enum value
	public enum State
	{
		None,               // Closed
		Connecting,         // Connecting
		Connected,          // Connected
	}
}

//-------------------------------------------------------------------------------------
// OVRAgentCommon

// The OVRAgentCommon class.
public class OVRAgentCommon
{
	//---------------------------------------------------------------------------------
	// helper class (inline function implementation)
	[StructLayout(LayoutKind.Sequential)]
	public struct USize
	{
		/// <summary>
		/// Field order follows the sequential layout.
		/// </summary>
		public UInt32 w; // Width of the screen.
		public UInt32 h; // Height of the screen.
		public USize(UInt32 w, UInt32 h) { this.w = w; this.h = h; }
		public static USize zero { get { return new USize(0,0); } }
	}

	/// <summary>
	/// Fixed-size value tuples filled element by element by BinaryReader.Read overloads.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Value2<Type>
	{
		public Type v0;
		public Type v1;
		override public string ToString() { return "{ " + v0 + ", " + v1 + " }"; }
	}
	
	[StructLayout(LayoutKind.Sequential)]
	public struct Value3<Type>
	{
		public Type v0;
		public Type v1;
		public Type v2;
		override public string ToString() { return "{ " + v0 + ", " + v1 + ", " + v2 + " }"; }
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct Value4<Type>
	{
		public Type v0;
		public Type v1;
		public Type v2;
		public Type v3;
		override public string ToString() { return "{ " + v0 + ", " + v1 + ", " + v2 + ", " + v3 + " }"; }
	}
	
	//---------------------------------------------------------------------------------
	// public members
	//---------------------------------------------------------------------------------

	// constant values
	public static readonly string FourCC = "OVR0";
	
	// termination request and its lock
	public bool  isFinalizing = false;
	/// <summary>
	/// Guards isFinalizing through lock statements; set the flag under it to stop the channel
	/// thread.
	/// </summary>
	public Mutex sharedMutex  = new Mutex();

	//---------------------------------------------------------------------------------
	// Helper implementation
	
	// Logging
	[System.Diagnostics.Conditional("OVRAGENT_DEBUG_LOG")]          public static void Log(string message) { Debug.Log(message); }
	/// <summary>
	/// Calls to these methods, including evaluation of their arguments, are removed unless the
	/// matching symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("OVRAGENT_DEBUG_LOG_DETAIL")]   public static void LogDetail(string message) { Debug.Log(message); }
	[System.Diagnostics.Conditional("OVRAGENT_DEBUG_LOG_WARNING")]  public static void LogWarning(string message) { Debug.LogWarning(message); }
	[System.Diagnostics.Conditional("OVRAGENT_DEBUG_LOG_ERROR")]    public static void LogError(string message) { Debug.LogError(message); }
	
	// Gets the next 2^n value
	public static UInt32 GetNextPow2(UInt32 v)
	{
		// Spreads the highest set bit of v-1 into every lower bit, then adds 1. Example: 5 becomes
		// 4, then 7, then 8; an exact power such as 8 stays 8. An input of 0 wraps around and
		// returns 0.
		v--;
		v |= v >> 1;
		v |= v >> 2;
		v |= v >> 4;
		v |= v >> 8;
		v |= v >> 16;
		v ++;
		return v;
	}
		
	// Gets the GameObject with the specified name from Transform
	public static GameObject FindGameObjectInChildren(Transform parentTransform, string name)
	{
		// Searches only the direct children and returns the first one whose name matches.
		if( parentTransform != null && name != null )
		{ foreach(Transform childTransform in parentTransform) if( childTransform.name == name ) return childTransform.gameObject; }
		return null;
	}

	//---------------------------------------------------------------------------------
	// Processing for the BinaryWriter / BinaryReader classes
	
	// Checks the sign for the supplied array of data. 
	public static bool CheckSign(byte[] buf, int bufLen)
	{
		// Compares the first four bytes against the FourCC characters as single bytes.
		return buf != null && buf.Length >= 4 && bufLen >= 4
			&& buf[0] == FourCC[0] && buf[1] == FourCC[1] && buf[2] == FourCC[2] && buf[3] == FourCC[3];
	}
	
	// Adds the sequence value.
	public static void AddSequence(ref UInt32 sequence)
	{
		// Skips 0 on wraparound, because 0 means no sequence yet in CheckSequence and the tokens.
		if( (++sequence) == 0 ) { ++sequence; }
	}
	
	// Checks the sequence value.
	public static bool CheckSequence(UInt32 storedSeq, UInt32 targetSeq)
	{
		// A stored 0 accepts anything. Otherwise the target must be ahead of the stored value by 1
		// to 2^31-1, modulo 2^32. Examples: stored 5 and target 6 pass; stored 0xFFFFFFF0 and
		// target 3 pass across the wrap; stored 10 and target 5 fail.
		if( storedSeq == 0 )
		{
			return true;
		}
		if( storedSeq == targetSeq )
		{
			return false;
		}
		else if( targetSeq > storedSeq )
		{
			return ((targetSeq - storedSeq) <= 0x7fffffff);
		}
		else
		{
			return ((storedSeq - targetSeq) >  0x80000000);
		}
	}

	// Sets the specified value to the specified position
	public static void Set32(byte[] buf, int pos, UInt32 v)
	{
		// Writes little-endian and silently does nothing if the four bytes would not fit.
		if( buf != null && pos + 4 <= buf.Length )
		{
			buf[pos+0] = (byte)((v      ) & 0xff);
			buf[pos+1] = (byte)((v >>  8) & 0xff);
			buf[pos+2] = (byte)((v >> 16) & 0xff);
			buf[pos+3] = (byte)((v >> 24) & 0xff);
		}
	}
	
	// Gets UInt32 value from the specified position
	public static UInt32 Get32(byte[] buf, int pos)
	{
		// Reads little-endian and returns 0 when out of range.
		if( buf != null && pos + 4 <= buf.Length )
		{
			return (UInt32)(buf[pos+0] | (buf[pos+1] <<  8) | (buf[pos+2] << 16) | (buf[pos+3] << 24));
		}
		return 0;
	}

	//---------------------------------------------------------------------------------
	// BinaryWriter class
	public class BinaryWriter
	{
		// public members
		public int iValueSize = 0;
		/// <summary>
		/// Counts of values staged in each stream; writes beyond an array's capacity are dropped
		/// silently.
		/// </summary>
		public int fValueSize = 0;
		public int bValueSize = 0;
		public Int32[] iValues = new Int32[512];
		public Single[] fValues = new Single[512];
		public byte  [] bValues = new byte  [256];
		
		// Clears this class
		public void Clear()
		{
			iValueSize = 0;
			fValueSize = 0;
			bValueSize = 0;
		}

		// Adds the value
		public void Write32(UInt32 v)
		{
			if (iValueSize < iValues.Length)
			{
				iValues[iValueSize] = (Int32)v;
				iValueSize++;
			}
		}
		
		public void WriteF(Single v)
		{
			if (fValueSize < fValues.Length)
			{
				fValues[fValueSize] = v;
				fValueSize++;
			}
		}
		
		public void Write8(bool v)
		{
			Write8(v ? (byte)1 : (byte)0);
		}
		
		public void Write8(byte v)
		{
			if (bValueSize < bValues.Length)
			{
				bValues[bValueSize] = v;
				bValueSize++;
			}
		}

		// Copies this class to the specified data
		public int WriteTo(byte[] data, UInt32 cToken, UInt32 sToken, UInt32 cSequence, UInt32 sSequence)
		{
			if( data == null ) return 0;

			// Header is 24 bytes. Example: 5 ints, 3 floats and 2 bytes give 24+20+12+2 = 58 bytes
			// and a count word of 5 | 3<<12 | 2<<24 = 0x02003005.
			int sendSize = 24 + (iValueSize * 4) + (fValueSize * 4) + (bValueSize * 1);
			if( data.Length < sendSize ) return 0;

			// Each count must fit its bit field: 12 bits for ints and floats, 8 bits for bytes.
			if (iValueSize >= 0x1000) return 0;
			if (fValueSize >= 0x1000) return 0;
			if (bValueSize >= 0x100 ) return 0;
			
			data[0] = (byte)FourCC[0];
			data[1] = (byte)FourCC[1];
			data[2] = (byte)FourCC[2];
			data[3] = (byte)FourCC[3];

			OVRAgentCommon.Set32(data,  4, cToken);
			OVRAgentCommon.Set32(data,  8, sToken);
			OVRAgentCommon.Set32(data, 12, cSequence);
			OVRAgentCommon.Set32(data, 16, sSequence);
			UInt32 recvInfo = (UInt32)(iValueSize | (fValueSize << 12) | (bValueSize << 24));
			OVRAgentCommon.Set32(data, 20, recvInfo);

			int writePos = 24;
			// The buffer is pinned so its address stays fixed while Marshal.Copy writes through
			// the raw pointer. The payload is copied in machine byte order, unlike the header,
			// which is written explicitly little-endian.
			GCHandle gch  = GCHandle.Alloc(data, GCHandleType.Pinned);
			IntPtr   ptr  = gch.AddrOfPinnedObject();
			
			if( iValueSize > 0 )
			{
				Marshal.Copy(iValues, 0, new IntPtr(ptr.ToInt64() + writePos), iValueSize);
				writePos += (iValueSize * 4);
			}
			
			if( fValueSize > 0 )
			{
				Marshal.Copy(fValues, 0, new IntPtr(ptr.ToInt64() + writePos), fValueSize);
				writePos += (fValueSize * 4);
			}
			
			if( bValueSize > 0 )
			{
				Marshal.Copy(bValues, 0, new IntPtr(ptr.ToInt64() + writePos), bValueSize);
			}
			
			gch.Free();

			return sendSize;
		}
	}
    
	//---------------------------------------------------------------------------------
	// BinaryReader class
	public class BinaryReader
	{
		// public members
		public int iValuePos = 0;
		public int fValuePos = 0;
		public int bValuePos = 0;
		/// <summary>
		/// Counts decoded from the packet's count word; each Read call advances the matching
		/// position cursor.
		/// </summary>
		public int iValueSize = 0;
		public int fValueSize = 0;
		public int bValueSize = 0;
		/// <summary>
		/// Incoming packets put the sender's own token first, so offset 4 is read as the server
		/// token and offset 8 as the client token.
		/// </summary>
		public UInt32 sToken = 0;
		public UInt32 cToken = 0;
		public UInt32 sSequence = 0;
		public UInt32 cSequence = 0;

		public Int32[] iValues = new Int32[512];
		public Single[] fValues = new Single[512];
		public byte  [] bValues = new byte  [256];
		
		// Clears all variables
		public void Clear()
		{
			iValuePos = fValuePos = bValuePos = 0;
			iValueSize = fValueSize = bValueSize = 0;
			sToken = cToken = 0;
			sSequence = cSequence = 0;
		}
		
		// Updates data from the specified memory image of the packet datum.
		public bool ReadFrom(byte[] data, int dataLen)
		{
			// Clearing first means every failed parse leaves empty streams, so later Read calls
			// return zeros.
			Clear();

			// Validation check
			if( data == null || data.Length < dataLen )
			{
				return false;
			}
			if( OVRAgentCommon.CheckSign(data, dataLen) == false )
			{
				return false;
			}
			if( dataLen < 24 )
			{
				return false;
			}

			sToken    = OVRAgentCommon.Get32(data,  4);
			cToken    = OVRAgentCommon.Get32(data,  8);
			sSequence = OVRAgentCommon.Get32(data, 12);
			cSequence = OVRAgentCommon.Get32(data, 16);
			UInt32 recvInfo = OVRAgentCommon.Get32(data, 20);
			iValueSize = (Int32)((recvInfo       ) & 0xfff);
			fValueSize = (Int32)((recvInfo >> 12 ) & 0xfff);
			bValueSize = (Int32)((recvInfo >> 24 ) & 0xff);

			// Counts larger than the local arrays are rejected before any copy, so a malformed
			// count word cannot overrun them.
			if( (iValueSize > iValues.Length) || (fValueSize > fValues.Length) || (bValueSize > bValues.Length) )
			{
				Clear();
				return false;
			}

			int requiredLen = 24 + (iValueSize * 4) + (fValueSize * 4) + (bValueSize * 1);
			// Checked against both the reported length and the buffer size, so the copy never
			// reads past the received bytes.
			if( dataLen < requiredLen || data.Length < requiredLen )
			{
				Clear();
				return false;
			}

			int readPos = 24;
			GCHandle gch  = GCHandle.Alloc(data, GCHandleType.Pinned);
			IntPtr   ptr  = gch.AddrOfPinnedObject();
			
			if( iValueSize > 0 )
			{
				Marshal.Copy(new IntPtr(ptr.ToInt64() + readPos), iValues, 0, iValueSize);
				readPos += (iValueSize * 4);
			}
			
			if( fValueSize > 0 )
			{
				Marshal.Copy(new IntPtr(ptr.ToInt64() + readPos), fValues, 0, fValueSize);
				readPos += (fValueSize * 4);
			}
			
			if( bValueSize > 0 )
			{
				Marshal.Copy(new IntPtr(ptr.ToInt64() + readPos), bValues, 0, bValueSize);
			}
			
			gch.Free();
			return true;
		}

		// Gets the value
		public UInt32 Read32()
		{
			// Reads past the end return 0 rather than throwing, so a short packet yields zero
			// fields.
			if (iValuePos < iValueSize)
			{
				UInt32 ret = (UInt32)iValues[iValuePos];
				iValuePos ++;
				return ret;
			}
			return 0;
		}

		public Single ReadF()
		{
			if (fValuePos < fValueSize)
			{
				Single ret = fValues[fValuePos];
				fValuePos ++;
				return ret;
			}
			return 0;
		}

		public byte Read8()
		{
			if (bValuePos < bValueSize)
			{
				byte ret = bValues[bValuePos];
				bValuePos ++;
				return ret;
			}
			return 0;
		}
		
		public bool Read(ref Single v)
		{
			if (fValuePos < fValueSize)
			{
				v = fValues[fValuePos];
				fValuePos ++;
				return true;
			}
			v = 0;
			return false;
		}

		public bool Read(ref Value2<Single> v)
		{
			int tail = fValuePos + 2;
			if (tail <= fValueSize)
			{
				v.v0 = fValues[fValuePos + 0];
				v.v1 = fValues[fValuePos + 1];
				fValuePos = tail;
				return true;
			}
			// On shortfall the cursor jumps to the end, so any later float read in this packet
			// also fails.
			fValuePos = fValueSize;
			v.v0 = v.v1 = 0;
			return false;
		}

		public bool Read(ref Value3<Single> v)
		{
			int tail = fValuePos + 3;
			if (tail <= fValueSize)
			{
				v.v0 = fValues[fValuePos + 0];
				v.v1 = fValues[fValuePos + 1];
				v.v2 = fValues[fValuePos + 2];
				fValuePos = tail;
				return true;
			}
			fValuePos = fValueSize;
			v.v0 = v.v1 = v.v2 = 0;
			return false;
		}
		
		public bool Read(ref Value4<Single> v)
		{
			int tail = fValuePos + 4;
			if (tail <= fValueSize)
			{
				v.v0 = fValues[fValuePos + 0];
				v.v1 = fValues[fValuePos + 1];
				v.v2 = fValues[fValuePos + 2];
				v.v3 = fValues[fValuePos + 3];
				fValuePos = tail;
				return true;
			}
			fValuePos = fValueSize;
			v.v0 = v.v1 = v.v2 = v.v3 = 0;
			return false;
		}
		
		public bool Read(ref Value3<byte> v)
		{
			int tail = bValuePos + 3;
			if (tail <= bValueSize)
			{
				v.v0 = bValues[bValuePos + 0];
				v.v1 = bValues[bValuePos + 1];
				v.v2 = bValues[bValuePos + 2];
				bValuePos = tail;
				return true;
			}
			bValuePos = bValueSize;
			v.v0 = v.v1 = v.v2 = 0;
			return false;
		}
		
		public void CheckAvailable()
		{
			if(
				!(iValuePos == iValueSize &&
				fValuePos == fValueSize &&
				bValuePos == bValueSize))
			{
			}
		}
	}
}
