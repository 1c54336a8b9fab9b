// Stand-in for the Unity engine: namespaces the game imports without using any of their members.
namespace UnityEngine.Assertions
{
    public static class Assert { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest { }
}
