// Stand-ins for outside namespaces that the game imports without using any of their members:
// the Facebook helper library, FlatBuffers and Unity's social platforms.
namespace FacebookMini.Common
{
    internal static class Marker { }
}

namespace FlatBuffers
{
    internal static class Marker { }
}

namespace UnityEngine.SocialPlatforms
{
    internal static class Marker { }
}
