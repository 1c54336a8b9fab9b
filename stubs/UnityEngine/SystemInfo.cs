// Stand-in for the Unity engine: SystemInfo, the device the host says the game runs on.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get; set; } = "device-0001";
        public static string deviceModel { get; set; } = "Stand-in Device";
        public static string operatingSystem { get; set; } = "Stand-in OS";
    }
}
