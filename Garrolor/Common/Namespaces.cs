// Namespaces named by using directives of the serialization code (005_Mockups); no type lives in them yet.
namespace Garrolor.Common
{
}

namespace Garrolor.Game.RemoteObjects
{
}

// The older root namespace of the common game code.
namespace GameCommon
{
}
