// Stand-in for the Oculus SDK's OVRDevice: only the message list that OVRAgentDevice.OVR_Update fills.
public class OVRDevice
{
	public struct MessageList
	{
		public byte isHMDSensorAttached;
		public byte isHMDAttached;
		public byte isLatencyTesterAttached;
	}
}
