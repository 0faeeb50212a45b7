// Namespaces that the game's files import but that hold no type of their own here.
namespace PrineFen.Foundation.Serialization
{
}

// The framework's older root namespace.
namespace Foundation
{
}

// Namespaces of other framework and game versions that the view and controller files import.
namespace PrineFen.Foundation.Dialogs
{
}

namespace PrineFen.Foundation.Precondition
{
}

namespace PrineFen.Foundation.Threading
{
}

namespace PrineFen.Infrastructure
{
}

namespace PrineFen.Game.Ui
{
}

namespace PrineFen.Garrolor.GameLogic
{
}

namespace PrineFen.Garrolor.Unity
{
}

namespace PrineFen.Garrolor.GameViews
{
}

namespace Garrolor.Game.Map
{
}

namespace Garrolor.Game.GameViewCommon
{
}
