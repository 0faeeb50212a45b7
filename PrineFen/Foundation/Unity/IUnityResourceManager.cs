/*
 * Declares a resource service that hands out resources by type id, typed or untyped, takes them
 * back through ReleaseResource and empties its pool on ClearResourcePool; it has a settable
 * ResourceFactory.
 */
namespace PrineFen.Foundation.Unity
{
    public interface IUnityResourceManager : IServiceManager
    {
        IUnityResourceFactory ResourceFactory { get; set; }

        // Resources

        IUnityResource GetResource(int resourceTypeId);

        T GetResource<T>(int resourceTypeId) where T : IUnityResource;

        void ReleaseResource(IUnityResource resource);

        // Pool

        void ClearResourcePool();
    }
}
