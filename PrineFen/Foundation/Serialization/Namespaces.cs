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

namespace Garrolor.Game.Config
{
}

namespace Garrolor.Game.Controllers
{
}

namespace Garrolor.Game.Requests
{
}

namespace Garrolor.Game.StarterKit.V2
{
}

namespace Garrolor.Game.TaskManagement
{
}

namespace Garrolor.Game.UnitManagement
{
}

namespace Garrolor.Game.View
{
}

namespace Garrolor.Game.WorldManagement
{
}

namespace Garrolor.Common.ServerApiCommands
{
}

namespace Garrolor.Foundation
{
}

namespace Garrolor.GameLogic
{
}

namespace Garrolor.Localization
{
}

namespace Garrolor.Server
{
}

namespace PrineFen.Garrolor.Controllers
{
}

namespace PrineFen.Garrolor.ServerApi
{
}

namespace PrineFen.Foundation.Audio
{
}

namespace PrineFen.Foundation.Helpers
{
}

namespace PrineFen.Foundation.MvcViewModel
{
}

namespace PrineFen.Foundation.ServerApi
{
}

namespace PrineFen.Foundation.UI
{
}

namespace PrineFen.Foundation.Unity.Animation
{
}

namespace Foundation.Tasks
{
}

namespace Foundation.Tutorial
{
}

namespace Foundation.Unity
{
}

// Root namespaces of other versions that the screens import.
namespace Assets.Scripts.UnitViewSet
{
}

namespace Controllers
{
}

// An extension library of another version; of it the game calls only As.
namespace EnumerableExtensionNs
{
    /// <summary>
    /// An extension on object, so it is offered on every value in files that import
    /// EnumerableExtensionNs. A value type is boxed to reach it.
    /// </summary>
    public static class ObjectExtensions
    {
        // The value as the type it holds (an enum value kept as an object, say).
        public static T As<T>(this object value)
        {
            // A plain cast. A null value gives null for a reference T and throws for a value T. A
            // boxed value unboxes only to its own type, so a boxed int read As<long> throws
            // InvalidCastException.
            return (T)value;
        }
    }
}

namespace Game.UserInterface.VillageMapScene
{
}

namespace Game.Views
{
}

namespace GameLogic
{
}

namespace GameUi
{
}

namespace Gui
{
}

namespace ServerApi
{
}

namespace UI
{
}

// Named only by two unused aliases in MapBaseState.
namespace PrineFen.Foundation.MvcViewModel.MvcView
{
}

namespace PrineFen.Foundation.MvcViewModel.MvcViewModel
{
}
