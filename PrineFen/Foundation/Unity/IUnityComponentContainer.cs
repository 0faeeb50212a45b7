/*
 * Declares lookup of components by type, on the object itself or recursively with an
 * includeIncative flag that is false by default; T must be a reference type.
 */
namespace PrineFen.Foundation.Unity
{
    // Base

    public interface IUnityComponentContainer
    {
        T GetComponent<T>() where T : class;

        T GetComponentRecursive<T>(bool includeIncative = false) where T : class;
    }
}
