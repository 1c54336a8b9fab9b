// Stand-in for the DeltaDNA analytics SDK: what it reports about the device.
namespace DeltaDNA
{
    public static class ClientInfo
    {
        public static string DeviceName { get { return UnityEngine.SystemInfo.deviceModel; } }
    }
}
