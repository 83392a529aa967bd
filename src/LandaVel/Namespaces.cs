// Namespaces that files import; what they are named for lives in namespace LandaVel.
namespace LandaVel.Extensions { internal static class Namespace { } }
namespace LandaVel.Campus { internal static class Namespace { } }
namespace LandaVel.Particles { internal static class Namespace { } }
