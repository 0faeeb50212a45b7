// Namespaces that the game's files import but that hold no type of their own here.
namespace PrineFen.Foundation.Serialization
{
}

// The framework's older root namespace.
namespace Foundation
{
}
