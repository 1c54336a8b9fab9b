// Namespaces of the game that its files import without using any of their members.
namespace QuameVio.Cameras
{
}

namespace QuameVio.Core
{
}

namespace QuameVio.Frameworks.Analytics
{
}

namespace QuameVio.Frameworks.Quests
{
}

namespace QuameVio.Frontier_Reward_Alerts.Scripts.Util
{
}

namespace QuameVio.Lannodex.Mission
{
}

namespace QuameVio.Lannodex.Util
{
}

namespace QuameVio.Services
{
}

namespace QuameVio.StandardAssets.CameraUtilities
{
}
