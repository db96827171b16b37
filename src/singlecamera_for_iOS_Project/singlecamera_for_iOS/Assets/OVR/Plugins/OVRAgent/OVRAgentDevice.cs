/*
 * Mirrors a set of OVR device calls on two shared static records: recvDeviceInfo holds the latest
 * HMD, sensor and gamepad state received from the server, and sendDeviceInfo gathers requests
 * bound for it. Every getter locks recvDeviceInfo, copies the stored values into its ref outputs
 * and returns whether the matching bit is set in flags or in that sensor's sensorFlags. The
 * outputs are written even when the bit is clear, so the return value is the only sign of
 * validity. Every setter locks sendDeviceInfo, sets forceSend, passes the request's sequence
 * counter to OVRAgentCommon.AddSequence and stores any new value. OVR_Initialize has to come
 * first, and OVR_GamepadController_Update has to run each frame before button reads, because
 * GetButton only sees the snapshot that Update takes.
 */
using System;
using UnityEngine;
using Value2 = OVRAgentCommon.Value2<float>;
using Value3 = OVRAgentCommon.Value3<byte>;
using Value4 = OVRAgentCommon.Value4<float>;

////////////////////////////////////

#pragma warning disable 0414

public class OVRAgentDevice
{

    /// <summary>
    /// Milliseconds OVR_Initialize waits for the first server data. ForceWaitRecvAtLeastOnce checks
    /// every 10 ms, so 1000 allows at most 100 checks, and a value of 0 skips the wait entirely.
    /// </summary>
    public static readonly int wakeupTime = 1000;

    /// <summary>
    /// Number of slots in both sensorInfos arrays. Every per-sensor call returns false for an id at
    /// or above this, without writing its outputs.
    /// </summary>
    public static readonly int SensorIDMax = 2;
    /// <summary>
    /// Length of gamepadAxis. OVR_GamepadController_GetAxis returns 0 for any index outside 0 to 5.
    /// </summary>
    public static readonly int GamepadAxisMax = 6;
    /// <summary>
    /// Number of low bits treated as buttons. GetButton and ToString never look at bit 14 or above.
    /// </summary>
    public static readonly int GamepadButtonMax = 14;

    ////////////////////////////////////

    // send info
    public class SendDeviceInfo
    {
        public uint cToken;
        public uint sToken;
        public uint cSequence;
        public uint sSequence;
        /// <summary>
        /// Every setter in this class raises this along with its sequence update, and nothing in
        /// this class clears it.
        /// </summary>
        public bool forceSend;

        /// <summary>
        /// Sequence for latency-input requests. Only OVR_ProcessLatencyInputs changes it, and that
        /// request carries no value.
        /// </summary>
        public uint seqProcessLatencyInputs;

        /// <summary>
        /// One request slot per sensor id. Because the elements are structs, they are changed in
        /// place through sendDeviceInfo.sensorInfos[id]; a local copy would not change the shared
        /// record.
        /// </summary>
        public SensorInfo[] sensorInfos = new SensorInfo[SensorIDMax];

        /// <summary>
        /// Per-sensor request record. Each seq field is handed to AddSequence when its request is
        /// made, and the plain field beside it holds the value that goes with it. An orientation
        /// reset has a sequence but no value.
        /// </summary>
        public struct SensorInfo
        {
            public uint seqSetSensorPredictionTime; // sequence => out
            public uint seqEnableYawCorrection; // sequence => out
            public uint seqResetSensorOrientation; // sequence => out
            public uint seqEnableMagYawCorrection; // sequence => out
            public float sensorPredictionTime; // set
            public bool enableYawCorrection; // set
            public bool enableMagYawCorrection; // set

            public override string ToString()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.AppendLine("  SessionInfo:");
                sb.AppendLine("   seqSetSensorPredictionTime: " + seqSetSensorPredictionTime);
                sb.AppendLine("   seqEnableYawCorrection    : " + seqEnableYawCorrection);
                sb.AppendLine("   seqResetSensorOrientation : " + seqResetSensorOrientation);
                sb.AppendLine("   seqEnableMagYawCorrection : " + seqEnableMagYawCorrection);
                sb.AppendLine("   sensorPredictionTime      : " + sensorPredictionTime);
                sb.AppendLine("   enableYawCorrection       : " + enableYawCorrection);
                sb.AppendLine("   enableMagYawCorrection    : " + enableMagYawCorrection);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Clears only the tokens and the two sequences. forceSend, seqProcessLatencyInputs and
        /// every per-sensor request stay as they were.
        /// </summary>
        public void Reset()
        {
            cToken = 0;
            sToken = 0;
            cSequence = 0;
            sSequence = 0;
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("SendDeviceInfo:");
            sb.AppendLine(" cToken                 : " + cToken);
            sb.AppendLine(" sToken                 : " + sToken);
            sb.AppendLine(" cSequence              : " + cSequence);
            sb.AppendLine(" sSequence              : " + sSequence);
            sb.AppendLine(" seqProcessLatencyInputs: " + seqProcessLatencyInputs);
            sb.AppendLine(" sensorInfos[] = {");
            for (int i = 0; i < SensorIDMax; i++) {
                sb.Append(sensorInfos[i].ToString());
            }
            sb.AppendLine(" }");

            return sb.ToString();
        }
    }

    /// <summary>
    /// The single shared send record. Setters lock on this object itself, so other code that reads
    /// or writes it needs the same lock to see a request's sequence and value together.
    /// </summary>
    public static SendDeviceInfo sendDeviceInfo = new SendDeviceInfo();

    // Recv info
    public class RecvDeviceInfo
    {
        public uint sToken;
        public uint cToken;
        public uint sSequence;
        public uint cSequence;
        /// <summary>
        /// Bit set of Flags. The device-wide getters report validity by testing one bit here
        /// through Is.
        /// </summary>
        public Flags flags;
        /// <summary>
        /// Returned unchanged by OVR_GetSensorCount. It is not compared with SensorIDMax, so it can
        /// exceed the number of slots.
        /// </summary>
        public int sensorCount;
        
        /// <summary>
        /// Horizontal pixels are in the low 16 bits and vertical pixels in the high 16 bits. For
        /// example, 0x03200500 unpacks to 1280 by 800.
        /// </summary>
        public uint screenResolution; // unsigned short, unsigned short
        public Value2 screenSize; // float, float
        public float eyeToScreenDistance;
        public float interpupillaryDistance;
        public float lensSeparationDistance;
        public float playerEyeHeight;
        public Value2 eyeOffset; // float, float
        public float screenVCenter;
        public Value4 distortionCoefficients; // float, float, float, float
        
        /// <summary>
        /// Colour bytes returned by OVR_DisplayLatencyScreenColor in the order v0, v1, v2, which
        /// are red, green and blue.
        /// </summary>
        public Value3 displayLatencyScreenColor; // uint8_t, uint8_t, uint8_t
        
        public uint gamepadButtons;
        /// <summary>
        /// Only OVR_GamepadController_Update writes this field, and it is the only button state
        /// that GetButton reads.
        /// </summary>
        public uint gamepadButtonsUpdated; // 1frame遅れuint gamepadButtons を反映したもの

        /// <summary>
        /// Received state, one entry per sensor id. Each entry's sensorFlags tells which of its
        /// fields the getters report as valid.
        /// </summary>
        public SensorInfo[] sensorInfos = new SensorInfo[SensorIDMax];

        public struct SensorInfo
        {
            public SensorFlags sensorFlags;
            public Value4 sensorOrientation; // float, float, float, float
            public Value4 sensorPredictedOrientation; // float, float, float, float
            public float sensorPredictionTime;
            public OVRAgentCommon.Value3<float> acceleration; // float, float, float
            public OVRAgentCommon.Value3<float> angularVelocity; // float, float, float
            public OVRAgentCommon.Value3<float> magnetometer; // float, float, float
            
            /// <summary>
            /// True only when every bit of f is set. For SensorFlags.None it is always true, and
            /// for a combined mask one missing bit makes it false.
            /// </summary>
            public bool Is(SensorFlags f)
            {
                return ((f & sensorFlags) == f);
            }

            public override string ToString()
            {
                System.Text.StringBuilder sb = new System.Text.StringBuilder();

                sb.AppendLine("  SessionInfo:");
                sb.AppendLine("   sensorFlags                : " + sensorFlags);
                sb.AppendLine("   sensorOrientation          : " + sensorOrientation);
                sb.AppendLine("   sensorPredictedOrientation : " + sensorPredictedOrientation);
                sb.AppendLine("   sensorPredictionTime       : " + sensorPredictionTime);
                sb.AppendLine("   acceleration               : " + acceleration);
                sb.AppendLine("   angularVelocity            : " + angularVelocity);
                sb.AppendLine("   magnetometer               : " + magnetometer);

                return sb.ToString();
            }
        }

        /// <summary>
        /// Raw axis values. GetAxis returns them without scaling or dead zone.
        /// </summary>
        public float[] gamepadAxis = new float[GamepadAxisMax]; // float

        ////////////////////////////////////

        public void Reset()
        {
            sToken = 0;
            cToken = 0;
            sSequence = 0;
            cSequence = 0;
        }

        /// <summary>
        /// All bits of f must be present. For example, with flags =
        /// GetScreenResolution|GetScreenSize (0x60), Is(GetScreenSize) gives 0x40 == 0x40, which is
        /// true. Is(GetScreenSize|GetEyeOffset) gives 0x40 != 0x840, which is false.
        /// </summary>
        public bool Is(Flags f)
        {
            return ((f & flags) == f);
        }

        /// <summary>
        /// Builds a multi-line dump for logging. Resolution is unpacked the same way as in
        /// OVR_GetScreenResolution. The button line shows the raw received mask, not the per-frame
        /// snapshot, as 14 digits with bit 0 first.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendLine("RecvDeviceInfo:");
            sb.AppendLine(" sToken                    : " + sToken);
            sb.AppendLine(" cToken                    : " + cToken);
            sb.AppendLine(" sSequence                 : " + sSequence);
            sb.AppendLine(" cSequence                 : " + cSequence);
            sb.AppendLine(" flags                     : " + flags);
            sb.AppendLine(" sensorCount               : " + sensorCount);
            sb.AppendLine(" screenResolution(H)       : " + (screenResolution & 0xffff));
            sb.AppendLine(" screenResolution(V)       : " + ((screenResolution >> 16) & 0xffff));
            sb.AppendLine(" screenSize                : " + screenSize);
            sb.AppendLine(" eyeToScreenDistance       : " + eyeToScreenDistance);
            sb.AppendLine(" interpupillaryDistance    : " + interpupillaryDistance);
            sb.AppendLine(" lensSeparationDistance    : " + lensSeparationDistance);
            sb.AppendLine(" playerEyeHeight           : " + playerEyeHeight);
            sb.AppendLine(" eyeOffset                 : " + eyeOffset);
            sb.AppendLine(" screenVCenter             : " + screenVCenter);
            sb.AppendLine(" distortionCoefficients    : " + distortionCoefficients);
            sb.AppendLine(" displayLatencyScreenColor : " + displayLatencyScreenColor);
            sb.AppendLine(" sensorInfos[] = {");
            for (int i = 0; i < SensorIDMax; i++) {
                sb.Append(sensorInfos[i].ToString());
            }
            sb.AppendLine(" }");
            sb.AppendLine(" gamepadAxis[] = {");
            for (int i = 0; i < GamepadAxisMax; i++) {
                if (i != 0) sb.Append(", ");
                sb.Append("" + gamepadAxis[i]);
            }
            sb.AppendLine("");
            sb.AppendLine(" }");
            sb.AppendLine(" gamepadButtons[] = {");
            for (int i = 0; i < GamepadButtonMax; i++) {
                if (i != 0) sb.Append(", ");
                if (((gamepadButtons >> i) &  1) != 0) {
                    sb.Append("1");
                }
                else {
                    sb.Append("0");
                }
            }
            sb.AppendLine("");
            sb.AppendLine(" }");
            
            return sb.ToString();
        }
    }

    /// <summary>
    /// The single shared receive record. Every getter in this class locks on this object before
    /// reading it.
    /// </summary>
    public static RecvDeviceInfo recvDeviceInfo = new RecvDeviceInfo();

    ////////////////////////////////////

    [System.Flags]
    public enum Flags
    {
        /// <summary>
        /// Before any data arrives, flags is None, so every Is check on a single bit returns false.
        /// </summary>
        None = 0,
        // The update on HMD sensor is completed
        IsHMDSensorAttached      = 1 << 0,
        // HMD is on the head (Valid in latest build)
        IsHMDAttached            = 1 << 1,
        // Lantency Tester is connected
        IsLatencyTesterAttached  = 1 << 2,
        // HMD is connected
        IsHMDPresent             = 1 << 3, // Not-Used
        // Any option combinning with Flags
        RenderPortraitMode       = 1 << 4,
        /// <summary>
        /// From here on, each bit means the matching RecvDeviceInfo field holds a value. The getter
        /// for that field returns this bit but copies the field whether or not the bit is set.
        /// </summary>
        GetScreenResolution      = 1 << 5,
        GetScreenSize            = 1 << 6,
        GetEyeToScreenDistance   = 1 << 7,
        GetInterpupillaryDistance= 1 << 8,
        GetLensSeparationDistance= 1 << 9,
        GetPlayerEyeHeight       = 1 << 10,
        GetEyeOffset             = 1 << 11,
        GetScreenVCenter         = 1 << 12,
        GetDistortionCoefficients= 1 << 13,
        DisplayLatencyScreenColor= 1 << 14,
        GamepadController_Update = 1 << 15,
    }

    ////////////////////////////////////

    [System.Flags]
    public enum SensorFlags
    {
        /// <summary>
        /// Before any data arrives, every sensor slot has None, so all per-sensor getters return
        /// false.
        /// </summary>
        None = 0,

        // Not-Used
        IsSensorPresent        = 1 << 0,
        /// <summary>
        /// OVR_IsMagCalibrated and OVR_IsYawCorrectionEnabled return these two bits directly.
        /// </summary>
        IsMagCalibrated        = 1 << 1,
        IsYawCorrectionEnabled = 1 << 2,

        /// <summary>
        /// From here on, each bit marks one SensorInfo field as valid and is returned by the getter
        /// of that field.
        /// </summary>
        GetSensorOrientation          = 1 << 3,
        GetSensorPredictedOrientation = 1 << 4,
        GetSensorPredictionTime       = 1 << 5,
        GetAcceleration               = 1 << 6,
        GetAngularVelocity            = 1 << 7,
        GetMagnetometer               = 1 << 8,
    }

    ////////////////////////////////////

    public static void ForceWaitRecvAtLeastOnce(int timeOutTime)
    {
        // Checks for a nonzero sToken before each 10 ms sleep and stops at the first one it sees.
        // A budget of 0 or less returns at once, and the caller is not told whether data came or
        // time ran out. With a budget of 25, the checks happen at 25, 15 and 5, so about 30 ms is
        // slept in all.
        while(timeOutTime > 0) {
            // The lock covers only the check, so the object is not held during the sleep.
            lock(recvDeviceInfo) {
                if (recvDeviceInfo.sToken != 0) {
                    break;
                }
            }

            System.Threading.Thread.Sleep(10);

            timeOutTime -= 10;
        }
    }
    
    ////////////////////////////////////

    static public bool OVR_Update(ref OVRDevice.MessageList messageList)
    {
        // Copies the three attachment bits into 0/1 bytes on the caller's message list. It returns
        // true even before any data; in that case flags is None and all three bytes are 0.
        lock(recvDeviceInfo) {
            Flags flags = recvDeviceInfo.flags;

            // OVRManager.cs
            messageList.isHMDSensorAttached = ((flags & Flags.IsHMDSensorAttached) != 0) ? (byte)1 : (byte)0;
            messageList.isHMDAttached = ((flags & Flags.IsHMDAttached) != 0) ? (byte)1 : (byte)0;
            messageList.isLatencyTesterAttached = ((flags & Flags.IsLatencyTesterAttached) != 0) ? (byte)1 : (byte)0;
        }
        return true;
    }

    //-------------------------------------------------------------------------------------
    // ***** Initialize

    // Initializes and shutdowns OculusVR SDK state.
    // Initialize must be called before using any of the API functionality.
    // Mulitple calls to these functions are allowed, however Initialize must equal Shutdowns.

    public static bool OVR_Initialize()
    {
        // Notifies OVRAgent first, then blocks for up to wakeupTime ms. It returns true even after
        // a timeout, in which case getters still see zeros with their bits clear.
        OVRAgent.instance.OnOVRDeviceInitialize();

        // Wait for the server's first data
        if(wakeupTime > 0) {
            ForceWaitRecvAtLeastOnce(wakeupTime);
        }
        return true;
    }
    
    /// <summary>
    /// Has nothing to release and always reports success.
    /// </summary>
    public static bool OVR_Destroy()
    {
        return true;
    }

    ////////////////////////////////////

    public static int OVR_GetSensorCount()
    {
        // Starts at 0 and changes only when received data sets it.
        lock(recvDeviceInfo) {
            return recvDeviceInfo.sensorCount;
        }
    }
    
    /// <summary>
    /// Reads the IsHMDPresent bit from the received flags.
    /// </summary>
    public static bool OVR_IsHMDPresent()
    {
        lock(recvDeviceInfo) {
            return recvDeviceInfo.Is(Flags.IsHMDPresent);
        }
    }

    //-------------------------------------------------------------------------------------
    // Sensor status.

    public static bool OVR_GetSensorOrientation(int sensorID, ref float w, ref float x, ref float y, ref float z)
    {
        // Copies the quaternion with v0 to v3 mapped to w, x, y, z, and returns the sensor's
        // GetSensorOrientation bit. For an id at or above SensorIDMax, it writes nothing and
        // returns false.
        if (sensorID < SensorIDMax) {
            lock(recvDeviceInfo) {
                w = recvDeviceInfo.sensorInfos[sensorID].sensorOrientation.v0;
                x = recvDeviceInfo.sensorInfos[sensorID].sensorOrientation.v1;
                y = recvDeviceInfo.sensorInfos[sensorID].sensorOrientation.v2;
                z = recvDeviceInfo.sensorInfos[sensorID].sensorOrientation.v3;

                return recvDeviceInfo.sensorInfos[sensorID].Is(SensorFlags.GetSensorOrientation);
            }
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Follows the same pattern as OVR_GetSensorOrientation, but for the predicted quaternion and
    /// its own bit.
    /// </summary>
    public static bool OVR_GetSensorPredictedOrientation(int sensorID, ref float w, ref float x, ref float y, ref float z)
    {
        if (sensorID < SensorIDMax) {
            lock(recvDeviceInfo) {
                w = recvDeviceInfo.sensorInfos[sensorID].sensorPredictedOrientation.v0;
                x = recvDeviceInfo.sensorInfos[sensorID].sensorPredictedOrientation.v1;
                y = recvDeviceInfo.sensorInfos[sensorID].sensorPredictedOrientation.v2;
                z = recvDeviceInfo.sensorInfos[sensorID].sensorPredictedOrientation.v3;

                return recvDeviceInfo.sensorInfos[sensorID].Is(SensorFlags.GetSensorPredictedOrientation);
            }
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Returns the prediction time from the received state. This need not equal the value
    /// OVR_SetSensorPredictionTime last stored in the send record.
    /// </summary>
    public static bool OVR_GetSensorPredictionTime(int sensorID, ref float predictionTime)
    {
        if (sensorID < SensorIDMax) {
            lock(recvDeviceInfo) {
                predictionTime = recvDeviceInfo.sensorInfos[sensorID].sensorPredictionTime;

                return recvDeviceInfo.sensorInfos[sensorID].Is(SensorFlags.GetSensorPredictionTime);
            }
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Queues a new prediction time for one sensor. True means the request was recorded, not that
    /// the server has applied it.
    /// </summary>
    public static bool OVR_SetSensorPredictionTime(int sensorID, float predictionTime)
    {
        if (sensorID < SensorIDMax) {
            // API -> Server
            lock(sendDeviceInfo) {
                sendDeviceInfo.forceSend = true;

                // The sequence and the value change under one lock, so a reader holding the same
                // lock never sees the new sequence with the old time.
                OVRAgentCommon.AddSequence(ref sendDeviceInfo.sensorInfos[sensorID].seqSetSensorPredictionTime);

                sendDeviceInfo.sensorInfos[sensorID].sensorPredictionTime = predictionTime;
            }

            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Queues a yaw-correction on or off request for one sensor. The received
    /// IsYawCorrectionEnabled bit may not reflect it until the server replies.
    /// </summary>
    public static bool OVR_EnableYawCorrection(int sensorID, bool enable)
    {
        if (sensorID < SensorIDMax) {
            // API -> Server
            lock(sendDeviceInfo) {
                sendDeviceInfo.forceSend = true;

                OVRAgentCommon.AddSequence(ref sendDeviceInfo.sensorInfos[sensorID].seqEnableYawCorrection);

                sendDeviceInfo.sensorInfos[sensorID].enableYawCorrection = enable;
            }

            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Queues an orientation reset. Since a reset carries no value, only forceSend and the reset
    /// sequence change.
    /// </summary>
    public static bool OVR_ResetSensorOrientation(int sensorID)
    {
        if (sensorID < SensorIDMax) {
            // API -> Server
            lock(sendDeviceInfo) {
                sendDeviceInfo.forceSend = true;

                OVRAgentCommon.AddSequence(ref sendDeviceInfo.sensorInfos[sensorID].seqResetSensorOrientation);
            }

            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Copies acceleration v0 to v2 as x, y, z and returns the sensor's GetAcceleration bit.
    /// </summary>
    public static bool OVR_GetAcceleration(int sensorID, ref float x, ref float y, ref float z)
    {
        if (sensorID < SensorIDMax) {
            lock(recvDeviceInfo) {
                x = recvDeviceInfo.sensorInfos[sensorID].acceleration.v0;
                y = recvDeviceInfo.sensorInfos[sensorID].acceleration.v1;
                z = recvDeviceInfo.sensorInfos[sensorID].acceleration.v2;

                return recvDeviceInfo.sensorInfos[sensorID].Is(SensorFlags.GetAcceleration);
            }
        }
        else {
            return false;
        }
    }

    
    /// <summary>
    /// Copies angular velocity v0 to v2 as x, y, z and returns the sensor's GetAngularVelocity bit.
    /// </summary>
    public static bool OVR_GetAngularVelocity(int sensorID, ref float x, ref float y, ref float z)
    {
        if (sensorID < SensorIDMax) {
            lock(recvDeviceInfo) {
                x = recvDeviceInfo.sensorInfos[sensorID].angularVelocity.v0;
                y = recvDeviceInfo.sensorInfos[sensorID].angularVelocity.v1;
                z = recvDeviceInfo.sensorInfos[sensorID].angularVelocity.v2;

                return recvDeviceInfo.sensorInfos[sensorID].Is(SensorFlags.GetAngularVelocity);
            }
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Copies magnetometer v0 to v2 as x, y, z and returns the sensor's GetMagnetometer bit.
    /// </summary>
    public static bool OVR_GetMagnetometer(int sensorID, ref float x, ref float y, ref float z)
    {
        if (sensorID < SensorIDMax) {
            lock(recvDeviceInfo) {
                x = recvDeviceInfo.sensorInfos[sensorID].magnetometer.v0;
                y = recvDeviceInfo.sensorInfos[sensorID].magnetometer.v1;
                z = recvDeviceInfo.sensorInfos[sensorID].magnetometer.v2;

                return recvDeviceInfo.sensorInfos[sensorID].Is(SensorFlags.GetMagnetometer);
            }
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Reads the IsSensorPresent bit of that sensor's received flags.
    /// </summary>
    public static bool OVR_IsSensorPresent(int sensor) // __OVR_DEPRECATED(0.2.4)
    {
        if (sensor < SensorIDMax) {
            lock(recvDeviceInfo) {
                return recvDeviceInfo.sensorInfos[sensor].Is(SensorFlags.IsSensorPresent);
            }
        }
        else {
            return false;
        }
    }

    //-------------------------------------------------------------------------------------
    // ***** HMDDevice - Sensor and Display reporting
    // Utility query functionality for accessing HmdDevice with sensor and display at the same time.

    // Returns the platform and OS specific device name for the display.
    public static IntPtr OVR_GetDisplayDeviceName()
    {
        // No display name is provided here, so callers always get IntPtr.Zero.
        return IntPtr.Zero;
    }
    
    // Get full native screen resolution, horizontal and vertial pixels
    
    public static bool OVR_GetScreenResolution(ref int hResolution, ref int vResolution)
    {
        // Reads the packed field once under the lock so both halves come from the same update.
        // Each half is masked to 16 bits, so each result falls between 0 and 65535.
        lock(recvDeviceInfo) {
            uint screenResolution = recvDeviceInfo.screenResolution;
            hResolution = (int)(screenResolution & 0xffff);
            vResolution = (int)((screenResolution >> 16) & 0xffff);

            return recvDeviceInfo.Is(Flags.GetScreenResolution);
        }
    }

    // Get screen physical size in meters,
    // height determined by other params such as centering and IPD
    
    public static bool OVR_GetScreenSize(ref float hSize, ref float vSize)
    {
        // v0 is the horizontal size and v1 the vertical size.
        lock(recvDeviceInfo) {
            hSize = recvDeviceInfo.screenSize.v0;
            vSize = recvDeviceInfo.screenSize.v1;

            return recvDeviceInfo.Is(Flags.GetScreenSize);
        }
    }
    
    // Return the distance from the user's eyes to the screen, as determined by the lenses.
    
    public static bool OVR_GetEyeToScreenDistance(ref float eyeToScreenDistance)
    {
        // Copies the received distance and returns the GetEyeToScreenDistance bit.
        lock(recvDeviceInfo) {
            eyeToScreenDistance = recvDeviceInfo.eyeToScreenDistance;

            return recvDeviceInfo.Is(Flags.GetEyeToScreenDistance);
        }
    }

    // Return the distance between the user's two pupils, from their perspective.
    
    public static bool OVR_GetInterpupillaryDistance(ref float interpupillaryDistance)
    {
        // Copies the received interpupillary distance and returns the GetInterpupillaryDistance
        // bit.
        lock(recvDeviceInfo) {
            interpupillaryDistance = recvDeviceInfo.interpupillaryDistance;

            return recvDeviceInfo.Is(Flags.GetInterpupillaryDistance);
        }
    }

    // Return the distance between the center of the lenses.

    public static bool OVR_GetLensSeparationDistance(ref float lensSeparationDistance)
    {
        // Copies the received lens separation and returns the GetLensSeparationDistance bit.
        lock(recvDeviceInfo) {
            lensSeparationDistance = recvDeviceInfo.lensSeparationDistance;

            return recvDeviceInfo.Is(Flags.GetLensSeparationDistance);
        }
    }

    // Recommended eye height above the floor, for current profile.
    
    public static bool OVR_GetPlayerEyeHeight(ref float eyeHeight)
    {
        // Copies the received eye height and returns the GetPlayerEyeHeight bit.
        lock(recvDeviceInfo) {
            eyeHeight = recvDeviceInfo.playerEyeHeight;

            return recvDeviceInfo.Is(Flags.GetPlayerEyeHeight);
        }
    }

    // Recommended eye poses rotationally relative to the stereo center.
    // These offsets are to be added to yaw and pitch of camera
    // for final eye matrices.
    // Translational part is in meters from center.
    
    public static bool OVR_GetEyeOffset(ref float leftEye, ref float rightEye)
    {
        // v0 goes to leftEye and v1 goes to rightEye.
        lock(recvDeviceInfo) {
            leftEye  = recvDeviceInfo.eyeOffset.v0;
            rightEye = recvDeviceInfo.eyeOffset.v1;

            return recvDeviceInfo.Is(Flags.GetEyeOffset);
        }
    }

    // Vertical center of the screen.
    
    public static bool OVR_GetScreenVCenter(ref float vCenter)
    {
        // Copies the received vertical centre and returns the GetScreenVCenter bit.
        lock(recvDeviceInfo) {
            vCenter = recvDeviceInfo.screenVCenter;
            
            return recvDeviceInfo.Is(Flags.GetScreenVCenter);
        }
    }

    // Pre-distortion coefficients k0-k3 for squared distance radial basis.
    
    public static bool OVR_GetDistortionCoefficients(ref float k0, ref float k1, ref float k2, ref float k3)
    {
        // v0 to v3 map to k0 to k3 in order.
        lock(recvDeviceInfo) {
            k0 = recvDeviceInfo.distortionCoefficients.v0;
            k1 = recvDeviceInfo.distortionCoefficients.v1;
            k2 = recvDeviceInfo.distortionCoefficients.v2;
            k3 = recvDeviceInfo.distortionCoefficients.v3;
            
            return recvDeviceInfo.Is(Flags.GetDistortionCoefficients);
        }
    }

    // Return the HMD/client's desire for portrait/landscape mode
    // Yes -> portrait mode, No -> landscape mode
    public static bool OVR_RenderPortraitMode()
    {
        // Portrait when the RenderPortraitMode bit is set, landscape otherwise, including before
        // any data arrives.
        lock(recvDeviceInfo) {
            return recvDeviceInfo.Is(Flags.RenderPortraitMode);
        }
    }

    //-------------------------------------------------------------------------------------
    // ***** Tracking latency statistics

    // Used to extract detailed performance stats for 0.2.2 beta
    public static void OVR_ProcessLatencyInputs()
    {
        // This request carries no value: it only raises forceSend and passes
        // seqProcessLatencyInputs to AddSequence.
        lock(sendDeviceInfo) {
            sendDeviceInfo.forceSend = true;

            OVRAgentCommon.AddSequence(ref sendDeviceInfo.seqProcessLatencyInputs);
        }
    }
    
    // Setup the screen color as returned by getLatencyInputs.
    
    public static bool OVR_DisplayLatencyScreenColor(ref byte r, ref byte g, ref byte b)
    {
        // Copies the three colour bytes and returns the DisplayLatencyScreenColor bit.
        lock(recvDeviceInfo) {
            r = recvDeviceInfo.displayLatencyScreenColor.v0;
            g = recvDeviceInfo.displayLatencyScreenColor.v1;
            b = recvDeviceInfo.displayLatencyScreenColor.v2;

            return recvDeviceInfo.Is(Flags.DisplayLatencyScreenColor);
        }
    }
    
    /// <summary>
    /// No results string is provided here, so callers always get IntPtr.Zero.
    /// </summary>
    public static IntPtr OVR_GetLatencyResultsString()
    {
        return IntPtr.Zero;
    }

    //-------------------------------------------------------------------------------------
    // ***** Magnetometer Calibration

    // Query the state of the magnetometer calibration.
    public static bool OVR_IsMagCalibrated(int sensor)
    {
        // For an id at or above SensorIDMax, this returns false without locking.
        if (sensor < SensorIDMax) {
            lock(recvDeviceInfo) {
                return recvDeviceInfo.sensorInfos[sensor].Is(SensorFlags.IsMagCalibrated);
            }
        }
        else {
            return false;
        }
    }

    // This can be used to enable or disable magnetometer based yaw drift correction.
    public static bool OVR_EnableMagYawCorrection(int sensor, bool enable)
    {
        // Queues a magnetometer yaw-correction on or off request, following the same lock,
        // forceSend and sequence pattern as the other setters.
        if (sensor < SensorIDMax) {
            lock(sendDeviceInfo) {
                sendDeviceInfo.forceSend = true;

                OVRAgentCommon.AddSequence(ref sendDeviceInfo.sensorInfos[sensor].seqEnableMagYawCorrection);

                sendDeviceInfo.sensorInfos[sensor].enableMagYawCorrection = enable;
            }

            return true;
        }
        else {
            return false;
        }
    }

    // True if yaw correction is enabled.
    public static bool OVR_IsYawCorrectionEnabled(int sensor)
    {
        // Returns the received bit, which can lag behind a request made with
        // OVR_EnableYawCorrection.
        if (sensor < SensorIDMax) {
            lock(recvDeviceInfo) {
                return recvDeviceInfo.sensorInfos[sensor].Is(SensorFlags.IsYawCorrectionEnabled);
            }
        }
        else {
            return false;
        }
    }
    
    //-------------------------------------------------------------------------------------
    
    // ***** OVRGamepadController_C API function interface
    
    public static bool OVR_GamepadController_Initialize()
    {
        // Has nothing to set up, because gamepad state arrives in recvDeviceInfo.
        return true;
    }
    /// <summary>
    /// Has nothing to release and always reports success.
    /// </summary>
    public static bool OVR_GamepadController_Destroy()
    {
        return true;
    }
    
    // To _DIRECTLY_ compare with "OVR::GamepadState"
    public static bool OVR_GamepadController_Update()
    {
        // A press shows up in GetButton only after the next Update. For example, if bit 3 arrives,
        // Update moves 0b1000 into the snapshot and clears the mask. If no new bits arrive before
        // the following Update, the snapshot becomes 0 and button 3 reads as up.
        lock(recvDeviceInfo) {
            // The buttons received since the last update become the current state, and the
            // received buttons are cleared for the next frame.
            
            recvDeviceInfo.gamepadButtonsUpdated = recvDeviceInfo.gamepadButtons;
            recvDeviceInfo.gamepadButtons = 0;
        }
     
        return true;
    }
    
    // axis -> [0, 6), button -> [0, 14)
    
    public static float OVR_GamepadController_GetAxis(int axis)
    {
        // Both bounds are checked. An out-of-range index returns 0, which looks the same as a
        // centred axis.
        if (axis >= 0 && axis < GamepadAxisMax) {
            lock (recvDeviceInfo) {
                return recvDeviceInfo.gamepadAxis[axis];
            }
        }
        else {
            return 0;
        }
    }

    /// <summary>
    /// Tests one bit of the snapshot. For button 3 with a snapshot of 0b1000, (8 &gt;&gt; 3) &amp;
    /// 1 is 1, so the result is true. Indices outside 0 to 13 return false.
    /// </summary>
    public static bool OVR_GamepadController_GetButton(int button)
    {
        if (button >= 0 && button < GamepadButtonMax) {
            lock (recvDeviceInfo) {
                return ((recvDeviceInfo.gamepadButtonsUpdated >> button) & 1) != 0;
            }
        }
        else {
            return false;
        }
    }
}
